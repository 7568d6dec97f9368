// Stand-in for SerialPortReader.exe, the console tool that ConsoleCall starts beside the program,
// written for this project: it writes a file's bytes to a serial port.
using System;
using System.IO;
using System.IO.Ports;

namespace SerialPortReader
{
    public static class Program
    {
        /// <summary>
        /// The one argument is port,baud,"path",type,second,chunk (ConsoleCall.start). The file's
        /// bytes go to the port at that baud rate, 8-N-1. Gives 0 when written, 1 otherwise.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                string[] parts = string.Join(" ", args).Split(',');
                string port = parts[0].Trim();
                int baud = Convert.ToInt32(parts[1].Trim());
                // The path is all between the baud rate and the last three fields, so a comma in
                // it stays.
                string path = string.Join(",", parts, 2, parts.Length - 5).Trim().Trim('"');
                byte[] data = File.ReadAllBytes(path);
                using (var serial = new SerialPort(port, baud, Parity.None, 8, StopBits.One))
                {
                    serial.WriteTimeout = 50000;
                    serial.Open();
                    serial.Write(data, 0, data.Length);
                }
                Console.WriteLine(data.Length + " bytes written to " + port);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
