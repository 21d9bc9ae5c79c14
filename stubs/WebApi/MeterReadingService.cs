// Stand-in for the meter-reading web service: the operations the server console calls work on a
// JSON data file (pending meter readings, equipment and task emails per user id) that a run or a
// test writes; the others are not supported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using MiracleServiceNotification.serviceReferenceMeterCenter;
using Newtonsoft.Json;

namespace WebApiStandIn
{
    public class Reading
    {
        public MeterReadingData Data { get; set; }
        public bool Acknowledged { get; set; }
    }

    public class TaskEmail
    {
        public TaskEmailData Data { get; set; }
        public bool Acknowledged { get; set; }
    }

    public class UserStore
    {
        public List<Reading> Readings { get; set; } = new List<Reading>();
        public List<EquipmentData> Equipment { get; set; } = new List<EquipmentData>();
        public List<TaskEmail> TaskEmails { get; set; } = new List<TaskEmail>();
        public int Usage { get; set; }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class MeterReadingService : IMeterReadingService
    {
        public static string DataFile;

        static Dictionary<string, UserStore> Load() =>
            File.Exists(DataFile) ? JsonConvert.DeserializeObject<Dictionary<string, UserStore>>(File.ReadAllText(DataFile)) ?? new Dictionary<string, UserStore>()
                                  : new Dictionary<string, UserStore>();

        static void Save(Dictionary<string, UserStore> data) => File.WriteAllText(DataFile, JsonConvert.SerializeObject(data, Formatting.Indented));

        static UserStore User(Dictionary<string, UserStore> data, string userID)
        {
            if (!data.ContainsKey(userID)) data[userID] = new UserStore();
            return data[userID];
        }

        static bool Same(MeterReadingData a, MeterReadingData b) =>
            a.StrSerialNumber == b.StrSerialNumber && a.StrMeterName == b.StrMeterName && a.LngMeterReading == b.LngMeterReading
            && a.DtmReadingDate.Ticks == b.DtmReadingDate.Ticks;

        public MeterReadingData[] GetPendingReadingsForUser(string userID) =>
            User(Load(), userID).Readings.Where(r => !r.Acknowledged).Select(r => r.Data).ToArray();

        public TaskEmailData[] GetPendingTaskEmailForUser(string userID) =>
            User(Load(), userID).TaskEmails.Where(t => !t.Acknowledged).Select(t => t.Data).ToArray();

        public int AcknowledgeMeterReadings(MeterReadingData[] listLngSEMID)
        {
            var data = Load();
            foreach (MeterReadingData ack in listLngSEMID ?? new MeterReadingData[0])
                foreach (Reading r in data.Values.SelectMany(u => u.Readings).Where(r => !r.Acknowledged && Same(r.Data, ack)))
                {
                    r.Acknowledged = true;
                    r.Data.LngStatus = ack.LngStatus;
                }
            Save(data);
            return 1;
        }

        public int AcknowledgeTaskEmails(TaskEmailData[] listTaskEmails)
        {
            var data = Load();
            foreach (TaskEmailData ack in listTaskEmails ?? new TaskEmailData[0])
                foreach (TaskEmail t in data.Values.SelectMany(u => u.TaskEmails).Where(t => t.Data.LngTaskEmailID == ack.LngTaskEmailID))
                {
                    t.Acknowledged = true;
                    t.Data.LngStatus = ack.LngStatus;
                }
            Save(data);
            return 1;
        }

        public int UpdateUserUsage(string userID)
        {
            var data = Load();
            UserStore user = User(data, userID);
            user.Usage = user.Readings.Count(r => r.Acknowledged);
            Save(data);
            return 1;
        }

        public EquipmentData[] GetEquipmentsForUser(string userID) => User(Load(), userID).Equipment.ToArray();

        public string InsertNewEquipments(EquipmentData[] listofEquipments, string userID)
        {
            var data = Load();
            UserStore user = User(data, userID);
            int added = 0;
            foreach (EquipmentData e in listofEquipments ?? new EquipmentData[0])
            {
                if (user.Equipment.Any(h => h.StrSerialNumber.Trim() == e.StrSerialNumber.Trim())) continue;
                user.Equipment.Add(e);
                added++;
            }
            Save(data);
            return string.Format("{0} equipment added for user {1}", added, userID);
        }

        public string EcoTest(string paramName) => throw new NotSupportedException();
        public bool IsValidUser(string userID) => throw new NotSupportedException();
        public MeterReadingData[] GetChekedReadingsForUser(string userID) => throw new NotSupportedException();
        public int GetLatestReadingForEquipment(string strSerialNumber) => throw new NotSupportedException();
        public string InsertNewUser(UserData user, string key) => throw new NotSupportedException();
        public string UpdateUserActive(string userid, bool active, string key) => throw new NotSupportedException();
        public string UpdateUser(UserData user, string key) => throw new NotSupportedException();
        public string InsertPackage(string packagename, int totalunits, double cost, string key) => throw new NotSupportedException();
        public string UpdatePackage(string packagename, int totalunits, double cost, string key) => throw new NotSupportedException();
    }
}
