using CfcNexTest.DataAccess;
using System;
using System.Reflection;

namespace CfcNexTest.Tests
{
  /// <summary>
  /// Runs an adb shell command on one device at a time, shared across every instance of this class.
  /// </summary>
  [Test(Code = "SADBSH", Name = "SINGULAR_ADB_SHELL_EXECUTE", Group = "", CqaGroup = "", Description = "Send a command via adb to one device at time")]
  public class SingularADBSHELL : ADBSHELL
  {
    /// <summary>
    /// Because this lock is static, all ports in the process wait for each other, so the adb state
    /// check and the command never overlap between devices.
    /// </summary>
    private static readonly object _adblock = new object();
    private static readonly string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

    private static string LogGroup
    {
      get { return loggroup; }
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
      var method = MethodInfo.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, false);
      Int32 returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusValueInvalid;

      try
      {
        if (UpdateTestProgress != null)
        {
          // This is reported before the lock is taken, so the operator can see the port is
          // waiting.
          UpdateTestProgress(portNumber, "waiting in the queue");
        }

        lock (_adblock)
        {
          SingularQueryEnableAdbStateP2K singularQueryEnableAdbStateP2K = new SingularQueryEnableAdbStateP2K();
          // The check reuses this test's settings; if it fails, its code is returned and the shell
          // command is not sent.
          singularQueryEnableAdbStateP2K.UpdateFrom(this);
          returnValue = singularQueryEnableAdbStateP2K.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
          if (returnValue == (Int32)CfcNexTestErrorCodes.Success)
          {
            if (UpdateTestProgress != null)
            {
              UpdateTestProgress(portNumber, "executing adb command");
            }

            returnValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
              return returnValue;
          }
        }
      }
      catch (testcommandsharp.TestCommandException testcommandexception)
      {
        parametricdata.ErrorMessage = testcommandexception.Message;
        // Command-layer errors from either step are reported with the enable-adb exception code.
        returnValue = (Int32)CfcNexTestErrorCodes.EnableAdbP2KTestException;
        String errorMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
        Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogGroup, method, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, false);
        string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
        Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, false);
        parametricdata.ErrorMessage = ex.Message;
        returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusTestException;
      }
      finally
      {
        Logger.LogMessage(LogGroup, method, "exit...", System.Diagnostics.TraceEventType.Information, false);
      }

      return returnValue;
    }
  }
}
