/*
 * Reads a unit identifier from the phone by sending a read command for a hex location, and records
 * it. The base class clears MSN, builds and runs the command on the given port, and keeps the
 * ASCII response with NUL bytes replaced. It maps the outcome to NoError, ReadMSNFailed or
 * TestRunTimeException. The derived test first fills MSNSeemLocationInHex from the product
 * attributes, then calls the base Execute. Whatever the outcome, it then copies MSN into
 * CurrentPhoneIdentifiers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads the MSN from the location held in MSNSeemLocationInHex into the MSN property. Callers
    /// must set that location first and read MSN after Execute returns.
    /// </summary>
    public class ReadMSNP2KBase : BaseTest
    {
        /// <summary>
        /// Hides the BaseTest enum of the same name. TestPassed takes its value from the NoError
        /// code.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.NoError,
            TestSkipped = 3,
        }

        private static string LogGroup => loggroup;
        /// <summary>
        /// Computed once through reflection as the declaring type's name, "ReadMSNP2KBase", and
        /// used as the group for every log message from this class.
        /// </summary>
        private static readonly string loggroup = MethodInfo.GetCurrentMethod().DeclaringType!.Name;
       
        /// <summary>
        /// Passed unchanged to Build, so it must already be in the hex form that command expects.
        /// </summary>
        public string MSNSeemLocationInHex { get; set; }

        /// <summary>
        /// Set to empty at the start of each base Execute and filled only when the command returns
        /// NoError.
        /// </summary>
        public string MSN { get; set; }
        
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,
            ref DataAccess.ParametricDataStruct parametricdata)
        {
            var thisMethodName = MethodBase.GetCurrentMethod()!.Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Every path below overwrites this starting value, either with the command's code or
            // with a code set in a catch.
            var result = (int)CfcNexTestErrorCodes.DefaultFailCode;
            var rdelem = new Rdelem();
            // MSN is cleared first so that a failed read leaves it empty rather than holding a
            // value from an earlier run.
            MSN = string.Empty;

            try
            {
                Logger.LogMessage(LogGroup, thisMethodName, $"using seem location {MSNSeemLocationInHex}",
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                rdelem.Build(MSNSeemLocationInHex);
                // Any returned code other than NoError counts as a failed read.
                result = rdelem.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, (int)(ReadTimeOutInMilliseconds));
                if (result == (int)CfcNexTestErrorCodes.NoError)
                {
                    // The read starts from offset 1 of the response data.
                    MSN = rdelem.GetTestCommandDataStringAscii(1);
                    // NUL bytes in a partly written location become the character '0', so the
                    // value stays printable and can be compared.
                    MSN = MSN.Replace('\0', '0');
                    Logger.LogMessage(LogGroup, thisMethodName, $"MSN read from location {MSNSeemLocationInHex} is {MSN}",
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, thisMethodName, $"Reading of msn from seem location {MSNSeemLocationInHex} failed with return code {result}",
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // A failed read is reported with this fixed code, whatever code the command
                    // returned.
                    result = (int)CfcNexTestErrorCodes.ReadMSNFailed;
                    // Records the enum name of ReadMSNFailed, not the command's own code, which
                    // appears only in the log.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // A command exception gets the same code as a failed read, while any other
                // exception gets TestRunTimeException.
                result = (int)CfcNexTestErrorCodes.ReadMSNFailed;
                var exMsg = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, exMsg,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                var exMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, exMessage,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.TestRunTimeException;
            }
            finally
            {
                // Logged on every path, including returns from a catch.
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }

    /// <summary>
    /// Only the derived class carries this attribute. The base holds the logic, and the location is
    /// supplied by its callers.
    /// </summary>
    [Test(
        Code = "RMSNP2",
        Name = "READ_MSN_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Read MSN using P2K command")]

    public class ReadMSNP2K : ReadMSNP2KBase
    {
        private static string LogGroup => loggroup;
        /// <summary>
        /// Gives this class its own log group, "ReadMSNP2K", separate from the base group.
        /// </summary>
        private new static readonly string loggroup = MethodInfo.GetCurrentMethod().DeclaringType!.Name;

        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.NoError,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,
            ref DataAccess.ParametricDataStruct parametricdata)
        {
            var thisMethodName = MethodBase.GetCurrentMethod()!.Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Returned only when one of this method's own catch blocks runs. Otherwise the base
            // result is returned directly.
            var result = (int)CfcNexTestErrorCodes.DefaultFailCode;

            try
            {
                // The location comes from the product attributes on every run, so any value set
                // earlier is replaced.
                MSNSeemLocationInHex = SetProductAttributes.MSNSeemLocationInHex;
                // The base catches exceptions inside its own try. This return still runs the
                // finally below, so MSN is copied after the base finishes.
                return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (TestCommandException ex)
            {
                // These handlers see only exceptions raised outside the base's try, such as
                // reading the product attributes.
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.ReadMSNFailed;
                var exMsg = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, exMsg,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                var exMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, exMessage,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.TestRunTimeException;
            }
            finally
            {
                // Runs in finally, so the phone's MSN is recorded even on failure, where it is
                // empty. A scanned MSN is only filled in when none exists.
                CurrentPhoneIdentifiers.PhoneMsn = MSN;
                // If ScannedMsn is empty and MSN is "ABC", both identifiers become "ABC". If
                // ScannedMsn is "XYZ", it stays "XYZ".
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMsn))
                {
                    CurrentPhoneIdentifiers.ScannedMsn = MSN;
                }
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after one of the catch blocks above has set result.
            return result;
        }
    }
}
