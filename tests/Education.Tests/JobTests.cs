/*
 * Each test starts its own DeviceSession, leaves the host's first screen with back, and signs in
 * against a fixture server. It then types, taps and answers dialogs as a user would, and asserts
 * on the printed screens. Elements are addressed by their #automation id, by visible text, or by
 * the bracketed element number the host prints. Tests that change server data pass a server built
 * on their own copy of the seed, and some rewrite that copy while the app runs. Each alert must be
 * answered before the next step, and every session is disposed at the end of its test through
 * using.
 */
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

        /// <summary>
        /// Shared sign-in. The optional server lets a test use one built on its own seed copy, and
        /// the dashboard's messages tile showing marks a finished login.
        /// </summary>
        private DeviceSession SignedIn(string generation, string server = null)
        {
            var device = new DeviceSession();
            // Leaves the host's first screen; Login then waits for the login button.
            device.Send("back");
            device.Login(server ?? _fixture.Server(generation), "anna.berger", "Start123!");
            device.WaitFor("#dashboard_messages");
            return device;
        }

        [Fact]
        public void DrawerEntrySwitchesTheTabAndBackReturnsToTheDashboard()
        {
            using var device = SignedIn("classic");
            // The drawer must be open before its entries can be tapped by their text.
            device.Send("tap #main_page_menu_button");

            var calendar = device.Send("tap Kalender");
            Assert.Contains("Label \"Kalender\" #main_page_title", calendar);
            Assert.Contains("#calendar_next", calendar);

            // Back from a tab chosen in the drawer returns to the dashboard.
            var dashboard = device.Send("back");
            Assert.Contains("Label \"Übersicht\" #main_page_title", dashboard);

            device.Send("tap #main_page_menu_button");
            // Choosing the dashboard from the drawer shows its QR-code button again.
            Assert.Contains("#main_page_qrcode", device.Send("tap Übersicht"));
        }

        [Fact]
        public void OpeningAMessageMarksItReadAndItsAttachmentOpens()
        {
            using var device = SignedIn("ecs");
            device.Send("tap #dashboard_messages");
            device.WaitFor("Stundenplan");

            device.Send("tap Stundenplan");
            // The host prints where the app opened the attachment: a file under files in the
            // session's data folder, so it was saved locally before opening.
            var opened = device.Send("tap #message_attachment");
            Assert.Contains("opened: file://" + device.DataFolder + "/files/Stundenplan.txt", opened);

            var list = device.Send("back");
            // Cuts the list from the message's quoted title up to the next element marked
            // Tappable, or to the end, so the unread marker is looked for only in that item.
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

            // Quotes make the tap match the visible title.
            var details = device.Send("tap \"Bewegungsapparat\"");

            // The page name and the room and lecturer labels show that the event's details were
            // loaded and bound.
            Assert.Contains("page: AppointmentDetailPageEvent", details);
            Assert.Contains("Label \"Raum 2.03\" #appointment_event_room", details);
            Assert.Contains("Label \"Petra Lang M.A.\" #appointment_event_lecturerName", details);
        }
    

        [Fact]
        public void AbsencesShowByMonthAndLeaveTheOtherAppointmentsInTheChangeLog()
        {
            using var device = SignedIn("ecs");
            device.Send("tap #dashboard_absences");

            // Absences are grouped under month headers, and each one's reason shows as the entry's
            // description.
            var absences = device.WaitFor("Arzttermin");
            Assert.Contains("#absences_listView_groupHeader", absences);
            Assert.Contains("Label \"Krankheit\" #absences_listViewEntry_description", absences);

            // A fixed five-second pause on the absences page before the updates list is read.
            System.Threading.Thread.Sleep(5000);
            device.Send("back");
            device.Send("tap #dashboard_updates");
            var updates = device.WaitFor("importiert");
            // Loading only the absences must not make the change log report the other appointments
            // as deleted.
            Assert.DoesNotContain("wurde gelöscht", updates);
        }
    

        [Fact]
        public void ProfileShowsEachFieldInFullAndTheQrCodeBrightlyUntilClosed()
        {
            using var device = SignedIn("classic");
            device.Send("tap #main_page_menu_button");
            device.Send("tap #main_page_menu_header");
            var profile = device.WaitFor("#profile_page_place");
            Assert.Contains("Label \"Berlin\" #profile_page_place", profile);

            // Tapping a field's grid opens a popup with the field's full text.
            var field = device.Send("tap #profile_page_street_grid");
            Assert.Contains("Label \"Lindenstraße 1\" #profile_popup_item", field);
            device.Send("back");

            // The QR code has no id, so the tap uses the number of the first tappable element
            // printed after the line containing QRCode.
            var qrCode = device.Send("tap " + TappableAfter(device.Screen, "QRCode"));
            // The host prints the screen brightness: full while the code is shown, and no longer
            // full after back closes the popup.
            Assert.Contains("brightness: 1", qrCode);
            Assert.Contains("popup:", qrCode);
            Assert.DoesNotContain("brightness: 1", device.Send("back"));
        }

        /// <summary>The number of the tappable element printed right after the line that contains the text.</summary>
        private static string TappableAfter(string screen, string text)
        {
            // Starts at the first occurrence of the text, takes the six characters in front of the
            // next "Tappable" and returns what lies between the brackets in them, so "  [12]
            // Tappable" gives 12; a text that is not on the screen makes Substring throw.
            var after = screen.Substring(screen.IndexOf(text));
            var tappable = after.Substring(after.IndexOf("Tappable") - 6, 6);
            return tappable.Substring(tappable.IndexOf('[') + 1, tappable.IndexOf(']') - tappable.IndexOf('[') - 1);
        }

        [Fact]
        public void SettingsShowAboutAndLogoutClearsTheSessionForTheNextLogin()
        {
            using var device = SignedIn("ecs");
            device.Send("tap #main_page_menu_button");
            device.Send("tap Mehr");

            // The About page shows the API version the server reports.
            var about = device.Send("tap #settings_about");
            Assert.Contains("page: AboutPage", about);
            Assert.Contains("API Version: 202005", about);
            device.Send("back");

            // Logout asks for confirmation, which is answered with OK.
            device.Send("tap #settings_logout");
            device.Send("answer OK");
            device.WaitFor("page: LoginPage");
            // After logout the secure storage file holds an empty JSON object, so no stored values
            // are left for the next sign-in.
            Assert.Equal("{}", System.IO.File.ReadAllText(System.IO.Path.Combine(device.DataFolder, "SecureStorage", "securestorage.json")));

            // Signing in again on the same device must work from this cleared state.
            device.Login(_fixture.Server("ecs"), "anna.berger", "Start123!");
            device.WaitFor("#dashboard_messages");
        }

        [Fact]
        public void PasswordResetIsSentOnlyForTheUsersMail()
        {
            // No sign-in is needed, since the reset is requested from the login page.
            using var device = new DeviceSession();
            device.Send("back");
            device.WaitFor("#login_forgotPassword_label");
            device.Send("tap #login_forgotPassword_label");
            device.Send("type #inputfield_reset_user anna.berger");
            device.Send("type #inputfield_reset_server " + _fixture.Server("classic"));

            // A mail that is not the user's must be refused with the input-check alert, which has
            // to be answered before the next try.
            device.Send("type #inputfield_reset_mail fremd@example.org");
            device.Send("tap #reset_send");
            Assert.Contains("Bitte überprüfen Sie Ihre Eingabe.", device.WaitFor("alert:"));
            device.Send("answer OK");

            device.Send("type #inputfield_reset_mail anna.berger@example.org");
            // The user's own mail leads straight to the confirmation.
            Assert.Contains("Das Passwort wurde zurückgesetzt", device.Send("tap #reset_send"));
        }

        [Fact]
        public void ChangePasswordPageChecksTheEntriesThenLeadsToTheMainPage()
        {
            // This user is led to the change-password page after login, and the test runs it on a
            // server with its own seed copy.
            var server = _fixture.Server("classic", seedFile: _fixture.CopyOfSeed());
            using var device = new DeviceSession();
            device.Send("back");
            device.Login(server, "ben.koch", "Start123!");
            device.WaitFor("page: ChangePasswordPage");
            device.Send("type #inputfield_current_password Start123!");
            device.Send("type #inputfield_new_password Neu456!");

            // Errors are checked one at a time: first a repeat that differs, then a wrong current
            // password, with each alert answered before the entry is corrected.
            device.Send("type #inputfield_repeat_password Anders789!");
            Assert.Contains("Bitte stimmen die eingegebenen Passwörter überein.", device.Send("tap #change_password_save"));
            device.Send("answer OK");

            device.Send("type #inputfield_repeat_password Neu456!");
            device.Send("type #inputfield_current_password Falsch1!");
            Assert.Contains("Das aktuelle Passwort ist nicht korrekt.", device.Send("tap #change_password_save"));
            device.Send("answer OK");

            device.Send("type #inputfield_current_password Start123!");
            // With every entry right, the confirmation is answered and the main page follows.
            device.Send("tap #change_password_save");
            device.Send("answer OK");
            device.WaitFor("#dashboard_messages");
        }
    

        [Fact]
        public void FromAnOperationTheTrainerAndTheFacilityHandTheirContactsToTheDevice()
        {
            using var device = SignedIn("ecs");
            device.Send("tap #dashboard_next_operation");
            device.WaitFor("Praxiseinsatz Innere Medizin");
            device.Send("tap \"Praxiseinsatz Innere Medizin\"");
            device.WaitFor("#appointment_Operation_responsible");

            // The trainer's popup hands each contact field to the device: the phone number as a
            // tel: link and the mail as a mailto: link.
            device.Send("tap #appointment_Operation_responsible");
            device.WaitFor("#trainer_phone");
            Assert.Contains("Label \"+49 30 9876501\" #profile_popup_item", device.Send("tap #trainer_phone_grid"));
            Assert.Contains("opened: tel:+49 30 9876501", device.Send("tap #profile_popup_item"));
            device.Send("back");
            device.Send("tap #trainer_mail_grid");
            Assert.Contains("opened: mailto:martin.schulz@example.org", device.Send("tap #profile_popup_item"));
            device.Send("back");
            device.Send("back");

            // The facility page opens a map query on its address; the comma is sent encoded as %2C
            // and the coordinates are left at 0,0.
            device.Send("tap #appointment_Operation_institution");
            device.WaitFor("Klinikweg 10");
            Assert.Contains("opened: geo:0,0?q=Klinikweg 10%2C 10178 Berlin", device.Send("tap #map_show_route"));
        }

        [Fact]
        public void NewAbsenceNeedsAReasonKeepsATimedOneToOneDayAndIsSentWithItsCertificatePhoto()
        {
            using var device = SignedIn("classic", _fixture.Server("classic", seedFile: _fixture.CopyOfSeed()));
            device.Send("tap #dashboard_absences");
            device.WaitFor("Arzttermin");
            // The new-absence popup is reached by pulling on the list and tapping neu.
            device.Send("pull #absences_listViewEntry");
            device.Send("tap neu");

            // Saving without a reason is refused; this message is closed by tapping OK rather than
            // with answer.
            Assert.Contains("Bitte geben Sie den Grund an.", device.Send("tap Sichern"));
            device.Send("tap OK");

            // After the switch is tapped, setting the begin date to yesterday also sets the end
            // date picker to that day and disables it, so the absence cannot span days; the second
            // tap sets the switch back.
            device.Send("tap #switch_allday");
            var earlier = System.DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            Assert.Contains("DatePicker " + earlier + " (disabled) #datepicker_popupLayout_appointmentEndDatePicker",
                device.Send("type #datepicker_popupLayout_appointmentBeginDatePicker " + earlier));
            device.Send("tap #switch_allday");

            // The 21st of the current month: the first of the month plus 20 days.
            var day = System.DateTime.Today.AddDays(1 - System.DateTime.Today.Day).AddDays(20);
            device.Send("pick #popupLayout_repeatComboBox Arzttermin");
            device.Send("type #datepicker_popupLayout_appointmentBeginDatePicker " + day.ToString("yyyy-MM-dd"));
            device.Send("tap #popupLayout_certificate");
            device.Send("tap \"Foto aufnehmen\"");
            // Two permission prompts are allowed before the host asks for a camera photo.
            device.Send("answer Allow");
            device.Send("answer Allow");
            device.WaitFor("photo: \"camera\"");
            // A photo file that does not exist must be dropped without any progress being shown;
            // the camera is then opened again for a real photo.
            Assert.DoesNotContain("progress:", device.Send("photo " + System.IO.Path.Combine(device.DataFolder, "missing.png")));
            device.Send("tap \"Foto aufnehmen\"");
            device.WaitFor("photo: \"camera\"");
            var photo = System.IO.Path.Combine(device.DataFolder, "attest.png");
            // Any readable PNG serves as the certificate photo, and 40 by 30 pixels keeps it
            // small.
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgb24>(40, 30))
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, photo);
            device.Send("photo " + photo);
            device.Send("tap Sichern");

            // The list shows the new absence's day as dd/MM, and three date entries must then be
            // listed.
            var list = device.WaitFor(day.ToString("dd/MM"));
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(list, "#absences_listViewEntry_date").Count);
        }
    

        [Fact]
        public void AChangeOnTheServerShowsInTheUpdatesAndOpensWhatItAnchors()
        {
            var seed = _fixture.CopyOfSeed();
            using var device = SignedIn("ecs", _fixture.Server("ecs", seedFile: seed));
            // A fixed pause after sign-in, before the seed copy is edited.
            System.Threading.Thread.Sleep(5000);
            System.IO.File.WriteAllText(seed, System.IO.File.ReadAllText(seed).Replace("\"Willkommen\"", "\"Herzlich willkommen\""));

            device.Send("tap #dashboard_messages");
            // The messages page loads again from the server and shows the renamed subject.
            device.WaitFor("Herzlich willkommen");
            System.Threading.Thread.Sleep(5000);
            device.Send("back");
            device.Send("tap #dashboard_updates");
            // The rename shows in the updates list, and tapping the entry switches to the messages
            // tab it anchors.
            device.WaitFor("Eine Mitteilung wurde geändert.");

            var messages = device.Send("tap \"Eine Mitteilung wurde geändert.\"");
            Assert.Contains("Label \"Mitteilungen\" #main_page_title", messages);
        }
    

        [Fact]
        public void ProfilePictureIsTakenSentAndDeletedAndTheHeaderFollows()
        {
            using var device = SignedIn("ecs", _fixture.Server("ecs", seedFile: _fixture.CopyOfSeed()));
            device.Send("tap #main_page_menu_button");
            // Without a picture, the drawer header has no image element at number 2.
            Assert.DoesNotContain("    [2] Image", device.Screen);
            device.Send("tap #main_page_menu_header");
            device.WaitFor("#profile_page_editIimage");
            device.Send("tap #profile_page_editIimage");
            var photo = System.IO.Path.Combine(device.DataFolder, "me.png");
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgb24>(40, 40))
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, photo);

            // The host answers the camera with the 40 by 40 PNG written just before.
            device.Send("tap #profile_image_take");
            device.Send("photo " + photo);
            Assert.Contains("Die Änderung wurde gespeichert", device.WaitFor("alert:"));
            device.Send("answer OK");
            device.Send("back");
            device.Send("back");
            // After saving, the header shows the picture as element 2; after the deletion below,
            // it is gone again.
            Assert.Contains("    [2] Image", device.Send("tap #main_page_menu_button"));

            device.Send("tap #main_page_menu_header");
            device.WaitFor("#profile_page_editIimage");
            device.Send("tap #profile_page_editIimage");
            // The deletion is reported in an alert, which is answered before going back.
            Assert.Contains("Das Foto wurde gelöscht.", device.Send("tap #profile_image_delete"));
            device.Send("answer OK");
            device.Send("back");
            device.Send("back");
            Assert.DoesNotContain("    [2] Image", device.Send("tap #main_page_menu_button"));
        }
    

        [Fact]
        public void ChangeMailPageChecksTheEntriesThenLeadsToTheMainPage()
        {
            using var device = new DeviceSession();
            device.Send("back");
            // This user is led to the change-mail page after login, and the test runs it on a
            // server with its own seed copy.
            device.Login(_fixture.Server("ecs", seedFile: _fixture.CopyOfSeed()), "clara.wolf", "Start123!");
            device.WaitFor("page: ChangeMailPage");
            device.Send("type #inputfield_new_mail clara.wolf@example.org");
            device.Send("type #inputfield_mail_password Start123!");

            // Same order as on the password page: a mismatched repeat mail first, then a wrong
            // password, then the right entries.
            device.Send("type #inputfield_repeat_mail clara@example.org");
            Assert.Contains("Die Verifizierungs-E-Mails sind nicht identisch.", device.Send("tap #change_mail_save"));
            device.Send("answer OK");

            device.Send("type #inputfield_repeat_mail clara.wolf@example.org");
            device.Send("type #inputfield_mail_password Falsch1!");
            Assert.Contains("Das Passwort ist nicht korrekt.", device.Send("tap #change_mail_save"));
            device.Send("answer OK");

            device.Send("type #inputfield_mail_password Start123!");
            device.Send("tap #change_mail_save");
            device.Send("answer OK");
            device.WaitFor("#dashboard_messages");
        }
    

        [Fact]
        public void TappingACalendarAbsenceOpensItsDetails()
        {
            using var device = SignedIn("ecs");
            device.Send("tap #dashboard_next_event");
            device.WaitFor("Arzttermin");

            var details = device.Send("tap \"Arzttermin\"");

            Assert.Contains("page: AppointmentDetailPageAbsence", details);
            Assert.Contains("Label \"Arzttermin\" #appointment_absence_subject", details);
            // The absence's start time shows quoted as '08:00'.
            Assert.Contains("'08:00'", details);
        }

        /// <summary>
        /// Both generations must show the same instructors and mark.
        /// </summary>
        [Theory]
        [InlineData("classic")]
        [InlineData("ecs")]
        public void TappingAPracticalTrainingUnitOpensItsDetails(string generation)
        {
            using var device = SignedIn(generation);
            device.Send("tap #main_page_menu_button");
            device.Send("tap Kalender");
            device.WaitFor("Anleitung Verbandswechsel");

            var details = device.Send("tap \"Anleitung Verbandswechsel\"");

            Assert.Contains("page: AppointmentDetailPagePracticalTrainingUnit", details);
            Assert.Contains("Label \"Dr. Martin Schulz\" #appointment_practicalTrainingUnit_instructors", details);
            Assert.Contains("Label \"1.7\" #appointment_practicalTrainingUnit_mark", details);
        }

        [Fact]
        public void SettingsSendATestPushAndCleanUpTheAttachments()
        {
            using var device = SignedIn("classic");
            device.Send("tap #dashboard_messages");
            device.WaitFor("Stundenplan");
            device.Send("tap Stundenplan");
            device.Send("tap #message_attachment");
            device.Send("back");
            device.Send("tap #main_page_menu_button");
            // Opening the attachment saved it, so the settings page counts its size.
            Assert.Contains("Label \"0.05 KB\"", device.Send("tap Mehr"));

            // The test push comes back as an alert carrying its title and a code.
            Assert.Contains("alert: \"Testbenachrichtigung\" \"E2101\"", device.Send("tap #settings_test_push"));
            device.Send("answer OK");

            // With 0 days, the cleanup must empty the files folder, and the shown size drops to
            // 0.00 KB.
            device.Send("type #settings_by_days 0");
            Assert.Contains("Ihre Anlagen wurden gelöscht", device.Send("tap #settings_cleanup"));
            device.Send("answer OK");
            Assert.Contains("Label \"0.00 KB\"", device.Screen);
            Assert.Empty(System.IO.Directory.GetFiles(System.IO.Path.Combine(device.DataFolder, "files")));
        }
    

        [Fact]
        public void LoadMoreShowsAbsencesBeyondTheFirstYear()
        {
            var seed = _fixture.CopyOfSeed();
            // Inserts one more absence at the head of the seed copy's absence list before the app
            // starts; it must be missing from the first list of absences.
            System.IO.File.WriteAllText(seed, System.IO.File.ReadAllText(seed).Replace("\"absences\": [",
                "\"absences\": [ {\"id\": \"9a8b7c6d-5e4f-4a3b-8c2d-1e0f00000039\", \"month\": 15, \"day\": 5, \"from\": \"00:00\", \"to\": \"00:00\", \"isAllDay\": true, \"reasonId\": 3},"));
            using var device = SignedIn("classic", _fixture.Server("classic", seedFile: seed));
            device.Send("tap #dashboard_absences");
            Assert.DoesNotContain("Familiäre Gründe", device.WaitFor("Arzttermin"));

            // The … entry loads further absences, after which the added one shows.
            device.Send("tap \"…\"");

            device.WaitFor("Familiäre Gründe");
        }
    }
}
