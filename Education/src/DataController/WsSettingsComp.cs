/*
 * Keeps web service paths, authentication values and image or number URL templates as persisted
 * app settings, reached through one shared instance. Each property reads its value from the
 * cross-platform settings store under a fixed key and falls back to a hardcoded default. Its
 * setter writes back under that same key. The main service and the ECS service each have their own
 * path, token path and client id. Callers use Instance, which makes sure the shared base-class
 * instance is of this type before returning it.
 */
using Education.Core;
using EducationCore.DataControllerCore;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Education.Configuration;

namespace Education.DataController
{
	public class WsSettingsComp : WSSettingsCore
	{
		/// <summary>
		/// Passes this type as the type argument to the base class's generic Initialize.
		/// </summary>
		public static void Initialize()
		{
			Initialize<WsSettingsComp>();
		}

		public static WsSettingsComp Instance
		{
			get
			{
				// Initializes whenever the shared _instance is not this type, including when it is
				// null, and then returns it cast. The cast yields null if _instance still holds
				// another type.
				if (!(_instance is WsSettingsComp))
					Initialize();
				return _instance as WsSettingsComp;
			}
		}

		public static WsSettingsComp VererberbteSettings
		{
			get
			{
				// Returns the cast without initializing, so this is null until _instance holds a
				// WsSettingsComp.
				return _instance as WsSettingsComp;
			}
		}

		private static ISettings AppSettings
		{
			get
			{
				// The store is fetched again on every access, and nothing in this class caches it.
				return CrossSettings.Current;
			}
		}


		#region ' WS Einstellungen '

		//Basispfad der WS
		private const string UrlPathApiKey = "ws_url_path_api_key1";
		/// <summary>
		/// Renaming a key string orphans any value stored under the old key, and the getter then
		/// returns the default again. Unlike the ECS path default, this one ends in a slash.
		/// </summary>
		private readonly string UrlPathAPIDefault = "wsv2/";

		//Token Pfad
		private const string UrlTokenKey = "ws_url_token_key2";
		private readonly string UrlTokenKeyDefault = "authv2/esauth/token";

		//Benutzer Pfad
		private const string UrlUserKey = "ws_url_user_key2";
		/// <summary>
		/// In this format template, {0} is the username query value, so "u1" gives
		/// authv2/api/users/GetUserByName?username=u1. The template does no escaping itself.
		/// </summary>
		private readonly string UrlUserKeyDefault = "authv2/api/users/GetUserByName?username={0}";

		// Authentication ClientId
		private const string AuthWsClientIdKey = "ws_auth_client_id_key1";
		private readonly string AuthWSClientIdDefault = "YOUR_CLIENT_ID";

		#endregion

		#region 'WS URLs'

		private const string BildUrlKntQualiKuchenKey = "ws_bild_url_knt_quali_kuchen_key4";
		/// <summary>
		/// In the image templates, {0} is the path segment after Kontakt and {1} is appended
		/// directly after the last segment name. With 42 for {0}, the path starts
		/// WSV2/Kontakt/42/Qualifikation/.
		/// </summary>
		private readonly string BildURLKntQualiKuchenDefault = "WSV2/Kontakt/{0}/Qualifikation/Kuchendiagramm{1}";

		private const string BildUrlTeamQualiKuchenKey = "ws_bild_url_team_quali_kuchen_key1";
		private readonly string BildURLTeamQualiKuchenDefault = "WSV2/Kontakt/{0}/Qualifikation/TeamKuchendiagramm{1}";

		private const string BildUrlKntBildKey = "ws_bild_url_knt_bild_key5";
		private readonly string BildURLKntBildDefault = "WSV2/Kontakt/{0}/Bild{1}";

		private const string ImageUrlProfileImageKey = "ws_image_url_profile_image_key";
		/// <summary>
		/// This template takes only {0} and has no {1} suffix, unlike the other image templates.
		/// </summary>
		private readonly string ImageURLProfileImageDefault = "WSV2/Kontakt/{0}/ProfilePicture";




		private const string BildUrlKntBalkenKey = "ws_bild_url_knt_balken_key1";
		private readonly string BildURLKntBalkenDefault = "WSV2/Kontakt/{0}/Qualifikation/Balkendiagramm{1}";
		#endregion

		#region 'Zahlen URLs'

		private const string ZahlUrlUpdateDsWorkflowKey = "ws_zahl_url_update_workflow_ds1";
		/// <summary>
		/// This is the only template declared const, and it takes a single {0} after Kontakt.
		/// </summary>
		private const string ZahlUrlUpdateDsWorkflowDefault = "WSV2/Kontakt/{0}/Kursanmeldung/WorkflowAktualisieren";

		#endregion

		#region ECS


		// Basispfad der WS
		private const string UrlPathApiKeyECS = "ws_url_path_api_key2";
		private readonly string UrlPathAPIDefaultECS = "api";

		private const string UrlTokenKeyECS = "ws_url_token_key3";
		private readonly string UrlTokenKeyDefaultECS = "auth/connect/token";

		// Authentication ClientId
		private const string AuthWsClientIdKeyECS = "ws_auth_client_id_ecs_key1";
		private readonly string AuthWSClientIdDefaultECS = "YOUR_ECS_CLIENT_ID";

		// Authentication ClientSecret
		private const string AuthWsClientSecretKey = "ws_auth_client_secret_key1";
		private readonly string AuthWSClientSecretDefault = "YOUR_CLIENT_SECRET";


		#endregion

		#region ' Member '

		/// <summary>
		/// Every getter reads the store with GetValueOrDefault and every setter writes with
		/// AddOrUpdateValue under the same key. A value set once therefore persists and replaces
		/// the default on later reads.
		/// </summary>
		public override string UrlPathAPI
		{
			get { return AppSettings.GetValueOrDefault(UrlPathApiKey, UrlPathAPIDefault); }
			set { AppSettings.AddOrUpdateValue(UrlPathApiKey, value); }
		}

		public override string UrlPathAPIECS
		{
			get { return AppSettings.GetValueOrDefault(UrlPathApiKeyECS, UrlPathAPIDefaultECS); }
			set { AppSettings.AddOrUpdateValue(UrlPathApiKeyECS, value); }
		}

		public override string AuthWSClientId
		{
			get { return AppSettings.GetValueOrDefault(AuthWsClientIdKey, AuthWSClientIdDefault); }
			set { AppSettings.AddOrUpdateValue(AuthWsClientIdKey, value); }
		}

		public override string AuthWSClientIdECS
		{
			get { return AppSettings.GetValueOrDefault(AuthWsClientIdKeyECS, AuthWSClientIdDefaultECS); }
			set { AppSettings.AddOrUpdateValue(AuthWsClientIdKeyECS, value); }
		}

		public override string AuthWSClientSecret
		{
			get { return AppSettings.GetValueOrDefault(AuthWsClientSecretKey, AuthWSClientSecretDefault); }
			set { AppSettings.AddOrUpdateValue(AuthWsClientSecretKey, value); }
		}

		public override string UrlToken
		{
			get { return AppSettings.GetValueOrDefault(UrlTokenKey, UrlTokenKeyDefault); }
			set { AppSettings.AddOrUpdateValue(UrlTokenKey, value); }
		}

		public override string UrlTokenECS
		{
			get { return AppSettings.GetValueOrDefault(UrlTokenKeyECS, UrlTokenKeyDefaultECS); }
			set { AppSettings.AddOrUpdateValue(UrlTokenKeyECS, value); }
		}

		public override string UrlUser
		{
			get { return AppSettings.GetValueOrDefault(UrlUserKey, UrlUserKeyDefault); }
			set { AppSettings.AddOrUpdateValue(UrlUserKey, value); }
		}

		public override string AppGuid
		{
			// This value is fixed and not stored in settings, and with no setter it cannot be
			// changed at runtime.
			get { return "YOUR_APP_GUID"; }
		}

		/// <summary>
		/// The properties from here on are not overrides and exist only on this type. Callers must
		/// therefore reach them through Instance or VererberbteSettings, not through the base type.
		/// </summary>
		public string BildUrlKntBalken
		{
			get { return AppSettings.GetValueOrDefault(BildUrlKntBalkenKey, BildURLKntBalkenDefault); }
			set { AppSettings.AddOrUpdateValue(BildUrlKntBalkenKey, value); }
		}

		public string BildUrlKntQualiKuchen
		{
			get { return AppSettings.GetValueOrDefault(BildUrlKntQualiKuchenKey, BildURLKntQualiKuchenDefault); }
			set { AppSettings.AddOrUpdateValue(BildUrlKntQualiKuchenKey, value); }
		}

		public string BildUrlTeamQualiKuchen
		{
			get { return AppSettings.GetValueOrDefault(BildUrlTeamQualiKuchenKey, BildURLTeamQualiKuchenDefault); }
			set { AppSettings.AddOrUpdateValue(BildUrlTeamQualiKuchenKey, value); }
		}

		public string BildUrlKntBild
		{
			get { return AppSettings.GetValueOrDefault(BildUrlKntBildKey, BildURLKntBildDefault); }
			set { AppSettings.AddOrUpdateValue(BildUrlKntBildKey, value); }
		}

		public string ImageUrlProfileImage
		{
			get { return AppSettings.GetValueOrDefault(ImageUrlProfileImageKey, ImageURLProfileImageDefault); }
			set { AppSettings.AddOrUpdateValue(ImageUrlProfileImageKey, value); }
		}

		public string ZahlUrlUpdateDsWorkflow
		{
			get { return AppSettings.GetValueOrDefault(ZahlUrlUpdateDsWorkflowKey, ZahlUrlUpdateDsWorkflowDefault); }
			set { AppSettings.AddOrUpdateValue(ZahlUrlUpdateDsWorkflowKey, value); }
		}


		#endregion
	}
}
