/*
 * Drives the dialogs of the main window in-process: the POS plugin, GrammarSetting, VolumeControl
 * and GetSerial. Open returns only after a form's Shown event has fired. Each control is then read
 * or clicked through Invoke on that form's own thread, and clicks that raise a modal message box
 * go through BeginInvoke so MessageBoxText can read and close the box. The POS tests run inside
 * WithPos, which sets Global.f, builds a temporary database and resource folder, starts the plugin
 * on a pty and afterwards removes the files it saved. A loopback Listener or the pty takes what
 * each window sends, so the tests can check the exact requests and bytes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using QrDisplay.Class;
using QrDisplay.Forms;
using Xunit;

namespace QrDisplay.Tests
{
    /// <summary>
    /// The windows the main window opens: the POS plugin (Busy21Cash), the grammars, the volume
    /// and the machine code. Each is created and shown in-process on an STA thread of its own,
    /// on the tests' X display, and worked through its own controls.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// The folder of the test assembly, which holds schema.sql.
        /// </summary>
        private static readonly string TestDir = Path.GetDirectoryName(new Uri(typeof(WindowTests).Assembly.CodeBase).LocalPath);

        /// <summary>Creates a window on a new STA thread and runs it there; returns once it is shown.</summary>
        private static T Open<T>(Func<T> make) where T : Form
        {
            T form = null;
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                form = make();
                // The handler is attached before Run, so the Shown event cannot fire before the
                // test listens for it.
                form.Shown += (o, e) => shown.Set();
                Application.Run(form);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A window that fails to show within 20 s fails the test instead of hanging it.
            Assert.True(shown.Wait(20000), typeof(T).Name + " did not show");
            return form;
        }

        private static void OnUi(Form form, Action action)
        {
            form.Invoke(action);
        }

        /// <summary>
        /// The search includes child controls; Single throws when the name is missing or used
        /// twice.
        /// </summary>
        private static TControl Find<TControl>(Form form, string name) where TControl : Control
        {
            return (TControl)form.Controls.Find(name, true).Single();
        }

        private static string Text(Form form, string name)
        {
            return (string)form.Invoke(new Func<string>(() => Find<Control>(form, name).Text));
        }

        /// <summary>The text of the message box the window has up (Mono's MessageBoxForm).</summary>
        private static string MessageBoxText()
        {
            Form box = null;
            // Mono's message box is found by its type name among the open forms; the test polls
            // because the box appears after the BeginInvoke'd click.
            Assert.True(Wait.Until(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null, 5000), "no message box");
            // The box's text is read from the private msgbox_text field by reflection.
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            // Closing the box on its own thread lets the click that opened it return.
            box.Invoke(new Action(box.Close));
            return text;
        }

        /// <summary>Settings for the POS plugin: an amount "TOTAL n" and the welcome "WELCOME".</summary>
        private static MainModule PosSettings(Listener display)
        {
            // "TOTAL 125.50" matches the amount pattern with 125.50 as its group, and "\|\|" is
            // the regex for a "||" separator.
            return new MainModule
            {
                displayType = "pt200_ptc09", wifijpgApi = display.Url, serialThirdType = 0, sleepTime = 1000, rounduptype = "disable",
                amountcashstring = @"TOTAL\s*([0-9.]+)", amountcashstringseperator = @"\|\|",
                welcomestring = "WELCOME", welcomestringseperator = @"\|\|", successstring = "", successstringseperator = @"\|\|",
            };
        }

        /// <summary>A database with the POS plugin's VPA settings, and a blank QR background.</summary>
        private static string PosDatabaseAndArt()
        {
            // A unique temporary folder per test for the database and the background picture.
            string dir = Path.Combine(Path.GetTempPath(), "qrwindows-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var background = new Bitmap(320, 480))
            {
                using (Graphics graphics = Graphics.FromImage(background)) { graphics.Clear(Color.White); }
                // The QR background is saved under the name ".bmp" inside the resource folder.
                background.Save(Path.Combine(dir, ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
            }
            Transaction.resource_folder = dir + "/";
            Transaction.allowVoiceGenerate = false;
            Database.path = Path.Combine(dir, "QrDisplay.db");
            // The schema is read from beside the exe on first use; in-process that is the test host's folder.
            typeof(Database).GetField("created", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            Database.Execute(File.ReadAllText(Path.Combine(TestDir, "schema.sql")));
            Database.Execute("insert into VPA_SETTINGS_QUERY values (@p0, @p1, @p2, @p3)", "upi://pay?pa=VPA_TOKEN&pn=PAYEE_NAME_TOKEN&am=AMOUNT_TOKEN&tr=ORDER_ID_TOKEN", "shop@upi", "Shop", "1");
            return dir;
        }

        /// <summary>Opens the POS plugin and starts it on the given port, as the user does with Start.</summary>
        private static Busy21Cash StartPos(string device)
        {
            // Global.busy21Cash is assigned inside make, so it points at the window that is
            // running.
            Busy21Cash pos = Open(() => Global.busy21Cash = new Busy21Cash());
            OnUi(pos, () =>
            {
                Find<ComboBox>(pos, "comCmb").Text = device;
                // Start is clicked on the window thread after the port name is set, just as a user
                // would do it.
                Find<Button>(pos, "connectBtn").PerformClick();
            });
            return pos;
        }

        /// <summary>The files the POS plugin saves beside the exe (the test host's folder here).</summary>
        private static void RemovePosFiles()
        {
            foreach (string name in new[] { "string", "auto", "port", "baudrate", "roundup" })
            {
                File.Delete(Path.Combine(Application.StartupPath, name));
            }
        }

        private static string DecodeQr(byte[] post)
        {
            // The multipart body carries the JPEG after its headers, so decoding starts at the
            // first FF D8 pair; First throws when the body holds no JPEG.
            int start = Enumerable.Range(0, post.Length - 1).First(i => post[i] == 0xFF && post[i + 1] == 0xD8);
            using (var jpeg = new Bitmap(new MemoryStream(post, start, post.Length - start)))
            {
                return new ZXing.BarcodeReader().Decode(jpeg)?.Text;
            }
        }

        /// <summary>The POS window started on a pty, its display a loopback listener, with its database and art.</summary>
        private static void WithPos(Action<PtyPair, Listener, Busy21Cash> test)
        {
            using (var port = new PtyPair())
            using (var display = new Listener())
            {
                // Settings go in before the plugin opens, so it reads them at start.
                Global.f = PosSettings(display);
                string dir = PosDatabaseAndArt();
                Busy21Cash pos = StartPos(port.Device);
                try
                {
                    test(port, display, pos);
                }
                finally
                {
                    // The window is closed on its own thread before its files and folder are
                    // removed.
                    OnUi(pos, pos.Close);
                    RemovePosFiles();
                    // Failing to delete the folder is ignored and does not fail the test.
                    try { Directory.Delete(dir, true); } catch (IOException) { }
                }
            }
        }

        [Fact]
        public void PosAmountOnItsPortBringsUpTheQrScreen()
        {
            WithPos((port, display, pos) =>
            {
                // Start once more: the port it had is let go, and the new one reads the POS.
                RJCP.IO.Ports.SerialPortStream first = pos.comSerial;
                OnUi(pos, () => Find<Button>(pos, "connectBtn").PerformClick());
                // Pressing Start a second time closes the stream it had opened before.
                Assert.False(first.IsOpen);
                port.Write("TOTAL 125.50");

                // The QR screen is a post to /wifi_throughput/; the test waits for it, since the
                // POS is read on another thread.
                Assert.True(Wait.Until(() => display.Requests.Any(r => r.Url.EndsWith("/wifi_throughput/"))), "no QR screen on the display");
                string qr = DecodeQr(display.Requests.First(r => r.Url.EndsWith("/wifi_throughput/")).Body);
                Assert.StartsWith("upi://pay?pa=shop@upi&pn=Shop&am=125.50&tr=", qr);
                Assert.Equal("125.50", Text(pos, "textBox2"));
                // The loop still runs on its own thread, so Status shows it green.
                int status = (int)pos.Invoke(new Func<int>(() =>
                {
                    // Status is clicked on the window thread, and the colour of pictureBox2 is
                    // read in the same Invoke.
                    Find<Button>(pos, "button2").PerformClick();
                    return ((Bitmap)Find<PictureBox>(pos, "pictureBox2").Image).GetPixel(8, 8).ToArgb();
                }));
                Assert.Equal(Color.Green.ToArgb(), status);
            });
        }

        [Fact]
        public void PosTextRules_WelcomeAndEachRoundUp()
        {
            WithPos((port, display, pos) =>
            {
                port.Write("TOTAL 12.25");
                // Without round-up the amount stays as it was sent, 12.25.
                Assert.True(Wait.Until(() => Text(pos, "textBox5") == "12.25"), "amount kept as sent: " + Text(pos, "textBox5"));
                port.Write("WELCOME");
                // The welcome string clears the amount to "0.00" and textBox6 to "0".
                Assert.True(Wait.Until(() => Text(pos, "textBox6") == "0" && Text(pos, "textBox5") == "0.00"), "welcome: " + Text(pos, "textBox6"));

                // checkBox2 turns round-up on; the save test shows it sets roundup.
                OnUi(pos, () => Find<CheckBox>(pos, "checkBox2").Checked = true);
                // Round takes 12.5 away from zero to 13, Round to Even takes 12.5 to 12, Floor
                // takes 12.75 to 12 and Ceiling takes 12.25 to 13.
                foreach (var rule in new[] { ("Round", "12.5", "13"), ("Round to Even", "12.5", "12"), ("Floor", "12.75", "12"), ("Ceiling", "12.25", "13") })
                {
                    Global.f.rounduptype = rule.Item1;
                    port.Write("TOTAL " + rule.Item2);
                    Assert.True(Wait.Until(() => Text(pos, "textBox5") == rule.Item3, 5000), rule.Item1 + ": " + Text(pos, "textBox5"));
                    // A welcome between rules puts the amount back to 0.00, so each wait sees a
                    // fresh value and not the previous rule's.
                    port.Write("WELCOME");
                    Assert.True(Wait.Until(() => Text(pos, "textBox5") == "0.00", 5000));
                }
            });
        }

        [Fact]
        public void PosAutoStartAndRoundUpAreSavedAndReadBack()
        {
            // The window is built with a fresh MainModule; serialThirdType 0 is the only setting
            // given.
            Global.f = new MainModule { serialThirdType = 0 };
            try
            {
                Busy21Cash pos = Open(() => new Busy21Cash());
                OnUi(pos, () =>
                {
                    Find<CheckBox>(pos, "checkBox1").Checked = true;
                    Find<CheckBox>(pos, "checkBox2").Checked = true;
                    // Closing the window saves the two boxes to files beside the exe, which the
                    // second window reads.
                    pos.Close();
                });

                Busy21Cash again = Open(() => new Busy21Cash());
                // Both boxes and the roundup field are read in one Invoke on the new window's
                // thread.
                bool[] checkedBoxes = (bool[])again.Invoke(new Func<bool[]>(() => new[] { Find<CheckBox>(again, "checkBox1").Checked, Find<CheckBox>(again, "checkBox2").Checked, again.roundup }));
                OnUi(again, again.Close);

                Assert.Equal(new[] { true, true, true }, checkedBoxes);
            }
            finally
            {
                // The saved files are removed so later windows start from their defaults.
                RemovePosFiles();
            }
        }

        [Fact]
        public void GrammarsAreSavedWhereTheProgramReadsThemAndTestShowsTheFields()
        {
            Global.f = new MainModule();
            string[] files = { "successgrammar.txt", "failgrammar.txt", "pendinggrammar.txt" };
            try
            {
                GrammarSetting window = Open(() => new GrammarSetting());
                OnUi(window, () =>
                {
                    // The three grammar boxes get success, fail and pending texts, and textBox4
                    // gets a sample message.
                    Find<TextBox>(window, "textBox1").Text = "PAID{SA}";
                    Find<TextBox>(window, "textBox2").Text = "DECLINED{SA}";
                    Find<TextBox>(window, "textBox3").Text = "WAIT{SA}";
                    Find<TextBox>(window, "textBox4").Text = "PAID 125.50";
                });
                // BeginInvoke because the click opens a modal box; Invoke would wait until that
                // box is closed.
                window.BeginInvoke(new Action(() => Find<Button>(window, "button3").PerformClick()));
                string shown = MessageBoxText();
                // The test result shows resultService=S, then an empty message line.
                Assert.StartsWith("resultService=S" + Environment.NewLine + "message=" + Environment.NewLine, shown);

                // button1 saves; its message box is closed unread.
                window.BeginInvoke(new Action(() => Find<Button>(window, "button1").PerformClick()));
                MessageBoxText();
                Global.f = new MainModule();
                // A new MainModule with ReadGrammar reads the saved files, proving they went where
                // the program reads them.
                Global.f.ReadGrammar();

                Assert.Equal(new[] { "PAID{SA}", "DECLINED{SA}", "WAIT{SA}" }, new[] { Global.f.successgrammar, Global.f.failgrammar, Global.f.pendinggrammar });
            }
            finally
            {
                // The grammar files are removed so they do not change later tests.
                foreach (string file in files)
                {
                    File.Delete(Path.Combine(Application.StartupPath, file));
                }
            }
        }

        [Fact]
        public void VolumeIsReadAndSetOverWifi()
        {
            // The display answers "7" to the first request, which the window shows as the track
            // bar's value.
            using (var display = new Listener { Reply = "7" })
            {
                Global.f = new MainModule { playaudio = true, displayType = "wifijpgapi", wifijpgApi = display.Url };
                VolumeControl window = Open(() => new VolumeControl());
                try
                {
                    Assert.Equal(7, (int)window.Invoke(new Func<int>(() => Find<TrackBar>(window, "trackBar1").Value)));

                    // Later requests are answered with "VOL=8".
                    display.Reply = "VOL=8";
                    OnUi(window, () => Find<Button>(window, "button1").PerformClick());

                    // The last path parts of the requests, joined with commas, must end with
                    // getvol then setvol1-8.
                    Assert.EndsWith("getvol,setvol1-8", string.Join(",", display.Requests.Select(r => r.Url.Substring(r.Url.LastIndexOf('/') + 1))));
                }
                finally
                {
                    OnUi(window, window.Close);
                }
            }
        }

        [Fact]
        public void VolumeIsAskedAndSetOverSerial()
        {
            using (var display = new PtyPair())
            {
                Global.f = new MainModule { playaudio = true, displayType = "external", serialType = 0 };
                // MySerial opens its port on the pty, so the bytes the window sends can be read
                // back on the pty.
                MySerial.GetSettings(display.Device, 9600, false);
                VolumeControl window = Open(() => new VolumeControl());
                try
                {
                    OnUi(window, () => Find<Button>(window, "button2").PerformClick());

                    // The pty receives "VOL" followed by "VOL=1".
                    Assert.Equal("VOLVOL=1", Encoding.ASCII.GetString(display.Received));
                }
                finally
                {
                    OnUi(window, window.Close);
                    // The static port is closed and set to null, so no later test writes to a pty
                    // that has gone.
                    MySerial.comSerial.Close();
                    MySerial.comSerial = null;
                }
            }
        }

        [Fact]
        public void MachineCodeShowsWithTheCodesOwnFallbacks()
        {
            GetSerial window = Open(() => new GetSerial());
            // The texts of the boxes named 51465056 and 51465054 are read before the window
            // closes.
            string[] boxes = { Text(window, "51465056"), Text(window, "51465054") };
            OnUi(window, window.Close);

            // No WMI here: the volume serial and the processor id are the code's fallbacks.
            Assert.Equal("51465031415051", boxes[0]);
            // The second box must contain these fixed parts in this order, with any text between
            // them.
            Assert.Matches("^51465031415054.+51465031415055" + "51465031415053" + "51465031415056.*51465030", boxes[1]);
        }
    }
}
