using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using MiracleServiceNotification;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ServerConsole.Tests.SyncTestsFirst", "ServerConsole.Tests")]

namespace ServerConsole.Tests
{
    /// <summary>
    /// Reaches the stand-in database as the program does (msclient.xml beside the program) and
    /// empties the tables the jobs write, so that each test starts from its own rows.
    /// </summary>
    static class TestDb
    {
        // the settings tables keep the rows that src/schema.sql ships
        const string DataTables = "SELECT table_name FROM information_schema.tables WHERE table_schema = DATABASE() AND table_type = 'BASE TABLE' " +
            "AND table_name NOT IN ('tblOptions', 'tblPreferencesPaging', 'tblPreferencesEmail', 'tblMillennium')";

        static bool configured;

        // Mono's settings provider looks for the entry assembly's config, and a test host has no
        // entry assembly: the settings of src/App.config are handed to the program's Settings here.
        static void Configure()
        {
            if (configured) return;
            var settings = (ApplicationSettingsBase)typeof(db).Assembly.GetType("MiracleServiceNotification.Properties.Settings")
                .GetProperty("Default").GetValue(null);
            var section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/MiracleServiceNotification.Properties.Settings");
            foreach (SettingElement e in section.Settings)
                settings[e.Name] = Convert.ChangeType(e.Value.ValueXml.InnerText, settings.Properties[e.Name].PropertyType);
            configured = true;
        }

        public static void Reset()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Configure();
            db.getLogPathAndArchive();
            foreach (var t in Rows(DataTables)) Exec("TRUNCATE TABLE " + t[0]);
            Exec("UPDATE tblPreferencesEmail SET lngEmailApp = 3");
            db.getSMTPSettings();
            db.getMSUserID();
        }

        public static void Exec(string sql, params object[] values)
        {
            using (var conn = new OleDbConnection(db.ConnectionString))
            {
                conn.Open();
                var cmd = new OleDbCommand(sql, conn);
                foreach (object v in values) cmd.Parameters.AddWithValue("?", v);
                cmd.ExecuteNonQuery();
            }
        }

        public static List<object[]> Rows(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var conn = new OleDbConnection(db.ConnectionString))
            {
                conn.Open();
                var cmd = new OleDbCommand(sql, conn);
                foreach (object v in values) cmd.Parameters.AddWithValue("?", v);
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new List<object>();
                        for (int i = 0; ; i++)
                        {
                            try { row.Add(reader.GetValue(i)); } catch (IndexOutOfRangeException) { break; }
                        }
                        rows.Add(row.ToArray());
                    }
            }
            return rows;
        }

        public static object Scalar(string sql, params object[] values)
        {
            var rows = Rows(sql, values);
            return rows.Count == 0 ? null : rows[0][0];
        }

        /// <summary>An event definition; returns its lngEventID.</summary>
        public static int Definition(int type, int action = 1, int numberField = 0, int numberField2 = 0, bool applyAll = true,
            string recipient = "", string subject = "", string body = "", int attachmentLevel = 2)
        {
            Exec("INSERT INTO tblEventDefinitions (lngEventTypeID, lngActionID, intNumberField, intNumberField2, ysnApplyAll, ysnActive, " +
                 "sEmailRecipient, sEmailSubject, sEmailBody, ysnHTML, intAttachmentLevel) VALUES (?, ?, ?, ?, ?, 1, ?, ?, ?, 0, ?)",
                 type, action, numberField, numberField2, applyAll, recipient, subject, body, attachmentLevel);
            return Convert.ToInt32(Scalar("SELECT MAX(lngEventID) FROM tblEventDefinitions"));
        }

        /// <summary>The queued notifications as "event/area/transaction" strings.</summary>
        public static List<string> Queued()
        {
            var list = new List<string>();
            foreach (var r in Rows("SELECT lngEventID, intAreaID, sTransactionID FROM tblEventNotifications ORDER BY lngID"))
                list.Add(string.Format("{0}/{1}/{2}", r[0], r[1], r[2]));
            return list;
        }
    }

    /// <summary>
    /// Once the plain-text mail path calls HttpUtility.HtmlEncode in the test host's AppDomain,
    /// Mono's System.Web takes over the configuration system there and WCF finds no client
    /// endpoint (the program's own default domain is not affected): the tests that call the
    /// meter-reading service run first.
    /// </summary>
    public class SyncTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName.Contains("SyncTests") ? 0 : 1);
    }
}
