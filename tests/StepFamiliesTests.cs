using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using PnPDeviceManagement;
using testcommandsharp;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 003's step families run by the test executive stand-in (stubs/NexTest) from a recipe, against
	/// the phone stand-in's state file (PHONE_STATE, read by the native library stand-ins and by its
	/// test-command, test app and diag servers) and its interfaces (PNP_DEVICES).
	/// </summary>
	[Collection("PnP")]
	public class StepFamiliesTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "steps-" + Guid.NewGuid().ToString("N"));
		readonly PnPDeviceManager previousManager = testcommandclass.MyManager;
		readonly string state;
		readonly Phone.TestCommandServer phone;
		readonly Phone.TestAppServer app;
		readonly Phone.DiagServer diag;
		readonly string tcmd;
		NexTestCfcDataToolkit order;

		public StepFamiliesTests()
		{
			NexTest.Host.Link();
			Directory.CreateDirectory(dir);
			state = Path.Combine(dir, "phone-state.txt");
			Environment.SetEnvironmentVariable("PHONE_STATE", state);
			Environment.SetEnvironmentVariable("SAMSUNGIO_COM3", state);
			phone = new Phone.TestCommandServer(state, 0);
			phone.Start();
			app = new Phone.TestAppServer(state, 0);
			app.Start();
			diag = new Phone.DiagServer(state, 0);
			diag.Start();
			Environment.SetEnvironmentVariable("TEST_APP_PORT", app.Port.ToString());
			tcmd = $"1 NETWORK 127.0.0.1:{phone.Port}\n";
		}

		public void Dispose()
		{
			phone.Stop();
			app.Stop();
			diag.Stop();
			Environment.SetEnvironmentVariable("TEST_APP_PORT", null);
			testcommandclass.MyManager = previousManager;
			Environment.SetEnvironmentVariable("PHONE_STATE", null);
			Environment.SetEnvironmentVariable("SAMSUNGIO_COM3", null);
			Environment.SetEnvironmentVariable("PNP_DEVICES", null);
			Environment.SetEnvironmentVariable("QMSL_COM9", null);
			Environment.SetEnvironmentVariable("SCANNED_PSN", null);
			Directory.Delete(dir, true);
		}

		/// <summary>Runs one step (after the product attributes) on port 1 and gives its result code and reading as the executive prints them.</summary>
		string RunStep(string devices, string api, params string[] parameters)
		{
			return RunStepReading(devices, api, parameters).Split(' ')[0];
		}

		/// <summary>
		/// The step's result code and reading, e.g. "0 reading=4100". On a phone with a DIAGNOSTIC device path the FTM
		/// commands go there (FtmInterfaceType), over the serial port ConnectToDiagnosticSerialPort opens before the step.
		/// </summary>
		string RunStepReading(string devices, string api, params string[] parameters)
		{
			string file = Path.Combine(dir, "pnpdevices.conf");
			File.WriteAllText(file, devices);
			Environment.SetEnvironmentVariable("PNP_DEVICES", file);
			testcommandclass.MyManager = new PnPDeviceManager();
			string recipe = Path.Combine(dir, "recipe.xml");
			bool serialDiag = devices.Contains(" DIAGNOSTIC /");
			File.WriteAllText(recipe, "<Recipe xmlns='http://www.pritatro.com/globaltest/nextest2010/cfcrecipe'><RecipeSections>" +
				"<Setup><Test><TestName>ATTRIBUTES</TestName><ApiToExecute>CfcNexTest.Tests.SetProductAttributes</ApiToExecute><Parameters><TestParameter><ParamName>AdbExePath</ParamName>" +
				$"<Value>{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe")}</Value></TestParameter>" +
				(serialDiag ? "<TestParameter><ParamName>FtmInterfaceType</ParamName><Value>DIAGNOSTIC</Value></TestParameter>" : "") + "</Parameters></Test></Setup><MainEntry>" +
				(serialDiag && api != typeof(ConnectToDiagnosticSerialPort).FullName ? "<Test><TestName>CONNECT</TestName><ApiToExecute>CfcNexTest.Tests.ConnectToDiagnosticSerialPort</ApiToExecute></Test>" : "") +
				$"<Test><TestName>STEP</TestName><ApiToExecute>{api}</ApiToExecute><PreConditionTestName /><Parameters>" +
				Parameters(parameters) + "</Parameters></Test></MainEntry></RecipeSections></Recipe>");
			StringWriter output = new StringWriter();
			NexTest.Host.Run(recipe, 1, output, order);
			return string.Join(" ", output.ToString().Split('\n').Single(l => l.StartsWith("STEP\t")).Split('\t', ' ').Skip(1).Take(2));
		}

		static string Code(CfcNexTestErrorCodes code) => ((int)code).ToString();

		static string Parameters(IEnumerable<string> parameters) =>
			string.Concat(parameters.Select(p => p.Split('=')).Select(p => $"<TestParameter><ParamName>{p[0]}</ParamName><Value>{p[1]}</Value></TestParameter>"));

		/// <summary>The phone's interfaces with its diag port as a serial port too (a pseudo-terminal): test commands and diag at once.</summary>
		string SerialDiag()
		{
			string link = Path.Combine(dir, "phone-diag");
			new Phone.DiagPty(diag, link).Start();
			return tcmd + $"1 DIAGNOSTIC {link}\n";
		}

		[Fact]
		public void CsrBluetoothAddressIsReadFromThePhonesChip()
		{
			File.WriteAllLines(state, new[] { "power=on", "csr:bd_address=0024BA5E0F11", "csr:firmware_version=8241" });
			Assert.Equal("0", RunStep("1 CSR standin-csr\n", "CfcNexTest.Tests.CsrReadBDAddress"));
			Assert.Equal("0", RunStep("1 CSR standin-csr\n", "CfcNexTest.Tests.CsrReadFirmwareVersion"));
		}

		/// <summary>A phone (and unit TRK1) with the values the steps below expect; each entry may be replaced (or dropped: a key alone).</summary>
		void Phone(params string[] changes)
		{
			order = NexTestCfcDataToolkit.FromItemListString("SEPARATOR\u0002\r\nUnit_Data_Set\u00021\u00023\u0002\r\nTRACK_ID\u0002SUBSIDY_LOCK_CDMA_PASSWORD\u0002SIM\u0002\r\nTRK1\u0002123456\u0002\u0002\r\n" +
				"Download_Set\u00021\u00023\u0002\r\nCATEGORY\u0002VERSION\u0002COMMENT\u0002\r\nNUMBER_OF_USIM_CARDS\u00021\u0002stand\u0002\r\n");
			string[] lines = { "power=on", "utag:carrier=retail", "prop:ro.carrier=retail", "batt:gauge:15=4100", "file:/data/fti.bin=AAEC",
				"version:FFFF=STAND_1.0", "seem:20D8:1=03", "reading:0001:000C=3C", "at:AT+MOTSMLDB:4=+MOTSMLDB:1", "at:SAT+RDMEID=+RDMEID:00000001123456,XT", "reading:0C1B:00030005=0100007A0000", "reading:0C1B:000800=15", "nv:550=083A854200151111010000",
				"app:GetSettingsInfo:GET_SETTINGS_INFO_AUTOBRIGHTNESS=SETTINGS_AUTO_BRIGHTNESS=ENABLED", "uim:cards=1,0", "perso:1:02=01",
				"app:SIM_Card:GET_SIM_CARD_STATUS=SIM_STATE=READY;SIM_OPERATOR=310260;SIM_OPERATOR_NAME=stand;SIM_COUNTRY=us;SIM_SERIAL_NUMBER=89012600000000000001", "seem:2726:1=" + string.Concat(Enumerable.Repeat("00", 77).Concat(Enumerable.Repeat("F1", 10)).Concat(Enumerable.Repeat("00", 41))) };
			File.WriteAllLines(state, lines.Where(l => !changes.Any(c => c.Split('=')[0] == l.Split('=')[0])).Concat(changes.Where(c => c.Contains("="))));
		}

		[Fact]
		public void StepsOfEachFamilyPassOnThePhoneTheyExpect()
		{
			Phone();
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.UTAGVerifyFromRecipe", "ItemField=0005", "ExpectedUtagFieldValue=retail"));
			Assert.Equal("0 reading=5", RunStepReading(tcmd, "CfcNexTest.Tests.UTAGCheckNFCStatus"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.PropertyVerifyFromRecipe", "PropertyCommandData=00726F2E6361727269657200", "ExpectedPropertyValue=retail"));
			Assert.Equal("0 reading=4100", RunStepReading(tcmd, "CfcNexTest.Tests.VerifyFlipBatteryGuageVoltage"));
			Assert.Equal("0 reading=60", RunStepReading(tcmd, "CfcNexTest.Tests.VerifyBatteryChargeUsingAdConv"));
			Assert.Equal("0 reading=4", RunStepReading(tcmd, "CfcNexTest.Tests.FSACDoesFileExist", "filepath=/data/fti.bin"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.SendRawP2KCommand", "RawP2KCommand=0039FFFF", "RawP2KResponse=005354414E445F312E30"));
			Assert.Equal("0 reading=6", RunStepReading(tcmd, "CfcNexTest.Tests.ReadSubsidyLockFinalStatusAPQP2K"));
			Assert.Equal("0 reading=7", RunStepReading(tcmd, "CfcNexTest.Tests.ReadSubsidyLockFinalStatusMTK"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.SamVerifyMeidIsDefaultAt"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.CheckFTINoChecksumP2K"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.VerifyNoPanic"));
			Assert.Equal("0 reading=21", RunStepReading(tcmd, "CfcNexTest.Tests.VerifyEmmcPart"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.WaitForNetworkInterfaceArrival", "ArrivalTimeoutInMilliSeconds=1000"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.VerifyAutoBrightnessAPK"));
			Assert.Equal("0 reading=0", RunStepReading($"1 NETWORK 127.0.0.1:{diag.Port}\n", "CfcNexTest.Tests.ReadIMEIFtm"));
			string both = SerialDiag();
			Assert.Equal("0 reading=5", RunStepReading(both, "CfcNexTest.Tests.IsSubsidyLockFtm"));
			Assert.Equal("0 reading=8", RunStepReading($"1 NETWORK 127.0.0.1:{diag.Port}\n", "CfcNexTest.Tests.CheckSubsidyLockState8992FTM"));
			Assert.Equal("0", RunStep($"1 NETWORK 127.0.0.1:{diag.Port}\n", "CfcNexTest.Tests.FtmProgramMasterSubsidyLock"));
			Assert.Contains("nv:85=313233343536" + new string('0', 244), File.ReadAllLines(state));
			Assert.Equal("0", RunStep(both, "CfcNexTest.Tests.FTMUSIMCardDetection"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.APKUSIMCardDetection"));
			// The PSN the operator scanned (handed in by the executive from its setting), written with the GSN to NV 2497 over QMSL.
			Environment.SetEnvironmentVariable("QMSL_COM9", "127.0.0.1:" + diag.Port);
			Environment.SetEnvironmentVariable("SCANNED_PSN", "PSN0000001");
			Assert.Equal("0", RunStep("1 DIAGNOSTIC COM9\n", "CfcNexTest.Tests.QMSLProgramPSN"));
			Assert.Contains(File.ReadAllLines(state), l => l.StartsWith("nv:2497=50534E3030303030303120"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.EnableAdbP2K"));
			Assert.Contains("adb_enabled=1", File.ReadAllLines(state));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.PowerOff"));
			Assert.Contains("power=off", File.ReadAllLines(state));
			// The promo's disabled check on a phone whose promo is off; a unit without WLAN addresses, whose phone has no wifi_mac tag, where the tag is not mandatory.
			Phone("app:GDriveValidate:GET_GDRIVE_STATUS=GDRIVE_VALUE=0;GDRIVE_STATUS=disabled");
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.VerifyGDriveDisabledStatusAPK"));
			order = NexTestCfcDataToolkit.FromItemListString("SEPARATOR\u0002\r\nUnit_Data_Set\u00021\u00023\u0002\r\nTRACK_ID\u0002WLAN\u0002WLAN2\u0002\r\nTRK1\u0002\u0002\u0002\r\n");
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.UTAGVerifyMultipleValuesFromUnitDataSet", "ItemField=0010"));

			// The programs steps start from the executive's current folder (fastboot.exe, adbTorlalio.exe), and adb's commands.
			Phone("serial=TRK1", "bootmode=fastboot", "getvar:partition-type:userdata=ext4", "getvar:partition-size:userdata=0x1000", "file:/sdcard/=", "dumpsys:power=Display Power: state=OFF");
			string adb = "1 ADB TRK1\n", home = Environment.GetEnvironmentVariable("HOME"), folder = Environment.CurrentDirectory;
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			Environment.SetEnvironmentVariable("HOME", dir);
			try
			{
				Assert.Equal("0", RunStep(adb, "CfcNexTest.Tests.FastbootFormatPartition"));
				Assert.Equal("0", RunStep(adb, "CfcNexTest.Tests.FastbootShell", "FastbootCommand=oem config carrier vzw"));
				Assert.Equal("0", RunStep(tcmd + adb, "CfcNexTest.Tests.AudioCalibration", "AudioCnt=17"));
				// A unit without a track id: adb runs without -s, and the values written and read back pass.
				NexTestCfcDataToolkit unit = order;
				order = NexTestCfcDataToolkit.FromItemListString("SEPARATOR\u0002\r\nUnit_Data_Set\u00021\u00021\u0002\r\nIMEI\u0002\r\n358240051111110\u0002\r\n");
				Assert.Equal("0", RunStep(tcmd + adb, "CfcNexTest.Tests.AudioCalibration", "AudioCnt=17"));
				order = unit;
				Assert.Equal("0", RunStep(adb, "CfcNexTest.Tests.ConnectToAdbPort"));
				Assert.Equal("0", RunStep(adb, "CfcNexTest.Tests.AdbSetupSecureKeys"));
				Assert.Equal("0", RunStep(adb, "CfcNexTest.Tests.ADBSDCardAbsence", "sdcPath=/sdcard"));
				Assert.Equal("0", RunStep(adb, "CfcNexTest.Tests.KolFactReset"));
			}
			finally
			{
				Environment.CurrentDirectory = folder;
				Environment.SetEnvironmentVariable("HOME", home);
			}
			Assert.Subset(File.ReadAllLines(state).ToHashSet(), new[] { "partition:userdata=userdata.ext4:4096", "utag:carrier=vzw", "file:/persist/factory/audio/cnt=MTc=", "file:/sdcard/DummyFolder/=",
				"input=keyevent 26\\nkeyevent 26\\nkeyevent 3\\nswipe 200 850 200 50\\nswipe 200 850 200 50\\nkeyevent 3\\ntap 400 300\\nkeyevent KEYCODE_POUND KEYCODE_POUND KEYCODE_POUND KEYCODE_POUND 14 14 14 14 KEYCODE_POUND\\ntap 720 1300\\n" }.ToHashSet());
			Assert.True(File.Exists(Path.Combine(dir, ".android", "adbkey.pub")));
		}

		/// <summary>
		/// Unit IDs, SW version and WLAN address over P2K checked against the CIM unit and order, also with the unit alone
		/// (TRACK_ID without ORDER_NUMBER), and the lock code read over diag and the IFAA and ATTK keys made on the phone distributed
		/// to the unit and checked against the CIM's validation data: NexTest.exe runs as its own process (unattended, no
		/// login answered) and collects them from the CIM stand-in (its config's data links moved to the server's port).
		/// </summary>
		[Fact]
		public void StepsCheckThePhoneAgainstTheCimUnitAndOrder()
		{
			string devices = Path.Combine(dir, "pnpdevices.conf"), diagDevices = Path.Combine(dir, "diag.conf");
			string[] ids = { "VerifyIMEIP2K", "VerifySwVersionWithoutProductNameP2K", "VerifyWLANAddressP2K" }, lockcode = { "OpenLockcodeFile", "ReadLockcodeFile" };
			File.WriteAllText(devices, tcmd);
			File.WriteAllText(diagDevices, $"1 NETWORK 127.0.0.1:{diag.Port}\n");
			CimStandIn.CimServer cim = Cim();
			try
			{
				Phone("seem:0226:1=083A85420015111101", "prop:ro.product.name=STAND", "reading:0C1F:0003=001122AABBCC");
				Assert.Equal(new[] { "0", "0", "0" }, RunExecutive(cim, ids, devices, true));
				Assert.Equal(new[] { "0", Code(CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing), "0" }, RunExecutive(cim, ids, devices, false));
				Phone("seem:0226:1=083A85420015111201", "prop:ro.product.name=STAND", "version:FFFF=STAND_2.0", "reading:0C1F:0003=001122AABBCD");
				Assert.Equal(new[] { Code(CfcNexTestErrorCodes.ImeiMismatch), Code(CfcNexTestErrorCodes.BusinessSystemFirmwareValueDoesNotMatchPhoneValue), Code(CfcNexTestErrorCodes.WLANMismatch) }, RunExecutive(cim, ids, devices, true));

				// The lock code file holds the code at byte 16.
				Phone("file:/NwscpPasscode=" + Convert.ToBase64String(new byte[16].Concat(System.Text.Encoding.ASCII.GetBytes("12345678")).ToArray()));
				Assert.Equal(new[] { "0", "0" }, RunExecutive(cim, lockcode, diagDevices, true));
				Assert.Contains("\u000212345678\u0002", File.ReadAllText(Path.Combine(dir, "cim", "results", "TRK1_1.dc")));
				Assert.Equal(new[] { "0", "0" }, RunExecutive(cim, new[] { "ProgramIFAAPubKey", "VerifyIFAAPubKey" }, devices, true));
				Assert.Equal(new[] { "0", "0" }, RunExecutive(cim, new[] { "ProgramATTKPubKey AttkSecurityLevel=TEE", "VerifyATTKPubKey" }, devices, true));
			}
			finally
			{
				cim.Stop();
			}
		}

		/// <summary>Whether the phone holds an IFAA key, and a PKI key type by its four-byte query.</summary>
		[Fact]
		public void IfaaKeyAndPkiKeyTypesAreQueried()
		{
			File.WriteAllLines(state, new[] { "power=on", "pki:0A01" + new string('0', 60) + "=00" });
			Assert.Equal("0 reading=5", RunStepReading(tcmd, "CfcNexTest.Tests.CheckIfIFAAPubKeyGenerated"));
			File.AppendAllLines(state, new[] { "ifaa:pub_key=0123" });
			Assert.Equal("0 reading=4", RunStepReading(tcmd, "CfcNexTest.Tests.CheckIfIFAAPubKeyGenerated"));
			Assert.Equal("0 reading=1", RunStepReading(tcmd, "CfcNexTest.Tests.QueryPKIFourByteType", "PkiKeyType=0A01"));
			Assert.Equal("0 reading=2", RunStepReading(tcmd, "CfcNexTest.Tests.QueryPKIFourByteType", "PkiKeyType=0A02"));
		}

		/// <summary>The host's adb key (where the step reads it: the user's folder in Windows' form) written to the phone, found, and deleted.</summary>
		[Fact]
		public void AdbKeyIsWrittenFoundAndDeleted()
		{
			string home = Environment.GetEnvironmentVariable("HOME");
			Environment.SetEnvironmentVariable("HOME", Path.Combine(dir, "home"));
			File.WriteAllText(Path.Combine(dir, @"home\.android\home\.android\adbkey.pub"), "QAAAAKEY user@host\n");
			File.WriteAllLines(state, new[] { "power=on" });
			try
			{
				Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.AdbWriteKey"));
				Assert.Equal("0 reading=4", RunStepReading(tcmd, "CfcNexTest.Tests.AdbCheckKeyPresence"));
				Assert.Equal(Code(CfcNexTestErrorCodes.AdbKeyVerifyKeyDoesNotExistFailed), RunStep(tcmd, "CfcNexTest.Tests.AdbVerifyKeyDoesNotExist"));
				Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.AdbDeleteKey"));
				Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.AdbVerifyKeyDoesNotExist"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("HOME", home);
			}
		}

		/// <summary>FSAC's search and delete of a folder's files and its sync; a search without a path fails.</summary>
		[Fact]
		public void FsacDeletesTheFilesFoundAndSyncs()
		{
			Phone();
			Assert.Equal("0 reading=4", RunStepReading(tcmd, "CfcNexTest.Tests.FSACSearchAndDeleteFile", "filepath=/data"));
			Assert.Equal("0 reading=5", RunStepReading(tcmd, "CfcNexTest.Tests.FSACSearchAndDeleteFile", "filepath=/data/fti.bin"));
			Assert.Equal(Code(CfcNexTestErrorCodes.FSACFailedToSearchAndDeleteFile), RunStep(tcmd, "CfcNexTest.Tests.FSACSearchAndDeleteFileTemp"));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.FSACSync"));
			Assert.Contains("efs:sync=1", File.ReadAllLines(state));
		}

		/// <summary>A personalised order (PERSONALIZED_ORDER YES) whose unit has no PERSONALIZED_FILE field fails with that field's code; with the file named the order is personalised.</summary>
		[Fact]
		public void PersonalisedOrderNeedsTheUnitsPersonalisedFile()
		{
			File.WriteAllLines(state, new[] { "power=on" });
			string s = "\u0002\r\n";
			order = NexTestCfcDataToolkit.FromItemListString($"SEPARATOR{s}PERSONALIZED_ORDER\u0002YES{s}Unit_Data_Set\u00021\u00021{s}TRACK_ID{s}TRK1{s}");
			Assert.Equal(Code(CfcNexTestErrorCodes.UnitDataSetPERSONALIZED_FILEFieldMissing), RunStep(tcmd, "CfcNexTest.Tests.DetermineOrderType"));
			order = NexTestCfcDataToolkit.FromItemListString($"SEPARATOR{s}PERSONALIZED_ORDER\u0002YES{s}Unit_Data_Set\u00021\u00022{s}TRACK_ID\u0002PERSONALIZED_FILE{s}TRK1\u0002p.xml{s}");
			Assert.Equal("0 reading=4", RunStepReading(tcmd, "CfcNexTest.Tests.DetermineOrderType"));
		}

		/// <summary>
		/// The eSIM part test (no profile to enable or delete) on a phone whose test app reads neither the EID nor the enabled
		/// ICCID fails and leaves the unit's ESIM_EID as it was; once both are read it passes and keeps the phone's EID.
		/// </summary>
		[Fact]
		public void ESimPartTestNeedsThePhonesEid()
		{
			string s = "\u0002\r\n", eid = "89049032004008882600000000001234", list = "RESULT=PASS;PROFILE_LIST_LEN=1;PROFILE1_ID=1;PROFILE1_ICCID=89012600000000000001;PROFILE1_NAME=stand;PROFILE1_STATUS=disabled";
			order = NexTestCfcDataToolkit.FromItemListString($"SEPARATOR{s}Unit_Data_Set\u00021\u00023{s}TRACK_ID\u0002ESIM_EID\u0002SIM{s}TRK1\u0002OLD_EID\u0002{s}" +
				$"Download_Set\u00022\u00023{s}CATEGORY\u0002VERSION\u0002COMMENT{s}ESIM_PROFILE_ENABLED\u0002\u00020{s}ESIM_DELETED_PROF_LIST\u0002\u00020{s}");
			File.WriteAllLines(state, new[] { "power=on", "app:ESIM:GET_LPA_TEST_MODE=RESULT=PASS;TEST_MODE_STATUS=0", "app:ESIM:GET_ESIM_EID=RESULT=FAIL",
				"app:ESIM:GET_ENABLED_PROFILE_ICCID=RESULT=FAIL", "app:ESIM:GET_ESIM_PROFILE_LIST=" + list });
			Assert.Equal(Code(CfcNexTestErrorCodes.ESimProfileFailedReadEidIccid), RunStep(tcmd, "CfcNexTest.Tests.ESimPartTestAPK", "SetLpaTestMode=false"));
			Assert.Contains("\u0002OLD_EID\u0002", order.ToItemListString());
			File.WriteAllLines(state, new[] { "power=on", "app:ESIM:GET_LPA_TEST_MODE=RESULT=PASS;TEST_MODE_STATUS=0", "app:ESIM:GET_ESIM_EID=RESULT=PASS;ESIM_EID=" + eid,
				"app:ESIM:GET_ENABLED_PROFILE_ICCID=RESULT=PASS;ENABLED_PROFILE_ICCID=89012600000000000001", "app:ESIM:GET_ESIM_PROFILE_LIST=" + list });
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.ESimPartTestAPK", "SetLpaTestMode=false"));
			Assert.Contains($"\u0002{eid}\u0002", order.ToItemListString());
		}

		/// <summary>
		/// The eSIM profile the order names (VERSION 1, COMMENT its name), disabled on the phone: its ICCID becomes the unit's SIM
		/// only once the test app's switch to it passes.
		/// </summary>
		[Fact]
		public void ESimProfileTheOrderNamesIsKeptOnceTheSwitchPasses()
		{
			string s = "\u0002\r\n", iccid = "89012600000000000002";
			string[] phone = { "power=on", "app:ESIM:GET_ESIM_EID=RESULT=PASS;ESIM_EID=89049032004008882600000000001234",
				"app:ESIM:GET_ENABLED_PROFILE_ICCID=RESULT=PASS;ENABLED_PROFILE_ICCID=89012600000000000001",
				"app:ESIM:GET_ESIM_PROFILE_LIST=RESULT=PASS;PROFILE_LIST_LEN=1;PROFILE1_ID=2;PROFILE1_ICCID=" + iccid + ";PROFILE1_NAME=stand;PROFILE1_STATUS=disabled" };
			order = NexTestCfcDataToolkit.FromItemListString($"SEPARATOR{s}Unit_Data_Set\u00021\u00023{s}TRACK_ID\u0002ESIM_EID\u0002SIM{s}TRK1\u0002\u0002{s}" +
				$"Download_Set\u00021\u00023{s}CATEGORY\u0002VERSION\u0002COMMENT{s}ESIM_PROFILE_ENABLED\u00021\u0002stand{s}");
			File.WriteAllLines(state, phone.Append("app:ESIM:SWITCH_TO_PROFILE=RESULT=FAIL"));
			Assert.Equal(Code(CfcNexTestErrorCodes.ESimProfileSwitchFailed), RunStep(tcmd, "CfcNexTest.Tests.ESimEnableProfileAPK"));
			Assert.DoesNotContain(iccid, order.ToItemListString());
			File.WriteAllLines(state, phone.Append("app:ESIM:SWITCH_TO_PROFILE=RESULT=PASS"));
			Assert.Equal("0 reading=2", RunStepReading(tcmd, "CfcNexTest.Tests.ESimEnableProfileAPK"));
			Assert.Contains($"\u0002{iccid}\u0002", order.ToItemListString());
		}

		/// <summary>
		/// Keys over the phone's own diag subsystem (0xFA 21 00, by QMSL): the IFAA key not there (the phone's status, read
		/// byte-reversed), programmed and verified; the ATTK key and uid the phone holds read back against the unit's.
		/// </summary>
		[Fact]
		public void KeysAreProgrammedAndReadOverThePhonesOwnDiagSubsystem()
		{
			File.WriteAllLines(state, new[] { "power=on", "attk:pub_key=0123ABCD", "attk:uid=A1B2C3" });
			order = NexTestCfcDataToolkit.FromItemListString("SEPARATOR\u0002\r\nUnit_Data_Set\u00021\u00022\u0002\r\nATTK_PUB_KEY\u0002ATTK_PUB_KEY_UID\u0002\r\n0123ABCD\u0002a1b2c3\u0002\r\n");
			Environment.SetEnvironmentVariable("QMSL_COM9", "127.0.0.1:" + diag.Port);
			string qmsl = "1 DIAGNOSTIC COM9\n";
			Assert.Equal(unchecked((int)0xFDFFFF8F).ToString(), RunStep(qmsl, "CfcNexTest.Tests.QMSLVerifyIFAAKey"));
			Assert.Equal("0", RunStep(qmsl, "CfcNexTest.Tests.QMSLProgramIFAAKey"));
			Assert.Equal("0", RunStep(qmsl, "CfcNexTest.Tests.QMSLVerifyIFAAKey"));
			Assert.Equal("0", RunStep(qmsl, "CfcNexTest.Tests.QMSLVerifyWechatKey"));
		}

		/// <summary>
		/// The phone's one clock, set two days ahead of the host's by test command 0029, runs on from there: the FTM clock check,
		/// which wants the step's shifted date, fails on it and passes once the FTM clock set has set that date. The aux engine is ready.
		/// </summary>
		[Fact]
		public void PhoneTimeIsSetTwoDaysAheadAndOverFtm()
		{
			File.WriteAllLines(state, new[] { "power=on" });
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.SetPhoneSystemTimeAdd2Days"));
			Assert.InRange(long.Parse(File.ReadAllLines(state).Single(l => l.StartsWith("time:offset=")).Substring(12)), 2 * 86400 - 5, 2 * 86400);
			string net = $"1 NETWORK 127.0.0.1:{diag.Port}\n";
			Assert.Equal(Code(CfcNexTestErrorCodes.CFCNEX_ERROR_QCOM_SET_BP_TIME_FAILED_EXPECTED_RESPONSE), RunStep(net, "CfcNexTest.Tests.VerifyBpRtcFtm"));
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.SetBpRtcFtm"));
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.VerifyBpRtcFtm"));
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.AuxEngineReadyFTM", "TimeoutTimeInMilliseconds=1000"));
		}

		/// <summary>The card in SIM slot 1: its ICCID read over GSDI (through the phone's EFS) and MMGSDI, its EID over an APDU, each kept as the unit's SIM, and the card found; without the card the read fails and none is found, short of the one card the order wants.</summary>
		[Fact]
		public void SimCardIdsAreReadFromTheCardInTheSlot()
		{
			Phone("uim:card:1:iccid=8901260000000000001", "uim:card:1:eid=89049032004008882600000000001234");
			string net = $"1 NETWORK 127.0.0.1:{diag.Port}\n";
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.FTMGetUSIMCardIDtoStoreToBPEFSBlock"));
			Assert.Contains("\u00028901260000000000001F\u0002", order.ToItemListString());
			Assert.Equal("0", RunStep(net, "ElvoVio.Tests.ReadUSIMICCIDFTM8960Pro"));
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.ReadUSIMEIDFTM8960Pro"));
			Assert.Contains("\u000289049032004008882600000000001234\u0002", order.ToItemListString());
			Assert.Equal(Code(CfcNexTestErrorCodes.ERR_FTM_FOUND_CARDS), RunStep(net, "CfcNexTest.Tests.VerifySIMCardNotInserted"));
			Phone("uim:cards=0,0");
			Assert.Equal(Code(CfcNexTestErrorCodes.ActivateSubsidyLockReceivedFailed), RunStep(net, "ElvoVio.Tests.ReadUSIMICCIDFTM8960Pro"));
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.VerifySIMCardNotInserted"));
			// The order wants one card (NUMBER_OF_USIM_CARDS), which the phone no longer has.
			Assert.Equal(Code(CfcNexTestErrorCodes.FTMUSimDetectCardCountFailed), RunStep(net, "CfcNexTest.Tests.FTMUimSimCardDetection"));
		}

		/// <summary>The modem mode steps: online as the phone powers up, FTM after the change to it, from which only a reset goes back online.</summary>
		[Fact]
		public void ModemModeStepsPassInTheirModeOnly()
		{
			File.WriteAllLines(state, new[] { "power=on" });
			string net = $"1 NETWORK 127.0.0.1:{diag.Port}\n";
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.CheckOnlineModeFtm"));
			Assert.Equal(Code(CfcNexTestErrorCodes.CheckFTMModeFailed), RunStep(net, "CfcNexTest.Tests.CheckFTMModeFtm", "TimeoutInMilliSeconds=100"));
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.ChangeToFactoryTestFtm"));
			Assert.Equal("0", RunStep(net, "CfcNexTest.Tests.CheckFTMModeFtm"));
			Assert.Equal(Code(CfcNexTestErrorCodes.ModemIsInOfflineState), RunStep(net, "CfcNexTest.Tests.CheckOnlineModeFtm", "TimeoutInMilliSeconds=100"));
		}

		/// <summary>
		/// The subsidy-lock steps over the phone's MMGSDI client (registered with 0xFA00) and over UimRegisterClientId on one phone:
		/// its network lock programmed once the proto preparation has written the carrier codes (short NV writes), with the key the
		/// phone makes, kept by the CIM unit; programmed again with that key, and on a phone locked with another key.
		/// </summary>
		[Fact]
		public void SubsidyLockIsProgrammedOverMmgsdiOnThePhoneTheLockStepsSee()
		{
			Phone();
			string devices = Path.Combine(dir, "diag.conf");
			File.WriteAllText(devices, $"1 NETWORK 127.0.0.1:{diag.Port}\n");
			CimStandIn.CimServer cim = Cim();
			try
			{
				Assert.Equal(new[] { Code(CfcNexTestErrorCodes.SubsidyLockedIsNotActive), "0", "0", "0", Code(CfcNexTestErrorCodes.SubsidyLockedIsActive), "0" }, RunExecutive(cim, new[] { "VerifySubsidyLockIsActiveAndLocked8960Pro",
					"ProtoOnlyPrepSubsidyLock", "ProgramSubsidyLockOptionalCarrierCodesTest8960Pro", "IsSubsidyLock8960ProFtm", "VerifySubsidyIsNotActiveAndLocked8960Pro", "FTMUimSimCardDetection" }, devices));
				string key = File.ReadAllLines(state).Single(l => l.StartsWith("perso:1:00:key=")).Substring(15);
				Assert.Contains($"\u0002{key}\u0002", File.ReadAllText(Path.Combine(dir, "cim", "units", "TRK1.dc")));
				Assert.Equal(new[] { "0" }, RunExecutive(cim, new[] { "ProgramSubsidyLockTest8960Pro" }, devices));
				File.AppendAllText(state, "perso:1:00:key=00000000\n");
				Assert.Equal(new[] { Code(CfcNexTestErrorCodes.DeactivateSubLockReceivedFailed) }, RunExecutive(cim, new[] { "ProgramSubsidyLockTest8960Pro" }, devices));
			}
			finally
			{
				cim.Stop();
			}
		}

		/// <summary>
		/// The NWSCP lock programmed over the GSDI perso commands and the phone's EFS: on a phone whose perso data is locked down
		/// the unit's lock code is needed, which it lacks at first; then programmed with the key the phone writes to its lock code
		/// file (distributed to the unit), which locks the perso data down, and again on that phone with the unit's code, which
		/// then unlocks it.
		/// </summary>
		[Fact]
		public void NwscpLockIsProgrammedThroughThePhonesLockCodeFile()
		{
			string devices = Path.Combine(dir, "diag.conf");
			File.WriteAllText(devices, $"1 NETWORK 127.0.0.1:{diag.Port}\n");
			CimStandIn.CimServer cim = Cim();
			try
			{
				Phone("nv:8306=01", "perso:lockdown=01");
				Assert.Equal(new[] { Code(CfcNexTestErrorCodes.LockCodeMismatchError) }, RunExecutive(cim, new[] { "ProgramNWSCPFTM" }, devices));
				Phone("nv:8306=01");
				Assert.Equal(new[] { "0" }, RunExecutive(cim, new[] { "ProgramNWSCPFTM" }, devices));
				Assert.Contains("perso:lockdown=01", File.ReadAllLines(state));
				Assert.Equal(new[] { "0" }, RunExecutive(cim, new[] { "ProgramNWSCPFTM" }, devices));
				string key = File.ReadAllLines(state).Single(l => l.StartsWith("perso:1:00:key=")).Substring(15);
				Assert.Contains($"\u0002{key}\u0002", File.ReadAllText(Path.Combine(dir, "cim", "units", "TRK1.dc")));
				Assert.Equal(new[] { "0", "0" }, RunExecutive(cim, new[] { "IsSubsidyLockFtm", "UnlockNWSCPLockFtm" }, devices));
				Assert.Contains("perso:1:00=00", File.ReadAllLines(state));
			}
			finally
			{
				cim.Stop();
			}
		}

		/// <summary>The CIM stand-in on its own data: the order ORD1 (with one USIM card, e-fuses programmed, the IFAA and ATTK product models) and its unit TRK1 (the phone's IMEI, WLAN address, lock, IFAA and ATTK key fields).</summary>
		CimStandIn.CimServer Cim()
		{
			string data = Path.Combine(dir, "cim"), s = "\u0002\r\n";
			Directory.CreateDirectory(Path.Combine(data, "orders"));
			Directory.CreateDirectory(Path.Combine(data, "units"));
			File.WriteAllText(Path.Combine(data, "orders", "ORD1.dc"), $"SEPARATOR{s}ORDER_NUMBER\u0002ORD1{s}PROTOCOL\u0002CFC{s}SWVERSION\u0002STAND_1.0{s}PROGRAM_EFUSE\u0002YES{s}" +
				$"Download_Set\u00023\u00023{s}CATEGORY\u0002VERSION\u0002COMMENT{s}NUMBER_OF_USIM_CARDS\u00021\u0002stand{s}IFAA_PRODUCT_MODEL\u0002XT0001\u0002{s}ATTK_PRODUCT_MODEL\u0002XT0001\u0002{s}");
			File.WriteAllText(Path.Combine(data, "units", "TRK1.dc"), $"SEPARATOR{s}Unit_Data_Set\u00021\u000215{s}TRACK_ID\u0002IMEI\u0002WLAN\u0002SUBSIDY_LOCK_GSM_NWSCP\u0002PASS_FAIL\u0002STATION_ID\u0002HOST\u0002" +
				$"ALIPAY_PUB_KEY\u0002ALIPAY_PUB_KEY_UID\u0002ALIPAY_PRODUCT_MODEL\u0002ATTK_PUB_KEY\u0002ATTK_PUB_KEY_UID\u0002ATTK_PRODUCT_MODEL\u0002ATTK_BRAND_NAME\u0002ATTK_SECURITY_LEVEL{s}" +
				$"TRK1\u0002358240051111110\u0002001122AABBCC\u0002\u0002\u0002\u0002\u0002\u0002\u0002\u0002\u0002\u0002\u0002\u0002{s}");
			var cim = new CimStandIn.CimServer(data, 0);
			cim.Start();
			return cim;
		}

		/// <summary>
		/// Runs the steps (after the product attributes) with NexTest.exe as its own process (unattended, no login answered) on the
		/// interfaces file given (a step's parameters, "Name=value", after its name and a space), collecting unit TRK1 (and order
		/// ORD1) from the CIM stand-in (its config's data links moved to the server's port); gives each step's result code (or the
		/// output when it did not run).
		/// </summary>
		string[] RunExecutive(CimStandIn.CimServer cim, string[] steps, string interfaces, bool withOrder = true)
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory, exe = Path.Combine(dir, "NexTest.exe"), recipe = Path.Combine(dir, steps[0] + ".recipe");
			if (!File.Exists(exe))
			{
				File.Copy(Path.Combine(bin, "NexTest.exe"), exe);
				File.WriteAllText(exe + ".config", File.ReadAllText(Path.Combine(bin, "NexTest.exe.config")).Replace("port=\"5100\"", $"port=\"{cim.Port}\""));
			}
			File.WriteAllText(recipe, "<Recipe xmlns='http://www.pritatro.com/globaltest/nextest2010/cfcrecipe'><RecipeSections><Setup><Test><TestName>ATTRIBUTES</TestName><ApiToExecute>CfcNexTest.Tests.SetProductAttributes</ApiToExecute></Test></Setup><MainEntry>" +
				string.Concat(steps.Select(t => t.Split(' ')).Select(t => $"<Test><TestName>{t[0]}</TestName><ApiToExecute>CfcNexTest.Tests.{t[0]}</ApiToExecute><StopOnFail>false</StopOnFail><Parameters>{Parameters(t.Skip(1))}</Parameters></Test>")) + "</MainEntry></RecipeSections></Recipe>");
			var start = new System.Diagnostics.ProcessStartInfo("mono", $"\"{exe}\" run \"{recipe}\" 1") { UseShellExecute = false, RedirectStandardOutput = true };
			start.EnvironmentVariables["MONO_PATH"] = bin;
			start.EnvironmentVariables["PNP_DEVICES"] = interfaces;
			if (withOrder)
			{
				start.EnvironmentVariables["ORDER_NUMBER"] = "ORD1";
			}
			start.EnvironmentVariables["TRACK_ID"] = "TRK1";
			start.EnvironmentVariables["MOTO_ANSWERS"] = Path.Combine(dir, "answers.txt");
			using (var process = System.Diagnostics.Process.Start(start))
			{
				string[] output = process.StandardOutput.ReadToEnd().Split('\n');
				process.WaitForExit();
				return steps.Select(t => output.FirstOrDefault(l => l.StartsWith(t.Split(' ')[0] + "\t"))?.Split('\t')[1] ?? string.Join("\n", output)).ToArray();
			}
		}

		/// <summary>The Qualcomm blank flash of the order's download set (programmer and image) over the phone's emergency download port.</summary>
		[Fact]
		public void BlankFlashFlashesThePhoneInEmergencyDownloadOnly()
		{
			string s = "\u0002", programmer = Path.Combine(dir, "prog.xml"), image = Path.Combine(dir, "blank.mbn");
			File.WriteAllText(programmer, "<data/>");
			File.WriteAllText(image, "image");
			order = NexTestCfcDataToolkit.FromItemListString($"SEPARATOR{s}\r\nDownload_Set{s}2{s}3{s}\r\nCATEGORY{s}FILE_PATH{s}FILE_NAME{s}\r\n" +
				$"QCOM_RAMLOADER{s}{s}{programmer}{s}\r\nQCOM_MBN_FILE{s}{s}{image}{s}\r\n");
			File.WriteAllLines(state, new[] { "power=on", "bootmode=edl" });
			Assert.Equal("0", RunStep("1 BLANKFLASH /dev/ttyUSB0\n", "CfcNexTest.Tests.QComBlankFlash"));
			Assert.Equal(new[] { "power=on", "bootmode=bootloader", "blankflash:programmer=prog.xml", "blankflash:image=blank.mbn" }, File.ReadAllLines(state));
			File.WriteAllLines(state, new[] { "power=on", "bootmode=normal" });
			Assert.Equal(Code(CfcNexTestErrorCodes.QComBFFlashError), RunStep("1 BLANKFLASH /dev/ttyUSB0\n", "CfcNexTest.Tests.QComBlankFlash"));
		}

		/// <summary>
		/// The order's flash file, or when it cannot be had the default flashfile.xml where it would have been: here the
		/// order names a local folder without a signed flash file (which the back end does not download, so its matrices
		/// stay untouched).
		/// </summary>
		[Fact]
		public void FlashFileFallsBackToTheDefaultBesideTheOneOrdered()
		{
			string s = "\u0002";
			Directory.CreateDirectory(Path.Combine(dir, "ordered"));
			order = NexTestCfcDataToolkit.FromItemListString($"SEPARATOR{s}\r\nFLASHFILE_NAME{s}{Path.Combine(dir, "ordered")}{s}\r\n");
			Assert.Equal(Code(CfcNexTestErrorCodes.CopyFlashFileFileNotExist), RunStep(tcmd, "CfcNexTest.Tests.CopyFlashFile"));
			File.WriteAllText(Path.Combine(dir, "ordered", "flashfile.xml"), "<flashing/>");
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.CopyFlashFile"));
		}

		/// <summary>The Medfield firmware download (xfstk) of the order's download set to the phone in its download-and-execute mode.</summary>
		[Fact]
		public void MedfieldFirmwareIsDownloadedInDnxModeOnly()
		{
			string s = "\u0002", dnx = Path.Combine(dir, "fw.dnx"), image = Path.Combine(dir, "fw.img");
			File.WriteAllText(dnx, "dnx");
			File.WriteAllText(image, "image");
			order = NexTestCfcDataToolkit.FromItemListString($"SEPARATOR{s}\r\nDownload_Set{s}2{s}3{s}\r\nCATEGORY{s}FILE_PATH{s}FILE_NAME{s}\r\n" +
				$"1ST_FW_DNX{s}{s}{dnx}{s}\r\n1ST_FW_IMG{s}{s}{image}{s}\r\n");
			File.WriteAllLines(state, new[] { "serial=TST0001", "bootmode=dnx" });
			Assert.Equal("0", RunStep("1 DNX TST0001\n", "CfcNexTest.Tests.MedfieldFirmwareOnlyFlash"));
			Assert.Contains("medfield:firmware=fw.img", File.ReadAllLines(state));
			File.WriteAllLines(state, new[] { "serial=TST0001", "bootmode=normal" });
			Assert.Equal("2", RunStep("1 DNX TST0001\n", "CfcNexTest.Tests.MedfieldFirmwareOnlyFlash"));
		}

		[Fact]
		public void StepsFailWithTheirOwnCodeWhenThePhoneAnswersWrong()
		{
			// A phone without a CSR chip: the address read fails with the step's own code.
			File.WriteAllLines(state, new[] { "power=on" });
			Assert.Equal(((int)CfcNexTestErrorCodes.CSRBDAddressReadFailed).ToString(), RunStep("1 CSR standin-csr\n", "CfcNexTest.Tests.CsrReadBDAddress"));

			// Each family's step on a phone whose value is not the one expected (no file, NV item unset: the step's other reading).
			Phone("utag:carrier=vzw");
			Assert.Equal(Code(CfcNexTestErrorCodes.UTagValueVerificationFailed), RunStep(tcmd, "CfcNexTest.Tests.UTAGVerifyFromRecipe", "ItemField=0005", "ExpectedUtagFieldValue=retail"));
			Phone("prop:ro.carrier=vzw");
			Assert.Equal(Code(CfcNexTestErrorCodes.PropertyVerifyFailForRecipe), RunStep(tcmd, "CfcNexTest.Tests.PropertyVerifyFromRecipe", "PropertyCommandData=00726F2E6361727269657200", "ExpectedPropertyValue=retail"));
			Phone("batt:gauge:15=3500");
			Assert.Equal(Code(CfcNexTestErrorCodes.FlipBatteryChargeBelowAcceptableLevel), RunStep(tcmd, "CfcNexTest.Tests.VerifyFlipBatteryGuageVoltage"));
			Phone("file:/data/fti.bin");
			Assert.Equal("0 reading=5", RunStepReading(tcmd, "CfcNexTest.Tests.FSACDoesFileExist", "filepath=/data/fti.bin"));
			Phone("version:FFFF=STAND_2.0");
			Assert.Equal(Code(CfcNexTestErrorCodes.PhoneResponseMismatchError), RunStep(tcmd, "CfcNexTest.Tests.SendRawP2KCommand", "RawP2KCommand=0039FFFF", "RawP2KResponse=005354414E445F312E30"));
			Phone("at:AT+MOTSMLDB:4=ERROR");
			Assert.Equal(Code(CfcNexTestErrorCodes.ReadSubsidyLockFinalStatusResponseBad), RunStep(tcmd, "CfcNexTest.Tests.ReadSubsidyLockFinalStatusMTK"));
			Phone("at:SAT+RDMEID=+RDMEID:35824005111111,XT");
			Assert.Equal(Code(CfcNexTestErrorCodes.MeidIsNotDefault), RunStep(tcmd, "CfcNexTest.Tests.SamVerifyMeidIsDefaultAt"));
			Phone("seem:2726:1=" + new string('0', 256));
			Assert.Equal(Code(CfcNexTestErrorCodes.CheckFTIValueIsNotVerified), RunStep(tcmd, "CfcNexTest.Tests.CheckFTINoChecksumP2K"));
			Phone("reading:0C1B:00030005=010000400000");
			Assert.Equal(Code(CfcNexTestErrorCodes.UnableToVerifyEmmcPart), RunStep(tcmd, "CfcNexTest.Tests.VerifyEmmcPart"));
			// adb that finds no phone (the phone has another serial) prints nothing: the SD card check fails with adb's code.
			Phone("serial=TRK2");
			Assert.Equal(Code(CfcNexTestErrorCodes.AdbCommandFailed), RunStep("1 ADB TRK1\n", "CfcNexTest.Tests.ADBSDCardAbsence", "sdcPath=/sdcard"));
			Assert.Equal(Code(CfcNexTestErrorCodes.WaitForArrivalFailed), RunStep("1 ADB TST0001\n", "CfcNexTest.Tests.WaitForNetworkInterfaceArrival", "ArrivalTimeoutInMilliSeconds=500"));
			Phone("app:GetSettingsInfo:GET_SETTINGS_INFO_AUTOBRIGHTNESS=SETTINGS_AUTO_BRIGHTNESS=DISABLED");
			Assert.Equal(Code(CfcNexTestErrorCodes.AutoBrightnessDisabled), RunStep(tcmd, "CfcNexTest.Tests.VerifyAutoBrightnessAPK"));
			// A system property the step has no expected value for is not verified: it fails after its timeout.
			Phone("app:VERSION:GET_SYSTEM_PROPERTY ro.build.id=ro.build.id=STAND");
			Assert.Equal(Code(CfcNexTestErrorCodes.VerifySystemProp_Exception), RunStep(tcmd, "CfcNexTest.Tests.VerifySystemPropertiesAPK", "ValuestoValidate=ro.build.id", "PropertiesTimeoutInMilliSeconds=1"));
			Phone("app:GDriveValidate:GET_GDRIVE_STATUS=GDRIVE_VALUE=1;GDRIVE_STATUS=enabled");
			Assert.Equal(Code(CfcNexTestErrorCodes.GDriveStatusNotDisabled), RunStep(tcmd, "CfcNexTest.Tests.VerifyGDriveDisabledStatusAPK"));
			// A phone that gives no bluetooth address until the properties timeout: the check is not passed.
			Phone("app:Bluetooth_MacAddress:GET_MAC_ADDRESS=BLUETOOTH_MAC_ADDRESS=");
			order = NexTestCfcDataToolkit.FromItemListString("SEPARATOR\u0002\r\nUnit_Data_Set\u00021\u00022\u0002\r\nTRACK_ID\u0002ULMA1\u0002\r\nTRK1\u00020024BA5E0F11\u0002\r\n");
			Assert.Equal(Code(CfcNexTestErrorCodes.UnitDataSetPCBMissingField), RunStep(tcmd, "CfcNexTest.Tests.VerifyBlueToothMacAPKTemp", "PropertiesTimeoutInMilliSeconds=300"));
			// A bluetooth address that is not the unit's until the retry time runs out; a phone track id that is not the
			// unit's; a default alarm title that is the one the recipe rules out.
			NexTestCfcDataToolkit unitWithUlma1 = order;
			Phone("app:Bluetooth_MacAddress:GET_MAC_ADDRESS=BLUETOOTH_MAC_ADDRESS=00:24:BA:5E:0F:12");
			order = unitWithUlma1;
			Assert.Equal(Code(CfcNexTestErrorCodes.BLUETOOTH_MAC_MISMATCH), RunStep(tcmd, "CfcNexTest.Tests.VerifyBlueToothMacAPK", "PropertiesTimeoutInMilliSeconds=1"));
			Phone("app:VERSION:GET_SYSTEM_PROPERTY=RO.TRACKID=TRK2");
			Assert.Equal(Code(CfcNexTestErrorCodes.TrackIdMismatch), RunStep(tcmd, "CfcNexTest.Tests.VerifyTrackIdAPK"));
			Phone("app:ringtone:get_ringtone_type=" + string.Join(";", new[] { "RINGTONE", "NOTIFICATION", "ALARM" }.SelectMany(t => new[] { t + "_DEFAULT_URI=u", t + "_DEFAULT_PATH=p", t + "_DEFAULT_TITLE=" + t })));
			Assert.Equal("0", RunStep(tcmd, "CfcNexTest.Tests.VerifyRingtoneDefaultTitleSettings", "RingtoneTitleName=Ring", "AlarmTitleName=Alarm"));
			Assert.Equal(Code(CfcNexTestErrorCodes.AlarmTitleNameMismatch), RunStep(tcmd, "CfcNexTest.Tests.VerifyRingtoneDefaultTitleSettings", "RingtoneTitleName=Ring", "AlarmTitleName=ALARM"));
			Phone("nv:550");
			Assert.Equal("0 reading=4", RunStepReading($"1 NETWORK 127.0.0.1:{diag.Port}\n", "CfcNexTest.Tests.ReadIMEIFtm"));
			Phone("perso:1:02=02");
			Assert.Equal(Code(CfcNexTestErrorCodes.UnknownValueForLockLock), RunStep($"1 NETWORK 127.0.0.1:{diag.Port}\n", "CfcNexTest.Tests.CheckSubsidyLockState8992FTM"));
			Phone("panic:1:2=00");
			Assert.Equal(Code(CfcNexTestErrorCodes.PanicExistsAfterVerifyNoPanicTestRan), RunStep(tcmd, "CfcNexTest.Tests.VerifyNoPanic"));
			// Two aux engines (1 and 2) not ready: the status, their count and their numbers.
			Phone("reading:0FF0:03=01000200010002");
			Assert.Equal(Code(CfcNexTestErrorCodes.AUX_ENGINE_READY_FAILED), RunStep(tcmd, "CfcNexTest.Tests.AuxEngineReadyP2K"));

			// No phone on the DIAGNOSTIC path: the port does not open. A phone that is off leaves its port open and
			// answers nothing.
			Assert.Equal(Code(CfcNexTestErrorCodes.SerialPortConnectionFailed), RunStep(tcmd + $"1 DIAGNOSTIC {Path.Combine(dir, "none")}\n", "CfcNexTest.Tests.ConnectToDiagnosticSerialPort", "TimeoutInMilliseconds=100"));
			string both = SerialDiag();
			BaseTest.ReadTimeOutInMilliseconds = BaseTest.WriteTimeOutInMilliseconds = 2000;
			try
			{
				Phone("power=off");
				Assert.Equal(Code(CfcNexTestErrorCodes.ReadFail), RunStep(both, "CfcNexTest.Tests.ReadIMEIFtm"));
			}
			finally
			{
				BaseTest.ReadTimeOutInMilliseconds = BaseTest.WriteTimeOutInMilliseconds = 30000;
			}

			// adb's mkdir answers that the folder is there; the phone is off for adb; without a track id of the unit the fastboot steps ask the phone, which is not in fastboot.
			Phone("serial=TRK1", "file:/sdcard/DummyFolder/=");
			Assert.Equal(Code(CfcNexTestErrorCodes.SdCardPRESENT), RunStep("1 ADB TRK1\n", "CfcNexTest.Tests.ADBSDCardAbsence", "sdcPath=/sdcard"));
			Phone("serial=TRK1", "power=off");
			Assert.Equal("-7739824", RunStep("1 ADB TRK1\n", "CfcNexTest.Tests.ConnectToAdbPort", "TimeoutInMilliseconds=500"));
			order = null;
			Assert.Equal(Code(CfcNexTestErrorCodes.FastBootFailExecFBDevCmd), RunStep("1 ADB TRK1\n", "CfcNexTest.Tests.FastbootFormatPartition"));
		}
	}
}
