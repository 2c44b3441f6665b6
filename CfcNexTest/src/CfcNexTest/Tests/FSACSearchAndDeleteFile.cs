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
    /// <summary>
    /// Asks the phone to find and delete every file matching filepath, then reports through
    /// ResultReading whether anything was deleted.
    /// </summary>
    [Test(Code = "FSACSD", Name = "FSAC_SEARCH_AND_DELETE_FILE", Group = "PATCH", CqaGroup = "Patches", Description = "test to search for and delete a file via fsac")]
    public class FSACSearchAndDeleteFile : BaseTest
    {
        string LogGroup { get { return loggroup; } }

        /// <summary>
        /// File pattern on the phone to search for and delete
        /// </summary>
        [TestParameter(DefaultValue = "",
                       Description = "File location on phone to write file to")]
        public string filepath { get; set; }
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Pre-test conditions that occur after the test has run(use when you NEED a certain condition to be true for the data to be valid).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// The limit met code
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// Test skipped
            /// </summary>
            TestSkipped = 3,

            /// <summary>
            /// Files have been deleted
            /// </summary>
            FilesDeleted = 4,

            /// <summary>
            /// No file present.
            /// </summary>
            NoFilePresent = 5
        }


        public FSACSearchAndDeleteFile()
        {
        }

        /// <summary>
        /// This test searches for and deletes a file on the phone via fsac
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
                // Unlike the ASCII paths elsewhere, this payload is the search-and-delete
                // sub-command, a "0002" field, the pattern as big-endian UTF-16 hex, and a
                // two-byte "0000" terminator.
                string hexdata = "0001000D"+"0002" + Conversion.AsciiStringToUnicodeHexString(filepath, ByteOrder.BigEndian) + "0000";

                
                //build the fsac test command
                testcommandclassobj.Build("004A", hexdata);

                rc = testcommandclassobj.Execute((int)portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                                          BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                if (rc != 0)
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("fsac search and delete failed with test command return code {0}", rc),
                                                  TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFailedToSearchAndDeleteFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);

                    return rc;
                }
                // The first 4 hex characters of the reply are logged as the deleted-file count. A
                // reply shorter than 4 characters throws and is reported as a framework error.
                string testCommandResult = testcommandclassobj.GetTestCommandDataStringHex();

              
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                              string.Format("deleted {0} files", testCommandResult.Substring(0,4)),
                                              TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                // Only an exact match with "0000" counts as no file present. A longer reply, even
                // one that starts with 0000, counts as files deleted.
                if (testCommandResult.Equals("0000"))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.NoFilePresent;
                }
                else
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.FilesDeleted;
                }

            }
            //exception paths log the TestCommandSharp.TestCommandException error code that can be looked up through the test command writer documentation
            catch (TestCommandException tcex)
            {
                string tcexmsg;

                parametricdata.ErrorMessage = tcex.Message;
                rc = (int)CfcNexTestErrorCodes.FSACFailedToSearchAndDeleteFile;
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

            return rc;
        }


    }

}
