/*
 * Appends timestamped lines to one .log file per LogFileName, in a Log folder under the install
 * path. ExceptionTrace gives an exception's full text for such messages. systemCommon reads the
 * last shutdown time that Windows stores in the registry.
 */
using System;
using System.IO;
using Calleria.Tools.Common;

namespace CalleriaSoft.Common
{
    public class Log
    {
        public enum LogFileName { ServerIISBGTimer, LicenseData, OnlineOrderDashboard }

        /// <summary>
        /// Static, so writes from every Log instance in the process are serialized.
        /// </summary>
        private static readonly object logLock = new object();

        public void WriteErrorLog(LogFileName logFileName, string message)
        {
            write(logFileName, "Error", message);
        }

        public void WriteInformationLog(LogFileName logFileName, string message)
        {
            write(logFileName, "Information", message);
        }

        private void write(LogFileName logFileName, string logType, string message)
        {
            string logPath = Path.Combine(new common().getInstallPath(), "Log");
            lock (logLock)
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(logPath);
                // The file name is the enum member's name, e.g. Log\LicenseData.log; each line
                // reads "yyyy-MM-dd HH:mm:ss [Error] message" in local time.
                File.AppendAllText(Path.Combine(logPath, logFileName + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + logType + "] " + message + Environment.NewLine);
            }
        }
    }

    public static class ExceptionTrace
    {
        public static string Trace(Exception ex)
        {
            // ToString includes the type, message, inner exceptions and stack trace.
            return ex.ToString();
        }
    }

    public class systemCommon
    {
        public DateTime GetLastSystemShutdown()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Windows"))
            {
                // ShutdownTime is read as an 8-byte FILETIME; FromFileTime converts it to local
                // time.
                return DateTime.FromFileTime(BitConverter.ToInt64((byte[])key.GetValue("ShutdownTime"), 0));
            }
        }
    }
}
