/*
 * Base for UIM/GSDI diag commands whose answer arrives in two parts: an immediate reply and a
 * later asynchronous event. Execute runs the send, receive and parse steps in a fixed order. When
 * the parsed reply shows a nonzero transaction_id with cmd_status 0, it reads an event into
 * GsdiDiagCommandEventReport. It then checks that the event's 6-byte payload carries status 0 and
 * the same transaction ID, retrying some failures. Subclasses supply transaction_id and cmd_status
 * from ParseResponseData.
 */
using System;
using System.Linq;
using testcommandsharp;
using System.Diagnostics;
using PnPDeviceManagement;
using System.Threading;
using Pritatro.DraleBex.Conversions;

#pragma warning disable 1591

namespace QualcommCommands
{
    public class GsdiDiagCommands : SubsystemDispatchCommand
    {
        public GsdiDiagCommands()
        {
            // One report object is created per command and refilled by each Execute unless it is
            // replaced through the setter.
            GsdiDiagCommandEventReport = new EventReport();
        }




        /// <summary>
        /// These are virtual so subclasses can override them with parsed reply values. Execute
        /// reads both after ParseResponseData to decide whether to wait for an event.
        /// </summary>
        public virtual UInt16 transaction_id { get; set; }
        public virtual UInt32 cmd_status { get; set; }
        public EventReport GsdiDiagCommandEventReport { get; set; }

        /// <summary>
        /// Expects a payload of exactly 6 bytes: a 32-bit status at offset 0 and a 16-bit
        /// transaction ID at offset 4. Each failure throws a TestCommandException whose code
        /// Execute inspects to decide whether to retry.
        /// </summary>
        public virtual void ParseUnsolictedData()
        {
            if (GsdiDiagCommandEventReport.PayloadLen == 6)
            {

                // PayloadLen is the declared length. This guards against fewer bytes having
                // actually arrived before anything is read at offset 4.
                if (GsdiDiagCommandEventReport.PayloadData.Count < GsdiDiagCommandEventReport.PayloadLen)
                {
                    this.Log("GsdiDiagCommands", "TestCommandErrorCode.GSdiDiagEventPayloadLengthTooShort", TraceEventType.Information);
                    throw new TestCommandException(TestCommandErrorCode.GSdiDiagEventPayloadLengthTooShort, this, "GSdiDiagEventPayloadLengthTooShort at least 6 bytes must be returned ", TraceEventType.Error);
                }
                // This overwrites the status taken from the immediate reply, so after a waited
                // Execute cmd_status holds the event's status.
                cmd_status = GsdiDiagCommandEventReport.PayloadData.ToUInt32(0);
                if (cmd_status != 0)
                {
                    this.Log("GsdiDiagCommands", "TestCommandErrorCode.GSdiDiagEventPayloadStatusFailed" + string.Format("GsdiDiagCommandEventReport did not respond succesfully The Response was {0} which means {1}", GsdiDiagCommandEventReport.PayloadData.ToUInt32(0), Enum.GetName(typeof(CMD_STATUS), GsdiDiagCommandEventReport.PayloadData.ToUInt32(0))), TraceEventType.Information);
                    throw new TestCommandException(TestCommandErrorCode.GSdiDiagEventPayloadStatusFailed, this, string.Format("GsdiDiagCommandEventReport did not respond succesfully The Response was {0} which means {1}", GsdiDiagCommandEventReport.PayloadData.ToUInt32(0), Enum.GetName(typeof(CMD_STATUS), GsdiDiagCommandEventReport.PayloadData.ToUInt32(0))), TraceEventType.Error);
                }
                // This ties the event to this request. A mismatched transaction ID is one of the
                // codes Execute retries.
                if (transaction_id != GsdiDiagCommandEventReport.PayloadData.ToUInt16(4))
                {
                    this.Log("GsdiDiagCommands", "TestCommandErrorCode.GSdiDiagEventPayloadTransactiuonIdDoesNotMatch" + string.Format("GsdiDiagCommandEventReport Transaction_ID did not match Command was {0} GSDI response was {1}", transaction_id, GsdiDiagCommandEventReport.PayloadData.ToUInt16(4)), TraceEventType.Information);
                    throw new TestCommandException(TestCommandErrorCode.GSdiDiagEventPayloadTransactiuonIdDoesNotMatch, this, string.Format("GsdiDiagCommandEventReport Transaction_ID did not match Command was {0} GSDI response was {1}", transaction_id, GsdiDiagCommandEventReport.PayloadData.ToUInt16(4)), TraceEventType.Error);
                }
            }
            else
            {
                throw new TestCommandException(TestCommandErrorCode.GSdiDiagEventDoesNotHaveALenghtOf6, this, "GsdiDiagCommandEventReport failed to get 6 bytes for payload length", TraceEventType.Error);
            }
        }


        /// <summary>
        /// portNumber1 is used only when IgnoreStaticPortNumber is set; otherwise the shared static
        /// port is used. Returns the size from the asynchronous read, or 0 when no event was
        /// awaited.
        /// </summary>
        public override int Execute(int portNumber1, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            int portNumber = testcommandsharp.testcommandclass.portNumber;
            if (testcommandsharp.testcommandclass.IgnoreStaticPortNumber)
            {
                portNumber = portNumber1;
            }
            Int32 PacketSize = 0;
            // The Stopwatch is created on first use and reset on each call, so the logged total
            // covers only this Execute.
            if (Timer == null)
            {
                Timer = new Stopwatch();
            }
            Timer.Reset();
            Timer.Start();

            Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            Log("Info", "Port #" + portNumber + " | Send timeout = " + sendTimeout.ToString() + "msec | Receive timeout = " + receiveTimeout.ToString() + "msec", TraceEventType.Information);
            // Both buffers are cleared so a reused command object carries no bytes from its
            // previous run.
            SendDataBytes.Clear();
            ReceivedDataBytes.Clear();
            // Sets the library's static byte order before any header is written or reply decoded.
            // Being static, the setting stays in place after this call returns.
            Pritatro.DraleBex.Conversions.Conversion.ByteArrayOrder = Pritatro.DraleBex.Conversions.ByteOrder.LittleEndian; 
            // The order matters: the header precedes Build's payload, and AddTailAndEscapeBytes
            // must run over both. The reply is validated before ParseResponseData fills
            // transaction_id and cmd_status.
            AddHeader();
            Build();
            AddTailAndEscapeBytes();
            SendData(portNumber, type, sendTimeout);
            ReceiveData(portNumber, type, receiveTimeout);
            ParseResponseHeaderAndValidate();
            ParseResponseData();
            // Only this combination leads to waiting for the event. Otherwise Execute logs the
            // timing and returns 0.
            if ((transaction_id>0) &&( cmd_status==0)) // meens it was successful
            {
                // A RetryCount of 4 allows five reads in total. Attempt is incremented after each
                // read, and the loop repeats only while it is at most 4, so the fifth retryable
                // failure ends the loop.
                const int RetryCount = 4;
                bool Retry = false;
                int Attempt = 0;
                TestCommandException ForReThrow=null;
                do
                {
                    try
                    {
                        
                        // Both are reset per attempt so a successful read clears a failure
                        // recorded by an earlier attempt.
                        Retry = false;
                        ForReThrow = null;
                        PacketSize = GsdiDiagCommandEventReport.ExecuteAsynchronousRead(portNumber, 60000);
                        ParseUnsolictedData();
                    }
                    catch (TestCommandException TE)
                    {
                        ForReThrow = TE;
                        // Only the listed length, transaction-ID and event-parsing codes are
                        // retried. A failed event status, a short payload and any other code end
                        // Execute at once, after the timing lines are logged.
                        if (TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.GSdiDiagEventDoesNotHaveALenghtOf6) || TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.GSdiDiagEventPayloadTransactiuonIdDoesNotMatch) || TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.GSdiDiagEventDoesNotHaveALenghtOf6) || TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.EventResponseIsLessThenSpecfiedLength) || TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.EventIDPayloadDataIsUndefined) || TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.EventIDTimeDataIsUndefined) || TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.EventIDTimeIndexOutOfRange) || TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.EventIDTimePayLoadOutOfRange) || TE.CmdSpecificErrorCode.Equals(TestCommandErrorCode.EventIDPayLoadDataIsUndefined))
                        {
                            this.Log("Info", "Entering Rety Loop Beause  " + string.Format("{0} with message {1}", TE.CmdSpecificErrorCode, TE.Message), TraceEventType.Information);
                           
                            Retry=true;    
                            
                        }
                        else
                        {
                            this.Log("Info", "Exting because of  " + string.Format("{0} with message {1}", TE.CmdSpecificErrorCode, TE.Message), TraceEventType.Information);
                        //Finish up Timer and throw Exception
                        Log("Timer", string.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
                        Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);

                        //Throw Exception with in Excute not escape this function
                        throw TE;

                        }

                    }
                    catch (Exception e)
                    {

                        // Exceptions that are not TestCommandException are never retried; they are
                        // logged and thrown again.
                        this.Log("Info", "Exting because of  " + string.Format("message {0}", e.Message), TraceEventType.Information);

                        //Finish up Timer and throw Exception
                        Log("Timer", string.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
                        Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);

                        //Throw Exception with in Excute not escape this function
                        throw e;

                    }
                    Attempt++;
                } while ((Attempt <= RetryCount) & (Retry ));
                // If Retry is still true, the fifth read failed with a retryable code. The last
                // such exception is thrown, and the final timing lines are not logged.
                if (Retry )
                {
                    throw ForReThrow;
                }

       
                
            }




            Log("Timer", string.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
            Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
            return PacketSize;
        }//Execute




    }
}
#pragma warning restore 1591
