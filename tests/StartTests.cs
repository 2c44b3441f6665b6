using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The start as a user runs it: motoservice.exe as a process of its own (the links it sets are
	/// static), unattended, against the phone, web and SRP stand-ins.
	/// </summary>
	public class StartTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
		readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
		readonly string state;
		readonly Phone.TestCommandServer phone;
		readonly Web.WebServer web;
		readonly SRP.SrpServer srp;

		public StartTests()
		{
			Directory.CreateDirectory(dir);
			state = Path.Combine(dir, "phone-state.txt");
			File.Copy(Path.Combine(bin, "phone-state.txt"), state);
			phone = new Phone.TestCommandServer(state, 0);
			web = new Web.WebServer(Path.Combine(bin, "data", "web.xml"), Path.Combine(dir, "web-updates.log"), 0);
			srp = new SRP.SrpServer(Path.Combine(bin, "srp-data"), Path.Combine(dir, "srp"));
			phone.Start();
			web.Start();
			srp.Start(0);
			File.WriteAllText(Path.Combine(dir, "pnpdevices.conf"), "1 NETWORK 127.0.0.1:" + phone.Port + "\n");
			File.WriteAllText(Path.Combine(dir, "answers.txt"), "Login=tech1:srp-tech1\n");
		}

		public void Dispose()
		{
			phone.Stop();
			web.Stop();
			srp.Dispose();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Runs the use case on port 1; the step result lines it printed, and the log it uploaded.
		/// </summary>
		string[] Run(string useCase, int expectedExitCode, out string uploadedLog)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "motoservice.exe") + "\" " + useCase + " 1") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			start.EnvironmentVariables["MOTO_LOG"] = Path.Combine(dir, "start.log");
			start.EnvironmentVariables["MOTO_STORAGE"] = Path.Combine(dir, "storage");
			start.EnvironmentVariables["MOTO_ANSWERS"] = Path.Combine(dir, "answers.txt");
			start.EnvironmentVariables["PNP_DEVICES"] = Path.Combine(dir, "pnpdevices.conf");
			start.EnvironmentVariables["SRP_BASE_URL"] = srp.BaseUrl;
			start.EnvironmentVariables["CYVATEC_WEB_HOST"] = "http://127.0.0.1:" + web.Port;
			using (Process program = Process.Start(start))
			{
				string output = program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd();
				program.WaitForExit();
				Assert.True(program.ExitCode == expectedExitCode, output);
				string uploads = Path.Combine(dir, "srp", "logs", "Repairlog");
				Assert.True(SpinWait.SpinUntil(() => Directory.Exists(uploads) && Directory.GetFiles(uploads).Length > 0, 10000), output);
				uploadedLog = File.ReadAllText(Directory.GetFiles(uploads, "RSDNC_358240051111110_*_Log.json").Single());
				return output.Split('\n').Where(line => !line.StartsWith("20")).Select(line => string.Join(" ", line.Split(new[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries)))
					.Where(line => line.EndsWith(" Success") || line.Contains(" Error")).ToArray();
			}
		}

		[Fact]
		public void StartLinksThePartsAndRunsTheSerialNumberProgrammingUseCase()
		{
			string log;
			Assert.Equal(new[] { "ScanSerialNumberSetup Success", "FindActiveSerialNumberSetup Success", "SetOrderInfoSetup Success", "FullPowerOnCheck Success", "ReReadDeviceSetup Success", "SetFactoryFlagsSetup Success", "DisplayBarcodeSetup Success" }, Run("Program_DirectID", 0, out log));
			string startLog = File.ReadAllText(Path.Combine(dir, "start.log"));
			Assert.All(new[] { "CfcNexTest (EllaNo.Moto)", "PelvoMex (PelvoMex.Moto)", "torredex (TorreDex.Link.Moto)", "CyvaTec (CyvaTec.Torlalio)" }, link => Assert.Contains("Linked " + link, startLog));
			// The factory flags the run set are in the phone's factory element; the run is on the SRP server.
			Assert.Matches("seem:2726:1=0*[1-9A-F]", File.ReadAllText(state));
			Assert.Contains("\"UseCase\": \"Program_DirectID\"", log);
			Assert.Contains("\"Result\": \"PASS\"", log);
			Assert.True(File.Exists(Path.Combine(dir, "storage", "Images", "Device 1 Serial Number 358240051111110.png")));
		}

		/// <summary>
		/// Same-SN programming of a new board: the old board's serial number, fetched for the scanned one,
		/// names the station's customization data; a scanned number without an old board stops the run.
		/// </summary>
		[Theory]
		[InlineData("490154203237518", 0, "ScanSerialNumberSetup Success,FindActiveSerialNumberSetup Success,SerialNumberFetchSetup Success,SetOrderInfoSetup Success,FullPowerOnCheck Success,ReReadDeviceSetup Success,SetFactoryFlagsSetup Success,DisplayBarcodeSetup Success")]
		[InlineData("358240051111110", 1, "ScanSerialNumberSetup Success,FindActiveSerialNumberSetup Success,SerialNumberFetchSetup ErrorStop")]
		public void SameSerialNumberProgrammingFetchesTheOldBoardsCustomization(string scanned, int exitCode, string steps)
		{
			Directory.CreateDirectory(Path.Combine(dir, "storage", "Customizations", "ZY22467890"));
			File.WriteAllText(Path.Combine(dir, "storage", "Customizations", "ZY22467890", "customization.xml"), "<customization />");
			File.AppendAllText(Path.Combine(dir, "answers.txt"), "Enter Serial Number for Device 0=" + scanned + "\n");
			string log;
			Assert.Equal(steps.Split(','), Run("Program_PCB_Self_Transfer", exitCode, out log));
		}

		[Fact]
		public void AStepThatRefusesStopsTheRunWhichIsLoggedAsFailed()
		{
			string log;
			Assert.Equal(new[] { "ScanSerialNumberSetup Error: Board Swap is not enabled for this account" }, Run("BoardSwap", 1, out log));
			Assert.Contains("\"Result\": \"FAIL\"", log);
		}
	}
}
