using QrDisplay.Forms;

namespace QrDisplay
{
    /// <summary>
    /// Program-wide state shared by the forms and the display classes: the settings
    /// (f), the open windows whose previews the screens update, and the trial flag.
    /// </summary>
    public static class Global
    {
        public static MainModule f;
        public static MainForm mainform;
        public static Busy21 busy21;
        public static Busy21Cash busy21Cash;
        public static PetPooja petPooja;
        // Nothing sets this: the trial limits of the HTTP API and the cloud feed stay in force.
        public static bool isRegisteredUser;
        public static string seriallineend = "\n";

        // A picture for a Wi-Fi display (DisPlayQR.11).
        public class WebApi : Class.ScreenPreview
        {
        }
    }
}
