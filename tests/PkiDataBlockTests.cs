using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using CfcNexTest.PkiAccess;
using CfcNexTest.Tests;
using PnPDeviceManagement;
using testcommandsharp;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 003's factory-info, battery-helper, fixture and PKI steps against the phone stand-in (stubs/Phone,
	/// started on a free 127.0.0.1 port with its own state file and found through PNP_DEVICES) and the
	/// other stand-ins each test starts.
	/// </summary>
	[Collection("PnP")]
	public class PkiDataBlockTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "pkidb-" + Guid.NewGuid().ToString("N"));
		readonly string state;
		readonly Phone.TestCommandServer phone;

		public PkiDataBlockTests()
		{
			Directory.CreateDirectory(dir);
			// The program's pki proxy is made once, by its first pki step, with the token in place; its transport follows that token.
			LinkWebWithToken();
			CfcNexTest.PkiAccess.PkiServiceProxy.CreatePkiServiceProxy();
			Environment.SetEnvironmentVariable("HW_TOKEN", null);
			state = Path.Combine(dir, "phone-state.txt");
			File.WriteAllLines(state, new[] { "power=on", "imei=358240051111110", "meid=A0000031234567", "batt:gauge:5=4012" });
			phone = new Phone.TestCommandServer(state, 0);
			phone.Start();
			string devices = Path.Combine(dir, "pnpdevices.conf");
			File.WriteAllText(devices, $"1 NETWORK 127.0.0.1:{phone.Port}\n");
			Environment.SetEnvironmentVariable("PNP_DEVICES", devices);
			testcommandclass.MyManager = new PnPDeviceManager();
			testcommandclass.InitializePNPManager(1, null);
			SetProductAttributes.FactorySeemLocationInHex = "2726000100000080";
		}

		public void Dispose()
		{
			phone.Stop();
			Directory.Delete(dir, true);
		}

		[System.Runtime.InteropServices.DllImport("libdl.so.2")]
		static extern IntPtr dlopen(string file, int mode);

		static PkiDataBlockTests()
		{
			// The test host loads assemblies without their folder, so Mono would not find the native stand-ins beside them.
			dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libkernel32standin.so"), 0x102);
			BaseTest.WriteTimeOutInMilliseconds = 2000;
			BaseTest.ReadTimeOutInMilliseconds = 2000;
		}

		static T Step<T>(NexTestCfcDataToolkit data = null) where T : BaseTest, new()
		{
			return new T { CurrentPhoneUnitData = data, CurrentOrderData = data, CurrentPhoneIdentifiers = new PhoneIdentifiers() };
		}

		static int Run(BaseTest step)
		{
			ParametricDataStruct p = new ParametricDataStruct();
			return step.Execute("t", 1, null, ref p);
		}

		static NexTestCfcDataToolkit Order(string trackId)
		{
			NexTestCfcDataToolkit data = new NexTestCfcDataToolkit();
			foreach (string tag in new[] { "XCVR_MODEL=PT2041-1", "TOPTION=T1", "ASSEMBLY_VERSION=A1", "BOARD_VERSION=B2", "PCB_VERSION=P3", "BOARD_ASSEMBLY_PART=84C0001", "RADIO_DESCRIPTION=LTE NA" })
			{
				data.OrderInfo.KeyValueList[tag.Split('=')[0]] = tag.Split('=')[1];
			}
			data.UnitDataSet = new CfcDataSet("Unit_Data_Set", new[] { "TRACK_ID" });
			data.UnitDataSet.AddRow(new Dictionary<string, string> { { "TRACK_ID", trackId } });
			return data;
		}

		[Fact]
		public void FactoryInfoWrittenFromTheOrderReadsBackWithAValidChecksum()
		{
			Assert.Equal(0, Run(Step<ProgramInitialFactoryInfoP2K>(Order("ZY22TRK001"))));
			ReadTrackIdP2K read = Step<ReadTrackIdP2K>();
			Assert.Equal(0, Run(read));
			Assert.Equal("ZY22TRK001", read.TrackId);

			// The ten process bytes marked passed (0x80) and the checksum (last two bytes) made to match: CheckFTI accepts it.
			byte[] record = Pritatro.DraleBex.Conversions.Conversion.HexStringToByteArray(Seem());
			for (int i = 77; i < 87; i++)
			{
				record[i] = 0x80;
			}
			int sum = record.Take(126).Sum(b => b);
			record[126] = (byte)(sum >> 8);
			record[127] = (byte)sum;
			Seem(BitConverter.ToString(record).Replace("-", ""));
			Assert.Equal(0, CheckFti());

			// A changed byte of the record no longer matches its checksum.
			record[0] ^= 0x20;
			Seem(BitConverter.ToString(record).Replace("-", ""));
			Assert.Equal((int)CfcNexTestErrorCodes.CheckFTIChecksumNotVerified, CheckFti());
		}

		string Seem(string value = null)
		{
			string[] lines = File.ReadAllLines(state);
			if (value != null)
			{
				File.WriteAllLines(state, lines.Select(l => l.StartsWith("seem:2726:1=") ? "seem:2726:1=" + value : l));
			}
			return lines.Single(l => l.StartsWith("seem:2726:1=")).Substring(12);
		}

		static int CheckFti()
		{
			CheckFTIP2K check = Step<CheckFTIP2K>();
			check.IgnoreZeroPassAttempts = true;
			return Run(check);
		}

		[Fact]
		public void ChargingStopsOnAnExtenderBoardTooOldToCharge()
		{
			File.AppendAllLines(state, new[] { "reading:0001:000C=00000E10", "batt:gauge:0=20" });
			ExtenderBoard.Board board = new ExtenderBoard.Board(0, "3.1", new[] { 1 });
			board.Start();
			Environment.SetEnvironmentVariable("EXTENDER_BOARD", "127.0.0.1:" + board.Port);
			try
			{
				ChargeBatteryInline charge = Step<ChargeBatteryInline>();
				charge.MinimumBatteryGuageLevel = 40;
				charge.MinimumVoltageLevelmV = 3700;
				Assert.Equal((int)CfcNexTestErrorCodes.ChargeBatteryInlineUnsupported, Run(charge));
				Assert.True(CfcNexTest.Hardware.CfcPhoneDetector.IsBoardConnectedFor(1));
				Assert.False(CfcNexTest.Hardware.CfcPhoneDetector.IsBoardConnectedFor(2));
			}
			finally
			{
				Environment.SetEnvironmentVariable("EXTENDER_BOARD", null);
				board.Stop();
			}
		}

		[Fact]
		public void CheckPkiDongleFailsWithItsCodeWhenNoTokenIsPresent()
		{
			LinkWeb();
			Environment.SetEnvironmentVariable("HW_TOKEN", Path.Combine(dir, "no-token.txt"));
			try
			{
				CheckPkiDongle check = Step<CheckPkiDongle>();
				ParametricDataStruct p = new ParametricDataStruct();
				Assert.Equal((int)CfcNexTestErrorCodes.PkiServiceAccessFailure, check.Execute("t", 1, null, ref p));
				Assert.Equal("PkiServiceAccessFailure", p.ErrorMessage);
			}
			finally
			{
				Environment.SetEnvironmentVariable("HW_TOKEN", null);
			}
		}

		[Fact]
		public void MeidDataBlockIsSignedByTheDbsServiceAndWrittenToThePhone()
		{
			LinkWebWithToken();
			try
			{
				NexTestCfcDataToolkit data = new NexTestCfcDataToolkit { UnitDataSet = new CfcDataSet("Unit_Data_Set", new[] { "MEID", "USER_DEFINED2" }) };
				data.UnitDataSet.AddRow(new Dictionary<string, string> { { "MEID", "A0000031234567" }, { "USER_DEFINED2", "" } });
				ProgramMEIDDataBlock program = Step<ProgramMEIDDataBlock>(data);
				program.IsUlmaRequiredInDataBlockRequest = "no";
				program.ProgramFSGCarrierIDInDataBlockRequest = "no";
				ParametricDataStruct p = new ParametricDataStruct();
				Assert.Equal("0", program.Execute("t", 1, null, ref p) + p.ErrorMessage);

				// The phone holds the block with the new MEID (bytes reversed), signed: 32 bytes longer than the request.
				string signed = File.ReadAllLines(state).Single(l => l.StartsWith("datablock:000F=")).Substring(15);
				Assert.Contains("674523310000A000", signed);
				Assert.Equal("MEID_PROGRAMMED", data.UnitDataSet.GetRows()[0]["USER_DEFINED2"]);
			}
			finally
			{
				Environment.SetEnvironmentVariable("HW_TOKEN", null);
			}
		}

		[Fact]
		public void CidDataBlockFromFastbootIsSignedAndFlashedToThePhone()
		{
			string request = "0300" + new string('1', 32) + new string('0', 128) + "0004" + "0001" + "00F0" + "0001" + "0000" + new string('0', 16) + new string('0', 12) + "00000000";
			File.AppendAllLines(state, new[] { "serial=TST0001", "bootmode=fastboot", "oem:cid_prov_req=" + request });
			File.WriteAllText(Environment.GetEnvironmentVariable("PNP_DEVICES"), "1 ADB TST0001\n");
			Environment.SetEnvironmentVariable("PHONE_STATE", state);
			testcommandclass.MyManager = new PnPDeviceManager();
			testcommandclass.InitializePNPManager(1, null);
			LinkWebWithToken();
			try
			{
				NexTestCfcDataToolkit data = new NexTestCfcDataToolkit { UnitDataSet = new CfcDataSet("Unit_Data_Set", new[] { "MSN" }) };
				data.UnitDataSet.AddRow(new Dictionary<string, string> { { "MSN", "ZY22MSN001" } });
				ParametricDataStruct p = new ParametricDataStruct();
				Assert.Equal("0", Step<ProgramCIDViaFastbootMSN>(data).Execute("t", 1, null, ref p) + p.ErrorMessage);

				// The cid partition holds the signed block: the request and the service's 32-byte signature.
				Assert.EndsWith(":" + (request.Length / 2 + 32), File.ReadAllLines(state).Single(l => l.StartsWith("partition:cid=")));
			}
			finally
			{
				Environment.SetEnvironmentVariable("HW_TOKEN", null);
				Environment.SetEnvironmentVariable("PHONE_STATE", null);
			}
		}

		[Theory]
		[InlineData("TESTSERVER", typeof(PkiWebServiceTransport))]
		[InlineData("RA", typeof(PkiTlsServiceTransport))]
		public void PkiDataFromThePkiServiceIsProgrammedAndVerified(string sourceType, Type transport)
		{
			LinkWebWithToken(sourceType);
			// The proxy is made once per process with the transport of the token then in place: dropped, the first pki step makes it for this token.
			ProxyField.SetValue(null, null);
			global::Web.PkiTlsServer tls = transport == typeof(PkiTlsServiceTransport) ? StartPkiTlsServer() : null;
			try
			{
				NexTestCfcDataToolkit data = new NexTestCfcDataToolkit { UnitDataSet = new CfcDataSet("Unit_Data_Set", new[] { "MEID", "IMEI", "MSN", "RSD_LOG_ID" }) };
				data.UnitDataSet.AddRow(new Dictionary<string, string> { { "MEID", "" }, { "IMEI", "358240051111110" }, { "MSN", "" }, { "RSD_LOG_ID", "LOG7" } });
				ProgramPKI program = Step<ProgramPKI>(data);
				VerifyPKI verify = Step<VerifyPKI>();
				program.PkiKeyType = verify.PkiKeyType = "0A01";
				ParametricDataStruct p = new ParametricDataStruct();
				Assert.Equal("0 0 0", Run(Step<ConnectToPkiServer>()) + " " + program.Execute("t", 1, null, ref p) + p.ErrorMessage + " " + Run(verify));

				// The phone keeps the service's PKI data (status 0000) for the key type, served through the token's transport.
				Assert.StartsWith("pki:0A01" + new string('0', 60) + "=", File.ReadAllLines(state).Single(l => l.StartsWith("pki:0A01")));
				Assert.IsType(transport, typeof(PkiServiceProxy).GetField("pkiTransport", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PkiServiceProxy.CreatePkiServiceProxy()));
			}
			finally
			{
				tls?.Stop();
				ProxyField.SetValue(null, null);
				Environment.SetEnvironmentVariable("HW_TOKEN", null);
			}
		}

		/// <summary>
		/// A phone whose PKI serial carries its uid (I+U, the 15-digit serial, the uid) is checked against the unit's serial: PKI
		/// data is programmed on the unit's own phone and not on another's.
		/// </summary>
		[Fact]
		public void PkiDataIsProgrammedOnlyOnThePhoneWhoseUidSerialIsTheUnits()
		{
			LinkWebWithToken();
			try
			{
				foreach (string serial in new[] { "358240051111119", "358240051111110" })
				{
					File.WriteAllLines(state, new[] { "power=on", "imei=I+U" + serial + "01BUILD00000000001" });
					NexTestCfcDataToolkit data = new NexTestCfcDataToolkit { UnitDataSet = new CfcDataSet("Unit_Data_Set", new[] { "MEID", "IMEI", "MSN", "RSD_LOG_ID" }) };
					data.UnitDataSet.AddRow(new Dictionary<string, string> { { "MEID", "" }, { "IMEI", "358240051111110" }, { "MSN", "" }, { "RSD_LOG_ID", "LOG7" } });
					ProgramPKI program = Step<ProgramPKI>(data);
					program.PkiKeyType = "0A01";
					ParametricDataStruct p = new ParametricDataStruct();
					Assert.Equal(0, Run(Step<ConnectToPkiServer>()));
					Assert.Equal(serial == "358240051111110" ? 0 : (int)CfcNexTestErrorCodes.PkiSerialNumberMismatch, program.Execute("t", 1, null, ref p));
					Assert.Equal(serial == "358240051111110", File.ReadAllLines(state).Any(l => l.StartsWith("pki:0A01" + new string('0', 60) + "=")));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("HW_TOKEN", null);
			}
		}

		static readonly FieldInfo ProxyField = typeof(PkiServiceProxy).GetField("pkiserviceproxy", BindingFlags.NonPublic | BindingFlags.Static);

		/// <summary>
		/// The PKI/DBS TLS stand-in on the ports of the pki service section; the station trusts its certificate as its
		/// PKI server's CA, in Mono's user trust store (SslStream without a callback checks the chain against it).
		/// </summary>
		static global::Web.PkiTlsServer StartPkiTlsServer()
		{
			string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pki-standin");
			global::Web.PkiTlsServer.Certificate(folder);
			using (Process sync = Process.Start(new ProcessStartInfo("cert-sync", "--user pki.pem") { WorkingDirectory = folder, UseShellExecute = false }))
			{
				sync.WaitForExit();
			}
			TlsPkiServiceElement ports = ((PkiServiceSection)ConfigurationManager.GetSection(PkiServiceProxy.WebPkiServiceSectionName)).TlsPkiService;
			global::Web.PkiTlsServer server = new global::Web.PkiTlsServer(WebTests.Server, folder, int.Parse(ports.PkiPort), int.Parse(ports.DbsPort));
			server.Start();
			return server;
		}

		/// <summary>
		/// The parts linked by the executive against the web stand-in, with the token given.
		/// </summary>
		void LinkWebWithToken(string sourceType = "TESTSERVER")
		{
			string token = Path.Combine(dir, "token.txt");
			File.WriteAllLines(token, new[] { "id=TOKEN-0001", "key=245f8c1126b98e95012b3176a69e35ab0ff97ea8418827795ae26079c3aae3bb", "ip=127.0.0.1", "location=XWRH", "source_type=" + sourceType, "bench_id=XWRHRA-0001" });
			Environment.SetEnvironmentVariable("HW_TOKEN", token);
			LinkWeb();
		}

		static void LinkWeb()
		{
			Environment.SetEnvironmentVariable("CYVATEC_WEB_HOST", "http://127.0.0.1:" + WebTests.Server.Port);
			NexTest.Host.Link();
		}
	}
}
