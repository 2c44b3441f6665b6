/*
 * Builds FTM RF requests sent through subsystem dispatch, each with a header of command code,
 * subsystem id, a 16-bit mode id and a 16-bit sub-command. The mode id is derived when the header
 * is written, from two static fields that every RfCommand shares, the current RF mode and the
 * current Rx path. An id passed to Execute overrides it, and a stored id is used when the mapping
 * gives UNDEFINED. SetRfMode updates the shared mode, so it must run, or have its RfBand set,
 * before the others for their ids to match. Several subclasses briefly rewrite the shared Rx path
 * while writing the header, then restore it.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class RfCommand : SubsystemDispatchCommand
    {
        /// <summary>
        /// True only during Execute(modeId); while set, RfModeId returns LocalRfModeId and ignores
        /// the shared mode and path.
        /// </summary>
        protected bool useLocalRfModeId = false;
        protected FTM_Mode_Id_Enum LocalRfModeId;

        private FTM_Mode_Id_Enum _RfModeId { set; get; }
        public FTM_Mode_Id_Enum RFModeID { get { return this.RfModeId; } }
        public FTM_Command_ID_Type CommandID { get { return this.RfSubCommand; } }

        protected FTM_Command_ID_Type RfSubCommand { get; set; }
        /// <summary>
        /// Length of the header a reply echoes: command code, subsystem id, mode id and
        /// sub-command (1 + 1 + 2 + 2 bytes). The reply data starts after it.
        /// </summary>
        protected const int ResponseHeaderLength = 6;
        /// <summary>
        /// Shared by all instances of every subclass, so one command's change alters the header of
        /// each later command.
        /// </summary>
        protected static FTM_RF_Mode_Enum CurrentRfMode { get; set; }
        protected static RxPath CurrentRxPath { get; set; }

        public RfCommand()
        {
            this.OpCodeGroup = testcommandsharp.OpCodeGroupType.QualcommFtmRf;
            this.SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
        }

        protected override void AddHeader()
        {
            this.SubsystemCommandCode = (UInt16)RfModeId;
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((Byte)this.SubsystemId);
            SendDataBytes.Add((UInt16)RfModeId);
            this.SendDataBytes.Add((UInt16)this.RfSubCommand);
        }

        /// <summary>
        /// Sends with modeId in the header in place of the derived id, then clears the override so
        /// later sends derive it again.
        /// </summary>
        public int Execute(FTM_Mode_Id_Enum modeId)
        {
            this.useLocalRfModeId = true;
            this.LocalRfModeId = modeId;
            int retVal = this.Execute(portNumber, cq, SendTimeOut, ReceiveTimeOut);
            this.useLocalRfModeId = false;
            return retVal;
        }
        /// <summary>
        /// This function convert the primary RF mode and Rx Path to one FTM_Mode_Id_Enum
        /// if the Current RFmode contains _CDMA, check the current path...
        /// </summary>
        public static FTM_Mode_Id_Enum getRfModeId()
        {
            // Families are matched by substring of the enum name, and the first match wins;
            // "_WCDMA" and "_TDSCDMA" do not contain "_CDMA", so they reach their own branches.
            // Example: a "_WCDMA" mode with path Diversity gives FTM_MODE_WCDMA_RX1, and a "_CDMA"
            // mode with MainAndDiversity or SimultaneousVoice falls through to
            // FTM_MODE_ID_CDMA_1X_C2.
            string rfmode = CurrentRfMode.ToString();
            if (rfmode.Contains("_CDMA"))
            {
                    
                if (RfCommand.CurrentRxPath == RxPath.Main)      return  FTM_Mode_Id_Enum.FTM_MODE_ID_CDMA_1X;       
                if (RfCommand.CurrentRxPath == RxPath.Diversity) return FTM_Mode_Id_Enum.FTM_MODE_ID_CDMA_1X_RX1;   
                if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoiceDiversity) return FTM_Mode_Id_Enum.FTM_MODE_ID_1X_C3_C;      
                if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoiceForCall) return FTM_Mode_Id_Enum.FTM_MODE_ID_1X_C4_C;
                return FTM_Mode_Id_Enum.FTM_MODE_ID_CDMA_1X_C2;
            }
            if (rfmode.Contains("_WCDMA"))
            {
                if ( RfCommand.CurrentRxPath == RxPath.Main || RfCommand.CurrentRxPath == RxPath.MainAndDiversity )
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_WCDMA;
                return FTM_Mode_Id_Enum.FTM_MODE_WCDMA_RX1;

            }
            // A GSM mode with a path other than Main or SimultaneousVoice returns nothing here and
            // goes on to the LTE and TDSCDMA checks, ending at UNDEFINED unless its name also
            // contains one of those.
            if (rfmode.Contains("_GSM"))
            {
                if (RfCommand.CurrentRxPath == RxPath.Main)
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM;
                if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoice)
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2;
            }
            if (rfmode.Contains("_LTE"))
            {
                if (RfCommand.CurrentRxPath == RxPath.Main)
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_LTE;
                return FTM_Mode_Id_Enum.FTM_MODE_LTE_RX1;
            }
            if (rfmode.Contains("_TDSCDMA"))
            {
                if (RfCommand.CurrentRxPath == RxPath.Main)
                    return FTM_Mode_Id_Enum.FTM_MODE_ID_TDSCDMA;
                return FTM_Mode_Id_Enum.FTM_MODE_ID_TDSCDMA_RX1;
            }

            return FTM_Mode_Id_Enum.UNDEFINED;
        }

        /// <summary>
        /// Order of priority: an active local override, then the id mapped from the shared state,
        /// then the stored fallback; the setter writes only the fallback, so assigning has no
        /// effect while the mapping succeeds.
        /// </summary>
        protected virtual FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                if (this.useLocalRfModeId) return this.LocalRfModeId;
                FTM_Mode_Id_Enum Id = RfCommand.getRfModeId();
                if (Id != FTM_Mode_Id_Enum.UNDEFINED) return Id;
                return this._RfModeId;
            }
            set
            {
                this._RfModeId = value;
            }
        }
        [testcommandsharp.TestCommandInput]
        public override string OpCode
        {
            // Gives the sub-command as four uppercase hex digits, so value 7 becomes "0007";
            // assignments are ignored.
            get { return ((UInt16)this.RfSubCommand).ToString("X4"); }
            protected set { }
        }
    }

    public class SetRfMode : RfCommand
    {
        private FTM_RF_Mode_Enum RfMode;
        private Pritatro.NexTestEquipment.TestSet.RfBand rfBand;

        [testcommandsharp.TestCommandInput]
        public FTM_RF_Mode_Enum RfNvMode { get { return RfMode; } }
        public Pritatro.NexTestEquipment.TestSet.RfBand RfBand
        {
            get
            {
                return rfBand;
            }
            // Setting the band converts it to an RF mode and publishes that mode to the shared
            // state at once, before any request is sent.
            set
            {
                rfBand = value;
                this.RfMode = ConvertRfBandToRfMode(rfBand);
                RfCommand.CurrentRfMode = this.RfMode;
            }
        }

        public SetRfMode()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_MODE;
        }

        protected override void AddHeader()
        {
            // Diversity becomes Main only while the header is written, so a CDMA mode-set carries
            // FTM_MODE_ID_CDMA_1X rather than FTM_MODE_ID_CDMA_1X_RX1, and the shared path is
            // Diversity again afterwards.
            if (RfCommand.CurrentRxPath == RxPath.Diversity)
            {
                RfCommand.CurrentRxPath = RxPath.Main;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.Diversity;
            }
            else if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoiceDiversity)
            {
                // With the flag set, the path stays SimultaneousVoiceDiversity, which maps CDMA to
                // FTM_MODE_ID_1X_C3_C; otherwise SimultaneousVoice is used, which gives
                // FTM_MODE_ID_CDMA_1X_C2 for CDMA and FTM_MODE_ID_GSM_C2 for GSM.
                if (SetSecondaryChain.EnforceC3SecondaryChainMode)
                {
                    RfCommand.CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
                }
                else
                {
                    RfCommand.CurrentRxPath = RxPath.SimultaneousVoice;
                }
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
            }
            else
            {
                base.AddHeader();
            }
        }
        
        public override int Build()
        {
            SendDataBytes.Add((UInt16)this.RfMode);
            return 0;
        }

        public int Execute(RxPath Path)
        {
            // The given path stays in the shared state after the call when the shared mode is GSM
            // or the C3 flag is set; otherwise the earlier path is put back.
            RxPath save = RfCommand.CurrentRxPath;
            RfCommand.CurrentRxPath = Path;
            int retVal = this.Execute();
            if (RfCommand.CurrentRfMode.ToString().Contains("_GSM") == false && !SetSecondaryChain.EnforceC3SecondaryChainMode)
            {
                RfCommand.CurrentRxPath = save;
            }
            return retVal;
        }

        protected override void ParseResponseData()
        {
            // Publishes the mode again once the reply is parsed, undoing any change another
            // command made after RfBand was set.
            RfCommand.CurrentRfMode = this.RfMode;
        }
    }

    public class SetChannel : RfCommand
    {
        [testcommandsharp.TestCommandInput]
        public UInt32 Channel { get; set; }

        public SetChannel()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_CHAN;
        }

        protected override void AddHeader()
        {
            // Unlike SetRfMode, CDMA keeps Diversity here, so a CDMA channel request carries
            // FTM_MODE_ID_CDMA_1X_RX1; the SimultaneousVoiceDiversity swap applies only to CDMA.
            if (RfCommand.CurrentRxPath == RxPath.Diversity && !(RfCommand.CurrentRfMode.ToString().Contains("_CDMA")))          
            {
                RfCommand.CurrentRxPath = RxPath.Main;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.Diversity;
            }
            else if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoiceDiversity && (RfCommand.CurrentRfMode.ToString().Contains("_CDMA")))
            {
                if (SetSecondaryChain.EnforceC3SecondaryChainMode)
                {
                    RfCommand.CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
                }
                else
                {
                    RfCommand.CurrentRxPath = RxPath.SimultaneousVoice;
                }
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
            }
            else
            {
                base.AddHeader();
            }
        }

        public override int Build()
        {
            SendDataBytes.Add(Channel);
            return 0;
        }
    }

    public class SetMultiChannel : RfCommand
    {
        [testcommandsharp.TestCommandInput]
        public UInt16 Channel1 { get; set; }
        public UInt16 Channel2 { get; set; }

        public SetMultiChannel()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_MULTI_CHAN;
        }

        protected override void AddHeader()
        {
            // Follows the same Diversity rule as SetChannel but passes SimultaneousVoiceDiversity
            // through unchanged, so CDMA gets FTM_MODE_ID_1X_C3_C.
            if (RfCommand.CurrentRxPath == RxPath.Diversity && !(RfCommand.CurrentRfMode.ToString().Contains("_CDMA")))
            {
                RfCommand.CurrentRxPath = RxPath.Main;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.Diversity;
            }
            else
            {
                base.AddHeader();
            }
        }

        public override int Build()
        {
            SendDataBytes.Add(Channel1);
            SendDataBytes.Add(Channel2);
            return 0;
        }
    }

    public class SetTxOn : RfCommand
    {
        public SetTxOn()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_ON;
        }

        protected override void AddHeader()
        {
            if (RfCommand.CurrentRxPath == RxPath.Diversity)
            {
                RfCommand.CurrentRxPath = RxPath.Main;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.Diversity;
            }
            else if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoiceDiversity)
            {
                // Swapped for every mode, whatever the C3 flag says.
                RfCommand.CurrentRxPath = RxPath.SimultaneousVoice;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
            }
            else
            {
                base.AddHeader();
            }
        }
    }

    public class SetTxOff : RfCommand
    {
        public SetTxOff()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_OFF;
        }   
        
        protected override void AddHeader()
        {
            if (RfCommand.CurrentRxPath == RxPath.Diversity)
            {
                RfCommand.CurrentRxPath = RxPath.Main;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.Diversity;
            }
            else if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoiceDiversity && (RfCommand.CurrentRfMode.ToString().Contains("_CDMA")))
            {
                // Here the swap applies only to CDMA; other modes keep SimultaneousVoiceDiversity,
                // so an LTE mode maps to FTM_MODE_LTE_RX1.
                RfCommand.CurrentRxPath = RxPath.SimultaneousVoice;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.SimultaneousVoiceDiversity;

            }
            else
            {
                base.AddHeader();
            }
        }
    }
}
