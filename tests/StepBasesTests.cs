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
	/// 003's steps on the shared bases (ADBSHELL over adb, Fastboot over the native fastboot library,
	/// QMSL over the QMSL library) against the phone stand-in: its state file (adb stand-in and the
	/// fastboot stand-in library) and its diag server (QMSL), found through the device settings file.
	/// </summary>
	[Collection("PnP")]
	public class StepBasesTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "stepbases-" + Guid.NewGuid().ToString("N"));
		readonly string state;
		readonly Phone.DiagServer diag;
		readonly PhoneIdentifiers ids = new PhoneIdentifiers { UsbSerialNumber = "TST0001" };
		readonly NexTestCfcDataToolkit unit = new NexTestCfcDataToolkit();
		readonly PnPDeviceManager previousManager = testcommandclass.MyManager;

		public StepBasesTests()
		{
			NexTest.Host.Link();
			Directory.CreateDirectory(dir);
			state = Path.Combine(dir, "phone-state.txt");
			File.WriteAllLines(state, new[] { "serial=TST0001", "power=on", "bootmode=fastboot", "prop:ro.product.sw.internal.version=STAND_1.0",
				"prop:ro.serialno=TST0001", "getvar:cid=0x0032", "utag:carrier=retail", "nv:550=083A854200151111010000" });
			diag = new Phone.DiagServer(state, 0);
			diag.Start();
			File.WriteAllText(Path.Combine(dir, "pnpdevices.conf"), "1 ADB TST0001\n1 DIAGNOSTIC COM9\n1 BLANKFLASH COM9\n");
			Environment.SetEnvironmentVariable("PNP_DEVICES", Path.Combine(dir, "pnpdevices.conf"));
			Environment.SetEnvironmentVariable("PHONE_STATE", state);
			Environment.SetEnvironmentVariable("QMSL_COM9", "127.0.0.1:" + diag.Port);
			testcommandclass.MyManager = new PnPDeviceManager();
			testcommandclass.InitializePNPManager(1, null);
			SetProductAttributes.AdbExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe");
		}

		public void Dispose()
		{
			diag.Stop();
			testcommandclass.MyManager = previousManager;
			foreach (string name in new[] { "PNP_DEVICES", "PHONE_STATE", "QMSL_COM9" })
			{
				Environment.SetEnvironmentVariable(name, null);
			}
			Directory.Delete(dir, true);
		}

		int Run(BaseTest step, out ParametricDataStruct result)
		{
			step.CurrentPhoneIdentifiers = ids;
			step.CurrentPhoneUnitData = unit;
			result = new ParametricDataStruct();
			return step.Execute("step", 1, null, ref result);
		}

		int Run(BaseTest step)
		{
			return Run(step, out ParametricDataStruct result);
		}

		string Phone(string key)
		{
			return File.ReadAllLines(state).Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).SingleOrDefault();
		}

		[Fact]
		public void AdbShellStepsReadAndVerifyThePhonesProperties()
		{
			Assert.Equal(0, Run(new ReadSwVersionADB(), out ParametricDataStruct read));
			Assert.Equal("STAND_1.0", read.TestTextValue);
			ids.ScannedTrackId = "TST0001";
			Assert.Equal(0, Run(new VerifyScannedTrackidADB { Command = "shell getprop ro.serialno", TrackIDLength = 7 }));
			ids.ScannedTrackId = "TST0002";
			Assert.Equal((int)CfcNexTestErrorCodes.TrackIdMismatchError, Run(new VerifyScannedTrackidADB { Command = "shell getprop ro.serialno", TrackIDLength = 7 }));
		}

		[Fact]
		public void FastbootStepsGetvarOemAndFlashThePhone()
		{
			Assert.Equal(0, Run(new FastBootVerifyCID { CIDVariable = "cid", ExpectedCIDValue = "0x0032" }));
			Assert.Equal(0, Run(new FastbootVerifyUTAG { OemCommand = "config carrier", ExpectedOemResponse = "retail" }));

			string image = Path.Combine(dir, "boot.img");
			File.WriteAllBytes(image, new byte[1234]);
			unit.DownloadSet = new CfcDataSet("Download_Set", new[] { "CATEGORY", "FILE_NAME", "FILE_PATH", "VERSION", "COMMENT" });
			unit.DownloadSet.AddRow(new Dictionary<string, string> { { "CATEGORY", "BOOT" }, { "FILE_NAME", image }, { "FILE_PATH", "" }, { "VERSION", "" }, { "COMMENT", "boot" } });
			Assert.Equal(0, Run(new FastBootFlashSingleFile { columnvalue = "BOOT" }));
			Assert.Equal("boot.img:1234", Phone("partition:boot"));
		}

		[Fact]
		public void FastbootStepsFailWithTheirOwnCodesOnOtherValuesOrAnotherPhone()
		{
			Assert.Equal((int)CfcNexTestErrorCodes.CIDValueVerificationFailed, Run(new FastBootVerifyCID { CIDVariable = "cid", ExpectedCIDValue = "0x00FF" }));
			Assert.Equal((int)CfcNexTestErrorCodes.UtagValueMismatch, Run(new FastbootVerifyUTAG { OemCommand = "config carrier", ExpectedOemResponse = "vzw" }));
			File.WriteAllText(Path.Combine(dir, "pnpdevices.conf"), "1 ADB OTHER0001\n");
			testcommandclass.MyManager = new PnPDeviceManager();
			testcommandclass.InitializePNPManager(1, null);
			Assert.Equal((int)CfcNexTestErrorCodes.FastBootCommunicationError, Run(new FastbootVerifyUTAG { OemCommand = "config carrier", ExpectedOemResponse = "retail", nMaxTestCounter = 0 }));
			// A failed read of the powerup check is no empty value: the step fails with the read's code.
			Assert.Equal((int)CfcNexTestErrorCodes.FastBootCommunicationError, Run(new VerifyPowerupCheckFastboot { OemCommand = "config powerup_check", nMaxTestCounter = 0 }));
		}

		[Fact]
		public void QmslStepsReadTheImeiWriteTheTrackIdSyncAndCopyTheEfsAndResetOverFirehose()
		{
			QMSLReadIMEI read = new QMSLReadIMEI();
			Assert.Equal(0, Run(read));
			Assert.Equal("358240051111110", read.IMEI);

			ids.ScannedTrackId = "TRK0000001";
			Assert.Equal(0, Run(new QMSLProgramTrackID()));
			Assert.Equal(0, Run(new QMSLVerifyScannedTrackid()));
			ids.ScannedTrackId = "TRK0000002";
			Assert.Equal((int)CfcNexTestErrorCodes.TrackIDMissMatch, Run(new QMSLVerifyScannedTrackid()));

			File.AppendAllLines(state, new[] { "file:/nv/item_files/stand=AAEC" });
			Assert.Equal(0, Run(new QMSLEFS2Sync()));
			Assert.Equal(0, Run(new QMSLEFS2MakeGoldenCopy()));
			Assert.Equal("AAEC", Phone("efs:golden:/nv/item_files/stand"));
			// The default dual IMEI is 14 zero digits: the last nibble is the filler.
			Assert.Equal(0, Run(new QMSLProgramDefaultDualIMEI()));
			Assert.StartsWith("080A000000000000F000", Phone("nv:550:1"));
			// Switched to emergency download, where the firehose reset starts the phone.
			Assert.Equal(0, Run(new QMSLSwitchTo9008()));
			Assert.Equal(0, Run(new QMSLFireHoseReset()));
			Assert.Equal("normal", Phone("bootmode"));
		}
	}
}
