/*
 * Builds the More tab: a profile link, attachment storage use with automatic cleanup settings and
 * a manual cleanup, a test push, version labels, an about page and logout. The cleanup switch and
 * days field write to Settings as they change. OnResume copies Settings back into them and
 * recomputes storage use, so each resume shows the stored values. Manual cleanup passes the stored
 * day count to IFileStorage.DeleteOldFiles and refreshes the usage label before reporting the
 * result.
 */
using System;
using System.Linq;
using Education.DataController;
using Education.Helpers;
using Education.Interfaces;
using Education.Localization;
using Education.Pages;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Education.Views
{
    /// <summary>
    /// Handlet die Einstellungen ("Mehr"): Profil, Anlagen und ihre Reinigung,
    /// Testbenachrichtigung, Versionen, Informationen und Abmelden.
    /// </summary>
    public class SettingsView : TabContentView
    {
        private readonly Label _usedStorage = new Label();
        private readonly Switch _automaticCleanup = new Switch { StyleId = "settings_automatic_cleanup" };
        private readonly Entry _cleanupDays = new Entry { StyleId = "settings_by_days", Keyboard = Keyboard.Numeric };

        public SettingsView(CustomTabbedView parent)
        {
            Title = AppResources.More;
            // Each toggle is saved at once, including one raised when OnResume sets IsToggled.
            _automaticCleanup.Toggled += (s, e) => Settings.AutomaticDataCleanup = e.Value;
            _cleanupDays.TextChanged += (s, e) =>
            {
                // Only whole numbers of zero or more are saved. Text such as "-3", "abc" or an
                // empty field is ignored, and Settings keeps its last valid value.
                if (int.TryParse(e.NewTextValue, out var days) && days >= 0)
                    Settings.AutomaticDataCleanupAfterDays = days;
            };

            // Logout only sends the Logout resource text as a MessagingCenter message from
            // Application.Current.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = Register.GlobalPadding,
                    Children =
                    {
                        Heading(AppResources.settings_details),
                        Entry("settings_profil", AppResources.settings_profil, () =>
                            Navigation.PushAsync(new ProfileContentPage(DataUiManager.Instance.Contact))),
                        Heading(AppResources.settings_attachments),
                        new Label { Text = AppResources.settings_currently_used_storage_space },
                        _usedStorage,
                        new Label { Text = AppResources.settings_automatic_cleanup },
                        _automaticCleanup,
                        new Label { Text = AppResources.settings_by_days },
                        _cleanupDays,
                        Entry("settings_cleanup", AppResources.settings_automatic_cleanup, Cleanup),
                        Heading(AppResources.notifications),
                        Entry("settings_test_push", AppResources.TestPush, TestPush),
                        Heading(AppResources.settings_information_and_more),
                        new Label { Text = $"{AppResources.settings_app_version}: {typeof(App).Assembly.GetName().Version}" },
                        new Label { Text = $"{AppResources.settings_api_version}: {Settings.CurrentApiVersion}" },
                        Entry("settings_about", AppResources.settings_about_this_app, () => Navigation.PushAsync(new AboutPage())),
                        Entry("settings_logout", AppResources.settings_logout, () =>
                            MessagingCenter.Send(Application.Current, AppResources.Logout, true))
                    }
                }
            };
        }

        private static Label Heading(string text) => new Label { Text = text, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 10, 0, 0) };

        /// <summary>
        /// Builds a button whose StyleId and AutomationId match and whose command runs action.
        /// </summary>
        private static Button Entry(string styleId, string text, Action action) =>
            new Button { StyleId = styleId, AutomationId = styleId, Text = text, Command = new Command(action) };

        /// <summary>
        /// Looked up from DependencyService on each access.
        /// </summary>
        private static IFileStorage FileStorage => DependencyService.Get<IFileStorage>();

        private void ShowStorage()
        {
            // The summed values are divided by 1024 and shown with two decimals: 1536 gives 1.50
            // KB.
            var bytes = FileStorage.GetFilesInfo().Values.Sum();
            _usedStorage.Text = $"{bytes / 1024.0:0.00} KB";
        }

        private async void Cleanup()
        {
            // Uses the stored day count, not the field's text, so text the field rejected has no
            // effect here.
            var success = FileStorage.DeleteOldFiles(Settings.AutomaticDataCleanupAfterDays);
            // The usage label updates before the alert, so it already reflects the deletion.
            ShowStorage();
            await Application.Current.MainPage.DisplayAlert(AppResources.settings_attachments,
                success ? AppResources.settings_cleanup_success : AppResources.settings_cleanup_fail, AppResources.Ok);
        }

        private async void TestPush()
        {
            var result = await DataUiManager.Instance.SendTestPushAsync();
            // The returned text is shown unchanged in the alert.
            await Application.Current.MainPage.DisplayAlert(AppResources.TestPushPopupTitle, result, AppResources.Ok);
        }

        public override void OnResume()
        {
            // A failure here is reported, and the steps after it are skipped.
            try
            {
                _automaticCleanup.IsToggled = Settings.AutomaticDataCleanup;
                // Setting Text raises TextChanged, which writes the same day count back to
                // Settings.
                _cleanupDays.Text = Settings.AutomaticDataCleanupAfterDays.ToString();
                ShowStorage();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public override void RefreshContent()
        {
            OnResume();
        }
    }
}
