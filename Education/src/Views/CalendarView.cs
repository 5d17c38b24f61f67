/*
 * Shows one month of appointments at a time, with buttons that step back or forward a month, and
 * opens a detail page that matches the type of a tapped appointment. Both public constructors lead
 * into the private one, which moves the date to the first of its month. Nothing loads until
 * OnResume calls ShowMonth. ShowMonth stores the month, fetches its range through DataUiManager,
 * then swaps the list source on the main thread. An appointment given at construction is opened
 * after each resume, once its month has loaded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Education.DataController;
using Education.Localization;
using Education.Pages.Appointment;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Education.Views
{
    /// <summary>
    /// Handlet den Kalender: die Termine eines Monats; ein angetippter Termin öffnet seine
    /// Detailseite (Ereignis, Einsatz, Abwesenheit).
    /// </summary>
    public class CalendarView : TabContentView
    {
        private readonly CustomTabbedView _parent;
        private readonly Label _month = new Label { FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.CenterAndExpand };
        private readonly Label _noEntries = new Label { Text = AppResources.no_dates, IsVisible = false };
        private readonly SfListView _listView;
        private readonly AppointmentBase _appointment;
        /// <summary>
        /// First day of the month shown, at midnight. The navigation buttons step from it, and
        /// ShowMonth overwrites it.
        /// </summary>
        private DateTime _monthStart;

        /// <summary>
        /// A null date falls back to today.
        /// </summary>
        public CalendarView(CustomTabbedView parent, DateTime? date) : this(parent, date ?? DateTime.Today, null)
        {
        }

        /// <summary>
        /// Opens on the appointment's start date, or on today when the appointment is null. The
        /// appointment is kept so OnResume can open it.
        /// </summary>
        public CalendarView(CustomTabbedView parent, AppointmentBase appointment) : this(parent, appointment?.From ?? DateTime.Today, appointment)
        {
        }

        private CalendarView(CustomTabbedView parent, DateTime date, AppointmentBase appointment)
        {
            _parent = parent;
            _appointment = appointment;
            Title = AppResources.Calendar;
            // DateTime.MinValue counts as no date, so an unset value still shows the current
            // month.
            if (date == DateTime.MinValue)
                date = DateTime.Today;
            // Moves back to the 1st of the month: for 17 March, 1 - 17 = -16 days gives 1 March at
            // midnight.
            _monthStart = date.Date.AddDays(1 - date.Day);

            _listView = new SfListView
            {
                StyleId = "calendar_list",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = new DataTemplate(() =>
                {
                    var category = new Label { FontAttributes = FontAttributes.Bold };
                    category.SetBinding(Label.TextProperty, nameof(AppointmentBase.CategoryString));
                    var subject = new Label();
                    subject.SetBinding(Label.TextProperty, nameof(AppointmentBase.Subject));
                    var from = new Label();
                    from.SetBinding(Label.TextProperty, new Binding(nameof(AppointmentBase.From), stringFormat: "{0:g}"));
                    return new ViewCell { View = new StackLayout { Padding = 10, Children = { category, subject, from } } };
                })
            };
            // Item data that is not an AppointmentBase becomes null, and Open ignores it.
            _listView.ItemTapped += (s, e) => Open(e.ItemData as AppointmentBase);

            // The commands read _monthStart when tapped, so repeated taps step on from whichever
            // month ShowMonth stored last.
            var previous = new Button { Text = "<", StyleId = "calendar_previous", Command = new Command(async () => await ShowMonth(_monthStart.AddMonths(-1))) };
            var next = new Button { Text = ">", StyleId = "calendar_next", Command = new Command(async () => await ShowMonth(_monthStart.AddMonths(1))) };
            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { previous, _month, next } },
                    _noEntries,
                    _listView
                }
            };
        }

        /// <summary>
        /// Chooses the detail page by appointment type. Any other type opens nothing.
        /// </summary>
        private void Open(AppointmentBase appointment)
        {
            if (appointment == null)
                return;
            Page page = null;
            if (appointment.Type == AppointmentType.Event)
                page = new AppointmentDetailPageEvent(appointment);
            else if (appointment.Type == AppointmentType.Operation)
                page = new AppointmentDetailPageOperation(appointment);
            else if (appointment.Type == AppointmentType.Absence)
                page = new AppointmentDetailPageAbsence(appointment);
            else if (appointment.Type == AppointmentType.PracticalTrainingUnit)
                page = new AppointmentDetailPagePracticalTrainingUnit(appointment);
            if (page != null)
                Navigation.PushAsync(page);
        }

        private async Task ShowMonth(DateTime monthStart)
        {
            // The month and header change before loading, so the header moves even if the fetch
            // fails.
            _monthStart = monthStart;
            _month.Text = monthStart.ToString("MMMM yyyy");
            // Each AddLoadCount needs its SubLoadCount. The Sub call comes after the try/catch, so
            // it also runs after a caught failure.
            _parent.AddLoadCount();
            try
            {
                // The range ends one second before the next month: for 1 March it runs from 1
                // March 00:00 to 31 March 23:59:59.
                await DataUiManager.Instance.LoadCalendarAppointmentsAsync(monthStart, monthStart.AddMonths(1).AddSeconds(-1), true);
                // A null result counts as no appointments. Sorting by start fixes the list order.
                var appointments = (DataUiManager.Instance.CalendarAppointments(monthStart) ?? Enumerable.Empty<AppointmentBase>())
                    .OrderBy(a => a.From).ToList();
                Device.BeginInvokeOnMainThread(() =>
                {
                    _listView.ItemsSource = appointments;
                    // The no-dates label shows only when the month has no appointments.
                    _noEntries.IsVisible = appointments.Count == 0;
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            _parent.SubLoadCount();
        }

        public override async void OnResume()
        {
            // The month loads first, so the list behind the detail page is current when the stored
            // appointment opens.
            await ShowMonth(_monthStart);
            if (_appointment != null)
                Open(_appointment);
        }

        public override void RefreshContent()
        {
            // Refreshing does the same as resuming, which includes reopening a stored appointment.
            OnResume();
        }
    }
}
