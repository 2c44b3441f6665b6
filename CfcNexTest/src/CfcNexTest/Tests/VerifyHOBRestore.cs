/*
 * Verifies that a HOB restore took effect by sending the same command and data as the HOB
 * validation test and accepting only a "0000" response. Execute builds the command on a fresh
 * testcommandclass and sends it over the network interface with the base-class timeouts. A
 * non-success return code, a non-zero response and a TestCommandException all return
 * VerifyHOBRestoreFailed, so, unlike the validation test, no status-specific codes are produced. A
 * non-zero response is also kept as a number in ResultReading, with the logged text as
 * ErrorMessage. Other exceptions return GenericExceptionErrorCode.
 */
using PnPDeviceManagement;
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
   /// <summary>
   /// <para>Test to verify the HOB restoration</para>
   /// </summary>
   [Test(Code = "VHOBRS", Name = "VERIFY_HOB_RESTORE", Group = "HOB", CqaGroup = "Factory Verification", Description = "verifies the hob restoration")]
   public class VerifyHOBRestore : BaseTest
   {
      /// <summary>
      /// Pre-condition(s)
      /// </summary>
      [PreCondition]
      public enum PreConditionEnum : int
      {
         ///<summary>
         ///Test Passed
         ///</summary>
         TestPassed = 0,
         /// <summary>
         /// Test Skipped
         /// </summary>
         TestSkipped = 3
      }

      /// <summary>
      /// Evaluated in the constructor, so it names this class; used as the log group of every
      /// message.
      /// </summary>
      private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

      string LogGroup
      {
         get { return loggroup; }
      }

      /// <summary>
      /// Execute
      /// </summary>
      /// <param name="testname"></param>
      /// <param name="portNumber"></param>
      /// <param name="testcommandsharp"></param>
      /// <param name="parametricdata"></param>
      /// <returns></returns>
      public override int Execute
         (
            string testname,
            int portNumber,
            testcommandclass testcommandsharp,
            ref DataAccess.ParametricDataStruct parametricdata
         )
      {
         string thisMethodName = MethodBase.GetCurrentMethod().Name;
         Logger.LogMessage(LogGroup,
                                     thisMethodName,
                                     "enter...",
                                     System.Diagnostics.TraceEventType.Information,
                                     AddTimeToLogMessage);
         // Stays DefaultSuccessCode unless a failure branch replaces it.
         int result = DefaultSuccessCode;
         testcommandsharp.testcommandclass lTestCommand = new testcommandsharp.testcommandclass();
        try
         {
            // Identical command code and data to the HOB validation test; only the handling of the
            // reply differs.
            lTestCommand.Build("0D07", "04");
            // Returns the command's status; a TestCommandException from Build or Execute goes to
            // the first catch.
            result = lTestCommand.Execute(portNumber,
                                          InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                          BaseTest.WriteTimeOutInMilliseconds,
                                          BaseTest.ReadTimeOutInMilliseconds);
            if (result != DefaultSuccessCode)
            {
               Logger.LogMessage(LogGroup,
                                 thisMethodName,
                                 string.Format("verify hob failed with test command return code {0}", result),
                                 System.Diagnostics.TraceEventType.Error,
                                 AddTimeToLogMessage);
                // The device's return code is only logged; callers get VerifyHOBRestoreFailed with
                // that enum name as ErrorMessage.
                result = (int)CfcNexTestErrorCodes.VerifyHOBRestoreFailed;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                return result;
            }
            // Logged at Information level before the check, so every completed exchange records
            // its response.
            Logger.LogMessage(LogGroup,
                              thisMethodName,
                              string.Format("validate hob test command response is {0}", lTestCommand.GetTestCommandDataStringHex()),
                              System.Diagnostics.TraceEventType.Information,
                              AddTimeToLogMessage);
            // Exactly four zero characters count as success; any other string, including a longer
            // all-zero one, fails.
            if (lTestCommand.GetTestCommandDataStringHex().Equals("0000"))
            {
               result = DefaultSuccessCode;
            }
            else
            {
               string message = string.Format("validate hob test command response is {0}",
                                              lTestCommand.GetTestCommandDataStringHex());
               Logger.LogMessage(LogGroup,
                                 thisMethodName,
                                 message,
                                 System.Diagnostics.TraceEventType.Error,
                                 AddTimeToLogMessage);
               // Hex parse of the status, for example "0083" becomes 131. A non-hex response
               // throws and is handled by the generic catch with GenericExceptionErrorCode.
               parametricdata.ResultReading = Int32.Parse(lTestCommand.GetTestCommandDataStringHex(), 
                  System.Globalization.NumberStyles.AllowHexSpecifier, 
                  System.Globalization.CultureInfo.InvariantCulture);
               parametricdata.ErrorMessage = message;
               // Same code as the return-code failure above, so ResultReading is the only place
               // the device's status survives.
               result=(int)CfcNexTestErrorCodes.VerifyHOBRestoreFailed; 
            }
         }
         catch (TestCommandException ex)
         {
            // Listed ahead of the general handler as C# requires; returns VerifyHOBRestoreFailed
            // and leaves ResultReading unchanged.
            parametricdata.ErrorMessage = ex.Message;
            result = (int)CfcNexTestErrorCodes.VerifyHOBRestoreFailed;
            string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                            ex.ErrorCode,
                                            ex.Message,
                                            ex.StackTrace);
            Logger.LogMessage(LogGroup,
                              thisMethodName,
                              message,
                              System.Diagnostics.TraceEventType.Error,
                              AddTimeToLogMessage);
            return result;
         }
        catch (Exception ex)
         {
            // All other exceptions, such as a failed hex parse, return GenericExceptionErrorCode
            // with the exception's message.
            Logger.LogMessage(LogGroup,
                              thisMethodName,
                              string.Format("Exception raised",
                              new object[0]),
                              System.Diagnostics.TraceEventType.Error,
                              AddTimeToLogMessage);
            string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
            Logger.LogMessage(LogGroup,
                              thisMethodName,
                              message,
                              System.Diagnostics.TraceEventType.Error,
                              AddTimeToLogMessage);
            parametricdata.ErrorMessage = ex.Message;
            result = (int)CfcNexTestErrorCodes.GenericExceptionErrorCode;
            return result;
         }
         finally
         {
            // Runs on every exit path, so the exit log always follows the enter log.
            Logger.LogMessage(LogGroup,
                                        thisMethodName,
                                        "exit...",
                                        System.Diagnostics.TraceEventType.Information,
                                        AddTimeToLogMessage);
         }
         // Reached only when the try completes, with result DefaultSuccessCode or
         // VerifyHOBRestoreFailed.
         return result;
      }
   }
}
