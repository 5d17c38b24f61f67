using System.IO;
using Akavache;
using Education.Configuration;
using Education.DataController;
using Education.Pages;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Education
{
    public class App : Application
    {
        /// <summary>
        /// The app's config file; the Android head ships it as an asset, this assembly embeds it.
        /// </summary>
        public const string ConfigurationFileName = "de.valdalor.app.education.config.json";

        private static AppConfiguration _appConfiguration;

        /// <summary>
        /// The app's configuration (styles, logos, environment), read from its config file.
        /// </summary>
        public static AppConfiguration AppConfiguration
        {
            get
            {
                if (_appConfiguration == null)
                {
                    using (var stream = typeof(App).Assembly.GetManifestResourceStream(ConfigurationFileName))
                    using (var reader = new StreamReader(stream))
                        _appConfiguration = JsonConvert.DeserializeObject<AppConfiguration>(reader.ReadToEnd());
                }
                return _appConfiguration;
            }
        }

        /// <summary>
        /// The theme the app is shown in.
        /// </summary>
        public static OSAppTheme OSAppTheme { get; private set; }

        public App()
        {
            OSAppTheme = RequestedTheme;
            RequestedThemeChanged += (s, e) => OSAppTheme = e.RequestedTheme;
            BlobCache.ApplicationName = AppConfiguration.AppEnvironment.CacheKey;
            DataManagerComp.Initialize();
            SwitchToLoginPage();
        }

        public void SwitchToLoginPage()
        {
            MainPage = new NavigationPage(new LoginPage());
        }

        public void SwitchToMainPage()
        {
            MainPage = new NavigationPage(new MainPage());
        }

        public void SwitchToChangePasswordPage()
        {
            MainPage = new NavigationPage(new ChangePasswordPage());
        }

        public void SwitchToChangeMailPage()
        {
            MainPage = new NavigationPage(new ChangeMailPage());
        }
    }
}
