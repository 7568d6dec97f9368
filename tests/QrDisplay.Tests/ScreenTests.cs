using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using QrDisplay.Class;
using Xunit;

namespace QrDisplay.Tests
{
    /// <summary>
    /// The success, fail, pending, welcome and advert screens, each started as the program starts
    /// it and seen where the display receives it; then the timers and gates they rest on.
    /// </summary>
    public class ScreenTests
    {
        // The cloud feed's settings (read at start): present, so no settings dialog opens.
        private static Dictionary<string, string> Settings(string displayType, params string[] more)
        {
            var settings = new Dictionary<string, string> { { "DisplayType.txt", displayType }, { "105522", "t\nid\n5" } };
            for (int i = 0; i < more.Length; i += 2)
            {
                settings[more[i]] = more[i + 1];
            }
            return settings;
        }

        private static int Posts(Listener display, string pathEnd)
        {
            lock (display.Requests)
            {
                return display.Requests.Count(r => new Uri(r.Url).AbsolutePath.EndsWith(pathEnd));
            }
        }

        // wifijpgApi1 (file "2180"): the welcome screen posts to <api>postNQR, the adverts to <api>.
        private static string[] WelcomeSettings(Listener display, params string[] more)
        {
            return new[] { "2180", display.Url }.Concat(more).ToArray();
        }

        [Fact]
        public void SuccessFromHttpReachesTheWifiDisplay()
        {
            using (var display = new Listener())
            using (var app = new RunningApp(Settings("wifi", "2008", display.Url)).Start())
            {
                RunningApp.Get("getstringcomplete?amount=12.50&ORDER_ID=O1&BANK_RRN=R1");

                // The success picture goes as a JPEG in a multipart upload.
                byte[] body = display.Requests.Single(r => r.Url.EndsWith("/api/v1/pos/status-success")).Body;
                Assert.Contains("\r\n\r\n\u00FF\u00D8\u00FF", System.Text.Encoding.GetEncoding(28591).GetString(body));
            }
        }

        [Fact]
        public void FailFromHttpReachesTheMqttDisplay()
        {
            using (var broker = new Broker())
            using (var app = new RunningApp(Settings("mqtt", "Mqttdomain.txt", "127.0.0.1", "Mqttport.txt", broker.Port.ToString(), "Mqttusername.txt", "u", "Mqttpassword.txt", "p", "Mqtttopic.txt", "display")).Start())
            {
                var messages = broker.Subscribe("display");

                RunningApp.Get("getstringfail?amount=12.50&ORDER_ID=O1&BANK_RRN=R1");

                Assert.True(Wait.Until(() => messages.Any(m => m.Contains("\"bankrefno\":\"O1\",\"qrref1\":\"R1\",\"amount\":12.50,")), 5000), string.Join("\n", messages));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task PendingReachesTheWifiDisplay()
        {
            // No route starts the pending screen (the HTTP one for a waiting payment shows the fail
            // screen), so it is started here as its wrapper is called.
            using (var display = new Listener())
            {
                Global.f = new MainModule { displayType = "wifiap", wifijpgApi = display.Url, onPending = "0", onPending1 = "0" };
                Transaction.resource_folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ScreenTests).Assembly.CodeBase).LocalPath), "Resources") + "/";
                Transaction.allowVoicePending = false;

                await new DisPlayQR().ShowPending("12.50", "O1", "O1", "O1", "O1", "R1", false);

                Assert.Equal(1, Posts(display, "upload_image.php"));
            }
        }

        [Fact]
        public void WelcomeComesUpAtStartAfterItsTime()
        {
            using (var display = new Listener())
            using (var app = new RunningApp(Settings("wifi tft lcd 7-inch", WelcomeSettings(display, "welcometimer.txt", "1", "advertisementtime.txt", "2"))).Start())
            {
                Assert.Equal(0, Posts(display, "postNQR"));
                Assert.True(Wait.Until(() => Posts(display, "postNQR") == 1, 10000));
            }
        }

        [Fact]
        public void AdvertsCycleWhileIdle()
        {
            using (var display = new Listener())
            // sf101_api is an advert display: no screen re-arms the slideshow, so it runs only as
            // armed at start. It sends only under an image size limit (KB, file "2334").
            using (var app = new RunningApp(Settings("sf101_api", "2008", display.Url, "2334", "100", "advertisementqr.txt", "1\n1")))
            {
                // Two pictures in the advertisement list (file "6108"): a third post means the list
                // came round again.
                File.Copy(Path.Combine(app.Dir, "Resources", "qr.jpg"), Path.Combine(app.Dir, "ad1.jpg"));
                File.Copy(Path.Combine(app.Dir, "Resources", "nqr.jpg"), Path.Combine(app.Dir, "ad2.jpg"));
                File.WriteAllText(Path.Combine(app.Dir, "6108"), Path.Combine(app.Dir, "ad1.jpg") + "\n" + Path.Combine(app.Dir, "ad2.jpg"));
                app.Start();

                Assert.True(Wait.Until(() => Posts(display, "/2058") >= 3, 15000), "advert posts: " + Posts(display, "/2058"));
            }
        }

        [Fact]
        public void ExactSizeAdvertIsHeldItsTimeOnTheSerialDisplay()
        {
            using (var pty = new PtyPair())
            using (var app = new RunningApp(Settings("ttl_new", "displayport.txt", pty.Device + "\n9600\n", "advertisementqr.txt", "1\n3")))
            {
                // One picture of the display's own size, sent as its file is: the list shows it
                // once every 3 s.
                string ad = Path.Combine(app.Dir, "ad1.png");
                using (var picture = new System.Drawing.Bitmap(320, 480))
                {
                    picture.Save(ad, System.Drawing.Imaging.ImageFormat.Png);
                }
                File.WriteAllText(Path.Combine(app.Dir, "6108"), ad);
                app.Start();

                Assert.True(Wait.Until(() => pty.Received.Length > 0, 15000), "no advert on the display port");
                Thread.Sleep(2000);
                Assert.Equal(new FileInfo(ad).Length, pty.Received.Length);
            }
        }

        [Fact]
        public void WelcomeReturnsAfterItsTimeOnlyWhenTheScreenAsksForIt()
        {
            // displaystatus.txt "yes" asks the success screen to bring the welcome back after
            // advertisementtime.txt seconds; any other value leaves the success screen up.
            foreach (string onSuccess in new[] { "yes", "no" })
            {
                using (var display = new Listener())
                using (var app = new RunningApp(Settings("wifi tft lcd 7-inch", WelcomeSettings(display, "displaystatus.txt", onSuccess, "advertisementtime.txt", "2"))).Start())
                {
                    RunningApp.Get("getstringcomplete?amount=12.50&ORDER_ID=O1&BANK_RRN=R1");
                    Thread.Sleep(1000);
                    Assert.Equal(0, Posts(display, "postNQR"));

                    Assert.Equal(onSuccess == "yes", Wait.Until(() => Posts(display, "postNQR") == 1, 4000));
                }
            }
        }

        [Fact]
        public void AScreenShownMeanwhileCancelsTheWelcomeDue()
        {
            // The success screen asks for the welcome in 2 s; the fail screen that follows aborts
            // that wait and asks for none (onfail.txt unset).
            using (var display = new Listener())
            using (var app = new RunningApp(Settings("wifi tft lcd 7-inch", WelcomeSettings(display, "displaystatus.txt", "yes", "advertisementtime.txt", "2"))).Start())
            {
                RunningApp.Get("getstringcomplete?amount=12.50&ORDER_ID=O1&BANK_RRN=R1");
                RunningApp.Get("getstringfail?amount=12.50&ORDER_ID=O1&BANK_RRN=R1");

                Assert.False(Wait.Until(() => Posts(display, "postNQR") > 0, 4000));
            }
        }
    }
}
