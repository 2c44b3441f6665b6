/*
 * Requests the call-manager state over the CM subsystem with command code 0 and unpacks eleven
 * consecutive 32-bit fields from the reply. CheckOprtMode calls Execute repeatedly until the
 * parsed operating mode equals the expected one or its time budget runs out. The loop relies on
 * ParseResponseData refreshing oprt_mode on each Execute.
 */
using System;
using testcommandsharp;
using System.Diagnostics;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class CmLogStateInfoF: SubsystemDispatchCommand
    {
        public CmLogStateInfoF()
        {
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_CM;
            SubsystemCommandCode = (UInt16)0;
        }
        #region Enums
        /// <summary>
        /// These are the operating-mode values read at reply offset 8. A raw value outside these
        /// four still casts into the enum, and ToString then prints it as a number.
        /// </summary>
        public enum OprtMode : uint
        {
            OfflineDigitalMode = 4,
            FactoryTestMode = 1,
            OnlineMode = 5,
            LowPowerMode = 6
        }
        #endregion

        #region Getters and Setters
        public int call_state { get; set; }
        public OprtMode oprt_mode { get; set; }
        public int system_mode { get; set; }
        public int mode_pref { get; set; }
        public int band_pref { get; set; }
        public int roam_pref { get; set; }
        public int srv_domain_pref { get; set; }
        public int acq_order_pref { get; set; }
        public int hybr_pref { get; set; }
        public int network_sel_mode_pref { get; set; }
        public int srv_status { get; set; }
        #endregion

        protected override void ParseResponseData()
        {
            // The fields start at offset 4, right after the dispatch header, and step by 4 bytes,
            // so srv_status at offset 44 needs a reply of at least 48 bytes.
            call_state = (int)(ReceivedDataBytes.ToUInt32(4));
            oprt_mode = (OprtMode)(ReceivedDataBytes.ToUInt32(8));
            system_mode = (int)(ReceivedDataBytes.ToUInt32(12));
            mode_pref = (int)(ReceivedDataBytes.ToUInt32(16));
            band_pref = (int)(ReceivedDataBytes.ToUInt32(20));
            roam_pref = (int)(ReceivedDataBytes.ToUInt32(24));
            srv_domain_pref = (int)(ReceivedDataBytes.ToUInt32(28));
            acq_order_pref = (int)(ReceivedDataBytes.ToUInt32(32));
            hybr_pref = (int)(ReceivedDataBytes.ToUInt32(36));
            network_sel_mode_pref = (int)(ReceivedDataBytes.ToUInt32(40));
            srv_status = (int)(ReceivedDataBytes.ToUInt32(44));
        }//ParseResponseData

        /// <summary>
        /// msToLoop is a time budget, not a retry count. Execute runs at least once even when
        /// msToLoop is 0, and it repeats while elapsed milliseconds stay below the budget.
        /// </summary>
        public int CheckOprtMode(int msToLoop, OprtMode ExpectedMode)
        {
            Stopwatch Sw = Stopwatch.StartNew();
            if ((uint)ExpectedMode >= 0)
            {
                do
                {
                    Execute();

                    if (oprt_mode == ExpectedMode)
                    {
                        Sw.Stop();
                        return (int)TestCommandErrorCode.NoError;
                    }
                } while (Sw.ElapsedMilliseconds < msToLoop);
            }
            else
            {
                return (int)TestCommandErrorCode.NoError;
            }

            // This is reached only when the loop ends without a match. The message reports the
            // mode parsed by the last Execute.
            throw new TestCommandException(TestCommandErrorCode.CmLogStateInfoFCommandDidNotGoIntoExpectedMode, this, ("Phone did not go into " + ExpectedMode.ToString() + ".  Phone is currently in " + this.oprt_mode.ToString()), TraceEventType.Error);
        }
    }
}
