/*
 * Builds a TLV2 request for the signal strength seen on one physical ID and receive chain, then
 * reads the RSSI from the reply. The constructor fixes the send and expected response command
 * codes and the signature. Build fills SendParameters before calling the base Build, and
 * ParseResponseData runs the base parsing before looking up the RSSI value.
 */
using System;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// WlanTlv2 GetRssi command
    /// </summary>
    public class WlanTlv2GetRssi : WlanTlv2
    {
        #region Command variables
        /// <summary>
        /// Physical ID
        /// Use PhysicalIdType enumeration.
        /// </summary>
        [TestCommandInput]
        public PhysicalIdType PhysicalID { get; set; }

        /// <summary>
        /// Build accepts only RxChain0 or RxChain1; any other value throws ArgumentException.
        /// </summary>
        [TestCommandInput]
        public WlanTlvRxCommand.RxChainType RxChain { get; set; }

        /// <summary>
        /// Received RSSI in dBm
        /// </summary>
        [TestCommandOutput]
        public double Rssi { get; private set; }
        #endregion

        public WlanTlv2GetRssi()
        {
            SendCommandCode = Tlv2CommandCode.CMD_GETRSSI;
            SendCommandSignature = 0x7D52331D;
            ResponseCommandCode = Tlv2CommandCode.CMD_GETRSSIRSP;
        }

        /// <summary>
        /// Builds command to be sent.
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            // Clearing first keeps parameters from an earlier Build of this instance from being
            // sent twice.
            SendParameters.Clear();

            AddParameter(Tlv2Parameter.CodeType.PARM_PHYID, PhysicalID);
            // The chain enum is not sent as-is; it is mapped to a byte of 0 or 1 for PARM_CHAIN.
            if (RxChain == WlanTlvRxCommand.RxChainType.RxChain0)
            {
                AddParameter(Tlv2Parameter.CodeType.PARM_CHAIN, (Byte)0);
            }
            else if (RxChain == WlanTlvRxCommand.RxChainType.RxChain1)
            {
                AddParameter(Tlv2Parameter.CodeType.PARM_CHAIN, (Byte)1);
            }
            else
            {
                throw new ArgumentException(string.Format("WlanTlv2GetRssi command build error: RxChain value of '{0}' is invalid for this command.  RxChain must be RxChain0 or RxChain1.", RxChain));
            }
           
            // All parameters must be added before this call so they are part of the built command.
            base.Build();

            return 0;
        }

        #region Response parsing
        protected override void ParseResponseData()
        {
            base.ParseResponseData();
            Rssi = Convert.ToDouble(GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_RSSI));
        }
        #endregion
    }
}
