// Stand-in for the test executive that hosts CfcNexTest's test steps and equipment proxies. It does
// the host's part only: it lists the steps (BaseTest.GetAvailableTestAndDetails), and runs a CFC
// recipe file (CfcNexTest.Data format) on a port: it activates the equipment the recipe names
// (PreActivationInit/PostActivationInit with a GENDEVPROXY), then creates each step by name, sets
// its [TestParameter] properties, hands it the order/unit data and the data manager, executes it,
// applies the preconditions and prints each step's result and parametric data. When the setting
// LED_CONTROLLER_PORT names the fixture's LED controller, the port's board is lit after the run.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using CfcNexTest.Data;
using CfcNexTest.DataAccess;
using CfcNexTest.Hardware;
using CfcNexTest.Tests;
using CfcNexTest.TesterHost;
using NexTestEquipmentProxy;
using testcommandsharp;

namespace NexTest
{
    public static class Host
    {
        const string RecipeNamespace = "http://www.pritatro.com/globaltest/nextest2010/cfcrecipe";

        /// <summary>
        /// The tokens the equipment proxies read from their GENDEVPROXY; each takes the value of the
        /// environment variable of the same name, except the port and the equipment name.
        /// </summary>
        static readonly string[] ProxyTokens = { "GLOBAL_TIMEOUT", "IGNORE_RESP_PASS_FAIL_BIT", "RADIO_SEQUENCER_NAME", "EXTERNAL_UI_NAME", "CAL_FILE_SUFFIX", "VIRTUAL_MODE" };

        public static int Main(string[] args)
        {
            MotoService.Loader loader = Link();
            if (args.Length == 1 && args[0] == "list")
            {
                List(Console.Out);
                return 0;
            }
            if (args.Length >= 2 && args[0] == "run")
            {
                // The operator logs in as at the program's start: the back end's tokens and downloads need it.
                MotoService.Program.LogIn(loader, loader.LoadInterface<IMoto.ILog>());
                int port = args.Length > 2 ? int.Parse(args[2]) : 1;
                bool passed = Run(args[1], port, Console.Out);
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LED_CONTROLLER_PORT")))
                {
                    Light(port, passed, Console.Out);
                }
                return passed ? 0 : 1;
            }
            Console.Error.WriteLine("usage: NexTest.exe list | run <recipe file> [port]");
            return 2;
        }

        /// <summary>
        /// Links the parts the steps reach (003's EllaNo.Moto with the web, Rsd and test app client
        /// it serves, 001, 004, 005, motoutil) to the program's loader by the program's own linking,
        /// once a process as the program's start does; the parts are those of the program's folder.
        /// </summary>
        public static MotoService.Loader Link()
        {
            if (linked == null)
            {
                linked = new MotoService.Loader(Path.GetDirectoryName(typeof(MotoService.Loader).Assembly.Location));
                MotoService.Program.LinkParts(linked, linked.LoadInterface<IMoto.ILog>());
            }
            return linked;
        }

        static MotoService.Loader linked;

        /// <summary>
        /// Lights the port's board on the LED controller: green when the run passed, red when it failed;
        /// prints the colour and the controller's result code (0: set).
        /// </summary>
        static void Light(int port, bool passed, TextWriter output)
        {
            CfcLedController.LedColor color = passed ? CfcLedController.LedColor.GREEN : CfcLedController.LedColor.RED;
            CfcLedController controller = CfcLedController.CreateLedController();
            string err = "not online";
            int status = controller == null ? -1 : controller.SetColor(port, color, CfcLedController.LedState.ON, out err);
            output.WriteLine("led {0} {1} {2}", color, status, err);
        }

        /// <summary>
        /// Prints the three tables the executive fills from the compiled steps, one row a line.
        /// </summary>
        public static void List(TextWriter output)
        {
            DataSet details = new DataSet();
            details.Tables.Add(Table("TestInfoTable", "TestCode", "TestName", "TestApi", "ShortTestApi", "HighSpec", "LowSpec", "TestDescription"));
            details.Tables.Add(Table("TestPreConditionInfoTable", "TestApi", "Name", "Value"));
            details.Tables.Add(Table("TestParametersInfoTable", "TestApi", "Name", "DefaultValue", "Value", "Description", "Type"));
            BaseTest.GetAvailableTestAndDetails(details);
            foreach (DataTable table in details.Tables)
            {
                output.WriteLine("# " + table.TableName + ": " + string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    output.WriteLine(string.Join("\t", row.ItemArray));
                }
            }
        }

        static DataTable Table(string name, params string[] columns)
        {
            DataTable table = new DataTable(name);
            foreach (string column in columns)
            {
                table.Columns.Add(column, typeof(string));
            }
            return table;
        }

        /// <summary>
        /// Runs the recipe's sections in order on the port; true when no step failed. A step that
        /// cannot be created is reported and the run goes on, one that throws fails; a failing step with StopOnFail ends it.
        /// The order data is the one handed in, else the one collected.
        /// </summary>
        public static bool Run(string recipeFile, int port, TextWriter output, NexTestCfcDataToolkit order = null)
        {
            XmlDocument document = new XmlDocument();
            document.Load(recipeFile);
            XmlNode sectionsNode = document.GetElementsByTagName("RecipeSections", RecipeNamespace)[0];
            RecipeRecipeSections sections = (RecipeRecipeSections)new XmlSerializer(typeof(RecipeRecipeSections), new XmlRootAttribute("RecipeSections") { Namespace = RecipeNamespace }).Deserialize(new XmlNodeReader(sectionsNode));

            testcommandclass.InitializePNPManager(port, null);
            testcommandclass testCommand = new testcommandclass();
            XmlSerializer equipmentReader = new XmlSerializer(typeof(EquipmentType), new XmlRootAttribute("Equipment") { Namespace = RecipeNamespace });
            foreach (XmlNode node in document.GetElementsByTagName("Equipment", RecipeNamespace))
            {
                Activate((EquipmentType)equipmentReader.Deserialize(new XmlNodeReader(node)), port, testCommand, output);
            }

            // Without the data layer (its native connector missing) the steps run without a data manager.
            CfcDataManager dataManager = null;
            try
            {
                dataManager = new CfcDataManager();
            }
            catch (Exception ex)
            {
                output.WriteLine("data manager: not available: " + ex.Message);
            }
            NexTestCfcDataToolkit orderData = order ?? Collect(dataManager, "ORDER_NUMBER", output);
            NexTestCfcDataToolkit collectedUnit = Collect(dataManager, "TRACK_ID", output);
            NexTestCfcDataToolkit unitData = collectedUnit ?? orderData ?? new NexTestCfcDataToolkit();
            orderData = orderData ?? unitData;
            PhoneIdentifiers phoneIdentifiers = Scanned(collectedUnit);
            StationSetupSection stationSetup = ConfigurationManager.GetSection(dataManager == null ? "stationsetupsection" : dataManager.StationSectionName) as StationSetupSection;

            Dictionary<string, ParametricDataStruct> results = new Dictionary<string, ParametricDataStruct>();
            bool passed = true;
            int sequenceNumber = 1;
            foreach (KeyValuePair<string, TestType[]> section in new Dictionary<string, TestType[]> { { "SETUP", sections.Setup }, { "PREENTRY", sections.PreEntry }, { "POSTENTRY", sections.PostEntry }, { "MAIN", sections.MainEntry }, { "PREEXIT", sections.PreExit }, { "POSTEXIT", sections.PostExit } })
            {
                foreach (TestType step in section.Value ?? new TestType[0])
                {
                    string skipReason = step.Skip ? "skipped" : PreconditionFailure(step, results);
                    if (skipReason != null)
                    {
                        output.WriteLine("{0}\tSKIP\t{1}", step.TestName, skipReason);
                        continue;
                    }
                    BaseTest test = BaseTest.CreateInstance(step.ApiToExecute);
                    if (test == null)
                    {
                        output.WriteLine("{0}\tUNKNOWN\tno step {1} in this build", step.TestName, step.ApiToExecute);
                        passed = false;
                        continue;
                    }
                    SetParameters(test, step);
                    test.CurrentOrderData = orderData;
                    test.CurrentPhoneUnitData = unitData;
                    test.CurrentPhoneIdentifiers = phoneIdentifiers;
                    test.DataManager = dataManager;
                    test.StationSetup = stationSetup;
                    test.UpdateTestProgress = (p, message) => Console.Error.WriteLine("port {0}: {1}", p, message);

                    ParametricDataStruct data = new ParametricDataStruct { TestName = step.TestName, TestCode = step.TestCode, TestRevision = "1.0", ClassName = step.ApiToExecute, HighSpecification = step.HighSpec, LowSpecification = step.LowSpec, RecipeSection = section.Key, SequenceNumber = sequenceNumber++, MaxAttempts = step.MaxAttempts };
                    int status;
                    int attempts = 0;
                    do
                    {
                        data.UserDefined2 = null;
                        try
                        {
                            status = test.Execute(step.TestName, port, testCommand, ref data);
                        }
                        catch (Exception ex)
                        {
                            // A step that throws out of Execute fails with the exception's text; the run goes on.
                            status = (int)CfcNexTestErrorCodes.GeneralException;
                            data.ErrorMessage = ex.GetType().Name + ": " + ex.Message;
                        }
                        data.Attempts = ++attempts;
                        data.UserDefined2 = BaseTest.GetPreconditionName(step.ApiToExecute, (int)data.ResultReading);
                    } while (status != 0 && attempts < step.MaxAttempts);
                    results[step.TestName.ToLowerInvariant()] = data;

                    output.WriteLine("{0}\t{1}\treading={2} low={3} high={4} precondition={5} text={6} error={7}", step.TestName, status, data.ResultReading, data.LowSpecification, data.HighSpecification, data.UserDefined2, data.TestTextValue, data.ErrorMessage);
                    if (status != 0)
                    {
                        passed = false;
                        if (step.StopOnFail)
                        {
                            output.WriteLine("stopped after {0}", step.TestName);
                            return false;
                        }
                    }
                }
            }
            return passed;
        }

        /// <summary>
        /// Why a step with a precondition does not run (null when it runs): the named earlier test
        /// has no result, or none of its precondition names is the value asked for.
        /// </summary>
        static string PreconditionFailure(TestType step, Dictionary<string, ParametricDataStruct> results)
        {
            if (string.IsNullOrEmpty(step.PreConditionTestName))
            {
                return null;
            }
            ParametricDataStruct earlier;
            if (!results.TryGetValue(step.PreConditionTestName.ToLowerInvariant(), out earlier))
            {
                return "precondition test " + step.PreConditionTestName + " did not run";
            }
            if ((earlier.UserDefined2 ?? string.Empty).Split(',').Any(name => name.Trim() == step.PreConditionValue))
            {
                return null;
            }
            return string.Format("precondition {0}={1} not met ({2})", step.PreConditionTestName, step.PreConditionValue, earlier.UserDefined2);
        }

        /// <summary>
        /// Sets every [TestParameter] property from the recipe's value, or its DefaultValue where the
        /// recipe gives none.
        /// </summary>
        static void SetParameters(BaseTest test, TestType step)
        {
            foreach (PropertyInfo property in BaseTest.GetAvailableTestParameterProperties(step.ApiToExecute))
            {
                TestParam given = (step.Parameters ?? new TestParam[0]).FirstOrDefault(p => p.ParamName == property.Name);
                string value = given != null && !string.IsNullOrEmpty(given.Value) ? given.Value : (string)((TestParameterAttribute)property.GetCustomAttributes(typeof(TestParameterAttribute), false)[0]).DefaultValue;
                property.SetValue(test, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value) : Convert.ChangeType(value, property.PropertyType), null);
            }
        }

        /// <summary>
        /// Collects the order (ORDER_NUMBER) or unit (TRACK_ID) data from the CIM server when the
        /// environment variable of that name gives one.
        /// </summary>
        static NexTestCfcDataToolkit Collect(CfcDataManager dataManager, string key, TextWriter output)
        {
            string value = Environment.GetEnvironmentVariable(key);
            if (string.IsNullOrEmpty(value) || dataManager == null)
            {
                return null;
            }
            CfcKeyValueList input = new CfcKeyValueList();
            input.KeyValueList.Add(key, value);
            // Without an order collected first, the unit comes with the order sections the server gives it.
            dataManager.ForceCollect = dataManager.OrderDataToolkit == null;
            string error;
            NexTestCfcDataToolkit data = key == "ORDER_NUMBER" ? dataManager.CollectOrderData(input, out error) : dataManager.CollectUnitData(input, out error);
            output.WriteLine(data == null ? "{0} {1}: not collected: {2}" : "{0} {1}: collected", key, value, error);
            return data;
        }

        /// <summary>
        /// What the operator scans, as the steps read it: each identifier from the setting SCANNED_ and its column
        /// (SCANNED_TRACK_ID, SCANNED_IMEI, SCANNED_MEID, SCANNED_MSN, SCANNED_PSN, SCANNED_ULMA1), else from
        /// that column of the unit collected by TRACK_ID.
        /// </summary>
        static PhoneIdentifiers Scanned(NexTestCfcDataToolkit unit)
        {
            Dictionary<string, string> row = unit == null ? new Dictionary<string, string>() : unit.UnitDataSet.GetRows()[0];
            Func<string, string> scanned = column =>
            {
                string value = Environment.GetEnvironmentVariable("SCANNED_" + column);
                if (string.IsNullOrEmpty(value))
                {
                    row.TryGetValue(column, out value);
                }
                return string.IsNullOrEmpty(value) ? null : value;
            };
            return new PhoneIdentifiers { ScannedTrackId = scanned("TRACK_ID"), ScannedImei = scanned("IMEI"), ScannedMeid = scanned("MEID"), ScannedMsn = scanned("MSN"), ScannedPSN = scanned("PSN"), ScannedULMA1 = scanned("ULMA1") };
        }

        /// <summary>
        /// Activates one equipment proxy the recipe names: the test command class on the port, or a
        /// proxy class (e.g. the audio test set) found by its full name in CfcNexTest.
        /// </summary>
        static void Activate(EquipmentType equipment, int port, testcommandclass testCommand, TextWriter output)
        {
            GENDEVPROXY proxy = new GENDEVPROXY { name = equipment.EquipmentName, typeName = equipment.EquipmentLibrary, list = new List<PARAMETERSPROXY>() };
            proxy.list.Add(new PARAMETERSPROXY { token = "USB_PORT_NUMBER", value = port.ToString() });
            proxy.list.Add(new PARAMETERSPROXY { token = "EQUIPMENT_NAME", value = equipment.EquipmentName });
            foreach (string token in ProxyTokens)
            {
                proxy.list.Add(new PARAMETERSPROXY { token = token, value = Environment.GetEnvironmentVariable(token) ?? string.Empty });
            }

            Type type = Type.GetType(equipment.EquipmentLibrary + ", CfcNexTest");
            object instance = type == typeof(testcommandclass) ? testCommand : type == null ? null : Activator.CreateInstance(type);
            Status status;
            if (instance is INexTestEquipmentProxy)
            {
                status = ((INexTestEquipmentProxy)instance).PreActivationInit(proxy, IntPtr.Zero);
                status = status == Status.OnLine ? ((INexTestEquipmentProxy)instance).PostActivationInit() : status;
            }
            else if (instance is INexTestEquipmentProxy2)
            {
                status = ((INexTestEquipmentProxy2)instance).PreActivationInit(proxy, (name, group, message, kind) => Console.Error.WriteLine("{0} {1}: {2}", name, group, message));
                status = status == Status.OnLine ? ((INexTestEquipmentProxy2)instance).PostActivationInit() : status;
            }
            else
            {
                output.WriteLine("equipment {0}: no proxy {1} in this build", equipment.EquipmentName, equipment.EquipmentLibrary);
                return;
            }
            output.WriteLine("equipment {0}: {1}", equipment.EquipmentName, status);
        }
    }
}
