/*
 * Builds the path-select override request for one carrier and band as a five-byte payload:
 * carrier, band number, then the Tx, PRx and DRx override values. The band number is taken from
 * the text of the RfBand member name. AddHeader builds the header as for the main path even when
 * CurrentRxPath is Diversity, and restores the path afterwards.
 */
using Pritatro.NexTestEquipment.TestSet;
using System;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class SetPathSelOverrideIndex : RfCommand
    {
        public byte CarrierId { get; set; }
        public RfBand Band { get; set; }
        public PathSelectOverride TxPathSelectOverride { get; set; }
        public PathSelectOverride PRxPathSelectOverride { get; set; }
        public PathSelectOverride DRxPathSelectOverride { get; set; }

        #region methods

        public SetPathSelOverrideIndex()
        {
            // The default band is RfBand.NONE, which Build rejects, so Band has to be set before
            // building.
            CarrierId = 0;
            Band = RfBand.NONE;
            TxPathSelectOverride = PathSelectOverride.Normal_Online_Operation;
            PRxPathSelectOverride = PathSelectOverride.Normal_Online_Operation;
            DRxPathSelectOverride = PathSelectOverride.Normal_Online_Operation;
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_PATH_SEL_OVERRIDE_INDEX;
        }

        protected override void AddHeader()
        {
            if (CurrentRxPath == RxPath.Diversity)
            {
                CurrentRxPath = RxPath.Main;
                base.AddHeader();
                CurrentRxPath = RxPath.Diversity;
            }
            else
            {
                base.AddHeader();
            }
        }

        #endregion methods

        #region API Methods

        public override int Build()
        {
            byte bandNum = 0xFF;

            // For a name of the form BAND_41, Split on '_' gives BAND and 41, so bandNum is 41.
            // The part after the first underscore must parse as 0 to 255, or Convert.ToByte throws
            // FormatException or OverflowException. Names without BAND_ throw before any byte is
            // added.
            if (Band.ToString().Contains("BAND_"))
            {
                bandNum = Convert.ToByte(Band.ToString().Split('_')[1]);
            }
            else
            {
                throw new TestCommandException(TestCommandErrorCode.InvalidParameterSentForCommand, this,
                                               "FTM_SET_PATH_SEL_OVERRIDE_INDEX command is only supported for LTE bands",
                                               TraceEventType.Critical);
            }

            SendDataBytes.Add(CarrierId);
            SendDataBytes.Add(bandNum);
            SendDataBytes.Add((byte)TxPathSelectOverride);
            SendDataBytes.Add((byte)PRxPathSelectOverride);
            SendDataBytes.Add((byte)DRxPathSelectOverride);

            return (int)TestCommandErrorCode.OK;
        }

        #endregion API Methods
    }
}
