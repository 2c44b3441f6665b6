/*
 * Checks over the FTM interface that the device reports no SIM cards, using a three-step UIM
 * sequence. It registers a client to obtain a client id pair, runs USIM detect with that pair,
 * then deregisters it. Detect results are counted per app entry. The test returns 0 only when
 * deregistration succeeds, detect succeeded and no entry was counted. The whole sequence runs
 * under a static lock, so concurrent runs of this test in one process do not interleave their
 * commands. Register and deregister failures, command exceptions and found cards each map to their
 * own CfcNexTestErrorCodes value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
	[Test(Code="VSIMCD",Name="VERIFY_SIM_CARD_NOT_INSERTED_FTM",Group="MODEM",CqaGroup="SIM Card", Description="Verify if the SIM card is not inserted")]
	public class VerifySIMCardNotInserted:BaseTest
	{
        /// <summary>
        /// Static, so every instance logs under the class name.
        /// </summary>
        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
		private static string LogGroup
		{
			get
			{
				return loggroup;
			}
		}

        /// <summary>
        /// Shared by all instances; holding it across the full sequence lets only one registration
        /// from this class be active at a time.
        /// </summary>
        private static Object Lock = new Object();

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestFailed,
            TestSkipped = 3,
        }
		
		/// <summary>
		/// The test entry point. This method calls the various wrapper class methods to stage the device, put the device 
		/// in a specific  mode of operation (OEM DIAG etc), issue commands to read data from device,
		/// perform operations on the read data, send a termination command to the device
		/// and perform operation to de-stage device
		/// </summary>
		/// <param name="testname"></param>
		/// <param name="portNumber">Communication port where the device is connected</param>
		/// <param name="parametricdata">Dataset which contains the Test Specific Parameters</param>
		/// <returns>
		/// returncode - the value zero indicates success in communication
		/// any non value indicates failure to do the communication
		/// </returns>	
		public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
		{
			
			string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

			int returnCode = 0;
            int cardscount = 0;
            // Start at uint.MaxValue and are overwritten from the register response before any
            // later command uses them.
            uint clientIdHigh = uint.MaxValue;
            uint clientIdLow = uint.MaxValue;
            lock (Lock)
            {
                QualcommCommands.UimRegisterClientId uimregclientid = new QualcommCommands.UimRegisterClientId();
                QualcommCommands.UimUSimDetect usimdetectcmd = new QualcommCommands.UimUSimDetect();
                QualcommCommands.UimDeRegisterClientId uimderegclientid = new QualcommCommands.UimDeRegisterClientId();
                try
                {
                    
                    //** register for the UIM_DETECT on REMOVABLE, PERM, EXIT_SLOT_POWER_DOWN, and EXIT_SLOT_POWER_DOWN
                    uimregclientid.ClientReference = 0x00000000;
                    // The value Execute returns is only logged; success is judged by the command
                    // status in the response, checked below.
                    int status = uimregclientid.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    //get the client id
                    clientIdHigh = uimregclientid.ClientIdHigh;
                    clientIdLow = uimregclientid.ClientIdLow;
                    BaseTest.Logger.LogMessage(LogGroup, methodName,
                        String.Format("ftm test command return register status as {0}",
                        status), TraceEventType.Information, AddTimeToLogMessage);
                    // A failed registration returns at once, so detect and deregister are never
                    // sent. The finally block still logs the exit.
                    if ((UInt32)uimregclientid.CmdStatus != (uint)(uint)Rsp_FTM_UIM_Status.RSP_FTM_UIM_CMD_SUCCESS)
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodName,
                        String.Format("ftm test command return fail code {0}",
                        (int)((UInt32)uimregclientid.CmdStatus)),
                        TraceEventType.Error, AddTimeToLogMessage);
                        returnCode = (int)CfcNexTestErrorCodes.ERR_FTM_UIM_CMD_NOT_SUCCESS;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                        return returnCode;
                    }
                    // Detect and deregister must carry the exact id pair the register step
                    // returned.
                    usimdetectcmd.ClientIdHigh = clientIdHigh;
                    usimdetectcmd.ClientIdLow = clientIdLow;
                    usimdetectcmd.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                    uint cmdstatus = (uint)usimdetectcmd.CmdStatus;
                    // Read from the response; the loop below uses NumberOfApps again to bound its
                    // index into apps_info.
                    uint numberofapps = usimdetectcmd.NumberOfApps;

                    BaseTest.Logger.LogMessage(LogGroup, methodName,
                        String.Format("ftm test command return simdetect status as {0}, number of apps {1}",
                        cmdstatus, numberofapps), TraceEventType.Information, AddTimeToLogMessage);
                    
                    // Entries are counted only after a successful detect; otherwise cardscount
                    // stays 0 and the raw status decides the result.
                    if (usimdetectcmd.cmd_status == (uint)Rsp_FTM_UIM_Status.RSP_FTM_UIM_CMD_SUCCESS)
                    {
                        //loop through the status info
                        for (int i = 0; i < (int)usimdetectcmd.NumberOfApps; i++)
                        {
                            //** check if cached_status is 1
                            if (usimdetectcmd.apps_info[i].cached_status == (Byte)Rsp_FTM_UIM_SLOT_ACTIVATION_STATUS.RSP_FTM_UIM_SLOT_NOT_ACTIVATED)
                            {
                                // An entry is counted when its cached status equals
                                // RSP_FTM_UIM_SLOT_NOT_ACTIVATED. For example, three entries of
                                // which two match give cardscount 2, and the test fails.
                                cardscount++;
                            }
                        }
                        BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Found {0} card(s)", cardscount), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    else
                    {
                        // A raw phone status is stored as the return code, but execution carries
                        // on: deregistering still happens, and this value is returned after it
                        // instead of the card result.
                        returnCode = (int)usimdetectcmd.cmd_status;
                        BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("ftm test command return fail code {0}", usimdetectcmd.cmd_status.ToString()), TraceEventType.Error, AddTimeToLogMessage);
                    }
                   
                    
                    //** deregister for the uim sim detect.
                    uimderegclientid.ClientIdHigh = clientIdHigh;
                    uimderegclientid.ClientIdLow = clientIdLow;
                    // Sent after either detect outcome, so the registration made above is released
                    // before returning.
                    uimderegclientid.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    // A deregister failure overrides any earlier result, including a failed detect
                    // status.
                    if ((UInt32)uimderegclientid.CmdStatus != (uint)(uint)Rsp_FTM_UIM_Status.RSP_FTM_UIM_CMD_SUCCESS)
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodName,
                        String.Format("ftm test command deregister uim return fail code {0}",
                        (int)((UInt32)uimderegclientid.CmdStatus)),
                        TraceEventType.Error, AddTimeToLogMessage);
                        returnCode = (int)CfcNexTestErrorCodes.ERR_FTM_UIM_DEREGISTER_CMD_NOT_SUCCESS;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                        return returnCode;
                    }

                    // Returns the raw detect status kept above and skips the card count check;
                    // ErrorMessage is not set on this path.
                    if (returnCode != 0)
                    {
                        return returnCode;
                    }

                    // Zero counted entries is the pass case. Any other count yields
                    // ERR_FTM_FOUND_CARDS without setting ErrorMessage.
                    if (cardscount == 0)
                    {
                        returnCode = 0;
                    }
                    else
                    {
                        returnCode = (int)CfcNexTestErrorCodes.ERR_FTM_FOUND_CARDS;
                    }
					return returnCode;
                }
                catch (TestCommandException prdex)
                {
                    parametricdata.ErrorMessage = prdex.Message;
                    // Any TestCommandException from the three commands is reported as a UIM
                    // response timeout, whatever its ErrorCode.
                    returnCode = (int)CfcNexTestErrorCodes.ERR_FTM_UIM_RESPONSE_TIMED_OUT;
                    String msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                            prdex.ErrorCode, prdex.Message, prdex.StackTrace);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                }
                catch (Exception ex)
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                    String msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = ex.Message;
                    returnCode = (int)CfcNexTestErrorCodes.ERR_EXECUTE_EXCEPTION;
                }
                finally
                {
                    // Runs on every path, including the early returns inside the try.
                    BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                }
            }


			// Reached only after one of the catch blocks, since every path through the try
			// returns.
			return returnCode;
		}
	}
}
