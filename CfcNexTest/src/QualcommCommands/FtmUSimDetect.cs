/*
 * Issues UIM diag sub-command 23 and decodes the reply into a status word, a transaction ID, an
 * operation slot, and one pair of bytes per reported slot. The status and transaction ID override
 * the GsdiDiagCommands properties. Its inherited four-argument Execute therefore waits for a
 * follow-up event when the reply holds a nonzero transaction ID and zero status.
 */
using System;
using testcommandsharp;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    /// <summary>
    /// The FTM_UIM_DETECT is a simple PFCG-compliant diagnostic command that returns 
    /// the card inserted status (insert, remove) for the USIM and RUIM, and a 
    /// DCS_PRESENT status bit for DCS supported.
    /// </summary>
    public class FtmUSimDetect : GsdiDiagCommands
    {
        public FtmUSimDetect()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmRf;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_UIMDIAG;
            SubsystemCommandCode = 23;
        }//FtmUSimDetect


        #region Fields

        UInt16 CommandId { get { return 1; } }
        UInt16 CommandLength { get { return 12; } }

        public log_FTM2_id_enum FtmLogId { get; set; }

        #endregion






        #region Build
        #endregion

        #region Parse 
        public override uint cmd_status { get; set; }
        public override ushort transaction_id { get; set; }
        public byte operation_slot { get; set; }
        public byte num_slots { get; set; }

        /// <summary>
        /// This is a struct, but the loop assigns through the array element, so the values are
        /// stored in slots_info itself.
        /// </summary>
        public struct slot_info
        {
            public byte card_inserted { get; set; }
            public byte apps_available { get; set; }
        }
        /// <summary>
        /// These name the byte values expected in card_inserted. The parser stores the raw byte and
        /// does not convert it to this enum.
        /// </summary>
        public enum cardState : byte
        {
            Removed = 0x00,
            Inserted = 0x01
        }
        public slot_info[] slots_info { get; set; }

        protected override void ParseResponseData()
        {

            cmd_status = ReceivedDataBytes.ToUInt32(4);
            transaction_id = ReceivedDataBytes.ToUInt16(8);
            operation_slot = ReceivedDataBytes[10];
            num_slots = ReceivedDataBytes[11];
            // num_slots sizes the array, and 0 yields an empty one. Each slot takes two bytes
            // starting at offset 12, so slot 1 reads bytes 14 and 15.
            slots_info = new slot_info[num_slots];
            for (int i = 0; i < num_slots; i++)
            {
                slots_info[i].card_inserted = ReceivedDataBytes[12+(i*2)];
                slots_info[i].apps_available = ReceivedDataBytes[12 + (i*2) + 1];
               

            }
        }
        #endregion





    }
}
