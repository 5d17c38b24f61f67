using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Education.Helpers
{
    /// <summary>
    /// The app's own settings, persisted through Plugin.Settings; each getter returns its default
    /// until a value has been stored under its key.
    /// </summary>
    public static class Settings
    {
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        private const string UseEcsKey = "use_ecs_key";
        private const string CurrentApiVersionKey = "current_api_version_key";
        private const string RememberMeKey = "remember_me_key";
        private const string PushBehaviorKey = "push_behavior_key";
        private const string AutomaticDataCleanupKey = "automatic_data_cleanup_key";
        private const string AutomaticDataCleanupAfterDaysKey = "automatic_data_cleanup_after_days_key";

        /// <summary>
        /// True when the server is of the ECS generation; the VOs choose their JSON fields by it.
        /// </summary>
        public static bool UseECS
        {
            get { return AppSettings.GetValueOrDefault(UseEcsKey, false); }
            set { AppSettings.AddOrUpdateValue(UseEcsKey, value); }
        }

        /// <summary>
        /// The server's API version (yyyyMM).
        /// </summary>
        public static int CurrentApiVersion
        {
            get { return AppSettings.GetValueOrDefault(CurrentApiVersionKey, 0); }
            set { AppSettings.AddOrUpdateValue(CurrentApiVersionKey, value); }
        }

        public static bool RememberMe
        {
            get { return AppSettings.GetValueOrDefault(RememberMeKey, false); }
            set { AppSettings.AddOrUpdateValue(RememberMeKey, value); }
        }

        /// <summary>
        /// Whether push notifications are to be registered.
        /// </summary>
        public static bool PushBehavior
        {
            get { return AppSettings.GetValueOrDefault(PushBehaviorKey, true); }
        }

        public static bool AutomaticDataCleanup
        {
            get { return AppSettings.GetValueOrDefault(AutomaticDataCleanupKey, false); }
            set { AppSettings.AddOrUpdateValue(AutomaticDataCleanupKey, value); }
        }

        public static int AutomaticDataCleanupAfterDays
        {
            get { return AppSettings.GetValueOrDefault(AutomaticDataCleanupAfterDaysKey, 30); }
            set { AppSettings.AddOrUpdateValue(AutomaticDataCleanupAfterDaysKey, value); }
        }
    }
}
