/*
 * Abstract base for a data manager that keeps the server URL in Akavache's UserAccount cache,
 * builds the API URL from it, reports connectivity and records whether the app has started before.
 * Subclasses supply InitializeEsWSManager, which runs on every read of EsWSManager. The static
 * _instance must be assigned before Instance is read. Saving a server URL resets the web service
 * client so that later requests use the new address.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Education.Core.Resources;
using Education.Exceptions;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Akavache;
using System.Reactive;
using System.Reactive.Linq;
using EducationCore.DtoModelsCore;

namespace EducationCore.DataControllerCore {


    public abstract class DataManagerCore
    {

#region Fields

        protected static DataManagerCore _instance = null;
        protected WsManagerCore _esWSManager = null;
        AuthManager _esAuthManager = null;

#endregion

        #region Server-Regionen


        /// <summary>
        /// The AuthManager is created on the first read and reused afterwards.
        /// </summary>
        public AuthManager EsAuthManager
        {
            [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
            get { return _esAuthManager ?? (_esAuthManager = new AuthManager()); }
        }
#endregion


        internal DtoKompatibilitaetInfo CompatibilityInfo { get; private set; }

        protected DataManagerCore()
        {
            
        }



        protected abstract void InitializeEsWSManager();

        internal static DataManagerCore Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Nothing in this class assigns _instance, so this throws until a subclass or
                    // caller sets it.
                    throw new Exception("DataManager muss initialisiert werden bevor er genutzt wird");
                }
                return _instance;
            }
        }

        internal WsManagerCore EsWSManager
        {
            get
            {
                // This is called on every read, not only the first, so any guard against
                // re-creating the manager lies in the override.
                InitializeEsWSManager();
                return _esWSManager;
            }
        }

        protected const int WebExceptionStatusNameResolutionFailure = 1;

        protected static DateTime GetCacheMaxValidationTime()
        {
            return DateTime.UtcNow.AddYears(1);
        }

        protected static DateTime GetMaxPicValidation()
        {
            return DateTime.UtcNow.AddYears(1);
        }



        private static string GetCacheKeyServerUrl() { return "cache_server_url"; }

        public IObservable<Unit> SaveServerUrl(string serverUrl)
        {
            // The entry expires twenty years after local time now, and the insert's observable is
            // handed back to the caller.
            var saveUrl = BlobCache.UserAccount.InsertObject(GetCacheKeyServerUrl(),
                serverUrl,
                DateTime.Now.AddYears(20));

            if (EsWSManager != null) EsWSManager.ResetClient();

            return saveUrl;
        }

        public async Task<Unit> SaveServerUrlAsync(string serverUrl)
        {
            await SaveServerUrl(serverUrl);
            // SaveServerUrl has already reset the client, and this second reset runs after the
            // awaited save has finished.
            if (EsWSManager != null) EsWSManager.ResetClient();
            return new Unit();
        }

        public async Task<string> GetServerUrlAsync()
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<string>(GetCacheKeyServerUrl());
            }
            catch (KeyNotFoundException)
            {
                return null; // other functions are handling empty string correctly, so else we would overwrite this error with null reference error
            }
        }
        public string GetServerUrlSync()
        {
            try
            {
                // Task.Run keeps the awaited continuation off the caller's synchronization context
                // while .Result blocks for the value.
                return Task.Run(async () => await GetServerUrlAsync().ConfigureAwait(false)).Result;
            }
            catch (AggregateException ex)
            {
                // Rethrowing the inner exception lets callers catch its original type, but its
                // stack trace restarts here.
                throw ex.InnerException;
            }
        }

        public string GetApiUrl()
        {
            var serverUrl = GetServerUrlSync();
            // A missing cache entry arrives here as null and is turned into a configuration
            // exception.
            if (string.IsNullOrEmpty(serverUrl))
            {
                throw new esConfigException(TextResources.HinweisEsConfigException);
            }

            // For example, server "srv" and API path "api" give "srv/api/", while an empty path
            // gives "srv/".
            var apiUrl = new StringBuilder();
            apiUrl.Append(serverUrl);
            if (!serverUrl.EndsWith("/")) apiUrl.Append("/");

            var apiPath = WSSettingsCore.Instance.UrlPathAPI;
            if (string.IsNullOrEmpty(apiPath))
            {
                return apiUrl.ToString();
            }
            apiUrl.Append(apiPath);
            if (!apiPath.EndsWith("/")) apiUrl.Append("/");

            return apiUrl.ToString();
        }

        public static bool IsConnected()
        {
            return CrossConnectivity.Current.IsConnected;
        }

        protected static bool FetchPredicate(DateTimeOffset offset)
        {
            // The offset is ignored, and fetching is allowed only while a connection is reported.
            return IsConnected();
        }

        public async Task<bool> IsFirstExecution()
        {
            try
            {
                // This method only ever stores false, so every start after the first returns
                // false.
                return await BlobCache.UserAccount.GetObject<bool>("cache_appWurdeSchonmalGestartet");
            }
            catch (KeyNotFoundException)
            {
                // On the first start, the flag is stored with a ten-year expiry and the method
                // reports true.
                await BlobCache.UserAccount.InsertObject("cache_appWurdeSchonmalGestartet", false,
                    DateTime.UtcNow.AddYears(10));
                return true;
            }
        }
    }
}
