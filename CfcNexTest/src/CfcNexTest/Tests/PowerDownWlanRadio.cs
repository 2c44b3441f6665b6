/*
 * Sends one fixed P2K test command over the network interface of the given port and reports
 * whether it succeeded. Execute builds and runs the command with the shared timeouts. A nonzero
 * return or a TestCommandException yields PowerDownWlanRadioFailure, and any other exception
 * yields UnknownError. Each failure path writes a reason to parametricdata.ErrorMessage, and the
 * exit message is logged in the finally block, so it appears on the early return too.
 */
using System;
using System.Text.RegularExpressions;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
  [Test(Code = "PDWLRD", Name = "POWER_DOWN_WLAN_RADIO", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "P2K command to power down WLAN radio")]
  public class PowerDownWlanRadio : BaseTest
  {
    private string LogGroup { get => loggroup; }
    /// <summary>
    /// Initialized while the constructor runs, so DeclaringType is this class and its name becomes
    /// the log group.
    /// </summary>
    private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
    public PowerDownWlanRadio()
    {
    }
    public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, functionName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      int errorCode = (int)CfcNexTestErrorCodes.Passed;
      // Built fresh for each run.
      testcommandclass testCommand = new testcommandclass();

      try
      {
        testCommand.Build("0C1F", "000B");
        errorCode = testCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
        // Any value other than 0 is a failure; the raw value is kept only in the log message
        // below.
        if (errorCode != 0)
        {
          Logger.LogMessage(LogGroup, functionName, string.Format("test command  failed with return code {0}", errorCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          errorCode = (int)CfcNexTestErrorCodes.PowerDownWlanRadioFailure;
          // ErrorMessage receives the enum member name of PowerDownWlanRadioFailure, as found by
          // Enum.GetName.
          parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
          return errorCode;
        }
      }
      catch (TestCommandException testcommandException)
      {
        parametricdata.ErrorMessage = testcommandException.Message;
        // This gets the same result code as a nonzero return; the exception's own ErrorCode
        // appears only in the logged text.
        errorCode = (int)CfcNexTestErrorCodes.PowerDownWlanRadioFailure;
        string errString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandException.ErrorCode, testcommandException.Message, testcommandException.StackTrace);
        Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogGroup, functionName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        string errString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
        Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        parametricdata.ErrorMessage = ex.Message;
        // The test-specific failure code is not used for exceptions other than
        // TestCommandException.
        errorCode = (int)CfcNexTestErrorCodes.UnknownError;
      }
      finally
      {
        Logger.LogMessage(LogGroup, functionName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      }

      // On success this holds 0, the command's return value, which replaced the initial Passed;
      // otherwise it holds the code a catch block set.
      return errorCode;
    }

    [PreCondition()]
    public enum PreConditionEnum
    {
      TestPassed = (int)CfcNexTestErrorCodes.Passed,
      TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped
    };
  }
}
