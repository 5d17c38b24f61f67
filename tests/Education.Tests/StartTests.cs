/*
 * Starts the app on the device host through DeviceSession and follows its first screens: the intro
 * carousel, the login page and its alerts, the main page drawer, and an automatic sign-in on a
 * later launch. Most tests send "back" first to skip the intro. The last test reuses a session's
 * data folder to launch the app a second time.
 */
using Xunit;

namespace Education.Tests
{
    /// <summary>
    /// The app as the device host starts it: intro, login page, main page.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        private readonly WebServiceFixture _fixture;

        public StartTests(WebServiceFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void FirstStartShowsTheIntroAndBackLeadsToTheLoginPage()
        {
            using var device = new DeviceSession();
            // A fresh session starts on the intro; two left swipes from the first slide reach the
            // third and last one.
            device.WaitFor("page: InfoPage");
            device.Send("swipe #intro_carousel left");
            var last = device.Send("swipe #intro_carousel left");
            Assert.Contains("Carousel slide 3 of 3", last);
            Assert.Contains("Label \"Über EDUCATION APP\" #intro_grid_three_label_one", last);

            // Back on the intro leads to the login page.
            device.Send("back");

            device.WaitFor("page: LoginPage");
            Assert.Contains("#login_button_label", device.Screen);
        }

        [Fact]
        public void LoginReachesTheMainPageWithTheUsersNameInTheDrawer()
        {
            using var device = new DeviceSession();
            device.Send("back");
            device.Login(_fixture.Server("classic"), "anna.berger", "Start123!");

            device.WaitFor("page: MainPage");
            var drawer = device.Send("tap #main_page_menu_button");

            // The drawer shows the contact as last name then first name, together with the e-mail
            // address.
            Assert.Contains("Label \"Berger Anna\" #main_page_contact_name", drawer);
            Assert.Contains("anna.berger@example.org", drawer);
        }

        [Fact]
        public void WrongPasswordAndEmptyUserNameShowTheirAlerts()
        {
            using var device = new DeviceSession();
            device.Send("back");

            device.Login(_fixture.Server("ecs"), "anna.berger", "falsch");
            // A wrong password is reported with code (E1000); back then closes the alert so the
            // second login can start.
            Assert.Contains("(E1000)", device.WaitFor("alert:"));
            device.Send("back");

            device.Login(_fixture.Server("ecs"), "", "Start123!");
            var alert = device.WaitFor("alert:");
            // An empty user name gets a different alert, and the app stays on the login page.
            Assert.DoesNotContain("(E1000)", alert);
            Assert.Contains("page: LoginPage", alert);
        }

        [Fact]
        public void RememberMeSignsInByItselfOnTheNextLaunch()
        {
            // The tokens count as expired a few seconds after login, so the next launch has to
            // sign in anew with the remembered credentials.
            var server = _fixture.Server("ecs", tokenSeconds: 100, refreshTokenSeconds: 125);
            string data;
            using (var device = new DeviceSession())
            {
                // The folder is kept so the second session launches with the remembered
                // credentials.
                data = device.DataFolder;
                device.Send("back");
                device.Login(server, "ben.koch", "Start123!", rememberMe: true);
                // ben.koch must change his password, so his login ends on ChangePasswordPage.
                device.WaitFor("page: ChangePasswordPage");
            }
            // The refresh token lives 125 s, 5 s beyond the 120 s margin, so waiting 6 s lets it
            // expire too and only the remembered credentials can sign in.
            System.Threading.Thread.Sleep(6000);

            using (var again = new DeviceSession(data))
                again.WaitFor("page: ChangePasswordPage");
        }
    }
}
