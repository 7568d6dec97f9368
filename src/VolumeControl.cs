/*
 * Reads and sets a volume level from 1 to 21 on a display back end chosen by the lowercased,
 * trimmed Global.f.displayType. "wifijpg" and "rotator" use HTTP GET against Global.f.wifijpgApi1,
 * "wifijpgapi" uses Global.f.wifijpgApi, and "external" or "oldexternal" go through a new
 * DisPlayQR instance; any other type sends nothing. Load fetches the current level once. The minus
 * and plus buttons, a mouse release on the trackbar and an arrow-key release each send
 * trackBar1.Value and copy the reply into label1. When the reply has a "vol=" or "cur-vol="
 * marker, the number after it is written back into the trackbar, so the level the device reports
 * replaces the local one.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RestSharp;
using QrDisplay.Class;

namespace QrDisplay
{
    public partial class VolumeControl : Form
    {
        /// <summary>
        /// Sets setOpen before building the controls. When Global.f.playaudio is false it shows a
        /// message box and calls Close from inside the constructor, and the caller still gets the
        /// constructed instance back.
        /// </summary>
        public VolumeControl()
        {
            setOpen = true;
            InitializeComponent();
            if (Global.f.playaudio == false)
            {
                // ไม่มี Sound process
                MessageBox.Show("Sound process not found");
                Close();
            }
        }

        /// <summary>
        /// Runs once when the form loads: it fixes the trackbar range, then asks the configured
        /// back end for its current level. HTTP problems inside a branch show only in label1.
        /// Anything that reaches the outer catch, such as a null displayType or an exception from
        /// DisPlayQR.GetVolume, shows in label1 and in a message box.
        /// </summary>
        private void VolumeControl_Load(object sender, EventArgs e)
        {
            // With the wheel suppressed, trackBar1.Value can only change without a request through
            // the buttons, a mouse drag or the keyboard, and those paths send the new level on
            // click, MouseUp or arrow KeyUp.
            trackBar1.MouseWheel += TrackBar1_MouseWheel;
            // Every Value assignment below is bounded by this 1–21 range. A reply outside it makes
            // the Value setter throw, and the surrounding catch handles that.
            trackBar1.Maximum = 21;
            trackBar1.Minimum = 1;
            trackBar1.TickFrequency = 1;
            try
            {
                // Each comparison lowercases and trims displayType again, so " WifiJpg " selects
                // this branch.
                if (Global.f.displayType.ToLower().Trim() == "wifijpg" || Global.f.displayType.ToLower().Trim() == "rotator")
                {
                    try
                    {
                        // The URL is the configured base plus "getvol"; the base must supply any
                        // trailing slash itself.
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi1 + "getvol");
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        // Execute is synchronous, so the UI thread waits up to the 10000 ms
                        // timeout for the body.
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        // Only a bare integer body such as "12" gets past Convert.ToInt32. An
                        // empty or non-numeric body throws, the catch below shows the exception
                        // message, and the trackbar stays where the range setup left it.
                        if (Convert.ToInt32(ress1) >= 0 && Convert.ToInt32(ress1) <= 21)
                        {
                            setOpen = true;
                            label1.Text = "VOL=" + ress1;
                            trackBar1.Value = Convert.ToInt32(ress1);
                            // The 500 ms sleep also blocks the UI thread. setOpen stays true
                            // across the Value change and the pause, and this branch clears it
                            // only on this success path.
                            System.Threading.Thread.Sleep(500);
                            setOpen = false;
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Request, parse and range failures in this branch all end here, and the
                        // message replaces the "VOL=" placeholder.
                        label1.Text = ex1.Message;
                    }
                }
                else if (Global.f.displayType.ToLower().Trim() == "wifijpgapi")
                {
                    try
                    {
                        // Same exchange as the branch above, but against Global.f.wifijpgApi.
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi + "getvol");
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        // A body of "0" passes this check even though Minimum is 1. The Value
                        // setter then throws and the catch shows that message.
                        if (Convert.ToInt32(ress1) >= 0 && Convert.ToInt32(ress1) <= 21)
                        {
                            setOpen = true;
                            label1.Text = "VOL=" + ress1;
                            trackBar1.Value = Convert.ToInt32(ress1);
                            System.Threading.Thread.Sleep(500);
                            setOpen = false;
                        }
                    }
                    catch (Exception ex1)
                    {
                        label1.Text = ex1.Message;
                    }
                }
                else if (Global.f.displayType.ToLower().Trim() == "external" || Global.f.displayType.ToLower().Trim() == "oldexternal")
                {
                    // The level comes back as text, and the whole reply is shown in label1 before
                    // any parsing.
                    DisPlayQR dsq = new DisPlayQR();
                    label1.Text = dsq.GetVolume();
                    // Both sides are lowercased, so the match ignores case. For example,
                    // "CUR-VOL=12" becomes "12" and moves the trackbar to 12.
                    if (label1.Text.ToLower().Contains("cur-vol="))
                    {
                        string Volz = label1.Text.ToString().ToLower().Replace("cur-vol=", "").Trim();
                        try
                        {
                            // A non-numeric remainder or a number outside 1–21 is dropped
                            // silently, and this branch never changes setOpen.
                            trackBar1.Value = Convert.ToInt32(Volz);
                        }
                        catch { }
                    }

                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-branch catches, for example a null
                // displayType, or an exception from DisPlayQR.GetVolume or its parsing setup.
                label1.Text = ex.Message;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Setting Handled on the wheel event's HandledMouseEventArgs stops the trackbar's default
        /// wheel scrolling, so the wheel never moves the level. If the cast fails, the exception is
        /// swallowed and the wheel keeps its default behaviour.
        /// </summary>
        private void TrackBar1_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                ((HandledMouseEventArgs)e).Handled = true;
            }
            catch { }
        }


        /// <summary>
        /// Minus button: lowers the level by one, never below 1, sends it to the back end and then
        /// resynchronises the trackbar from the reply. This handler has no outer catch, so a null
        /// displayType or an exception from DisPlayQR.SetVolume propagates out of the click
        /// handler.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // At the floor the else branch runs instead and resends 1, so pressing minus at 1
            // repeats the request "setvol1-1".
            if (trackBar1.Value > 1)
            {
                trackBar1.Value = trackBar1.Value - 1;
                // The trackbar has already moved, so if the request fails the new local value
                // stays on screen.
                if (Global.f.displayType.ToLower().Trim() == "wifijpg" || Global.f.displayType.ToLower().Trim() == "rotator")
                {
                    try
                    {
                        // The level goes straight into the path. For example, Value 7 gives
                        // wifijpgApi1 + "setvol1-7".
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi1 + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        // The raw reply replaces label1's text even when it has no level in it.
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        // Replace removes every "vol=" after lowercasing, so a reply of "VOL=6"
                        // leaves "6" and moves the trackbar to 6, overriding the value that was
                        // sent.
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                // A parse or range failure is dropped here, so the trackbar keeps
                                // the value that was sent.
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "wifijpgapi")
                {
                    try
                    {
                        // Same request as the branch above, but built on Global.f.wifijpgApi.
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "external" || Global.f.displayType.ToLower().Trim() == "oldexternal")
                {
                    DisPlayQR dsq = new DisPlayQR();
                    // SetVolume takes the level as a string, and its reply goes straight to
                    // label1.
                    label1.Text = dsq.SetVolume(trackBar1.Value.ToString());
                    // As in Load, the reply marker here is "cur-vol=" rather than "vol=", and it
                    // is matched without regard to case.
                    if (label1.Text.ToLower().Contains("cur-vol="))
                    {
                        string Volz = label1.Text.ToString().ToLower().Replace("cur-vol=", "").Trim();
                        try
                        {
                            trackBar1.Value = Convert.ToInt32(Volz);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                // Value can only be 1 at this point because Minimum is 1, so this assignment
                // changes nothing and the requests below resend the floor.
                trackBar1.Value = 1;
                if (Global.f.displayType.ToLower().Trim() == "wifijpg" || Global.f.displayType.ToLower().Trim() == "rotator")
                {
                    try
                    {
                        // For example, this sends wifijpgApi1 + "setvol1-1".
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi1 + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "wifijpgapi")
                {
                    try
                    {
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "external" || Global.f.displayType.ToLower().Trim() == "oldexternal")
                {
                    DisPlayQR dsq = new DisPlayQR();
                    label1.Text = dsq.SetVolume(trackBar1.Value.ToString());
                    if (label1.Text.ToLower().Contains("cur-vol="))
                    {
                        string Volz = label1.Text.ToString().ToLower().Replace("cur-vol=", "").Trim();
                        try
                        {
                            trackBar1.Value = Convert.ToInt32(Volz);
                        }
                        catch { }
                    }
                }

            }
        }

        /// <summary>
        /// Plus button: raises the level by one, never above 21, and otherwise mirrors the minus
        /// button. That includes resynchronising from the reply and having no outer catch.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // 21 matches the Maximum set in Load; at the ceiling the else branch resends 21.
            if (trackBar1.Value < 21)
            {
                // For example, 20 becomes 21, and the request below is "setvol1-21".
                trackBar1.Value = trackBar1.Value + 1;
                if (Global.f.displayType.ToLower().Trim() == "wifijpg" || Global.f.displayType.ToLower().Trim() == "rotator")
                {
                    try
                    {
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi1 + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "wifijpgapi")
                {
                    try
                    {
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "external" || Global.f.displayType.ToLower().Trim() == "oldexternal")
                {
                    DisPlayQR dsq = new DisPlayQR();
                    label1.Text = dsq.SetVolume(trackBar1.Value.ToString());
                    if (label1.Text.ToLower().Contains("cur-vol="))
                    {
                        string Volz = label1.Text.ToString().ToLower().Replace("cur-vol=", "").Trim();
                        try
                        {
                            trackBar1.Value = Convert.ToInt32(Volz);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                // Value can only be 21 here, so this assignment changes nothing and the level is
                // sent again.
                trackBar1.Value = 21;
                if (Global.f.displayType.ToLower().Trim() == "wifijpg" || Global.f.displayType.ToLower().Trim() == "rotator")
                {
                    try
                    {
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi1 + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "wifijpgapi")
                {
                    try
                    {
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "external" || Global.f.displayType.ToLower().Trim() == "oldexternal")
                {
                    DisPlayQR dsq = new DisPlayQR();
                    label1.Text = dsq.SetVolume(trackBar1.Value.ToString());
                    if (label1.Text.ToLower().Contains("cur-vol="))
                    {
                        string Volz = label1.Text.ToString().ToLower().Replace("cur-vol=", "").Trim();
                        try
                        {
                            trackBar1.Value = Convert.ToInt32(Volz);
                        }
                        catch { }
                    }
                }
            }
        }
        /// <summary>
        /// Set to true in the constructor. Load clears it only after it has applied a "getvol" HTTP
        /// reply of 0–21; the DisPlayQR path and every failure leave it true.
        /// </summary>
        private bool setOpen;

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends the level the trackbar reached after a click or drag, once per mouse release
        /// rather than once per step. The outer catch puts any exception that escapes, for example
        /// from DisPlayQR.SetVolume or a null displayType, in label1.
        /// </summary>
        private void trackBar1_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // The branches match those in the button handlers, except that the value is sent
                // as-is with no clamping, because the trackbar's own range already limits it.
                if (Global.f.displayType.ToLower().Trim() == "wifijpg" || Global.f.displayType.ToLower().Trim() == "rotator")
                {
                    try
                    {
                        // For example, a drag that ends on 15 sends wifijpgApi1 + "setvol1-15".
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi1 + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        // A reply of "VOL=14" moves the trackbar to 14; a failed parse keeps 15.
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "wifijpgapi")
                {
                    try
                    {
                        RestClient rnd1 = new RestClient(Global.f.wifijpgApi + "setvol1-" + trackBar1.Value.ToString());
                        rnd1.Timeout = 10000;
                        RestRequest rndrequest1 = new RestRequest(Method.GET);
                        string ress1 = rnd1.Execute(rndrequest1).Content;
                        label1.Text = ress1;
                        if (label1.Text.ToLower().Contains("vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                            try
                            {
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                else if (Global.f.displayType.ToLower().Trim() == "external" || Global.f.displayType.ToLower().Trim() == "oldexternal")
                {
                    // Unlike the button handlers, an exception from SetVolume here is shown in
                    // label1 by the outer catch instead of leaving the handler.
                    DisPlayQR dsq = new DisPlayQR();
                    label1.Text = dsq.SetVolume(trackBar1.Value.ToString());
                    if (label1.Text.ToLower().Contains("cur-vol="))
                    {
                        string Volz = label1.Text.ToString().ToLower().Replace("cur-vol=", "").Trim();
                        try
                        {
                            trackBar1.Value = Convert.ToInt32(Volz);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex) { label1.Text = ex.Message; }
        }

        /// <summary>
        /// Arrow keys move the trackbar before this runs; the new level is sent when the key is
        /// released.
        /// </summary>
        private void trackBar1_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the four arrow keys trigger a send; releasing any other key does nothing
                // here.
                if(e.KeyCode == Keys.Up||e.KeyCode == Keys.Down||e.KeyCode == Keys.Right||e.KeyCode == Keys.Left)
                {
                    if (Global.f.displayType.ToLower().Trim() == "wifijpg" || Global.f.displayType.ToLower().Trim() == "rotator")
                    {
                        try
                        {
                            // For example, releasing Up at 9 sends wifijpgApi1 + "setvol1-9" and
                            // then applies any "vol=" number from the reply.
                            RestClient rnd1 = new RestClient(Global.f.wifijpgApi1 + "setvol1-" + trackBar1.Value.ToString());
                            rnd1.Timeout = 10000;
                            RestRequest rndrequest1 = new RestRequest(Method.GET);
                            string ress1 = rnd1.Execute(rndrequest1).Content;
                            label1.Text = ress1;
                            if (label1.Text.ToLower().Contains("vol="))
                            {
                                string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                                try
                                {
                                    trackBar1.Value = Convert.ToInt32(Volz);
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                    else if (Global.f.displayType.ToLower().Trim() == "wifijpgapi")
                    {
                        try
                        {
                            // Same request, but built on Global.f.wifijpgApi.
                            RestClient rnd1 = new RestClient(Global.f.wifijpgApi + "setvol1-" + trackBar1.Value.ToString());
                            rnd1.Timeout = 10000;
                            RestRequest rndrequest1 = new RestRequest(Method.GET);
                            string ress1 = rnd1.Execute(rndrequest1).Content;
                            label1.Text = ress1;
                            if (label1.Text.ToLower().Contains("vol="))
                            {
                                string Volz = label1.Text.ToString().ToLower().Replace("vol=", "").Trim();
                                try
                                {
                                    trackBar1.Value = Convert.ToInt32(Volz);
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                    else if (Global.f.displayType.ToLower().Trim() == "external" || Global.f.displayType.ToLower().Trim() == "oldexternal")
                    {
                        // The reply, including any "cur-vol=" level, is handled the same way as in
                        // the other handlers.
                        DisPlayQR dsq = new DisPlayQR();
                        label1.Text = dsq.SetVolume(trackBar1.Value.ToString());
                        if (label1.Text.ToLower().Contains("cur-vol="))
                        {
                            string Volz = label1.Text.ToString().ToLower().Replace("cur-vol=", "").Trim();
                            try
                            {
                                // An unparseable or out-of-range level is ignored, so the trackbar
                                // keeps the value the key produced.
                                trackBar1.Value = Convert.ToInt32(Volz);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex) { label1.Text = ex.Message; }
        }
    }
}
