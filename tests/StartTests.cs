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

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		[Fact]
		public void StartLinksThePartsAndRunsTheSerialNumberProgrammingUseCase()
		{
			Directory.CreateDirectory(dir);
			string state = Path.Combine(dir, "phone-state.txt");
			File.Copy(Path.Combine(bin, "phone-state.txt"), state);
			Phone.TestCommandServer phone = new Phone.TestCommandServer(state, 0);
			Web.WebServer web = new Web.WebServer(Path.Combine(bin, "data", "web.xml"), Path.Combine(dir, "web-updates.log"), 0);
			SRP.SrpServer srp = new SRP.SrpServer(Path.Combine(bin, "srp-data"), Path.Combine(dir, "srp"));
			phone.Start();
			web.Start();
			srp.Start(0);
			File.WriteAllText(Path.Combine(dir, "pnpdevices.conf"), "1 NETWORK 127.0.0.1:" + phone.Port + "\n");
			try
			{
				File.WriteAllText(Path.Combine(dir, "answers.txt"), "Login=tech1:srp-tech1\n");
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "motoservice.exe") + "\" Program_DirectID 1") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
				start.EnvironmentVariables["MOTO_LOG"] = Path.Combine(dir, "start.log");
				start.EnvironmentVariables["MOTO_STORAGE"] = Path.Combine(dir, "storage");
				start.EnvironmentVariables["MOTO_ANSWERS"] = Path.Combine(dir, "answers.txt");
				start.EnvironmentVariables["PNP_DEVICES"] = Path.Combine(dir, "pnpdevices.conf");
				start.EnvironmentVariables["SRP_BASE_URL"] = srp.BaseUrl;
				start.EnvironmentVariables["CYVATEC_WEB_HOST"] = "http://127.0.0.1:" + web.Port;
				string output;
				int exitCode;
				using (Process program = Process.Start(start))
				{
					output = program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd();
					program.WaitForExit();
					exitCode = program.ExitCode;
				}
				Assert.True(exitCode == 0, output);
				string[] results = output.Split('\n').Where(line => !line.StartsWith("20")).Select(line => string.Join(" ", line.Split(new[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries))).Where(line => line.EndsWith(" Success")).ToArray();
				Assert.Equal(new[] { "ScanSerialNumberSetup Success", "FindActiveSerialNumberSetup Success", "SetOrderInfoSetup Success", "FullPowerOnCheck Success", "SetFactoryFlagsSetup Success" }, results);
				string startLog = File.ReadAllText(Path.Combine(dir, "start.log"));
				Assert.All(new[] { "CfcNexTest (EllaNo.Moto)", "PelvoMex (PelvoMex.Moto)", "torredex (TorreDex.Link.Moto)", "CyvaTec (CyvaTec.Torlalio)" }, link => Assert.Contains("Linked " + link, startLog));

				// The factory flags the run set are in the phone's factory element; the run's log is on the SRP server.
				Assert.Matches("seem:2726:1=0*[1-9A-F]", File.ReadAllText(state));
				string uploads = Path.Combine(dir, "srp", "logs", "Repairlog");
				Assert.True(SpinWait.SpinUntil(() => Directory.Exists(uploads) && Directory.GetFiles(uploads, "RSDNC_358240051111110_*_Log.json").Length == 1, 10000));
				string log = File.ReadAllText(Directory.GetFiles(uploads).Single());
				Assert.Contains("\"UseCase\": \"Program_DirectID\"", log);
				Assert.Contains("\"Result\": \"PASS\"", log);
			}
			finally
			{
				phone.Stop();
				web.Stop();
				srp.Dispose();
			}
		}
	}
}
