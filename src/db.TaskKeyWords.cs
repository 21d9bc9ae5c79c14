/*
 * Builds a dictionary that maps pipe-delimited tokens such as "|TASKNUM|" to text values for one
 * service task, all read over a single OLE DB connection. The main query reads the task together
 * with its request, requester, customer, task type, equipment, model, request type, priority and
 * the task it was rescheduled to, and fills most tokens from that one row. The ship-to customer ID
 * and equipment ID from that row then drive follow-up queries for bill-to customers, ship-to and
 * bill-to addresses, and equipment contracts. The assigned technicians are read for this task, and
 * also for any task that was rescheduled into it. Any failure outside the two address lookups is
 * logged and rethrown, so the caller gets either the full dictionary or an exception.
 */
using System;
using System.Data.OleDb;
using System.Collections.Generic;

namespace MiracleServiceNotification 
{
    public static partial class db
        {
        /// <summary>
        /// Returns token-to-value pairs for the task whose lngServiceTaskID matches sTransactionID.
        /// Some tokens are added only when their column is non-null (TASKNUM, REQUESTID,
        /// REQUESTNUM, CREATEDUSER, SHIPTO, CUSTOMERNAME, SHIPTONAME), and if no task row is found
        /// only TASKID, the contract tokens and the technician tokens are present. Code that reads
        /// the result therefore can't assume that every token exists. Each token is added exactly
        /// once on every path, because a second Dictionary.Add of the same key would throw and
        /// abort the whole method.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsServiceTask(string sTransactionID)
            {
            Dictionary<string, string> Keys = new Dictionary<string, string>();
            // TASKID is the raw input string as passed in, added before any database access, so it
            // is set even when the task row does not exist.
            Keys.Add("|TASKID|", sTransactionID);

            using (OleDbConnection MyConnection = new OleDbConnection(ConnectionString))
                {
                try
                    {
                    MyConnection.Open();

                    // The INNER JOIN to tblServiceRequest means a task with no matching request
                    // returns no row at all, while the LEFT JOINs keep the row and yield nulls for
                    // missing requester, customer, type, equipment, model, priority or rescheduled
                    // task. The t2 self-join reads memRescheduleNotes from the task that
                    // lngRescheduledTaskID points to. Both type tables have strServiceCode and
                    // strDescription, so those columns are aliased. The unaliased strDescription
                    // column therefore belongs to tblServiceEquipment.
                    string query = " SELECT tblServiceTask.strServiceTaskNumber, tblServiceTask.lngServiceRequestID, " +
                                    "tblServiceTask.memDescription, tblServiceTask.dtmServiceTaskCreatedDate, " +
                                    "tblServiceTask.dtmServiceTaskScheduledDate, tblServiceTask.dblServiceTaskScheduledTime, " +
                                    " tblServiceTask.sCreatedUser, tblServiceTask.strCustomerPONumber, tblServiceTask.memWorkPerformed, tblServiceTask.sFollowUpReason, " +
                                    "tblServiceRequest.strServiceRequestID, t2.memRescheduleNotes, " +
                                    "tblRequester.FirstName, tblRequester.LastName, tblRequester.Phone, tblRequester.strRequesterEmail, " +
                                    "tblCustomers.CustomerID, tblCustomers.CompanyName, tblCustomers.strSalesperson, tblServiceTaskType.strServiceCode as TaskTypeStrServiceCode, " +
                                    "tblServiceTaskType.strDescription as TaskTypeStrDescription, " +
                                    "tblServiceEquipment.lngSEID, tblServiceEquipment.strSerialNumber, tblServiceEquipment.strUnitID, tblServiceEquipment.strDescription, " +
                                    "tblServiceEquipment.strLocation, tblServiceEquipment.strIPAddress, " +
                                    "tblMCMN.strSalesman, tblMCMN.strModelClass, tblMCMN.strModelNumber, tblServiceRequestType.strServiceCode as RequestTypeServiceCode, " +
                                    "tblServiceRequestType.strDescription as RequestTypeDescription, " +
                                    "tblPriorityCodes.PriorityDescription " +
                                    "FROM (((((((((tblServiceTask INNER JOIN tblServiceRequest ON tblServiceRequest.lngServiceRequestID = tblServiceTask.lngServiceRequestID) " +
                                    "LEFT JOIN tblRequester ON tblServiceRequest.lngRequesterID = tblRequester.RequesterID) " +
                                    "LEFT JOIN tblCustomers ON tblServiceRequest.strShipTo = tblCustomers.CustomerID) " +
                                    "LEFT JOIN tblServiceTaskType ON tblServiceTask.lngServiceTaskTypeID = tblServiceTaskType.lngServiceTaskTypeID) " +
                                    "LEFT JOIN tblServiceEquipment ON tblServiceTask.lngSEID = tblServiceEquipment.lngSEID) " +
                                    "LEFT JOIN tblMCMN ON tblServiceEquipment.lngMCMNID = tblMCMN.lngMCMNID) " +
                                    "LEFT JOIN tblServiceRequestType ON tblServiceRequest.lngServiceRequestTypeID = tblServiceRequestType.lngServiceRequestTypeID) " +
                                    "LEFT JOIN tblPriorityCodes ON tblPriorityCodes.PriorityID = tblServiceTask.lngPriorityID) " +
                                    "LEFT JOIN tblServiceTask t2 ON tblServiceTask.lngRescheduledTaskID = t2.lngServiceTaskID) " + 
                                    " WHERE tblServiceTask.lngServiceTaskID = ?";

                    OleDbCommand myCommand = new OleDbCommand(query, MyConnection);
                    // OLE DB binds "?" placeholders by position, not by name, so the "@TaskID"
                    // name is only a label. The order in which parameters are added is what must
                    // match the query.
                    myCommand.Parameters.AddWithValue("@TaskID", sTransactionID);

                    // These four values are declared outside the reader block because they outlive
                    // it. shipTo and seId decide the follow-up queries after the reader is closed.
                    // seId stays 0 when the task has no equipment, and the contract query still
                    // runs with that value.
                    string createdUser = string.Empty;
                    string customerPo = string.Empty;
                    string shipTo = string.Empty;
                    int seId = 0;

                    // Each reader in this method is disposed by its using block before the next
                    // command executes on the same connection.
                    using (OleDbDataReader dr = myCommand.ExecuteReader())
                        {
                        // Only the first row is used. When it is missing, every token filled
                        // inside this block is absent from the result.
                        if (dr.Read())
                            {    
                            if (dr["strServiceTaskNumber"] != System.DBNull.Value)
                            {
                                Keys.Add("|TASKNUM|", dr["strServiceTaskNumber"].ToString());
                            }

                            if (dr["lngServiceRequestID"] != System.DBNull.Value)
                            {
                                Keys.Add("|REQUESTID|", dr["lngServiceRequestID"].ToString());
                            }

                            if (dr["strServiceRequestID"] != System.DBNull.Value)
                            {
                                Keys.Add("|REQUESTNUM|", dr["strServiceRequestID"].ToString());
                            }

                            if(dr["memDescription"] != System.DBNull.Value)
                            {
                                Keys.Add("|TASKDESCRIPTION|", dr["memDescription"].ToString());
                            }
                            else
                                { Keys.Add("|TASKDESCRIPTION|", ""); }


                            // The created date is formatted with ToShortDateString, so its layout
                            // follows the current culture. A null date gives an empty value, not a
                            // missing token.
                            string taskCreatedDate= string.Empty;
                            if(dr["dtmServiceTaskCreatedDate"] != System.DBNull.Value)
                            {
                                taskCreatedDate = Convert.ToDateTime(dr["dtmServiceTaskCreatedDate"]).ToShortDateString();
                            }
                            Keys.Add("|TASKCREATEDATE|", taskCreatedDate);

                            string scheduledDate = string.Empty;
                            if (dr["dtmServiceTaskScheduledDate"] != System.DBNull.Value)
                            {
                                scheduledDate = Convert.ToDateTime(dr["dtmServiceTaskScheduledDate"]).ToShortDateString();
                            }
                            string scheduledTime = string.Empty;
                            if (dr["dblServiceTaskScheduledTime"] != System.DBNull.Value)
                            {
                                    // The stored time is treated as a fraction of a day, so
                                    // multiplying by 24 * 60 gives minutes. For example 0.35416
                                    // gives 509.99 minutes, which rounds to 510, that is 8 hours
                                    // and 30 minutes, and so "8:30".
                                    double dbTime = Convert.ToDouble(dr["dblServiceTaskScheduledTime"]);

                                    // The time is rounded to whole minutes half away from zero
                                    // before it is split, so 29.5 minutes becomes 30, and a stored
                                    // 8:00 just below 8 hours still gives 8:00 and not 7:60.
                                    double totalMin = Math.Round(dbTime * 24 * 60, MidpointRounding.AwayFromZero);
                                    // Truncate keeps the whole hours and the remainder becomes the
                                    // minutes, so 510 minutes splits into hour 8 and min 30. A
                                    // value of one whole day or more gives hours of 24 or higher,
                                    // for example 1.0 gives "24:00".
                                    double hour = Math.Truncate(totalMin / 60);
                                    double min = totalMin - hour * 60;
                                    string strMin;
                                    // Minutes below ten get a leading zero, so 485 minutes gives
                                    // "8:05" rather than "8:5". Hours are never padded.
                                    if (min < 10)
                                        strMin = string.Format("0{0}", min);
                                    else
                                        strMin = min.ToString();

                                    scheduledTime = string.Format("{0}:{1}", hour, strMin);
                                }
                            // Date and time are joined with a single space even when one is empty.
                            // A date with no time gives a trailing space, and when both are null
                            // the value is a lone " ".
                            Keys.Add("|SCHEDULEDATE|", string.Format("{0} {1}", scheduledDate, scheduledTime));

                            if (dr["sCreatedUser"] != System.DBNull.Value)
                            {
                                createdUser = dr["sCreatedUser"].ToString();
                                // createdUser is stored in the outer variable as well as in the
                                // token, but nothing later in this method reads it again.
                                Keys.Add("|CREATEDUSER|", createdUser);
                            }

                            if (dr["strCustomerPONumber"] != System.DBNull.Value)
                            {
                                customerPo = dr["strCustomerPONumber"].ToString();
                                Keys.Add("|CUSTOMERPO|", customerPo);
                                // CUSTOMERPO and JOBCUSTOMERPO always carry the same value, and
                                // both are set to empty when the PO column is null.
                                Keys.Add("|JOBCUSTOMERPO|", customerPo);
                            }
                            else
                            {
                                Keys.Add("|CUSTOMERPO|", string.Empty);
                                Keys.Add("|JOBCUSTOMERPO|", string.Empty);
                            }

                            if(dr["memWorkPerformed"] != System.DBNull.Value)
                            {
                                Keys.Add("|WORKPERF|", dr["memWorkPerformed"].ToString());
                            }
                            else
                            {
                                Keys.Add("|WORKPERF|", string.Empty);
                            }

                            if(dr["sFollowUpReason"] != System.DBNull.Value)
                            {
                                Keys.Add("|FOLLOWUPREASON|", dr["sFollowUpReason"].ToString());
                            }
                            else
                            {
                                Keys.Add("|FOLLOWUPREASON|", string.Empty);
                            }

                            if (dr["memRescheduleNotes"] != System.DBNull.Value)
                            {
                                Keys.Add("|RESCHEDULENOTE|", dr["memRescheduleNotes"].ToString());
                            }
                            else
                                Keys.Add("|RESCHEDULENOTE|", "");

                            // The requester's name halves default to empty, so a missing requester
                            // still yields the REQUESTER token as " ", and a missing first name
                            // gives a leading space.
                            string firstName = string.Empty;
                            if(dr["FirstName"] != System.DBNull.Value)
                            {
                                firstName = dr["FirstName"].ToString();
                            }

                            string lastName = string.Empty;
                            if (dr["LastName"] != System.DBNull.Value)
                            {
                                lastName = dr["LastName"].ToString();
                            }

                            Keys.Add("|REQUESTER|", string.Format("{0} {1}", firstName , lastName));

                            if(dr["Phone"] != System.DBNull.Value)
                            {
                                Keys.Add("|REQUESTERPHONE|", dr["Phone"].ToString());
                            }
                            else
                                Keys.Add("|REQUESTERPHONE|", "");

                            if (dr["strRequesterEmail"] != System.DBNull.Value)
                            {
                                Keys.Add("|REQUESTEREMAIL|", dr["strRequesterEmail"].ToString());
                            }
                            else
                                Keys.Add("|REQUESTEREMAIL|", "");

                            if (dr["CustomerID"] != System.DBNull.Value)
                            {
                                // shipTo is the customer ID joined through strShipTo. A non-empty
                                // value is what enables the bill-to and address lookups further
                                // down.
                                shipTo = dr["CustomerID"].ToString();
                                Keys.Add("|SHIPTO|", dr["CustomerID"].ToString());
                            }

                            if (dr["CompanyName"] != System.DBNull.Value)
                            {
                                Keys.Add("|CUSTOMERNAME|", dr["CompanyName"].ToString());
                                // CUSTOMERNAME and SHIPTONAME get the same company name. Neither
                                // token is added when CompanyName is null.
                                Keys.Add("|SHIPTONAME|", dr["CompanyName"].ToString());
                            }

                            if(dr["strSalesperson"] != System.DBNull.Value)
                            {
                                Keys.Add("|SALESPERSON|", dr["strSalesperson"].ToString());
                            }
                            else
                                Keys.Add("|SALESPERSON|", "N/A");

                            string taskTypeServiceCode = string.Empty;
                            if (dr["TaskTypeStrServiceCode"] != System.DBNull.Value)
                            {
                                taskTypeServiceCode = dr["TaskTypeStrServiceCode"].ToString();
                            }

                            string taskTypeDescription = string.Empty;
                            if (dr["TaskTypeStrDescription"] != System.DBNull.Value)
                            {
                                taskTypeDescription = dr["TaskTypeStrDescription"].ToString();
                            }

                            // SERVICECALLTYPE and TASKTYPE hold the same "code description" text.
                            // If both parts are null the value is a single space.
                            Keys.Add("|SERVICECALLTYPE|", string.Format("{0} {1}", taskTypeServiceCode, taskTypeDescription));
                            Keys.Add("|TASKTYPE|", string.Format("{0} {1}", taskTypeServiceCode, taskTypeDescription));

                            string requestTypeServiceCode = string.Empty;
                            if (dr["RequestTypeServiceCode"] != System.DBNull.Value)
                            {
                                requestTypeServiceCode = dr["RequestTypeServiceCode"].ToString();
                            }

                            string requestTypeDescription = string.Empty;
                            if (dr["RequestTypeDescription"] != System.DBNull.Value)
                            {
                                requestTypeDescription = dr["RequestTypeDescription"].ToString();
                            }

                            Keys.Add("|REQUESTTYPE|", string.Format("{0} {1}", requestTypeServiceCode, requestTypeDescription));

                            if (dr["strSerialNumber"] != System.DBNull.Value)
                            {
                                Keys.Add("|SERIALNUMBER|", dr["strSerialNumber"].ToString());
                            }
                            else
                            {
                                Keys.Add("|SERIALNUMBER|", string.Empty);
                            }
                            
                            if (dr["lngSEID"] != System.DBNull.Value)
                            {
                                // The equipment ID is kept only for the contract query below and
                                // does not become a token itself.
                                seId = Convert.ToInt32(dr["lngSEID"]);
                            }
                            
                            if (dr["strUnitID"] != System.DBNull.Value)
                            {
                                Keys.Add("|UNITID|", dr["strUnitID"].ToString());
                            }
                            else
                            {
                                Keys.Add("|UNITID|", string.Empty);
                            }

                            // This strDescription is the equipment's column, because the task
                            // type's description was aliased to TaskTypeStrDescription in the
                            // query.
                            if (dr["strDescription"] != System.DBNull.Value)
                            {
                                Keys.Add("|EQUIPMENTDESC|", dr["strDescription"].ToString());
                            }
                            else
                            {
                                Keys.Add("|EQUIPMENTDESC|", string.Empty);
                            }

                            if (dr["strLocation"] != System.DBNull.Value)
                            {
                                Keys.Add("|EQUIPMENTLOCATION|", dr["strLocation"].ToString());
                            }
                            else
                            {
                                Keys.Add("|EQUIPMENTLOCATION|", string.Empty);
                            }

                            if (dr["strIPAddress"] != System.DBNull.Value)
                            {
                                Keys.Add("|EQUIPMENTIPADDRESS|", dr["strIPAddress"].ToString());
                            }
                            else
                            {
                                Keys.Add("|EQUIPMENTIPADDRESS|", string.Empty);
                            }

                            string modelClass = string.Empty;
                            if (dr["strModelClass"] != System.DBNull.Value)
                            {
                                modelClass = dr["strModelClass"].ToString();
                            }

                            string modelNumber = string.Empty;
                            if (dr["strModelNumber"] != System.DBNull.Value)
                            {
                                modelNumber = dr["strModelNumber"].ToString();
                            }
                            // Model class and number are joined with " / ", for example "ABC /
                            // 123". When both are null the token still holds " / ".
                            Keys.Add("|MODELNUMBER|", string.Format("{0} / {1}", modelClass, modelNumber));

                            if (dr["strSalesman"] != System.DBNull.Value)
                            {
                                Keys.Add("|PRODUCTSALESPERSON|", dr["strSalesman"].ToString());
                            }
                            else
                            {
                                Keys.Add("|PRODUCTSALESPERSON|", "N/A");
                            }

                            if (dr["PriorityDescription"] != System.DBNull.Value)
                            {
                                Keys.Add("|PRIORITY|", dr["PriorityDescription"].ToString());
                            }
                            else
                            {
                                Keys.Add("|PRIORITY|", "N/A");
                            }
                        }
                        }

                    // The bill-to and address tokens (BILLTO, BILLTONAME, SHIPTOADDRESS,
                    // BILLTOADDRESS) exist only when the task row supplied a customer ID.
                    // Otherwise none of the four is added.
                    if (!string.IsNullOrEmpty(shipTo))
                    {
                        string queryBillTo = " SELECT tblBillTo.BillToID, tblCustomers.CompanyName " +
                                  " FROM tblBillTo " +
                                  " LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID " +
                                  " WHERE tblBillTo.CustomerID = ?";

                        OleDbCommand myCommandBillTo = new OleDbCommand(queryBillTo, MyConnection);
                        myCommandBillTo.Parameters.AddWithValue("@CustomerID", shipTo);
                        string billToId = string.Empty;
                        string billToName = string.Empty;
                        using (OleDbDataReader dr = myCommandBillTo.ExecuteReader())
                        {
                            // A customer can have several bill-to rows, and each non-null value is
                            // appended with "; ". Two bill-tos give a value such as "C1; C2; ",
                            // ending with the separator. IDs and names skip nulls independently,
                            // so positions in the two lists can drift apart when a joined customer
                            // name is missing.
                            while(dr.Read())
                            {
                                if (dr["BillToID"] != System.DBNull.Value)
                                {
                                    billToId = billToId + dr["BillToID"].ToString() + "; ";
                                }

                                if (dr["CompanyName"] != System.DBNull.Value)
                                {
                                    billToName = billToName + dr["CompanyName"].ToString() + "; ";
                                }
                            }
                        }

                        // An empty billToId is still added as an empty value when the customer has
                        // no bill-to rows.
                        Keys.Add("|BILLTO|", billToId);
                        Keys.Add("|BILLTONAME|", billToName);

                        // The address lookups have their own try/catch, so a failed address query
                        // only blanks that one address token and does not abort the whole method.
                        try
                            {
                            string queryShipToAdd = "select CustomerAddress1, CustomerAddress2, CustomerCityStateZip, CustomerCountry from vuWebCustomers where CustomerId = ?";

                            OleDbCommand myCommandShipToAdd = new OleDbCommand(queryShipToAdd, MyConnection);
                            myCommandShipToAdd.Parameters.AddWithValue("@CustomerId", shipTo);

                            string shipToAdd = string.Empty;
                            // Only the first address row is read. Each non-null part is followed
                            // by Environment.NewLine, including the last, so an address of two
                            // parts ends with a line break.
                            using (OleDbDataReader dr = myCommandShipToAdd.ExecuteReader())
                                {
                                if (dr.Read())
                                    {
                                    if (dr["CustomerAddress1"] != System.DBNull.Value)
                                        {
                                        shipToAdd = shipToAdd + dr["CustomerAddress1"].ToString() + Environment.NewLine;
                                        }
                                    if (dr["CustomerAddress2"] != System.DBNull.Value)
                                        {
                                        shipToAdd = shipToAdd + dr["CustomerAddress2"].ToString() + Environment.NewLine;
                                        }
                                    if (dr["CustomerCityStateZip"] != System.DBNull.Value)
                                        {
                                        shipToAdd = shipToAdd + dr["CustomerCityStateZip"].ToString() + Environment.NewLine;
                                        }
                                    if (dr["CustomerCountry"] != System.DBNull.Value)
                                        {
                                        shipToAdd = shipToAdd + dr["CustomerCountry"].ToString() + Environment.NewLine;
                                    }
                                    }
                                // When the customer has no row in vuWebCustomers, the token is
                                // still added as an empty string.
                                Keys.Add("|SHIPTOADDRESS|", shipToAdd);
                                }
                            }
                        catch (Exception)
                            {
                            // This adds the token only if the try block failed before its own Add,
                            // so the key is never added twice.
                            Keys.Add("|SHIPTOADDRESS|", "");
                            }

                        try
                            {
                            string queryBillToAdd = "select CustomerAddress1, CustomerAddress2, CustomerCityStateZip, CustomerCountry from vuWebCustomers where CustomerId = ?";

                            OleDbCommand myCommandBillToAdd = new OleDbCommand(queryBillToAdd, MyConnection);
                            // The first bill-to ID of the "; " separated list is the lookup
                            // value. Only the first matching address row is read.
                            myCommandBillToAdd.Parameters.AddWithValue("@CustomerId", billToId.Split(';')[0].Trim());

                            string billToAdd = string.Empty;
                            // When billToId was empty, the lookup value is "" because Split on an
                            // empty string returns one empty element.
                            using (OleDbDataReader dr = myCommandBillToAdd.ExecuteReader())
                                {
                                if (dr.Read())
                                    {
                                    if (dr["CustomerAddress1"] != System.DBNull.Value)
                                        {
                                            billToAdd = billToAdd + dr["CustomerAddress1"].ToString() + Environment.NewLine;
                                        }
                                    if (dr["CustomerAddress2"] != System.DBNull.Value)
                                        {
                                            billToAdd = billToAdd + dr["CustomerAddress2"].ToString() + Environment.NewLine;
                                        }
                                    if (dr["CustomerCityStateZip"] != System.DBNull.Value)
                                        {
                                            billToAdd = billToAdd + dr["CustomerCityStateZip"].ToString() + Environment.NewLine;
                                        }
                                    if (dr["CustomerCountry"] != System.DBNull.Value)
                                            {
                                            billToAdd = billToAdd + dr["CustomerCountry"].ToString() + Environment.NewLine;
                                            }
                                    }
                                // As with the ship-to address, the token is added even when no
                                // address row matched.
                                Keys.Add("|BILLTOADDRESS|", billToAdd);
                                }
                            }
                        catch (Exception)
                            {
                            Keys.Add("|BILLTOADDRESS|", "");
                            }
                        }

                    // The equipment ID is an int, so it is concatenated into the SQL instead of
                    // being bound as a parameter. With no equipment the filter is lngSEID = 0.
                    string queryServiceEquipmentContract = "SELECT lngSECID, dtmEndDate FROM tblServiceEquipmentContract WHERE lngSEID = " + seId.ToString();
                    OleDbCommand myCommandServiceEquipmentContract = new OleDbCommand(queryServiceEquipmentContract, MyConnection);
                    string secId = string.Empty;
                    string renewalDate = string.Empty;
                    using (OleDbDataReader dr = myCommandServiceEquipmentContract.ExecuteReader())
                        {
                        while (dr.Read())
                            {
                            // Every contract row contributes its ID followed by "; ", so two
                            // contracts give a value such as "12; 15; ". End dates are appended
                            // only for rows where the date is non-null, so the two lists can have
                            // different lengths.
                            secId = secId + dr["lngSECID"] + "; ";
                            if (dr["dtmEndDate"] != System.DBNull.Value)
                                renewalDate = renewalDate + Convert.ToDateTime(dr["dtmEndDate"]).ToShortDateString() + "; ";
                            }
                        }
                    // SEC and RENEWALDATE are added whether or not any contract row matched, so an
                    // empty value means the equipment has no contracts.
                    Keys.Add("|SEC|", secId);
                    Keys.Add("|RENEWALDATE|", renewalDate);

                    //Get assigned tech
                    string queryAssginedTech = " SELECT tblServiceTaskTech.strProviderID, tblProviders.ProviderName, tblProviders.strEmail " +
                                 " FROM tblProviders INNER JOIN tblServiceTaskTech ON tblProviders.ProviderID = tblServiceTaskTech.strProviderID " +
                                 " WHERE tblServiceTaskTech.lngServiceTaskID = ?";

                    // The INNER JOIN keeps only technicians that exist in tblProviders, and a task
                    // with several assigned technicians yields one row per technician.
                    OleDbCommand myCommandAssignedTech = new OleDbCommand(queryAssginedTech, MyConnection);
                    myCommandAssignedTech.Parameters.AddWithValue("@TaskID", sTransactionID);
                    string techId = string.Empty;
                    string techName = string.Empty;
                    string techEmail = string.Empty;
                    using (OleDbDataReader dr = myCommandAssignedTech.ExecuteReader())
                        {
                        while (dr.Read())
                            {
                            if (dr["strProviderID"] != System.DBNull.Value)
                                {
                                // Technician values are separated by ";" without a space, unlike
                                // the "; " used for bill-to and contract lists. Two technicians
                                // give an ID value such as "T1;T2;".
                                techId = techId + dr["strProviderID"] + ";";
                                }

                            if (dr["ProviderName"] != System.DBNull.Value)
                                {
                                techName = techName + dr["ProviderName"] + ";";
                                }

                            if (dr["strEmail"] != System.DBNull.Value)
                                {
                                techEmail = techEmail + dr["strEmail"] + ";";
                                }
                            }
                        }

                    Keys.Add("|TECHID|", techId);
                    Keys.Add("|TECHNAME|", techName);
                    // TECHASSIGNED carries the technicians' email addresses, not their names or
                    // IDs.
                    Keys.Add("|TECHASSIGNED|", techEmail);

                    //Get original Task assigned tech
                    string queryOrgTask = "SELECT lngServiceTaskID FROM tblServiceTask WHERE lngRescheduledTaskID = ?";


                    // This finds a task whose lngRescheduledTaskID points to the current task,
                    // that is, the earlier task that was rescheduled into this one. Only the first
                    // such task is used.
                    OleDbCommand myCommandOrgTask = new OleDbCommand(queryOrgTask, MyConnection);
                    myCommandOrgTask.Parameters.AddWithValue("@TaskID", sTransactionID);
                    // -1 marks that no earlier task was found and selects the empty branch below.
                    int orgTaskID = -1;
                    using (OleDbDataReader dr = myCommandOrgTask.ExecuteReader())
                        {
                        if (dr.Read())
                            {
                            if (dr["lngServiceTaskID"] != System.DBNull.Value)
                                {
                                orgTaskID = Convert.ToInt32(dr["lngServiceTaskID"]);
                                }
                            }
                        }

                    if (orgTaskID != -1)
                        {
                        string queryAssginedRescheduleTech = " SELECT tblServiceTaskTech.strProviderID, tblProviders.ProviderName, tblProviders.strEmail " +
                                     " FROM tblProviders INNER JOIN tblServiceTaskTech ON tblProviders.ProviderID = tblServiceTaskTech.strProviderID " +
                                     " WHERE tblServiceTaskTech.lngServiceTaskID = " + orgTaskID.ToString();

                        // orgTaskID came from an integer column, so it is concatenated into the
                        // SQL directly. The technician rows are gathered and joined with ";" the
                        // same way as for the current task.
                        OleDbCommand myCommandReschAssignedTech = new OleDbCommand(queryAssginedRescheduleTech, MyConnection);
                        string techIDRescheduled = string.Empty;
                        string techNameRescheduled = string.Empty;
                        string techEmailRescheduled = string.Empty;
                        using (OleDbDataReader dr = myCommandReschAssignedTech.ExecuteReader())
                            {
                            while (dr.Read())
                                {
                                if (dr["strProviderID"] != System.DBNull.Value)
                                    {
                                    techIDRescheduled = techIDRescheduled + dr["strProviderID"] + ";";
                                    }

                                if (dr["ProviderName"] != System.DBNull.Value)
                                    {
                                    techNameRescheduled = techNameRescheduled + dr["ProviderName"] + ";";
                                    }

                                if (dr["strEmail"] != System.DBNull.Value)
                                    {
                                    techEmailRescheduled = techEmailRescheduled + dr["strEmail"] + ";";
                                    }
                                }
                            }

                        Keys.Add("|TECHIDRESCHEDULED|", techIDRescheduled);
                        Keys.Add("|TECHNAMERESCHEDULED|", techNameRescheduled);
                        Keys.Add("|TECHEMAILRESCHEDULED|", techEmailRescheduled);
                        }
                    else
                        {
                        // All three rescheduled-technician tokens are still added as empty
                        // strings, so they always exist once the method returns.
                        Keys.Add("|TECHIDRESCHEDULED|", string.Empty);
                        Keys.Add("|TECHNAMERESCHEDULED|", string.Empty);
                        Keys.Add("|TECHEMAILRESCHEDULED|", string.Empty);
                        }
                    }
                
                catch (Exception ex)
                    {
                    // The error is logged first and then rethrown as a plain Exception that
                    // carries only the original message with the "getKeyWords(string)" prefix. The
                    // partly filled dictionary is discarded.
                    WriteError(string.Format("getKeyWords(string): {0}", ex.Message));
                    throw new Exception(string.Format("getKeyWords(string): {0}", ex.Message));
                    }
                finally
                    {
                    // Close runs on success and on failure alike. The using block then disposes
                    // the same connection.
                    MyConnection.Close();
                    }
                }
            // Only reached when no exception escaped, so the returned dictionary holds every token
            // that the paths above add.
            return Keys;
            }
        }
    }
