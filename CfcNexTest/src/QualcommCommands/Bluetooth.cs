using System;
using System.Linq;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Base for the Bluetooth FTM commands. Subclasses set lengths and opcodes in their
    /// constructors and add their parameter bytes in Build.
    /// </summary>
    public class Bluetooth : SubsystemDispatchCommand
    {
        #region TestCommandProperties
        protected ushort CommandId { get; set; }
        protected ushort CommandLength { get; set; }
        protected byte PacketIdentifier { get; set; }
        protected ushort HciOpcode { get; set; }
        protected byte ParameterLength { get; set; }

        /// <summary>
        /// Command Opcodes for QXDM command 0x09D0, These are specific to 
        /// bluetooth drivers only,  not standard HCI commands. Therefore,
        /// different from standard HCI Opcode Group and Opcode Command fields.
        /// 
        /// For HCI commands, set CommandOpCode = 0xFF, and the HciOpcode will 
        /// take precedent for deriving the OpCode.
        /// </summary>
        protected sbyte CommandOpCode { get; set; }

        public int ResponseCommandId { get; private set; }

        public int ResponseCommandLength { get; private set; }

        public int Crc { get; private set; }

        public int ResponseHciOpcode { get; private set; }
        #endregion TestCommandProperties

        #region TestCommandMethods

        #region Constructors
        public Bluetooth()
            : base()
        {
            //  Many of these Bluetooth QXDM commands are similar which uses PacketID = 0x01.
            //  Its difference is reflected in the CommandOpCode.
            OpCodeGroup = OpCodeGroupType.QualcommBluetooth;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            SubsystemCommandCode = 4;
            CommandId = 0;
            PacketIdentifier = 0x01;
            // -1 means there is no driver sub-command, so OpCode falls back to HciOpcode.
            CommandOpCode = -1;
        }
        #endregion Constructors
        protected override void AddHeader()
        {
            base.AddHeader();
            // After the base header the order is CommandId, CommandLength, a two-byte zero,
            // PacketIdentifier, HciOpcode, ParameterLength; the parameters from Build follow.
            SendDataBytes.Add(CommandId);
            // In every subclass here CommandLength equals ParameterLength + 4: the packet id byte,
            // two opcode bytes and the length byte, then the parameters. Reset gives 0 + 4 = 4,
            // and RxBurst gives 21 + 4 = 25.
            SendDataBytes.Add(CommandLength);
            SendDataBytes.Add((ushort)0x00);
            SendDataBytes.Add(PacketIdentifier);
            SendDataBytes.Add(HciOpcode);
            SendDataBytes.Add(ParameterLength);
        }

        protected override void ParseResponseData()
        {
            //  Parse the response data which is in Qualcomm byte ordering.
            ResponseCommandId = (int)ReceivedDataBytes.ToUInt16(4);
            ResponseCommandLength = (int)ReceivedDataBytes.ToUInt16(6);
            Crc = (int)ReceivedDataBytes.ToUInt16(8);
            ResponseHciOpcode = (int)ReceivedDataBytes.ToUInt16(11);
        }
        #endregion TestCommandMethods

        #region OverridenTestCommandProperties
        /// <summary>
        /// Supports the case of returning the valid operation code for Bluetooth drivers.
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // A driver sub-command takes precedence over the HCI opcode, so RxBurstConfig
                // reports "0007" and HCIReset reports "0C03".
                if (CommandOpCode >= 0)
                    return CommandOpCode.ToString("X4");    //  4 hexadecimal digits.
                else
                    return HciOpcode.ToString("X4");         //  4 hexadecimal digits.
            }
            // The setter does nothing, so OpCode is always derived and assigning it has no effect.
            protected set { }
        }
        #endregion OverridenTestCommandProperties
    }

    public class BluetoothHCIReset : Bluetooth
    {
        #region TestCommandMethods
        #region Constructors
        public BluetoothHCIReset()
            : base()
        {
            CommandLength = 4;
            // HCI opcodes pack group and command as (OGF << 10) | OCF; 0x0C03 is group 3, command
            // 3, which is HCI_Reset.
            HciOpcode = (ushort)0xC03;
            ParameterLength = 0;
        }
        #endregion Constructors
        #endregion TestCommandMethods
    }

    /// <summary>
    /// Enables the DUT/dongle (silicon baseband) and putting DUT to fixed test mode.
    /// This will also turning the BT power-on, toggling reset line and initialize the device for test mode.
    /// </summary>
    public class BluetoothEnableDUT : Bluetooth
    {
        #region TestCommandMethods
        #region Constructors
        public BluetoothEnableDUT()
            : base()
        {
            CommandLength = 4;
            // 0x1803 is group 6, command 3, which HCI defines as Enable Device Under Test Mode.
            HciOpcode = (ushort)0x1803;
            ParameterLength = 0;
        }
        #endregion Constructors
        #endregion TestCommandMethods
    }

    public class BluetoothScanEnable : Bluetooth
    {
        #region TestCommandProperties
        public byte ScanEnable { get; set; }
        #endregion TestCommandProperties

        #region TestCommandMethods
        #region Constructors
        public BluetoothScanEnable()
            : base()
        {
            CommandLength = 5;
            // 0x0C1A is Write Scan Enable; its one parameter byte is added in Build.
            HciOpcode = (ushort)0xC1A;
            ParameterLength = 1;
            // 0x03 enables both inquiry scan and page scan.
            ScanEnable = 0x03;
        }
        #endregion Constructors

        public override int Build()
        {
            //  Build the data bytes.
            SendDataBytes.Add(ScanEnable);
            return 0;
        }
        #endregion TestCommandMethods
    }

    public class BluetoothAutoAccept : Bluetooth
    {
        #region TestCommandProperties
        public byte ConnectionSetup { get; set; }
        public byte ConnectionType { get; set; }
        public byte AutoAccept { get; set; }
        #endregion TestCommandProperties

        #region TestCommandMethods
        #region Constructors
        public BluetoothAutoAccept()
            : base()
        {
            CommandLength = 7;
            // 0x0C05 is Set Event Filter; the three defaults fill its three parameter bytes.
            HciOpcode = (ushort)0x0c05;
            ParameterLength = 3;
            ConnectionSetup = 0x02;
            ConnectionType = 0x00;
            AutoAccept = 0x03;
        }
        #endregion Constructors

        public override int Build()
        {
            //  Build the data bytes.
            SendDataBytes.Add(ConnectionSetup);
            SendDataBytes.Add(ConnectionType);
            SendDataBytes.Add(AutoAccept);
            return 0;
        }
        #endregion TestCommandMethods
    }

    /// <summary>
    /// Enable/Disable the Rx burst statistics reporting feature.
    /// </summary>
    public class BluetoothRxBurstConfig : Bluetooth
    {
        #region TestCommandProperties
        public ushort NumberOfPackets { get; set; }
        #endregion TestCommandProperties

        #region TestCommandMethods
        #region Constructors
        public BluetoothRxBurstConfig()
            : base()
        {
            CommandLength = 7;
            // 0xFC04 is a vendor-specific HCI opcode shared by the three commands below.
            // CommandOpCode selects the sub-command and is also sent as the first parameter byte.
            HciOpcode = (ushort)0xFC04;
            // Three bytes: the sub-command byte and the two-byte packet count.
            ParameterLength = 3;
            CommandOpCode = 0x07;
        }
        #endregion Constructors

        public override int Build()
        {
            //  Build the data bytes.
            SendDataBytes.Add(CommandOpCode);
            SendDataBytes.Add(NumberOfPackets);
            return 0;
        }
        #endregion TestCommandMethods
    }

    public class BluetoothRxBurst : Bluetooth
    {
        #region Enums
        public enum BluetoothPacketType : byte
        {
            NULL = 0x00,    //  ACL
            POLL = 0x01,    //  ACL
            FHS = 0x02,    //  ACL
            DM1 = 0x03,     //  ACL
            DH1 = 0x04,     //  ACL
            DM3 = 0x0A,     //  ACL
            DH3 = 0x0B,     //  ACL
            DM5 = 0x0E,     //  ACL
            DH5 = 0x0F,     //  ACL
            AUX1 = 0x09,     //  ACL
            _2_DH1 = 0x24,     //  ACL
            _2_DH3 = 0x2A,    //  ACL
            _2_DH5 = 0x2E,    //  ACL
            _3_DH1 = 0x28,    //  ACL
            _3_DH3 = 0x2B,    //  ACL
            _3_DH5 = 0x2F,    //  ACL

            HV1 = 0x05,    //  For SCO packet types
            HV2 = 0x06,
            HV3 = 0x07,
            DV = 0x08,
            EV3 = 0x17,    //  For eSCO packet types
            EV4 = 0x1C,
            EV5 = 0x1D,
            _2_EV3 = 0x36,
            _2_EV5 = 0x3C,
            _3_EV3 = 0x37,
            _3_EV5 = 0x3D
        };

        /// <summary>
        /// When 5 hops are used, the DUT shall switch channel for Rx/Tx every slot 
        /// starting from the Hop Channel selected by the tool (where the Hop Channel 
        /// is 1 of 79 modulo channels). The five hops shall constitute an arithmetic 
        /// sequence, where the hop delta between successive hops is calculated using the 
        /// following formula: (Channel-1)= (N*205) mod 79 ; N=0,..,4.
        /// 
        /// Mode 1 BT Test Mode
        /// When 79 hops are used, the DUT shall switch channel for Rx/Tx every slot 
        /// starting from the Hop Channel selected by the tool (where the Hop Channel 
        /// is 1 of 79 modulo channels). The 79 hops shall constitute an arithmetic 
        /// sequence, where the hop delta between successive hops is calculated using the 
        /// following formula: (Channel-1)= (N*205) mod 79 ; N=0,..,78.
        /// </summary>
        public enum HopingFunctionalityType : byte
        {
            HopOver5Channels = 0x00, //5 hops
            HopOverFullRangeOfChannelsStartingAtHopChannel0 = 0x01 //79 hops
        }

        #endregion Enums

        #region TestCommandProperties
        /// <summary>
        /// You can set 5 RfChannel channel for hopping (used in congestion areas) to 
        /// alleviate interference issue, only use index 0 for now.
        /// </summary>
        public byte[] HopChannels { get; set; }

        public BluetoothPacketType PacketType { get; set; }
        public OnOff DataWhitening { get; set; }
        public byte TransmitTxPower { get; set; }

        /// <summary>
        /// Power of the measured signal, on receipt of the packet.
        /// </summary>
        public byte ReceiverGain { get; set; }

        /// <summary>
        /// The device address used in 'DUT can act as a Master' (Test Mode 2). 
        /// According to Bluetooth spec, this device address is equal to 48 LSB bits of Sync Word in Access Code.
        /// </summary>
        public string TargetDeviceAddress { get; set; }
        public HopingFunctionalityType HopingFunctionality { get; set; }

        /// <summary>
        /// Payload length is used as mean of number of bits per packet. So, number of packets equations as follows:
        /// #of packets = Required # of bits / Mean # of bit per packet.
        /// NOTE:
        ///      The length will be calculated in base on max number of byte per packet type,
        ///      0 is default value. It meant, number of bit per packet will equals to max packet size.
        /// </summary>
        public ushort PayloadLength { get; set; }
        public byte LogicalTransportAddress { get; set; }
        #endregion TestCommandProperties

        #region TestCommandMethods
        public BluetoothRxBurst() : base()
        {
            CommandLength = 25;
            HciOpcode = (ushort)0xFC04;
            // The 21 bytes are sub-command 1, hop channels 5, TX frequency 1, four single bytes,
            // address 6, hopping 1, payload length 2 and LT address 1. The total holds only when
            // TargetDeviceAddress is twelve hex digits.
            ParameterLength = 21;
            CommandOpCode = 0x06;
            // All five entries are sent, and they are zero by default; resizing the array changes
            // the parameter count.
            HopChannels = new byte[5];
            LogicalTransportAddress = 0x00;
            PayloadLength = 0x00;
        }

        public override int Build()
        {
            SendDataBytes.Add(CommandOpCode);
            byte[] myArrayInBytes;

            foreach (byte b in HopChannels)
            {
                SendDataBytes.Add(b);
            }

            //  Byte 2: TX freq
            SendDataBytes.Add(0x04);
            SendDataBytes.Add((byte)PacketType);            // Byte 3
            SendDataBytes.Add((byte)DataWhitening);         // Byte 4
            SendDataBytes.Add(TransmitTxPower);             // Byte 5
            SendDataBytes.Add(ReceiverGain);                // Byte 6
            // Address bytes are sent in reverse order, so "0123456789AB" goes out as AB 89 67 45
            // 23 01.
            myArrayInBytes = Conversion.HexStringToByteArray(TargetDeviceAddress);
            for (int i = myArrayInBytes.Length - 1; i >= 0; i--)
            {
                SendDataBytes.Add(myArrayInBytes[i]);       // Byte[10:7]      
            }
            SendDataBytes.Add((byte)HopingFunctionality);   // Byte 11

            SendDataBytes.Add(PayloadLength);               // Byte [13:12]
            SendDataBytes.Add(LogicalTransportAddress);     // Byte 17
            return 0;
        }
        #endregion TestCommandMethods
    }

    public class BluetoothTestStats : Bluetooth
    {
        /// <summary>
        /// Replaced on every Execute and null before the first run.
        /// </summary>
        public BluetoothTestStatsLog BluetoothTestStatistics { get; private set; }

        #region TestCommandMethods
        #region Constructors
        public BluetoothTestStats()
            : base()
        {
            CommandLength = 5;
            HciOpcode = (ushort)0xFC04;
            // The only parameter is the sub-command byte.
            ParameterLength = 1;
            CommandOpCode = 0x02;
        }
        #endregion Constructors

        public override int Build()
        {
            //  Build the data bytes.
            SendDataBytes.Add(CommandOpCode);
            return 0;
        }

        public override int Execute(int portNumberToSendTo, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int sendTimeout, int receiveTimeout)
        {
            // A new log is made for each run so statistics from an earlier run are not mixed in.
            // The read starts only after the send returns 0; any other code is returned unchanged.
            BluetoothTestStatistics = new BluetoothTestStatsLog();
            int errorCode = base.Execute(portNumberToSendTo, interfaceType, sendTimeout, receiveTimeout);
            if (errorCode == 0)
            {
                errorCode = BluetoothTestStatistics.ExecuteAsynchronousRead();
            }
            return errorCode;
        }
        #endregion TestCommandMethods
    }
}
