using System;
using System.Drawing;
using System.Windows.Forms;

namespace QrDisplay
{
    /// <summary>
    /// Settings and protocol words shared by the screens: where the pictures are, the font the
    /// amount is drawn in, which announcements may speak, the QR API's details, the display
    /// type names and handshake words, and the status window of a running payment.
    /// </summary>
    public class Transaction
    {
        // Folder of the screens' backgrounds and logos, ending in a separator. It is built with
        // the platform's separator, as GDI+ (Image.FromFile) takes the path as it is.
        public static string resource_folder = System.IO.Path.Combine(Application.StartupPath, "Resources") + System.IO.Path.DirectorySeparatorChar;
        public static Font font = new Font(FontFamily.GenericSansSerif, 36.0f, FontStyle.Bold, GraphicsUnit.Pixel);

        public static bool allowVoice = true;
        public static bool allowVoiceGenerate = true;
        public static bool allowVoiceFail = true;
        public static bool allowVoicePending = true;
        public static bool allowVoiceWelcome = true;
        public static bool allowVoiceWhenGrammatnotmatch = true;

        // The placeholder of the amount in a spoken text, and the labels the fail, pending and QR
        // screens pass to TextToMp3 as its type (it names the saved copies in savedmp3 by them).
        public static string pattam = "#Amount#";
        public static string voice = "Male";
        public static string langMp3 = "Male";
        public static string system_name = "Male";

        // The QR API (/getinvoiceid): read from the config row.
        public static string posId { get { return ConfigValue("posid"); } }
        public static string merchantid { get { return ConfigValue("merchantid"); } }
        public static string accesstoken { get { return ConfigValue("accesstoken"); } }
        public static string qrcodeurl { get { return ConfigValue("qrcodeurl"); } }

        private static string ConfigValue(string column)
        {
            System.Data.DataTable config = Database.Select("config");
            return config != null && config.Rows.Count > 0 ? config.Rows[0][column].ToString() : "";
        }

        public static string androidNotFoundMsg = "The Android display did not answer.";

        // Display types.
        public const string display = "display";
        public const string yk042 = "yk042";
        public const string yk044 = "yk044";
        public const string cmg4410 = "cmg4410";
        public const string minidisp = "minidisp";
        public const string t2 = "t2";
        public const string s8 = "s8";
        public const string kaithal = "kaithal";
        // The console tool's mode for the F9813 display.
        public const string F9813 = "F9813";

        // Serial handshake: header DATA<ticks>LENGTH<n>ENDE, the display's acknowledgements and
        // its answers when a picture is complete, and the command that plays the sent audio.
        public const string DATA = "DATA";
        public const string LENGTH = "LENGTH";
        public const string ENDE = "ENDE";
        public const string ack2 = "ack";
        public const string ack3 = "ok";
        public const string CompletedTask = "completed";
        public const string successfuldata = "success";
        public const string playaudio = "playaudio";

        /// <summary>
        /// Shows the status window (frmStatus) of a payment that waits for its answer. It stays
        /// open until the payment's success or fail call closes it; while it is open the HTTP API
        /// refuses a new QR.
        /// </summary>
        public void ShowCheckStatus(string orderId, string amount)
        {
            Global.mainform.Invoke(new MethodInvoker(() =>
            {
                var status = new Form { Name = "frmStatus", Text = "Waiting for payment", ClientSize = new Size(300, 80) };
                status.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Order " + orderId + Environment.NewLine + "Amount " + amount });
                status.Show(Global.mainform);
            }));
        }
    }
}
