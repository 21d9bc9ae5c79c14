using System;
using System.IO;
using MiracleServiceNotification;
using Xunit;

namespace ServerConsole.Tests
{
    public class LogTests
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "serverconsole-logs-" + Guid.NewGuid().ToString("N"));

        public LogTests() { Directory.CreateDirectory(folder); }

        [Fact]
        public void WriteError_StartsANewLogPastOneMiB()
        {
            string old = Path.Combine(folder, "MSNotification_2000-01-01_00_00_00.txt");
            File.WriteAllText(old, new string('x', 1048577));
            db.LogPath = old;

            db.WriteError("after rollover");

            Assert.NotEqual(old, db.LogPath);
            Assert.Equal(folder, Path.GetDirectoryName(db.LogPath));
            Assert.Equal(1048577, new FileInfo(old).Length);
            Assert.Contains("after rollover", File.ReadAllText(db.LogPath));
        }

        [Fact]
        public void WriteArchive_CopiesAsideAndEmptiesTheArchivePastOneMiB()
        {
            db.LogPath = Path.Combine(folder, "MSNotification_test.txt");
            db.ArchivePath = Path.Combine(folder, "NotificationArchive.txt");
            File.WriteAllText(db.ArchivePath, new string('x', 1048577));

            db.WriteArchive("first after rollover");

            string[] copies = Directory.GetFiles(folder, "NotificationArchive_*.txt");
            Assert.Single(copies);
            Assert.Equal(1048577, new FileInfo(copies[0]).Length);
            string archive = File.ReadAllText(db.ArchivePath);
            Assert.Contains("first after rollover", archive);
            Assert.True(archive.Length < 1000);
        }
    }
}
