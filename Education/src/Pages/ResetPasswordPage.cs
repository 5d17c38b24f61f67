using System;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Elements.Inputs;
using Education.Localization;
using Education.VOs;
using Xamarin.Forms;

namespace Education.Pages
{
    /// <summary>
    /// Setzt das Passwort zurück: Benutzername und E-Mail gehen an den Server, der ein neues
    /// Passwort sendet.
    /// </summary>
    public class ResetPasswordPage : ContentPage
    {
        private readonly eSInputField _server;
        private readonly eSInputField _user;
        private readonly eSInputField _mail;

        public ResetPasswordPage()
        {
            Title = AppResources.reset_password;
            StyleId = AutomationId = "reset_password_page";
            _server = new eSInputField { StyleIdSuffix = "reset_server", Caption = AppResources.server, Keyboard = Keyboard.Url, InputText = "https://" };
            _user = new eSInputField { StyleIdSuffix = "reset_user", Caption = AppResources.UsernamePlaceholder };
            _mail = new eSInputField { StyleIdSuffix = "reset_mail", Caption = AppResources.verification_mail, Keyboard = Keyboard.Email };
            // Send is async void, so the button's command returns before the request ends.
            var send = new eSDefaultButton { StyleId = "reset_send", Text = AppResources.reset_password, Command = new Command(Send) };

            var fields = new StackLayout { Padding = Register.GlobalPadding, Children = { new Label { Text = AppResources.reset_password_hint } } };
            // The server field is part of the layout only when no server is configured.
            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                fields.Children.Add(_server);
            fields.Children.Add(_user);
            fields.Children.Add(_mail);
            fields.Children.Add(send);
            Content = new ScrollView { Content = fields };
        }

        private async void Send()
        {
            // Same choice as in the constructor, so the field is read only when it was shown.
            var server = string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server)
                ? _server.InputText?.Trim()
                : App.AppConfiguration.AppEnvironment.Server;
            // User and mail are checked before trimming but trimmed when sent.
            if (string.IsNullOrEmpty(_user.InputText) || string.IsNullOrEmpty(_mail.InputText) || string.IsNullOrEmpty(server))
            {
                await DisplayAlert(AppResources.Error, AppResources.ErrorCheckEntries, AppResources.Ok);
                return;
            }

            // On success the notice is shown before the page is popped; a refused request gets the
            // same message as empty entries.
            if (await DataUiManager.Instance.SendPasswordReset(_user.InputText.Trim(), _mail.InputText.Trim(), server))
            {
                await DisplayAlert(AppResources.reset_password, AppResources.NoticePasswordReset, AppResources.Ok);
                await Navigation.PopAsync();
            }
            else
                await DisplayAlert(AppResources.Error, AppResources.ErrorCheckEntries, AppResources.Ok);
        }
    }
}
