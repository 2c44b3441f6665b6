/*
 * Reads a whole file from the phone into filecontent as a hex string, using fsac command 004A in a
 * fixed order: open with filepermissions and the path, repeated reads of packetsize, then close.
 * Each read reply's hex is appended to filecontent for as long as the replies look like full
 * packets. A nonzero return code stops the sequence at that step and returns that step's own error
 * code, with the enum name as the message. Exceptions map to FSACFailedToReadFile or
 * TestExecutionTestFramework.
 */
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using testcommandsharp;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using Pritatro.DraleBex.Conversions;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace CfcNexTest.Tests
{
    public class FSACReadFile : BaseTest
    {
        string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Path on the phone. It must be set before Execute; it is sent as ASCII hex in the open
        /// command.
        /// </summary>
        public string filepath { get; set; }


        /// <summary>
        /// Output: emptied when reading starts, then filled with the concatenated hex of the read
        /// replies. After a failure inside the read loop it holds only what arrived before the
        /// failure.
        /// </summary>
        public  string filecontent { get; set; }
        /// <summary>
        /// Read request size. It is sent as eight hex digits in each read command and is also the
        /// divisor in the loop's stop test.
        /// </summary>
        public int packetsize { get; set; }
        /// <summary>
        /// Inserted as-is between the open prefix and the path, so it must be hex text of fixed
        /// width.
        /// </summary>
        public string filepermissions { get; set; }


        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;


        public FSACReadFile()
        {
            packetsize = 1024;
            filepermissions = "00000000";
        }



        /// <summary>
        /// This test reads a file from the phone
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

            int rc = 0;
        
            testcommandsharp.testcommandclass testcommandclassobj = new testcommandsharp.testcommandclass();

            try
            {
                // Open payload: prefix, filepermissions, path as ASCII hex, one zero byte. It has
                // the same layout as the open in FSACWriteFile.
                string hexdata = "00010000" + filepermissions + Conversion.AsciiStringToHexString(filepath) + "00";

                //build the fsac open test command
                testcommandclassobj.Build("004A", hexdata);

                rc = testcommandclassobj.Execute((int)portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                                          BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                // An open failure returns before any read or close command is sent.
                if (rc != 0)
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("fsac open failed with test command return code {0}", rc),
                                                  TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFailedToOpenFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);

                    return rc;
                }

                string data = "00010001";
                // The read command is built once: with the default 1024 it is "00010001" +
                // "00000400". It is resent unchanged on every pass.
                data += packetsize.ToString("X8", CultureInfo.InvariantCulture);

                // Cleared so that content from an earlier Execute on the same object is not
                // carried over.
                this.filecontent=string.Empty;
                // Starts empty so that if the first read fails, the loop condition sees length 0
                // and stops.
                string intermediatefilecontents = string.Empty;

                
                // Build runs before each Execute, so every pass sends the same read request.
                do{
                    testcommandclassobj.Build("004A", data);
                    rc = testcommandclassobj.Execute((int)portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                                          BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
                    if (rc == 0)
                    {
                        // The reply data as a hex string; only successful replies are examined.
                        intermediatefilecontents = testcommandclassobj.TestCommandDataStringHex; 
                        // A reply of exactly two hex characters ends reading at once and is not
                        // added to filecontent.
                        if(intermediatefilecontents.Length==2) {break;}
                        this.filecontent = this.filecontent + intermediatefilecontents; 
                    }
                
                }while(intermediatefilecontents.Length!=0 && (intermediatefilecontents.Length)%packetsize==0 && rc==0);

                // rc is nonzero here only when a read command failed, since the loop exits at the
                // first failure.
                if (rc != 0)
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("fsac write failed with test command return code {0}", rc),
                                                  TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFailedToReadFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);

                    return rc;
                }

                //build the fsac close command
                testcommandclassobj.Build("004A", "00010004");

                // The close is sent only after the read loop ended with rc 0.
                rc = testcommandclassobj.Execute((int)portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                                          BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                if (rc != 0)
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("fsac close file failed with test command return code {0}", rc),
                                                  TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFailedToCloseFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);

                    return rc;
                }

            }
            //exception paths log the TestCommandSharp.TestCommandException error code that can be looked up through the test command writer documentation
            catch (TestCommandException tcex)
            {
                string tcexmsg;

                parametricdata.ErrorMessage = tcex.Message;
                // A test command exception at any step (open, read or close) is reported as a read
                // failure.
                rc = (int)CfcNexTestErrorCodes.FSACFailedToReadFile;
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
                rc = (int)CfcNexTestErrorCodes.TestExecutionTestFramework;

            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Returns 0 when open, every read and close succeeded, otherwise the code set in a
            // catch branch.
            return rc;
        }


    }

}
