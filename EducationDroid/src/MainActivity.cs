/*
 * Hosts the Xamarin.Forms app on Android. OnCreate initializes Forms and its plugins, publishes
 * the activity through the static Instance, reads the app configuration JSON, stores a push
 * message type from the launch intent in settings, loads App, then styles the status bar from the
 * configuration and picks a theme by device size category. OnActivityResult completes an
 * image-pick task that the caller must create before starting a pick with PickImageId. Permission
 * results are passed on to Xamarin.Essentials and Plugin.Permissions, and OnResume and OnPause
 * switch a foreground flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Views;
using EducationCore.ServiceInterface;

using Application = Xamarin.Forms.Application;
using Newtonsoft.Json;
using Plugin.Settings;
using Education.Configuration;
using Education.Interfaces;
using Plugin.CurrentActivity;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidX.Core.App;
using AndroidX.AppCompat.App;
using Acr.UserDialogs;

namespace Education.Droid
{
    [Activity(Label = "Education", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_round_launcher",
      ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme = "@style/MainTheme", ScreenOrientation = ScreenOrientation.FullUser)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        const string TAG = "MainActivity";
        const string FIREBASE_APP_ID = "YOUR_FIREBASE_APP_ID";
        const string DEFAULT_TITLE = "Education";
        /// <summary>
        /// Request code that OnActivityResult matches to tell an image pick apart from other
        /// activity results.
        /// </summary>
        public static readonly int PickImageId = 1000;
        /// <summary>
        /// Set to true in OnResume and false in OnPause, so it reflects whether the activity is in
        /// the foreground.
        /// </summary>
        private bool _isActive = true;
        internal static MainActivity Instance { get; private set; }

        /// <summary>
        /// Must be assigned before the pick activity starts; OnActivityResult calls SetResult on it
        /// with no null check, and a second SetResult on an already completed source throws.
        /// </summary>
        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { set; get; }

        public static Context AndroidContext
        {
            get;
            private set;
        }

        protected override void OnResume()
        {
            base.OnResume();
            _isActive = true;
            // resume tasks that should take place when the
            // app moves to the foreground.
         }

        protected override void OnPause()
        {
            base.OnPause();
            _isActive = false;
            // halt tasks that should only take place while
            // the app is in the foreground.
        }

        protected override void OnCreate(Bundle bundle)
        {
            // The toolbar layout is assigned before base.OnCreate so the Forms activity can use it
            // while it sets itself up.
            ToolbarResource = Resource.Layout.toolbar;

            base.OnCreate(bundle);

            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            CrossCurrentActivity.Current.Activity = this;

            // Required for shape custom rendering
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            global::Xamarin.Forms.Forms.Init(this, bundle); //  (req) init forms
            Xamarin.Essentials.Platform.Init(this, bundle);

            global::Xamarin.FormsMaps.Init(this, bundle);   //  (req) init maps 
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();
            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();
            Syncfusion.XForms.Android.PopupLayout.SfPopupLayoutRenderer.Init();

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            // The lambda reads Instance only when a dialog is shown, so assigning Instance a few
            // lines later is enough if no dialog appears before that point.
            UserDialogs.Init(() => Instance);

            // Transparent solves strange default highlight color on Android 5.0 and higher devices
            typeof(Color).GetProperty("Accent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).SetValue(null, Color.Transparent);

            Instance = this;

            FileStorage fileStorage = new FileStorage();
            // The configuration is read and deserialized once, and the status bar branches below
            // use it; a missing AppStyle section there would throw.
            var config = JsonConvert.DeserializeObject<AppConfiguration>(fileStorage.ReadAsString("de.valdalor.app.education.config.json"));

            // A push message type is read from the intent only when the google_app_id resource
            // equals FIREBASE_APP_ID.
            if(GetString(Resource.String.google_app_id) == FIREBASE_APP_ID)
            {
                // "-1" stands for no type, both when the extra is absent and for "alert"
                // notifications, which NotificationHelper tags with "-1"; only other types are
                // saved.
                string messageType = Intent.GetStringExtra(VOs.Register.PUSH_MESSAGE_TYPE) ?? "-1";

                if (messageType != "-1")
                {
                    CrossSettings.Current.AddOrUpdateValue(VOs.Register.PUSH_MESSAGE_TYPE, messageType);
                }
            }

            // The status bar is styled after LoadApplication.
            LoadApplication(new App());
            
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var uiFlags = (int)Window.DecorView.SystemUiVisibility; // Ensure that old UiFlags are not lost!

                // When the masked UiMode bits equal 32, the dark-mode toolbar setting is used;
                // otherwise the light-mode one.
                if (((int)CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & 48) == 32)
                {
                    // A Dark text colour sets LightStatusBar, which makes the system draw dark
                    // icons. Any other value clears the flag, so earlier flags are kept and only
                    // this bit changes.
                    if (config.AppStyle.DarkMode.Toolbar.StatusbarTextColor == StatusBarColorType.Dark)
                    {
                        uiFlags |= (int)SystemUiFlags.LightStatusBar;
                    }
                    else
                    {
                        uiFlags &= ~(int)SystemUiFlags.LightStatusBar;
                    }

                }
                else
                {
                    if (config.AppStyle.LightMode.Toolbar.StatusbarTextColor == StatusBarColorType.Dark)
                    {
                        uiFlags |= (int)SystemUiFlags.LightStatusBar;
                    }
                    else
                    {
                        uiFlags &= ~(int)SystemUiFlags.LightStatusBar;
                    }
                }

                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiFlags;
            }

            // The status bar colour takes the primary background hex from the same dark or light
            // section, chosen by the same UiMode test.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                if (((int)CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & 48) == 32)
                {
                    Window.SetStatusBarColor(Color.FromHex(config.AppStyle.DarkMode.StandardColors.Background.Primary).ToAndroid());
                }
                else
                {
                    Window.SetStatusBarColor(Color.FromHex(config.AppStyle.LightMode.StandardColors.Background.Primary).ToAndroid());
                }
            }

            // Change theme immediately on start
            int size = DependencyService.Get<IDeviceSettings>().SizeCategory();

            // The first bound above the size wins. For example, a size at least small but below
            // medium gets TOCStyleSmall, and anything at or above x_large gets TOCStyleVeryLarge.
            if (size < DeviceSizes.SizeCategory.small)
            {
                SetTheme(Resource.Style.TOCStyleVerySmall);
            }
            else if (size < DeviceSizes.SizeCategory.medium)
            {
                SetTheme(Resource.Style.TOCStyleSmall);
            }
            else if (size < DeviceSizes.SizeCategory.large)
            {
                SetTheme(Resource.Style.TOCStyleStandard);
            }
            else if (size < DeviceSizes.SizeCategory.x_large)
            {
                SetTheme(Resource.Style.TOCStyleLarge);
            }
            else
            {
                SetTheme(Resource.Style.TOCStyleVeryLarge);
            }
        }

        /// <summary>
        /// Returns true only for ConnectionResult.Success. Any other code returns false, and if the
        /// error cannot be resolved by the user the activity is also finished.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);

            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    GoogleApiAvailability.Instance.GetErrorString(resultCode);
                }
                else
                {
                    Finish();
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            if (requestCode == PickImageId)
            {
                // A cancelled pick or a missing intent completes the task with null, so awaiting
                // callers always get a result for a PickImageId request.
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    Android.Net.Uri uri = intent.Data;
                    Stream stream = ContentResolver.OpenInputStream(uri);

                    // Set the stream as the completion of the Task
                    PickImageTaskCompletionSource.SetResult(stream);
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }

        /// <summary>
        /// The same permission result is passed to both Xamarin.Essentials and Plugin.Permissions,
        /// so requests made through either library are completed.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }


}
