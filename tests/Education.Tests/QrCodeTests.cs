/*
 * Runs a QR check-in end to end on the device host. QrImage renders text as a QR PNG in the
 * session's data folder, OpenScanner opens the scanner, and the "scan" command feeds the file to
 * it. The test scans the same event code twice, then a code that is no event, then the event code
 * again after the server is stopped, reading each resulting alert. The permission dialogs appear
 * only at the first opening, so the first OpenScanner call must pass askedForPermission.
 */
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Education.Tests
{
    /// <summary>
    /// QR check-in: the scanner on the device host sees an image of a code.
    /// </summary>
    [Collection("App")]
    public class QrCodeTests
    {
        private readonly WebServiceFixture _fixture;

        public QrCodeTests(WebServiceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>A PNG of a QR code with the text, in the data folder.</summary>
        private static string QrImage(string folder, string text)
        {
            // ZXing renders a 300 × 300 pixel code with margin 2 as raw pixel data.
            var pixels = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 300, Height = 300, Margin = 2 }
            }.Write(text);
            // A random name gives every call its own file, so several codes in one session never
            // overwrite each other.
            var file = Path.Combine(folder, Path.GetRandomFileName() + ".png");
            // The buffer is read as Bgra32, the four-byte layout BarcodeWriterPixelData writes.
            using var image = Image.LoadPixelData<Bgra32>(pixels.Pixels, pixels.Width, pixels.Height);
            image.SaveAsPng(file);
            return file;
        }

        /// <summary>Opens the scanner; the first time the camera and storage permissions are granted.</summary>
        private static void OpenScanner(DeviceSession device, bool askedForPermission = false)
        {
            device.Send("tap #main_page_qrcode");
            // Two answers follow the prompt, one for each of the two permissions.
            if (askedForPermission)
            {
                device.WaitFor("permission:");
                device.Send("answer Allow");
                device.Send("answer Allow");
            }
            // Returns once the scanner is shown, so the next "scan" reaches it.
            device.WaitFor("Scanner");
        }

        [Fact]
        public void ScanningAnEventCodeConfirmsParticipationOnceAndAnyOtherCodeOrAnUnreachableServerIsTold()
        {
            using var device = new DeviceSession();
            device.Send("back");
            var server = _fixture.Server("ecs", seedFile: _fixture.CopyOfSeed());
            device.Login(server, "anna.berger", "Start123!");
            device.WaitFor("#dashboard_messages");
            // The event name in this payload is the one the confirmation prompt quotes.
            var eventCode = QrImage(device.DataFolder, "{\"eventId\":\"9a8b7c6d-5e4f-4a3b-8c2d-1e0f00000002\",\"eventName\":\"Anatomie\"}");

            OpenScanner(device, askedForPermission: true);
            device.Send("scan " + eventCode);
            var prompt = device.WaitFor("alert:");
            // A single scan must raise exactly one prompt.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(prompt, "alert:"));
            Assert.Contains("Die Teilnahme an \"Anatomie\" bestätigen?", prompt);
            device.Send("answer Ja");
            Assert.Contains("Die Teilnahme wurde bestätigt", device.WaitFor("alert:"));
            device.Send("answer OK");

            // Scanning the same event again after confirming it is reported as already registered.
            OpenScanner(device);
            device.Send("scan " + eventCode);
            device.WaitFor("alert:");
            device.Send("answer Ja");
            Assert.Contains("Die Teilnahme wurde bereits registriert.", device.WaitFor("alert:"));
            device.Send("answer OK");

            OpenScanner(device);
            // Text that is not an event payload is rejected as an invalid code.
            device.Send("scan " + QrImage(device.DataFolder, "kein Ereignis"));
            Assert.Contains("Der gescannte QR-Code ist nicht valide", device.WaitFor("alert:"));
            device.Send("answer OK");

            // With the server stopped the confirmation fails, and afterwards the scan button must
            // not be left disabled.
            _fixture.Stop(server);
            OpenScanner(device);
            device.Send("scan " + eventCode);
            device.WaitFor("alert:");
            device.Send("answer Ja");
            Assert.Contains("konnten nicht bestätigt werden", device.WaitFor("alert:"));
            Assert.DoesNotContain("(disabled) #main_page_qrcode", device.Send("answer OK"));
        }
    }
}
