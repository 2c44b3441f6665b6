using System;
using System.Diagnostics;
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
			NexTest.Host.Link();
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

		/// <summary>
		/// Starts the phone stand-in; the pnpdevices.conf that names it on port 1.
		/// </summary>
		string StartPhone()
		{
			string state = Path.Combine(dir, "phone-state.txt");
			File.WriteAllLines(state, new[] { "serial=TST0001", "power=on", "seem:0226:1=083A85420015111101" });
			phone = new Phone.TestCommandServer(state, 0);
			phone.Start();
			string devices = Path.Combine(dir, "pnpdevices.conf");
			File.WriteAllText(devices, $"1 NETWORK 127.0.0.1:{phone.Port}\n");
			return devices;
		}

		[Fact]
		public void ExampleRecipeRunsItsStepsAgainstThePhoneInOrder()
		{
			Environment.SetEnvironmentVariable("PNP_DEVICES", StartPhone());
			testcommandclass.MyManager = new PnPDeviceManager();
			Environment.SetEnvironmentVariable("VIRTUAL_MODE", "YES");

			string[] lines = Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.recipe"), out bool passed);
			Assert.True(passed, string.Join("\n", lines));
			Assert.Equal(new[] { "SET_PRODUCT_ATTRIBUTES\t0", "IS_DEVICE_CONNECTED\t0", "READ_IMEI\t0", "SETTLE\t0", "WAIT_FOR_UNPROGRAMMED_IMEI\tSKIP" },
				lines.Skip(2).Select(l => string.Join("\t", l.Split('\t').Take(2))));
			Assert.Equal(new[] { "equipment TCMD: OnLine", "equipment AUDIO: OnLine" }, lines.Take(2));

			// A phone whose IMEI element was never programmed: the waiting test runs.
			File.WriteAllLines(Path.Combine(dir, "phone-state.txt"), new[] { "serial=TST0001", "power=on" });
			lines = Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.recipe"), out passed);
			Assert.Contains("WAIT_FOR_UNPROGRAMMED_IMEI\t0", lines.Select(l => string.Join("\t", l.Split('\t').Take(2))));
		}

		/// <summary>
		/// A step that throws out of Execute fails with the exception's text and the run goes on; the port's USB
		/// serial number (its ADB line) is that of every interface, the test-command one listed first too.
		/// </summary>
		[Fact]
		public void AThrowingStepFailsAndTheRunReadsThePortsUsbSerialNumberNext()
		{
			string devices = StartPhone(), recipe = Path.Combine(dir, "throw.recipe");
			File.AppendAllText(devices, "1 ADB TST0001\n");
			Environment.SetEnvironmentVariable("PNP_DEVICES", devices);
			testcommandclass.MyManager = new PnPDeviceManager();
			File.WriteAllText(recipe, "<Recipe xmlns='http://www.pritatro.com/globaltest/nextest2010/cfcrecipe'><RecipeSections><MainEntry>" +
				"<Test><TestName>BLOW</TestName><ApiToExecute>CfcNexTest.Tests.BlowQcomCacheFusesViaFastboot</ApiToExecute><StopOnFail>false</StopOnFail></Test>" +
				"<Test><TestName>USB_TRACK_ID</TestName><ApiToExecute>CfcNexTest.Tests.ReadTrackIdFromUsbDescriptor</ApiToExecute></Test></MainEntry></RecipeSections></Recipe>");

			string[] lines = Run(recipe, out bool passed);
			Assert.False(passed);
			Assert.StartsWith("BLOW\t-7738810\t", lines[0]);
			Assert.Contains("error=ArgumentException: ", lines[0]);
			Assert.StartsWith("USB_TRACK_ID\t0\t", lines[1]);
		}

		/// <summary>
		/// NexTest.exe as its own process (unattended, no login answered) lights port 1's board green after a
		/// passing run, on the LED controller stand-in's pseudo-terminal (with the modem lines it lacks preloaded).
		/// </summary>
		[Fact]
		public void APassingRunLightsThePortsBoardGreenOnTheLedController()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory, leds = Path.Combine(bin, "..", "..", "..", "..", "stubs", "LedController");
			string link = Path.Combine(dir, "led-port"), ledState = Path.Combine(dir, "led-state.txt");
			ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "NexTest.exe")}\" run \"{Path.Combine(bin, "example.recipe")}\" 1") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
			start.EnvironmentVariables["PNP_DEVICES"] = StartPhone();
			start.EnvironmentVariables["VIRTUAL_MODE"] = "YES";
			start.EnvironmentVariables["MOTO_ANSWERS"] = Path.Combine(dir, "answers.txt");
			start.EnvironmentVariables["LD_PRELOAD"] = Path.GetFullPath(Path.Combine(leds, "libptymodemlines.so"));
			start.EnvironmentVariables["LED_CONTROLLER_PORT"] = link;
			using (Process device = Process.Start(new ProcessStartInfo(Path.Combine(leds, "ledcontroller"), $"\"{link}\" \"{ledState}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				try
				{
					device.StandardOutput.ReadLine();
					using (Process run = Process.Start(start))
					{
						string output = run.StandardOutput.ReadToEnd();
						run.WaitForExit();
						Assert.True(run.ExitCode == 0 && output.Contains("led GREEN 0"), output);
					}
					Assert.Equal(new[] { "board01=GREEN ON" }, File.ReadAllLines(ledState));
				}
				finally
				{
					device.Kill();
				}
			}
		}
	}
}
