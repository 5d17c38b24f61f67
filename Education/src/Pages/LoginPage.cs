/*
 * Runs the app's login screen. The constructor lays out a scrolling grid holding a logo, a header,
 * a status label, the credential fields, an optional server field, a remember-me checkbox, a login
 * button and two tap targets, and keeps those controls in fields so the async logic can enable and
 * disable them. Each time the page appears, AppInit picks a route: on first execution it opens the
 * info page; an authenticated user goes on to the password-change, mail-change or main page;
 * otherwise a remembered login is replayed through LoginAsync or the fields are prefilled for
 * manual entry. LoginAsync validates the input, saves the username and server, checks the
 * credentials, writes secure storage and then routes the same way AppInit does. Errors end up in
 * ShowError or HandleException, which turn them into alerts, and code that resumes after
 * ConfigureAwait(false) sends every UI change back through Device.BeginInvokeOnMainThread.
 */
using Akavache;
using Education.DataController;
using Education.Elements.Buttons;
using Education.Elements.Inputs;
using Education.Helpers;
using Education.Interfaces;
using Education.Localization;
using EducationCore.DataControllerCore;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TwinTechsForms.NControl;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Education.Pages
{
    /// <summary>
    /// Login page with no navigation bar. The server address field exists only when the app
    /// configuration has no fixed server. That same test guards every enable, disable, prefill and
    /// validation step below.
    /// </summary>
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// Input fields are created once by the builder methods in the UI region and are then
        /// reused by AppInit, LoginAsync and IsUserAuthenticatedAsync.
        /// </summary>
        private eSInputField userNameInputField;
        private eSInputField passwordInputField;
        /// <summary>
        /// Assigned only by GetServerAdressField, which runs only when AppEnvironment.Server is
        /// empty. Otherwise it stays null, which is why reads use ?. or an is-not-null test and why
        /// enabling it is guarded by the empty-server check.
        /// </summary>
        private eSInputField serverAddressInputField;
        private eSCheckbox rememberMeCheckbox;
        /// <summary>
        /// Shows the in-progress notice while a login check runs. It is cleared to empty each time
        /// the controls are re-enabled.
        /// </summary>
        private Label _statusMessage;
        /// <summary>
        /// Tap target that opens the reset-password page. It is disabled together with the inputs,
        /// so it cannot be used while a login is running.
        /// </summary>
        private Label _tapPasswordView;
        private eSDefaultButton loginButton;
        /// <summary>
        /// Kept so LoginPage_SizeChanged can change its padding after the page has been built.
        /// </summary>
        private ScrollView scrollView;
        /// <summary>
        /// Info icon that opens the about page. Like the other controls, it is disabled during a
        /// login.
        /// </summary>
        private Image _tapImageView;
        /// <summary>
        /// Counts timeout retries offered by HandleException. At 0 the user is asked once whether
        /// to try again; the next timeout shows an error and resets it to 0, so a later timeout
        /// asks again.
        /// </summary>
        private int _loginTryCounter;

        /// <summary>
        /// Gets or sets the content of the Page.
        /// </summary>
        /// <value>The content of the Page.</value>
        public View RealContent { get; set; }

        /// <summary>
        /// Builds every control in the constructor. This means all control fields, apart from a
        /// server field that is never created, are set before OnAppearing runs AppInit.
        /// </summary>
        public LoginPage()
        {
            StyleId = "login_page";
            // The automation id mirrors the style id, so UI tests find the page as "login_page".
            AutomationId = StyleId;

            // Picks the light or dark background hex from the app configuration and follows later
            // OS theme changes.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            NavigationPage.SetHasNavigationBar(this, false);
            // The back button title is set on this page, so pages pushed from here show an empty
            // title next to the back arrow.
            NavigationPage.SetBackButtonTitle(this, "");

            Content = CreateRealContent();
            // Subscribed after CreateRealContent, so scrollView already exists when the handler
            // first runs.
            SizeChanged += LoginPage_SizeChanged;
        }

        /// <summary>
        /// Only iOS is affected. In landscape, on a device whose IDeviceSettings Frameless()
        /// returns true and that is not a desktop idiom, 30 units of left padding are added; any
        /// other orientation resets the padding to zero. Landscape on other devices leaves the
        /// padding unchanged.
        /// </summary>
        private void LoginPage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation.Equals(DisplayOrientation.Landscape))
                {
                    // DependencyService.Get resolves the platform's implementation of
                    // IDeviceSettings.
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && !Device.Idiom.Equals(TargetIdiom.Desktop))
                    {
                        scrollView.Padding = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    scrollView.Padding = new Thickness(0, 0, 0, 0);
                }
            }
        }

        #region Functions

        /// <summary>
        /// OnAppearing fires each time the page becomes visible, including after returning from
        /// InfoPage, AboutPage or ResetPasswordPage. So AppInit and its auto-login can run more
        /// than once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // AppInit is async void and is not awaited, so the status bar color below is set at
            // once while the initialisation continues in the background.
            AppInit();

            // The status bar color is chosen from the theme active at appearing time, using the
            // same primary background hex as the page.
            if (Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary);
            }
            else
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary);
            }
        }

        /// <summary>
        /// Decides what happens when the page appears: first-run info page, direct routing for an
        /// authenticated user, remembered auto-login, or manual login with prefilled fields.
        /// Controls are disabled up front and re-enabled on every path that leaves the user on this
        /// page. The auto-login path is the exception: LoginAsync takes over the control state
        /// there. Any exception in the sequence lands in the outer catch, which only re-enables the
        /// controls.
        /// </summary>
        private async void AppInit()
        {
            try
            {
                // On first execution the page hands off to InfoPage and returns before disabling
                // any controls, so nothing needs restoring.
                if (await DataManagerComp.Instance.IsFirstExecution().ConfigureAwait(false))
                {
                    // After ConfigureAwait(false) the continuation may run on a pool thread, so
                    // navigation is queued onto the main thread.
                    Device.BeginInvokeOnMainThread(() => { Navigation.PushAsync(new InfoPage()); });
                    return;
                }

                // Disables every input and tap target while the authentication and connection
                // checks run, so the user cannot start a login in parallel.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Called with no format arguments, so the resource text is shown as the
                    // notice.
                    _statusMessage.Text = string.Format(AppResources.NoticeLoginInProgress);
                    loginButton.IsEnabled = false;
                    rememberMeCheckbox.IsEnabled = false;
                    userNameInputField.IsEnabled = false;
                    passwordInputField.IsEnabled = false;
                    _tapPasswordView.IsEnabled = false;
                    _tapImageView.IsEnabled = false;

                    // The server field exists only when no server is configured, matching
                    // CreateRealContent.
                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        serverAddressInputField.IsEnabled = false;
                    }
                });

                // Returns false for any exception. Along the way it may prefill the username and
                // server fields or show an alert.
                var isAuthenticated = await IsUserAuthenticatedAsync().ConfigureAwait(false);

                // An empty result means the connection check passed. Any other string is message
                // text that ShowError displays below.
                var connectionResult = await DataManagerComp.Instance.EsAuthManager.CheckActiveInternetConnectionAsync().ConfigureAwait(false);

                if (string.IsNullOrEmpty(connectionResult))
                {
                    if (isAuthenticated)
                    {
                        // The user object is fetched before the UI lambda so its flags can be read
                        // on the main thread.
                        var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

                        // The three options are loaded one after another and awaited before the
                        // page switch, so the next page starts with them in place.
                        await DataUiManager.Instance.LoadConfirmParticipationOptionAsync(true);
                        await DataUiManager.Instance.LoadCreateAbsencesOptionAsync(true);
                        await DataUiManager.Instance.LoadShowUserCodeOptionAsync(true);

                        // Switching pages touches the application's main page, so it is queued
                        // onto the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // At API version 201912 or higher, the user flags choose the page.
                                // A password change comes first unless the user is
                                // ActiveDirectory, then a mail change when there is no
                                // verification mail and no contact address, otherwise the main
                                // page. Example: PasswordChangeNeeded true and ActiveDirectory
                                // false opens the change-password page even if the mail is also
                                // missing. Below 201912 the main page is always used.
                                if (Helpers.Settings.CurrentApiVersion >= 201912)
                                {
                                    if (authUser.PasswordChangeNeeded && !authUser.ActiveDirectory)
                                    {
                                        (App.Current as App).SwitchToChangePasswordPage();
                                    }
                                    else if (string.IsNullOrEmpty(authUser.EMail_Verifizierung) &&
                                            !authUser.ContactAdressExistent && !authUser.ActiveDirectory)
                                    {
                                        (App.Current as App).SwitchToChangeMailPage();
                                    }
                                    else
                                    {
                                        (App.Current as App).SwitchToMainPage();
                                    }
                                }
                                else
                                {
                                    (App.Current as App).SwitchToMainPage();
                                }
                            }
                            catch (Exception e)
                            {
                                // Routing errors become alerts through HandleException. The
                                // controls stay disabled here.
                                HandleException(e);
                            }
                        });

                        // Starts push registration on a pool thread. The lambda does not await
                        // RegisterRemote, so this await finishes once the call has started;
                        // RegisterRemote catches and reports its own errors.
                        await Task.Run(() => { RegisterRemote().ConfigureAwait(false); }).ConfigureAwait(false);
                    }
                    else
                    {
                        // Auto-login runs only with remember-me on and only when username,
                        // password and URL are all stored and non-empty.
                        if (Helpers.Settings.RememberMe)
                        {
                            try
                            {
                                // These keys are the ones LoginAsync writes after a successful
                                // credential check.
                                var secureStorageUsername = await SecureStorage.GetAsync("appEducationUsername");
                                var secureStoragePassword = await SecureStorage.GetAsync("appEducationPassword");
                                var secureStorageUrl = await SecureStorage.GetAsync("appEducationUrl");

                                // A stored username alone is not enough, because LoginAsync writes
                                // the password and URL only while remember-me is on.
                                if (!string.IsNullOrEmpty(secureStorageUsername) &&
                                    !string.IsNullOrEmpty(secureStoragePassword) &&
                                    !string.IsNullOrEmpty(secureStorageUrl))
                                {
                                    // Fills the fields on the main thread and then starts
                                    // LoginAsync, which reads them back. When a server is
                                    // configured the server field is null, the stored URL is not
                                    // used, and LoginAsync takes the configured server.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        userNameInputField.InputText = secureStorageUsername;
                                        if (serverAddressInputField is not null)
                                        {
                                            serverAddressInputField.InputText = secureStorageUrl;
                                        }

                                        passwordInputField.InputText = secureStoragePassword;
                                        // LoginAsync is not awaited. It disables the controls
                                        // again and re-enables them itself if the login fails.
                                        LoginAsync();
                                    });

                                    // Returning skips the re-enable block below, so the controls
                                    // stay disabled until LoginAsync finishes.
                                    return;
                                }
                            }
                            catch
                            {
                                // Any secure-storage exception removes all stored entries, then
                                // flow falls through to the manual-login prefill below.
                                SecureStorage.RemoveAll();
                            }
                        }

                        // The username saved by the auth manager wins. Secure storage is only the
                        // fallback when that value is empty.
                        var username = await DataManagerComp.Instance.EsAuthManager.GetAuthUsernameAsync().ConfigureAwait(false);

                        if (userNameInputField is not null && !string.IsNullOrEmpty(username))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                userNameInputField.InputText = username;
                            });
                        }
                        else
                        {
                            // Reads the username that LoginAsync stores after every successful
                            // login, whether or not remember-me is on.
                            var secureStorageUsername = await SecureStorage.GetAsync("appEducationUsername");

                            if (!string.IsNullOrEmpty(secureStorageUsername))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    userNameInputField.InputText = secureStorageUsername;
                                });
                            }
                        }

                        // Server prefill happens only when the server field exists.
                        if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                        {
                            var server = await DataManagerComp.Instance.EsAuthManager.GetAuthServerAsync().ConfigureAwait(false);

                            if (serverAddressInputField is not null && !string.IsNullOrEmpty(server))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    serverAddressInputField.InputText = server;
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    serverAddressInputField.InputText = "https://";
                                });
                            }
                        }

                        // Restores the controls for manual entry and clears the in-progress
                        // notice.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _statusMessage.Text = string.Empty;
                            loginButton.IsEnabled = true;
                            rememberMeCheckbox.IsEnabled = true;
                            userNameInputField.IsEnabled = true;
                            passwordInputField.IsEnabled = true;
                            _tapPasswordView.IsEnabled = true;
                            _tapImageView.IsEnabled = true;

                            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                            {
                                serverAddressInputField.IsEnabled = true;
                            }
                        });
                    }
                }
                else
                {
                    // The connection check failed. Its message is shown and the controls
                    // re-enabled; this also happens for users who were already authenticated.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowError(connectionResult);
                        _statusMessage.Text = string.Empty;
                        loginButton.IsEnabled = true;
                        rememberMeCheckbox.IsEnabled = true;
                        userNameInputField.IsEnabled = true;
                        passwordInputField.IsEnabled = true;
                        _tapPasswordView.IsEnabled = true;
                        _tapImageView.IsEnabled = true;

                        if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                        {
                            serverAddressInputField.IsEnabled = true;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed here. Re-enabling the controls keeps the page usable
                // after any failure above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _statusMessage.Text = string.Empty;
                    loginButton.IsEnabled = true;
                    rememberMeCheckbox.IsEnabled = true;
                    userNameInputField.IsEnabled = true;
                    passwordInputField.IsEnabled = true;
                    _tapPasswordView.IsEnabled = true;
                    _tapImageView.IsEnabled = true;

                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        serverAddressInputField.IsEnabled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Returns true when GetAuthUserAsync yields a non-null user without throwing. On an
        /// unauthorized exception it prefills the stored username and server. On a config exception
        /// with no stored server URL it returns false without an alert. Every other exception path
        /// goes through HandleException and returns false.
        /// </summary>
        public async Task<bool> IsUserAuthenticatedAsync()
        {
            try
            {
                var user = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

                return user != null;
            }
            catch (Exception ex)
            {
                if (ex is Exceptions.esUnauthorizedAccessException)
                {
                    // Prefills the fields so that, after a rejected session, the user only needs
                    // to re-enter the password.
                    var username =
                        await DataManagerComp.Instance.EsAuthManager.GetAuthUsernameAsync().ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(username) && userNameInputField is not null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            userNameInputField.InputText = username;
                        });
                    }

                    // A server field to prefill exists only when no server is configured.
                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        var server =
                            await DataManagerComp.Instance.EsAuthManager.GetAuthServerAsync().ConfigureAwait(false);
                        if (!string.IsNullOrEmpty(server) && serverAddressInputField is not null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                serverAddressInputField.InputText = server;
                            });
                        }
                    }
                }

                // A config exception is silent only when no server URL is stored. With a URL
                // present it falls through to HandleException.
                if (ex is Exceptions.esConfigException)
                {
                    var url = await DataManagerComp.Instance.GetServerUrlAsync().ConfigureAwait(false);

                    if (string.IsNullOrEmpty(url)) return false;
                }

                // For the unauthorized case HandleException returns without an alert, so only the
                // prefill is visible.
                HandleException(ex);

                return false;
            }
        }

        /// <summary>
        /// Registers the cached push token at most once. It reads the token and a token_sent flag
        /// from Akavache's UserAccount cache and picks a registration call; only a call that
        /// reports success sets token_sent, so a failed or skipped registration is attempted again
        /// on the next login. With UseECS, push behavior 0 uses SendPushRegistrations and 1 uses
        /// SendPushRegistration, both only when Settings.PushBehavior is on; other values send
        /// nothing. Without UseECS, SendPushRegistrationOld is used.
        /// </summary>
        private static async Task RegisterRemote()
        {
            try
            {
                // Catch turns a missing or unreadable key into an empty string, so no registration
                // is attempted.
                var pushToken = await Akavache.BlobCache.UserAccount.GetObject<string>("education_push_token")
                                                                    .Catch(Observable.Return(string.Empty));

                if (!string.IsNullOrEmpty(pushToken))
                {
                    // Wait blocks this thread until the flag is read. A missing flag counts as
                    // false, meaning not yet sent.
                    var tokenSent = Akavache.BlobCache.UserAccount.GetObject<bool>("token_sent").Catch(Observable.Return(false)).Wait();

                    var pushbehavior = await DataUiManager.Instance.GetPushBehavior();

                    // LoginAsync assigns UseECS from GetUsedService before checking credentials.
                    // On the AppInit path it holds whatever value it had before.
                    if (Settings.UseECS)
                    {
                        if (!tokenSent && pushbehavior == 0 && Settings.PushBehavior)
                        {
                            if (await DataUiManager.Instance.SendPushRegistrations(pushToken).ConfigureAwait(false))
                            {
                                // The flag is written only after a successful send, so a later
                                // login skips registration.
                                await Akavache.BlobCache.UserAccount.InsertObject("token_sent", true);
                            }
                        }
                        else if (!tokenSent && pushbehavior == 1 && Settings.PushBehavior)
                        {
                            if (await DataUiManager.Instance.SendPushRegistration(pushToken).ConfigureAwait(false))
                            {
                                await Akavache.BlobCache.UserAccount.InsertObject("token_sent", true);
                            }
                        }
                    }
                    else if (!tokenSent)
                    {
                        if (await DataUiManager.Instance.SendPushRegistrationOld(pushToken).ConfigureAwait(false))
                        {
                            await Akavache.BlobCache.UserAccount.InsertObject("token_sent", true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Registration errors go to App Center crash reporting and are never shown to the
                // user.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Started by the login button, by AppInit's remembered-login path and by the timeout retry
        /// in HandleException. None of these wait for it. It validates the fields, disables the
        /// controls, saves the username and server, checks the credentials, stores them in secure
        /// storage and routes to the next page. Each failure path re-enables the controls.
        /// </summary>
        private async void LoginAsync()
        {
            try
            {
                _statusMessage.Text = string.Empty;
                // The username is trimmed before validation; password and server are read as
                // typed. The server is null when its field was never created.
                var username = userNameInputField?.InputText?.Trim();
                var password = passwordInputField?.InputText;
                var server = serverAddressInputField?.InputText;
                // Collects one line per failed rule, so all problems appear together in one alert.
                var strRuleCheck = string.Empty;

                if (string.IsNullOrEmpty(username))
                {
                    strRuleCheck += $"{AppResources.ErrorUsernameRequired}\n";
                }

                if (string.IsNullOrEmpty(password))
                {
                    strRuleCheck += $"{AppResources.ErrorPasswordRequired}\n";
                }

                if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                {
                    if (string.IsNullOrEmpty(server))
                    {
                        strRuleCheck += $"{AppResources.ErrorServerRequired}\n";
                    }
                    else if (server is not null && !server.StartsWith("https://"))
                    {
                        strRuleCheck += $"{AppResources.ErrorServerMustStartWith}\n";
                    }
                    else if (!Uri.IsWellFormedUriString(server, UriKind.Absolute))
                    {
                        strRuleCheck += $"{AppResources.ErrorInvalidServer}\n";
                    }
                }

                // Every rule passed.
                if (string.IsNullOrEmpty(strRuleCheck))
                {
                    // Username and password are trimmed here, so leading or trailing spaces in the
                    // password are not sent.
                    var settings = new AuthSettings
                    {
                        Username = username?.Trim(),
                        Password = password?.Trim(),
                    };

                    // The URL sent comes from the field, or from the configured server when one is
                    // set; either one is trimmed.
                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        settings.ServerUrl = server?.Trim();
                    }
                    else
                    {
                        settings.ServerUrl = App.AppConfiguration.AppEnvironment.Server?.Trim();
                    }

                    try
                    {
                        var strResult = string.Empty;
                        // Disabling is queued onto the main thread. It covers the whole credential
                        // check, including the retry path.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _statusMessage.Text = AppResources.NoticeLoginInProgress;
                            loginButton.IsEnabled = false;
                            rememberMeCheckbox.IsEnabled = false;
                            userNameInputField.IsEnabled = false;
                            passwordInputField.IsEnabled = false;
                            _tapPasswordView.IsEnabled = false;
                            _tapImageView.IsEnabled = false;

                            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                            {
                                serverAddressInputField.IsEnabled = false;
                            }
                        });

                        var localStore = DataManagerComp.Instance;

                        // Username and server are saved before the credential check. AppInit and
                        // IsUserAuthenticatedAsync therefore prefill them next time even if this
                        // login fails.
                        await localStore.EsAuthManager.SaveAuthUsernameAsync(username);

                        if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                        {
                            await localStore.EsAuthManager.SaveAuthServerAsync(server);
                        }
                        else
                        {
                            await localStore.EsAuthManager.SaveAuthServerAsync(App.AppConfiguration.AppEnvironment.Server);
                        }

                        // Service detection runs before the credential check. Its result later
                        // drives RegisterRemote's choice of registration call.
                        Settings.UseECS = await DataUiManager.Instance.GetUsedService(settings.ServerUrl);

                        // An empty string means the credentials were accepted. Any other text is
                        // an error message to display.
                        strResult = await localStore.EsAuthManager.CheckAuthSettingsAsync(settings);

                        if (string.IsNullOrEmpty(strResult))
                        {
                            try
                            {
                                // The username is always stored. The password and URL are stored
                                // only with remember-me on, and AppInit's auto-login needs all
                                // three.
                                await Xamarin.Essentials.SecureStorage.SetAsync("appEducationUsername", settings.Username);

                                if (Helpers.Settings.RememberMe)
                                {
                                    await Xamarin.Essentials.SecureStorage.SetAsync("appEducationPassword",
                                        settings.Password);
                                    await Xamarin.Essentials.SecureStorage.SetAsync("appEducationUrl", settings.ServerUrl);
                                }
                            }
                            catch (Exception)
                            {
                                // A storage failure removes all entries. The login itself still
                                // goes on.
                                SecureStorage.RemoveAll();
                            }

                            try
                            {
                                // After ConfigureAwait(false) the rest may run on a pool thread,
                                // hence the queued UI work below.
                                var authUser = await localStore.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

                                var wsManager = localStore.EsWsManager;

                                // Same option loading as in AppInit, awaited before the page
                                // switch.
                                await DataUiManager.Instance.LoadConfirmParticipationOptionAsync(true);
                                await DataUiManager.Instance.LoadCreateAbsencesOptionAsync(true);
                                await DataUiManager.Instance.LoadShowUserCodeOptionAsync(true);

                                // Same routing rules as in AppInit, based on API version and the
                                // user flags.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        if (Helpers.Settings.CurrentApiVersion >= 201912)
                                        {
                                            if (authUser.PasswordChangeNeeded && !authUser.ActiveDirectory)
                                            {
                                                (App.Current as App).SwitchToChangePasswordPage();
                                            }
                                            else if (string.IsNullOrEmpty(authUser.EMail_Verifizierung) &&
                                                     !authUser.ContactAdressExistent && !authUser.ActiveDirectory)
                                            {
                                                (App.Current as App).SwitchToChangeMailPage();
                                            }
                                            else
                                            {
                                                (App.Current as App).SwitchToMainPage();
                                            }
                                        }
                                        else
                                        {
                                            (App.Current as App).SwitchToMainPage();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        HandleException(e);
                                    }
                                });

                                // Starts push registration without waiting for it, as in AppInit.
                                await Task.Run(() => { RegisterRemote().ConfigureAwait(false); }).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                // The credentials were accepted but loading the user or options
                                // failed. The error is shown and the page made usable again.
                                HandleException(ex);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    _statusMessage.Text = string.Empty;
                                    loginButton.IsEnabled = true;
                                    rememberMeCheckbox.IsEnabled = true;
                                    userNameInputField.IsEnabled = true;
                                    passwordInputField.IsEnabled = true;
                                    _tapPasswordView.IsEnabled = true;
                                    _tapImageView.IsEnabled = true;

                                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                                    {
                                        serverAddressInputField.IsEnabled = true;
                                    }
                                });
                            }
                        }
                        else
                        {
                            // The credential check returned error text. It is shown and the
                            // controls are re-enabled for another try.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ShowError(strResult);
                                _statusMessage.Text = string.Empty;
                                loginButton.IsEnabled = true;
                                rememberMeCheckbox.IsEnabled = true;
                                userNameInputField.IsEnabled = true;
                                passwordInputField.IsEnabled = true;
                                _tapPasswordView.IsEnabled = true;
                                _tapImageView.IsEnabled = true;

                                if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                                {
                                    serverAddressInputField.IsEnabled = true;
                                }
                            });
                        }
                    }
                    catch (Exception exception)
                    {
                        // Exceptions from saving, service detection or the credential check arrive
                        // here. A timeout may lead HandleException to offer a retry, which calls
                        // LoginAsync again.
                        HandleException(exception);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _statusMessage.Text = string.Empty;
                            loginButton.IsEnabled = true;
                            rememberMeCheckbox.IsEnabled = true;
                            userNameInputField.IsEnabled = true;
                            passwordInputField.IsEnabled = true;
                            _tapPasswordView.IsEnabled = true;
                            _tapImageView.IsEnabled = true;

                            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                            {
                                serverAddressInputField.IsEnabled = true;
                            }
                        });
                    }
                }
                else
                {
                    // Validation failed. The controls were never disabled on this path, so only
                    // the alert is needed: it lists every failed rule and then the provider hint.
                    await DisplayAlert(AppResources.LoginIsNotPossible, strRuleCheck + $"\n{AppResources.ErrorAskYourProvider}", AppResources.Ok);
                }
            }
            catch
            {
                // Any other exception, such as a failing alert, is swallowed and the controls are
                // re-enabled.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _statusMessage.Text = string.Empty;
                    loginButton.IsEnabled = true;
                    rememberMeCheckbox.IsEnabled = true;
                    userNameInputField.IsEnabled = true;
                    passwordInputField.IsEnabled = true;
                    _tapPasswordView.IsEnabled = true;
                    _tapImageView.IsEnabled = true;

                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        serverAddressInputField.IsEnabled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Async void wrapper that lets synchronous main-thread code show an alert without awaiting
        /// it. Alert failures go to App Center.
        /// </summary>
        private async void ShowError(string error)
        {
            try
            {
                await DisplayAlert(AppResources.LoginIsNotPossible, error, AppResources.Ok);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Maps an exception to a login alert with a fixed code, checking types in the order below.
        /// Null, IgnoreException and the unauthorized exception show nothing. A web-service
        /// response or call exception shows an alert only when it has a fitting inner exception.
        /// Any type not listed gets the invalid-login-data alert.
        /// </summary>
        private async void HandleException(Exception ex)
        {
            try
            {
                if (ex == null) return;
                if (ex is Exceptions.IgnoreException) return;

                // A response exception shows an alert only when its inner exception is an
                // HttpRequestException. Without one, or with another inner type, nothing is shown.
                if (ex is Exceptions.esWsResponseException)
                {
                    if (ex.InnerException is not null)
                    {
                        if (ex.InnerException is HttpRequestException exception)
                        {
                            // Exact, case-sensitive comparison of the message text. Any other
                            // message, including a differently worded server error, gets the E1010
                            // alert instead.
                            if (exception.Message.Equals("500 (Internal Server Error)"))
                            {
                                await DisplayAlert(AppResources.LoginIsNotPossible,
                                    $"{AppResources.ErrorInvalidServer}\n\n" +
                                    $"{AppResources.ErrorAskYourProvider}\n\n(E1009)", AppResources.Ok);

                                return;
                            }

                            await DisplayAlert(AppResources.LoginIsNotPossible,
                                $"{AppResources.ErrorInvalidServer}\n\n" +
                                $"{AppResources.ErrorAskYourProvider}\n\n(E1010)", AppResources.Ok);

                            return;
                        }
                    }
                }
                else if (ex is Exceptions.esUnauthorizedAccessException)
                {
                    // Unauthorized is silent here; IsUserAuthenticatedAsync has already prefilled
                    // the fields for it.
                    return;
                }
                else if (ex is Exceptions.esNotValidLoginDataException)
                {
                    await DisplayAlert(AppResources.LoginIsNotPossible,
                        $"{AppResources.ErrorInvalidLoginData}\n\n{AppResources.ErrorAskYourProvider}\n\n(E1000)",
                        AppResources.Ok);
                }
                else if (ex is Exceptions.esInvalidVersionException)
                {
                    await DisplayAlert(AppResources.LoginIsNotPossible,
                        $"{AppResources.ErrorMissingLicenseOrInvalidVersion}\n\n{AppResources.ask_your_provider_2}\n\n(E1001)",
                        AppResources.Ok);
                }
                else if (ex is Exceptions.esMissingLicenseException)
                {
                    await DisplayAlert(AppResources.LoginIsNotPossible,
                        $"{AppResources.ErrorMissingLicenseOrInvalidVersion}\n\n{AppResources.ask_your_provider_2}\n\n(E1002)",
                        AppResources.Ok);
                }
                else if (ex is Exceptions.esServerNotFoundException)
                {
                    await DisplayAlert(AppResources.LoginIsNotPossible,
                        $"{AppResources.ErrorInvalidServer}\n\n{AppResources.ErrorAskYourProvider}\n\n(E1011)",
                        AppResources.Ok);
                }
                else if (ex is Exceptions.esWsCallException)
                {
                    // A call exception without an inner exception shows nothing.
                    if (ex.InnerException is not null)
                    {
                        if (ex.InnerException is TaskCanceledException)
                        {
                            // On the first timeout the user is asked whether to retry; Yes runs
                            // LoginAsync again with the current field contents. The counter is
                            // then 1, so the next timeout shows E1012 and resets it to 0.
                            if (_loginTryCounter == 0)
                            {
                                _loginTryCounter++;

                                // The result is the text of the chosen button. Anything other than
                                // Yes, including No, does nothing more.
                                var unknownLoginResult = await DisplayActionSheet(AppResources.QuestionLoginTookTooLong,
                                    AppResources.No, AppResources.Yes);

                                if (unknownLoginResult.Equals(AppResources.Yes))
                                    LoginAsync();
                            }
                            else
                            {
                                _loginTryCounter = 0;
                                await DisplayAlert(AppResources.LoginIsNotPossible,
                                    $"{AppResources.ErrorInvalidServer}\n\n{AppResources.ErrorAskYourProvider}\n\n(E1012)",
                                    AppResources.Ok);
                            }
                        }
                        else if (ex.InnerException is HttpRequestException)
                        {
                            await DisplayAlert(AppResources.LoginIsNotPossible,
                                $"{AppResources.ErrorInvalidServer}\n\n{AppResources.ErrorAskYourProvider}\n\n(E1011)",
                                AppResources.Ok);
                        }
                        else
                        {
                            // A call exception with any other inner type gets a generic
                            // unknown-error alert.
                            await DisplayAlert(AppResources.Error, AppResources.ErrorUnknown, AppResources.Ok);
                        }
                    }
                }
                else
                {
                    // Any exception type not matched above gets the invalid-login-data message.
                    await DisplayAlert(AppResources.LoginIsNotPossible,
                        $"{AppResources.ErrorInvalidLoginData}\n\n{AppResources.ErrorAskYourProvider}\n\n(E1011)",
                        AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                // Errors while showing an alert are sent to App Center instead of being thrown
                // from an async void method.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }
        #endregion Functions

        #region UI

        /// <summary>
        /// Places the controls in ten auto-height rows of one centered column. The column sits
        /// inside a padded, themed grid that a ScrollView wraps, so the form scrolls on short
        /// screens. When a server is configured, row 5 stays empty and takes no height beyond row
        /// spacing.
        /// </summary>
        private View CreateRealContent()
        {
            var mainGrid = new Grid()
            {
                StyleId = "login_grid",
                AutomationId = "login_grid",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,

                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto}, //Logo space
                    new RowDefinition {Height = GridLength.Auto}, //Header space
                    new RowDefinition {Height = GridLength.Auto}, //Status space
                    new RowDefinition {Height = GridLength.Auto}, //Username space
                    new RowDefinition {Height = GridLength.Auto}, //Password space
                    new RowDefinition {Height = GridLength.Auto}, //Server space
                    new RowDefinition {Height = GridLength.Auto}, //Remember Me space
                    new RowDefinition {Height = GridLength.Auto}, //Login Button space
                    new RowDefinition {Height = GridLength.Auto}, //Forgot Password space
                    new RowDefinition {Height = GridLength.Auto}, //Info space
                }
            };

            mainGrid.Children.Add(GetLogo(), 0, 0);
            mainGrid.Children.Add(GetHeader(), 0, 1);
            mainGrid.Children.Add(GetStatusLabel(), 0, 2);
            mainGrid.Children.Add(GetUsernameField(), 0, 3);
            mainGrid.Children.Add(GetPasswordField(), 0, 4);

            // The server field is created only here. This is the only place
            // serverAddressInputField gets a value.
            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
            {
                mainGrid.Children.Add(GetServerAdressField(), 0, 5);
            }

            mainGrid.Children.Add(GetRememberMeButton(), 0, 6);
            mainGrid.Children.Add(GetLoginButton(), 0, 7);
            mainGrid.Children.Add(GetPasswordLabel(), 0, 8);

            var infoImage = GetInfoIcon();
            mainGrid.Children.Add(infoImage, 0, 9);

            // Default padding is 20 on the sides and 10 at top and bottom. On Android displays at
            // most 1950 pixels high, or iOS displays at most 1350, the top padding drops to 0.
            // Example: an Android display 1920 pixels high gets (20, 0, 20, 10).
            var padding = new Thickness(20, 10, 20, 10);
            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                padding = new Thickness(20, 0, 20, 10);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1350 && Device.RuntimePlatform == Device.iOS)
            {
                padding = new Thickness(20, 0, 20, 10);
            }

            var scrollContentGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "login_grid",
                AutomationId = "login_grid",
                Padding = padding,
            };

            // Uses the same themed background as the page, so the area behind the form matches it.
            scrollContentGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            scrollContentGrid.Children.Add(mainGrid);

            // Stored in the field so LoginPage_SizeChanged can adjust its padding later.
            scrollView = new ScrollView()
            {
                Content = scrollContentGrid
            };

            return scrollView;
        }

        /// <summary>
        /// Status label that wraps long notices by character. On short Android screens its -10
        /// bottom margin pulls the username field closer.
        /// </summary>
        private View GetStatusLabel()
        {
            _statusMessage = new Label
            {
                StyleId = "login_label_status",
                AutomationId = "login_label_status",
                LineBreakMode = LineBreakMode.CharacterWrap,
                Margin = new Thickness(0, 2, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = true,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            _statusMessage.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                _statusMessage.Margin = new Thickness(0, 2, 0, -10);
            }

            return _statusMessage;
        }

        /// <summary>
        /// Builds the themed SVG logo. Margins are chosen by logo name and screen height, the image
        /// source switches between the light and dark logo names with the theme, and both themes
        /// use the light logo's size.
        /// </summary>
        private View GetLogo()
        {
            var margin = new Thickness(0, 0, 0, 10);

            // Logos whose name starts with "valdalor_logo" get their own margins, and those
            // margins change with screen size.
            if (App.AppConfiguration.AppStyle.Logos.LoginLight.Name.StartsWith("valdalor_logo"))
            {
                margin = new Thickness(30, 15, 0, 10);

                // The iOS and Android height checks exclude each other, so at most one overrides
                // the base margin.
                if (DeviceDisplay.MainDisplayInfo.Height <= 1350 && Device.RuntimePlatform == Device.iOS)
                {
                    margin = new Thickness(30, 30, 0, 10);
                }

                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                {
                    margin = new Thickness(30, 10, 0, 0);
                }
            }

            // Embedded-resource path: a fixed namespace prefix plus the configured logo name,
            // loaded from the App assembly set in SvgAssembly.
            var path = $"Education.ScalableVectorGraphics." + App.AppConfiguration.AppStyle.Logos.LoginLight.Name;

            var iconImage = new SvgImageView
            {
                Margin = margin,
                WidthRequest = App.AppConfiguration.AppStyle.Logos.LoginLight.Width,
                HeightRequest = App.AppConfiguration.AppStyle.Logos.LoginLight.Height,
                StyleId = "login_svg_logo",
                AutomationId = "login_svg_logo",
                HorizontalOptions = LayoutOptions.Center,
                SvgAssembly = typeof(App).GetTypeInfo().Assembly,
            };

            // The light-theme path and the dark logo's path are bound to the theme, so the logo
            // follows OS theme changes.
            iconImage.SetOnAppTheme<FileImageSource>(SvgImageView.SvgPathProperty, path, "Education.ScalableVectorGraphics." + App.AppConfiguration.AppStyle.Logos.LoginDark.Name);

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                // Short Android screens get the logo at 75 percent. Example: 200 by 80 becomes 150
                // by 60.
                iconImage.WidthRequest = App.AppConfiguration.AppStyle.Logos.LoginLight.Width * 0.75;
                iconImage.HeightRequest = App.AppConfiguration.AppStyle.Logos.LoginLight.Height * 0.75;
            }

            return iconImage;
        }

        /// <summary>
        /// Large header label with fixed text. Its bottom margin shrinks from 10 to 5 on short
        /// Android screens.
        /// </summary>
        private View GetHeader()
        {
            var profileText = new Label
            {
                StyleId = "login_label_header",
                AutomationId = "login_label_header",
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "Login",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            profileText.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                profileText.Margin = new Thickness(0, 0, 0, 5);
            }

            return profileText;
        }

        /// <summary>
        /// Builds the username field and keeps it in userNameInputField. iOS adds 10 below it;
        /// short Android screens use no margin.
        /// </summary>
        private eSInputField GetUsernameField()
        {
            userNameInputField = new eSInputField
            {
                StyleIdSuffix = "login_username",
                Caption = AppResources.UsernamePlaceholder,
                Placeholder = AppResources.UsernamePlaceholder,
                Hint = AppResources.UsernamePlaceholder,
                Keyboard = Keyboard.Default,
                GridMargin = new Thickness(0),
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                userNameInputField.Margin = new Thickness(0, 0, 0, 10);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                userNameInputField.Margin = new Thickness(0, 0, 0, 0);
            }

            return userNameInputField;
        }

        /// <summary>
        /// Builds the masked password field with the same margin rules as the username field.
        /// </summary>
        private eSInputField GetPasswordField()
        {
            passwordInputField = new eSInputField
            {
                StyleIdSuffix = "login_password",
                Caption = AppResources.PasswordPlaceholder,
                Placeholder = AppResources.PasswordPlaceholder,
                Hint = AppResources.PasswordPlaceholder,
                Keyboard = Keyboard.Default,
                IsPassword = true,
                GridMargin = new Thickness(0),
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                passwordInputField.Margin = new Thickness(0, 0, 0, 10);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                passwordInputField.Margin = new Thickness(0, 0, 0, 0);
            }

            return passwordInputField;
        }

        /// <summary>
        /// Builds the server field with a URL keyboard and the same margin rules. It is called only
        /// when no server is configured.
        /// </summary>
        private eSInputField GetServerAdressField()
        {
            serverAddressInputField = new eSInputField
            {
                StyleIdSuffix = "login_server",
                Caption = AppResources.server,
                Placeholder = AppResources.ServerAddressPlaceholder,
                Hint = AppResources.server,
                Keyboard = Keyboard.Url,
                GridMargin = new Thickness(0),
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                serverAddressInputField.Margin = new Thickness(0, 0, 0, 10);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                serverAddressInputField.Margin = new Thickness(0, 0, 0, 0);
            }

            return serverAddressInputField;
        }

        /// <summary>
        /// Wraps the remember-me checkbox in a grid whose margin pulls it toward the password
        /// field. Later conditions override earlier ones. Example: an iOS display 1300 pixels high
        /// first gets (-1, -5, 0, 0), then (-1, -13, 0, 0). An Android desktop-idiom device always
        /// ends with (-7, 0, 0, 10), even on a short screen.
        /// </summary>
        private Grid GetRememberMeButton()
        {
            var wrapperGrid = new Grid { Margin = new Thickness(-7, -7, 0, 10) };

            if (Device.RuntimePlatform == Device.iOS)
            {
                wrapperGrid.Margin = new Thickness(-1, -5, 0, 0);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1350 && Device.RuntimePlatform == Device.iOS)
            {
                wrapperGrid.Margin = new Thickness(-1, -13, 0, 0);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                wrapperGrid.Margin = new Thickness(-7, -18, 0, 0);
            }

            if (Device.Idiom.Equals(TargetIdiom.Desktop) && Device.RuntimePlatform == Device.Android)
            {
                wrapperGrid.Margin = new Thickness(-7, 0, 0, 10);
            }

            // The checkbox starts from the stored remember-me setting, so AppInit and LoginAsync
            // see the same value the user sees.
            rememberMeCheckbox = new eSCheckbox()
            {
                StyleIdSuffix = "login_rememberMe",
                Text = AppResources.rememberMe,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                CustomMargin = new Thickness(5, 0, 0, 0),
                IsChecked = Settings.RememberMe,
            };

            // PropertyChanged fires for every property; the handler filters for IsChecked.
            rememberMeCheckbox.PropertyChanged += Checkbox_StateChanged;

            wrapperGrid.Children.Add(rememberMeCheckbox);

            return wrapperGrid;
        }

        /// <summary>
        /// Keeps Settings.RememberMe in sync with the checkbox. Unchecking also removes every
        /// secure-storage entry, including the username, so AppInit has nothing to auto-login with
        /// or fall back on until the next successful login.
        /// </summary>
        private void Checkbox_StateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compares against the IsChecked property name of Syncfusion's ToggleButton.
            if (e.PropertyName == Syncfusion.XForms.Buttons.ToggleButton.IsCheckedProperty.PropertyName)
            {
                // Any value other than true takes the unchecked branch.
                if (rememberMeCheckbox.IsChecked == true)
                {
                    Helpers.Settings.RememberMe = true;
                }
                else
                {
                    Helpers.Settings.RememberMe = false;
                    SecureStorage.RemoveAll();
                }
            }
        }

        /// <summary>
        /// The login button's command starts LoginAsync without waiting. Repeat taps are blocked
        /// only by the disabling done in AppInit and LoginAsync.
        /// </summary>
        private eSDefaultButton GetLoginButton()
        {
            loginButton = new eSDefaultButton
            {
                StyleId = "login_button_label",
                AutomationId = "login_button_label",
                Text = AppResources.Login,
                Margin = new Thickness(5, 0, 10, 0),
                Command = new Command(() => LoginAsync())
            };

            return loginButton;
        }

        /// <summary>
        /// Builds the 25 by 25 info icon. Its top margin is 10 by default, 20 on iOS, back to 10 on
        /// short iOS screens and 0 on short Android screens. A tap pushes AboutPage.
        /// </summary>
        private View GetInfoIcon()
        {
            var margin = new Thickness(0, 10, 0, 0);

            if (Device.RuntimePlatform == Device.iOS)
            {
                margin = new Thickness(0, 20, 0, 0);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1350 && Device.RuntimePlatform == Device.iOS)
            {
                margin = new Thickness(0, 10, 0, 0);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
            {
                margin = new Thickness(0, 0, 0, 0);
            }

            _tapImageView = new Image
            {
                StyleId = "login_tabsvg_info",
                AutomationId = "login_tabsvg_info",
                Margin = margin,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25
            };

            // Both themes use the same icon name, so the icon does not change with the theme.
            _tapImageView.SetOnAppTheme<FileImageSource>(Image.SourceProperty, $"{App.AppConfiguration.AppStyle.Icons.Info_Black.Name}", $"{App.AppConfiguration.AppStyle.Icons.Info_Black.Name}");

            var gesImageView = new TapGestureRecognizer();
            gesImageView.Tapped += ((s, e) =>
            {
                // The back button is turned on before pushing, so the user can return here, which
                // runs OnAppearing and AppInit again.
                NavigationPage.SetHasBackButton(this, true);
                NavigationPage.SetBackButtonTitle(this, "");
                Navigation.PushAsync(new AboutPage());
            });

            _tapImageView.GestureRecognizers.Add(gesImageView);

            return _tapImageView;
        }

        /// <summary>
        /// Builds the single-line "forgot password" label, truncated at the end when too long. A
        /// tap pushes ResetPasswordPage with a back button.
        /// </summary>
        private View GetPasswordLabel()
        {
            _tapPasswordView = new Label
            {
                StyleId = "login_forgotPassword_label",
                AutomationId = "login_forgotPassword_label",
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = AppResources.forgot_your_password,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

             // Text color follows the theme, like the other labels.
             _tapPasswordView.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var gesPasswordView = new TapGestureRecognizer();
            gesPasswordView.Tapped += ((s, e) =>
            {
                NavigationPage.SetHasBackButton(this, true);
                NavigationPage.SetBackButtonTitle(this, "");
                Navigation.PushAsync(new ResetPasswordPage());
            });
            // The tap recognizer is the only thing that makes the label interactive. Setting
            // IsEnabled to false in AppInit and LoginAsync is what blocks it during a login.
            _tapPasswordView.GestureRecognizers.Add(gesPasswordView);

            return _tapPasswordView;
        }
        #endregion
    }
}
