/*
 * Gathers identifiers of the local machine and shows them in three read-only text boxes when the
 * form loads. Each getter queries WMI or the network interfaces and swallows errors. Most getters
 * substitute a fixed string when nothing is found, so the boxes still fill in. The Load handler
 * shows a wait form and puts the C: volume serial in the first box and the firmware product key in
 * the second. The third box gets the MAC address, processor id, motherboard serial and system UUID
 * joined by fixed separators. The handler then closes the wait form and shows this form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;

using RJCP.IO.Ports;
using System.Data.SqlClient;

namespace QrDisplay
{
    public class GetSerial : Form
    {
        /// <summary>
        /// Created in the constructor before the controls, so it exists by the time the Load
        /// handler shows it.
        /// </summary>
        private WaitFormFunc waitForm;
        public GetSerial()
        {
            waitForm = new WaitFormFunc();
            InitializeComponent();
        }
        /// <summary>
        /// Reads only the first instance the WMI query returns for drive C:. A failed query or a
        /// blank value yields the fixed fallback string.
        /// </summary>
        public string GetHardDiskSerialNumber()
        {
            string result = "";
            try
            {
                ManagementObjectSearcher val = new ManagementObjectSearcher(
                     "select VolumeSerialNumber  from Win32_LogicalDisk Where DeviceID =\x22C:\x22");

                foreach (ManagementObject item in val.Get())
                {
                    result = item.GetPropertyValue("VolumeSerialNumber").ToString();
                    break;
                }
            }
            catch
            {
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                result = "51465031415051";
            }

            return result;
        }

        /// <summary>
        /// Unlike the other getters this has no fallback. It returns the first non-empty key; when
        /// none is found it returns an empty string, or null if the last instance had no key.
        /// </summary>
        public string GetWindowsProductKey()
        {
            string result = string.Empty;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT OA3xOriginalProductKey FROM SoftwareLicensingService"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        result = os.GetPropertyValue("OA3xOriginalProductKey")?.ToString();

                        if (!string.IsNullOrEmpty(result))
                            break;
                    }
                }
            }
            catch { }

            return result;
        }
        private string GetMacAddress()
        {
            string macAddresses = string.Empty;
            try
            {
                long maxSpeed = -1;
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string tempMac = nic.GetPhysicalAddress().ToString();
                    // Keeps the interface with the highest Speed whose address has at least 12 hex
                    // digits. maxSpeed starts at -1, so an interface reporting 0 still qualifies,
                    // and the strict comparison keeps the earlier interface on ties. Example: a
                    // 1,000,000,000 adapter wins over a 300,000,000 one.
                    if (nic.Speed > maxSpeed && !string.IsNullOrEmpty(tempMac) && tempMac.Length >= 12)
                    {
                        maxSpeed = nic.Speed;
                        macAddresses = tempMac;
                    }
                }
            }
            catch { }

            if (string.IsNullOrWhiteSpace(macAddresses))
            {
                macAddresses = "51465031415052";
            }

            return macAddresses;
        }
        public string GetProcessorId()
        {
            try
            {
                ManagementObjectSearcher val = new ManagementObjectSearcher(
                     "select UniqueId from Win32_Processor");
                // Returns inside the loop, so only the first processor is used. A null UniqueId
                // makes ToString throw, and the catch returns the fallback.
                foreach (ManagementObject item in val.Get())
                {
                    return item.GetPropertyValue("UniqueId").ToString();
                }

                return "51465031415053";
            }
            catch
            {
                return "51465031415053";
            }
        }

        public string GetMotherboardId()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                     "select SerialNumber from Win32_BaseBoard");
                foreach (ManagementObject os in searcher.Get())
                {
                    return os.GetPropertyValue("SerialNumber").ToString();
                }

                return "51465031415051";
            }
            catch
            {
                return "51465031415051";
            }
        }
        public string GetSystemUuid()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT UUID FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject os in searcher.Get())
                {
                    return os.GetPropertyValue("UUID").ToString();
                }
                return "51465033";
            }
            catch
            {
                return "51465033";
            }
        }
        /// <summary>
        /// Each step has its own try/catch, so one failing identifier leaves only its box empty
        /// while the rest still fill in.
        /// </summary>
        private void GetSerial_Load(object sender, EventArgs e)
        {
            try
            {
                waitForm.Show(this);
            }
            catch { }

            try
            {
                try
                {
                    textBox1.Text = GetHardDiskSerialNumber().ToString().Trim();
                }
                catch { }

                try
                {
                    textBox2.Text = GetWindowsProductKey().ToString().Trim();
                }
                catch { }

                try
                {
                    // The third box is one string: each identifier is preceded by its own fixed
                    // separator, in the order MAC, processor, motherboard, UUID.
                    textBox3.Text = "51465031415054" + GetMacAddress().ToString().Trim() + 
                        "51465031415055" + GetProcessorId() + 
                        "51465031415056" + GetMotherboardId() + 
                        "51465030" + GetSystemUuid();
                }
                catch { }


            }
            catch { }

            try
            {
                waitForm.Close();
            }
            catch { }

            try
            {
                // Blocks the UI thread for 500 ms before restoring the window state and showing
                // the form.
                System.Threading.Thread.Sleep(500);
                WindowState = FormWindowState.Normal;
                Show();
            }
            catch { }

        }

        private IContainer components;

        internal Label label6;

        internal Label label5;

        internal Label label4;

        private TextBox textBox3;

        private TextBox textBox2;

        private TextBox textBox1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places three right-aligned labels ending at x 220 beside three read-only 272-pixel text
        /// boxes starting at x 227, and hooks GetSerial_Load to the Load event.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GetSerial));
            label6 = new Label();
            label5 = new Label();
            label4 = new Label();
            textBox3 = new TextBox();
            textBox2 = new TextBox();
            textBox1 = new TextBox();
            SuspendLayout();
            label6.Font = new System.Drawing.Font("51465047", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label6.Location = new Point(100, 87);
            label6.Name = "51465048";
            label6.Size = new Size(120, 16);
            label6.TabIndex = 83;
            label6.Text = "51465049";
            label6.TextAlign = ContentAlignment.MiddleRight;
            label5.Font = new System.Drawing.Font("51465047", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label5.Location = new Point(74, 58);
            label5.Name = "51465050";
            label5.Size = new Size(146, 16);
            label5.TabIndex = 82;
            label5.Text = "51465051";
            label5.TextAlign = ContentAlignment.MiddleRight;
            label4.Font = new System.Drawing.Font("51465047", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label4.Location = new Point(44, 27);
            label4.Name = "51465052";
            label4.Size = new Size(176, 16);
            label4.TabIndex = 81;
            label4.Text = "51465053";
            label4.TextAlign = ContentAlignment.MiddleRight;
            textBox3.Location = new Point(227, 83);
            textBox3.Name = "51465054";
            textBox3.ReadOnly = true;
            textBox3.Size = new Size(272, 20);
            textBox3.TabIndex = 80;
            textBox2.Location = new Point(227, 57);
            textBox2.Name = "51465055";
            textBox2.ReadOnly = true;
            textBox2.Size = new Size(272, 20);
            textBox2.TabIndex = 79;
            textBox1.Location = new Point(227, 27);
            textBox1.Name = "51465056";
            textBox1.ReadOnly = true;
            textBox1.Size = new Size(272, 20);
            textBox1.TabIndex = 78;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(533, 139);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(textBox3);
            Controls.Add(textBox2);
            Controls.Add(textBox1);
            Icon = (Icon)resources.GetObject("51465057");
            Name = "51465058";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "51465058";
            Load += new EventHandler(GetSerial_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
