// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerView: the camera is the device host's, which
// hands over an image file; the image is decoded with ZXing.Net and a found code is reported
// through OnScanResult while scanning and analysing.
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; }

        /// <summary>The camera sees the image in the file; false when no code was found in it or the scanner is off.</summary>
        public bool Scan(string imageFile)
        {
            if (!IsScanning || !IsAnalyzing)
                return false;
            using var image = SixLabors.ImageSharp.Image.Load<Rgb24>(imageFile);
            var pixels = new byte[image.Width * image.Height * 3];
            image.CopyPixelDataTo(pixels);
            var source = new RGBLuminanceSource(pixels, image.Width, image.Height);
            var result = new MultiFormatReader().decode(new BinaryBitmap(new ZXing.Common.HybridBinarizer(source)),
                new System.Collections.Generic.Dictionary<DecodeHintType, object> { [DecodeHintType.TRY_HARDER] = true });
            if (result == null)
                return false;
            OnScanResult?.Invoke(result);
            return true;
        }
    }
}
