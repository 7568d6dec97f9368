/*
 * Reads one line at a time from a shared port object, choosing between two holders by a global
 * setting, and turns every failure into an empty string. Two static lock objects, created before
 * first use, make concurrent read calls wait for one another, and send calls likewise.
 */
using QrDisplay.Class;
using System;
using System.Runtime.CompilerServices;

namespace QrDisplay.Class
{
    public class SendReadSerial
    {
        /// <summary>
        /// Static, so every read caller in the process waits on this one object.
        /// </summary>
        public static object readlock;
        public static object writelock;
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SendReadSerial()
        {
            SendReadSerial.readlock = new object();
            SendReadSerial.writelock = new object();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string read()
        {        
            try
            {
                lock (SendReadSerial.readlock)
                {
                    string result = "";                   

                    // A value of 1 selects MySerialCore.comSerial; any other value, including 0,
                    // selects MySerial.comSerial.
                    if(Global.f.serialType != 1)
                    {
                        result = MySerial.comSerial.ReadLine();
                    }
                    else
                    {
                        result = MySerialCore.comSerial.ReadLine();
                    }

                    return result;
                }
            }
            catch(ObjectDisposedException ex)
            {
                // Because failures return an empty string, callers cannot tell a disposed port
                // from an empty line.
                return "";
            }
            catch(System.Threading.ThreadAbortException ex2)
            {
                return "";
            }
            catch
            {
                // Any other exception, such as a timeout, also yields an empty string; the lock is
                // released on the way out.
                return "";
            }                       
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void send(byte[] s)
        {          
                try
                {

                    lock (SendReadSerial.writelock)
                    {
                       

                    }

                }
                catch (ObjectDisposedException ex)
                {

                }
                catch (System.Threading.ThreadAbortException ex2)
                {

                }
                catch
                {

                }
        }
    }
}
