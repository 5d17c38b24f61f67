/*
 * Represents one entry in a user's activity log and derives from it what a list row shows. The
 * entry type selects a localized badge label and two colors, PrimaryColor and BadgeColor. The
 * colors are read as hex strings from the app's style configuration for the current light or dark
 * theme. Date formats the creation time in the current culture, and Details flattens the key/value
 * messages into lines.
 */
using System;
using System.Collections.Generic;
using Education.Helpers;
using Education.Localization;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Education.VOs
{
    public class UserLogEntry
    {
        public DateTime Created { get; set; }
        public List<string> Messages { get; set; }
        /// <summary>
        /// Details renders these key/value pairs. A null map is skipped there.
        /// </summary>
        public Dictionary<string, string> MessagesKeyValue { get; set; }
        /// <summary>
        /// Type drives BadgeText, BadgeGround and BadgeColor.
        /// </summary>
        public UserLogEntryType Type { get; set; }
        public string Title { get; set; }
        public UserLogEntryAction Action { get; set; }
        public Guid RelatedKey { get; set; }
        public string Anchor { get; set; }
        public DateTime AnchorDate { get; set; }
        public bool IsRead { get; set; }

        /// <summary>
        /// Created takes the local time of construction. Both message collections start empty, so
        /// readers need no null check unless a caller assigns null.
        /// </summary>
        public UserLogEntry()
        {
            Created = DateTime.Now;
            Messages = new List<string>();
            MessagesKeyValue = new Dictionary<string, string>();
        }

        /// <summary>
        /// Uses the short date pattern "d" and the 24-hour "HH:mm" in the current thread culture,
        /// joined by " // ". A space and the timesuffix resource follow, so a time of 14:05 appears
        /// as "14:05 " plus that suffix.
        /// </summary>
        public string Date => Created.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture) + " // " + Created.ToString("HH:mm", System.Threading.Thread.CurrentThread.CurrentCulture) + " " + AppResources.timesuffix;

        /// <summary>
        /// Covers six entry types. Any other value gives an empty string.
        /// </summary>
        public string BadgeText
        {
            get
            {
                string badge_text = string.Empty;

                switch (Type)
                {
                    case UserLogEntryType.Message:
                        badge_text = AppResources.badge_message;
                        break;
                    case UserLogEntryType.Operation:
                        badge_text = AppResources.badge_operation;
                        break;
                    case UserLogEntryType.Event:
                        badge_text = AppResources.badge_event;
                        break;
                    case UserLogEntryType.PracticalTrainingUnit:
                        badge_text = AppResources.badge_practicaltrainingunit;
                        break;
                    case UserLogEntryType.Absence:
                        badge_text = AppResources.badge_absence;
                        break;
                    case UserLogEntryType.Vacation:
                        badge_text = AppResources.badge_vacation;
                        break;
                }
                return badge_text;
            }
        }

        /// <summary>
        /// The theme and configuration are read on every get, so a theme switch shows on the next
        /// read. Vacation and any unlisted type keep the default-constructed Color.
        /// </summary>
        public Color BadgeGround
        {
            get
            {
                Color badge_ground = new Color();

                switch (Type)
                {
                    case UserLogEntryType.Message:
                        // Color.FromHex parses the configured string. The Dark branch is taken
                        // only when App.OSAppTheme is exactly Dark, so Light and Unspecified use
                        // the light palette.
                        badge_ground = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Message.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Message.PrimaryColor);
                        break;
                    case UserLogEntryType.Event:
                        badge_ground = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor);
                        break;
                    case UserLogEntryType.Operation:
                        badge_ground = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Operation.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Operation.PrimaryColor);
                        break;
                    case UserLogEntryType.PracticalTrainingUnit:
                        badge_ground = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.PracticalTrainingUnit.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.PracticalTrainingUnit.PrimaryColor);
                        break;
                    case UserLogEntryType.Absence:
                        badge_ground = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Absence.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Absence.PrimaryColor);
                        break;
                }
                return badge_ground;
            }
        }

        /// <summary>
        /// Uses the same selection as BadgeGround but reads each style's BadgeColor string.
        /// Vacation again keeps the default-constructed Color.
        /// </summary>
        public Color BadgeColor
        {
            get
            {
                Color badge_color = new Color();

                switch (Type)
                {
                    case UserLogEntryType.Message:
                        badge_color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Message.BadgeColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Message.BadgeColor);
                        break;
                    case UserLogEntryType.Event:
                        badge_color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.BadgeColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.BadgeColor);
                        break;
                    case UserLogEntryType.Operation:
                        badge_color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Operation.BadgeColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Operation.BadgeColor);
                        break;
                    case UserLogEntryType.PracticalTrainingUnit:
                        badge_color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.PracticalTrainingUnit.BadgeColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.PracticalTrainingUnit.BadgeColor);
                        break;
                    case UserLogEntryType.Absence:
                        badge_color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Absence.BadgeColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Absence.BadgeColor);
                        break;
                }
                return badge_color;
            }
        }

        /// <summary>
        /// Each entry adds a line break and then its value. Unless the key is exactly "new"
        /// (ordinal, case-sensitive), a line with the key comes before the value. Entries follow
        /// the dictionary's enumeration order, so a non-empty result starts with a line break. For
        /// example, {"new": "A", "Status": "B"} gives NewLine A NewLine Status NewLine B.
        /// </summary>
        public string Details
        {
            get
            {
                string details = string.Empty;
                if (MessagesKeyValue != null)
                {
                    foreach (KeyValuePair<string, string> entry in MessagesKeyValue)
                    {
                        if (entry.Key.Equals("new"))
                            details += Environment.NewLine + entry.Value;
                        else
                        {
                            details += Environment.NewLine + entry.Key;
                            details += Environment.NewLine + entry.Value;
                        }
                    }
                }

                // The assembled text, which may be empty, goes through StringHelper.UnicodeString
                // before it is returned.
                return StringHelper.UnicodeString(details);
            }
        }
    }
}
