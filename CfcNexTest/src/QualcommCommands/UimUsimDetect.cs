/*
 * Asks the UIM diag subsystem for all available SIM applications, then turns the reply into
 * per-application PIN and key records, a card-present flag and a list of distinct slot ids. The
 * constructor fixes the opcode group, subsystem and sub-command. The base Execute calls Build
 * between AddHeader and AddTailAndEscapeBytes, then calls ParseResponseData on the received bytes.
 * ParseResponseData also stores delayed_count_id, and a value of one or more makes the base
 * Execute skip its delayed-reply handling. Execute sets Conversion.ByteArrayOrder to little-endian
 * before this class builds or parses anything.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QualcommCommands
{
	/// <summary>
	/// Lists all SIM applications and derives which slots hold cards.
	/// </summary>
	public class UimUSimDetect : UimDiagCommands
	{
        /// <summary>
        /// Set from the reply: Inserted only when the API status is zero and at least one
        /// application was returned.
        /// </summary>
        public enum cardState : byte
        {
            Removed = 0x00,
            Inserted = 0x01
        }
        /// <summary>
        /// Set on every successful parse; Removed covers both a non-zero CmdStatus and a reply with
        /// zero applications.
        /// </summary>
        public cardState card_inserted { get; set; }   

        /// <summary>
        /// Example with applications on slots 1, 1, 2 and a zero status: the list starts as [-1],
        /// k=0 overwrites index 0 giving [1], k=1 is skipped as already present, and k=2 appends
        /// giving [1, 2].
        /// </summary>
        public List<Int32> sim_card_info { get; set; }

        /// <summary>
        /// Holds one entry per application in reply order. Because app_info is a struct,
        /// ParseResponseData fills each element in place through apps_info[i].
        /// </summary>
        public UimUSimDetect.app_info[] apps_info { get; set; }

        /// <summary>
        /// Fields follow the reply record in order: 25 four-byte values, the 32-byte app_id,
        /// label_len, the 32-byte label, seven hkey values and dir_index, which add up to the
        /// 200-byte record.
        /// </summary>
        public struct app_info
        {
            public UInt32 cached_status { get; set; }
            public UInt32 slot_id { get; set; }
            public UInt32 pin1_id { get; set; }
            public UInt32 pin1_status { get; set; }
            public UInt32 pin1_replacement_status { get; set; }
            public UInt32 pin1_num_of_retries { get; set; }
            public UInt32 pin1_num_of_unblock_retries { get; set; }
            public UInt32 pin1_num_of_valid_retries { get; set; }
            public UInt32 pin1_num_of_valid_unblock_retries { get; set; }
            public UInt32 pin2_id { get; set; }
            public UInt32 pin2_status { get; set; }
            public UInt32 pin2_replacement_status { get; set; }
            public UInt32 pin2_num_of_retries { get; set; }
            public UInt32 pin2_num_of_unblock_retires { get; set; }
            public UInt32 pin2_num_of_valid_reties { get; set; }
            public UInt32 pin2_num_of_valid_unblock_retries { get; set; }
            public UInt32 upin_id { get; set; }
            public UInt32 upin_status { get; set; }
            public UInt32 upin_replacement_status { get; set; }
            public UInt32 upin_num_of_retries { get; set; }
            public UInt32 upin_num_of_unblock_retires { get; set; }
            public UInt32 upin_num_of_valid_reties { get; set; }
            public UInt32 upin_num_of_valid_unblock_retries { get; set; }
            public UInt32 app_type { get; set; }
            public UInt32 aid_len { get; set; }
            public string app_id { get; set; }
            public UInt32 label_len { get; set; }
            public string label { get; set; }
            public UInt32 hkey_id { get; set; }
            public UInt32 hkey_status { get; set; }
            public UInt32 hkey_replacement_status { get; set; }
            public UInt32 hkey_num_of_retries { get; set; }
            public UInt32 hkey_num_of_unblock_retires { get; set; }
            public UInt32 hkey_num_of_valid_reties { get; set; }
            public UInt32 hkey_num_of_valid_unblock_retries { get; set; }
            public UInt32 dir_index { get; set; }
        }

		/// <summary>
		/// Read from offset 16 on each parse. It sizes apps_info and bounds both loops in
		/// ParseResponseData.
		/// </summary>
		public UInt32 NumberOfApps { get; set; }

        /// <summary>
        /// Sent as the whole request body, low word first. Nothing here sets them, so they stay
        /// zero unless the caller assigns them before Execute.
        /// </summary>
        public UInt32 ClientIdLow { get; set; }
        public UInt32 ClientIdHigh { get; set; }
        /// <summary>
        /// API-level status from offset 12, separate from cmd_status at offset 4; only a value of
        /// zero can mark the card as inserted.
        /// </summary>
        public uimdiag_api_command_status CmdStatus { get; set; }


        /// <summary>
        /// defer_delayed_response is already false from the base constructor, so this command takes
        /// part in the base delayed-reply handling unless a caller changes it.
        /// </summary>
        public UimUSimDetect()
        {
            OpCodeGroup = testcommandsharp.OpCodeGroupType.QualcommFtmRf;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_UIMDIAG;
            UimSubsystemCommandCode = UIMDIAG_SubCommand_ID_Type.UIMDIAG_MMGSDI_GET_ALL_AVAILABLE_APPS_CMD;
        }

		/// <summary>
		/// Always returns 0; the header is already in SendDataBytes, and the tail and escaping are
		/// applied after this returns.
		/// </summary>
		public override int Build()
		{
			SendDataBytes.Add( ClientIdLow);
            SendDataBytes.Add(ClientIdHigh);
			return 0;
		}
        

        protected override void ParseResponseData()
        {
            int arrayIndex = 0;
            int current_sim_card_slot = -1;
            // Rebuilt on every parse, so slots from an earlier run never carry over.
            sim_card_info = new List<Int32>();
            // Reply layout: command status at 4, delayed response id at 8, delayed count at 10,
            // API status at 12 and application count at 16. Application records start at offset
            // 20.
            cmd_status = (uimdiag_command_status)ReceivedDataBytes.ToUInt32(4);
            delayed_response_id = ReceivedDataBytes.ToUInt16(8);
            delayed_count_id = ReceivedDataBytes.ToUInt16(10);
            CmdStatus = (uimdiag_api_command_status)ReceivedDataBytes.ToUInt32(12);
            NumberOfApps = ReceivedDataBytes.ToUInt32(16);

            // The placeholder -1 is added first so the slot loop below can overwrite index 0 with
            // the first real slot.
            if ((uint)CmdStatus == 0 && NumberOfApps > 0)
            {
                card_inserted = cardState.Inserted;
                sim_card_info.Add(current_sim_card_slot);
            }
            else
            {
                card_inserted = cardState.Removed;
            }
         
            // apps_info keeps its previous value when no applications are returned.
            if (NumberOfApps > 0)
            {
                // A new array replaces any earlier one whenever at least one application is
                // reported.
                apps_info = new app_info[NumberOfApps];

                // Each application record is 200 bytes starting at offset 20; app i's dir_index is
                // at 216 + 200*i, so the reply must hold 20 + 200*NumberOfApps bytes or reads go
                // out of range.
                for (int i = 0; i < NumberOfApps; i++)
                {
                    // Each field offset is its record-relative position plus 200 per application;
                    // for i=1 cached_status is read at 220 and dir_index at 416.
                    apps_info[i].cached_status = ReceivedDataBytes.ToUInt32(20 + (i * 200));
                    apps_info[i].slot_id = ReceivedDataBytes.ToUInt32(24 + (i * 200));
                    apps_info[i].pin1_id = ReceivedDataBytes.ToUInt32(28 + (i * 200));
                    apps_info[i].pin1_status = ReceivedDataBytes.ToUInt32(32 + (i * 200));
                    apps_info[i].pin1_replacement_status = ReceivedDataBytes.ToUInt32(36 + (i * 200));
                    apps_info[i].pin1_num_of_retries = ReceivedDataBytes.ToUInt32(40 + (i * 200));
                    apps_info[i].pin1_num_of_unblock_retries = ReceivedDataBytes.ToUInt32(44 + (i * 200));
                    apps_info[i].pin1_num_of_valid_retries = ReceivedDataBytes.ToUInt32(48 + (i * 200));
                    apps_info[i].pin1_num_of_valid_unblock_retries = ReceivedDataBytes.ToUInt32(52 + (i * 200));
                    apps_info[i].pin2_id = ReceivedDataBytes.ToUInt32(56 + (i * 200));
                    apps_info[i].pin2_status = ReceivedDataBytes.ToUInt32(60 + (i * 200));
                    apps_info[i].pin2_replacement_status = ReceivedDataBytes.ToUInt32(64 + (i * 200));
                    apps_info[i].pin2_num_of_retries = ReceivedDataBytes.ToUInt32(68 + (i * 200));
                    apps_info[i].pin2_num_of_unblock_retires = ReceivedDataBytes.ToUInt32(72 + (i * 200));
                    apps_info[i].pin2_num_of_valid_reties = ReceivedDataBytes.ToUInt32(76 + (i * 200));
                    apps_info[i].pin2_num_of_valid_unblock_retries = ReceivedDataBytes.ToUInt32(80 + (i * 200));
                    apps_info[i].upin_id = ReceivedDataBytes.ToUInt32(84 + (i * 200));
                    apps_info[i].upin_status = ReceivedDataBytes.ToUInt32(88 + (i * 200));
                    apps_info[i].upin_replacement_status = ReceivedDataBytes.ToUInt32(92 + (i * 200));
                    apps_info[i].upin_num_of_retries = ReceivedDataBytes.ToUInt32(96 + (i * 200));
                    apps_info[i].upin_num_of_unblock_retires = ReceivedDataBytes.ToUInt32(100 + (i * 200));
                    apps_info[i].upin_num_of_valid_reties = ReceivedDataBytes.ToUInt32(104 + (i * 200));
                    apps_info[i].upin_num_of_valid_unblock_retries = ReceivedDataBytes.ToUInt32(108 + (i * 200));
                    apps_info[i].app_type = ReceivedDataBytes.ToUInt32(112 + (i * 200));
                    apps_info[i].aid_len = ReceivedDataBytes.ToUInt32(116 + (i * 200));
                    // The id and label are always taken as 32 raw bytes; aid_len and label_len are
                    // stored but not used to trim them.
                    apps_info[i].app_id = Conversion.AsciiBytesToHexString(ReceivedDataBytes.GetRange(120 + (i * 200), 32).ToArray(), 32);
                    apps_info[i].label_len = ReceivedDataBytes.ToUInt32(152 + (i * 200));
                    apps_info[i].label = Conversion.AsciiBytesToHexString(ReceivedDataBytes.GetRange(156 + (i * 200), 32).ToArray(), 32);
                    apps_info[i].hkey_id = ReceivedDataBytes.ToUInt32(188 + (i * 200));
                    apps_info[i].hkey_status = ReceivedDataBytes.ToUInt32(192 + (i * 200));
                    apps_info[i].hkey_replacement_status = ReceivedDataBytes.ToUInt32(196 + (i * 200));
                    apps_info[i].hkey_num_of_retries = ReceivedDataBytes.ToUInt32(200 + (i * 200));
                    apps_info[i].hkey_num_of_unblock_retires = ReceivedDataBytes.ToUInt32(204 + (i * 200));
                    apps_info[i].hkey_num_of_valid_reties = ReceivedDataBytes.ToUInt32(208 + (i * 200));
                    apps_info[i].hkey_num_of_valid_unblock_retries = ReceivedDataBytes.ToUInt32(212 + (i * 200));
                    apps_info[i].dir_index = ReceivedDataBytes.ToUInt32(216 + (i * 200));
                }

                // Collects each distinct slot id once, in first-seen order.
                for (int k = 0; k < NumberOfApps; k++)//this part was add to get number of sim slots
                {
                    // slot_id is cast to Int32 so it can be compared with the Int32 entries in the
                    // list.
                    if (!(sim_card_info.Contains((Int32)apps_info[k].slot_id)))
                    {
                        current_sim_card_slot = (int)apps_info[k].slot_id;
                        // With a failed API status no placeholder was added, so the first slot
                        // is appended too.
                        if (k > 0 || sim_card_info.Count == 0)
                        {
                            sim_card_info.Add(current_sim_card_slot);
                            arrayIndex++;
                        }
                        else
                        {
                            // The first application replaces the -1 placeholder; later new slots
                            // are appended.
                            sim_card_info[arrayIndex] = current_sim_card_slot;
                        }
                    }
                        
                }                
            }
        }
	}
}
