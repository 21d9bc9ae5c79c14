// Stand-in for the outside web services the server console calls, run with Mono:
// - the mail/SMS web API on http://127.0.0.1:8081 (sending email and SMS, the delivery-status
//   webhook and the SMS opt-in replies), keeping what it is sent as files in an outbox folder;
// - the meter-reading web service (IMeterReadingService) on http://127.0.0.1:8082/MeterReadingService,
//   working on a JSON data file.
// Usage: WebApiStandIn.exe RUNFOLDER   (outbox: RUNFOLDER/api-outbox, data: RUNFOLDER/data/metercenter.json)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MiracleServiceNotification.serviceReferenceMeterCenter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiStandIn
{
    static class Program
    {
        static string outbox;
        static int counter;
        static readonly object gate = new object();
        // delivery-status events per licence id, handed out once
        static readonly Dictionary<int, List<JObject>> statusEvents = new Dictionary<int, List<JObject>>();
        // last SMS opt-in answer per phone number
        static readonly Dictionary<string, string> optIn = new Dictionary<string, string>();

        static void Main(string[] args)
        {
            string run = Path.GetFullPath(args.Length > 0 ? args[0] : "run");
            outbox = Path.Combine(run, "api-outbox");
            Directory.CreateDirectory(outbox);
            MeterReadingService.DataFile = Path.Combine(run, "data", "metercenter.json");
            Directory.CreateDirectory(Path.GetDirectoryName(MeterReadingService.DataFile));

            var host = new ServiceHost(typeof(MeterReadingService), new Uri("http://127.0.0.1:8082/MeterReadingService"));
            host.AddServiceEndpoint(typeof(IMeterReadingService), new WSHttpBinding(SecurityMode.None), "");
            host.Open();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8081/");
            listener.Start();
            Console.WriteLine("Web API stand-in on http://127.0.0.1:8081/, meter-reading service on http://127.0.0.1:8082/MeterReadingService");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            int status = 200;
            string answer = "";
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                var query = context.Request.QueryString;
                string method = context.Request.HttpMethod;
                lock (gate)
                {
                    if (method == "POST" && path == "/emails/send")
                    {
                        JObject email = JObject.Parse(body);
                        if (email["From"]?.Type != JTokenType.Object || email["Subject"] == null) throw new FormatException("not an email");
                        Keep("email", email);
                    }
                    else if (method == "POST" && path == "/sms/send")
                    {
                        JObject sms = JObject.Parse(body);
                        if (string.IsNullOrEmpty((string)sms["To"])) throw new FormatException("no recipient");
                        Keep("sms", sms);
                    }
                    else if (method == "POST" && path == "/sms/send/group")
                    {
                        JArray group = JArray.Parse(body);
                        if (group.Any(s => string.IsNullOrEmpty((string)s["To"]))) throw new FormatException("no recipient");
                        Keep("sms-group", new JObject { ["identity"] = query["identity"], ["messages"] = group });
                    }
                    else if (method == "POST" && path == "/emails/events")
                    {
                        foreach (JObject e in JArray.Parse(body).Cast<JObject>())
                        {
                            int licence = (int)e["LicenseId"];
                            if (!statusEvents.ContainsKey(licence)) statusEvents[licence] = new List<JObject>();
                            statusEvents[licence].Add(e);
                        }
                    }
                    else if (method == "GET" && path == "/emails/status")
                    {
                        int licence = int.Parse(query["licenseId"]);
                        List<JObject> events;
                        statusEvents.TryGetValue(licence, out events);
                        statusEvents.Remove(licence);
                        answer = new JArray((events ?? new List<JObject>()).ToArray()).ToString();
                    }
                    else if (method == "POST" && path == "/sms/optin")
                    {
                        var form = System.Web.HttpUtility.ParseQueryString(body);
                        string phone = query["phoneNumber"] ?? form["phoneNumber"];
                        string reply = (query["answer"] ?? form["answer"] ?? "").Trim().ToLowerInvariant();
                        if (string.IsNullOrEmpty(phone) || (reply != "yes" && reply != "stop")) throw new FormatException("phoneNumber and answer yes or stop");
                        optIn[phone] = reply;
                    }
                    else if (method == "GET" && path == "/sms/optin/status")
                    {
                        // a number is at most 15 digits, country code included
                        if (!Regex.IsMatch(query["phoneNumber"] ?? "", @"^\d{1,15}$")) throw new FormatException("phoneNumber: up to 15 digits");
                        optIn.TryGetValue(query["phoneNumber"], out answer);
                    }
                    else status = 404;
                }
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidCastException || ex is ArgumentException)
            {
                status = 400;
                answer = ex.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static void Keep(string kind, JToken content)
        {
            string name = string.Format("{0:yyyyMMdd-HHmmss}-{1:D4}-{2}.json", DateTime.Now, ++counter, kind);
            File.WriteAllText(Path.Combine(outbox, name), content.ToString());
        }
    }
}
