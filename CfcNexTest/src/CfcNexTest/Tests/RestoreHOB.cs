/*
 * Asks the phone to restore from the HOB by sending one test command, and counts only an all-zero
 * eight-character hex response as success. Execute builds the command on a fresh testcommandclass
 * and sends it over the network interface with the base-class timeouts. It inspects the response
 * only when the command's return code is DefaultSuccessCode. A non-zero response is parsed as hex
 * into parametricdata.ResultReading, so the device's status is kept as a number, and the run
 * returns RestoreFromHobResultWasNotZero. Command failures and exceptions return their own
 * CfcNexTestErrorCodes values and fill in ErrorMessage.
 */
using PnPDeviceManagement;
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
   /// <summary>
   /// <para>Test to invoke the restore from HOB</para>
   /// </summary>
   [Test(Code = "RSTORHOB", Name = "RESTORE_FROM_HOB", Group = "HOB", CqaGroup = "Factory Verification", Description = "Invokes the restore from HOB")]
   public class RestoreHOB : BaseTest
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
      /// Evaluated in the constructor, so it always names this class; it is the log group for every
      /// message below.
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
         // Stays DefaultSuccessCode unless one of the failure branches below replaces it.
         int result = DefaultSuccessCode;
         testcommandsharp.testcommandclass lTestCommand = new testcommandsharp.testcommandclass();
        try
         {
            // The save, validate and verify tests in this program send the same command code and
            // differ only in the data string; here the data string is "01".
            lTestCommand.Build("0D07", "01");
            // The command's status is returned here; a TestCommandException thrown by Build or
            // Execute goes to the first catch.
            result = lTestCommand.Execute(portNumber,
                                          InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                          BaseTest.WriteTimeOutInMilliseconds,
                                          BaseTest.ReadTimeOutInMilliseconds);
            if (result != DefaultSuccessCode)
            {
               Logger.LogMessage(LogGroup,
                                 thisMethodName,
                                 string.Format("Restore from hob failed with test command return code {0}", result),
                                 System.Diagnostics.TraceEventType.Error,
                                 AddTimeToLogMessage);
                // The device's return code is logged but not passed on; callers get
                // RestoreFromHobFailed, with its enum name as ErrorMessage.
                result = (int)CfcNexTestErrorCodes.RestoreFromHobFailed;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                return result;
            }
            // The response is logged at Information level before it is judged, so every completed
            // exchange leaves a record of what the device sent back.
            Logger.LogMessage(LogGroup,
                              thisMethodName,
                              string.Format("Restore from hob test command response is {0}", lTestCommand.GetTestCommandDataStringHex()),
                              System.Diagnostics.TraceEventType.Information,
                              AddTimeToLogMessage);
            // The comparison is exact and length-sensitive, so a four-character "0000" does not
            // count as success here.
            if (lTestCommand.GetTestCommandDataStringHex().Equals("00000000"))
            {
               result = DefaultSuccessCode;
            }
            else
            {
               string message = string.Format("Restore from hob test command response is {0}",
                                              lTestCommand.GetTestCommandDataStringHex());
               Logger.LogMessage(LogGroup,
                                 thisMethodName,
                                 message,
                                 System.Diagnostics.TraceEventType.Error,
                                 AddTimeToLogMessage);
               // Parses the response as hex; for example, "00000102" becomes 258. A value with
               // more than eight significant digits overflows Int32, and a non-hex value throws
               // FormatException. Both cases land in the generic catch instead of this branch's
               // error code.
               parametricdata.ResultReading = Int32.Parse(lTestCommand.GetTestCommandDataStringHex(), 
                  System.Globalization.NumberStyles.AllowHexSpecifier, 
                  System.Globalization.CultureInfo.InvariantCulture);
               parametricdata.ErrorMessage = message;
               // Kept separate from RestoreFromHobFailed so a report can tell a failed exchange
               // apart from a completed restore that returned a non-zero status.
               result=(int)CfcNexTestErrorCodes.RestoreFromHobResultWasNotZero; 
            }
         }
         catch (TestCommandException ex)
         {
            // Listed before the general Exception handler, as C# requires. This path returns
            // VerifyHOBRestoreFailed, keeps the exception's message as ErrorMessage and leaves
            // ResultReading untouched.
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
            // Catches every other exception, including parse failures from the hex conversion
            // above, and returns GenericExceptionErrorCode.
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
            // Runs on every exit path, including the early returns, so the exit log always follows
            // the enter log.
            Logger.LogMessage(LogGroup,
                                        thisMethodName,
                                        "exit...",
                                        System.Diagnostics.TraceEventType.Information,
                                        AddTimeToLogMessage);
         }
         // Reached only when the try completes, with result either DefaultSuccessCode or
         // RestoreFromHobResultWasNotZero.
         return result;
      }
   }
}
