/*
 * Android implementations of several app interfaces, registered with the Xamarin.Forms
 * DependencyService through the assembly attributes so shared code can resolve them. The
 * status-bar and brightness services reach the window through MainActivity.Instance, so they
 * depend on that activity having been created.
 */
using System;
using Education.Droid;
using Education.Interfaces;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(DeviceSettings))]
[assembly: Dependency(typeof(StatusBarStyleManager))]
[assembly: Dependency(typeof(BrightnessService))]
[assembly: Dependency(typeof(BaseUrl))]
[assembly: Dependency(typeof(DocumentViewer))]
namespace Education.Droid
{
    public class DeviceSettings : IDeviceSettings
    {
        public bool Frameless() => false;

        /// <summary>
        /// Always reports the medium size category, whatever the actual screen.
        /// </summary>
        public int SizeCategory() => DeviceSizes.SizeCategory.medium;

        public void OpenSettings() => CrossPermissions.Current.OpenAppSettings();
    }

    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        /// <summary>
        /// hexColor must be a string Color.FromHex understands, such as "#RRGGBB".
        /// </summary>
        public void SetColoredStatusBar(string hexColor) =>
            MainActivity.Instance.Window.SetStatusBarColor(Color.FromHex(hexColor).ToAndroid());

        public void SetWhiteStatusBar() => MainActivity.Instance.Window.SetStatusBarColor(Color.White.ToAndroid());
    }

    public class BrightnessService : IBrightnessService
    {
        /// <summary>
        /// Android reads ScreenBrightness as 0 to 1, and a negative value means the user's
        /// preferred brightness.
        /// </summary>
        public void SetBrightness(float brightness) => MainActivity.Instance.Window.Attributes.ScreenBrightness = brightness;

        public float GetBrightness() => MainActivity.Instance.Window.Attributes.ScreenBrightness;
    }

    public class BaseUrl : IBaseUrl
    {
        /// <summary>
        /// Points at the root of the APK's asset folder, used as the base for loading bundled
        /// files.
        /// </summary>
        public string Get() => "file:///android_asset/";
    }

    /// <summary>
    /// Hands a file to the device, which opens it with a fitting app.
    /// </summary>
    public class DocumentViewer : IDocumentViewer
    {
        /// <summary>
        /// filePath must be something the Uri constructor accepts, such as an absolute path. The
        /// launch task is not awaited.
        /// </summary>
        public void ShowDocumentFile(string filePath, string dialogTitle = "Datei öffnen mit") =>
            Xamarin.Essentials.Launcher.OpenAsync(new Uri(filePath));
    }
}
