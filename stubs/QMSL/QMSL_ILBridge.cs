// Stand-in for the vendor's QMSL library and its managed bridge (the "QMSL_NativeInterface wrapper"
// that QMSL_Interfacing calls as QMSL_ILBridge). Compiled into CfcNexTest (the bridge callbacks are
// internal delegates of that assembly). It does the library's transport work: a connection to a
// phone's diag port (TCP, named per COM port by the setting QMSL_COM<n>=host:port) or over the
// caller's own send/receive callbacks, diag framing (CRC-16, 0x7D escapes, 0x7E flag) both ways,
// FTM mode, mode control, NV items with a context and ADC reads as diag requests, traffic logging
// and structure-size checks against the layouts it knows (the QMSL_Interfacing structs), EFS2 sync
// and golden copy as diag requests, and the firehose power request to a phone in emergency download
// (its XML sent as it is). GSM Tx calibration NV generation is not available here: those calls report
// failure (0).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using QualcommCommands;

namespace QMSL_Interfacing
{
    public class QMSL_ILBridge
    {
        private const string Version = "6.0.0";
        private const int MaxFrameSize = 8192;
        private const ushort NvFtmModeItem = 453;
        private const ushort Efs2SyncNoWait = 48;
        private const ushort Efs2SyncGetStatus = 49;
        private const ushort Efs2MakeGoldenCopy = 53;

        private class Connection
        {
            public TcpClient Client;
            public IntPtr UserHandle;
            public QMSL_UserDefinedSendBridgeDelegate Send;
            public QMSL_UserDefinedReceiveBridgeDelegate Receive;
            public QMSL_UserDefinedFlushTxRxBridgeDelegate Flush;
            public bool FrameRequests = true;
            public bool UnframeReplies = true;
            public bool Paused;
            public uint LogFlags;
            public string LogFile;
            public QMSL_AsyncMessageBridgeDelegate TextLog;
            public List<byte> Pending = new List<byte>();
        }

        private static readonly Dictionary<IntPtr, Connection> connections = new Dictionary<IntPtr, Connection>();
        private static int nextHandle = 1;
        private static byte libraryMode;
        private static int efs2Sequence;
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private static IntPtr Add(Connection connection)
        {
            lock (connections)
            {
                IntPtr handle = new IntPtr(nextHandle++);
                connections[handle] = connection;
                return handle;
            }
        }

        private static Connection Get(IntPtr handle)
        {
            lock (connections)
            {
                Connection connection;
                return connections.TryGetValue(handle, out connection) ? connection : null;
            }
        }

        public static void _QLIB_SetLibraryMode(byte mode)
        {
            libraryMode = mode;
        }

        public static void _QLIB_GetLibraryVersion(IntPtr buffer)
        {
            WriteAnsi(buffer, string.Format("QMSL stand-in V{0}, {1}", Version, libraryMode == 1 ? "QPST" : "QPHONEMS"));
        }

        public static void _QMSL_Wrapper_Dll_Version(IntPtr buffer)
        {
            WriteAnsi(buffer, Version);
        }

        /// <summary>
        /// Connects to the diag port of the phone on a COM port; the setting QMSL_COM&lt;n&gt; names
        /// its host:port. Returns IntPtr.Zero when there is none or it does not answer.
        /// </summary>
        public static IntPtr _QLIB_ConnectServer(uint comPort)
        {
            string where = Environment.GetEnvironmentVariable("QMSL_COM" + comPort);
            if (string.IsNullOrEmpty(where) || where.IndexOf(':') < 0)
            {
                return IntPtr.Zero;
            }
            try
            {
                string[] parts = where.Split(':');
                TcpClient client = new TcpClient();
                client.Connect(parts[0], int.Parse(parts[1]));
                return Add(new Connection { Client = client });
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        internal static IntPtr _QLIB_ConnectServer_UserDefinedTransport(IntPtr userHandle, QMSL_UserDefinedSendBridgeDelegate send,
            QMSL_UserDefinedReceiveBridgeDelegate receive, QMSL_UserDefinedFlushTxRxBridgeDelegate flush, byte frameRequests, byte unframeReplies)
        {
            return Add(new Connection
            {
                UserHandle = userHandle,
                Send = send,
                Receive = receive,
                Flush = flush,
                FrameRequests = frameRequests != 0,
                UnframeReplies = unframeReplies != 0,
            });
        }

        public static void _QLIB_DisconnectServer(IntPtr handle)
        {
            Connection connection;
            lock (connections)
            {
                if (!connections.TryGetValue(handle, out connection))
                {
                    return;
                }
                connections.Remove(handle);
            }
            if (connection.Client != null)
            {
                connection.Client.Close();
            }
        }

        internal static void _QLIB_ConfigureLibraryTextLogCallBack(IntPtr handle, QMSL_AsyncMessageBridgeDelegate callback)
        {
            Connection connection = Get(handle);
            if (connection != null)
            {
                connection.TextLog = callback;
            }
        }

        public static byte _QLIB_SetLogFlags(IntPtr handle, uint flags)
        {
            Connection connection = Get(handle);
            if (connection == null)
            {
                return 0;
            }
            connection.LogFlags = flags;
            return 1;
        }

        public static byte _QLIB_StartLogging(IntPtr handle, IntPtr logFile)
        {
            Connection connection = Get(handle);
            if (connection == null || logFile == IntPtr.Zero)
            {
                return 0;
            }
            connection.LogFile = Marshal.PtrToStringAnsi(logFile);
            return 1;
        }

        /// <summary>
        /// A phone is connected when it answers a diag request (NV read of the FTM mode item).
        /// </summary>
        public static byte _QLIB_IsPhoneConnected(IntPtr handle)
        {
            byte[] reply = Request(handle, NvRead(NvFtmModeItem), 1000);
            return (byte)(reply != null ? 1 : 0);
        }

        public static byte _QLIB_PauseDataReceive(IntPtr handle)
        {
            return SetPaused(handle, true);
        }

        public static byte _QLIB_ResumeDataReceive(IntPtr handle)
        {
            return SetPaused(handle, false);
        }

        public static byte _QLIB_IsFTM_Mode(IntPtr handle, ref byte isFtmMode)
        {
            byte[] reply = Request(handle, NvRead(NvFtmModeItem), 2000);
            if (reply == null || reply.Length < 133 || reply[0] != 0x26 || BitConverter.ToUInt16(reply, 131) != 0)
            {
                return 0;
            }
            isFtmMode = reply[3];
            return 1;
        }

        public static byte _QLIB_ChangeFTM_ModeRuntime(IntPtr handle, byte ftmMode)
        {
            byte[] request = NvRead(NvFtmModeItem);
            request[0] = 0x27;
            request[3] = ftmMode;
            byte[] reply = Request(handle, request, 2000);
            return (byte)(reply != null && reply.Length >= 133 && reply[0] == 0x27 && BitConverter.ToUInt16(reply, 131) == 0 ? 1 : 0);
        }

        /// <summary>
        /// Reads an ADC channel with the FTM RF command FTM_GET_ADC_VAL (mode RF common).
        /// </summary>
        public static byte _QLIB_FTM_GET_ADC_VAL(IntPtr handle, ushort adcType, out ushort adcValue)
        {
            adcValue = 0;
            List<byte> request = new List<byte> { 0x4B, 0x0B };
            request.AddRange(BitConverter.GetBytes((ushort)26));
            request.AddRange(BitConverter.GetBytes((ushort)59));
            request.AddRange(BitConverter.GetBytes(adcType));
            request.AddRange(BitConverter.GetBytes((ushort)0));
            byte[] reply = Request(handle, request.ToArray(), 2000);
            if (reply == null || reply.Length < 10 || reply[0] != 0x4B)
            {
                return 0;
            }
            adcValue = BitConverter.ToUInt16(reply, 8);
            return 1;
        }

        /// <summary>
        /// Sends a diag request and returns its reply payload (without CRC and flag). A request that
        /// is already a frame (ends with 0x7E) is sent as it is.
        /// </summary>
        public static byte _QLIB_SendSync(IntPtr handle, short requestSize, IntPtr requestBytes, ref short responseSize, IntPtr responseBytes, long timeout)
        {
            byte[] request = new byte[requestSize];
            Marshal.Copy(requestBytes, request, 0, requestSize);
            byte[] reply = Request(handle, request, (int)timeout);
            if (reply == null || reply.Length > responseSize)
            {
                responseSize = 0;
                return 0;
            }
            Marshal.Copy(reply, 0, responseBytes, reply.Length);
            responseSize = (short)reply.Length;
            return 1;
        }

        /// <summary>
        /// DIAG_CONTROL_F: switches the phone's mode (e.g. 2 reset, 3 FTM, 4 online).
        /// </summary>
        public static byte _QLIB_DIAG_CONTROL_F(IntPtr handle, int mode)
        {
            byte[] reply = Request(handle, new byte[] { 0x29, (byte)mode, (byte)(mode >> 8) }, 2000);
            return (byte)(reply != null && reply.Length >= 3 && reply[0] == 0x29 ? 1 : 0);
        }

        /// <summary>
        /// Sets the mode the phone boots in (the FTM mode item) and resets it when asked.
        /// </summary>
        public static byte _QLIB_ChangeFTM_BootMode(IntPtr handle, byte bootMode, byte reset)
        {
            byte result = _QLIB_ChangeFTM_ModeRuntime(handle, bootMode);
            return result != 0 && reset != 0 ? _QLIB_DIAG_CONTROL_F(handle, 2) : result;
        }

        /// <summary>
        /// NV read/write with a context (DIAG_NV_READ_EXT_F / DIAG_NV_WRITE_EXT_F): item, context,
        /// 128 data bytes, status.
        /// </summary>
        public static byte _QLIB_DIAG_NV_READ_EXT_F(IntPtr handle, ushort item, byte[] data, ushort context, int size, ref ushort status)
        {
            return NvExt(handle, 0xB6, item, data, context, size, ref status);
        }

        public static byte _QLIB_DIAG_NV_WRITE_EXT_F(IntPtr handle, ushort item, byte[] data, ushort context, int size, ref ushort status)
        {
            return NvExt(handle, 0xB7, item, data, context, size, ref status);
        }

        private static byte NvExt(IntPtr handle, byte command, ushort item, byte[] data, ushort context, int size, ref ushort status)
        {
            byte[] request = new byte[135];
            request[0] = command;
            BitConverter.GetBytes(item).CopyTo(request, 1);
            BitConverter.GetBytes(context).CopyTo(request, 3);
            int count = Math.Min(Math.Min(size, data.Length), 128);
            if (command == 0xB7)
            {
                Array.Copy(data, 0, request, 5, count);
            }
            byte[] reply = Request(handle, request, 2000);
            if (reply == null || reply.Length < 135 || reply[0] != command)
            {
                return 0;
            }
            if (command == 0xB6)
            {
                Array.Copy(reply, 5, data, 0, count);
            }
            status = BitConverter.ToUInt16(reply, 133);
            return 1;
        }

        /// <summary>
        /// EFS2 sync: asks the phone to sync its file system (EFS2 sync without wait, diag subsystem 19)
        /// and asks for the sync's status until it is done or the timeout passes. 1 when it is done
        /// (syncStatus 0); 0 when the phone refuses or does not answer, or the sync is still running at
        /// the timeout (syncStatus 1).
        /// </summary>
        public static ushort _QLIB_EFS2_SyncWithWait(IntPtr handle, ref byte status, uint timeout, ref byte syncStatus)
        {
            byte[] reply = Request(handle, Efs2Request(Efs2SyncNoWait), 2000);
            if (reply == null || reply.Length < 14 || reply[0] != 0x4B || BitConverter.ToInt32(reply, 10) != 0)
            {
                return 0;
            }
            byte[] token = new byte[4];
            Array.Copy(reply, 6, token, 0, 4);
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                reply = Request(handle, Efs2Request(Efs2SyncGetStatus, token), 2000);
                if (reply == null || reply.Length < 11 || reply[0] != 0x4B || BitConverter.ToInt32(reply, 7) != 0)
                {
                    return 0;
                }
                if (reply[6] == 1)
                {
                    syncStatus = 0;
                    return 1;
                }
                Thread.Sleep(50);
            }
            while (watch.ElapsedMilliseconds < timeout);
            syncStatus = 1;
            return 0;
        }

        /// <summary>
        /// EFS2 golden copy of the phone's file system: 1 when the phone answered, with its error
        /// number in efs2Status (0 when the copy is made).
        /// </summary>
        public static ushort _QLIB_EFS2_DIAG_MAKE_GOLDEN_COPY(IntPtr handle, ref byte status, ref uint efs2Status)
        {
            byte[] reply = Request(handle, Efs2Request(Efs2MakeGoldenCopy), 2000);
            if (reply == null || reply.Length < 10 || reply[0] != 0x4B)
            {
                return 0;
            }
            efs2Status = BitConverter.ToUInt32(reply, 6);
            return 1;
        }

        /// <summary>
        /// Firehose power request ("reset", "off") to a phone in emergency download: the firehose XML
        /// document, sent as it is (no diag framing); 1 when the phone acknowledges it.
        /// </summary>
        public static byte _QLIB_QPHONEMS_FireHosePower(IntPtr handle, string mode)
        {
            byte[] request = Encoding.ASCII.GetBytes("<?xml version=\"1.0\" ?><data><power value=\"" + mode + "\" /></data>");
            byte[] reply = Exchange(Get(handle), request, "</data>", 1000);
            return (byte)(reply != null && Encoding.ASCII.GetString(reply).Contains("value=\"ACK\"") ? 1 : 0);
        }

        /// <summary>
        /// Returns 0 and the library's size of the structure when it equals the managed size. The
        /// library's layouts are the QMSL_Interfacing structures.
        /// </summary>
        public static int _QMSL_Verify_StructureSize(IntPtr structureName, int managedSize, ref int unmanagedSize)
        {
            Type type = typeof(QMSL_ILBridge).Assembly.GetType("QMSL_Interfacing." + Marshal.PtrToStringAnsi(structureName));
            if (type == null)
            {
                unmanagedSize = 0;
                return 1;
            }
            unmanagedSize = Marshal.SizeOf(type);
            return unmanagedSize == managedSize ? 0 : 1;
        }

        public static byte _QLIB_RFCAL_GSM_Tx_DA_Cal_Results(IntPtr handle, ushort nvModeId, IntPtr results, IntPtr nv, byte cachedByNvManager)
        {
            return 0;
        }

        public static byte _QLIB_RFCAL_GSM_Tx_Linear_Process_PreDist_Cal_Results(IntPtr handle, ushort nvModeId, IntPtr results, IntPtr nv, byte cachedByNvManager)
        {
            return 0;
        }

        public static byte _QLIB_RFCAL_GSM_Tx_Linear_Process_NonIQ_PreDist_Cal_Results(IntPtr handle, ushort nvModeId, IntPtr results, IntPtr nv, byte cachedByNvManager)
        {
            return 0;
        }

        public static byte _QLIB_RFCAL_GSM_Tx_Linear_Process_Swapped_PreDist_Cal_Results(IntPtr handle, ushort nvModeId, IntPtr results, IntPtr nv, byte cachedByNvManager)
        {
            return 0;
        }

        public static byte _QLIB_RFCal_GSM_Tx_DA_Cal_Generate_NV(IntPtr handle, ushort nvModeId, byte chainId, IntPtr results, IntPtr nv, uint orgPayloadSize, byte cachedByNvManager)
        {
            return 0;
        }

        public static byte _QLIB_RFCal_GSM_Tx_Enh_Cal_Generate_NV(IntPtr handle, ushort nvModeId, byte chainId, uint numGsmMeas, IntPtr gsmMeas, uint numEdgeMeas,
            IntPtr edgeMeas, IntPtr control, IntPtr data, IntPtr nv, uint orgPayloadSize, byte cachedByNvManager)
        {
            return 0;
        }

        public static byte _QLIB_RFCal_GSM_V4_Cal_Tx_Generate_NV(IntPtr handle, ushort nvModeId, byte chainId, IntPtr pcl, IntPtr dpdControl, IntPtr dpdData, IntPtr nv,
            uint orgPayloadSize, byte cachedByNvManager)
        {
            return 0;
        }

        public static byte _QLIB_RFCal_GSM_Tx_DA_Cal_Generate_NV_PCL(IntPtr handle, ushort nvModeId, byte chainId, IntPtr pcl, IntPtr nv, uint orgPayloadSize, byte cachedByNvManager)
        {
            return 0;
        }

        private static byte SetPaused(IntPtr handle, bool paused)
        {
            Connection connection = Get(handle);
            if (connection == null)
            {
                return 0;
            }
            connection.Paused = paused;
            return 1;
        }

        private static byte[] NvRead(ushort item)
        {
            byte[] request = new byte[133];
            request[0] = 0x26;
            request[1] = (byte)item;
            request[2] = (byte)(item >> 8);
            return request;
        }

        /// <summary>
        /// An EFS2 request of the command (diag subsystem 19): a sequence number, the arguments and
        /// the root path.
        /// </summary>
        private static byte[] Efs2Request(ushort command, params byte[] arguments)
        {
            List<byte> request = new List<byte> { 0x4B, 19 };
            request.AddRange(BitConverter.GetBytes(command));
            request.AddRange(BitConverter.GetBytes((ushort)Interlocked.Increment(ref efs2Sequence)));
            request.AddRange(arguments);
            request.AddRange(Encoding.ASCII.GetBytes("/\0"));
            return request.ToArray();
        }

        /// <summary>
        /// One request/reply exchange; null when there is no connection, no reply in time or the
        /// reply's CRC is wrong.
        /// </summary>
        private static byte[] Request(IntPtr handle, byte[] request, int timeout)
        {
            Connection connection = Get(handle);
            byte[] frame = connection != null && connection.FrameRequests && (request.Length == 0 || request[request.Length - 1] != 0x7E) ? Frame(request) : request;
            byte[] received = Exchange(connection, frame, "\x7E", timeout);
            return received != null && connection.UnframeReplies ? Unframe(received) : received;
        }

        /// <summary>
        /// Sends the bytes and returns what comes back up to the end mark (included); null when there
        /// is no connection or nothing ends in time.
        /// </summary>
        private static byte[] Exchange(Connection connection, byte[] sent, string end, int timeout)
        {
            if (connection == null || connection.Paused)
            {
                return null;
            }
            lock (connection)
            {
                Log(connection, "Send", sent);
                if (!Write(connection, sent))
                {
                    return null;
                }
                Stopwatch watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < timeout)
                {
                    int found = Latin1.GetString(connection.Pending.ToArray()).IndexOf(end, StringComparison.Ordinal);
                    if (found >= 0)
                    {
                        byte[] received = connection.Pending.GetRange(0, found + end.Length).ToArray();
                        connection.Pending.RemoveRange(0, found + end.Length);
                        Log(connection, "Receive", received);
                        return received;
                    }
                    if (!Read(connection, timeout - (int)watch.ElapsedMilliseconds))
                    {
                        return null;
                    }
                }
                return null;
            }
        }

        private static bool Write(Connection connection, byte[] frame)
        {
            try
            {
                if (connection.Client != null)
                {
                    connection.Client.GetStream().Write(frame, 0, frame.Length);
                    return true;
                }
                IntPtr buffer = Marshal.AllocHGlobal(frame.Length);
                try
                {
                    Marshal.Copy(frame, 0, buffer, frame.Length);
                    uint written;
                    return connection.Send(IntPtr.Zero, connection.UserHandle, (uint)frame.Length, buffer, out written) == 0 && written == frame.Length;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Read(Connection connection, int timeout)
        {
            try
            {
                if (connection.Client != null)
                {
                    byte[] data = new byte[MaxFrameSize];
                    connection.Client.ReceiveTimeout = Math.Max(timeout, 1);
                    int count = connection.Client.GetStream().Read(data, 0, data.Length);
                    for (int i = 0; i < count; i++)
                    {
                        connection.Pending.Add(data[i]);
                    }
                    return count > 0;
                }
                IntPtr buffer = Marshal.AllocHGlobal(MaxFrameSize);
                try
                {
                    uint size = MaxFrameSize;
                    if (connection.Receive(IntPtr.Zero, connection.UserHandle, ref size, buffer) != 0)
                    {
                        return false;
                    }
                    byte[] data = new byte[size];
                    Marshal.Copy(buffer, data, 0, (int)size);
                    connection.Pending.AddRange(data);
                    return true;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static byte[] Frame(byte[] payload)
        {
            List<byte> data = new List<byte>(payload);
            ushort crc = QualcommCRC.CalculateCRC(data, data.Count);
            data.Add((byte)crc);
            data.Add((byte)(crc >> 8));
            List<byte> frame = new List<byte>(data.Count + 8);
            foreach (byte b in data)
            {
                if (b == 0x7D || b == 0x7E)
                {
                    frame.Add(0x7D);
                    frame.Add((byte)(b ^ 0x20));
                }
                else
                {
                    frame.Add(b);
                }
            }
            frame.Add(0x7E);
            return frame.ToArray();
        }

        private static byte[] Unframe(byte[] frame)
        {
            List<byte> data = new List<byte>(frame.Length);
            for (int i = 0; i < frame.Length - 1; i++)
            {
                data.Add(frame[i] == 0x7D && i + 1 < frame.Length - 1 ? (byte)(frame[++i] ^ 0x20) : frame[i]);
            }
            if (data.Count < 3 || QualcommCRC.CalculateCRC(data, data.Count - 2) != (ushort)(data[data.Count - 2] | (data[data.Count - 1] << 8)))
            {
                return null;
            }
            return data.GetRange(0, data.Count - 2).ToArray();
        }

        private static void Log(Connection connection, string direction, byte[] data)
        {
            if (connection.LogFlags == 0)
            {
                return;
            }
            string line = string.Format("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, direction, BitConverter.ToString(data).Replace("-", ""));
            if (connection.LogFile != null)
            {
                File.AppendAllText(connection.LogFile, line + Environment.NewLine);
            }
            if (connection.TextLog != null)
            {
                IntPtr text = Marshal.StringToHGlobalAuto(line);
                try
                {
                    connection.TextLog((ushort)line.Length, text, IntPtr.Zero);
                }
                finally
                {
                    Marshal.FreeHGlobal(text);
                }
            }
        }

        private static void WriteAnsi(IntPtr buffer, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text + "\0");
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
        }
    }
}
