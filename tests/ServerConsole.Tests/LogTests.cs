/*
 * xUnit tests of the size rollover in the log and archive writers, and of the row written for a
 * sent email. Each test resets the database, points tblOptions.strLogFilePath at a new folder and
 * reloads db's paths. Dispose restores 'logs', reloads the paths and deletes the folder, so db's
 * static paths do not keep pointing at a deleted folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MiracleServiceNotification;
using Xunit;

namespace ServerConsole.Tests
{
    /// <summary>
    /// The log and archive paths come from db.getLogPathAndArchive, with tblOptions naming a
    /// folder of the test's own beside the program, as the program sets them at start.
    /// </summary>
    public class LogTests : IDisposable
    {
        readonly string folder = "logs-" + Guid.NewGuid().ToString("N");

        public LogTests()
        {
            TestDb.Reset();
            TestDb.Exec("UPDATE tblOptions SET strLogFilePath = ?", folder);
            db.getLogPathAndArchive();
        }

        public void Dispose()
        {
            TestDb.Exec("UPDATE tblOptions SET strLogFilePath = 'logs'");
            db.getLogPathAndArchive();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WriteError_StartsANewLogPastOneMiB()
        {
            string old = db.LogPath;
            // 1048577 bytes is one byte over 1 MiB (1048576), so the log is just past the size the
            // test name refers to.
            File.WriteAllText(old, new string('x', 1048577));
            // the new log's name carries the second of the rollover
            Thread.Sleep(1100);

            db.WriteError("after rollover");

            Assert.NotEqual(old, db.LogPath);
            Assert.Equal(folder, Path.GetDirectoryName(db.LogPath));
            // The old log keeps its full size at its old path, so rollover starts a new file
            // rather than truncating or moving the old one.
            Assert.Equal(1048577, new FileInfo(old).Length);
            Assert.Contains("after rollover", File.ReadAllText(db.LogPath));
        }

        [Fact]
        public void WriteArchives_CopyAsideAndEmptyTheArchivePastOneMiB()
        {
            var archives = new (string Name, Action<string> Write)[]
            {
                ("NotificationArchive", db.WriteArchive),
                ("EmailManagerArchive", db.WriteArchiveEmailManager),
                ("MeterCenterArchive", db.WriteArchiveMeterCenter),
            };
            foreach (var a in archives)
            {
                string live = Path.Combine(folder, a.Name + ".txt");
                File.WriteAllText(live, new string('x', 1048577));

                a.Write("first after rollover");

                // Each archive uses its own name prefix, so in the shared folder one archive's
                // copies never match another archive's pattern. That is why exactly one copy is
                // expected per pass.
                string[] copies = Directory.GetFiles(folder, a.Name + "_*.txt");
                Assert.Single(copies);
                Assert.Equal(1048577, new FileInfo(copies[0]).Length);
                string archive = File.ReadAllText(live);
                Assert.Contains("first after rollover", archive);
                Assert.True(archive.Length < 1000);
            }
        }

        [Fact]
        public void AddSentEmailActivity_LogsTheEmailWithStatus1()
        {
            db.AddSentEmailActivity(4, "T-1007", "admin", "tom@dealer.example", null);

            var row = TestDb.Rows("SELECT AreaId, LinkId, intEmailStatus, intSource, sUser, sTo, sSubject, dtmEmailStatus FROM tblLogEmailActivity").Single();
            // Take(7) leaves out the timestamp, which varies and is checked by age on the next
            // line. The null passed as the last argument is expected back as an empty subject.
            Assert.Equal(new object[] { 4, "T-1007", 1, 1, "admin", "tom@dealer.example", "" }, row.Take(7).ToArray());
            Assert.True(DateTime.Now - (DateTime)row[7] < TimeSpan.FromMinutes(1));
        }
    }
}
