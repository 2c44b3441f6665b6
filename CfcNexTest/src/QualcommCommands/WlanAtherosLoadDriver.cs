/*
 * Builds a subsystem-dispatch request on the FTM subsystem, with command code 22 and test command
 * 102, that carries a WLAN device number and a sub-command. The constructor fixes the routing
 * fields. AddHeader appends four 16-bit header values after the base header. Build then appends
 * the device number and the chosen sub-command, each as a 32-bit value.
 */
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanAtherosLoadDriver : SubsystemDispatchCommand
    {
        #region Public Properties

        ushort DataLength { get; set; }

        ushort ResponsePacketSize { get; set; }

        /// <summary>
        /// Atheros WLAN device number - default is 0.
        /// </summary>
        public uint WlanDeviceNumber { get; set; }

        uint TestCmdId { get; set; }

        public SubCmdType SubCmd { get; set; }

        #endregion

        #region Constructors

        public WlanAtherosLoadDriver()
        {
            this.OpCodeGroup = OpCodeGroupType.QualcommFtmWlan;
            this.SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            this.SubsystemCommandCode = 22;
            this.TestCmdId = 102;
        }

        #endregion Constructors

        #region Protected Methods

        protected override void AddHeader()
        {
            base.AddHeader();
            // TestCmdId is held as a uint but written as 16 bits; the fixed value 102 fits, and
            // anything above 65535 would be cut down by the cast.
            SendDataBytes.Add((ushort)TestCmdId);
            SendDataBytes.Add(DataLength);

            SendDataBytes.Add(ResponsePacketSize);
            SendDataBytes.Add((ushort)1);
        }

        #endregion Protected Methods

        #region Public Methods

        public override int Build()
        {
            // Body follows the header fields: device number, default 0, then the numeric code of
            // the chosen SubCmdType, each written as a 32-bit value.
            SendDataBytes.Add(WlanDeviceNumber);
            SendDataBytes.Add((uint)SubCmd);
            return 0;
        }

        #endregion Public Methods

        #region Public Enums

        public enum SubCmdType : uint
        {
            Load = 0x4C,
            Unload = 0x55,
            Auto = 0x41
        }

        #endregion Public Enums
    }
}
