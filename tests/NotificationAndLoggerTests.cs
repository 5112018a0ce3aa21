/*
 * Checks two pieces of shared static state: a notification registry that stores and returns an
 * object under the type argument it was added with, and a logger that writes an entry to its file
 * only when the entry's level is at or above the file level. The logger test points the global
 * path and level at a temporary file, then restores both in a finally block so later tests see the
 * old settings.
 */
using System;
using System.IO;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Soa.Application.Notifications;
using Xunit;

namespace Obratia.Tests
{
    public interface ITestNotice { }

    public class TestNotice : ITestNotice { }

    public class NotificationAndLoggerTests
    {
        [Fact]
        public void NotificationIsFoundUnderItsRegisteredTypeAndNullIsRefused()
        {
            var notice = new TestNotice();
            NotificationManager.Instance.AddNotification<ITestNotice>(notice);
            // Lookup goes by the type argument, not the object's runtime type, so asking for
            // TestNotice finds nothing.
            Assert.Same(notice, NotificationManager.Instance.GetNotification<ITestNotice>());
            Assert.Null(NotificationManager.Instance.GetNotification<TestNotice>());
            Assert.Throws<ArgumentNullException>(() => NotificationManager.Instance.AddNotification<ITestNotice>(null));
        }

        [Fact]
        public void OnlyEntriesAtOrAboveTheFileLevelReachTheLogFile()
        {
            // Logger settings are static and shared by every test, so they are saved here and
            // restored at the end.
            var level = Logger.LogFileLevel;
            var path = Logger.LogFilePath;
            Logger.LogFilePath = Path.GetTempFileName();
            try
            {
                // With the level at warning, info falls below it and is dropped, while Warn and
                // CRITICAL pass.
                Logger.LogFileLevel = Logger.LogLevel.warning;
                Logger.Log(Logger.LogLevel.info, "quiet entry");
                Logger.Log(Logger.LogLevel.Warn, this, "loud entry");
                Logger.Log(Logger.LogLevel.CRITICAL, "fatal entry");
                string text = File.ReadAllText(Logger.LogFilePath);
                Assert.DoesNotContain("quiet entry", text);
                Assert.Contains("loud entry", text);
                Assert.Contains("fatal entry", text);
                // Enum.Parse is case-sensitive by default, so this needs a member spelled exactly
                // "off".
                Logger.LogFileLevel = (Logger.LogLevel)Enum.Parse(typeof(Logger.LogLevel), "off");
                Logger.Log(Logger.LogLevel.FATAL, "silenced entry");
                Assert.DoesNotContain("silenced entry", File.ReadAllText(Logger.LogFilePath));
                Logger.ClearLogfile();
                // FileInfo.Length throws on a missing file, so this also checks that clearing
                // leaves the file in place.
                Assert.Equal(0, new FileInfo(Logger.LogFilePath).Length);
            }
            finally
            {
                File.Delete(Logger.LogFilePath);
                Logger.LogFilePath = path;
                Logger.LogFileLevel = level;
            }
        }
    }
}
