/*
 * Compares the single WLAN address stored for the unit with the value the device returns for one
 * P2K test command. Execute reads the WLAN field and requires it to be 12 hex characters. It then
 * runs the command on the network interface, takes the response data as a hex string and compares
 * it case-insensitively with the stored value. A match puts the radio value in TestTextValue; a
 * nonzero return or a TestCommandException gives WLANXstepFailureReadFailed, a mismatch gives
 * WLANMismatch, and any other exception gives UnknownError.
 */
using System;
using System.Text.RegularExpressions;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
  [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [Test(Code = "VWLNP2", Name = "VERIFY_WLAN_P2K", Group = "WLAN", CqaGroup = "WLAN", Description = "verify wlan address p2k")]
  public class VerifyWLANAddressP2K : BaseTest
  {
    private string LogGroup { get => loggroup; }
    /// <summary>
    /// Initialized during construction, so DeclaringType is this class and its name is the log
    /// group.
    /// </summary>
    private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
    public VerifyWLANAddressP2K()
    {
    }
    public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, functionName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      int errorCode = (int)CfcNexTestErrorCodes.Passed;
      string expectedWlanFromBusinessSystem = string.Empty;
      string wlanFromRadio = string.Empty;
      testcommandclass testCommand = new testcommandclass();

      try
      {
        errorCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN",
          CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out expectedWlanFromBusinessSystem);
        // A missing field or value ends the test with the lookup's own result code before anything
        // is sent to the device.
        if (errorCode != (int)CfcNexTestErrorCodes.Passed) return errorCode;

        // validate
        if (!CfcTestUtilities.ValidateLength(expectedWlanFromBusinessSystem, 12, 12) || !CfcTestUtilities.IsHex(expectedWlanFromBusinessSystem))
        {
          // Reached for a value of any length other than 12, for example an 11-character value, or
          // for one with non-hex characters.
          string errString = string.Format("value from business system for WLAN is {0} is invalid", expectedWlanFromBusinessSystem);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          return (int)CfcNexTestErrorCodes.WLANInvalidFromBusinessSystem;
        }

        // execute
        testCommand.Build("0C1F", "0003");
        errorCode = testCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
        if (errorCode != 0)
        {
          Logger.LogMessage(LogGroup, functionName, string.Format("test command  failed with return code {0}", errorCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          // The device's return value goes only to the log; the caller gets
          // WLANXstepFailureReadFailed, with its enum name as ErrorMessage.
          errorCode = (int)CfcNexTestErrorCodes.WLANXstepFailureReadFailed;
          parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
          return errorCode;
        }

        // parse response
        wlanFromRadio = testCommand.GetTestCommandDataStringHex();

        // check response
        if (!expectedWlanFromBusinessSystem.ToUpper().Equals(wlanFromRadio.ToUpper()))
        {
          // ToUpper on both sides means letter case is the only difference ignored; a reply of
          // another length or with separators does not match.
          string errString = string.Format("Read WLAN value does not match business system.  Expected:{0} read:{1}", expectedWlanFromBusinessSystem, wlanFromRadio);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          errorCode = (int)CfcNexTestErrorCodes.WLANMismatch;
          parametricdata.ErrorMessage = errString;
          return errorCode;
        }

        // Stores the radio value with any Constants.COMMA replaced by Constants.SEMICOLON.
        parametricdata.TestTextValue = wlanFromRadio.Replace(Constants.COMMA, Constants.SEMICOLON);
      }
      catch (TestCommandException testcommandException)
      {
        parametricdata.ErrorMessage = testcommandException.Message;
        // The exception path shares the result code of a nonzero return.
        errorCode = (int)CfcNexTestErrorCodes.WLANXstepFailureReadFailed;
        string errString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandException.ErrorCode, testcommandException.Message, testcommandException.StackTrace);
        Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogGroup, functionName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        string errString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
        Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        parametricdata.ErrorMessage = ex.Message;
        // Other exceptions lose the test-specific code.
        errorCode = (int)CfcNexTestErrorCodes.UnknownError;
      }
      finally
      {
        Logger.LogMessage(LogGroup, functionName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      }
      // On success this is 0, the command's return value, which replaced the initial Passed;
      // otherwise it is the code a catch block set.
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
