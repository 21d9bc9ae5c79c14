/*
 * Tests the scheduled scans that queue notifications instead of sending them: contract expiry, PM
 * due, overdue tasks, unassigned tasks and task SLA. Each test creates an event definition whose
 * number fields hold the lead days, grace period or threshold. It inserts records through the
 * Equipment and Task helpers, runs one db scan and compares TestDb.Queued() with strings of event
 * id, area and record id. The areas are 3 for contracts, 2 for equipment and 4 for tasks. Where a
 * scan runs more than once, the test either clears tblEventNotifications between runs or relies on
 * the scan not queuing the same record twice.
 */
using System;
using System.Collections.Generic;
using MiracleServiceNotification;
using Xunit;

namespace ServerConsole.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// Fresh database for each test. These scans send nothing, so the outboxes are left alone.
        /// </summary>
        public ScanTests() { TestDb.Reset(); }

        /// <summary>
        /// Adds one piece of equipment with serial SN plus its id. flag, days and period are the PM
        /// frequency inputs, and last is the previous PM date.
        /// </summary>
        static void Equipment(int id, int flag, int days, string period, DateTime last, bool active = true, string customer = null)
        {
            TestDb.Exec("INSERT INTO tblServiceEquipment (lngSEID, strSerialNumber, intPMFrequencyFlag, lngPMDays, strPMPeriod, dtmPMLastDate, ysnActive, strCustomerID) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                id, "SN" + id, flag, days, period, last, active, customer);
        }

        /// <summary>
        /// Adds a service request and a task that share the same id, with priority 1 and the given
        /// status. The created-time column is 0, and created defaults to now.
        /// </summary>
        static void Task(int id, DateTime? scheduled, double time = 0, bool open = true, string shipTo = null, DateTime? created = null, int status = 1)
        {
            TestDb.Exec("INSERT INTO tblServiceRequest (lngServiceRequestID, strServiceRequestID, strShipTo) VALUES (?, ?, ?)", id, "R" + id, shipTo);
            TestDb.Exec("INSERT INTO tblServiceTask (lngServiceTaskID, strServiceTaskNumber, lngServiceRequestID, dtmServiceTaskScheduledDate, dblServiceTaskScheduledTime, " +
                "dtmServiceTaskCreatedDate, dblServiceTaskCreatedTime, ysnOpen, lngPriorityID, lngServiceStatusID) VALUES (?, ?, ?, ?, ?, ?, 0, ?, 1, ?)",
                id, "T" + id, id, scheduled, time, created ?? DateTime.Now, open, status);
        }

        [Fact]
        public void ContractExpiry_QueuesContractsEndingWithinLeadDays()
        {
            // numberField 30 is the lead window in days. Contract 1 ends in 10 days and is queued.
            // Contract 2 ends in 40 days and contract 3 is inactive. Contract 4 ends in 5 days but
            // is already in tblServiceEquipmentContractExpiring, so it is skipped.
            int ev = TestDb.Definition(10, numberField: 30);
            TestDb.Exec("INSERT INTO tblServiceEquipmentContract (lngSECID, dtmEndDate, ysnActive) VALUES (1, ?, 1), (2, ?, 1), (3, ?, 0), (4, ?, 1)",
                DateTime.Now.AddDays(10), DateTime.Now.AddDays(40), DateTime.Now.AddDays(10), DateTime.Now.AddDays(5));
            TestDb.Exec("INSERT INTO tblServiceEquipmentContractExpiring (lngSECID) VALUES (4)");

            db.ContractExpiry();

            Assert.Equal(new[] { ev + "/3/1" }, TestDb.Queued());
        }

        [Fact]
        public void PMDue_QueuesEquipmentByFrequencyFlagPeriodNameAndLeadDays()
        {
            int ev = TestDb.Definition(15, numberField: 10);
            Equipment(1, 2, 30, null, DateTime.Now.AddDays(-25));       // due in 5 days, inside the 10 lead days
            Equipment(2, 2, 30, null, DateTime.Now.AddDays(-5));        // due in 25 days
            Equipment(3, 1, 0, "Monthly", DateTime.Now.AddDays(-25));   // period name: 30 days
            Equipment(4, 1, 0, "Fortnightly", DateTime.Now.AddDays(-400)); // unknown name: never due
            Equipment(5, 4, 30, null, DateTime.Now.AddDays(-40));       // flag 4 counts days too
            Equipment(6, 3, 1, null, DateTime.Now.AddDays(-400));       // other flags: never due
            Equipment(7, 2, 30, null, DateTime.Now.AddDays(-40), active: false);

            db.PMDue();

            // Equipment 1 and 3 fall due in 5 days, inside the 10 lead days, and 5 is 10 days
            // overdue. Equipment 2 is 25 days away, 4 and 6 never come due, and 7 is inactive.
            Assert.Equal(new[] { ev + "/2/1", ev + "/2/3", ev + "/2/5" }, TestDb.Queued());
        }

        [Fact]
        public void PMDue_ContractFiltersCustomerListAndOpenPMTask()
        {
            DateTime last = DateTime.Now.AddDays(-40);
            // Each of the four is 10 days past a 30-day cycle, so all are due; each has its own
            // customer.
            for (int id = 1; id <= 4; id++) Equipment(id, 2, 30, null, last, customer: "C" + id);
            // Contract 1 covers equipment 1 directly. Contract 2 points at equipment 9, which does
            // not exist, but lists 2 as an accessory and 4 on its PM list. Contract 3 covers 3 but
            // ended yesterday.
            TestDb.Exec("INSERT INTO tblServiceEquipmentContract (lngSECID, lngSEID, dtmEndDate, ysnActive) VALUES (1, 1, ?, 1), (2, 9, ?, 1), (3, 3, ?, 1)",
                DateTime.Now.AddDays(100), DateTime.Now.AddDays(100), DateTime.Now.AddDays(-1));
            TestDb.Exec("INSERT INTO tblServiceEquipmentContractAccessory (lngSECID, lngSEID) VALUES (2, 2)");
            TestDb.Exec("INSERT INTO tblServiceEquipmentContractPM (lngSECID, lngSEID) VALUES (2, 4), (3, 3)");

            // 2: on an active, unexpired contract, directly or as an accessory
            int ev = TestDb.Definition(15, numberField2: 2);
            db.PMDue();
            Assert.Equal(new[] { ev + "/2/1", ev + "/2/2" }, TestDb.Queued());

            // 3: on the PM list of an active, unexpired contract
            TestDb.Exec("DELETE FROM tblEventNotifications");
            // Mode 3 looks only at PM lists. Equipment 4 qualifies through contract 2, and 3 does
            // not, because contract 3 has expired.
            TestDb.Exec("UPDATE tblEventDefinitions SET intNumberField2 = 3");
            db.PMDue();
            Assert.Equal(new[] { ev + "/2/4" }, TestDb.Queued());

            // not applied to all: only customers listed for the event; an open PM task suppresses
            TestDb.Exec("DELETE FROM tblEventNotifications");
            // Mode 0 drops the contract filter. With ysnApplyAll 0, only customers whose
            // lngCustomerID is linked in tblEventDetail count, which leaves 1 and 2. The open
            // PM-due task on equipment 2 then suppresses it.
            TestDb.Exec("UPDATE tblEventDefinitions SET intNumberField2 = 0, ysnApplyAll = 0");
            TestDb.Exec("INSERT INTO tblCustomers (CustomerID, lngCustomerID) VALUES ('C1', 11), ('C2', 12), ('C3', 13)");
            TestDb.Exec("INSERT INTO tblEventDetail (lngEventID, lngLinkID) VALUES (?, 11), (?, 12)", ev, ev);
            TestDb.Exec("INSERT INTO tblServiceTask (lngServiceTaskID, lngSEID, ysnOpen, ysnPMDue, dtmServiceTaskScheduledDate) VALUES (50, 2, 1, 1, ?)", DateTime.Now.AddDays(3));
            db.PMDue();
            Assert.Equal(new[] { ev + "/2/1" }, TestDb.Queued());
        }

        [Fact]
        public void TaskOverDue_QueuesOpenTasksPastGraceHoursAndSuppressesThem()
        {
            // numberField is the grace period in hours. Task 1 was scheduled yesterday and is
            // queued, task 2 is due tomorrow, and task 3 is closed.
            int ev = TestDb.Definition(7, numberField: 2);
            Task(1, DateTime.Today.AddDays(-1), 0.5);
            Task(2, DateTime.Today.AddDays(1));
            Task(3, DateTime.Today.AddDays(-1), open: false);

            db.TaskOverDue();

            Assert.Equal(new[] { ev + "/4/1" }, TestDb.Queued());
            // The queued task is flagged so that later runs skip it.
            Assert.Equal(true, TestDb.Scalar("SELECT ysnSuppressOverdueNotifications FROM tblServiceTask WHERE lngServiceTaskID = 1"));
        }

        [Fact]
        public void TaskOverDue_SkipsSuppressedTasksTasksWithLabourAndOtherCustomers()
        {
            // applyAll false limits the scan to customers linked in tblEventDetail, here C1
            // through id 11, matched through the request's ship-to.
            int ev = TestDb.Definition(7, numberField: 1, applyAll: false);
            TestDb.Exec("INSERT INTO tblCustomers (CustomerID, lngCustomerID) VALUES ('C1', 11), ('C2', 12)");
            TestDb.Exec("INSERT INTO tblEventDetail (lngEventID, lngLinkID) VALUES (?, 11)", ev);
            DateTime past = DateTime.Now.AddHours(-5);
            Task(1, past, shipTo: "C1");
            Task(2, past, shipTo: "C2");
            Task(3, past, shipTo: "C1");
            // Labour logged on task 3's technician row excludes the task even though its customer
            // is listed.
            TestDb.Exec("INSERT INTO tblServiceTaskTech (lngServiceTaskTechID, lngServiceTaskID, strProviderID) VALUES (30, 3, 'P1')");
            TestDb.Exec("INSERT INTO tblServiceTaskLabour (lngServiceTaskTechID) VALUES (30)");

            db.TaskOverDue();
            // The second run adds nothing, because the first run set the suppression flag on task
            // 1.
            db.TaskOverDue();

            Assert.Equal(new[] { ev + "/4/1" }, TestDb.Queued());
        }

        [Fact]
        public void TaskUnassigned_QueuesOpenTasksWithoutTechnicianPastGraceMinutes()
        {
            // numberField 60 is the grace period in minutes. Task 1 is two hours old with no
            // technician and is queued. Task 2 has a technician, and task 3 is only 10 minutes
            // old.
            int ev = TestDb.Definition(16, numberField: 60);
            Task(1, null, created: DateTime.Now.AddHours(-2));
            Task(2, null, created: DateTime.Now.AddHours(-2));
            TestDb.Exec("INSERT INTO tblServiceTaskTech (lngServiceTaskID, strProviderID) VALUES (2, 'P1')");
            Task(3, null, created: DateTime.Now.AddMinutes(-10));

            db.TaskUnassigned();

            Assert.Equal(new[] { ev + "/4/1" }, TestDb.Queued());
        }

        [Fact]
        public void TaskSLA_WritesMinutesToSLAAndQueuesTasksPastDeadlineAndThreshold_PendingTasksGetNone()
        {
            int ev = TestDb.Definition(21, numberField: 30);
            // Priority 1 allows 4 hours for completion. numberField 30 is how many minutes past
            // that deadline a task must be before it is queued.
            TestDb.Exec("INSERT INTO tblPriorityCodes (PriorityID, PriorityDescription, StdCompletion) VALUES (1, 'Normal', 4)");
            TestDb.Exec("INSERT INTO tblServiceStatus (lngID, sStatusName) VALUES (1, 'Open'), (5, 'Pending')");
            Task(1, DateTime.Today, created: DateTime.Now.AddHours(-1));
            Task(2, DateTime.Today, created: DateTime.Now.AddHours(-1), status: 5);
            Task(3, null);
            Task(4, DateTime.Today, created: DateTime.Now.AddHours(-5));      // 60 minutes past its 4-hour SLA
            Task(5, DateTime.Today, created: DateTime.Now.AddHours(-4.25));   // 15 minutes past: inside the 30
            // Task 2 is Pending and holds an old value of 99, which the scan must clear.
            TestDb.Exec("INSERT INTO tblservicetaskextension (lngTaskID, lngTimeToSLA) VALUES (2, 99)");

            db.TaskSLA();

            int minutes = Convert.ToInt32(TestDb.Scalar("SELECT lngTimeToSLA FROM tblservicetaskextension WHERE lngTaskID = 1"));
            // Task 1 was created an hour ago with a 4-hour SLA, so about 180 minutes remain. The
            // range absorbs the time the run takes.
            Assert.InRange(minutes, 178, 181);
            Assert.Equal(DBNull.Value, TestDb.Scalar("SELECT lngTimeToSLA FROM tblservicetaskextension WHERE lngTaskID = 2"));
            // Only task 4, at 60 minutes past, exceeds the 30. Task 5 at 15 does not, task 3 is
            // unscheduled, and Pending task 2 gets nothing.
            Assert.Equal(new[] { ev + "/4/4" }, TestDb.Queued());
        }
    }
}
