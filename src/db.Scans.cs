/*
 * Scans the database for four event conditions: equipment whose preventive maintenance is coming
 * due, stock below its reorder point, overdue service tasks and unassigned service tasks. Each
 * scan is driven by the first active row in tblEventDefinitions of its event type, and does
 * nothing when no such row exists. PMDue, TaskOverDue and TaskUnassigned collect matching record
 * IDs and then insert one row per ID into tblEventNotifications, to be acted on elsewhere.
 * PartBelowMinimum instead merges all matches into one email that it archives and sends itself.
 * Each method opens its own connection, runs every query and insert on it, and logs failures
 * through WriteError instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace MiracleServiceNotification
{
    public static partial class db
    {
        #region Events

        /// <summary>
        /// Finds active equipment whose next preventive maintenance falls within the event's lead
        /// time and queues one notification per unit. A unit passes the date test, then the
        /// customer test, then the contract test, and finally it must have no open PM task already
        /// scheduled from the open date on.
        /// </summary>
        public static void PMDue()
        {
            // Every query and insert in this method runs on this one connection, including the
            // per-equipment lookups issued while the equipment reader is still open.
            using (OleDbConnection con = new OleDbConnection(ConnectionString))
            {
                try
                {
                    con.Open();

                    // Only the first returned row is read. intNumberField is the lead time in days
                    // taken off the due date, intNumberField2 selects the contract filter, and
                    // ysnApplyAll decides whether the customer list in tblEventDetail applies.
                    string sCmd = string.Format("SELECT  tblEventDefinitions.lngEventID, tblEventDefinitions.intNumberField, tblEventDefinitions.intNumberField2, tblEventDefinitions.ysnApplyAll FROM tblEventDefinitions  WHERE lngEventTypeID = {0} AND ysnActive = {1}", (int)cEventNotification.Types.PMDue, s_bool_true);
                    OleDbCommand cmd = new OleDbCommand(sCmd, con);
                    cEventNotification eventDefinition = new cEventNotification();

                    // Stays false when no active definition exists, and then the whole equipment
                    // scan is skipped.
                    bool hasevent = false;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            hasevent = true;
                            if (reader["lngEventID"] != DBNull.Value)
                            {
                                eventDefinition.lngEventID = Convert.ToInt32(reader["lngEventID"]);
                            }
                            if (reader["intNumberField"] != DBNull.Value)
                            {
                                eventDefinition.intNumberField = Convert.ToInt32(reader["intNumberField"]);
                            }
                            if (reader["intNumberField2"] != DBNull.Value)
                            {
                                eventDefinition.intNumberField2 = Convert.ToInt32(reader["intNumberField2"]);
                            }
                            // A null ysnApplyAll counts as true here, so the event covers every
                            // customer; TaskOverDue and TaskUnassigned default the same column to
                            // false.
                            if (reader["ysnApplyAll"] != DBNull.Value)
                            {
                                eventDefinition.ysnApplyAll = Convert.ToBoolean(reader["ysnApplyAll"]);
                            }
                            else eventDefinition.ysnApplyAll = true;
                        }
                    }
                    if (hasevent)
                    {
                        try
                        {
                            // Only active equipment with a nonzero frequency flag is scanned. The
                            // left join keeps equipment that has no matching customer, and for it
                            // lngCustomerID comes back null.
                            string sCmd2 = string.Format(@"SELECT lngSEID, lngCustomerID, intPMFrequencyFlag, lngPMDays, dtmPMLastDate, strPMPeriod
                                                            FROM tblServiceEquipment left join tblCustomers on tblServiceEquipment.strCustomerID = tblCustomers.CustomerID
                                                            WHERE ysnActive = {0} and intPMFrequencyFlag <> 0", s_bool_true);
                            OleDbCommand cmd2 = new OleDbCommand(sCmd2, con);

                            // Equipment IDs that pass every check are gathered here and inserted
                            // only after the equipment reader has been disposed.
                            List<int> lSEID = new List<int>();

                            using (OleDbDataReader reader2 = cmd2.ExecuteReader())
                            {
                                while (reader2.Read())
                                {
                                    // Rows with a null lngSEID are skipped entirely.
                                    if (reader2["lngSEID"] != DBNull.Value)
                                    {
                                        // These defaults stand in for null columns: customer 0,
                                        // frequency flag 2, a 365-day interval, a last PM date of
                                        // now and the period name "Annual".
                                        int iCustomerID = 0;
                                        int iPMFrequencyFlag = 2;
                                        int iPMDays = 365;
                                        // With a null last date the interval is counted from now.
                                        // A 365-day interval with a 30-day lead then gives an open
                                        // date 335 days ahead, so the unit is not due.
                                        DateTime dtPMLastDate = DateTime.Now;
                                        string sPMPeriod = "Annual";
                                        int iSEID = Convert.ToInt32(reader2["lngSEID"]);
                                        if (reader2["lngCustomerID"] != DBNull.Value)
                                        {
                                            iCustomerID = Convert.ToInt32(reader2["lngCustomerID"]);
                                        }
                                        if (reader2["intPMFrequencyFlag"] != DBNull.Value)
                                        {
                                            iPMFrequencyFlag = Convert.ToInt32(reader2["intPMFrequencyFlag"]);
                                        }
                                        if (reader2["lngPMDays"] != DBNull.Value)
                                        {
                                            iPMDays = Convert.ToInt32(reader2["lngPMDays"]);
                                        }
                                        if (reader2["dtmPMLastDate"] != DBNull.Value)
                                        {
                                            dtPMLastDate = Convert.ToDateTime(reader2["dtmPMLastDate"]);
                                        }
                                        if (reader2["strPMPeriod"] != DBNull.Value)
                                        {
                                            // Trimmed because the value is used as a dictionary
                                            // key below, and trailing spaces would make the lookup
                                            // miss.
                                            sPMPeriod = Convert.ToString(reader2["strPMPeriod"]).Trim();
                                        }

                                        // iFreqValue is the number of days from the last PM to the
                                        // next one. The 36500 value stays for any flag other than
                                        // 1, 2 or 4.
                                        int iFreqValue = 36500;
                                        if (iPMFrequencyFlag == 4 || iPMFrequencyFlag == 2)//days
                                        {
                                            iFreqValue = iPMDays;
                                        }
                                        // Flag 1 looks up the trimmed period name in
                                        // cEventNotification.dic_periodDays. An unknown name makes
                                        // the indexer throw, and the empty catch then leaves the
                                        // 36500 fallback in place.
                                        if (iPMFrequencyFlag == 1)
                                        {
                                            try
                                            {
                                                iFreqValue = cEventNotification.dic_periodDays[sPMPeriod];
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        // The open date is the last PM date plus the interval,
                                        // minus the lead days. For example, a last PM 300 days ago
                                        // with a 365-day interval and a 70-day lead gives an open
                                        // date 5 days ago, so the unit is due. If AddDays would
                                        // leave the DateTime range it throws, the catch keeps the
                                        // current time, and the unit passes the check below.
                                        DateTime dtOpenDate = DateTime.Now;
                                        try
                                        {
                                            dtOpenDate = dtPMLastDate.AddDays(iFreqValue).AddDays(-1 * eventDefinition.intNumberField);
                                        }
                                        catch (Exception)
                                        {
                                        }

                                        // Equipment whose open date is still in the future is not
                                        // considered further on this run.
                                        if (dtOpenDate <= DateTime.Now)
                                        {
                                            // When ysnApplyAll is set, every customer qualifies.
                                            // Otherwise the unit's customer must have a
                                            // tblEventDetail row for this event, matched on
                                            // lngLinkID.
                                            bool isPMDue = eventDefinition.ysnApplyAll;
                                            if (!eventDefinition.ysnApplyAll)
                                            {
                                                // Equipment without a customer carries ID 0 here, so
                                                // it qualifies only if tblEventDetail holds a row
                                                // with lngLinkID 0.
                                                string sCmd2b = string.Format(@"SELECT * from tblEventDetail  WHERE lngEventID = {0} and lngLinkID = {1} ", eventDefinition.lngEventID, iCustomerID);
                                                OleDbCommand cmd2b = new OleDbCommand(sCmd2b, con);
                                                using (OleDbDataReader reader2b = cmd2b.ExecuteReader())
                                                {
                                                    if (reader2b.Read())
                                                    {
                                                        isPMDue = true; // found
                                                    }
                                                    else                                                  
                                                        isPMDue = false; // not found                                             
                                                }
                                            }

                                            if (isPMDue)
                                            {
                                                // The contract filters run only after the customer
                                                // test has passed, and each one replaces isPMDue
                                                // with whether a matching contract row exists. Any
                                                // other intNumberField2 value leaves isPMDue as it
                                                // is.
                                                if (eventDefinition.intNumberField2 == 2)// Only equipment on active contracts
                                                {
                                                    // AND binds tighter than OR, so this reads as (an
                                                    // active contract on this equipment ending today or
                                                    // later) OR (an active contract ending today or
                                                    // later that lists this equipment as an accessory).
                                                    // Today is sent as a quoted yyyy/MM/dd string.
                                                    string sCmd2c = @" SELECT tblServiceEquipmentContract.lngSECID FROM tblServiceEquipmentContract LEFT JOIN tblServiceEquipmentContractAccessory ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractAccessory.lngSECID " +
                                                                    " WHERE (tblServiceEquipmentContract.ysnActive = " + s_bool_true + ") AND (tblServiceEquipmentContract.lngSEID = " + iSEID.ToString() + ") AND (tblServiceEquipmentContract.dtmEndDate >= '" + DateTime.Today.ToString("yyyy/MM/dd") + "') " +
                                                                    " OR (tblServiceEquipmentContract.ysnActive = " + s_bool_true + ") AND (tblServiceEquipmentContract.dtmEndDate >= '" + DateTime.Today.ToString("yyyy/MM/dd") + "') AND (tblServiceEquipmentContractAccessory.lngSEID = " + iSEID.ToString() + ")";
                                                    OleDbCommand cmd2c = new OleDbCommand(sCmd2c, con);
                                                    using (OleDbDataReader reader2c = cmd2c.ExecuteReader())
                                                    {
                                                        if (reader2c.Read()) isPMDue = true; // found
                                                        else isPMDue = false;
                                                    }
                                                }
                                                if (eventDefinition.intNumberField2 == 3)// Equipment must be on PM contract
                                                {
                                                    // Because the WHERE clause tests
                                                    // tblServiceEquipmentContractPM.lngSEID, a row
                                                    // matches only when the contract lists this
                                                    // equipment in its PM table; a contract with no PM
                                                    // rows cannot satisfy it.
                                                    string sCmd2d = @" SELECT tblServiceEquipmentContract.lngSECID,  tblServiceEquipmentContractPM.lngSEID FROM tblServiceEquipmentContract LEFT JOIN tblServiceEquipmentContractPM ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractPM.lngSECID " +
                                                                     "  WHERE tblServiceEquipmentContract.ysnActive = " + s_bool_true + " AND tblServiceEquipmentContractPM.lngSEID = " + iSEID.ToString() + " and tblServiceEquipmentContract.dtmEndDate >= '" + DateTime.Today.ToString("yyyy/MM/dd") + "' ";
                                                    OleDbCommand cmd2d = new OleDbCommand(sCmd2d, con);
                                                    using (OleDbDataReader reader2d = cmd2d.ExecuteReader())
                                                    {
                                                        if (reader2d.Read())
                                                            isPMDue = true; // found
                                                        else isPMDue = false; //not found
                                                    }
                                                }
                                            }

                                            // check if already has due date
                                            try
                                            {
                                                // Runs even when isPMDue is already false, and then
                                                // it can only keep it false. An open PM-due task for
                                                // this unit, scheduled on or after the open date,
                                                // blocks a second notification. Format slot 0 is the
                                                // open date and slot 1 is the equipment ID. Errors
                                                // are swallowed and leave isPMDue unchanged.
                                                string sCmd3 = string.Format("select lngServiceTaskID from tblServiceTask where ysnOpen = 1 and lngSEID = {1} and ysnPMDue = 1 and dtmServiceTaskScheduledDate >= '{0:yyyy/MM/dd}'", dtOpenDate, iSEID);
                                                OleDbCommand cmd3 = new OleDbCommand(sCmd3, con);
                                                using (OleDbDataReader reader3 = cmd3.ExecuteReader())
                                                {
                                                    if (reader3.Read())
                                                    {
                                                        isPMDue = false;
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            // if is due and there's no open tasks, add the notification
                                            if (isPMDue)
                                                lSEID.Add(Convert.ToInt32(reader2["lngSEID"]));
                                        }
                                    }
                                }
                            }

                            // Adds one notification row per collected equipment ID. A failed
                            // insert is logged and the loop moves on to the next ID.
                            foreach (int iSEID in lSEID)
                            {
                                // Slot 2 is the current time in the sortable "s" pattern, wrapped
                                // on both sides by s_dateChar in slot 5. Slot 4 stores the
                                // equipment ID as quoted text in sTransactionID, and slot 6 is the
                                // service-equipment area code.
                                string sqlCommand = string.Format("INSERT INTO tblEventNotifications (lngActionID, lngEventID, dtmDateTimeAdded, sAddedByUser, sTransactionID, intAreaID) " +
                                            "VALUES ({0}, {1}, {5}{2:s}{5},'{3}','{4}', {6})", cEventNotification.EventAction_Email, eventDefinition.lngEventID, DateTime.Now, "Server Console", iSEID, s_dateChar, (int)cEventNotification.Areas.ServiceEquipment);
                                OleDbCommand _cmd2 = new OleDbCommand(sqlCommand, con);
                                try
                                {
                                    _cmd2.ExecuteNonQuery();
                                }
                                catch (Exception _ex)
                                {
                                    WriteError(_ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Covers the equipment scan and the insert loop. An exception in the
                            // scan abandons the remaining equipment, and any IDs already collected
                            // are then not inserted either.
                            WriteError(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs failures from opening the connection or reading the definition. The
                    // finally block closes the connection even when the using block would also
                    // dispose it.
                    WriteError(ex.Message);
                }
                finally
                { con.Close(); }
            }
        }

        /// <summary>
        /// Reads the parts-below-minimum definition and lists stock-profile rows whose stock plus
        /// open purchase-order quantity is at or under the reorder point. It fills the definition's
        /// body template once per part and sends the joined text as one email. It archives the
        /// message but writes nothing to tblEventNotifications.
        /// </summary>
        public static void PartBelowMinimum()
        {
            using (OleDbConnection con = new OleDbConnection(ConnectionString))
            {
                try
                {
                    con.Open();

                    // Supplies the email subject, body template, recipient and HTML flag. Only the
                    // first active definition row is used.
                    string sCmd = "SELECT  tblEventDefinitions.lngEventID, tblEventDefinitions.intNumberField, tblEventDefinitions.sEmailSubject, tblEventDefinitions.sEmailBody, tblEventDefinitions.sEmailRecipient, tblEventDefinitions.lngEventTypeID, tblEventDefinitions.ysnHTML " +
                                        " FROM tblEventDefinitions  WHERE ysnActive = 1 and lngEventTypeID = " + (int)cEventNotification.Types.PartsDueMinimum;
                    OleDbCommand cmd = new OleDbCommand(sCmd, con);
                    cEventNotification eventDefinition = new cEventNotification();

                    bool hasevent = false;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            hasevent = true;
                            if (reader["lngEventID"] != DBNull.Value)
                            {
                                eventDefinition.lngEventID = Convert.ToInt32(reader["lngEventID"]);
                            }
                            if (reader["intNumberField"] != DBNull.Value)
                            {
                                eventDefinition.intNumberField = Convert.ToInt32(reader["intNumberField"]);
                            }
                            if (reader["sEmailSubject"] != DBNull.Value)
                            {
                                eventDefinition.sEmailSubject = reader["sEmailSubject"].ToString();
                            }
                            if (reader["sEmailBody"] != DBNull.Value)
                            {
                                eventDefinition.sEmailBody = reader["sEmailBody"].ToString();
                            }
                            if (reader["sEmailRecipient"] != DBNull.Value)
                            {
                                eventDefinition.sEmailRecipient = reader["sEmailRecipient"].ToString();
                            }
                            if (reader["lngEventTypeID"] != DBNull.Value)
                            {
                                eventDefinition.lngEventTypeID = Convert.ToInt32(reader["lngEventTypeID"]);
                            }
                            if (reader["ysnHTML"] != DBNull.Value)
                            {
                                eventDefinition.ysnHTML = Convert.ToBoolean(reader["ysnHTML"]);
                            }
                        }
                    }
                    if (hasevent)
                    {
                        // Declared outside the try block, so parts collected before a failure are
                        // still archived and emailed below.
                        List<cInventory> lInventory = new List<cInventory>();

                        try
                        {
                            // Sums the quantity ordered per item across purchase orders that are
                            // unreceived, either VOID-free or without a status, printed and
                            // approved. This is the stock already on its way in.
                            string sCmd3 = " SELECT tblPOLineItem.strItemNumber, Sum(tblPOLineItem.dblQuantityOrdered) AS Qty " +
                                            " FROM tblPO INNER JOIN tblPOLineItem ON tblPO.strPONumber = tblPOLineItem.strPONumber " +
                                            " WHERE (((tblPO.ysnReceived)=" + s_bool_false + ") AND ((tblPO.strStatus) Is Null Or (tblPO.strStatus)<>'VOID') AND ((tblPO.ysnPrinted)=" + s_bool_true + ") AND (tblPO.strApprovedBy) Is Not Null) " +
                                            " GROUP BY tblPOLineItem.strItemNumber ";
                            OleDbCommand cmd3 = new OleDbCommand(sCmd3, con);

                            // Keyed by item number. GROUP BY yields one row per item, so Add meets
                            // each key once; a null item number is stored under the empty string.
                            Dictionary<string, double> dicPOQty = new Dictionary<string, double>();
                            using (OleDbDataReader reader3 = cmd3.ExecuteReader())
                            {
                                while (reader3.Read())
                                {
                                    string strPartNumber = string.Empty;
                                    double dPOQty = 0;
                                    if (reader3["strItemNumber"] != DBNull.Value)
                                    {
                                        strPartNumber = reader3["strItemNumber"].ToString();
                                    }
                                    if (reader3["Qty"] != DBNull.Value)
                                    {
                                        dPOQty = Convert.ToDouble(reader3["Qty"]);
                                    }
                                    dicPOQty.Add(strPartNumber, dPOQty);
                                }
                            }

                            // The first branch takes non-serialized items at or under their
                            // reorder point and uses the stored QuantityInStock. The second branch
                            // counts serial numbers per item and warehouse for serialized items,
                            // keeps groups whose count is below ReorderPoint, and returns that
                            // count as QuantityInStock. UNION drops rows that are identical across
                            // the two branches.
                            string sCmdParts = " SELECT tblInventory.ItemNumber, tblInventory.Description, tblInventoryStockProf.WarehouseID as WID, tblWarehouses.WarehouseName as WNAME, ReorderPoint, ReorderQuantity, QuantityInStock, m.strSalesman as Salesman" +
                                              " FROM (tblInventoryStockProf LEFT JOIN tblWarehouses ON tblInventoryStockProf.WarehouseID = tblWarehouses.WarehouseID) LEFT JOIN tblInventory ON tblInventoryStockProf.ItemNumber = tblInventory.ItemNumber " +
                                              " left join tblMCMN m ON tblInventory.lngMCMNID = m.lngMCMNID" +
                                              " WHERE ( ReorderPoint > 0 ) AND (QuantityInStock <= ReorderPoint) AND (tblInventory.Serialized = 0) " +
                                              " UNION " +
                                              " SELECT tblInventory.ItemNumber, tblInventory.Description, SI.WarehouseID as WID, tblWarehouses.WarehouseName as WNAME, ReorderPoint, ReorderQuantity, count(SerialNumber) as QuantityInStock, m.strSalesman as Salesman" +
                                              " FROM (tblInventoryStockProf LEFT JOIN tblWarehouses ON tblInventoryStockProf.WarehouseID = tblWarehouses.WarehouseID) LEFT JOIN tblInventory ON tblInventoryStockProf.ItemNumber = tblInventory.ItemNumber left join tblMCMN m ON tblInventory.lngMCMNID = m.lngMCMNID" +
                                              " INNER JOIN tblInventorySerialized SI ON tblWarehouses.WarehouseID = SI.WarehouseID and SI.ItemNumber = tblInventory.ItemNumber " +
                                              " WHERE ( ReorderPoint > 0 ) AND (QuantityInStock <= ReorderPoint) AND (tblInventory.Serialized = 1) " +
                                              " group by tblInventory.ItemNumber, tblInventory.Description, SI.WarehouseID, tblInventoryStockProf.WarehouseID, tblWarehouses.WarehouseName, ReorderPoint, ReorderQuantity, m.strSalesman" +
                                              " having (count(SerialNumber) < ReorderPoint) ";



                            OleDbCommand cmdInventory = new OleDbCommand(sCmdParts, con);
                            using (OleDbDataReader readerInventory = cmdInventory.ExecuteReader())
                            {
                                while (readerInventory.Read())
                                {
                                    cInventory inventory = new cInventory();

                                    if (readerInventory["ItemNumber"] != DBNull.Value)
                                    {
                                        inventory.ItemNumber = readerInventory["ItemNumber"].ToString();
                                    }
                                    if (readerInventory["Description"] != DBNull.Value)
                                    {
                                        inventory.Description = readerInventory["Description"].ToString();
                                    }
                                    if (readerInventory["WID"] != DBNull.Value)
                                    {
                                        inventory.WarehouseID = readerInventory["WID"].ToString();
                                    }
                                    if (readerInventory["WNAME"] != DBNull.Value)
                                    {
                                        inventory.WarehouseName = readerInventory["WNAME"].ToString();
                                    }
                                    if (readerInventory["ReorderPoint"] != DBNull.Value)
                                    {
                                        inventory.ReorderPoint = Convert.ToDouble(readerInventory["ReorderPoint"]);
                                    }
                                    // A null reorder quantity becomes 0, which the QTYORDER figure
                                    // below then uses.
                                    if (readerInventory["ReorderQuantity"] != DBNull.Value)
                                    {
                                        inventory.ReorderQuantity = Convert.ToDouble(readerInventory["ReorderQuantity"]);
                                    }
                                    else inventory.ReorderQuantity = 0;
                                    if (readerInventory["QuantityInStock"] != DBNull.Value)
                                    {
                                        inventory.QuantityInStock = Convert.ToDouble(readerInventory["QuantityInStock"]);
                                    }
                                    if (readerInventory["Salesman"] != DBNull.Value)
                                    {
                                        inventory.Salesman = readerInventory["Salesman"].ToString();
                                    }

                                    // Items without an open purchase order get 0, since
                                    // TryGetValue sets the out value to its default when the key
                                    // is missing.
                                    double pOQuantity = 0;
                                    dicPOQty.TryGetValue(inventory.ItemNumber, out pOQuantity);
                                    inventory.POQty = pOQuantity;

                                    // A second filter that counts stock on order. For example, 3
                                    // in stock, 2 on order and a reorder point of 5 gives 5 <= 5,
                                    // so the part is listed; with 3 on order it is dropped.
                                    if (inventory.QuantityInStock + pOQuantity <= inventory.ReorderPoint)
                                    {
                                        lInventory.Add(inventory);
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure in either query is logged, and the parts gathered up to
                            // that point still go into the email.
                            WriteError(ex.Message);
                        }

                        // email
                        string emailbody = string.Empty;
                        // The template is copied for each part, its pipe-delimited placeholders
                        // are replaced, and each filled copy is appended with a line break.
                        foreach (cInventory inventory in lInventory)
                        {
                            string sbody = eventDefinition.sEmailBody;

                            sbody = sbody.Replace("|PARTNO|", inventory.ItemNumber);
                            sbody = sbody.Replace("|PARTDESCRIPTION|", inventory.Description);
                            sbody = sbody.Replace("|WAREHOUSEID|", inventory.WarehouseID);
                            sbody = sbody.Replace("|WAREHOUSENAME|", inventory.WarehouseName);
                            // MIN maps to ReorderPoint and MAX maps to ReorderQuantity.
                            sbody = sbody.Replace("|MIN|", inventory.ReorderPoint.ToString());
                            sbody = sbody.Replace("|MAX|", inventory.ReorderQuantity.ToString());
                            sbody = sbody.Replace("|QIS|", inventory.QuantityInStock.ToString());
                            // The suggested order is ReorderQuantity minus (stock plus on order).
                            // For example, 12 - (3 + 2) = 7.
                            sbody = sbody.Replace("|QTYORDER|", (inventory.ReorderQuantity - (inventory.QuantityInStock + inventory.POQty)).ToString());
                            sbody = sbody.Replace("|PRODUCTSALESPERSON|", inventory.Salesman);
                            emailbody = emailbody + sbody + Environment.NewLine;
                        }
                        // Both archive entries are written even when no part qualifies, and then
                        // they record a count of 0 and an empty body.
                        WriteArchive(string.Format("Notification Parts Below Minimum \r\n Action: Email \r\n Datetime Added: {0} \r\n Parts Below Minimum: {1}", DateTime.Now, lInventory.Count));
                        WriteArchive(string.Format("EventID: {0} \r\n Email: \r\n To: {1} \r\n Subject: {2} \r\n Body: {3}",
                            eventDefinition.lngEventID, eventDefinition.sEmailRecipient, eventDefinition.sEmailSubject, emailbody));

                        try
                        {
                            // The email is sent only when at least one part is listed. The
                            // returned task is stored in a local and not awaited, so the method
                            // continues without waiting for the send to finish.
                            if (lInventory.Count > 0)
                            {
                                List<string> lAttachments = new List<string>();
                                var task = sendEmailNetAsync(eventDefinition.sEmailRecipient, eventDefinition.sEmailSubject, emailbody, eventDefinition.ysnHTML, lAttachments, false, new EmailStatusFields());
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteError(String.Format("checkeventNotifications() -> sending email notification: {0}",
                                                        ex.Message));
                        }

                    }
                }
                catch (Exception ex)
                {
                    WriteError(ex.Message);
                }
                finally
                { con.Close(); }
            }
        }

        /// <summary>
        /// Queues an email notification for open service tasks whose scheduled date and time plus
        /// the event's hour offset have passed. Tasks marked suppressed, and tasks that already
        /// carry labour entries, are skipped. Each task that gets a notification row is then marked
        /// suppressed, so later runs leave it out.
        /// </summary>
        public static void TaskOverDue()
        {
            using (OleDbConnection con = new OleDbConnection(ConnectionString))
            {
                try
                {
                    con.Open();

                    // intNumberField is the grace period in hours added to the scheduled time.
                    // Only the first returned row is read.
                    string sCmd = "SELECT  tblEventDefinitions.lngEventID, tblEventDefinitions.intNumberField, tblEventDefinitions.ysnApplyAll " +
                                        " FROM tblEventDefinitions  WHERE ysnActive = " + s_bool_true + " AND lngEventTypeID = " + (int)cEventNotification.Types.TaskOverdue;
                    OleDbCommand cmd = new OleDbCommand(sCmd, con);
                    cEventNotification eventDefinition = new cEventNotification();

                    bool hasevent = false;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            hasevent = true;
                            if (reader["lngEventID"] != DBNull.Value)
                            {
                                eventDefinition.lngEventID = Convert.ToInt32(reader["lngEventID"]);
                            }
                            if (reader["intNumberField"] != DBNull.Value)
                            {
                                eventDefinition.intNumberField = Convert.ToInt32(reader["intNumberField"]);
                            }
                            // A null ysnApplyAll counts as false here, so the customer list in
                            // tblEventDetail is applied.
                            if (reader["ysnApplyAll"] != DBNull.Value)
                            {
                                eventDefinition.ysnApplyAll = Convert.ToBoolean(reader["ysnApplyAll"]);
                            }
                            else eventDefinition.ysnApplyAll = false;
                        }
                    }
                    if (hasevent)
                    {

                        // Starts as "()" and receives one "?" per customer at index 1, so two
                        // customers give "(?,?)". The matching values are bound later as
                        // positional parameters in the same order.
                        string CustomerIDs = "()";
                        List<string> lCustomerIDs = new List<string>();
                        if (!eventDefinition.ysnApplyAll)
                        {
                            string sCmdc = "Select e.lngLinkID, c.CustomerID from tblEventDetail e left join tblCustomers c on e.lngLinkID = c.lngCustomerID " +
                                            " where e.lngEventID = " + eventDefinition.lngEventID.ToString();
                            OleDbCommand cmdc = new OleDbCommand(sCmdc, con);
                            using (OleDbDataReader readerc = cmdc.ExecuteReader())
                            {
                                while (readerc.Read())
                                {
                                    // Links without a matching customer give a null CustomerID and
                                    // are left out, which keeps the placeholder count equal to the
                                    // list length.
                                    if (readerc["CustomerID"] != DBNull.Value)
                                    {
                                        lCustomerIDs.Add(Convert.ToString(readerc["CustomerID"]));
                                    }
                                }
                                if (lCustomerIDs.Count > 0)
                                {
                                    CustomerIDs = CustomerIDs.Insert(1, string.Join(",", lCustomerIDs.Select(c => "?").ToArray()));
                                }
                            }
                        }
                        try
                        {
                            string sCmd2 = " SELECT lngServiceTaskID, dtmServiceTaskScheduledDate, dblServiceTaskScheduledTime, " +
                                            " ysnSuppressOverdueNotifications FROM tblServiceTask where ysnOpen = " + s_bool_true;
                            if (!eventDefinition.ysnApplyAll)
                            {
                                // With no customers listed, "('')" keeps the IN clause valid and
                                // matches only tasks whose ship-to is the empty string.
                                CustomerIDs = CustomerIDs == "()" ? "('')" : CustomerIDs;
                                // Matches the service request's ship-to against the listed
                                // customer IDs. A task without a request has a null strShipTo,
                                // which never satisfies IN, so it drops out.
                                sCmd2 = " SELECT tblServiceTask.lngServiceTaskID, tblServiceTask.dtmServiceTaskScheduledDate, tblServiceTask.dblServiceTaskScheduledTime, " +
                                                " tblServiceTask.ysnSuppressOverdueNotifications " +
                                                " FROM tblServiceTask LEFT JOIN tblServiceRequest ON tblServiceRequest.lngServiceRequestID = tblServiceTask.lngServiceRequestID " +
                                                " WHERE tblServiceTask.ysnOpen = " + s_bool_true + " and tblServiceRequest.strShipTo in " + CustomerIDs;
                            }

                            OleDbCommand cmd2 = new OleDbCommand(sCmd2, con);
                            if (!eventDefinition.ysnApplyAll)
                            {
                                // OleDb binds parameters by position, so the values must be added
                                // in the same order as the "?" markers; the "?" name itself is not
                                // used for matching.
                                foreach (string sCustomerID in lCustomerIDs)
                                    cmd2.Parameters.AddWithValue("?", sCustomerID);
                            }

                            List<int> lTasks = new List<int>();

                            using (OleDbDataReader reader2 = cmd2.ExecuteReader())
                            {
                                while (reader2.Read())
                                {
                                    // Tasks without a scheduled date are skipped.
                                    if (reader2["dtmServiceTaskScheduledDate"] != DBNull.Value)
                                    {
                                        DateTime dtScheduledDate = Convert.ToDateTime(reader2["dtmServiceTaskScheduledDate"]);
                                        double dScheduledTime;
                                        // The scheduled time is stored as a fraction of a day and
                                        // is converted to hours further down. A null time means
                                        // midnight.
                                        if (reader2["dblServiceTaskScheduledTime"] != DBNull.Value) dScheduledTime = Convert.ToDouble(reader2["dblServiceTaskScheduledTime"]); else dScheduledTime = 0;

                                        bool suppress;
                                        // A null flag counts as not suppressed, so the task is
                                        // checked.
                                        if (reader2["ysnSuppressOverdueNotifications"] != DBNull.Value) suppress = Convert.ToBoolean(reader2["ysnSuppressOverdueNotifications"]); else suppress = false;
                                        if (suppress == false)
                                        {
                                            int iTaskID = 0;
                                            if (reader2["lngServiceTaskID"] != DBNull.Value)
                                            {
                                                iTaskID = Convert.ToInt32(reader2["lngServiceTaskID"]);
                                            }


                                            // skip tasks that already have tech hours
                                            string sCmd3 = "SELECT * FROM tblServiceTaskLabour tl left join tblServiceTaskTech tt on tl.lngServiceTaskTechID = tt.lngServiceTaskTechID " +
                                                           " WHERE tt.lngServiceTaskID = " + iTaskID.ToString();
                                            OleDbCommand cmd3 = new OleDbCommand(sCmd3, con);
                                            // Any labour row tied to a tech on this task makes
                                            // HasRows true, and the task is skipped before its
                                            // timing is worked out.
                                            bool hasTech = false;
                                            using (OleDbDataReader reader3 = cmd3.ExecuteReader())
                                            {
                                                hasTech = reader3.HasRows;
                                            }
                                            if (hasTech == true) continue;
                                            // Converts the fraction of a day to hours. For
                                            // example, 0.375 × 24 = 9, so the task counts as
                                            // scheduled at 09:00 on its date.
                                            dScheduledTime = dScheduledTime * 24;
                                            dtScheduledDate = dtScheduledDate.AddHours(dScheduledTime);

                                            // A task scheduled at 09:00 with intNumberField 4
                                            // becomes due for notification from 13:00 onward. A
                                            // negative value moves that point earlier.
                                            DateTime dtNotificationTiming = dtScheduledDate.AddHours(eventDefinition.intNumberField);

                                            if (DateTime.Now >= dtNotificationTiming)
                                            {
                                                if (reader2["lngServiceTaskID"] != DBNull.Value)
                                                {
                                                    lTasks.Add(iTaskID);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The insert and the suppress update run as a pair for each task, in
                            // this order.
                            foreach (int iTaskID in lTasks)
                            {
                                // Same layout as the PMDue insert, except slot 4 holds the task ID
                                // and slot 6 the service-task area code.
                                string sqlCommand = string.Format("INSERT INTO tblEventNotifications (lngActionID, lngEventID, dtmDateTimeAdded, sAddedByUser, sTransactionID, intAreaID) " +
                                            "VALUES ({0}, {1}, {5}{2:s}{5},'{3}','{4}', {6})", cEventNotification.EventAction_Email, eventDefinition.lngEventID, DateTime.Now, "Server Console", iTaskID, s_dateChar, (int)cEventNotification.Areas.ServiceTask);
                                OleDbCommand _cmd2 = new OleDbCommand(sqlCommand, con);
                                try
                                {
                                    _cmd2.ExecuteNonQuery();
                                }
                                catch (Exception _ex)
                                {
                                    // The task is not suppressed, so a later run tries it again.
                                    WriteError(_ex.Message);
                                    continue;
                                }

                                // Sets the suppress flag once the notification is queued.
                                OleDbCommand _cmd3 = new OleDbCommand(string.Format("UPDATE tblServiceTask SET ysnSuppressOverdueNotifications = {0} WHERE lngServiceTaskID = {1}",
                                                                                s_bool_true, iTaskID), con);
                                try
                                {
                                    // If this update fails, the error is logged, but the
                                    // notification row already exists. The task stays
                                    // unsuppressed, so a later run can queue another one.
                                    _cmd3.ExecuteNonQuery();
                                }
                                catch (Exception _ex)
                                {
                                    WriteError(_ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Covers the customer-filtered task scan and the insert loop. A
                            // failure in the scan means no task from this run is queued.
                            WriteError(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs failures from opening the connection or reading the definition.
                    WriteError(ex.Message);
                }
                finally
                { con.Close(); }
            }
        }

        /// <summary>
        /// Queues an email notification for open service tasks that still have no tech assigned
        /// once a number of minutes has passed since they were created. No flag is updated after
        /// the insert, so a task is selected again on every later run while it stays open and
        /// unassigned.
        /// </summary>
        public static void TaskUnassigned()
        {
            using (OleDbConnection con = new OleDbConnection(ConnectionString))
            {
                try
                {
                    con.Open();

                    // intNumberField here is a delay in minutes counted from the task's creation.
                    // Only the first returned row is read.
                    string sCmd = "SELECT  tblEventDefinitions.lngEventID, tblEventDefinitions.intNumberField, tblEventDefinitions.ysnApplyAll " +
                                        " FROM tblEventDefinitions  WHERE ysnActive = " + s_bool_true + " AND lngEventTypeID = " + (int)cEventNotification.Types.TaskUnassigned;
                    OleDbCommand cmd = new OleDbCommand(sCmd, con);
                    cEventNotification eventDefinition = new cEventNotification();

                    bool hasevent = false;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            hasevent = true;
                            if (reader["lngEventID"] != DBNull.Value)
                            {
                                eventDefinition.lngEventID = Convert.ToInt32(reader["lngEventID"]);
                            }
                            if (reader["intNumberField"] != DBNull.Value)
                            {
                                eventDefinition.intNumberField = Convert.ToInt32(reader["intNumberField"]);
                            }
                            // A null ysnApplyAll counts as false here, so the customer list
                            // applies.
                            if (reader["ysnApplyAll"] != DBNull.Value)
                            {
                                eventDefinition.ysnApplyAll = Convert.ToBoolean(reader["ysnApplyAll"]);
                            }
                            else eventDefinition.ysnApplyAll = false;
                        }
                    }
                    if (hasevent)
                    {

                        try
                        {
                            // Built the same way as in TaskOverDue: one "?" per customer inside
                            // the parentheses, with the values bound by position further down.
                            string CustomerIDs = "()";
                            List<string> lCustomerIDs = new List<string>();
                            if (!eventDefinition.ysnApplyAll)
                            {
                                string sCmdc = "Select e.lngLinkID, c.CustomerID from tblEventDetail e left join tblCustomers c on e.lngLinkID = c.lngCustomerID " +
                                                " where e.lngEventID = " + eventDefinition.lngEventID.ToString();
                                OleDbCommand cmdc = new OleDbCommand(sCmdc, con);
                                using (OleDbDataReader readerc = cmdc.ExecuteReader())
                                {
                                    while (readerc.Read())
                                    {
                                        if (readerc["CustomerID"] != DBNull.Value)
                                        {
                                            lCustomerIDs.Add(Convert.ToString(readerc["CustomerID"]));
                                        }
                                    }
                                    if (lCustomerIDs.Count > 0)
                                    {
                                        CustomerIDs = CustomerIDs.Insert(1, string.Join(",", lCustomerIDs.Select(c => "?").ToArray()));
                                    }
                                }
                            }

                            // A task counts as unassigned when its ID appears in no
                            // tblServiceTaskTech row.
                            string sCmd2 = string.Format(" SELECT lngServiceTaskID, dtmServiceTaskCreatedDate, dblServiceTaskCreatedTime, ysnSuppressOverdueNotifications " +
                                             " FROM tblServiceTask WHERE ysnOpen = {0} and lngServiceTaskID not in (SELECT lngServiceTaskID FROM tblServiceTaskTech) ", s_bool_true);
                            if (!eventDefinition.ysnApplyAll)
                            {
                                // With no customers listed, "('')" keeps the IN clause valid and
                                // matches only tasks whose ship-to is the empty string.
                                CustomerIDs = CustomerIDs == "()" ? "('')" : CustomerIDs;
                                // Slot 1 inserts the placeholder list into the SQL text; the
                                // customer values themselves are bound as parameters below.
                                sCmd2 = string.Format(" SELECT lngServiceTaskID, dtmServiceTaskCreatedDate, dblServiceTaskCreatedTime, ysnSuppressOverdueNotifications " +
                                                " FROM tblServiceTask LEFT JOIN tblServiceRequest ON tblServiceRequest.lngServiceRequestID = tblServiceTask.lngServiceRequestID" +
                                                " WHERE tblServiceTask.ysnOpen = {0} and lngServiceTaskID not in (SELECT lngServiceTaskID FROM tblServiceTaskTech) and tblServiceRequest.strShipTo in {1} ", s_bool_true, CustomerIDs);
                            }

                            OleDbCommand cmd2 = new OleDbCommand(sCmd2, con);
                            if (!eventDefinition.ysnApplyAll)
                            {
                                // The values must be added in the same order as the "?" markers,
                                // because OleDb binds them by position.
                                foreach (string sCustomerID in lCustomerIDs)
                                    cmd2.Parameters.AddWithValue("?", sCustomerID);
                            }

                            List<int> lTasks = new List<int>();

                            using (OleDbDataReader reader2 = cmd2.ExecuteReader())
                            {
                                while (reader2.Read())
                                {
                                    // Tasks without a creation date are skipped.
                                    if (reader2["dtmServiceTaskCreatedDate"] != DBNull.Value)
                                    {
                                        DateTime dtCreatedDate = Convert.ToDateTime(reader2["dtmServiceTaskCreatedDate"]);
                                        double dCreatedTime;
                                        if (reader2["dblServiceTaskCreatedTime"] != DBNull.Value) dCreatedTime = Convert.ToDouble(reader2["dblServiceTaskCreatedTime"]); else dCreatedTime = 0;
                                        // Converts the creation time from a fraction of a day to
                                        // hours. For example, 0.25 × 24 = 6, so the task counts as
                                        // created at 06:00.
                                        dCreatedTime = dCreatedTime * 24;
                                        dtCreatedDate = dtCreatedDate.AddHours(dCreatedTime);

                                        // Minutes here, unlike the hours used by TaskOverDue. For
                                        // example, a task created at 08:00 with intNumberField 90
                                        // is reported from 09:30 onward.
                                        DateTime dtNotificationTiming = dtCreatedDate.AddMinutes(eventDefinition.intNumberField);

                                        if (DateTime.Now >= dtNotificationTiming)
                                        {
                                            if (reader2["lngServiceTaskID"] != DBNull.Value)
                                            {
                                                lTasks.Add(Convert.ToInt32(reader2["lngServiceTaskID"]));
                                            }
                                        }
                                    }
                                }
                            }

                            // Each task gets one notification row. A failed insert is logged and
                            // the loop continues with the next task.
                            foreach (int iTaskID in lTasks)
                            {
                                string sqlCommand = string.Format("INSERT INTO tblEventNotifications (lngActionID, lngEventID, dtmDateTimeAdded, sAddedByUser, sTransactionID, intAreaID) " +
                                            "VALUES ({0}, {1}, {5}{2:s}{5},'{3}','{4}', {6})", cEventNotification.EventAction_Email, eventDefinition.lngEventID, DateTime.Now, "Server Console", iTaskID, s_dateChar, (int)cEventNotification.Areas.ServiceTask);
                                OleDbCommand _cmd2 = new OleDbCommand(sqlCommand, con);
                                try
                                {
                                    _cmd2.ExecuteNonQuery();
                                }
                                catch (Exception _ex)
                                {
                                    WriteError(_ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Covers the customer lookup, the task scan and the insert loop; a
                            // failure in either query means no task is queued on this run.
                            WriteError(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs failures from opening the connection or reading the definition. The
                    // connection is closed in every case.
                    WriteError(ex.Message);
                }
                finally
                { con.Close(); }
            }
        }
        #endregion

    }
}
