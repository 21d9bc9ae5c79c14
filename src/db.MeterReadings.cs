/*
 * Pulls pending meter readings for the current user from a remote meter-reading web service,
 * checks each one against the local service-equipment tables, stores the ones it accepts, then
 * reports every reading back with a status code. Each reading is matched to equipment by serial
 * number and then to a meter by name. A failed match, an older or lower value, a recent prior
 * reading or a date outside a contract call buffer sets a status and skips the reading. Accepted
 * readings are inserted with source 6 and status 3. The SQL dialect and date literal style follow
 * iDatabaseType. The whole array, with the statuses set here, is then acknowledged to the service
 * in pages of 50.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;

namespace MiracleServiceNotification
{
    public static partial class db
    {
        /// <summary>
        /// Returns nothing. Its results are the rows it inserts and the LngStatus it writes into
        /// each returned reading object; the acknowledgement at the end sends those objects back.
        /// Exceptions raised in the body are caught and logged by the outer handler.
        /// </summary>
        public static void CheckNewMeterReadingWebService()
        {
            string strDateDelimiter = "#";

            // Type 1 uses Access-style #...# date literals and any other value uses quoted
            // literals. The same choice picks the date text format in every insert below.
            if (iDatabaseType == 1) strDateDelimiter = "#";
            else strDateDelimiter = "'";

            try
            {
                // The client is built from the named endpoint configuration. The using block
                // disposes it only after the acknowledgements, because those calls need the same
                // client.
                using (serviceReferenceMeterCenter.MeterReadingServiceClient apiMC = new serviceReferenceMeterCenter.MeterReadingServiceClient("WSHttpBinding_IMeterReadingService"))
                {
                    // Windows credentials are set before the first call, since every service call
                    // below goes through this client.
                    apiMC.ClientCredentials.Windows.ClientCredential.UserName = "corp.example\\WebServiceUser";
                    apiMC.ClientCredentials.Windows.ClientCredential.Password = "<PASSWORD>";

                    // The same array is passed back in the acknowledgement, so status changes made
                    // on its items during processing travel with it.
                    serviceReferenceMeterCenter.MeterReadingData[] mrd = apiMC.GetPendingReadingsForUser(MSUserID.ToString());

                    // This branch only writes to the archive log, so every received reading is
                    // listed before any result lines from the processing loop.
                    if (mrd.Count() > 0)
                    {
                        WriteArchiveMeterCenter("Receiving meter readings");

                        foreach (serviceReferenceMeterCenter.MeterReadingData mrdItem in mrd)
                        {
                            WriteArchiveMeterCenter(String.Format("Serial Number: {1} {0}Meter Name: {2} {0}Meter Value {3}", Environment.NewLine, mrdItem.StrSerialNumber, mrdItem.StrMeterName, mrdItem.LngMeterReading));
                        }
                    }
                    else
                    {
                        WriteArchiveMeterCenter("There are no new meter readings...");
                    }

                    // Each reading gets its own connection. A continue anywhere inside still runs
                    // the finally block and the using disposal.
                    foreach (serviceReferenceMeterCenter.MeterReadingData mrdItem in mrd)
                    {
                        using (OleDbConnection conn = new OleDbConnection(db.ConnectionString))
                        {
                            // Holds the last contract query built, so the outer catch can log it.
                            // It stays empty when the failure comes before the contract step.
                            String queryString = String.Empty;

                            try
                            {
                                conn.Open();

                                string serialNumberQueryString = "SELECT lngSEID FROM tblServiceEquipment WHERE strSerialNumber = ?";

                                OleDbCommand SerialNumberQueryCommand = new OleDbCommand(serialNumberQueryString, conn);
                                // The serial number is trimmed and bound as a parameter. OLE DB
                                // binds ? placeholders by position, so the parameter name plays no
                                // part in matching.
                                SerialNumberQueryCommand.Parameters.AddWithValue("@strSerialNumber", mrdItem.StrSerialNumber.Trim());

                                // -1 means no equipment. It stays -1 when no row comes back or
                                // lngSEID is null.
                                int iWorkOrderEquipment = -1;

                                using (OleDbDataReader SerialNumberQueryReader = SerialNumberQueryCommand.ExecuteReader())
                                {
                                    // Only the first row is read, so if several equipment rows
                                    // share a serial number, the first one the database returns is
                                    // used.
                                    if (SerialNumberQueryReader.Read())
                                    {
                                        if (SerialNumberQueryReader["lngSEID"] != System.DBNull.Value) iWorkOrderEquipment = Convert.ToInt32(SerialNumberQueryReader["lngSEID"]);
                                    }
                                }

                                if (iWorkOrderEquipment == -1)
                                {
                                    // Status 4 means the serial number is unknown. The reading is
                                    // not stored but is still acknowledged at the end.
                                    mrdItem.LngStatus = 4;

                                    WriteArchiveMeterCenter(String.Format("{0} {1} {2} SERIAL NUMBER NOT FOUND...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading));

                                    continue;
                                }

                                // The equipment id is an integer read from the database and is
                                // formatted into the text. The meter name is bound as a parameter.
                                string MeterQueryString = String.Format("SELECT lngSEMID FROM tblServiceEquipmentMeter WHERE lngSEID = {0} AND strMeterName = ? ", iWorkOrderEquipment);

                                OleDbCommand MeterQueryCommand = new OleDbCommand(MeterQueryString, conn);
                                MeterQueryCommand.Parameters.AddWithValue("@strMeterName", mrdItem.StrMeterName.Trim());

                                int iWOMeter = -1;

                                using (OleDbDataReader MeterQueryReader = MeterQueryCommand.ExecuteReader())
                                {
                                    if (MeterQueryReader.Read())
                                    {
                                        if (MeterQueryReader["lngSEMID"] != System.DBNull.Value) iWOMeter = Convert.ToInt32(MeterQueryReader["lngSEMID"]);
                                    }
                                }

                                if (iWOMeter == -1)
                                {
                                    // Status 5 means the equipment exists but has no meter with
                                    // this name.
                                    mrdItem.LngStatus = 5;

                                    WriteArchiveMeterCenter(String.Format("{0} {1} {2} METER NAME NOT FOUND...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading));

                                    continue;
                                }

                                // Sorting by date descending makes the single row read the newest
                                // stored reading for this meter.
                                string LastReadingQueryString = String.Format("SELECT top 1 lngMeterReading, dtmReadingDate FROM tblServiceEquipmentMeterReading WHERE lngSEMID = {0} order by dtmReadingDate desc", iWOMeter);

                                OleDbCommand LastReadingQueryCommand = new OleDbCommand(LastReadingQueryString, conn);

                                bool LastReadingFound = false;

                                // Stays 0 when the stored value is null, so the value comparison
                                // below then passes for any non-negative reading.
                                Int32 iLastReading = 0;

                                // If a last-reading row exists but its date is null, the date
                                // stays MaxValue. The date check below then always rejects the
                                // incoming reading with status 6.
                                DateTime dtLastReading = DateTime.MaxValue;

                                using (OleDbDataReader LastReadingQueryReader = LastReadingQueryCommand.ExecuteReader())
                                {
                                    // LastReadingFound becomes true whenever a row exists, even if
                                    // both of its columns are null.
                                    if (LastReadingQueryReader.Read())
                                    {
                                        LastReadingFound = true;

                                        if (LastReadingQueryReader["lngMeterReading"] != System.DBNull.Value) iLastReading = Convert.ToInt32(LastReadingQueryReader["lngMeterReading"]);
                                        if (LastReadingQueryReader["dtmReadingDate"] != System.DBNull.Value) dtLastReading = Convert.ToDateTime(LastReadingQueryReader["dtmReadingDate"]);
                                    }
                                }

                                // With no earlier reading, the contract and period checks are
                                // skipped and the else branch inserts the reading at once.
                                if (LastReadingFound)
                                {
                                    // A reading must be strictly later and not lower. Example:
                                    // last reading 1200 on day 1. 1200 on day 5 passes. 1199 on
                                    // day 5 fails, and so does 1300 on day 1; both get status 6.
                                    if (dtLastReading >= mrdItem.DtmReadingDate || iLastReading > mrdItem.LngMeterReading)
                                    {
                                        WriteArchiveMeterCenter(String.Format("{0} {1} {2} METER READING IS OLDER OR LESS THAN CURRENT VALUE ...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading));

                                        mrdItem.LngStatus = 6;

                                        continue;
                                    }

                                    // These flags record which contract put the reading outside
                                    // its call buffer. They are only read after the minimum-period
                                    // check.
                                    bool showMeterCallBufferBool = false;
                                    bool showAccessoryCallBufferBool = false;

                                    // Step2: Check for Service Contract

                                    if (iDatabaseType == 1)
                                        queryString = String.Format(@"SELECT DISTINCTROW First(tblServiceEquipmentContract.lngSECID) AS SECID, Min(tblServiceEquipmentContractMeterBilling.dtmBillDate) AS dtmNMBD, First(tblServiceEquipmentContractMeter.intNumDaysCallBuffer) AS CallBuffer FROM (tblServiceEquipmentContract INNER JOIN tblServiceEquipmentContractMeterBilling ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractMeterBilling.lngSECID) INNER JOIN tblServiceEquipmentContractMeter ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractMeter.lngSECID WHERE (((tblServiceEquipmentContractMeterBilling.dtmDateofBill) Is Null) AND ((tblServiceEquipmentContract.ysnActive)=True) AND ((tblServiceEquipmentContract.ysnCancelled)=False) AND ((tblServiceEquipmentContract.lngSEID)={0}))", iWorkOrderEquipment);
                                    else
                                        queryString = String.Format("SELECT top 1 (tblServiceEquipmentContract.lngSECID) AS SECID, (tblServiceEquipmentContractMeterBilling.dtmBillDate) AS dtmNMBD, (tblServiceEquipmentContractMeter.intNumDaysCallBuffer) AS CallBuffer FROM (tblServiceEquipmentContract INNER JOIN tblServiceEquipmentContractMeterBilling ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractMeterBilling.lngSECID) INNER JOIN tblServiceEquipmentContractMeter ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractMeter.lngSECID WHERE tblServiceEquipmentContractMeterBilling.dtmDateofBill Is Null AND tblServiceEquipmentContract.ysnActive=1 AND tblServiceEquipmentContract.ysnCancelled=0 AND tblServiceEquipmentContract.lngSEID={0} order by tblServiceEquipmentContractMeterBilling.dtmBillDate asc ", iWorkOrderEquipment);

                                    // Both dialects look for the earliest unbilled bill date
                                    // (dtmDateofBill null) of an active, uncancelled contract on
                                    // this equipment. The Access form aggregates without GROUP BY,
                                    // so it returns one row even with no match, and that row has a
                                    // null SECID. The other form returns no row in that case. The
                                    // SECID null check below handles both.
                                    OleDbCommand cmd = new OleDbCommand(queryString, conn);

                                    // Set when the reading falls inside a call buffer. The
                                    // accessory step reads the same flag, so if the insert here
                                    // fails the flag stays true and the accessory step tries the
                                    // insert again.
                                    bool getcallBufferMeter = false;

                                    using (OleDbDataReader reader = cmd.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            if (reader["SECID"] != System.DBNull.Value)
                                            {
                                                if (reader["dtmNMBD"] != System.DBNull.Value)
                                                {
                                                    DateTime dtmNMBD = Convert.ToDateTime(reader["dtmNMBD"]);

                                                    // Positive when the reading comes after the next
                                                    // bill date, negative when it comes before.
                                                    TimeSpan ts = mrdItem.DtmReadingDate - dtmNMBD;

                                                    if (reader["CallBuffer"] != System.DBNull.Value)
                                                    {
                                                        // TimeSpan.Days truncates, and a reading before the
                                                        // bill date gives a negative count that passes.
                                                        // Example: bill on day 10, buffer 5. A reading on
                                                        // day 13 gives 3 and is stored. A reading on day 20
                                                        // gives 10 and is flagged.
                                                        if (ts.Days <= Convert.ToInt32(reader["CallBuffer"]))
                                                        {
                                                            getcallBufferMeter = true;
                                                        }
                                                        else
                                                        {
                                                            showMeterCallBufferBool = true;

                                                            // Status 9 is not final. An accessory contract within
                                                            // its buffer can still store the reading (3), and a
                                                            // reading inside the period gets 10.
                                                            mrdItem.LngStatus = 9;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (getcallBufferMeter)
                                    {
                                        try
                                        {
                                            string sDtmReadingDate;

                                            // Access gets yyyy/MM/dd, which sits between # signs.
                                            // Other databases get yyyyMMdd, which sits between
                                            // single quotes.
                                            if (strDateDelimiter == "#") sDtmReadingDate = String.Format("{0:yyyy}/{0:MM}/{0:dd}", mrdItem.DtmReadingDate);
                                            else sDtmReadingDate = String.Format("{0:yyyy}{0:MM}{0:dd}", mrdItem.DtmReadingDate);

                                            // The values are formatted into the SQL text. Each of
                                            // this method's inserts writes intSource 6.
                                            OleDbCommand insertCommand = new OleDbCommand(String.Format("INSERT INTO tblServiceEquipmentMeterReading (lngSEMID, lngMeterReading, dtmReadingDate, intSource) VALUES ({0}, {1}, {3}{2}{3}, 6)", iWOMeter, mrdItem.LngMeterReading, sDtmReadingDate, strDateDelimiter), conn);
                                            // The full statement is logged through the error log
                                            // with an Info prefix before it runs.
                                            WriteError("Info: " + insertCommand.CommandText);
                                            insertCommand.ExecuteNonQuery();

                                            // Status 3 means stored. The continue skips the
                                            // accessory, period and final steps.
                                            mrdItem.LngStatus = 3;

                                            WriteArchiveMeterCenter(String.Format("{0} {1} {2} SUCCESSFULLY UPDATED IN MIRACLE SERVICE...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading));

                                            continue;
                                        }
                                        catch (Exception ex)
                                        {
                                            // On failure the reading falls through to the
                                            // accessory step, and LngStatus keeps its earlier
                                            // value.
                                            WriteError(String.Format("db.CheckNeeMeterReadingWebService() step 4: {0}", ex.Message));
                                        }
                                    }

                                    // Step3: Check for Accessory Contract

                                    if (iDatabaseType == 1)
                                        queryString = String.Format(@"SELECT DISTINCTROW First(tblServiceEquipmentContract.lngSECID) AS SECID, Min(tblServiceEquipmentContractMeterBilling.dtmBillDate) AS dtmNMBD, First(tblServiceEquipmentContractMeter.intNumDaysCallBuffer) AS CallBuffer FROM ((tblServiceEquipmentContract INNER JOIN tblServiceEquipmentContractMeterBilling ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractMeterBilling.lngSECID) INNER JOIN tblServiceEquipmentContractMeter ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractMeter.lngSECID) INNER JOIN tblServiceEquipmentContractAccessory ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractAccessory.lngSECID WHERE (((tblServiceEquipmentContractMeterBilling.dtmDateofBill) Is Null) AND ((tblServiceEquipmentContract.ysnActive)=True) AND ((tblServiceEquipmentContract.ysnCancelled)=False) AND ((tblServiceEquipmentContractAccessory.lngSEID)={0}));", iWorkOrderEquipment);
                                    else
                                        queryString = String.Format("SELECT Top 1 (tblServiceEquipmentContract.lngSECID) AS SECID, (tblServiceEquipmentContractMeterBilling.dtmBillDate) AS dtmNMBD, (tblServiceEquipmentContractMeter.intNumDaysCallBuffer) AS CallBuffer FROM ((tblServiceEquipmentContract INNER JOIN tblServiceEquipmentContractMeterBilling ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractMeterBilling.lngSECID) INNER JOIN tblServiceEquipmentContractMeter ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractMeter.lngSECID) INNER JOIN tblServiceEquipmentContractAccessory ON tblServiceEquipmentContract.lngSECID = tblServiceEquipmentContractAccessory.lngSECID WHERE tblServiceEquipmentContractMeterBilling.dtmDateofBill Is Null AND tblServiceEquipmentContract.ysnActive=1 AND tblServiceEquipmentContract.ysnCancelled=0 AND tblServiceEquipmentContractAccessory.lngSEID={0} order by tblServiceEquipmentContractMeterBilling.dtmBillDate asc", iWorkOrderEquipment);

                                    // Same shape as the service-contract query, but the equipment
                                    // is matched through tblServiceEquipmentContractAccessory.
                                    // This finds contracts that cover the equipment as an
                                    // accessory.
                                    cmd = new OleDbCommand(queryString, conn);

                                    using (OleDbDataReader reader = cmd.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            if (reader["SECID"] != System.DBNull.Value)
                                            {
                                                if (reader["dtmNMBD"] != System.DBNull.Value)
                                                {
                                                    DateTime dtmNMBD = Convert.ToDateTime(reader["dtmNMBD"]);

                                                    TimeSpan ts = mrdItem.DtmReadingDate - dtmNMBD;

                                                    if (reader["CallBuffer"] != System.DBNull.Value)
                                                    {
                                                        // Same rule as the service contract. A pass here
                                                        // stores the reading even if the service contract
                                                        // already set status 9.
                                                        if (ts.Days <= Convert.ToInt32(reader["CallBuffer"]))
                                                        {
                                                            getcallBufferMeter = true;
                                                        }
                                                        else
                                                        {
                                                            // This marks the rejection as coming from the
                                                            // accessory contract. Together with the
                                                            // service-contract flag, it decides whether the skip
                                                            // message below is written.
                                                            showAccessoryCallBufferBool = true;

                                                            mrdItem.LngStatus = 9;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (getcallBufferMeter)
                                    {
                                        try
                                        {
                                            // The two steps are in the opposite order from the
                                            // service-contract insert but give the same two
                                            // formats.
                                            string sDtmReadingDate = String.Format("{0:yyyy}{0:MM}{0:dd}", mrdItem.DtmReadingDate);

                                            if (strDateDelimiter == "#")
                                            {
                                                sDtmReadingDate = String.Format("{0:yyyy}/{0:MM}/{0:dd}", mrdItem.DtmReadingDate);
                                            }

                                            OleDbCommand insertCommand = new OleDbCommand(String.Format("INSERT INTO tblServiceEquipmentMeterReading (lngSEMID, lngMeterReading, dtmReadingDate, intSource) VALUES ({0}, {1}, {3}{2}{3}, 6)", iWOMeter, mrdItem.LngMeterReading, sDtmReadingDate, strDateDelimiter), conn);
                                            WriteError("Info: " + insertCommand.CommandText);
                                            insertCommand.ExecuteNonQuery();

                                            mrdItem.LngStatus = 3;

                                            WriteArchiveMeterCenter(String.Format("{0} {1} {2} SUCCESSFULLY UPDATED IN MIRACLE SERVICE...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading));

                                            continue;
                                        }
                                        catch (Exception ex)
                                        {
                                            // On failure the reading goes on to the period check
                                            // and the final insert.
                                            WriteError(String.Format("db.CheckNeeMeterReadingWebService() step 3b: {0}", ex.Message));
                                        }
                                    }

                                    // 30 days is kept whenever converting the MeterReadingPeriod
                                    // setting throws, because the catch below is empty.
                                    double defaultPeriod = 30;

                                    try
                                    {
                                        defaultPeriod = Convert.ToDouble(Properties.Settings.Default.MeterReadingPeriod);
                                    }
                                    catch (Exception)
                                    {

                                    }

                                    // Check last reading.
                                    double totalDaysToLastReading = mrdItem.DtmReadingDate.Subtract(dtLastReading).TotalDays;

                                    // Fractional days count. Example: with a 30-day period, a last
                                    // reading on day 1 and this one on day 20 give 19, so the
                                    // status is 10. This check runs before the call-buffer skip,
                                    // so a reading marked 9 above can end as 10.
                                    if (totalDaysToLastReading < defaultPeriod)
                                    {
                                        WriteArchiveMeterCenter(String.Format("{0} {1} {2} THERE IS ALREADY A VALID READING IN THE LAST {3} DAYS...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading, defaultPeriod));

                                        mrdItem.LngStatus = 10;

                                        continue;
                                    }

                                    // A reading outside the call buffer of its contract is skipped
                                    // and keeps status 9.
                                    if (showMeterCallBufferBool || showAccessoryCallBufferBool)
                                    {
                                        // Nothing is stored here, and the status stays 9 as set by
                                        // whichever contract query flagged the reading.
                                        WriteArchiveMeterCenter(String.Format("{0} {1} {2} READING SKIPPED. READING IS OUTSIDE OF CALL BUFFER...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading));

                                        continue;
                                    }

                                    // Final step - Accept Reading

                                    try
                                    {
                                        // Reached when neither flag is set: no contract matched,
                                        // its fields were null, or a buffer insert was attempted
                                        // and failed. The last reading must also be at least the
                                        // period old.
                                        string sDtmReadingDate;

                                        if (strDateDelimiter == "#") sDtmReadingDate = String.Format("{0:yyyy}/{0:MM}/{0:dd}", mrdItem.DtmReadingDate);
                                        else sDtmReadingDate = String.Format("{0:yyyy}{0:MM}{0:dd}", mrdItem.DtmReadingDate);

                                        OleDbCommand insertCommand = new OleDbCommand(String.Format("INSERT INTO tblServiceEquipmentMeterReading (lngSEMID, lngMeterReading, dtmReadingDate, intSource) VALUES ({0}, {1}, {3}{2}{3}, 6)", iWOMeter, mrdItem.LngMeterReading, sDtmReadingDate, strDateDelimiter), conn);

                                        WriteError("Info: " + insertCommand.CommandText);

                                        insertCommand.ExecuteNonQuery();

                                        mrdItem.LngStatus = 3;

                                        WriteArchiveMeterCenter(String.Format("{0} {1} {2} SUCCESSFULLY UPDATED IN MIRACLE SERVICE...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading));

                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteError(String.Format("db.CheckNeeMeterReadingWebService() step 4: {0}", ex.Message));
                                    }
                                }
                                else
                                {
                                    // With no stored reading for this meter there is no baseline
                                    // for the order, contract or period checks, so the reading is
                                    // inserted directly.
                                    try
                                    {
                                        string sDtmReadingDate;

                                        if (strDateDelimiter == "#") sDtmReadingDate = String.Format("{0:yyyy}/{0:MM}/{0:dd}", mrdItem.DtmReadingDate);
                                        else sDtmReadingDate = String.Format("{0:yyyy}{0:MM}{0:dd}", mrdItem.DtmReadingDate);

                                        OleDbCommand insertCommand = new OleDbCommand(String.Format("INSERT INTO tblServiceEquipmentMeterReading (lngSEMID, lngMeterReading, dtmReadingDate, intSource) VALUES ({0}, {1}, {3}{2}{3}, 6)", iWOMeter, mrdItem.LngMeterReading, sDtmReadingDate, strDateDelimiter), conn);
                                        WriteError("Info: " + insertCommand.CommandText);
                                        insertCommand.ExecuteNonQuery();

                                        mrdItem.LngStatus = 3;

                                        WriteArchiveMeterCenter(String.Format("{0} {1} {2} SUCCESSFULLY UPDATED IN MIRACLE SERVICE...", mrdItem.StrSerialNumber.Trim(), mrdItem.StrMeterName.Trim(), mrdItem.LngMeterReading));

                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteError(String.Format("db.CheckNeeMeterReadingWebService() step 4: {0}", ex.Message));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches failures in the lookups and contract queries. The
                                // reading keeps whatever status it had, and the loop moves on to
                                // the next reading.
                                WriteError(String.Format("db.CheckNewMeterReadingWebService():{0} Query:{1}", ex.Message, queryString));
                            }
                            finally
                            {
                                // Runs on every path out of the try, including each continue.
                                conn.Close();
                            }
                        }
                    }

                    if (mrd.Count() > 0)
                    {
                        Int32 pageSize = 50;
                        // The page count is the reading count divided by 50, rounded up. Example:
                        // 120 readings give 2 full pages plus 1 for the remainder of 20, so 3
                        // pages of 50, 50 and 20.
                        for (int i = 0; i < mrd.Count() / pageSize + (mrd.Count() % pageSize > 0 ? 1 : 0); i++)
                        {
                            // Each page carries the LngStatus values set above. A reading that hit
                            // an exception goes with whatever status it had when the exception was
                            // thrown.
                            serviceReferenceMeterCenter.MeterReadingData[] acknowledgedMeterReadings = mrd.Skip(pageSize * i).Take(pageSize).ToArray();
                            int acknowledge = apiMC.AcknowledgeMeterReadings(acknowledgedMeterReadings);

                            // A return of 1 means the page was accepted. User usage is then
                            // updated once per accepted page.
                            if (acknowledge == 1)
                            {
                                //MC confirmed that they have imported it.
                                WriteArchiveMeterCenter($"Acknowledgement confirmed by Meter Center for page {i + 1} with {acknowledgedMeterReadings.Count() } meter readings...");

                                // Uses the same user id as the fetch. A return of 1 is logged and
                                // any other value is ignored.
                                int usageUpdated = apiMC.UpdateUserUsage(MSUserID.ToString());
                                if (usageUpdated == 1)
                                    WriteArchiveMeterCenter("Updated usage in Meter Center...");
                            }
                            else
                            {
                                // A page that is not acknowledged is only logged, and the
                                // remaining pages are still sent.
                                WriteError(" Error: Acknowledgement not received by Meter Center Connector");
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Catches failures of the fetch, logging and acknowledgement calls outside the
                // per-reading handler. Nothing is retried here.
                WriteError(String.Format("{0} Error while cheking meter readings ", Ex.Message));
            }
        }


        /// <summary>
        /// Used for using '#' to determine date variables in queries.
        /// </summary>
        public static string s_dateChar = "#";

        /// <summary>
        /// Used for using the True value to determine the DB output.
        /// </summary>
        public static string s_bool_true = "true";

        /// <summary>
        /// Used for using the False value to determine the DB output.
        /// </summary>
        public static string s_bool_false = "false";

        /// <summary>
        /// Used for when this application will be used by our Email SMTP
        /// </summary>
        public enum EmailApp { SMTP = 3, SendGrid = 4 };

        /// <summary>
        /// Used to cntrol multi-thread access to the archive file
        /// </summary>
        private static readonly object archiveLockObject = new object();
        /// <summary>
        /// Used to cntrol multi-thread access to the archive file
        /// </summary>
        private static readonly object archiveLockErrorObject = new object();
    }
}
