/*
 * Sends queued event notifications from tblEventNotifications and queues new ones for expiring
 * equipment contracts. CheckEventNotifications first purges held task rows, then reads every
 * pending row, either joined to its event definition or with subject, body and recipient taken
 * from the row's own text fields. Placeholders are filled from keyword maps chosen by event type,
 * and each row is then emailed or sent as SMS and deleted. Within that pass every command shares
 * one connection, and the pending rows are read in full before any other command runs on it.
 * ContractExpiry inserts rows into the same table, for contracts nearing their end date.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace MiracleServiceNotification
{
    public static partial class db
    {
        #region Functions

        /// <summary>
        /// Runs one pass over the notification queue. Any failure outside the inner try blocks is
        /// logged by the outer catch and stops the pass. That includes a failed delete. Rows not
        /// yet processed stay in the table.
        /// </summary>
        public static void CheckEventNotifications()
        {
            // One connection serves every command in the pass, including the deletes and provider
            // lookups made inside the loop.
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    conn.Open();
                    //remove any holding notifications
                    try
                    {
                        // Rows with intAreaID 4 whose sTransactionID matches a service task with
                        // ysnHoldEvents set to s_bool_true are removed before the read, so they
                        // are never sent. The command's result is ignored and any error is
                        // swallowed, so a failed purge does not stop the rest of the pass.
                        string sql = string.Format("DELETE tblEventNotifications WHERE intAreaID = 4 AND sTransactionID in (SELECT lngServiceTaskID FROM tblServiceTask WHERE ysnHoldEvents = {0}) ", s_bool_true);
                        OleDbCommand cmd = new OleDbCommand(sql, conn);
                        cmd.ExecuteScalar();
                    }
                    catch (Exception)
                    {

                    }
                    
                    // The query combines three sources with UNION. The first joins each
                    // notification with action 1 or 4 to its event definition. The definition
                    // supplies subject, body, recipient, event type, HTML flag and attachment
                    // level. The other two sources use no definition and build these columns from
                    // the row's own text fields.
                    string sql1 = "SELECT tblEventNotifications.lngID, tblEventNotifications.lngActionID, tblEventNotifications.lngEventID, tblEventNotifications.dtmDateTimeAdded, tblEventNotifications.sAddedByUser, tblEventNotifications.sTransactionID, tblEventNotifications.intAreaID, tblEventNotifications.sText, tblEventNotifications.sText1, tblEventNotifications.sText2, tblEventNotifications.sText3, tblEventDefinitions.sEmailSubject, tblEventDefinitions.sEmailBody, tblEventDefinitions.sEmailRecipient, tblEventDefinitions.lngEventTypeID, tblEventDefinitions.ysnHTML, tblEventDefinitions.intAttachmentLevel ";
                    sql1 += " FROM tblEventNotifications INNER JOIN tblEventDefinitions ON tblEventNotifications.lngEventID = tblEventDefinitions.lngEventID ";
                    sql1 += " WHERE tblEventNotifications.lngActionID = 1 or tblEventNotifications.lngActionID = 4 ";
                    sql1 += " UNION ";
                    // Second source: action 0 rows with event 30 or 39 and sTransactionID 0. sText
                    // becomes the recipient, sText1 the subject and sText2 the body. The event
                    // type is fixed at 39, with plain text and attachment level 0.
                    sql1 += " SELECT tblEventNotifications.lngID, tblEventNotifications.lngActionID, tblEventNotifications.lngEventID, tblEventNotifications.dtmDateTimeAdded, tblEventNotifications.sAddedByUser, tblEventNotifications.sTransactionID , tblEventNotifications.intAreaID, tblEventNotifications.sText, tblEventNotifications.sText1, tblEventNotifications.sText2,  tblEventNotifications.sText3, tblEventNotifications.sText1 as sEmailSubject, tblEventNotifications.sText2 as sEmailBody, tblEventNotifications.sText as sEmailRecipient , 39 as lngEventTypeID, 0 as ysnHTML, 0 as intAttachmentLevel ";
                    sql1 += " FROM tblEventNotifications ";
                    sql1 += " WHERE tblEventNotifications.sTransactionID = 0 AND tblEventNotifications.lngActionID = 0 AND tblEventNotifications.lngEventID in (30, 39) ";
                    sql1 += " UNION ";
                    // Third source: action 0 rows with event 41, mapped the same way but with
                    // event type 41 and no sTransactionID condition.
                    sql1 += " SELECT tblEventNotifications.lngID, tblEventNotifications.lngActionID, tblEventNotifications.lngEventID, tblEventNotifications.dtmDateTimeAdded, tblEventNotifications.sAddedByUser, tblEventNotifications.sTransactionID , tblEventNotifications.intAreaID, tblEventNotifications.sText, tblEventNotifications.sText1, tblEventNotifications.sText2,  tblEventNotifications.sText3, tblEventNotifications.sText1 as sEmailSubject, tblEventNotifications.sText2 as sEmailBody, tblEventNotifications.sText as sEmailRecipient , 41 as lngEventTypeID, 0 as ysnHTML, 0 as intAttachmentLevel ";
                    sql1 += " FROM tblEventNotifications ";
                    sql1 += " WHERE tblEventNotifications.lngActionID = 0  AND tblEventNotifications.lngEventID = 41 ";

                    OleDbCommand cmd1 = new OleDbCommand(sql1, conn);

                    // The reader is drained into this list and closed before any notification is
                    // handled, so the later commands on conn do not run while it is still open.
                    List<cEventNotification> list = new List<cEventNotification>();
                    using (OleDbDataReader dr1 = cmd1.ExecuteReader())
                    {
                        if (dr1.HasRows)
                        {
                            while (dr1.Read())
                            {
                                cEventNotification notification = new cEventNotification();

                                // Numeric, date and flag columns that are NULL keep the
                                // cEventNotification defaults. Only the area, the four text fields
                                // and the recipient get explicit fallbacks below.
                                if (dr1["lngID"] != System.DBNull.Value)
                                {
                                    notification.lngID = Convert.ToInt32(dr1["lngID"]);
                                }

                                if (dr1["lngActionID"] != System.DBNull.Value)
                                {
                                    notification.lngActionID = Convert.ToInt32(dr1["lngActionID"]);
                                }

                                if (dr1["lngEventID"] != System.DBNull.Value)
                                {
                                    notification.lngEventID = Convert.ToInt32(dr1["lngEventID"]);
                                }

                                if (dr1["dtmDateTimeAdded"] != System.DBNull.Value)
                                {
                                    notification.dtmDateTimeAdded = Convert.ToDateTime(dr1["dtmDateTimeAdded"]);
                                }

                                if (dr1["sAddedByUser"] != System.DBNull.Value)
                                {
                                    notification.sAddedByUser = dr1["sAddedByUser"].ToString();
                                }

                                if (dr1["sTransactionID"] != System.DBNull.Value)
                                {
                                    notification.sTransactionID = dr1["sTransactionID"].ToString();
                                }

                                if (dr1["intAreaID"] != System.DBNull.Value)
                                {
                                    notification.intAreaID = Convert.ToInt32(dr1["intAreaID"]);
                                }
                                else
                                {
                                    notification.intAreaID = -1;
                                }

                                if (dr1["sText"] != System.DBNull.Value)
                                {
                                    notification.sText = dr1["sText"].ToString();
                                }
                                else
                                {
                                    // Text fields fall back to an empty string rather than null.
                                    // This means sText.ToLower() and the Replace calls below that
                                    // take sText as the new value never meet null.
                                    notification.sText = "";
                                }

                                if (dr1["sText1"] != System.DBNull.Value)
                                {
                                    notification.sText1 = dr1["sText1"].ToString();
                                }
                                else
                                {
                                    notification.sText1 = "";
                                }

                                if (dr1["sText2"] != System.DBNull.Value)
                                {
                                    notification.sText2 = dr1["sText2"].ToString();
                                }
                                else
                                {
                                    notification.sText2 = "";
                                }

                                if (dr1["sText3"] != System.DBNull.Value)
                                {
                                    notification.sText3 = dr1["sText3"].ToString();
                                }
                                else
                                {
                                    notification.sText3 = "";
                                }

                                // Subject and body have no fallback here. When NULL they keep the
                                // class default, and they are only defaulted later if at least one
                                // field keyword is substituted.
                                if (dr1["sEmailSubject"] != System.DBNull.Value)
                                {
                                    notification.sEmailSubject = dr1["sEmailSubject"].ToString();
                                }

                                if (dr1["sEmailBody"] != System.DBNull.Value)
                                {
                                    notification.sEmailBody = dr1["sEmailBody"].ToString();
                                }

                                if (dr1["sEmailRecipient"] != System.DBNull.Value)
                                {
                                    notification.sEmailRecipient = dr1["sEmailRecipient"].ToString();
                                }
                                else
                                {
                                    // An empty recipient lets the recipient cleanup below always
                                    // call Replace; an empty string stays empty through it.
                                    notification.sEmailRecipient = "";
                                }

                                if (dr1["lngEventTypeID"] != System.DBNull.Value)
                                {
                                    notification.lngEventTypeID = Convert.ToInt32(dr1["lngEventTypeID"]);
                                }

                                if (dr1["ysnHTML"] != System.DBNull.Value)
                                {
                                    notification.ysnHTML = Convert.ToBoolean(dr1["ysnHTML"]);
                                }

                                if (dr1["intAttachmentLevel"] != System.DBNull.Value)
                                {
                                    notification.intAttachmentLevel = Convert.ToInt32(dr1["intAttachmentLevel"]);
                                }


                                list.Add(notification);
                            }
                        }
                    }

                    // With no pending rows nothing further runs and the finally block closes the
                    // connection.
                    if (list.Count > 0)
                    {

                        foreach (cEventNotification oEventNotification in list)
                        {

                            // recipients fills keywords in the recipient string; fields fills
                            // subject and body. Both start empty and are swapped by whichever
                            // event-type branches below match. The branches are not exclusive, so
                            // a later matching branch overwrites the maps set by an earlier one.
                            Dictionary<string, string> recipients = new Dictionary<string, string>();
                            Dictionary<string, string> fields = new Dictionary<string, string>();
                            // The negated chain is true when the type equals any of the listed
                            // task-related constants, and the email authorisation request type is
                            // added by the final test. For these, both maps come from the service
                            // task whose id is in sTransactionID.
                            if (!(oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskCreated &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskModified &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskModifiedByOther &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskCompleted &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskRescheduled &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskWebClosed &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_OverDueTask &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_PartsNeeded &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskAssigned &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_DocumentAdded &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_PartsBelowMin &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskUnassigned &&
                                oEventNotification.lngEventTypeID != cEventNotification.EventType_TaskSLA &&
                                oEventNotification.lngEventTypeID != cEventNotification.Task_Cancelled &&
                                oEventNotification.lngEventTypeID != cEventNotification.Confirm_New_Task &&
                                oEventNotification.lngEventTypeID != cEventNotification.Upload_Invoice) ||
                                oEventNotification.lngEventTypeID == (int)enEventType.enEmailAuthorisationRequest)
                            {
                                recipients = getKeyWordsServiceTaskRecipientList(oEventNotification.sTransactionID);
                                fields = getKeyWordsServiceTask(oEventNotification.sTransactionID);
                                // For STA changed or deleted events, the notification's own sText
                                // is exposed as the |TASKAREA| keyword.
                                if (oEventNotification.lngEventTypeID == (int)enEventType.enSTAChanged || oEventNotification.lngEventTypeID == (int)enEventType.enSTADeleted)
                                {
                                    // get the task area
                                    fields.Add("|TASKAREA|", oEventNotification.sText);
                                }
                            }

                            // Each of the following branches loads keyword sources for a different
                            // record type, all keyed by sTransactionID.
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enCalsavioCaseSummaryCreated)
                            {
                                fields = getKeyWordsSEC(oEventNotification.sTransactionID);
                                recipients = getKeyWordsSECRecipientList(oEventNotification.sTransactionID);
                            }

                            if (oEventNotification.lngEventTypeID == (int)enEventType.enCalsavioEquipmentUnresolved)
                            {
                                fields = getKeyWordsServiceEquipment(oEventNotification.sTransactionID);
                                recipients = getKeyWordsServiceEquipmentRecipientList(oEventNotification.sTransactionID);
                            }

                            if (oEventNotification.lngEventTypeID == (int)enEventType.enCustomerAdded)
                            {
                                fields = getKeyWordsCustomer(oEventNotification.sTransactionID);
                                // The creator comes from the notification row itself, not from the
                                // customer keywords.
                                fields.Add("|CREATEDUSER|", oEventNotification.sAddedByUser);
                                recipients = getKeyWordsCustomerRecipientList(oEventNotification.sTransactionID);
                            }

                            // Task-note keywords are used only when the area is SYS_TASK. A note
                            // event from another area keeps whatever maps were set above.
                            if ((oEventNotification.lngEventTypeID == (int)enEventType.enSTATaskNoteChanged ||
                                oEventNotification.lngEventTypeID == (int)enEventType.enSTATaskNoteNew) && oEventNotification.intAreaID == cEventNotification.SYS_TASK)
                            {
                                fields = getKeyWordsServiceTaskNote(oEventNotification.sTransactionID);
                                recipients = getKeyWordsServiceTaskNoteRecipientList(oEventNotification.sTransactionID);
                            }
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enSalesOrderAdded ||
                                oEventNotification.lngEventTypeID == (int)enEventType.enSalesOrderChanged ||
                                oEventNotification.lngEventTypeID == (int)enEventType.enSalesOrderDeleted||
                                oEventNotification.lngEventTypeID == (int)enEventType.enCustomerDocChanged)
                            {
                                // Failures are swallowed. If the field lookup throws, both maps
                                // stay as they were. If only the recipient lookup throws, the
                                // sales order fields are kept with the earlier recipients.
                                try
                                {
                                    fields = getKeyWordsSalesOrder(oEventNotification.sTransactionID);
                                    recipients = getKeyWordsSalesOrderRecipientList(oEventNotification.sTransactionID);
                                }
                                catch (Exception)
                                {

                                }
                            }
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enLoginAssist)
                            {
                                try
                                {
                                    // The try absorbs a duplicate-key error from Add, leaving any
                                    // existing |LOGINASSIST| value in place.
                                    fields.Add("|LOGINASSIST|", oEventNotification.sText);
                                }
                                catch (Exception)
                                {

                                }
                            }
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enEmailTest)
                            {
                                try
                                {
                                    // The test email loads only recipient keywords. Subject and
                                    // body fields stay as earlier branches set them, or empty if
                                    // none matched.
                                    recipients = getKeyWordsEmailTest();
                                }
                                catch (Exception)
                                {

                                }
                            }
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enNotifyAsigned)
                            {
                            }
                            // sText is expected as pipe-separated KEY:value pairs with an
                            // |ORDERCOMMENTS: section before |TECHNAME:. The comments are cut out
                            // on their own so pipes or colons inside them do not break the pairs.
                            // Example: "|A:1|ORDERCOMMENTS:x|y|TECHNAME:Bo" gives |A|=1,
                            // |ORDERCOMMENTS|=x|y and |TECHNAME|=Bo. If either marker is missing,
                            // Substring throws and the whole block is skipped.
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enWMSNeedOrder)
                            {
                                try
                                {
                                    // These values are written straight into body and subject
                                    // here, before the general fields pass, and are not added to
                                    // fields.
                                    Dictionary<string, string> orderFields = new Dictionary<string, string>();
                                    string text = oEventNotification.sText;

                                    int commentindex = text.IndexOf("|ORDERCOMMENTS:");
                                    int techIndex = text.IndexOf("|TECHNAME:");
                                    // With the example above, commentindex is 4 and techIndex 22.
                                    // textWithoutComments is then "|A:1|TECHNAME:Bo" and
                                    // commentTxt is "|ORDERCOMMENTS:x|y".
                                    string textWithoutComments = text.Substring(0, commentindex) + text.Substring(techIndex, text.Length - techIndex);
                                    string commentTxt = oEventNotification.sText.Substring(commentindex, techIndex - commentindex);
                                    // The leading pipe produces an empty first segment. It fails
                                    // the keyValue[1] lookup and the inner catch skips it.
                                    string[] parts = textWithoutComments.Split(new char[] { '|' });
                                    foreach (string part in parts)
                                    {
                                        try
                                        {
                                            // Only the first colon separates key from value. Extra
                                            // pieces are joined back with colons, so "TIME:10:30"
                                            // gives |TIME| = "10:30".
                                            string[] keyValue = part.Split(new char[] { ':' });
                                            string fieldKey = string.Format("|{0}|", keyValue[0]);
                                            string fieldValue = keyValue[1];
                                            if (keyValue.Length > 2)
                                            {
                                                fieldValue = String.Join(":", keyValue.Skip(1));
                                            }
                                            // A repeated key throws on Add and the inner catch
                                            // drops the later value, so the first occurrence of a
                                            // key wins.
                                            orderFields.Add(fieldKey, fieldValue);
                                        }
                                        catch
                                        {
                                            // do nothing
                                        }
                                    }

                                    int markerLength = "|ORDERCOMMENTS:".Length;
                                    // Cutting off the 15-character marker leaves only the comment
                                    // text, including any pipes or colons it holds.
                                    string orderComments = commentTxt.Substring(markerLength, commentTxt.Length - markerLength);
                                    orderFields.Add("|ORDERCOMMENTS|", orderComments);

                                    foreach (string key in orderFields.Keys)
                                    {
                                        // A null body or subject throws here, and the outer catch
                                        // then abandons the remaining replacements for this block.
                                        oEventNotification.sEmailBody = oEventNotification.sEmailBody.Replace(key, orderFields[key]);
                                        oEventNotification.sEmailSubject = oEventNotification.sEmailSubject.Replace(key, orderFields[key]);
                                    }
                                }catch (Exception)
                                {

                                }
                            }
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enWMSOrderChanged )
                            {
                                try
                                {
                                    Dictionary<string, string> orderFields = new Dictionary<string, string>();
                                    string text = oEventNotification.sText;

                                    // The marker is searched without its leading pipe here, and
                                    // the tail runs to the end of the string, so nothing is
                                    // trimmed. The cut keeps the pipe before ORDERCOMMENTS in
                                    // textWithoutComments, which only adds an empty segment.
                                    int commentindex = text.IndexOf("ORDERCOMMENTS:");
                                    // Example: "|A:1|ORDERCOMMENTS:x|TECHNAME:Bo" gives
                                    // commentindex 5 and techIndex 20. textWithoutComments is then
                                    // "|A:1||TECHNAME:Bo" and commentTxt is "ORDERCOMMENTS:x".
                                    int techIndex = text.IndexOf("|TECHNAME:");
                                    string textWithoutComments = text.Substring(0, commentindex) + text.Substring(techIndex, text.Length - techIndex);
                                    string commentTxt = oEventNotification.sText.Substring(commentindex, techIndex - commentindex);
                                    string[] parts = textWithoutComments.Split(new char[] { '|' });
                                    foreach (string part in parts)
                                    {
                                        try
                                        {
                                            // Colons and duplicate keys are handled as in the
                                            // block above: extra colons stay in the value and the
                                            // first occurrence of a key is kept.
                                            string[] keyValue = part.Split(new char[] { ':' });
                                            string fieldKey = string.Format("|{0}|", keyValue[0]);
                                            string fieldValue = keyValue[1];
                                            if (keyValue.Length > 2)
                                            {
                                                fieldValue = String.Join(":", keyValue.Skip(1));
                                            }
                                            orderFields.Add(fieldKey, fieldValue);
                                        }
                                        catch
                                        {
                                            // do nothing
                                        }
                                    }

                                    int markerLength = "ORDERCOMMENTS:".Length;
                                    // This marker has no leading pipe, so 14 characters are cut;
                                    // in the example that leaves "x".
                                    string orderComments = commentTxt.Substring(markerLength, commentTxt.Length - markerLength);
                                    orderFields.Add("|ORDERCOMMENTS|", orderComments);

                                    foreach (string key in orderFields.Keys)
                                    {
                                        oEventNotification.sEmailBody = oEventNotification.sEmailBody.Replace(key, orderFields[key]);
                                        oEventNotification.sEmailSubject = oEventNotification.sEmailSubject.Replace(key, orderFields[key]);
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }

                            // Holds a file path to attach. Only the signature and PDF branches
                            // below fill it, from SignatureCapture's return value.
                            string AttachmentString = string.Empty;
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enSTACompleteWSignature)
                            {
                                // The check ignores case, so "Document" also matches. The
                                // signature capture runs, the row is deleted and no email is sent.
                                // A failed delete rethrows and ends the pass through the outer
                                // catch.
                                if (oEventNotification.sText.ToLower() == "document")
                                {
                                    SignatureCapture(oEventNotification.sTransactionID, true);
                                    DeleteEventNotificationFromDatabase(conn, oEventNotification);
                                    continue;
                                }
                                // Same early exit when the task's customer notification flag is
                                // off; the path SignatureCapture returns is discarded.
                                if (!getCustomerNotificationFlag(oEventNotification.sTransactionID))
                                {
                                    SignatureCapture(oEventNotification.sTransactionID, true);
                                    DeleteEventNotificationFromDatabase(conn, oEventNotification);
                                    continue;
                                }

                                // Otherwise the task keywords are loaded and the captured file is
                                // attached to the email.
                                recipients = getKeyWordsServiceTaskRecipientList(oEventNotification.sTransactionID);
                                fields = getKeyWordsServiceTask(oEventNotification.sTransactionID);
                                AttachmentString = SignatureCapture(oEventNotification.sTransactionID, true);
                            }
                            // Send PDF and bring back print Signature File Path
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enSendPDF)
                            {
                                // The row's own text fields replace the definition's subject, body
                                // and recipient, and task keywords are then applied to them.
                                // SignatureCapture is called here with false rather than true.
                                oEventNotification.sEmailSubject = oEventNotification.sText;
                                oEventNotification.sEmailBody = oEventNotification.sText1;
                                oEventNotification.sEmailRecipient = oEventNotification.sText2;
                                recipients = getKeyWordsServiceTaskRecipientList(oEventNotification.sTransactionID);
                                fields = getKeyWordsServiceTask(oEventNotification.sTransactionID);

                                AttachmentString = SignatureCapture(oEventNotification.sTransactionID, false);

                            }
                            // Send Email Event Notification
                            if (oEventNotification.lngEventTypeID == (int)enEventType.enEmailNotification)
                            {
                                // Only the body is HTML-decoded; recipient and subject are used as
                                // stored.
                                oEventNotification.sEmailRecipient = oEventNotification.sText;
                                oEventNotification.sEmailSubject = oEventNotification.sText1;
                                oEventNotification.sEmailBody = WebUtility.HtmlDecode(oEventNotification.sText2);
                            }
                            // Recipient placeholders are expanded first, so one keyword may become
                            // several addresses before the cleanup below.
                            foreach (string key in recipients.Keys)
                            {
                                oEventNotification.sEmailRecipient = oEventNotification.sEmailRecipient.Replace(key, recipients[key]);
                            }
                            // Cleanup example: "a@x; ;b@y;;" loses its spaces to give
                            // "a@x;;b@y;;". The single Replace pass gives "a@x;b@y;", and the loop
                            // trims the trailing semicolon. A run of three semicolons only shrinks
                            // to two, because Replace does not rescan its output.
                            oEventNotification.sEmailRecipient = oEventNotification.sEmailRecipient.Replace(" ", "");
                            oEventNotification.sEmailRecipient = oEventNotification.sEmailRecipient.Replace(";;", ";");
                            while (oEventNotification.sEmailRecipient.EndsWith(";"))
                            {
                                oEventNotification.sEmailRecipient = oEventNotification.sEmailRecipient.Remove(oEventNotification.sEmailRecipient.Length - 1);
                            }
                            foreach (string key in fields.Keys)
                            {
                                // The "<subject>" and "<body>" fallbacks are applied only when
                                // fields has at least one key. With no fields, an empty or null
                                // subject or body is left as it is.
                                if(String.IsNullOrEmpty(oEventNotification.sEmailSubject)) oEventNotification.sEmailSubject = "<subject>";
                                if (String.IsNullOrEmpty(oEventNotification.sEmailBody)) oEventNotification.sEmailBody = "<body>";
                                oEventNotification.sEmailSubject = oEventNotification.sEmailSubject.Replace(key, fields[key]);
                                oEventNotification.sEmailBody = oEventNotification.sEmailBody.Replace(key, fields[key]);
                            }
                            try
                            {
                                // The double-pipe placeholder in the body is replaced with sText.
                                oEventNotification.sEmailBody = oEventNotification.sEmailBody.Replace("||", oEventNotification.sText);
                            }
                            catch (Exception)
                            {

                            }

                            // write the info to the archive
                            WriteArchive(string.Format("NotificationID: {0} \r\n " +
                                "Action: {1} \r\n " +
                                "EventID: {2} \r\n " +
                                "DatetimeAdded: {3} \r\n " +
                                "AddedBy: {4} \r\n " +
                                "TransactionID: {5} \r\n " +
                                "Email: \r\n To: {6} \r\n " +
                                "Subject: {7} \r\n " +
                                "Body: {8}",
                                oEventNotification.lngID,
                                oEventNotification.lngActionID,
                                oEventNotification.lngEventID,
                                oEventNotification.dtmDateTimeAdded,
                                oEventNotification.sAddedByUser,
                                oEventNotification.sTransactionID,
                                oEventNotification.sEmailRecipient,
                                oEventNotification.sEmailSubject,
                                oEventNotification.sEmailBody
                            ));

                            

                            // Attachment collection and sending share one try. An error in either
                            // is logged, and the row is still deleted below.
                            try
                            {
                                List<string> attachments = new List<string>();
                                // Level 0 takes every attachment of the task and level 1 uses
                                // getTaskAttachment. Any other level starts with no attachments.
                                if (oEventNotification.intAttachmentLevel == 0)
                                {
                                    attachments = getTaskAttachmentAll(oEventNotification.sTransactionID);
                                }
                                if (oEventNotification.intAttachmentLevel == 1)
                                {
                                    attachments = getTaskAttachment(oEventNotification.sTransactionID);
                                }

                                if (oEventNotification.lngEventTypeID == (int)enEventType.enEmailNotification)
                                {
                                    if (!String.IsNullOrEmpty(oEventNotification.sText3))
                                    {
                                        try
                                        {
                                            // sText3 holds extra attachment paths separated by
                                            // pipes. Empty segments are skipped, so "a.pdf||b.pdf"
                                            // adds two paths.
                                            string[] atts = oEventNotification.sText3.Split(new char[] { '|' });
                                            foreach (string att in atts)
                                            {
                                                if (!String.IsNullOrEmpty(att))
                                                {
                                                    attachments.Add(att);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            WriteError(String.Format("checkeventNotifications() -> sfetching attachments Event 39: {0}", ex.Message));
                                        }
                                    }
                                }

                                if (!String.IsNullOrEmpty(AttachmentString))
                                {
                                    attachments.Add(AttachmentString);
                                }

                                // Email goes out for the email action and for action 0. The
                                // returned task is not awaited, so only exceptions raised before
                                // sendEmailNetAsync returns reach the catch below. The row is
                                // deleted without waiting for the send to finish.
                                if (oEventNotification.lngActionID == cEventNotification.EventAction_Email || oEventNotification.lngActionID == 0)
                                {
                                    Task t = sendEmailNetAsync(
                                            oEventNotification.sEmailRecipient,
                                            oEventNotification.sEmailSubject,
                                            oEventNotification.sEmailBody, oEventNotification.ysnHTML,
                                            attachments, false, new EmailStatusFields()
                                        );
                                }

                                // Action 4 uses the cleaned recipient string for SMS. Each entry
                                // can yield a recipient as a phone number, through a tblProviders
                                // lookup, or both.
                                if (oEventNotification.lngActionID == 4)
                                {
                                    // Send out SMS to users that have provider entries and have the SMS Status attribute enabled

                                    String[] emails = oEventNotification.sEmailRecipient.Split(new char[] { ';' });
                                    List<TwilioSms> smsRecipientList = new List<TwilioSms>();
                                    foreach (var item in emails)
                                    {
                                        // Before we check the provider database, see if the "email" that was sent to us is actually
                                        // an SMS number. If it is, add it to the message to be sent and move on to the next email
                                        string phonePattern = @"^\+?(\d[\d-. ]+)?(\([\d-. ]+\))?[\d-. ]+\d$";
                                        Regex regex = new Regex(phonePattern);
                                        if (regex.IsMatch(item))
                                        {
                                            // If it does not start with +1 add it
                                            string EmailSMS = item.StartsWith("+1") ? item : "+1" + item;
                                            smsRecipientList.Add(
                                            new TwilioSms()
                                            {
                                                To = EmailSMS,
                                                Body = oEventNotification.sEmailBody
                                            });
                                        }

                                        // A matched phone number is still looked up here. A
                                        // recipient is added only for a provider row whose
                                        // strEmail equals the item and whose SMSStatus is 1.
                                        string sql2 = "SELECT ProviderPhone from tblProviders where strEmail = ? and SMSStatus = 1";
                                        var cmd2 = new OleDbCommand(sql2, conn);
                                        // OleDb binds parameters by position to the ? marker, so
                                        // the @strEmail name plays no part in matching.
                                        cmd2.Parameters.AddWithValue("@strEmail", item);
                                        using (OleDbDataReader dr2 = cmd2.ExecuteReader())
                                        {
                                            // Only the first matching provider row is used.
                                            if (dr2.Read())
                                            {
                                                if (dr2["ProviderPhone"] != DBNull.Value)
                                                {
                                                    string ProviderPhone = dr2["ProviderPhone"].ToString();
                                                    ProviderPhone = ProviderPhone.StartsWith("+1") ? ProviderPhone : "+1" + ProviderPhone;
                                                    smsRecipientList.Add(
                                                    new TwilioSms()
                                                    {
                                                        To = ProviderPhone,
                                                        Body = oEventNotification.sEmailBody
                                                    });
                                                }
                                            }
                                        }
                                    }
                                    // Two or more recipients go out as one group SMS under
                                    // MSUserID. Exactly one uses sendSMSNetAsync with subject,
                                    // body and the collected attachments, and none sends nothing.
                                    // Neither task is awaited.
                                    if (smsRecipientList.Count > 1)
                                    {
                                        Task TXT = sendGroupSMSNetAsync(smsRecipientList, MSUserID.ToString());
                                    }
                                    else if (smsRecipientList.Count == 1)
                                    {
                                        Task TXT = sendSMSNetAsync(
                                                smsRecipientList[0].To,
                                                oEventNotification.sEmailSubject,
                                                oEventNotification.sEmailBody,
                                                oEventNotification.ysnHTML,
                                                attachments, false,
                                                new EmailStatusFields()
                                            );
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteError(String.Format("checkeventNotifications() -> sending email notification: {0}", ex.Message));
                            }
        
                            
                            // The row is removed whether or not sending succeeded, so it is not
                            // picked up again by a later pass. If this delete fails it rethrows,
                            // and the outer catch ends the pass.
                            DeleteEventNotificationFromDatabase(conn, oEventNotification);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged; rows not yet reached remain in
                    // tblEventNotifications.
                    WriteError(String.Format("CheckEventNotifications : {0}", ex.Message));
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes one queued row by its lngID. A failure is logged and then rethrown as a new
        /// Exception carrying the same message. In CheckEventNotifications that exception reaches
        /// the outer handler and ends the pass.
        /// </summary>
        private static void DeleteEventNotificationFromDatabase(OleDbConnection conn, cEventNotification lEvent)
        {
            string sql = "DELETE FROM tblEventNotifications WHERE lngID = " + lEvent.lngID.ToString();
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {

                WriteError(String.Format("checkeventNotifications() -> deleting notification: {0}", ex.Message));
                throw new Exception(String.Format("checkeventNotifications() -> deleting notification: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Queues an email notification for each active equipment contract that ends within the
        /// configured number of days and is not listed in tblServiceEquipmentContractExpiring. The
        /// rows go into tblEventNotifications, the table CheckEventNotifications reads and clears.
        /// </summary>
        public static void ContractExpiry()
        {
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                try {   
                    conn.Open();
                    // Looks for an active event definition of type SEC_EXPIRY and uses only the
                    // first row read. If none is found, nothing else happens.
                    string sql = $"SELECT  tblEventDefinitions.lngEventID, tblEventDefinitions.intNumberField  FROM tblEventDefinitions  WHERE lngEventTypeID = {(int)enEventType.SEC_EXPIRY} AND ysnActive = {s_bool_true}";
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cEventNotification notification = new cEventNotification();

                    bool  foundDef = false;

                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            foundDef = true;
                            if (dr["lngEventID"] != System.DBNull.Value)
                            {
                                notification.lngEventID = Convert.ToInt32(dr["lngEventID"]);
                            }

                            if (dr["intNumberField"] != System.DBNull.Value)
                            {
                                // intNumberField is the look-ahead in days; it is added to the
                                // current time below.
                                notification.intNumberField = Convert.ToInt32(dr["intNumberField"]);
                            }
                        }
                    }
                    if (foundDef)
                    {
                        try
                        {
                            // Example: with intNumberField 30, any active contract whose end date
                            // is at most 30 days from now is selected, including contracts already
                            // past their end. A negative value moves the cutoff into the past.
                            DateTime dateEnd = DateTime.Now.AddDays(notification.intNumberField);
                            // The date is written in the sortable ISO form (yyyy-MM-ddTHH:mm:ss)
                            // between s_dateChar delimiters, whatever the current culture.
                            sql = $"SELECT lngSECID FROM tblServiceEquipmentContract WHERE dtmEndDate <= {s_dateChar}{dateEnd:s}{s_dateChar} AND ysnActive = {s_bool_true} AND lngSECID not in (select lngSECID from tblServiceEquipmentContractExpiring)";
                            
                            cmd = new OleDbCommand(sql, conn);
                            // Contract ids are collected and the reader closed before any insert
                            // runs on the same connection.
                            List<int> list = new List<int>();
                            using (OleDbDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    if (dr["lngSECID"] != System.DBNull.Value)
                                    {
                                        list.Add(Convert.ToInt32(dr["lngSECID"]));
                                    }
                                }
                            }
                            foreach(int n in list)
                            {
                                // Each row gets the email action and the definition's event id. It
                                // also gets the current time in sortable form between s_dateChar,
                                // the user text "Server Console", the contract id as a quoted
                                // sTransactionID, and area SYS_SEC.
                                sql = String.Format("INSERT INTO tblEventNotifications (lngActionID, lngEventID, dtmDateTimeAdded, sAddedByUser, sTransactionID, intAreaID) VALUES ({0}, {1}, {5}{2:s}{5},'{3}','{4}', {6})",
                                   cEventNotification.EventAction_Email, notification.lngEventID, DateTime.Now, "Server Console", n, s_dateChar, cEventNotification.SYS_SEC);

                                OleDbCommand cmd1 = new OleDbCommand(sql, conn);
                                try
                                {
                                    // Each insert fails on its own: the error is logged and the
                                    // loop moves on to the next contract.
                                    cmd1.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    WriteError(ex.Message);
                                }
                            }

                        }catch (Exception ex){
                            WriteError(ex.Message);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Failures opening the connection or reading the definition land here and are
                    // only logged.
                    WriteError(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        #endregion Functions
    }
}
