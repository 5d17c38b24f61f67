/*
 * Builds a scrolling column of tiles that sum up the next event, operation and vacation and count
 * unread messages and updates. Tapping a tile switches the parent tabbed view to its tab. The
 * labels start empty, and only Refresh fills them, run from OnResume. Refresh loads two months of
 * appointments from the start of this month and picks the first upcoming one of each type. It then
 * loads messages and user log entries and writes every label on the main thread. The next event
 * and operation are stored on DataUiManager, while the vacation stays in _vacation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Education.DataController;
using Education.Localization;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Education.Views
{
    /// <summary>
    /// Handlet die Übersicht: was als Nächstes ansteht (Ereignis, Einsatz, Urlaub) und was neu ist
    /// (Mitteilungen, Änderungen); jede Kachel öffnet ihren Bereich.
    /// </summary>
    public class DashboardView : TabContentView
    {
        private readonly Label _nextEvent = new Label();
        private readonly Label _nextOperation = new Label();
        private readonly Label _nextVacation = new Label();
        private readonly Label _newMessages = new Label();
        private readonly Label _newUpdates = new Label();

        /// <summary>
        /// Owning tabbed view. The tiles call its SwitchContentView.
        /// </summary>
        private readonly CustomTabbedView _parent;

        public DashboardView(CustomTabbedView parent)
        {
            _parent = parent;
            Title = AppResources.Dashboard;
            // The three calendar tiles get delegates rather than values, so each tap reads what
            // the latest Refresh found. The absences tile has no text label.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = Register.GlobalPadding,
                    Children =
                    {
                        Tile("dashboard_next_event", AppResources.EventPlan, _nextEvent, typeof(CalendarView), AppResources.Calendar, () => DataUiManager.Instance.NextEvent),
                        Tile("dashboard_next_operation", AppResources.OperationalPlan, _nextOperation, typeof(CalendarView), AppResources.Calendar, () => DataUiManager.Instance.NextOperation),
                        Tile("dashboard_next_vacation", AppResources.vacation, _nextVacation, typeof(CalendarView), AppResources.Calendar, () => _vacation),
                        Tile("dashboard_messages", AppResources.Messages, _newMessages, typeof(MessageView), AppResources.Messages),
                        Tile("dashboard_updates", AppResources.Updates, _newUpdates, typeof(UpdateView), AppResources.Updates),
                        Tile("dashboard_absences", AppResources.Absences, null, typeof(AbsencesView), AppResources.Absences)
                    }
                }
            };
        }

        /// <summary>
        /// Next upcoming vacation from the latest Refresh, written on the main thread and read when
        /// the vacation tile is tapped. It stays null before the first Refresh and when none is
        /// found.
        /// </summary>
        private AppointmentBase _vacation;

        /// <summary>
        /// A tile with its heading and text; a tap opens its tab (the calendar at the appointment's
        /// date) and sends the menu message that marks it in the drawer.
        /// </summary>
        private View Tile(string styleId, string heading, Label text, Type tab, string menuMessage, Func<AppointmentBase> appointment = null)
        {
            var tile = new StackLayout { StyleId = styleId, AutomationId = styleId, Padding = 10 };
            tile.Children.Add(new Label { Text = heading, FontAttributes = FontAttributes.Bold });
            // A null label leaves the tile with only its heading.
            if (text != null)
                tile.Children.Add(text);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                // With no delegate, or a null appointment, the date is null and the calendar keeps
                // its cached instance. An appointment starting on 5 May passes that date, so
                // SwitchContentView builds a new calendar that opens on May.
                _parent.SwitchContentView(tab, menuMessage, appointment?.Invoke()?.From);
                // menuMessage is both the title given to SwitchContentView and the MessagingCenter
                // message name, sent with Application.Current as sender and true as argument.
                MessagingCenter.Send(Application.Current, menuMessage, true);
            };
            tile.GestureRecognizers.Add(tap);
            return new Frame { Content = tile, Margin = new Thickness(0, 0, 0, 10) };
        }

        /// <summary>
        /// Returns the fallback text for null. Otherwise it gives the short date plus the subject,
        /// or the description when the subject is null. The result is trimmed, so a missing text
        /// leaves no trailing space.
        /// </summary>
        private static string Describe(AppointmentBase appointment, string none)
        {
            if (appointment == null)
                return none;
            return $"{appointment.From:d} {appointment.Subject ?? appointment.Description}".Trim();
        }

        public override async void OnResume()
        {
            // An exception at any loading step is reported, and the labels keep their previous
            // text.
            try
            {
                await Refresh();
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

        private async Task Refresh()
        {
            // First day of the current month: on 17 March, 1 - 17 = -16 days gives 1 March.
            var start = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            // Two months are loaded, from 1 March to 30 April 23:59:59 for example, so an
            // appointment next month can still be found.
            await DataUiManager.Instance.LoadCalendarAppointmentsAsync(start, start.AddMonths(2).AddSeconds(-1), true);
            // Only appointments that have not yet ended count, so one running now still qualifies.
            // The sort makes FirstOrDefault return the earliest start.
            var appointments = (DataUiManager.Instance.CalendarAppointments(start) ?? Enumerable.Empty<AppointmentBase>())
                .Where(a => a.To >= DateTime.Now).OrderBy(a => a.From).ToList();
            // Stored on DataUiManager, where the event and operation tiles read them back when
            // tapped.
            DataUiManager.Instance.NextEvent = appointments.FirstOrDefault(a => a.Type == AppointmentType.Event);
            DataUiManager.Instance.NextOperation = appointments.FirstOrDefault(a => a.Type == AppointmentType.Operation);

            await DataUiManager.Instance.LoadMessages(true);
            // A null message list counts as zero unread.
            var unread = DataUiManager.Instance.Messages?.Count(m => !m.IsRead) ?? 0;
            var updates = (await DataUiManager.Instance.GetUserLogEntries()).Count(e => !e.IsRead);

            // _vacation and all label texts are written together on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                _nextEvent.Text = Describe(DataUiManager.Instance.NextEvent, AppResources.NoDatesPlanned);
                _nextOperation.Text = Describe(DataUiManager.Instance.NextOperation, AppResources.NoOperationPlanned);
                _vacation = appointments.FirstOrDefault(a => a.Type == AppointmentType.Vacation);
                _nextVacation.Text = Describe(_vacation, AppResources.no_vacation_planned);
                // Three unread gives "3" followed by the NewMessages text. Zero shows the
                // no-messages text instead.
                _newMessages.Text = unread == 0 ? AppResources.no_messages : $"{unread} {AppResources.NewMessages}";
                _newUpdates.Text = updates == 0 ? AppResources.no_updates : $"{updates} {AppResources.NewUpdates}";
            });
        }
    }
}
