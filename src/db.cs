/*
 * Holds the shared settings and helpers the notification service runs on: database and SMTP
 * settings, delivery of email and SMS, and the error and archive logs. getUserConnectionString
 * must run first, because every query opens a connection with the ConnectionString it builds.
 * getLogPathAndArchive calls it, then reads the log folder from the database and sets LogPath and
 * the three archive paths that WriteError and the WriteArchive methods append to. getSMTPSettings
 * and getMSUserID fill the static fields that sendEmailNetAsync and SendEmailSupportLog read
 * later. Email is either posted as JSON to a web API or sent straight over SMTP, as EMailAppType
 * decides, while SMS is always posted as JSON. All state is static and shared by every caller in
 * the process.
 */
namespace MiracleServiceNotification
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Newtonsoft.Json;


    public static partial class db
    {
        #region Properties
        /// <summary>
        /// Built by getUserConnectionString and read by every method here that opens an OleDb
        /// connection; until that method runs, it is null and no query can connect.
        /// </summary>
        public static string ConnectionString { get; set; }
        public static int iDatabaseType { get; set; }
        /// <summary>
        /// Full path of the current error log. getLogPathAndArchive sets it, and WriteError swaps
        /// it for a new time-stamped name once the file passes 1 MiB. It is null until
        /// getLogPathAndArchive runs.
        /// </summary>
        public static string LogPath { get; set; }
        /// <summary>
        /// The three archive paths always sit in the same folder as LogPath, and only
        /// getLogPathAndArchive sets them.
        /// </summary>
        public static string ArchivePath { get; set; }
        public static string ArchivePathEmailManager { get; set; }
        public static string ArchivePathMeterCenter { get; set; }
        /// <summary>
        /// The SMTP fields are filled from the first row of tblPreferencesPaging by
        /// getSMTPSettings; a NULL column leaves the field's earlier value in place.
        /// </summary>
        public static string SMTPHost { get; set; }
        public static int SMTPPort { get; set; }
        public static int SMTPTimeout { get; set; }
        public static bool SMTPAuthenticate { get; set; }
        public static string SMTPSenderAddress { get; set; }
        public static string SMTPSenderName { get; set; }
        public static string SMTPUserName { get; set; }
        public static string SMTPPassword { get; set; }
        /// <summary>
        /// Copied to EnableSsl on the SMTP client in sendEmailNetAsync.
        /// </summary>
        public static bool ysnSSL { get; set; }
        /// <summary>
        /// Chooses the send path in sendEmailNetAsync: SendGrid posts JSON to the email web API,
        /// and any other value sends over SMTP.
        /// </summary>
        public static EmailApp EMailAppType { get; set; }
        /// <summary>
        /// Read from tblMillennium by getMSUserID and shown in the subject and body of the support
        /// log mail; it stays 0 if that query fails or finds no row.
        /// </summary>
        public static int MSUserID { get; set; }
        /// <summary>
        /// Taken from the sharelocation element of the client config file when the connection
        /// string is built.
        /// </summary>
        public static string ShareLocation { get; set; }
        #endregion

        /// <summary>
        /// Reading the server and database name from the xml file and setting db variables accordingly
        /// </summary>
        public static void getUserConnectionString()
        {
            // Any failure, such as a missing or malformed config file, is logged when a log path
            // exists and rethrown as a new exception that names this method.
            try
            {
                string sServer = "";
                string sDatabase = "";
                // This instance is thrown away and replaced by the one the serializer returns
                // below.
                config mssql = new config();
                // The client configuration file is read from the location the MSClientConfigPath
                // setting names. A missing file throws and is rethrown below.
                string sDir = Properties.Settings.Default.MSClientConfigPath;
                //creating a string from the xml file
                var wrapperContent = File.ReadAllText(sDir);
                //creating a serialized object from the xml file
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(config));
                //wrapping the string in a data stream so we can deserialize into a config object
                using (var s = new StringReader(wrapperContent))
                {
                    // Deserialize throws InvalidOperationException when the XML does not match the
                    // config type; the catch below turns that into the rethrown exception.
                    mssql = (config)xmlSerializer.Deserialize(s);
                }

                // The server and database names go into the connection string as read, with no
                // checks on their content.
                sServer = mssql.dbserver;
                sDatabase = mssql.dbname;
                ShareLocation = mssql.sharelocation;
                //setting the db connection string
                ConnectionString = string.Format("Provider=SQLOLEDB;DRIVER=SQL Server;SERVER={0};Persist Security Info=True;DATABASE={1};UID=<db-user>;PWD=<db-password>", sServer, sDatabase);

                //Public Variables
                s_bool_false = "0";
                // These are set together with the connection string, so they hold these values
                // whenever a query can run.
                s_bool_true = "1";
                s_dateChar = "'";
            }
            catch (Exception ex)
            {
                // On the first call the log path is not set yet, so the error goes only into the
                // exception.
                if (!string.IsNullOrEmpty(LogPath)) WriteError(string.Format("db.getUserConnectionString():  {0}", ex.Message));
                // Only the message text travels on; the first exception is not kept as the inner
                // exception.
                throw new Exception(string.Format("db.getUserConnectionString(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Setting the LogFile path and create new Logfile and Archive
        /// </summary>
        public static void getLogPathAndArchive()
        {
            // Sets up everything file logging needs, so it must run before WriteError can write
            // anywhere.
            try
            {
                // Runs first because getDataField2 below opens its connection with the
                // ConnectionString this call builds.
                getUserConnectionString();

                //Gets the LogFile path from the database.  The directory may not have access to Program Files nor be on C: (OS) drive
                string sLogPath = getDataField2("SELECT strLogFilePath FROM tblOptions");

                // return just a C: drive if no data has been given.
                if (string.IsNullOrEmpty(sLogPath)) sLogPath = "C:";
                else
                {
                    // remove trailing backslash if one is there.
                    if (sLogPath.EndsWith("\\")) sLogPath = sLogPath.Substring(0, sLogPath.Length - 1);
                }

                // Only folder creation is guarded: if CreateDirectory fails, the failure is
                // swallowed and LogPath is built from the same folder as on success.
                try
                {
                    //See if the directory already exists.  If it doesn't create one
                    if (!Directory.Exists(sLogPath))
                    {
                        // CreateDirectory also makes any missing parent folders along the path.
                        Directory.CreateDirectory(sLogPath);
                    }
                    //Assemble the path
                    LogPath = Path.Combine(sLogPath, "MSNotification_" + DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss") + ".txt");
                }
                catch
                {
                    // if the directory cannot be created, still use the configured path
                    LogPath = Path.Combine(sLogPath, "MSNotification_" + DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss") + ".txt");
                }
                //Setting the Archive paths
                string path = Path.GetDirectoryName(LogPath);
                // Example: with a stored value of D:\Logs\, the trailing backslash is dropped,
                // LogPath becomes D:\Logs\MSNotification_ plus a yyyy-MM-dd_HH_mm_ss stamp plus
                // .txt, and ArchivePath becomes D:\Logs\NotificationArchive.txt.
                ArchivePath = Path.Combine(path, "NotificationArchive.txt");
                ArchivePathEmailManager = Path.Combine(path, "EmailManagerArchive.txt");
                ArchivePathMeterCenter = Path.Combine(path, "MeterCenterArchive.txt");
            }
            catch (Exception ex)
            {
                // If the failure came before LogPath was ever set, WriteError cannot open a file
                // and throws, and its exception is the one the caller sees instead of the one
                // below.
                WriteError(string.Format("db.getLogPathAndArchive():  {0}", ex.Message));
                throw new Exception("db.getLogPathAndArchive(): {0}" + ex.Message);
            }
        }

        /// <summary>
        /// Query for SMTP settings
        /// </summary>
        public static void getSMTPSettings()
        {
            // Reads two tables over one connection: first the SMTP row, then the email app choice.
            // Any failure is logged and rethrown, so callers must handle it.
            using (OleDbConnection conn = new OleDbConnection(db.ConnectionString))
            {
                try
                {
                    conn.Open();
                    string sql = "SELECT SMTPHost, SMTPPort, SMTPTimeout, SMTPAuthenticate, " +
                                 "SMTPSenderAddress, SMTPSenderName, SMTPUserName, SMTPPassword, ysnSSL FROM tblPreferencesPaging";
                    OleDbCommand command = new OleDbCommand(sql, conn);
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is used; an empty table leaves every SMTP field as it
                        // was.
                        if (reader.Read())
                        {
                            if (reader["SMTPHost"] != System.DBNull.Value) SMTPHost = reader["SMTPHost"].ToString();
                            if (reader["SMTPPort"] != System.DBNull.Value) SMTPPort = Convert.ToInt32(reader["SMTPPort"]);
                            if (reader["SMTPTimeout"] != System.DBNull.Value) SMTPTimeout = Convert.ToInt32(reader["SMTPTimeout"]);
                            // Convert.ToBoolean takes a bit or numeric value, with zero meaning
                            // false and any other number true.
                            if (reader["SMTPAuthenticate"] != System.DBNull.Value) SMTPAuthenticate = Convert.ToBoolean(reader["SMTPAuthenticate"]);
                            if (reader["SMTPSenderAddress"] != System.DBNull.Value) SMTPSenderAddress = reader["SMTPSenderAddress"].ToString();
                            if (reader["SMTPSenderName"] != System.DBNull.Value) SMTPSenderName = reader["SMTPSenderName"].ToString();
                            if (reader["SMTPUserName"] != System.DBNull.Value) SMTPUserName = reader["SMTPUserName"].ToString();
                            if (reader["SMTPPassword"] != System.DBNull.Value) SMTPPassword = reader["SMTPPassword"].ToString();
                            if (reader["ysnSSL"] != System.DBNull.Value) ysnSSL = Convert.ToBoolean(reader["ysnSSL"]);
                        }
                    }

                    // SMTP is the fallback when tblPreferencesEmail has no row.
                    EMailAppType = db.EmailApp.SMTP;
                    sql = "select lngEmailApp from tblPreferencesEmail";
                    OleDbCommand emailCommand = new OleDbCommand(sql, conn);
                    using (OleDbDataReader reader = emailCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The stored number is cast straight to EmailApp; a number with no
                            // matching member still casts and later sends over SMTP, while a NULL
                            // makes Convert.ToInt32 throw and ends in the catch below.
                            EMailAppType = (EmailApp)Convert.ToInt32(reader["lngEmailApp"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("getSMTPSettings():  {0}", ex.Message));
                    throw new Exception(string.Format("getSMTPSettings(): {0}", ex.Message));
                }
                finally
                {
                    // The using block disposes the connection as well; closing it first is
                    // harmless.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Query for MS User ID
        /// </summary>
        public static void getMSUserID()
        {
            // Unlike getSMTPSettings, a failure here is only logged and not rethrown, so MSUserID
            // keeps its earlier value and the caller carries on.
            using (OleDbConnection conn = new OleDbConnection(db.ConnectionString))
            {
                try
                {
                    conn.Open();
                    string sql = "SELECT lngIdentifier FROM tblMillennium";
                    OleDbCommand command = new OleDbCommand(sql, conn);
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Only the first row counts; a NULL value throws in Convert.ToInt32
                            // and lands in the catch, leaving MSUserID as it was.
                            MSUserID = Convert.ToInt32(reader["lngIdentifier"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("getMSUserID: {0}", ex.Message));
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Method to send email
        /// </summary>
        /// <param name="recipientEmail"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="ysnHTML"></param>
        /// <param name="attachments"></param>
        public static async Task sendEmailNetAsync(string recipientEmail, string subject, string body, bool ysnHTML, List<string> attachments, bool trackemail, EmailStatusFields emailStatusFields)
        {
            // MailMessage.Subject rejects line breaks, so they become spaces before either path
            // uses the subject; only the platform's own newline sequence is matched.
            subject = subject.Replace(Environment.NewLine, " ");
            // The SendGrid branch builds an object, serializes it to JSON and posts it; the other
            // branch talks to the SMTP server that getSMTPSettings loaded.
            if (EMailAppType == EmailApp.SendGrid)
            {
                try
                {
                    // The tracking flag and status fields live on the tracking type; when tracking
                    // is off they are stripped in the conversion further down.
                    SendGridEmailEnableTracking email = new SendGridEmailEnableTracking();
                    email.EnableEmailTracking = trackemail;
                    email.EmailStatusTrackingFields = emailStatusFields;

                    // The sender address is used as the display name as well.
                    sendGridEmailAddress from = new sendGridEmailAddress { Email = SMTPSenderAddress, Name = SMTPSenderAddress };

                    // Commas and spaces both become separators, so two addresses written with a
                    // comma and a space between them split into two entries, and
                    // RemoveEmptyEntries drops the empty piece between them.
                    recipientEmail = recipientEmail.Replace(",", ";");
                    recipientEmail = recipientEmail.Replace(" ", ";");
                    string[] splitRecipient = recipientEmail.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    List<sendGridEmailAddress> tos = new List<sendGridEmailAddress>();
                    foreach (string recipient in splitRecipient)
                    {
                        // Entries that fail IsValidEmail are dropped without a log line.
                        if (RegexUtilities.IsValidEmail(recipient))
                        {
                            tos.Add(new sendGridEmailAddress() { Email = recipient.Trim(), Name = recipient.Trim() });
                        }
                    }

                    // A plain text body is turned into HTML, with each newline becoming <br/> and
                    // the whole text wrapped in an Arial paragraph; an HTML body is only wrapped
                    // in an Arial div.
                    string htmlContent = body;
                    if (!ysnHTML)
                    {
                        body = body.Replace(Environment.NewLine, "<br/>");
                        htmlContent = string.Format("<p style=\"font-family:'Arial'\">{0}</p>", body);
                    }
                    else
                    {
                        htmlContent = string.Format("<div style=\"font-family:'Arial'\">{0}</div>", body);
                    }

                    email.Subject = subject;
                    email.From = from;
                    email.HtmlBodyContent = htmlContent;
                    // If no address passes the check, Tos is left unset and the request goes out
                    // without recipients.
                    if (tos.Count > 0) email.Tos = tos;

                    //attachments
                    if (attachments.Count > 0)
                    {
                        // Only files that exist are read, and missing paths are skipped without a
                        // log line. attachments must not be null, since its Count is read before
                        // anything else.
                        email.Attachments = new List<Attachment>();
                        foreach (string att in attachments)
                        {
                            if (File.Exists(att))
                            {
                                try
                                {
                                    Attachment fileToAttach = new Attachment();
                                    fileToAttach.FileName = Path.GetFileName(att);
                                    // The content is base64 encoded as the JSON body requires. An
                                    // unreadable file is logged and skipped.
                                    fileToAttach.Content = Convert.ToBase64String(File.ReadAllBytes(att));
                                    // Every file gets the same generic MIME type, whatever its
                                    // extension.
                                    fileToAttach.Type = "application/unknown";
                                    email.Attachments.Add(fileToAttach);
                                }
                                catch (Exception exAtt)
                                {
                                    WriteError(string.Format("sendEmailNet() attachment {0}: {1}", att, exAtt.Message));
                                }
                            }
                        }
                    }

                    // With tracking on, the full object is posted. With tracking off, the object
                    // is serialized and read back as SendGridEmail, so the posted JSON holds only
                    // what that type carries.
                    string jsonEmail = string.Empty;
                    if (trackemail)
                        jsonEmail = JsonConvert.SerializeObject(email);
                    else
                    {
                        SendGridEmail mainEmail = JsonConvert.DeserializeObject<SendGridEmail>(JsonConvert.SerializeObject(email));
                        jsonEmail = JsonConvert.SerializeObject(mainEmail);
                    }
                    // A failed post throws from GetClientResponse with its own message. That
                    // exception is caught below, logged and rethrown.
                    HttpResponseMessage response = await GetClientResponse(jsonEmail);
                    // A non-success status is logged with the full JSON but not thrown, so the
                    // caller sees the send as finished. A null response, returned when the URL
                    // setting is not absolute, throws on this line and goes to the catch below.
                    if (response.IsSuccessStatusCode)
                    {
                        //Email Was Sent To SendGrid Successfully
                    }
                    else
                    {
                        WriteError(String.Format("sendEmailNet() to MSSendgridWebAPI could not send:  {0}", response.StatusCode));
                        WriteError(String.Format("Json posted: {0} {1}", Environment.NewLine, jsonEmail));
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("sendEmailNet() to SendGrid:  {0}", ex.Message));
                    throw new Exception(string.Format("sendEmailNet() to SendGrid: {0}", ex.Message));
                }
            }
            else // Use SMTP
            {
                try
                {
                    // The using block disposes the SmtpClient at the end, which closes its
                    // connection to the server.
                    using (var client = new SmtpClient())
                    {
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;
                        // Credentials are always set from the stored user name and password;
                        // SMTPAuthenticate is not read on this path.
                        client.UseDefaultCredentials = false;

                        client.Host = db.SMTPHost;
                        client.Port = db.SMTPPort;
                        client.Credentials = new NetworkCredential(db.SMTPUserName, db.SMTPPassword);
                        client.EnableSsl = db.ysnSSL;

                        MailMessage message = new MailMessage();
                        // Trim drops stray spaces from the stored sender address; MailAddress
                        // throws on an empty or malformed value, and the outer catch logs and
                        // rethrows it.
                        MailAddress from = new MailAddress(db.SMTPSenderAddress.Trim(), db.SMTPSenderAddress.Trim());
                        message.From = from;

                        // Only semicolons split recipients on this path, while the SendGrid path
                        // also splits on commas and spaces.
                        string[] splitRecipient = recipientEmail.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string recipient in splitRecipient)
                        {
                            if (RegexUtilities.IsValidEmail(recipient))
                            {
                                message.To.Add(recipient.Trim());
                            }
                        }


                        // The plain text view carries the body as it is.
                        if (!ysnHTML)
                        {
                            //email is not html Body
                            AlternateView plainView = AlternateView.CreateAlternateViewFromString(
                                body,
                                null,
                                "text/plain");
                            // The body goes in as an alternate view rather than as message.Body,
                            // so Body itself stays empty.
                            message.AlternateViews.Add(plainView);
                        }
                        else
                        {
                            //For embeded images, we have to check if images are between img tag, which means is a pasted image
                            //or is a base 64 encoded image
                            //We have to remove these tags from the html body and create an image from the file and map them using a content id
                            //then a new html body should be set with the html img tag with the new chid mapped to the new physicl rendered file

                            List<string> listContentIDs = new List<string>();

                            // Each <img>path</img> pair becomes <img src=cid:resource_N>, numbered
                            // from 1, and the path is saved in order. Example: <img>C:\a.png</img>
                            // followed by <img>C:\b.png</img> ends as cid:resource_1 and
                            // cid:resource_2, with listContentIDs holding C:\a.png then C:\b.png.
                            int resourceID = 1;
                            while (body.Contains("<img>"))
                            {
                                string imagePath = string.Empty;
                                int init = body.IndexOf("<img>");
                                int end = body.IndexOf("</img>");
                                imagePath = body.Substring(init, end - init).Replace("<img>", "");
                                // Replace changes every copy of the same tag at once, so a
                                // repeated image gets a single id, and the next round of the loop
                                // finds the next different tag.
                                body = body.Replace(String.Format("<img>{0}</img>", imagePath), string.Format("<img src=cid:resource_{0}>", resourceID));
                                listContentIDs.Add(imagePath.Trim());
                                resourceID++;
                            }

                            //Add the created view with the new img html tags
                            AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body, null, "text/html");

                            //a new content ID resource is created in base of files physical path added to the list
                            resourceID = 1;
                            // resourceID restarts at 1 so that resource N is given the path that
                            // was stored N-th in the loop above.
                            foreach (string imagePath in listContentIDs)
                            {
                                try
                                {
                                    // LinkedResource opens the file at once; a missing file throws
                                    // here, is logged, and only that image is left out while the
                                    // rest are still linked.
                                    LinkedResource img = new LinkedResource(imagePath);
                                    img.ContentId = string.Format("resource_{0}", resourceID);
                                    htmlView.LinkedResources.Add(img);
                                }
                                catch (Exception ex)
                                {
                                    WriteError(string.Format("sendEmail LinkedResource: {0}", ex.Message));
                                    //Handle any posible exception when embed image file is not found.  We can just skip that img
                                    //and report the error
                                }
                                // The counter rises even when a file fails, so the images after it
                                // keep their matching ids.
                                resourceID++;
                            }

                            message.AlternateViews.Add(htmlView);
                        }

                        message.Subject = subject;
                        // UTF-8 encoding keeps non-ASCII characters in the subject header intact.
                        message.SubjectEncoding = System.Text.Encoding.UTF8;

                        //attachments
                        if (attachments.Count > 0)
                        {
                            foreach (string att in attachments)
                            {
                                // A missing file is skipped quietly, and a file that exists but
                                // cannot be opened is logged and skipped, so one bad attachment
                                // does not stop the send.
                                if (File.Exists(att))
                                {
                                    try
                                    {
                                        System.Net.Mail.Attachment mailAtt = new System.Net.Mail.Attachment(att);
                                        message.Attachments.Add(mailAtt);
                                    }
                                    catch (Exception ex)
                                    {
                                        //Do not kill everything if there is ab error getting into the physical attachments
                                        WriteError(string.Format("sendEmailNet() attachment {0}: {1}", att, ex.Message));
                                    }
                                }
                            }
                        }

                        // SecurityProtocol is a process-wide setting, so this choice holds for
                        // every later connection in the process, not only this client.
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;

                        // The message and its attachment files are released whether or not Send
                        // succeeds.
                        try
                        {
                            // Send blocks, and this branch has no await, so on the SMTP path the
                            // method runs synchronously to the end.
                            client.Send(message);
                        }
                        finally
                        {
                            // Mono's MailMessage.Dispose leaves the attachment files open.
                            message.Attachments.Dispose();
                            message.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("sendEmailNet():  {0}", ex.Message));
                    throw new Exception(string.Format("sendEmailNet(): {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Method to send SMS
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="ysnHTML"></param>
        /// <param name="attachments"></param>
        public static async Task sendSMSNetAsync(string phoneNumber, string subject, string body, bool ysnHTML, List<string> attachments, bool trackemail, EmailStatusFields emailStatusFields)
        {
            // Only phoneNumber and body are posted; subject, ysnHTML, attachments and the tracking
            // arguments are not read.
            try
            {
                TwilioSms smsObj = new TwilioSms() { To = phoneNumber, Body = body };
                string jsonSMS = JsonConvert.SerializeObject(smsObj);
                // A non-success reply is logged with the posted JSON but not thrown, so the caller
                // sees the send as finished.
                HttpResponseMessage response = await GetClientResponseSMS(jsonSMS);
                if (response.IsSuccessStatusCode)
                {
                    //SMS Successfully Sent To WEBAPI
                }
                else
                {
                    WriteError(String.Format("sendSMSNetAsync() to MSSendgridWebAPI could not send:  {0}", response.StatusCode));
                    WriteError(String.Format("Json posted: {0} {1}", Environment.NewLine, jsonSMS));
                }
            }
            catch (Exception ex)
            {
                WriteError(String.Format("sendSMSNetAsync() to SendGrid:  {0}", ex.Message));
                throw new Exception(String.Format("sendSMSNetAsync() to SendGrid: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Method to send SMS
        /// </summary>
        /// <param name="groupSMS"></param>
        /// <param name="identity"></param>
        public static async Task sendGroupSMSNetAsync(List<TwilioSms> groupSMS, string identity)
        {
            // The whole list goes out as one JSON array in a single post, with identity passed in
            // the query string.
            try
            {
                string jsonSMS = JsonConvert.SerializeObject(groupSMS);
                HttpResponseMessage response = await GetClientResponseGroupSMS(identity, jsonSMS);
                if (response.IsSuccessStatusCode)
                {
                    //SMS Successfully Sent To WEBAPI
                }
                else
                {
                    WriteError(String.Format("sendGroupSMSNetAsync() to MSSendgridWebAPI could not send:  {0}", response.StatusCode));
                    WriteError(String.Format("Json posted: {0} {1}", Environment.NewLine, jsonSMS));
                }
            }
            catch (Exception ex)
            {
                WriteError(String.Format("sendGroupSMSNetAsync() to SendGrid:  {0}", ex.Message));
                throw new Exception(String.Format("sendGroupSMSNetAsync() to SendGrid: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Private method to intriger the WEBAPI to send a SMS
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static async Task<HttpResponseMessage> GetClientResponseSMS(string data = "")
        {
            // Each call creates and disposes its own HttpClient and request, so nothing is shared
            // between sends.
            try
            {
                string url = Properties.Settings.Default.SendSMSUrl;
                Uri domain;
                // The URL comes from the SendSMSUrl setting, so this check fails only if that
                // setting is not a valid absolute URL.
                if (!Uri.TryCreate(url, UriKind.Absolute, out domain))
                {
                    // Returning null instead of throwing leaves the caller to deal with a missing
                    // response.
                    return null;
                }

                using (HttpClient client = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Post, domain))
                    {
                        // An empty data string sends a POST with no body.
                        if (!string.IsNullOrEmpty(data))
                        {
                            request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                        }

                        // Sets the process-wide protocol to TLS 1.2 only, replacing whatever the
                        // SMTP path in sendEmailNetAsync set before.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        // Awaiting here keeps the client and request alive until the reply
                        // arrives; returning the task without awaiting would let the using blocks
                        // dispose them while the request is still running.
                        return await client.SendAsync(request);
                    }
                }
            }
            catch (Exception ex)
            {
                // A network failure or timeout reaches the caller with its own message.
                throw new Exception(string.Format("GetClientResponseSMS(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Private method to intriger the WEBAPI to send a SMS
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static async Task<HttpResponseMessage> GetClientResponseGroupSMS(string identity, string data = "")
        {
            try
            {
                // The group endpoint is the SMS URL followed by /group and the identity query, so
                // a setting that already ends in a slash yields a double slash before group.
                string url = Properties.Settings.Default.SendSMSUrl + "/group?identity=" + identity;
                Uri domain;
                // An invalid combined URL returns null rather than throwing.
                if (!Uri.TryCreate(url, UriKind.Absolute, out domain))
                {
                    return null;
                }

                using (HttpClient client = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Post, domain))
                    {
                        if (!string.IsNullOrEmpty(data))
                        {
                            request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                        }

                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        return await client.SendAsync(request);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message text survives the rethrow, with this method's name in front.
                throw new Exception(string.Format("GetClientResponseGroupSMS(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Private method to intriger the WEBAPI to send an email
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static async Task<HttpResponseMessage> GetClientResponse(string data = "")
        {
            try
            {

                // Follows the same steps as the SMS methods but posts to the SendEmailUrl setting.
                string url = Properties.Settings.Default.SendEmailUrl;
                Uri domain;
                if (!Uri.TryCreate(url, UriKind.Absolute, out domain))
                {
                    return null;
                }

                using (HttpClient client = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Post, domain))
                    {
                        if (!string.IsNullOrEmpty(data))
                        {
                            request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                        }

                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        return await client.SendAsync(request);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("GetClientResponse(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Method to send a mail with all the support logs to support
        /// </summary>
        public static void SendEmailSupportLog()
        {
            // Sends every MSNotification log in the log folder to fixed support recipients, using
            // an SMTP account taken from application settings rather than the database settings
            // the notification path uses, and shows a message box on success.
            try
            {
                SmtpClient client = new SmtpClient(Properties.Settings.Default.SupportSMTPHost);
                client.Port = Properties.Settings.Default.SupportSMTPPort;
                // SSL is always on for this account, whatever ysnSSL holds.
                client.EnableSsl = true;
                client.Credentials = new NetworkCredential(Properties.Settings.Default.SupportSMTPUserName, Properties.Settings.Default.SupportSMTPPassword);

                System.Net.Mail.MailAddress from = new System.Net.Mail.MailAddress("supportlog@company.example", "Miracle Service Server Console", System.Text.Encoding.UTF8);
                System.Net.Mail.MailAddress to = new System.Net.Mail.MailAddress("support@company.example");
                MailMessage message = new MailMessage(from, to);

                message.To.Add("developer@company.example");
                // MSUserID identifies the user in the body and subject, so getMSUserID should have
                // run first; otherwise 0 is shown.
                message.Body = String.Format("User {0} has requested Miracle Service support to check the attached error log file(s). ", MSUserID);
                message.Subject = String.Format("Server Console error file(s) for user {0} ", MSUserID);

                //Fetch all the logs from the log folder and attach them
                string path = Path.GetDirectoryName(LogPath);
                // LogPath must already be set, since its folder is where the logs are looked for;
                // the archive files in that folder are not attached, because only names starting
                // with MSNotification match.
                String[] dirs = System.IO.Directory.GetFiles(path);
                bool bAttached = false;
                foreach (var file in dirs)
                {
                    // StartsWith compares with case, so a file whose name differs only in letter
                    // case is left out.
                    if (Path.GetFileName(file).StartsWith("MSNotification"))
                    {
                        System.Net.Mail.Attachment data = new System.Net.Mail.Attachment(file);
                        message.Attachments.Add(data);
                        bAttached = true;
                    }
                }
                // The mail still goes when no log is found, with a note added to the body.
                if (!bAttached) message.Body = message.Body + Environment.NewLine + "No error log files found in the log folder!";
                try
                {
                    client.Send(message);
                    // The message box shows only after Send returns; a failure skips it and
                    // reaches the outer catch.
                    MessageBox.Show("Message sent to Miracle Service Support successfully");
                }
                finally
                {
                    // The log files attached are released whether or not Send succeeds.
                    message.Attachments.Dispose();
                    message.Dispose();
                    // The client is disposed here as well, because it is not in a using block.
                    client.Dispose();
                }
            }
            catch (Exception ex)
            {
                WriteError(string.Format("SendEmailSupportLog():  {0}", ex.Message));
                throw new Exception(string.Format("SendEmailSupportLog(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Method to run a sql in the database returning the first value as a string
        /// </summary>
        /// <param name="sqlText"></param>
        /// <returns></returns>
        public static string getDataField2(string sqlText)
        {
            // Returns the first column of the first row as a string, or an empty string when the
            // query finds no rows; a NULL value also gives an empty string, since DBNull.ToString
            // returns one.
            string rtn = "";
            OleDbConnection conn = new OleDbConnection(ConnectionString);
            // Open sits outside the try, so a connection failure reaches the caller as the
            // provider's own exception, without a log line.
            conn.Open();
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = conn;
            OleDbDataReader rdr = null;

            try
            {
                rdr = getDataReader(cmd, sqlText);
                // The result of Read is not checked; HasRows tells whether any row came back, and
                // when one did, Read has moved onto it.
                rdr.Read();
                if (rdr.HasRows)
                {
                    rtn = rdr.GetValue(0).ToString();
                }
                return rtn;
            }
            catch (Exception ex)
            {
                WriteError(string.Format("db.getDataField2():  {0}", ex.Message));
                throw new Exception(string.Format("db.getDataField2(): {0}", ex.Message));
            }
            finally
            {
                // The reader, command and connection are released on every path.
                if (rdr != null) rdr.Dispose();
                cmd.Dispose();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Method to run a sql in the database returning the value in a int format
        /// </summary>
        /// <param name="sqlText"></param>
        /// <returns></returns>
        public static int getDataFieldInt(string sqlText)
        {
            // Follows getDataField2 but parses the first value as an int: no rows give 0, a value
            // of 42 goes through "42" back to 42, while a NULL becomes an empty string that
            // Convert.ToInt32 rejects with a FormatException, which is logged and rethrown.
            int rtn = 0;
            OleDbConnection conn = new OleDbConnection(ConnectionString);
            conn.Open();
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = conn;
            OleDbDataReader rdr = null;

            try
            {
                rdr = getDataReader(cmd, sqlText);
                rdr.Read();
                if (rdr.HasRows)
                {
                    rtn = Convert.ToInt32(rdr.GetValue(0).ToString());
                }
                return rtn;
            }
            catch (Exception ex)
            {
                WriteError(string.Format("db.getDataField2():  {0}", ex.Message));
                throw new Exception(string.Format("db.getDataField2(): {0}", ex.Message));
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
                cmd.Dispose();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Method to set the command properties for the reader
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="sqlText"></param>
        /// <returns></returns>
        public static OleDbDataReader getDataReader(OleDbCommand cmd, string sqlText)
        {
            // Puts the SQL on a command the caller has already tied to an open connection and
            // returns the open reader, which the caller must dispose.
            try
            {
                cmd.CommandText = sqlText;
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                WriteError(string.Format("db.getDataReader(): {0}", ex.Message));
                throw new Exception("db.getDataReader(): {0}" + ex.Message);
            }
        }

        /// <summary>
        /// Write an error message to the LogFile, starting a new LogFile when it grows too large
        /// </summary>
        public static void WriteError(string errorMsg)
        {
            // One lock object serializes all callers, so concurrent messages do not open the log
            // at the same time or race on the size check and the LogPath swap.
            lock (archiveLockErrorObject)
            {
                try
                {
                    if (File.Exists(LogPath))
                    {
                        FileInfo f = new FileInfo(LogPath);
                        // Past 1 MiB (1048576 bytes) the old log is neither copied nor cleared;
                        // LogPath just moves to a new file name stamped with the current time, and
                        // later messages go there.
                        if (f.Length > 1048576) // Make a new log file with dt stamp
                        {
                            string logFileName = Path.GetFileName(LogPath);
                            // Only the file name part is swapped; if the new stamp equals the old
                            // one, as when rolling twice within one second, the same file keeps
                            // growing.
                            LogPath = LogPath.Replace(logFileName, string.Format("MSNotification_{0:yyyy-MM-dd_HH_mm_ss}.txt", DateTime.Now));
                        }
                    }
                    // Each call opens, appends and closes the file, so nothing stays open between
                    // calls; the extra \r\n leaves a blank line after each entry.
                    TextWriter logwriter = new StreamWriter(LogPath, true);
                    logwriter.WriteLine(string.Format("{0} - {1}\r\n", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString(), errorMsg));
                    logwriter.Close();
                }
                catch (Exception ex)
                {
                    // WriteError cannot log its own failure, so it only throws; a caller that logs
                    // from its catch block then sees this exception instead of its own.
                    throw new Exception("db.WriteError(): {0}" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Write a message to the notification archive, copying it aside when it grows too large
        /// </summary>
        public static void WriteArchive(string Msg)
        {
            // Uses a lock object separate from WriteError's, so archive writes and error writes do
            // not wait on each other.
            lock (archiveLockObject)
            {
                try
                {
                    if (File.Exists(ArchivePath))
                    {
                        FileInfo f = new FileInfo(ArchivePath);
                        // Past 1 MiB the live archive is copied to a name stamped with year,
                        // month, day, hour and minute, without zero padding, and then emptied, so
                        // ArchivePath always names the current file. File.Copy does not overwrite,
                        // so a second roll within the same minute throws and is logged and
                        // rethrown.
                        if (f.Length > 1048576)
                        {
                            string NewArchivePath = ArchivePath.Replace("NotificationArchive", string.Format("NotificationArchive_{0}_{1}_{2}_{3}_{4}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute));
                            File.Copy(ArchivePath, NewArchivePath);
                            // Opening with append set to false truncates the file; writing an
                            // empty string just closes it empty.
                            TextWriter archivewriter = new StreamWriter(ArchivePath, false);
                            archivewriter.Write(string.Empty);
                            archivewriter.Close();
                        }
                    }
                    TextWriter writer = new StreamWriter(ArchivePath, true);
                    // Each entry is a line with the long date and time, then the message on its
                    // own line, then a blank line.
                    writer.WriteLine(string.Format("{0} - {1}  \r\n {2} \r\n", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), Msg));
                    writer.Close();
                }
                catch (Exception ex)
                {
                    WriteError(string.Format("db.WriteArchive():  {0}", ex.Message));
                    throw new Exception("db.WriteArchive(): {0}" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Rolls and appends to the email manager archive with the same steps as WriteArchive, but
        /// runs outside any lock.
        /// </summary>
        public static void WriteArchiveEmailManager(string Msg)
        {
            try
            {
                if (File.Exists(ArchivePathEmailManager))
                {
                    FileInfo f = new FileInfo(ArchivePathEmailManager);
                    if (f.Length > 1048576)
                    {
                        string NewArchivePath = ArchivePathEmailManager.Replace("EmailManagerArchive", string.Format("EmailManagerArchive_{0}_{1}_{2}_{3}_{4}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute));
                        File.Copy(ArchivePathEmailManager, NewArchivePath);
                        TextWriter archivewriter = new StreamWriter(ArchivePathEmailManager, false);
                        archivewriter.Write(string.Empty);
                        archivewriter.Close();
                    }
                }
                TextWriter writer = new StreamWriter(ArchivePathEmailManager, true);
                writer.WriteLine(string.Format("{0} - {1}  \r\n {2} \r\n", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), Msg));
                writer.Close();
            }
            catch (Exception ex)
            {
                WriteError(string.Format("db.WriteArchiveEmailManager():  {0}", ex.Message));
                throw new Exception("db.WriteArchiveEmailManager(): {0}" + ex.Message);
            }

        }


        /// <summary>
        /// Rolls and appends to the meter center archive the same way, also outside any lock; the
        /// MeterCenterArchive part of the path is what gets the stamp.
        /// </summary>
        public static void WriteArchiveMeterCenter(string Msg)
        {
            try
            {
                if (File.Exists(ArchivePathMeterCenter))
                {
                    FileInfo f = new FileInfo(ArchivePathMeterCenter);
                    if (f.Length > 1048576)
                    {
                        string NewArchivePath = ArchivePathMeterCenter.Replace("MeterCenterArchive", string.Format("MeterCenterArchive_{0}_{1}_{2}_{3}_{4}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute));
                        File.Copy(ArchivePathMeterCenter, NewArchivePath);
                        TextWriter archivewriter = new StreamWriter(ArchivePathMeterCenter, false);
                        archivewriter.Write(string.Empty);
                        archivewriter.Close();
                    }
                }
                TextWriter writer = new StreamWriter(ArchivePathMeterCenter, true);
                writer.WriteLine(string.Format("{0} - {1}  \r\n {2} \r\n", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), Msg));
                writer.Close();
            }
            catch (Exception ex)
            {
                WriteError(string.Format("db.WriteArchiveMeterCenter():  {0}", ex.Message));
                throw new Exception("db.WriteArchiveMeterCenter(): {0}" + ex.Message);
            }

        }
    }
}
