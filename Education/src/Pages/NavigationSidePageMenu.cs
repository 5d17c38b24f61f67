/*
 * Builds the item lists for a side navigation drawer: a main list, in which one entry is
 * highlighted according to a stored push-message type, and a fixed list of three additional
 * entries. Each entry holds a display name, an icon name and a colour parsed from a hex string.
 * Each raises PropertyChanged when a property is set to a different value, so bound views can
 * restyle an entry after it is built. The main list reads the stored setting and the absences flag
 * only once, in its constructor. Colours and icon names come from the app configuration and are
 * captured when each list type's static fields are initialised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Education.Core;
using Syncfusion.SfNavigationDrawer.XForms;
using Xamarin.Essentials;
using Education.DataController;
using Education.VOs;
using Plugin.Settings;
using Syncfusion.SfCalendar.XForms;
using Education.Localization;

namespace Education.Pages
{
    /// <summary>
    /// One row of the main menu, bound by name to EntryName, EntryIconName and EntryColor.
    /// </summary>
    public class menuEntries : INotifyPropertyChanged
    {

        private string entryName;
        private string entryIconName;
        private Color entryColor;

        /// <summary>
        /// The constructor sets the backing fields directly, so it raises no change events. The
        /// color argument is a hex string parsed by Color.FromHex, for example a configured primary
        /// colour such as "#FF8800".
        /// </summary>
        public menuEntries(string name, string iconName, string color)
        {
          
            entryName = name;
            entryIconName = iconName;
            entryColor = Color.FromHex(color);
        }

        public string EntryName
        {
            get { return entryName; }
            set
            {
                // The inequality check skips the event when the same text is assigned again, so
                // re-setting an unchanged name does not make bound views refresh.
                if (entryName != value)
                {
                    entryName = value;
                    RaisedOnPropertyChanged("EntryName");
                }
            }
        }

        public Color EntryColor
        {
            get { return entryColor; }
            set
            {
                // Color is a struct compared by value, so an event fires only when a colour
                // component actually differs.
                if (entryColor != value)
                {
                    entryColor = value;
                    RaisedOnPropertyChanged("EntryColor");
                }
            }
        }

        public string EntryIconName
        {
            get { return entryIconName; }
            set
            {
                if (entryIconName != value)
                {
                    entryIconName = value;
                    RaisedOnPropertyChanged("EntryIconName");
                }
            }
        }
        #region RaisedOnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so that callers can also raise a change for any property name. With no
        /// subscribers the handler is null and the call does nothing.
        /// </summary>
        public void RaisedOnPropertyChanged(string _PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(_PropertyName));
        }
        #endregion
    }

    /// <summary>
    /// The main menu list. Its content is chosen once in the constructor from three fixed tables,
    /// one for each possible highlighted entry.
    /// </summary>
    public class menuList : ObservableCollection<menuEntries>, INotifyPropertyChanged
    {

        /// <summary>
        /// Static initialisers run once for the type, so a theme change after first use does not
        /// update these colours. Each list built later reuses them.
        /// </summary>
        private static string unselectedEntryColor = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary : App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary;
        private static string selectedEntryColor = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor : App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor;
        //======================= Icons ======================= 
        private static string unselectedDashboardIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Dashboard_Black.Name : App.AppConfiguration.AppStyle.Icons.Dashboard_Black.Name;
        /// <summary>
        /// Each navigable section has a selected and an unselected icon name. Calendar and Absences
        /// have only one, so they are never shown as highlighted.
        /// </summary>
        private static string selectedDashboardIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Dashboard_Orange.Name : App.AppConfiguration.AppStyle.Icons.Dashboard_Orange.Name;
        private static string unselectedMessagesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Messages_Black.Name : App.AppConfiguration.AppStyle.Icons.Messages_Black.Name;
        private static string selectedMessagesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Messages_Orange.Name : App.AppConfiguration.AppStyle.Icons.Messages_Orange.Name;
        private static string calendarIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Calendar_Black.Name : App.AppConfiguration.AppStyle.Icons.Calendar_Black.Name;
        private static string absencesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Absences_Black.Name : App.AppConfiguration.AppStyle.Icons.Absences_Black.Name;
        private static string unselectedUpdatesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Updates_Black.Name : App.AppConfiguration.AppStyle.Icons.Updates_Black.Name;
        private static string selectedUpdatesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Updates_Orange.Name : App.AppConfiguration.AppStyle.Icons.Updates_Orange.Name;
        //======================= Icons End =======================

        private readonly string[,] menuEntriesDashboard =
        {
            {AppResources.Dashboard, selectedDashboardIcon, selectedEntryColor},
            {AppResources.Messages, unselectedMessagesIcon, unselectedEntryColor },
            {AppResources.Calendar, calendarIcon, unselectedEntryColor },
            {AppResources.Absences, absencesIcon, unselectedEntryColor },
            {AppResources.Updates, unselectedUpdatesIcon, unselectedEntryColor }
        };
        /// <summary>
        /// All three tables keep the same row order: 0 Dashboard, 1 Messages, 2 Calendar, 3
        /// Absences, 4 Updates. Only the highlighted row's icon and colour differ. Columns are
        /// name, icon name and hex colour, the order the menuEntries constructor expects.
        /// </summary>
        private readonly string[,] menuEntriesUpdates =
        {
            {AppResources.Dashboard, unselectedDashboardIcon , unselectedEntryColor },
            {AppResources.Messages, unselectedMessagesIcon, unselectedEntryColor },
            {AppResources.Calendar, calendarIcon, unselectedEntryColor },
            {AppResources.Absences, absencesIcon, unselectedEntryColor },
            {AppResources.Updates, selectedUpdatesIcon, selectedEntryColor }
        };

        /// <summary>
        /// Table used when the stored push type is "message", with the Messages row highlighted.
        /// </summary>
        private readonly string[,] menuEntriesMessages =
        {
            {AppResources.Dashboard, unselectedDashboardIcon , unselectedEntryColor },
            {AppResources.Messages, selectedMessagesIcon, selectedEntryColor },
            {AppResources.Calendar, calendarIcon, unselectedEntryColor },
            {AppResources.Absences, absencesIcon, unselectedEntryColor },
            {AppResources.Updates, unselectedUpdatesIcon, unselectedEntryColor }
        };
        /// <summary>
        /// The stored push type picks the table, and DataUiManager.Instance.CreateAbsencesOption
        /// decides whether the Absences row is included.
        /// </summary>
        public menuList()
        {

            // When the setting is absent, the default "-1" matches neither case below, so the
            // Dashboard table is used.
            string tmpType = CrossSettings.Current.GetValueOrDefault(Register.PUSH_MESSAGE_TYPE, "-1");
            // Equals here is an ordinal, case-sensitive comparison, so a value such as "Message"
            // also falls through to the Dashboard table.
            if ((tmpType.Equals("message")))
            {
                // With the absences option off, the list gets four entries: Dashboard, Messages,
                // Calendar and Updates.
                if (!DataUiManager.Instance.CreateAbsencesOption)
                {
                    for (int i = 0; i < menuEntriesMessages.GetLength(0); i++)
                    {

                        // Index 3 is the Absences row, identified only by position. Reordering the
                        // tables would make this drop a different entry.
                        if (i != 3)
                        {
                            var item = new menuEntries(menuEntriesMessages[i, 0], menuEntriesMessages[i, 1], menuEntriesMessages[i, 2]);
                            this.Add(item);
                        }
                    }
                }
                else
                {
                    // With the option on, all five rows are added in table order.
                    for (int i = 0; i < menuEntriesMessages.GetLength(0); i++)
                    {
                        var item = new menuEntries(menuEntriesMessages[i, 0], menuEntriesMessages[i, 1], menuEntriesMessages[i, 2]);
                        this.Add(item);
                    }
                }
            }
            else if ((tmpType.Equals("appointment")))
            {
                // The "appointment" type highlights Updates. The same absences rule applies, with
                // row 3 skipped when the option is off.
                if (!DataUiManager.Instance.CreateAbsencesOption)
                {
                    for (int i = 0; i < menuEntriesUpdates.GetLength(0); i++)
                    {

                        if (i != 3)
                        {
                            var item = new menuEntries(menuEntriesUpdates[i, 0], menuEntriesUpdates[i, 1], menuEntriesUpdates[i, 2]);
                            this.Add(item);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < menuEntriesUpdates.GetLength(0); i++)
                    {
                        var item = new menuEntries(menuEntriesUpdates[i, 0], menuEntriesUpdates[i, 1], menuEntriesUpdates[i, 2]);
                        this.Add(item);
                    }
                }
            }
            else
            {
                // Any other stored value, including the "-1" default, highlights Dashboard.
                if (!DataUiManager.Instance.CreateAbsencesOption)
                {
                    for (int i = 0; i < menuEntriesDashboard.GetLength(0); i++)
                    {

                        if (i != 3)
                        {
                            var item = new menuEntries(menuEntriesDashboard[i, 0], menuEntriesDashboard[i, 1], menuEntriesDashboard[i, 2]);
                            this.Add(item);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < menuEntriesDashboard.GetLength(0); i++)
                    {
                        var item = new menuEntries(menuEntriesDashboard[i, 0], menuEntriesDashboard[i, 1], menuEntriesDashboard[i, 2]);
                        this.Add(item);
                    }
                }

            }
        }

    }
    /// <summary>
    /// Same structure as menuEntries, but the properties carry an Additional prefix, so bindings
    /// for this list must use those names.
    /// </summary>
    public class AdditionalmenuEntries : INotifyPropertyChanged
    {

        private string entryName;
        private string entryIconName;
        private Color entryColor;

        /// <summary>
        /// The colour is again parsed from a hex string by Color.FromHex. Like menuEntries, the
        /// constructor raises no events.
        /// </summary>
        public AdditionalmenuEntries(string name, string iconName, string color)
        {
            entryName = name;
            entryIconName = iconName;
            entryColor = Color.FromHex(color);
        }

        /// <summary>
        /// The event name passed matches the property name, which bindings need in order to
        /// refresh.
        /// </summary>
        public Color AdditionalEntryColor
        {
            get { return entryColor; }
            set
            {
                if (entryColor != value)
                {
                    entryColor = value;
                    RaisedOnPropertyChanged("AdditionalEntryColor");
                }
            }
        }

        public string AdditionalEntryName
        {
            get { return entryName; }
            set
            {
                if (entryName != value)
                {
                    entryName = value;
                    RaisedOnPropertyChanged("AdditionalEntryName");
                }
            }
        }

        public string AdditionalEntryIconName
        {
            get { return entryIconName; }
            set
            {
                if (entryIconName != value)
                {
                    entryIconName = value;
                    RaisedOnPropertyChanged("AdditionalEntryIconName");
                }
            }
        }
        #region RaisedOnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name. It does nothing while no handler is attached.
        /// </summary>
        public void RaisedOnPropertyChanged(string _PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(_PropertyName));
        }
        #endregion
    }

    /// <summary>
    /// The secondary drawer list: More, Info and Logout, all in the unselected text colour, with no
    /// highlighted state.
    /// </summary>
    public class AdditionalmenuList : ObservableCollection<AdditionalmenuEntries>, INotifyPropertyChanged
    {

        /// <summary>
        /// Evaluated once per type from the theme at that moment, like the colours in menuList.
        /// </summary>
        private static string unselectedEntryColor = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary : App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary;
        //======================= Icons ======================= 
        private static string settingsIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Settings_Black.Name : App.AppConfiguration.AppStyle.Icons.Settings_Black.Name;
        private static string infoIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Info_Black.Name : App.AppConfiguration.AppStyle.Icons.Info_Black.Name;
        private static string logoutIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Logout_Black.Name : App.AppConfiguration.AppStyle.Icons.Logout_Black.Name;
        //======================= Icons End =======================

        private readonly string[,] AdditionalmenuEntries =
        {
            {AppResources.More, settingsIcon, unselectedEntryColor },
            {AppResources.Info, infoIcon , unselectedEntryColor },
            {AppResources.Logout, logoutIcon , unselectedEntryColor },
        };

        /// <summary>
        /// Adds one entry per table row, so the list always has exactly three items, in table
        /// order.
        /// </summary>
        public AdditionalmenuList()
        {
            for (int i = 0; i < AdditionalmenuEntries.GetLength(0); i++)
            {
                // The field AdditionalmenuEntries shares its name with the entry type. Indexing
                // reads the string table, while new constructs the entry class.
                var item = new AdditionalmenuEntries(AdditionalmenuEntries[i, 0], AdditionalmenuEntries[i, 1], AdditionalmenuEntries[i, 2]);
                this.Add(item);
            }

        }

    }
}
