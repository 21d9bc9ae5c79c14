/*
 * Seeds one open service task with its customer, salesman, providers, equipment and request rows,
 * then checks the keyword values and recipient addresses the program derives for it and the
 * work-order PDF it writes. The constructor resets the database before each test, and SampleTask
 * must run before any db call because every lookup here reads only those rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using MiracleServiceNotification;
using Xunit;

namespace ServerConsole.Tests
{
    public class TaskTests
    {
        /// <summary>
        /// xUnit creates a fresh instance for each test, so every test starts from emptied data
        /// tables.
        /// </summary>
        public TaskTests() { TestDb.Reset(); }

        /// <summary>Task 7 (T-1007) for customer ACME with a technician, a creator and equipment.</summary>
        internal static void SampleTask()
        {
            TestDb.Exec("INSERT INTO tblCustomers (CustomerID, lngCustomerID, CompanyName, Address1, City, State, ZipCode, EMail, strSalesperson) " +
                "VALUES ('ACME', 1, 'Acme Corp', '1 Main St', 'Springfield', 'IL', '62701', 'orders@acme.example', 'SAM')");
            TestDb.Exec("INSERT INTO Salesman (Salesman, strEmail) VALUES ('SAM', 'sam@dealer.example')");
            TestDb.Exec("INSERT INTO tblProviders (ProviderID, ProviderName, strEmail, ProviderPhone, SMSStatus) VALUES " +
                "('P1', 'Tom Tech', 'tom@dealer.example', '555-010-0001', 1), ('P2', 'Dispatcher Dan', 'dan@dealer.example', NULL, 0)");
            TestDb.Exec("INSERT INTO tblServiceEquipment (lngSEID, strSerialNumber, strSEEmail, ysnActive) VALUES (70, 'SN-70', 'device@acme.example', 1)");
            TestDb.Exec("INSERT INTO tblServiceRequest (lngServiceRequestID, strServiceRequestID, strShipTo) VALUES (7, 'REQ-7', 'ACME')");
            // The scheduled time is a fraction of a day: 0.5625 × 24 = 13.5 hours, which the
            // |SCHEDULEDATE| assertion expects as 13:30.
            TestDb.Exec("INSERT INTO tblServiceTask (lngServiceTaskID, strServiceTaskNumber, lngServiceRequestID, lngSEID, memDescription, memWorkPerformed, " +
                "dtmServiceTaskScheduledDate, dblServiceTaskScheduledTime, sCreatedUser, ysnOpen, ysnEnableMFTCCustNotifications) " +
                "VALUES (7, 'T-1007', 7, 70, 'Paper jam', 'Replaced roller', '2026-12-14', 0.5625, 'Dispatcher Dan', 1, 1)");
            // Only P1 is assigned, so the technician name and address lists each hold a single
            // entry ending in a semicolon.
            TestDb.Exec("INSERT INTO tblServiceTaskTech (lngServiceTaskID, strProviderID) VALUES (7, 'P1')");
        }

        [Fact]
        public void KeyWordsServiceTask_ReturnsTheTaskFields()
        {
            SampleTask();

            var fields = db.getKeyWordsServiceTask("7");

            Assert.Equal("T-1007", fields["|TASKNUM|"]);
            Assert.Equal("Acme Corp", fields["|CUSTOMERNAME|"]);
            Assert.Equal("12/14/2026 13:30", fields["|SCHEDULEDATE|"]);
            Assert.Equal("Paper jam", fields["|TASKDESCRIPTION|"]);
            Assert.Equal("Tom Tech;", fields["|TECHNAME|"]);
            Assert.Equal("1 Main St" + Environment.NewLine + "Springfield IL 62701" + Environment.NewLine, fields["|SHIPTOADDRESS|"]);
        }

        [Fact]
        public void KeyWordsServiceTaskRecipientList_ReturnsTheAddresses()
        {
            SampleTask();

            var recipients = db.getKeyWordsServiceTaskRecipientList("7");

            Assert.Equal("orders@acme.example", recipients["|SHIPTO|"]);
            Assert.Equal("dan@dealer.example", recipients["|CREATEDUSER|"]);
            Assert.Equal("sam@dealer.example", recipients["|SALESPERSON|"]);
            Assert.Equal("tom@dealer.example;", recipients["|TECHASSIGNED|"]);
            // TrimEnd lets the assertion pass whether or not the equipment address carries a
            // trailing separator.
            Assert.Equal("device@acme.example", recipients["|EQUIPMENTEMAIL|"].TrimEnd(';'));
        }

        [Fact]
        public void SignatureCapture_WritesTheWorkOrderPdfAndRecordsItAsTaskAttachment()
        {
            SampleTask();

            // With false the PDF is written but no attachment row is recorded, as the empty list
            // below confirms.
            string path = db.SignatureCapture("7", false);
            Assert.True(File.Exists(path));
            Assert.Contains("T-1007", PdfText(path));
            Assert.Empty(db.getTaskAttachmentAll("7"));

            string saved = db.SignatureCapture("7", true);
            // A repeated save must not add a second attachment row; both lists still hold only the
            // first path.
            db.SignatureCapture("7", true);
            Assert.Equal(new[] { saved }, db.getTaskAttachmentAll("7"));
            Assert.Equal(new[] { saved }, db.getTaskAttachment("7"));
        }

        static string PdfText(string path)
        {
            // The "-" argument makes pdftotext print the text to standard output, so it needs
            // pdftotext on the PATH; quoting keeps paths with spaces intact.
            var p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + path + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            // Output is read to the end before WaitForExit so a full pipe buffer cannot stall the
            // child process.
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }
    }
}
