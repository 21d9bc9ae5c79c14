using System;
using MiracleServiceNotification;
using Xunit;

namespace ServerConsole.Tests
{
    public class ScanTests
    {
        public ScanTests() { TestDb.Reset(); }

        [Fact]
        public void ContractExpiry_QueuesContractsEndingWithinLeadDays()
        {
            int ev = TestDb.Definition(10, numberField: 30);
            TestDb.Exec("INSERT INTO tblServiceEquipmentContract (lngSECID, dtmEndDate, ysnActive) VALUES (1, ?, 1), (2, ?, 1), (3, ?, 0), (4, ?, 1)",
                DateTime.Now.AddDays(10), DateTime.Now.AddDays(40), DateTime.Now.AddDays(10), DateTime.Now.AddDays(5));
            TestDb.Exec("INSERT INTO tblServiceEquipmentContractExpiring (lngSECID) VALUES (4)");

            db.ContractExpiry();

            Assert.Equal(new[] { ev + "/3/1" }, TestDb.Queued());
        }
    }
}
