// Stand-in for RJCP.IO.Ports (SerialPortStream), written for this project with the members the
// program calls. Like RJCP on Linux it works on the tty itself rather than through
// System.IO.Ports: stty sets the line (speed, 8 data bits, raw), a FileStream reads and writes
// it, and a reader thread raises DataReceived when bytes arrive. Reads do not wait (stty min 0
// time 0; the reader looks again every 10 ms), so once Close lets the port go, the reader ends
// without taking bytes meant for the port opened next.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace RJCP.IO.Ports
{
    public enum Parity { None, Odd, Even, Mark, Space }

    public enum StopBits { One, One5, Two }

    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public class SerialPortStream : IDisposable
    {
        private readonly string port;
        private readonly int baud;
        private readonly int dataBits;
        private readonly Parity parity;
        private readonly StopBits stopBits;
        private readonly List<byte> received = new List<byte>();
        private FileStream stream;

        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        public SerialPortStream(string port, int baud, int data, Parity parity, StopBits stopbits)
        {
            this.port = port;
            this.baud = baud;
            dataBits = data;
            this.parity = parity;
            stopBits = stopbits;
        }

        /// <summary>
        /// Here RtsEnable and DtrEnable only store a value and Open never sets the RTS or DTR line,
        /// unlike RJCP, which drives those lines when the port is open.
        /// </summary>
        public bool RtsEnable { get; set; }
        public bool DtrEnable { get; set; }
        /// <summary>
        /// ReadBufferSize and WriteBufferSize are kept but unused in this stub; reads go through a
        /// fixed 4096-byte array and a list that can grow without limit.
        /// </summary>
        public int ReadBufferSize { get; set; }
        public int WriteBufferSize { get; set; }
        public int ReadTimeout { get; set; } = -1;
        public int WriteTimeout { get; set; } = -1;
        public bool IsOpen { get { return stream != null; } }

        public void Open()
        {
            string line = baud + " cs" + dataBits + " raw -echo min 0 time 0 " + (parity == Parity.None ? "-parenb" : parity == Parity.Odd ? "parenb parodd" : "parenb -parodd") + (stopBits == StopBits.One ? " -cstopb" : " cstopb");
            using (var stty = Process.Start(new ProcessStartInfo("stty", "-F " + port + " " + line) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = stty.StandardError.ReadToEnd();
                stty.WaitForExit();
                if (stty.ExitCode != 0)
                {
                    throw new IOException(port + ": " + error.Trim());
                }
            }
            stream = new FileStream(port, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            FileStream opened = stream;
            new Thread(() => Receive(opened)) { IsBackground = true }.Start();
        }

        private void Receive(FileStream from)
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                while (stream == from)
                {
                    if ((count = from.Read(buffer, 0, buffer.Length)) == 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    lock (received)
                    {
                        for (int i = 0; i < count; i++) received.Add(buffer[i]);
                        Monitor.PulseAll(received);
                    }
                    DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
                }
            }
            catch
            {
            }
        }

        public string ReadExisting()
        {
            lock (received)
            {
                string text = Encoding.ASCII.GetString(received.ToArray());
                received.Clear();
                return text;
            }
        }

        public string ReadLine()
        {
            lock (received)
            {
                var clock = Stopwatch.StartNew();
                int end;
                while ((end = received.IndexOf((byte)'\n')) < 0)
                {
                    int left = ReadTimeout < 0 ? Timeout.Infinite : ReadTimeout - (int)clock.ElapsedMilliseconds;
                    if (left != Timeout.Infinite && left <= 0 || !Monitor.Wait(received, left))
                    {
                        throw new TimeoutException();
                    }
                }
                string text = Encoding.ASCII.GetString(received.GetRange(0, end).ToArray());
                received.RemoveRange(0, end + 1);
                return text;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
            stream.Flush();
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Write(bytes, 0, bytes.Length);
        }

        public void WriteLine(string text)
        {
            Write(text + "\n");
        }

        public void WriteByte(byte value)
        {
            Write(new[] { value }, 0, 1);
        }

        public void Close()
        {
            stream?.Dispose();
            stream = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
