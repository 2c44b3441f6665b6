using CfcNexTest.DataAccess;
using System;
using System.Reflection;
using System.Threading;

namespace CfcNexTest.Tests
{
  /// <summary>
  /// Checks the last four characters of a phone property against the download-set value for the
  /// chosen category.
  /// </summary>
  [Test(Code = "VDLVAD", Name = "VERIFY_VALUES_FROM_DOWNLOADSET_ADB", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "verifies the mbm version")]
  [DownloadSet(CategoryName = "BOOT_FLASH_FILE", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE)]
  public class VerifyValuesFromDownloadSetADB : ADBSHELL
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
    #region Defaulted Test Parameters
    /// <summary>
    /// Together these three select the download-set row where the column value matches and read the
    /// named field from it, by default the VERSION field of the BOOT_FLASH_FILE row.
    /// </summary>
    [TestParameter(DefaultValue = "CATEGORY", Description = "")]
    public string columnname { get; set; }
    [TestParameter(DefaultValue = "BOOT_FLASH_FILE", Description = "")]
    public string columnvalue { get; set; }
    [TestParameter(DefaultValue = "VERSION", Description = "")]
    public string fieldnametogetvaluefrom { get; set; }

    [TestParameter(DefaultValue = "", Description = "command to execute")]
    public string Property { get; set; }

    [TestParameter(DefaultValue = "5", Description = "Max Test times")]
    public int nMaxTestCounter { get; set; }
    #endregion

    public override Int32 Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string method = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

      Int32 returnValue = (Int32)CfcNexTestErrorCodes.Success;
      string downloadsetVersionValue = string.Empty;
      Command = "shell getprop " + Property;

      try
      {
        returnValue = (Int32)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, columnname, columnvalue, fieldnametogetvaluefrom, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE, ref parametricdata, out downloadsetVersionValue);
        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
          return returnValue;

        // The download-set version is recorded as BOOT_VERSION before the phone is queried, so it
        // is stored even if the comparison later fails.
        CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "BOOT_VERSION", downloadsetVersionValue);

        // This allows nMaxTestCounter + 1 attempts; a null response forces another try.
        for (int i = 0; i <= nMaxTestCounter; i++)
        {
          returnValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
          System.Threading.Thread.Sleep(100);
          if (returnValue == (int)CfcNexTestErrorCodes.Success && CommandResponse != null)
          {
            break;
          }
        }

        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
          return returnValue;

        Logger.LogMessage(LogGroup, method, string.Format("version from phone is {0}", CommandResponse), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

        // Only the last four characters are compared, ignoring case; a response shorter than four
        // characters makes Substring throw, which ends up as PhoneStatusTestException.
        if (!CommandResponse.Substring(CommandResponse.Length - 4, 4).Equals(downloadsetVersionValue, StringComparison.OrdinalIgnoreCase))
        {
          string errorMessage = string.Format("business system firmware value {0} does not match phone value {1}", downloadsetVersionValue, CommandResponse);
          Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          returnValue = (Int32)CfcNexTestErrorCodes.DownloadSetValueMismatch;
          parametricdata.ErrorMessage = errorMessage;
        }
        else
        {
          returnValue = (Int32)CfcNexTestErrorCodes.Success;
        }  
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
