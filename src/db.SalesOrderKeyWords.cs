/*
 * Turns a sales order number into dictionaries that map pipe-wrapped placeholder tokens such as
 * |SONO| to text read from an OLE DB database. Each method opens its own connection from
 * ConnectionString and runs its queries one after another on it. In both sales-order methods, the
 * ship-to CustomerID found by the first query is the key for a later bill-to lookup. Missing
 * values either get a default ("N/A" or an empty string) or leave their token out. Any exception
 * is logged through WriteError, and the dictionary built up to that point is still returned, so
 * callers may get a partial map.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Web;
using System.Windows.Forms;

namespace MiracleServiceNotification
{
    public static partial class db
    {
        #region keywords
        /// <summary>
        /// Returns token-to-value pairs describing one sales order, its ship-to customer, requester
        /// and bill-to account. |SONO| is added before any database access, so even a failed
        /// connection yields a dictionary holding that one entry. Every token key is distinct,
        /// which matters because Dictionary.Add throws on a duplicate key and would end the whole
        /// lookup through the catch block.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsSalesOrder(string sTransactionID)
        {
            // Build the keyword list
            Dictionary<string, string> LKeyWords = new Dictionary<string, string>();

            // Always save the salesorder number
            LKeyWords.Add("|SONO|", sTransactionID);

            // The using block disposes the connection even if the return path is reached through
            // the catch block.
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    // Open the connection
                    conn.Open();

                    // Create a command
                    // query the database for the sales order
                    string strSQL = @" SELECT tblCustomers.CustomerID, tblCustomers.Address1, tblCustomers.Address2, tblCustomers.City, tblCustomers.State, tblCustomers.ZipCode, tblCustomers.CompanyName, tblCustomers.strSalesperson, tblCustomers.EMail, tblCustomers.Fax, tblCustomers.strAttention, tblSalesOrder.strSalesOrderNumber, tblSalesOrder.sCreatedUser, tblSalesOrder.strCustomerPO, tblRequester.strRequesterEmail, tblRequester.FirstName, tblRequester.LastName, tblRequester.strPhoneNumber" +
                        " FROM tblSalesOrder left join tblCustomers on tblSalesOrder.strShipTo = tblCustomers.CustomerID left join tblRequester on tblSalesOrder.lngRequesterID = tblRequester.RequesterID " +
                        " WHERE tblSalesOrder.strSalesOrderNumber = ?";

                    OleDbCommand oCmd = new OleDbCommand(strSQL, conn);
                    // OLE DB binds parameters by position to the ? markers, so the name given here
                    // is only a label. A null order number is sent as an empty string rather than
                    // as a missing value.
                    oCmd.Parameters.AddWithValue("@SalesOrderNumber", sTransactionID ?? string.Empty);

                    // Execute the Query
                    string sCustomerID = string.Empty;
                    // Only the first row is read, so if the joins produce several rows for one
                    // order, the rest are ignored. When no row matches, none of the tokens in this
                    // block are added and sCustomerID stays empty.
                    using (OleDbDataReader readerCustomer = oCmd.ExecuteReader())
                    {
                        if (readerCustomer.Read())
                        {
                            // Get Bill To Attention
                            if (readerCustomer["strAttention"] != DBNull.Value)
                            {
                                // |BILLTOATTEN|, |CREATEDUSER|, |SHIPTO|, |CUSTOMERNAME| and
                                // |SHIPTONAME| are added only when their column is non-null, so
                                // callers must allow for these keys being absent. Most other
                                // tokens in this block always get a default.
                                LKeyWords.Add("|BILLTOATTEN|", readerCustomer["strAttention"].ToString());
                            }

                            if (readerCustomer["sCreatedUser"] != DBNull.Value)
                            {
                                LKeyWords.Add("|CREATEDUSER|", readerCustomer["sCreatedUser"].ToString());
                            }
                            // Requester columns come from a left join, so they are DBNull when the
                            // order has no matching requester; the token then reads "N/A".
                            if (readerCustomer["strRequesterEmail"] != DBNull.Value)
                            {
                                LKeyWords.Add("|REQUESTEREMAIL|", readerCustomer["strRequesterEmail"].ToString());
                            }
                            else LKeyWords.Add("|REQUESTEREMAIL|", "N/A");
                            if (readerCustomer["strPhoneNumber"] != DBNull.Value)
                            {
                                LKeyWords.Add("|REQUESTERPHONE|", readerCustomer["strPhoneNumber"].ToString());
                            }
                            else LKeyWords.Add("|REQUESTERPHONE|", "N/A");

                            // The name is built from two columns: FirstName "Ann" and LastName
                            // "Lee" give "Ann Lee". With both columns null, the value stays "N/A".
                            string sRequester = "N/A";
                            if (readerCustomer["FirstName"] != DBNull.Value)
                            {
                                sRequester = readerCustomer["FirstName"].ToString();
                            }
                            if (readerCustomer["LastName"] != DBNull.Value)
                            {
                                sRequester += " " + readerCustomer["LastName"].ToString();
                            }
                            LKeyWords.Add("|REQUESTER|", sRequester);

                            // Get Customer ship to ID
                            if (readerCustomer["CustomerID"] != DBNull.Value)
                            {
                                // sCustomerID carries the ship-to ID out of this reader and into
                                // the bill-to query further down.
                                sCustomerID = readerCustomer["CustomerID"].ToString();
                                LKeyWords.Add("|SHIPTO|", readerCustomer["CustomerID"].ToString());
                            }

                            // Get Customer Name
                            if (readerCustomer["CompanyName"] != DBNull.Value)
                            {
                                // The same CompanyName value feeds two tokens, so templates can
                                // use either name.
                                LKeyWords.Add("|CUSTOMERNAME|", readerCustomer["CompanyName"].ToString());
                                LKeyWords.Add("|SHIPTONAME|", readerCustomer["CompanyName"].ToString());
                            }

                            // Get Product Salesperson
                            if (readerCustomer["strSalesperson"] != DBNull.Value) {
                                // strSalesperson fills both |SALESPERSON| here and
                                // |PRODUCTSALESPERSON| below, each with the same "N/A" default.
                                LKeyWords.Add("|SALESPERSON|", readerCustomer["strSalesperson"].ToString()); }
                            else LKeyWords.Add("|SALESPERSON|", "N/A");

                            // Get Customer PO
                            if (readerCustomer["strCustomerPO"] != DBNull.Value) {
                                LKeyWords.Add("|CUSTOMERPO|", readerCustomer["strCustomerPO"].ToString());
                            } else LKeyWords.Add("|CUSTOMERPO|","N/A");

                            // Get Shipto Email
                            if (readerCustomer["EMail"] != DBNull.Value) {
                                // Email and fax fall back to an empty string rather than "N/A".
                                LKeyWords.Add("|CUSTOMERSHIPTOEMAIL|", readerCustomer["EMail"].ToString());
                            } else LKeyWords.Add("|CUSTOMERSHIPTOEMAIL|", "");

                            // Get Shipto Fax
                            if (readerCustomer["Fax"] != DBNull.Value) {
                                LKeyWords.Add("|CUSTOMERSHIPTOFAX|", readerCustomer["Fax"].ToString());
                            } else LKeyWords.Add("|CUSTOMERSHIPTOFAX|", "");

                            // Get Product Salesperson
                            if (readerCustomer["strSalesperson"] != DBNull.Value) {
                                LKeyWords.Add("|PRODUCTSALESPERSON|", readerCustomer["strSalesperson"].ToString());
                            } else LKeyWords.Add("|PRODUCTSALESPERSON|", "N/A");

                            // Get Customer Address1, create Recipient tag and add to list
                            string sAddress = "";
                            // sAddress collects both address lines for the combined
                            // |SHIPTOADDRESS| token. Each line also gets its own token.
                            if (readerCustomer["Address1"] != DBNull.Value)
                            {
                                LKeyWords.Add("|SHIPTOADDRESS1|", readerCustomer["Address1"].ToString());
                                sAddress = readerCustomer["Address1"].ToString();
                            }
                            else LKeyWords.Add("|SHIPTOADDRESS1|", "");

                            // Get Customer Address2, create Recipient tag and add to list
                            if (readerCustomer["Address2"] != DBNull.Value)
                            {
                                LKeyWords.Add("|SHIPTOADDRESS2|", readerCustomer["Address2"].ToString());
                                // Address lines are joined with an HTML line break. For example,
                                // "12 Main St" and "Suite 4" become "12 Main St<br/>Suite 4", so
                                // this token is meant for HTML output.
                                sAddress += "<br/>";
                                sAddress += readerCustomer["Address2"].ToString();
                            }
                            else LKeyWords.Add("|SHIPTOADDRESS2|", "");
                            // Added whether or not either address line was present. With both
                            // lines null, the value is an empty string.
                            LKeyWords.Add("|SHIPTOADDRESS|", sAddress);

                            // Get Customer City, create Recipient tag and add to list
                            if (readerCustomer["City"] != DBNull.Value)
                            {
                                LKeyWords.Add("|SHIPTOCITY|", readerCustomer["City"].ToString());
                            }
                            else LKeyWords.Add("|SHIPTOCITY|", "");

                            // Get Customer State, create Recipient tag and add to list
                            if (readerCustomer["State"] != DBNull.Value)
                            {
                                LKeyWords.Add("|SHIPTOSTATE|", readerCustomer["State"].ToString());
                            }
                            else LKeyWords.Add("|SHIPTOSTATE|", "");

                            // Get Customer ZipCode, create Recipient tag and add to list
                            if (readerCustomer["ZipCode"] != DBNull.Value)
                            {
                                LKeyWords.Add("|SHIPTOZIP|", readerCustomer["ZipCode"].ToString());
                            }
                            else LKeyWords.Add("|SHIPTOZIP|", "");
                        }
                    }
                    // Get Bill-To Information
                    string strSQLBill = "SELECT tblBillTo.BillToID, tblCustomers.CompanyName, tblCustomers.Address1, tblCustomers.Address2" +
                        " FROM tblBillTo LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID WHERE tblBillTo.CustomerID = ?";
                    // Runs after the first reader is disposed, because its parameter depends on
                    // sCustomerID read there. If no sales-order row was found, the query runs with
                    // an empty CustomerID.
                    OleDbCommand oBillCmd = new OleDbCommand(strSQLBill, conn);
                    oBillCmd.Parameters.AddWithValue("@CustomerID", sCustomerID);
                    using (OleDbDataReader readerBill = oBillCmd.ExecuteReader())
                    {
                        // As with the order query, only the first bill-to row is used, even though
                        // a customer may have several bill-to rows.
                        if (readerBill.Read())
                        {
                            // Get Customer Bill To ID
                            if (readerBill["BillToID"] != DBNull.Value)
                            {
                                LKeyWords.Add("|BILLTO|", readerBill["BillToID"].ToString());
                            }

                            // Get Customer Bill To Name
                            if (readerBill["CompanyName"] != DBNull.Value)
                            {
                                LKeyWords.Add("|BILLTONAME|", readerBill["CompanyName"].ToString());
                            }

                            // Get Customer Bill To Address
                            string sBTAddress = string.Empty;
                            // Unlike the ship-to address, the bill-to lines are joined with a
                            // plain space. For example, "PO Box 9" and "Dept 2" become "PO Box 9
                            // Dept 2".
                            if (readerBill["Address1"] != DBNull.Value)
                            {
                                sBTAddress = readerBill["Address1"].ToString();
                            }
                            if (readerBill["Address2"] != DBNull.Value)
                            {
                                sBTAddress = sBTAddress + " " + readerBill["Address2"].ToString();
                            }
                            LKeyWords.Add("|BILLTOADDRESS|", sBTAddress);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged. Tokens added before the failure stay
                    // in the returned dictionary, and later ones are missing.
                    WriteError(string.Format("getKeyWordsSalesOrder(string): {0}", ex.Message));
                }
                finally
                {
                    // Close the connection
                    conn.Close();
                }
            }
            // Reached after success or a logged failure, so the method never throws for database
            // errors.
            return LKeyWords;
        }
        #endregion


        /// <summary>
        /// Builds the email recipients for a sales order, keyed by role. |SHIPTO|, |SALESPERSON|
        /// and |BILLTO| are each added exactly once on a normal run, with an empty string when no
        /// address is found. An exception partway through leaves out the keys that were not yet
        /// reached.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsSalesOrderRecipientList(string sTransactionID)
        {
            // Build the recipient list
            Dictionary<string, string> dRecipientList = new Dictionary<string, string>();

            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    // Open the connection
                    conn.Open();

                    // Create a command
                    // query the database for the sales order
                    string strSQL = @" SELECT tblCustomers.CustomerID, tblCustomers.strSalesperson, tblCustomers.EMail " +
                        " FROM tblSalesOrder left join tblCustomers on tblSalesOrder.strShipTo = tblCustomers.CustomerID "+
                        " WHERE tblSalesOrder.strSalesOrderNumber = ?";

                    OleDbCommand oCmd = new OleDbCommand(strSQL, conn);
                    // A null order number is sent as an empty string, matching
                    // getKeyWordsSalesOrder.
                    oCmd.Parameters.AddWithValue("@SalesOrderNumber", sTransactionID ?? string.Empty);

                    // Execute the Query
                    bool bRecipientExists = false;
                    // These locals hold values from the first query, which drive the salesperson
                    // and bill-to queries that follow.
                    string sCustomerID = string.Empty;
                    string sShipToEmail = string.Empty;
                    string sSalesPersonName = string.Empty;
                    using (OleDbDataReader readerCustomer = oCmd.ExecuteReader())
                    {
                        if (readerCustomer.Read())
                        {

                            // Get Customer ship to ID
                            if (readerCustomer["CustomerID"] != DBNull.Value)
                            {
                                sCustomerID = readerCustomer["CustomerID"].ToString();
                            }

                            // Get Salesperson Name
                            if (readerCustomer["strSalesperson"] != DBNull.Value)
                            {
                                sSalesPersonName = readerCustomer["strSalesperson"].ToString();
                            }

                            // Get Ship To Email
                            if (readerCustomer["EMail"] != DBNull.Value)
                            {
                                sShipToEmail = readerCustomer["EMail"].ToString();
                                // bRecipientExists records whether a ship-to email was read. It is
                                // reused as a flag for each later query.
                                bRecipientExists = true;
                            }
                        }
                    }

                    // The |SHIPTO| key is always written here, even when no sales-order row
                    // matched.
                    if (bRecipientExists) dRecipientList.Add("|SHIPTO|", sShipToEmail);
                    else dRecipientList.Add("|SHIPTO|", "");

                    // Now that we have the customerid and salesperson name, get additional info
                    strSQL = string.Format("SELECT strEmail FROM Salesman WHERE Salesman = '{0}'", sSalesPersonName.Replace("'", "''"));

                    // Reset the command to the new SQL
                    oCmd.CommandText = strSQL;
                    // The salesperson query text has no ? marker, so the order-number parameter is
                    // removed before the same command object is reused. Single quotes in the name
                    // are doubled to keep it inside the SQL literal: O'Neil becomes O''Neil.
                    oCmd.Parameters.Clear();

                    // The flag is reset so that a ship-to email found earlier does not count as a
                    // salesperson email.
                    bRecipientExists = false;
                    // The earlier reader has already been disposed by its using block, so the
                    // shared command can run again on the same connection. If no salesperson name
                    // was found, the lookup runs against an empty name.
                    using (OleDbDataReader readerSalesperson = oCmd.ExecuteReader())
                    {
                        // Get the salesperson email address
                        if (readerSalesperson.Read())
                        {
                            if (readerSalesperson["strEmail"] != DBNull.Value)
                            {
                                // Only the first Salesman row with this name is used.
                                dRecipientList.Add("|SALESPERSON|", readerSalesperson["strEmail"].ToString());
                                bRecipientExists = true;
                            }
                        }
                    }

                    // |SALESPERSON| is added here only when the block above did not add it, so the
                    // key is written once either way.
                    if (!bRecipientExists) dRecipientList.Add("|SALESPERSON|", "");

                    // Now we need to look at the Bill To information
                    oCmd.CommandText = "SELECT tblBillTo.BillToID, tblCustomers.EMail FROM tblBillTo LEFT JOIN tblCustomers ON tblBillTo.BillToID = tblCustomers.CustomerID WHERE tblBillTo.CustomerID = ?";
                    // Clears the parameter list before binding the customer ID, so the new query
                    // has exactly one positional value for its single ? marker.
                    oCmd.Parameters.Clear();
                    // sCustomerID is empty when the first query found no customer.
                    oCmd.Parameters.AddWithValue("@CustomerID", sCustomerID);
                    string sBillToEmail = string.Empty;
                    bRecipientExists = false;
                    using (OleDbDataReader readerBillTo = oCmd.ExecuteReader())
                    {
                        // Unlike the single-row reads above, every bill-to row is read, so a
                        // customer with several bill-to accounts yields several addresses.
                        while (readerBillTo.Read())
                        {
                            if (readerBillTo["Email"] != DBNull.Value)
                            {
                                sBillToEmail += string.Format("{0};", readerBillTo["Email"]);
                                bRecipientExists = true;
                            }
                        }
                    }

                    // An empty |BILLTO| value means no bill-to row had a non-null email.
                    if (bRecipientExists)
                    {
                        dRecipientList.Add("|BILLTO|", sBillToEmail);
                    }
                    else
                    {
                        dRecipientList.Add("|BILLTO|", "");
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. Keys added before the failure remain in the
                    // returned list.
                    WriteError(string.Format("getKeyWordsServiceEquipmentRecipientList(string): {0}", ex.Message));

                }
                finally
                {
                    // Close the connection
                    conn.Close();
                }
            }
                // Returned even after a failure, so callers must handle missing or empty role
                // entries.
                return dRecipientList;
        }

        #region old keywords

        /// <summary>
        /// Reads one configuration value and returns it under |CONFIG_TESTEMAIL|. Unlike the
        /// sales-order methods, this takes no input and runs a single query.
        /// </summary>
        public static Dictionary<string, string> getKeyWordsEmailTest()
        {
            // Build the keyword list
            Dictionary<string, string> LRecipientKeyWords = new Dictionary<string, string>();

            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    // Open the connection
                    conn.Open();

                    // Create a command
                    // query the database for the test email configuration
                    string strSQL = @" Select Value from tblCpConfiguration WHERE CpConfigurationId=51 ";

                    // The query has no parameters because the configuration row is chosen by a
                    // fixed ID in the SQL text.
                    OleDbCommand oCmd = new OleDbCommand(strSQL, conn);

                    // Execute the Query
                    string sTestEmail = string.Empty;
                    using (OleDbDataReader reader = oCmd.ExecuteReader())
                    {
                        // A missing row or a null Value both leave sTestEmail as an empty string.
                        if (reader.Read())
                        {
                            if (reader["Value"] != DBNull.Value)
                            {
                                sTestEmail = reader["Value"].ToString();
                            }
                        }
                    }
                    // The key is added only after the query succeeds. If an exception is thrown
                    // earlier, the returned dictionary is empty.
                    LRecipientKeyWords.Add("|CONFIG_TESTEMAIL|", sTestEmail);
                }
                catch (Exception ex)
                {
                    // Errors are logged, not rethrown, so an empty dictionary is the only sign of
                    // failure.
                    WriteError(string.Format("getKeyWordsEmailTest(string): {0}", ex.Message));
                }
                finally
                {
                    // Close the connection
                    conn.Close();
                }
            }
            // Holds either the single test-email entry or nothing.
            return LRecipientKeyWords;
        }

        #endregion old keywords
    }
}
