/*
 * Tests the sync jobs that read from the stub meter service and the web API: meter readings, the
 * initial equipment upload, replies to notes by email, email delivery status and SMS opt-in. The
 * meter service's state is one JSON file keyed by MSUserID. Tests seed it through StandIns.Meter
 * with a Readings, TaskEmails or Equipment list, then read back acknowledgements and status codes
 * after the db call. The last two tests post to the HTTP stub first, then wait for database rows,
 * because those updates land asynchronously.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MiracleServiceNotification;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ServerConsole.Tests
{
    public class SyncTests
    {
        public SyncTests()
        {
            TestDb.Reset();
            StandIns.Clear();
        }

        /// <summary>
        /// The meter data file is keyed by this user id as text.
        /// </summary>
        static string User => db.MSUserID.ToString();

        /// <summary>
        /// Builds one unacknowledged reading entry with status 0.
        /// </summary>
        static JObject Reading(string serial, string meter, int value, DateTime date) => new JObject
        {
            ["Data"] = new JObject { ["StrSerialNumber"] = serial, ["StrMeterName"] = meter, ["LngMeterReading"] = value,
                                     ["DtmReadingDate"] = date.ToString("s"), ["LngStatus"] = 0 },
            ["Acknowledged"] = false
        };

        static void Readings(params JObject[] readings) =>
            StandIns.Meter(new JObject { [User] = new JObject { ["Readings"] = new JArray(readings) } });

        /// <summary>
        /// Inserts the equipment only when that id is absent, so several meters can share one unit.
        /// It then adds the meter and, when given, its last stored reading.
        /// </summary>
        static void Meter(int seid, int semid, string meter, int? lastValue, DateTime? lastDate)
        {
            TestDb.Exec("INSERT INTO tblServiceEquipment (lngSEID, strSerialNumber, ysnActive) SELECT ?, ?, 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblServiceEquipment WHERE lngSEID = ?)", seid, "SN-" + seid, seid);
            TestDb.Exec("INSERT INTO tblServiceEquipmentMeter (lngSEMID, lngSEID, strMeterName) VALUES (?, ?, ?)", semid, seid, meter);
            if (lastValue.HasValue) TestDb.Exec("INSERT INTO tblServiceEquipmentMeterReading VALUES (?, ?, ?, 6)", semid, lastValue, lastDate);
        }

        /// <summary>
        /// Polls for up to 10 seconds. It returns quietly on timeout, leaving the assertion after
        /// it to report the failure.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000) Thread.Sleep(100);
        }

        [Fact]
        public void CheckNewMeterReadingWebService_StoresAValidReadingAndAcknowledgesIt()
        {
            // The stored reading is 1000 and 40 days old, so 1500 today is both higher and past
            // the reading period.
            Meter(70, 700, "Total", 1000, DateTime.Today.AddDays(-40));
            Readings(Reading("SN-70", "Total", 1500, DateTime.Today));

            db.CheckNewMeterReadingWebService();

            Assert.Equal(1500, Convert.ToInt32(TestDb.Scalar("SELECT lngMeterReading FROM tblServiceEquipmentMeterReading WHERE lngSEMID = 700 AND dtmReadingDate = ?", DateTime.Today)));
            var user = StandIns.Meter()[User];
            Assert.True((bool)user["Readings"][0]["Acknowledged"]);
            // Status 3 marks a stored reading, and Usage counts one.
            Assert.Equal(3, (int)user["Readings"][0]["Data"]["LngStatus"]);
            Assert.Equal(1, (int)user["Usage"]);
        }

        [Fact]
        public void CheckNewMeterReadingWebService_GivesEachOutcomeItsStatus()
        {
            Meter(70, 700, "Total", 1000, DateTime.Today.AddDays(-40));
            Meter(71, 710, "Total", 100, DateTime.Today.AddDays(-10));
            Meter(72, 720, "Total", 100, DateTime.Today.AddDays(-10));
            Meter(73, 730, "Total", null, null);
            Meter(74, 740, "Total", 100, DateTime.Today.AddDays(-40));
            // Contracts 1 and 2 meter-bill equipment 72 and 74 with a 5-day call buffer. Equipment
            // 72 was billed 2 days ago and 74 was billed 20 days ago.
            TestDb.Exec("INSERT INTO tblServiceEquipmentContract (lngSECID, lngSEID, ysnActive, ysnCancelled) VALUES (1, 72, 1, 0), (2, 74, 1, 0)");
            TestDb.Exec("INSERT INTO tblServiceEquipmentContractMeterBilling (lngSECID, dtmBillDate) VALUES (1, ?), (2, ?)", DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-20));
            TestDb.Exec("INSERT INTO tblServiceEquipmentContractMeter (lngSECID, intNumDaysCallBuffer) VALUES (1, 5), (2, 5)");
            Readings(
                Reading("NOPE", "Total", 1, DateTime.Today),        // serial not found
                Reading("SN-70", "Color", 1, DateTime.Today),       // meter not found
                Reading("SN-70", "Total", 900, DateTime.Today),     // lower than the stored reading
                Reading("SN-71", "Total", 150, DateTime.Today),     // inside the 30-day reading period
                Reading("SN-72", "Total", 150, DateTime.Today),     // inside the contract's call buffer
                Reading("SN-73", "Total", 5, DateTime.Today),       // first reading of the meter
                Reading("SN-74", "Total", 150, DateTime.Today));    // outside the contract's call buffer

            db.CheckNewMeterReadingWebService();

            var statuses = StandIns.Meter()[User]["Readings"].Select(r => (int)r["Data"]["LngStatus"]).ToArray();
            // SN-72 was read 10 days ago, like SN-71, but is still stored because its billing 2
            // days ago lies inside the 5-day buffer. SN-74 gets 9 despite 40 days since its last
            // reading, because its billing 20 days ago lies outside the buffer. Only SN-72 and
            // SN-73 are saved.
            Assert.Equal(new[] { 4, 5, 6, 10, 3, 3, 9 }, statuses);
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM tblServiceEquipmentMeterReading WHERE dtmReadingDate = ?", DateTime.Today)));
        }

        [Fact]
        public void RunInitialCheckWebService_UploadsTheActiveEquipmentTheServiceLacks()
        {
            TestDb.Exec("INSERT INTO tblServiceEquipment (strSerialNumber, ysnActive) VALUES ('SN-1', 1), ('SN-2', 1), ('SN-3', 0)");

            // The first run uploads the two active units. The second adds only SN-4, and the list
            // holds no duplicates.
            db.RunInitialCheckWebService();   // the service holds none yet
            TestDb.Exec("INSERT INTO tblServiceEquipment (strSerialNumber, ysnActive) VALUES ('SN-4', 1)");
            db.RunInitialCheckWebService();

            var held = StandIns.Meter()[User]["Equipment"].Select(e => (string)e["StrSerialNumber"]).ToArray();
            Assert.Equal(new[] { "SN-1", "SN-2", "SN-4" }, held);
        }

        [Fact]
        public void EmailManager_AddsTheReplyAsCustomerNoteQueuesNoteEventsAndAcknowledges()
        {
            int ev = TestDb.Definition(12);
            // A second definition for event 12 is deactivated. The single queued row below shows
            // that only the active one fires.
            TestDb.Exec("UPDATE tblEventDefinitions SET ysnActive = 0 WHERE lngEventID = ?", TestDb.Definition(12));
            TestDb.Exec("INSERT INTO tblServiceTask (lngServiceTaskID, strServiceTaskNumber) VALUES (7, 'T-1007')");
            // The reply names note 5 by NoteID. The new note copies its customer and record link
            // and prefixes its subject with "Re: ".
            TestDb.Exec("INSERT INTO tblCustomerNote (NoteID, CustomerID, sSubject, intSystemAreaID, sRecordLinkID) VALUES (5, 'ACME', 'Paper jam', 4, '7')");
            StandIns.Meter(new JObject { [User] = new JObject { ["TaskEmails"] = new JArray(new JObject {
                ["Data"] = new JObject { ["LngTaskEmailID"] = 1, ["StrNoteID"] = "5", ["StrEmailBody"] = "Fixed, thanks", ["DtmEmailDate"] = DateTime.Today.ToString("s") },
                ["Acknowledged"] = false }) } });

            db.EmailManager();

            var note = TestDb.Rows("SELECT NoteID, CustomerID, sSubject, memNote, sRecordLinkID FROM tblCustomerNote WHERE NoteID <> 5").Single();
            Assert.Equal(new object[] { 6, "ACME", "Re: Paper jam", "Fixed, thanks", "7" }, note);
            // Queued for area 4, with the new note's id 6 as the transaction.
            Assert.Equal(new[] { ev + "/4/6" }, TestDb.Queued());
            var email = StandIns.Meter()[User]["TaskEmails"][0];
            Assert.True((bool)email["Acknowledged"]);
            // The email is acknowledged and set to status 3.
            Assert.Equal(3, (int)email["Data"]["LngStatus"]);
        }

        [Fact]
        public void GetLatestEmailStatus_LogsEachEventAndUpdatesTheRecordOfItsArea()
        {
            TestDb.Exec("INSERT INTO tblServiceTask (lngServiceTaskID, sEmailStatusUser) VALUES (7, 'admin')");
            TestDb.Exec("INSERT INTO tblSalesOrder (lngID) VALUES (3), (8)");
            // The third event carries another license id and is ignored. The fourth names area 9,
            // which has no record, yet it is still logged.
            string events = new JArray(
                new JObject { ["LicenseId"] = db.MSUserID, ["AreaId"] = 4, ["LinkId"] = "7", ["event"] = "delivered",
                              ["EventDateTime"] = "2026-12-14T08:00:00", ["Email"] = "a@example.com", ["EmailSubject"] = "Task" },
                new JObject { ["LicenseId"] = db.MSUserID, ["AreaId"] = 5, ["LinkId"] = "3", ["event"] = "bounce",
                              ["EventDateTime"] = "2026-12-14T09:00:00", ["Email"] = "b@example.com", ["EmailSubject"] = "Order" },
                new JObject { ["LicenseId"] = db.MSUserID + 1, ["AreaId"] = 4, ["LinkId"] = "7", ["event"] = "open",
                              ["EventDateTime"] = "2026-12-14T10:00:00", ["Email"] = "c@example.com", ["EmailSubject"] = "Other" },
                new JObject { ["LicenseId"] = db.MSUserID, ["AreaId"] = 9, ["LinkId"] = "8", ["event"] = "open",   // an area with no record
                              ["EventDateTime"] = "2026-12-14T11:00:00", ["Email"] = "d@example.com", ["EmailSubject"] = "Note" }).ToString();
            // The stub only stores the posted events; GetLatestEmailStatus fetches them.
            Assert.Equal("200", StandIns.Post("/emails/events", events));

            db.GetLatestEmailStatus();

            WaitFor(() => TestDb.Rows("SELECT * FROM tblLogEmailActivity").Count == 3);
            Thread.Sleep(300);
            var log = TestDb.Rows("SELECT AreaId, LinkId, intEmailStatus, sTo FROM tblLogEmailActivity ORDER BY sTo");
            // Delivered maps to status 4, bounce to 6 and open to 7.
            Assert.Equal(new[] { "4/7/4/a@example.com", "5/3/6/b@example.com", "9/8/7/d@example.com" }, log.Select(r => string.Join("/", r)));
            // The task takes the delivery status and time, and its status user is cleared to NULL.
            // Sales order 3 takes the bounce status, while 8 is left untouched.
            Assert.Equal(new object[] { 4, new DateTime(2026, 12, 14, 8, 0, 0), DBNull.Value },
                TestDb.Rows("SELECT intEmailStatus, dtmEmailStatus, sEmailStatusUser FROM tblServiceTask WHERE lngServiceTaskID = 7").Single());
            Assert.Equal(new[] { "3/6", "8/" }, TestDb.Rows("SELECT lngID, intEmailStatus FROM tblSalesOrder ORDER BY lngID").Select(r => string.Join("/", r)));
        }

        [Fact]
        public void GetOptInSMSStatus_SetsSMSStatusFromTheAnswerKeptForEachPhone()
        {
            // P0's number with its extension is refused by the web API; the others are still updated
            TestDb.Exec("INSERT INTO tblProviders (ProviderID, ProviderPhone, SMSStatus) VALUES ('P0', '555-010-0000 x12345', NULL), ('P1', '555-010-0001', NULL), ('P2', '(555) 010-0002', NULL), ('P3', '5550100003', NULL)");
            // Answers are posted for two numbers only; the other providers get none.
            Assert.Equal("200", StandIns.Post("/sms/optin", "phoneNumber=15550100001&answer=stop", "application/x-www-form-urlencoded"));
            Assert.Equal("200", StandIns.Post("/sms/optin", "phoneNumber=15550100002&answer=yes", "application/x-www-form-urlencoded"));

            db.GetOptInSMSStatus();

            // "stop" sets 2 and "yes" sets 1. Stored numbers with separators still match the
            // posted digits with their leading 1. P0 and P3 stay NULL.
            WaitFor(() => TestDb.Rows("SELECT * FROM tblProviders WHERE SMSStatus IS NOT NULL").Count == 2);
            Thread.Sleep(300);
            Assert.Equal(new[] { "P0/", "P1/2", "P2/1", "P3/" }, TestDb.Rows("SELECT ProviderID, SMSStatus FROM tblProviders ORDER BY ProviderID").Select(r => string.Join("/", r)));
        }
    }
}
