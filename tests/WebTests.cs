using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Text;
using IMoto;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 001's IWeb (CyvaTec.Web, linked to the program's loader by a MotoWrapper for "Torlalio" as the start does) against
	/// the web stand-in (stubs/Web) on a free 127.0.0.1 port and the token stand-in (stubs/Token).
	/// </summary>
	public class WebTests
	{
		const string Sn = "351234567890123";
		const string Unknown = "359999999999999";
		static readonly string Updates = Path.GetTempFileName();

		internal static readonly global::Web.WebServer Server = new global::Web.WebServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "web.xml"), Updates, 0);
		internal static readonly ILoader Loader = ProgramLoader();

		static WebTests()
		{
			Server.Start();
		}

		/// <summary>
		/// The link is process-wide (the start's test links it too): each test links it to this loader.
		/// </summary>
		public WebTests()
		{
			Environment.SetEnvironmentVariable("CYVATEC_WEB_HOST", "http://127.0.0.1:" + Server.Port);
			var link = new TorlalioWrapper();
			link.LoadFrom(typeof(CyvaTec.Web).Assembly);
			link.SetStatic(Loader);
		}

		/// <summary>
		/// The program's loader, with a back end (IRsd) that names the station and hands out SOA tokens.
		/// </summary>
		static ILoader ProgramLoader()
		{
			var loader = new MotoService.Loader(AppDomain.CurrentDomain.BaseDirectory);
			IRsd rsd = Fake<IRsd>((m, a) =>
			{
				if (m.Name == "GetStationDescriptor") return new StationDescriptor("MASC0001", "bench");
				a[1] = "3600";
				return "soa-" + a[0];
			});
			return Fake<ILoader>((m, a) => m.IsGenericMethod && m.GetGenericArguments()[0] == typeof(IRsd) ? rsd : m.Invoke(loader, a));
		}

		internal class TorlalioWrapper : TorneTo.MotoWrapper
		{
			public TorlalioWrapper() { WrappedTypeName = "Torlalio"; }
		}

		static IWeb NewWeb()
		{
			IWeb web = new CyvaTec.Web();
			web.Login = new Login("tech1", "secret");
			return web;
		}

		[Fact]
		public void WarrantyUnlockWhisperAndBoardSwapComeFromTheServersRecords()
		{
			IWeb web = NewWeb();
			Assert.Equal("PT2041-4", web.WarrantyRequest(Sn)["model"]);
			var unlock = web.UnlockRequest(Sn);
			Assert.Equal("73910248", unlock[UnlockCode.CodeType.APC].Code);
			Assert.Equal("5512 9087 3311 4420", unlock[UnlockCode.CodeType.AKey1].Code);
			Assert.False(unlock.ContainsKey(UnlockCode.CodeType.AKey2));
			Assert.Equal("9F3A61C2E07B54D18A2C0E6F3B7D9A41", web.WhisperRequest(Sn));
			var swap = web.BoardSwapRequest(Sn);
			Assert.Equal("351234567890131", swap[UnlockCode.CodeType.NewSerialNumber].Code);
			Assert.Equal("81120935", swap[UnlockCode.CodeType.D_Key].Code);
			Assert.Equal("4417 2290 1188 0031", swap[UnlockCode.CodeType.A_Key1].Code);
			Assert.Contains("boardSwapService", File.ReadAllText(Updates));
		}

		[Fact]
		public void SigningSendsTheTokenSignedBlockAndReturnsTheServersSignature()
		{
			IWeb web = NewWeb();
			byte[] pki = web.PkiRequest(Sn, "Janus3014", "ABCD", "LOG1");
			Assert.StartsWith("PKI;Janus3014;" + Sn + ";ABCD", Encoding.ASCII.GetString(pki));
			Assert.Equal("PKI;Janus3014;351234567890123;ABCD".Length + 32, pki.Length);

			byte[] signed = new CyvaTec.HardwareToken().BuildDbsMessage(new byte[] { 1, 2, 3 }, "tech1");
			string serverId, message;
			int error;
			byte[] block = web.DbsRequest("127.0.0.1", "CFC", "0x01", true, "000000000000000", Sn, "0x00", signed, "LOG2", out serverId, out error, out message);
			Assert.Equal(new byte[] { 1, 2, 3 }, block.Take(3));
			Assert.StartsWith("TXN", serverId);
			Assert.Equal(0, error);

			signed[signed.Length - 40] ^= 1;
			Assert.Throws<WebException>(() => web.DbsRequest("127.0.0.1", "CFC", "0x01", true, Sn, Sn, "0x00", signed, "LOG4", out serverId, out error, out message));
		}

		[Fact]
		public void ProcessLogAndUnitDataUpdatesAreRecorded()
		{
			IWeb web = NewWeb();
			string serverId, message;
			int error;
			byte[] signed = new CyvaTec.HardwareToken().BuildDbsMessage(new byte[] { 9 }, "tech1");
			web.DbsRequest("127.0.0.1", "CFC", "0x01", true, Sn, Sn, "0x00", signed, "LOG5", out serverId, out error, out message);
			web.ProcessLogUpdate(Sn, serverId, true);
			Assert.Contains("updateProcessLog IMEI=" + Sn + ";MASCID=MASC0001;clientIP=127.0.0.1;status=PASS", File.ReadAllText(Updates));
			Assert.Contains("8028", Assert.Throws<WebException>(() => web.ProcessLogUpdate(Sn, "TXN-NONE", false)).Message);

			web.UpdUpdate(Sn, new SortedList<UpdDataType, string> { { UpdDataType.Icc, "8901410321111851072" }, { UpdDataType.Gbl, "1" } });
			Assert.Contains("gblStatus=1;gpsStatus=;iccid=8901410321111851072", File.ReadAllText(Updates));
			Assert.Throws<NotSupportedException>(() => web.UpdUpdate(Sn, new SortedList<UpdDataType, string> { { UpdDataType.Imei, Sn } }));

			web.ServiceCentral("WO1", Sn, "1.0", "1.1", "F1", "F2", new DateTime(2026, 1, 2), new DateTime(2026, 1, 3), StepResult.Passed, "ok");
			Assert.Contains("postRepairToolsData flexVersionIn=F1;flexVersionOut=F2;serialNumber=" + Sn + ";serialNumberType=IMEI", File.ReadAllText(Updates));
		}

		[Fact]
		public void PcbaSerialsAreDispatchedFetchedAndSwapped()
		{
			IWeb web = NewWeb();
			string first = web.PcbaSerialNumberRequest("IMEI", "RETAIL", "1", "G1", "PROD", "P1", "BA1", " ");
			Assert.Equal((long.Parse(first) + 1).ToString(), web.PcbaSerialNumberRequest("IMEI", "RETAIL", "1", "G1", "PROD", "P1", "BA1", "T1"));
			Assert.StartsWith("ZY224", web.PcbaSerialNumberRequest("MSN", "RETAIL", "1", "ZY", "PROD", "P1", "BA1", "T1"));
			Assert.Contains("5002", Assert.Throws<WebException>(() => web.PcbaSerialNumberRequest("IMEI", "NOBODY", "1", "G1", "PROD", "P1", "BA1", "T1")).Message);
			Assert.Equal("ZY22412345", web.PcbaSerialFetch(Sn));
			web.PcbaSuccessUpdate(Sn, "IMEI", "PASS", "MSL1", "OTK1", "SPC1");
			web.PcbaSwapRequest("127.0.0.1", Sn, "351234567890131", "IMEI", "", "", "", "", "", "", "2026-01-01", "", "", "", "T", "C", "M", "I", "K", false);
			string updates = File.ReadAllText(Updates);
			Assert.Contains("trackId=11111111", updates);
			Assert.Contains("gblStatus=MSL1;gpsStatus=OTK1;iccid=SPC1", updates);
			Assert.Contains("swap ", updates);
		}

		[Fact]
		public void WeChatRsuGpsAndDualConnectionReachTheirServices()
		{
			IWeb web = NewWeb();
			web.WeChat(Sn, "IMEI", "", "", "PT2041", new string('4', 64), "1", "PUB", "brand", "T1");
			web.Rsu(Sn, "SM8250", "SUID", "RECEIPT", "SIP", "PT2041", "OP", "T1");
			Assert.Equal("3C7E91A0B24D", web.GpsRsu(Sn, "T1"));
			web.DualConnection(Sn, "351234567890131", "T1");
			string updates = File.ReadAllText(Updates);
			Assert.Contains("deviceIds=" + new string('D', 32), updates);
			Assert.Contains("rsu ", updates);
			Assert.Contains("imei_info mascId=MASC0001;serialNumber=" + Sn, updates);
		}

		/// <summary>
		/// A token error comes back as IWeb's code of the same name (Web casts the token's code across).
		/// </summary>
		[Fact]
		public void TokenErrorComesBackAsTheWebsCodeOfTheSameName()
		{
			byte[] clear = null;
			Assert.Equal(TOKEN_ERROR.TOKEN_BLOCK_WRONG_SIZE, NewWeb().TokenDecrypt(new byte[5], ref clear));
		}

		[Fact]
		public void SelfTestReportsEachServicesPassOrFail()
		{
			IWeb web = NewWeb();
			var known = web.TestWebServices(Sn, true, true, web.Login);
			Assert.Equal(new[] { "BoardSwap", "CameraWhisper", "SignDataBlock", "UpdateProcessLog", "Warranty" }, known.Keys);
			Assert.All(known.Values, v => Assert.StartsWith("Success: ", v));
			var unknown = web.TestWebServices(Unknown, true, true, web.Login);
			Assert.Equal("Failure: Serial number " + Unknown + " not found", unknown["Warranty"]);
			Assert.Equal("Failure: 5001: Serial number not found", unknown["BoardSwap"]);
			Assert.StartsWith("Success: ", unknown["SignDataBlock"]);
			Assert.StartsWith("Failure: ", web.TestWebServices(Sn, true, false, web.Login)["Warranty"]);
		}

		[Fact]
		public void UnknownSerialNumberComesBackAsTheServicesError()
		{
			IWeb web = NewWeb();
			Assert.Throws<FaultException>(() => web.WarrantyRequest(Unknown));
			Assert.Contains("'5001'", Assert.Throws<WebException>(() => web.BoardSwapRequest(Unknown)).Message);
			Assert.Contains("'5014'", Assert.Throws<WebException>(() => web.PcbaSerialFetch(Unknown)).Message);
			Assert.Contains("'3'", Assert.Throws<WebException>(() => web.GpsRsu(Unknown, "T1")).Message);
			Assert.Contains("'004'", Assert.Throws<WebException>(() => web.UpdUpdate(Unknown, new SortedList<UpdDataType, string>())).Message);
		}

		/// <summary>
		/// An object of the interface T whose calls go to the handler (ref arguments written back).
		/// </summary>
		static T Fake<T>(Func<MethodInfo, object[], object> handler)
		{
			return (T)new FakeProxy(typeof(T), handler).GetTransparentProxy();
		}

		class FakeProxy : RealProxy
		{
			readonly Func<MethodInfo, object[], object> handler;

			public FakeProxy(Type type, Func<MethodInfo, object[], object> handler) : base(type)
			{
				this.handler = handler;
			}

			public override IMessage Invoke(IMessage message)
			{
				var call = (IMethodCallMessage)message;
				object[] args = call.Args;
				object result = handler((MethodInfo)call.MethodBase, args);
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
		}
	}
}
