/*
 * Checks whether a unit's radio already holds the four WLAN addresses that the business system
 * assigned to it. Execute fetches the four expected values from the unit data and checks that each
 * is 12 hex characters. It then sends a user-mode command to the radio, requests the addresses,
 * compares them case-insensitively with the expected ones, and sends the second user-mode command.
 * The result of the comparison is written to parametricdata.ResultReading, and the return code
 * only reflects whether the steps themselves ran. VerifyMultiWlan in the same namespace sends the
 * same command sequence but returns a failure code on a mismatch.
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
  /// <summary>
  /// This test reports whether the radio already holds the expected addresses. The answer goes in
  /// ResultReading and not in the return code, so a mismatch still returns a pass.
  /// </summary>
  [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [UnitDataSet(FieldName = "WLAN2", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [UnitDataSet(FieldName = "WLAN3", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [UnitDataSet(FieldName = "WLAN4", IsValueRequired = true, FieldOrValueMissingErrorCode =
      CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
  [Test(Code = "ISMWLN", Name = "IS_FTM_MULTI_WLAN_PRGMED", Group = "WLAN", CqaGroup = "WLAN", Description = "Checks if the multiple wlan addresses in the radio match business system")]
  public class IsMultiWlanAlreadyProgrammed : BaseTest
  {
    private string LogGroup { get => loggroup; }
    /// <summary>
    /// The field initializer runs inside the constructor, so DeclaringType resolves to this class
    /// and every log line from this test is grouped under its name.
    /// </summary>
    private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

    /// <summary>
    /// The preconditions include the three ResultReading ranges, so later tests can branch on the
    /// Programmed or NotProgrammed outcome of this test.
    /// </summary>
    [PreCondition()]
    public enum PreConditionEnum
    {
      /// <summary>
      /// The first two members take their values from return codes, while the last three reuse the
      /// ResultReading constants that Execute writes.
      /// </summary>
      TestPassed = (int)CfcNexTestErrorCodes.Passed,
      TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped,
      Unknown = ParametricDataStruct.ResultCodeUnknownRange,
      Programmed = ParametricDataStruct.ResultCodeProgrammedRange,
      NotProgrammed = ParametricDataStruct.ResultCodeNotProgrammedRange,
    };


    public IsMultiWlanAlreadyProgrammed()
    {
    }

    /// <summary>
    /// When a run completes, the value returned is the last raw command's result, 0, whether or not
    /// the addresses matched. Other returns come from missing or invalid unit data, a nonzero raw
    /// command result, or a caught exception.
    /// </summary>
    public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, functionName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      // This starts at Passed so that the TestCommandException handler can tell whether a step
      // code has been assigned yet.
      int errorCode = (int)CfcNexTestErrorCodes.Passed;
      string errString = string.Empty;
      string responseData;
      // One instance is reused for all three raw commands. Its ResponseData is read straight after
      // the address request, before the final command is sent.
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
        // ResultReading starts as Unknown, so an early return or an exception leaves it as Unknown
        // rather than a stale value.
        parametricdata.ResultReading = (UInt64)ParametricDataStruct.ResultCodeUnknownRange;

        // Each lookup returns its own code, and the method returns at the first failure, so the
        // later fields are never fetched.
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
          // All four values are logged together even if only one failed the check. For example, a
          // 10-character WLAN3 rejects the whole set.
          errString = string.Format("invalid wlan from business system {0} {1} {2} {3}", wlan1FromBusinessSystem,
            wlan2FromBusinessSystem, wlan3FromBusinessSystem, wlan4FromBusinessSystem);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          // This returns before any command reaches the radio, so the radio's mode is left as it
          // was.
          return (int)CfcNexTestErrorCodes.WLANInvalidFromBusinessSystem;
        }

        // 1. start the radio test firmware
        // write FTMSetUserMode 1
        // 4B 0B 16 00 00 00 0A 00 00 00 02 00 01 00 ** first byte is the command might be 0B ** sub system is third byte
        errorCode = (int)CfcNexTestErrorCodes.WLANSetUserMode;
        // This command pairs with the one sent after the comparison, and the two bracket the
        // address request.
        string ftmsetusermode = "4B0B160000000A00000002000100";
        // The Execute result replaces the step code set just above, and any nonzero value is
        // passed back to the caller as the test result.
        errorCode = qualcommRawCommand.Execute(ftmsetusermode, portNumber, SetProductAttributes.FtmInterfaceType, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
        if (errorCode != 0)
        {
          errString = string.Format("unable to start WLAN radio in FTM mode with FTM command return code {0}", errorCode);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          return errorCode;
        }

        // write FTMWlanGetMacAddress
        errorCode = (int)CfcNexTestErrorCodes.WLANGetMacAddressFromRadio;
        string ftmWlanGetMacAddress = "4B0B160000001C00000002000300203024000000000004000000000000000000000000000000000000000000000000000000";
        errorCode = qualcommRawCommand.Execute(ftmWlanGetMacAddress, portNumber, SetProductAttributes.FtmInterfaceType, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
        if (errorCode != 0)
        {
          errString = string.Format("Failed to read WLAN MAC addresses with FTM command return code {0}", errorCode);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          return errorCode;
        }
        // ResponseData is treated as a hex string with two characters per byte, which is why the
        // 24-byte header is skipped as 24*2 characters.
        responseData = qualcommRawCommand.ResponseData;
        // The check needs 48 header characters plus four 12-character addresses, which is 96. A
        // shorter response is counted as NotProgrammed rather than throwing an exception.
        if (responseData.Length >= 24*2+12+12+12+12)
        {
          // The slot offsets work out to 48, 60, 72 and 84, each 12 characters long, so the fourth
          // slot ends at character 95, the last one the length check guarantees.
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
            // The ToUpper calls make the comparison case-insensitive, so a radio value of
            // 0a1b2c3d4e5f matches an expected 0A1B2C3D4E5F. The values in this message are
            // concatenated without separators.
            errString = string.Format("Read WLAN values do not match business system.  Expected:{0}{1}{2}{3} read:{4}{5}{6}{7}", wlan1FromBusinessSystem, wlan2FromBusinessSystem, wlan3FromBusinessSystem, wlan4FromBusinessSystem, wlan1FromRadio, wlan2FromRadio, wlan3FromRadio, wlan4FromRadio);
            // A mismatch is logged as Information and not as an Error, because "not programmed" is
            // an expected outcome for this test.
            Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            // ErrorMessage is not set on this path, and only ResultReading records the mismatch.
            parametricdata.ResultReading = (UInt64)ParametricDataStruct.ResultCodeNotProgrammedRange;
          }
          else
          {
            errString = string.Format("Read WLAN values matches business system.  Expected:{0}{1}{2}{3} read:{4}{5}{6}{7}", wlan1FromBusinessSystem, wlan2FromBusinessSystem, wlan3FromBusinessSystem, wlan4FromBusinessSystem, wlan1FromRadio, wlan2FromRadio, wlan3FromRadio, wlan4FromRadio);
            Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            // Programmed is written only when all four slots match. A single differing slot sends
            // control to the branch above.
            parametricdata.ResultReading = (UInt64)ParametricDataStruct.ResultCodeProgrammedRange;
          }
        }
        else
        {
          errString = string.Format("Read WLAN response too short.");
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
          // A short response leads to the same ResultReading as a mismatch, so the two cases
          // cannot be told apart from the result alone.
          parametricdata.ResultReading = (UInt64)ParametricDataStruct.ResultCodeNotProgrammedRange;
        }

        // write FTMSetUserMode 0
        errorCode = (int)CfcNexTestErrorCodes.WLANSetUserMode;
        // This command is sent on every path that gets this far, whether the addresses matched or
        // the response was short.
        ftmsetusermode = "4B0B160000000A00000002000200";
        errorCode = qualcommRawCommand.Execute(ftmsetusermode, portNumber, SetProductAttributes.FtmInterfaceType, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
        if (errorCode != 0)
        {
          errString = string.Format("Failed to stop WLAN module with FTM command return code {0}", errorCode);
          Logger.LogMessage(LogGroup, functionName, errString, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errString;
          // ResultReading has already been set by this point, so a failure here returns a nonzero
          // code alongside a Programmed or NotProgrammed reading.
          return errorCode;
        }
      }
      catch (TestCommandException testcommandException)
      {
        // Neither handler touches ResultReading, so it keeps whatever the try block last wrote.
        // That is Unknown if the exception came before the comparison.
        parametricdata.ErrorMessage = testcommandException.Message;
        // If no step code has been set yet, WLANReadFailed is used so that an exception never
        // reports a pass.
        if (errorCode == (int)CfcNexTestErrorCodes.Passed)
        {
          // As a trace, if the address request throws, errorCode still holds
          // WLANGetMacAddressFromRadio from the line before that call, and that value is returned
          // unchanged.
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
        // Unlike the handler above, this one overwrites any step code, so every exception other
        // than TestCommandException returns UnknownError.
        errorCode = (int)CfcNexTestErrorCodes.UnknownError;
      }
      finally
      {
        // The finally block also runs on the early returns, so every enter line in the log is
        // paired with an exit line.
        Logger.LogMessage(LogGroup, functionName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
      }

      // This line is reached only after a caught exception or after the final user-mode command
      // has returned 0.
      return errorCode;
    }
  }
}
