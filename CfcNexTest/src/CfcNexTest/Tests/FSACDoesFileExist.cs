/*
 * Checks whether a file exists on the phone by sending one test command whose payload carries the
 * configured path. The answer is reported through parametricdata.ResultReading, not through the
 * return code. Execute builds the command on a fresh testcommandclass, sends it over the network
 * interface with the base-class write and read timeouts, and reads back the hex response. A
 * non-success return code or an exception maps to a CfcNexTestErrorCodes value plus an
 * ErrorMessage. A completed exchange returns DefaultSuccessCode whether or not the file was found,
 * with ResultReading set to FileExists or NoFilePresent.
 */
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
   /// <summary>
   /// <para>Test to search for file existence on the phone via fsac</para>
   /// </summary>
   [Test(Code = "FSACFE", Name = "FSAC_DOES_FILE_EXIST", Group = "PATCH", CqaGroup = "Patches", Description = "test to search for file existence via fsac")]
   public class FSACDoesFileExist : BaseTest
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
         TestSkipped = 3,
         /// <summary>
         /// file exists
         /// </summary>
         FileExists = 4,
         /// <summary>
         /// file doesn't exist
         /// </summary>
         NoFilePresent = 5
      }

      /// <summary>
      /// Field initializers run inside the constructor, so GetCurrentMethod here yields a
      /// constructor whose DeclaringType is this class. The name is computed once per instance and
      /// serves as the log group for every message this test writes.
      /// </summary>
      private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

      string LogGroup
      {
         get { return loggroup; }
      }


      /// <summary>
      /// File location on phone to look for
      /// </summary>
      [TestParameter(DefaultValue = "", Description = "File location on phone to look for")]
      public string filepath { get; set; }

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
         // Holds the command's status until a failure branch overwrites it with a
         // CfcNexTestErrorCodes value; a completed run returns it unchanged as DefaultSuccessCode.
         int result = DefaultSuccessCode;
         // A new command object is made for each run, so no response data from an earlier test is
         // read back by mistake.
         testcommandsharp.testcommandclass lTestCommand = new testcommandsharp.testcommandclass();
        try
         {
            // The path is converted to a big-endian Unicode hex string and placed between a fixed
            // hex prefix and suffix; those fixed fields and the command code below are sent
            // exactly as written.
            string testCommandData = "00010007" + Conversion.AsciiStringToUnicodeHexString(this.filepath, ByteOrder.BigEndian) + "0000";
            lTestCommand.Build("004A", testCommandData);
            // The command's status comes back as the return value; a TestCommandException thrown
            // from Build or Execute is handled by the first catch below.
            result = lTestCommand.Execute(portNumber,
                                          InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                          BaseTest.WriteTimeOutInMilliseconds,
                                          BaseTest.ReadTimeOutInMilliseconds);
            if (result != DefaultSuccessCode)
            {
               Logger.LogMessage(LogGroup,
                                 thisMethodName,
                                 string.Format("fsac search failed with test command return code {0}", result),
                                 System.Diagnostics.TraceEventType.Error,
                                 AddTimeToLogMessage);
                // The device's own return code is only logged above; the caller always sees
                // FE_TEST_COMMAND_RETURN_CODE_FAILED, with that enum name as ErrorMessage.
                result = (int)CfcNexTestErrorCodes.FE_TEST_COMMAND_RETURN_CODE_FAILED;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                return result;
            }
            string responseData = lTestCommand.GetTestCommandDataStringHex();
            // Substring(0, 4) throws when the response has fewer than four characters or is null,
            // which sends the run to the generic catch and GenericExceptionErrorCode.
            Logger.LogMessage(LogGroup,
                              thisMethodName,
                              string.Format("found {0} files", responseData.Substring(0, 4)),
                              System.Diagnostics.TraceEventType.Error,
                              AddTimeToLogMessage);
            // The whole response string is compared: only exactly "0000" records NoFilePresent,
            // any other value records FileExists, and result stays DefaultSuccessCode in both
            // cases.
            if (!responseData.Equals("0000"))
            {
               parametricdata.ResultReading = (int)PreConditionEnum.FileExists;//this means the file exists
            }
            else
            {
               parametricdata.ResultReading = (int)PreConditionEnum.NoFilePresent; //this means the file doesn't exist
            }
         }
         catch (TestCommandException ex)
         {
            // This handler must stay ahead of the general Exception handler, because C# rejects a
            // catch for a derived exception type placed after one for its base type.
            parametricdata.ErrorMessage = ex.Message;
            result = (int)CfcNexTestErrorCodes.FE_TEST_COMMAND_RETURN_CODE_FAILED;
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
            // Any other exception, such as a too-short response or a conversion failure, ends here
            // with GenericExceptionErrorCode and the exception's message as ErrorMessage.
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
            // Runs on every exit, including the early returns in the try and both catch blocks, so
            // each enter log is paired with an exit log.
            Logger.LogMessage(LogGroup,
                                        thisMethodName,
                                        "exit...",
                                        System.Diagnostics.TraceEventType.Information,
                                        AddTimeToLogMessage);
         }
         // Reached only when the try block finishes without returning, meaning the command
         // succeeded and ResultReading was set to one of the two file outcomes.
         return result;
      }
   }
}
