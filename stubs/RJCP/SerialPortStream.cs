// Stand-in for RJCP.IO.Ports (SerialPortStream), written for this project: the members the
// program calls, handed on to System.IO.Ports.SerialPort. Mono's SerialPort raises no
// DataReceived event, so a reader thread raises it while the port is open.
using System;
using System.IO.Ports;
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
        private readonly SerialPort port;
        private Thread reader;

        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        public SerialPortStream(string port, int baud, int data, Parity parity, StopBits stopbits)
        {
            this.port = new SerialPort(port, baud, (System.IO.Ports.Parity)parity, data, stopbits == StopBits.One ? System.IO.Ports.StopBits.One : stopbits == StopBits.Two ? System.IO.Ports.StopBits.Two : System.IO.Ports.StopBits.OnePointFive);
        }

        public bool RtsEnable { get { return port.RtsEnable; } set { port.RtsEnable = value; } }
        public bool DtrEnable { get { return port.DtrEnable; } set { port.DtrEnable = value; } }
        public int ReadBufferSize { get { return port.ReadBufferSize; } set { port.ReadBufferSize = value; } }
        public int WriteBufferSize { get { return port.WriteBufferSize; } set { port.WriteBufferSize = value; } }
        public int ReadTimeout { get { return port.ReadTimeout; } set { port.ReadTimeout = value; } }
        public int WriteTimeout { get { return port.WriteTimeout; } set { port.WriteTimeout = value; } }
        public bool IsOpen { get { return port.IsOpen; } }

        public void Open()
        {
            port.Open();
            reader = new Thread(RaiseDataReceived) { IsBackground = true };
            reader.Start();
        }

        private void RaiseDataReceived()
        {
            while (port.IsOpen)
            {
                try
                {
                    if (port.BytesToRead > 0 && DataReceived != null)
                    {
                        DataReceived(this, new SerialDataReceivedEventArgs());
                    }
                }
                catch
                {
                }
                Thread.Sleep(20);
            }
        }

        public string ReadExisting() { return port.ReadExisting(); }
        public string ReadLine() { return port.ReadLine(); }
        public void Write(byte[] buffer, int offset, int count) { port.Write(buffer, offset, count); }
        public void Write(string text) { port.Write(text); }
        public void WriteLine(string text) { port.WriteLine(text); }
        public void WriteByte(byte value) { port.Write(new[] { value }, 0, 1); }
        public void Close() { port.Close(); }
        public void Dispose() { port.Dispose(); }
    }
}
