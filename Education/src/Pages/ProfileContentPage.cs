/*
 * Builds and runs a profile screen for one contact, with a header (name, position, round avatar),
 * a collapsible accordion with contact and address rows, and an optional QR code. The constructor
 * builds the whole view tree once and keeps the value labels, barcodes and avatar in fields.
 * FillContactData then writes the current contact into those fields, so the builder methods must
 * run before it. While the page is visible it listens for contact-changed messages, and a pull
 * gesture reloads the contact and the profile image. Tapping a row shows its full value in a
 * popup. Tapping the QR code shows a larger copy with the screen brightened, and the earlier
 * screen settings are restored when that popup closes.
 */
#region

using Education.Configuration;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Helpers;
using Education.Interfaces;
using Education.Localization;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Syncfusion.SfBarcode.XForms;
using Syncfusion.XForms.Accordion;
using Syncfusion.XForms.AvatarView;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.SfPullToRefresh.XForms;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using TextAlignment = Xamarin.Forms.TextAlignment;
using RefreshingEventArgs = Syncfusion.SfPullToRefresh.XForms.RefreshingEventArgs;
using RefreshingEventHandler = Syncfusion.SfPullToRefresh.XForms.RefreshingEventHandler;
using TransitionType = Syncfusion.SfPullToRefresh.XForms.TransitionType;

#endregion

namespace Education.Pages
{
    /// <summary>
    ///     Profile page
    /// </summary>
    public class ProfileContentPage : ContentPage
    {
        /// <summary>
        ///     Pull to refresh
        /// </summary>
        private readonly SfPullToRefresh pullToRefresh;

        /// <summary>
        /// Stores the profile image view
        /// </summary>
        private SfAvatarView profileImage;

        #region GridDefinition

        /// <summary>
        /// Holds the avatar and the edit hint. The tap gesture that opens ProfileImagePage is
        /// attached here, so the refresh handler can add it or clear it later.
        /// </summary>
        private Grid rightGrid;
        /// <summary>
        /// The value labels are created by the builder methods and filled by FillContactData, which
        /// checks each one for null before writing to it.
        /// </summary>
        private Label name;
        private Label position;
        private Label street;
        private Label zip;
        private Label place;
        private Label phone;
        private Label mail;
        /// <summary>
        /// Starts hidden. It is made visible only when ECS is in use and the profile image may be
        /// changed, and a refresh hides it again when that permission is withdrawn.
        /// </summary>
        private Label editImage;

        #endregion Grid Definition

        /// <summary>
        /// Contact model
        /// </summary>
        private Contact contact;
        /// <summary>
        /// Both barcodes are created only when ShowUserCodeOption is set. FillContactData writes
        /// the same JSON text into both, so the inline code and the popup code always encode the
        /// same payload.
        /// </summary>
        private SfBarcode qrCode;
        /// <summary>
        /// Larger copy shown inside popupLayoutQRCode. It is returned directly by that popup's
        /// content template.
        /// </summary>
        private SfBarcode qrCodePopup;
        /// <summary>
        /// Last known state of the image-change permission. The refresh handler compares the new
        /// value with this one to decide whether to add or remove the edit gesture.
        /// </summary>
        private bool isProfileImageEditable;
        /// <summary>
        /// Replaced by a new popup each time a row is tapped. The close button in the popup header
        /// dismisses whichever instance is stored here when it is pressed.
        /// </summary>
        private SfPopupLayout popupLayout;
        /// <summary>
        /// Popup that shows the enlarged QR code. Its Closed handler restores the screen settings
        /// captured in the constructor.
        /// </summary>
        private SfPopupLayout popupLayoutQRCode;
        /// <summary>
        /// Together with initialBrightness, captured once when the page is constructed, before any
        /// QR popup can raise the brightness. These are the values written back when the QR popup
        /// closes.
        /// </summary>
        private bool initialKeepScreenOnSetting;
        private float initialBrightness;

        /// <summary>
        /// Builds the whole page in order. The accordion sections and the header create the label
        /// fields, GetQRCode creates the barcodes, and only then does FillContactData fill them.
        /// Calling FillContactData earlier would leave every label empty, because the null checks
        /// would skip them.
        /// </summary>
        public ProfileContentPage(Contact contact)
        {
            // May be null. In that case FillContactData shows a placeholder name and empty fields.
            this.contact = contact;

            // StyleId and AutomationId give UI automation a fixed handle for the page. The same
            // pattern is used for the labels and grids below.
            StyleId = "profile_page";
            AutomationId = "profile_page";
            Title = AppResources.MyProfile;
            // SetAppThemeColor picks the first colour in light mode and the second in dark mode.
            // Both hex strings come from the app configuration, and the same pattern sets every
            // themed colour on this page.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            // Sets an empty back button title for pages pushed on top of this one, such as
            // ProfileImagePage.
            NavigationPage.SetBackButtonTitle(this, "");

            //save current screen settings for keep screen on and brightness for later restore
            initialKeepScreenOnSetting = DeviceDisplay.KeepScreenOn;
            // Read through the platform brightness service. The value is kept so the QR popup's
            // Closed handler can set it back after it has been raised.
            initialBrightness = DependencyService.Get<IBrightnessService>().GetBrightness();

            // Adjusts the pull-to-refresh margin on iOS whenever the page size changes, which
            // includes rotation.
            SizeChanged += ProfileContentPage_SizeChanged;

            //root grid definition
            Grid parent = new Grid
                          {
                              StyleId = "profile_grid",
                              AutomationId = "profile_grid",
                              Padding = new Thickness(Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding, 2 * Register.GlobalPadding),
                              RowDefinitions =
                              {
                                  new RowDefinition { Height = GridLength.Auto }, // header
                                  new RowDefinition { Height = GridLength.Auto }, // accordion
                                  new RowDefinition { Height = GridLength.Auto }, // QRCode
                              }
                          };
            // The root grid repeats the page background so the padding area matches the page in
            // both themes.
            parent.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            //accordion grid
            SfAccordion accordion = new SfAccordion
                                    {
                                        BackgroundColor = Color.Transparent,
                                        ExpandMode = ExpandMode.MultipleOrNone
                                    };
            //adding content to the AccordionItem
            AccordionItem contactSection = GetContactSection();
            // Created before being added to the accordion, so the street, zip and place labels
            // exist once this call returns.
            AccordionItem addressSection = GetAddressSection();

            // Items are shown in the order they are added, so the contact section appears above
            // the address section.
            accordion.Items.Add(contactSection);
            accordion.Items.Add(addressSection);

            //add children to the root grid
            parent.Children.Add(accordion, 0, 1);
            // Added after the accordion in code, but the row index 0 places it at the top.
            // GetHeader also creates the name, position, avatar and edit-hint fields.
            parent.Children.Add(GetHeader(), 0, 0);

            //add the QR-Code only if the ShowUserCodeOption = true
            if (DataUiManager.Instance.ShowUserCodeOption)
            {
                // When the option is off, nothing is placed in row 2. Because its height is Auto
                // it collapses to zero, and qrCode and qrCodePopup stay null.
                parent.Children.Add(GetQRCode(), 0, 2);
            }


            // Runs after every builder method, so all label fields that will exist now exist.
            FillContactData();

            //Define the ScrollView content
            ScrollView scrollView = new ScrollView {Content = parent};

            //create the pulltorefresh
            pullToRefresh = new SfPullToRefresh
                            {
                                StyleId = "profile_pullToRefresh",
                                AutomationId = "profile_pullToRefresh",
                                RefreshContentHeight = 50,
                                RefreshContentWidth = 50,
                                TransitionMode = TransitionType.Push,
                                IsRefreshing = false,
                                PullableContent = scrollView
                            };
            // The refresh spinner uses the theme's primary colour.
            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            // The handler reloads the contact and image and updates the edit permission each time
            // the user pulls down.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            // The pull-to-refresh control wraps the scroll view, which in turn wraps the root
            // grid, so the pull gesture works over the whole scrollable content.
            Content = pullToRefresh;
        }

        /// <summary>
        /// Runs only on iOS. In landscape on a frameless device that is not a desktop, it shifts
        /// the content 30 units from the left edge. In portrait it resets the margin to zero. In
        /// landscape on other devices the margin is left as it was.
        /// </summary>
        private void ProfileContentPage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Desktop)
                    {
                        pullToRefresh.Margin = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    pullToRefresh.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Runs each time the page becomes visible, so an image that has changed in DataUiManager
        /// since the last visit is shown again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reads the current image bytes from DataUiManager and applies them on the main
            // thread.
            SetProfileImage();

            // The subscription exists only while the page is visible and is removed in
            // OnDisappearing. A ContactChanged message published while the page is hidden does not
            // reach this page.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.ContactChanged, OnContactChanged);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Matches the Subscribe call in OnAppearing, with the same sender type, argument type
            // and message key.
            MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.ContactChanged);
        }

        /// <summary>
        ///     Create header
        /// </summary>
        private Grid GetHeader()
        {
            // Two columns: the star column takes the remaining width for name and position, and
            // the auto column fits the avatar.
            Grid header = new Grid
                          {
                              VerticalOptions = LayoutOptions.Center,
                              Padding = new Thickness(20, 20, 20, 20),
                              MinimumHeightRequest = 120,
                              ColumnDefinitions =
                              {
                                  new ColumnDefinition {Width = GridLength.Star},
                                  new ColumnDefinition {Width = GridLength.Auto}
                              }
                          };
            // The header uses the primary background, which sets it apart from the page's main
            // background.
            header.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // definition
            Grid leftGrid = new Grid
                            {
                                VerticalOptions = LayoutOptions.Center,
                                BackgroundColor = Color.Transparent,
                                RowDefinitions =
                                {
                                    new RowDefinition {Height = GridLength.Auto},
                                    new RowDefinition {Height = GridLength.Star}
                                },
                                Padding = new Thickness(0, 30, 0, 0)
                            };

            // Stored in a field rather than a local, because the refresh handler later adds a tap
            // gesture to it or clears its gestures.
            rightGrid = new Grid
                        {
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.Transparent,
                            RowDefinitions =
                            {
                                new RowDefinition {Height = GridLength.Auto},
                                new RowDefinition {Height = GridLength.Star}
                            },
                            Padding = new Thickness(0, 5, 0, 0)
                        };

            // A large font with at most two lines and tail truncation. The right margin of 20
            // keeps long names from touching the avatar column.
            name = new Label
                   {
                       StyleId = "profile_page_name",
                       AutomationId = "profile_page_name",
                       HorizontalOptions = LayoutOptions.StartAndExpand,
                       VerticalOptions = LayoutOptions.CenterAndExpand,
                       FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                       MaxLines = 2,
                       LineBreakMode = LineBreakMode.TailTruncation,
                       Margin = new Thickness(0, 0, 20, 0)
                   };
            name.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // A single line in a small font. It sits in the star row under the name.
            position = new Label
                       {
                           StyleId = "profile_page_position",
                           AutomationId = "profile_page_position",
                           HorizontalOptions = LayoutOptions.StartAndExpand,
                           VerticalOptions = LayoutOptions.StartAndExpand,
                           FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                           MaxLines = 1,
                           LineBreakMode = LineBreakMode.TailTruncation
                       };
            position.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // 88 by 88 with a corner radius of 44, which is half the width, so the avatar is drawn
            // as a circle.
            profileImage = new SfAvatarView
                          {
                              StyleId = "profile_page_image",
                              AutomationId = "profile_page_image",
                              BorderColor = Color.Transparent,
                              BorderWidth = 0,
                              HeightRequest = 88,
                              WidthRequest = 88,
                              CornerRadius = 44,
                              HorizontalOptions = LayoutOptions.Center,
                              VerticalOptions = LayoutOptions.End,
                              ContentType = ContentType.Image
                          };

            // This background colour is what shows behind the avatar when there is no image and
            // the content type is Custom.
            profileImage.SetAppThemeColor(SfAvatarView.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel3), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel3));

            // An underlined hint under the avatar in the primary colour. It stays hidden unless
            // the image may be changed.
            editImage = new Label
                       {
                           StyleId = "profile_page_editIimage",
                           AutomationId = "profile_page_editImage",
                           HorizontalOptions = LayoutOptions.Center,
                           VerticalOptions = LayoutOptions.Start,
                           Text = AppResources.change_profile_image2,
                           FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                           BackgroundColor = Color.Transparent,
                           TextDecorations = TextDecorations.Underline,
                           IsVisible = false
                       };
            editImage.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            // Editing the profile image is offered only when ECS is in use. Otherwise the flag
            // keeps its default of false and the hint stays hidden.
            if (Settings.UseECS)
            {
                // The result is stored in the field so that a later refresh can tell whether the
                // permission has changed.
                isProfileImageEditable = DataUiManager.Instance.GetProfileImageChangeable().Result;
                if (isProfileImageEditable)
                {
                    TapGestureRecognizer tapGesturePicture = new TapGestureRecognizer
                                                             {
                                                                 Command = new Command(() =>
                                                                                       {
                                                                                           // Opens the image page and passes in the image
                                                                                           // source currently shown in the avatar.
                                                                                           Navigation.PushAsync(new ProfileImagePage(profileImage.ImageSource));
                                                                                       })
                                                             };

                    // Attached to the whole right grid, so tapping either the avatar or the hint
                    // opens the image page.
                    rightGrid.GestureRecognizers.Add(tapGesturePicture);

                    editImage.IsVisible = true;
                }
            }

            //name and position
            // row 0
            leftGrid.Children.Add(name, 0, 0);

            // row 1
            leftGrid.Children.Add(position, 0, 1);

            // The avatar goes in the auto row at the top and the hint in the star row below it.
            rightGrid.Children.Add(profileImage, 0, 0);
            rightGrid.Children.Add(editImage, 0, 1);

            // main
            header.Children.Add(leftGrid, 0, 0);
            // The avatar column sits to the right of the text column.
            header.Children.Add(rightGrid, 1, 0);

            // content
            return header;
        }

        /// <summary>
        /// Builds the inline QR code, the tap target over it, and the popup that shows an enlarged
        /// copy. Both barcodes are left without text here, and FillContactData sets their text
        /// afterwards.
        /// </summary>
        private Grid GetQRCode()
        {
            // A single-row grid in the primary background, set 20 units below the accordion.
            Grid parent = new Grid
                          {
                              VerticalOptions = LayoutOptions.Center,
                              Padding = new Thickness(20, 20, 20, 20),
                              Margin = new Thickness(0, 20, 0, 0),
                              RowDefinitions =
                              {
                                  new RowDefinition {Height = GridLength.Auto},
                              }
                          };
            parent.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // XDimension sets the size of one QR module. The high error correction level and
            // binary input mode let the code carry the JSON text written by FillContactData.
            QRBarcodeSettings barcodeSettings = new QRBarcodeSettings
                                                {
                                                    XDimension = 6F,
                                                    ErrorCorrectionLevel = QRErrorCorrectionLevel.High,
                                                    InputMode = QRInputMode.BinaryMode,
                                                };
            // iOS uses a module size of 5 instead of 6, so the code is drawn smaller there.
            if (Device.RuntimePlatform == Device.iOS)
            {
                barcodeSettings.XDimension = 5F;
            }

            // QR Code
            qrCode = new SfBarcode
                     {
                         VerticalOptions = LayoutOptions.CenterAndExpand,
                         HorizontalOptions = LayoutOptions.CenterAndExpand,
                         BackgroundColor = Color.Transparent,
                         ShowText = false,
                         Symbology = BarcodeSymbolType.QRBarcode,
                         SymbologySettings = barcodeSettings
                     };

            // Shares the same settings object as the inline code, so both use the same module size
            // and error correction level.
            qrCodePopup = new SfBarcode
                          {
                              Margin = new Thickness(0, 0, 0, 0),
                              VerticalOptions = LayoutOptions.CenterAndExpand,
                              HorizontalOptions = LayoutOptions.CenterAndExpand,
                              BackgroundColor = Color.Transparent,
                              ShowText = false,
                              Symbology = BarcodeSymbolType.QRBarcode,
                              SymbologySettings = barcodeSettings
                          };

            // The template returns the existing qrCodePopup instance instead of creating a new
            // view. That is why text written to qrCodePopup by FillContactData appears inside the
            // popup.
            DataTemplate popupContent = new DataTemplate(() => { return qrCodePopup; });
            DependencyService.Get<IDeviceSettings>().SizeCategory();

            // No header, footer or close button. Because StaysOpen is false, a tap on the dimmed
            // overlay dismisses the popup and raises Closed. The width is the main page width
            // minus 20, read when this method runs.
            popupLayoutQRCode = new SfPopupLayout
                                {
                                    StyleId = "popupLayout",
                                    AutomationId = "popupLayout",
                                    PopupView =
                                    {
                                        ShowFooter = false,
                                        ShowHeader = false,
                                        ShowCloseButton = false,
                                        IsFullScreen = false,
                                        PopupStyle =
                                                {
                                                    OverlayOpacity = 0.7,
                                                },
                                        AnimationMode = AnimationMode.None,
                                        ContentTemplate = popupContent,

                                        HeaderHeight = 45,

                                        HeightRequest = 350,
                                        WidthRequest = App.Current.MainPage.Width - 20,
                                    },
                                    Padding = new Thickness(0, 0, 0, 0),
                                    IsOpen = false,
                                    StaysOpen = false,
                                };
            //restore the screen settings when the popup is closed
            popupLayoutQRCode.Closed += (sender, args) =>
                                        {
                                            // Writes back the brightness and keep-screen-on values
                                            // captured in the constructor, undoing the changes
                                            // made when the popup was opened.
                                            DependencyService.Get<IBrightnessService>().SetBrightness(initialBrightness);
                                            DeviceDisplay.KeepScreenOn = initialKeepScreenOnSetting;
                                        };


            // On desktop the popup uses a fixed width of 350 instead of following the window
            // width.
            if (Device.Idiom == TargetIdiom.Desktop)
            {
                popupLayoutQRCode.PopupView.WidthRequest = 350;
            }

            // The overlay behind the popup uses the configured overlay colour, dimmed to an
            // opacity of 0.7 as set above.
            popupLayoutQRCode.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayoutQRCode.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // A transparent grid placed in the same cell as the barcode. Because it is added after
            // the barcode, it lies on top and receives the taps.
            Grid imageAsButtonGrid = new Grid {BackgroundColor = Color.Transparent};
            TapGestureRecognizer qrCodeTapGesture = new TapGestureRecognizer();
            qrCodeTapGesture.Tapped += (sender, args) =>
                                             {
                                                 // Shows the popup, sets the brightness through the
                                                 // service to 1 and keeps the screen on. Both changes
                                                 // stay in effect until the Closed handler restores
                                                 // them.
                                                 popupLayoutQRCode.Show(); //this call will open the popuplayout
                                                 DependencyService.Get<IBrightnessService>().SetBrightness(1);
                                                 DeviceDisplay.KeepScreenOn = true;
                                             };
            imageAsButtonGrid.GestureRecognizers.Add(qrCodeTapGesture);

            // Both children go to row 0, column 0. The barcode is added first and the tap target
            // second, so the tap target covers it.
            parent.Children.Add(qrCode, 0, 0);
            parent.Children.Add(imageAsButtonGrid, 0, 0);

            return parent;
        }

        /// <summary>
        ///     Set profile image data to image view
        /// </summary>
        private void SetProfileImage()
        {
            // The avatar is changed on the main thread, since this method is also called from the
            // refresh handler after an await.
            Device.BeginInvokeOnMainThread(() =>
                                           {
                                               // ECS uses the ProfileImage bytes and other setups
                                               // use Image. FromStream takes a factory, so a new
                                               // MemoryStream is made from the current array
                                               // whenever the image is loaded.
                                               var imageSource = Settings.UseECS ? ImageSource.FromStream(() => new MemoryStream(DataUiManager.Instance.ProfileImage)) : ImageSource.FromStream(() => new MemoryStream(DataUiManager.Instance.Image));

                                               // A null array or one of length 0 or 1 counts as
                                               // no image. In any of these cases the avatar falls
                                               // back to its custom content instead of an image.
                                               if (imageSource == null
                                                   || (!Settings.UseECS && (DataUiManager.Instance.Image == null || DataUiManager.Instance.Image.Length == 1 || DataUiManager.Instance.Image.Length == 0))
                                                   || (Settings.UseECS && (DataUiManager.Instance.ProfileImage == null || DataUiManager.Instance.ProfileImage.Length == 1 || DataUiManager.Instance.ProfileImage.Length == 0)))
                                               {
                                                   profileImage.ImageSource = null;
                                                   profileImage.ContentType = ContentType.Custom;
                                               }
                                               else
                                               {
                                                   // A usable array switches the avatar back to image
                                                   // content, which undoes an earlier fallback to
                                                   // Custom.
                                                   profileImage.ImageSource = imageSource;
                                                   profileImage.ContentType = ContentType.Image;
                                               }
                                           });
        }

        /// <summary>
        /// Builds the address section with three rows: street, postal code and place. Creating the
        /// rows also fills the street, zip and place fields.
        /// </summary>
        private AccordionItem GetAddressSection()
        {
            // The base item starts expanded and shows the upper-cased localized caption.
            AccordionItem accordionItem = GetBaseItem(AppResources.Address);

            Grid accordionDetails = new Grid
                                    {
                                        RowDefinitions =
                                        {
                                            new RowDefinition {Height = GridLength.Auto},
                                            new RowDefinition {Height = GridLength.Auto},
                                            new RowDefinition {Height = GridLength.Auto},
                                        },
                                    };
            // Each row grid repeats the primary background, so the section reads as one block
            // against the main background.
            accordionDetails.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


            //the adding on the rows shows already the main layout section, rows are now not only there for the layout placeholder, these represents the rows in the accordion
            accordionDetails.Children.Add(GetStreetGrid(), 0, 0);
            // The row index sets the display order: street in row 0, postal code in row 1, place
            // in row 2.
            accordionDetails.Children.Add(GetZipGrid(), 0, 1);
            accordionDetails.Children.Add(GetPlaceGrid(), 0, 2);

            //final adding of the section content to the accordion item
            accordionItem.Content = accordionDetails;
            // The content is assigned before the item is returned, and the accordion is filled in
            // the constructor.
            return accordionItem;
        }

        /// <summary>
        /// Builds the contact section with phone and mail rows, and so creates the phone and mail
        /// label fields.
        /// </summary>
        private AccordionItem GetContactSection()
        {
            AccordionItem accordionItem = GetBaseItem(AppResources.Contact);

            // Two auto rows, one for the phone row and one for the mail row.
            Grid contactDetails = new Grid
                                               {
                                                   RowDefinitions =
                                                   {
                                                       new RowDefinition {Height = GridLength.Auto},
                                                       new RowDefinition {Height = GridLength.Auto}
                                                   }
                                               };
            // Uses the same primary background as the address section's detail grid.
            contactDetails.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            //the adding on the rows shows already the main layout section, rows are now not only there for the layout placeholder, these represents the rows in the accordion
            contactDetails.Children.Add(GetPhoneGrid(), 0, 0);
            // Mail goes below phone. The mail row has no separator because it is the last row in
            // the section.
            contactDetails.Children.Add(GetMailGrid(), 0, 1);

            // The constructor adds the returned item to the accordion.
            accordionItem.Content = contactDetails;
            return accordionItem;
        }

        /// <summary>
        /// Shared setup for both sections. The caption is upper-cased with ToUpper, which follows
        /// the current culture. Both items start expanded, and the accordion's MultipleOrNone mode
        /// lets both stay open or both be closed.
        /// </summary>
        private AccordionItem GetBaseItem(string label)
        {
            AccordionItem accordionItem = new AccordionItem
                                          {
                                              Header = GetHeaderGrid(label.ToUpper()),
                                              IsExpanded = true
                                          };
            //setting the header background color
            accordionItem.SetAppThemeColor(AccordionItem.HeaderBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            // Sets the expand icon colour from the main background colours of the configuration.
            accordionItem.SetAppThemeColor(AccordionItem.IconColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            return accordionItem;
        }

        /// <summary>
        /// Wraps the caption in a transparent grid with a 10-unit left inset, so the header sits in
        /// line with the rows below it.
        /// </summary>
        private Grid GetHeaderGrid(string label)
        {
            Grid docSectionHeader = new Grid
                                    {
                                        Padding = new Thickness(10, 0, 0, 5),
                                        BackgroundColor = Color.Transparent
                                    };
            // A medium-size caption aligned to the bottom of its space, with 15 units above it to
            // separate the sections.
            Label headerLabel = new Label
                                {
                                    StyleId = "profile_page_header",
                                    AutomationId = "profile_page_header",
                                    Text = label,
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                    VerticalTextAlignment = TextAlignment.End,
                                    BackgroundColor = Color.Transparent,
                                    Margin = new Thickness(0, 15, 0, 5)
                                };
            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // Added without a position, so the label fills the single cell of the header grid.
            docSectionHeader.Children.Add(headerLabel);
            return docSectionHeader;
        }

        /// <summary>
        /// Builds a new popup for one tapped row, with a header showing the caption and a close
        /// button, and content showing the value. The new instance is stored in popupLayout and
        /// returned, and the caller shows it.
        /// </summary>
        private SfPopupLayout GetPopupLayout(string headerText, string contentText)
        {
            // The HeightRequest of 110 set here is replaced below by the value scaled to the text
            // size category.
            popupLayout = new SfPopupLayout
                          {
                              PopupView =
                              {
                                  HeightRequest = 110
                              }
                          };
            // The size category reported by the platform settings service drives the extra height
            // for larger text settings.
            var sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
            // Each step above category 3 adds 10 units to both the header and the popup. For
            // example, category 5 gives max(2, 0) × 10 = 20, so the header is 65 and the height
            // 130. Category 2 gives max(-1, 0) = 0, so they stay 45 and 110.
            popupLayout.PopupView.HeaderHeight = 45 + Math.Max(sizeCategory - 3, 0) * 10;
            popupLayout.PopupView.HeightRequest = 110 + Math.Max(sizeCategory - 3, 0) * 10;
            // Only the custom header is shown. The library's own close button and footer are
            // turned off, since the header template brings its own close button.
            popupLayout.PopupView.ShowFooter = false;
            popupLayout.PopupView.ShowHeader = true;
            popupLayout.PopupView.ShowCloseButton = false;
            // The same 0.7 overlay opacity and disabled animation as the QR popup.
            popupLayout.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayout.PopupView.AnimationMode = AnimationMode.None;
            popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The header template puts the caption in a star column and the close button in an
            // auto column on the right.
            DataTemplate popupHeader = new DataTemplate(() =>
                                                        {
                                                            Grid headerGrid = new Grid
                                                                              {
                                                                                  Padding = new Thickness(15, 0, 5, 0),
                                                                                  Margin = new Thickness(0, 0, 0, 0),
                                                                                  ColumnDefinitions =
                                                                                  {
                                                                                      new ColumnDefinition {Width = GridLength.Star},
                                                                                      new ColumnDefinition {Width = GridLength.Auto},
                                                                                  }
                                                                              };
                                                            headerGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                                                            // A bold caption on one line. Long captions are
                                                            // truncated at the end so they do not push the close
                                                            // button off the row.
                                                            Label headerLayout = new Label
                                                                                 {
                                                                                     StyleId = "profile_popup_header",
                                                                                     AutomationId = "profile_popup_header",
                                                                                     Text = headerText,
                                                                                     FontAttributes = FontAttributes.Bold,
                                                                                     FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                                                                     MaxLines = 1,
                                                                                     LineBreakMode = LineBreakMode.TailTruncation,
                                                                                     Margin = new Thickness(0, 15, 10, 0),
                                                                                     HorizontalTextAlignment = TextAlignment.Start,
                                                                                     VerticalOptions = LayoutOptions.Center,
                                                                                 };
                                                            headerLayout.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                                                            // iOS uses a top margin of 13 and no right margin
                                                            // instead of 15 and 10.
                                                            if (Device.RuntimePlatform == Device.iOS)
                                                            {
                                                                headerLayout.Margin = new Thickness(0, 13, 0, 0);
                                                            }

                                                            // The command dismisses the popup stored in
                                                            // popupLayout when pressed, which is the one this
                                                            // method assigned unless another row has been tapped
                                                            // since.
                                                            eSCloseButton buttonClose = new eSCloseButton
                                                                                        {
                                                                                            Command = new Command(() =>
                                                                                                                  {
                                                                                                                      popupLayout.Dismiss();
                                                                                                                  }),
                                                                                            Margin = new Thickness(0, 5, 0, 0)
                                                                                        };

                                                            // Caption in column 0 and close button in column 1.
                                                            headerGrid.Children.Add(headerLayout, 0, 0);
                                                            headerGrid.Children.Add(buttonClose, 1, 0);

                                                            return headerGrid;
                                                        });
            popupLayout.PopupView.HeaderTemplate = popupHeader;

            // The content template shows the value in up to two lines, while the row itself shows
            // it in one truncated line.
            DataTemplate popupContent = new DataTemplate(() =>
                                                         {
                                                             Label popupItem = new Label
                                                                               {
                                                                                   StyleId = "profile_popup_item",
                                                                                   AutomationId = "profile_popup_item",
                                                                                   FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                                                   BackgroundColor = Color.Transparent,
                                                                                   LineBreakMode = LineBreakMode.TailTruncation,
                                                                                   MaxLines = 2,
                                                                                   Text = contentText
                                                                               };
                                                             popupItem.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                                                             // Padding of 15 on three sides and 10 at the bottom,
                                                             // centred vertically in the popup body.
                                                             Grid popupItemField = new Grid {Padding = new Thickness(15, 15, 15, 10), BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.Center};
                                                             popupItemField.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                                                             popupItemField.Children.Add(popupItem);

                                                             return popupItemField;
                                                         });
            // With the header and content templates set, the popup is complete, and the caller
            // only needs to call Show.
            popupLayout.PopupView.ContentTemplate = popupContent;

            return popupLayout;
        }

        /// <summary>
        /// Builds the street row: a caption and a one-line value with a separator below, where a
        /// tap opens the full value in a popup. The zip, place, phone and mail rows follow the same
        /// pattern.
        /// </summary>
        private Grid GetStreetGrid()
        {
            Grid streetGrid = new Grid
                              {
                                  StyleId = "profile_page_street_grid",
                                  AutomationId = "profile_page_street_grid",
                                  Margin = new Thickness(15, 5, 10, 0),

                                  RowDefinitions =
                                  {
                                      new RowDefinition {Height = GridLength.Auto},
                                      new RowDefinition {Height = GridLength.Auto}
                                  }
                              };
            // The outer grid has two auto rows, the caption and value row in row 0 and the
            // separator in row 1.
            streetGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The star column takes the caption and the auto column fits the value, but both
            // labels below are added without a position.
            Grid streetRow = new Grid
                             {
                                 HorizontalOptions = LayoutOptions.FillAndExpand,
                                 Margin = new Thickness(0, 6, 0, 6),
                                 ColumnDefinitions =
                                 {
                                     new ColumnDefinition {Width = GridLength.Star},
                                     new ColumnDefinition {Width = GridLength.Auto}
                                 }
                             };
            streetRow.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Small caption text from the localized resources, with an automation id for UI tests.
            Label headerStreet = new Label {Text = AppResources.Street, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Margin = new Thickness(0, 3, 0, 0), VerticalTextAlignment = TextAlignment.Center, StyleId = "profile_page_street_label", AutomationId = "profile_page_street_label"};
            headerStreet.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Stored in the street field so FillContactData can set it. The left margin of 100 and
            // end alignment keep the value clear of the caption, and long values are cut off after
            // one line.
            street = new Label
                     {
                         StyleId = "profile_page_street",
                         AutomationId = "profile_page_street",

                         Margin = new Thickness(100, 3, 0, 0),
                         VerticalOptions = LayoutOptions.Center,
                         HorizontalOptions = LayoutOptions.EndAndExpand,
                         HorizontalTextAlignment = TextAlignment.End,
                         FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                         MaxLines = 1,
                         LineBreakMode = LineBreakMode.TailTruncation,
                     };
            street.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Both labels are added without a position, so both land in row 0, column 0. The
            // caption sits at the start while the value is pushed to the end.
            streetRow.Children.Add(headerStreet);
            streetRow.Children.Add(street);
            streetGrid.Children.Add(streetRow, 0, 0);

            //final section

            BoxView separator = new BoxView {StyleId = "profile_page_street_separator", AutomationId = "profile_page_street_separator", HeightRequest = 1, Opacity = 0.75, Margin = new Thickness(0, 3, 0, 0)};
            separator.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));
            streetGrid.Children.Add(separator, 0, 1);

            TapGestureRecognizer streetClick = new TapGestureRecognizer();
            // Reads contact.Street from the field when tapped, so the popup shows the contact most
            // recently assigned by OnContactChanged, not the one from construction.
            streetClick.Tapped += async (sender, args) =>
                                      {
                                          GetPopupLayout(AppResources.Street, contact.Street).Show();
                                      };
            // Attached to the whole row grid, so a tap anywhere on caption, value or separator
            // opens the popup.
            streetGrid.GestureRecognizers.Add(streetClick);
            return streetGrid;
        }

        /// <summary>
        /// Same layout as the street row, but with a smaller vertical margin of 2 above and 4
        /// below. It fills the zip field.
        /// </summary>
        private Grid GetZipGrid()
        {
            var zipGrid = new Grid
                          {
                              StyleId = "profile_page_zip_grid",
                              AutomationId = "profile_page_zip_grid",
                              Margin = new Thickness(15, 5, 10, 0),
                              RowDefinitions =
                              {
                                  new RowDefinition {Height = GridLength.Auto},
                                  new RowDefinition {Height = GridLength.Auto}
                              }
                          };
            // Uses the primary background like the other row grids in the address section.
            zipGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid zipRow = new Grid
                          {
                              HorizontalOptions = LayoutOptions.FillAndExpand,
                              Margin = new Thickness(0, 2, 0, 4),
                              ColumnDefinitions =
                              {
                                  new ColumnDefinition {Width = GridLength.Star},
                                  new ColumnDefinition {Width = GridLength.Auto}
                              }
                          };
            zipRow.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The caption text comes from the PLZ resource.
            Label headerZip = new Label {Text = AppResources.PLZ, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Margin = new Thickness(0, 3, 0, 0), VerticalTextAlignment = TextAlignment.Center, StyleId = "profile_page_zip_label", AutomationId = "profile_page_zip_label"};
            headerZip.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The left margin of 100 and single truncated line match the other value labels.
            zip = new Label
                  {
                      StyleId = "profile_page_zip",
                      AutomationId = "profile_page_zip",

                      FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                      Margin = new Thickness(100, 3, 0, 0),
                      VerticalOptions = LayoutOptions.Center,
                      HorizontalOptions = LayoutOptions.EndAndExpand,
                      HorizontalTextAlignment = TextAlignment.End,
                      MaxLines = 1,
                      LineBreakMode = LineBreakMode.TailTruncation,
                  };
            zip.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Caption and value share cell 0,0, in the same arrangement as the street row.
            zipRow.Children.Add(headerZip);
            zipRow.Children.Add(zip);
            zipGrid.Children.Add(zipRow, 0, 0);

            //final section

            BoxView separator = new BoxView {StyleId = "profile_page_zip_separator", AutomationId = "profile_page_zip_separator", HeightRequest = 1, Opacity = 0.75, Margin = new Thickness(0, 3, 0, 0)};
            separator.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));
            zipGrid.Children.Add(separator, 0, 1);

            TapGestureRecognizer zipCodeClick = new TapGestureRecognizer();
            // Shows the contact's Postalcode in the popup, read from the contact field at tap
            // time.
            zipCodeClick.Tapped += async (sender, args) =>
                                   {
                                       GetPopupLayout(AppResources.PLZ, contact.Postalcode).Show();
                                   };
            zipGrid.GestureRecognizers.Add(zipCodeClick);

            return zipGrid;
        }

        /// <summary>
        /// The last row of the address section. It has a single grid row, no separator, and a
        /// bottom margin of 12 that closes off the section.
        /// </summary>
        private Grid GetPlaceGrid()
        {
            var placeGrid = new Grid
                            {
                                StyleId = "profile_page_place_grid",
                                AutomationId = "profile_page_place_grid",

                                Margin = new Thickness(15, 0, 10, 0),
                                RowDefinitions = {new RowDefinition {Height = GridLength.Auto}}
                            };
            // The outer grid has one auto row, since there is no separator to place.
            placeGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid placeRow = new Grid
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 6, 0, 12),
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition {Width = GridLength.Star},
                                    new ColumnDefinition {Width = GridLength.Auto}
                                }
                            };
            placeRow.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The caption text comes from the Place resource.
            var headerPlace = new Label {Text = AppResources.Place, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Margin = new Thickness(0, 3, 0, 0), VerticalTextAlignment = TextAlignment.Center, StyleId = "profile_page_place_label", AutomationId = "profile_page_place_label"};
            headerPlace.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Fills the place field. FillContactData writes contact.City into it.
            place = new Label
                    {
                        StyleId = "profile_page_place",
                        AutomationId = "profile_page_place",

                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        Margin = new Thickness(100, 3, 0, 0),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        HorizontalTextAlignment = TextAlignment.End,
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
            place.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Caption and value share cell 0,0, with the value end-aligned.
            placeRow.Children.Add(headerPlace);
            placeRow.Children.Add(place);
            placeGrid.Children.Add(placeRow, 0, 0);

            TapGestureRecognizer placeClick = new TapGestureRecognizer();
            placeClick.Tapped += async (sender, args) =>
                                     {
                                         // The popup shows the contact's City under the Place
                                         // caption.
                                         GetPopupLayout(AppResources.Place, contact.City).Show();
                                     };
            placeGrid.GestureRecognizers.Add(placeClick);


            return placeGrid;
        }

        /// <summary>
        /// The first row of the contact section. It follows the street row's pattern with a
        /// separator below, and fills the phone field.
        /// </summary>
        private Grid GetPhoneGrid()
        {
            Grid phoneGrid = new Grid
                             {
                                 StyleId = "profile_page_phone_grid",
                                 AutomationId = "profile_page_phone_grid",

                                 Margin = new Thickness(15, 5, 10, 0),

                                 RowDefinitions =
                                 {
                                     new RowDefinition {Height = GridLength.Auto},
                                     new RowDefinition {Height = GridLength.Auto}
                                 }
                             };
            // Uses the primary background like the other row grids.
            phoneGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid phoneRow = new Grid
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0, 6, 0, 6),
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition {Width = GridLength.Star},
                                    new ColumnDefinition {Width = GridLength.Auto}
                                }
                            };
            phoneRow.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The caption text comes from the Phone resource.
            Label headerPhone = new Label {Text = AppResources.Phone, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Margin = new Thickness(0, 3, 0, 0), VerticalTextAlignment = TextAlignment.Center, StyleId = "profile_page_phone_label", AutomationId = "profile_page_phone_label"};
            headerPhone.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // One truncated line with a left margin of 100, matching the other value labels.
            phone = new Label
                    {
                        StyleId = "profile_page_phone",
                        AutomationId = "profile_page_phone",

                        Margin = new Thickness(100, 3, 0, 0),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        HorizontalTextAlignment = TextAlignment.End,
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };
            phone.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Caption and value share cell 0,0.
            phoneRow.Children.Add(headerPhone);
            phoneRow.Children.Add(phone);
            phoneGrid.Children.Add(phoneRow, 0, 0);

            //final section

            BoxView separator = new BoxView {StyleId = "profile_page_phone_separator", AutomationId = "profile_page_phone_separator", HeightRequest = 1, Opacity = 0.75, Margin = new Thickness(0, 3, 0, 0)};
            separator.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));
            phoneGrid.Children.Add(separator, 0, 1);

            TapGestureRecognizer phoneClick = new TapGestureRecognizer();
            phoneClick.Tapped += async (sender, args) =>
                                     {
                                         // Shows contact.Phone, read when the row is tapped.
                                         GetPopupLayout(AppResources.Phone, contact.Phone).Show();
                                     };
            phoneGrid.GestureRecognizers.Add(phoneClick);
            return phoneGrid;
        }

        /// <summary>
        /// The last row of the contact section. It has no separator and a bottom margin of 12, like
        /// the place row, and it fills the mail field.
        /// </summary>
        private Grid GetMailGrid()
        {
            Grid emailGrid = new Grid
                             {
                                 StyleId = "profile_page_mail_grid",
                                 AutomationId = "profile_page_mail_grid",

                                 Margin = new Thickness(15, 0, 10, 0),
                                 RowDefinitions = {new RowDefinition {Height = GridLength.Auto}}
                             };
            // Uses the primary background like the other row grids.
            emailGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid emailRow = new Grid
                         {
                             HorizontalOptions = LayoutOptions.FillAndExpand,
                             Margin = new Thickness(0, 6, 0, 12),
                             ColumnDefinitions =
                             {
                                 new ColumnDefinition {Width = GridLength.Star},
                                 new ColumnDefinition {Width = GridLength.Auto}
                             }
                         };
            emailRow.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The caption text comes from the Email resource.
            Label headerEmail = new Label {Text = AppResources.Email, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Margin = new Thickness(0, 3, 0, 0), VerticalTextAlignment = TextAlignment.Center, StyleId = "profile_page_mail_label", AutomationId = "profile_page_mail_label"};
            headerEmail.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Stored in the mail field, so FillContactData can write contact.Mail into it.
            mail = new Label
                   {
                       StyleId = "profile_page_mail",
                       AutomationId = "profile_page_mail",

                       Margin = new Thickness(100, 3, 0, 0),
                       FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                       VerticalOptions = LayoutOptions.Center,
                       HorizontalOptions = LayoutOptions.EndAndExpand,
                       HorizontalTextAlignment = TextAlignment.End,
                       MaxLines = 1,
                       LineBreakMode = LineBreakMode.TailTruncation,
                   };
            mail.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Caption and value share cell 0,0.
            emailRow.Children.Add(headerEmail);
            emailRow.Children.Add(mail);
            emailGrid.Children.Add(emailRow, 0, 0);

            TapGestureRecognizer emailClick = new TapGestureRecognizer();
            emailClick.Tapped += async (sender, args) =>
                                     {
                                         // Shows contact.Mail in the popup, read at tap time.
                                         GetPopupLayout(AppResources.Email, contact.Mail).Show();
                                     };
            emailGrid.GestureRecognizers.Add(emailClick);

            return emailGrid;
        }

        /// <summary>
        ///     Update contact data after contact is changed
        /// </summary>
        private async void OnContactChanged(object sender, DataReceivedEventArgs args)
        {
            // Any exception in this async void handler is caught and reported, so a failed load
            // does not escape from the message callback.
            try
            {
                // Messages that are not marked complete are ignored, so the page keeps its current
                // data until a complete load arrives.
                if (args.IsComplete)
                {
                    // The new contact is read from DataUiManager rather than from the message
                    // arguments. It replaces the field used by FillContactData and the row tap
                    // handlers.
                    contact = DataUiManager.Instance.Contact;
                    // The label updates are posted to the main thread, while the loads below
                    // continue in this handler.
                    Device.BeginInvokeOnMainThread(FillContactData);

                    //load messages directly after load contact page, because favorites and messages initialize favorites automatically
                    await DataUiManager.Instance.LoadMessages(true);
                    // The range starts at midnight today and ends one month from now, minus one
                    // millisecond. If it is 14:30 now, it runs from 00:00 today to 14:29:59.999 on
                    // the same day next month.
                    await DataUiManager.Instance.LoadCalendarAppointmentsAsync(DateTime.Now.Date, DateTime.Now.AddMonths(1).AddMilliseconds(-1),true);
                }
            }
            catch (Exception e)
            {
                // Reports the exception to App Center without rethrowing it.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Writes the contact into the labels and, when the option is on, into both QR codes. Each
        /// label is checked for null, so the method does nothing harmful for a label that was never
        /// built.
        /// </summary>
        private void FillContactData()
        {
            // With no contact, the else branch shows a placeholder name and clears the other
            // labels.
            if (contact != null)
            {
                if (name != null)
                {
                    name.Text = string.Empty;
                    name.Text = contact.Displayname;
                    // This is the same flag that decided whether GetQRCode ran, so qrCode and
                    // qrCodePopup have been created when this branch runs.
                    if (DataUiManager.Instance.ShowUserCodeOption)
                    {
                        // contact.Key must be a GUID string for the Guid constructor. The payload
                        // carries the contact id and the display name.
                        QRCodeUser qrCodeUser = new QRCodeUser {contactId = new Guid(contact.Key), contactName = contact.Displayname};

                        // The JSON is written into both barcodes, so the inline code and the
                        // enlarged popup code carry identical text.
                        string json = JsonConvert.SerializeObject(qrCodeUser);

                        qrCode.Text = json;
                        qrCodePopup.Text = json;
                    }
                }

                // Each remaining label takes its value straight from the matching contact
                // property.
                if (position != null)
                {
                    position.Text = string.Empty;
                    position.Text = contact.Position;
                }

                if (street != null)
                {
                    street.Text = string.Empty;
                    street.Text = contact.Street;
                }

                if (zip != null)
                {
                    zip.Text = string.Empty;
                    zip.Text = contact.Postalcode;
                }

                if (place != null)
                {
                    place.Text = string.Empty;
                    place.Text = contact.City;
                }


                if (mail != null)
                {
                    mail.Text = string.Empty;
                    mail.Text = contact.Mail;
                }

                if (phone != null)
                {
                    phone.Text = string.Empty;
                    phone.Text = contact.Phone;
                }
            }
            else
            {
                // Without a contact, the name shows the localized placeholder and the QR text is
                // left as it was.
                if (name != null)
                {
                    name.Text = AppResources.settings_no_name;
                }

                // The other labels are set to empty strings so no values from an earlier contact
                // remain.
                if (position != null)
                {
                    position.Text = string.Empty;
                }

                if (street != null)
                {
                    street.Text = string.Empty;
                }

                if (zip != null)
                {
                    zip.Text = string.Empty;
                }

                if (place != null)
                {
                    place.Text = string.Empty;
                }

                if (mail != null)
                {
                    mail.Text = string.Empty;
                }

                if (phone != null)
                {
                    phone.Text = string.Empty;
                }
            }
        }

        /// <summary>
        ///     Refresh
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            // A failure anywhere in the refresh goes to the catch block, which also stops the
            // spinner.
            try
            {
                // Shows the spinner for the whole reload.
                pullToRefresh.IsRefreshing = true;
                // refresh the user
                DataManagerComp.Instance.EsAuthManager.FreshUserRequested(false);

                // The result of LoadContact is not awaited. This handler does not refill the
                // labels itself, and they are updated by OnContactChanged when a ContactChanged
                // message arrives.
                DataUiManager.Instance.LoadContact(true);
                // ECS reloads the profile image and the edit permission. Other setups reload only
                // the contact image.
                if (Settings.UseECS)
                {
                    // Awaited, so SetProfileImage reads the newly loaded ProfileImage bytes.
                    await DataUiManager.Instance.LoadProfileImage(true);
                    SetProfileImage();

                    // The old value is kept so that only a change in the permission adds or
                    // removes the edit gesture.
                    var wasProfileImageEditable = this.isProfileImageEditable;
                    this.isProfileImageEditable = DataUiManager.Instance.GetProfileImageChangeable().Result;
                    // Only a change from not editable to editable adds a gesture. If it was
                    // already editable, nothing is added, so repeated refreshes do not stack
                    // duplicate gestures on rightGrid.
                    if (this.isProfileImageEditable && wasProfileImageEditable != this.isProfileImageEditable)
                    {
                        TapGestureRecognizer tapGesturePicture = new TapGestureRecognizer
                                                                 {
                                                                     Command = new Command(() =>
                                                                                           {
                                                                                               // Opens the image page with the avatar's current
                                                                                               // source, in the same way as the gesture built in
                                                                                               // GetHeader.
                                                                                               Navigation.PushAsync(new ProfileImagePage(profileImage.ImageSource));
                                                                                           })
                                                                 };

                        rightGrid.GestureRecognizers.Add(tapGesturePicture);

                        // The hint becomes visible together with the new gesture.
                        editImage.IsVisible = true;
                    }
                    //The option to change the profile image was revoked
                    else if (!this.isProfileImageEditable && wasProfileImageEditable)
                    {
                        // Clear removes every gesture on rightGrid. The edit tap is the only
                        // gesture this page adds there, so the avatar stops responding.
                        editImage.IsVisible = false;
                        rightGrid.GestureRecognizers.Clear();
                    }
                }
                else
                {
                    // Not awaited. SetProfileImage then runs on the Image bytes that DataUiManager
                    // holds at that point.
                    DataUiManager.Instance.LoadContactImage(true);
                    SetProfileImage();
                }

                // Stops the spinner after a refresh completes without an exception.
                pullToRefresh.IsRefreshing = false;
            }
            catch (Exception e)
            {
                // This is an async void handler, so failures are reported to App Center instead of
                // ending the app, and the refresh indicator stops.
                Crashes.TrackError(e);
                pullToRefresh.IsRefreshing = false;
            }
        }
    }
}
