/*
 * Tests the payment display pieces of DisPlayQR and the grammar checks against one shared main
 * window. OtherPiecesWindow builds Global.mainform once per class on a thread with a running
 * message loop. Every read of the window goes back through OnUi, which runs it on that thread with
 * Invoke. Several tests call private DisPlayQR methods by reflection, then decode the shown
 * picture with ZXing to check the encoded text. Enable_Ani_QR, UrlForPrint and txt_filepath are
 * put back in finally blocks, while the quick-pay globals are set afresh by QuickPayTerminal in
 * each test that uses them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using QrDisplay.Class;
using Xunit;

namespace QrDisplay.Tests
{
    /// <summary>
    /// Global.f and the main window (Global.mainform) as Program makes them, the window's handle
    /// on a thread of its own with a message loop, as the display pieces expect when they call it
    /// from their tasks.
    /// </summary>
    public sealed class OtherPiecesWindow : IDisposable
    {
        /// <summary>
        /// The thread loads settings, builds the window, forces its handles and then signals ready,
        /// so the constructor returns only once cross-thread Invoke calls have a target.
        /// </summary>
        public OtherPiecesWindow()
        {
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Program.LoadSettings();
                Global.mainform = new MainForm();
                // Reading Handle creates the window handle; Control.Invoke throws on a control
                // that has none, so every OnUi call depends on this line.
                IntPtr handle = Global.mainform.Handle;
                // The preview's own handle too, as a shown window has: without it Mono runs an
                // Invoke on it inline, ahead of the BeginInvokes queued before it.
                handle = Global.mainform.pictureBox1.Handle;
                ready.Set();
                // Run with no form keeps this thread's message loop alive until Dispose calls
                // ExitThread, not until some window closes.
                Application.Run();
            }) { IsBackground = true };
            // WinForms windows need a single-threaded apartment, and it must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
        }

        /// <summary>
        /// Invoke blocks until the delegate has run on the window thread and boxes its result, so T
        /// must match what the delegate returns.
        /// </summary>
        public static T OnUi<T>(Func<T> read)
        {
            return (T)Global.mainform.Invoke(read);
        }

        public void Dispose()
        {
            // Disposed first, so a later test's Invoke on it throws instead of waiting on a thread
            // that no longer runs a message loop.
            Global.mainform.Invoke((Action)(() => { Global.mainform.Dispose(); Application.ExitThread(); }));
        }
    }

    /// <summary>
    /// IClassFixture gives all tests in this class one OtherPiecesWindow, so the main window and
    /// Global state carry over from one test to the next.
    /// </summary>
    public class OtherPiecesTests : IClassFixture<OtherPiecesWindow>
    {
        private static Bitmap Shown()
        {
            // The copy is made on the window thread, so the test checks its own bitmap even if the
            // window swaps its image afterwards.
            return OtherPiecesWindow.OnUi(() => new Bitmap(Global.mainform.pictureBox1.Image));
        }

        private static string Decode(Bitmap picture)
        {
            // Gives null when ZXing finds no barcode in the picture.
            return new ZXing.BarcodeReader().Decode(picture)?.Text;
        }

        [Fact]
        public void UpiQrIsShownOnTheMainWindow()
        {
            // The method is private, so it is reached by reflection; arguments run amount, order
            // id, three further ids, null, "qr", false and the payee address.
            MethodInfo pay = typeof(DisPlayQR).GetMethod("dp_P3_bhar_do_paise", BindingFlags.NonPublic | BindingFlags.Instance);

            ((Task<string>)pay.Invoke(new DisPlayQR(), new object[] { "12345", "ORD6", "INV6", "MNO6", "QR6", null, "qr", false, "shop@upi" })).Wait(10000);

            // The amount is passed in paise: "12345" is shown as 123.45, and the same value
            // appears as am=123.45 in the decoded link.
            Assert.True(Wait.Until(() => OtherPiecesWindow.OnUi(() => Global.mainform.label_amount.Text) == "123.45"));
            Bitmap shown = Shown();
            Assert.Equal(new Size(300, 300), shown.Size);
            Assert.Equal("upi://pay?pa=shop@upi&pn=&tr=ORD6&am=123.45&cu=INR", Decode(shown));
        }

        /// <summary>
        /// A solid 40x40 picture whose colour shows which file was displayed.
        /// </summary>
        private static Bitmap Filled(Color color)
        {
            var picture = new Bitmap(40, 40);
            using (Graphics graphics = Graphics.FromImage(picture))
            {
                graphics.Clear(color);
            }
            return picture;
        }

        [Fact]
        public void UpiQrShowsTheOrdersNumberedBarcodeImage()
        {
            // The order's one numbered picture, beside two of order ORD77, whose id holds ORD7.
            // The folder is listed beside the host's exe and read beside QrDisplay.exe: one
            // folder in the program, two here.
            string[] folders = { Path.Combine(Application.StartupPath, "Barcode_Image"), Path.Combine(Path.GetDirectoryName(typeof(DisPlayQR).Assembly.Location), "Barcode_Image") };
            // Both folders get the same three files, so the test passes whichever folder the code
            // reads.
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(folder);
                // ORD77 starts with ORD7, so a plain prefix search would also find the blue files;
                // only the red file is the order's own.
                Filled(Color.Red).Save(Path.Combine(folder, "ORD7__1.png"));
                Filled(Color.Blue).Save(Path.Combine(folder, "ORD77__1.png"));
                Filled(Color.Blue).Save(Path.Combine(folder, "ORD77__2.png"));
            }
            try
            {
                // Both payment pieces must pick the same picture.
                foreach (string piece in new[] { "dp_P3_bhar_do_paise", "dp_P3_bhar_do_paise_cashamunt" })
                {
                    // The image is cleared first, so the wait below cannot pass on a picture left
                    // over from the previous piece.
                    OtherPiecesWindow.OnUi(() => Global.mainform.pictureBox1.Image = null);
                    MethodInfo pay = typeof(DisPlayQR).GetMethod(piece, BindingFlags.NonPublic | BindingFlags.Instance);

                    ((Task<string>)pay.Invoke(new DisPlayQR(), new object[] { "12345", "ORD7", "INV7", "MNO7", "QR7", null, "qr", false, "shop@upi" })).Wait(10000);

                    // (150, 150) is the middle of the 300 by 300 picture the other tests see, so
                    // red there means the 40x40 red file was scaled up to fill it.
                    Assert.True(Wait.Until(() => OtherPiecesWindow.OnUi(() => Global.mainform.pictureBox1.Image != null) && Shown().GetPixel(150, 150).ToArgb() == Color.Red.ToArgb(), 5000), piece);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so no barcode files are left for later tests.
                foreach (string folder in folders)
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void AnimatedQrShowsTheLastFrameFirst()
        {
            // Two frames, red then blue, plus a white PNG in Base64 for the animated QR path to
            // use.
            Funtion.Bot_token.Ani_List = new System.Collections.Generic.List<Image> { Filled(Color.Red), Filled(Color.Blue) };
            using (var stream = new MemoryStream())
            {
                Filled(Color.White).Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                Funtion.Bot_token.Ani_QRcode_Base64 = Convert.ToBase64String(stream.ToArray());
            }
            // The flag sits on the shared main window, so the finally block turns it off again.
            Global.mainform.Enable_Ani_QR = true;
            try
            {
                new DisPlayQR().PrintImageAsync("upi://pay?pa=shop@upi&am=5.00", "500", "ORD9", "INV9", "MNO9", "QR9").Wait(20000);

                // Blue at (20, 20) means the last frame of Ani_List was on screen when the call
                // returned.
                Assert.Equal(Color.Blue.ToArgb(), Shown().GetPixel(20, 20).ToArgb());
            }
            finally
            {
                Global.mainform.Enable_Ani_QR = false;
            }
        }

        [Fact]
        public void QrPictureOfTheUpiPieceDecodesBackToItsBytes()
        {
            var display = new DisPlayQR();
            // qrEncodingCode reads a QR picture back into its raw bytes; here it gets the picture
            // that QRBitmap makes.
            MethodInfo decode = typeof(DisPlayQR).GetMethod("qrEncodingCode", BindingFlags.NonPublic | BindingFlags.Instance);

            // "Ab7" encodes as ASCII 65, 98, 55, so equal bytes prove the round trip loses
            // nothing.
            Assert.Equal(new byte[] { 65, 98, 55 }, (byte[])decode.Invoke(display, new object[] { display.QRBitmap("Ab7") }));
        }

        [Fact]
        public void PictureIsPrintedToTheMainWindow()
        {
            // The six-argument overload encodes its first argument unless UrlForPrint is set, as
            // the next test shows.
            new DisPlayQR().PrintImageAsync("upi://pay?pa=shop@upi&am=5.00", "500", "ORD8", "INV8", "MNO8", "QR8").Wait(20000);

            Bitmap shown = Shown();
            Assert.Equal(new Size(300, 300), shown.Size);
            Assert.Equal("upi://pay?pa=shop@upi&am=5.00", Decode(shown));
            // The label is checked only for its fixed prefix, since the size text after it may
            // vary.
            Assert.StartsWith("圖片大小 : ", OtherPiecesWindow.OnUi(() => Global.mainform.label35.Text));
        }

        [Fact]
        public void PrintedQrTakesUrlForPrintAndAFileIsPrintedAsAPicture()
        {
            // UrlForPrint replaces the text that is passed in, so the QR decodes to this value
            // instead of the UPI link.
            Global.mainform.UrlForPrint = "FIXED-TEXT";
            try
            {
                new DisPlayQR().PrintImageAsync("upi://pay?pa=shop@upi&am=5.00", "500", "ORD8", "INV8", "MNO8", "QR8").Wait(20000);
                Assert.Equal("FIXED-TEXT", Decode(Shown()));
            }
            finally
            {
                // Reset to null because the main window is shared with the other tests.
                Global.mainform.UrlForPrint = null;
            }

            // A unique name, so parallel or repeated runs never reuse a file.
            string file = Path.Combine(Path.GetTempPath(), "qrdisplay-red-" + Guid.NewGuid().ToString("N") + ".png");
            using (var red = new Bitmap(40, 20))
            {
                using (Graphics graphics = Graphics.FromImage(red))
                {
                    graphics.Clear(Color.Red);
                }
                red.Save(file);
            }
            // The two-argument overload prints the picture at txt_filepath, so the path is set on
            // the window thread before the call.
            OtherPiecesWindow.OnUi(() => Global.mainform.txt_filepath.Text = file);
            try
            {
                new DisPlayQR().PrintImageAsync("ORD8", false).Wait(20000);
                Bitmap shown = Shown();
                Assert.Equal(new Size(300, 300), shown.Size);
                // A 40x20 red file comes out as 300x300 and red in the middle, so a file of any
                // size is scaled to the display size.
                Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(150, 150).ToArgb());
            }
            finally
            {
                // The path is cleared before the file is deleted, so no later print points at a
                // missing file.
                OtherPiecesWindow.OnUi(() => Global.mainform.txt_filepath.Text = "");
                File.Delete(file);
            }
        }

        /// <summary>Points the quick-pay server at the listener and arms an online WeChat terminal.</summary>
        private static void QuickPayTerminal(Listener server)
        {
            // Line one is the base URL without its trailing slash and line two the API path; the
            // order below is expected at server.Url plus "api/cfpqrcodeMiNiPayGen".
            File.WriteAllLines(Path.Combine(Application.StartupPath, "quickpay.txt"), new[] { server.Url.TrimEnd('/'), "/api/" });
            Global.isonline = 1;
            easysdk.FuncType = EasyHelper.FuncWxPay;
            // The terminal_id in this JSON comes back as the order's terminal_id, T13.
            Global.config.sub_merchant = "{\"terminal_id\":\"T13\"}";
            Global.config.file = "";
            Global.namelist = JArray.Parse("[{\"x_axis\":10,\"y_axis\":20,\"image_height\":200,\"image_width\":200}]");
            // Status Show arms the terminal; the second test shows that with None no order is
            // posted.
            Global.dispQrCode_object.status = DispQrCode.Status.Show;
        }

        [Fact]
        public void QuickPayOrderIsPostedAndItsQrShown()
        {
            // ServiceStatus 0 and a Data URL make up the reply; the shown QR must decode to that
            // URL.
            using (var server = new Listener { Reply = "{\"Status\":{\"ServiceStatus\":0},\"Data\":\"https://pay.example/q/ORD13\"}" })
            {
                QuickPayTerminal(server);
                Global.mainform.isSendStatus = false;

                new DisPlayQR().GetQuickPayCallbackAsync("500", "ORD13", "INV13", "MNO13", "QR13", "").Wait(20000);

                // Single fails on zero or on several requests, so the order is posted exactly
                // once.
                var request = Assert.Single(server.Requests);
                Assert.Equal(server.Url + "api/cfpqrcodeMiNiPayGen", request.Url);
                JObject order = JObject.Parse(Encoding.UTF8.GetString(request.Body));
                Assert.Equal("ORD13", (string)order["terminal_trace"]);
                Assert.Equal("500", (string)order["total_fee"]);
                Assert.Equal("T13", (string)order["terminal_id"]);
                // The notify URL is built from the same server address as the order URL.
                Assert.Equal(server.Url + "Notify/WxNotify/WxNotifyUrl/notify_url.ashx", (string)order["notify_url"]);
                Assert.True(Global.mainform.isSendStatus);
                // After a successful order the status goes back to None, so the terminal is no
                // longer armed.
                Assert.Equal(DispQrCode.Status.None, Global.dispQrCode_object.status);
                Assert.Equal("https://pay.example/q/ORD13", Decode(Shown()));
            }
        }

        [Fact]
        public void QuickPayAsksNoOrderWhenOfflineOrNotArmed()
        {
            using (var server = new Listener { Reply = "{\"Status\":{\"ServiceStatus\":0},\"Data\":\"x\"}" })
            {
                QuickPayTerminal(server);
                // Offline, the only request is a GroupTTSReport; it can come after the task ends,
                // so it is waited for.
                Global.isonline = 0;
                new DisPlayQR().GetQuickPayCallbackAsync("500", "ORD13", "INV13", "MNO13", "QR13", "").Wait(20000);
                Assert.True(Wait.Until(() => server.Requests.Count == 1, 5000));
                Assert.Equal(server.Url + "api/GroupTTSReport", server.Requests[0].Url);

                Global.isonline = 1;
                // Online but with status None: no further request may arrive, so the count stays
                // at one.
                Global.dispQrCode_object.status = DispQrCode.Status.None;
                new DisPlayQR().GetQuickPayCallbackAsync("500", "ORD13", "INV13", "MNO13", "QR13", "").Wait(20000);
                Assert.Single(server.Requests);
            }
        }

        [Fact]
        public void CheckRegexMethodsMatchTheGrammarFiles()
        {
            // Each grammar is written to its file, then read in by LoadSettings.
            var grammars = new System.Collections.Generic.Dictionary<string, string>
            {
                { "successgrammar.txt", "PAID row (?<row_id>.*) name (?<pohon_name>.*) end" },
                { "failgrammar.txt", "FAIL code ([0-9]+) at ([a-z]+)" },
                { "blockgrammar.txt", "BLOCKED" },
                { "usedgrammar.txt", "USED {d} in {town}" },
            };
            foreach (var grammar in grammars)
            {
                File.WriteAllText(Path.Combine(Application.StartupPath, grammar.Key), grammar.Value);
            }
            // The files are deleted right after loading, so the checks below rely only on what
            // LoadSettings read while they existed.
            Program.LoadSettings();
            foreach (var grammar in grammars)
            {
                File.Delete(Path.Combine(Application.StartupPath, grammar.Key));
            }

            // Values from the named groups row_id and pohon_name, 7 and Ali, fill the success
            // fields.
            Assert.Equal("//// sMessageToMobile Begin|[success]|7|Ali|||", Global.f.checkRegexSuccess("PAID row 7 name Ali end"));
            // Only the first unnamed capture, 42, appears in the result; "shop" from the second
            // group is not in the expected text.
            Assert.Equal("\n42\n\n\n\n\n", Global.f.checkRegexFail("FAIL code 42 at shop"));
            string separator = btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(79156);
            // The block result is compared with the string from ol99ukmDA(79768) followed by five
            // copies of the separator from ol99ukmDA(79156).
            Assert.Equal(btFy13pd5uf4WC4h18.kgbOBx7BanbFa22Hp9.ol99ukmDA(79768) + string.Concat(Enumerable.Repeat(separator, 5)), Global.f.checkRegexBlock("card BLOCKED"));
            // "USED {d} in {town}" turns {d} into four digit runs with single spaces between them;
            // "1 2 3 4" is the number, dummy is empty and the town is "Pune", giving " 1 2 3 4", "
            // " and " Pune".
            Assert.Equal(" 1 2 3 4  Pune", Global.f.checkRegexUsed("USED 1 2 3 4 in Pune"));
        }
    }
}
