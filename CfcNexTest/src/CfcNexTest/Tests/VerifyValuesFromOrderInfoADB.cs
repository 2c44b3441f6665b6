using CfcNexTest.DataAccess;
using System;
using System.Reflection;
using System.Threading;
using testcommandsharp;

namespace CfcNexTest.Tests
{
  /// <summary>
  /// Checks one order-info value against an Android property read over the debug bridge, passing
  /// only on an exact, case-sensitive match.
  /// </summary>
  [Test(Code = "VROADB", Name = "VERIFY_VALUES_FROM_ORDERINFO_THROUGH_ADB", Group = "", CqaGroup = "", Description = "Verify various identifiers using ADB command")]
  [OrderInfo(TagName = "SWVERSION", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing)]
  public class VerifyValuesFromOrderInfoADB : ADBSHELL
  {
    private static readonly string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

    private static string LogGroup { get { return loggroup; } }
    #region Test Parameters
    [TestParameter(DefaultValue = "TRACK_ID", Description = "identifiers to validate")]
    public string ValuestoValidate { get; set; }

    [TestParameter(DefaultValue = "", Description = "command to execute")]
    public string Property { get; set; }

    [TestParameter(DefaultValue = "5", Description = "Max Test times")]
    public int nMaxTestCounter { get; set; }

    #endregion
    #region PreCondition Enums
    [PreCondition]
    public enum PreConditionEnum
    {
      TestPassed = 0,
      TestSkipped = 3
    }
    #endregion

    public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      String method = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

      Int32 returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusValueInvalid;

      // ValuestoValidate names the order-info tag to compare against, for example TRACK_ID by
      // default.
      String identiferTag = ValuestoValidate;
      String orderInfoIdentifierValue = string.Empty;
      // The command is built once before the retries, so every attempt reads the same property; an
      // empty Property sends a bare getprop.
      Command = "shell getprop " + Property;

      try
      {
        // If the tag is missing, its error code comes back and no command is sent to the phone.
        returnValue = (Int32)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, identiferTag, false, CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing, ref parametricdata, out orderInfoIdentifierValue);
        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
          return returnValue;

        Logger.LogMessage(LogGroup, method, string.Format("value from business system for {0} is {1}", identiferTag, orderInfoIdentifierValue), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

        // The loop runs nMaxTestCounter + 1 times because of the <= test, so the default of 5
        // allows six attempts of about 100 ms each.
        for (int i = 0; i <= nMaxTestCounter; i++)
        {
          returnValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
          System.Threading.Thread.Sleep(100);
          // A null response counts as a failed attempt even when the command itself reports
          // success.
          if(returnValue == (int)CfcNexTestErrorCodes.Success && CommandResponse != null)
          {
            break;
          }
        }

        // If all attempts fail, the last attempt's code is returned as it is.
        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
          return returnValue;

        // This compares with String.Equals, so case and surrounding whitespace in the phone's
        // reply must match the order value.
        if (CommandResponse.Equals(orderInfoIdentifierValue))
        {
          returnValue = (Int32)CfcNexTestErrorCodes.Success;
          parametricdata.TestTextValue = CommandResponse;
        }
        else
        {
          String errorMessage = string.Format("business system {0} value {1} does not match phone value {2}", identiferTag, orderInfoIdentifierValue, CommandResponse);
          Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusValueInvalid;
          parametricdata.ErrorMessage = errorMessage;
        }
      }
      catch (TestCommandException testcommandexception)
      {
        parametricdata.ErrorMessage = testcommandexception.Message;
        // Command-layer failures are reported as a response-length error, not as the generic
        // exception code.
        returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusResponseLengthInvalid;
        String errorMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
        Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
      }
      catch (Exception ex)
      {
        String errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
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
