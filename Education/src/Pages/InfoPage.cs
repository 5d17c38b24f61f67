/*
 * Builds a three-step intro screen: a page hosting a horizontal carousel whose slides are chosen
 * by a nested template selector. Each visual element takes its light and dark colours from
 * App.AppConfiguration via SetAppThemeColor, so colours follow the system theme. The carousel's
 * items are the integers 1 to 3, and the selector turns each number into one slide view. InfoOne
 * and InfoThree lay out an icon, a separator, a header and body text in a scrollable grid. Their
 * SizeChanged handlers shift those margins on tablets between landscape and portrait.
 */
using System;
using System.Collections.Generic;
using CarouselView.FormsPlugin.Abstractions;
using Education.Controls;
using Education.Interfaces;
using Education.Localization;
using Education.VOs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Education.Pages
{
    public class InfoPage : ContentPage
    {
        public View RealContent { get; set; }

        public InfoPage()
        {
            // StyleId and AutomationId carry the same string here and throughout, so UI tests can
            // find each element by either id.
            Title = AppResources.Intro;
            StyleId = "intro_page";
            AutomationId = "intro_page";

            // Row 0 is star-sized and takes all height left over. The 15-unit bottom padding is
            // larger than the 10 on the other sides.
            var grid = new Grid { StyleId = "intro_grid", AutomationId = "intro_grid", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10,10,10,15)};
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // SetAppThemeColor takes the light value first and the dark value second; the hex
            // strings come from configuration and are parsed by Color.FromHex.
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // The negative bottom padding lets the carousel reach 10 units below the holder's
            // edge, into the outer grid's 15-unit bottom padding.
            var realContentHolder = new Grid { Padding = new Thickness(0, 0, 0, -10) };
            realContentHolder.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // On iOS both settings are replaced: the later SetAppThemeColor call overrides the
            // Primary background with Main, and the padding becomes a positive 10 at the bottom.
            if (Device.RuntimePlatform == Device.iOS)
            {
                realContentHolder.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
                realContentHolder.Padding = new Thickness(0, 0, 0, 10);
            }

            realContentHolder.Children.Add(CreateRealContent());

            // Column 0, row 0 places the holder in the star row, so it fills the page.
            grid.Children.Add(realContentHolder, 0, 0);

            Content = grid;

            // The status bar colour is picked once, from the theme active when the page is
            // constructed; nothing in this class sets it again when the theme changes.
            if (App.OSAppTheme == OSAppTheme.Dark)
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor);
            }
            else
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor);
            }
        }

        /// <summary>
        /// Returns the carousel as a plain View. Its ItemsSource values are only keys for the
        /// template selector, not data shown on screen.
        /// </summary>
        private static View CreateRealContent()
        {
            var carousel = new CarouselViewControl
            {
                StyleId = "intro_carousel",
                AutomationId = "intro_carousel",
                ItemsSource = new List<int>
                {
                    1,
                    2,
                    3
                },
                ItemTemplate = new CarouselTemplateSelector(),
                Position = 0,
                InterPageSpacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = CarouselViewOrientation.Horizontal,
                ShowIndicators = true
            };

            // Three theme colours: the carousel background, the inactive indicator dots, and the
            // dot for the current slide, which uses the global primary colour.
            carousel.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            carousel.SetAppThemeColor(CarouselViewControl.IndicatorsTintColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Indicator), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Indicator));
            carousel.SetAppThemeColor(CarouselViewControl.CurrentPageIndicatorTintColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            return carousel;
        }

        /// <summary>
        /// Maps each carousel item to a slide view type.
        /// </summary>
        private class CarouselTemplateSelector : DataTemplateSelector
        {
            private readonly DataTemplate _templateOne;
            private readonly DataTemplate _templateTwo;
            private readonly DataTemplate _templateThree;

            /// <summary>
            /// Each DataTemplate is created once per selector and returned again for every matching
            /// item.
            /// </summary>
            public CarouselTemplateSelector()
            {
                _templateOne = new DataTemplate(typeof(InfoOne));
                _templateTwo = new DataTemplate(typeof(InfoTwo));
                _templateThree = new DataTemplate(typeof(InfoThree));
            }

            /// <summary>
            /// The cast expects a boxed int, which the carousel's List&lt;int&gt; supplies. For
            /// example, item 2 returns the template for InfoTwo.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                switch ((int)item)
                {
                    case 1:
                        return _templateOne;
                    case 2:
                        return _templateTwo;
                    case 3:
                        return _templateThree;
                    // Any number outside 1 to 3 falls back to the first slide instead of returning
                    // null.
                    default:
                        return _templateOne;
                }
            }
        }
    }

    /// <summary>
    /// First intro slide. Its icon, separator and root grid are kept in fields so the size handler
    /// can change their margins after construction.
    /// </summary>
    public class InfoOne : ContentView
    {
        Grid root;
        Image icon;
        esSeparator sep;

        public InfoOne()
        {
            // The handler is attached before the fields are assigned. Size changes come only after
            // layout, so by then the constructor has filled all three fields.
            SizeChanged += InfoOne_SizeChanged;

            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            StyleId = "intro_page_one";
            AutomationId = "intro_page_one";

            // Rows 0 to 2 are sized to their content; row 3 is star-sized and holds the body text.
            root = new Grid { StyleId = "intro_grid_one", AutomationId = "intro_grid_one", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 25, 10, 0) };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var lblOne = new Label { StyleId = "intro_grid_one_label_one", AutomationId = "intro_grid_one_label_one", Text = AppResources.info_page_one_header, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            lblOne.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The 100-unit top margin matches the value the size handler restores in portrait.
            icon = new Image { StyleId = "intro_grid_one_icon", AutomationId = "intro_grid_one_icon", Source = Register.ImageInfoPageOne, Margin = new Thickness(0, 100, 0, 0), HeightRequest = 120 };

            sep = new esSeparator { StyleId = "intro_grid_one_separator", AutomationId = "intro_grid_one_separator", Orientation = SeparatorOrientation.Horizontal, StrokeType = StrokeType.Solid, SpacingAfter = 10, SpacingBefore = 10, Margin = new Thickness(0, 20, 0, 20)};
            sep.SetAppThemeColor(esSeparator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var lblTwo = new Label { StyleId = "intro_grid_one_label_two", AutomationId = "intro_grid_one_label_two", Text = AppResources.info_page_one_text, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(40, 0, 40, 0) };
            lblTwo.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Children are added out of order, but the row indices decide placement: icon in row
            // 0, separator in row 1, header in row 2, body text in row 3.
            root.Children.Add(lblOne, 0, 2);
            root.Children.Add(icon, 0, 0);
            root.Children.Add(sep, 0, 1);
            root.Children.Add(lblTwo, 0, 3);

            // The ScrollView lets the content scroll when the fixed margins and text do not fit,
            // such as on short screens.
            var sv = new ScrollView { Content = root };
            Content = sv;
        }

        /// <summary>
        /// Acts only on tablets; on phones the constructor's margins stay as they are. The
        /// orientation comes from the main display, not from the new size of this view.
        /// </summary>
        void InfoOne_SizeChanged(object sender, EventArgs e)
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // In landscape the icon's top margin drops from 100 to 0 and the separator's
                    // vertical margins shrink from 20 to 5, so the slide uses less height.
                    icon.Margin = new Thickness(0, 0, 0, 0);
                    sep.Margin = new Thickness(0, 5, 0, 5);
                    // When the device reports frameless, the whole grid moves 30 units right. If
                    // it does not, root.Margin is left as it was.
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Desktop)
                        root.Margin = new Thickness(30, 0, 0, 0);
                }
                else
                {
                    // In portrait the constructor's margins come back, and the root margin is
                    // cleared to zero.
                    icon.Margin = new Thickness(0, 100, 0, 0);
                    sep.Margin = new Thickness(0, 20, 0, 20);
                    root.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }
    }

    /// <summary>
    /// Third intro slide with the same layout and resize logic as InfoOne. It uses page-three
    /// resources, its body text has 20-unit side margins instead of 40, and it sets no background
    /// colour on itself, only on its grid.
    /// </summary>
    public class InfoThree : ContentView
    {
        Image icon;
        esSeparator sep;
        Grid root;

        public InfoThree()
        {
            SizeChanged += InfoThree_SizeChanged;

            StyleId = "intro_page_three";
            AutomationId = "intro_page_three";

            root = new Grid { StyleId = "intro_grid_three", AutomationId = "intro_grid_three", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 25, 10, 0) };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var lblOne = new Label { StyleId = "intro_grid_three_label_one", AutomationId = "intro_grid_three_label_one", Text = AppResources.info_page_three_header, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            lblOne.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            icon = new Image { StyleId = "intro_grid_three_icon", AutomationId = "intro_grid_three_icon", Source = Register.ImageInfoPageThree, Margin = new Thickness(0, 100, 0, 0), HeightRequest = 120 };

            sep = new esSeparator { StyleId = "intro_grid_three_separator", AutomationId = "intro_grid_three_separator", Orientation = SeparatorOrientation.Horizontal, StrokeType = StrokeType.Solid, SpacingAfter = 10, SpacingBefore = 10, Margin = new Thickness(0, 20, 0, 20) };
            sep.SetAppThemeColor(esSeparator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var lblTwo = new Label { StyleId = "intro_grid_three_label_two", AutomationId = "intro_grid_three_label_two", Text = AppResources.info_page_three_text, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(20, 0, 20, 0) };
            lblTwo.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Same row placement as InfoOne: icon, separator, header, body text from top to
            // bottom.
            root.Children.Add(lblOne, 0, 2);
            root.Children.Add(icon, 0, 0);
            root.Children.Add(sep, 0, 1);
            root.Children.Add(lblTwo, 0, 3);

            var sv = new ScrollView { Content = root };
            Content = sv;
        }

        /// <summary>
        /// Same tablet-only margin switch as InfoOne_SizeChanged, applied to this slide's own icon,
        /// separator and root grid.
        /// </summary>
        void InfoThree_SizeChanged(object sender, EventArgs e)
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    icon.Margin = new Thickness(0, 0, 0, 0);
                    sep.Margin = new Thickness(0, 5, 0, 5);
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Desktop)
                        root.Margin = new Thickness(30, 0, 0, 0);
                }
                else
                {
                    icon.Margin = new Thickness(0, 100, 0, 0);
                    sep.Margin = new Thickness(0, 20, 0, 20);
                    root.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }
    }
}
