/*
 * Builds the second introductory page: an icon, a separator, a bold title and a body text stacked
 * in a grid, colored for light and dark themes and wrapped in a scroll view. The constructor lays
 * everything out once. A size-change handler then changes the icon, separator and grid margins on
 * phones whenever the orientation changes.
 */
using Education.Localization;
using System;

using Xamarin.Forms;
using Xamarin.Essentials;
using Education.Interfaces;
using Education.VOs;
using Education.Controls;

namespace Education.Pages
{

    public class InfoTwo : ContentView
    {
        /// <summary>
        /// These three views are kept as fields because the size-change handler changes their
        /// margins after construction.
        /// </summary>
        Grid root;
        esSeparator sep;
        Image icon;

        public InfoTwo()
        {
            // The handler runs on every size change, including rotation, so the margins follow the
            // current orientation.
            this.SizeChanged += InfoTwo_SizeChanged;

            this.StyleId = "intro_page_two";
            this.AutomationId = "intro_page_two";

            // The three Auto rows take the height of their content and the Star row takes the
            // space that is left.
            root = new Grid
            {
                StyleId = "intro_grid_two",
                AutomationId = "intro_grid_two",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 25, 10, 0),
                RowDefinitions = {
                     new RowDefinition { Height = GridLength.Auto },
                     new RowDefinition { Height = GridLength.Auto },
                     new RowDefinition { Height = GridLength.Auto },
                     new RowDefinition { Height = GridLength.Star }
                },
            };
            // Each color call gets the light-mode hex color first and the dark-mode one second,
            // both from the app configuration, so the color switches when the system theme
            // changes.
            root.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var titleLabel = new Label
            {
                StyleId = "intro_grid_two_label_one",
                AutomationId = "intro_grid_two_label_one",
                Text = AppResources.info_page_two_header,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The top margin of 100 here and the separator's margins of 20 match the portrait
            // values the handler sets, so the first layout equals portrait.
            icon = new Image
            {
                StyleId = "intro_grid_two_icon",
                AutomationId = "intro_grid_two_icon",
                Source = Register.ImageInfoPageTwo,
                Margin = new Thickness(0, 100, 0, 0),
                HeightRequest = 120
            };

            sep = new esSeparator
            {
                StyleId = "intro_grid_two_separator",
                AutomationId = "intro_grid_two_separator",
                Orientation = SeparatorOrientation.Horizontal,
                StrokeType = StrokeType.Rectangular,
                SpacingAfter = 10,
                SpacingBefore = 10,
                Margin = new Thickness(0, 20, 0, 20)
            };
            sep.SetAppThemeColor(esSeparator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));


            var whyLabel = new Label()
            {
                StyleId = "intro_grid_two_label_two",
                AutomationId = "intro_grid_two_label_two",
                Text = AppResources.info_page_two_text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 0)
            };
            whyLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Views go into rows by index, not in the order they were created: icon row 0,
            // separator row 1, title row 2, body row 3. So the icon appears above the title.
            root.Children.Add(titleLabel, 0, 2);
            root.Children.Add(icon, 0, 0);
            root.Children.Add(sep, 0, 1);
            root.Children.Add(whyLabel, 0, 3);

            // The scroll view lets content that is taller than the screen scroll, such as long
            // localized text in landscape.
            var scrollView = new ScrollView
            {
                Content = root
            };
            Content = scrollView;
        }

        private void InfoTwo_SizeChanged(object sender, EventArgs e)
        {
            // Only phones change their margins; on other idioms the margins set in the constructor
            // stay.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // Landscape trims vertical space: the icon's top margin drops from 100 to 0
                    // and the separator's from 20 to 5.
                    icon.Margin = new Thickness(0, 0, 0, 0);
                    sep.Margin = new Thickness(0, 5, 0, 5);

                    // Frameless devices shift the grid 30 units from the left; on other devices
                    // the grid margin keeps whatever value it had before.
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                        root.Margin = new Thickness(30, 0, 0, 0);
                }
                else
                {
                    icon.Margin = new Thickness(0, 100, 0, 0);
                    sep.Margin = new Thickness(0, 20, 0, 20);

                    // Portrait sets the grid margin back to zero, clearing any left offset set
                    // while in landscape.
                    root.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }
    }
}
