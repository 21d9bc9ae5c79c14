/*
 * Tests the notification sender. Each test writes event definitions and queued rows into the test
 * database, then runs a db method. It then reads what the stub mail server or web API received
 * through StandIns, and checks that the queue table was emptied. The constructor resets the
 * database and the outboxes and builds a sample task. Queue's defaults (action 1, area 4,
 * transaction 7) point a queued row at that task, whose number T-1007 the assertions expect.
 * Settings loaded by getSMTPSettings must be reloaded after a preferences update before a send
 * uses them.
 */
using System;
using System.IO;
using System.Linq;
using MiracleServiceNotification;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ServerConsole.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a reset database,
        /// empty outboxes and the same sample task.
        /// </summary>
        public NotificationTests()
        {
            TestDb.Reset();
            StandIns.Clear();
            TaskTests.SampleTask();
        }

        /// <summary>
        /// Inserts one queued notification. For definition-driven rows, eventId is the id that
        /// TestDb.Definition returned. Ad hoc rows (action 0) pass a raw event number and carry
        /// their recipient, subject and body in text, text1 and text2.
        /// </summary>
        static void Queue(int eventId, int action = 1, string transaction = "7", int area = 4, string text = null, string text1 = null, string text2 = null, string text3 = null)
        {
            TestDb.Exec("INSERT INTO tblEventNotifications (lngActionID, lngEventID, dtmDateTimeAdded, sAddedByUser, sTransactionID, intAreaID, sText, sText1, sText2, sText3) " +
                "VALUES (?, ?, ?, 'admin', ?, ?, ?, ?, ?, ?)", action, eventId, DateTime.Now, transaction, area, text, text1, text2, text3);
        }

        /// <summary>
        /// Email app 4 sends mail through the web API instead of SMTP. getSMTPSettings runs after
        /// the update so that CheckEventNotifications sees the new value.
        /// </summary>
        static void UseWebApi()
        {
            TestDb.Exec("UPDATE tblPreferencesEmail SET lngEmailApp = 4");
            db.getSMTPSettings();
        }

        [Fact]
        public void CheckEventNotifications_SendsTaskEventOverSmtpWithKeywordsReplaced()
        {
            // The recipient keywords expand to the assigned technician's address and the ship-to
            // address. The expected To value shows the semicolon list cleaned and rejoined with a
            // comma and a space.
            int ev = TestDb.Definition(1, recipient: "|TECHASSIGNED|; |SHIPTO|;", subject: "Task |TASKNUM| for |CUSTOMERNAME|",
                body: "Scheduled |SCHEDULEDATE| by |TECHNAME|");
            Queue(ev);

            db.CheckEventNotifications();

            var mail = StandIns.Mails().Single();
            Assert.Equal("tom@dealer.example, orders@acme.example", (string)mail["to"]);
            Assert.Equal("Task T-1007 for Acme Corp", (string)mail["subject"]);
            Assert.Contains("Scheduled 12/14/2026 13:30 by Tom Tech;", (string)mail["body"]);
            // Besides being sent, the message is written with its headers to the archive file at
            // db.ArchivePath.
            Assert.Contains("Subject: Task T-1007 for Acme Corp", File.ReadAllText(db.ArchivePath));
            // A row that was sent is deleted from the queue.
            Assert.Empty(TestDb.Queued());
        }

        [Fact]
        public void CheckEventNotifications_SendsOverTheWebApiWhenEmailAppIs4()
        {
            UseWebApi();
            // The newline in the body must reach the web API's JSON as an HTML line break in
            // HtmlBodyContent.
            int ev = TestDb.Definition(1, recipient: "|TECHASSIGNED|", subject: "Task |TASKNUM|", body: "Line one" + Environment.NewLine + "line two");
            Queue(ev);

            db.CheckEventNotifications();

            var email = StandIns.Api("email").Single();
            Assert.Equal("Task T-1007", (string)email["Subject"]);
            Assert.Equal("tom@dealer.example", (string)email["Tos"][0]["Email"]);
            Assert.Contains("Line one<br/>line two", (string)email["HtmlBodyContent"]);
            Assert.Empty(TestDb.Queued());
        }

        [Fact]
        public void CheckEventNotifications_SendsAction4RowsAsSms_OneRecipientOrAGroup()
        {
            // Action 4 sends the body as a text message. The technician's stored phone number
            // arrives with a +1 prefix.
            int one = TestDb.Definition(1, action: 4, recipient: "|TECHASSIGNED|", body: "Task |TASKNUM| is yours");
            Queue(one, action: 4);
            db.CheckEventNotifications();
            var sms = StandIns.Api("sms").Single();
            Assert.Equal("+1555-010-0001", (string)sms["To"]);
            Assert.Equal("Task T-1007 is yours", (string)sms["Body"]);

            // This recipient list mixes a keyword, a bare phone number and an email address. It
            // goes out as one group request tagged with MSUserID. Only the two phone numbers
            // become messages, and the bare number keeps its dots after the prefix is added.
            int group = TestDb.Definition(1, action: 4, recipient: "|TECHASSIGNED|555.010.0002;dan@dealer.example", body: "Task |TASKNUM|");
            Queue(group, action: 4);
            db.CheckEventNotifications();
            var sent = StandIns.Api("sms-group").Single();
            Assert.Equal(db.MSUserID.ToString(), (string)sent["identity"]);
            Assert.Equal(new[] { "+1555.010.0002", "+1555-010-0001" }, sent["messages"].Select(m => (string)m["To"]).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void CheckEventNotifications_CleansRecipientsAndDropsInvalidAddresses()
        {
            Queue(TestDb.Definition(1, recipient: null, subject: "nobody", body: "b"));   // no recipient: nothing sent, row removed
            // Surrounding spaces, empty entries and the entry that is not an address are dropped.
            // The two keyword addresses remain, in list order.
            int ev = TestDb.Definition(1, recipient: " |SHIPTO| ;;not-an-address; |CREATEDUSER|;;;", subject: "s", body: "b");
            Queue(ev);

            db.CheckEventNotifications();

            Assert.Equal("orders@acme.example, dan@dealer.example", (string)StandIns.Mails().Single()["to"]);
            Assert.Empty(TestDb.Queued());
        }

        [Fact]
        public void CheckEventNotifications_SendsWithoutTlsWhenTheSmtpSettingHasNoSsl()
        {
            // Switches SSL off and changes the port, then getSMTPSettings inside the try reloads
            // them before the send.
            TestDb.Exec("UPDATE tblPreferencesPaging SET SMTPPort = 2526, ysnSSL = 0");
            try
            {
                db.getSMTPSettings();
                Queue(TestDb.Definition(1, recipient: "a@example.com", subject: "no TLS", body: "b"));

                db.CheckEventNotifications();

                Assert.Equal("no TLS", (string)StandIns.Mails().Single()["subject"]);
            }
            finally
            {
                // Puts the row back even when an assertion fails.
                TestDb.Exec("UPDATE tblPreferencesPaging SET SMTPPort = 2525, ysnSSL = 1");
            }
        }

        [Fact]
        public void CheckEventNotifications_AdHocRowsCarryTheirOwnRecipientSubjectAndBody()
        {
            // Action 0 with transaction 0 needs no definition: sText is the recipient, sText1 the
            // subject and sText2 the body.
            Queue(30, action: 0, transaction: "0", text: "one@example.com", text1: "Test mail", text2: "Plain body");
            Queue(39, action: 0, transaction: "0", text: "two@example.com", text1: "Note", text2: "&lt;b&gt;encoded&lt;/b&gt;");
            Queue(41, action: 0, transaction: "0", text: "three@example.com", text1: "Follow up", text2: "Call back");

            db.CheckEventNotifications();

            // Mails(3) waits for all three messages. Sorting by recipient fixes the order that the
            // indexes below rely on.
            var mails = StandIns.Mails(3).OrderBy(m => (string)m["to"]).ToList();
            Assert.Equal(new[] { "one@example.com", "three@example.com", "two@example.com" }, mails.Select(m => (string)m["to"]));
            Assert.Equal("Test mail", (string)mails[0]["subject"]);
            Assert.Contains("Call back", (string)mails[1]["body"]);
            // The HTML-encoded body is decoded before the message is sent.
            Assert.Contains("<b>encoded</b>", (string)mails[2]["body"]);
            Assert.Empty(TestDb.Queued());
        }

        [Fact]
        public void CheckEventNotifications_LoginAssistEmailTestAndWmsFieldsFillTheTemplate()
        {
            // Event 25 fills |LOGINASSIST| from the queued row's sText.
            int login = TestDb.Definition(25, recipient: "user@example.com", subject: "Login", body: "Your code |LOGINASSIST|");
            Queue(login, text: "X-42");
            // Event 30 resolves |CONFIG_TESTEMAIL| from configuration entry 51.
            TestDb.Exec("INSERT INTO tblCpConfiguration (CpConfigurationId, Value) VALUES (51, 'tester@example.com')");
            int test = TestDb.Definition(30, recipient: "|CONFIG_TESTEMAIL|", subject: "Email test", body: "It works");
            Queue(test);
            int need = TestDb.Definition(36, recipient: "wms@example.com", subject: "Need |ORDER|", body: "|ORDERCOMMENTS| by |TECHNAME|");
            // Events 36 and 19 read sText as KEY:value pairs separated by bars. The two rows show
            // that leading and trailing bars are optional.
            Queue(need, text: "|ORDER:SO-1|ORDERCOMMENTS:rush|TECHNAME:Bob|");
            int changed = TestDb.Definition(19, recipient: "wms@example.com", subject: "Changed |ORDER|", body: "|ORDERCOMMENTS| by |TECHNAME|");
            Queue(changed, text: "ORDER:SO-2|ORDERCOMMENTS:later|TECHNAME:Ann");

            db.CheckEventNotifications();

            // Keyed by subject, so the four sends may arrive in any order.
            var mails = StandIns.Mails(4).ToDictionary(m => (string)m["subject"]);
            Assert.Contains("Your code X-42", (string)mails["Login"]["body"]);
            Assert.Equal("tester@example.com", (string)mails["Email test"]["to"]);
            Assert.Contains("rush by Bob", (string)mails["Need SO-1"]["body"]);
            Assert.Contains("later by Ann", (string)mails["Changed SO-2"]["body"]);
        }

        [Fact]
        public void CheckEventNotifications_SignatureAndSendPdfRowsHandleTheWorkOrder()
        {
            // With sText "document", event 35 sends nothing; instead it stores one attachment on
            // task 7, and the row is still removed.
            int signed = TestDb.Definition(35, recipient: "|SHIPTO|", subject: "Signed |TASKNUM|", body: "b", attachmentLevel: 2);
            Queue(signed, text: "document");
            db.CheckEventNotifications();
            Assert.Empty(StandIns.Mails(0));
            Assert.Single(db.getTaskAttachmentAll("7"));
            Assert.Empty(TestDb.Queued());

            // Queued again without sText, event 35 mails the work-order PDF named from the task
            // number. It does so even at attachment level 2, which attaches no task documents in
            // the next test.
            Queue(signed);
            int pdf = TestDb.Definition(38, attachmentLevel: 2);
            // Event 38 takes its subject from sText, its body from sText1 and its recipients from
            // sText2, each with keywords expanded.
            Queue(pdf, text: "Work order |TASKNUM|", text1: "Attached", text2: "|SHIPTO|");
            db.CheckEventNotifications();
            var mails = StandIns.Mails(2).ToDictionary(m => (string)m["subject"]);
            Assert.Equal(new[] { "WorkOrder_T-1007.pdf" }, mails["Signed T-1007"]["attachments"].Select(a => (string)a));
            Assert.Equal(new[] { "WorkOrder_T-1007.pdf" }, mails["Work order T-1007"]["attachments"].Select(a => (string)a));
            Assert.Equal("orders@acme.example", (string)mails["Work order T-1007"]["to"]);
        }

        [Fact]
        public void CheckEventNotifications_AttachmentLevelsPickTaskDocuments()
        {
            // Document paths are stored as the file name, then #, then the folder. The two files
            // differ only in privacy level.
            string folder = Path.GetFullPath("share");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "public.txt"), "p");
            File.WriteAllText(Path.Combine(folder, "private.txt"), "q");
            TestDb.Exec("INSERT INTO tblDocuments (sPath, iAreaID, sTransactionID, intPrivacyLevel) VALUES (?, 4, '7', 1), (?, 4, '7', 2)",
                "public.txt#" + folder + "/", "private.txt#" + folder + "/");
            // Level 0 attaches every task document, level 1 only the privacy-1 one, and level 2
            // none.
            Queue(TestDb.Definition(1, recipient: "a@example.com", subject: "all", attachmentLevel: 0));
            Queue(TestDb.Definition(1, recipient: "a@example.com", subject: "task", attachmentLevel: 1));
            Queue(TestDb.Definition(1, recipient: "a@example.com", subject: "none", attachmentLevel: 2));

            db.CheckEventNotifications();

            var mails = StandIns.Mails(3).ToDictionary(m => (string)m["subject"], m => m["attachments"].Select(a => (string)a).OrderBy(a => a).ToArray());
            Assert.Equal(new[] { "private.txt", "public.txt" }, mails["all"]);
            Assert.Equal(new[] { "public.txt" }, mails["task"]);
            Assert.Empty(mails["none"]);
        }

        [Fact]
        public void PartBelowMinimum_MailsPartsAtOrBelowReorderPointCountingOpenPrintedPOs()
        {
            // Nothing is queued here: PartBelowMinimum reads inventory and PO tables itself and
            // mails the event 14 template.
            TestDb.Definition(14, recipient: "buyer@example.com", subject: "Parts below minimum", body: "|PARTNO| |QIS| order |QTYORDER|");
            TestDb.Exec("INSERT INTO tblWarehouses VALUES ('W1', 'Main')");
            TestDb.Exec("INSERT INTO tblInventory (ItemNumber, Description, Serialized) VALUES ('P1', 'Roller', 0), ('P2', 'Toner', 0), ('P3', 'Drum', 0)");
            TestDb.Exec("INSERT INTO tblInventoryStockProf VALUES ('P1', 'W1', 5, 20, 3), ('P2', 'W1', 5, 20, 3), ('P3', 'W1', 5, 20, 10)");
            TestDb.Exec("INSERT INTO tblPO (strPONumber, ysnReceived, strStatus, ysnPrinted, strApprovedBy) VALUES " +
                "('PO1', 0, NULL, 1, 'boss'), ('PO2', 0, 'VOID', 1, 'boss'), ('PO3', 0, NULL, 0, 'boss'), ('PO4', 0, 'OPEN', 1, 'boss')");
            TestDb.Exec("INSERT INTO tblPOLineItem VALUES ('PO1', 'P1', 1), ('PO2', 'P1', 10), ('PO3', 'P1', 10), ('PO4', 'P2', 3)");

            // Only PO1 counts for P1, since PO2 is void and PO3 unprinted. P1 has 3 on hand plus 1
            // on order, which is 4, under the 5 in its profile, and the order quantity 16 is 20
            // minus 3 minus 1. P2 has 3 on hand plus 3 on open PO4, which is 6, above 5, so it is
            // left out. P3 holds 10.
            db.PartBelowMinimum();

            var mail = StandIns.Mails().Single();
            Assert.Equal("buyer@example.com", (string)mail["to"]);
            Assert.Contains("P1 3 order 16", (string)mail["body"]);
            Assert.DoesNotContain("P2", (string)mail["body"]);
        }
    }
}
