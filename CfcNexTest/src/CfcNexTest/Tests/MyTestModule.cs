/*
 * Defines three device property tests that each send one command built from the code "0102" and
 * the PropertyCommandData parameter to the network interface of the given port, then turn the
 * outcome into a status code. PropertyReadTest splits the response into a length value and ASCII
 * text. PropertyWriteTest stores the whole response as hex. PropertyWriteFromRecipe rejects empty
 * data and then reuses the PropertyWriteTest send. Failures leave a reason in
 * parametricdata.ErrorMessage, so PropertyCommandData must be set before Execute and the output
 * properties are read after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Reflection;
using Microsoft.VisualBasic;

using Pritatro.DraleBex.Conversions;

using testcommandsharp;

using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
   [Test(Code = "PROPRD",
    Name = "PROPERTY_READ",
    Description = "reads property data from device",
    Group = "PROPERTY",
    CqaGroup = "Factory Verification")]
   public class PropertyReadTest : BaseTest
   {

      /// <summary>
      /// Field initializers run inside the constructor, so GetCurrentMethod returns that
      /// constructor and DeclaringType is PropertyReadTest; every log line from this class is
      /// grouped under that name.
      /// </summary>
      private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
      private string LogGroup
      { get { return loggroup; } }

      /// <summary>
      /// Defaults to empty and is passed unchanged to Build as the command payload.
      /// </summary>
      [TestParameter(DefaultValue = "", Description = "property command data")]
      public string PropertyCommandData
      { get; set; }

      /// <summary>
      /// Assigned only after a device call that returns status 0; when the call fails or throws,
      /// the property keeps its previous value, which is null at first.
      /// </summary>
      public string PropertyCommandResponse
      { get; set; }

      public string PropertyCommandResponseLength
      { get; set; }

      /// <summary>
      /// Returns 0 on success and PropertyReadTestFailed for a nonzero device status or a
      /// TestCommandException. Any other exception returns SYSTEMATIC_EXCEPTION. ErrorMessage is
      /// filled on every failure path.
      /// </summary>
      public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
      {
         string MethodName = MethodInfo.GetCurrentMethod().Name;
         Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
         int functionStatus = Constants.SYSTEMATIC_ERR;

         // Each call builds its request and reads its response through its own command object.
         testcommandsharp.testcommandclass codeRedTestCommand = new testcommandsharp.testcommandclass(); 

         try
         {
            Logger.LogMessage(LogGroup, MethodName, string.Format("Sending property command for {0}", this.PropertyCommandData), TraceEventType.Information, AddTimeToLogMessage);

            // Build prepares the request from the command code and PropertyCommandData. Execute
            // then sends it on the network interface of portNumber with the write and read timeout
            // settings, and a return of 0 means success.
            codeRedTestCommand.Build("0102", this.PropertyCommandData);
            functionStatus = codeRedTestCommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
            // Any nonzero device status is replaced by PropertyReadTestFailed, so the original
            // value appears only in the log line below. Returning here still runs the finally
            // block.
            if (functionStatus != 0)
            {
               Logger.LogMessage(LogGroup, MethodName, string.Format("Property Command failed with return code {0}", functionStatus), TraceEventType.Error, AddTimeToLogMessage);
               functionStatus = (int)CfcNexTestErrorCodes.PropertyReadTestFailed;
               // Enum.GetName turns the code into its member name, so ErrorMessage carries a
               // readable label rather than a number.
               parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), functionStatus);
               return (functionStatus);
            }

            Logger.LogMessage(LogGroup, MethodName, string.Format("property command returned response {0}", codeRedTestCommand.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);
            // Both outputs come from the same response, each accessor called with a start argument
            // of 2; the full hex dump has already been logged above for comparison.
            this.PropertyCommandResponseLength = codeRedTestCommand.GetTestCommandDataStringHex(2, 2 );
            this.PropertyCommandResponse = codeRedTestCommand.GetTestCommandDataStringAscii(2);
         }
         catch (TestCommandException te)
         {
            // Command-layer failures get the same PropertyReadTestFailed code as a nonzero device
            // status. Here ErrorMessage keeps the exception text instead of the enum name, and the
            // ErrorCode and stack trace go only to the log.
            parametricdata.ErrorMessage = te.Message;
            functionStatus = (int)CfcNexTestErrorCodes.PropertyReadTestFailed;
            string strBarcodeException = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
            Logger.LogMessage(LogGroup, MethodName, strBarcodeException, TraceEventType.Error, AddTimeToLogMessage);
         }
         catch (Exception e)
         {
            Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
            String stackstr = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
            Logger.LogMessage(LogGroup, MethodName, stackstr, TraceEventType.Error, AddTimeToLogMessage);
            parametricdata.ErrorMessage = e.Message;
            // Other exceptions get SYSTEMATIC_EXCEPTION, which keeps them apart from the
            // test-failure code.
            functionStatus = Constants.SYSTEMATIC_EXCEPTION;
         }
         finally
         {
            // Runs on every path, including the early return, so each enter line has a matching
            // exit line.
            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
         }
         return functionStatus;
      }
   }

   [Test(Code = "PROPWR",
   Name = "PROPERTY_WRITE",
   Description = "write property data from device",
   Group = "PROPERTY",
   CqaGroup = "Factory Verification")]
   public class PropertyWriteTest : BaseTest
   {
      /// <summary>
      /// Same initializer as in PropertyReadTest, but here DeclaringType resolves to
      /// PropertyWriteTest. Because the field is private, a subclass cannot reuse it and needs its
      /// own.
      /// </summary>
      private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
      private string LogGroup
      { get { return loggroup; } }

      [TestParameter(DefaultValue = "", Description = "property command data")]
      public string PropertyCommandData
      { get; set; }

      /// <summary>
      /// Holds the full response as hex text after a status-0 call.
      /// </summary>
      public string ResponseCode
      { get; set; }

      /// <summary>
      /// Builds and sends the request exactly as PropertyReadTest does, with the same status and
      /// error mapping. Only the response handling differs.
      /// </summary>
      public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
      {
         string MethodName = MethodInfo.GetCurrentMethod().Name;
         Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
         int functionStatus = Constants.SYSTEMATIC_ERR;

         testcommandsharp.testcommandclass codeRedTestCommand = new testcommandsharp.testcommandclass();

         try
         {
            Logger.LogMessage(LogGroup, MethodName, string.Format("Sending property command for {0}", this.PropertyCommandData), TraceEventType.Information, AddTimeToLogMessage);

            codeRedTestCommand.Build("0102", this.PropertyCommandData);
            functionStatus = codeRedTestCommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
            if (functionStatus != 0)
            {
               Logger.LogMessage(LogGroup, MethodName, string.Format("Property Command failed with return code {0}", functionStatus), TraceEventType.Error, AddTimeToLogMessage);
               functionStatus = (int)CfcNexTestErrorCodes.PropertyReadTestFailed;
               parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), functionStatus);
               return (functionStatus);
            }

            Logger.LogMessage(LogGroup, MethodName, string.Format("property command returned response {0}", codeRedTestCommand.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);
            // No part of the response is split out; the string logged on the line above is the
            // same one stored here.
            this.ResponseCode = codeRedTestCommand.GetTestCommandDataStringHex();
         }
         catch (TestCommandException te)
         {
            parametricdata.ErrorMessage = te.Message;
            functionStatus = (int)CfcNexTestErrorCodes.PropertyReadTestFailed;
            string strBarcodeException = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
            Logger.LogMessage(LogGroup, MethodName, strBarcodeException, TraceEventType.Error, AddTimeToLogMessage);
         }
         catch (Exception e)
         {
            Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
            String stackstr = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
            Logger.LogMessage(LogGroup, MethodName, stackstr, TraceEventType.Error, AddTimeToLogMessage);
            parametricdata.ErrorMessage = e.Message;
            functionStatus = Constants.SYSTEMATIC_EXCEPTION;
         }
         finally
         {
            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
         }
         return functionStatus;
      }
   }

   [Test(Code = "PWRFRC",
   Name = "PROPERTY_WRITE_FROM_RECIPE",
   Description = "set property value from recipe",
   Group = "PROPERTY",
   CqaGroup = "Factory Verification")]
   public class PropertyWriteFromRecipe : PropertyWriteTest
   {
      /// <summary>
      /// Gives this subclass its own log group, PropertyWriteFromRecipe, since the base field is
      /// private.
      /// </summary>
      private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
      private string LogGroup
      { get { return loggroup; } }

      [PreCondition]
      public enum PreConditionEnum : int { TestPassed = 0, TestSkipped = 3 }

      /// <summary>
      /// Checks the recipe-supplied data, then runs the PropertyWriteTest send through
      /// base.Execute, so ResponseCode and the base error codes come from there.
      /// </summary>
      public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
      {
         string MethodName = MethodInfo.GetCurrentMethod().Name;
         Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
         int functionStatus = Constants.SYSTEMATIC_ERR;

         try
         {
            // make sure we have actual command data
            if (true == string.IsNullOrEmpty(this.PropertyCommandData))
            {
               // Null or empty data, including the parameter's default empty value, stops here
               // before any command object is created or sent.
               functionStatus = (int)CfcNexTestErrorCodes.PropertyReadFromRecipeErrorNoCommandData;
               parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), functionStatus);
               return functionStatus;
            }

            // do property write
            functionStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

         }
         catch (TestCommandException te)
         {
            // base.Execute catches its own exceptions and returns a status, which passes through
            // unchanged. This handler maps a TestCommandException raised in this method to
            // PropertyReadFromRecipeError.
            parametricdata.ErrorMessage = te.Message;
            functionStatus = (int)CfcNexTestErrorCodes.PropertyReadFromRecipeError;
            string strBarcodeException = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
            Logger.LogMessage(LogGroup, MethodName, strBarcodeException, TraceEventType.Error, AddTimeToLogMessage);
         }
         catch (Exception e)
         {
            Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
            String stackstr = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
            Logger.LogMessage(LogGroup, MethodName, stackstr, TraceEventType.Error, AddTimeToLogMessage);
            parametricdata.ErrorMessage = e.Message;
            // Matches the base classes: unexpected exceptions report SYSTEMATIC_EXCEPTION with the
            // exception text in ErrorMessage.
            functionStatus = Constants.SYSTEMATIC_EXCEPTION;
         }
         finally
         {
            Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
         }
         // Returns the base test's status, or the code set by the handler that ran.
         return functionStatus;
      }
   }
}
