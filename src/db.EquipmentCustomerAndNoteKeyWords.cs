/*
 * Builds dictionaries that map pipe-delimited tokens such as |SHIPTO| to text read from the
 * database, for a service equipment record, a customer and a customer note. Each method opens its
 * own OleDb connection and first queries by the ID it is given. It then reuses the same command
 * object, clearing its parameters between queries, to run follow-up queries (bill-to, requester,
 * salesman) keyed by the customer ID the first query produced. Each entity has a content method
 * and a RecipientList method that returns email addresses under the same kind of tokens. The note
 * methods resolve a note to its linked record and hand off to getKeyWordsServiceTask or
 * getKeyWordsServiceTaskRecipientList. Any exception is passed to WriteError, and the dictionary
 * is returned with whatever keys were added before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Web.UI;
using System.Web;
using System.Windows.Forms;

namespace MiracleServiceNotification
{
    /// <summary>
    /// This class handes all access to the database.  
    /// </summary>
    public static partial class db
    {
        #region Module called function

        /// <summary>
        /// Returns content keywords for one service equipment row, looked up by lngSEID, plus its
        /// customer's bill-to and requester details. Some keys, such as |SHIPTO|, |CUSTOMERNAME|,
        /// |BILLTO| and |BILLTONAME|, are added only when their column is non-null, so callers must
        /// allow for keys that are absent. Most other keys get "", "N/A" or an empty string in
        /// place of a null.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsServiceEquipment(string sTransactionID)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // |SEID| is added before any query, so it is present even when the connection or the
            // query fails, or when no row matches.
            dict.Add("|SEID|", sTransactionID);

            // The using block disposes the connection; the finally block below also closes it
            // explicitly on both success and failure.
            using (OleDbConnection cn = new OleDbConnection(db.ConnectionString))
            {
                try
                {
                    cn.Open();

                    // Both joins are LEFT joins, so an equipment row with no matching customer or
                    // MCMN row still returns, with the customer and model columns as DBNull; each
                    // field below checks for DBNull before use.
                    string sql = " SELECT tblCustomers.CustomerID, tblCustomers.Address1, tblCustomers.Address2, tblCustomers.City, tblCustomers.State, tblCustomers.ZipCode, tblCustomers.CompanyName, tblCustomers.strSalesperson, tblCustomers.EMail, tblCustomers.Fax " +
                        " , tblServiceEquipment.lngSEID, tblServiceEquipment.strSerialNumber, tblServiceEquipment.strDescription, tblServiceEquipment.strUnitID, tblServiceEquipment.dtmInstallDate, tblServiceEquipment.strLocation, tblServiceEquipment.intPMFrequencyFlag, tblServiceEquipment.lngPMDays, tblServiceEquipment.dtmPMLastDate, tblServiceEquipment.strPMPeriod" +
                        " , tblMCMN.strSalesman, tblMCMN.strModelClass, tblMCMN.strModelNumber, tblMCMN.strManufacturer " +
                        " FROM (tblServiceEquipment left join tblCustomers on tblServiceEquipment.strCustomerID = tblCustomers.CustomerID) " +
                        " left join tblMCMN on tblServiceEquipment.lngMCMNID = tblMCMN.lngMCMNID " +
                        " WHERE tblServiceEquipment.lngSEID = ?";

                    OleDbCommand cmd = new OleDbCommand(sql, cn);
                    // OleDb binds "?" placeholders by position, not by name, so the single
                    // parameter fills the lngSEID placeholder.
                    cmd.Parameters.AddWithValue("?", sTransactionID);

                    // Stays empty if no row matches or CustomerID is null; the bill-to and
                    // requester queries below then run with an empty customer ID.
                    string sCustomerID = string.Empty;
                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read; if there is none, no equipment or
                        // customer keys are added at all.
                        if (rdr.Read())
                        {
                            if (rdr["CustomerID"] != DBNull.Value)
                            {
                                sCustomerID = rdr["CustomerID"].ToString();
                                // |SHIPTO| holds the customer ID here, while the recipient-list
                                // method puts an email address under the same token.
                                dict.Add("|SHIPTO|", rdr["CustomerID"].ToString());
                            }
                            if (rdr["CompanyName"] != DBNull.Value)
                            {
                                // The company name fills two tokens with the same value, and
                                // neither is added when CompanyName is null.
                                dict.Add("|CUSTOMERNAME|", rdr["CompanyName"].ToString());
                                dict.Add("|SHIPTONAME|", rdr["CompanyName"].ToString());
                            }
                            if (rdr["strSalesperson"] != DBNull.Value)
                            {
                                dict.Add("|SALESPERSON|", rdr["strSalesperson"].ToString());
                            }
                            else dict.Add("|SALESPERSON|", "N/A");
                            if (rdr["EMail"] != DBNull.Value)
                            {
                                dict.Add("|CUSTOMERSHIPTOEMAIL|", rdr["EMail"].ToString());
                            }
                            else dict.Add("|CUSTOMERSHIPTOEMAIL|", "");
                             if (rdr["Fax"] != DBNull.Value)
                            {
                                dict.Add("|CUSTOMERSHIPTOFAX|", rdr["Fax"].ToString());
                            }
                             else dict.Add("|CUSTOMERSHIPTOFAX|", "");
                             if (rdr["strSalesman"] != DBNull.Value)
                             {
                                 // strSalesman comes from tblMCMN, the model record, not from the
                                 // customer, so it can differ from |SALESPERSON|.
                                 dict.Add("|PRODUCTSALESPERSON|", rdr["strSalesman"].ToString());
                             }
                             else dict.Add("|PRODUCTSALESPERSON|", "N/A");


                            if (rdr["Address1"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOADDRESS1|", rdr["Address1"].ToString());
                            }
                            else dict.Add("|SHIPTOADDRESS1|", "");
                            if (rdr["Address2"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOADDRESS2|", rdr["Address2"].ToString());
                            }
                            else dict.Add("|SHIPTOADDRESS2|", "");
                            if (rdr["City"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOCITY|", rdr["City"].ToString());
                            }
                            else dict.Add("|SHIPTOCITY|", "");
                            if (rdr["State"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOSTATE|", rdr["State"].ToString());
                            }
                            else dict.Add("|SHIPTOSTATE|", "");
                            if (rdr["ZipCode"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOZIP|", rdr["ZipCode"].ToString());
                            }
                            else dict.Add("|SHIPTOZIP|", "");

                            if (rdr["strSerialNumber"] != DBNull.Value)
                            {
                                dict.Add("|SERIALNUMBER|", rdr["strSerialNumber"].ToString());
                            }
                            else
                            {
                                dict.Add("|SERIALNUMBER|", String.Empty);
                            }

                            // Filled from lngSEID but not placed into the dictionary.
                            Int32 sEquipmentID = 0;
                            if (rdr["lngSEID"] != DBNull.Value)
                            {
                                sEquipmentID = Convert.ToInt32(rdr["lngSEID"]);
                            }

                            if (rdr["dtmInstallDate"] != DBNull.Value)
                            {
                                // The install date is formatted with ToShortDateString (date only,
                                // current culture), whereas the PM dates below use the full
                                // ToString form, which includes a time part.
                                dict.Add("|INSTALLDATE|", Convert.ToDateTime(rdr["dtmInstallDate"]).ToShortDateString());
                            }
                            else dict.Add("|INSTALLDATE|", String.Empty);

                            // The location is written under two tokens, |LOCATION| and
                            // |EQUIPMENTLOCATION|, with the same value or both empty.
                            if (rdr["strLocation"] != DBNull.Value)
                            {
                                dict.Add("|LOCATION|", rdr["strLocation"].ToString());
                                dict.Add("|EQUIPMENTLOCATION|", rdr["strLocation"].ToString());
                            }
                            else
                            {
                                dict.Add("|LOCATION|", String.Empty);
                                dict.Add("|EQUIPMENTLOCATION|", String.Empty);
                            }

                            string sModelClass = string.Empty;
                            if (rdr["strModelClass"] != DBNull.Value)
                            {
                                sModelClass = rdr["strModelClass"].ToString();
                            }
                            string sModelNumber = string.Empty;
                            if (rdr["strModelNumber"] != DBNull.Value)
                            {
                                sModelNumber = rdr["strModelNumber"].ToString();
                            }
                            // Always added, joined with " / " even when a part is missing: a class
                            // of "X" and a null model number gives "X / ", and both null gives " /
                            // ".
                            dict.Add("|MODELNUMBER|", String.Format("{0} / {1}", sModelClass, sModelNumber));

                            string sEquipDesc = string.Empty;
                            if (rdr["strDescription"] != DBNull.Value)
                            {
                                sEquipDesc = rdr["strDescription"].ToString();
                            }
                            // The description is also written below as |EQUIPMENTDESC|; both
                            // tokens always carry the same text.
                            dict.Add("|EquipDesc|", sEquipDesc);

                            string sManufacturer = string.Empty;
                            if (rdr["strManufacturer"] != DBNull.Value)
                            {
                                sManufacturer = rdr["strManufacturer"].ToString();
                            }
                            dict.Add("|MANUFACTURER|", sManufacturer);

                            string sLastPMDate = string.Empty;
                            if (rdr["dtmPMLastDate"] != DBNull.Value)
                            {
                                // The raw column value is converted with ToString, so this text
                                // takes the default date-and-time format of the current culture.
                                sLastPMDate = rdr["dtmPMLastDate"].ToString();
                            }
                            dict.Add("|LASTPMDATE|", sLastPMDate);

                            // lngPMDays drives |PMCalDate| only. It is read before the period
                            // lookup below, which may overwrite iPMDays.
                            Int32 iPMDays = 0;
                            if (rdr["lngPMDays"] != DBNull.Value)
                            {
                                iPMDays = Convert.ToInt32(rdr["lngPMDays"]);
                            }

                            // |PMCalDate| is the last PM date plus lngPMDays; for example,
                            // lngPMDays of 30 gives a date 30 days after the last PM, and a null
                            // lngPMDays gives the last PM date unchanged. It is empty when there
                            // is no last PM date.
                            string sPMCal = string.Empty;
                            if (rdr["dtmPMLastDate"] != DBNull.Value)
                            {
                                DateTime dtmPMCal = Convert.ToDateTime(rdr["dtmPMLastDate"]);
                                dtmPMCal = dtmPMCal.AddDays(iPMDays);
                                sPMCal = dtmPMCal.ToString();
                            }
                            dict.Add("|PMCalDate|", sPMCal);




                            // When a PM period is set, iPMDays is reset to 0 and replaced by the
                            // day count for the trimmed period text from
                            // cEventNotification.dic_periodDays. If that lookup throws, the catch
                            // swallows the exception and iPMDays stays 0, so |NEXTPMDATE| then
                            // equals the last PM date.
                            if (rdr["strPMPeriod"] != DBNull.Value)
                            {
                                // The reset makes a period that cannot be looked up yield 0 rather
                                // than keep the lngPMDays value used for |PMCalDate|.
                                iPMDays = 0;
                                try
                                {
                                    iPMDays = cEventNotification.dic_periodDays[rdr["strPMPeriod"].ToString().Trim()];
                                } catch { }
                                
                            }

                            // |NEXTPMDATE| uses the period-based day count when strPMPeriod is
                            // set; otherwise iPMDays still holds lngPMDays, so the value matches
                            // |PMCalDate|.
                            string sNextPMDate = string.Empty;
                            if (rdr["dtmPMLastDate"] != DBNull.Value)
                            {
                                DateTime dtmPMCal = Convert.ToDateTime(rdr["dtmPMLastDate"]);
                                dtmPMCal = dtmPMCal.AddDays(iPMDays);
                                sNextPMDate = dtmPMCal.ToString();
                            }
                            dict.Add("|NEXTPMDATE|", sNextPMDate);

                            // Reports the day count actually used for |NEXTPMDATE|, that is, the
                            // period lookup result when a period exists, and otherwise lngPMDays
                            // or 0.
                            dict.Add("|PMDays|", iPMDays.ToString());

                            string sUnitID = string.Empty;
                            if (rdr["strUnitID"] != DBNull.Value)
                            {
                                sUnitID = rdr["strUnitID"].ToString();
                            }
                            dict.Add("|UNITID|", sUnitID);

                            if (rdr["strDescription"] != DBNull.Value)
                            {
                                dict.Add("|EQUIPMENTDESC|", rdr["strDescription"].ToString());
                            }
                            else
                            {
                                dict.Add("|EQUIPMENTDESC|", String.Empty);
                            }
                        }
                    }

                    //get billto
                    cmd.CommandText = "SELECT tblBillTo.BillToID, tblCustomers.CompanyName FROM tblBillTo LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID WHERE tblBillTo.CustomerID = ?";
                    // The command is reused, so its old parameter must be cleared; otherwise the
                    // old parameter would still be bound first by position.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", sCustomerID);
                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first bill-to row is used here, while the recipient-list method
                        // reads all of them.
                        if (rdr.Read())
                        {
                            if (rdr["BillToID"] != DBNull.Value)
                            {
                                // The LEFT JOIN can return a BillToID with no matching customer,
                                // in which case |BILLTO| is added but |BILLTONAME| is not.
                                dict.Add("|BILLTO|", rdr["BillToID"].ToString());
                            }
                            if (rdr["CompanyName"] != DBNull.Value)
                            {
                                dict.Add("|BILLTONAME|", rdr["CompanyName"].ToString());
                            }
                        }
                    }

                    // add requester info.
                    cmd.CommandText = "SELECT top 1 FirstName, LastName, strRequesterEmail, Phone, ysnMainContact from tblRequester where CustomerID = ? order by ysnMainContact desc ";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", sCustomerID);

                    // TOP 1 with ORDER BY ysnMainContact DESC picks a single requester for the
                    // customer; ties are not ordered further.
                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            string fullName = String.Empty;
                            if (rdr["FirstName"] != DBNull.Value)
                            {
                                fullName = rdr["FirstName"].ToString();
                            }
                            else dict.Add("|REQUESTER|", String.Empty);

                            if (rdr["LastName"] != DBNull.Value)
                            {
                                fullName += " " + rdr["LastName"].ToString();
                            }

                            // The indexer rather than Add is used because the null-first-name
                            // branch may already have created the key. When both names are
                            // present, the value is "First Last".
                            if (!string.IsNullOrEmpty(fullName))
                            {
                                dict["|REQUESTER|"] = fullName;
                            }
                                
                            if (rdr["strRequesterEmail"] != DBNull.Value)
                            {
                                dict.Add("|REQUESTEREMAIL|", rdr["strRequesterEmail"].ToString());
                            }
                            else dict.Add("|REQUESTEREMAIL|", String.Empty);

                            if (rdr["Phone"] != DBNull.Value)
                            {
                                dict.Add("|REQUESTERPHONE|", rdr["Phone"].ToString());
                            }
                            else dict.Add("|REQUESTERPHONE|", String.Empty);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and the method still returns the partly filled
                    // dictionary, so a failure part-way through yields a subset of keys rather
                    // than an exception.
                    WriteError(String.Format("getKeyWordsServiceEquipment(string): {0}", ex.Message));
                }
                finally
                {
                    cn.Close();
                }
            }
            return dict;
        }

        /// <summary>
        /// Returns email recipients for one service equipment row: the customer's email as
        /// |SHIPTO|, the salesperson's email as |SALESPERSON|, all bill-to emails as |BILLTO|, and
        /// the equipment's own email as |EQUIPMENTEMAIL| when set. After a successful run,
        /// |SHIPTO|, |SALESPERSON| and |BILLTO| are always present, possibly empty.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsServiceEquipmentRecipientList(string sTransactionID)
        {

            Dictionary<string, string> dict = new Dictionary<string, string>();

            using (OleDbConnection cn = new OleDbConnection(db.ConnectionString))
            {
                try
                {
                    cn.Open();

                    string sql = " SELECT tblServiceEquipment.strSEEmail, tblServiceEquipment.lngSEID, tblServiceEquipment.strSerialNumber, tblCustomers.CustomerID, tblCustomers.strSalesperson, tblCustomers.EMail " +
                        " FROM tblServiceEquipment LEFT JOIN tblCustomers ON tblServiceEquipment.strCustomerID = tblCustomers.CustomerID " +
                        " WHERE tblServiceEquipment.lngSEID = ?";

                    OleDbCommand cmd = new OleDbCommand(sql, cn);
                    cmd.Parameters.AddWithValue("?", sTransactionID);

                    // haveRecipient is reused as a found flag for each of the three lookups and is
                    // reset to false before each one.
                    bool haveRecipient = false;

                    string sCustomerID = string.Empty;
                    string sEmail = string.Empty;
                    string sSalesperson = string.Empty;

                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (rdr["CustomerID"] != DBNull.Value)
                            {
                                sCustomerID = rdr["CustomerID"].ToString();
                            }

                            if (rdr["strSalesperson"] != DBNull.Value)
                            {
                                sSalesperson = rdr["strSalesperson"].ToString();
                            }

                            // |EQUIPMENTEMAIL| is the only recipient key that is left out
                            // entirely, not set to "", when its column is null.
                            if (rdr["strSEEmail"] != DBNull.Value)
                            {
                                dict.Add("|EQUIPMENTEMAIL|", rdr["strSEEmail"].ToString());
                            }

                            if (rdr["EMail"] != DBNull.Value)
                            {
                                sEmail = rdr["EMail"].ToString();
                                haveRecipient = true;
                            }
                        }
                    }

                    if (haveRecipient) dict.Add("|SHIPTO|", sEmail);
                    else dict.Add("|SHIPTO|", "");

                    // The customer's strSalesperson value is matched against the Salesman column
                    // to find that salesperson's email. An empty sSalesperson, meaning no customer
                    // row or a null salesperson, is still sent as the parameter.
                    sql = "SELECT strEmail FROM Salesman WHERE Salesman = ?";
                    cmd.CommandText = sql;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", sSalesperson);
                    haveRecipient = false;

                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (rdr["strEmail"] != DBNull.Value)
                            {
                                dict.Add("|SALESPERSON|", rdr["strEmail"].ToString());
                                haveRecipient = true;
                            }

                        }
                    }
                    // Covers both a missing Salesman row and a null strEmail, so |SALESPERSON| is
                    // added exactly once.
                    if (!haveRecipient) dict.Add("|SALESPERSON|", "");

                    //get billto email
                    cmd.CommandText = "SELECT tblBillTo.BillToID, tblCustomers.EMail FROM tblBillTo LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID WHERE tblBillTo.CustomerID = ?";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", sCustomerID);
                    string sBillToEmail = string.Empty;
                    haveRecipient = false;

                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        // Every bill-to row is read, and each non-null email is appended with a
                        // trailing ";". For example, two bill-to emails a and b give "a;b;".
                        while (rdr.Read())
                        {
                            // The column is read as "Email" although the query selects
                            // tblCustomers.EMail; the reader's name lookup falls back to a
                            // case-insensitive match.
                            if (rdr["Email"] != DBNull.Value)
                            {
                                sBillToEmail += String.Format("{0};",rdr["Email"]);
                                haveRecipient = true;
                            }
                        }
                    }

                    if (haveRecipient)
                    {
                        dict.Add("|BILLTO|", sBillToEmail);
                    }
                    else
                    {
                        dict.Add("|BILLTO|", "");
                    }
                }
                catch (Exception ex)
                {
                    WriteError(String.Format("getKeyWordsServiceEquipmentRecipientList(string): {0}", ex.Message));
                }
                finally
                {
                    cn.Close();
                }
            }
            return dict;
        }

        /// <summary>
        /// Returns content keywords for one customer, looked up by CustomerID, plus that customer's
        /// bill-to name and address. The given ID is reused as the bill-to key without checking
        /// that the customer row exists.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsCustomer(string sTransactionID)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // |SHIPTO| is set from the input ID up front, so it is present even if the customer
            // query fails or finds nothing.
            dict.Add("|SHIPTO|", sTransactionID);

            using (OleDbConnection cn = new OleDbConnection(db.ConnectionString))
            {
                try
                {
                    cn.Open();

                    string sql = " SELECT tblCustomers.CustomerID, tblCustomers.Address1, tblCustomers.Address2, tblCustomers.City, tblCustomers.State, tblCustomers.ZipCode, tblCustomers.CompanyName, tblCustomers.strSalesperson, tblCustomers.EMail, tblCustomers.Fax " +
                        " FROM tblCustomers " +
                        " WHERE " +
                        " tblCustomers.CustomerID = ?";

                    OleDbCommand cmd = new OleDbCommand(sql, cn);
                    cmd.Parameters.AddWithValue("?", sTransactionID);

                    string sCustomerID = sTransactionID;
                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (rdr["CompanyName"] != DBNull.Value)
                            {
                                dict.Add("|CUSTOMERNAME|", rdr["CompanyName"].ToString());
                                dict.Add("|SHIPTONAME|", rdr["CompanyName"].ToString());
                            }
                            
                            // For a customer, the same strSalesperson value (or "N/A") fills both
                            // |SALESPERSON| and |PRODUCTSALESPERSON|.
                            if (rdr["strSalesperson"] != DBNull.Value)
                            {
                                dict.Add("|SALESPERSON|", rdr["strSalesperson"].ToString());
                                dict.Add("|PRODUCTSALESPERSON|", rdr["strSalesperson"].ToString());
                            }
                            else
                            {
                                dict.Add("|SALESPERSON|", "N/A");
                                dict.Add("|PRODUCTSALESPERSON|", "N/A");
                            }
                                
                            if (rdr["EMail"] != DBNull.Value)
                            {
                                dict.Add("|CUSTOMERSHIPTOEMAIL|", rdr["EMail"].ToString());
                            }
                            else dict.Add("|CUSTOMERSHIPTOEMAIL|", "");
                            if (rdr["Fax"] != DBNull.Value)
                            {
                                dict.Add("|CUSTOMERSHIPTOFAX|", rdr["Fax"].ToString());
                            }
                            else dict.Add("|CUSTOMERSHIPTOFAX|", "");

                            if (rdr["Address1"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOADDRESS1|", rdr["Address1"].ToString());
                            }
                            else dict.Add("|SHIPTOADDRESS1|", "");
                            if (rdr["Address2"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOADDRESS2|", rdr["Address2"].ToString());
                            }
                            else dict.Add("|SHIPTOADDRESS2|", "");

                            // Joined with a single space whatever the parts hold: Address1 "A"
                            // with a null Address2 gives "A ", with a trailing space. This must
                            // follow both Add calls above, which guarantee that the keys exist.
                            dict.Add("|SHIPTOADDRESS|", dict["|SHIPTOADDRESS1|"] + " " + dict["|SHIPTOADDRESS2|"]);

                            if (rdr["City"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOCITY|", rdr["City"].ToString());
                            }
                            else dict.Add("|SHIPTOCITY|", "");
                            if (rdr["State"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOSTATE|", rdr["State"].ToString());
                            }
                            else dict.Add("|SHIPTOSTATE|", "");
                            if (rdr["ZipCode"] != DBNull.Value)
                            {
                                dict.Add("|SHIPTOZIP|", rdr["ZipCode"].ToString());
                            }
                            else dict.Add("|SHIPTOZIP|", "");
                        }
                    }



                    //get billto
                    cmd.CommandText = "SELECT tblBillTo.BillToID, tblCustomers.CompanyName, tblCustomers.strAttention, tblCustomers.Address1, tblCustomers.Address2 FROM tblBillTo LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID WHERE tblBillTo.CustomerID = ?";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", sCustomerID);
                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first bill-to row is read. |BILLTO| and |BILLTONAME| are
                        // conditional, while the attention and address keys always get a value
                        // once a row exists.
                        if (rdr.Read())
                        {
                            if (rdr["BillToID"] != DBNull.Value)
                            {
                                dict.Add("|BILLTO|", rdr["BillToID"].ToString());
                            }
                            if (rdr["CompanyName"] != DBNull.Value)
                            {
                                dict.Add("|BILLTONAME|", rdr["CompanyName"].ToString());
                            }

                            if (rdr["strAttention"] != DBNull.Value)
                            {
                                dict.Add("|BILLTOATTEN|", rdr["strAttention"].ToString());
                            }
                            else dict.Add("|BILLTOATTEN|", "");

                            if (rdr["Address1"] != DBNull.Value)
                            {
                                dict.Add("|BILLTOADDRESS1|", rdr["Address1"].ToString());
                            }
                            else dict.Add("|BILLTOADDRESS1|", "");

                            if (rdr["Address2"] != DBNull.Value)
                            {
                                dict.Add("|BILLTOADDRESS2|", rdr["Address2"].ToString());
                            }
                            else dict.Add("|BILLTOADDRESS2|", "");

                            // Built like |SHIPTOADDRESS|, with the same trailing space when
                            // Address2 is empty.
                            dict.Add("|BILLTOADDRESS|", dict["|BILLTOADDRESS1|"] + " " + dict["|BILLTOADDRESS2|"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(String.Format("getKeyWordsServiceEquipment(string): {0}", ex.Message));
                }
                finally
                {
                    cn.Close();
                }
            }
            return dict;
        }

        /// <summary>
        /// Returns email recipients for one customer by CustomerID, using the same three-step
        /// lookup as the equipment recipient list: the customer's email, the salesperson's email,
        /// then every bill-to email joined with ";". It has no equipment email step.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsCustomerRecipientList(string sTransactionID)
        {

            Dictionary<string, string> dict = new Dictionary<string, string>();

            using (OleDbConnection cn = new OleDbConnection(db.ConnectionString))
            {
                try
                {
                    cn.Open();

                    string sql = " SELECT tblCustomers.CustomerID, tblCustomers.strSalesperson, tblCustomers.EMail " +
                        " FROM tblCustomers " +
                        "  WHERE tblCustomers.CustomerID = ?";

                    OleDbCommand cmd = new OleDbCommand(sql, cn);
                    cmd.Parameters.AddWithValue("?", sTransactionID);

                    bool haveRecipient = false;

                    // Taken from the query row rather than from the input, so if no customer row
                    // is found the bill-to query runs with an empty ID and |BILLTO| ends up "".
                    string sCustomerID = string.Empty;
                    string sEmail = string.Empty;
                    string sSalesperson = string.Empty;

                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (rdr["CustomerID"] != DBNull.Value)
                            {
                                sCustomerID = rdr["CustomerID"].ToString();
                            }

                            if (rdr["strSalesperson"] != DBNull.Value)
                            {
                                sSalesperson = rdr["strSalesperson"].ToString();
                            }

                            if (rdr["EMail"] != DBNull.Value)
                            {
                                sEmail = rdr["EMail"].ToString();
                                haveRecipient = true;
                            }
                        }
                    }

                    if (haveRecipient) dict.Add("|SHIPTO|", sEmail);
                    else dict.Add("|SHIPTO|", "");

                    sql = "SELECT strEmail FROM Salesman WHERE Salesman = ?";
                    cmd.CommandText = sql;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", sSalesperson);
                    haveRecipient = false;

                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (rdr["strEmail"] != DBNull.Value)
                            {
                                dict.Add("|SALESPERSON|", rdr["strEmail"].ToString());
                                haveRecipient = true;
                            }

                        }
                    }

                    // After a successful run, |SHIPTO|, |SALESPERSON| and |BILLTO| are always
                    // present, each possibly "".
                    if (!haveRecipient) dict.Add("|SALESPERSON|", "");
                    //get billto email
                    cmd.CommandText = "SELECT tblBillTo.BillToID, tblCustomers.EMail FROM tblBillTo LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID WHERE tblBillTo.CustomerID = ?";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", sCustomerID);
                    string sBillToEmail = string.Empty;
                    haveRecipient = false;

                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            if (rdr["Email"] != DBNull.Value)
                            {
                                // Each non-null bill-to email is followed by ";", so the result
                                // always ends with a separator when it is not empty.
                                sBillToEmail += String.Format("{0};", rdr["Email"]);
                                haveRecipient = true;
                            }
                        }
                    }

                    if (haveRecipient)
                    {
                        dict.Add("|BILLTO|", sBillToEmail);
                    }
                    else
                    {
                        dict.Add("|BILLTO|", "");
                    }
                }
                catch (Exception ex)
                {
                    WriteError(String.Format("getKeyWordsServiceEquipmentRecipientList(string): {0}", ex.Message));
                }
                finally
                {
                    cn.Close();
                }
            }
            return dict;
        }



        /// <summary>
        /// Resolves a customer note to the record it links to and returns that record's keywords
        /// from getKeyWordsServiceTask, adding the note text as |NOTEBODY| when a link was found.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsServiceTaskNote(string strTransactionID)
        {
            // "0" is the sentinel for "no linked record found". It stays "0" when the query fails,
            // finds no row or returns a null sRecordLinkID, and also when the stored link is
            // itself "0".
            string sTaskID = "0";
            string sNotes = string.Empty;

            using (OleDbConnection cn = new OleDbConnection(db.ConnectionString))
            {
                try
                {
                    cn.Open();

                    OleDbCommand cmd = new OleDbCommand("SELECT sRecordLinkID, memNote FROM tblCustomerNote WHERE NoteID = ?", cn);
                    cmd.Parameters.AddWithValue("?", strTransactionID);

                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (rdr["sRecordLinkID"] != DBNull.Value)
                            {
                                sTaskID = rdr["sRecordLinkID"].ToString();
                            }
                            if (rdr["memNote"] != DBNull.Value)
                            {
                                sNotes = rdr["memNote"].ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed note lookup is only logged; control still falls through to the
                    // branch below with sTaskID at "0".
                    WriteError(String.Format("db.getKeyWordsServiceTaskNote(string): {0}", ex.Message));
                }
                finally
                {
                    cn.Close();
                }
            }

            // Runs after the connection is closed, so the handed-off lookup does not overlap with
            // this one.
            if (sTaskID != "0")
            {
                Dictionary<string, string> dict = db.getKeyWordsServiceTask(sTaskID);
                // Add assumes the returned dictionary has no |NOTEBODY| key yet.
                dict.Add("|NOTEBODY|", sNotes);
                return dict;
            }
            else
            {
                // Without a link, the note ID itself is passed to getKeyWordsServiceTask, and
                // |NOTEBODY| is not added in this branch.
                return db.getKeyWordsServiceTask(strTransactionID);
            }
        }

        /// <summary>
        /// Recipient-list counterpart of getKeyWordsServiceTaskNote: it resolves the note's linked
        /// record in the same way and returns getKeyWordsServiceTaskRecipientList for it. It reads
        /// only the link column, since recipients do not need the note text.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsServiceTaskNoteRecipientList(string strTransactionID)
        {
            string sTaskID = "0";

            using (OleDbConnection cn = new OleDbConnection(db.ConnectionString))
            {
                try
                {
                    cn.Open();

                    OleDbCommand cmd = new OleDbCommand("SELECT sRecordLinkID FROM tblCustomerNote WHERE NoteID = ?", cn);
                    cmd.Parameters.AddWithValue("?", strTransactionID);

                    using (OleDbDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (rdr["sRecordLinkID"] != DBNull.Value)
                            {
                                sTaskID = rdr["sRecordLinkID"].ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(String.Format("db.getKeyWordsServiceTaskNote(string): {0}", ex.Message));
                }
                finally
                {
                    cn.Close();
                }
            }

            // As in the content version, a "0" link means any failure, a missing row or a null
            // link, and the note ID itself is then passed on instead.
            if (sTaskID != "0")
            {
                return getKeyWordsServiceTaskRecipientList(sTaskID);
            }
            else
            {
                return db.getKeyWordsServiceTaskRecipientList(strTransactionID);
            }
        }
    }
    #endregion
}
