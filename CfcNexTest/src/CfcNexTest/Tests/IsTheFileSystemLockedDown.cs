/*
 * Checks whether the device hands out a usable descriptor for a file opened with write access,
 * using a sequence of raw FTM commands on one fixed file name: create, open, an optional close,
 * then delete. Every command goes through the same QualcommRawCommand, and each outcome is read
 * from characters 8 to 15 of the hex response text. If the open returns the descriptor text
 * FFFFFFFF, the test sets the shared CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked flag, which
 * ProgramNWSCPFTM reads to choose its path. Otherwise that descriptor is used to close the file.
 * This code only ever sets the flag to true and never clears it. A failure at any step returns at
 * once with a code for that step.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;
using QualcommCommands;

namespace CfcNexTest.Tests
{
    public class IsTheFileSystemLockedDown : BaseTest
    {
        /// <summary>
        /// Resolves to this class's name, because the field initializer runs in the constructor.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Returns 0 when every command and status check passes, whether or not the descriptor was
        /// found locked. The locked result is reported only through the flag, not through the
        /// return code.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String ProcessName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, ProcessName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            Int32 returncode = 0;

            // One command object serves every request in the sequence. Each step reads
            // ResponseData straight after its own Execute.
            QualcommRawCommand qualcommrawcommand = new QualcommRawCommand();
            try
            {
                //To really verify if the device is locked, the best bet is to create a file handle
                //This the test engineer can do within the input window
                
                //1: Create a new file named: A.TXT
                String requestPayload = "4B2144000100" + "2F" + "41" + "2E" + "54" + "58" + "54" + "00";//All file names have this at the end
                returncode = qualcommrawcommand.Execute(requestPayload, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A failed create command and a non-zero create status both map to
                // InternalWriteTimeOut, with the enum name as the message.
                if (returncode != 0)
                {
                    Logger.LogMessage(LogGroup, ProcessName, String.Format("create file ftm test command return fail code {0}", returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (Int32)CfcNexTestErrorCodes.InternalWriteTimeOut;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }
                else
                {
                    String response = qualcommrawcommand.ResponseData;//Status is in characters 8-15 of the response
                    // The status must be exactly eight zero characters to pass. A response shorter
                    // than 16 characters makes Substring throw ArgumentOutOfRangeException, which
                    // lands in the generic catch and yields ToBeDefined.
                    if (response.Substring(8,8) != "00000000")
                    {
                        Logger.LogMessage(LogGroup, ProcessName, String.Format("create file response status returns non-zero status"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        returncode = (Int32) CfcNexTestErrorCodes.InternalWriteTimeOut;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                        return returncode;
                    }
                }

                
                //2 Open the file with write access
                Thread.Sleep(1000); //wait one second

                // The open request ends with the same file name bytes as the create and delete
                // requests, so all three address one file. Changing the name in one payload means
                // changing it in all three. Each request after the first is preceded by a
                // one-second pause, so the sequence waits at least two seconds on the locked path
                // and three on the unlocked one.
                requestPayload = "4B1302000000000001000000" + "2F" + "41" + "2E" + "54" + "58" + "54" + "00";//All file names have this at the end
                returncode = qualcommrawcommand.Execute(requestPayload, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    Logger.LogMessage(LogGroup, ProcessName, String.Format("open the file ftm test command return fail code {0}", returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (Int32)CfcNexTestErrorCodes.NWSCPFileSystemOpenFileFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }
                else
                {
                    String response = qualcommrawcommand.ResponseData;//File descriptor is in characters 8-15 of the response
                    // Only the exact text FFFFFFFF counts as locked. In that case the close step
                    // is skipped and control goes straight to the delete.
                    if (response.Substring(8, 8) == "FFFFFFFF")
                    {
                        //FD Locked set
                        CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked = true;
                    }
                    else
                    {
                        //close the file 
                        Thread.Sleep(1000); //wait one second

                        // The close request appends the eight descriptor characters from the open
                        // response unchanged, so a descriptor of 01000000 gives the request
                        // 4B13030001000000.
                        requestPayload = "4B130300" + response.Substring(8,8);

                        returncode = qualcommrawcommand.Execute(requestPayload, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                        if (returncode != 0)
                        {
                            Logger.LogMessage(LogGroup, ProcessName, String.Format("close lockcode file ftm test command return fail code {0}", returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            // A failed close command and a non-zero close status both map to
                            // NWSCPFileSystemCloseFileFailure.
                            returncode = (Int32)CfcNexTestErrorCodes.NWSCPFileSystemCloseFileFailure;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                            return returncode;
                        }
                        else
                        {
                            response = qualcommrawcommand.ResponseData;//Status is in characters 8-15 of the response
                            if (response.Substring(8,8) != "00000000")
                            {
                                Logger.LogMessage(LogGroup, ProcessName, String.Format("close file response status returns non-zero status"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                                returncode = (Int32)CfcNexTestErrorCodes.NWSCPFileSystemCloseFileFailure;
                                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                                return returncode;
                            }
                        }
                    }
                }

                
                //Delete the File - Delete is always executed
                if (returncode == 0)
                {
                    //4 Delete the file
                    Thread.Sleep(1000); //wait one second

                    requestPayload = "4B130800" + "2F" + "41" + "2E" + "54" + "58" + "54" + "00"; //Executed in all cases
                    returncode = qualcommrawcommand.Execute(requestPayload, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (returncode != 0)
                    {
                        Logger.LogMessage(LogGroup, ProcessName, String.Format("delete the file ftm test command return fail code {0}", returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        // A failed delete command and a non-zero delete status both map to
                        // NWSCPFileSystemDeleteFileFailure.
                        returncode = (Int32)CfcNexTestErrorCodes.NWSCPFileSystemDeleteFileFailure;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                        return returncode;
                    }
                    else
                    {
                        String response = qualcommrawcommand.ResponseData;//Status is in characters 8-15 of the response
                        if (response.Substring(8, 8) != "00000000")
                        {
                            Logger.LogMessage(LogGroup, ProcessName, String.Format("delete file response status returns non-zero status"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            returncode = (Int32)CfcNexTestErrorCodes.NWSCPFileSystemDeleteFileFailure;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                            return returncode;
                        }
                    }
                }
                

            }
            catch (TestCommandException testcommandexception)
            {
                parametricdata.ErrorMessage = testcommandexception.Message;
                // A device command exception at any step, including create or delete, is reported
                // as NWSCPFileSystemCloseFileFailure with the exception's message.
                returncode = (Int32)CfcNexTestErrorCodes.NWSCPFileSystemCloseFileFailure;

                String errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage); ;
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, ProcessName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                String exceptionMessage = String.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, exceptionMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exception.Message;
                returncode = (Int32)CfcNexTestErrorCodes.ToBeDefined;
            }
            finally
            {
                Logger.LogMessage(LogGroup, ProcessName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return returncode;
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
