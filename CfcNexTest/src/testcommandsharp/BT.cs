/*
 * Builds the payload of a Bluetooth test command and reads a MAC address back from its reply.
 * Build turns BTAction into a hex action code, which is two digits for most values and four for
 * ReadBluetoothMacAddress. It appends the data that action needs and passes the string to the base
 * Build overload. After the exchange, ParseResponseData fills BTMacAddressResponseData only for
 * the two MAC-read actions. It switches on the same BTAction that Build used, so BTAction must
 * still hold the action that was sent.
 */
using System;

namespace testcommandsharp
{
    #region NexTestInterfacing

    /// <summary>
    /// Bluetooth command 0042. Most actions send one action byte. Some append caller-supplied hex
    /// such as HCISendString or BTPingSendString, which is sent without checks.
    /// </summary>
    public class BT : testcommandclass
    {

        #region Enum - Action

        /// <summary>
        /// Build writes these values as hex. None of them is zero, so an unset BTAction falls to
        /// the default branch of Build.
        /// </summary>
        public enum Action : int
        {
            HciCommandMessage               = 0x11,
            SetHciTestMode                  = 0x91,
            SetL2capTestMode                = 0x92,
            StartBluetoothTestFirmware      = 0x94,
            StartBluetoothNormalFirmware    = 0x95,
            TerminateBluetooth              = 0x96,
            SetBluetoothWakePinHigh         = 0x97,
            SetBluetoothWakePinLow          = 0x98,
            ReadBluetoothHostWakePin        = 0x99,
            L2capEchoRequest                = 0x9A,
            BluetoothPairing                = 0x9B,
            /// <summary>
            /// This value is wider than a byte, so Build formats it with 4 digits ("1101") while
            /// the other actions use 2.
            /// </summary>
            ReadBluetoothMacAddress         = 0x1101,
            ReadBluetoothMacAddressPro      = 0x9C,
            WriteBluetoothMacAddress        = 0x9D,
            BluetoothPowerOutPro            = 0x12,
            BluetoothHCIResetPro            = 0x13,
            BluetoothEnableDUTPro           = 0x14
        }

        #endregion

        #region Enum - FirmwareType

        public enum FirmwareType : int
        {
            TestFirmware    = 0x00,
            NormalFirmware  = 0x01
        }

        #endregion

        #region Enum - ResetType

        public enum ResetType : int
        {
            HardReset   = 0x00,
            SoftReset   = 0x01
        }

        #endregion

        #region Properties - Test Command - Input

        /// <summary>
        /// BTAction selects both the payload layout in Build and whether ParseResponseData reads an
        /// address from the reply.
        /// </summary>
        public BT.Action BTAction { get; set; }

        public BT.FirmwareType BTFirmwareType { get; set; }

        public BT.ResetType BTResetType { get; set; }

        public string BTRequestData { get; set; }

        /// <summary>
        /// Only WriteBluetoothMacAddress uses this value, and it pads it to 12 characters. A longer
        /// value is not cut, because PadLeft never shortens a string.
        /// </summary>
        public string BTMacAddress { get; set; }
        
        public string ReadMacAddress { get; set; }

        /// <summary>
        /// This string is appended unchanged after the action code for HciCommandMessage,
        /// ReadBluetoothMacAddress and BluetoothPowerOutPro.
        /// </summary>
        public string HCISendString { get; set; }

        /// <summary>
        /// This string is appended unchanged after the action code, for L2capEchoRequest only.
        /// </summary>
        public string BTPingSendString { get; set; }
        #endregion

        #region Properties - Test Command - Output

        [TestCommandOutput]
        public string BTResponseData { get; private set; }

        public string sULMABuffer { get; private set; }

        /// <summary>
        /// Holds the last address read. Actions other than the two MAC reads leave it as it was.
        /// </summary>
        public string BTMacAddressResponseData { get; private set; }

        #endregion

        #region Constructor

        public BT()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0042";
            // The strings start empty, so an unset value adds nothing in Build.
            // WriteBluetoothMacAddress on a new instance sends twelve zeros instead of throwing a
            // NullReferenceException from PadLeft on null.
            BTRequestData = string.Empty;
            BTResponseData = string.Empty;
            BTMacAddress = string.Empty;
            sULMABuffer = string.Empty;
            ReadMacAddress = string.Empty;
            HCISendString = string.Empty;
            BTPingSendString = string.Empty;

            BTMacAddressResponseData = string.Empty;

        }

        #endregion

        #region Build and Execute

        public override int Build()
        {
            switch (BTAction)
            {
                case Action.HciCommandMessage:
                    // For example, HCISendString "030C00" gives the payload "11030C00".
                    return Build(((int)BTAction).ToString("X2") + HCISendString);

                case Action.StartBluetoothTestFirmware:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.StartBluetoothNormalFirmware:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.TerminateBluetooth:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.SetBluetoothWakePinHigh:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.SetBluetoothWakePinLow:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.ReadBluetoothHostWakePin:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.ReadBluetoothMacAddress:
                    // With HCISendString empty, the payload is just "1101".
                    return Build(((int)BTAction).ToString("X4") + HCISendString); 

                case Action.ReadBluetoothMacAddressPro:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.WriteBluetoothMacAddress:
                    // The address is left-padded with zeros to 12 hex digits, which is 6 bytes.
                    // For example, "1A2B" becomes "000000001A2B".
                    return Build(((int)BTAction).ToString("X2") + BTMacAddress.PadLeft(12,'0'));

                case Action.L2capEchoRequest:
                    return Build(((int)BTAction).ToString("X2") + this.BTPingSendString);

                case Action.BluetoothPairing:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.SetHciTestMode:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.SetL2capTestMode:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.BluetoothPowerOutPro:
                    return Build(((int)BTAction).ToString("X2") + HCISendString);

                case Action.BluetoothHCIResetPro:
                    return Build(((int)BTAction).ToString("X2"));

                case Action.BluetoothEnableDUTPro:
                    return Build(((int)BTAction).ToString("X2"));

                // An unset BTAction (0) or any value not listed builds nothing, and 0 is returned
                // without calling the base Build.
                default:
                    return 0;
            }
        }

        protected override void ParseResponseData(string responseData)
        {
            // The reply holds the address with its least significant byte first. Reading the pairs
            // from the highest offset down gives the usual most-significant-first order. Here the
            // address occupies offsets 14 to 24.
            if (Action.ReadBluetoothMacAddress == BTAction)
            {
                // For example, if the pairs at offsets 14, 16, 18, 20, 22 and 24 read "AA", "BB",
                // "CC", "DD", "EE" and "FF", the result is "FFEEDDCCBBAA".
                BTMacAddressResponseData = GetTestCommandDataStringHex(24, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(22, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(20, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(18, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(16, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(14, 2);
            }
            // The Pro variant has the same byte order, but the address occupies offsets 0 to 10.
            if (Action.ReadBluetoothMacAddressPro == BTAction)
            {
                // The first pair is assigned and the rest are appended, so any address left from
                // an earlier call is replaced rather than extended.
                BTMacAddressResponseData = GetTestCommandDataStringHex(10, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(8, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(6, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(4, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(2, 2);
                BTMacAddressResponseData += GetTestCommandDataStringHex(0, 2);
            }
        }

        #endregion
    }

    #endregion
}
