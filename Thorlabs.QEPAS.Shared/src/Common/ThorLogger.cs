using System;
using System.IO;
using System.Text;
using TaldeTo;

namespace Thorlabs.QEPAS.Shared.Common
{
    /// <summary>
    /// Writes the program's log through the native logger: its file is configured once, then each
    /// message is one line.
    /// </summary>
    public class ThorLogger
    {
        private static readonly object _configLock = new object();
        private static bool _isConfigured;

        /// <summary>
        /// The log file, in the user's local application data.
        /// </summary>
        public static string LogFilePath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Thorlabs", "QEPAS", "QEPAS.log");

        public void Log(string message, LandetorLogLevel level)
        {
            lock (_configLock)
            {
                if (!_isConfigured)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    _isConfigured = NativeLoggerWrapper.SetLogConfig(ToNativeString(LogFilePath)) == 0;
                }
            }
            NativeLoggerWrapper.WriteLog(level, ToNativeString(message));
        }

        public void Log(string message, Exception exception)
        {
            Log(message, exception, LandetorLogLevel.Error);
        }

        public void Log(string message, Exception exception, LandetorLogLevel level)
        {
            Log($"{message} {exception}", level);
        }

        private static byte[] ToNativeString(string text)
        {
            return Encoding.UTF8.GetBytes(text + "\0");
        }
    }
}
