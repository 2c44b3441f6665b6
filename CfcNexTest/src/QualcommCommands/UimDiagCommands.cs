/*
 * Base for UIM diagnostic commands sent through the V2 subsystem dispatch header. It exposes the
 * subsystem command code as a UIM sub-command enum and reads a command status after header
 * validation. Execute clears the buffers, builds and sends the request, then receives and parses
 * the reply. If that succeeds with no delayed responses pending, it rescans the cached replies and
 * parses the last one that validates. If there are no such replies, it falls back to an
 * asynchronous read. Any failure from the first exchange is logged and rethrown only after the
 * closing timing logs.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
	public class UimDiagCommands : SubsystemDispatchV2Command
	{
        /// <summary>
        /// When true, Execute skips all follow-up handling after the first reply.
        /// </summary>
        public virtual Boolean defer_delayed_response { get; set; }
        public virtual UInt16 delayed_count_id { get; set; }
        public virtual UInt16 delayed_response_id { get; set; }
        public virtual uimdiag_command_status cmd_status { get; set; }

        /// <summary>
        /// Typed view over SubsystemCommandCode, so setting either one changes the value sent in
        /// the header.
        /// </summary>
        protected UIMDIAG_SubCommand_ID_Type UimSubsystemCommandCode 
        {
            get
            {
                return (UIMDIAG_SubCommand_ID_Type)SubsystemCommandCode;
            }
            set
            {
                SubsystemCommandCode = (ushort)value;
            }
        }

        public UimDiagCommands()
        {
            this.defer_delayed_response = false;
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            // The UIM command status sits at byte offset 4, right after the four header bytes
            // validated by the base.
            cmd_status = (uimdiag_command_status)ReceivedDataBytes.ToUInt32( 4);
        }

        public override int Execute(int portNumber1, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            // Get a copy of the global variable so it doesn't change while executing
            // (In the event testing is done inside a scenario, anyway)
            int portIndex = testcommandsharp.testcommandclass.portNumber;
            // With this flag set, the caller's port replaces the shared static port, and the
            // static value is overwritten for later use.
            if (IgnoreStaticPortNumber)
            {
                portIndex = portNumber1;
                // Set global variable to value of portNumber1 so that OnReceived logs show correct port#
                testcommandsharp.testcommandclass.portNumber = portNumber1;
            }
            Int32 returnValue = 0;
            Exception exceptionThrown = null;

            if (Timer == null)
            {
                Timer = new Stopwatch();
            }
            // Reset then Start, so the reported time covers only this execution even when the
            // stopwatch is reused.
            Timer.Reset();
            Timer.Start();

            Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            Log("Info", "Port #" + portIndex + " | Send timeout = " + sendTimeout + "msec | Receive timeout = " + receiveTimeout + "msec", TraceEventType.Information);

            this.CacheResponsesEnabled = true;
            // Both buffers are cleared because the builders append, and a reused instance would
            // otherwise resend old bytes.
            SendDataBytes.Clear();
            ReceivedDataBytes.Clear();
            // Byte order is set before header and payload values are converted.
            Conversion.ByteArrayOrder = ByteOrder.LittleEndian;
            // The order is fixed: header, then payload, then tail and escaping, matching the
            // layout the parsers expect.
            AddHeader();
            Build();
            AddTailAndEscapeBytes();

            try
            {
                SendData(portIndex, type, sendTimeout);
                ReceiveData(portIndex, type, receiveTimeout);
                ParseResponseHeaderAndValidate();
                ParseResponseData();
            }
            catch (Exception ex)
            {
                LogExceptionErrorMessage(ex);
                exceptionThrown = ex;
            }
            LogPropertyValues();   

            // Follow-up runs only when the first exchange succeeded, the parsed delayed_count_id
            // is zero and deferral is off.
            if (exceptionThrown == null && delayed_count_id < 1 && !defer_delayed_response)
            {
                // Rescanning needs a complete receive and more than one cached reply; otherwise
                // the asynchronous read path is taken.
                if (this.CachedResponses != null && this.IncompleteResponse == null && this.CachedResponses.Count > 1)
                {
                    bool bFoundResponse = false;
                    // Current bytes are kept as the fallback in case no cached reply validates.
                    var lastValidBytes = this.ReceivedDataBytes;
                    string lastValidString = this.ReceiveString;
                    this.ReceivedStringList = new List<string>();
                    // Starts at index 1, so cached entry 0 is not revalidated here.
                    for (int i = 1; i < this.CachedResponses.Count; i++)
                    {
                        string rcvstring = Conversion.AsciiBytesToHexString(this.CachedResponses[i], this.CachedResponses[i].Count);
                        this.Log("ReceiveBuffer", string.Format("'{0}'", rcvstring), TraceEventType.Information);
                        this.ReceivedDataBytes = this.CachedResponses[i];
                        this.ReceiveString = rcvstring;
                        this.ReceivedStringList.Add(ReceiveString);
                        try
                        {
                            this.ParseResponseHeaderAndValidate();
                            bFoundResponse = true;
                            // The last reply to validate wins. For example, if entries 1 and 3
                            // pass and 2 fails, entry 3 is used.
                            lastValidBytes = this.ReceivedDataBytes;
                            lastValidString = rcvstring;
                        }
                        catch (TestCommandException)
                        {
                            // A reply that fails validation is skipped; the last cached entry that
                            // validated is the one kept.
                        }
                    }

                    if (bFoundResponse)
                    {
                        this.ReceivedDataBytes = lastValidBytes;
                        this.ReceiveString = lastValidString;
                    }

                    // If more then 1 response(s), log final response in this case
                    if (bFoundResponse && this.CachedResponses.Count > 1)
                    {
                        this.Log("ReceiveBuffer", string.Format("Final response used: '{0}'", ReceiveString), TraceEventType.Information);
                        this.Log("ReceiveBuffer", string.Format("Final response List:", new object[0]), TraceEventType.Information);
                        for (int i = 0; i < ReceivedStringList.Count; i++)
                        {
                            this.Log("ReceiveBuffer", string.Format("'{0}'", ReceivedStringList[i]), TraceEventType.Information);
                        }
                    }

                    if (bFoundResponse)
                    {
                        // The chosen reply is parsed again so that every property reflects it, not
                        // the last entry tried in the loop.
                        this.ParseResponseHeaderAndValidate();
                        this.ParseResponseData();
                    }
                    LogPropertyValues();   
                }
                else
                {
                    ExecuteAsynchronousRead();
                }
            }

            Log("Timer", string.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
            Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);

            if (exceptionThrown != null)
            {
                // The original exception from the first exchange is rethrown. On success the
                // return value is always 0.
                throw exceptionThrown;
            }
            return returnValue;
        }
	}
}
