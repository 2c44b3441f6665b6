// Tests of the CfcNexTest step contract and data layer: step discovery, data validation, and the
// data manager against the CIM stand-in (stubs/CIM), configured the way the program configures it.
using System;
using System.Data;
using System.IO;
using System.Linq;
using CfcNexTest.DataAccess;
using CfcNexTest.Hardware;
using CfcNexTest.Tests;
using CimStandIn;
using Xunit;

namespace Tests
{
    public class DataLayerTests
    {
        private const string S = "\u0002";

        static DataLayerTests()
        {
            NexTest.Host.Link();
        }

        [Fact]
        public void DiscoveryTableDescribesAStep()
        {
            var set = new DataSet();
            set.Tables.Add(Table("TestInfoTable", "TestCode", "TestName", "TestApi", "ShortTestApi", "HighSpec", "LowSpec", "TestDescription"));
            set.Tables.Add(Table("TestPreConditionInfoTable", "TestApi", "Name", "Value"));
            set.Tables.Add(Table("TestParametersInfoTable", "TestApi", "Name", "DefaultValue", "Value", "Description", "Type"));

            BaseTest.GetAvailableTestAndDetails(set);

            const string api = "TestApi = 'CfcNexTest.Tests.Delay'";
            var row = set.Tables["TestInfoTable"].Select(api).Single();
            Assert.Equal("IDELAY", row["TestCode"]);
            Assert.Equal("Delay", row["ShortTestApi"]);
            var preconditions = set.Tables["TestPreConditionInfoTable"].Select(api).ToDictionary(r => (string)r["Name"], r => (string)r["Value"]);
            Assert.Equal("0", preconditions["TestPassed"]);
            Assert.Equal("3", preconditions["TestSkipped"]);
            var parameter = set.Tables["TestParametersInfoTable"].Select(api).Single();
            Assert.Equal("DelayTimeInMilliseconds", parameter["Name"]);
            Assert.Equal("1000", parameter["DefaultValue"]);
            Assert.Equal("System.Int32", parameter["Type"]);
        }

        [Fact]
        public void MissingRequiredOrderInfoTagFailsValidationWithItsCode()
        {
            const string step = "CfcNexTest.Tests.DetermineIfOrderIsForDeveloperEdition";
            var order = new NexTestCfcDataToolkit();
            order.OrderInfo.KeyValueList.Add("ORDER_NUMBER", "ORD0001");
            string error;

            Assert.Equal(CfcNexTestErrorCodes.OrderInfoDeveloperEditionFieldMissing, BaseTest.ValidateDataSetup(step, order, null, BaseTest.ValidateDataTypes.OrderData, out error));
            Assert.Contains("DEVELOPER_EDITION", error);

            order.OrderInfo.KeyValueList.Add("DEVELOPER_EDITION", "");
            Assert.Equal(CfcNexTestErrorCodes.OrderInfoDeveloperEditionFieldMissing, BaseTest.ValidateDataSetup(step, order, null, BaseTest.ValidateDataTypes.OrderData, out error));

            order.OrderInfo.KeyValueList["DEVELOPER_EDITION"] = "YES";
            Assert.Equal(CfcNexTestErrorCodes.NoError, BaseTest.ValidateDataSetup(step, order, null, BaseTest.ValidateDataTypes.OrderData, out error));
        }

        [Fact]
        public void DataSetWithoutTheCheckedColumnFailsValidationWithItsCode()
        {
            var order = NexTestCfcDataToolkit.FromItemListString("SEPARATOR" + S + "\r\nDownload_Set" + S + "1" + S + "2" + S + "\r\nTYPE" + S + "VERSION" + S + "\r\nFLASH" + S + "1" + S + "\r\n");
            string error;
            Assert.Equal(CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, BaseTest.ValidateDataSetup("CfcNexTest.Tests.FTMUimSimCardDetection", order, null, BaseTest.ValidateDataTypes.OrderData, out error));
            var unit = NexTestCfcDataToolkit.FromItemListString("SEPARATOR" + S + "\r\nUnit_Data_Set" + S + "1" + S + "1" + S + "\r\nTRACK_ID" + S + "\r\nTRK1" + S + "\r\n");
            Assert.Equal(CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, BaseTest.ValidateDataSetup("CfcNexTest.Tests.QMSLVerifyWLANMAC", null, unit, BaseTest.ValidateDataTypes.UnitData, out error));
        }

        [Fact]
        public void OrderAndUnitAreCollectedFromTheCimServer()
        {
            using (var cim = new Cim())
            {
                var runner = cim.NewRunner();
                Assert.Equal("XT0001 boot.img", runner.CollectOrder("ORD0001"));
                Assert.Equal("990000862471854 * XT0001", runner.CollectUnit("TRK0000001"));
                Assert.Null(runner.CollectOrder("ORD9999"));

                // A unit collected with no order collected first keeps the order sections it comes with.
                File.WriteAllText(Path.Combine(cim.Dir, "units", "TRK0000002.dc"), string.Join("\r\n", "SEPARATOR" + S, "MODEL" + S + "XT0002" + S, "Unit_Data_Set" + S + "1" + S + "2" + S,
                    "TRACK_ID" + S + "IMEI" + S, "TRK0000002" + S + "990000862471862" + S) + "\r\n");
                Assert.Equal("990000862471862 * XT0002", cim.NewRunner().CollectUnit("TRK0000002"));
            }
        }

        [Fact]
        public void ResultsAreDistributedAndAFailedUploadIsResentFromItsDcrFile()
        {
            using (var cim = new Cim())
            {
                var runner = cim.NewRunner();
                runner.CollectOrder("ORD0001");
                runner.CollectUnit("TRK0000001");
                const string usb2 = "PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(13)";
                runner.RecordPort(3, usb2);
                string error;
                Assert.True(runner.Distribute("PASS_FAIL", "P", out error), error);
                Assert.Contains(S + "P" + S, cim.UnitFile());
                Assert.Single(Directory.GetFiles(Path.Combine(cim.Dir, "results")));
                // The port path prefix recorded on the unit goes to the server with the results.
                Assert.Contains(S + usb2 + S, File.ReadAllText(Path.Combine(cim.Dir, "results", "TRK0000001_1.dc")));

                cim.Server.Stop();
                Assert.False(runner.Distribute("PASS_FAIL", "F", out error));
                Assert.Single(Directory.GetFiles(cim.UploadDir, "TRK0000001_*.dcr"));
                Assert.Contains(S + "P" + S, cim.UnitFile());

                cim.Restart();
                cim.NewRunner();
                Assert.Empty(Directory.GetFiles(cim.UploadDir));
                Assert.Contains(S + "F" + S, cim.UnitFile());
                Assert.Contains(S + usb2 + S, File.ReadAllText(Path.Combine(cim.Dir, "results", "TRK0000001_2.dc")));
            }
        }

        private static DataTable Table(string name, params string[] columns)
        {
            var table = new DataTable(name);
            foreach (var column in columns)
            {
                table.Columns.Add(column);
            }
            return table;
        }

        /// <summary>
        /// The CIM stand-in on a free port with its own data, and the data layer in an application
        /// domain whose config file points the program's sections at it.
        /// </summary>
        private sealed class Cim : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "cim-" + Guid.NewGuid().ToString("N"));
            public CimServer Server;
            private AppDomain domain;
            private int port;

            public Cim()
            {
                Directory.CreateDirectory(Path.Combine(Dir, "orders"));
                Directory.CreateDirectory(Path.Combine(Dir, "units"));
                Directory.CreateDirectory(UploadDir);
                File.WriteAllText(Path.Combine(Dir, "orders", "ORD0001.dc"), Lines("SEPARATOR" + S, "ORDER_NUMBER" + S + "ORD0001" + S, "MODEL" + S + "XT0001" + S,
                    "Download_Set" + S + "1" + S + "2" + S, "CATEGORY" + S + "FILE_NAME" + S, "BOOT_FLASH_FILE" + S + "boot.img" + S));
                File.WriteAllText(Path.Combine(Dir, "units", "TRK0000001.dc"), Lines("SEPARATOR" + S, "Unit_Data_Set" + S + "1" + S + "4" + S,
                    "TRACK_ID" + S + "IMEI" + S + "MSN" + S + "PASS_FAIL" + S, "TRK0000001" + S + "990000862471854" + S + "MSN0000001" + S + S));
                Server = new CimServer(Dir, 0);
                Server.Start();
                port = Server.Port;
            }

            public string UploadDir { get { return Path.Combine(Dir, "upload"); } }

            public string UnitFile()
            {
                return File.ReadAllText(Path.Combine(Dir, "units", "TRK0000001.dc"));
            }

            public void Restart()
            {
                Server = new CimServer(Dir, port);
                Server.Start();
            }

            /// <summary>
            /// A new data manager (which re-sends pending .dcr files) in a fresh domain.
            /// </summary>
            public DataLayerRunner NewRunner()
            {
                if (domain != null)
                {
                    AppDomain.Unload(domain);
                }
                string config = Path.Combine(Dir, "test.config");
                string link = string.Format("<socketdataconnector servername=\"127.0.0.1\" port=\"{0}\" timeout=\"5000\" connectiontype=\"CIM\" />", port);
                File.WriteAllText(config, "<configuration><configSections>"
                    + "<section name=\"cfcdatamanagersection\" type=\"Cfc.NexTest.CfcDataManagerSection, CfcNexTest\" />"
                    + "<sectionGroup name=\"cfcdataconnector\">"
                    + "<section name=\"collectdataconnectorsection\" type=\"CfcNexTest.DataAccess.DataConnectorSection, CfcNexTest\" />"
                    + "<section name=\"distributedataconnectorsection\" type=\"CfcNexTest.DataAccess.DataConnectorSection, CfcNexTest\" />"
                    + "</sectionGroup></configSections>"
                    + "<cfcdatamanagersection><cfcdatamanager resultsuploaddir=\"" + UploadDir + "\" /></cfcdatamanagersection>"
                    + "<cfcdataconnector><collectdataconnectorsection>" + link + "</collectdataconnectorsection>"
                    + "<distributedataconnectorsection>" + link + "</distributedataconnectorsection></cfcdataconnector></configuration>");
                var setup = new AppDomainSetup
                {
                    ApplicationBase = Path.GetDirectoryName(new Uri(typeof(DataLayerRunner).Assembly.CodeBase).LocalPath),
                    ConfigurationFile = config
                };
                domain = AppDomain.CreateDomain("cim-" + port, null, setup);
                return (DataLayerRunner)domain.CreateInstanceAndUnwrap(typeof(DataLayerRunner).Assembly.FullName, typeof(DataLayerRunner).FullName);
            }

            public void Dispose()
            {
                if (domain != null)
                {
                    AppDomain.Unload(domain);
                }
                Server.Stop();
                Directory.Delete(Dir, true);
            }

            private static string Lines(params string[] lines)
            {
                return string.Join("\r\n", lines) + "\r\n";
            }
        }
    }

    /// <summary>
    /// Drives the data manager inside the test's application domain.
    /// </summary>
    public class DataLayerRunner : MarshalByRefObject
    {
        private readonly CfcDataManager manager;
        private NexTestCfcDataToolkit unit;

        public DataLayerRunner()
        {
            NexTest.Host.Link();
            manager = new CfcDataManager();
        }

        public string CollectOrder(string order)
        {
            var input = new CfcKeyValueList();
            input.KeyValueList.Add("ORDER_NUMBER", order);
            string error;
            var data = manager.CollectOrderData(input, out error);
            return data == null ? null : data.OrderInfo.KeyValueList["MODEL"] + " " + data.DownloadSet.GetRows()[0]["FILE_NAME"];
        }

        public string CollectUnit(string trackId)
        {
            var input = new CfcKeyValueList();
            input.KeyValueList.Add("TRACK_ID", trackId);
            string error;
            unit = manager.CollectUnitData(input, out error);
            return unit == null ? null : unit.UnitDataSet.GetRows()[0]["IMEI"] + " " + unit.UnitDataSet.GetRows()[0]["ACTIVE"] + " " + unit.OrderInfo.KeyValueList["MODEL"];
        }

        public void RecordPort(int port, string usb2)
        {
            CfcTestUtilities.AddPortPathPrefixComponent(unit, port, new PortPathPrefix { USB1 = string.Empty, USB2 = usb2 });
        }

        public bool Distribute(string column, string value, out string error)
        {
            unit.UnitDataSet.GetRows()[0][column] = value;
            return manager.DistributeParametricData(unit, false, out error);
        }
    }
}
