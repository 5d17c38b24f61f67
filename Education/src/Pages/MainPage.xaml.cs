/*
 * Builds the app's main screen in code and coordinates navigation, profile display, QR-code
 * check-in and logout. The constructor builds the whole view tree: a navigation drawer whose
 * content is a toolbar row above a CustomTabbedView, whose header shows the contact's avatar, name
 * and mail, and whose content and footer hold two menu lists. It then routes a stored push type to
 * a view and subscribes to MessagingCenter messages that drive menu highlighting, scanning, logout
 * and contact or profile-image updates. MainPage_SizeChanged later sizes the drawer, list items
 * and iOS toolbar from the page height and a device size category. Scanning disables the toolbar
 * button, opens a popup with a camera view, parses the first result as JSON and asks the user to
 * confirm participation; each way the flow can end enables the button again.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Interfaces;
using Education.VOs;
using Crashes = Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Education.Views;
using Acr.UserDialogs;
using ZXing.Net.Mobile.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.XForms.PopupLayout;
using Education.Localization;
using Syncfusion.XForms.AvatarView;
using Plugin.Settings;
using Newtonsoft.Json;
using Education.Helpers;

#endregion


namespace Education.Pages
{
    public partial class MainPage : ContentPage
    {

        #region Controlls

        /// <summary>
        /// Hosts the switchable content views below the toolbar. Menu taps, the stored push type
        /// and the hardware back button all act on the page through this object.
        /// </summary>
        readonly CustomTabbedView customTabbedView;
        /// <summary>
        /// Becomes the page's Content at the end of the constructor. Its header, content and footer
        /// views are set there, and its header and footer heights are reassigned on every size
        /// change.
        /// </summary>
        readonly Syncfusion.SfNavigationDrawer.XForms.SfNavigationDrawer navigationDrawer;
        /// <summary>
        /// Main menu list. Its ItemSize follows itemHeight on each size change, and ChangeMenuEntry
        /// recolours its rows by walking DataSource.DisplayItems.
        /// </summary>
        SfListView menuListView;
        /// <summary>
        /// Footer menu list built the same way as menuListView. Its rows are matched against the
        /// More, Info and Logout resource strings.
        /// </summary>
        SfListView additionalMenuListView;

        /// <summary>
        /// The item template reassigns this field for every cell it creates, so it only ever refers
        /// to the icon of the most recently built main-menu cell. MainPage_SizeChanged adjusts the
        /// margin of that icon alone.
        /// </summary>
        Image iconMenuEntry;
        /// <summary>
        /// Same rule as iconMenuEntry, but for the footer list's template.
        /// </summary>
        Image iconAdditionalMenuEntry;

        readonly Label labelName;
        readonly Label labelMail;

        /// <summary>
        /// Snapshot of DataUiManager.Instance.Contact, taken in OnContactChanged before the UI
        /// update is queued.
        /// </summary>
        private Education.VOs.Contact _contact;

        readonly SfAvatarView image;

        /// <summary>
        /// Top margin for menu icons. It stays 0 until MainPage_SizeChanged sets it on Android for
        /// size categories above 4. The item templates read it when they create cells.
        /// </summary>
        private int iconMargin = 0;

        /// <summary>
        /// Row height for both menu lists. It starts at 40 and is recomputed in
        /// MainPage_SizeChanged; a size category that matches no branch keeps the previous value.
        /// </summary>
        private int itemHeight = 40;

        /// <summary>
        /// Lets Scanner_OnScanResult accept only one decoded frame. QRCodeScan sets it to true
        /// before it shows the popup.
        /// </summary>
        private bool isScanning = true;

        /// <summary>
        /// The constructor uses its initial value of 15 for the iOS top margins of the avatar and
        /// the contact grid. MainPage_SizeChanged may assign 40 later, but does not apply it to
        /// those margins again.
        /// </summary>
        private int drawerHeaderMarginTop = 15;

        /// <summary>
        /// Toolbar title. Its margins and vertical options are repositioned on iOS in
        /// MainPage_SizeChanged.
        /// </summary>
        public Label title;
        /// <summary>
        /// Toolbar button that starts a scan. It is disabled on tap and enabled again at the end of
        /// every QR flow branch.
        /// </summary>
        public eSDefaultIconButton buttonQRCode;

        Button menuButton;

        /// <summary>
        /// The horizontal toolbar row (menu button, title, optional QR button). On iOS its
        /// HeightRequest is set from the scaling factors in MainPage_SizeChanged.
        /// </summary>
        private StackLayout layout;

        /// <summary>
        /// Stays null until the first scan. Each call to QRCodeScan replaces it with a newly built
        /// popup, which is why MainPage_SizeChanged checks it for null.
        /// </summary>
        private SfPopupLayout popupLayout;

        /// <summary>
        /// Reassigned whenever the popup's content template is inflated. Each new instance is wired
        /// to Scanner_OnScanResult.
        /// </summary>
        ZXingScannerView scanner;

        #endregion

        #region Contructor

        /// <summary>
        /// Builds the view tree first, then assigns Content and the status-bar colour. After that
        /// it runs CheckPushStart, which needs customTabbedView to exist already, and finally
        /// subscribes to messages so the page can react to menu, scan, logout and data events.
        /// </summary>
        public MainPage()
        {

            // Every SetAppThemeColor call in this page pairs a light-mode and a dark-mode hex
            // colour from App.AppConfiguration, so colours follow the system theme without further
            // code.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // Drawer heights and list sizes are not fixed here; they are computed in this handler
            // once the page has a size, and again on every resize or rotation.
            this.SizeChanged += MainPage_SizeChanged;

            #region TabView

            // Drawer width is 300 on phones and 350 on tablets (see the idiom check below).
            navigationDrawer = new Syncfusion.SfNavigationDrawer.XForms.SfNavigationDrawer
            {
                DrawerWidth = 300,
                Transition = Syncfusion.SfNavigationDrawer.XForms.Transition.SlideOnTop,
                Orientation = StackOrientation.Vertical
            };

            navigationDrawer.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                navigationDrawer.DrawerWidth = 350;
            }

            // Row 0 (Auto) holds the toolbar row and row 1 (Star) gives all remaining height to
            // the tabbed view.
            var layoutGrid = new Grid
            {
                StyleId = "main_page_grid",
                AutomationId = "main_page_grid",
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Star },
                },
            };

            layoutGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            this.layout = new StackLayout
            {
                StyleId = "main_page_header",
                AutomationId = "main_page_header",
                Orientation = StackOrientation.Horizontal
            };

            this.layout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Toolbar.ToolbarBackgroundColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Toolbar.ToolbarBackgroundColor));

            // The negative left margin pulls the menu icon toward the screen edge. On iOS this
            // margin is replaced in MainPage_SizeChanged.
            this.menuButton = new Button
            {
                StyleId = "main_page_menu_button",
                AutomationId = "main_page_menu_button",
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-24, 1, 0, 0),
            };

            this.menuButton.SetOnAppTheme<FileImageSource>(Button.ImageSourceProperty, App.AppConfiguration.AppStyle.Icons.Menu_White.Name, App.AppConfiguration.AppStyle.Icons.Menu_White.Name);

            menuButton.Clicked += menuButton_Clicked;

            // On iOS the button is centred; on other platforms it is aligned to the start.
            this.menuButton.HorizontalOptions = Device.RuntimePlatform == Device.iOS ? LayoutOptions.Center : LayoutOptions.Start;

            // The title starts as the Dashboard text. Tail truncation keeps it on one line next to
            // the two buttons.
            this.title = new Label
            {
                StyleId = "main_page_title",
                AutomationId = "main_page_title",
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Dashboard,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(1, 1, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            this.title.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // EndAndExpand pushes the QR button to the right end of the horizontal toolbar row.
            // Its command goes through ButtonQRCodeScanClicked and the QRCode message, not
            // straight to the scanner.
            this.buttonQRCode = new eSDefaultIconButton
            {
                
                StyleId = "main_page_qrcode",
                AutomationId = "main_page_qrcode",
                ImageSourceLightMode = App.AppConfiguration.AppStyle.Icons.QRCode_White.Name,
                ImageSourceDarkMode = App.AppConfiguration.AppStyle.Icons.QRCode_White.Name,
                HasBorder = false,
                IsToolbarIcon = true,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 25,
                Command = new Command(() => ButtonQRCodeScanClicked()),
            };

            // iOS gets its own font, a centred title and top padding; MainPage_SizeChanged adjusts
            // the iOS toolbar geometry further.
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.title.FontFamily = ".SFUIText-Regular";
                this.menuButton.HeightRequest = 25;
                this.title.HorizontalOptions = LayoutOptions.CenterAndExpand;
                this.title.Padding = new Thickness(0, 5, 0, 0);
            }

            this.layout.Children.Add(this.menuButton);
            this.layout.Children.Add(this.title);
            // The participation option is read only once, while the page is built. Reloading the
            // option later in OnAppearing or RefreshPage does not add or remove the button on this
            // instance.
            if (DataUiManager.Instance.ConfirmParticipationOption)
                this.layout.Children.Add(this.buttonQRCode);

            // The tabbed view receives this page so it can call back into it, for example through
            // the public title, buttonQRCode and ChangeMenuEntry members.
            customTabbedView = new CustomTabbedView(this);

            layoutGrid.Children.Add(this.layout, 0, 0);
            layoutGrid.Children.Add(customTabbedView, 0, 1);
            navigationDrawer.ContentView = layoutGrid;

            // Tapping anywhere in the drawer header opens the profile page (HeaderTapped_Tapped).
            var headerTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            headerTap.Tapped += HeaderTapped_Tapped;

            var headerGrid = new Grid
            {
                StyleId = "main_page_menu_header",
                AutomationId = "main_page_menu_header",
                VerticalOptions = LayoutOptions.Center
            };

            headerGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            headerGrid.GestureRecognizers.Add(headerTap);

            // A 50×50 avatar with CornerRadius 25 (half its size) is drawn as a circle. It shows
            // GroupView content until an image is loaded.
            this.image = new SfAvatarView
            {
                StyleId = "main_page_profile_image",
                AutomationId = "main_page_profile_image",
                HeightRequest = 50,
                WidthRequest = 50,
                Margin = new Thickness(30, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BorderWidth = 1,
                CornerRadius = 25
            };
            this.image.SetAppThemeColor(Syncfusion.XForms.Border.SfBorder.BorderColorProperty, 
                                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), 
                                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            this.image.SetAppThemeColor(SfAvatarView.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var contactGrid = new Grid
            {
                StyleId = "main_page_contact",
                AutomationId = "main_page_contact",
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Star },
                },
            };

            // iOS shifts the avatar and the contact grid down by drawerHeaderMarginTop, which is
            // 15 at this point.
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.image.Margin = new Thickness(30, drawerHeaderMarginTop, 0, 0);
                contactGrid.Margin = new Thickness(10, drawerHeaderMarginTop, 0, 0);
            }

            // Shows the "no name" text until OnContactChanged receives a contact.
            this.labelName = new Label
            {
                StyleId = "main_page_contact_name",
                AutomationId = "main_page_contact_name",
                Text = AppResources.settings_no_name,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(0, 0, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            this.labelName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // Mail stays empty until a contact arrives; OnContactChanged clears it again when the
            // contact is null.
            this.labelMail = new Label
            {
                StyleId = "main_page_contact_mail",
                AutomationId = "main_page_contact_mail",
                Text = "",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                Margin = new Thickness(0, 0, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            this.labelMail.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            contactGrid.Children.Add(labelName, 0, 0);
            contactGrid.Children.Add(labelMail, 0, 1);

            // The 80-wide first column fits the avatar's 30 left margin plus its 50 width. The
            // Auto column holds the name and mail grid.
            var headerGrid2 = new Grid
            {
                StyleId = "main_page_menu_header2",
                AutomationId = "main_page_menu_header2",
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 20),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 80},
                    new ColumnDefinition { Width = GridLength.Auto }
                },
            };

            headerGrid2.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            // Android uses a bottom margin of 35 instead of 20, lifting the avatar row inside the
            // header.
            if (Device.RuntimePlatform == Device.Android)
            {
                headerGrid2.Margin = new Thickness(0, 0, 0, 35);
            }

            headerGrid2.Children.Add(image, 0, 0);
            headerGrid2.Children.Add(contactGrid, 1, 0);

            headerGrid.Children.Add(headerGrid2, 0, 0);

            navigationDrawer.DrawerHeaderView = headerGrid;

            #region Hauptmenü

            // DataSource wraps the menu entries. Its DisplayItems collection is both the list's
            // ItemsSource and the collection ChangeMenuEntry enumerates, so both see the same row
            // objects.
            DataSource dataSource = new DataSource
            {
                Source = new menuList()
            };

            var mainGridStack = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand };

            // The device size category doubles as the spacing between items. The same value drives
            // most of the sizing tables in MainPage_SizeChanged.
            int sizeIndex = DependencyService.Get<IDeviceSettings>().SizeCategory();

            this.menuListView = new SfListView
            {
                StyleId = "main_page_menu_listview",
                AutomationId = "main_page_menu_listview",
                SelectionBackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 20, 0, 0),
                ItemSpacing = sizeIndex,
                ItemSize = itemHeight
            };

            // Each cell is a two-column grid with a 20-wide icon column and a text column. Icon,
            // text and colour are all bound to the row object, so changing EntryIconName or
            // EntryColor on a row updates the cell.
            menuListView.ItemTemplate = new DataTemplate(() =>
            {
                var stackLayout = new Grid
                {
                    StyleId = "main_page_menu_entry",
                    AutomationId = "main_page_menu_entry",
                    Margin = new Thickness(20, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 20},
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                };

                this.iconMenuEntry = new Image
                {
                    StyleId = "main_page_menu_entry_icon",
                    AutomationId = "main_page_menu_entry_icon",
                    Margin = new Thickness(0, iconMargin, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };

                // Because the icon is bound to a file name, ChangeMenuEntry can swap a row to its
                // highlighted icon just by appending or removing the "_orange" suffix.
                this.iconMenuEntry.SetBinding(Image.SourceProperty, new Binding("EntryIconName"));

                var entryName = new Label()
                {
                    StyleId = "main_page_menu_entry_label",
                    AutomationId = "main_page_menu_entry_label",
                    Margin = new Thickness(20, 0, 0, 0),
                    BackgroundColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                entryName.SetBinding(Label.TextProperty, new Binding("EntryName"));
                // EntryColor is the property ChangeMenuEntry sets to show the active entry.
                entryName.SetBinding(Label.TextColorProperty, new Binding("EntryColor"));

                stackLayout.Children.Add(this.iconMenuEntry, 0, 0);
                stackLayout.Children.Add(entryName, 1, 0);

                return new ViewCell() { View = stackLayout };
            });

            menuListView.ItemsSource = dataSource.DisplayItems;

            // Both lists share this tap handler. It tells the lists apart by the runtime type of
            // the tapped item.
            menuListView.ItemTapped += listView_ItemTapped;

            mainGridStack.Children.Add(this.menuListView);

            navigationDrawer.DrawerContentView = mainGridStack;

            #endregion

            navigationDrawer.DrawerContentView.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            #region Zusätzliches Menu unten

            // Footer menu, built the same way as the main menu but bound to the Additional*
            // properties.
            DataSource additionalDataSource = new DataSource
            {
                Source = new AdditionalmenuList()
            };

            // EndAndExpand keeps the footer stack at the bottom of the drawer footer area, whose
            // height is set in MainPage_SizeChanged.
            var footGridStack = new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand };

            this.additionalMenuListView = new SfListView
            {
                StyleId = "main_page_additional_menu_listview",
                AutomationId = "main_page_additional_menu_listview",
                SelectionBackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 10, 0, 0),
                IsScrollingEnabled = true,
                ItemSpacing = sizeIndex,
                ItemSize = itemHeight
            };

            additionalMenuListView.ItemTemplate = new DataTemplate(() =>
            {
                var stackLayout = new Grid
                {
                    StyleId = "main_page_additional_menu_entry",
                    AutomationId = "main_page_additional_menu_entry",
                    Margin = new Thickness(20, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 20},
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                };

                this.iconAdditionalMenuEntry = new Image
                {
                    StyleId = "main_page_additional_menu_icon",
                    AutomationId = "main_page_additional_menu_icon",
                    Margin = new Thickness(0, iconMargin, 0, 0),
                };

                this.iconAdditionalMenuEntry.SetBinding(Image.SourceProperty, new Binding("AdditionalEntryIconName"));

                var additionalEntryName = new Label()
                {
                    StyleId = "main_page_additional_menu_label",
                    AutomationId = "main_page_additional_menu_label",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Margin = new Thickness(20, 0, 0, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                additionalEntryName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                additionalEntryName.SetBinding(Label.TextProperty, new Binding("AdditionalEntryName"));
                // AdditionalEntryColor is the property ChangeMenuEntry sets to highlight the More
                // entry.
                additionalEntryName.SetBinding(Label.TextColorProperty, new Binding("AdditionalEntryColor"));

                stackLayout.Children.Add(this.iconAdditionalMenuEntry, 0, 0);
                stackLayout.Children.Add(additionalEntryName, 1, 0);

                return new ViewCell() { View = stackLayout };
            });

            additionalMenuListView.ItemsSource = additionalDataSource.DisplayItems;

            additionalMenuListView.ItemTapped += listView_ItemTapped;

            // A 1-unit-high line that separates the footer menu from the main menu.
            var lineAboveBottomMenu = new BoxView
            {
                WidthRequest = 90,
                HeightRequest = 1,
                Margin = new Thickness(5, 0, 5, 0)
            };

            lineAboveBottomMenu.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            footGridStack.Children.Add(lineAboveBottomMenu);
            footGridStack.Children.Add(additionalMenuListView);

            navigationDrawer.DrawerFooterView = footGridStack;

            navigationDrawer.DrawerFooterView.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            #endregion

            // The drawer is the page's entire content; the toolbar row lives inside its
            // ContentView.
            Content = navigationDrawer;

            // The status-bar colour is chosen once, from the theme that is active while the page
            // is built.
            if (App.OSAppTheme == OSAppTheme.Dark)
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor);
            }
            else
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor);
            }

            // The system navigation bar is hidden because the page draws its own toolbar row.
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            #endregion

            // Runs only after customTabbedView exists, because it may switch the visible view.
            CheckPushStart();

            #region MessagingCenter
            
            // These subscriptions use localized resource strings as message names and expect
            // Application as the sender. Logout removes these six and the two DataUiManager
            // subscriptions below.
            MessagingCenter.Subscribe<Application, bool>(this, AppResources.Logout, Logout);

            MessagingCenter.Subscribe<Application, bool>(this, AppResources.QRCode, QRCodeScan);

            MessagingCenter.Subscribe<Application, bool>(this, AppResources.Messages, MenuEntryMessages);

            MessagingCenter.Subscribe<Application, bool>(this, AppResources.Calendar, MenuEntryCalendar);

            MessagingCenter.Subscribe<Application, bool>(this, AppResources.Absences, MenuEntryAbsences);

            MessagingCenter.Subscribe<Application, bool>(this, AppResources.Updates, MenuEntryUpdates);

            // Contact and profile-image updates come from DataUiManager. They are handled off the
            // main thread and marshalled back in the handlers.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.ContactChanged, OnContactChanged);

            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.ProfileImageChanged, OnProfileImageChanged);

            #endregion
        }

        #endregion

        #region MainPage_SizeChanged

        /// <summary>
        /// Sets drawer header and footer heights, list item size, icon margin, iOS toolbar geometry
        /// and popup size from the main page height, the platform, the orientation and the device
        /// size category. Example on Android with height 700 and sizeIndex 6: the base values are
        /// header 120 and footer 160; the 5–6 branch then gives itemHeight 42+10=52, iconMargin
        /// 5·2¹=10 and header 140.
        /// </summary>
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            int headerHeight;
            int footerHeight;

            // The thresholds use Application.Current.MainPage.Height: above 800 gives header 130
            // and footer 180, below 420 gives header 120 and footer 120, anything else gives
            // header 120 and footer 160.
            if (Application.Current.MainPage.Height > 800)
            {
                headerHeight = 130;
                drawerHeaderMarginTop = 40;
                footerHeight = 180;
            }
            else if (Application.Current.MainPage.Height < 420)
            {
                headerHeight = 120;
                drawerHeaderMarginTop = 40;
                footerHeight = 120;
            }
            else
            {
                headerHeight = 120;
                footerHeight = 160;
            }

            int sizeIndex = DependencyService.Get<IDeviceSettings>().SizeCategory();
            if (Device.RuntimePlatform == Device.Android)
            {
                if (sizeIndex > 4 && sizeIndex < 7)
                {
                    // Size categories 5 and 6 only. For 5: itemHeight 42 and iconMargin 5·2⁰=5;
                    // for 6: itemHeight 52 and iconMargin 10.
                    itemHeight = 42 + (sizeIndex - 5) * 10;
                    iconMargin = (int)(5 * Math.Pow(2,(sizeIndex - 5)));
                    headerHeight = 140; //Must be big enough for both portrait photo and landscape layout
                }
                if(sizeIndex > 6)
                {
                    // Categories 7 and above use an offset of 4 for height but 6 for the margin.
                    // For 7: itemHeight 42+30=72 and iconMargin 5·2¹=10; for 8: itemHeight 82 and
                    // iconMargin 20.
                    itemHeight = 42 + (sizeIndex - 4) * 10;
                    iconMargin = (int)(5 * Math.Pow(2, (sizeIndex - 6)));
                    headerHeight = 180; //Must be big enough for both portrait photo and landscape layout
                }
            }
            else
            {
                // Portrait on iOS (and other non-Android platforms) gets larger header and footer
                // heights only from size category 7 upward.
                if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                {
                    // With bool operands, & evaluates both sides and gives the same result as &&.
                    // Categories 8 and 9 get header 160, and categories 7–9 get footer 200 on the
                    // next check.
                    if (sizeIndex > 7 & sizeIndex < 10)
                    {
                        headerHeight = 160; //Must be big enough for both portrait photo and landscape layout
                    }
                    if (sizeIndex > 6 & sizeIndex < 10)
                    {
                        footerHeight = 200;
                    }
                    if (sizeIndex > 9)
                    {
                        // From category 10 the header grows by 10 and the footer by 20 per step.
                        // For 11: header 190, footer 250.
                        headerHeight = 180 + (sizeIndex - 10) * 10; //Must be big enough for both portrait photo and landscape layout
                        footerHeight = 230 + (sizeIndex - 10) * 20;
                    }
                }
                else
                {
                    // In landscape, tablets get footer 250 and keep the header; phones get footer
                    // 130 and a header 20 lower, for example 120 becomes 100.
                    footerHeight = Device.Idiom == TargetIdiom.Tablet ? 250 : 130;
                    headerHeight = Device.Idiom == TargetIdiom.Tablet ? headerHeight : headerHeight - 20;
                }

                // On these platforms, categories 8–9 use 40-high rows and 10 and above use 50+5
                // per step (12 gives 60). Other categories leave itemHeight as it was.
                if (sizeIndex > 7 & sizeIndex < 10)
                {
                    itemHeight = 40;
                }
                if (sizeIndex > 9)
                {
                    itemHeight = 50 + (sizeIndex - 10) * 5;
                }
            }

            // Skips the update when the lists have not been built yet.
            if (menuListView != null)
            {
                menuListView.ItemSize = itemHeight;
                additionalMenuListView.ItemSize = itemHeight;
            }

            // The icon fields are only set once the item templates have created a cell.
            if (iconMenuEntry != null)
            {
                iconMenuEntry.Margin = new Thickness(0, iconMargin, 0, 0);
                iconAdditionalMenuEntry.Margin = new Thickness(0, iconMargin, 0, 0);
            }
            

            // Header and footer heights are applied on every size change, so rotating the device
            // recomputes them.
            navigationDrawer.DrawerHeaderHeight = headerHeight;
            navigationDrawer.DrawerFooterHeight = footerHeight;

            // The rest of the toolbar layout here is iOS-only: list padding, toolbar row height
            // and button and title margins.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                {
                    menuListView.Padding = new Thickness(0, 0, 0, 0);
                    additionalMenuListView.Padding = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    // In landscape on non-tablet devices, when IDeviceSettings.Frameless() returns
                    // true, both lists get a 20 left padding. Portrait always resets the padding
                    // to zero.
                    if (DependencyService.Get<IDeviceSettings>().Frameless())
                    {
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            menuListView.Padding = new Thickness(20,0,0,0);
                            additionalMenuListView.Padding = new Thickness(20, 0, 0, 0);
                        }
                    }
                }
               
                // The three factors scale the toolbar row height (TitleY), the top margins of the
                // menu and QR buttons (Upper) and the title's bottom margin (Lower). They stay 1.0
                // unless a size branch below changes them.
                double iPhoneXTitleYUpperBoundaryPortraitFactor = 1.0;
                double iPhoneXUpperBoundaryLandscapeFactor = 1.0;
                double iPhoneXLowerBoundaryLandscapeFactor = 1.0;

                //iPhone in landscape
                if (Device.Idiom == TargetIdiom.Phone && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (sizeIndex < 4)
                    {
                        iPhoneXUpperBoundaryLandscapeFactor = 0.23;
                        iPhoneXLowerBoundaryLandscapeFactor = 0.5;
                        iPhoneXTitleYUpperBoundaryPortraitFactor = 0.5;
                    }
                    else if (sizeIndex < 6)
                    {
                        iPhoneXUpperBoundaryLandscapeFactor = 0.23;
                        iPhoneXLowerBoundaryLandscapeFactor = 0.375;
                        iPhoneXTitleYUpperBoundaryPortraitFactor = 0.5;
                    }
                    else if (sizeIndex < 9)
                    {
                        iPhoneXUpperBoundaryLandscapeFactor = 0.37;
                        iPhoneXLowerBoundaryLandscapeFactor = 0.375;
                        iPhoneXTitleYUpperBoundaryPortraitFactor = 0.61;
                    }
                    else if (sizeIndex < 10)
                    {
                        iPhoneXUpperBoundaryLandscapeFactor = 0.37;
                        iPhoneXLowerBoundaryLandscapeFactor = 0.375;
                        iPhoneXTitleYUpperBoundaryPortraitFactor = 0.68;
                    }
                    else if (sizeIndex < 11)
                    {
                        iPhoneXUpperBoundaryLandscapeFactor = 0.37;
                        iPhoneXLowerBoundaryLandscapeFactor = 0.375;
                        iPhoneXTitleYUpperBoundaryPortraitFactor = 0.75;
                    }
                    else if (sizeIndex < 12)
                    {
                        iPhoneXUpperBoundaryLandscapeFactor = 0.37;
                        iPhoneXLowerBoundaryLandscapeFactor = 0.375;
                        iPhoneXTitleYUpperBoundaryPortraitFactor = 0.88;
                    }
                    else if (sizeIndex >= 12)
                    {
                        iPhoneXUpperBoundaryLandscapeFactor = 0.37;
                        iPhoneXLowerBoundaryLandscapeFactor = 0.375;
                        iPhoneXTitleYUpperBoundaryPortraitFactor = 0.94;
                    }
                }
                else
                {
                    // Portrait, and tablet landscape: only categories 4 and up change the factors.
                    // Lower shrinks from 0.875 to 0.125, and from category 8 TitleY rises above 1
                    // (1.11 up to 1.33).
                    if (sizeIndex >= 4)
                    {
                        if (sizeIndex < 6)
                        {
                            iPhoneXLowerBoundaryLandscapeFactor = 0.875;
                        }
                        else if (sizeIndex < 8)
                        {
                            iPhoneXLowerBoundaryLandscapeFactor = 0.75;
                        }
                        else if (sizeIndex < 9)
                        {
                            iPhoneXLowerBoundaryLandscapeFactor = 0.75;
                            iPhoneXTitleYUpperBoundaryPortraitFactor = 1.11;
                        }
                        else if (sizeIndex < 10)
                        {
                            iPhoneXLowerBoundaryLandscapeFactor = 0.625;
                            iPhoneXTitleYUpperBoundaryPortraitFactor = 1.11;
                        }
                        else if (sizeIndex < 11)
                        {
                            iPhoneXLowerBoundaryLandscapeFactor = 0.3125;
                            iPhoneXTitleYUpperBoundaryPortraitFactor = 1.11;
                        }
                        else if (sizeIndex < 12)
                        {
                            iPhoneXLowerBoundaryLandscapeFactor = 0.3125;
                            iPhoneXTitleYUpperBoundaryPortraitFactor = 1.22;
                        }
                        else if (sizeIndex >= 12)
                        {
                            iPhoneXLowerBoundaryLandscapeFactor = 0.125;
                            iPhoneXTitleYUpperBoundaryPortraitFactor = 1.33;
                        }
                    }
                }

                // Landscape example for a phone in category 5: row height 90·0.5=45, button top
                // margins 35·0.23≈8.05, title bottom margin 16·0.375=6.
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    layout.HeightRequest = 90 * iPhoneXTitleYUpperBoundaryPortraitFactor;
                    title.VerticalOptions = LayoutOptions.End;
                    menuButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                    menuButton.Margin = new Thickness(-3, 35 * iPhoneXUpperBoundaryLandscapeFactor, 0, 0);
                    buttonQRCode.Margin = new Thickness(0, 35 * iPhoneXUpperBoundaryLandscapeFactor, 0, 0);
                    title.Margin = new Thickness(-50, 0, 0, 16 * iPhoneXLowerBoundaryLandscapeFactor);
                }
                else if (Application.Current.MainPage.Height <= 670)
                {
                    layout.HeightRequest = 65 * iPhoneXTitleYUpperBoundaryPortraitFactor;
                    menuButton.Margin = new Thickness(-5, 17 * iPhoneXUpperBoundaryLandscapeFactor, 0, 0);
                    buttonQRCode.Margin = new Thickness(0, 17 * iPhoneXUpperBoundaryLandscapeFactor, 0, 0);
                    title.Margin = new Thickness(-46, 0, 0, 16 * iPhoneXLowerBoundaryLandscapeFactor);
                    menuButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                    title.VerticalOptions = LayoutOptions.End;
                }
                else if (Application.Current.MainPage.Height > 800)
                {
                    layout.HeightRequest = 90 * iPhoneXTitleYUpperBoundaryPortraitFactor;
                    title.VerticalOptions = LayoutOptions.End;
                    menuButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                    menuButton.Margin = new Thickness(-3, 35 * iPhoneXUpperBoundaryLandscapeFactor, 0, 0);
                    buttonQRCode.Margin = new Thickness(0, 35 * iPhoneXUpperBoundaryLandscapeFactor, 0, 0);
                    title.Margin = new Thickness(-46, 0, 0, 16 * iPhoneXLowerBoundaryLandscapeFactor);
                }
                else
                {
                    layout.HeightRequest = 65 * iPhoneXTitleYUpperBoundaryPortraitFactor;
                    menuButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                    menuButton.Margin = new Thickness(0, 17 * iPhoneXUpperBoundaryLandscapeFactor, 0, 0);
                    buttonQRCode.Margin = new Thickness(-5, 17 * iPhoneXUpperBoundaryLandscapeFactor, 0, 0);
                    title.Margin = new Thickness(-46, 0, 0, 16 * iPhoneXLowerBoundaryLandscapeFactor);
                    title.VerticalOptions = LayoutOptions.End;
                }

                // This must run after the margins above are assigned, because it reads the current
                // margin. In landscape on non-tablet frameless devices it adds 30 to the menu
                // button's left margin, for example −3 becomes 27.
                if (DependencyService.Get<IDeviceSettings>().Frameless())
                {
                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                        {
                            var thickness = menuButton.Margin;
                            menuButton.Margin = new Thickness(thickness.Left + 30, thickness.Top, thickness.Right, thickness.Bottom);
                        }
                    }
                }
            }

            //PopupLayout correct height and width
            if (popupLayout != null)
            {
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.HeightRequest = 300;
                        popupLayout.PopupView.WidthRequest = 600;
                    }
                    else
                    {
                        popupLayout.PopupView.HeightRequest = 450;
                        popupLayout.PopupView.WidthRequest = Application.Current.MainPage.Width - 20;
                    }
                }
            }
        }

        #endregion

        #region Data Changed

        /// <summary>
        /// Acts only when args.IsComplete. It reads the contact from DataUiManager.Instance, not
        /// from args, and updates the header labels and, outside ECS mode, the avatar on the main
        /// thread. Any exception is reported to App Center Crashes.
        /// </summary>
        private void OnContactChanged(object sender, DataReceivedEventArgs args)
        {
            try
            {
                if (args.IsComplete)
                {
                    _contact = DataUiManager.Instance.Contact;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The contact is read from the manager again when the queued lambda runs;
                        // the labels fall back to "no name" and empty mail when it is null.
                        if (DataUiManager.Instance.Contact != null)
                        {
                            labelName.Text = _contact.Displayname;

                            labelMail.Text = _contact.Mail;

                            // Outside ECS mode the avatar comes from the contact image loaded just
                            // here. In ECS mode it is left to OnProfileImageChanged.
                            if (!Settings.UseECS)
                            {
                                DataUiManager.Instance.LoadContactImage(true);

                                // A null array or one of length 0 or 1 counts as "no image" and
                                // shows GroupView content instead.
                                if (DataUiManager.Instance.Image != null && DataUiManager.Instance.Image.Length != 1 && DataUiManager.Instance.Image.Length != 0)
                                {
                                    // The stream factory wraps DataUiManager.Instance.Image, so
                                    // the bytes are read when the avatar loads the source.
                                    image.ImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(DataUiManager.Instance.Image));
                                    image.BorderWidth = 0;
                                    image.ContentType = ContentType.CustomImage;
                                }
                                else
                                {
                                    image.ImageSource = null;
                                    image.ContentType = ContentType.GroupView;
                                }
                            }

                            // Any path that leaves the source null, including ECS mode before a
                            // profile image arrives, falls back to GroupView content.
                            if (image.ImageSource == null)
                            {
                                image.ContentType = ContentType.GroupView;
                            }
                        }
                        else
                        {
                            this.labelName.Text = AppResources.settings_no_name;
                            this.labelMail.Text = string.Empty;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Only used in ECS mode; outside it the avatar is handled in OnContactChanged. The length
        /// check is made on args.Data, but the image stream is built from
        /// DataUiManager.Instance.ProfileImage.
        /// </summary>
        private void OnProfileImageChanged(object sender, DataReceivedEventArgs args)
        {
            if (Settings.UseECS)
            {
                try
                {
                    if (args.IsComplete)
                    {
                        var data = (byte[])args.Data;

                        // Data of length 0 or 1, or null, clears the avatar back to GroupView
                        // content.
                        if (data != null && data.Length > 1)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                image.ImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(DataUiManager.Instance.ProfileImage));
                                image.BorderWidth = 0;
                                image.ContentType = ContentType.CustomImage;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                image.ImageSource = null;
                                image.ContentType = ContentType.GroupView;
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Crashes.Crashes.TrackError(ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Handler for the QRCode message. A false payload is ignored; true starts the
        /// parameterless QRCodeScan.
        /// </summary>
        private async void QRCodeScan(Application args, bool scan)
        {
            try
            {
                if (scan)
                {
                    QRCodeScan();
                }
            }
            catch (Exception ex)
            {
                Crashes.Crashes.TrackError(ex);
            }
        }
        
        /// <summary>
        /// Handler for the Logout message. A false payload is ignored; true runs the confirmation
        /// flow in the parameterless Logout.
        /// </summary>
        private async void Logout(Application args, bool logout)
        {
            try
            {
                if (logout)
                {
                    Logout();
                }
            }
            catch (Exception ex)
            {
                Crashes.Crashes.TrackError(ex);
            }
        }

        #region Push

        /// <summary>
        /// Opens a view based on the push type stored in settings, which defaults to "-1" when none
        /// is stored. "message" opens messages and "appointment" opens updates; both overwrite the
        /// value with "-2", which matches none of the cases, so a later page does nothing. "test"
        /// opens the dashboard and leaves the value as it is.
        /// </summary>
        private void CheckPushStart()
        {
            string push_type = CrossSettings.Current.GetValueOrDefault(Register.PUSH_MESSAGE_TYPE, "-1");
            if ((push_type != null) && (push_type != "-1"))
            {
                if (push_type.Equals("message"))
                {
                    CrossSettings.Current.AddOrUpdateValue(Register.PUSH_MESSAGE_TYPE, "-2");

                    try
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.MessageView), AppResources.Messages);
                    }
                    catch (Exception ex)
                    {
                        Crashes.Crashes.TrackError(ex);
                    }
                }
                else if (push_type.Equals("appointment"))
                {
                    CrossSettings.Current.AddOrUpdateValue(Register.PUSH_MESSAGE_TYPE, "-2");

                    try
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.UpdateView), AppResources.Updates);
                    }
                    catch (Exception ex)
                    {
                        Crashes.Crashes.TrackError(ex);
                    }

                }
                else if (push_type.Equals("test"))
                {
                    try
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.DashboardView), AppResources.Dashboard);
                    }
                    catch (Exception ex)
                    {
                        Crashes.Crashes.TrackError(ex);
                    }
                }
            }
        }
    
        #region QR-Code

        /// <summary>
        /// Checks camera permission and asks for camera and storage permission only if it is not
        /// already granted; only the camera result decides. When granted, it builds a new popup and
        /// shows it. Otherwise it shows an alert and enables the QR button again.
        /// </summary>
        public async void QRCodeScan()
        {
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

            if (cameraStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                cameraStatus = results[Permission.Camera];
            }

            if (cameraStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                // A new popup, and with it a new scanner view, is built on every scan, replacing
                // the previous popupLayout.
                CreatePopupLayout();

                // Reset before showing, so the first frame decoded by the new scanner is handled.
                isScanning = true;
                this.popupLayout.Show(false);
            }
            else
            {
                // The first button (Ok) returns true and does nothing; the second button, labelled
                // with the settings text, opens the app's settings page.
                if (await DisplayAlert(AppResources.NoCameraHeader,
                                AppResources.NoCameraContent,
                                AppResources.Ok,
                                AppResources.settings))
                { 
                }
                else
                {
                    CrossPermissions.Current.OpenAppSettings();
                }
                buttonQRCode.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds the scan popup. The header holds a title and a close button; the content holds an
        /// intro text, the scanner and, on Android only, a troubleshooting link. Header height
        /// grows by 10 per size category above 3: category 5 gives 45+20=65, and category 2 or
        /// lower stays 45.
        /// </summary>
        private void CreatePopupLayout()
        {
            DataTemplate headerTemplate = new DataTemplate(() =>
            {
                var headerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star},
                        new ColumnDefinition { Width = 25 }
                    },
                    Padding = new Thickness(10, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0)
                };

                headerGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var header = new Label()
                {
                    StyleId = "popupLayout_header",
                    AutomationId = "popupLayout_header",
                    Text = AppResources.QRCodeScan,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 9, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                header.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                var closeButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 25,
                    Margin = new Thickness(0, 15, 5, 0),
                    VerticalOptions = LayoutOptions.Center
                };

                closeButton.SetOnAppTheme<FileImageSource>(Button.ImageSourceProperty, App.AppConfiguration.AppStyle.Icons.Close_Black.Name, App.AppConfiguration.AppStyle.Icons.Close_Black.Name);

                // The popup's built-in close button is turned off, so this button is the user's
                // way out. It enables the QR button again because ButtonQRCodeScanClicked disabled
                // it.
                closeButton.Clicked += (object sender, EventArgs args) =>
                {
                    popupLayout.Dismiss();

                    buttonQRCode.IsEnabled = true;
                };

                headerGrid.Children.Add(header, 0, 0);
                headerGrid.Children.Add(closeButton, 1, 0);

                return headerGrid;
            });

            DataTemplate contentTemplate = new DataTemplate(() =>
            {
                // Three rows: the intro text (Auto), the scanner filling the rest (Star), and the
                // Android-only link (Auto).
                var layout = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto},
                    },
                };

                layout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                Label headerIntro = new Label()
                {
                    StyleId = "popupLayout_intro",
                    AutomationId = "popupLayout_intro",
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = AppResources.QRCodeScanIntro,
                    Margin = new Thickness(10, 0, 0, 10)
                };

                headerIntro.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                headerIntro.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // The width matches the popup's default width (page width minus 20). Scanning and
                // analysing start as soon as the view exists.
                scanner = new ZXingScannerView
                {
                    IsScanning = true,
                    IsVisible = true,
                    IsEnabled = true,
                    WidthRequest = Application.Current.MainPage.Width - 20,
                    HeightRequest = 400,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    IsAnalyzing = true
                };

                // The scanner can report many results while it keeps analysing; the handler uses
                // isScanning to act on the first one only.
                scanner.OnScanResult += Scanner_OnScanResult;

                layout.Children.Add(headerIntro, 0, 0);
                layout.Children.Add(scanner, 0, 1);
              
                // On Android, tapping the underlined footer shows a hint. Choosing the second
                // button opens settings through IDeviceSettings.OpenSettings.
                if(Device.RuntimePlatform == Device.Android)
                {
                    //Footer with troubleshooting functionallity for Android
                    Label headerOutro = new Label()
                    {
                        StyleId = "popupLayout_outro",
                        AutomationId = "popupLayout_outro",
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        MaxLines = 2,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = AppResources.QRCodeScanDisplayProblems,
                        TextDecorations = TextDecorations.Underline,
                        Margin = new Thickness(10, 0, 0, 10)
                    };

                    headerOutro.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Link), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Link));
                    headerOutro.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                                
                    layout.Children.Add(headerOutro, 0, 2);

                    var footerTap = new TapGestureRecognizer
                    {
                    };

                    footerTap.Tapped += async (object s, EventArgs e) => 
                    {
                        if (await DisplayAlert(AppResources.Hint,
                                        AppResources.QRCodeScanDisplayProblemsHint,
                                        AppResources.Ok,
                                        AppResources.GooglePlayServices))
                        {
                        }
                        else
                        {
                            DependencyService.Get<IDeviceSettings>().OpenSettings();
                        }
                    };

                    headerOutro.GestureRecognizers.Add(footerTap);
                }
                
                return layout;
            });

            // Drives the header height formula below.
            int sizeIndex = DependencyService.Get<IDeviceSettings>().SizeCategory();

            // The popup has no footer and no built-in close button, uses a 0.7 overlay opacity and
            // no animation. It starts open and StaysOpen, so it is closed only by the custom close
            // button or a scan result.
            this.popupLayout = new SfPopupLayout
            {
                StyleId = "popupLayout",
                AutomationId = "popupLayout",
                PopupView =
                {
                    ShowFooter=false,
                    ShowHeader = true,
                    ShowCloseButton = false,
                    IsFullScreen = false,
                    PopupStyle =
                    {
                        OverlayOpacity=0.7
                    },
                    AnimationMode = AnimationMode.None,
                    ContentTemplate = contentTemplate,
                    HeaderTemplate = headerTemplate,
                    HeaderHeight = (45 + Math.Max(sizeIndex - 3, 0) * 10),
                    HeightRequest = 450,
                    WidthRequest =Application.Current.MainPage.Width - 20
                },
                Padding = new Thickness(0,0,0,0),
                    IsOpen = true,
                    StaysOpen = true
            };

            // Tablets use a fixed 400 width; MainPage_SizeChanged does not resize the popup on
            // tablets.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayout.PopupView.WidthRequest = 400;
            }

            this.popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            this.popupLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
        }

        /// <summary>
        /// Closes the popup, shows an indeterminate progress dialog, and parses the scanned text as
        /// a QRCodeEvent. It then asks the user to confirm the named event and sends the event id
        /// to ConfirmParticipation. Every ending hides the dialog and enables the QR button:
        /// invalid JSON, user abort, a thrown call, or any of the four response alerts.
        /// </summary>
        private void Scanner_OnScanResult(ZXing.Result result)
        {
            if (isScanning)
            {
                // Only the first decoded frame is handled; the next opening of the scanner sets the
                // flag again.
                isScanning = false;
                // UI changes in this handler are queued on the main thread through
                // BeginInvokeOnMainThread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.popupLayout.Dismiss();
                });

                // SetAutoShow(false) means the dialog appears only on the explicit Show call
                // below; the branches below hide it again.
                var waitingDialogConfig = new ProgressDialogConfig()
                         .SetTitle(AppResources.NoticeWaiting)
                         .SetIsDeterministic(false)
                         .SetAutoShow(false)
                         .SetMaskType(MaskType.Gradient);

                IProgressDialog waitingDialog = UserDialogs.Instance.Progress(waitingDialogConfig);
                waitingDialog.Show();

                QRCodeEvent QRCodeInformation = new QRCodeEvent();
                bool isJsonComplient = true;

                // Any exception from JsonConvert marks the scan as invalid. The user sees the
                // "invalid code" hint and no confirmation prompt.
                try
                {
                    QRCodeInformation = JsonConvert.DeserializeObject<QRCodeEvent>(result.Text);
                }
                catch
                {
                    waitingDialog.Hide();
                    isJsonComplient = false;

                    try
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(AppResources.Hint,
                                        AppResources.QRCodeInvalid,
                                        AppResources.Ok);

                            buttonQRCode.IsEnabled = true;
                        });
                    }
                    catch (Exception ex)
                    {
                        Crashes.Crashes.TrackError(ex);
                    }
                }

                // Only a payload that parsed reaches the confirmation prompt.
                if (isJsonComplient)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Yes sends the confirmation; Abort hides the progress dialog and enables
                        // the button without calling the server.
                        if (await DisplayAlert(AppResources.Hint,
                                        String.Format(AppResources.QRCodeScanConfirm, QRCodeInformation.eventName),
                                        AppResources.Yes,
                                        AppResources.Abort))
                        {
                            try
                            {
                                var response = await DataUiManager.Instance.ConfirmParticipation(QRCodeInformation.eventId);

                                waitingDialog.Hide();

                                try
                                {
                                    // Success needs Result 0 and empty text. Result 0 with some
                                    // text falls through to the text comparisons below.
                                    if (response?.Result == 0)
                                    {
                                        if (String.IsNullOrEmpty(response?.Text))
                                        {
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await DisplayAlert(AppResources.Hint,
                                                       String.Format(AppResources.QRCodeScanConfirmed, QRCodeInformation.eventName),
                                                       AppResources.Ok);

                                                buttonQRCode.IsEnabled = true;
                                            });

                                            return;
                                        }
                                    }

                                    // The response text is compared with two localized resource
                                    // strings for "already confirmed"; only an exact match counts.
                                    if (string.Equals(response?.Text, AppResources.QRCodeScanAlreadyConfirmedGLen)
                                        || string.Equals(response?.Text, AppResources.QRCodeScanAlreadyConfirmedGLde))
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await DisplayAlert(AppResources.Hint,
                                                      String.Format(AppResources.QRCodeScanAlreadyConfirmed, QRCodeInformation.eventName),
                                                      AppResources.Ok);

                                            buttonQRCode.IsEnabled = true;
                                        });

                                        return;
                                    }

                                    // The same exact matching, for the "declined" texts.
                                    if (string.Equals(response?.Text, AppResources.QRCodeScanDeclinedGLen)
                                        || string.Equals(response?.Text, AppResources.QRCodeScanDeclinedGLde))
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await DisplayAlert(AppResources.Hint,
                                                        String.Format(AppResources.QRCodeScanDeclined, QRCodeInformation.eventName),
                                                        AppResources.Ok);

                                            buttonQRCode.IsEnabled = true;
                                        });

                                        return;
                                    }

                                    // Any response not matched above, including a non-zero Result
                                    // with unrecognised or no text, or no response at all, is
                                    // reported as not confirmed.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await DisplayAlert(AppResources.Hint,
                                                    String.Format(AppResources.QRCodeScanNotConfirmed, QRCodeInformation.eventName),
                                                    AppResources.Ok);

                                        buttonQRCode.IsEnabled = true;
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Crashes.Crashes.TrackError(ex);
                                }
                            }
                            catch (Exception ex)
                            {
                                // If ConfirmParticipation throws, the dialog is hidden, the error
                                // is reported, and the user is told participation was not
                                // confirmed.
                                waitingDialog.Hide();
                                Crashes.Crashes.TrackError(ex);
                                await DisplayAlert(AppResources.Hint,
                                            String.Format(AppResources.QRCodeScanNotConfirmed, QRCodeInformation.eventName),
                                            AppResources.Ok);
                                buttonQRCode.IsEnabled = true;
                            }
                        }
                        else
                        {
                            waitingDialog.Hide();

                            buttonQRCode.IsEnabled = true;
                        }
                    });
                }  
            }
        }

        #endregion

        #region Logout

        /// <summary>
        /// After the user confirms, it clears the data cache and, in ECS mode, deregisters push
        /// with the stored token. It then logs out through the auth manager, runs IsFirstExecution,
        /// clears UI data, secure storage and RememberMe, removes every subscription made in the
        /// constructor and switches to the login page. Cancelling leaves everything as it was.
        /// </summary>
        async public void Logout()
        {
            try
            {
                if (await DisplayAlert(AppResources.LogoutHeader,
                                    AppResources.InfoLogout,
                                    AppResources.Ok,
                                    AppResources.Abort))
                {
                    DataManagerComp dataManager = DataManagerComp.Instance;
                    DataUiManager uiManager = DataUiManager.Instance;

                    dataManager.ClearCache();

                    if (Settings.UseECS)
                    {
                        // Akavache's GetObject fails when the key is missing; Catch turns any
                        // failure into an empty token so deregistration still runs.
                        string Token = await Akavache.BlobCache.UserAccount
                                                      .GetObject<string>("education_push_token")
                                                      .Catch(Observable.Return(string.Empty));

                        // After ConfigureAwait(false) the rest of the method may continue on a
                        // thread-pool thread, which is why the page switch below is marshalled to
                        // the main thread.
                        await uiManager.SendPushDeregistration(Token)
                                       .ConfigureAwait(false);
                    }

                    await dataManager.EsAuthManager.LogoutAsync()
                                           .ConfigureAwait(false);

                    await dataManager.IsFirstExecution()
                                     .ConfigureAwait(false);

                    uiManager.ClearData();

                    Xamarin.Essentials.SecureStorage.RemoveAll();

                    Settings.RememberMe = false;

                    // Unsubscribing stops this page instance from handling further messages after
                    // logout; a newly built MainPage subscribes again in its constructor.
                    MessagingCenter.Unsubscribe<Application, bool>(this, AppResources.Logout);
                    MessagingCenter.Unsubscribe<Application, bool>(this, AppResources.QRCode);
                    MessagingCenter.Unsubscribe<Application, bool>(this, AppResources.Messages);
                    MessagingCenter.Unsubscribe<Application, bool>(this, AppResources.Calendar);
                    MessagingCenter.Unsubscribe<Application, bool>(this, AppResources.Absences);
                    MessagingCenter.Unsubscribe<Application, bool>(this, AppResources.Updates);

                    // Unregister Interface Events
                    MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.ContactChanged);
                    MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.ProfileImageChanged);


                    // The login page switch is queued on the main thread because the awaits above
                    // may have left it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((App)Application.Current).SwitchToLoginPage();
                    });

                    dataManager = null;
                    uiManager = null;
                }
            }
            catch (Exception ex)
            {
                Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Starts a background reload of profile data and options (ECS mode) or the contact image,
        /// and then the contact. The header is updated only when OnContactChanged or
        /// OnProfileImageChanged receives the results. RefreshCurrentView runs at once without
        /// waiting for that task, and exceptions inside the task are not seen by this catch.
        /// </summary>
        public void RefreshPage()
        {
            try
            {
                Task.Run(async () =>
                {
                    if (Settings.UseECS)
                    {
                        await DataUiManager.Instance.LoadProfileImage(true);
                        await DataUiManager.Instance.LoadConfirmParticipationOptionAsync(true);
                        await DataUiManager.Instance.LoadCreateAbsencesOptionAsync(true);
                        await DataUiManager.Instance.LoadShowUserCodeOptionAsync(true);
                    }
                    else
                    {
                        DataUiManager.Instance.LoadContactImage(true);
                    }

                    DataUiManager.Instance.LoadContact(true);
                });

                customTabbedView?.RefreshCurrentView();
            }
            catch (Exception ex)
            {
                Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion
        
        /// <summary>
        /// Reloads the same data as RefreshPage every time the page appears. In ECS mode it also
        /// loads the push behaviour after the contact load has been called.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Task.Run(async () =>
            {
                if (Settings.UseECS)
                {
                    await DataUiManager.Instance.LoadProfileImage(true);
                    await DataUiManager.Instance.LoadConfirmParticipationOptionAsync(true);
                    await DataUiManager.Instance.LoadCreateAbsencesOptionAsync(true);
                    await DataUiManager.Instance.LoadShowUserCodeOptionAsync(true);
                }
                else
                {
                    DataUiManager.Instance.LoadContactImage(true);
                }

                DataUiManager.Instance.LoadContact(true);

                if (Settings.UseECS)
                {
                    await DataUiManager.Instance.LoadPushBehaviorAsync(false);
                }
            });
        }

        #endregion

        #region Back - Button

        /// <summary>
        /// Sets back-button visibility and an empty back-button title for the navigation page
        /// hosting this page.
        /// </summary>
        public void EnableBackButton(bool enabled)
        {
            NavigationPage.SetHasBackButton(this, enabled);
            NavigationPage.SetBackButtonTitle(this, "");
        }

        /// <summary>
        /// Always returns true, so the platform never pops this page on its own; the tabbed view
        /// decides what back does.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                customTabbedView?.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                Crashes.Crashes.TrackError(ex);
            }

            return true;
        }

        #endregion

        #region MenuEntryMessages / MenuEntryCalendar / MenuEntryAbsences

        /// <summary>
        /// The bool payload is ignored; these handlers only move the menu highlight to the named
        /// entry.
        /// </summary>
        private void MenuEntryMessages(Application args, bool show)
        {
            ChangeMenuEntry(AppResources.Messages);
        }

        private void MenuEntryCalendar(Application args, bool show)
        {
            ChangeMenuEntry(AppResources.Calendar);
        }

        private void MenuEntryAbsences(Application args, bool show)
        {
            ChangeMenuEntry(AppResources.Absences);
        }

        private void MenuEntryUpdates(Application args, bool show)
        {
            ChangeMenuEntry(AppResources.Updates);
        }

        #endregion

        #region Events

        #region Menu-Events ...

        /// <summary>
        /// Moves the highlight to the entry whose text equals entryName. That row gets the primary
        /// colour and an "_orange" icon; every other row gets the normal text colour and its suffix
        /// removed. Logout and Info are ignored so the current highlight stays. In the footer only
        /// More can be highlighted, so for example "Messages" highlights that main row and resets
        /// every footer row.
        /// </summary>
        public void ChangeMenuEntry(string entryName)
        {
            if (!string.Equals(entryName, AppResources.Logout)
                && !string.Equals(entryName, AppResources.Info))
            {
                foreach (menuEntries row1 in menuListView.DataSource.DisplayItems)
                {
                    if (string.Equals(entryName, row1.EntryName))
                    {
                        row1.EntryColor = App.OSAppTheme != OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor);
                        // The EndsWith check keeps a second selection of the same entry from
                        // appending the suffix twice.
                        if (!row1.EntryIconName.EndsWith("_orange"))
                        {
                            row1.EntryIconName = row1.EntryIconName + "_orange";
                        }
                    }
                    else
                    {
                        row1.EntryColor = App.OSAppTheme != OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary) : Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary);
                        if (row1.EntryIconName.EndsWith("_orange"))
                        {
                            // Replace removes every occurrence of the suffix, bringing the icon
                            // back to its base name.
                            row1.EntryIconName = row1.EntryIconName.Replace("_orange", "");
                        }
                    }
                }

                foreach (AdditionalmenuEntries row2 in additionalMenuListView.DataSource.DisplayItems)
                {
                    // Requires the entry to be More itself, so Info or Logout can never be
                    // highlighted here even if passed in.
                    if (string.Equals(entryName, row2.AdditionalEntryName) && string.Equals(row2.AdditionalEntryName, AppResources.More))
                    {
                        row2.AdditionalEntryColor = App.OSAppTheme != OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor);
                        if (!row2.AdditionalEntryIconName.EndsWith("_orange"))
                        {
                            row2.AdditionalEntryIconName = row2.AdditionalEntryIconName + "_orange";
                        }
                    }
                    else
                    {
                        row2.AdditionalEntryColor = App.OSAppTheme != OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary) : Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary);
                        if (row2.AdditionalEntryIconName.EndsWith("_orange"))
                        {
                            row2.AdditionalEntryIconName = row2.AdditionalEntryIconName.Replace("_orange", "");
                        }
                    }
                }
            }
        }

        #endregion

        #region HeaderTapped_Tapped

        /// <summary>
        /// Pushes the profile page with the contact currently held by DataUiManager, then toggles
        /// the drawer, which is open while its header is tapped.
        /// </summary>
        void HeaderTapped_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ProfileContentPage(DataUiManager.Instance.Contact));
            navigationDrawer.ToggleDrawer();
        }

        #endregion

        #region listView_ItemTapped

        /// <summary>
        /// A tapped item is either a menuEntries row from the main list or an AdditionalmenuEntries
        /// row from the footer; the failed cast leaves the other variable null. The highlight moves
        /// first, then the matching view opens, and the drawer is toggled after every tap. Calendar
        /// opens on today's date.
        /// </summary>
        void listView_ItemTapped(Object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                menuEntries selectedItem = e.ItemData as menuEntries;

                AdditionalmenuEntries selectedAdditionalItem = e.ItemData as AdditionalmenuEntries;

                if (selectedItem != null)
                {
                    ChangeMenuEntry(selectedItem.EntryName);

                    if (string.Equals(selectedItem.EntryName, AppResources.Dashboard))
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.DashboardView), AppResources.Dashboard);
                    }
                    else if (string.Equals(selectedItem.EntryName, AppResources.Messages))
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.MessageView), AppResources.Messages);
                    }
                    else if (string.Equals(selectedItem.EntryName, AppResources.Calendar))
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.CalendarView), AppResources.Calendar, DateTime.Today.Date);
                    }
                    else if (string.Equals(selectedItem.EntryName, AppResources.Absences))
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.AbsencesView), AppResources.Absences);
                    }
                    else if (string.Equals(selectedItem.EntryName, AppResources.Updates))
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.UpdateView), AppResources.Updates);
                    }
                }
                else
                { 
                    ChangeMenuEntry(selectedAdditionalItem.AdditionalEntryName);

                    if (string.Equals(selectedAdditionalItem.AdditionalEntryName, AppResources.More))
                    {
                        customTabbedView.SwitchContentView(typeof(Education.Views.SettingsView), AppResources.More);
                    }
                    else if (string.Equals(selectedAdditionalItem.AdditionalEntryName, AppResources.Info))
                    {
                        // Info opens a separate page instead of switching the tabbed view, which
                        // is also why ChangeMenuEntry does not highlight it.
                        Navigation.PushAsync(new AboutPage());
                    }
                    else if (string.Equals(selectedAdditionalItem.AdditionalEntryName, AppResources.Logout))
                    {
                        try
                        {
                            // Logout goes through MessagingCenter, so it runs the same
                            // confirmation flow as any other sender of the Logout message.
                            MessagingCenter.Send(Application.Current, AppResources.Logout, true);
                        }
                        catch (Exception ex)
                        {
                            Crashes.Crashes.TrackError(ex);
                        }
                    }
                }

                navigationDrawer.ToggleDrawer();
            }
            catch (Exception ex)
            {
                Crashes.Crashes.TrackError(ex);
            }
        }
        
        #endregion

        #region menuButton_Clicked ...

        /// <summary>
        /// Opens or closes the drawer from the toolbar.
        /// </summary>
        void menuButton_Clicked(object sender, EventArgs e)
        {
            navigationDrawer.ToggleDrawer();
        }
	
        /// <summary>
        /// Disables the button so repeated taps cannot start a second scan, then sends the QRCode
        /// message that is handled by the QRCodeScan(Application, bool) handler. If sending throws,
        /// the button is enabled again at once.
        /// </summary>
        private void ButtonQRCodeScanClicked()
        {
            buttonQRCode.IsEnabled = false;

            
            try
            {
                MessagingCenter.Send(Application.Current, AppResources.QRCode, true);
            }
            catch (Exception ex)
            {
                buttonQRCode.IsEnabled = true;
                Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion

        #endregion
    }
}
