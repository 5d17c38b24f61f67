/*
 * Shows the details of one event appointment: a coloured header with category, subject, subsubject
 * and a lecturer avatar, then cards for date, time and room, an optional event type, an optional
 * participant note and the event contents. The constructor takes the event from the passed
 * appointment, and Setup applies title and theme before SetContent builds the layout. SetContent
 * shows a loading indicator, builds the element tree through PullableContent and its Get* helpers,
 * fills the labels through LoadData, then swaps the finished tree in as the page content. When
 * Settings.UseECS is set, the tree sits inside a pull-to-refresh control whose handler reloads the
 * event by id and rebuilds the whole page. Tapping the note card opens a popup that renders the
 * full note as themed HTML in a WebView, and SizeChanged adjusts padding and popup size on
 * rotation.
 */
using Education.Configuration;
using Education.Controls;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Helpers;
using Education.Interfaces;
using Education.Localization;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.AvatarView;
using Syncfusion.XForms.PopupLayout;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Education.VOs.AppointmentBase;
using Grid = Xamarin.Forms.Grid;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using Setter = Xamarin.Forms.Setter;
using Stream = System.IO.Stream;
using WebView = Xamarin.Forms.WebView;

namespace Education.Pages.Appointment
{
    /// <summary>
    /// Builds its whole UI in code, and most labels are kept in fields so that LoadData can fill
    /// them after the element tree exists.
    /// </summary>
    public class AppointmentDetailPageEvent : ContentPage
    {
        /// <summary>
        /// Root grid of the scrollable layout; PullableContent replaces it with a new instance on
        /// every build.
        /// </summary>
        private Grid mainGrid = new Grid();
        /// <summary>
        /// Row heights for the note and event-type cards: GridLength.Auto when the event has that
        /// text, otherwise an absolute 0 so the empty row takes no space.
        /// </summary>
        private GridLength heightGridHint = 0;
        private GridLength heightGridType = 0;
        /// <summary>
        /// Category text of the appointment, read once in the constructor and shown in the header
        /// on every rebuild.
        /// </summary>
        private readonly string appointmentType;

        /// <summary>
        /// Holds the result of LoadEvent until the refresh handler moves it into _currentEvent and
        /// clears it again.
        /// </summary>
        private Event newEvent;
        /// <summary>
        /// The event the page currently shows; every builder and LoadData read from it, so it must
        /// be set before Setup runs.
        /// </summary>
        private Event _currentEvent;
        /// <summary>
        /// Key of the first event, used for every later reload so a refresh always asks for the
        /// same event.
        /// </summary>
        private Guid eventId;

        /// <summary>
        /// Last layout built by PullableContent; SizeChanged adjusts its padding.
        /// </summary>
        private Grid pullableContent;
        /// <summary>
        /// Only created when Settings.UseECS is set; otherwise it stays null and no refresh is
        /// possible.
        /// </summary>
        private SfPullToRefresh pullToRefresh;
        /// <summary>
        /// Header labels, created by GetHeader and given their text by LoadData.
        /// </summary>
        private Label labelAppointmentType;
        private Label labelSubject;
        private Label labelSubsubject;
        private Label lecturerName;
        private Label date;
        /// <summary>
        /// Detail labels from GetDetails, GetEventType, GetHint and GetContent; type and hint are
        /// only created when their card is built.
        /// </summary>
        private Label timespan;
        private Label room;
        private Label type;
        private Label hint;
        private Label content1;
        private Label content2;

        private SfAvatarView lecturerImage;
        /// <summary>
        /// Note popup, recreated by GetHint on each build; SizeChanged resizes the latest instance.
        /// </summary>
        private SfPopupLayout popupLayout;

        /// <summary>
        /// The appointment must be of type Event and carry an Event object as its Data, otherwise
        /// _currentEvent stays null and reading its Key throws. bForceUpdate is passed on to
        /// LoadData.
        /// </summary>
        public AppointmentDetailPageEvent(AppointmentBase appointment, bool bForceUpdate = true)
        {
            // StyleId and AutomationId give UI tests a fixed handle on the page; the child
            // controls get matching ids below.
            StyleId = "appointment_event_page";
            AutomationId = "appointment_event_page";

            appointmentType = appointment.CategoryString;

            // The exact type check means a subclass of Event as Data is not accepted.
            if (appointment.Type == AppointmentType.Event && appointment.Data.GetType() == typeof(Event))
                _currentEvent = (Event)appointment.Data;

            eventId = _currentEvent.Key;

            // Setup is async void and continues in the background, so the constructor returns
            // before the content is built.
            Setup(bForceUpdate);
            // The handler is attached after Setup starts; it checks both controls for null because
            // it can fire before they exist.
            SizeChanged += AppointmentDetailPageEvent_SizeChanged;
        }

        /// <summary>
        /// Reacts to rotation and resizing; on iOS it changes the padding of the layout, and on
        /// phones it changes the popup size.
        /// </summary>
        private void AppointmentDetailPageEvent_SizeChanged(object sender, EventArgs e)
        {
            if (pullableContent != null)
            {
                // Padding is only adjusted on iOS; on other platforms the layout keeps whatever
                // padding it has.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        // Frameless comes from the platform service; only frameless phones get the
                        // extra left inset.
                        var deviceSettings = DependencyService.Get<IDeviceSettings>();

                        // A frameless iOS phone in landscape gets a 30-unit left padding, while
                        // tablets and framed phones keep their current padding.
                        if (deviceSettings.Frameless() && Device.Idiom != TargetIdiom.Tablet)
                            pullableContent.Padding = new Thickness(30, 0, 0, 0);
                    }
                    else
                    {
                        // In portrait the padding is reset to zero, which undoes the landscape
                        // inset.
                        pullableContent.Padding = new Thickness(0, 0, 0, 0);
                    }
                }

            }

            if (popupLayout != null)
            {
                // Tablets are left alone here, so they keep the 400-unit size GetHint gives them
                // on every rotation.
                if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // Phone in landscape: the popup becomes wider than tall, 600 wide by 300 high.
                    popupLayout.PopupView.HeightRequest = 300;
                    popupLayout.PopupView.WidthRequest = 600;
                }
                else if(Device.Idiom != TargetIdiom.Tablet && !(DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape))
                {
                    // Phone in portrait: back to 300 wide by 400 high, matching the height GetHint
                    // starts with.
                    popupLayout.PopupView.HeightRequest = 400;
                    popupLayout.PopupView.WidthRequest = 300;
                }
            }
        }

        /// <summary>
        /// Runs from the constructor as async void, so any exception is caught here and sent to
        /// crash reporting rather than left unhandled.
        /// </summary>
        private async void Setup(bool bForceUpdate)
        {
            try
            {
                // An empty back-button title means the next page pushed on top shows no text
                // beside its back arrow.
                NavigationPage.SetBackButtonTitle(this, "");
                Title = AppResources.details;
                // Page background follows the system theme, taking the light or dark main
                // background colour from the app configuration.
                this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
                await SetContent(bForceUpdate);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Refresh handler, only hooked up when UseECS is on. It reloads the event by eventId and
        /// rebuilds the page, or leaves the page if the event no longer exists.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // Sets the spinner explicitly so it stays visible for the whole reload, not just
                // while the user is pulling.
                pullToRefresh.IsRefreshing = true;
                // LoadEvent places the result in newEvent and returns true only when it is not
                // null.
                if (await LoadEvent(eventId))
                {
                    // The new event has to become _currentEvent before SetContent, because every
                    // builder and LoadData read from that field.
                    _currentEvent = newEvent;
                    newEvent = null;
                    // Rebuilds everything, including a new pull-to-refresh control, so this
                    // refreshing flag is set on the old control, which has already been swapped
                    // out.
                    await SetContent(true);
                    pullToRefresh.IsRefreshing = false;
                }
                else
                {
                    // The spinner stops before the alert, so it does not keep running behind the
                    // dialog.
                    pullToRefresh.IsRefreshing = false;
                    await DisplayAlert(AppResources.Hint, AppResources.date_not_available, AppResources.Ok);
                    // An event that can no longer be loaded closes the page after the user
                    // confirms the alert.
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                // On error the page stays as it is; only the spinner is stopped.
                Crashes.TrackError(ex);
                pullToRefresh.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Builds the page in a fixed order: show an indicator, build the element tree, fill it
        /// with data, then swap it in. PullableContent must run before LoadData because LoadData
        /// writes into the label fields that the builders create.
        /// </summary>
        private async Task SetContent(bool bForceUpdate)
        {
            // The spinner is the page content only until the finished layout replaces it at the
            // end.
            var indicator = new LoadMoreIndicator() { IsRunning = true, VerticalOptions = LayoutOptions.Center, IsVisible = true };
            indicator.SetAppThemeColor(LoadMoreIndicator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            // On Android the indicator is drawn at half size.
            if (Device.RuntimePlatform == Device.Android)
                indicator.Scale = 0.5;

            Content = indicator;

            // Placeholder only; it is replaced by the built layout when UseECS is off and never
            // used otherwise.
            var oldGrid = new Grid();

            // Rebuilds every control from _currentEvent, which also replaces the label fields and
            // popupLayout.
            pullableContent = PullableContent();

            // UseECS decides both the wrapper here and the content chosen after LoadData; the two
            // checks must agree.
            if (Settings.UseECS)
            {
                // Pull-to-refresh wraps the layout, and its margin (10, 10, 10, 15) matches the
                // margin the plain grid gets in the other branch.
                pullToRefresh = new SfPullToRefresh()
                {
                    StyleId = "appointment_event_pullToRefresh",
                    AutomationId = "appointment_event_pullToRefresh",
                    Margin = new Thickness(10, 10, 10, 15),
                    RefreshContentHeight = 50,
                    RefreshContentWidth = 50,
                    TransitionMode = TransitionType.SlideOnTop,
                    IsRefreshing = false,
                    PullableContent = pullableContent
                };

                pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
                // A new control is created on each build, so each handler is attached to a fresh
                // instance only once.
                pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            }
            else
            {
                // Without UseECS the layout is shown without a wrapper and cannot be refreshed.
                oldGrid = pullableContent;
                oldGrid.Margin = new Thickness(10, 10, 10, 15);
            }

            // Runs in full before the content swap, so the user never sees empty labels.
            await LoadData(eventId, bForceUpdate);

            if (Settings.UseECS)
            {
                Content = pullToRefresh;
            }
            else
            {
                Content = oldGrid;
            }
        }

        /// <summary>
        /// Two-row root: row 0 holds the fixed header and row 1 a ScrollView with four card rows,
        /// in the order details, event type, note, contents.
        /// </summary>
        private Grid PullableContent()
        {
            // An event without a note gets a zero-height note row, and the card is not added
            // further down.
            if (!string.IsNullOrEmpty(_currentEvent.NoteParticipant))
                heightGridHint = GridLength.Auto;
            else
                heightGridHint = 0;

            // The same rule applies to the event-type row: zero height when there is no type text.
            if (!string.IsNullOrEmpty(_currentEvent.EventType))
                heightGridType = GridLength.Auto;
            else
                heightGridType = 0;

            mainGrid = new Grid { BackgroundColor = Color.Transparent };

            // Only the header row is defined here; the ScrollView placed in row 1 gets its row
            // from the grid.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var scrollContent = new Grid
            {
                BackgroundColor = Color.Transparent,
            };

            scrollContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row indexes 1 and 2 must match the row numbers used for GetEventType and GetHint
            // below.
            scrollContent.RowDefinitions.Add(new RowDefinition { Height = heightGridType });
            scrollContent.RowDefinitions.Add(new RowDefinition { Height = heightGridHint });
            scrollContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The header sits outside the ScrollView, so it stays in place while the cards scroll.
            mainGrid.Children.Add(GetHeader(), 0, 0);
            scrollContent.Children.Add(GetDetails(), 0, 0);

            // These conditions match the row heights set above and the checks in LoadData, which
            // only writes to type and hint when the card exists.
            if (!string.IsNullOrEmpty(_currentEvent.EventType))
                scrollContent.Children.Add(GetEventType(), 0, 1);

            if (!string.IsNullOrEmpty(_currentEvent.NoteParticipant))
                scrollContent.Children.Add(GetHint(), 0, 2);

            // The contents card is always present, even when the event has no content text.
            scrollContent.Children.Add(GetContent(), 0, 3);

            var scrollView = new ScrollView() { Content = scrollContent };

            mainGrid.Children.Add(scrollView, 0, 1);

            return mainGrid;
        }

        /// <summary>
        /// Header in the event colour: a left column at 75% for category, subject and subsubject,
        /// and a right column at 25% for avatar and lecturer name.
        /// </summary>
        private Grid GetHeader()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Both the outer grid and the padded inner grid get the event primary colour, so
            // padding and margins show no other background.
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor));

            var headerGrid = new Grid
            {
                Padding = new Thickness(20, 20, 10, 20)
            };

            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            headerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor));

            // Text stack: category on top, subject in the Star middle row, and subsubject at the
            // bottom with a 20-unit gap above it.
            var grid3 = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            grid3.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid3.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid3.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Text is set later in LoadData; here only style and truncation are fixed.
            labelAppointmentType = new Label
            {
                StyleId = "appointment_event_appointmentType",
                AutomationId = "appointment_event_appointmentType",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(1, 0, 0, 0)
            };
            labelAppointmentType.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            labelSubject = new Label
            {
                StyleId = "appointment_event_subject",
                AutomationId = "appointment_event_subject",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelSubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            labelSubsubject = new Label
            {
                StyleId = "appointment_event_subsubject",
                AutomationId = "appointment_event_subsubject",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(1, 20, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelSubsubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            grid3.Children.Add(labelAppointmentType, 0, 0);
            grid3.Children.Add(labelSubject, 0, 1);
            grid3.Children.Add(labelSubsubject, 0, 2);

            // Avatar column: the image on top and the lecturer name under it, centred in the 25%
            // column.
            var grid2 = new Grid
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            };

            grid2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // A 50×50 circle, since CornerRadius is half the size. The 1-unit border is visible in
            // initials mode, and LoadImage sets it to 0 when a photo is shown.
            lecturerImage = new SfAvatarView
            {
                StyleId = "appointment_event_lecturerImage",
                AutomationId = "appointment_event_lecturerImage",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                BorderWidth = 1,
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 25,
                FontFamily = null
            };
            lecturerImage.SetAppThemeColor(Syncfusion.XForms.Border.SfBorder.BorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // The lecturer name is set here and set again in LoadData, so it is right even before
            // LoadData runs.
            lecturerName = new Label
            {
                StyleId = "appointment_event_lecturerName",
                AutomationId = "appointment_event_lecturerName",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = _currentEvent.LecturerDisplayname,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lecturerName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            grid2.Children.Add(lecturerImage, 0, 0);
            grid2.Children.Add(lecturerName, 0, 1);

            headerGrid.Children.Add(grid3, 0, 0);
            headerGrid.Children.Add(grid2, 1, 0);

            grid.Children.Add(headerGrid, 0, 0);

            return grid;
        }

        /// <summary>
        /// Details card: date and time centred in a large font, and when the event has a room, a
        /// short separator line and the room below.
        /// </summary>
        private Grid GetDetails()
        {
            var detailsGrid = new Grid { Margin = new Thickness(0, 5, 0, 0), Padding = new Thickness(20, 15, 10, 15) };
            detailsGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var grid = new Grid { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            date = new Label
            {
                StyleId = "appointment_event_date",
                AutomationId = "appointment_event_date",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            date.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The negative top margin pulls the time line up against the date.
            timespan = new Label
            {
                StyleId = "appointment_event_timespan",
                AutomationId = "appointment_event_timespan",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(0,-6,0,0)
            };
            timespan.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The 100-unit side margins shorten the line to a centred short bar between time and
            // room.
            var boxLineHor = new BoxView
            {
                HeightRequest = 2,
                WidthRequest = 2,
                Margin = new Thickness(100, 0, 100, 8)
            };
            boxLineHor.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            if (Device.RuntimePlatform == Device.iOS)
            {
                boxLineHor.Margin = new Thickness(100, 0, 100, 8);
            }

            // The room label is pulled up by a platform-specific negative margin: 12 units on
            // Android and 8 elsewhere.
            room = new Label
            {
                StyleId = "appointment_event_room",
                AutomationId = "appointment_event_room",
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            room.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            if (Device.RuntimePlatform == Device.Android)
            {
                room.Margin = new Thickness(0, -12, 0, 0);
            }
            else
            {
                room.Margin = new Thickness(0, -8, 0, 0);
            }

            // Chevron image with platform-specific offsets, set up in the same way as the one in
            // the note card.
            var roomChevron = new Image
            {
                StyleId = "appointment_event_room_chevron",
                AutomationId = "appointment_event_room_chevron",
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 16,
                WidthRequest = 16,
            };

            roomChevron.SetOnAppTheme(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);

            if (Device.RuntimePlatform == Device.Android)
            {
                roomChevron.Margin = new Thickness(0, -16, 0, 0);
            }
            else
            {
                roomChevron.Margin = new Thickness(0, -22, 0, 0);
            }

            grid.Children.Add(date, 0, 0);
            grid.Children.Add(timespan, 0, 1);

            // Separator and room row are added only when RoomDescription has text; otherwise the
            // card shows just date and time.
            if (!string.IsNullOrEmpty(_currentEvent.RoomDescription))
            {
                grid.Children.Add(boxLineHor, 0, 2);

                var grid2 = new Grid
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent
                };

                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                grid2.Children.Add(room, 0, 0);

                grid.Children.Add(grid2, 0, 3);
            }

            detailsGrid.Children.Add(grid, 0, 0);

            return detailsGrid;
        }

        /// <summary>
        /// Event-type card: a localized heading and the event type on one truncated line; LoadData
        /// fills in the text.
        /// </summary>
        private Grid GetEventType()
        {
            var grid = new Grid { Margin = new Thickness(0, 5, 0, 0), BackgroundColor = Color.Transparent, Padding = new Thickness(20, 10, 10, 20) };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid eventTypeGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            eventTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            eventTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var hintHeader = new Label
            {
                StyleId = "appointment_event_type_header",
                AutomationId = "appointment_event_type_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.event_type,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            hintHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            type = new Label
            {
                StyleId = "appointment_event_type",
                AutomationId = "appointment_event_type",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            type.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            eventTypeGrid.Children.Add(hintHeader, 0, 0);
            eventTypeGrid.Children.Add(type, 0, 1);

            grid.Children.Add(eventTypeGrid, 0, 0);

            return grid;
        }

        /// <summary>
        /// Note card showing a one-line preview with a chevron; tapping anywhere on the card opens
        /// a popup with the full note as HTML. The popup is built here and stored in popupLayout
        /// for SizeChanged and the close button.
        /// </summary>
        private Grid GetHint()
        {
            var grid = new Grid { Margin = new Thickness(0, 5, 0, 5), BackgroundColor = Color.Transparent, Padding = new Thickness(20, 10, 10, 20) };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid hintGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            hintGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            hintGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var hintHeader = new Label
            {
                StyleId = "appointment_event_hint_header",
                AutomationId = "appointment_event_hint_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.Hint,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            hintHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Star column for the truncated note and Auto column for the chevron, so the chevron
            // always stays at the right edge.
            var grid2 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = GridLength.Star },
                    new ColumnDefinition{Width = GridLength.Auto }
                },
                BackgroundColor = Color.Transparent
        };

            hint = new Label
            {
                StyleId = "appointment_event_hint",
                AutomationId = "appointment_event_hint",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            hint.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var hintChevron = new Image
            {
                StyleId = "appointment_event_hint_chevron",
                AutomationId = "appointment_event_hint_chevron",
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 16,
                WidthRequest = 16,
            };

            hintChevron.SetOnAppTheme(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);

            // Both platforms centre the chevron vertically; Android also moves it down by 2 units.
            if (Device.RuntimePlatform == Device.Android)
            {
                hintChevron.VerticalOptions = LayoutOptions.Center;
                hintChevron.Margin = new Thickness(0, 2, 0, 0);
            }
            else
            {
                hintChevron.VerticalOptions = LayoutOptions.Center;
            }

            grid2.Children.Add(hint, 0, 0);
            grid2.Children.Add(hintChevron, 1, 0);

            hintGrid.Children.Add(hintHeader, 0, 0);
            hintGrid.Children.Add(grid2, 0, 1);

            grid.Children.Add(hintGrid, 0, 0);

            // Starts at 400 high. Only tablets get a fixed 400 width here; phones get their width
            // from SizeChanged.
            popupLayout = new SfPopupLayout() { PopupView = { HeightRequest = 400 } };
            if (Device.Idiom == TargetIdiom.Tablet)
                popupLayout.PopupView.WidthRequest = 400;

            // The header grows with the system text size: 45 plus 10 for each category above 3.
            // Size 5 gives 45 + 2·10 = 65, and sizes 3 and below stay at 45.
            var size = DependencyService.Get<IDeviceSettings>().SizeCategory();
            popupLayout.PopupView.HeaderHeight = 45 + Math.Max((size - 3), 0) * 10;

            popupLayout.PopupView.ShowFooter = false;
            popupLayout.PopupView.ShowHeader = true;
            popupLayout.PopupView.ShowCloseButton = false;
            popupLayout.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayout.PopupView.AnimationMode = AnimationMode.ZoomOut;
            popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

            // The header template is built by the popup: a bold localized title on the left and a
            // close button on the right.
            var headerTemplate = new DataTemplate(() =>
            {
                var header = new Grid
                {
                    Padding = new Thickness(15, 0, 5, 0),
                    Margin = new Thickness(0, -0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }

                    }
                };

                header.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var headerLabel = new Label
                {
                    StyleId = "appointment_event_hint_popup_header",
                    AutomationId = "appointment_event_hint_popup_header",
                    Text = AppResources.Hint,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // iOS uses a 13-unit top margin and no right margin, instead of 15 and 10.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    headerLabel.Margin = new Thickness(0, 13, 0, 0);
                }


                // The command dismisses whatever popupLayout holds when it is tapped.
                var closeBtn = new eSCloseButton()
                {
                    Command = new Command(() =>
                    {
                        popupLayout.Dismiss();
                    }),
                    Margin = new Thickness(0, 5, 0, 0)
                };
                header.Children.Add(headerLabel, 0, 0);
                header.Children.Add(closeBtn, 1, 0);

                return header;
            });

            popupLayout.PopupView.HeaderTemplate = headerTemplate;

            // The note text is captured when the template is created, so a refresh needs a
            // rebuild, which SetContent does.
            var dataTemplate = GetWebViewTemplate(_currentEvent.NoteParticipant);

            popupLayout.PopupView.ContentTemplate = dataTemplate;

            // The gesture sits on the whole card, so tapping the heading, the preview or the
            // padding all open the popup.
            var gesture = new TapGestureRecognizer();
            gesture.Tapped += (sender, args) =>
            {
                popupLayout.Show();
            };
            grid.GestureRecognizers.Add(gesture);

            return grid;
        }

        /// <summary>
        /// Contents card: a heading, then ContentOne and ContentTwo, each up to two truncated
        /// lines; LoadData decides which text goes where.
        /// </summary>
        private Grid GetContent()
        {
            var grid2 = new Grid { Margin = new Thickness(0, 0, 0, 0), BackgroundColor = Color.Transparent, Padding = new Thickness(20, 10, 10, 20) };
            grid2.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // When neither the type card nor the note card is shown, the card moves up 5 units so
            // it sits closer to the details card.
            if (string.IsNullOrEmpty(_currentEvent.EventType) && string.IsNullOrEmpty(_currentEvent.NoteParticipant))
                grid2.Margin = new Thickness(0, -5, 0, 0);

            var contentGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Two Auto columns, but only column 0 gets a child, the heading.
            var grid3 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                BackgroundColor = Color.Transparent
        };

            var content = new Label
            {
                StyleId = "appointment_event_content_header",
                AutomationId = "appointment_event_content_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.contents,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            content.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid3.Children.Add(content, 0, 0);

            content1 = new Label
            {
                StyleId = "appointment_event_content1",
                AutomationId = "appointment_event_content1",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            content1.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            content2 = new Label
            {
                StyleId = "appointment_event_content2",
                AutomationId = "appointment_event_content2",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            content2.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            contentGrid.Children.Add(grid3, 0, 0);
            contentGrid.Children.Add(content1, 0, 1);
            contentGrid.Children.Add(content2, 0, 2);

            grid2.Children.Add(contentGrid, 0, 0);

            return grid2;
        }

        /// <summary>
        /// Returns a template that builds the popup body: a WebView showing the note inside a
        /// theme-matched HTML page. The factory runs whenever the popup creates its content, so the
        /// theme and resources are read at that moment.
        /// </summary>
        private DataTemplate GetWebViewTemplate(string content)
        {
            var dataTemplate = new DataTemplate(() =>
            {

                // The WebView is parsed from XAML to set the ids and minimum height; its empty
                // Source is replaced by the HTML source below.
                var webViewContentDetails = $"<WebView StyleId=\"appointment_event_hint_popup_content\" AutomationId=\"appointment_event_hint_popup_content\" BackgroundColor=\"Transparent\" MinimumHeightRequest=\"400\" Source=\"\" />";

                var webView = new WebView().LoadFromXaml(webViewContentDetails);
                webView.VerticalOptions = LayoutOptions.FillAndExpand;
                webView.HorizontalOptions = LayoutOptions.FillAndExpand;
                // Links starting with "https" open through the system launcher and are cancelled
                // in the WebView; any other URL loads inside the popup.
                webView.Navigating += (s, e) =>
                {
                    if (e.Url.StartsWith("https"))
                    {
                        try
                        {
                            Launcher.OpenAsync(new Uri(e.Url));
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                        // The cancel is set after the launcher call whether that call succeeded or
                        // threw.
                        e.Cancel = true;
                    }
                };

                Assembly assembly = typeof(App).GetTypeInfo().Assembly;

                // The dark or light HTML page is picked by the app theme at the moment the
                // template runs, not when the page was built.
                Stream stream = App.OSAppTheme == OSAppTheme.Dark ? assembly.GetManifestResourceStream("Education.Html.Note_dark.html")
                    : assembly.GetManifestResourceStream("Education.Html.Note_light.html");

                var text = string.Empty;
                using (var reader = new StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }

                // The page is used as a format string: the converted note fills placeholder {0},
                // and any other literal braces in the page must be doubled, or Format throws a
                // FormatException.
                text = string.Format(text, StringHelper.ConvertTextToHtml(content));

                // BaseUrl comes from the platform service, so relative references in the page
                // resolve against the app's platform location.
                var source = new HtmlWebViewSource
                {
                    BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                    Html = text
                };

                webView.Source = source;

                var layout = new StackLayout
                {
                    Padding = new Thickness(15, 10, 20, 10)
                };

                layout.Children.Add(webView);

                layout.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                return layout;
            });

            return dataTemplate;
        }

        /// <summary>
        /// Puts the loaded event in newEvent and reports whether one was found; the caller swaps it
        /// in.
        /// </summary>
        private async Task<bool> LoadEvent(Guid esid)
        {
            newEvent = await DataUiManager.Instance.LoadEventAsync(esid);

            if (newEvent != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Copies the fields of _currentEvent into the labels created by the builders, so it must
        /// run after PullableContent. The esid and bForceUpdate parameters are not read here.
        /// </summary>
        private async Task LoadData(Guid esid, bool bForceUpdate)
        {
            // An avatar is shown only for a real lecturer id; a null or empty Guid hides it.
            if (_currentEvent.LecturerEsId != null && _currentEvent.LecturerEsId != Guid.Empty)
            {
                // LoadImage is async void and not awaited, so the photo or initials can appear
                // after the page is already shown.
                LoadImage(_currentEvent.LecturerEsId);
                lecturerImage.IsVisible = true;
            }
            else
            {
                lecturerImage.IsVisible = false;
            }

            labelAppointmentType.Text = appointmentType;
            labelSubject.Text = _currentEvent.DescriptionString;
            labelSubsubject.Text = _currentEvent.SubsubjectString;

            lecturerName.Text = _currentEvent.LecturerDisplayname;
            // Format gives the full weekday name, two-digit day, full month name and four-digit
            // year, using the current culture's names.
            date.Text = _currentEvent.From.ToString("dddd, dd. MMMM yyyy");
            // The localized template gets start and end times as its two arguments, each formatted
            // by DateFormater.GetTime.
            timespan.Text = String.Format(AppResources.date_time_from_until_2, DateFormater.GetTime(_currentEvent.From), DateFormater.GetTime(_currentEvent.To));
            room.Text = _currentEvent.RoomDescription;

            // Only written when the note card was built, since hint is null otherwise on a first
            // build.
            if (!string.IsNullOrEmpty(_currentEvent.NoteParticipant))
                hint.Text = _currentEvent.NoteParticipant;

            if (!string.IsNullOrEmpty(_currentEvent.EventType))
                type.Text = _currentEvent.EventType;

            // A single space counts as empty. If ContentOne is blank and ContentTwo has text,
            // ContentTwo moves up into content1 and content2 is cleared. If both are blank,
            // content1 shows "-" and content2 is left as it is.
            if (string.IsNullOrEmpty(_currentEvent.ContentOne) || _currentEvent.ContentOne == " ")
            {
                if (string.IsNullOrEmpty(_currentEvent.ContentTwo) || _currentEvent.ContentTwo == " ")
                {
                    content1.Text = "-";
                }
                else
                {
                    content1.Text = _currentEvent.ContentTwo;
                    content2.Text = string.Empty;
                }
            }
            else
            {
                content1.Text = _currentEvent.ContentOne;
                content2.Text = _currentEvent.ContentTwo;
            }
        }

        /// <summary>
        /// Loads the lecturer photo, or falls back to initials from prename and surname. It runs as
        /// async void from LoadData, so it catches its own exceptions.
        /// </summary>
        private async void LoadImage(Guid? id)
        {
            try
            {
                ImageSource imageSource = null;

                // With UseECS the contact image arrives as raw bytes; otherwise the image loader
                // is asked for a 300×300 image by the id string.
                if (Settings.UseECS)
                {
                    var imageSrc = await DataUiManager.Instance.LoadContactProfileImage(id);

                    // Only a profile image longer than one byte is used; a null, zero- or one-byte
                    // result falls through to the initials avatar.
                    if (imageSrc != null && imageSrc.Length != 1 && imageSrc.Length != 0)
                    {
                        // The lambda creates a new MemoryStream over the same bytes each time the
                        // image source is read.
                        imageSource = ImageSource.FromStream(() => new MemoryStream(imageSrc));
                    }
                }
                else
                {
                    imageSource = await DataUiManager.Instance.LoadImage(true, id.ToString(), 300, 300);
                }

                // A photo drops the border and uses custom content; a null or empty source goes to
                // the initials branch.
                if (imageSource != null && !imageSource.IsEmpty)
                {
                    lecturerImage.BorderWidth = 0;
                    lecturerImage.ContentType = ContentType.Custom;
                    lecturerImage.ImageSource = imageSource;
                }
                else
                {
                    lecturerImage.BorderWidth = 1;
                    lecturerImage.ContentType = ContentType.Initials;

                    var initials = string.Empty;

                    // Both names give two letters (prename starting with A and surname with B
                    // gives "AB"); one name gives one letter; neither gives empty initials.
                    if ((!string.IsNullOrEmpty(_currentEvent.LecturerPrename) && (!string.IsNullOrEmpty(_currentEvent.LecturerSurname))))
                    {
                        lecturerImage.InitialsType = InitialsType.DoubleCharacter;
                        initials = _currentEvent.LecturerPrename.Substring(0, 1) + _currentEvent.LecturerSurname.Substring(0, 1);
                    }
                    else if (!string.IsNullOrEmpty(_currentEvent.LecturerPrename))
                    {
                        lecturerImage.InitialsType = InitialsType.SingleCharacter;
                        initials = _currentEvent.LecturerPrename.Substring(0, 1);
                    }
                    else if (!string.IsNullOrEmpty(_currentEvent.LecturerSurname))
                    {
                        lecturerImage.InitialsType = InitialsType.SingleCharacter;
                        initials = _currentEvent.LecturerSurname.Substring(0, 1);
                    }

                    // Initials use the secondary text colour of the current theme, the same as the
                    // border colour set in GetHeader.
                    lecturerImage.SetAppThemeColor(SfAvatarView.InitialsColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
                    lecturerImage.AvatarName = initials;
                }
            }
            catch (Exception)
            {
                // On any failure the avatar switches to custom content without an image source
                // being set here.
                lecturerImage.ContentType = ContentType.Custom;
            }
        }
    }
}
