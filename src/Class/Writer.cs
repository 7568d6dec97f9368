using System;
using System.IO;
using System.Windows.Forms;

namespace QrDisplay.Class
{
    /// <summary>
    /// The program's logs beside the exe: Log for errors (log.txt), Write for the answers of
    /// the displays and APIs (write.txt).
    /// </summary>
    public static class Writer
    {
        private static readonly object fileLock = new object();

        public static void Log(string text)
        {
            Append(Application.StartupPath + "\\log.txt", text);
        }

        public static void Write(string text)
        {
            Append(Application.StartupPath + "\\write.txt", text);
        }

        private static void Append(string path, string text)
        {
            lock (fileLock)
            {
                File.AppendAllText(path, text + Environment.NewLine);
            }
        }
    }

    /// <summary>Appends text to a log file, creating its folder when missing.</summary>
    public class LogService
    {
        public void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, text);
        }
    }

    public static class TaskExtensions
    {
        /// <summary>Waits for the task at most the given time, then gives up with a TimeoutException.</summary>
        public static async System.Threading.Tasks.Task CancelAfter(this System.Threading.Tasks.Task task, int milliseconds)
        {
            if (await System.Threading.Tasks.Task.WhenAny(task, System.Threading.Tasks.Task.Delay(milliseconds)) != task)
            {
                throw new TimeoutException();
            }
            await task;
        }
    }
}
