/*
 * Builds a UPI payment QR image, resizes it and shows it on the main form and on the extra windows
 * chosen by Setting.milatra. dp_P3_bhar_do_paise and its cash variant find a branding image in
 * Setting.image_path and get the QR payload from qrString or from winkQR, which is then asked to
 * render it. They then block on mainform.Invoke to run GifDisplayHtml or GifDisplayHtml_casheamont
 * on the UI thread. Those methods read generatedqr.png, resize it and queue it into picture boxes.
 * They then call dp_qr_imageview or its cash twin, which can queue the newest numbered
 * Barcode_Image file for the order after it. Amount strings are treated as hundredths and divided
 * by 100 for display, and the cash region turns a QR bitmap back into the bytes of its first byte
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Newtonsoft.Json.Linq;
using QrDisplay.Class;
using System.Data;
using ZXing.QrCode.Internal;
using ZXing;
using Newtonsoft.Json;
using System.Runtime;
using NAudio.Wave;
using NAudio.Lame;
using System.Management;
using static QrDisplay.Global;

namespace QrDisplay.Class
{
    public partial class DisPlayQR
    {
        /// <summary>
        /// Card or UPI path: resolves the QR payload, has winkQR render it, then shows it through
        /// GifDisplayHtml on the UI thread. The payload comes from qrString when that is not null,
        /// otherwise from winkQR.generateWinkQRString. A render failure is logged and shown in a
        /// message box, and the display step still runs afterwards.
        /// </summary>
        private async Task<string> dp_P3_bhar_do_paise(string amount, string orderid, string invoiceid, string mnoid, string qrcode_id, string qrString, string from, bool showMsg, string vpa)
        {
            string dynamicQR_string = null;
            string file = string.Empty;
            // Runs on the UI thread and blocks until done. It picks the first file, in
            // Directory.GetFiles order, whose lowercased extension is one of the four listed, so
            // "logo.PNG" counts. If image_path is empty, missing or holds no image, file stays
            // string.Empty, and FirstOrDefault can also leave it null.
            mainform.Invoke((Action)delegate
            {
                if ((Setting.image_path != "") && Directory.Exists(Setting.image_path))
                {
                    var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif" };
                    file = Directory.GetFiles(Setting.image_path).FirstOrDefault(f => imageExtensions.Contains(Path.GetExtension(f).ToLower()));
                }
            });

            var winkQR = new winkQR();
            // A non-null qrString is used as given and nothing is generated, so a caller can
            // replay a known payload. Otherwise the empty first argument, orderid, amount and vpa
            // go to the generator.
            var Data = qrString == null ? await winkQR.generateWinkQRString("", orderid, amount, vpa) : qrString;           


            if (Data != null)
            {

                try
                {
                    // The full payload is written to the "amount" log only when the caller asks
                    // for messages.
                    if (showMsg == true)
                    {                       
                        Logs.WriteToFile("QR: " + Data, "amount");
                    }
                    winkQR.GenerateUpiQR(Data,amount,vpa, "");

                }
                catch (Exception rar)
                {
                    // The exception is logged and shown, but not rethrown, so control falls
                    // through to the display step below.
                    Logger.LogError(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(84362), rar);
                    MessageBox.Show(rar.Message.ToString(), btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(76063), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                }
            }
            // This runs even when Data is null, so GifDisplayHtml then shows whatever
            // generatedqr.png is already on disk. Invoke blocks until the display work has
            // finished on the UI thread, and amount is passed as the delegate's argument.
            mainform.Invoke((Action<string>)delegate (string inputFilePath)
            {
                // The executable's file name is stripped from its full path to get its folder, and
                // the fixed generatedQR path is appended to it.
                this.GifDisplayHtml(Assembly.GetExecutingAssembly().Location.Replace(@"QrDisplay.exe", @"") + "\\winksource\\generatedQR\\generatedqr.png", orderid, dp_amount_in_rupee(amount), amount, Data, from, file);

            }, amount);
            return dynamicQR_string;
        }
        /// <summary>
        /// Cash counterpart of dp_P3_bhar_do_paise with the same file search, payload choice and
        /// error handling. It differs only in handing off to GifDisplayHtml_casheamont, which fills
        /// the amount and invoice labels instead of opening the payment screen.
        /// </summary>
        private async Task<string> dp_P3_bhar_do_paise_cashamunt(string amount, string orderid, string invoiceid, string mnoid, string qrcode_id, string qrString, string from, bool showMsg, string vpa)
        {
            string dynamicQR_string = null;
            string file = string.Empty;
            mainform.Invoke((Action)delegate
            {
                if ((Setting.image_path != "") && Directory.Exists(Setting.image_path))
                {
                    var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif" };
                    file = Directory.GetFiles(Setting.image_path).FirstOrDefault(f => imageExtensions.Contains(Path.GetExtension(f).ToLower()));
                }
            });

            var winkQR = new winkQR();
            var Data = qrString == null ? await winkQR.generateWinkQRString("", orderid, amount, vpa) : qrString;

            if (Data != null)
            {

                try
                {
                    if (showMsg == true)
                    {
                        Logs.WriteToFile("QR: " + Data, "amount");
                    }
                    winkQR.GenerateUpiQR(Data, amount, vpa, "");

                }
                catch (Exception rar)
                {
                    Logger.LogError(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(84362), rar);
                    MessageBox.Show(rar.Message.ToString(), btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(76063), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                }
            }
            mainform.Invoke((Action<string>)delegate (string inputFilePath)
            {
                this.GifDisplayHtml_casheamont(Assembly.GetExecutingAssembly().Location.Replace(@"QrDisplay.exe", @"") + "\\winksource\\generatedQR\\generatedqr.png", orderid, dp_amount_in_rupee(amount), amount, Data, from, file);

            }, amount);
            return dynamicQR_string;
        }

        /// <summary>
        /// Card or UPI display. It logs its inputs, reads generatedqr.png from the executable's
        /// folder and resizes it. It then queues the payment screen and the image onto mainform,
        /// and lets dp_qr_imageview queue a possible later image for the order. Any failure inside
        /// is only logged.
        /// </summary>
        private void GifDisplayHtml(string imageName, string orderId, string dynamicamount, string amt, string dynamicQR_string,string from, string file)
        {           
            string platform = Setting.qr_display_type;
            Logs.WriteToFile(" --unifiedcombo--- imageName :" + imageName, "amount");
            Logs.WriteToFile(" --unifiedcombo--- orderId :" + orderId, "amount");  

            Logs.WriteToFile(" --unifiedcombo--- dynamicamount :" + dynamicamount, "amount"); 
            Logs.WriteToFile(" --unifiedcombo--- amt :" + amt, "amount");

            Logs.WriteToFile(" --unifiedcombo--- dynamicQR_string :" + dynamicQR_string, "amount");
            string orderid = orderId;
            try
            {
                try
                {
                    FileStream fs = new FileStream(Assembly.GetExecutingAssembly().Location.Replace(@"QrDisplay.exe", @"") + "\\winksource\\generatedQR\\generatedqr.png", FileMode.Open, FileAccess.Read);
                    var img = Image.FromStream(fs);
                    fs.Close();
                    int ideal_width = mainform.pictureBox1.Width;
                    Bitmap resized;
                    // For "iframe" the image fills the picture box width and keeps its aspect
                    // ratio with integer math. A 600x300 image and a 250-pixel box give 250 by
                    // 300*250/600 = 125. Any other display type is stretched to 300x300.
                    if (platform == "iframe")
                    {
                        resized = ResizeImage(img, ideal_width, img.Height * ideal_width / img.Width);
                    }
                    else
                    {
                        resized = ResizeImage(img, 300, 300);
                    }

                    var compressedImageBytes = BitmapToBytes(resized);

                    // Its BeginInvoke is queued before the image one below, so New_Clear_Window
                    // and dynamic_QR_payment run first on the UI thread, and pictureBox1 is set
                    // afterwards.
                    this.dp_barcode_onReceive_data(from, file, amt, dynamicQR_string);

                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        mainform.pictureBox1.Image = resized;
                    });
                    // dp_qr_imageview queues its own pictureBox1 update after the one above. When
                    // a numbered Barcode_Image file exists for the order, that image is the one
                    // left showing.
                    this.dp_qr_imageview(orderId);
                    img.Dispose();
                    var sx = Application.StartupPath + @"\winksource\qrcode.png";
                    // The busy21 windows are updated only when winksource\qrcode.png exists next
                    // to the application. This code runs inside mainform.Invoke, so it is already
                    // on the UI thread and sets them directly.
                    if (File.Exists(sx))
                    {
                        busy21.Text = null;
                        busy21.pictureBox1.Image = resized;
                        busy21Cash.pictureBox1.Image = resized;
                    }
                    // petPooja and busy21 each get the same resized bitmap only when
                    // Setting.milatra names them exactly; a null value matches neither.
                    if (Setting.milatra != null && Setting.milatra == "petpooja")
                    {
                        mainform.BeginInvoke((MethodInvoker)delegate
                        {
                            InvokeIfNeeded(mainform.pictureBox1, () => petPooja.pictureBox1.Image = resized);
                        });
                    }
                    if (Setting.milatra != null && Setting.milatra == "busy21")
                    {
                        mainform.BeginInvoke((MethodInvoker)delegate
                        {
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                        });
                    }
                }
                catch { Logger.LogError(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(84362)); }
            }
            catch { Logger.LogError(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(84362)); }

        }
        /// <summary>
        /// Scales width and height by the smaller of the two fit ratios, so the result fits inside
        /// maxWidth by maxHeight without distortion. For 600x400 into 300x300, the ratios are 0.5
        /// and 0.75, 0.5 is used, and the size is 300x200. The new bitmap has that size.
        /// </summary>
        public Image ResizeImageRatio(int width, int height, int maxWidth, int maxHeight)
        {
            var ratioX = (double)maxWidth / width;
            var ratioY = (double)maxHeight / height;
            var ratio = Math.Min(ratioX, ratioY);
             width = (int)(width * ratio);
             height = (int)(height * ratio);
            return new Bitmap(width, height);
        }
        /// <summary>
        /// Cash display: same image read and resize as GifDisplayHtml. It shows the amount, invoice
        /// and size labels, queues the image, then defers to dp_qr_imageview_cash. It is called
        /// from inside mainform.Invoke, so the direct control writes run on the UI thread.
        /// </summary>
        private void GifDisplayHtml_casheamont(string imageName, string orderId, string dynamicamount, string amt, string dynamicQR_string, string from, string file)
        {
            string platform = Setting.qr_display_type;
            string orderid = orderId;
            try
            {
                FileStream fs = new FileStream(Assembly.GetExecutingAssembly().Location.Replace(@"QrDisplay.exe", @"") + "\\winksource\\generatedQR\\generatedqr.png", FileMode.Open, FileAccess.Read);
                var img = Image.FromStream(fs);
                fs.Close();
                int ideal_width = mainform.pictureBox1.Width;
                Bitmap resized;
                if (platform == "iframe")
                {
                    resized = ResizeImage(img, ideal_width, img.Height * ideal_width / img.Width);
                }
                else
                {
                    resized = ResizeImage(img, 300, 300);
                }
                var compressedImageBytes = BitmapToBytes(resized);

                mainform.labelAmountFinal.Visible = true;
                mainform.label33.Visible = true;
                mainform.label34.Visible = true;
                mainform.label42.Visible = true;
                mainform.txtinvoice.Visible = true;
                mainform.txtinvoice.Text = orderid;
                mainform.txtinvoice.Visible = true;
                // amt is taken as hundredths: "12550" becomes 125.5 before formatting. A
                // non-numeric amt throws and ends up in the catch, which leaves the later steps
                // undone.
                mainform.label1AmountFinal.Text = decimal.Parse(((Convert.ToDecimal(amt)) / 100).ToString()).ToString(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(63033));
                mainform.labelAmountFinal.Visible = true;
                mainform.label33.Visible = true;
                InvokeIfNeeded(mainform.label35, () => {
                    // The integer division happens before the conversion to double, so 5000 bytes
                    // show as 4, not 4.88.
                    mainform.label35.Text = btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(92288) + Convert.ToDouble(compressedImageBytes.Length / 1024).ToString(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(116034));
                });
                mainform.panel1.Visible = true;
                mainform.BeginInvoke((MethodInvoker)delegate
                {
                    InvokeIfNeeded(mainform.pictureBox1, () => mainform.pictureBox1.Image = resized);
                });
                // Runs after the labels are set. It can queue a numbered Barcode_Image file, which
                // then replaces the image queued just above, and it rewrites label35 with that
                // image's size.
                this.dp_qr_imageview_cash(orderId);
                img.Dispose();
                var sx = Application.StartupPath + @"\winksource\qrcode.png";
                if (File.Exists(sx))
                {
                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21.Text = null);
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21Cash.Text = null);
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21Cash.pictureBox1.Image = resized);
                    });
                }
                if (Setting.milatra != null && Setting.milatra == "petpooja")
                {
                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        InvokeIfNeeded(mainform.pictureBox1, () => petPooja.pictureBox1.Image = resized);
                    });
                }
                if (Setting.milatra != null && Setting.milatra == "busy21")
                {
                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                    });
                }
            }
            catch { Logger.LogError(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(84362)); }

        }

        /// <summary>
        /// Runs action on the thread that owns control. From another thread it marshals through the
        /// blocking Invoke; on the owning thread it calls action directly.
        /// </summary>
        public void InvokeIfNeeded(Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }


        /// <summary>
        /// Shows a QR saved as generatedQR\&lt;orderid&gt;.png under the startup path, using the
        /// same resize and window fan-out as the other display methods. It has no try/catch, so a
        /// read or decode error propagates to the caller.
        /// </summary>
        private void GifDisplay()
        {
            String platform = Setting.qr_display_type;
            // The key is orderDate-orderId when the current web view has a date, for example
            // "D1-7". Otherwise it is just Global.orderId.
            string orderid = string.IsNullOrEmpty(Global.CurrentWebView.orderDate) ? Global.orderId : Global.CurrentWebView.orderDate + "-" + Global.orderId;
            // If no saved image exists for that key, nothing is shown or changed.
            if (File.Exists(Application.StartupPath + "\\winksource\\generatedQR\\" + orderid + ".png"))
            {
                FileStream fs = new FileStream(Application.StartupPath + "\\winksource\\generatedQR\\" + orderid + ".png", FileMode.Open, FileAccess.Read);
                var img = Image.FromStream(fs);
                fs.Close();
                int ideal_width = mainform.pictureBox1.Width;
                Bitmap resized;
                if (platform == "iframe")
                {
                    resized = ResizeImage(img, ideal_width, img.Height * ideal_width / img.Width);
                }
                else
                {
                    resized = ResizeImage(img, 300, 300);
                }

                var compressedImageBytes = BitmapToBytes(resized);

                mainform.BeginInvoke((MethodInvoker)delegate
                {
                    InvokeIfNeeded(mainform.pictureBox1, () => mainform.pictureBox1.Image = resized);
                });
                this.dp_qr_imageview(orderid);

                img.Dispose();
                string imageLoc = Application.StartupPath + @"\winksource\qrcode.png";
                if (File.Exists(imageLoc))
                {
                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21.Text = null);
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21Cash.pictureBox1.Image = resized);
                    });
                }
                if (Setting.milatra != null && Setting.milatra == "petpooja")
                {
                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        InvokeIfNeeded(mainform.pictureBox1, () => petPooja.pictureBox1.Image = resized);
                    });
                }
                if (Setting.milatra != null && Setting.milatra == "busy21")
                {
                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                    });
                }
            }
        }

        
        /// <summary>
        /// Encodes the bitmap as PNG in memory and returns the bytes. Callers use the length for
        /// the size label.
        /// </summary>
        public byte[] BitmapToBytes(Bitmap img)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }
       
        /// <summary>
        /// Cash twin of dp_qr_imageview: it loads the newest numbered Barcode_Image file for the
        /// order and also writes the size of the resized image into label35.
        /// </summary>
        private void dp_qr_imageview_cash(string orderid)
        {
            // Directory.GetFiles throws if Barcode_Image is missing, and that happens here,
            // outside the try. An empty folder skips the method entirely.
            var filenames = Directory.GetFiles(Path.Combine(Application.StartupPath, "Barcode_Image"), @"*.*");
            if (filenames.Any())
            {
                // As in dp_qr_imageview, the order's numbered files are counted, so A__1.png and
                // A__2.png give count 2, and A__2.png is loaded.
                int count = 0;
                filenames = Directory.GetFiles(Path.Combine(Application.StartupPath, "Barcode_Image"), @"*.*");
                foreach (var filename in filenames)
                {
                    if (Path.GetFileName(filename).StartsWith(orderid + "__"))
                    {
                        count = count + 1;
                    }
                }
                string number_image = count.ToString();
                try
                {
                    // With no matching files, count is 0, so orderid__0.png is opened. If it does
                    // not exist, the open throws and the catch only logs it.
                    FileStream fs = new FileStream(Assembly.GetExecutingAssembly().Location.Replace(@"QrDisplay.exe", @"") + @"\Barcode_Image\" + orderid + "__" + number_image + ".png", FileMode.Open, FileAccess.Read);
                    var img = Image.FromStream(fs);
                    fs.Close();
                    var avil_width = mainform.pictureBox1.Width;
                    Image resized;
                    if (Setting.qr_display_type == "iframe")
                        resized = ResizeImage(img, avil_width, img.Height * avil_width / img.Width);
                    else
                        resized = ResizeImage(img, 300, 300);
                    var compressedImageBytes = BitmapToBytes((Bitmap)resized);
                    InvokeIfNeeded(mainform.label35, () => mainform.label35.Text = btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(92288) + Convert.ToDouble(compressedImageBytes.Length / 1024).ToString(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(116034)));
                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        InvokeIfNeeded(mainform.pictureBox1, () => mainform.pictureBox1.Image = resized);
                    });
                    string imageLoc = Application.StartupPath + @"\winksource\qrcode.png";
                    if (File.Exists(imageLoc))
                    {
                        mainform.BeginInvoke((MethodInvoker)delegate
                        {
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21.Text = null);
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21Cash.pictureBox1.Image = resized);
                        });
                    }
                    if (Setting.milatra != null && Setting.milatra == "petpooja")
                    {
                        mainform.BeginInvoke((MethodInvoker)delegate
                        {
                            InvokeIfNeeded(mainform.pictureBox1, () => petPooja.pictureBox1.Image = resized);
                        });
                    }
                    if (Setting.milatra != null && Setting.milatra == "busy21")
                    {
                        mainform.BeginInvoke((MethodInvoker)delegate
                        {
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                        });
                    }
                    img.Dispose();
                    // QRval is set only after the image loaded and every update was queued. A
                    // failure above leaves the previous value.
                    QRval = orderid;
                }
                catch
                {
                    Logger.LogError(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(84362));
                }
            }
        }
        /// <summary>
        /// Loads the newest numbered image for the order from Barcode_Image, resizes it like the
        /// generated QR and queues it into the main and partner picture boxes. Because it is queued
        /// after the caller's own image update, it replaces that image.
        /// </summary>
        private void dp_qr_imageview(string orderid)
        {
            // As in the cash twin, a missing folder throws here, outside the try, and an empty
            // folder skips the whole method.
            var filenames = Directory.GetFiles(Path.Combine(Application.StartupPath, "Barcode_Image"), @"*.*");
            if (filenames.Any())
            {
                // Counts the order's numbered files, orderid__n. The count is the suffix of the
                // file to load. For example, A__1.png and A__2.png give count 2, so A__2.png is
                // loaded. Files of order "112" are not counted for "12".
                int count = 0;
                filenames = Directory.GetFiles(Path.Combine(Application.StartupPath, "Barcode_Image"), @"*.*");
                foreach (var filename in filenames)
                {
                    if (Path.GetFileName(filename).StartsWith(orderid + "__"))
                    {
                        count = count + 1;
                    }
                }
                // A count of 0 points at orderid__0.png, whose failed open is caught and only
                // logged.
                string number_image = count.ToString();
                try
                {
                    // The folder is listed under Application.StartupPath but read from the
                    // executable's location with QrDisplay.exe stripped off the path.
                    FileStream fs = new FileStream(Assembly.GetExecutingAssembly().Location.Replace(@"QrDisplay.exe", @"") + @"\Barcode_Image\" + orderid + "__" + number_image + ".png", FileMode.Open, FileAccess.Read);
                    var img = Image.FromStream(fs);
                    fs.Close();
                    var avil_width = mainform.pictureBox1.Width;
                    Image resized;
                    if (Setting.qr_display_type == "iframe")
                        resized = ResizeImage(img, avil_width, img.Height * avil_width / img.Width);
                    else
                        resized = ResizeImage(img, 300, 300);
                    var compressedImageBytes = BitmapToBytes((Bitmap)resized);
                    mainform.BeginInvoke((MethodInvoker)delegate
                    {
                        InvokeIfNeeded(mainform.pictureBox1, () => mainform.pictureBox1.Image = resized);
                    });
                    var sx = Application.StartupPath + @"\winksource\qrcode.png";
                    if (File.Exists(sx))
                    {
                        mainform.BeginInvoke((MethodInvoker)delegate
                        {
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21.Text = null);
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21Cash.pictureBox1.Image = resized);
                        });
                    }
                    if (Setting.milatra != null && Setting.milatra == "petpooja")
                    {
                        mainform.BeginInvoke((MethodInvoker)delegate
                        {
                            InvokeIfNeeded(mainform.pictureBox1, () => petPooja.pictureBox1.Image = resized);
                        });
                    }
                    if (Setting.milatra != null && Setting.milatra == "busy21")
                    {
                        mainform.BeginInvoke((MethodInvoker)delegate
                        {
                            InvokeIfNeeded(mainform.pictureBox1, () => busy21.pictureBox1.Image = resized);
                        });
                    }
                    img.Dispose();
                    // Set only on success, so QRval names the last order whose image was actually
                    // loaded.
                    QRval = orderid;
                }
                catch
                {
                    Logger.LogError(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(84362));
                }
            }

        }
        /// <summary>
        /// Converts the amount from hundredths to rupee text and queues the payment screen on the
        /// main form. A bad amount string is logged and no screen change is queued.
        /// </summary>
        private void dp_barcode_onReceive_data(string from, string file, string payment_modes_value, string dynamicQR_string)
        {
            try
            {
                // For "12550", amount becomes "125.5". The same value, formatted, is appended to a
                // prefix to build payment_modes.
                string amount = (Convert.ToDecimal(payment_modes_value) / 100).ToString();

                string payment_modes = btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(117236) + decimal.Parse(((Convert.ToDecimal(payment_modes_value)) / 100).ToString()).ToString(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(63033));
                Global.mainform.BeginInvoke((MethodInvoker)delegate
                {
                    Global.mainform.New_Clear_Window();
                    // mnoid and orderid here are read from the instance, not from this method's
                    // parameters, so they must be set before this runs. The raw hundredths value
                    // and the rupee text are both passed on.
                    Global.mainform.dynamic_QR_payment(payment_modes, payment_modes_value, mnoid, orderid, amount, dynamicQR_string);
                });
            }
            catch (Exception er)
            {
                // Logged with an empty message, so only the exception identifies the failure.
                Logger.LogError("", er);
            }
        }

        
        /// <summary>
        /// Draws image stretched onto a new width x height bitmap with no aspect-ratio correction.
        /// The caller owns and disposes both images.
        /// </summary>
        private Bitmap ResizeImage(Image image, int width, int height)
        {
            var rect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);
            // Copies the source DPI so the output keeps the same physical-size metadata.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy overwrites destination pixels instead of blending them with the new
                // bitmap's blank background.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Mirrored tiling gives the interpolator real neighbour pixels at the borders,
                    // so edges do not fade toward transparent.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            return destImage;
        }

       
        #region cash
        /// <summary>
        /// GetBarcodeWriter builds a writer for inputValue, which is then encoded into a bitmap.
        /// </summary>
        public Bitmap QRBitmap(string inputValue)
        {
            var barcodeWriter = GetBarcodeWriter(inputValue);
            return barcodeWriter.Write(inputValue);
        }
        /// <summary>
        /// Reads a QR code from a bitmap and returns the raw bytes of its first byte segment, or
        /// null when nothing decodes. A null bitmap throws ArgumentException. AutoRotate with
        /// PureBarcode off lets the code be found anywhere in a larger, rotated image.
        /// </summary>
        private byte[] qrEncodingCode(Bitmap screen_shot)
        {
            if (screen_shot == null)
                throw new ArgumentException("Null value passed to 'barcodeControl'!");
            var barcode = new BarcodeReader();
            barcode.AutoRotate = true;
            barcode.Options.PureBarcode = false;
            var result = barcode.Decode(screen_shot);
            if (result != null)
            {
                // The first segment is joined as decimals, then turned into space-separated binary
                // strings. For bytes 5 and 10, "5,10" becomes "101 1010".
                var chunks = SplitStringInChunks(string.Join(",", ((IList<byte[]>)result.ResultMetadata[ResultMetadataType.BYTE_SEGMENTS])[0]).Replace("[", "").Replace("]", ""));
                // Each binary token is parsed back in base 2, so "101 1010" returns 5 and 10, the
                // same bytes as the segment.
                var byteArrays = chunks.Split(' ').Select(s => Convert.ToByte(s.Replace(" ", ""), 2)).ToArray();
                return byteArrays;
            }
            return default(byte[]);
        }
        private readonly char[] _digits = {
                            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
                        };
        /// <summary>
        /// Takes comma-separated decimal bytes and returns each as base-2 text with no leading
        /// zeros, joined by single spaces. A token outside 0 to 255 makes Convert.ToByte throw.
        /// </summary>
        private string SplitStringInChunks(String input)
        {
            var result = new List<string>();
            var split = input.Split(',');
            foreach (var s in split)
            {
                result.Add(Convert.ToString(Convert.ToByte(s), 2));
            }
            // Split always yields at least one element, so Aggregate has something to start from.
            return result.Aggregate((a, b) => a += " " + b);
        }
        private readonly char[] _lettersAndUnderScore = {
                            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9','-','.',':','/', '$', '%', '*', '+', ' '
                        };
        #endregion
    }
}
