/*
 * Deletes one file on the phone with a single fsac command 004A sent over the network interface,
 * then turns the outcome into a CfcNexTestErrorCodes value. The payload is a fixed prefix, the hex
 * of filepath and a trailing zero byte. A nonzero return code, a TestCommandException and any
 * other exception each give their own error code, and each fills parametricdata.ErrorMessage. The
 * exit message is logged in the finally block, so every path through the try block logs it, early
 * returns included.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;
using System.Reflection;
using System;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace CfcNexTest.Tests
{
    public class FSACDeleteFile : BaseTest
    {
        string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Path on the phone. It must be set before Execute, because its ASCII text is sent as hex
        /// in the delete command.
        /// </summary>
        public string filepath { get; set; }
        /// <summary>
        /// Field initializers run inside the constructor, so DeclaringType is this class and its
        /// name becomes the log group.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;


        public FSACDeleteFile()
        {
        }

        /// <summary>
        /// This test deletes a file on the phone via fsac
        /// </summary>
        /// <param name="testname">The unique test number of the test</param>
        /// <param name="portNumber">The USB port number the phone is plugged into.</param>
        /// <param name="testcommandsharp">The test command Object</param>
        /// <param name="parametricdata">The data structure that contains the passed in raw data and test passing limits.</param>
        /// <returns>a status code from CfcNexTestErrorCodes</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
                                              ref DataAccess.ParametricDataStruct parametricdata)
        {
            string currentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Starts at 0, so a successful command falls through to the final return with 0.
            int rc = 0;

        
            // A fresh command object is built here and used for the one Build/Execute pair below.
            testcommandsharp.testcommandclass testcommandclassobj = new testcommandsharp.testcommandclass();

            try
            {
                // Payload layout: fixed prefix, then the path's ASCII bytes as hex, then one zero
                // byte. For the path "ab" this gives "00010005" + "6162" + "00".
                string hexdata = "00010005"+ Conversion.AsciiStringToHexString(filepath) + "00";

              
                //build the fsac test command
                testcommandclassobj.Build("004A", hexdata);

                // Uses the shared BaseTest write and read timeouts. A return of 0 means success;
                // any other value is handled just below.
                rc = testcommandclassobj.Execute((int)portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                                          BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);


                

                if (rc != 0)
                {
                    // The raw test command return code is logged before it is replaced by the
                    // test's own error code.
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("fsac delete failed with test command return code {0}", rc),
                                                  TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFailedToOpenFile;
                    // The message is the enum member's name, not the raw return code.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);
                    return rc;
                }

            }
            //exception paths log the TestCommandSharp.TestCommandException error code that can be looked up through the test command writer documentation
            catch (TestCommandException tcex)
            {
                string tcexmsg;

                // The library's message goes to the caller, and its ErrorCode is kept only in the
                // log line below.
                parametricdata.ErrorMessage = tcex.Message;
                rc = (int)CfcNexTestErrorCodes.FSACFailedToWriteFile;
                tcexmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, tcexmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                string exmsg;

                BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                 string.Format("Exception raised"),
                                                 TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                exmsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, exmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any non-test-command exception, for example from the hex conversion, ends here.
                rc = (int)CfcNexTestErrorCodes.TestExecutionTestFramework;

            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Reached on success (0) or after either catch branch has set rc.
            return rc;
        }


    }

}
