/*
 * Keeps the local OleDb database in step with two remote services, as static routines on the
 * partial db class; most of them open their own connection. TaskSLA recomputes the minutes left
 * before each open task's SLA deadline, stores them in tblservicetaskextension, and queues email
 * notifications for overdue tasks under each active event definition. EmailManager pulls pending
 * task emails from the meter reading service, stores each as a reply note, raises note-added
 * events and then acknowledges the batch. RunInitialCheckWebService uploads active local equipment
 * the service lacks, in batches of 50. GetLatestEmailStatus and GetOptInSMSStatus poll HTTP
 * endpoints and copy email delivery states and SMS opt-in states back into local tables.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace MiracleServiceNotification
{
    public static partial class db
    {
        /// <summary>
        /// Works in three phases on one connection: load the active task-SLA event definitions,
        /// look up the id of the 'Pending' service status, then scan every open scheduled task once
        /// for each definition. For each task it derives the SLA deadline, inserts or updates the
        /// signed minutes remaining, and collects the task id once the notification time has
        /// passed. After the scan it inserts one notification per collected id. An error inside one
        /// definition's pass is logged and the next definition still runs. An error before that is
        /// logged and ends the run.
        /// </summary>
        public static void TaskSLA()
        {

            // Opened once and shared by every query in the run; the using block disposes it even
            // if the finally's Close were skipped.
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                List<cEventNotification> eventDefinitions = new List<cEventNotification>();
                try
                {
                    conn.Open();

                    // The filter values are concatenated into the SQL, with s_bool_true supplying
                    // the literal this database uses for true in ysnActive.
                    string qryEvents = "SELECT  tblEventDefinitions.lngEventID, tblEventDefinitions.intNumberField,  tblEventDefinitions.lngActionID FROM tblEventDefinitions   WHERE ysnActive = " + s_bool_true + " AND lngEventTypeID = " + cEventNotification.EventType_TaskSLA;
                    OleDbCommand commGetEvent = new OleDbCommand(qryEvents, conn);

                    using (OleDbDataReader dr = commGetEvent.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            cEventNotification eventDefinition = new cEventNotification();
                            // Each column is copied only when non-null, so a null leaves that
                            // field as the new object already holds it.
                            if (dr["lngEventID"] != DBNull.Value)
                            {
                                eventDefinition.lngEventID = Convert.ToInt32(dr["lngEventID"]);
                            }
                            if (dr["intNumberField"] != DBNull.Value)
                            {
                                eventDefinition.intNumberField = Convert.ToInt32(dr["intNumberField"]);
                            }
                            if (dr["lngActionID"] != DBNull.Value)
                            {
                                eventDefinition.lngActionID = Convert.ToInt32(dr["lngActionID"]);
                            }

                            eventDefinitions.Add(eventDefinition);
                        }
                    }

                    // Stays -1 when no 'Pending' row exists or its id can't be converted; the
                    // pending comparisons below then match only a task whose status id is also -1.
                    int pendingId = -1;
                    // What is the pending status #
                    string qryPendingStatus = "select lngID from tblServiceStatus where sStatusName = 'Pending'";
                    OleDbCommand cmdPendingStatus = new OleDbCommand(qryPendingStatus, conn);

                    using (OleDbDataReader reader = cmdPendingStatus.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            try { pendingId = Convert.ToInt32(reader["lngID"]); }
                            catch (Exception ex) { pendingId = -1; }
                        }
                    }

                    if (eventDefinitions.Count > 0)
                    {
                        foreach (cEventNotification eventDefinition in eventDefinitions)
                        {

                            try
                            {
                                // Every open task with a scheduled date is selected, and the whole
                                // set is rescanned for each event definition, so each task's SLA
                                // figure is rewritten once per definition on every run.
                                string qryTasks = string.Format(" SELECT lngServiceTaskID, dtmServiceTaskCreatedDate, dblServiceTaskCreatedTime, dtmServiceTaskScheduledDate, dblServiceTaskScheduledTime, lngpriorityID, dblPendingMins, lngServiceStatusID, ysnSuppressOverdueNotifications  FROM tblServiceTask WHERE ysnOpen = {0}  and dtmServiceTaskScheduledDate is not null ", s_bool_true, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, s_dateChar);

                                OleDbCommand cmdTasks = new OleDbCommand(qryTasks, conn);

                                List<int> taskIds = new List<int>();

                                using (OleDbDataReader drTask = cmdTasks.ExecuteReader())
                                {
                                    while (drTask.Read())
                                    {
                                        // Tasks with no created date are skipped entirely: no SLA
                                        // value is stored and no notification is queued for them.
                                        if (drTask["dtmServiceTaskCreatedDate"] != DBNull.Value)
                                        {
                                            DateTime _createdDate = Convert.ToDateTime(drTask["dtmServiceTaskCreatedDate"]);
                                            double _createdTime;
                                            // A null created time counts as midnight on the
                                            // created date.
                                            if (drTask["dblServiceTaskCreatedTime"] != DBNull.Value)
                                                _createdTime = Convert.ToDouble(drTask["dblServiceTaskCreatedTime"]);
                                            else
                                                _createdTime = 0;

                                            DateTime _scheduledDate = Convert.ToDateTime(drTask["dtmServiceTaskScheduledDate"]);
                                            double _scheduledTime;
                                            if (drTask["dblServiceTaskScheduledTime"] != DBNull.Value)
                                                _scheduledTime = Convert.ToDouble(drTask["dblServiceTaskScheduledTime"]);
                                            else
                                                _scheduledTime = 0;

                                            // A missing priority falls back to id 1, and a missing
                                            // status also falls back to 1; the status matters here
                                            // only for the pending comparison.
                                            int _priorityID = 1;
                                            if (drTask["lngpriorityID"] != DBNull.Value)
                                                _priorityID = Convert.ToInt32(drTask["lngpriorityID"]);
                                            else
                                                _priorityID = 1;

                                            int _lngServiceStatusID = 1;
                                            if (drTask["lngServiceStatusID"] != DBNull.Value)
                                                _lngServiceStatusID = Convert.ToInt32(drTask["lngServiceStatusID"]);
                                            else
                                                _lngServiceStatusID = 1;

                                            // Convert the Time To Hours
                                            _createdTime = _createdTime * 24;
                                            _scheduledTime = _scheduledTime * 24;

                                            // Example: a stored time of 0.375 becomes 9 hours
                                            // after the scaling above, so the created timestamp
                                            // lands at 09:00 on its date.
                                            _createdDate = _createdDate.AddHours(_createdTime);
                                            _scheduledDate = _scheduledDate.AddHours(_scheduledTime);

                                            double _pendingMins;
                                            if (drTask["dblPendingMins"] != DBNull.Value)
                                                _pendingMins = Convert.ToDouble(drTask["dblPendingMins"]);
                                            else
                                                _pendingMins = 0;

                                            // StdCompletion is taken as hours for the task's
                                            // priority, as the scaling by 60 below shows. No
                                            // matching row leaves 0, so the deadline is just
                                            // creation time plus pending minutes. A value that
                                            // can't be converted counts as 1 hour.
                                            double _stdCompletion = 0;
                                            string qry = string.Format("select StdCompletion  from tblprioritycodes WHERE PriorityID = {0}", _priorityID);
                                            OleDbCommand cmd = new OleDbCommand(qry, conn);
                                            using (OleDbDataReader dr2 = cmd.ExecuteReader())
                                            {
                                                if (dr2.Read())
                                                {
                                                    try { _stdCompletion = Convert.ToDouble(dr2["StdCompletion"]); }
                                                    catch (Exception ex) { _stdCompletion = 1; }
                                                }
                                            }
                                            _stdCompletion = _stdCompletion * 60;

                                            // Deadline = creation + StdCompletion hours + minutes
                                            // spent pending. Example: created 09:00, StdCompletion
                                            // 4 and 30 pending minutes give 13:30; checked at
                                            // 14:00, the difference is -30. A negative value
                                            // therefore means the SLA has already passed.
                                            DateTime _slaDeadline = _createdDate.AddMinutes(_stdCompletion).AddMinutes(_pendingMins);
                                            TimeSpan _diff = _slaDeadline - DateTime.Now;
                                            double mins = _diff.TotalMinutes;
                                            // Convert.ToInt32 rounds to the nearest whole minute
                                            // with ties to even, so 12.5 stores 12 and 13.5 stores
                                            // 14.
                                            int minsToSLAExpiring = Convert.ToInt32(mins);
                                            // An existence check on the extension table decides
                                            // between UPDATE and INSERT. If the check itself
                                            // throws, rowExist stays false and an insert is
                                            // attempted instead.
                                            bool rowExist = false;
                                            try
                                            {
                                                // The task reader is still open on the same
                                                // connection while this and the following commands
                                                // run against it.
                                                string qry2 = string.Format("select lngtaskid from tblservicetaskextension where lngtaskid = {0}", Convert.ToInt32(drTask["lngServiceTaskID"]));

                                                OleDbCommand cmd2 = new OleDbCommand(qry2, conn);
                                                using (OleDbDataReader dr2 = cmd2.ExecuteReader())
                                                {
                                                    if (dr2.Read())
                                                    {
                                                        rowExist = true;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            { }

                                            // update the time to SLA
                                            if (rowExist)
                                            {

                                                // Tasks whose status equals the Pending id get a
                                                // null lngTimeToSLA instead of a minute count.
                                                string qry2 = string.Format("UPDATE tblservicetaskextension SET lngTimeToSLA = {0} WHERE lngTaskID = {1} ", minsToSLAExpiring, Convert.ToInt32(drTask["lngServiceTaskID"]));
                                                if (pendingId == _lngServiceStatusID)
                                                {
                                                    qry2 = string.Format("UPDATE tblservicetaskextension SET lngTimeToSLA = null WHERE lngTaskID = {1} ", minsToSLAExpiring, Convert.ToInt32(drTask["lngServiceTaskID"]));
                                                }

                                                OleDbCommand cmdInsert = new OleDbCommand(qry2, conn);
                                                try
                                                {
                                                    cmdInsert.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failed update is logged and the task still goes
                                                    // on to the notification timing check.
                                                    WriteError(ex.Message);
                                                }
                                            }
                                            else
                                            {

                                                // create the new row in tblservicetaskextension
                                                try
                                                {
                                                    // The pending variant leaves lngTimeToSLA out of the
                                                    // insert, so the new row holds whatever the table
                                                    // supplies for that column.
                                                    string qry3 = string.Format("INSERT INTO tblservicetaskextension (lngTaskID, lngTimeToSLA) VALUES ({0}, {1})", Convert.ToInt32(drTask["lngServiceTaskID"]), minsToSLAExpiring);

                                                    if (pendingId == _lngServiceStatusID)
                                                    {
                                                        qry3 = string.Format("INSERT INTO tblservicetaskextension (lngTaskID) VALUES ({0})", Convert.ToInt32(drTask["lngServiceTaskID"]));
                                                    }

                                                    OleDbCommand cmdInsert = new OleDbCommand(qry3, conn);
                                                    cmdInsert.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failed insert is logged and the scan continues
                                                    // with the same task's timing check.
                                                    WriteError(ex.Message);
                                                }

                                            }

                                            // intNumberField is the number of minutes past the SLA
                                            // deadline at which the task is queued. Example: a
                                            // deadline of 12:30 with 15 gives 12:45.
                                            DateTime dtNotificationTiming = _slaDeadline.AddMinutes(eventDefinition.intNumberField);
                                            if (DateTime.Now >= dtNotificationTiming)
                                            {
                                                if (drTask["lngServiceTaskID"] != DBNull.Value)
                                                {
                                                    taskIds.Add(Convert.ToInt32(drTask["lngServiceTaskID"]));
                                                }
                                            }
                                        }
                                        // add notification
                                    }
                                }

                                // Tasks are collected for every definition, but only definitions
                                // whose action is email write anything. Nothing here checks for a
                                // notification already queued, so each run in which a task is
                                // still past its timing adds another row.
                                foreach (int iTaskID in taskIds)
                                {
                                    if (eventDefinition.lngActionID == cEventNotification.EventAction_Email)
                                    {
                                        // The timestamp is formatted with the sortable 's' pattern
                                        // (yyyy-MM-ddTHH:mm:ss) and wrapped in s_dateChar on both
                                        // sides. sTransactionID holds the task id and intAreaID is
                                        // the task area constant.
                                        string qryNotification = string.Format("INSERT INTO tblEventNotifications (lngActionID, lngEventID, dtmDateTimeAdded, sAddedByUser, sTransactionID, intAreaID) VALUES ({0}, {1}, {5}{2:s}{5},'{3}','{4}', {6})", cEventNotification.EventAction_Email, eventDefinition.lngEventID, DateTime.Now, "Server Console", iTaskID, s_dateChar, cEventNotification.SYS_TASK);
                                        OleDbCommand cmdNotification = new OleDbCommand(qryNotification, conn);
                                        try
                                        {
                                            cmdNotification.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            WriteError(ex.Message);
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // Catches anything thrown in one definition's pass, including the
                                // task query itself, so the remaining definitions still run.
                                WriteError(ex.Message);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    WriteError(ex.Message);
                }
                finally
                {
                    // Runs after a logged error too; the surrounding using block also disposes the
                    // connection.
                    conn.Close();
                }
            }

        }


        /// <summary>
        /// Pulls the pending task emails for MSUserID from the meter reading service and turns each
        /// one into a reply note on the same customer and record as its source note. Each email is
        /// handled on its own connection; a failure is logged and processing moves on to the next
        /// one. After the loop the whole array is sent back for acknowledgement. A failure there,
        /// or while creating the client or fetching the emails, is logged rather than thrown.
        /// </summary>
        public static void EmailManager()
        {
            try
            {
                // The client is built from the named endpoint configuration and is given Windows
                // credentials from the application settings before any call is made.
                using (MiracleServiceNotification.serviceReferenceMeterCenter.MeterReadingServiceClient myService = new MiracleServiceNotification.serviceReferenceMeterCenter.MeterReadingServiceClient("WSHttpBinding_IMeterReadingService"))
                {
                    myService.ClientCredentials.Windows.ClientCredential.UserName = Properties.Settings.Default.MeterCenterUserName;
                    myService.ClientCredentials.Windows.ClientCredential.Password = Properties.Settings.Default.MeterCenterPassword;

                    // The user id is passed as text. The returned array is processed in order and
                    // later acknowledged as a whole.
                    MiracleServiceNotification.serviceReferenceMeterCenter.TaskEmailData[] taskEmails = myService.GetPendingTaskEmailForUser(MSUserID.ToString());

                    foreach (MiracleServiceNotification.serviceReferenceMeterCenter.TaskEmailData emailNote in taskEmails)
                    {
                        try
                        {
                            // A StrNoteID that isn't numeric throws FormatException, so this email
                            // is logged and skipped but is still included in the acknowledgement.
                            int noteId = Convert.ToInt32(emailNote.StrNoteID);
                            string emailBody = emailNote.StrEmailBody;

                            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                            {
                                try
                                {
                                    // These defaults are used when the source note isn't found: an
                                    // empty customer, a subject of just 'Re: ', area 0 and no
                                    // record link.
                                    string sCustomerId = string.Empty;
                                    string sSubject = "Re: ";
                                    int iSystemAreaID = 0;
                                    string sRecordLinkId = string.Empty;

                                    conn.Open();
                                    // Reads the note whose id the service sent; only the first row
                                    // is used.
                                    string qry = "SELECT CustomerID, sSubject, intSystemAreaID, sRecordLinkID FROM tblCustomerNote WHERE NoteID = " + noteId.ToString();

                                    OleDbCommand cmd = new OleDbCommand(qry, conn);
                                    using (OleDbDataReader dr = cmd.ExecuteReader())
                                    {
                                        if (dr.Read())
                                        {
                                            if (dr["CustomerID"] != DBNull.Value)
                                            {
                                                sCustomerId = dr["CustomerID"].ToString();
                                            }
                                            if (dr["sSubject"] != DBNull.Value)
                                            {
                                                // The original subject is prefixed, so 'Toner low'
                                                // becomes 'Re: Toner low'.
                                                sSubject = sSubject + dr["sSubject"].ToString();
                                            }
                                            if (dr["intSystemAreaID"] != DBNull.Value)
                                            {
                                                iSystemAreaID = Convert.ToInt32(dr["intSystemAreaID"]);
                                            }
                                            if (dr["sRecordLinkID"] != DBNull.Value)
                                            {
                                                sRecordLinkId = dr["sRecordLinkID"].ToString();
                                            }
                                        }
                                    }

                                    // OleDb binds parameters by position, not by name, so the Add
                                    // calls below must stay in the same order as the VALUES list.
                                    qry = "INSERT INTO tblCustomerNote (CustomerID, sUserName, sSubject, dtmCreated, dtmLastModified, memNote, intSystemAreaID, sRecordLinkID)" +
                                        " VALUES (@CustomerID, @sUserName, @sSubject, @dtmCreated, @dtmLastModified, @memNote, @intSystemAreaID, @sRecordLinkID)";

                                    OleDbCommand cmdInsert = new OleDbCommand(qry, conn);
                                    cmdInsert.Parameters.Add("@CustomerID", OleDbType.VarChar);
                                    cmdInsert.Parameters.Add("@sUserName", OleDbType.VarChar);
                                    cmdInsert.Parameters.Add("@sSubject", OleDbType.VarChar);
                                    cmdInsert.Parameters.Add("@dtmCreated", OleDbType.Date);
                                    cmdInsert.Parameters.Add("@dtmLastModified", OleDbType.Date);
                                    cmdInsert.Parameters.Add("@memNote", OleDbType.VarChar);
                                    cmdInsert.Parameters.Add("@intSystemAreaID", OleDbType.Integer);
                                    cmdInsert.Parameters.Add("@sRecordLinkID", OleDbType.VarChar);

                                    cmdInsert.Parameters["@CustomerID"].Value = sCustomerId;
                                    cmdInsert.Parameters["@sUserName"].Value = "Email Manager";
                                    cmdInsert.Parameters["@sSubject"].Value = sSubject;
                                    // Created and last-modified times both take the moment of
                                    // import.
                                    cmdInsert.Parameters["@dtmCreated"].Value = DateTime.Now;
                                    cmdInsert.Parameters["@dtmLastModified"].Value = DateTime.Now;
                                    cmdInsert.Parameters["@memNote"].Value = emailBody;
                                    cmdInsert.Parameters["@intSystemAreaID"].Value = iSystemAreaID;
                                    cmdInsert.Parameters["@sRecordLinkID"].Value = sRecordLinkId;

                                    cmdInsert.ExecuteNonQuery();

                                    // @@IDENTITY returns the identity value last generated on this
                                    // connection, which is the note just inserted. If reading it
                                    // fails, the source note id is kept as a fallback for the
                                    // event rows.
                                    int newNoteId = noteId;
                                    OleDbCommand cmdIdentity = new OleDbCommand("SELECT @@IDENTITY", conn);
                                    try { newNoteId = Convert.ToInt32(cmdIdentity.ExecuteScalar()); }
                                    catch (Exception ex)
                                    {
                                        WriteError(string.Format("db.EmailManager(): {0}", ex.Message));
                                    }

                                    // acknowledge receipt of note
                                    emailNote.LngStatus = 3;

                                    // Status 3 is set only on the local object and reaches the
                                    // service through AcknowledgeTaskEmails after the loop. An
                                    // email that fails before that point keeps its earlier status
                                    // but is still sent back with the rest.
                                    string qry1 = "select strServiceTaskNumber from tblservicetask where lngServiceTaskID = ?";
                                    cmd = new OleDbCommand(qry1, conn);
                                    // The source note's record link id is bound as the task id.
                                    // The task number found is used only in the archive message
                                    // and stays empty when no task matches.
                                    cmd.Parameters.AddWithValue("@lngServiceTaskID", sRecordLinkId);
                                    string sTaskNumber = string.Empty;
                                    using (OleDbDataReader dr = cmd.ExecuteReader())
                                    {
                                        if (dr.Read())
                                            if (dr["strServiceTaskNumber"] != DBNull.Value)
                                                sTaskNumber = dr["strServiceTaskNumber"].ToString();
                                    }

                                    // Check for User Defined Events
                                    string qry2 = "SELECT  tblEventDefinitions.lngEventID, tblEventDefinitions.lngActionID " +
                                        " FROM tblEventDefinitions " +
                                        " WHERE ysnActive = " + s_bool_true + " AND lngEventTypeID = " + cEventNotification.EventType_NoteAdded;

                                    OleDbCommand cmd2 = new OleDbCommand(qry2, conn);
                                    List<cEventNotification> eventDefinitions = new List<cEventNotification>();

                                    // Definitions are loaded fresh for each email.
                                    using (OleDbDataReader dr2 = cmd2.ExecuteReader())
                                    {
                                        while (dr2.Read())
                                        {
                                            cEventNotification eventDefinition = new cEventNotification();
                                            if (dr2["lngEventID"] != DBNull.Value)
                                            {
                                                eventDefinition.lngEventID = Convert.ToInt32(dr2["lngEventID"]);
                                            }
                                            if (dr2["lngActionID"] != DBNull.Value)
                                            {
                                                eventDefinition.lngActionID = Convert.ToInt32(dr2["lngActionID"]);
                                            }

                                            eventDefinitions.Add(eventDefinition);
                                        }
                                    }

                                    // Every active note-added definition gets a row whatever its
                                    // action, unlike TaskSLA, which writes email actions only.
                                    foreach (cEventNotification eventDefinition in eventDefinitions)
                                    {
                                        // Here sTransactionID holds the new note id while
                                        // intAreaID is still the task area constant.
                                        string qryNotification = string.Format("INSERT INTO tblEventNotifications (lngActionID, lngEventID, dtmDateTimeAdded, sAddedByUser, sTransactionID, intAreaID) VALUES ({0}, {1}, {5}{2:s}{5},'{3}','{4}', {6})", eventDefinition.lngActionID, eventDefinition.lngEventID, DateTime.Now, "Server Console", newNoteId, s_dateChar, cEventNotification.SYS_TASK);
                                        OleDbCommand cmdNotification = new OleDbCommand(qryNotification, conn);
                                        try
                                        {
                                            cmdNotification.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            WriteError(ex.Message);
                                        }

                                    }

                                    // The log line names the source note id, not the newly created
                                    // one.
                                    WriteArchiveEmailManager(string.Format("Note {0} added to Service Task {1} - Customer {2}", noteId, sTaskNumber, sCustomerId));
                                }
                                catch (Exception ex)
                                {
                                    // Rethrown to the per-email handler, which logs it and
                                    // continues with the next email; the finally below closes this
                                    // connection first.
                                    throw ex;
                                }
                                finally
                                {
                                    conn.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteError(string.Format("db.EmailManager(): {0}", ex.Message));
                        }
                    }

                    // Acknowledge all TaskEmailData
                    try
                    {
                        // Sent once for the full array, including entries whose processing failed.
                        myService.AcknowledgeTaskEmails(taskEmails);
                    }
                    catch (Exception ex) // catch any exceptions
                    {
                        WriteError(string.Format("dbEmailManager() AcknowledgeTaskEmails: {0}", ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteError(string.Format("db.EmailManager(): {0}", ex.Message));
            }
        }

        public static bool IsUserMeterCenterActive()
        {
            bool _return = false;

            return _return;
        }
        
        #region [EMAIL VALIDATION CHANGES]
        /// <summary>
        /// Fetches delivery events as JSON from the configured status URL, using MSUserID as the
        /// licenseId query value. GetFromJsonAsync throws HttpRequestException on a non-success
        /// status and JsonException on malformed JSON; both are left for the caller. A new
        /// HttpClient is created and disposed for each call.
        /// </summary>
        static async Task<List<EmailStatus>> GetEmailStatus(int licenseId)
        {
            using (HttpClient client = new HttpClient())
            {
                return await client.GetFromJsonAsync<List<EmailStatus>>($"{Properties.Settings.Default.EmailStatusUrl}?licenseId={MSUserID}");
            }
        }
        #endregion



        /// <summary>
        /// Compares the equipment already registered on the meter reading service with active local
        /// equipment and uploads the local serial numbers the service lacks. It builds a NOT IN
        /// filter from the service's list, reads the matching local rows, removes duplicates and
        /// sends them in batches of 50. Errors from the initial service call aren't caught here and
        /// reach the caller. Database errors and per-batch upload errors are logged.
        /// </summary>
        public static void RunInitialCheckWebService()
        {
            using (MiracleServiceNotification.serviceReferenceMeterCenter.MeterReadingServiceClient myService = new MiracleServiceNotification.serviceReferenceMeterCenter.MeterReadingServiceClient("WSHttpBinding_IMeterReadingService"))
            {
                myService.ClientCredentials.Windows.ClientCredential.UserName = Properties.Settings.Default.MeterCenterUserName;
                myService.ClientCredentials.Windows.ClientCredential.Password = Properties.Settings.Default.MeterCenterPassword;

                MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData[] eqDevices = myService.GetEquipmentsForUser(MSUserID.ToString());

                // For Logging the Currently uploaded Devices;
                String sEquipmentOnMeterCenter = string.Empty;
                string equipmentIn = string.Empty;
                foreach (MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData equip in eqDevices)
                {
                    // One string is for the archive log and the other becomes the SQL filter.
                    // Apostrophes are doubled, so a serial written O'B is quoted as 'O''B'.
                    sEquipmentOnMeterCenter += string.Format("{0}; {1}", equip.StrSerialNumber.Trim(), Environment.NewLine);
                    equipmentIn += $"'{equip.StrSerialNumber.Trim().Replace("'", "''")}',";
                }

                // With no equipment on the service, only the active filter is added.
                if (!String.IsNullOrEmpty(equipmentIn))
                {
                    // With items present, the clause excludes their serials and keeps only active
                    // rows; the trailing comma left by the loop is still in place at this point.
                    equipmentIn = string.Format("WHERE strSerialNumber not in ({0}) and ysnActive = {1}", equipmentIn, s_bool_true);
                }
                else
                {
                    equipmentIn = string.Format("WHERE ysnActive = {0}", s_bool_true);
                }

                // Drops that trailing comma: ('A','B',) becomes ('A','B'). With no serials the
                // clause has no list, and the replace changes nothing.
                equipmentIn = equipmentIn.Replace(",)", ")");

                WriteArchiveMeterCenter(string.Format("Equipment found in Meter Center {1} {0} {1}", string.IsNullOrEmpty(sEquipmentOnMeterCenter) ? "None" : sEquipmentOnMeterCenter, Environment.NewLine));
                
                List<MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData> listofEquip = new List<MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData>();
                using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                {
                    // If reading fails partway, the error is logged and whatever was collected
                    // before it is still uploaded below.
                    string qry2 = "SELECT strSerialNumber FROM tblServiceEquipment " + equipmentIn;

                    try
                    {
                        conn.Open();
                        OleDbCommand cmd2 = new OleDbCommand(qry2, conn);

                        using (OleDbDataReader dr2 = cmd2.ExecuteReader())
                        {
                            while (dr2.Read())
                            {
                                if (dr2["strSerialNumber"] != DBNull.Value)
                                {
                                    // Serials are trimmed before comparison and upload, so values
                                    // that differ only by surrounding spaces count as one.
                                    string serialNumber = dr2["strSerialNumber"].ToString().Trim();
                                    // check if the serial number already exist in the list object
                                    MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData val = null;
                                    try
                                    {
                                        // First throws InvalidOperationException when nothing
                                        // matches. That is caught and leaves val null, so only a
                                        // serial not yet listed is added. The comparison is on
                                        // trimmed, case-sensitive text.
                                        val = listofEquip.First(eq => eq.StrSerialNumber.Trim() == serialNumber.Trim());
                                    }
                                    catch (Exception ex)
                                    { }

                                    if (val == null)
                                    {
                                        // Only the serial comes from the database; each entry also
                                        // carries the current user id, the current time and an
                                        // active flag.
                                        listofEquip.Add(new MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData()
                                        {
                                            StrSerialNumber = serialNumber,
                                            StrUserID = MSUserID.ToString(),
                                            DtmLastUpdate = DateTime.Now,
                                            YsnActive = true
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteError(string.Format("db.RunInitialCheckWebService(): {0} ", ex.Message, qry2));
                    }
                    finally
                    {
                        conn.Close();
                    }
                }

                // send the list object to the Web Service
                if (listofEquip.Count > 0)
                {
                    string sEquipmentToUpload = string.Empty;
                    foreach (MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData equipment in listofEquip)
                    {
                        sEquipmentToUpload = sEquipmentToUpload + equipment.StrSerialNumber + ";" + Environment.NewLine;
                    }

                    // The full upload list is archived before any batch is sent, so the log shows
                    // what was attempted even if uploads then fail.
                    WriteArchiveMeterCenter(string.Format("New list of Equipment to upload: {1} {0} {1}", sEquipmentToUpload, Environment.NewLine));


                    // serialise calls one at a time
                    int iCalls = 1;
                    int last_call_size = 0;

                    // Uploads go in batches of 50. For example, 120 items give 3 calls: 50, 50 and
                    // 20. 100 items give 2 calls of 50, and 30 items give 1 call of 30.
                    if (listofEquip.Count > 50)
                    {
                        iCalls = (listofEquip.Count + 49) / 50;
                        last_call_size = listofEquip.Count - (iCalls - 1) * 50;
                    }
                    else
                    {
                        last_call_size = listofEquip.Count;
                    }

                    // Every call except the last takes exactly 50 items starting at iCall * 50.
                    // The last takes last_call_size, which is always at least 1 because this block
                    // runs only for a non-empty list.
                    for (int iCall = 0; iCall < iCalls; iCall++)
                    {
                        MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData[] newEquipment = null;
                        if (iCall == iCalls - 1)
                        {
                            if (last_call_size > 0)
                            {
                                newEquipment = listofEquip.GetRange(iCall * 50, last_call_size).ToArray();
                            }
                        }
                        else
                        {
                            newEquipment = listofEquip.GetRange(iCall * 50, 50).ToArray();
                        }
                        try
                        {
                            // Any result containing FAIL, in any letter case, is logged as an
                            // error; anything else is archived. An exception in one batch doesn't
                            // stop the later batches.
                            string sResult = myService.InsertNewEquipments(newEquipment, MSUserID.ToString());
                            if (sResult.ToUpper().Contains("FAIL"))
                            {
                                WriteError(string.Format("db.RunInitialCheckWebService:{0}", sResult));
                            }
                            else
                            {
                                WriteArchiveMeterCenter(sResult);
                            }
                        }
                        catch (Exception ex) // catch any exceptions
                        {
                            WriteError(string.Format("{0} Error while sending Equipment ", ex.Message));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the refresh interval from tblPreferencesEmail after preparing the user connection
        /// string. When that succeeds, the stored value replaces the initial 10000. On error the
        /// failure is logged and a new exception is thrown instead of returning a value.
        /// </summary>
        public static int getEmailStatusInterval()
        {
            int iVal = 10000;
            try
            {
                getUserConnectionString();
                iVal = getDataFieldInt("select intRefreshInterval from tblPreferencesEmail");
            }
            catch (Exception ex) // catch any exceptions
            {
                WriteError(string.Format("db.getEmailStatusInterval():  {0}", ex.Message));
                throw new Exception("db.getEmailStatusInterval(): {0}" + ex.Message);
            }

            return iVal;
        }
        /// <summary>
        /// Fetches the latest email events and, for each one, writes a row to tblLogEmailActivity
        /// and then stamps the status and time on the record it belongs to. Being async void, it
        /// returns to its caller at the first await and can't be awaited; its errors are handled
        /// only by its own catch.
        /// </summary>
        public async static void GetLatestEmailStatus()
        {
            int iSource = 1;
            string sTableName = "";
            string sWhere = "";


            // The connection is opened before the HTTP fetch and stays open across the await.
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    conn.Open();

                    // fetch latest email status
                    List<EmailStatus> lstStatus = await GetEmailStatus(MSUserID);

                    // A null list, from a JSON body of null, would throw here and be logged by the
                    // outer catch.
                    foreach (EmailStatus s in lstStatus)
                    {
                        // Enum.Parse matches names case-sensitively and throws on an unknown or
                        // null status. That exception is caught only by the outer catch, so the
                        // rest of the list is skipped.
                        EmailStatusEnum status = (EmailStatusEnum)Enum.Parse(typeof(EmailStatusEnum), s.EventStatus);
                        // insert into local logEmailActivity
                        string qry = "INSERT INTO tblLogEmailActivity (AreaId, LinkId, intEmailStatus, dtmEmailStatus, intSource, sUser, sTo, sSubject) " +
                            "VALUES (?, ?, ?, ?, ?, ?, ?, ?)";

                        // Parameters bind by position to the question marks, so the AddWithValue
                        // order must follow the column list. A null link, address or subject is
                        // stored as an empty string.
                        OleDbCommand cmdInsertLog = new OleDbCommand(qry, conn);
                        cmdInsertLog.Parameters.AddWithValue("@AreaId", s.AreaId);
                        cmdInsertLog.Parameters.AddWithValue("@LinkId", s.LinkId ?? string.Empty);
                        cmdInsertLog.Parameters.AddWithValue("@intEmailStatus", (int)status);
                        cmdInsertLog.Parameters.Add("@dtmEmailStatus", OleDbType.Date).Value = s.EventDateTime;
                        cmdInsertLog.Parameters.AddWithValue("@intSource", iSource);
                        cmdInsertLog.Parameters.AddWithValue("@sUser", "SendGrid");
                        cmdInsertLog.Parameters.AddWithValue("@sTo", s.Email ?? string.Empty);
                        cmdInsertLog.Parameters.AddWithValue("@sSubject", s.EmailSubject ?? string.Empty);
                        // A failed log insert is logged and does not stop the update of the main
                        // record.
                        try
                        {
                            cmdInsertLog.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            WriteError(ex.Message);
                        }

                        // update main transaction
                        switch (s.AreaId)
                        {
                            // Each area maps to its table and key column. LinkId is matched
                            // against lngID, lngSECID or lngServiceTaskID, and for purchase orders
                            // against strPONumber.
                            case cEventNotification.SYS_INV:
                                sTableName = "tblInvoice";
                                sWhere = "lngID = ?";
                                break;

                            case cEventNotification.SYS_PO:
                                sTableName = "tblPO";
                                sWhere = "strPONumber = ?";
                                break;

                            case cEventNotification.SYS_SO:
                                sTableName = "tblSalesOrder";
                                sWhere = "lngID = ?";
                                break;

                            case cEventNotification.SYS_SEC:
                                sTableName = "tblServiceEquipmentContract";
                                sWhere = "lngSECID = ?";
                                break;

                            case cEventNotification.SYS_TASK:
                                sTableName = "tblServiceTask";
                                sWhere = "lngServiceTaskID = ?";
                                break;

                            default:
                                // Any other area has no record to update; the status is only logged.
                                continue;
                        }

                        // sEmailStatusUser is cleared on every update. The three parameters below
                        // fill the status, date and key placeholders in that order.
                        qry = string.Format("UPDATE {0} SET sEmailStatusUser = NULL, intEmailStatus = ?, dtmEmailStatus = ? WHERE {1}",
                            sTableName, sWhere);

                        OleDbCommand cmdUpdateTrans = new OleDbCommand(qry, conn);
                        cmdUpdateTrans.Parameters.AddWithValue("@intEmailStatus", (int)status);
                        cmdUpdateTrans.Parameters.Add("@dtmEmailStatus", OleDbType.Date).Value = s.EventDateTime;
                        cmdUpdateTrans.Parameters.AddWithValue("@LinkId", s.LinkId ?? string.Empty);
                        try
                        {
                            // A failed update is logged and the next event is still processed.
                            cmdUpdateTrans.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            WriteError(ex.Message);
                        }

                    }
                }
                catch(Exception ex)
                {
                    WriteError(string.Format("{0} Error while checking for latest email status ", ex.Message));
                }
                
            }
        }

        /// <summary>
        /// Looks up the SMS opt-in state of each distinct provider phone at the configured HTTP
        /// endpoint and writes the result to tblProviders.SMSStatus. Lookups run while the provider
        /// reader is still open, and the collected updates run only after it closes. As async void
        /// it can't be awaited by its caller; its errors are logged inside.
        /// </summary>
        public async static void GetOptInSMSStatus()
        {
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    conn.Open();

                    // DISTINCT collapses duplicates as stored, so one lookup serves every provider
                    // with that exact phone text, while different formats of the same number are
                    // looked up separately.
                    string qry = "SELECT DISTINCT ProviderPhone FROM tblProviders WHERE ProviderPhone is not null ";
                    
                    List<String> updateQrys = new List<String>() ;
                    OleDbCommand cmdTechPhonenumbers = new OleDbCommand(qry, conn);
                    using (OleDbDataReader reader = cmdTechPhonenumbers.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["ProviderPhone"] != DBNull.Value)
                            {
                                string phoneNumber = reader["ProviderPhone"].ToString().Trim();
                                // Every non-digit is stripped and a leading 1 is added, so '(555)
                                // 123-4567' is sent as 15551234567.
                                string phoneNumberCountryCode = Regex.Replace(phoneNumber, "[^0-9]", "");
                                phoneNumberCountryCode = "1" + phoneNumberCountryCode;
                                
                                // This sets TLS 1.2 for the whole process, not just this request,
                                // and it is set again for every phone.
                                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                string cloudStatus;
                                using (HttpClient httpClient = new HttpClient())
                                {
                                    // A failed lookup is logged, and the other phones are still
                                    // looked up and updated.
                                    try
                                    {
                                        // The digits-only number is appended directly as the
                                        // phoneNumber query value.
                                        cloudStatus = await httpClient.GetStringAsync($"{Properties.Settings.Default.OptInSMSStatusUrl}?phoneNumber={phoneNumberCountryCode}");
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteError(string.Format("{0} Error while checking for SMS Status OptIn ", ex.Message));
                                        continue;
                                    }
                                }
                                
                                // Exact, case-sensitive replies map 'yes' to 1 and 'stop' to 2.
                                // Any other non-empty reply stores 3, and an empty reply leaves
                                // that provider's status unchanged.
                                int smsOptInStatus = 3;
                                if (!String.IsNullOrEmpty(cloudStatus))
                                {
                                    if (cloudStatus == "yes")
                                    {
                                        smsOptInStatus = 1;
                                    }
                                    else if (cloudStatus == "stop")
                                    {
                                        smsOptInStatus = 2;
                                    }
                                    
                                    // The update matches on the trimmed phone text with
                                    // apostrophes doubled, so every provider row holding that
                                    // exact text gets the same status.
                                    updateQrys.Add(string.Format("UPDATE tblProviders set SMSStatus = {0} WHERE ProviderPhone = '{1}'", smsOptInStatus, phoneNumber.Replace("'", "''")));
                                }
                            }
                        }
                    }
                    
                    // Updates run one at a time after the reader is disposed; a failing one is
                    // logged and the rest still run.
                    foreach (String update_qry in updateQrys)
                    {                        
                        OleDbCommand cmdUpdateSMSStatus = new OleDbCommand(update_qry, conn);
                        try
                        {
                            cmdUpdateSMSStatus.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            WriteError(ex.Message);
                        }
                    }

                    
                
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("{0} Error while checking for SMS Status OptIn ", ex.Message));
                }

            }
        }
    }
}

/// <summary>
/// Shape of one email event as returned by the status endpoint. GetFromJsonAsync uses web defaults,
/// so JSON names such as areaId bind to these properties case-insensitively.
/// </summary>
public class EmailStatus
{
    /// <summary>
    /// Selects the table and key column updated in GetLatestEmailStatus; an area with no case there
    /// is logged only.
    /// </summary>
    public int AreaId { get; set; }
    /// <summary>
    /// The key of the record in the table chosen by AreaId; a null value is written as an empty
    /// string.
    /// </summary>
    public string LinkId { get; set; }
    /// <summary>
    /// Must name an EmailStatusEnum member exactly, or Enum.Parse fails in GetLatestEmailStatus.
    /// </summary>
    public string EventStatus { get; set; }
    /// <summary>
    /// Stored as the status time both in the log row and on the main record.
    /// </summary>
    public DateTime EventDateTime { get; set; }
    public string Email { get; set; }
    public string EmailSubject { get; set; }
}
