/*
 * Holds one shared serial port and its settings as static state for the whole program. GetSettings
 * must run first. It closes and disposes both this port and the one in Class.MySerialCore, then
 * creates a new 8-data-bit, no-parity port with large buffers and hooks the data handler, but does
 * not open it. The write methods send text through that port, and received data is appended to
 * Global.f.readserialdata.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Net.NetworkInformation;

using RJCP.IO.Ports;
using System.Data.SqlClient;
using System.Drawing.Imaging;

namespace QrDisplay
{
    public static class MySerial
    {
        public static RJCP.IO.Ports.SerialPortStream comSerial;

        /// <summary>
        /// Needs comSerial created by GetSettings; any exception from the port reaches the caller.
        /// </summary>
        public static void write(string text)
        {
            comSerial.Write(text);
        }

        /// <summary>Writes the text as one line; gives back what was written, or "" when it failed.</summary>
        public static async System.Threading.Tasks.Task<string> WriteData1(string text, bool showmsg)
        {
            try
            {
                // Runs the blocking write on a thread-pool thread, so a write that can wait up to
                // the 50,000 ms timeout does not freeze the UI.
                await System.Threading.Tasks.Task.Run(() => comSerial.WriteLine(text));
                return text;
            }
            catch (Exception e)
            {
                if (showmsg)
                {
                    MessageBox.Show(e.Message);
                }
                return "";
            }
        }

        public static string portName = "";
        public static int baudRate;
        public static int parity;
        public static int databits;
        public static int stopBits;
        public static string mid = "";
        public static int debugMode;

        public static string path = "";
        public static string AppCap = "";


        public static void GetSettings(string portName, int baudRate, bool showmsg)
        {
            try
            {
                // Each release step has its own try/catch, so a failure closing one port still
                // lets the others be closed and disposed.
                if (Class.MySerialCore.comSerial != null && Class.MySerialCore.comSerial.IsOpen == true)
                {
                    Class.MySerialCore.comSerial.Close();
                }
            }
            catch { }

            try
            {
                if (Class.MySerialCore.comSerial != null)
                {
                    Class.MySerialCore.comSerial.Dispose();
                }
            }
            catch { }

            try
            {

                if (comSerial != null && comSerial.IsOpen == true)
                {
                    comSerial.Close();
                }
            }
            catch { }

            try
            {

                if (comSerial != null)
                {
                    comSerial.Dispose();
                }
            }
            catch { }

            try
            {
                comSerial.DataReceived -= new EventHandler<SerialDataReceivedEventArgs>(ComSerial_DataReceived);
            }
            catch { }

            try
            {
                // Resets the shared settings before creating the port; only portName and baudRate
                // come from the caller.
                mid = "";

                MySerial.portName = portName;
                MySerial.baudRate = baudRate;


                parity = 0; //None
                databits = 8;
                stopBits = 0;

                debugMode = 2;



                path = "";
                AppCap = "51466976";
                comSerial = new SerialPortStream(MySerial.portName, MySerial.baudRate, databits, (Parity)parity, (StopBits)stopBits);
                comSerial.RtsEnable = false;
                comSerial.DtrEnable = false;
                // Buffers of 1,000,000 bytes each; ReadTimeout is 5,000 ms and WriteTimeout 50,000
                // ms.
                comSerial.WriteBufferSize = 1000000;
                comSerial.ReadBufferSize = 1000000;
                comSerial.ReadTimeout = 5000;
                comSerial.WriteTimeout = 50000;
                // Hooked on the new instance; the removal above targets the old one.
                comSerial.DataReceived += new EventHandler<SerialDataReceivedEventArgs>(ComSerial_DataReceived);
            }
            catch (Exception e)
            {
                if (showmsg)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Runs on the port's event thread. Only when Global.f.displayType, trimmed and
        /// lower-cased, equals "leware" does it read everything buffered and append it to
        /// Global.f.readserialdata. Otherwise incoming bytes stay in the port's buffer. Errors are
        /// swallowed.
        /// </summary>
        private static void ComSerial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try { if (Global.f.displayType.Trim().ToLower() == "leware".ToLower() || Global.f.displayType.Trim().ToLower() == "leware".ToLower())
                {
                    RJCP.IO.Ports.SerialPortStream sp = (RJCP.IO.Ports.SerialPortStream)sender;
                    Global.f.readserialdata += sp.ReadExisting();
                }
            } catch { }
        }
    }
}
