using Xunit;

namespace Education.Tests
{
    /// <summary>
    /// The screens' jobs, tapped through on the device host as a user would.
    /// </summary>
    [Collection("App")]
    public class JobTests
    {
        private readonly WebServiceFixture _fixture;

        public JobTests(WebServiceFixture fixture)
        {
            _fixture = fixture;
        }

        private DeviceSession SignedIn(string generation, string user = "anna.berger")
        {
            var device = new DeviceSession();
            device.Send("back");
            device.Login(_fixture.Server(generation), user, "Start123!");
            device.WaitFor("#dashboard_messages");
            return device;
        }

        [Fact]
        public void DrawerEntrySwitchesTheTabAndBackReturnsToTheDashboard()
        {
            using var device = SignedIn("classic");
            device.Send("tap #main_page_menu_button");

            var calendar = device.Send("tap Kalender");
            Assert.Contains("Label \"Kalender\" #main_page_title", calendar);
            Assert.Contains("#calendar_next", calendar);

            var dashboard = device.Send("back");
            Assert.Contains("Label \"Übersicht\" #main_page_title", dashboard);
        }

        [Fact]
        public void OpeningAMessageMarksItReadAndItsAttachmentOpens()
        {
            using var device = SignedIn("ecs");
            device.Send("tap #dashboard_messages");
            device.WaitFor("Stundenplan");

            device.Send("tap Stundenplan");
            var opened = device.Send("tap #message_attachment");
            Assert.Contains("opened: file://" + device.DataFolder + "/files/Stundenplan.txt", opened);

            var list = device.Send("back");
            var item = list.Substring(list.IndexOf("\"Stundenplan\""));
            item = item.Substring(0, item.Contains("Tappable") ? item.IndexOf("Tappable") : item.Length);
            Assert.DoesNotContain("Neue Mitteilung!", item);
        }

        [Fact]
        public void TappingACalendarEventOpensItsDetailsFromTheServer()
        {
            using var device = SignedIn("classic");
            device.Send("tap #dashboard_next_event");
            device.WaitFor("Bewegungsapparat");

            var details = device.Send("tap \"Bewegungsapparat\"");

            Assert.Contains("page: AppointmentDetailPageEvent", details);
            Assert.Contains("Label \"Raum 2.03\" #appointment_event_room", details);
            Assert.Contains("Label \"Petra Lang M.A.\" #appointment_event_lecturerName", details);
        }
    

        [Fact]
        public void AbsencesShowByMonthAndLeaveTheOtherAppointmentsInTheChangeLog()
        {
            using var device = SignedIn("ecs");
            device.Send("tap #dashboard_absences");

            var absences = device.WaitFor("Arzttermin");
            Assert.Contains("#absences_listView_groupHeader", absences);
            Assert.Contains("Label \"Krankheit\" #absences_listViewEntry_description", absences);

            System.Threading.Thread.Sleep(3000);
            device.Send("back");
            device.Send("tap #dashboard_updates");
            var updates = device.WaitFor("importiert");
            Assert.DoesNotContain("wurde gelöscht", updates);
        }
    }
}
