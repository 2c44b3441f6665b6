using System;
using System.IO;
using IMoto;
using MotoService;
using PnPDeviceManagement;
using testcommandsharp;
using TorreDex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 004's TestCommand and factory-flag steps against the phone stand-in (stubs/Phone), reached
	/// through 003's PnP manager as in PnPPhoneTests.
	/// </summary>
	public class TorreDexPhoneTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "torredex-phone-" + Guid.NewGuid().ToString("N"));
		readonly Device device = new Device(1, 0);
		readonly Phone.TestCommandServer phone;

		public TorreDexPhoneTests()
		{
			NexTest.Host.Link();
			Directory.CreateDirectory(dir);
			string state = Path.Combine(dir, "phone-state.txt");
			// The IMEI 351234567890124 as the phone's NV item holds it (length, type nibble, swapped digit pairs), the MEID A0000031234567 (bytes reversed).
			File.WriteAllLines(state, new[] { "power=on", "version:FFFF=R1.2.3", "prop:ro.build.version.full=Blur_Version.30.11", "reading:0FF0:0226=022600083A15325476981042",
				"reading:0FF0:0797=079700674523310000A0", "seem:2726:1=" + new string('0', 256) });
			phone = new Phone.TestCommandServer(state, 0);
			phone.Start();
			File.WriteAllText(Path.Combine(dir, "pnpdevices.conf"), $"1 NETWORK 127.0.0.1:{phone.Port}\n");
			Environment.SetEnvironmentVariable("PNP_DEVICES", Path.Combine(dir, "pnpdevices.conf"));
			testcommandclass.MyManager = new PnPDeviceManager();
			testcommandclass.InitializePNPManager(1, null);
		}

		public void Dispose()
		{
			phone.Stop();
			Directory.Delete(dir, true);
		}

		[Fact]
		public void TestCommandReadsImeiMeidVersionAndPropertyAndKeepsTheFactoryFlag()
		{
			TestCommand phoneCommands = new TestCommand();
			phoneCommands.Connect(device, testcommandclass.MyManager);
			Assert.Equal("351234567890124", phoneCommands.Imei("0226"));
			Assert.Equal("A0000031234567", phoneCommands.Meid("0797"));
			Assert.Equal("R1.2.3", phoneCommands.Version("FFFF"));
			Assert.Equal("Blur_Version.30.11", phoneCommands.Property("ro.build.version.full"));
			phoneCommands.WriteFlags(DeviceFlags.FilePhoneHalt);
			Assert.Equal(DeviceFlags.FilePhoneHalt, phoneCommands.ReadFlags());
			phoneCommands.WriteFlags(DeviceFlags.None);
			Assert.Equal(DeviceFlags.None, phoneCommands.ReadFlags());
		}

		[Fact]
		public void FactoryFlagStepsSetAndClearTheFlagTestCommandReads()
		{
			TestCommand phoneCommands = new TestCommand();
			phoneCommands.Connect(device, testcommandclass.MyManager);
			Assert.Equal(StepResult.Success, SetupTest.CreateTest("SetFactoryFlagsSetup", null).Run(device, new Cache()));
			Assert.Equal(DeviceFlags.FilePhoneHalt, phoneCommands.ReadFlags());
			Assert.Equal(StepResult.Success, SetupTest.CreateTest("ClearFactoryFlagsSetup", null).Run(device, new Cache()));
			Assert.Equal(DeviceFlags.None, phoneCommands.ReadFlags());
		}
	}
}
