/*
 * Runs text commands over the ADB interface. Execute resolves the port, restarts a per-instance
 * stopwatch, sends Command, reads one ASCII reply and copies it to CommandResponse. The read goes
 * through the six-argument ReceiveData, which calls the three-argument overload that holds the
 * per-port lock. The SendData override turns hex input into text before sending, and the hex
 * ReceiveData path converts a reply back, so callers can work in either format. ADBPush and
 * ADBPull only build Command from two paths and then run the base Execute.
 */
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;

namespace testcommandsharp
{
    /// <summary>
    /// Shell command over the ADB interface. Execute sends Command as text and stores the ASCII
    /// reply in CommandResponse. It always returns 0, and any failure is reported through
    /// CheckPnPError.
    /// </summary>
    public class ADB : testcommandclass
    {
        #region Properties
        public string Command { get; set; }
        public string CommandResponse { get; private set; }
        #endregion

        public ADB()
        {
            OpCodeGroup = OpCodeGroupType.ADB;
            OpCode = "0000";
            cq = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB;
        }

        public override int Execute(int portNumberToUse, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            int result = 0;
            // A negative port means the shared static port, unless IgnoreStaticPortNumber is set.
            if (!IgnoreStaticPortNumber && portNumberToUse < 0)
            {
                // For example, a caller passing -1 uses the shared static port number, but with
                // IgnoreStaticPortNumber set the -1 is passed on to SendData and ReceiveData
                // unchanged.
                portNumberToUse = testcommandclass.portNumber;
            }
            // The stopwatch is created once and reused. Calling Reset before Start makes the
            // logged total cover only this call and not earlier calls on the same instance.
            if (this.Timer == null)
            {
                this.Timer = new Stopwatch();
            }
            this.Timer.Reset();
            this.Timer.Start();
            this.Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            this.Log("Info", "Port #" + portNumberToUse + " | Send timeout = " + sendTimeout.ToString() + "msec | Receive timeout = " + receiveTimeout.ToString() + "msec", TraceEventType.Information);
            // Command is copied into SendString because the three-argument SendData has no payload
            // parameter.
            this.SendString = this.Command;
            this.SendData(portNumberToUse, type, sendTimeout);

            // ASCII format skips the hex conversion in the overload below, so CommandResponse
            // holds the reply text exactly as it was read.
            this.ReceiveData(DataFormatType.ASCII, portNumberToUse, type, receiveTimeout, 0, 0x00);

            this.CommandResponse = this.ReceiveString;
            this.Log("Timer", string.Format("Total time to execute = {0} msec", this.Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
            this.Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            return result;
        }

        protected override void SendData(DataFormatType dataFormat, string dataToSend, int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int timeout)
        {
            // For example, the hex input "6C73" is sent as the two characters "ls".
            if (dataFormat == DataFormatType.Hex)
            {
                this.SendString = Conversion.HexStringToAsciiString(dataToSend);
            }
            else
            {
                this.SendString = dataToSend;
            }
            // Both formats end in the three-argument overload, which Execute also calls after
            // setting SendString.
            this.SendData(portNumber, interfaceType, timeout);
        }

        protected override void ReceiveData(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int timeout)
        {
            int lastChunkReceived = 0;
            string status = string.Empty;
            // ReceiveString is cleared first so that if Read throws before writing its out value,
            // no reply from an earlier call is left behind.
            this.ReceiveString = string.Empty;
            // Reads are serialized per port through a shared lock object, so commands on the same
            // port do not interleave.
            lock (this.GetPortSyncRoot(portNumber))
            {
                 MyManager.Read(portNumber, interfaceType, timeout, 0, out this.ReceiveString, out status, out lastChunkReceived);
            }
            // The error check runs after the lock is released and uses the status text and
            // last-chunk value that Read reported.
            this.CheckPnPError("ReceiveData", lastChunkReceived, status);

            // Quoting the reply in the log makes an empty reply and any leading or trailing
            // whitespace visible.
            this.Log("Receive", string.Format("'{0}'", this.ReceiveString), TraceEventType.Information);
        }

        /// <summary>
        /// The expected length and stop byte are ignored. One read returns whatever arrives before
        /// the timeout.
        /// </summary>
        protected override void ReceiveData(DataFormatType dataFormat, int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int timeout, int expectedTotalBytesToRead, byte stopByte)
        {
            this.ReceiveData(portNumber, interfaceType, timeout);
            if (dataFormat == DataFormatType.Hex)
            {
                // Only callers that ask for Hex get the converted string. Execute asks for ASCII,
                // so CommandResponse is never converted.
                this.ReceiveString = Conversion.AsciiStringToHexString(this.ReceiveString);
            }
        }
    }


    public class ADBPush : ADB
    {
        #region Properties
        public string SourceFile { get; set; }
        public string DestinationFile { get; set; }
        #endregion

        public ADBPush() : base()
        {
            // Only the OpCode differs from ADB. The group and interface set by the base
            // constructor still apply.
            OpCode = "0001";
        }

        public override int Execute(int portNumberToUse, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            // Paths are joined with spaces and no quoting, so a path that contains a space splits
            // into extra arguments.
            this.Command = "push " + this.SourceFile + " " + this.DestinationFile;
            // For example, SourceFile "a.txt" and DestinationFile "/sdcard/a.txt" give the Command
            // "push a.txt /sdcard/a.txt" before the shared send and read run.
            return base.Execute(portNumberToUse, type, sendTimeout, receiveTimeout);
        }
    }

    public class ADBPull : ADB
    {
        #region Properties
        public string SourceFile { get; set; }
        public string DestinationFile { get; set; }
        #endregion

        public ADBPull()
            : base()
        {
            OpCode = "0002";
        }

        public override int Execute(int portNumberToUse, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            // A null path is concatenated as empty, so an unset DestinationFile leaves Command
            // ending in a bare space instead of throwing.
            this.Command = "pull " + this.SourceFile + " " + this.DestinationFile;
            return base.Execute(portNumberToUse, type, sendTimeout, receiveTimeout);
        }
    }
}
