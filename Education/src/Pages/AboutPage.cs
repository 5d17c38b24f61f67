/*
 * Builds the whole about page once in the constructor. Colours come from the light and dark
 * entries of App.AppConfiguration, texts come from AppResources, and the app version comes from
 * the assembly that holds App. Nothing is reloaded later, so the shown values are those at
 * construction time. The only interaction is the button that opens the introduction again.
 */
using System;
using Education.Helpers;
using Education.VOs;
using Education.Localization;
using Xamarin.Forms;

namespace Education.Pages
{
    /// <summary>
    /// Zeigt Informationen über die App: Texte, App- und API-Version; die Einführung lässt sich
    /// erneut zeigen.
    /// </summary>
    public class AboutPage : ContentPage
    {
        public AboutPage()
        {
            Title = AppResources.About;
            StyleId = AutomationId = "about_page";
            // The background switches between the light and dark hex colours with the system
            // theme, without rebuilding the page.
            this.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            var showIntro = new Button { Text = AppResources.about_show_intro, StyleId = "about_show_intro" };
            // PushAsync needs this page to sit inside a NavigationPage; each click pushes a new
            // InfoPage.
            showIntro.Clicked += (s, e) => Navigation.PushAsync(new InfoPage());

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = Register.GlobalPadding,
                    Children =
                    {
                        new Label { Text = AppResources.AboutTitle, FontAttributes = FontAttributes.Bold, FontSize = 20 },
                        new Label { Text = AppResources.AboutSubTitle },
                        new Label { Text = AppResources.about_line_four },
                        new Label { Text = AppResources.AboutInfoText },
                        new Label { Text = $"{AppResources.settings_app_version}: {typeof(App).Assembly.GetName().Version}" },
                        new Label { Text = $"{AppResources.settings_api_version}: {Settings.CurrentApiVersion}" },
                        new Label { Text = AppResources.AboutCopyright },
                        showIntro
                    }
                }
            };
        }
    }
}
