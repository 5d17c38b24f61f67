/*
 * Shows one absence appointment on a page. A coloured header holds the category and description, a
 * details block holds the date and time range, and the whole layout sits inside a pull-to-refresh
 * control. The constructor takes the absence from the appointment's Data and keeps its key, then
 * Setup builds the layout. PullableContent creates the label fields, and LoadData then fills them
 * from _currentAbsence, so the labels must exist before they are filled. Pulling down reloads the
 * absence by key: a non-null result rebuilds the whole layout, and a null one shows a hint and
 * leaves the page. On iOS, SizeChanged adjusts the left padding of the content grid.
 */
using System;
using System.Threading.Tasks;
using Education.VOs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Education.Pages;
using Microsoft.AppCenter.Crashes;
using Education.DataController;
using Education.Localization;
using Education.Interfaces;

namespace Education.Pages.Appointment
{
    public class AppointmentDetailPageAbsence : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Replaced by each call to PullableContent; the SizeChanged handler pads whichever grid is
        /// current.
        /// </summary>
        Grid content = new Grid();
        Grid mainGrid = new Grid();
        /// <summary>
        /// The absence being displayed; LoadData reads only this field.
        /// </summary>
        private Education.VOs.Absence _currentAbsence;
        /// <summary>
        /// Holds the result of LoadAppointment until the refresh handler moves it into
        /// _currentAbsence.
        /// </summary>
        Education.VOs.Absence newAbsence;
        private Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh pullToRefresh;

        Label labelAppointmentType;
        Label labelSubject;
        Label date;
        Label timespan;

        /// <summary>
        /// Set once from the original appointment, so a refresh updates the description and dates
        /// but never the category line.
        /// </summary>
        readonly string appointmentType;
        /// <summary>
        /// Key used by every reload; it stays fixed even when _currentAbsence is replaced.
        /// </summary>
        Guid appointmentId;

        public AppointmentDetailPageAbsence(Education.VOs.AppointmentBase appointment)
        {
            StyleId = "appointment_absence_page";
            AutomationId = "appointment_absence_page";

            appointmentType = appointment.CategoryString;

            // Only an absence appointment whose Data is an Absence is taken as the absence shown
            // here.
            if (appointment.Type == AppointmentType.Absence && appointment.Data is Education.VOs.Absence)
            {
                _currentAbsence = (Education.VOs.Absence)appointment.Data;
            }
            // Callers must pass an absence appointment whose Data is an Absence, because the key
            // is read from _currentAbsence here.
            appointmentId = _currentAbsence.Key;

            // LoadData contains no await, so this whole chain finishes before the constructor
            // returns and content already exists when SizeChanged is subscribed.
            Setup();

            SizeChanged+=AppointmentDetailPageAbsence_SizeChanged;
        }

        private async void Setup()
        {
            // An empty title hides the back-button label on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, "");

            Title = AppResources.details;
            // SetAppThemeColor picks the light or dark configured colour according to the system
            // theme.
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            await SetContent();
        }

        /// <summary>
        /// Runs both on first display and after a successful refresh, each time building new
        /// content and a new pull-to-refresh control.
        /// </summary>
        async Task SetContent()
        {
            // loading
            var indicator = new LoadMoreIndicator { IsRunning = true, IsVisible = true, VerticalOptions = LayoutOptions.Center };
            indicator.SetAppThemeColor(ActivityIndicator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            // On Android the indicator is drawn at half size.
            if (Device.RuntimePlatform == Device.Android)
            {
                indicator.Scale = 0.5;
            }
            // The spinner stays visible until the rebuilt pull-to-refresh control replaces it
            // below.
            Content = indicator;


            // Must run before LoadData, because it creates the labels that LoadData writes to.
            content = PullableContent();

            // pullToRefresh
            pullToRefresh = new Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh
            {
                StyleId = "appointment_absence_pullToRefresh",
                AutomationId = "appointment_absence_pullToRefresh",
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = Syncfusion.SfPullToRefresh.XForms.TransitionType.Invert,
                IsRefreshing = false,
                PullableContent = content,
                Margin = new Thickness(10, 10, 10, 15)
            };
            pullToRefresh.SetAppThemeColor(Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            // The handler is attached to this new instance, since every rebuild creates a fresh
            // control.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            await LoadData();
            Content = pullToRefresh;
        }

        /// <summary>
        /// Reloads the absence by key, rebuilds the page on success and leaves the page when the
        /// absence no longer exists.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                pullToRefresh.IsRefreshing = true;
                bool result = await LoadAppointment(appointmentId);

                if (result == true)
                {
                    // Promotes the loaded absence and clears the holding field, so the next reload
                    // starts empty.
                    _currentAbsence = newAbsence;
                    newAbsence = null;

                    await SetContent();

                    // SetContent has reassigned pullToRefresh, so this resets the new control.
                    pullToRefresh.IsRefreshing = false;
                    return;
                }
                pullToRefresh.IsRefreshing = false;
                // A null load means the absence is gone, so the user is told and the page is
                // popped.
                await DisplayAlert(AppResources.Hint, AppResources.date_not_available, AppResources.Ok);
                await Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                // Errors from loading, rebuilding or navigation are reported to App Center, the
                // spinner stops and the page stays open.
                Crashes.TrackError(ex);
                pullToRefresh.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Affects iOS only. In landscape on a frameless phone, 30 units of left padding are added.
        /// Portrait resets the padding to zero. Landscape on a tablet or a framed device leaves the
        /// padding as it is.
        /// </summary>
        private void AppointmentDetailPageAbsence_SizeChanged(object sender, EventArgs e)
        {
            //FramelessView
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
                {
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        content.Padding = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    content.Padding = new Thickness(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Declares four auto-height rows, but only rows 0 and 1 receive children: the header and
        /// the details.
        /// </summary>
        Grid PullableContent()
        {
            mainGrid = new Grid
            {
                Margin = new Thickness(10, 10, 10, 10),
                BackgroundColor = Color.Transparent,
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}}
            };

            mainGrid.Children.Add(GetHeader(), 0, 0);
            mainGrid.Children.Add(GetDetails(), 0, 1);

            return mainGrid;
        }


        /// <summary>
        /// Header block with the absence colour as background, holding the category and the
        /// description stacked in one star-width column.
        /// </summary>
        Grid GetHeader()
        {
            Grid grid = new Grid()
            {
                Padding = new Thickness(20, 20, 10, 20),
                ColumnDefinitions = {
                    new ColumnDefinition {Width = GridLength.Star}
                }
            };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Absence.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Absence.PrimaryColor));

            Grid innerGrid = new Grid { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand, RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                }
            };

            // The category is limited to one line and the description to two; longer text is cut
            // off at the end.
            labelAppointmentType = new Label
            {
                StyleId = "appointment_absence_appointmentType",
                AutomationId = "appointment_absence_appointmentType",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(1, 0, 0, 0),
            };
            labelAppointmentType.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            labelSubject = new Label
            {
                StyleId = "appointment_absence_subject",
                AutomationId = "appointment_absence_subject",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            labelSubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            innerGrid.Children.Add(labelAppointmentType, 0, 0);
            innerGrid.Children.Add(labelSubject, 0, 1);
            grid.Children.Add(innerGrid, 0, 0);

            return grid;
        }

        /// <summary>
        /// Details block with the date label centred above the time-range label.
        /// </summary>
        Grid GetDetails()
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(20, 15, 10, 15)
            };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            Grid innerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                }
            };

            date = new Label
            {
                StyleId = "appointment_absence_date",
                AutomationId = "appointment_absence_date",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            date.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The negative top margin pulls the time range closer to the date line.
            timespan = new Label
            {
                StyleId = "appointment_absence_timespan",
                AutomationId = "appointment_absence_timespan",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(0, -6, 0, 0)
            };
            timespan.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            innerGrid.Children.Add(date, 0, 0);
            innerGrid.Children.Add(timespan, 0, 1);
            grid.Children.Add(innerGrid, 0, 0);

            return grid;
        }

        /// <summary>
        /// Returns whether the load produced an absence; the absence itself is left in newAbsence
        /// for the caller to read.
        /// </summary>
        async Task<bool> LoadAppointment(Guid esid)
        {
            newAbsence = await DataUiManager.Instance.LoadAbsenceAsync(esid);

            if (newAbsence != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Has no await, so it completes synchronously. It picks one of three layouts: all-day,
        /// same calendar day, or multi-day.
        /// </summary>
        async Task LoadData()
        {
            //AppointmentType
            labelAppointmentType.Text = appointmentType;

            //Subject
            labelSubject.Text = _currentAbsence.DescriptionString;

            // Checked first, so a multi-day all-day absence shows only its start date with the
            // all-day text.
            if (_currentAbsence.IsAllDay)
            {
                date.Text = _currentAbsence.From.ToString("dddd, dd. MMMM yyyy");
                timespan.Text = (AppResources.all_day);
            }
            else if (_currentAbsence.From.Date == _currentAbsence.To.Date)
            {
                date.Text = _currentAbsence.From.ToString("dddd, dd. MMMM yyyy");
                // For example, an absence from 09:00 to 11:30 on one day shows the weekday date on
                // the first line and both times inserted into the from-until resource on the
                // second.
                timespan.Text = String.Format(AppResources.date_time_from_until_2, DateFormater.GetTime(_currentAbsence.From), DateFormater.GetTime(_currentAbsence.To));
            }
            else
            {
                // For a multi-day absence the start date ends with a dash and the end date takes
                // the second line.
                date.Text = _currentAbsence.From.ToString("dddd, dd. MMMM yyyy -");
                timespan.Text = _currentAbsence.To.ToString("dddd, dd. MMMM yyyy");
            }
        }
    }
}
