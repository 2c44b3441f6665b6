/*
 * Checks that four WLAN addresses stored for the unit match the ones the radio reports through raw
 * FTM commands. Execute reads WLAN to WLAN4 from the unit data and requires each to be 12 hex
 * characters. It then sends a user-mode command and an address read, cuts four 12-character fields
 * out of the response and compares them case-insensitively with the stored values. On a match it
 * stores the radio values in TestTextValue, joined by Constants.SEMICOLON, and sends a second
 * user-mode command. errorCode is set to a step-specific code before each raw command, so a
 * TestCommandException thrown by that command is reported with that step's code.
 */
using System;
using System.Text.RegularExpressions;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;
using QualcommCommands;

namespace CfcNexTest.Tests
{
  [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [UnitDataSet(FieldName = "WLAN2", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [UnitDataSet(FieldName = "WLAN3", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [UnitDataSet(FieldName = "WLAN4", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [Test(Code = "VFMWLN", Name = "VERIFY_FTM_MULTI_WLAN", Group = "WLAN", CqaGroup = "WLAN", Description = "Verifies the multiple wlan addresses in the radio")]
  public class VerifyMultiWlan : BaseTest
  {
    private string LogGroup { get => loggroup; }
    /// <summary>
    /// Set during construction, so the name is this class's and serves as the log group.
    /// </summary>
    private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

    public VerifyMultiWlan()
    {
    }

    public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, functionName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      int errorCode = (int)CfcNexTestErrorCodes.Passed;
      string errString = string.Empty;
      // One raw command object is used for all three FTM commands; its ResponseData is read right
      // after the address request.
      QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();

      // retrieve business system data
      string wlan1FromBusinessSystem = string.Empty;
      string wlan2FromBusinessSystem = string.Empty;
      string wlan3FromBusinessSystem = string.Empty;
      string wlan4FromBusinessSystem = string.Empty;

      // read from radio
      string wlan1FromRadio = string.Empty;
      string wlan2FromRadio = string.Empty;
      string wlan3FromRadio = string.Empty;
      string wlan4FromRadio = string.Empty;

      try
      {
        // Fields are read in the order WLAN, WLAN2, WLAN3, WLAN4; the first lookup that does not
        // return Passed ends the test with that code, so later fields are not read.
        errorCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN",
          CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan1FromBusinessSystem);
        if (errorCode != (int)CfcNexTestErrorCodes.Passed) return errorCode;
        errorCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN2",
          CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan2FromBusinessSystem);
        if (errorCode != (int)CfcNexTestErrorCodes.Passed) return errorCode;
        errorCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN3",
          CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan3FromBusinessSystem);
        if (errorCode != (int)CfcNexTestErrorCodes.Passed) return errorCode;
        errorCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN4",
          CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan4FromBusinessSystem);
        if (errorCode != (int)CfcNexTestErrorCodes.Passed) return errorCode;

        // validate length
        if (!CfcTestUtilities.ValidateLength(wlan1FromBusinessSystem, 12, 12) ||
            !CfcTestUtilities.IsHex(wlan1FromBusinessSystem) ||
            !CfcTestUtilities.ValidateLength(wlan2FromBusinessSystem, 12, 12) ||
            !CfcTestUtilities.IsHex(wlan2FromBusinessSystem) ||
            !CfcTestUtilities.ValidateLength(wlan3FromBusinessSystem, 12, 12) ||
            !CfcTestUtilities.IsHex(wlan3FromBusinessSystem) ||
            !CfcTestUtilities.ValidateLength(wlan4FromBusinessSystem, 12, 12) ||
            !CfcTestUtilities.IsHex(wlan4FromBusinessSystem))
        {
          // One message lists all four stored values, because the check does not record which
          // value failed the length-12 test or the hex test.
          errString = string.Format("invalid wlan from business system {0} {1} {2} {3}", wlan1FromBusinessSystem,
            wlan2FromBusinessSystem, wlan3FromBusinessSystem, wlan4FromBusinessSystem);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          // Stops before any command reaches the radio.
          return (int)CfcNexTestErrorCodes.WLANInvalidFromBusinessSystem;
        }

        // 1. start the radio test firmware
        // write FTMSetUserMode 1
        // 4B 0B 16 00 00 00 0A 00 00 00 02 00 01 00 ** first byte is the command might be 0B ** sub system is third byte
        errorCode = (int)CfcNexTestErrorCodes.WLANSetUserMode;
        string ftmsetusermode = "4B0B160000000A00000002000100";
        // The preset WLANSetUserMode is overwritten by this call's return value; it survives only
        // if Execute throws a TestCommandException, which the catch below keeps.
        errorCode = qualcommRawCommand.Execute(ftmsetusermode, portNumber, SetProductAttributes.FtmInterfaceType, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
        if (errorCode != 0)
        {
          errString = string.Format("unable to start WLAN radio in FTM mode with FTM command return code {0}", errorCode);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          // The raw return value from Execute is returned here, not a CfcNexTestErrorCodes member.
          return errorCode;
        }

        // write FTMWlanGetMacAddress
        errorCode = (int)CfcNexTestErrorCodes.WLANGetMacAddressFromRadio;
        string ftmWlanGetMacAddress = "4B0B160000001C00000002000300203024000000000004000000000000000000000000000000000000000000000000000000";
        // Sent only after the user-mode command returned 0; the preset WLANGetMacAddressFromRadio
        // again matters only if this call throws.
        errorCode = qualcommRawCommand.Execute(ftmWlanGetMacAddress, portNumber, SetProductAttributes.FtmInterfaceType, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
        if (errorCode != 0)
        {
          errString = string.Format("Failed to read WLAN MAC addresses with FTM command return code {0}", errorCode);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          return errorCode;
        }
        string responseData = qualcommRawCommand.ResponseData;
        // Offset 24*2 is character 48 and each address spans 12 characters, so the four fields are
        // characters 48–59, 60–71, 72–83 and 84–95. A ResponseData shorter than 96 characters
        // makes Substring throw ArgumentOutOfRangeException, which the general catch reports as
        // UnknownError.
        wlan1FromRadio = responseData.Substring(24*2, 12);
        wlan2FromRadio = responseData.Substring(24*2+12, 12);
        wlan3FromRadio = responseData.Substring(24*2+12+12, 12);
        wlan4FromRadio = responseData.Substring(24*2+12+12+12, 12);

        // validate
        if (!wlan1FromBusinessSystem.ToUpper().Equals(wlan1FromRadio.ToUpper()) ||
            !wlan2FromBusinessSystem.ToUpper().Equals(wlan2FromRadio.ToUpper()) ||
            !wlan3FromBusinessSystem.ToUpper().Equals(wlan3FromRadio.ToUpper()) ||
            !wlan4FromBusinessSystem.ToUpper().Equals(wlan4FromRadio.ToUpper()))
        {
          // In this message the four expected values are run together with no separator, and so
          // are the four read values.
          errString = string.Format("Read WLAN values do not match business system.  Expected:{0}{1}{2}{3} read:{4}{5}{6}{7}", wlan1FromBusinessSystem, wlan2FromBusinessSystem, wlan3FromBusinessSystem, wlan4FromBusinessSystem, wlan1FromRadio, wlan2FromRadio, wlan3FromRadio, wlan4FromRadio);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          // Returning here skips the second user-mode command further down.
          errorCode = (int)CfcNexTestErrorCodes.WLANMismatch;
          parametricdata.ErrorMessage = errString;
          return errorCode;
        }

        // write
        parametricdata.TestTextValue = wlan1FromRadio + Constants.SEMICOLON + wlan2FromRadio + Constants.SEMICOLON + wlan3FromRadio + Constants.SEMICOLON + wlan4FromRadio;

        // write FTMSetUserMode 0
        errorCode = (int)CfcNexTestErrorCodes.WLANSetUserMode;
        // Differs from the first user-mode string only in its second-to-last byte; it runs after
        // TestTextValue is set, so a failure here still leaves the radio values stored.
        ftmsetusermode = "4B0B160000000A00000002000200";
        errorCode = qualcommRawCommand.Execute(ftmsetusermode, portNumber, SetProductAttributes.FtmInterfaceType, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
        if (errorCode != 0)
        {
          errString = string.Format("Failed to stop WLAN module with FTM command return code {0}", errorCode);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          // As in the first user-mode step, a nonzero result is returned as the raw value.
          return errorCode;
        }


      }
      catch (TestCommandException testcommandException)
      {
        parametricdata.ErrorMessage = testcommandException.Message;
        // Keeps the step code set before the throwing command; WLANReadFailed replaces it only if
        // errorCode still equals Passed at the throw.
        if (errorCode == (int)CfcNexTestErrorCodes.Passed)
        {
          errorCode = (int)CfcNexTestErrorCodes.WLANReadFailed;
        }
        errString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandException.ErrorCode, testcommandException.Message, testcommandException.StackTrace);
        Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogGroup, functionName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        errString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
        Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
        parametricdata.ErrorMessage = ex.Message;
        // Unlike the TestCommandException path, any code set for the current step is discarded
        // here.
        errorCode = (int)CfcNexTestErrorCodes.UnknownError;
      }
      finally
      {
        Logger.LogMessage(LogGroup, functionName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      }

      // After the full sequence this holds the final Execute result, which had to be 0 to get
      // here; otherwise it is the code a catch block left.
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
