/*
 * Base for diag commands routed to a subsystem. It sends command code 75, a subsystem byte and a
 * 16-bit subsystem command code as the header. A reply must have at least 7 bytes and the same
 * subsystem byte at index 1, and, unless the flag is cleared, the same command code at bytes 2-3.
 * Subclasses set SubsystemId and SubsystemCommandCode in their constructors and add payload in
 * Build.
 */
using System;
using System.Linq;
using testcommandsharp;
using System.Diagnostics;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class SubsystemDispatchCommand : QualcommCommand
    {
        #region constructors

        public SubsystemDispatchCommand()
        {
            CommandCode = 75;
            // On by default, so every reply must echo SubsystemCommandCode unless a subclass
            // clears this flag.
            CheckResponseSubsystemCommandCode = true;
        }// SubsystemDispatchCommand

        #endregion

        #region Test Input Declarations
        // ************************************************************************************
        // *                         #INPUT DECLARATIONS                                      *
        // ************************************************************************************   
        protected DiagPkt_Subsys_cmd_enum_type SubsystemId { get; set; }


        protected UInt16 SubsystemCommandCode { get; set; }



        /// <summary>
        /// Flag to indicate to check returned command code in test command reponse
        /// </summary>
        protected bool CheckResponseSubsystemCommandCode { get; set; }



        #endregion





        #region Build, AddHeader, Send/Receive, ParseResponse

        protected override void AddHeader()
        {

            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            // The subsystem byte and the 16-bit command code occupy the positions that the reply
            // checks read back (index 1 and bytes 2-3).
            SendDataBytes.Add(SubsystemCommandCode);

        }

        protected override void ParseResponseHeaderAndValidate()
        {
            // The base checks run first; a failure there stops before the subsystem checks below.
            base.ParseResponseHeaderAndValidate();

            //Check recieved data cound
            if (ReceivedDataBytes.Count < 7)
            {
                throw new TestCommandException(TestCommandResponseCode.LengthRecievedDataLessThenExpected, this, "", TraceEventType.Error);
            }


            //Check subsystem ID matches send subsystem ID
            if ((byte)SubsystemId != ReceivedDataBytes[1])
            {
                throw new TestCommandException(TestCommandResponseCode.SendSubsystemIdNotMatchResponseSubsystemId, this, "Send subsystem ID not match response subsystem ID.", TraceEventType.Error);
            }

            //Convert response bytes to unsigned 16 bit integer and compare to send command code
            if (CheckResponseSubsystemCommandCode)
            {
                // Decoded with the library's current byte order, which must match the order used
                // when SubsystemCommandCode was sent.
                UInt16 responseSubsystemCommandCode = ReceivedDataBytes.ToUInt16(2);
                if (SubsystemCommandCode != responseSubsystemCommandCode)
                {

                    throw new TestCommandException(TestCommandResponseCode.SendSubsystemCommandCodeNotMatchResponseSubsystemCommandCode, this, "Send subsystem command code not match response subsystem command code.", TraceEventType.Error);
                }
            }

         }//ParseResponseHeaderAndValidate


        #endregion



    }
}
