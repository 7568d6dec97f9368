/*
 * Sends bytes and text to one of two serial port objects, and reads lines or buffered text back
 * from it. Each call picks the port from Global.f.serialType: value 1 uses
 * Class.MySerialCore.comSerial, and any other value uses MySerial.comSerial. The write methods all
 * lock _lock and both readers lock readlock, so a read can run while a write is in progress. Every
 * method swallows exceptions: writers still stamp lastSend and clear ll afterwards, and readers
 * return an empty string on failure.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace QrDisplay
{
    // Serial port access
    public class SendByte
    {
        /// <summary>
        /// Time of the latest write attempt, set after the try block, so failed and swallowed
        /// writes update it too.
        /// </summary>
        static public DateTime lastSend = new DateTime();
        /// <summary>
        /// Held by all four write methods, so bytes from two writes are never interleaved.
        /// </summary>
        static public readonly object _lock = new object();
        /// <summary>
        /// Lock for read and readAll only, so reads never wait on _lock.
        /// </summary>
        static public object readlock = new object();
        /// <summary>
        /// True while a read or write is under way and reset on leaving. Reads and writes hold
        /// different locks, so one may clear it while the other is still running.
        /// </summary>
        static public bool ll = false;
        /// <summary>
        /// Write serial port
        /// </summary>
        /// <param name="byteArrya">Serial port contents</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public void Write(byte[] byteArrya)
        {
            try
            {
                lock (_lock)
                {
                    ll = true;
                    // A non-1 port type is written one byte at a time; the type-1 port gets the
                    // whole array in a single call.
                    if (Global.f.serialType != 1)
                    {
                        for (int i = 0; i < byteArrya.Length; i++)
                        {
                            MySerial.comSerial.WriteByte(byteArrya[i]);
                        }
                    }
                    else
                    {
                        Class.MySerialCore.comSerial.Write(byteArrya, 0, byteArrya.Length);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
            }
            // Runs whether the write succeeded or threw.
            lastSend = DateTime.Now;
            ll = false;
        }

        /// <summary>
        /// Splits the array into Global.f.chunkSize pieces, with an optional pause after each one,
        /// the last included. For example, 10 bytes with chunkSize 4 sends 4 bytes at offset 0, 4
        /// at offset 4 and 2 at offset 8; offset then becomes 12 and the loop ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public void WriteWithChunk(byte[] byteArrya)
        {
            try
            {
                lock (_lock)
                {
                    ll = true;
                    if (Global.f.serialType != 1)
                    {
                        int offset = 0;
                        while (offset < byteArrya.Length)
                        {
                            // Math.Min trims the final chunk so the count never runs past the end
                            // of the array.
                            int byteCount = Math.Min(Global.f.chunkSize, byteArrya.Length - offset);
                            MySerial.comSerial.Write(byteArrya, offset, byteCount);
                            // A delay of zero or less sends the chunks back to back.
                            if (Global.f.delayinmillisecond > 0)
                            {
                                Thread.Sleep(Global.f.delayinmillisecond);
                            }
                            offset += Global.f.chunkSize;
                        }
                    }
                    else
                    {
                        int offset = 0;
                        while (offset < byteArrya.Length)
                        {
                            int byteCount = Math.Min(Global.f.chunkSize, byteArrya.Length - offset);
                            Class.MySerialCore.comSerial.Write(byteArrya, offset, byteCount);
                            if (Global.f.delayinmillisecond > 0)
                            {
                                Thread.Sleep(Global.f.delayinmillisecond);
                            }
                            offset += Global.f.chunkSize;
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
            }
            lastSend = DateTime.Now;
            ll = false;
        }

        /// <summary>
        /// Sends the text through WriteLine, which appends the port's newline; WriteWithoutNewLine
        /// sends the text as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public void Write(string value)
        {
            try
            {
                lock (_lock)
                {
                    ll = true;
                    if (Global.f.serialType != 1)
                    {
                        MySerial.comSerial.WriteLine(value);
                    }
                    else
                    {
                        Class.MySerialCore.comSerial.WriteLine(value);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
            }
            lastSend = DateTime.Now;
            ll = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static public void WriteWithoutNewLine(string value)
        {
            try
            {
                lock (_lock)
                {
                    ll = true;
                    if (Global.f.serialType != 1)
                    {
                        MySerial.comSerial.Write(value);
                    }
                    else
                    {
                        Class.MySerialCore.comSerial.Write(value);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
            }
            lastSend = DateTime.Now;
            ll = false;
        }

        /// <summary>
        /// Reads one line while holding readlock. Any exception, including a disposed port or a
        /// thread abort, returns "" instead, so callers cannot tell an error from an empty line.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public string read()
        {
            try
            {
                lock (readlock)
                {
                    ll = true;
                    string rtn = "";
                    if (Global.f.serialType != 1)
                    {
                        rtn = MySerial.comSerial.ReadLine();
                    }
                    else
                    {
                        rtn = Class.MySerialCore.comSerial.ReadLine();
                    }
                    ll = false;
                    return rtn;
                }
            }
            catch (ObjectDisposedException) { ll = false; return ""; }
            catch (ThreadAbortException) { ll = false; return ""; }
            catch { ll = false; return ""; }
        }

        /// <summary>
        /// Returns whatever ReadExisting gives without waiting for a line ending; errors return ""
        /// as in read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public string readAll()
        {
            try
            {
                lock (readlock)
                {
                    ll = true;
                    string rtn = "";
                    if (Global.f.serialType != 1)
                    {
                        rtn = MySerial.comSerial.ReadExisting();
                    }
                    else
                    {
                        rtn = Class.MySerialCore.comSerial.ReadExisting();
                    }
                    ll = false;
                    return rtn;
                }
            }
            catch (ObjectDisposedException) { ll = false; return ""; }
            catch (ThreadAbortException) { ll = false; return ""; }
            catch { ll = false; return ""; }
        }
    }
}
