/*
 * Shows one practical training unit taken from an AppointmentBase and lets a pull gesture reload
 * it by its key. The constructor pulls out the unit and its key and starts Setup, which sets the
 * title and theme and calls SetContent. SetContent shows a spinner and builds a fresh layout
 * through PullableContent, whose helpers assign every label field. LoadData then writes the unit
 * into those fields before the new pull-to-refresh control becomes the content. A refresh swaps in
 * the reloaded unit and runs SetContent again, so the label fields and pullToRefresh always point
 * at the latest layout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Education.VOs;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Microsoft.AppCenter.Crashes;
using Education.DataController;
using Education.Localization;

namespace Education.Pages.Appointment
{
    /// <summary>
    /// Detail page for one practical training unit, built in code like the other appointment
    /// pages. A pull-to-refresh reloads the unit from the server and rebuilds the page.
    /// </summary>
    public class AppointmentDetailPagePracticalTrainingUnit : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// The unit being shown; it is replaced only by a successful refresh.
        /// </summary>
        private PracticalTrainingUnit _currentUnit;
        /// <summary>
        /// Holds a refresh result just until it is copied into _currentUnit.
        /// </summary>
        PracticalTrainingUnit newUnit;
        /// <summary>
        /// Rebuilt on each SetContent call, so it names the control currently on screen.
        /// </summary>
        private Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh pullToRefresh;

        /// <summary>
        /// Reassigned by each layout build; LoadData fills whichever set was made last.
        /// </summary>
        Label labelAppointmentType;
        Label labelSubject;
        Label labelSubsubject;
        Label date;
        Label timespan;
        Label hours;
        Label instructors;
        Label mark;
        Label points;
        Label assessment;
        Label field;
        Label content;

        /// <summary>
        /// Category text captured once from the appointment and kept unchanged across refreshes.
        /// </summary>
        readonly string appointmentType;
        /// <summary>
        /// Key sent to the server when the unit is reloaded.
        /// </summary>
        Guid appointmentId;

        public AppointmentDetailPagePracticalTrainingUnit(AppointmentBase appointment)
        {
            StyleId = "appointment_practicalTrainingUnit_page";
            AutomationId = "appointment_practicalTrainingUnit_page";

            appointmentType = appointment.CategoryString;

            // The unit is taken only if the type matches and the data's runtime type is exactly
            // PracticalTrainingUnit; a subclass would fail the GetType() comparison.
            if (appointment.Type == AppointmentType.PracticalTrainingUnit && appointment.Data.GetType() == typeof(PracticalTrainingUnit))
            {
                _currentUnit = (PracticalTrainingUnit)appointment.Data;
            }
            // The appointment must carry such a unit: otherwise _currentUnit is still null here
            // and reading Key throws a NullReferenceException.
            appointmentId = _currentUnit.Key;

            // Setup is async void, so the constructor returns as soon as Setup reaches its first
            // pending await.
            Setup();
        }

        /// <summary>
        /// Errors while building the page go to Crashes.TrackError, since an exception leaving an
        /// async void method cannot be caught by the caller.
        /// </summary>
        private async void Setup()
        {
            try
            {
                // Pages pushed on top of this one show a back button with no text.
                NavigationPage.SetBackButtonTitle(this, "");
                Title = AppResources.details;
                this.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

                await SetContent();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        async Task SetContent()
        {
            // The spinner stays as content until the new layout has been built and filled.
            var indicator = new LoadMoreIndicator { IsRunning = true, IsVisible = true, VerticalOptions = LayoutOptions.Center };
            indicator.SetAppThemeColor(ActivityIndicator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            // On Android the indicator is drawn at half size.
            if (Device.RuntimePlatform == Device.Android)
            {
                indicator.Scale = 0.5;
            }
            Content = indicator;

            // A new control each time; the previous one, with its own Refreshing subscription, is
            // dropped when Content is replaced at the end.
            pullToRefresh = new Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh
            {
                StyleId = "appointment_practicalTrainingUnit_pullToRefresh",
                AutomationId = "appointment_practicalTrainingUnit_pullToRefresh",
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = Syncfusion.SfPullToRefresh.XForms.TransitionType.SlideOnTop,
                IsRefreshing = false,
                PullableContent = PullableContent(),
                Margin = new Thickness(10, 10, 10, 15)
            };
            pullToRefresh.SetAppThemeColor(Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            // Must follow the construction above, because PullableContent is what assigns the
            // label fields that LoadData writes into.
            await LoadData();
            Content = pullToRefresh;
        }

        /// <summary>
        /// Reloads the unit by appointmentId; a non-null result rebuilds the page, while null is
        /// treated as the unit no longer being available.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                pullToRefresh.IsRefreshing = true;
                newUnit = await DataUiManager.Instance.LoadPracticalTrainingUnitAsync(appointmentId);

                if (newUnit != null)
                {
                    _currentUnit = newUnit;
                    newUnit = null;

                    // SetContent assigns a new pullToRefresh, so the flag cleared below belongs to
                    // the new control, not to the one that raised this event.
                    await SetContent();

                    pullToRefresh.IsRefreshing = false;
                    return;
                }
                // No unit came back: tell the user, then leave the page.
                pullToRefresh.IsRefreshing = false;
                await DisplayAlert(AppResources.Hint, AppResources.date_not_available, AppResources.Ok);
                await Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                // Failures are logged and the spinner stopped; the current layout and unit stay as
                // they were.
                Crashes.TrackError(ex);
                pullToRefresh.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Header in row 0, then a scrolling body with the date block and one card per detail.
        /// </summary>
        Grid PullableContent()
        {
            // Row 0 takes the header's own height; row 1 takes all remaining height for the
            // scrolling body.
            var mainGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star}}
            };

            // The order here is the order on screen; each out argument stores that card's value
            // label in its field.
            var details = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    GetDetails(),
                    GetCard("instructors", AppResources.Docent, out instructors),
                    GetCard("mark", AppResources.mark, out mark),
                    GetCard("points", AppResources.points, out points),
                    GetCard("assessment", AppResources.assessment, out assessment),
                    GetCard("field", AppResources.field, out field),
                    GetCard("content", AppResources.Content, out content)
                }
            };

            mainGrid.Children.Add(GetHeader(), 0, 0);
            mainGrid.Children.Add(new ScrollView { Content = details }, 0, 1);

            return mainGrid;
        }

        Grid GetHeader()
        {
            // The header uses the colour configured for practical training units rather than a
            // standard background.
            Grid grid = new Grid { Padding = new Thickness(20, 20, 10, 20) };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.PracticalTrainingUnit.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.PracticalTrainingUnit.PrimaryColor));

            // The subject may wrap to two lines, while type and sub-subject keep to one; each is
            // cut off at the end when too long.
            labelAppointmentType = HeaderLabel("appointmentType", NamedSize.Micro, 1);
            labelSubject = HeaderLabel("subject", NamedSize.Large, 2);
            labelSubsubject = HeaderLabel("subsubject", NamedSize.Small, 1);
            // 20 units of space above the sub-subject set it apart from the subject.
            labelSubsubject.Margin = new Thickness(1, 20, 0, 0);

            grid.Children.Add(new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { labelAppointmentType, labelSubject, labelSubsubject } }, 0, 0);

            return grid;
        }

        Label HeaderLabel(string name, NamedSize size, int maxLines)
        {
            // name becomes the suffix of both ids, so "subject" gives
            // "appointment_practicalTrainingUnit_subject".
            var label = new Label
            {
                StyleId = "appointment_practicalTrainingUnit_" + name,
                AutomationId = "appointment_practicalTrainingUnit_" + name,
                FontSize = Device.GetNamedSize(size, typeof(Label)),
                MaxLines = maxLines,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            return label;
        }

        /// <summary>
        /// Date, time span and hours, centred, in the style of the other detail pages.
        /// </summary>
        Grid GetDetails()
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(20, 15, 10, 15)
            };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            date = DetailLabel("date", NamedSize.Large, TextAlignment.Center);
            timespan = DetailLabel("timespan", NamedSize.Large, TextAlignment.Center);
            // The negative top margin of -6 pulls the time line up towards the date line.
            timespan.Margin = new Thickness(0, -6, 0, 0);
            hours = DetailLabel("hours", NamedSize.Small, TextAlignment.Center);

            grid.Children.Add(new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { date, timespan, hours } }, 0, 0);

            return grid;
        }

        /// <summary>
        /// A card with a header line and a value, like the facility and trainer cards of an
        /// operation.
        /// </summary>
        Grid GetCard(string name, string header, out Label value)
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(20, 10, 10, 20)
            };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The header label's id gets "_header" appended, so GetCard("mark", ...) yields ids
            // ending in "mark_header" and "mark".
            var headerLabel = DetailLabel(name + "_header", NamedSize.Large, TextAlignment.Start);
            headerLabel.Text = header;
            value = DetailLabel(name, NamedSize.Small, TextAlignment.Start);

            grid.Children.Add(new StackLayout { Spacing = 0, Children = { headerLabel, value } }, 0, 0);

            return grid;
        }

        Label DetailLabel(string name, NamedSize size, TextAlignment alignment)
        {
            var label = new Label
            {
                StyleId = "appointment_practicalTrainingUnit_" + name,
                AutomationId = "appointment_practicalTrainingUnit_" + name,
                HorizontalTextAlignment = alignment,
                FontSize = Device.GetNamedSize(size, typeof(Label)),
            };
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            return label;
        }

        /// <summary>
        /// Fills the labels of the newest layout. A missing value shows "-", as on the operation
        /// page.
        /// </summary>
        async Task LoadData()
        {
            labelAppointmentType.Text = appointmentType;
            labelSubject.Text = _currentUnit.DescriptionString;
            labelSubsubject.Text = _currentUnit.TypeDescription;

            // Compares calendar days only. A unit that starts and ends on the same day shows its
            // date above a from–until time range; one spanning several days shows the start date
            // ending in " -" above the end date.
            if (_currentUnit.From.Date == _currentUnit.To.Date)
            {
                // Day and month names follow the current culture, since no format provider is
                // given.
                date.Text = _currentUnit.From.ToString("dddd, dd. MMMM yyyy");
                timespan.Text = String.Format(AppResources.date_time_from_until_2, DateFormater.GetTime(_currentUnit.From), DateFormater.GetTime(_currentUnit.To));
            }
            else
            {
                date.Text = _currentUnit.From.ToString("dddd, dd. MMMM yyyy -");
                timespan.Text = _currentUnit.To.ToString("dddd, dd. MMMM yyyy");
            }
            // "0.##" keeps up to two decimals, so 7.5 shows as "7.5 h" (separator per current
            // culture) and 8 as "8 h". Missing hours leave the line empty rather than "-".
            hours.Text = _currentUnit.Hours.HasValue ? _currentUnit.Hours.Value.ToString("0.##") + " h" : string.Empty;

            // Up to three names, skipping null and blank ones, one per line; if all are blank the
            // joined text is empty and shows "-".
            instructors.Text = OrDash(string.Join(Environment.NewLine, new[] { _currentUnit.InstructorName, _currentUnit.SecondInstructorName, _currentUnit.PracticeInstructorName }.Where(n => !string.IsNullOrWhiteSpace(n))));
            // A null mark or points value gives null through ?. and therefore "-".
            mark.Text = OrDash(_currentUnit.Mark?.ToString());
            points.Text = OrDash(_currentUnit.Points?.ToString());
            assessment.Text = OrDash(_currentUnit.Assessment);
            field.Text = OrDash(_currentUnit.Field);
            content.Text = OrDash(_currentUnit.Content);
        }

        /// <summary>
        /// Only null or empty text becomes "-"; whitespace-only text is shown as it is.
        /// </summary>
        static string OrDash(string text)
        {
            return string.IsNullOrEmpty(text) ? "-" : text;
        }
    }
}
