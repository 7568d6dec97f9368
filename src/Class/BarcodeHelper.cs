using System.Drawing;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace QrDisplay.Class
{
    /// <summary>QR pictures of a text, drawn with ZXing.</summary>
    public static class BarcodeHelper
    {
        /// <summary>A 300x300 QR with the low error correction that fits the longest texts.</summary>
        public static Bitmap GetQRCodeByText(string text)
        {
            return Draw(text, 300, ErrorCorrectionLevel.L);
        }

        /// <summary>A 300x300 QR with high error correction, for texts short enough to afford it.</summary>
        public static Bitmap GetQRCodeByTextForDORVIVIO(string text)
        {
            return Draw(text, 300, ErrorCorrectionLevel.H);
        }

        private static Bitmap Draw(string text, int size, ErrorCorrectionLevel level)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = size, Height = size, Margin = 1, CharacterSet = "UTF-8", ErrorCorrection = level }
            };
            return writer.Write(text);
        }
    }
}
