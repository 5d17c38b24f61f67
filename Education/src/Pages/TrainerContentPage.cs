/*
 * Shows the trainer of one operation: a header with the trainer's name and round avatar, and an
 * expanded accordion section with phone and mail rows that open a popup when tapped. Where the
 * data comes from depends on Settings.UseECS. With ECS on and a TrainerEsIdECS present, the page
 * subscribes to the DataUiManager TrainerChanged message, asks for the trainer, and
 * OnTrainerChanged stores the contact and fills the labels. With ECS off, FillContactData copies
 * the trainer fields of the operation. The avatar is reloaded on every OnAppearing and falls back
 * to initials when no image arrives. The name, phone and mail labels must be built before
 * FillContactData runs, because it only writes labels that exist.
 */
using System;
using System.IO;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Helpers;
using Education.Interfaces;
using Education.Localization;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.XForms.Accordion;
using Syncfusion.XForms.AvatarView;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Education.Pages
{
    public class TrainerContentPage : ContentPage
    {
        /// <summary>
        /// Built in GetHeader and changed later only by SetProfileImage, which switches it between
        /// an image and initials.
        /// </summary>
        SfAvatarView profileImage;
        Grid rightGrid;
        /// <summary>
        /// Root layout of the page. Its margin is changed by TrainerContentPage_SizeChanged.
        /// </summary>
        Grid mainGrid;
        /// <summary>
        /// The name, phone and mail labels stay null until GetHeader, GetPhoneGrid and GetMailGrid
        /// create them. FillContactData checks them for null before writing.
        /// </summary>
        Label name;
        Label phone;
        Label mail;
        /// <summary>
        /// Source of the trainer id used for the image request, of the names used for initials,
        /// and, with ECS off, of every contact value.
        /// </summary>
        VOs.Operation operation;
        /// <summary>
        /// Set by LoadProfileImage and read by SetProfileImage. Null or empty means the avatar
        /// shows initials.
        /// </summary>
        ImageSource image;
        /// <summary>
        /// Set only by OnTrainerChanged, so with ECS on it is null until the first trainer message
        /// arrives. The tap handlers read it with ?. and so pass null popup text before then.
        /// </summary>
        VOs.Contact trainer;

        #region Constructors

        /// <summary>
        /// Builds the whole view tree first, then starts loading contact data, so the labels exist
        /// before any data is written to them.
        /// </summary>
        public TrainerContentPage(VOs.Operation currentOperation)
        {
            operation = currentOperation;

            StyleId = "trainer_content_page";
            AutomationId = "trainer_content_page";
            Title = AppResources.Responsible;
            NavigationPage.SetBackButtonTitle(this, "");
            this.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // On iOS, the margin is adjusted again on each size change so it follows rotation.
            this.SizeChanged += TrainerContentPage_SizeChanged;

            // Row 0 sizes to the header. Row 1 takes the remaining height for the accordion. The
            // bottom padding is twice the global padding.
            mainGrid = new Grid
            {
                StyleId = "trainer_grid",
                AutomationId = "trainer_grid",
                Padding = new Thickness(Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding, 2 * Register.GlobalPadding),
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Star}
                }
            };

            mainGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // MultipleOrNone lets the single contact item be collapsed as well as expanded.
            var accordion = new SfAccordion
            {
                BackgroundColor = Color.Transparent,
                ExpandMode = Syncfusion.XForms.Accordion.ExpandMode.MultipleOrNone,
            };

            // GetContactSection creates the phone and mail labels through GetPhoneGrid and
            // GetMailGrid.
            var contactSection = GetContactSection();
            accordion.Items.Add(contactSection);

            // The row index, not the order of adding, places the header above the accordion.
            // GetHeader is also the call that creates the name label.
            mainGrid.Children.Add(accordion, 0, 1);
            mainGrid.Children.Add(GetHeader(), 0, 0);

            // With ECS on but no TrainerEsIdECS, neither branch runs, so the labels keep no text
            // and trainer stays null.
            if (Settings.UseECS && currentOperation.TrainerEsIdECS != null)
            {
                // The subscription is made before LoadTrainer is called, so a message sent while
                // that call runs still reaches OnTrainerChanged.
                MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.TrainerChanged, OnTrainerChanged);

                DataUiManager.Instance.LoadTrainer(currentOperation.TrainerEsIdECS.ToString());
            }
            else if (!Settings.UseECS)
            {
                // Without ECS the data is already on the operation, so the labels are filled at
                // once.
                FillContactData();
            }

            Content = mainGrid;
        }
        #endregion

        /// <summary>
        /// Runs only on iOS. In landscape on a frameless phone, the grid gets a 30-point left
        /// margin. Landscape on a tablet or on a framed device keeps the current margin. Portrait
        /// resets the margin to zero.
        /// </summary>
        private void TrainerContentPage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    var frameless = DependencyService.Get<IDeviceSettings>().Frameless();
                    if (frameless && Device.Idiom != TargetIdiom.Tablet)
                    {
                        mainGrid.Margin = new Thickness(30.0, 0.0, 0.0, 0.0);
                        // Ends the handler once the landscape margin is set.
                        return;
                    }
                }
                else
                {
                    mainGrid.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                }
            }
        }

        #region LifeCycle

        /// <summary>
        /// The image is requested again each time the page appears. LoadProfileImage is async void
        /// and is not awaited, so OnAppearing returns before the image is set. Any failure is
        /// caught inside that method.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            LoadProfileImage();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion

        #region ProfileImage

        /// <summary>
        /// Builds a two-column header. The star column holds the name, with up to two lines and
        /// tail truncation. The auto column holds an 88×88 avatar. Its corner radius of 44, half
        /// the size, makes it a circle. This method also assigns the rightGrid, name and
        /// profileImage fields.
        /// </summary>
        Grid GetHeader()
        {
            var headerGrid = new Grid
            {
                Padding = new Thickness(20, 20, 20, 20),
                MinimumHeightRequest = 120,
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star},
                    new ColumnDefinition{ Width = GridLength.Auto},
                }
            };

            headerGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // A top padding of 30 on the left and 5 on the right sets the name and the avatar at
            // different heights inside the header row.
            var leftGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Star}
                },
                Padding = new Thickness(0, 30, 0, 0)
            };

            rightGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Star}
                },
                Padding = new Thickness(0, 5, 0, 0)
            };

            name = new Label
            {
                StyleId = "trainer_name",
                AutomationId = "trainer_name",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 0, 20, 0)

            };
            name.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The avatar starts in image mode with no border. SetProfileImage changes both once
            // the load ends.
            profileImage = new SfAvatarView
            {
                StyleId = "trainer_image",
                AutomationId = "trainer_image",
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                HeightRequest = 88,
                WidthRequest = 88,
                CornerRadius = 44,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                ContentType = ContentType.Image
            };
            profileImage.SetAppThemeColor(SfAvatarView.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel3),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel3));

            leftGrid.Children.Add(name, 0, 0);
            rightGrid.Children.Add(profileImage, 0, 0);
            headerGrid.Children.Add(leftGrid, 0, 0);
            headerGrid.Children.Add(rightGrid, 1, 0);

            return headerGrid;
        }

        /// <summary>
        /// Both branches pass operation.TrainerEsId. With ECS on, raw bytes are fetched. With ECS
        /// off, an image source is requested with the arguments true and 300, 300. Exceptions from
        /// either load are reported to Crashes and not rethrown, so SetProfileImage is then
        /// skipped.
        /// </summary>
        async void LoadProfileImage()
        {
            try
            {
                if (Settings.UseECS)
                {
                    var imageSrc = await DataUiManager.Instance.LoadContactProfileImage(operation.TrainerEsId);
                    // A null result or one of length 0 or 1 counts as no image. In that case image
                    // keeps its value from any earlier load, which is null on first appearance, so
                    // initials are shown.
                    if (imageSrc != null && imageSrc.Length != 1 && imageSrc.Length != 0)
                        image = ImageSource.FromStream(() => new MemoryStream(imageSrc));
                }
                else
                {
                    var imageSrc = await DataUiManager.Instance.LoadImage(true, operation.TrainerEsId.ToString(), 300, 300);

                    // Here the result is used as it is, so a null or empty source from the loader
                    // also leads to initials.
                    image = imageSrc;
                }

                SetProfileImage();

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Runs the avatar update on the main thread, because LoadProfileImage may resume on
        /// another thread after its await.
        /// </summary>
        void SetProfileImage()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (image == null || image.IsEmpty)
                {
                    // Initials mode gets a one-point border, which the image mode set at creation
                    // does not have.
                    profileImage.BorderWidth = 1;
                    profileImage.ContentType = ContentType.Initials;

                    var initialsText = string.Empty;

                    // With both names, two letters are used: prename "Anna" and surname "Berg"
                    // give "AB". With only one name, that name's first letter is used. With
                    // neither name, the initials text stays empty.
                    if (!string.IsNullOrEmpty(operation.TrainerPrename) && !string.IsNullOrEmpty(operation.TrainerSurname))
                    {
                        profileImage.InitialsType = InitialsType.DoubleCharacter;
                        initialsText = $"{operation.TrainerPrename.Substring(0, 1)}{operation.TrainerSurname.Substring(0, 1)}";
                    }
                    else if (!string.IsNullOrEmpty(operation.TrainerPrename))
                    {
                        profileImage.InitialsType = InitialsType.SingleCharacter;
                        initialsText = $"{operation.TrainerPrename.Substring(0, 1)}";
                    }
                    else if (!string.IsNullOrEmpty(operation.TrainerSurname))
                    {
                        profileImage.InitialsType = InitialsType.SingleCharacter;
                        initialsText = $"{operation.TrainerSurname.Substring(0, 1)}";
                    }

                    // The initials colour follows the light or dark theme. It is set on each
                    // fallback.
                    profileImage.SetAppThemeColor(SfAvatarView.InitialsColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

                    profileImage.AvatarName = initialsText;
                }
                else
                {
                    // The content type is set after the source, so the avatar switches to image
                    // mode with the new image already in place.
                    profileImage.ImageSource = image;
                    profileImage.ContentType = ContentType.Image;
                }
            });
        }
        #endregion



        #region Contact

        /// <summary>
        /// One accordion item whose content holds the phone row in row 0 and the mail row in row 1.
        /// Both rows size to their content.
        /// </summary>
        AccordionItem GetContactSection()
        {
            var accordionItem = GetBaseItem(AppResources.Contact);

            var childGrid = new Grid
            {
                Children =
                {
                    {GetPhoneGrid(),0,0 },
                    {GetMailGrid(),0,1 }
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                }
            };

            childGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            accordionItem.Content = childGrid;

            return accordionItem;
        }

        /// <summary>
        /// The header text is upper-cased, and the item starts expanded, so the contact rows show
        /// without a tap. The header background and the expand icon both use the theme's main
        /// background colour.
        /// </summary>
        AccordionItem GetBaseItem(string label)
        {
            var accordionItem = new AccordionItem
            {
                Header = GetHeaderGrid(label.ToUpper()),
                IsExpanded = true
            };
            accordionItem.SetAppThemeColor(AccordionItem.HeaderBackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            accordionItem.SetAppThemeColor(AccordionItem.IconColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            return accordionItem;
        }

        /// <summary>
        /// The header label sits at the bottom of its space, with 15 points above and 5 below.
        /// </summary>
        Grid GetHeaderGrid(string label)
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0, 0, 5),
                BackgroundColor = Color.Transparent
            };

            var labelHeader = new Label
            {
                StyleId = "trainer_header",
                AutomationId = "trainer_header",
                Text = label,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 15, 0, 5)
            };
            labelHeader.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid.Children.Add(labelHeader);

            return grid;
        }

        /// <summary>
        /// A new popup is built on each tap from the header text and content text captured by the
        /// templates. It has a fixed height of 150, a header, no footer, no built-in close button
        /// and no animation. isMail is checked before isPhone. If neither is true, the content text
        /// cannot be tapped.
        /// </summary>
        SfPopupLayout GetPopupLayout(string headerText, string contentText, bool isMail = false, bool isPhone = false)
        {
            var popupLayout = new SfPopupLayout();

            popupLayout.PopupView.HeightRequest = 150;
            popupLayout.PopupView.ShowFooter = false;
            popupLayout.PopupView.ShowHeader = true;
            popupLayout.PopupView.ShowCloseButton = false;
            popupLayout.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayout.PopupView.AnimationMode = AnimationMode.None;
            popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

            // The header template puts the title in the star column and a custom close button in
            // the auto column. The button's command dismisses this same popup instance.
            var headerTemplate = new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(15, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = GridLength.Star},
                        new ColumnDefinition{ Width = GridLength.Auto },
                    }
                };

                grid.SetAppThemeColor(BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var headerLabel = new Label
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
                    VerticalOptions = LayoutOptions.Center
                };

                headerLabel.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // On iOS the title gets a smaller top margin of 13 and no right margin.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    headerLabel.Margin = new Thickness(0, 13, 0, 0);
                }

                var closeButton = new eSCloseButton()
                {
                    Command = new Command(() =>
                    {
                        popupLayout.Dismiss();
                    }),
                    Margin = new Thickness(0, 5, 0, 0),
                };

                grid.Children.Add(headerLabel, 0, 0);
                grid.Children.Add(closeButton, 1, 0);

                return grid;
            });

            popupLayout.PopupView.HeaderTemplate = headerTemplate;

            var contentTemplate = new DataTemplate(() =>
            {
                // The content text is limited to two lines with tail truncation.
                var popupContentLabel = new Label
                {
                    StyleId = "profile_popup_item",
                    AutomationId = "profile_popup_item",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Text = contentText
                };

                popupContentLabel.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                if (isMail)
                {
                    var tapGesture = new TapGestureRecognizer();
                    tapGesture.Tapped += (s, e) =>
                    {
                        // Tapping the text hands a mailto: URI built from the content text to the
                        // system launcher. The returned task is not awaited.
                        Launcher.OpenAsync(new Uri($"mailto:{contentText}"));
                    };

                    popupContentLabel.GestureRecognizers.Add(tapGesture);
                }
                else if (isPhone)
                {
                    var tapGesture = new TapGestureRecognizer();
                    tapGesture.Tapped += (s, e) =>
                    {
                        // Same as the mail case, with a tel: URI, so the phone app handles the
                        // number.
                        Launcher.OpenAsync(new Uri($"tel:{contentText}"));
                    };

                    popupContentLabel.GestureRecognizers.Add(tapGesture);
                }

                var grid = new Grid
                {
                    Padding = new Thickness(15, 15, 15, 10),
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { popupContentLabel }
                };
                grid.SetAppThemeColor(BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                return grid;
            });

            popupLayout.PopupView.ContentTemplate = contentTemplate;

            return popupLayout;
        }

        /// <summary>
        /// Row 0 holds the caption and the value. Row 1 holds a one-point separator. A tap anywhere
        /// on the row opens the phone popup.
        /// </summary>
        Grid GetPhoneGrid()
        {
            var grid = new Grid
            {
                StyleId = "trainer_phone_grid",
                AutomationId = "trainer_phone_grid",
                Margin = new Thickness(15, 5, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                }
            };
            grid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var childGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 6),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star},
                    new ColumnDefinition{ Width = GridLength.Auto},
                }
            };
            childGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var phoneLabel = new Label
            {
                Text = AppResources.Phone,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "trainer_phone_label",
                AutomationId = "trainer_phone_label",
            };

            phoneLabel.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The left margin of 100 keeps the end-aligned value apart from the caption. Long
            // numbers are cut to one line, and the popup shows up to two lines.
            phone = new Label
            {
                StyleId = "trainer_phone",
                AutomationId = "trainer_phone",
                Margin = new Thickness(100, 3, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            phone.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            childGrid.Children.Add(phoneLabel);
            childGrid.Children.Add(phone);
            grid.Children.Add(childGrid, 0, 0);

            var separator = new BoxView
            {
                StyleId = "trainer_phone_separator",
                AutomationId = "trainer_phone_separator",
                HeightRequest = 1,
                Opacity = 0.75,
                Margin = new Thickness(0, 3, 0, 0)
            };
            separator.SetAppThemeColor(BoxView.ColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            var tapGesture = new TapGestureRecognizer();
            // The value is read when the tap happens, not when the row is built. With ECS on it
            // comes from the loaded contact, and with ECS off from the operation.
            tapGesture.Tapped += async (sender, args) =>
            {
                if (Settings.UseECS)
                    GetPopupLayout(AppResources.Phone, trainer?.Phone, false, true).Show();
                else
                    GetPopupLayout(AppResources.Phone, operation.TrainerPhone, false, true).Show();
            };

            grid.GestureRecognizers.Add(tapGesture);

            return grid;
        }

        /// <summary>
        /// Same layout as the phone row, but with one row, no separator and a larger bottom margin
        /// of 12, since it is the last row of the section.
        /// </summary>
        Grid GetMailGrid()
        {
            var grid = new Grid
            {
                StyleId = "trainer_mail_grid",
                AutomationId = "trainer_mail_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                }
            };
            grid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var childGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 12),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star},
                    new ColumnDefinition{ Width = GridLength.Auto},
                }
            };
            childGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var mailLabel = new Label
            {
                Text = AppResources.Email,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "trainer_mail_label",
                AutomationId = "trainer_mail_label",
            };
            mailLabel.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            mail = new Label
            {
                StyleId = "trainer_mail",
                AutomationId = "trainer_mail",
                Margin = new Thickness(100, 3, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            mail.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            childGrid.Children.Add(mailLabel);
            childGrid.Children.Add(mail);
            grid.Children.Add(childGrid, 0, 0);

            var tapGesture = new TapGestureRecognizer();
            // Reads the address when tapped, like the phone row, and opens the popup in mail mode.
            tapGesture.Tapped += async (sender, args) =>
            {
                if (Settings.UseECS)
                    GetPopupLayout(AppResources.Email, trainer?.Mail, true, false).Show();
                else
                    GetPopupLayout(AppResources.Email, operation.TrainerMail, true, false).Show();
            };

            grid.GestureRecognizers.Add(tapGesture);

            return grid;
        }
        #endregion

        #region Helper
        /// <summary>
        /// There are three cases. ECS on with a loaded contact fills the labels from the contact.
        /// ECS off fills them from the operation. ECS on with no contact yet shows the no-name text
        /// and clears mail and phone. The null checks let this run safely before the labels are
        /// created.
        /// </summary>
        void FillContactData()
        {
            if (Settings.UseECS && trainer != null)
            {
                if (name != null)
                {
                    name.Text = string.Empty;
                    // Each label is cleared before the new value is assigned.
                    name.Text = trainer.Displayname;
                }

                if (mail != null)
                {
                    mail.Text = string.Empty;
                    mail.Text = trainer.Mail;
                }

                if (phone != null)
                {
                    phone.Text = string.Empty;
                    phone.Text = trainer.Phone;
                }
            }
            else if (!Settings.UseECS)
            {
                if (name != null)
                {
                    name.Text = string.Empty;
                    name.Text = operation.TrainerDisplayname;
                }

                if (mail != null)
                {
                    mail.Text = string.Empty;
                    mail.Text = operation.TrainerMail;
                }

                if (phone != null)
                {
                    phone.Text = string.Empty;
                    phone.Text = operation.TrainerPhone;
                }
            }
            else
            {
                if (name != null)
                {
                    name.Text = AppResources.settings_no_name;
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
        /// A message with IsComplete set ends the subscription, and its Data is not read. Only data
        /// that is a Contact is stored, and other payloads are ignored. Exceptions are reported to
        /// Crashes.
        /// </summary>
        private async void OnTrainerChanged(object sender, DataReceivedEventArgs args)
        {
            if (args.IsComplete)
            {
                // After unsubscribing, later TrainerChanged messages no longer reach this page.
                MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.TrainerChanged);
                return;
            }
            try
            {
                if (args.Data is VOs.Contact trainer)
                {
                    // The field is stored before the main-thread call is queued, so
                    // FillContactData and the tap handlers both see the new contact.
                    this.trainer = trainer;

                    // Label updates are posted to the main thread, because the message may arrive
                    // on another thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        FillContactData();

                    });


                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion

    }
}
