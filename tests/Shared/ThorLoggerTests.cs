/*
 * Writes one log entry with an exception and checks that the log file gained a line holding both
 * the message and the exception text.
 */
using System;
using System.IO;
using Thorlabs.QEPAS.Shared.Common;
using Xunit;

namespace Thorlabs.QEPAS.Tests.Shared
{
    public class ThorLoggerTests
    {
        [Fact]
        public void Log_writes_a_line_with_message_and_exception_through_the_native_logger()
        {
            // The GUID makes the message unique, so an entry from an earlier run can't satisfy the
            // check.
            string message = "test message " + Guid.NewGuid();

            new ThorLogger().Log(message, new InvalidOperationException("boom"));

            string text;
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (var stream = new FileStream(ThorLogger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            Assert.Contains(text.Split('\n'), line => line.Contains(message) && line.Contains("boom"));
        }
    }
}
