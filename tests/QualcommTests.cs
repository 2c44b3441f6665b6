using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PnPDeviceManagement;
using Pritatro.NexTestEquipment.TestSet;
using QualcommCommands;
using testcommandsharp;
using Xunit;
using Kind = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE;

namespace Tests
{
	/// <summary>
	/// 003's Qualcomm diag commands through the PnP network transport against the diag side of the
	/// phone stand-in (stubs/Phone/DiagServer.cs), each test on a free 127.0.0.1 port with its own
	/// state file.
	/// </summary>
	[Collection("PnP")]
	public class QualcommTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "qcdiag-" + Guid.NewGuid().ToString("N"));
		readonly string state;
		Phone.DiagServer phone;

		public QualcommTests()
		{
			NexTest.Host.Link();
			Directory.CreateDirectory(dir);
			state = Path.Combine(dir, "phone-state.txt");
			File.WriteAllLines(state, new[] { "power=on", "esn=8012ABCD", "ftm:rx_agc=-512",
				"file:/nv/item_files/test=" + Convert.ToBase64String(Encoding.ASCII.GetBytes("efs content")) });
		}

		public void Dispose()
		{
			phone?.Stop();
			Directory.Delete(dir, true);
		}

		static List<byte> Hex(string hex)
		{
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToList();
		}

		void Connect(params int[] ports)
		{
			string file = Path.Combine(dir, "pnpdevices.conf");
			File.WriteAllText(file, string.Concat(ports.Select((port, i) => $"{i + 1} NETWORK 127.0.0.1:{port}\n")));
			Environment.SetEnvironmentVariable("PNP_DEVICES", file);
			testcommandclass.MyManager = new PnPDeviceManager();
			testcommandclass.InitializePNPManager(1, null);
		}

		void StartPhone()
		{
			phone = new Phone.DiagServer(state, 0);
			phone.Start();
			Connect(phone.Port);
		}

		string State(string key)
		{
			string line = File.ReadAllLines(state).FirstOrDefault(l => l.StartsWith(key + "="));
			return line?.Substring(key.Length + 1);
		}

		[Fact]
		public void CrcOfEachFramedLiteralIsItsTailLowByteFirst()
		{
			// The four framed diag literals of the tree: payload, CRC low byte first, then 0x7E.
			string[] frames =
			{
				"290400893E7E",
				"290700E1147E",
				"4B0B008040400500000000E9B57E",
				"4B0B69000200123400000000000001000000000000000400000000000000020000000500000002000000000000000A00000090FFFFFFFFFFFFFFF1597E",
			};
			foreach (string frame in frames)
			{
				List<byte> bytes = Hex(frame);
				ushort crc = QualcommCRC.CalculateCRC(bytes, bytes.Count - 3);
				Assert.Equal(bytes[bytes.Count - 3], (byte)(crc & 0xFF));
				Assert.Equal(bytes[bytes.Count - 2], (byte)(crc >> 8));
			}
		}

		[Fact]
		public void NvItemWrittenIsReadBackWithFlagAndEscapeBytes()
		{
			StartPhone();
			List<byte> data = new List<byte> { 0x7E, 0x7D, 0x01, 0x5E };
			NvItemWrite write = new NvItemWrite { NvItem = 550, ItemData = data };
			write.Execute(1, Kind.NETWORK, 2000, 2000);
			NvItemRead read = new NvItemRead { NvItem = 550 };
			read.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(data, read.ItemData.Take(4));
			Assert.Equal(0, read.Status);
		}

		[Fact]
		public void UnwrittenNvItemFailsWithNotActive()
		{
			StartPhone();
			TestCommandException error = Assert.Throws<TestCommandException>(() => new NvItemRead { NvItem = 551 }.Execute(1, Kind.NETWORK, 2000, 2000));
			Assert.Equal(TestCommandErrorCode.ReadWriteNVResponseVariableWasNotActiveError05, error.CmdSpecificErrorCode);
		}

		[Fact]
		public void RawCommandReturnsTheFramedReplyAndModeChangeAndStatusReachThePhone()
		{
			StartPhone();
			QualcommRawCommand raw = new QualcommRawCommand();
			raw.Execute("290300", 1, Kind.NETWORK, 2000, 2000);
			Assert.StartsWith("290300", raw.ResponseData);
			Assert.EndsWith("7E", raw.ResponseData);
			Assert.Equal("3", State("diag:mode"));

			new ChangeMode { Mode = ChangeMode.OperatingMode.OnlineMode }.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal("4", State("diag:mode"));
			DMSSStatus status = new DMSSStatus();
			status.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(0x8012ABCDu, status.Esn);
		}

		[Fact]
		public void EventMaskSetIsReadBackAndReportingSwitchesOn()
		{
			StartPhone();
			List<byte> mask = Enumerable.Repeat((byte)0, 128).ToList();
			SetMaskRequest set = new SetMaskRequest { NumBits = 1024, Mask = mask };
			set.SetEventIdEnable(19, true, ref mask);
			set.Execute(1, Kind.NETWORK, 2000, 2000);
			GetMaskRequest get = new GetMaskRequest();
			get.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(1024, get.NumBits);
			Assert.Equal(8, get.Mask[2]);

			new EventReportControl { OperationSwitch = EventReportControl.Scheduling.ON }.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal("on", State("diag:event_report"));
		}

		[Fact]
		public void EfsFileIsOpenedReadAndClosed()
		{
			File.AppendAllLines(state, new[] { "file:/nv/item_files/other=" + Convert.ToBase64String(Encoding.ASCII.GetBytes("other content")) });
			StartPhone();
			Efs2DiagOpen open = new Efs2DiagOpen { Path = Encoding.ASCII.GetBytes("/nv/item_files/test\0").ToList() };
			open.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(0u, open.ERRNO);
			// A second open file is read through its own descriptor; closing it twice gives EBADF (9).
			Efs2DiagOpen other = new Efs2DiagOpen { Path = Encoding.ASCII.GetBytes("/nv/item_files/other\0").ToList() };
			other.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(1u, other.FD);
			Efs2DiagRead readOther = new Efs2DiagRead { FD = other.FD, NBYTE = 100 };
			readOther.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal("other content", Encoding.ASCII.GetString(readOther.DATA.ToArray()));
			Efs2DiagClose closeOther = new Efs2DiagClose { FD = other.FD };
			closeOther.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(0u, closeOther.ERRNO);
			closeOther.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(9u, closeOther.ERRNO);
			Efs2DiagRead read = new Efs2DiagRead { FD = open.FD, NBYTE = 100 };
			read.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal("efs content", Encoding.ASCII.GetString(read.DATA.ToArray()));
			Efs2DiagClose close = new Efs2DiagClose { FD = open.FD };
			close.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(0u, close.ERRNO);
		}

		[Fact]
		public void UimClientRegistrationGetsAClientId()
		{
			StartPhone();
			UimRegisterClientId register = new UimRegisterClientId { ClientReference = 7 };
			register.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(1u, register.ClientIdLow);
		}

		[Fact]
		public void RfModeIsSetAndRxAgcRead()
		{
			StartPhone();
			new SetRfMode { RfBand = RfBand.BAND_4 }.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(((ushort)FTM_RF_Mode_Enum.PHONE_MODE_LTE_B4).ToString(), State("ftm:rf_mode"));
			GetRxAgc agc = new GetRxAgc();
			agc.Execute(1, Kind.NETWORK, 2000, 2000);
			Assert.Equal(-512, agc.AgcValue);
		}

		[Fact]
		public void EnabledFtmLogIsReadAsynchronously()
		{
			StartPhone();
			new FtmLogEnable { FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_1X_AGC, LogPacketIntervalMsec = 50, NumberOfBuffersPerLogPacket = 1 }.Execute(1, Kind.NETWORK, 2000, 2000);
			CdmaAgcFtmLog log = new CdmaAgcFtmLog();
			log.ExecuteAsynchronousRead(1, Kind.NETWORK, 2000);
			Assert.Equal(-512, log.RxAgc);
			new FtmLogDisable { FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_1X_AGC }.Execute(1, Kind.NETWORK, 2000, 2000);
		}

		[Fact]
		public void WcdmaEventIsConfirmedOnlyAfterItsCommand()
		{
			StartPhone();
			new StartWcdmaMode().Execute(1, Kind.NETWORK, 2000, 2000);
			new WcdmaNonSignalingWaitForEvent { Event = FTM_WCDMA_BER_EVENT_STATUS_Enum.FTM_WCDMA_BER_START_MODE_CNF }.Execute(1, Kind.NETWORK, 2000, 2000);
			TestCommandException error = Assert.Throws<TestCommandException>(() =>
				new WcdmaNonSignalingWaitForEvent { Event = FTM_WCDMA_BER_EVENT_STATUS_Enum.FTM_WCDMA_BER_ACQ_CNF }.Execute(1, Kind.NETWORK, 2000, 2000));
			Assert.Equal(TestCommandErrorCode.WcdmaAcquireCellFailedDueToEventResponseStatusFailure, error.CmdSpecificErrorCode);
		}

		[Fact]
		public void CalSweepMeasurementsComeBackAsSegmentResults()
		{
			File.AppendAllLines(state, new[] { "ftm:hdet=300" });
			StartPhone();
			ConfigAndExecuteCalSweep sweep = new ConfigAndExecuteCalSweep();
			ConfigAndExecuteCalSweep.EnhSweepSegment segment = new ConfigAndExecuteCalSweep.EnhSweepSegment(1000);
			segment.addRxMeasOnly(0, ConfigAndExecuteCalSweep.EnhSweepRxPwrModes.lowPowerMode, -300, 3);
			segment.addHdetMeasOnly(1, 0, 0);
			sweep.SegmentList.Add(segment);
			sweep.Execute(1, Kind.NETWORK, 2000, 2000);

			GetCalSweepResultsV4 results = new GetCalSweepResultsV4();
			results.Execute(1, Kind.NETWORK, 2000, 2000);
			results.BuildResponseDictionary(sweep.SegmentList);
			Assert.Equal(0, results.Status);
			Assert.Equal(9, results.PayloadLength);
			Assert.Equal(6, results.ResponseSegments[0].ResponseLength);
			// The V3 segment keeps its Rx readings (devices 0 and 1 of flag 3) and its HDET reading.
			GetCalSweepResultsV4.bit6_RxMeasResponse rx = (GetCalSweepResultsV4.bit6_RxMeasResponse)results.ResponseSegments[0].PayloadDataList[6];
			Assert.Equal(new short[] { -512, -512 }, new[] { rx.RxReading[0], rx.RxReading[1] });
			Assert.Equal(300, ((GetCalSweepResultsV4.bit4_HdetResponse)results.ResponseSegments[0].PayloadDataList[4]).HdetReading);
			Assert.Null(State("ftm:sweep_results"));
		}

		[Fact]
		public void XptVolterraRecordOfADataResponseKeepsItsDpds()
		{
			// One ET DPD: index, kernel config, two scalings, 5 memoryless and 20 memory I/Q pairs,
			// then 16 detrough values; the 16-bit values run 1 to 68.
			List<byte> dpd = new List<byte> { 3 };
			dpd.AddRange(BitConverter.GetBytes(0x1234u));
			for (short value = 1; value <= 68; value++)
			{
				dpd.AddRange(BitConverter.GetBytes(value));
			}
			// Data response header (result type 11, version, data action, status), then the xPT
			// Volterra record: result type 4, data type ET, length, PA state, waveform, channel
			// index, cal result and one DPD.
			List<byte> data = new List<byte> { 11, 1, 0, 0, 0, 0, 0, 4, 1 };
			data.AddRange(BitConverter.GetBytes((ushort)(5 + dpd.Count)));
			data.AddRange(new byte[] { 2, 0, 1, 0, 1 });
			data.AddRange(dpd);

			GetCalSweepResultsV4.bit11_DataResponse response = new GetCalSweepResultsV4.bit11_DataResponse(null);
			response.data = data;
			GetCalSweepResultsV4.xPTVolterraData record = (GetCalSweepResultsV4.xPTVolterraData)Assert.Single(response.Records);
			GetCalSweepResultsV4.volterraDpd decoded = Assert.Single(record.dpds);
			Assert.Equal(3, decoded.DpdIndex);
			Assert.Equal(0x1234u, decoded.KernelConfig);
			Assert.Equal(52, decoded.Memory_kw_q[19]);
			Assert.Equal(68, decoded.Detrough[15]);
		}

		[Fact]
		public void CommandsRoutedThroughQmslReachThePhone()
		{
			StartPhone();
			Environment.SetEnvironmentVariable("QMSL_COM5", "127.0.0.1:" + phone.Port);
			Assert.NotEqual(IntPtr.Zero, QMSL_Interfacing.QMSL.QLIB_ConnectServer(5, (equipment, group, message, level) => { }));
			QualcommCommand.QmslInterface = new QmslCommand { SendSyncHandler = QMSL_Interfacing.QMSL.QLIB_SendSync };
			QualcommCommand.UsinQPSTCommandRouter = true;
			try
			{
				Assert.Equal(1, QMSL_Interfacing.QMSL.QLIB_IsPhoneConnected());
				new NvItemWrite { NvItem = 552, ItemData = new List<byte> { 0x7E, 0x42 } }.Execute(1, Kind.NETWORK, 2000, 2000);
				NvItemRead read = new NvItemRead { NvItem = 552 };
				read.Execute(1, Kind.NETWORK, 2000, 2000);
				Assert.Equal(new byte[] { 0x7E, 0x42 }, read.ItemData.Take(2));
			}
			finally
			{
				QualcommCommand.UsinQPSTCommandRouter = false;
				QualcommCommand.QmslInterface = null;
				QMSL_Interfacing.QMSL.QLIB_DisconnectServer();
			}
		}

		/// <summary>A diag port on 127.0.0.1 that answers its first request with what answer makes of it, then keeps the connection a while.</summary>
		static TcpListener DiagPort(Func<byte[], byte[]> answer)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() =>
			{
				try
				{
					using (TcpClient client = listener.AcceptTcpClient())
					{
						byte[] buffer = new byte[256];
						int count = client.GetStream().Read(buffer, 0, buffer.Length);
						byte[] reply = answer(buffer.Take(count).ToArray());
						client.GetStream().Write(reply, 0, reply.Length);
						Thread.Sleep(3000);
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		[Fact]
		public void PacketCachedOnOnePortIsNotTakenAsTheReplyOnAnother()
		{
			// Port 1 answers a request with its echo and a 0x29 frame in one write; the buffered
			// command there caches the 0x29 frame. Port 2 is the phone stand-in.
			TcpListener listener = DiagPort(request => request.Concat(Hex("29AAAA36017E")).ToArray());
			phone = new Phone.DiagServer(state, 0);
			phone.Start();
			Connect(((IPEndPoint)listener.LocalEndpoint).Port, phone.Port);
			try
			{
				QualcommCommandBuffered buffered = new QualcommCommandBuffered();
				buffered.Execute("0C", 1, Kind.NETWORK, 2000, 2000);
				Assert.Equal(Hex("29AAAA36017E"), Assert.Single(buffered.BufferedResponses));
				QualcommCommandBuffered other = new QualcommCommandBuffered();
				other.Execute("290300", 2, Kind.NETWORK, 2000, 2000);
				Assert.StartsWith("290300", other.ResponseData);
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void ReplyWithABadCrcIsNotTakenAsTheResponse()
		{
			// A diag port that answers every request with its own frame but a wrong CRC.
			TcpListener listener = DiagPort(request => { request[request.Length - 2] ^= 0x01; return request; });
			Connect(((IPEndPoint)listener.LocalEndpoint).Port);
			try
			{
				TestCommandException error = Assert.Throws<TestCommandException>(() => new QualcommRawCommand().Execute("290300", 1, Kind.NETWORK, 1000, 1000));
				Assert.Equal(TestCommandResponseCode.ReceiveDataFailed, error.ResponseCode);
			}
			finally
			{
				listener.Stop();
			}
		}
	}
}
