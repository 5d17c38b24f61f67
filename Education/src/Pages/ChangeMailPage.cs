/*
 * Collects a new verification mail address twice, plus the current password, and sends them once
 * they pass local checks. Save runs Check first, which returns the first broken rule in a fixed
 * order. The server is called only when every rule holds, and a false reply from the server is
 * reported as a wrong password. After success the app switches to its main page.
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
    /// Fordert nach der Anmeldung eine Verifizierungs-E-Mail an: zweimal die Adresse und das
    /// Passwort; danach geht es zur Hauptseite.
    /// </summary>
    public class ChangeMailPage : ContentPage
    {
        private readonly eSInputField _mail;
        private readonly eSInputField _repeat;
        private readonly eSInputField _password;

        public ChangeMailPage()
        {
            Title = AppResources.change_verification_mail;
            StyleId = AutomationId = "change_mail_page";
            // No back button is shown in the navigation bar for this page.
            NavigationPage.SetHasBackButton(this, false);
            _mail = new eSInputField { StyleIdSuffix = "new_mail", Caption = AppResources.verification_mail_new, Keyboard = Keyboard.Email };
            _repeat = new eSInputField { StyleIdSuffix = "repeat_mail", Caption = AppResources.verification_mail, Keyboard = Keyboard.Email };
            _password = new eSInputField { StyleIdSuffix = "mail_password", Caption = AppResources.current_password, IsPassword = true };
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = Register.GlobalPadding,
                    Children =
                    {
                        new Label { Text = AppResources.change_verification_mail_hint },
                        _mail, _repeat, _password,
                        new eSDefaultButton { StyleId = "change_mail_save", Text = AppResources.save, Command = new Command(async () => await Save()) }
                    }
                }
            };
        }

        /// <summary>The first rule the entries break, or null.</summary>
        private string Check()
        {
            // Both addresses are trimmed before comparing; the password is used untrimmed.
            var mail = _mail.InputText?.Trim();
            if (string.IsNullOrEmpty(mail))
                return AppResources.ErrorVerificationMailRequired;
            // Only a rough shape test: "a@b" passes, while "@b", "a@" and text without "@" fail.
            if (!mail.Contains("@") || mail.StartsWith("@") || mail.EndsWith("@"))
                return AppResources.ErrorInvalidMail;
            // The comparison is exact and case-sensitive, so "A@b" and "a@b" count as different.
            if (mail != _repeat.InputText?.Trim())
                return AppResources.ErrorVerificationMailEqual;
            if (string.IsNullOrEmpty(_password.InputText))
                return AppResources.ErrorCurrentPasswordRequired;
            return null;
        }

        private async Task Save()
        {
            var error = Check();
            // The trimmed address is sent, the same text that Check validated.
            if (error == null && !await DataUiManager.Instance.SendMailChange(_password.InputText, _mail.InputText.Trim()))
                error = AppResources.ErrorPasswordNotCorrect;
            if (error != null)
            {
                // Any error, local or from the server, leaves the entries filled so the user can
                // correct them.
                await DisplayAlert(AppResources.change_not_possible, error, AppResources.Ok);
                return;
            }
            await DisplayAlert(AppResources.change_verification_mail, AppResources.change_successful, AppResources.Ok);
            (App.Current as App).SwitchToMainPage();
        }
    }
}
