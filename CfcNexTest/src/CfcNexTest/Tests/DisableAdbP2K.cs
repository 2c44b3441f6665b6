using System;
using CfcNexTest.DataAccess;
using System.Reflection;
using System.Management;

namespace CfcNexTest.Tests
{
  /// <summary>
  /// Sends test command 0097 with data 0000 over the network interface to turn off adb enumeration.
  /// </summary>
  [Test(Code = "DADBP2", Name = "DISABLE_ADB_P2K", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "disables adb interface enumeration")]
  public class DisableAdbP2K : BaseTest
  {
    private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

    private string LogGroup
    {
      get
      {
        return loggroup;
      }
    }

    #region PreCondition Enums
    [PreCondition]
    public enum PreConditionEnum
    {
      TestPassed = 0, //This is default test passed enum value
      TestSkipped = 3 //This is default test skipped enum value
    }
    #endregion
    public override Int32 Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string method = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

      Int32 returnValue = (Int32)CfcNexTestErrorCodes.Success;

      // A separate command object is used here instead of the one passed in.
      testcommandsharp.testcommandclass disableAdbCommandsharpUtil = new testcommandsharp.testcommandclass();

      try
      {
        //Disable ADB enumeration
        disableAdbCommandsharpUtil.Build("0097", "0000");
        // Any code other than Success is mapped to DisableAdbP2KTestCommandFailed, and the raw
        // code is only logged.
        returnValue = (Int32)disableAdbCommandsharpUtil.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
        {
          Logger.LogMessage(LogGroup, method, string.Format("disable adb test command return code {0}", returnValue), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          returnValue = (Int32)CfcNexTestErrorCodes.DisableAdbP2KTestCommandFailed;
          parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)returnValue).ToString();
          return returnValue;
        }
      }
      catch (testcommandsharp.TestCommandException testcommandexception)
      {
        parametricdata.ErrorMessage = testcommandexception.Message;
        // A command-layer exception gets the same code as a non-success return, so callers cannot
        // tell the two apart.
        returnValue = (Int32)CfcNexTestErrorCodes.DisableAdbP2KTestCommandFailed;
        String errorMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
        Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogGroup, method, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
        Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        parametricdata.ErrorMessage = ex.Message;
        returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusTestException;
      }
      finally
      {
        Logger.LogMessage(LogGroup, method, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      }

      return returnValue;
    }
  }
}
