/*
 * Lets tests read what the stub services received and feed them data. It locates stubs/run once,
 * and between tests it empties the outboxes and resets the meter data file. It polls for output
 * files because the code under test does not await its sends. Mails runs python3 to turn .eml
 * files into JSON, and Api parses the web API's JSON files. Post and Meter drive the HTTP endpoint
 * and the meter data file directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ServerConsole.Tests
{
    /// <summary>
    /// What the stand-ins that stubs/services.sh starts have received: the mail outbox, the web
    /// API outbox and the meter-reading service's data file, all under stubs/run.
    /// </summary>
    static class StandIns
    {
        /// <summary>
        /// Resolved once, when the class is first used. Every path below depends on it, so a
        /// missing stubs folder fails the first test that touches StandIns.
        /// </summary>
        public static readonly string Run = FindRun();

        /// <summary>
        /// Walks up from the test binaries' folder until it finds a directory holding
        /// stubs/services.sh.
        /// </summary>
        static string FindRun()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "services.sh"))) return Path.Combine(dir.FullName, "stubs", "run");
            throw new DirectoryNotFoundException("stubs/run");
        }

        public static string MailOutbox => Path.Combine(Run, "mail-outbox");
        public static string ApiOutbox => Path.Combine(Run, "api-outbox");
        public static string MeterData => Path.Combine(Run, "data", "metercenter.json");

        public static void Clear()
        {
            // Only files are deleted; both folders must already exist, since Directory.GetFiles
            // throws otherwise.
            foreach (string folder in new[] { MailOutbox, ApiOutbox })
                foreach (string f in Directory.GetFiles(folder)) File.Delete(f);
            File.WriteAllText(MeterData, "{}");
        }

        /// <summary>Waits until the outbox holds count files (the sends are not awaited by the code).</summary>
        static string[] Files(string folder, string pattern, int count)
        {
            var watch = Stopwatch.StartNew();
            string[] files;
            // Polls every 100 ms, for up to 10 seconds, until count matching files exist.
            while ((files = Directory.GetFiles(folder, pattern).OrderBy(f => f).ToArray()).Length < count && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(100);
            // The extra 300 ms and the second listing let a late surplus file show up, so Single
            // and exact counts catch extra sends. With count 0, this is the whole wait.
            Thread.Sleep(300);
            return Directory.GetFiles(folder, pattern).OrderBy(f => f).ToArray();
        }

        /// <summary>The received mails, decoded by Python's email package: to, subject, body, attachments.</summary>
        public static List<JObject> Mails(int expected = 1)
        {
            string[] files = Files(MailOutbox, "*.eml", expected);
            if (files.Length == 0) return new List<JObject>();
            // The script prefers the plain-text body, falls back to HTML, and lists attachment
            // file names.
            const string script = "import email,json,sys\nfrom email import policy\nout=[]\nfor p in sys.argv[1:]:\n" +
                " m=email.message_from_binary_file(open(p,'rb'),policy=policy.default)\n b=m.get_body(preferencelist=('plain','html'))\n" +
                " out.append({'to':str(m['To']),'subject':str(m['Subject']),'body':b.get_content() if b else '','attachments':[a.get_filename() for a in m.iter_attachments()]})\n" +
                "print(json.dumps(out))\n";
            string scriptFile = Path.Combine(Run, "decode_mail.py");
            File.WriteAllText(scriptFile, script);
            // Each path is quoted so spaces survive. The JSON array follows the sorted file order.
            var p = Process.Start(new ProcessStartInfo("/usr/bin/python3", "\"" + scriptFile + "\" " + string.Join(" ", files.Select(f => "\"" + f + "\"")))
            { RedirectStandardOutput = true, UseShellExecute = false });
            string json = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return JArray.Parse(json).Cast<JObject>().ToList();
        }

        public static List<JToken> Api(string kind, int expected = 1) =>
            Files(ApiOutbox, "*-" + kind + ".json", expected).Select(f => JToken.Parse(File.ReadAllText(f))).ToList();

        public static string Post(string path, string body, string contentType = "application/json")
        {
            using (var client = new HttpClient())
            {
                // Blocks on the response and returns its numeric status code as text, such as
                // "200".
                var response = client.PostAsync("http://127.0.0.1:8081" + path, new StringContent(body, Encoding.UTF8, contentType)).Result;
                return ((int)response.StatusCode).ToString();
            }
        }

        public static JObject Meter() => JObject.Parse(File.ReadAllText(MeterData));

        public static void Meter(JObject data) => File.WriteAllText(MeterData, data.ToString());
    }
}
