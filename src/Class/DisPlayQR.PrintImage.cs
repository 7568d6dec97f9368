/*
 * Renders a square preview into the main form's pictureBox1 and shows its encoded size, in whole
 * KB, in label35. Both overloads first clear the picture box and then pick a source: an existing
 * file path, then an order-driven image, then the bundled waiting picture. The first overload
 * reads the path from txt_filepath, and the second uses its url argument. Every resized image is
 * drawn at picDisSize × picDisSize with the four rendering settings held on the main form. The
 * animated-QR path of the second overload keeps a 1-based frame cursor, Ani_Index, on the main
 * form between calls, and any exception that reaches an outer catch leaves the display without a
 * new image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QrDisplay.Class
{
    public partial class DisPlayQR
    {
        /// <summary>
        /// The path in txt_filepath wins over orderid. A non-empty orderid shows the stored base64
        /// image when Enable_Ani_QR is set, and the waiting picture otherwise. With no orderid, the
        /// waiting picture is shown. Every failure is swallowed by the empty catch at the end, so
        /// the caller never sees an exception.
        /// </summary>
        public async Task PrintImageAsync(string orderid, bool showMsg)
        {
            try
            {
                // Queued asynchronously on the UI thread, so the old image is released from view
                // before the new one is built off-thread.
                Global.mainform.pictureBox1.BeginInvoke((Action)(() =>
                {
                    Global.mainform.pictureBox1.Image = null;
                }));

                // The text box is read from the calling thread, not through Invoke.
                string path = Global.mainform.txt_filepath.Text;
                if (File.Exists(path))
                {
                    string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
                    // The comparison ignores case, so "PHOTO.JPG" matches ".jpg". Files with other
                    // extensions go to the else branch, which still tries to load them as images.
                    if (imageExtensions.Contains(Path.GetExtension(path).ToLower()))
                    {
                        // The result is always square. A non-square source is stretched to
                        // picDisSize on both axes rather than letter-boxed.
                        Bitmap resized = new Bitmap(Global.mainform.picDisSize, Global.mainform.picDisSize);
                        using (Graphics graphics = Graphics.FromImage(resized))
                        {
                            // These four settings come from the form, so the quality and
                            // smoothness of the scaling can be changed in one place for every
                            // branch.
                            graphics.InterpolationMode = Global.mainform.interpolationMode;
                            graphics.SmoothingMode = Global.mainform.smoothingMode;
                            graphics.PixelOffsetMode = Global.mainform.pixelOffsetMode;
                            graphics.CompositingQuality = Global.mainform.compositingQuality;
                            graphics.DrawImage(Image.FromFile(path), 0, 0, Global.mainform.picDisSize, Global.mainform.picDisSize);
                        }
                        byte[] compressedImageBytes;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The JPEG bytes are used only to measure a size for the label. The
                            // picture box receives the uncompressed bitmap itself.
                            resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            compressedImageBytes = ms.ToArray();
                        }

                        // Invoke blocks until the UI thread has assigned the image, and only then
                        // is the label update queued.
                        Global.mainform.pictureBox1.Invoke((Action)(() =>
                        {
                            Global.mainform.pictureBox1.Image = resized;
                        }));

                        Global.mainform.BeginInvoke((Action)(() =>
                        {
                            // The division is integer, so 52,000 bytes gives 52000 / 1024 = 50 and
                            // the label shows 50KB. Anything under 1024 bytes shows 0KB.
                            Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                        }));

                    }
                    else
                    {
                        // This branch is taken for an existing file whose extension is not in the
                        // list above. Image.FromFile then decides whether it can be read, and a
                        // failure lands in the outer catch.
                        Bitmap resized = new Bitmap(Global.mainform.picDisSize, Global.mainform.picDisSize);
                        using (Graphics graphics = Graphics.FromImage(resized))
                        {
                            graphics.InterpolationMode = Global.mainform.interpolationMode;
                            graphics.SmoothingMode = Global.mainform.smoothingMode;
                            graphics.PixelOffsetMode = Global.mainform.pixelOffsetMode;
                            graphics.CompositingQuality = Global.mainform.compositingQuality;
                            graphics.DrawImage(Image.FromFile(path), 0, 0, Global.mainform.picDisSize, Global.mainform.picDisSize);
                        }
                        byte[] compressedImageBytes;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            compressedImageBytes = ms.ToArray();
                        }

                        Global.mainform.BeginInvoke((Action)(() =>
                        {
                            Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                        }));

                        Global.mainform.pictureBox1.Invoke((Action)(() =>
                        {
                            Global.mainform.pictureBox1.Image = resized;
                        }));
                    }
                }
                else if (!string.IsNullOrEmpty(orderid))
                {
                    // The animated flag changes only what is shown for an order. The file path
                    // check above still takes priority.
                    if (Global.mainform.Enable_Ani_QR)
                    {
                        string base64Png = Funtion.Bot_token.Ani_QRcode_Base64;
                        byte[] imageBytes = Convert.FromBase64String(base64Png);
                        // The decoded image is shown at its own size, without the resizing to
                        // picDisSize used everywhere else.
                        Bitmap resized = Image.FromStream(new MemoryStream(imageBytes)) as Bitmap;
                        byte[] compressedImageBytes;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // PNG is used here instead of JPEG, so the reported size reflects a
                            // lossless encoding.
                            resized.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            compressedImageBytes = ms.ToArray();
                        }
                        Global.mainform.BeginInvoke((Action)(() =>
                        {
                            Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                        }));
                        Global.mainform.pictureBox1.Invoke((Action)(() =>
                        {
                            Global.mainform.pictureBox1.Image = resized;
                        }));
                    }
                    else
                    {
                        // Without the animated flag, an order shows the same waiting picture as
                        // the no-order branch below.
                        Bitmap resized = new Bitmap(Global.mainform.picDisSize, Global.mainform.picDisSize);
                        using (Graphics graphics = Graphics.FromImage(resized))
                        {
                            graphics.InterpolationMode = Global.mainform.interpolationMode;
                            graphics.SmoothingMode = Global.mainform.smoothingMode;
                            graphics.PixelOffsetMode = Global.mainform.pixelOffsetMode;
                            graphics.CompositingQuality = Global.mainform.compositingQuality;
                            graphics.DrawImage(QrDisplay.Properties.Resources.waiting_picture, 0, 0, Global.mainform.picDisSize, Global.mainform.picDisSize);
                        }
                        byte[] compressedImageBytes;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            compressedImageBytes = ms.ToArray();
                        }
                        Global.mainform.BeginInvoke((Action)(() =>
                        {
                            Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                        }));

                        Global.mainform.pictureBox1.Invoke((Action)(() =>
                        {
                            Global.mainform.pictureBox1.Image = resized;
                        }));
                    }
                }
                else
                {
                    // Neither a file nor an orderid was given, so the placeholder is shown.
                    Bitmap resized = new Bitmap(Global.mainform.picDisSize, Global.mainform.picDisSize);
                    using (Graphics graphics = Graphics.FromImage(resized))
                    {
                        graphics.InterpolationMode = Global.mainform.interpolationMode;
                        graphics.SmoothingMode = Global.mainform.smoothingMode;
                        graphics.PixelOffsetMode = Global.mainform.pixelOffsetMode;
                        graphics.CompositingQuality = Global.mainform.compositingQuality;
                        graphics.DrawImage(QrDisplay.Properties.Resources.waiting_picture, 0, 0, Global.mainform.picDisSize, Global.mainform.picDisSize);
                    }
                    byte[] compressedImageBytes;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        compressedImageBytes = ms.ToArray();
                    }
                    Global.mainform.BeginInvoke((Action)(() =>
                    {
                        Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                    }));

                    Global.mainform.pictureBox1.Invoke((Action)(() =>
                    {
                        Global.mainform.pictureBox1.Image = resized;
                    }));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only url, orderid and bankrrn's default take part in the logic shown here. url is tried
        /// first as a file path, and otherwise it is the text encoded into the QR code. With an
        /// orderid and Enable_Ani_QR set, the QR is rendered as one animation frame per call. On
        /// any failure there, or without the flag, it falls back to a static QR image.
        /// </summary>
        public async Task PrintImageAsync(string url, string amount, string orderid, string invoiceid, string mnoid, string qrcode_id, string bankrrn = "")
        {
            try
            {
                Global.mainform.pictureBox1.BeginInvoke((Action)(() =>
                {
                    Global.mainform.pictureBox1.Image = null;
                }));

                // A url that names an existing file is displayed like any other picture, and no QR
                // code is generated from it.
                if (File.Exists(url))
                {
                    string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
                    if (imageExtensions.Contains(Path.GetExtension(url).ToLower()))
                    {
                        Bitmap resized = new Bitmap(Global.mainform.picDisSize, Global.mainform.picDisSize);
                        using (Graphics graphics = Graphics.FromImage(resized))
                        {
                            graphics.InterpolationMode = Global.mainform.interpolationMode;
                            graphics.SmoothingMode = Global.mainform.smoothingMode;
                            graphics.PixelOffsetMode = Global.mainform.pixelOffsetMode;
                            graphics.CompositingQuality = Global.mainform.compositingQuality;
                            graphics.DrawImage(Image.FromFile(url), 0, 0, Global.mainform.picDisSize, Global.mainform.picDisSize);
                        }
                        byte[] compressedImageBytes;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            compressedImageBytes = ms.ToArray();
                        }

                        Global.mainform.pictureBox1.Invoke((Action)(() =>
                        {
                            Global.mainform.pictureBox1.Image = resized;
                        }));

                        Global.mainform.BeginInvoke((Action)(() =>
                        {
                            Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                        }));
                    }
                    else
                    {
                        Bitmap resized = new Bitmap(Global.mainform.picDisSize, Global.mainform.picDisSize);
                        using (Graphics graphics = Graphics.FromImage(resized))
                        {
                            graphics.InterpolationMode = Global.mainform.interpolationMode;
                            graphics.SmoothingMode = Global.mainform.smoothingMode;
                            graphics.PixelOffsetMode = Global.mainform.pixelOffsetMode;
                            graphics.CompositingQuality = Global.mainform.compositingQuality;
                            graphics.DrawImage(Image.FromFile(url), 0, 0, Global.mainform.picDisSize, Global.mainform.picDisSize);
                        }
                        byte[] compressedImageBytes;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            compressedImageBytes = ms.ToArray();
                        }
                        Global.mainform.pictureBox1.Invoke((Action)(() =>
                        {
                            Global.mainform.pictureBox1.Image = resized;
                        }));

                        Global.mainform.BeginInvoke((Action)(() =>
                        {
                            Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                        }));
                    }
                }
                else if (!string.IsNullOrEmpty(orderid))
                {
                    // This inner try makes the animated path optional. Any exception inside it
                    // (invalid base64, an empty Ani_List causing a modulo by zero, or an Ani_Index
                    // outside the list) skips to the static QR rendering below instead of
                    // aborting.
                    try
                    {
                        if (Global.mainform.Enable_Ani_QR)
                        {
                            // Every "LP" and then every "JP" in the url becomes "F0" before
                            // encoding. For example, "A-LP-JP" becomes "A-F0-F0", so the animated
                            // QR carries different text from the static one.
                            string aniUrl = url.Replace("LP", "F0");
                            aniUrl = aniUrl.Replace("JP", "F0");
                            string base64Png = Funtion.Bot_token.Ani_QRcode_Base64;
                            byte[] imageBytes = Convert.FromBase64String(base64Png);
                            // This bitmap is not displayed. It is only re-encoded below to fill in
                            // the size label.
                            Bitmap resized = Image.FromStream(new MemoryStream(imageBytes)) as Bitmap;

                            QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
                            // Error-correction level Q is used, matching the static QR code built
                            // in the fallback path.
                            QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(aniUrl, QRCoder.QRCodeGenerator.ECCLevel.Q);
                            // The module matrix is square, so its count serves as both the row and
                            // the column bound of the loops.
                            var BitMatrix = qrCodeData.ModuleMatrix.Count;
                            List<Image> qr_list_resized = new List<Image>();

                            for (var x = 0; x < BitMatrix; ++x)
                            {
                                for (var y = 0; y < BitMatrix; ++y)
                                {
                                    // ModuleMatrix[x][y] is a bool, and its string form is "True"
                                    // for a dark module. The list therefore gets one entry per
                                    // dark module, scanned row by row, and its length equals the
                                    // number of dark modules.
                                    if (qrCodeData.ModuleMatrix[x][y].ToString() == "True")
                                    {
                                        // Frames are taken from the end of Ani_List. Row 0 picks
                                        // the last frame, row 1 the one before it, and so on; a
                                        // QR with more rows than frames starts again at the last.
                                        qr_list_resized.Add(Funtion.Bot_token.Ani_List[(Funtion.Bot_token.Ani_List.Count - 1) - x % Funtion.Bot_token.Ani_List.Count]);
                                    }
                                }
                            }

                            // While Is_motor_start is set, each call shows the next entry and
                            // advances the shared cursor. Otherwise the first entry is shown and
                            // the cursor is left alone.
                            if (Global.mainform.Is_motor_start)
                            {
                                // Ani_Index is 1-based, hence the minus one. With a list of 3
                                // entries, the cursor goes 1, 2, 3 and then wraps back to 1 on the
                                // following call.
                                Image image = qr_list_resized[Global.mainform.Ani_Index - 1];
                                Global.mainform.pictureBox1.Image = image;
                                Global.mainform.Ani_Index++;
                                // The cursor is compared against the current list length. If a new
                                // url yields a shorter list and the stale cursor is past its end,
                                // the lookup above throws and the catch sends control to the
                                // static QR.
                                if (Global.mainform.Ani_Index > qr_list_resized.Count)
                                {
                                    Global.mainform.Ani_Index = 1;
                                }
                            }
                            else
                            {
                                Image image = qr_list_resized[0];
                                Global.mainform.pictureBox1.Image = image;
                            }
                            byte[] compressedImageBytes;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // The size reported is that of the stored base64 image, not of the
                                // frame being shown.
                                resized.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                compressedImageBytes = ms.ToArray();
                            }

                            Global.mainform.BeginInvoke((Action)(() =>
                            {
                                Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                            }));
                            // Returning here skips the static rendering below. Control reaches
                            // that rendering only when the flag is off or something above threw.
                            return;
                        }
                    }
                    catch
                    {

                    }

                    // This static QR code is the fallback for both the disabled-animation case and
                    // any failure in the animated path.
                    Bitmap resized1 = new Bitmap(Global.mainform.picDisSize, Global.mainform.picDisSize);
                    using (Graphics graphics = Graphics.FromImage(resized1))
                    {
                        graphics.InterpolationMode = Global.mainform.interpolationMode;
                        graphics.SmoothingMode = Global.mainform.smoothingMode;
                        graphics.PixelOffsetMode = Global.mainform.pixelOffsetMode;
                        graphics.CompositingQuality = Global.mainform.compositingQuality;

                        // A non-empty UrlForPrint on the form overrides the url argument as the
                        // text to encode.
                        var urls = !string.IsNullOrEmpty(Global.mainform.UrlForPrint) ? Global.mainform.UrlForPrint : url;
                        // The module size is picDisSize divided by the matrix size, with a floor
                        // of 1. For example, 300 / 33 gives 9 pixels per module. The bitmap is
                        // then stretched to exactly picDisSize square, so the integer rounding
                        // never shrinks the visible code.
                        using (var qrCodeData = new QRCoder.QRCodeGenerator().CreateQrCode(urls, QRCoder.QRCodeGenerator.ECCLevel.Q))
                        using (var qrCode = new QRCoder.QRCode(qrCodeData))
                        using (Bitmap qrBitmap = qrCode.GetGraphic(Math.Max(1, Global.mainform.picDisSize / qrCodeData.ModuleMatrix.Count), Color.Black, Color.White, drawQuietZones: false))
                        {
                            qrBitmap.MakeTransparent(Color.Transparent);
                            graphics.DrawImage(qrBitmap, 0, 0, Global.mainform.picDisSize, Global.mainform.picDisSize);
                        }
                    }
                    byte[] compressedImageBytes1;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // As in the other branches, the JPEG bytes only feed the size label. The
                        // displayed image is the bitmap itself.
                        resized1.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        compressedImageBytes1 = ms.ToArray();
                    }
                    Global.mainform.BeginInvoke((Action)(() =>
                    {
                        Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes1.Length / 1024) + "KB";
                    }));

                    Global.mainform.pictureBox1.Invoke((Action)(() =>
                    {
                        Global.mainform.pictureBox1.Image = resized1;
                    }));
                }
                else
                {
                    // With no file and no orderid, the waiting picture is shown. This matches the
                    // first overload.
                    Bitmap resized = new Bitmap(Global.mainform.picDisSize, Global.mainform.picDisSize);
                    using (Graphics graphics = Graphics.FromImage(resized))
                    {
                        graphics.InterpolationMode = Global.mainform.interpolationMode;
                        graphics.SmoothingMode = Global.mainform.smoothingMode;
                        graphics.PixelOffsetMode = Global.mainform.pixelOffsetMode;
                        graphics.CompositingQuality = Global.mainform.compositingQuality;
                        graphics.DrawImage(QrDisplay.Properties.Resources.waiting_picture, 0, 0, Global.mainform.picDisSize, Global.mainform.picDisSize);
                    }
                    byte[] compressedImageBytes;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        compressedImageBytes = ms.ToArray();
                    }
                    Global.mainform.BeginInvoke((Action)(() =>
                    {
                        Global.mainform.label35.Text = "圖片大小 : " + Convert.ToDouble(compressedImageBytes.Length / 1024) + "KB";
                    }));

                    Global.mainform.pictureBox1.Invoke((Action)(() =>
                    {
                        Global.mainform.pictureBox1.Image = resized;
                    }));
                }
            }
            catch
            {
            }
        }
    }
}
