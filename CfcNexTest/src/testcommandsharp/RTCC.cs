/*
 * Wraps a P2K test command with opcode 0029 that sets the real-time clock or system time from
 * DayCounter and TimeOfDay, or reads the clock back into those same properties.
 */
using System;

namespace testcommandsharp
{
    #region NexTestInterfacing
    
    public class RTCC : testcommandclass
    {
        #region Enum

        public enum Action : int
        {
            SetRTCC = 0,
            GetRTCC = 1,
            SetSystemTime = 2,
        }

        #endregion

        #region TestCommandInput

        public UInt16 DayCounter { get; set; }

        public UInt32 TimeOfDay { get; set; }

        public RTCC.Action RTCCAction { get; set; }

        #endregion

        public RTCC()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0029";
            DayCounter = 0;
            TimeOfDay = 0;

        }

        #region Build and Execute

        public override int Build()
        {
            switch (RTCCAction)
            {
                case Action.SetRTCC:
                      // DayCounter takes four hex digits and TimeOfDay eight; day 10 at 3600
                      // builds "00" "000A" "00000E10".
                      return Build(((byte)RTCCAction).ToString("X2") + DayCounter.ToString("X4") + TimeOfDay.ToString("X8"));
                case Action.GetRTCC:
                      // A read sends only the action byte, "01".
                      return Build(((byte)RTCCAction).ToString("X2"));
                case Action.SetSystemTime:
                      return Build(((byte)RTCCAction).ToString("X2") + DayCounter.ToString("X4") + TimeOfDay.ToString("X8"));
                default:
                    return 0;
            }
        }

        protected override void ParseResponseData(string responseData)
        {
            // Only a read overwrites the inputs, reading widths 2 and 4, which match the two- and
            // four-byte fields Build sends.
            if (Action.GetRTCC == RTCCAction)
            {
                DayCounter = (UInt16)GetTestCommandDataByte(0, 2);
                TimeOfDay = (UInt32)GetTestCommandDataByte(2, 4);  
            }
        }

        #endregion
    }

    #endregion
}
