/*
 * Sends AM-AM, AM-PM and ET-delay lookup tables of 16-bit entries for one device, xpt type and
 * action in a single RF common request. Build derives the counts and length from the three lists
 * and appends the entries in that order. ParseResponseData reads a status byte and a next bank
 * index and offset per table, failing unless status is 1. Execute clears the lists after the base
 * run, so tables must be set again before each send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;
using System.Collections.Concurrent;

using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using System.Diagnostics.CodeAnalysis;

namespace QualcommCommands
{
    /// <summary>
    /// class definition  FTM_LOAD_DPD_TBLS(68 / ftmLoadDpdTbls)
    /// </summary>
    public class ftmLoadDpdTbls : RfCommand
    {

        /// <summary>
        /// Set only by Build from the current list sizes, and sent as the first field.
        /// </summary>
        UInt16 req_length { get; set; }

        /// <summary>
        /// Device enum class
        /// </summary>
        public enum device_enum : byte
        { 
            Device_0,
            Device_1,
            Device_2,
            Device_3,
            Device_4
        }
        public device_enum device { get; set; }

        public enum xpt_type_enum : byte
        {
            EPT,
            ET
        }

        public xpt_type_enum xpt_type { get; set; }
        /// <summary>
        /// action type enum class
        /// </summary>
        public enum action_type_enum : byte
        {
            init_save_commit,
            init,
            save,
            commit
        }
        public action_type_enum action_type { get; set; }

        /// <summary>
        /// Counts come from the lists, with a null list counting as 0; the setters discard any
        /// value, so a count can't differ from its list.
        /// </summary>
        UInt16 num_amam {get{
                if (amam == null)
                {
                    return 0;
                }
                return (UInt16)amam.Count;
            }
            set{} }
        UInt16 num_ampm
        {
            get
            {
                if (ampm == null)
                {
                    return 0;
                }
                return (UInt16)ampm.Count;
            }
            set{}
        }

        UInt16 num_epdt {
            get {
                if(epdt==null)
                {
                    return 0;
                }
                return (UInt16)epdt.Count;
            }
            set {} }
        public List<UInt16> amam { get; set; }
        public List<UInt16> ampm { get; set; }
        public List<UInt16> epdt { get; set; }


        /// <summary>
        /// status returned
        /// </summary>
        public byte status { get; private set; }

        /// <summary>
        /// amam nxt bank index and offset
        /// </summary>
        public byte amam_bank_idx { get; private set; }
        public UInt32 amam_bank_offset { get; private set; }

        /// <summary>
        /// ampm nxt bank index and offset
        /// </summary>
        public byte ampm_bank_idx { get; private set; }
        public UInt16 ampm_bank_offset { get; private set; }

        /// <summary>
        /// epdt nxt bank index and offset
        /// </summary>
        public byte epdt_bank_idx { get; private set; }
        public UInt16 epdt_bank_offset { get; private set; }

        public ftmLoadDpdTbls() 
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_LOAD_DPD_TBLS;
        }

        protected override FTM_Mode_Id_Enum RfModeId
        {
            get { return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON; }
        }

        /// building packet format 
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            //Calculation of packet length
            this.req_length = (UInt16)(19 + this.num_amam * 2 + this.num_ampm * 2 + this.num_epdt * 2); // length of packet in bytes, should be greater than 12

            // The length is 19 plus 2 bytes per entry; for example 3 AM-AM, 2 AM-PM and no
            // ET-delay entries give 19 + 6 + 4 + 0 = 29.
            this.SendDataBytes.Add(req_length);
            this.SendDataBytes.Add((UInt16)20); //< Command_id
            this.SendDataBytes.Add((byte)device);
            this.SendDataBytes.Add((byte)xpt_type);
            this.SendDataBytes.Add((byte)action_type);
            // All three counts are written before any entry, in the same amam, ampm, epdt order
            // the loops below use.
            SendDataBytes.Add(this.num_amam);
            SendDataBytes.Add(this.num_ampm);
            SendDataBytes.Add(this.num_epdt); ;

            //Populating AM-AM LUT data
            for (int i = 0; i < this.num_amam; i++)
            {
                // A null list has a count of 0, so its loop never runs and never indexes it.
                SendDataBytes.Add(this.amam[i]);
            }

            //Populating AM-PM LUT data
            for (int i = 0; i < this.num_ampm; i++)
            {
                SendDataBytes.Add(this.ampm[i]);
            }

            //Populating ET-Delay LUT data
            for (int i = 0; i < this.num_epdt; i++)
            {
                SendDataBytes.Add(this.epdt[i]);
            }

            return 0;
        }

        protected override void ParseResponseData()
        {
            // Fields sit at fixed byte offsets 10 through 19: status, then for each table an index
            // byte followed by a 2-byte offset.
            this.status = this.ReceivedDataBytes[10];
            this.amam_bank_idx = this.ReceivedDataBytes[11];
            this.amam_bank_offset = this.ReceivedDataBytes.ToUInt16(12);
            this.ampm_bank_idx = this.ReceivedDataBytes[14];
            this.ampm_bank_offset = this.ReceivedDataBytes.ToUInt16(15);
            this.epdt_bank_idx = this.ReceivedDataBytes[17];
            this.epdt_bank_offset = this.ReceivedDataBytes.ToUInt16(18);

            // Every bank field is assigned before this check, so after the exception they still
            // hold the values read from the failed response.
            if (this.status != 1)
            {
                throw new TestCommandException(TestCommandResponseCode.RfCommandFail, this, " Status byte failed " + this.GetType().Name + "", TraceEventType.Critical);
            }
        }

        /// <summary>
        /// The lists are cleared only after base.Execute returns; its result is not passed on and 0
        /// is returned.
        /// </summary>
        public override int Execute()
        {
            base.Execute();
            // Clear empties the list objects themselves, so a list a caller assigned is emptied
            // too and the next run sends zero entries unless new data is set; null lists are
            // skipped.
            amam?.Clear();
            ampm?.Clear();
            epdt?.Clear();
            return 0;
        }
    }
}
