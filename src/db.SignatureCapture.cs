/*
 * Draws a task's work order into a one-page PDF with PdfSharp and can register that PDF as a task
 * document in tblDocuments over OLE DB. Field values come from getKeyWordsServiceTask, keyed by
 * pipe-delimited tags. The file goes to ShareLocation, or to the working folder when ShareLocation
 * is empty. Any failure is written to the error log and rethrown with the method name in front of
 * its message.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace MiracleServiceNotification
{
    public static partial class db
    {
        /// <summary>
        /// Renders the task's work order as a one-page PDF in the share folder and returns its full
        /// path. With bSaveDocument the file is also recorded as a task document (area 4, privacy
        /// level 1) in the name#folder form that getTaskAttachment reads back.
        /// </summary>
        public static string SignatureCapture(string sTransactionID, bool bSaveDocument)
        {
            try
            {
                Dictionary<string, string> fields = getKeyWordsServiceTask(sTransactionID);
                // When the fields lack |TASKNUM|, the transaction id is used for both the title
                // and the file name, for example WorkOrder_{transaction id}.pdf.
                string sTaskNumber = fields.ContainsKey("|TASKNUM|") ? fields["|TASKNUM|"] : sTransactionID;

                // GetFullPath makes a relative share location absolute, so the folder saved in
                // tblDocuments does not depend on a later working directory. CreateDirectory does
                // nothing when the folder already exists.
                string sFolder = Path.GetFullPath(string.IsNullOrEmpty(ShareLocation) ? "." : ShareLocation);
                Directory.CreateDirectory(sFolder);
                // The name depends only on the task number, so repeated calls for one task write
                // to the same file.
                string sFileName = string.Format("WorkOrder_{0}.pdf", sTaskNumber);
                string sFilePath = Path.Combine(sFolder, sFileName);

                // The global resolver is assigned only when none is set, so a resolver set
                // elsewhere is kept. The XFont objects below are created after this point.
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();

                using (PdfDocument document = new PdfDocument())
                {
                    PdfPage page = document.AddPage();
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    {
                        XFont title = new XFont("Arial", 16, XFontStyleEx.Bold);
                        XFont label = new XFont("Arial", 10, XFontStyleEx.Bold);
                        XFont text = new XFont("Arial", 10, XFontStyleEx.Regular);
                        XTextFormatter formatter = new XTextFormatter(gfx);

                        gfx.DrawString(string.Format("Work Order {0}", sTaskNumber), title, XBrushes.Black, 40, 50);
                        string[,] rows = {
                            { "Task number", "|TASKNUM|" }, { "Customer", "|CUSTOMERNAME|" }, { "Ship to", "|SHIPTOADDRESS|" },
                            { "Scheduled", "|SCHEDULEDATE|" }, { "Description", "|TASKDESCRIPTION|" },
                            { "Work performed", "|WORKPERF|" }, { "Technicians", "|TECHNAME|" } };
                        // y is the top of the current row, in points down from the page's top
                        // edge.
                        double y = 80;
                        for (int i = 0; i < rows.GetLength(0); i++)
                        {
                            string value;
                            fields.TryGetValue(rows[i, 1], out value);
                            value = (value ?? "").Trim();
                            // Row height is estimated in 14-point lines: one per line break plus
                            // one per 80 characters. For example, a 170-character value with one
                            // newline gives 2 + 2 = 4 lines, a 56-point box, and y moves down by
                            // 64. An empty value still gets one line.
                            int lines = Math.Max(1, value.Split('\n').Length + value.Length / 80);
                            gfx.DrawString(rows[i, 0], label, XBrushes.Black, 40, y + 10);
                            // The value box starts at x 150 and is the page width minus 190 wide,
                            // so it ends 40 points from the right edge, matching the 40-point left
                            // margin of the labels.
                            formatter.DrawString(value, text, XBrushes.Black, new XRect(150, y, page.Width.Point - 190, 14 * lines), XStringFormats.TopLeft);
                            y += 14 * lines + 8;
                        }
                    }
                    document.Save(sFilePath);
                }

                if (bSaveDocument)
                {
                    // The stored form is name#folder with a trailing separator, for example
                    // WorkOrder_T-1.pdf#/srv/share/. The count query compares this exact string,
                    // so changing the format would let a document be recorded twice.
                    string sPath = string.Format("{0}#{1}{2}", sFileName, sFolder, Path.DirectorySeparatorChar);
                    using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                    {
                        conn.Open();
                        OleDbCommand cmd = new OleDbCommand("SELECT COUNT(*) FROM tblDocuments WHERE iAreaID = 4 AND sTransactionID = ? AND sPath = ?", conn);
                        cmd.Parameters.AddWithValue("?", sTransactionID);
                        cmd.Parameters.AddWithValue("?", sPath);
                        // A row is inserted only when no area-4 row for this transaction has the
                        // same path. Repeated calls therefore record the document once, while the
                        // PDF itself is rewritten each time.
                        if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                        {
                            cmd = new OleDbCommand("INSERT INTO tblDocuments (sPath, iAreaID, sTransactionID, intPrivacyLevel) VALUES (?, 4, ?, 1)", conn);
                            cmd.Parameters.AddWithValue("?", sPath);
                            cmd.Parameters.AddWithValue("?", sTransactionID);
                            cmd.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                }

                return sFilePath;
            }
            catch (Exception ex)
            {
                WriteError(string.Format("db.SignatureCapture(): {0}", ex.Message));
                // The new exception carries only the message, so callers do not see the original
                // exception type or stack trace.
                throw new Exception(string.Format("db.SignatureCapture(): {0}", ex.Message));
            }
        }
    }
}
