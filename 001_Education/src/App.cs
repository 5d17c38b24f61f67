using Education.Configuration;
using Xamarin.Forms;

namespace Education
{
    public class App : Application
    {
        /// <summary>
        /// The app's configuration (styles, logos, environment), read from its config file.
        /// </summary>
        public static AppConfiguration AppConfiguration { get; private set; }

        /// <summary>
        /// The theme the app is shown in.
        /// </summary>
        public static OSAppTheme OSAppTheme { get; private set; }
    }
}
