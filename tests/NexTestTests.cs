using System;
using System.IO;
using System.Linq;
using PnPDeviceManagement;
using testcommandsharp;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The test executive stand-in (stubs/NexTest) running the shipped example CFC recipe against
	/// the phone stand-in.
	/// </summary>
	public class NexTestTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "nextest-" + Guid.NewGuid().ToString("N"));
		readonly PnPDeviceManager previousManager = testcommandclass.MyManager;
		Phone.TestCommandServer phone;

		public NexTestTests()
		{
			new EllaNo.Moto().SetStatic(new MotoService.Loader(AppDomain.CurrentDomain.BaseDirectory));
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			phone?.Stop();
			testcommandclass.MyManager = previousManager;
			Environment.SetEnvironmentVariable("PNP_DEVICES", null);
			Environment.SetEnvironmentVariable("VIRTUAL_MODE", null);
			Moto.File.StorageDirName = Moto.File.StorageDirName;
			Directory.Delete(dir, true);
		}

		string[] Run(string recipe, out bool passed)
		{
			StringWriter output = new StringWriter();
			passed = NexTest.Host.Run(recipe, 1, output);
			return output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => l.Contains("\t") || l.StartsWith("equipment")).ToArray();
		}

		[Fact]
		public void ExampleRecipeRunsItsStepsAgainstThePhoneInOrder()
		{
			string state = Path.Combine(dir, "phone-state.txt");
			File.WriteAllLines(state, new[] { "serial=TST0001", "power=on", "seem:0226:1=083A85420015111101" });
			phone = new Phone.TestCommandServer(state, 0);
			phone.Start();
			string devices = Path.Combine(dir, "pnpdevices.conf");
			File.WriteAllText(devices, $"1 NETWORK 127.0.0.1:{phone.Port}\n");
			Environment.SetEnvironmentVariable("PNP_DEVICES", devices);
			testcommandclass.MyManager = new PnPDeviceManager();
			Environment.SetEnvironmentVariable("VIRTUAL_MODE", "YES");

			string[] lines = Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.recipe"), out bool passed);
			Assert.True(passed, string.Join("\n", lines));
			Assert.Equal(new[] { "SET_PRODUCT_ATTRIBUTES\t0", "IS_DEVICE_CONNECTED\t0", "READ_IMEI\t0", "SETTLE\t0", "WAIT_FOR_UNPROGRAMMED_IMEI\tSKIP" },
				lines.Skip(2).Select(l => string.Join("\t", l.Split('\t').Take(2))));
			Assert.Equal(new[] { "equipment TCMD: OnLine", "equipment AUDIO: OnLine" }, lines.Take(2));
		}
	}
}
