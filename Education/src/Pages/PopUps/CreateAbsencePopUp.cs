/*
 * Builds and runs a modal Syncfusion popup form for creating an absence, then sends it through
 * DataUiManager.CreateAbsence and refreshes the parent AbsencesView. The constructor builds the
 * form at once: GetNewAbsenceTemplate creates the pickers, switch, reason combo box, comment
 * editor and certificate link and stores them in fields. ConfirmChangesAsync later reads those
 * same fields to build a string dictionary of reason, comment, begin, end and all-day flag, plus
 * an optional Base64 certificate. Date, time and switch handlers keep the inputs consistent with
 * each other, and each change sets the valuesChanged flag, which makes Close and Cancel ask before
 * discarding. Smaller popups are built on demand for attaching, showing or removing a certificate,
 * for declined permissions, for a failed save and for hints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Forms;
using Education.Controls;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Elements.Inputs;
using Education.Helpers;
using Education.Interfaces;
using Education.Localization;
using Education.VOs;
using Grid = Xamarin.Forms.Grid;
using Thickness = Xamarin.Forms.Thickness;

namespace Education.Pages.PopUps
{
    /// <summary>
    /// The popup opens as soon as it is constructed, because the constructor sets IsOpen. Each
    /// instance holds one form, and the form's controls live in the fields below.
    /// </summary>
    public class CreateAbsencePopUp
    {
        /// <summary>
        /// The view that opened the form. Its SizeChanged event resizes the popup, and after a
        /// successful save its PullToRefresh_Refreshing and DateNotVisible methods are called.
        /// </summary>
        private readonly Education.Views.AbsencesView parent;
        /// <summary>
        /// The main form popup. ShowDismissHint also closes it when its hint is a discard
        /// confirmation.
        /// </summary>
        private readonly SfPopupLayout popupLayout;
        /// <summary>
        /// Replaced by a new popup each time AddCertificate runs. TakeImage and PickCertificate
        /// close whichever one is current once a file is chosen or the user cancels.
        /// </summary>
        private SfPopupLayout popupLayoutCertificate;
        /// <summary>
        /// Only ConfirmChangesAsync uses this field. TakeImage and PickCertificate declare local
        /// dialogs of the same name that hide it.
        /// </summary>
        private IProgressDialog waitingDialog;

        /// <summary>
        /// Created once with the form object instead of inside the content template, so its event
        /// handlers and text belong to this instance. ConfirmChangesAsync reads its Text directly.
        /// </summary>
        private readonly Editor commentEditor = new Editor();

        //buttons
        private eSDefaultButton saveButton;
        private eSAbortButton abortButton;

        //switches
        private eSSwitch switchButton;

        //comboBox
        private SfComboBox reasonComboBox;

        //dateTimePicker
        private eSDatePicker appointmentBeginDatePicker;
        private eSDatePicker appointmentEndDatePicker;
        private eSTimePicker fromTimePicker;
        private eSTimePicker toTimePicker;

        //certificate
        private Xamarin.Forms.Label certificate;

        //comment
        private eSTextInputLayout comment;

        //imagePath for certificate
        private string certificatePath;
        /// <summary>
        /// Set and cleared together with certificatePath by TakeImage, PickCertificate and the
        /// remove option. ConfirmChangesAsync only reads this file's stream when the path is
        /// non-empty.
        /// </summary>
        private Plugin.Media.Abstractions.MediaFile certificateFile;

        //iOS
        private readonly bool isIOS;

        //changes
        private bool valuesChanged;

        /// <summary>
        /// Lets CommentEditor_SizeChanged skip the editor's first size change, which happens during
        /// the initial layout, so the size logic only reacts to later changes.
        /// </summary>
        private bool firstChangeEditor = true;
        /// <summary>
        /// The items for the reason combo box. ConfirmChangesAsync casts the selected item back to
        /// AbsenceReason to read its ReasonId.
        /// </summary>
        private readonly IEnumerable<AbsenceReason> absenceReasons;

        /// <summary>
        /// Builds the content template first, because its factory assigns the control fields that
        /// the handlers and ConfirmChangesAsync use. Then it configures and opens the popup,
        /// applies the first size and clears the dirty flag.
        /// </summary>
        public CreateAbsencePopUp(Education.Views.AbsencesView parent, IEnumerable<AbsenceReason> absenceReasons)
        {
            this.parent = parent;
            this.absenceReasons = absenceReasons;

            // Cached for TakeImage and PickCertificate, which choose between different permission
            // rules and dialog handling on iOS.
            if (Device.RuntimePlatform == Device.iOS)
            {
                isIOS = true;
            }

            var dataTemplate = GetNewAbsenceTemplate();
            var fontSizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
            // StaysOpen keeps the popup from closing when the overlay is tapped, so the form can
            // only close through the header close button, Cancel or a successful save. Header
            // height grows by 10 for each font size category above 3. For example, category 5
            // gives 45 + 2 × 10 = 65, and any category of 3 or less gives 45.
            popupLayout = new SfPopupLayout
            {
                StyleId = "popupLayout",
                AutomationId = "popupLayout",
                PopupView =
                {
                    ShowFooter = false,
                    ShowHeader = true,
                    ShowCloseButton = false,
                    PopupStyle = {OverlayOpacity = 0.7},
                    AnimationMode = AnimationMode.SlideOnBottom,
                    ContentTemplate = dataTemplate,
                    HeaderTemplate = GetHeaderTemplate(Localization.AppResources.absence_new),
                    HeaderHeight = 45 + Math.Max(fontSizeCategory - 3, 0) * 10
                },
                Padding = new Thickness(15, 45, 15, 15),
                IsOpen = true,
                StaysOpen = true
            };
            // Overlay and background colours follow the app's light and dark theme through
            // SetAppThemeColor, so they change with the system theme while the popup is open.
            popupLayout.PopupView.PopupStyle.SetAppThemeColor(
                PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay)
            );

            popupLayout.SetAppThemeColor(
                VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary)
            );

            // Resizing follows the parent view's size changes, which also covers rotation between
            // portrait and landscape.
            parent.SizeChanged += Parent_SizeChanged;
            // Each opening builds a new popup, so the handler is released when this one closes.
            popupLayout.Closed += (sender, args) => parent.SizeChanged -= Parent_SizeChanged;
            // Called once by hand with null arguments to apply the starting size. The handler
            // ignores its arguments.
            Parent_SizeChanged(null, null);
            // Resets the dirty flag after setup. The date pickers set valuesChanged on a date
            // change, so changes raised while the content is built must not make Close or Cancel ask
            // for confirmation.
            valuesChanged = false;
        }

        /// <summary>
        /// Chooses a fixed popup size from platform, device type and orientation. Phones get their
        /// own sizes for landscape and portrait, and tablets get one size whatever the orientation.
        /// </summary>
        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                popupLayout.PopupView.VerticalOptions = LayoutOptions.Center;
                popupLayout.PopupView.HorizontalOptions = LayoutOptions.Center;

                // iOS phones in landscape get 350 wide by 360 tall. In portrait, a display at most
                // 1350 pixels tall gets 360 × 480, and a taller one gets 350 × 510.
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.HeightRequest = 360;
                        popupLayout.PopupView.WidthRequest = 350;
                    }
                    else
                    {
                        if (DeviceDisplay.MainDisplayInfo.Height <= 1350)
                        {
                            popupLayout.PopupView.WidthRequest = 360;
                            popupLayout.PopupView.HeightRequest = 480;
                        }
                        else
                        {
                            popupLayout.PopupView.WidthRequest = 350;
                            popupLayout.PopupView.HeightRequest = 510;
                        }
                    }
                }
                else
                {
                    popupLayout.PopupView.WidthRequest = 330;
                    popupLayout.PopupView.HeightRequest = 510;
                }
            }
            else
            {
                // On other platforms, phones get 400 × 330 in landscape, where full-screen mode is
                // turned off, and 400 × 460 in portrait. Tablets get 330 × 460.
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.IsFullScreen = false;
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            popupLayout.PopupView.HeightRequest = 330;
                            popupLayout.PopupView.WidthRequest = 400;
                        }
                    }
                    else
                    {
                        popupLayout.PopupView.HeightRequest = 460;
                        popupLayout.PopupView.WidthRequest = 400;
                    }
                }
                else
                {
                    popupLayout.PopupView.WidthRequest = 330;
                    popupLayout.PopupView.HeightRequest = 460;
                }
            }
        }

        /**
         * popuplayout header for create absence and dismissing popuplayouts
         */

        private DataTemplate GetHeaderTemplate(string text)
        {
            // The template factory builds a new header grid each time the popup lays out its
            // header. The label takes the star column and truncates with an ellipsis, and the
            // close button sits in the auto-sized column on the right.
            return new DataTemplate(() =>
                {
                    var headerLayout = new Grid
                    {
                        // Keep On header!
                        Padding = new Thickness(20, 0, 5, 0),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    headerLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
                    headerLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});

                    headerLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary)
                    );

                    var headerLabel = new Xamarin.Forms.Label
                    {
                        Margin = new Thickness(0, 15, 10, 0),
                        StyleId = "popupLayout_header",
                        AutomationId = "popupLayout_header",
                        Text = text,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label)),
                        HorizontalTextAlignment = TextAlignment.Start,
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        VerticalOptions = LayoutOptions.Center
                    };
                    headerLabel.SetAppThemeColor(
                        Xamarin.Forms.Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
                    );

                    // The close button calls CloseButtonClicked, so closing from the header goes
                    // through the same discard check as Cancel.
                    var headerCloseButton = new eSCloseButton
                    {
                        Command = new Command(CloseButtonClicked),
                        Margin = new Thickness(0, 5, -3, 0)
                    };

                    headerLayout.Children.Add(headerLabel, 0, 0);
                    headerLayout.Children.Add(headerCloseButton, 1, 0);
                    return headerLayout;
                }
            );
        }

        /// <summary>
        /// With unsaved changes, a hint asks for confirmation, and its OK button closes both the
        /// hint and this form because the dismiss argument is true. Without changes, the form
        /// closes at once.
        /// </summary>
        private void CloseButtonClicked()
        {
            if (valuesChanged)
            {
                ShowDismissHint(Localization.AppResources.dismiss_create, true);
            }
            else
            {
                popupLayout.Dismiss();
            }
        }

        /**
         * popuplayout for create absence
         */
        private DataTemplate GetNewAbsenceTemplate()
        {
            // The factory creates the form controls and stores them in fields. Code that reads
            // those fields relies on this factory having run. The layout is a star row holding a
            // scroll view with the inputs, and an auto row below it holding Cancel and Save, which
            // stay in view while the inputs scroll.
            return new DataTemplate(() =>
                {
                    /**
                     * grid views for all elements in the popuplayout
                     */
                    var mainContentGrid = new Grid
                    {
                        BackgroundColor = Color.Transparent,
                        Padding = new Thickness(20, 20, 20, 20)
                    };
                    mainContentGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star});
                    mainContentGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                    mainContentGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary)
                    );

                    var scrollableContentGrid = new Grid();
                    scrollableContentGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                    var scrollView = new ScrollView
                    {
                        StyleId = "popupLayout_scrollView",
                        AutomationId = "popupLayout_scrollView",
                        VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                        Content = scrollableContentGrid
                    };

                    scrollView.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary)
                    );

                    var absenceGrid = new Grid
                    {
                        Margin = new Thickness(0, 10, 0, 0)
                    };

                    // One auto-height row for each input, in this order: reason, begin date, end
                    // date, all-day switch, from time, to time, comment and certificate link.
                    absenceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    absenceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    absenceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    absenceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    absenceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    absenceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    absenceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    absenceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                    // Defaults to a one-hour range starting now. From 23:00 on, AddHours(1) would
                    // move to the next day (23:30 gives 00:30), so To starts at From instead.
                    fromTimePicker = new eSTimePicker
                    {
                        StyleIdSuffix = "from",
                        Caption = AppResources.from,
                        Time = DateTime.Now.TimeOfDay,
                    };
                    // For example, at 14:20 From shows 14:20 and To shows 15:20, while at 23:30
                    // both show 23:30.
                    toTimePicker = new eSTimePicker
                    {
                        StyleIdSuffix = "to",
                        Caption = AppResources.to,
                        Time = DateTime.Now.Hour < 23 ? DateTime.Now.AddHours(1).TimeOfDay : fromTimePicker.Time,
                        GridMargin = new Thickness(0, 0, 0, 15)
                    };
                    // Keeps From ≤ To by pushing To forward. If From becomes 10:00 while To is
                    // 09:00, To becomes 10:00. The To handler then finds the two equal and changes
                    // nothing, so the pair does not keep triggering each other.
                    fromTimePicker.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == eSTimePicker.TimeProperty.PropertyName && fromTimePicker.Time > toTimePicker.Time)
                        {
                            toTimePicker.Time = fromTimePicker.Time;
                        }
                    };

                    // The mirror rule pulls From back. If To becomes 08:00 while From is 09:00,
                    // From becomes 08:00.
                    toTimePicker.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == eSTimePicker.TimeProperty.PropertyName && toTimePicker.Time < fromTimePicker.Time)
                        {
                            fromTimePicker.Time = toTimePicker.Time;
                        }
                    };

                    // Both pickers start on today. Changing either date sets valuesChanged, which
                    // the constructor then clears once setup is done.
                    appointmentBeginDatePicker = new eSDatePicker
                    {
                        StyleIdSuffix = "popupLayout_appointmentBeginDatePicker",
                        Date = DateTime.Today,
                        IsLong = true,
                        LabelText = AppResources.begin
                    };

                    appointmentEndDatePicker = new eSDatePicker
                    {
                        StyleIdSuffix = "popupLayout_appointmentEndDatePicker",
                        Date = DateTime.Today,
                        IsLong = true,
                        LabelText = AppResources.End
                    };

                    // Keeps Begin ≤ End by moving End forward, and moves a locked End (a timed
                    // absence) with Begin. This handler runs for every property change on the
                    // picker, but only a Date change marks the form as changed.
                    appointmentBeginDatePicker.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == eSDatePicker.DateProperty.PropertyName)
                            valuesChanged = true;
                        // The second condition applies while the all-day switch is off.
                        // SwitchButton_PropertyChanged disables the end picker then, so End
                        // follows Begin and a timed absence covers a single day.
                        if (appointmentBeginDatePicker.Date > appointmentEndDatePicker.Date || !appointmentEndDatePicker.IsEnabled)
                        {
                            appointmentEndDatePicker.Date = appointmentBeginDatePicker.Date;
                        }
                    };
                    appointmentEndDatePicker.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == eSDatePicker.DateProperty.PropertyName)
                            valuesChanged = true;
                        // Pulls Begin back when End moves before it. If End is set to the 3rd
                        // while Begin is the 5th, Begin becomes the 3rd. Begin's handler then
                        // finds the dates equal and only marks the form as changed.
                        if (appointmentEndDatePicker.Date < appointmentBeginDatePicker.Date)
                        {
                            appointmentBeginDatePicker.Date = appointmentEndDatePicker.Date;
                        }
                    };

                    // Starts at a fixed height of 60. The focus and size handlers below let it
                    // grow with its text and fall back to 60 when the text is short. MaxLength
                    // caps the comment at 255 characters.
                    commentEditor.HeightRequest = 60;
                    commentEditor.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label));
                    commentEditor.MaxLength = 255;
                    commentEditor.Placeholder = AppResources.Comment;
                    // Any text change marks the form dirty. The focus, size and completed handlers
                    // only manage the editor's height.
                    commentEditor.TextChanged += CommentEditor_TextChanged;
                    commentEditor.Focused += CommentEditor_Focused;
                    commentEditor.SizeChanged += CommentEditor_SizeChanged;
                    commentEditor.Completed += CommentEditor_Completed;

                    commentEditor.SetAppThemeColor(Editor.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.Color),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.Color)
                    );

                    commentEditor.SetAppThemeColor(Editor.PlaceholderColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.PlaceholderColor),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.PlaceholderColor)
                    );

                    // Wraps the shared editor in the app's text input layout. ConfirmChangesAsync
                    // reads the text from commentEditor, not from this wrapper.
                    comment = new eSTextInputLayout
                    {
                        StyleIdSuffix = "popupLayout_comment",
                        InputView = commentEditor,
                        InputViewPadding = new Thickness(10, 10, 0, 10)
                    };

                    // The link text doubles as the attachment's display name. TakeImage and
                    // PickCertificate replace it with the file name, the remove option resets it,
                    // and ConfirmChangesAsync sends it as certificateName.
                    certificate = new Xamarin.Forms.Label
                    {
                        StyleId = "popupLayout_certificate",
                        AutomationId = "popupLayout_certificate",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Text = AppResources.certificate_add,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                        BackgroundColor = Color.Transparent,
                        TextDecorations = TextDecorations.Underline,
                        IsVisible = true,
                        Margin = new Thickness(0, 10, 0, 5)
                    };
                    
                    certificate.SetAppThemeColor(Xamarin.Forms.Label.TextColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor)
                    );

                    // Tapping the link opens the certificate options popup through AddCertificate.
                    var label_tapGestureRecognizer = new TapGestureRecognizer
                    {
                        Command = new Command(() => { AddCertificate(); })
                    };
                    certificate.GestureRecognizers.Add(label_tapGestureRecognizer);

                    // Row indices match the row definitions above. GetComboBoxGrid and
                    // GetSwitchButtonGrid also assign reasonComboBox and switchButton as they
                    // build their rows.
                    absenceGrid.Children.Add(GetComboBoxGrid(), 0, 0);
                    absenceGrid.Children.Add(appointmentBeginDatePicker, 0, 1);
                    absenceGrid.Children.Add(appointmentEndDatePicker, 0, 2);
                    absenceGrid.Children.Add(GetSwitchButtonGrid(), 0, 3);

                    absenceGrid.Children.Add(fromTimePicker, 0, 4);
                    absenceGrid.Children.Add(toTimePicker, 0, 5);
                    absenceGrid.Children.Add(comment, 0, 6);
                    absenceGrid.Children.Add(certificate, 0, 7);

                    // The form starts in all-day mode, so the time pickers are hidden until the
                    // switch is turned off.
                    fromTimePicker.IsVisible = false;
                    toTimePicker.IsVisible = false;

                    // GetSwitchButtonGrid has already subscribed the switch handler, so this
                    // setting comes after the subscription. In the on state the handler hides and
                    // disables the time pickers and enables the end date.
                    switchButton.IsOn = true;

                    var actionButtonGrid = new Grid();
                    actionButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    actionButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());

                    actionButtonGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary)
                    );

                    // Cancel runs the same discard check as the header close button.
                    abortButton = new eSAbortButton
                    {
                        Text = AppResources.Cancel,
                        Command = new Command(AbortChanges)
                    };
                    // Save runs ConfirmChangesAsync, which refuses to save without a reason and
                    // otherwise disables both buttons until the request ends.
                    saveButton = new eSDefaultButton
                    {
                        Text = AppResources.save,
                        Margin = new Thickness(5, 0, 0, 0),
                        Command = new Command(ConfirmChangesAsync)
                    };
                    actionButtonGrid.Children.Add(abortButton, 0, 0);
                    actionButtonGrid.Children.Add(saveButton, 1, 0);


                    scrollableContentGrid.Children.Add(absenceGrid, 0, 0);
                    mainContentGrid.Children.Add(scrollView, 0, 0);
                    mainContentGrid.Children.Add(actionButtonGrid, 0, 1);
                    return mainContentGrid;
                }
            );
        }

        /**
         * POPUPS FOR CERTIFICATE UPLOAD
         * add
         * show
         * remove
         */
        private void AddCertificate()
        {
            // Builds a new options popup on each tap, with the main popup's current size so the
            // two match. It briefly uses the shared header builder, and that header is replaced
            // below by one without a close button.
            popupLayoutCertificate = new SfPopupLayout
            {
                StyleId = "popupLayoutCertificate",
                AutomationId = "popupLayoutCertificate",
                PopupView =
                {
                    ShowFooter = false,
                    HeaderTemplate = GetHeaderTemplate(Localization.AppResources.absence_new),
                    HeightRequest = popupLayout.PopupView.HeightRequest,
                    WidthRequest = popupLayout.PopupView.WidthRequest,
                },
                Padding = new Thickness(15, 45, 15, 15),
            };

            // Tablets get a fixed width of 400 instead of the copied width.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutCertificate.PopupView.WidthRequest = 400;
            }
            // Uses the same header height rule as the main popup: 45 plus 10 for each font size
            // category above 3.
            var fontSizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
            popupLayoutCertificate.PopupView.HeaderHeight = 45 + Math.Max(fontSizeCategory - 3, 0) * 10;
            popupLayoutCertificate.PopupView.ShowHeader = true;
            popupLayoutCertificate.PopupView.ShowCloseButton = false;
            popupLayoutCertificate.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutCertificate.PopupView.AnimationMode = AnimationMode.SlideOnBottom;
            popupLayoutCertificate.PopupView.PopupStyle.SetAppThemeColor(
                PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay)
            );

            // A header with only a bold title and no close button, so this popup is left through
            // one of its options or its Abort button. iOS uses a slightly smaller top margin.
            var headerTemplate = new DataTemplate(() =>
                {
                    var headerLayout = new Grid
                    {
                        // Keep On header!
                        Padding = new Thickness(20, 0, 5, 0),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    headerLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});

                    headerLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    var headerLabel = new Xamarin.Forms.Label
                    {
                        StyleId = "appointment_event_hint_popup_header",
                        AutomationId = "appointment_event_hint_popup_header",
                        Text = AppResources.certificate_add,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label)),
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Margin = new Thickness(0, 15, 10, 0),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    
                    headerLabel.SetAppThemeColor(
                        Xamarin.Forms.Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
                    );
                    if(Device.RuntimePlatform == Device.iOS)
                    {
                        headerLabel.Margin = new Thickness(0, 13, 0, 0);
                    }

                    headerLayout.Children.Add(headerLabel, 0, 0);
                    return headerLayout;
                }
            );
            popupLayoutCertificate.PopupView.HeaderTemplate = headerTemplate;

            // The content factory runs each time the popup builds its content, so the choice of
            // options below follows whatever certificatePath holds when the popup opens.
            popupLayoutCertificate.PopupView.ContentTemplate = new DataTemplate(() =>
                {
                    var mainContentGrid = new Grid
                    {
                        BackgroundColor = Color.Transparent,
                        Padding = new Thickness(20, 20, 20, 20)
                    };
                    mainContentGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star});
                    mainContentGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                    mainContentGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    var scrollableContentGrid = new Grid();
                    scrollableContentGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                    var scrollView = new ScrollView
                    {
                        StyleId = "popupLayout_scrollView",
                        AutomationId = "popupLayout_scrollView",
                        VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                        Content = scrollableContentGrid
                    };

                    scrollView.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    var optionGrid = new Grid
                    {
                        Padding = new Thickness(0, 15, 0, 0)
                    };

                    optionGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    optionGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    optionGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    optionGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    
                    optionGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    // Each option is a row of icon and label with a tap gesture. The asynchronous
                    // handlers close this popup themselves once they have a result.
                    var takeImageOption = GetOption(AppResources.TakeImage, App.AppConfiguration.AppStyle.Icons.Absences_Camera_Black.Name);
                    var tapGestureTakeImage = new TapGestureRecognizer
                    {
                        Command = new Command(async () => { await TakeImage(); })
                    };
                    takeImageOption.GestureRecognizers.Add(tapGestureTakeImage);

                    var selectFileOption = GetOption(AppResources.certificate_choose, App.AppConfiguration.AppStyle.Icons.Absences_Certificate_Black.Name);
                    var tapGestureSelectFile = new TapGestureRecognizer
                    {
                        Command = new Command(async () => { await PickCertificate(); })
                    };
                    selectFileOption.GestureRecognizers.Add(tapGestureSelectFile);

                    var showFileOption = GetOption(AppResources.certificate_show, App.AppConfiguration.AppStyle.Icons.Absences_Certificate_Show_Black.Name);
                    var tapGestureShowFile = new TapGestureRecognizer
                    {
                        Command = new Command(async () => { await ShowCertificate(); })
                    };
                    showFileOption.GestureRecognizers.Add(tapGestureShowFile);

                    // Removing clears the link text, the path and the file together, which keeps
                    // the invariant that ConfirmChangesAsync relies on: a non-empty path always
                    // comes with a file. No file is deleted here.
                    var removeFileOption = GetOption("Bescheinigung " + AppResources.remove, App.AppConfiguration.AppStyle.Icons.Absences_Certificate_Remove_Black.Name);
                    var tapGestureRemoveFile = new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                            {
                                certificate.Text = AppResources.certificate_add;
                                certificatePath = string.Empty;
                                certificateFile = null;
                                popupLayoutCertificate.Dismiss();
                            }
                        )
                    };
                    removeFileOption.GestureRecognizers.Add(tapGestureRemoveFile);

                    optionGrid.Children.Add(takeImageOption, 0, 0);
                    optionGrid.Children.Add(selectFileOption, 0, 1);

                    // Show and remove appear only once a certificate is attached. Without one, the
                    // list holds just the take-photo and choose-file options.
                    if (!string.IsNullOrEmpty(certificatePath))
                    {
                        optionGrid.Children.Add(showFileOption, 0, 2);
                        optionGrid.Children.Add(removeFileOption, 0, 3);
                    }

                    var actionButtonGrid = new Grid();
                    actionButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    actionButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    
                    actionButtonGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    var abortButtonPopup = new eSAbortButton
                    {
                        Text = AppResources.Abort,
                        Command = new Command(() =>
                            {
                                popupLayoutCertificate.Dismiss();
                            }
                        )
                    };
                    // Abort goes into the right column and leaves the left column empty, so the
                    // button sits on the right like Save does in the main form.
                    actionButtonGrid.Children.Add(abortButtonPopup, 1, 0);

                    mainContentGrid.Children.Add(scrollView, 0, 0);
                    scrollableContentGrid.Children.Add(optionGrid, 0, 0);
                    mainContentGrid.Children.Add(actionButtonGrid, 0, 1);
                    return mainContentGrid;
                }
            );
            popupLayoutCertificate.Show(false);
        }

        /// <summary>
        /// Builds one option row: a 20-wide icon column and an auto-sized label column. The icon
        /// arguments passed in are name strings, which Xamarin.Forms turns into an ImageSource by
        /// implicit conversion.
        /// </summary>
        private Grid GetOption(string text, ImageSource imageSource)
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 25)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = 20});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});

            // Calculate Margin of image, so that it's centered with the label
            int imageMargin = 0;
            var fontSizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
            // On Android, larger font categories push the icon down so it lines up with the taller
            // label text. Categories 4 and below give 0, 5 gives 5·2⁰ = 5, 6 gives 5·2¹ = 10, 7
            // gives 5·2¹ = 10 and 8 gives 5·2² = 20.
            if(Device.RuntimePlatform == Device.Android) {
                if( fontSizeCategory > 4 && fontSizeCategory < 7 ) {
                    imageMargin = (int)( 5.0 * Math.Pow( 2.0, fontSizeCategory - 5 ) );
                }
                if( fontSizeCategory > 6 ) {
                    imageMargin = (int)( 5.0 * Math.Pow( 2.0, fontSizeCategory - 6 ) );
                }
            }

            var image = new Xamarin.Forms.Image
            {
                StyleId = "option_icon",
                AutomationId = "option_icon",
                Margin = new Thickness(0, imageMargin, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Source = imageSource
            };

            var label = new Xamarin.Forms.Label
            {
                StyleId = "option_label",
                AutomationId = "option_label",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                Margin = new Thickness(7, 0, 0, 0)
            };

            label.SetAppThemeColor(
                Xamarin.Forms.Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );

            grid.Children.Add(image, 0, 0);
            grid.Children.Add(label, 1, 0);

            return grid;
        }

        /// <summary>
        /// Takes a photo as the certificate and returns true only when a file was captured and
        /// stored. On iOS both camera and storage permission are required. On other platforms only
        /// storage permission is checked.
        /// </summary>
        private async Task<bool> TakeImage()
        {
            // AutoShow is off, so the dialog appears only when Show is called. That lets the
            // method hide it while the camera screen is up and show it again afterwards.
            var waitingDialogConfig = new ProgressDialogConfig()
                .SetTitle(AppResources.certificate_load)
                .SetIsDeterministic(false)
                .SetAutoShow(false)
                .SetMaskType(MaskType.Black);
            var waitingDialog = UserDialogs.Instance.Progress(waitingDialogConfig);
            waitingDialog.Show();
            var cameraStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
            var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

            // check if permission is denied
#pragma warning disable IDE0046
                if ((isIOS && cameraStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted) || storageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
#pragma warning restore IDE0046
            {
                // check permissions
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                    new[]
                    {
                        Plugin.Permissions.Abstractions.Permission.Camera,
                        Plugin.Permissions.Abstractions.Permission.Storage
                    }
                );
                // After a request, the statuses come from the request result, so the final check
                // below sees what the user has just granted or refused.
                cameraStatus = results[Plugin.Permissions.Abstractions.Permission.Camera];
                storageStatus = results[Plugin.Permissions.Abstractions.Permission.Storage];
            }

            // When permissions are still missing, the code skips to the end, hides the dialog and
            // opens the permission popup with its link to the app settings.
            if ((!isIOS || cameraStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted) && storageStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                // On iOS the progress mask is hidden while the system camera screen is open and
                // shown again once it returns.
                if (isIOS)
                {
                    waitingDialog.Hide();
                }

                // The timestamp runs from the 4-digit year down to ten-thousandths of a second, so
                // photos taken in a row get different names. This name also becomes the link text.
                var fileName = "Certificate_" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".png";
                Plugin.Media.Abstractions.MediaFile file;
                try
                {
                    file = await CrossMedia.Current.TakePhotoAsync(
                        new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Full,
                            Directory = "temp",
                            Name = fileName,
                            SaveToAlbum = false,
                            DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                            CompressionQuality = 100,
                            AllowCropping = true
                        }
                    );
                }
                catch (Exception)
                {
                    // A camera that fails, like a failing picker, hides the dialog and keeps the
                    // current certificate.
                    waitingDialog.Hide();
                    return false;
                }
                if (isIOS)
                {
                    waitingDialog.Show();
                }

                // A null result means no photo came back. The options popup closes and the current
                // certificate stays as it was.
                if (file == null)
                {
                    waitingDialog.Hide();
                    popupLayoutCertificate.Dismiss();
                    return false;
                }

                // Only a photo that was actually captured replaces the certificate. The label, the
                // path and the file are set together, and then the options popup closes.
                waitingDialog.Hide();
                certificate.Text = fileName;
                certificatePath = file.Path;
                certificateFile = file;
                popupLayoutCertificate.Dismiss();
                return true;
            }

            waitingDialog.Hide();
            PermissionsDeclined();
            return false;
        }

        /// <summary>
        /// Picks an existing image from the photo library. On iOS it succeeds only with photo
        /// library permission, and on other platforms only with storage permission. The return
        /// value is true when an image was stored.
        /// </summary>
        private async Task<bool> PickCertificate()
        {
            var waitingDialogConfig = new ProgressDialogConfig()
                .SetTitle(AppResources.certificate_load)
                .SetIsDeterministic(false)
                .SetAutoShow(false)
                .SetMaskType(MaskType.Black);
            var waitingDialog = UserDialogs.Instance.Progress(waitingDialogConfig);
            waitingDialog.Show();
            
            var mediaStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Photos);
            var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

            // check if permission is denied
#pragma warning disable IDE0046
                if ((isIOS && mediaStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted) || storageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
#pragma warning restore IDE0046
            {
                // check permissions
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                    new[]
                    {
                        Plugin.Permissions.Abstractions.Permission.Photos,
                        Plugin.Permissions.Abstractions.Permission.Storage
                    }
                );
                mediaStatus = results[Plugin.Permissions.Abstractions.Permission.Photos];
                storageStatus = results[Plugin.Permissions.Abstractions.Permission.Storage];
            }

            // The grant rule depends on the platform: iOS looks only at the Photos status and
            // other platforms only at the Storage status, even though both were requested.
            if ((isIOS && mediaStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted) || (!isIOS && storageStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted))
            {
                try
                {
                    // As in TakeImage, on iOS the progress mask is hidden while the system picker
                    // is open.
                    if (isIOS)
                    {
                        waitingDialog.Hide();
                    }

                    var file = await CrossMedia.Current.PickPhotoAsync();
                    if (isIOS)
                    {
                        waitingDialog.Show();
                    }

                    // A null result means nothing was picked. The options popup closes and the
                    // current certificate stays.
                    if (file == null)
                    {
                        waitingDialog.Hide();
                        popupLayoutCertificate.Dismiss();
                        return false;
                    }

                    // The display name is the part after the last slash. For "/a/b/scan.jpg",
                    // index is 5 and the name is "scan.jpg". A path with no slash gives index 0,
                    // so the whole path is used.
                    int index = file.Path.LastIndexOf("/") + 1;
                    certificate.Text = file.Path.Substring(index, file.Path.Length - index);
                    certificatePath = file.Path;
                    certificateFile = file;
                    popupLayoutCertificate.Dismiss();
                    waitingDialog.Hide();
                    return true;
                }
                catch (Exception)
                {
                    waitingDialog.Hide();
                    return false;
                }
            }

            waitingDialog.Hide();
            PermissionsDeclined();
            return false;
        }

        /// <summary>
        /// Opens the attached file in an external viewer through the platform IDocumentViewer
        /// service. Storage permission is requested through PermissionHelper when it is not yet
        /// granted. Nothing opens without both permission and a path.
        /// </summary>
        private async Task ShowCertificate()
        {
            try
            {
                var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                if(storageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted) {
                    storageStatus = await PermissionHelper.CheckPermissions(Plugin.Permissions.Abstractions.Permission.Storage);
                }
                if (storageStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted && !string.IsNullOrEmpty(certificatePath))
                {
                    DependencyService.Get<IDocumentViewer>().ShowDocumentFile(certificatePath, Localization.AppResources.open_file_with);
                }
            }
            catch (Exception ex)
            {
                // Failures are only reported to App Center, with no message to the user.
                Crashes.TrackError(ex);
            }
        }

        /**
         * create absence
         */
        private async void ConfirmChangesAsync()
        {
            // The reason combo box starts with no selection and cannot be cleared or edited, so
            // this checks whether a reason was ever picked. The hint's OK closes only the hint and
            // leaves the form open.
            if (reasonComboBox.SelectedItem == null)
            {
                ShowDismissHint(AppResources.ErrorReasonRequired, false);
                return;
            }

            try
            {
                // Both buttons stay disabled until the request ends, so a second tap cannot start
                // a second save. Every exit path below enables them again.
                saveButton.IsEnabled = false;
                abortButton.IsEnabled = false;
                var waitingDialogConfig = new ProgressDialogConfig()
                    .SetTitle(AppResources.NoticeSaveProgress)
                    .SetIsDeterministic(false)
                    .SetAutoShow(false)
                    .SetMaskType(MaskType.Black);
                waitingDialog = UserDialogs.Instance.Progress(waitingDialogConfig);
                waitingDialog.Show();

                // Builds the request from form fields. The comment key is left out when the text
                // is empty, and reasonId is the selected reason's id as a string.
                var data = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(commentEditor.Text))
                {
                    data.Add("comment", commentEditor.Text);
                }
                data.Add("reasonId", ((AbsenceReason) reasonComboBox.SelectedItem).ReasonId.ToString());

                // Kept as a nullable copy of the begin date so that it can be handed to the parent
                // after the popup has closed.
                DateTime? referenceDate = appointmentBeginDatePicker.Date;
                var date = appointmentBeginDatePicker.Date;
                var dateEnd = appointmentEndDatePicker.Date;
                // With all-day off, each date is combined with its picker time, with seconds set
                // to zero. Begin on some day with From 08:30 is sent as that day at 08:30:00. The
                // end date equals the begin date in this mode, because the switch handler locks
                // it. isAllDay is sent as "False" or "True", which is Boolean.ToString.
                if (!switchButton.IsOn)
                {
                    data.Add("isAllDay", false.ToString());
                    var fromTime = fromTimePicker.Time;
                    var toTime = toTimePicker.Time;
                    data.Add("begin", new DateTime(date.Year, date.Month, date.Day, fromTime.Hours, fromTime.Minutes, 0).ToString("yyyy-MM-dd HH:mm:ss"));
                    data.Add("end", new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, toTime.Hours, toTime.Minutes, 0).ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else // allDay == true
                {
                    // With all-day on, the picker dates are sent with their own time part, which
                    // is midnight for dates that start from DateTime.Today.
                    data.Add("isAllDay", true.ToString());
                    data.Add("begin", date.ToString("yyyy-MM-dd HH:mm:ss"));
                    data.Add("end", dateEnd.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                // The whole image is read into memory and sent as a Base64 string, together with
                // the link text as certificateName. This relies on certificateFile being set
                // whenever certificatePath is.
                if (!string.IsNullOrEmpty(certificatePath))
                {
                    var stream = certificateFile.GetStream();

                    byte[] byteArray = null;
                    using (var streamReader = new StreamReader(stream))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            streamReader.BaseStream.CopyTo(memoryStream);
                            byteArray = memoryStream.ToArray();
                        }
                    }

                    data.Add("certificateName", certificate.Text);
                    data.Add("certificate", Convert.ToBase64String(byteArray));
                }

                // On success the certificate file at certificatePath is deleted from disk. Then
                // the dialog is hidden, the parent list is refreshed, the form closes, and the
                // begin date is passed to the parent's DateNotVisible.
                if (await DataUiManager.Instance.CreateAbsence(data))
                {
                    saveButton.IsEnabled = true;
                    abortButton.IsEnabled = true;
                    if (!string.IsNullOrEmpty(certificatePath))
                    {
                        File.Delete(certificatePath);
                    }

                    waitingDialog.Hide();
                    parent.PullToRefresh_Refreshing(null, null);
                    popupLayout.Dismiss();
                    parent.DateNotVisible(referenceDate);
                }
                else
                {
                    // A refusal from the data layer keeps the form open with its values, so the
                    // user can try again after the failure popup.
                    saveButton.IsEnabled = true;
                    abortButton.IsEnabled = true;
                    waitingDialog.Hide();
                    ChangeFailed();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported to App Center, and the form is unlocked and the failure
                // shown as when the server refuses.
                Crashes.TrackError(ex);
                saveButton.IsEnabled = true;
                abortButton.IsEnabled = true;
                waitingDialog?.Hide();
                ChangeFailed();
            }
        }

        /// <summary>
        /// Tells the user that access to the camera or files was refused. Its footer offers OK,
        /// which just closes it, and Settings, which opens the app's system settings page and then
        /// closes it.
        /// </summary>
        private void PermissionsDeclined()
        {
            var popupLayoutHeight = 180;
            var popupLayoutPermissions = new SfPopupLayout
            {
                StyleId = "popupLayoutPermissionsDeclined",
                AutomationId = "popupLayoutPermissionsDeclined"
            };
            popupLayoutPermissions.PopupView.HeightRequest = popupLayoutHeight;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutPermissions.PopupView.WidthRequest = 400;
            }
            var fontSizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
            // Uses the same font-dependent header height rule as the other popups: 45 plus 10 for
            // each category above 3.
            popupLayoutPermissions.PopupView.HeaderHeight = 45 + Math.Max(fontSizeCategory - 3, 0) * 10;
            popupLayoutPermissions.PopupView.ShowFooter = true;
            popupLayoutPermissions.PopupView.ShowHeader = true;
            popupLayoutPermissions.PopupView.ShowCloseButton = false;
            popupLayoutPermissions.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutPermissions.PopupView.AnimationMode = AnimationMode.SlideOnBottom;
            popupLayoutPermissions.PopupView.PopupStyle.SetAppThemeColor(
                PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay)
            );

            var headerTemplate = new DataTemplate(() =>
                {
                    var headerLayout = new Grid
                    {
                        Padding = new Thickness(15, 0, 5, 0),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    headerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    headerLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    var headerLabel = new Xamarin.Forms.Label
                    {
                        StyleId = "popup_header",
                        AutomationId = "popup_header",
                        Text = AppResources.NoPickerHeader,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label)),
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Margin = new Thickness(0, 15, 10, 0),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    
                    headerLabel.SetAppThemeColor(
                        Xamarin.Forms.Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
                    );
                    if(Device.RuntimePlatform == Device.iOS)
                    {
                        headerLabel.Margin = new Thickness(0, 13, 0, 0);
                    }

                    headerLayout.Children.Add(headerLabel, 0, 0);
                    return headerLayout;
                }
            );
            popupLayoutPermissions.PopupView.HeaderTemplate = headerTemplate;

            var footerTemplate = new DataTemplate(() =>
                {
                    var footerLayout = new Grid
                    {
                        Padding = new Thickness(15, 5, 20, 10)
                    };
                    footerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    footerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    
                    footerLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    // Despite its variable name, this button is labelled OK and only closes the
                    // popup.
                    var cancelButton = new eSDefaultButton
                    {
                        Text = AppResources.Ok.ToUpper(),
                        CustomMargin = new Thickness(0),
                        CustomLabelMargin = new Thickness(0),
                        HasBorder = false,
                        Command = new Command(() =>
                            {
                                popupLayoutPermissions.Dismiss();
                            }
                        )
                    };

                    var settingsButton = new eSDefaultButton()
                    {
                        Text = AppResources.settings.ToUpper(),
                        CustomMargin = new Thickness(0),
                        CustomLabelMargin = new Thickness(0),
                        HasBorder = false,
                        Margin = new Thickness(5, 0, 0, 0),
                        Command = new Command(() =>
                            {
                                Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                                popupLayoutPermissions.Dismiss();
                            }
                        )
                    };

                    footerLayout.Children.Add(cancelButton, 0, 0);
                    footerLayout.Children.Add(settingsButton, 1, 0);

                    return footerLayout;
                }
            );
            popupLayoutPermissions.PopupView.FooterTemplate = footerTemplate;

            var contentTemplatePermissions = new DataTemplate(() =>
                {
                    var contentLayout = new Grid
                    {
                        Padding = new Thickness(15, 15, 0, 0)
                    };
                    contentLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                    
                    contentLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    var labelContent = new Xamarin.Forms.Label
                    {
                        StyleId = "content",
                        AutomationId = "content",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Text = AppResources.NoPickerContent,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                        Margin = new Thickness(0, 0, 0, 15)
                    };

                    labelContent.SetAppThemeColor(
                        Xamarin.Forms.Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
                    );

                    contentLayout.Children.Add(labelContent, 0, 0);
                    return contentLayout;
                }
            );
            popupLayoutPermissions.PopupView.ContentTemplate = contentTemplatePermissions;
            popupLayoutPermissions.Show(false);
        }

        /// <summary>
        /// Shows a fixed error message with one OK button and no header. It is used both when
        /// CreateAbsence returns false and when saving throws.
        /// </summary>
        private void ChangeFailed()
        {
            var popupLayoutFailed = new SfPopupLayout
            {
                StyleId = "popupLayoutFailed",
                AutomationId = "popupLayoutFailed"
            };
            popupLayoutFailed.PopupView.HeightRequest = 200;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutFailed.PopupView.WidthRequest = 400;
            }
            popupLayoutFailed.PopupView.ShowFooter = true;
            popupLayoutFailed.PopupView.ShowHeader = false;

            popupLayoutFailed.PopupView.ShowCloseButton = false;
            popupLayoutFailed.PopupView.PopupStyle.SetAppThemeColor(
                PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay)
            );
            popupLayoutFailed.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutFailed.PopupView.AnimationMode = AnimationMode.SlideOnBottom;
            popupLayoutFailed.PopupView.AppearanceMode = AppearanceMode.OneButton;

            // The custom footer template replaces the popup's own one-button footer, and its OK
            // button closes only this popup, so the form stays open underneath.
            var contentFooterTemplate = new DataTemplate(() =>
                {
                    var cancelButton = new eSDefaultButton
                    {
                        Text = AppResources.Ok,
                        TransparentBackground = true,
                        HasBorder = false,
                        Command = new Command(() =>
                            {
                                popupLayoutFailed.Dismiss();
                            }
                        )
                    };
                    return cancelButton;
                }
            );
            popupLayoutFailed.PopupView.FooterTemplate = contentFooterTemplate;

            // The message sits in a scroll view so that long translations or large fonts stay
            // readable within the fixed height of 200.
            var contentTemplateFailure = new DataTemplate(() =>
                {
                    var contentLayout = new Grid
                    {
                        BackgroundColor = Color.Transparent,
                        Padding = new Thickness(20, 0, 20, 0)
                    };

                    var errorLabel = new Xamarin.Forms.Label
                    {
                        StyleId = "content",
                        AutomationId = "content",
                        BackgroundColor = Color.Transparent,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                        Text = AppResources.absence_error,
                        VerticalOptions = LayoutOptions.Center
                    };
                    
                    errorLabel.SetAppThemeColor(
                        Xamarin.Forms.Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
                    );

                    contentLayout.Children.Add(errorLabel, 0, 0);
                    return new ScrollView {Content = contentLayout};
                }
            );
            popupLayoutFailed.PopupView.ContentTemplate = contentTemplateFailure;
            popupLayoutFailed.Show(false);
        }
        
        /// <summary>
        /// Shows a message with an OK button. When dismiss is true, OK closes the main form as
        /// well, which makes the hint a discard confirmation. The header close button always closes
        /// only the hint, so the user can use it to keep editing.
        /// </summary>
        private void ShowDismissHint(string text, bool dismiss)
        {
            var popupLayoutHint = new SfPopupLayout
            {
                StyleId = "popupLayoutHint",
                AutomationId = "popupLayoutHint"
            };
            popupLayoutHint.PopupView.HeightRequest = 200;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutHint.PopupView.WidthRequest = 400;
            }
            popupLayoutHint.PopupView.ShowFooter = true;
            popupLayoutHint.PopupView.ShowHeader = true;

            popupLayoutHint.PopupView.ShowCloseButton = false;
            popupLayoutHint.PopupView.PopupStyle.SetAppThemeColor(
                PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay)
            );
            popupLayoutHint.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutHint.PopupView.AnimationMode = AnimationMode.SlideOnBottom;
            popupLayoutHint.PopupView.AppearanceMode = AppearanceMode.OneButton;

            var headerTemplate = new DataTemplate(() =>
                {
                    var headerLayout = new Grid
                    {
                        // Keep On header!
                        Padding = new Thickness(20, 0, 5, 0),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    headerLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
                    headerLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = 25});

                    headerLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    // The header title is empty. The header only holds the close button, in a
                    // 25-wide column.
                    var headerLabel = new Xamarin.Forms.Label
                    {
                        StyleId = "header",
                        AutomationId = "header",
                        Text = "",
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label)),
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Margin = new Thickness(0, 15, 0, 0),
                        HeightRequest = 25
                    };
                    
                    headerLabel.SetAppThemeColor(
                        Xamarin.Forms.Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
                    );

                    var headerCloseButton = new eSCloseButton
                    {
                        Command = new Command(() =>
                            {
                                popupLayoutHint.Dismiss();
                            }
                        )
                    };

                    headerLayout.Children.Add(headerLabel, 0, 0);
                    headerLayout.Children.Add(headerCloseButton, 1, 0);
                    return headerLayout;
                }
            );
            popupLayoutHint.PopupView.HeaderTemplate = headerTemplate;

            var contentFooterTemplate = new DataTemplate(() =>
                {
                    var contentLayout = new Grid();
                    
                    contentLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    var cancelButton = new eSDefaultButton
                    {
                        Text = AppResources.Ok,
                        TransparentBackground = true,
                        HasBorder = false,
                        Command = new Command(() =>
                            {
                                // The hint closes first and then, when dismiss is set, the main
                                // form, so both close together after a confirmed discard.
                                popupLayoutHint.Dismiss();
                                if (dismiss)
                                {
                                    popupLayout.Dismiss();
                                }
                            }
                        )
                    };

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        cancelButton.CustomMargin = new Thickness(0);
                    }

                    contentLayout.Children.Add(cancelButton);
                    return contentLayout;
                }
            );
            popupLayoutHint.PopupView.FooterTemplate = contentFooterTemplate;

            // The content shows the text argument: the discard question, or the reason-required
            // message from ConfirmChangesAsync.
            var contentTemplateFailure = new DataTemplate(() =>
                {
                    var contentLayout = new Grid
                    {
                        Padding = new Thickness(20, 0, 20, 0)
                    };

                    contentLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, 
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    var errorLabel = new Xamarin.Forms.Label
                    {
                        StyleId = "content",
                        AutomationId = "content",
                        BackgroundColor = Color.Transparent,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                        Text = text,
                        VerticalOptions = LayoutOptions.Center
                    };
                    
                    errorLabel.SetAppThemeColor(
                        Xamarin.Forms.Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
                    );

                    contentLayout.Children.Add(errorLabel, 0, 0);
                    return new ScrollView {Content = contentLayout};
                }
            );
            popupLayoutHint.PopupView.ContentTemplate = contentTemplateFailure;
            popupLayoutHint.Show(false);
        }

        /**
         * abort popup
         */
        private void AbortChanges()
        {
            // Same rule as CloseButtonClicked: ask before discarding when anything has changed
            // since setup, otherwise close at once.
            if (valuesChanged)
            {
                ShowDismissHint(AppResources.dismiss_create, true);
            }
            else
            {
                popupLayout.Dismiss();
            }
        }

        /**
         * dynamic input fields event methods and functions
         */

        private void CommentEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit, including clearing the text, counts as a change, and it stays set even if
            // the text is restored.
            valuesChanged = true;
        }

        /// <summary>
        /// While the editor is focused, the fixed height is dropped (-1 resets HeightRequest) and
        /// the editor grows with its text.
        /// </summary>
        private void CommentEditor_Focused(object sender, FocusEventArgs e)
        {
            commentEditor.HeightRequest = -1;
            commentEditor.AutoSize = EditorAutoSizeOption.TextChanges;
        }

        /// <summary>
        /// When editing ends, a short comment returns to the fixed 60 height. A taller one keeps
        /// auto-sizing so that the whole text stays visible.
        /// </summary>
        private void CommentEditor_Completed(object sender, EventArgs e)
        {
            if (commentEditor.Height <= 60)
            {
                commentEditor.HeightRequest = 60;
            }
            else
            {
                commentEditor.HeightRequest = -1;
                commentEditor.AutoSize = EditorAutoSizeOption.TextChanges;
            }
        }

        /// <summary>
        /// Size changes while unfocused re-run the Completed logic, so the height settles again
        /// after layout changes that happen outside editing. The first one is skipped, since it
        /// comes from the initial layout.
        /// </summary>
        private void CommentEditor_SizeChanged(object sender, EventArgs e)
        {
            if (!commentEditor.IsFocused)
            {
                if (firstChangeEditor)
                {
                    firstChangeEditor = false;
                }
                else
                {
                    CommentEditor_Completed(null, null);
                }
            }
        }

        /**
         * data fields
         */
        private Grid GetComboBoxGrid()
        {
            // Reason row with comboBox
            var rowGrid = new Grid {HeightRequest = 35};
            // Two fixed columns, 135 for the label and 140 for the combo box, line up with the
            // all-day row built by GetSwitchButtonGrid.
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = 135});
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = 140});
            rowGrid.Margin = new Thickness(0, 0, 0, 12);
            var label = new Xamarin.Forms.Label
            {
                StyleId = "popupLayout_comboBoxLabel",
                AutomationId = "popupLayout_comboBoxLabel",
                Text = "Grund",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 5, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            
            label.SetAppThemeColor(
                Xamarin.Forms.Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );

            // Items show their Reason property. The prompt is only the Text value, not an item, so
            // SelectedItem stays null until a reason is chosen, and ConfirmChangesAsync checks for
            // that.
            reasonComboBox = new SfComboBox
            {
                StyleId = "popupLayout_repeatComboBox",
                AutomationId = "popupLayout_repeatComboBox",
                DataSource = absenceReasons,
                DisplayMemberPath = "Reason",
                DropDownTextSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                MaximumDropDownHeight = 200,
                DropDownWidth = 200,
                TextSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                Text = AppResources.choose_reason,
                HeightRequest = 30,
                IsEditableMode = false,
                ShowClearButton = false,
            };

            reasonComboBox.SetAppThemeColor(
                SfComboBox.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );
            reasonComboBox.SetAppThemeColor(
                SfComboBox.DropDownBackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary)
            );
            reasonComboBox.SetAppThemeColor(
                SfComboBox.DropDownTextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );                

            // Wraps the combo box in a Syncfusion text input layout with hint and helper text
            // hidden, so only the box and its container colour show.
            var comboBox = new SfTextInputLayout
            {
                StyleId = "popupLayout_comboBoxPicker",
                AutomationId = "popupLayout_comboBoxPicker",
                ShowHint = false,
                ShowHelperText = false,
                InputView = reasonComboBox,
                InputViewPadding = new Thickness(10, 0, 0, 0)
            };

            comboBox.SetAppThemeColor(
                SfTextInputLayout.ContainerBackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary)
            );

            rowGrid.Children.Add(label, 0, 0);
            rowGrid.Children.Add(comboBox, 1, 0);
            return rowGrid;
        }

        /// <summary>
        /// Builds the all-day row and assigns switchButton. The label upper-cases the first
        /// character of the localized text: "all day" becomes "All day".
        /// </summary>
        private Grid GetSwitchButtonGrid()
        {
            var grid = new Grid {Margin = new Thickness(0, 0, 0, 10)};
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = 135});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = 140});

            var label = new Xamarin.Forms.Label
            {
                StyleId = "popupLayout_switchButtonLabel",
                AutomationId = "popupLayout_switchButtonLabel",
                Text = AppResources.all_day.First().ToString().ToUpper() + AppResources.all_day.Substring(1),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            
            label.SetAppThemeColor(
                Xamarin.Forms.Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );

            switchButton = new eSSwitch
            {
                StyleIdSuffix = "allday",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                switchButton.Margin = new Thickness(-8, 0, 0, 0);
            }

            // Set off before the handler is subscribed, so this initial value causes no handler
            // run. GetNewAbsenceTemplate later turns the switch on after the subscription.
            switchButton.IsOn = false;
            // The handler is attached to the inner Syncfusion switch and reacts only to its IsOn
            // property.
            switchButton.SwitchButton.PropertyChanged += SwitchButton_PropertyChanged;

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(switchButton, 1, 0);
            return grid;
        }

        /// <summary>
        /// Switches the form between all-day and timed mode. All-day hides and disables the time
        /// pickers and frees the end date. Timed shows the pickers, disables the end date and sets
        /// it to the begin date, so a timed absence covers one day.
        /// </summary>
        private void SwitchButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Syncfusion.XForms.Buttons.SfSwitch.IsOnProperty.PropertyName)
            {
                if (switchButton.IsOn)
                {
                    fromTimePicker.IsEnabled = false;
                    toTimePicker.IsEnabled = false;
                    fromTimePicker.IsVisible = false;
                    toTimePicker.IsVisible = false;
                    appointmentEndDatePicker.IsEnabled = true;
                }
                else
                {
                    fromTimePicker.IsEnabled = true;
                    toTimePicker.IsEnabled = true;
                    fromTimePicker.IsVisible = true;
                    toTimePicker.IsVisible = true;
                    // The end picker is disabled first, so the begin picker's handler sees it as
                    // locked and keeps moving it along with Begin afterwards.
                    appointmentEndDatePicker.IsEnabled = false;
                    appointmentEndDatePicker.Date = appointmentBeginDatePicker.Date;
                }
            }
        }
    }
}
