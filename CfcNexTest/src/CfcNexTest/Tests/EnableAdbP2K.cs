using System;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
  /// <summary>
  /// Sends test command 0097 with data 0001, the pair to DisableAdbP2K, to turn on adb enumeration.
  /// </summary>
  [Test(Code = "EADBP2", Name = "ENABLE_ADB_P2K", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "enables adb interface enumeration")]
  public class EnableAdbP2K : BaseTest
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

      // A fresh command object is used, so the command built here does not affect the one the
      // caller passed in.
      testcommandsharp.testcommandclass enableAdbCommandsharpUtil = new testcommandsharp.testcommandclass();

      try
      {
        enableAdbCommandsharpUtil.Build("0097", "0001");
        // This goes over the network interface with the test's write and read timeouts; any code
        // other than Success is mapped to EnableAdbP2KTestCommandFailed.
        returnValue = (Int32)enableAdbCommandsharpUtil.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
        {
          Logger.LogMessage(LogGroup, method, string.Format("enable adb test command return code {0}", returnValue), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          returnValue = (Int32)CfcNexTestErrorCodes.EnableAdbP2KTestCommandFailed;
          parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)returnValue).ToString();
          return returnValue;
        }
      }
      catch (testcommandsharp.TestCommandException testcommandexception)
      {
        parametricdata.ErrorMessage = testcommandexception.Message;
        // A command-layer exception and a non-success return both give the same error code.
        returnValue = (Int32)CfcNexTestErrorCodes.EnableAdbP2KTestCommandFailed;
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
