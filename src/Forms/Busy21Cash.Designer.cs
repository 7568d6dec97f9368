namespace QrDisplay.Forms
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using QrDisplay;
    using QrDisplay.Class;
    using Database = QrDisplay.Database;

    public class Busy21Cash : Form
    {
        public static string RgOffline_Log;
        public RJCP.IO.Ports.SerialPortStream comSerial;
        public System.IO.Ports.SerialPort comSerialCore;
        public static string welcomeLast;
        public static string successLast;
        public static string amountLast;
        public bool isLoad;
        private int aa;
        private Thread GenerateImage;
        public static string amountLastForSuccess;
        public bool roundup;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Busy21Cash()
        {
            Busy21Cash.RgOffline_Log = "";
            Busy21Cash.welcomeLast = "";
            Busy21Cash.successLast = "";
            Busy21Cash.amountLast = "";
            Busy21Cash.amountLastForSuccess = "0.00";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Busy21Cash()
        {
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (Busy21Cash.RgOffline_Log.Length > 8000)
                {
                    Busy21Cash.RgOffline_Log = Busy21Cash.RgOffline_Log.Substring(0, 8000);
                }
                this.textBox7.Text = Busy21Cash.RgOffline_Log;
                return;
            }
            catch
            {
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Busy21_Load(object sender, EventArgs e)
        {
            try
            {
                Busy21Cash.RgOffline_Log = "";
                Busy21Cash.welcomeLast = "";
                Busy21Cash.amountLast = "";
                Busy21Cash.successLast = "";
                this.textBox6.Text = "0";
                this.textBox5.Text = "0.00";
                this.textBox4.Text = "0.00";
                this.comCmb.Items.Clear();
                string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
                for (int i = 0; i < portNames.Length; i++)
                {
                    string str = portNames[i];
                    this.comCmb.Items.Add(str);
                }
                if (this.comCmb.Items.Count > 0)
                {
                    this.comCmb.SelectedIndex = 0;
                }
                try
                {
                    this.checkBox1.Checked = System.Convert.ToBoolean(System.IO.File.ReadAllText(System.Windows.Forms.Application.StartupPath + @"\auto"));
                }
                catch
                {
                }
                try
                {
                    this.checkBox2.Checked = System.Convert.ToBoolean(System.IO.File.ReadAllText(System.Windows.Forms.Application.StartupPath + @"\roundup"));
                    this.roundup = this.checkBox2.Checked;
                }
                catch
                {
                    this.checkBox2.Checked = false;
                    this.roundup = false;
                }
                string str2 = "";
                string str3 = "";
                try
                {
                    str2 = System.IO.File.ReadAllText(System.Windows.Forms.Application.StartupPath + @"\port");
                    if (!string.IsNullOrWhiteSpace(str2))
                    {
                        try
                        {
                            this.comCmb.SelectedIndex = 0;
                            for (int i = 0; i < this.comCmb.Items.Count; i++)
                            {
                                if (this.comCmb.GetItemText(this.comCmb.Items[i]).ToString().Trim().ToLower() == str2.ToLower().ToString().Trim())
                                {
                                    this.comCmb.SelectedIndex = i;
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    str3 = System.IO.File.ReadAllText(System.Windows.Forms.Application.StartupPath + @"\baudrate");
                    if (!string.IsNullOrWhiteSpace(str3))
                    {
                        this.baudrateTxt.Text = str3;
                    }
                }
                catch
                {
                }
                try
                {
                    if (!string.IsNullOrWhiteSpace(str3) && !string.IsNullOrWhiteSpace(str2))
                    {

                        if (Global.f.serialThirdType != 1)
                        {
                            try
                            {
                                this.comSerial.DataReceived -= new EventHandler<RJCP.IO.Ports.SerialDataReceivedEventArgs>(this.ComSerial_DataReceived);
                            }
                            catch
                            {
                            }
                            this.comSerial = new RJCP.IO.Ports.SerialPortStream(this.comCmb.Text.ToString(), System.Convert.ToInt32(this.baudrateTxt.Text.ToString()), 8, RJCP.IO.Ports.Parity.None, RJCP.IO.Ports.StopBits.One);
                            try
                            {
                                this.comSerial.DataReceived -= new EventHandler<RJCP.IO.Ports.SerialDataReceivedEventArgs>(this.ComSerial_DataReceived);
                            }
                            catch
                            {
                            }
                            this.comSerial.DataReceived += new EventHandler<RJCP.IO.Ports.SerialDataReceivedEventArgs>(this.ComSerial_DataReceived);
                            this.comSerial.RtsEnable = false;
                            this.comSerial.DtrEnable = false;
                            this.comSerial.WriteBufferSize = 1000000;
                            this.comSerial.ReadBufferSize = 1000000;
                            this.comSerial.ReadTimeout = 50000;
                            this.comSerial.WriteTimeout = 50000;


                            this.comSerial.Open();
                        }
                        else
                        {
                            try
                            {
                                this.comSerialCore.DataReceived -= new SerialDataReceivedEventHandler(this.ComSerialCore_DataReceived);
                            }
                            catch
                            {
                            }
                            this.comSerialCore = new System.IO.Ports.SerialPort(this.comCmb.Text.ToString(), System.Convert.ToInt32(this.baudrateTxt.Text.ToString()), Parity.None, 8, StopBits.One);
                            try
                            {
                                this.comSerialCore.DataReceived -= new SerialDataReceivedEventHandler( this.ComSerialCore_DataReceived);
                            }
                            catch
                            {
                            }
                            this.comSerialCore.DataReceived += new SerialDataReceivedEventHandler( this.ComSerialCore_DataReceived);
                            this.comSerialCore.Open();

                        }

                        this.GenerateImage = new Thread(new ThreadStart(this.GenerateImageMethod));
                        this.GenerateImage.Start();
                    }
                }
                catch
                {
                }
            }
            catch (Exception exception1)
            {
                System.Windows.Forms.MessageBox.Show(exception1.Message);
            }
            this.isLoad = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void refreshPortBtn_Click(object sender, EventArgs e)
        {
            try
            {
                this.comCmb.Items.Clear();
                string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
                for (int i = 0; i < portNames.Length; i++)
                {
                    string str = portNames[i];
                    this.comCmb.Items.Add(str);
                }
                if (this.comCmb.Items.Count > 0)
                {
                    this.comCmb.SelectedIndex = 0;
                }
                return;
            }
            catch (Exception exception1)
            {
                System.Windows.Forms.MessageBox.Show(exception1.Message);
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ComSerial_DataReceived(object sender, RJCP.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                string str = ((RJCP.IO.Ports.SerialPortStream)sender).ReadExisting();
                this.aa++;
                string str2 = str.ToString();
                str2 = Regex.Replace(str2.Replace(System.Environment.NewLine, " "), @"[^\u0000-\u00FF]", " ").Replace(System.Environment.NewLine, " ");
                Busy21Cash.RgOffline_Log = Busy21Cash.RgOffline_Log.Insert(0, System.DateTime.Now + "||" + this.aa + "||" + str2 + System.Environment.NewLine + System.Environment.NewLine);
                if (str2.ToString().Trim().ToLower() != "")
                {
                    string[] separator = System.Text.RegularExpressions.Regex.Split(Global.f.welcomestring, Global.f.welcomestringseperator);
                    string[] textArray2 = System.Text.RegularExpressions.Regex.Split(Global.f.successstring, Global.f.successstringseperator);
                    string[] textArray3 = System.Text.RegularExpressions.Regex.Split(Global.f.amountcashstring, Global.f.amountcashstringseperator);
                    if (separator.Length != 0)
                    {
                        for (int i = 0; i < separator.Length; i++)
                        {
                            if (str2.ToLower().Trim() == Regex.Replace(separator[i].ToString().Replace(System.Environment.NewLine, " "), @"[^\u0000-\u00FF]", " ").Replace(System.Environment.NewLine, " ").Trim().ToLower())
                            {
                                this.textBox6.Invoke(new Action(() => {
                                    this.textBox6.Text = "0";
                                }));
                                this.textBox5.Invoke(new Action( () => {
                                    this.textBox5.Text = "0.00";
                                }));
                                this.textBox4.Invoke(new Action(() => {
                                    this.textBox4.Text = "0.00";
                                }));
                                break;
                            }
                        }
                    }
                    if (textArray3.Length != 0)
                    {
                        for (int i = 0; i < textArray3.Length; i++)
                        {
                            MatchCollection matchs = Regex.Matches(str2, textArray3[i].ToString());
                            if (matchs.Count > 0)
                            {
                                Match match = matchs[matchs.Count - 1];
                                if (match.Groups.Count > 1)
                                {
                                    string grandTotalStr = match.Groups[1].Value;
                                    double num;
                                    if (double.TryParse(grandTotalStr, out num))
                                    {
                                        this.textBox6.Invoke(new Action(() => {
                                            this.textBox6.Text =  "0.00";
                                        }));
                                        if (!this.roundup)
                                        {
                                            this.textBox5.Invoke(new Action( () => {
                                                this.textBox5.Text = grandTotalStr.ToString();
                                            }));
                                        }
                                        else
                                        {
                                            int rounded;
                                            if (Global.f.rounduptype.Trim() == "Round")
                                            {
                                                rounded = System.Convert.ToInt32(Math.Round(num, MidpointRounding.AwayFromZero));
                                                this.textBox5.Invoke(new Action(() => {
                                                    this.textBox5.Text = rounded.ToString();
                                                }));
                                            }
                                            else if (Global.f.rounduptype.Trim() == "Round to Even")
                                            {
                                                int rounded1 = System.Convert.ToInt32(Math.Round(num, MidpointRounding.ToEven));
                                                this.textBox5.Invoke(new Action( () => {
                                                    this.textBox5.Text = rounded1.ToString();
                                                }));
                                            }
                                           else if (Global.f.rounduptype.Trim() == "Floor")
                                            {
                                                int rounded1 = (int)Math.Round(Math.Floor(num));
                                                this.textBox5.Invoke(new Action( () => {
                                                    this.textBox5.Text = rounded1.ToString();
                                                }));
                                            }
                                            else if (Global.f.rounduptype.Trim() == "Ceiling")
                                            {
                                                int rounded1 = (int)Math.Round(Math.Ceiling(num));
                                                this.textBox5.Invoke(new Action(() => {
                                                    this.textBox5.Text = rounded1.ToString();
                                                }));
                                            }
                                        }
                                        this.textBox4.Invoke(new Action(() => { 
                                            this.textBox4.Text = "0.00";
                                        }));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception exception1)
            {
                Busy21Cash.RgOffline_Log = Busy21Cash.RgOffline_Log.Insert(0, System.DateTime.Now + "||" + this.aa + "||exception||" + exception1.Message + System.Environment.NewLine + System.Environment.NewLine);
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ComSerialCore_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                string str = ((System.IO.Ports.SerialPort)sender).ReadExisting();
                this.aa++;
                string str2 = str.ToString();
                str2 = Regex.Replace(str2.Replace(System.Environment.NewLine, " "), @"[^\u0000-\u00FF]", " ").Replace(System.Environment.NewLine, " ");
                Busy21Cash.RgOffline_Log = Busy21Cash.RgOffline_Log.Insert(0, System.DateTime.Now + "||" + this.aa + "||" + str2 + System.Environment.NewLine + System.Environment.NewLine);
                if (str2.ToString().Trim().ToLower() != "")
                {
                    string[] separator = System.Text.RegularExpressions.Regex.Split(Global.f.welcomestring, Global.f.welcomestringseperator);
                    string[] textArray2 = System.Text.RegularExpressions.Regex.Split(Global.f.successstring, Global.f.successstringseperator);
                    string[] textArray3 = System.Text.RegularExpressions.Regex.Split(Global.f.amountcashstring, Global.f.amountcashstringseperator);
                    if (separator.Length != 0)
                    {
                        for (int i = 0; i < separator.Length; i++)
                        {
                            if (str2.ToLower().Trim() == Regex.Replace(separator[i].ToString().Replace(System.Environment.NewLine, " "), @"[^\u0000-\u00FF]", " ").Replace(System.Environment.NewLine, " ").Trim().ToLower())
                            {
                                this.textBox6.Invoke(new Action(() =>
                                {
                                    this.textBox6.Text = "0";
                                }));
                                this.textBox5.Invoke(new Action(() =>
                                {
                                    this.textBox5.Text = "0.00";
                                }));
                                this.textBox4.Invoke(new Action(() =>
                                {
                                    this.textBox4.Text = "0.00";
                                }));
                                break;
                            }
                        }
                    }
                    if (textArray3.Length != 0)
                    {
                        for (int i = 0; i < textArray3.Length; i++)
                        {
                            MatchCollection matchs = Regex.Matches(str2, textArray3[i].ToString());
                            if (matchs.Count > 0)
                            {
                                Match match = matchs[matchs.Count - 1];
                                if (match.Groups.Count > 1)
                                {
                                    string grandTotalStr = match.Groups[1].Value;
                                    double num;
                                    if (double.TryParse(grandTotalStr, out num))
                                    {
                                        this.textBox6.Invoke(new Action(() =>
                                        {
                                            this.textBox6.Text = "0.00";
                                        }));
                                        if (!this.roundup)
                                        {
                                            this.textBox5.Invoke(new Action(() =>
                                            {
                                                this.textBox5.Text = grandTotalStr.ToString();
                                            }));
                                        }
                                        else
                                        {
                                            int rounded;
                                            if (Global.f.rounduptype.Trim() == "Round")
                                            {
                                                rounded = System.Convert.ToInt32(Math.Round(num, MidpointRounding.AwayFromZero));
                                                this.textBox5.Invoke(new Action(() =>
                                                {
                                                    this.textBox5.Text = rounded.ToString();
                                                }));
                                            }
                                            else if (Global.f.rounduptype.Trim() == "Round to Even")
                                            {
                                                int rounded1 = System.Convert.ToInt32(Math.Round(num, MidpointRounding.ToEven));
                                                this.textBox5.Invoke(new Action(() =>
                                                {
                                                    this.textBox5.Text = rounded1.ToString();
                                                }));
                                            }
                                            else if (Global.f.rounduptype.Trim() == "Floor")
                                            {
                                                int rounded1 = (int)Math.Round(Math.Floor(num));
                                                this.textBox5.Invoke(new Action(() =>
                                                {
                                                    this.textBox5.Text = rounded1.ToString();
                                                }));
                                            }
                                            else if (Global.f.rounduptype.Trim() == "Ceiling")
                                            {
                                                int rounded1 = (int)Math.Round(Math.Ceiling(num));
                                                this.textBox5.Invoke(new Action(() =>
                                                {
                                                    this.textBox5.Text = rounded1.ToString();
                                                }));
                                            }
                                        }
                                        this.textBox4.Invoke(new Action(() =>
                                        {
                                            this.textBox4.Text = "0.00";
                                        }));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception exception1)
            {
                Busy21Cash.RgOffline_Log = Busy21Cash.RgOffline_Log.Insert(0, System.DateTime.Now + "||" + this.aa + "||exception||" + exception1.Message + System.Environment.NewLine + System.Environment.NewLine);
                return;
            }
        }

        // The POS loop runs on a thread of its own: the box and the dialog go to the window's thread.
        private void AskForVpaSettings(string message)
        {
            this.Invoke(new Action(() => {
                System.Windows.Forms.MessageBox.Show(this, message);
                VPASettings settingsForm = new VPASettings();
                settingsForm.ShowDialog(this);
            }));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateImageMethod()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        this.label8.Invoke(new Action(() => {
                            this.label8.Text = "01/12/2018 12:14" + System.DateTime.Now.ToString();
                        }));
                        try
                        {
                            this.pictureBox2.Invoke(new Action(() => {
                                this.pictureBox2.Image = Properties.Resources.Green;
                            }));
                        }
                        catch
                        {
                        }
                        if (Global.f.sleepTime < 1000)
                        {
                            Global.f.sleepTime = 1000;
                        }
                        Thread.Sleep(Global.f.sleepTime);
                        string mainwelcome = "";
                        string mainsuccess = "";
                        string mainamount = "";
                        this.textBox6.Invoke(new Action(() => {
                            mainwelcome = this.textBox6.Text.ToString().Trim();
                        }));
                        this.textBox5.Invoke(new Action(() => {
                            mainamount = this.textBox5.Text.ToString().Trim();
                        }));
                        this.textBox4.Invoke(new Action(() => {
                            mainsuccess = this.textBox4.Text.ToString().Trim();
                        }));
                        if ((mainwelcome.ToString().Trim() == "0.00" && mainamount.ToString().Trim() == "0.00" && mainsuccess.ToString().Trim() == "0.00")
                            || (mainamount.ToString().Trim() == Busy21Cash.amountLast.ToString().Trim() && mainwelcome.ToString().Trim() == Busy21Cash.welcomeLast.ToString().Trim() && mainsuccess.ToString().Trim() == Busy21Cash.successLast.ToString().Trim()))
                        {
                            continue;
                        }
                        Busy21Cash.amountLast = mainamount.Trim();
                        Busy21Cash.welcomeLast = mainwelcome.Trim();
                        Busy21Cash.successLast = mainsuccess.Trim();
                        this.textBox1.Invoke(new Action(() => {
                            this.textBox1.Text = Busy21Cash.welcomeLast.ToString().Trim();
                        }));
                        this.textBox2.Invoke(new Action(() => {
                            this.textBox2.Text = Busy21Cash.amountLast.ToString().Trim();
                        }));
                        this.textBox3.Invoke(new Action(() => {
                            this.textBox3.Text = Busy21Cash.successLast.ToString().Trim();
                        }));
                        if (Busy21Cash.welcomeLast == "0" && Busy21Cash.successLast == "0.00")
                        {
                            DisPlayQR successDisplay = new DisPlayQR();
                            successDisplay.ShowSuccess(Busy21Cash.amountLastForSuccess, "", "", "", "", "", false, "TXT").Wait();
                            Thread.Sleep(3000);
                            DisPlayQR welcomeDisplay = new DisPlayQR();
                            welcomeDisplay.WelcomeString(false, "TXT").Wait();
                        }
                        else if (Busy21Cash.successLast == "0" && Busy21Cash.welcomeLast == "0.00")
                        {
                            DisPlayQR successDisplay = new DisPlayQR();
                            successDisplay.ShowSuccess(Busy21Cash.amountLastForSuccess, "", "", "", "", "", false, "TXT").Wait();
                        }
                        else
                        {
                            double amount;
                            if (double.TryParse(Busy21Cash.amountLast, out amount) && System.Convert.ToDouble(Busy21Cash.amountLast) > 0d)
                            {
                                DataTable settings = Database.Select("VPA_SETTINGS_QUERY");
                                if (settings == null || settings.Rows.Count <= 0)
                                {
                                    AskForVpaSettings("VPA_SETTINGS_MISSING");
                                    return;
                                }
                                string qrTemplate = "";
                                string vpa = "";
                                string payeeName = "";
                                string requiredValue = "";
                                try
                                {
                                    qrTemplate = settings.Rows[0]["QR_TEMPLATE_COLUMN"].ToString();
                                }
                                catch
                                {
                                    qrTemplate = "";
                                }
                                try
                                {
                                    vpa = settings.Rows[0]["VPA_COLUMN"].ToString();
                                }
                                catch
                                {
                                    vpa = "";
                                }
                                try
                                {
                                    payeeName = settings.Rows[0]["PAYEE_NAME_COLUMN"].ToString();
                                }
                                catch
                                {
                                    payeeName = "";
                                }
                                try
                                {
                                    requiredValue = settings.Rows[0]["REQUIRED_COLUMN"].ToString();
                                }
                                catch
                                {
                                    requiredValue = "";
                                }
                                if (string.IsNullOrWhiteSpace(qrTemplate) || string.IsNullOrWhiteSpace(vpa) || string.IsNullOrWhiteSpace(payeeName))
                                {
                                    AskForVpaSettings("VPA_DETAILS_MISSING");
                                    return;
                                }
                                if (string.IsNullOrWhiteSpace(requiredValue))
                                {
                                    AskForVpaSettings("REQUIRED_VALUE_MISSING");
                                    return;
                                }
                                string qrString = qrTemplate.ToString();
                                string orderId = GetOrderId.getOrderID().ToString();
                                qrString = Regex.Replace(qrString, "VPA_TOKEN", vpa, RegexOptions.IgnoreCase);
                                qrString = Regex.Replace(qrString, "PAYEE_NAME_TOKEN", payeeName, RegexOptions.IgnoreCase);
                                qrString = Regex.Replace(qrString, "AMOUNT_TOKEN", Busy21Cash.amountLast, RegexOptions.IgnoreCase);
                                qrString = Regex.Replace(qrString, "ORDER_ID_TOKEN", orderId, RegexOptions.IgnoreCase);
                                DisPlayQR qrDisplay = new DisPlayQR();
                                qrDisplay.GenerateTransactionAsync(Busy21Cash.amountLast, orderId, orderId, orderId, orderId, false, qrString, vpa, payeeName, "TXT").Wait();
                                Busy21Cash.amountLastForSuccess = Busy21Cash.amountLast;
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch
                    {
                    }
                }
            }
            catch (ThreadAbortException)
            {
                try
                {
                    this.pictureBox2.Invoke(new Action(() => {
                        this.pictureBox2.Image = Properties.Resources.Red;
                    }));
                }
                catch
                {
                }
            }
            catch (Exception)
            {
                try
                {
                    this.pictureBox2.Invoke(new Action(() => {
                        this.pictureBox2.Image = Properties.Resources.Red;
                    }));
                }
                catch
                {
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void connectBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.GenerateImage != null && this.GenerateImage.IsAlive)
                {
                    this.GenerateImage.Abort();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch
            {
            }
            try
            {
                if (Global.f.serialThirdType != 1)
                {
                    try
                    {
                        this.comSerial.DataReceived -= new EventHandler<RJCP.IO.Ports.SerialDataReceivedEventArgs>(this.ComSerial_DataReceived);
                        this.comSerial.Dispose();
                    }
                    catch
                    {
                    }
                    this.comSerial = new RJCP.IO.Ports.SerialPortStream(this.comCmb.Text.ToString(), System.Convert.ToInt32(this.baudrateTxt.Text.ToString()), 8, RJCP.IO.Ports.Parity.None, RJCP.IO.Ports.StopBits.One);
                    try
                    {
                        this.comSerial.DataReceived -= new EventHandler<RJCP.IO.Ports.SerialDataReceivedEventArgs>(this.ComSerial_DataReceived);
                    }
                    catch
                    {
                    }
                    this.comSerial.DataReceived += new EventHandler<RJCP.IO.Ports.SerialDataReceivedEventArgs>(this.ComSerial_DataReceived);
                    this.comSerial.RtsEnable = false;
                    this.comSerial.DtrEnable = false;
                    this.comSerial.WriteBufferSize = 1000000;
                    this.comSerial.ReadBufferSize = 1000000;
                    this.comSerial.ReadTimeout = 50000;
                    this.comSerial.WriteTimeout = 50000;
                    this.comSerial.Open();
                }
                else
                {
                    try
                    {
                        this.comSerialCore.DataReceived -= new SerialDataReceivedEventHandler(this.ComSerialCore_DataReceived);
                        this.comSerialCore.Dispose();
                    }
                    catch
                    {
                    }
                    this.comSerialCore = new System.IO.Ports.SerialPort(this.comCmb.Text.ToString(), System.Convert.ToInt32(this.baudrateTxt.Text.ToString()), Parity.None, 8, StopBits.One);
                    try
                    {
                        this.comSerialCore.DataReceived -= new SerialDataReceivedEventHandler( this.ComSerialCore_DataReceived);
                    }
                    catch
                    {
                    }
                    this.comSerialCore.DataReceived += new SerialDataReceivedEventHandler( this.ComSerialCore_DataReceived);
                    this.comSerialCore.Open();
                }
                this.GenerateImage = new Thread(new ThreadStart(this.GenerateImageMethod));
                this.GenerateImage.Start();
                try
                {
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\string", "TXT");
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\auto", this.checkBox1.Checked.ToString());
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\port", this.comCmb.Text.ToString());
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\baudrate", this.baudrateTxt.Text.ToString());
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\roundup", this.checkBox2.Checked.ToString());
                }
                catch
                {
                }
                return;
            }
            catch (Exception exception1)
            {
                System.Windows.Forms.MessageBox.Show(exception1.Message);
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void button1_Click(object sender, EventArgs e)
        {
            this.aa = 0;
            Busy21Cash.RgOffline_Log = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Busy21_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (this.GenerateImage != null)
                {
                    this.GenerateImage.Abort();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
            }
            try
            {
                this.timer1.Stop();
            }
            catch
            {
            }
            try
            {
                if (this.comSerial != null)
                {
                    try
                    {
                        this.comSerial.DataReceived -= new EventHandler<RJCP.IO.Ports.SerialDataReceivedEventArgs>(this.ComSerial_DataReceived);
                    }
                    catch
                    {
                    }
                    try
                    {
                        if (this.comSerial.IsOpen)
                        {
                            this.comSerial.Close();
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.comSerial.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            try
            {
                if (this.comSerialCore != null)
                {
                    try
                    {
                        this.comSerialCore.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(this.ComSerialCore_DataReceived);
                    }
                    catch
                    {
                    }
                    try
                    {
                        if (this.comSerialCore.IsOpen)
                        {
                            this.comSerialCore.Close();
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.comSerialCore.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.GenerateImage != null)
                {
                    this.GenerateImage.Abort();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
            }
            try
            {
                this.GenerateImage = new Thread(new ThreadStart(this.GenerateImageMethod));
                this.GenerateImage.Start();
                return;
            }
            catch (Exception exception2)
            {
                System.Windows.Forms.MessageBox.Show(exception2.Message);
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.GenerateImage != null)
                {
                    if (this.GenerateImage.IsAlive)
                    {
                        this.pictureBox2.Invoke(new Action(() => {
                            this.pictureBox2.Image = Properties.Resources.Green;
                        }));
                    }
                    else
                    {
                        this.pictureBox2.Invoke(new Action(() => {
                            this.pictureBox2.Image = Properties.Resources.Red;
                        }));
                    }
                }
                else
                {
                    this.pictureBox2.Invoke(new Action(() => {
                        this.pictureBox2.Image = Properties.Resources.Red;
                    }));
                }
                return;
            }
            catch (Exception exception1)
            {
                System.Windows.Forms.MessageBox.Show(exception1.Message);
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.isLoad)
                {
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\string", "TXT");
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\auto", this.checkBox1.Checked.ToString());
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\port", this.comCmb.Text.ToString());
                    System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\baudrate", this.baudrateTxt.Text.ToString());
                }
                return;
            }
            catch
            {
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                this.roundup =  this.checkBox2.Checked;
                System.IO.File.WriteAllText(System.Windows.Forms.Application.StartupPath + @"\roundup", this.checkBox2.Checked.ToString());
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null )
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager manager = new ComponentResourceManager(typeof(Busy21Cash));
            this.groupBox2 = new GroupBox();
            this.textBox3 = new TextBox();
            this.label3 = new Label();
            this.textBox2 = new TextBox();
            this.textBox1 = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.groupBox1 = new GroupBox();
            this.textBox4 = new TextBox();
            this.label4 = new Label();
            this.textBox5 = new TextBox();
            this.textBox6 = new TextBox();
            this.label5 = new Label();
            this.label6 = new Label();
            this.textBox7 = new TextBox();
            this.button1 = new Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.groupBox3 = new GroupBox();
            this.checkBox1 = new CheckBox();
            this.label8 = new Label();
            this.button3 = new Button();
            this.button2 = new Button();
            this.pictureBox2 = new PictureBox();
            this.label7 = new Label();
            this.label15 = new Label();
            this.label16 = new Label();
            this.baudrateTxt = new TextBox();
            this.connectBtn = new Button();
            this.refreshPortBtn = new Button();
            this.comCmb = new ComboBox();
            this.pictureBox1 = new PictureBox();
            this.checkBox2 = new CheckBox();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((ISupportInitialize)this.pictureBox2).BeginInit();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            this.groupBox2.Controls.Add(this.textBox3);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.textBox2);
            this.groupBox2.Controls.Add(this.textBox1);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Enabled = false;
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.groupBox2.Location = new System.Drawing.Point(12, 300);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(0x335, 0x88);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Last reponse by device";
            this.textBox3.Location = new System.Drawing.Point(0x21b, 0x2e);
            this.textBox3.Multiline = true;
            this.textBox3.Name = "textBox3";
            this.textBox3.ScrollBars = ScrollBars.Both;
            this.textBox3.Size = new System.Drawing.Size(0x103, 0x48);
            this.textBox3.TabIndex = 13;
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label3.Location = new System.Drawing.Point(0x218, 30);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0x47, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Success msg";
            this.textBox2.Location = new System.Drawing.Point(0x112, 0x2e);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ScrollBars = ScrollBars.Both;
            this.textBox2.Size = new System.Drawing.Size(0x103, 0x48);
            this.textBox2.TabIndex = 12;
            this.textBox1.Location = new System.Drawing.Point(9, 0x2e);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(0x103, 0x48);
            this.textBox1.TabIndex = 11;
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label2.Location = new System.Drawing.Point(0x10f, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x42, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Amount Msg";
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label1.Location = new System.Drawing.Point(6, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0x4b, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Welcome msg";
            this.groupBox1.Controls.Add(this.textBox4);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.textBox5);
            this.groupBox1.Controls.Add(this.textBox6);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.groupBox1.Location = new System.Drawing.Point(12, 0x9d);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(0x335, 0x89);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Current response by device";
            this.textBox4.Location = new System.Drawing.Point(0x21b, 0x2e);
            this.textBox4.Multiline = true;
            this.textBox4.Name = "textBox4";
            this.textBox4.ScrollBars = ScrollBars.Both;
            this.textBox4.Size = new System.Drawing.Size(0x103, 0x48);
            this.textBox4.TabIndex = 10;
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label4.Location = new System.Drawing.Point(0x218, 30);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0x47, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Success msg";
            this.textBox5.Location = new System.Drawing.Point(0x112, 0x2e);
            this.textBox5.Multiline = true;
            this.textBox5.Name = "textBox5";
            this.textBox5.ScrollBars = ScrollBars.Both;
            this.textBox5.Size = new System.Drawing.Size(0x103, 0x48);
            this.textBox5.TabIndex = 9;
            this.textBox6.Location = new System.Drawing.Point(9, 0x2e);
            this.textBox6.Multiline = true;
            this.textBox6.Name = "textBox6";
            this.textBox6.ScrollBars = ScrollBars.Both;
            this.textBox6.Size = new System.Drawing.Size(0x103, 0x48);
            this.textBox6.TabIndex = 8;
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label5.Location = new System.Drawing.Point(0x10f, 30);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0x42, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Amount Msg";
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label6.Location = new System.Drawing.Point(6, 30);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(0x4b, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "Welcome msg";
            this.textBox7.Location = new System.Drawing.Point(12, 0x1db);
            this.textBox7.Multiline = true;
            this.textBox7.Name = "textBox7";
            this.textBox7.ScrollBars = ScrollBars.Both;
            this.textBox7.Size = new System.Drawing.Size(0x335, 0xdd);
            this.textBox7.TabIndex = 15;
            this.button1.Location = new System.Drawing.Point(12, 0x1be);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(0x4b, 0x17);
            this.button1.TabIndex = 14;
            this.button1.Text = "Clear log";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.timer1.Enabled = true;
            this.timer1.Interval = 0x7d0;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.groupBox3.Controls.Add(this.checkBox2);
            this.groupBox3.Controls.Add(this.checkBox1);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.button3);
            this.groupBox3.Controls.Add(this.button2);
            this.groupBox3.Controls.Add(this.pictureBox2);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Controls.Add(this.label16);
            this.groupBox3.Controls.Add(this.baudrateTxt);
            this.groupBox3.Controls.Add(this.connectBtn);
            this.groupBox3.Controls.Add(this.refreshPortBtn);
            this.groupBox3.Controls.Add(this.comCmb);
            this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.groupBox3.Location = new System.Drawing.Point(12, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(0x335, 0x89);
            this.groupBox3.TabIndex = 8;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Configuration";
            this.checkBox1.AutoSize = true;
            this.checkBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.checkBox1.Location = new System.Drawing.Point(0x1d4, 0x1b);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(0x49, 0x11);
            this.checkBox1.TabIndex = 3;
            this.checkBox1.Text = "Auto start";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(0x16b, 0x47);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(0x60, 0x12);
            this.label8.TabIndex = 0x1f;
            this.label8.Text = "01/12/2018 12:14";
            this.button3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.button3.Location = new System.Drawing.Point(0x119, 0x45);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(0x4b, 0x17);
            this.button3.TabIndex = 7;
            this.button3.Text = "Restart";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            this.button2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.button2.Location = new System.Drawing.Point(200, 0x45);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(0x4b, 0x17);
            this.button2.TabIndex = 6;
            this.button2.Text = "Status";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.pictureBox2.Image = Properties.Resources.Red;
            this.pictureBox2.Location = new System.Drawing.Point(0x95, 60);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(0x2c, 0x2a);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 0x1c;
            this.pictureBox2.TabStop = false;
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(19, 0x45);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(0x6f, 0x12);
            this.label7.TabIndex = 0x1b;
            this.label7.Text = "Comm Status : ";
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label15.Location = new System.Drawing.Point(0xd0, 0x1b);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(0x43, 13);
            this.label15.TabIndex = 0x1a;
            this.label15.Text = "Boad rate :";
            this.label16.AutoSize = true;
            this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label16.Location = new System.Drawing.Point(16, 0x1b);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(0x3b, 13);
            this.label16.TabIndex = 0x19;
            this.label16.Text = "COM Port :";
            this.baudrateTxt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.baudrateTxt.Location = new System.Drawing.Point(0x119, 0x18);
            this.baudrateTxt.Name = "baudrateTxt";
            this.baudrateTxt.Size = new System.Drawing.Size(100, 20);
            this.baudrateTxt.TabIndex = 1;
            this.baudrateTxt.Text = "9600";
            this.connectBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.connectBtn.Location = new System.Drawing.Point(0x223, 0x17);
            this.connectBtn.Name = "connectBtn";
            this.connectBtn.Size = new System.Drawing.Size(0x5e, 0x17);
            this.connectBtn.TabIndex = 4;
            this.connectBtn.Text = "Start";
            this.connectBtn.UseVisualStyleBackColor = true;
            this.connectBtn.Click += new EventHandler(this.connectBtn_Click);
            this.refreshPortBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.refreshPortBtn.Location = new System.Drawing.Point(0x183, 0x17);
            this.refreshPortBtn.Name = "refreshPortBtn";
            this.refreshPortBtn.Size = new System.Drawing.Size(0x4b, 0x17);
            this.refreshPortBtn.TabIndex = 2;
            this.refreshPortBtn.Text = "Refresh";
            this.refreshPortBtn.UseVisualStyleBackColor = true;
            this.refreshPortBtn.Click += new EventHandler(this.refreshPortBtn_Click);
            this.comCmb.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.comCmb.FormattingEnabled = true;
            this.comCmb.Location = new System.Drawing.Point(0x51, 0x17);
            this.comCmb.Name = "comCmb";
            this.comCmb.Size = new System.Drawing.Size(0x79, 0x15);
            this.comCmb.TabIndex = 0;
            this.pictureBox1.Location = new System.Drawing.Point(0x356, 0x15);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(0x127, 0x1b5);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0x8d;
            this.pictureBox1.TabStop = false;
            this.checkBox2.AutoSize = true;
            this.checkBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.checkBox2.Location = new System.Drawing.Point(0x290, 0x1a);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(0x4b, 0x11);
            this.checkBox2.TabIndex = 5;
            this.checkBox2.Text = "Round-up";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.CheckedChanged += new EventHandler(this.checkBox2_CheckedChanged);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(1230, 708);
            base.Controls.Add(this.groupBox3);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.textBox7);
            base.Controls.Add(this.groupBox1);
            base.Controls.Add(this.groupBox2);
            this.Icon = (System.Drawing.Icon)manager.GetObject("$this.Icon");
            base.Name = "Busy21Cash";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Busy21Cash Plugin V1.6.2";
            base.FormClosing += new FormClosingEventHandler(this.Busy21_FormClosing);
            base.Load += new EventHandler(this.Busy21_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((ISupportInitialize)this.pictureBox2).EndInit();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private GroupBox groupBox2;
        private TextBox textBox3;
        private Label label3;
        private TextBox textBox2;
        private TextBox textBox1;
        private Label label2;
        private Label label1;
        private GroupBox groupBox1;
        private TextBox textBox4;
        private Label label4;
        private TextBox textBox5;
        private TextBox textBox6;
        private Label label5;
        private Label label6;
        private TextBox textBox7;
        private Button button1;
        public System.Windows.Forms.Timer timer1;
        public PictureBox pictureBox1;
        private GroupBox groupBox3;
        internal Label label15;
        internal Label label16;
        private TextBox baudrateTxt;
        private Button connectBtn;
        private Button refreshPortBtn;
        private ComboBox comCmb;
        private PictureBox pictureBox2;
        private Label label7;
        private Button button3;
        private Button button2;
        private Label label8;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
    }
}
