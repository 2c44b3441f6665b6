/*
 * Drives a connected handset through test commands. Connect stores the device, its port number and
 * the port manager, then waits for the test interface to appear. Every command helper then goes
 * through the private Send overloads. These refuse to run without a device, execute on the stored
 * port and interface, turn any nonzero status or exception into NotSupportedException, and return
 * the reply as hex. The public helpers build either a command object or an opcode plus hex
 * payload, then reshape the hex reply. SwitchMode and ConnectToNetworkInterface re-route the port
 * manager to another socket port, and the raw FTM helpers replace the normal execute step through
 * a delegate.
 */
using IMoto;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Runtime.InteropServices;
using QualcommCommands;
using CfcNexTest;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using testcommandsharp;
using PnPDeviceManagement;

namespace TorreDex
{
    /// <summary>
    /// Holds per-connection state, so Connect must run before any command. Until it does, device is
    /// null and every Send throws NotSupportedException.
    /// </summary>
    public class TestCommand : ITestCommand
    {
        private const InterfaceType defaultInterface = InterfaceType.DPP_PST;
        /// <summary>
        /// Log tag built from the runtime type's full name, so a subclass logs under its own name
        /// rather than this class's.
        /// </summary>
        private string TAG
        {
            get
            {
                return this.GetType().FullName;
            }
        }
        /// <summary>
        /// Port manager given to Connect. WaitForArrival and the socket re-routing in SwitchMode
        /// and ConnectToNetworkInterface use it.
        /// </summary>
        private PnPDeviceManager pnp;
        /// <summary>
        /// Null until Connect runs. Send checks it before every command, and PwrOff marks it
        /// disconnected.
        /// </summary>
        private IDevice device;
        /// <summary>
        /// Copied from the device in Connect. Every command, raw FTM call and fastboot test runs
        /// against this number.
        /// </summary>
        private int portNumber;
        /// <summary>
        /// Set to NETWORK by Connect, which is the only value it can take. Passed to every Execute
        /// and port-manager call.
        /// </summary>
        private InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType;
        /// <summary>
        /// Last mode SwitchMode switched to successfully. SwitchMode(BP) reads it to decide whether
        /// to pass through FTM first.
        /// </summary>
        private Mode mode;
        /// <summary>
        /// Only recorded by ConnectToNetworkInterface, starting as SOCKET2. Nothing in this class
        /// reads it back.
        /// </summary>
        private NetworkInterfaceType networkInterfaceType = NetworkInterfaceType.SOCKET2;


        /// <summary>
        /// Connects through the default DPP_PST interface, the only one the full overload accepts.
        /// </summary>
        public void Connect(IDevice device, PnPDeviceManager pnp)
        {
            Connect(device, defaultInterface, pnp);
        }

        /// <summary>
        /// State is stored before the interface check. A rejected interface type or a timed-out
        /// arrival therefore still leaves device set, and a later Send would run against it.
        /// </summary>
        public void Connect(IDevice device, InterfaceType interfaceType, PnPDeviceManager pnp)
        {
            this.pnp = pnp;
            this.device = device;
            this.portNumber = device.PortNumber;

            // Only DPP_PST is accepted. It maps to the phone's test-command (NETWORK) descriptor
            // that every later Execute call uses.
            if (interfaceType == InterfaceType.DPP_PST)
            {
                this.interfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;
            }
            else
            {
                throw new NotSupportedException("Interface type not supported: " + interfaceType.ToString());
            }

            // Waits with an argument of 30 for the NETWORK interface on the device's port. An
            // IOException is thrown if it never arrives.
            if (!pnp.WaitForArrival(this.portNumber, this.interfaceType, 30))
            {
                throw new IOException(String.Format("Could not connect to interface {0} on port {1}", this.interfaceType, this.portNumber));
            }
        }

        /// <summary>
        /// Re-routes the port manager to the socket port for the requested mode and records the
        /// mode only after that succeeds. Switching to BP first clears the FTM flag on the phone
        /// and may return early without any re-routing.
        /// </summary>
        public void SwitchMode(Mode mode)
        {
            Moto.Log.Debug(TAG, "Switching to " + mode.ToString());

            if (mode == Mode.BP)
            {
                // Outside FTM, the flag element is read first. A "0000" reply means no clearing is
                // needed, so the method returns and leaves this.mode unchanged. Otherwise the
                // recursive call moves to FTM, because the clearing frames below are sent as raw
                // FTM.
                if (this.mode != Mode.FTM)
                {
                    Moto.Log.Debug(TAG, "Checking if FTM mode flag is set");
                    if (Rdelem("01C5000000000001") == "0000")
                    {
                        Moto.Log.Debug(TAG, "Device is already in normal mode");
                        return;
                    }

                    SwitchMode(Mode.FTM);
                }

                Moto.Log.Debug(TAG, "Clearing FTM Mode");

                // Two raw FTM frames are sent, with a one-second pause between them. A failure in
                // either throws out of Send before any port change.
                SendRawFtm("290400893E7E");
                System.Threading.Thread.Sleep(1000);
                SendRawFtm("4B133000E5732F00");
            }

            // The new socket port travels to the port manager as the "PortNumber" extra. The
            // device port and interface passed alongside it stay the ones Connect stored.
            int newPortNumber = FindPort(mode);
            Dictionary<String, String> extras = new Dictionary<String, String>();
            extras.Add("PortNumber", newPortNumber.ToString());
            if (!this.pnp.Connect(this.portNumber, this.interfaceType, extras))
            {
                throw new IOException("Could not switch mode to " + mode.ToString());
            }

            this.mode = mode;
        }

        /// <summary>
        /// Maps a mode to its socket port: BP gives 11000 and FTM gives 11008. Any other mode
        /// throws.
        /// </summary>
        private int FindPort(Mode mode)
        {
            switch (mode)
            {
                case Mode.BP:
                    return 11000;

                case Mode.FTM:
                    return 11008;

                default:
                    throw new NotSupportedException("Unrecognized mode: " + mode.ToString());
            }
        }

        /// <summary>
        /// Same re-routing as SwitchMode, but chosen by socket type and with no mode clearing.
        /// Success records the type.
        /// </summary>
        public void ConnectToNetworkInterface(NetworkInterfaceType networkInterfaceType)
        {
            Moto.Log.Debug(TAG, "Connect To " + networkInterfaceType.ToString());
            int newPortNumber = FindPort(networkInterfaceType);

            Moto.Log.Debug(TAG, "Socket port to be connected to " + newPortNumber.ToString());
            Dictionary<string, string> Extras = new Dictionary<string, string>();
            Extras.Add("PortNumber", newPortNumber.ToString());
            if (!this.pnp.Connect(this.portNumber, this.interfaceType, Extras))
            {
                throw new System.IO.IOException("Could not ConnectToNetworkInterface " + networkInterfaceType.ToString());
            }

            this.networkInterfaceType = networkInterfaceType;
        }

        /// <summary>
        /// SOCKET1 gives 11008 and SOCKET2 gives 11000. These are the same ports FindPort(Mode)
        /// returns for FTM and BP, so the two re-routing paths can reach the same socket.
        /// </summary>
        private int FindPort(NetworkInterfaceType type)
        {
            switch (type)
            {
                case NetworkInterfaceType.SOCKET1:
                    return 11008;

                case NetworkInterfaceType.SOCKET2:
                    return 11000;

                default:
                    throw new NotSupportedException("Unrecognized type: " + type.ToString());
            }
        }

        /// <summary>
        /// Reports whether the phone answers. The interface must arrive, and then either a version
        /// read or a property read must return non-blank text.
        /// </summary>
        public bool CheckConnection()
        {
            if (!this.pnp.WaitForArrival(this.portNumber, this.interfaceType, 30))
            {
                return false;
            }

            // Each probe swallows its own exception, so a failed version read still falls through
            // to the property read. False comes back only when both fail or return blank text.
            try
            {
                String version = Version("0011");
                if (version != null && version.Trim() != string.Empty)
                {
                    Moto.Log.Debug(TAG, "Read version: " + version);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                String name = this.Property("ro.build.version.full");
                if (name != null && name.Trim() != string.Empty)
                {
                    Moto.Log.Debug(TAG, "Read property: " + name);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }


        /// <summary>
        /// Most wrappers like this one create a command object and let Send build it with the hex
        /// payload, or build it with no payload when data is null.
        /// </summary>
        public String AdConv(String data)
        {           
            AD_CONV testCommand = new AD_CONV();
            return Send(testCommand, data);
        }

        /// <summary>
        /// Sends opcode 0FF0 and takes the 18 hex characters starting at index 6. From that slice
        /// it keeps index 2, then swaps each later pair of digits and drops indexes 0, 1 and 3. For
        /// example, "abcdefghijklmnopqr" becomes "cfehgjilknmporq", and those 15 characters go to
        /// the check-digit helper. A reply shorter than 24 characters makes Substring throw.
        /// </summary>
        public String Imei(String data)
        {
            String resp = Send("0FF0", data);
            resp = resp.Substring(6, 18);
            resp = new string(new char[]
            {
                resp[2],
                resp[5],
                resp[4],
                resp[7],
                resp[6],
                resp[9],
                resp[8],
                resp[11],
                resp[10],
                resp[13],
                resp[12],
                resp[15],
                resp[14],
                resp[17],
                resp[16]
            });
            resp = Moto.Convert.CalculateCheckDigit(resp);
            return resp;
        }
    
        /// <summary>
        /// Same digit reordering as Imei, but the slice starts at index 16 and is 28 characters
        /// long. Only its first 18 characters are used, yet the reply must still be at least 44
        /// characters long or Substring throws.
        /// </summary>
        public string Imei2(String data)
        {
            string text = this.Send("0FF0", data);
            text = text.Substring(16, 28);
            text = new string(new char[]
            {
                text[2],
                text[5],
                text[4],
                text[7],
                text[6],
                text[9],
                text[8],
                text[11],
                text[10],
                text[13],
                text[12],
                text[15],
                text[14],
                text[17],
                text[16]
            });
            text = Moto.Convert.CalculateCheckDigit(text);
            return text;
        }

        /// <summary>
        /// Decodes the hex reply to ASCII and accepts it only when it starts with the expected
        /// prefix. The IMEI is the 15 characters after the first colon. Any other reply gives an
        /// empty string, and fewer than 15 characters after the colon makes Substring throw.
        /// </summary>
        public string ImeiSamsung(String data)
        {
            String responseData = Send("0F01", data);
            byte[] bytes = Moto.Convert.HexToBytes(responseData);
            String result = Moto.Convert.BytesToAscii(bytes);
            String imei = string.Empty;

            if (result.StartsWith("SAT+RDIMEI="))
            {
                int colon = result.IndexOf(':');
                if (colon > 0)
                {
                    imei = result.Substring(colon + 1, 15);
                }
            }

            return imei;
        }

        /// <summary>
        /// The reply is returned as decoded ASCII with no reordering. An "ERROR" reply, matched
        /// case-insensitively, is replaced by fifteen zeros.
        /// </summary>
        public string ImeiMtk(String data)
        {
            string responseData = this.Send("0FF0", data);
            byte[] bytes = Moto.Convert.HexToBytes(responseData);
            string imei = Moto.Convert.BytesToAscii(bytes);
            if (string.Compare(imei, "ERROR", true) == 0)
            {
                imei = "000000000000000";
            }
            return imei;
        }

        /// <summary>
        /// Takes 14 hex characters from index 6 and reverses their byte order while keeping the
        /// digits within each pair. For example, "00112233445566" becomes "66554433221100", and the
        /// result goes to the check-digit helper. A reply shorter than 20 characters makes
        /// Substring throw.
        /// </summary>
        public String Meid(String data)
        {
            String responseData = Send("0FF0", data);
            responseData = responseData.Substring(6, 14);
            responseData = new string(new char[]
            {
                responseData[12],
                responseData[13],
                responseData[10],
                responseData[11],
                responseData[8],
                responseData[9],
                responseData[6],
                responseData[7],
                responseData[4],
                responseData[5],
                responseData[2],
                responseData[3],
                responseData[0],
                responseData[1]
            });
            responseData = Moto.Convert.CalculateCheckDigit(responseData);
            return responseData;
        }

        public String Invm(String data)
        {
            return Send("0012", data);
        }

        public String IrRc(String data)
        {
            IrRC testCommand = new IrRC();
            return Send(testCommand, data);
        }

        public String Nfc(String data)
        {          
            NFC testCommand = new NFC();
            return Send(testCommand, data);
        }

        /// <summary>
        /// The request payload is a 00 byte, the property name as ASCII hex, and a 00 terminator.
        /// In the reply, the first four hex characters are a length and the rest is the ASCII
        /// value. A reply shorter than five characters throws.
        /// </summary>
        public String Property(String propertyName)
        {
            string hex = Moto.Convert.BytesToHex(Moto.Convert.AsciiToBytes(propertyName));
            string cmdData = "00" + hex + "00";
            String responseData = this.Send("0102", cmdData);
            if (responseData.Length < 5)
            {
                throw new NotSupportedException(string.Format("Cannot read {0} value: '{1}'", propertyName, responseData));
            }
            string lengthHex = responseData.Substring(0, 4);
            responseData = responseData.Substring(4);
            string value = Moto.Convert.BytesToAscii(Moto.Convert.HexToBytes(responseData));
            // Re-encodes the decoded value's length as a two-byte hex string and compares it,
            // ignoring case, with the reply's length prefix. Only the log assert sees a mismatch,
            // and the value is still returned.
            string valueLengthHex = Moto.Convert.BytesToHex(Moto.Convert.UShortToBytes((ushort)value.Length));
            Moto.Log.Assert(TAG, lengthHex.ToLowerInvariant() == valueLengthHex.ToLowerInvariant(), string.Format("Property value '{0}' should have length {1}", value, lengthHex));
            return value;
        }
        
        /// <summary>
        /// Any payload is ignored; the command is always sent empty. A null reply from a successful
        /// Send marks the device disconnected, while a failure still throws.
        /// </summary>
        public string PwrOff(String data)
        {
            Moto.Log.Assert(TAG, data == null || data == string.Empty, "No data is supported yet for PwrOff");
            PWR_OFF testCommand = new PWR_OFF();
            String result = Send(testCommand, string.Empty);
            if (result == null)
            {
                device.Disconnected = true;
            }

            return result;
        }

        /// <summary>
        /// Reads an element selected by its hex payload. SwitchMode and the flag helpers use it,
        /// and each strips or inspects the returned hex.
        /// </summary>
        public String Rdelem(String data)
        {
            testcommandclass testCommand = new testcommandsharp.Rdelem();           
            return Send(testCommand, data);
        }

        /// <summary>
        /// Sends opcode 0022 with no payload and waits two seconds. It then passes CheckConnection
        /// to the wait helper with a 60-second span and returns that helper's result as text.
        /// </summary>
        public String Restart(String data)
        {
            Moto.Log.Assert(TAG, data == null || data == string.Empty, "No data is supported yet for PwrOff");
            Send("0022", string.Empty);
            Moto.Thread.Wait(TimeSpan.FromSeconds(2));
            return Moto.Thread.Wait(TimeSpan.FromSeconds(60), CheckConnection).ToString();
        }
          
        public String Rq(String data)
        {            
            RQ testCommand = new RQ();           
            return Send(testCommand, data);
        }

        public String Rtcc(String data)
        {           
            RTCC testCommand = new RTCC();
            return Send(testCommand, data);
        }

        public String Stelem(String data)
        {
            testcommandclass testCommand = new STELEM();
            return Send(testCommand, data);
        }

        /// <summary>
        /// The payload becomes the command's Mode property rather than its data. A null is sent so
        /// Send builds the command with no payload.
        /// </summary>
        public string Suspend(string data)
        {
            SUSPEND suspend = new SUSPEND();
            suspend.Mode = data;
            return Send(suspend, (string)null);
        }

        public String Temp(String data)
        {
            TEMP testCommand = new TEMP();
            return Send(testCommand, data);
        }

        public String TouchScreen(String data)
        {
            return Send("0C19", data);
        }

        public String TstDisp(String data)
        {
            TST_DISP testCommand = new TST_DISP();
            return Send(testCommand, data);
        }

        public String TstMsd(String data)
        {
            TST_MSD testCommand = new TST_MSD();
            return Send(testCommand, data);
        }

        public String Utag(String data)
        {
            return Send("0108", data);
        }

        /// <summary>
        /// Send's return value is ignored because the reply is read back from the command object.
        /// Requests 1200 and 1201 come back as hex, and every other request comes back as ASCII
        /// through the reader's argument of 1.
        /// </summary>
        public String Version(String data)
        {
            testcommandsharp.Version testCommand = new testcommandsharp.Version();           
            testCommand.Command = data;
  
            Send(testCommand, data);

            if (data == "1200" || data == "1201")
            {
                return testCommand.GetTestCommandDataStringHex();
            }
            else
            {
                return testCommand.GetTestCommandDataStringAscii(1);
            }
        }

        /// <summary>
        /// Maps the EFUSE reply: "00" gives "No" and "01" gives "Yes". Any other reply gives an
        /// empty string rather than an error.
        /// </summary>
        public String Secure(String data)
        {
            string secure = string.Empty;
            EFUSE testCommand = new EFUSE();
            String result = Send(testCommand, data);
            if (result == "00")
            {
                secure = "No";
            }
            else if (result == "01")
            {
                secure = "Yes";
            }
            return secure;
        }

        public String Battery(String data)
        {
            BATT testCommand = new BATT();

            // The first two hex characters pick the action, and values above 14 are rejected. For
            // example, "0F" parses to 15 and throws. The full string, first byte included, is
            // still sent as the payload. Data shorter than two characters makes Substring throw.
            int action = Convert.ToInt32(data.Substring(0, 2), 16);
            if (action < 0 || action > 14)
            {
                throw new System.NotSupportedException(string.Format("Action: {0} is not supported", action));
            }

            testCommand.BattAction = (BATT.Action)action;

            return Send(testCommand, data);
        }

        /// <summary>
        /// Builds the batch command here and uses the timed Send with 5000 and 90000, so it is not
        /// built again. Unlike Batch, unsolicited responses are not skipped.
        /// </summary>
        public string BatchWait(string data)
        {
             testcommandsharp.Batch testCommand = new testcommandsharp.Batch();            
             testCommand.Action = testcommandsharp.Batch.BatchAction.StartBatchFile;
             testCommand.LogAction = testcommandsharp.Batch.BatchLogAction.NoLogging;
             testCommand.RepeatCount = 1;
             testCommand.SkipUnsolictedResponse = false;
             testCommand.FileName = data;

             testCommand.Build();

            return Send(testCommand, 5000, 90000);            
        }

        /// <summary>
        /// Same batch start as BatchWait, but it skips unsolicited responses and uses the untimed
        /// Send. A null payload makes Send call Build() with no arguments.
        /// </summary>
        public string Batch(string data)
        {
           testcommandsharp.Batch testCommand = new testcommandsharp.Batch();            
           testCommand.Action = testcommandsharp.Batch.BatchAction.StartBatchFile;
           testCommand.LogAction = testcommandsharp.Batch.BatchLogAction.NoLogging;
           testCommand.RepeatCount = 1;
           testCommand.SkipUnsolictedResponse = true;
           testCommand.FileName = data;

           return Send(testCommand, (string)null);
        }

        /// <summary>
        /// The data argument is ignored, and loop-back is the only parameter sent.
        /// </summary>
        public string AmpsLoopBack(String data)
        {
            AMPS testCommand = new AMPS();            
            testCommand.AMPS_Parameter = AMPS.Parameter.LOOP_BACK;

            return Send(testCommand, (string)null);
        }

        public string Fsac(String data)
        {
             FSAC testCommand = new FSAC();
            
             // Only 3 scenarios are supported:
             // 1. open
             // 2. read
             // 3. close
            string[] word = data.Split(' '); 
            if (word[0] == "open")
            {                
                testCommand.FSACAction = FSAC.Action.OpenFileASCII;
                testCommand.FileName = word[1];
            }
            else if (word[0] == "read")
            {
                testCommand.FSACAction = FSAC.Action.ReadFile;
                testCommand.NumberOfBytes = UInt32.Parse(word[1]);
            }            
            else if (word[0] == "close")
            {               
                testCommand.FSACAction = FSAC.Action.CloseFile;
            }
            else
            {
                return string.Empty;
            }

            return Send(testCommand, (string)null);
        }

        /// <summary>
        /// Scans with all six BSSID bytes set to 255, infrastructure type, no probe delay, channel
        /// times of 0 to 150, and a single channel. The SSIDs are read from the command object
        /// after Send, not from the hex reply.
        /// </summary>
        public List<string> WlanScan()
        {
            testcommandsharp.WLAN testCommand = new testcommandsharp.WLAN();           
            testCommand.WlanAction = testcommandsharp.WLAN.Action.Scan;            
            testCommand.BSSIDMacAddress1 = 255;
            testCommand.BSSIDMacAddress2 = 255;
            testCommand.BSSIDMacAddress3 = 255;
            testCommand.BSSIDMacAddress4 = 255;
            testCommand.BSSIDMacAddress5 = 255;
            testCommand.BSSIDMacAddress6 = 255;
            testCommand.BSSType = (uint)testcommandsharp.WLAN.BSS_TYPE.WLAN_INFRASTRUCTURE;
	        testCommand.ProbeDelay = 0;
	        testCommand.MinimumChannelTime = 0;
	        testCommand.MaximumChannelTime = 150;
            testCommand.ChannelScanned1 = (byte)AppParams.ChannelFrequencyType.WLAN_6;
                         
            Send(testCommand, (string)null);
            
            return testCommand.SSIDReturned;		  		         
        }

        /// <summary>
        /// Runs a fastboot test object against the stored port, passing a fresh parameter struct
        /// and an empty command. Its status is ignored, and there is a five-second wait first.
        /// </summary>
        public void FastBootReboot()
        {
            var tst = new CfcNexTest.Tests.FastBootReboot();
            CfcNexTest.DataAccess.ParametricDataStruct parm = new CfcNexTest.DataAccess.ParametricDataStruct();
            testcommandsharp.testcommandclass testCommand = new testcommandsharp.testcommandclass();
            Moto.Thread.Wait(TimeSpan.FromSeconds(5));
            tst.Execute("Reboot", this.portNumber, testCommand, ref parm);
        }

        /// <summary>
        /// Reads identifiers through the fastboot query test and returns the MEID. When the MEID is
        /// null or blank it falls back to the IMEI, which may itself be null.
        /// </summary>
        public string FastBootSn()
        {
            var tst = new CfcNexTest.Tests.FastBootQueryImeiMeid();
            tst.ConvertToMEIDIfDMEID = true;
            tst.CurrentPhoneIdentifiers = new PhoneIdentifiers();
            CfcNexTest.DataAccess.ParametricDataStruct parm = new CfcNexTest.DataAccess.ParametricDataStruct();
            testcommandsharp.testcommandclass testCommand = new testcommandsharp.testcommandclass();
            Moto.Thread.Wait(TimeSpan.FromMilliseconds(50));
            tst.Execute("Read SN", this.portNumber, testCommand, ref parm);
            string sn = tst.CurrentPhoneIdentifiers.PhoneMeid;
            if (sn == null || sn.Trim() == string.Empty)
            {
                sn = tst.CurrentPhoneIdentifiers.PhoneImei;
            }
            return sn;
        }

        /// <summary>
        /// A nonzero fastboot status throws ArgumentOutOfRangeException. Only status 0 returns the
        /// OEM response.
        /// </summary>
        public string FastBootOem(string command)
        {
            CfcNexTest.Tests.FastBootOEM oem = new CfcNexTest.Tests.FastBootOEM();
            oem.OemCommand = command;
            CfcNexTest.DataAccess.ParametricDataStruct parm = new CfcNexTest.DataAccess.ParametricDataStruct();
            testcommandsharp.testcommandclass testCommand = new testcommandsharp.testcommandclass();
            Moto.Thread.Wait(TimeSpan.FromMilliseconds(50));
            int ret = oem.Execute("OEM Command", this.portNumber, testCommand, ref parm);
            if (ret != 0)
            {
                throw new ArgumentOutOfRangeException("Fastboot status is not success: " + ret.ToString());
            }

            return oem.OemResponse;
        }

        /// <summary>
        /// Reads the element, drops its first two hex characters, and compares the 32 hex
        /// characters (16 bytes) at hex offset 200 (byte 100) with a fixed marker, ignoring case.
        /// Only an exact match sets FilePhoneHalt, and any other content gives None.
        /// </summary>
        public DeviceFlags ReadFlags()
        {
            DeviceFlags deviceFlags = DeviceFlags.None;
            int index = 100;
            String responseData = Rdelem("2726000100000080").Substring(2);
            String hexString = responseData.Substring((index * 2), 32);
            if (hexString.ToLowerInvariant() == "4F60ECDAA3DA49598A49A593E28D221E".ToLowerInvariant())
            {
                deviceFlags |= DeviceFlags.FilePhoneHalt;
            }
           
            return deviceFlags;
        }

        /// <summary>
        /// Read-modify-write on the same element that ReadFlags reads. The 32 hex characters at
        /// offset 200 become either the marker or zeros, and the rest of the element is kept. For a
        /// 256-character reply, characters 0–199 and 232 onward are preserved. Flags other than
        /// FilePhoneHalt write zeros.
        /// </summary>
        public void WriteFlags(DeviceFlags flags)
        {
            int index = 100;
            String responseData = Rdelem("2726000100000080").Substring(2);
            string hexValue = "00000000000000000000000000000000";

            if ((flags & DeviceFlags.FilePhoneHalt) == DeviceFlags.FilePhoneHalt)
            {
                hexValue = "4F60ECDAA3DA49598A49A593E28D221E";
            }

            String restAsciiFront = responseData.Substring(0, (index * 2));
            String restAsciiRear = responseData.Substring((index * 2) + 32);
            String restAscii = restAsciiFront + hexValue + restAsciiRear;
            // The selector is prepended again because the read reply had its first two characters
            // stripped. The write payload is selector plus the full modified element.
            Stelem("2726000100000080" + restAscii);
        }

        #region Raw FTM
        /// <summary>
        /// Runs as the custom execute step inside Send, so the NotSupportedException from the type
        /// check is caught there and re-thrown with the "Error sending command" message. Send and
        /// receive both get a 60000 timeout.
        /// </summary>
        private int ExecuteRawFtm(testcommandclass testCommand, string data)
        {
            if (!typeof(QualcommRawCommand).IsAssignableFrom(testCommand.GetType()))
            {
                throw new NotSupportedException("Cannot call Raw FTM command from different class: " + testCommand.GetType().Name);
            }

            return ((QualcommRawCommand)testCommand).Execute(data, this.portNumber, this.interfaceType, 60000, 60000);
        }

        /// <summary>
        /// Sends a raw hex frame through the delegate path. The hex string Send returns is
        /// discarded, and the frame's reply is read from ResponseData instead, so it may be null.
        /// </summary>
        public string SendRawFtm(String data)
        {
            Moto.Log.Verbose(TAG, string.Format("Sending Raw FTM Command: {0}", data ?? string.Empty));

            QualcommRawCommand testCommand = new QualcommRawCommand();
            Send(testCommand, (testCommandToExecute) =>
            {
                return ExecuteRawFtm(testCommandToExecute, data);
            });
            string ftmResponse = testCommand.ResponseData;
            Moto.Log.Verbose(TAG, "FTM response: " + (ftmResponse ?? "NULL"));
            return ftmResponse;
        }

        /// <summary>
        /// Performs only a read, with a 10000 timeout, and sends nothing. ReadRawFtm uses it to
        /// collect a reply that arrives after an earlier raw send.
        /// </summary>
        private int ExecuteRawFtm(testcommandclass testCommand)
        {
            if (!typeof(QualcommRawCommand).IsAssignableFrom(testCommand.GetType()))
            {
                throw new NotSupportedException("Cannot call Raw FTM command from different class: " + testCommand.GetType().Name);
            }

            return ((QualcommRawCommand)testCommand).ExecuteAsynchronousRead(this.portNumber, 10000);
        }

        public String ReadRawFtm()
        {
            Moto.Log.Verbose(TAG, string.Format("Reading Raw FTM Command"));

            QualcommRawCommand testCommand = new QualcommRawCommand();

            Send(testCommand, (testCommandToExecute) =>
            {
                return ExecuteRawFtm(testCommandToExecute);
            });
            string ftmResponse = testCommand.ResponseData;
            Moto.Log.Verbose(TAG, "FTM response: " + (ftmResponse ?? "NULL"));
            return ftmResponse;
        }

        /// <summary>
        /// Reuses the raw execute step, so the type check there decides whether the buffered
        /// command is accepted. Each buffered reply is turned into hex in arrival order, and no
        /// replies gives an empty list rather than an error.
        /// </summary>
        public List<string> SendRawFtmBuffered(string data)
        {
            Moto.Log.Verbose(TAG, string.Format("Sending Buffered Raw FTM Command: {0}", data ?? string.Empty));

            QualcommCommandBuffered testCommand = new QualcommCommandBuffered();
            Send(testCommand, (testCommandToExecute) =>
            {
                return ExecuteRawFtm(testCommandToExecute, data);
            });

            List<string> ftmResponses = new List<string>();
            foreach (List<byte> response in testCommand.BufferedResponses)
            {
                string ftmResponse = Moto.Convert.BytesToHex(response.ToArray());
                Moto.Log.Verbose(TAG, "FTM response: " + ftmResponse);
                ftmResponses.Add(ftmResponse);
            }

            if (ftmResponses.Count < 1)
            {
                Moto.Log.Verbose(TAG, "No FTM response");
            }
            return ftmResponses;
        }
        #endregion

        #region Test Commands

        /// <summary>
        /// Public entry for a bare opcode with a hex payload. A null opcode throws before anything
        /// is built, and the built command goes to the untimed core Send.
        /// </summary>
        public String Send(String opcode, String data)
        {
            Moto.Log.Verbose(TAG, string.Format("Sending TCMD: {0} - {1}", opcode ?? "NULL", data ?? string.Empty));
            if (opcode == null)
            {
                throw new NotSupportedException("Opcode cannot be null");
            }

            testcommandclass testCommand = new testcommandclass();
            testCommand.Build(opcode, data);
            return Send(testCommand);
        }

        /// <summary>
        /// Same as the untimed opcode overload, but the send and receive timeouts reach the
        /// device's Execute call.
        /// </summary>
        public String Send(String opcode, String data, int SendTimeout, int ReceiveTimeout)
        {
            Moto.Log.Verbose(TAG, string.Format("Sending TCMD: {0} - {1}", opcode ?? "NULL", data ?? string.Empty));
            if (opcode == null)
            {
                throw new NotSupportedException("Opcode cannot be null");
            }

            testcommandclass testCommand = new testcommandclass();
            testCommand.Build(opcode, data);
            return Send(testCommand, SendTimeout, ReceiveTimeout);
        }

        /// <summary>
        /// A non-null payload is built into the command, and a null payload builds it with no data.
        /// Helpers whose command objects carry their own settings pass null on purpose.
        /// </summary>
        private String Send(testcommandclass testCommand, string data)
        {
            Moto.Log.Verbose(TAG, string.Format("Sending TCMD: {0} - {1}", testCommand.OpCode ?? "NULL", data ?? string.Empty));
            if (data != null)
            {
                testCommand.Build(data);
            }
            else
            {
                testCommand.Build();
            }

            return Send(testCommand);
        }

        private String Send(testcommandclass testCommand)
        {
            return Send(testCommand, (Func<testcommandclass, int>)null);
        }

        private String Send(testcommandclass testCommand, int SendTimeout, int ReceiveTimeout)
        {
            return Send(testCommand, null, SendTimeout, ReceiveTimeout);
        }

        /// <summary>
        /// Core execution path. A status of 0 is the only success. A nonzero status or any
        /// exception, including one from a custom execute step, becomes a NotSupportedException
        /// carrying the reason, and the original exception is only logged. On success the reply hex
        /// is returned even when it is null or blank.
        /// </summary>
        private String Send(testcommandclass testCommand, Func<testcommandclass, int> customExecute)
        {
            if (this.device == null)
            {
                throw new NotSupportedException("Test commands not supported, not connected to any device");
            }

            bool succeeded = false;
            string failReason = string.Empty;

            try
            {
                int result = -1;
                if (customExecute == null)
                {
                    result = testCommand.Execute(this.portNumber, this.interfaceType);
                }
                else
                {
                    result = customExecute(testCommand);
                }

                if (result == 0)
                {
                    succeeded = true;
                }
                else
                {
                    failReason = "Command failed with status " + result.ToString();
                    Moto.Log.Verbose(TAG, failReason);
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Verbose(TAG, ex.ToString());
                failReason = "Error sending command: " + ex.Message;
            }

            if (!succeeded)
            {
                throw new NotSupportedException(failReason);
            }

            string responseData = testCommand.GetTestCommandDataStringHex();
            if (responseData != null && responseData.Trim() != string.Empty)
            {
                Moto.Log.Verbose(TAG, "TCMD response: " + responseData);
            }
            else
            {
                Moto.Log.Verbose(TAG, "TCMD response is empty");
            }

            return responseData;
        }
            
        /// <summary>
        /// Same rules as the untimed core Send. The two timeouts apply only to the default Execute
        /// call, and a custom execute step does not receive them.
        /// </summary>
        private String Send(testcommandclass testCommand, Func<testcommandclass, int> customExecute, int SendTimeout, int ReceiveTimeout)
        {
            if (this.device == null)
            {
                throw new NotSupportedException("Test commands not supported, not connected to any device");
            }

            bool succeeded = false;
            string failReason = string.Empty;

            try
            {
                int result = -1;
                if (customExecute == null)
                {
                    result = testCommand.Execute(this.portNumber, this.interfaceType, SendTimeout, ReceiveTimeout);
                }
                else
                {
                    result = customExecute(testCommand);
                }

                if (result == 0)
                {
                    succeeded = true;
                }
                else
                {
                    failReason = "Command failed with status " + result.ToString();
                    Moto.Log.Verbose(TAG, failReason);
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Verbose(TAG, ex.ToString());
                failReason = "Error sending command: " + ex.Message;
            }

            if (!succeeded)
            {
                throw new NotSupportedException(failReason);
            }

            string responseData = testCommand.GetTestCommandDataStringHex();
            if (responseData != null && responseData.Trim() != string.Empty)
            {
                Moto.Log.Verbose(TAG, "TCMD response: " + responseData);
            }
            else
            {
                Moto.Log.Verbose(TAG, "TCMD response is empty");
            }

            return responseData;
        }
        #endregion
    }
}
