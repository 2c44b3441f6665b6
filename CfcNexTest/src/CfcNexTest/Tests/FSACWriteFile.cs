/*
 * Writes hex-encoded content to a file on the phone with fsac command 004A: open with
 * filepermissions and the path, then write commands of at most packetsize bytes until all of
 * filecontent is sent, then close. FSACTransferFileToPhone uses it by setting filepath and
 * filecontent (the local file's bytes as hex) and calling Execute with its own parametricdata, so
 * error messages reach that caller. The first nonzero return code stops the sequence with that
 * step's error code. Exceptions map to FSACFailedToWriteFile or TestExecutionTestFramework.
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
    public class FSACWriteFile : BaseTest
    {
        string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Destination path on the phone, sent as ASCII hex in the open command.
        /// </summary>
        public string filepath { get; set; }

        /// <summary>
        /// Data to write as hex, two characters per byte. It needs an even number of characters,
        /// because each write sends whole bytes only. A null value raises in the loop and is
        /// reported as TestExecutionTestFramework.
        /// </summary>
        public string filecontent { get; set; }
        /// <summary>
        /// Maximum bytes per write command; each chunk carries up to packetsize * 2 hex characters.
        /// </summary>
        public int packetsize { get; set; }
        /// <summary>
        /// Eight hex digits placed between the open prefix and the path.
        /// </summary>
        public string filepermissions { get; set; }

        /// <summary>
        /// Runs inside the constructor, so the class name becomes the log group.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        public FSACWriteFile()
        {
            packetsize = 1024;
            filepermissions = "00000000";
        }

        /// <summary>
        /// This test writes a file to phone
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

            // One command object serves open, every write and close, with a Build before each
            // Execute.
            testcommandsharp.testcommandclass testcommandclassobj = new testcommandsharp.testcommandclass();

            try
            {
                // Open payload: prefix, filepermissions, path as ASCII hex, then one zero byte.
                string hexdata = "00010000" + filepermissions + Conversion.AsciiStringToHexString(filepath) + "00";

                //build the fsac open test command
                testcommandclassobj.Build("004A", hexdata);

                rc = testcommandclassobj.Execute((int)portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                                          BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                // An open failure returns before any write or close is sent.
                if (rc != 0)
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("fsac open failed with test command return code {0}", rc),
                                                  TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFailedToOpenFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);

                    return rc;
                }

                // The builder keeps the 8-character write prefix for the whole loop; only the
                // length field and data after it change for each chunk.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // offset counts hex characters already sent, not bytes.
                int offset = 0;
                int bytesSent = 0;
                sb.Append("00010002");

                // Because this is a do-while, an empty filecontent still sends one write with
                // length 00000000 and no data; the loop then ends because 0 is not less than 0.
                do
                {
                    // Takes a full packet while more than packetsize*2 characters remain,
                    // otherwise the rest. For 3000 characters and packetsize 1024: 1024 bytes
                    // first, leaving 952 characters, then 476 bytes.
                    bytesSent = ((filecontent.Length - offset) > (packetsize * 2)) ? packetsize : ((filecontent.Length - offset) / 2);

                    // Byte count as eight uppercase hex digits, for example 1024 gives "00000400"
                    // and 476 gives "000001DC".
                    sb.Append(bytesSent.ToString("X8", CultureInfo.InvariantCulture));
                    sb.Append(filecontent.Substring(offset, bytesSent * 2));

                    //build the fsac write command
                    testcommandclassobj.Build("004A", sb.ToString());

                    rc = testcommandclassobj.Execute((int)portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                                              BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                    // Removes exactly the 8 + bytesSent*2 characters appended above, leaving only
                    // the prefix for the next chunk.
                    sb.Remove(8, 8 + bytesSent * 2);

                    // Advances by characters sent; in the 3000-character example, offset goes 2048
                    // then 3000, ending the loop.
                    offset += bytesSent * 2;
                } while (offset < filecontent.Length && rc == 0);

                // rc is nonzero here only when a write failed; the loop stops at the first failing
                // chunk.
                if (rc != 0)
                {
                    BaseTest.Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("fsac write failed with test command return code {0}", rc),
                                                  TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFailedToWriteFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);

                    return rc;
                }

                //build the fsac close command
                testcommandclassobj.Build("004A", "00010004");

                // The close is sent only after every chunk succeeded.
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
                // A test command exception at any step is reported as a write failure.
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
                rc = (int)CfcNexTestErrorCodes.TestExecutionTestFramework;

            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Returns 0 only when open, all writes and close succeeded.
            return rc;
        }


    }

}
