/*
 * Collects the current password and a new one entered twice, checks them locally and sends them to
 * the server. Check returns the first broken rule in a fixed order, so an empty current password
 * is reported before any problem with the new one. The server is called only when every rule
 * holds, and a false reply is shown as an incorrect current password. Success switches to the main
 * page.
 */
using System;
using System.Threading.Tasks;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Elements.Inputs;
using Education.Localization;
using Education.VOs;
using Xamarin.Forms;

namespace Education.Pages
{
    /// <summary>
    /// Fordert nach der Anmeldung ein neues Passwort an: das aktuelle Passwort und zweimal das
    /// neue; danach geht es zur Hauptseite.
    /// </summary>
    public class ChangePasswordPage : ContentPage
    {
        private readonly eSInputField _current;
        private readonly eSInputField _new;
        private readonly eSInputField _repeat;

        public ChangePasswordPage()
        {
            Title = AppResources.change_password;
            StyleId = AutomationId = "change_password_page";
            // No back button is shown in the navigation bar for this page.
            NavigationPage.SetHasBackButton(this, false);
            _current = new eSInputField { StyleIdSuffix = "current_password", Caption = AppResources.current_password, IsPassword = true };
            _new = new eSInputField { StyleIdSuffix = "new_password", Caption = AppResources.new_password, IsPassword = true };
            _repeat = new eSInputField { StyleIdSuffix = "repeat_password", Caption = AppResources.change_password_hint2, IsPassword = true };
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = Register.GlobalPadding,
                    Children =
                    {
                        new Label { Text = AppResources.change_password_hint },
                        _current, _new, _repeat,
                        new eSDefaultButton { StyleId = "change_password_save", Text = AppResources.save, Command = new Command(async () => await Save()) }
                    }
                }
            };
        }

        /// <summary>The first rule the entries break, or null.</summary>
        private string Check()
        {
            // Passwords are never trimmed; they are checked and sent exactly as typed.
            if (string.IsNullOrEmpty(_current.InputText))
                return AppResources.ErrorCurrentPasswordRequired;
            if (string.IsNullOrEmpty(_new.InputText))
                return AppResources.ErrorNewPasswordRequired;
            // Only the space character is rejected: "new pass" fails, while other characters pass.
            if (_new.InputText.Contains(" "))
                return AppResources.ErrorPasswordContainsBlank;
            // An ordinal, case-sensitive comparison, so "Secret" and "secret" do not match.
            if (_new.InputText != _repeat.InputText)
                return AppResources.ErrorPasswordsDoNotMatch;
            return null;
        }

        private async Task Save()
        {
            var error = Check();
            // Runs only after Check returned null.
            if (error == null && !await DataUiManager.Instance.SendPasswordChange(_current.InputText, _new.InputText))
                error = AppResources.ErrorCurrentPasswordNotCorrect;
            if (error != null)
            {
                // The entries stay filled after an error so the user can correct them.
                await DisplayAlert(AppResources.change_not_possible, error, AppResources.Ok);
                return;
            }
            await DisplayAlert(AppResources.change_password, AppResources.change_successful, AppResources.Ok);
            (App.Current as App).SwitchToMainPage();
        }
    }
}
