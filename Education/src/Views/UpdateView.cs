/*
 * Lists the user's log entries and, when one is tapped, switches the parent tabbed view to the
 * messages, absences or calendar view and sends a MessagingCenter message named by that view's
 * localized title. OnResume loads the entries through DataUiManager, then sets the list's source
 * and the empty-state label on the main thread. RefreshContent just runs that load again. A failed
 * load is reported to App Center Crashes and is not shown to the user.
 */
using System;
using System.Linq;
using Education.DataController;
using Education.Localization;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Education.Views
{
    /// <summary>
    /// Handlet die Änderungen: was sich an Mitteilungen und Terminen geändert hat; ein
    /// angetippter Eintrag öffnet, worauf er verweist.
    /// </summary>
    public class UpdateView : TabContentView
    {
        private readonly CustomTabbedView _parent;
        private readonly SfListView _listView;
        /// <summary>
        /// Hidden until the first load finishes, then visible only when that load returned no
        /// entries. It sits above the list in the same layout.
        /// </summary>
        private readonly Label _noEntries = new Label { Text = AppResources.no_updates, IsVisible = false };

        public UpdateView(CustomTabbedView parent)
        {
            _parent = parent;
            Title = AppResources.Updates;
            // AutoFitMode.Height lets each row grow to fit its four stacked labels. The bindings
            // use property names, so they break silently if UserLogEntry renames BadgeText, Title,
            // Details or Date.
            _listView = new SfListView
            {
                StyleId = "updates_list",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = new DataTemplate(() =>
                {
                    var badge = new Label();
                    badge.SetBinding(Label.TextProperty, nameof(UserLogEntry.BadgeText));
                    var title = new Label { FontAttributes = FontAttributes.Bold };
                    title.SetBinding(Label.TextProperty, nameof(UserLogEntry.Title));
                    var details = new Label();
                    details.SetBinding(Label.TextProperty, nameof(UserLogEntry.Details));
                    var date = new Label();
                    date.SetBinding(Label.TextProperty, nameof(UserLogEntry.Date));
                    return new ViewCell { View = new StackLayout { Padding = 10, Children = { badge, title, details, date } } };
                })
            };
            // The "as" cast gives null for item data that is not a UserLogEntry, and Open ignores
            // null.
            _listView.ItemTapped += (s, e) => Open(e.ItemData as UserLogEntry);
            Content = new StackLayout { Children = { _noEntries, _listView } };
        }

        private void Open(UserLogEntry entry)
        {
            if (entry == null)
                return;
            // Every type other than Message and Absence goes to the calendar branch.
            if (entry.Type == UserLogEntryType.Message)
            {
                _parent.SwitchContentView(typeof(MessageView), AppResources.Messages);
                // Subscribers must listen on Application.Current under the same localized resource
                // string, because the message name is the view's title.
                MessagingCenter.Send(Application.Current, AppResources.Messages, true);
            }
            else if (entry.Type == UserLogEntryType.Absence)
            {
                _parent.SwitchContentView(typeof(AbsencesView), AppResources.Absences);
                MessagingCenter.Send(Application.Current, AppResources.Absences, true);
            }
            else
            {
                // DateTime.MinValue marks an unset AnchorDate. For example, an entry with no
                // anchor opens the calendar at its Created time.
                _parent.SwitchContentView(typeof(CalendarView), AppResources.Calendar,
                    entry.AnchorDate == DateTime.MinValue ? entry.Created : entry.AnchorDate);
                MessagingCenter.Send(Application.Current, AppResources.Calendar, true);
            }
        }

        /// <summary>
        /// Because this is async void, callers such as RefreshContent return before the entries
        /// arrive.
        /// </summary>
        public override async void OnResume()
        {
            try
            {
                var entries = await DataUiManager.Instance.GetUserLogEntries();
                // Marshals the list and label updates onto the UI thread, whatever thread the
                // await resumed on.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _listView.ItemsSource = entries;
                    _noEntries.IsVisible = !entries.Any();
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public override void RefreshContent()
        {
            OnResume();
        }
    }
}
