/*
 * Reads service task and service equipment contract data through OleDb and builds dictionaries
 * that map pipe-wrapped tokens such as |SHIPTO| to values, mostly recipient e-mail addresses. It
 * also returns attachment path lists, reads a per-task customer notification flag and inserts rows
 * into the e-mail activity log. Each method opens its own connection from ConnectionString, runs
 * its queries one after another on that connection and closes it in finally. Failures go to
 * WriteError. The task methods then rethrow a new Exception carrying the message, while
 * getKeyWordsSEC, getKeyWordsSECRecipientList and AddSentEmailActivity swallow the error and
 * return whatever was gathered.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace MiracleServiceNotification
{
    static public partial class db
    {
        /// <summary>
        /// Builds the recipient token map for one service task. The task's first joined row
        /// supplies the created user, the ship-to customer, two salesperson names and the requester
        /// id, and later queries turn these into e-mail addresses. When no error occurs, every
        /// token except |CREATEDUSER| is added, holding an empty string if nothing is found;
        /// |CREATEDUSER| is absent when the task has no created user. List tokens append each
        /// address plus ';', so two technicians give 'A;B;' with a trailing separator.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsServiceTaskRecipientList(string sTransactionID)
        {
            Dictionary<string, string> oDictionary = new Dictionary<string, string>();

            // |TASKID| is set from the argument before any query runs, so it holds the raw id even
            // when no task row exists.
            oDictionary.Add("|TASKID|", sTransactionID);

            using (OleDbConnection oConnection = new OleDbConnection(ConnectionString))
            {
                try
                {
                    oConnection.Open();

                    // The joins reach the customer through the request's strShipTo, and the
                    // product salesman through the task's equipment and its tblMCMN row. The LEFT
                    // JOINs keep the task row when those links are missing, leaving their columns
                    // DBNull. The INNER JOIN to tblServiceRequest means a task without a request
                    // returns no row at all.
                    string sSQL = " SELECT tblServiceTask.strServiceTaskNumber, tblServiceTask.lngServiceRequestID, tblServiceTask.sCreatedUser, tblCustomers.CustomerID, tblCustomers.strSalesperson, tblCustomers.EMail, tblMCMN.strSalesman, tblServiceRequest.lngRequesterID " +
                                  " FROM (((((((tblServiceTask INNER JOIN tblServiceRequest ON tblServiceRequest.lngServiceRequestID = tblServiceTask.lngServiceRequestID) " +
                                  " LEFT JOIN tblRequester ON tblServiceRequest.lngRequesterID = tblRequester.RequesterID) " +
                                  " LEFT JOIN tblCustomers ON tblServiceRequest.strShipTo = tblCustomers.CustomerID) " +
                                  " LEFT JOIN tblServiceTaskType ON tblServiceTask.lngServiceTaskTypeID = tblServiceTaskType.lngServiceTaskTypeID) " +
                                  " LEFT JOIN tblServiceEquipment ON tblServiceTask.lngSEID = tblServiceEquipment.lngSEID) " +
                                  " LEFT JOIN tblMCMN ON tblServiceEquipment.lngMCMNID = tblMCMN.lngMCMNID) " +
                                  " LEFT JOIN tblServiceRequestType ON tblServiceRequest.lngServiceRequestTypeID = tblServiceRequestType.lngServiceRequestTypeID)  " +
                                  " WHERE tblServiceTask.lngServiceTaskID = ?";

                    OleDbCommand oCommand = new OleDbCommand(sSQL, oConnection);
                    // OleDb binds '?' placeholders by position, not by name, so the parameters
                    // must be added in the order their '?' markers appear in the SQL text.
                    oCommand.Parameters.AddWithValue("?", sTransactionID);

                    // These defaults stand when the task row is missing or a column is DBNull.
                    // Empty salesperson names still drive the Salesman lookups below, and -1 as
                    // the requester id makes the requester query get skipped.
                    string sCreatedUser = string.Empty;
                    string sSalesperson = string.Empty;
                    string sProductSalesperson = string.Empty;
                    string sCustomer = string.Empty;
                    string sShipToCustomerEmail = string.Empty;
                    int lngRequesterID = -1;

                    // bFound is reused by every lookup below to mean that a non-null value was
                    // read. It is reset before each lookup except the created-user one, which
                    // starts from this initial false.
                    bool bFound = false;

                    string sTechEmails;
                    string sEquipmentEmail;
                    string sRequestorEmail;
                    string sMultiEquipmentEmail;

                    // Each reader is disposed by its using block before the next command runs,
                    // because every query in this method shares the one open connection.
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        // Only the first row is read; if the joins yield several rows for the
                        // task, the rest are ignored.
                        if (reader.Read())
                        {
                            if (reader["sCreatedUser"] != DBNull.Value)
                            {
                                sCreatedUser = reader["sCreatedUser"].ToString();
                            }
                            if (reader["CustomerID"] != DBNull.Value)
                            {
                                sCustomer = reader["CustomerID"].ToString();
                            }
                            if (reader["strSalesperson"] != DBNull.Value)
                            {
                                sSalesperson = reader["strSalesperson"].ToString();
                            }
                            if (reader["EMail"] != DBNull.Value)
                            {
                                sShipToCustomerEmail = reader["EMail"].ToString();
                            }
                            if (reader["strSalesman"] != DBNull.Value)
                            {
                                sProductSalesperson = reader["strSalesman"].ToString();
                            }
                            if (reader["lngRequesterID"] != DBNull.Value)
                            {
                                lngRequesterID = Convert.ToInt32(reader["lngRequesterID"]);
                            }
                        }
                    }

                    // 1. Ship To CustomerEmail field
                    if (!string.IsNullOrEmpty(sShipToCustomerEmail))
                    {
                        // |SHIPTO| is always added, using an empty string rather than leaving the
                        // key missing.
                        oDictionary.Add("|SHIPTO|", sShipToCustomerEmail);
                    }
                    else
                    {
                        oDictionary.Add("|SHIPTO|", "");
                    }

                    // 2. CreatedUser Email
                    if (!string.IsNullOrEmpty(sCreatedUser))
                    {
                        // The created user's address is looked up first in tblProviders by
                        // provider name. tblSecurityUserSettings is tried by user name only if
                        // that first lookup gives no row or a null e-mail.
                        sSQL = "SELECT strEmail FROM tblProviders WHERE ProviderName = ?";
                        oCommand.CommandText = sSQL;
                        oCommand.Parameters.Clear();
                        oCommand.Parameters.AddWithValue("?", sCreatedUser);
                        using (OleDbDataReader reader = oCommand.ExecuteReader())
                        {
                            // A row whose strEmail is DBNull counts as not found, so the fallback
                            // query still runs.
                            if (reader.Read())
                                if (reader["strEmail"] != DBNull.Value)
                                {
                                    oDictionary.Add("|CREATEDUSER|", reader["strEmail"].ToString());
                                    bFound = true;
                                }
                        }

                        // Only CommandText changes for the fallback, so the parameter bound just
                        // above still fills its single '?' with sCreatedUser.
                        sSQL = "SELECT sUserEmail FROM tblSecurityUserSettings WHERE sUserName = ?";
                        oCommand.CommandText = sSQL;
                        if (!bFound)
                        {
                            using (OleDbDataReader reader = oCommand.ExecuteReader())
                            {
                                if (reader.Read())
                                    if (reader["sUserEmail"] != DBNull.Value)
                                    {
                                        oDictionary.Add("|CREATEDUSER|", reader["sUserEmail"].ToString());
                                        bFound = true;
                                    }
                            }
                        }

                        // The empty |CREATEDUSER| default exists only inside this branch; when
                        // sCreatedUser is empty the key is never added.
                        if (!bFound)
                            oDictionary.Add("|CREATEDUSER|", "");
                    }

                    // 3. Salesperson Email
                    sSQL = string.Format("SELECT strEmail FROM Salesman WHERE Salesman = '{0}'", sSalesperson.Replace("'", "''"));
                    // The salesperson name is embedded as a quoted literal with each single quote
                    // doubled, so a name like AB'C becomes 'AB''C'. An empty name searches for
                    // Salesman = ''.
                    oCommand.CommandText = sSQL;
                    // This drops the created-user or task-id parameter left on the reused command,
                    // since this text has no '?' for it.
                    oCommand.Parameters.Clear();
                    bFound = false;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader["strEmail"] != DBNull.Value)
                            {
                                oDictionary.Add("|SALESPERSON|", reader["strEmail"].ToString());
                                bFound = true;
                            }
                        }
                    }

                    if (!bFound)
                        oDictionary.Add("|SALESPERSON|", "");

                    // 4. Product Salesperson Email
                    sSQL = string.Format("SELECT strEmail FROM Salesman WHERE Salesman = '{0}'", sProductSalesperson.Replace("'", "''"));
                    // The parameter list is still empty from the previous Clear, which matches
                    // this text, which also has no placeholder.
                    oCommand.CommandText = sSQL;
                    bFound = false;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader["strEmail"] != DBNull.Value)
                            {
                                oDictionary.Add("|PRODUCTSALESPERSON|", reader["strEmail"].ToString());
                                bFound = true;
                            }
                        }
                    }

                    if (!bFound)
                        oDictionary.Add("|PRODUCTSALESPERSON|", "");

                    // 5. Link to the Bill To Customer and Email
                    sSQL = "SELECT tblBillTo.BillToID, tblCustomers.EMail FROM tblBillTo " +
                                            "LEFT JOIN tblCustomers on tblBillTo.BillToID = tblCustomers.CustomerID " +
                                            "WHERE tblBillTo.CustomerID = ?";
                    oCommand.CommandText = sSQL;
                    oCommand.Parameters.Clear();
                    // sCustomer is empty when the task has no ship-to customer, so the query then
                    // matches only tblBillTo rows whose CustomerID is an empty string.
                    oCommand.Parameters.AddWithValue("?", sCustomer);
                    string sBillToCustomerEmail = string.Empty;
                    bFound = false;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        // A ship-to customer can have several bill-to rows, and each non-null
                        // address is appended with ';', so bill-tos with addresses A and B give
                        // 'A;B;'. The LEFT JOIN gives DBNull for bill-to ids that have no customer
                        // row, and those are skipped.
                        while (reader.Read())
                        {
                            if (reader["Email"] != DBNull.Value)
                            {
                                sBillToCustomerEmail += string.Format("{0};", reader["Email"]);
                                bFound = true;
                            }
                        }
                    }

                    if (bFound)
                    {
                        oDictionary.Add("|BILLTO|", sBillToCustomerEmail);
                    }
                    else
                    {
                        oDictionary.Add("|BILLTO|", "");
                    }

                    // 6. Link to the Assigned technicains Email
                    sSQL = " SELECT tblServiceTaskTech.strProviderID, tblProviders.ProviderName, tblProviders.strEmail " +
                "FROM tblProviders INNER JOIN tblServiceTaskTech ON tblProviders.ProviderID = tblServiceTaskTech.strProviderID " +
                "WHERE tblServiceTaskTech.lngServiceTaskID = ?";

                    // A new command object starts with an empty parameter list, so only this
                    // query's task-id parameter is bound.
                    oCommand = new OleDbCommand(sSQL, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID);
                    sTechEmails = string.Empty;
                    bFound = false;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["strEmail"] != DBNull.Value)
                            {
                                sTechEmails += reader["strEmail"]?.ToString() + ";";
                                bFound = true;
                            }
                        }
                    }

                    if (bFound)
                    {
                        oDictionary.Add("|TECHASSIGNED|", sTechEmails);
                        // |TECHID| carries the same address list as |TECHASSIGNED|, not provider
                        // ids.
                        oDictionary.Add("|TECHID|", sTechEmails);
                    }
                    else
                    {
                        oDictionary.Add("|TECHASSIGNED|", "");
                        oDictionary.Add("|TECHID|", "");
                    }

                    // 7. Link to the previous technician assignment of the rescheduled task.
                    string sSQLRescheduled = "SELECT lngServiceTaskID FROM tblServiceTask WHERE lngRescheduledTaskID = ?";
                    // This finds a task whose lngRescheduledTaskID points at this task. Only the
                    // first returned row is used, and -1 means no such task exists.
                    oCommand = new OleDbCommand(sSQLRescheduled, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID);
                    int lngServiceTaskID = -1;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader["lngServiceTaskID"] != DBNull.Value)
                            {
                                lngServiceTaskID = Convert.ToInt32(reader["lngServiceTaskID"]);
                            }
                        }
                    }

                    // Only get old task tech Email if met the if condition.
                    if (lngServiceTaskID != -1)
                    {
                        // lngServiceTaskID is an int read from the database, and it is appended
                        // straight into the SQL text. No '?' is used, so the command needs no
                        // parameters.
                        string sSQLGetOldTechEmail = " SELECT tblServiceTaskTech.strProviderID, tblProviders.ProviderName, tblProviders.strEmail " +
                                   "FROM tblProviders INNER JOIN tblServiceTaskTech ON tblProviders.ProviderID = tblServiceTaskTech.strProviderID " +
                                   "WHERE tblServiceTaskTech.lngServiceTaskID = " + lngServiceTaskID;
                        var oRescheduledTechCommand = new OleDbCommand(sSQLGetOldTechEmail, oConnection);
                        string sRescheduledTechEmails = string.Empty;
                        using (OleDbDataReader reader = oRescheduledTechCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader["strEmail"] != DBNull.Value)
                                {
                                    sRescheduledTechEmails += reader["strEmail"]?.ToString() + ";";
                                }
                            }
                        }

                        // The accumulated string is added as is; it is already empty when that
                        // task has no technicians or all their e-mails are null.
                        oDictionary.Add("|TECHIDRESCHEDULED|", sRescheduledTechEmails);
                    }
                    else
                    {
                        oDictionary.Add("|TECHIDRESCHEDULED|", string.Empty);
                    }

                    // 8. Link to the requestor email
                    sRequestorEmail = string.Empty;
                    // lngRequesterID stays -1 when the task row or its requester id was missing,
                    // and then the lookup is skipped.
                    if (lngRequesterID != -1)
                    {
                        string sSQLRequestor = "SELECT strRequesterEmail FROM tblRequester WHERE RequesterID = " + lngRequesterID;
                        var oRequestorCommand = new OleDbCommand(sSQLRequestor, oConnection);
                        using (OleDbDataReader reader = oRequestorCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                if (reader["strRequesterEmail"] != DBNull.Value)
                                {
                                    sRequestorEmail = reader["strRequesterEmail"].ToString();
                                }
                            }
                        }
                    }
                    // This is added in every case, so |REQUESTER| is empty for a missing
                    // requester, a missing requester row or a null e-mail.
                    oDictionary.Add("|REQUESTER|", sRequestorEmail);

                    // 9. Link to the equipment contact email
                    string sSQLEmail = " select strSEEmail from tblServiceEquipment e inner join tblservicetask t on e.lngSEID = t.lngSEID where t.lngServiceTaskID = ?";

                    // The INNER JOIN returns no row when the task has no equipment, which leaves
                    // |EQUIPMENTEMAIL| empty.
                    oCommand = new OleDbCommand(sSQLEmail, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID);
                    sEquipmentEmail = string.Empty;
                    bFound = false;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader["strSEEmail"] != DBNull.Value)
                            {
                                sEquipmentEmail = reader["strSEEmail"].ToString();
                                bFound = true;
                            }
                        }
                    }

                    if (bFound)
                    {
                        oDictionary.Add("|EQUIPMENTEMAIL|", sEquipmentEmail);
                    }
                    else
                    {
                        oDictionary.Add("|EQUIPMENTEMAIL|", "");
                    }

                    // This gathers the contact e-mails of the task's additional equipment in
                    // tblServiceTaskSEMulti. DISTINCT collapses shared addresses, so three pieces
                    // with A, A and B give A and B, each followed by ';', in whatever order the
                    // rows come back.
                    sSQLEmail = " select distinct strSEEmail from tblServiceTaskSEMulti em inner join tblServiceEquipment e on em.lngSEID = e.lngSEID where em.lngServiceTaskID = ?";
                    oCommand = new OleDbCommand(sSQLEmail, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID);
                    sMultiEquipmentEmail = string.Empty;
                    bFound = false;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["strSEEmail"] != DBNull.Value)
                            {
                                sMultiEquipmentEmail += reader["strSEEmail"]?.ToString() + ";";
                                bFound = true;
                            }
                        }
                    }

                    if (bFound)
                    {
                        oDictionary.Add("|EQUIPMENTMULTIEMAIL|", sMultiEquipmentEmail);
                    }
                    else
                    {
                        oDictionary.Add("|EQUIPMENTMULTIEMAIL|", "");
                    }
                }
                catch (Exception ex)
                {
                    // The caught exception is logged, then replaced by a new Exception built from
                    // its message alone, with no inner exception attached.
                    WriteError(string.Format("getKeyWordsServiceTaskRecipientList(string): {0}", ex.Message));
                    throw new Exception(string.Format("getKeyWordsServiceTaskRecipientList(string): {0}", ex.Message));
                }
                finally
                {
                    oConnection.Close();
                }
            }

            // This line is reached only when no exception occurred, because the catch always
            // throws.
            return oDictionary;
        }

        /// <summary>
        /// Reads ysnEnableMFTCCustNotifications for one task and returns it as a bool. A missing
        /// task or a DBNull value yields false. Errors are logged and rethrown.
        /// </summary>
        public static bool getCustomerNotificationFlag(string sTransactionID)
        {
            bool ysnEnableMFTCCustNotifications = false;
            using (OleDbConnection oConnection = new OleDbConnection(ConnectionString))
            {
                try
                {
                    oConnection.Open();
                    string sSQL = " select ysnEnableMFTCCustNotifications from tblServiceTask where lngServiceTaskID = ?";
                    OleDbCommand oCommand = new OleDbCommand(sSQL, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID);
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader["ysnEnableMFTCCustNotifications"] != DBNull.Value)
                            {
                                // For a numeric value, Convert.ToBoolean gives false for 0 and
                                // true for anything else.
                                ysnEnableMFTCCustNotifications = Convert.ToBoolean(reader["ysnEnableMFTCCustNotifications"]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("getKeyWordsServiceTaskRecipientList(string): {0}", ex.Message));
                    throw new Exception(string.Format("getKeyWordsServiceTaskRecipientList(string): {0}", ex.Message));
                }
                finally
                {
                    oConnection.Close();
                }
            }

            return ysnEnableMFTCCustNotifications;
        }
        /// <summary>
        /// Lists the full file paths of documents stored against a transaction, keeping only rows
        /// with iAreaID 4 and intPrivacyLevel 1. A null id is bound as an empty string. Each row
        /// yields its folder followed by its file name, and errors are logged and rethrown.
        /// </summary>
        public static List<string> getTaskAttachment(string sTransactionID)
        {
            List<string> oAttachmentsList = new List<string>();

            using (OleDbConnection oConnection = new OleDbConnection(ConnectionString))
            {
                try
                {
                    oConnection.Open();

                    // sPath is split at its first '#'. namefile is the text before it, and folder
                    // is the rest with every '#' removed and every occurrence of the file name
                    // deleted. For example, 'a.pdf#D:\docs\' gives namefile 'a.pdf' and folder
                    // 'D:\docs\'. A path with no '#' gives an empty namefile, and the 999 in
                    // SUBSTRING caps how much text is kept.
                    string sSQL = " Select  REPLACE(LEFT(sPath, CHARINDEX('#', sPath)), '#', '') AS namefile, " +
                                    "REPLACE(REPLACE(SUBSTRING(sPath, CHARINDEX('#', sPath), 999), '#', ''), REPLACE(LEFT(sPath, CHARINDEX('#', sPath)), '#', ''), '') AS folder " +
                                    "from tblDocuments where iAreaID = 4 and intPrivacyLevel = 1 and sTransactionID = ?";

                    OleDbCommand oCommand = new OleDbCommand(sSQL, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID ?? string.Empty);

                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        // Every row adds exactly one entry, so duplicate document rows give
                        // duplicate paths.
                        while (reader.Read())
                        {
                            var namefile = string.Empty;
                            var folder = string.Empty;

                            // A null column contributes an empty string, so a row with both
                            // columns null still adds an empty entry.
                            if (reader["namefile"] != DBNull.Value)
                            {
                                namefile += reader["namefile"]?.ToString();
                            }
                            if (reader["folder"] != DBNull.Value)
                            {
                                folder += reader["folder"]?.ToString();
                            }

                            // No separator is inserted between the parts, so the result relies on
                            // folder ending with its own separator, as in 'D:\docs\' + 'a.pdf'.
                            oAttachmentsList.Add(string.Format("{0}{1}", folder, namefile));
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("getKeyWords(string): {0}", ex.Message));
                    throw new Exception(string.Format("getKeyWords(string): {0}", ex.Message));
                }
                finally
                {
                    oConnection.Close();
                }

            }

            return oAttachmentsList;
        }

        /// <summary>
        /// Inserts one tblLogEmailActivity row for a sent e-mail, with intEmailStatus and intSource
        /// fixed at 1 and the local clock as the status time. Null strings are stored as empty
        /// strings. Errors are only logged, so a failed insert never reaches the caller.
        /// </summary>
        public static void AddSentEmailActivity(int AreaId, string LinkId, string User, string To, string Subject)
        {
            using (OleDbConnection oConnection = new OleDbConnection(ConnectionString))
            {
                try
                {
                    oConnection.Open();

                    string sSQL = "INSERT INTO tblLogEmailActivity (AreaId,LinkId,intEmailStatus,dtmEmailStatus, intSource, sUser,sTo,sSubject) VALUES(?, ?, 1, ?, 1, ?, ?, ?)";

                    OleDbCommand oCommand = new OleDbCommand(sSQL, oConnection);
                    // The parameters must follow the order of the '?' markers: AreaId, LinkId,
                    // time, User, To, then Subject. The literal 1 values in the VALUES list are
                    // not parameters.
                    oCommand.Parameters.AddWithValue("?", AreaId);
                    oCommand.Parameters.AddWithValue("?", LinkId ?? string.Empty);
                    // An explicit OleDbType.Date sets the type of this parameter instead of
                    // leaving it to AddWithValue's inference.
                    oCommand.Parameters.Add("?", OleDbType.Date).Value = DateTime.Now;
                    oCommand.Parameters.AddWithValue("?", User ?? string.Empty);
                    oCommand.Parameters.AddWithValue("?", To ?? string.Empty);
                    oCommand.Parameters.AddWithValue("?", Subject ?? string.Empty);
                    oCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("AddSentEmailActivity(int AreaId, string LinkId, string User, string To, string Subject): {0}", ex.Message));
                }
                finally
                {
                    oConnection.Close();
                }

            }
        }

        /// <summary>
        /// Uses the same sPath split and result shape as getTaskAttachment, but keeps documents of
        /// every privacy level for iAreaID 4.
        /// </summary>
        public static List<string> getTaskAttachmentAll(string sTransactionID)
        {
            List<string> oAttachmentsList = new List<string>();

            using (OleDbConnection oConnection = new OleDbConnection(ConnectionString))
            {
                try
                {
                    oConnection.Open();

                    string sSQL = " Select  REPLACE(LEFT(sPath, CHARINDEX('#', sPath)), '#', '') AS namefile, " +
                                    "REPLACE(REPLACE(SUBSTRING(sPath, CHARINDEX('#', sPath), 999), '#', ''), REPLACE(LEFT(sPath, CHARINDEX('#', sPath)), '#', ''), '') AS folder " +
                                    "from tblDocuments where iAreaID = 4 and sTransactionID = ?";

                    OleDbCommand oCommand = new OleDbCommand(sSQL, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID ?? string.Empty);

                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var namefile = string.Empty;
                            var folder = string.Empty;

                            if (reader["namefile"] != DBNull.Value)
                            {
                                namefile += reader["namefile"]?.ToString();
                            }
                            if (reader["folder"] != DBNull.Value)
                            {
                                folder += reader["folder"]?.ToString();
                            }

                            oAttachmentsList.Add(string.Format("{0}{1}", folder, namefile));
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("getKeyWords(string): {0}", ex.Message));
                    throw new Exception(string.Format("getKeyWords(string): {0}", ex.Message));
                }
                finally
                {
                    oConnection.Close();
                }

            }

            return oAttachmentsList;
        }

        /// <summary>
        /// Builds the value tokens for one service equipment contract, looked up by lngSECID. These
        /// cover the end date, contract value, equipment details, ship-to customer and salesperson
        /// name, then the first bill-to id and name. With a contract row, only |SERIALNUMBER|,
        /// |UNITID| and |EQUIPMENTDESC| get empty defaults, and the other tokens are absent when
        /// their column is DBNull. Without a row only |SEC| exists, and errors are logged without
        /// rethrowing.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsSEC(string sTransactionID)
        {
            Dictionary<string, string> oDictionary = new Dictionary<string, string>();

            oDictionary.Add("|SEC|", sTransactionID);

            using (OleDbConnection oConnection = new OleDbConnection(ConnectionString))
            {
                try
                {
                    oConnection.Open();

                    string sSQL = " SELECT tblServiceEquipmentContract.dtmEndDate, tblServiceEquipmentContract.dblTotalContractValue, tblServiceEquipmentContract.lngSEID, tblServiceEquipment.strSerialNumber, tblServiceEquipment.strUnitID, tblServiceEquipment.strDescription, tblCustomers.CompanyName, tblCustomers.CustomerID, tblCustomers.strSalesperson " +
                                  "FROM (tblServiceEquipmentContract LEFT JOIN tblServiceEquipment ON tblServiceEquipmentContract.lngSEID = tblServiceEquipment.lngSEID) LEFT JOIN tblCustomers ON tblServiceEquipmentContract.strCustomerID = tblCustomers.CustomerID  " +
                                  "WHERE tblServiceEquipmentContract.lngSECID = ?";

                    OleDbCommand oCommand = new OleDbCommand(sSQL, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID);

                    string shipto = string.Empty;

                    // Only the first row is read, and a missing contract leaves shipto empty for
                    // the bill-to query.
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader["dtmEndDate"] != DBNull.Value)
                            {
                                // ToShortDateString formats with the current culture, so the
                                // |RENEWALDATE| text follows the machine's regional settings.
                                oDictionary.Add("|RENEWALDATE|", Convert.ToDateTime(reader["dtmEndDate"]).ToShortDateString());
                            }
                            if (reader["dblTotalContractValue"] != DBNull.Value)
                            {
                                // The value is converted with a plain ToString, which also follows
                                // the current culture and applies no currency or decimal format.
                                oDictionary.Add("|CONTRACTVALUE|", reader["dblTotalContractValue"].ToString());
                            }
                            if (reader["lngSEID"] != DBNull.Value)
                            {
                                oDictionary.Add("|SEID|", reader["lngSEID"].ToString());
                            }
                            if (reader["strSerialNumber"] != DBNull.Value)
                            {
                                oDictionary.Add("|SERIALNUMBER|", reader["strSerialNumber"].ToString());
                            }
                            else
                            {
                                oDictionary.Add("|SERIALNUMBER|", string.Empty);
                            }
                            if (reader["strUnitID"] != DBNull.Value)
                            {
                                oDictionary.Add("|UNITID|", reader["strUnitID"].ToString());
                            }
                            else
                            {
                                oDictionary.Add("|UNITID|", string.Empty);
                            }
                            if (reader["strDescription"] != DBNull.Value)
                            {
                                oDictionary.Add("|EQUIPMENTDESC|", reader["strDescription"].ToString());
                            }
                            else
                            {
                                oDictionary.Add("|EQUIPMENTDESC|", string.Empty);
                            }

                            if (reader["CompanyName"] != DBNull.Value)
                            {
                                oDictionary.Add("|CUSTOMERNAME|", reader["CompanyName"].ToString());
                                oDictionary.Add("|SHIPTONAME|", reader["CompanyName"].ToString());
                            }

                            if (reader["CustomerID"] != DBNull.Value)
                            {
                                // Here |SHIPTO| is the customer id, not an e-mail as in the
                                // recipient methods, and shipto keeps the id for the bill-to
                                // query.
                                oDictionary.Add("|SHIPTO|", reader["CustomerID"].ToString());
                                shipto = reader["CustomerID"].ToString();
                            }

                            if (reader["strSalesperson"] != DBNull.Value)
                            {
                                // |SALESPERSON| holds the salesperson name itself;
                                // getKeyWordsSECRecipientList resolves the same name to an e-mail.
                                oDictionary.Add("|SALESPERSON|", reader["strSalesperson"].ToString());
                            }
                        }
                    }

                    oCommand.CommandText = "SELECT tblBillTo.BillToID, tblCustomers.CompanyName FROM tblBillTo LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID WHERE tblBillTo.CustomerID = ?";
                    // The contract id parameter is cleared so that the single '?' takes shipto,
                    // which is empty when the contract has no customer.
                    oCommand.Parameters.Clear();
                    oCommand.Parameters.AddWithValue("?", shipto);
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        // Only the first bill-to row is used here, whereas the recipient methods
                        // collect every bill-to e-mail.
                        if (reader.Read())
                        {
                            if (reader["BillToID"] != DBNull.Value)
                            {
                                oDictionary.Add("|BILLTO|", reader["BillToID"].ToString());
                            }
                            if (reader["CompanyName"] != DBNull.Value)
                            {
                                oDictionary.Add("|BILLTONAME|", reader["CompanyName"].ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("getKeyWordsSEC(string): {0}", ex.Message));
                }
                finally
                {
                    oConnection.Close();
                }
            }

            return oDictionary;
        }

        /// <summary>
        /// Resolves a contract's recipient e-mails. |SHIPTO| is the ship-to customer's e-mail,
        /// |SALESPERSON| that customer's salesperson found in Salesman, and |BILLTO| every bill-to
        /// customer e-mail joined with ';'. When no error occurs, all three tokens are added, empty
        /// if nothing is found. Errors are logged and swallowed, which leaves only the tokens added
        /// before the failure.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsSECRecipientList(string sTransactionID)
        {
            Dictionary<string, string> oDictionary = new Dictionary<string, string>();


            using (OleDbConnection oConnection = new OleDbConnection(ConnectionString))
            {
                try
                {
                    oConnection.Open();



                    string sSQL = " SELECT tblServiceEquipmentContract.lngSEID, tblServiceEquipment.strSerialNumber, tblCustomers.CustomerID, tblCustomers.strSalesperson, tblCustomers.EMail FROM " +
                                  "(tblServiceEquipmentContract LEFT JOIN tblServiceEquipment ON tblServiceEquipmentContract.lngSEID = tblServiceEquipment.lngSEID) " +
                                  "LEFT JOIN tblCustomers ON tblServiceEquipmentContract.strCustomerID = tblCustomers.CustomerID  WHERE tblServiceEquipmentContract.lngSECID = ?";

                    OleDbCommand oCommand = new OleDbCommand(sSQL, oConnection);
                    oCommand.Parameters.AddWithValue("?", sTransactionID);

                    string sShipTo = string.Empty;
                    string sCustomerEmail = string.Empty;
                    string sSalesperson = string.Empty;
                    string sBillToCustomerEmail;

                    bool bFound = false;

                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader["CustomerID"] != DBNull.Value)
                            {
                                sShipTo = reader["CustomerID"].ToString();
                            }
                            if (reader["strSalesperson"] != DBNull.Value)
                            {
                                sSalesperson = reader["strSalesperson"].ToString();
                            }

                            // bFound tracks only the e-mail column here. A row with a customer id
                            // but a null e-mail still gives an empty |SHIPTO|, while sShipTo is
                            // kept for the bill-to query.
                            if (reader["EMail"] != DBNull.Value)
                            {
                                sCustomerEmail = reader["EMail"].ToString();
                                bFound = true;
                            }
                        }
                    }
                    if (bFound)
                        oDictionary.Add("|SHIPTO|", sCustomerEmail);
                    else
                        oDictionary.Add("|SHIPTO|", "");

                    // As in the task method, the name is embedded with single quotes doubled, and
                    // an empty name searches for Salesman = ''.
                    sSQL = string.Format("SELECT strEmail FROM Salesman WHERE Salesman = '{0}'", sSalesperson.Replace("'", "''"));

                    oCommand.CommandText = sSQL;
                    oCommand.Parameters.Clear();
                    bFound = false;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader["strEmail"] != DBNull.Value)
                            {
                                oDictionary.Add("|SALESPERSON|", reader["strEmail"].ToString());
                                bFound = true;
                            }
                        }
                    }

                    if (!bFound)
                        oDictionary.Add("|SALESPERSON|", "");

                    oCommand.CommandText = "SELECT tblBillTo.BillToID, tblCustomers.EMail FROM tblBillTo LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID WHERE tblBillTo.CustomerID = ?";
                    // No Clear is needed here because the Salesman query left the parameter list
                    // empty, so this becomes the only value for the single '?'.
                    oCommand.Parameters.AddWithValue("?", sShipTo);
                    sBillToCustomerEmail = string.Empty;
                    bFound = false;
                    using (OleDbDataReader reader = oCommand.ExecuteReader())
                    {
                        // Each bill-to customer with a non-null e-mail adds its address plus ';',
                        // the same format as |BILLTO| in getKeyWordsServiceTaskRecipientList.
                        while (reader.Read())
                        {
                            if (reader["Email"] != DBNull.Value)
                            {
                                sBillToCustomerEmail += string.Format("{0};", reader["Email"]);
                                bFound = true;
                            }
                        }
                    }

                    if (bFound)
                    {
                        oDictionary.Add("|BILLTO|", sBillToCustomerEmail);
                    }
                    else
                    {
                        oDictionary.Add("|BILLTO|", "");
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("getKeyWordsSEC(string): {0}", ex.Message));
                }
                finally
                {
                    oConnection.Close();
                }
            }

            return oDictionary;
        }

    }

}
