/*
 * Keeps one process-wide settings object that supplies the paths, client credentials and app id
 * the web-service code reads. A derived class must call Initialize<T> before anything reads
 * Instance, or Instance returns null.
 */
namespace EducationCore.DataControllerCore
{
    /// <summary>
    /// The web-service paths and client credentials; a derived class supplies and persists them.
    /// </summary>
    public abstract class WSSettingsCore
    {
        protected static WSSettingsCore _instance;

        /// <summary>
        /// Each call replaces the shared instance with a new T, so the last call wins.
        /// </summary>
        protected static void Initialize<T>() where T : WSSettingsCore, new()
        {
            _instance = new T();
        }

        public static WSSettingsCore Instance
        {
            get { return _instance; }
        }

        public abstract string UrlPathAPI { get; set; }

        public abstract string UrlPathAPIECS { get; set; }

        public abstract string AuthWSClientId { get; set; }

        public abstract string AuthWSClientIdECS { get; set; }

        public abstract string AuthWSClientSecret { get; set; }

        public abstract string UrlToken { get; set; }

        public abstract string UrlTokenECS { get; set; }

        public abstract string UrlUser { get; set; }

        public abstract string AppGuid { get; }
    }
}
