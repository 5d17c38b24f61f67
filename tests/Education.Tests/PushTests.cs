/*
 * Drives the app on the device host through DeviceSession text commands and checks the text each
 * command returns. A "push" command delivers a JSON message with a sender, and only messages from
 * Sender reach the app. Data messages trigger a sync that posts local notification 1100 when
 * something changed, and notification messages are posted as they are. SignedIn gives each test a
 * logged-in session. It can also pass a device token that login registers with the server, which
 * the settings page's test push and, on ECS, Registered then check.
 */
using System.IO;
using Xunit;

namespace Education.Tests
{
    /// <summary>
    /// Push messages delivered to the Firebase messaging service on the device host.
    /// </summary>
    [Collection("App")]
    public class PushTests
    {
        private const string Sender = "YOUR_FCM_SENDER_ID";

        private readonly WebServiceFixture _fixture;

        public PushTests(WebServiceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Sends "back" to leave the intro a fresh session shows, sets the device token before
        /// login when one is given so login can register it, and returns once the dashboard is
        /// shown.
        /// </summary>
        private DeviceSession SignedIn(string server, string token = null)
        {
            var device = new DeviceSession();
            device.Send("back");
            if (token != null)
                device.Send("token " + token);
            device.Login(server, "anna.berger", "Start123!");
            device.WaitFor("#dashboard_messages");
            return device;
        }

        [Fact]
        public void DataPushPostsTheChangeAndItsTapOpensTheMessages()
        {
            // The server answers from this copied seed file, so editing the file below changes the
            // server's data while it runs.
            var seed = _fixture.CopyOfSeed();
            using var device = SignedIn(_fixture.Server("ecs", seedFile: seed));
            System.Threading.Thread.Sleep(5000);
            // Renaming one message title is the change the next data push has to find.
            File.WriteAllText(seed, File.ReadAllText(seed).Replace("\"Praxiseinsatz\"", "\"Praxiseinsatz neu\""));

            var posted = device.Send($"push {{\"from\":\"{Sender}\",\"data\":{{\"synchronize\":\"message\"}}}}");
            Assert.Contains("notification 1100: \"\"Es wurden Mitteilungen geändert\"\"", posted);

            // Tapping the notification opens the messages page.
            device.Send("notification 1100");
            device.WaitFor("Label \"Mitteilungen\" #main_page_title");

            var nothingNew = device.Send($"push {{\"from\":\"{Sender}\",\"data\":{{\"synchronize\":\"message\"}}}}");
            // The same push again finds nothing changed since the last sync, so no notification is
            // posted.
            Assert.DoesNotContain("notification 1100", nothingNew);
        }

        [Fact]
        public void NotificationPushIsShownAsItIsAndOtherSendersAreDropped()
        {
            using var device = SignedIn(_fixture.Server("classic"));

            // A notification from a sender other than Sender is dropped without posting anything.
            Assert.DoesNotContain("notification", device.Send("push {\"from\":\"someone-else\",\"notification\":{\"title\":\"Fremd\",\"body\":\"x\"}}"));

            var shown = device.Send($"push {{\"from\":\"{Sender}\",\"notification\":{{\"title\":\"Hinweis\",\"body\":\"Morgen frei\"}}}}");
            // A notification message keeps its own title and body, and tapping it leads to the
            // overview page.
            Assert.Contains("notification 1100: \"Hinweis\" \"Morgen frei\"", shown);
            device.Send("notification 1100");
            device.WaitFor("Label \"Übersicht\" #main_page_title");
        }

        [Theory]
        [InlineData("classic")]
        [InlineData("ecs")]
        public void RefreshedTokenIsRegisteredAtLoginAndTheTestPushReachesTheServer(string generation)
        {
            var server = _fixture.Server(generation, seedFile: _fixture.CopyOfSeed());
            // Without a device token the test push is answered with "E2101"; after signing in with
            // a token the answer is "S2000".
            using (var unregistered = SignedIn(server))
            {
                unregistered.Send("tap #main_page_menu_button");
                unregistered.Send("tap Mehr");
                Assert.Contains("\"E2101\"", unregistered.Send("tap #settings_test_push"));
            }

            using var device = SignedIn(server, token: "device-token-" + generation);
            device.Send("tap #main_page_menu_button");
            device.Send("tap Mehr");
            System.Threading.Thread.Sleep(2000);
            Assert.Contains("\"S2000\"", device.Send("tap #settings_test_push"));
            // The deregistration check below runs only against the ECS server.
            if (generation != "ecs")
                return;

            // Logout deregisters the token (an ECS call): the server no longer verifies it.
            Assert.True(Registered(server, "device-token-ecs"));
            device.Send("answer OK");
            device.Send("tap #settings_logout");
            device.Send("answer OK");
            device.WaitFor("page: LoginPage");
            Assert.False(Registered(server, "device-token-ecs"));
        }

        /// <summary>Asks the ECS server, as the seeded user, whether it holds a registration for the handle.</summary>
        private static bool Registered(string server, string handle)
        {
            // Gets an access token by password grant as the seeded user and sends it as a bearer
            // token. It blocks on .Result because the tests are synchronous. bool.Parse throws on
            // any body other than true or false.
            using var http = new System.Net.Http.HttpClient();
            var form = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = "anna.berger", ["password"] = "Start123!"
            });
            var token = (string)Newtonsoft.Json.Linq.JObject.Parse(http.PostAsync(server + "/auth/connect/token", form).Result
                .Content.ReadAsStringAsync().Result)["access_token"];
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            return bool.Parse(http.GetStringAsync(server + "/api/push/verification?handle=" + handle).Result);
        }
    }
}
