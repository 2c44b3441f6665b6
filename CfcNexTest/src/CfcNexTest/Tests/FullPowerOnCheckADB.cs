using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace CfcNexTest.Tests
{
  /// <summary>
  /// Polls sys.boot_completed until it reads "1" or the timeout runs out.
  /// </summary>
  [Test(Code = "FUPWON", Name = "FULL_POWER_ON_CHECK_ADB", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "waits for device to complete full power up sequence")]
  public class FullPowerOnCheckADB : ADBSHELL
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
    #region Test Parameters

    /// <summary>
    /// This is static, so the setting is shared by every instance of the test, on every port.
    /// </summary>
    [TestParameter(DefaultValue = "200000", Description = "time to wait for device to perform full power on in milliseconds")]
    public static long FullPowerOnTimeoutInMilliSeconds { get; set; }

    #endregion
    public override Int32 Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string method = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

      Int32 returnValue = (Int32)CfcNexTestErrorCodes.Success;
      Command = "shell getprop sys.boot_completed";

      try
      {
        // The elapsed time is only checked after each 7.5 s sleep, so with the default 200000 ms
        // there are about 27 polls and the wait can run past the limit by up to one interval.
        Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();
        do
        {
          returnValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

          // If the command succeeds with a null response, this throws and the exception is
          // reported as PhoneStatusTestException.
          if (returnValue == (Int32)CfcNexTestErrorCodes.Success && CommandResponse.Equals("1"))
          {
            return returnValue;
          }
          // The sleep happens only after a miss, so a phone that has already booted returns at
          // once.
          System.Threading.Thread.Sleep(7500);

        } while (stopWatch.ElapsedMilliseconds < FullPowerOnTimeoutInMilliSeconds);

        // A failing command on the last poll and a simple timeout both end as
        // FullPowerOnCheckFailed, with different messages.
        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
        {
          Logger.LogMessage(LogGroup, method, string.Format("full power on check failed with test command return code {0}", returnValue), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          returnValue = (Int32)CfcNexTestErrorCodes.FullPowerOnCheckFailed;
          parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)returnValue).ToString();
          return returnValue;
        }

        Logger.LogMessage(LogGroup, method, string.Format("full power on check timeout exceeded."), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        returnValue = (Int32)CfcNexTestErrorCodes.FullPowerOnCheckFailed;
        parametricdata.ErrorMessage = string.Format("full power on check timeout exceeded.");
      }
      catch (testcommandsharp.TestCommandException testcommandexception)
      {
        parametricdata.ErrorMessage = testcommandexception.Message;
        returnValue = (Int32)CfcNexTestErrorCodes.FullPowerOnCheckFailed;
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
