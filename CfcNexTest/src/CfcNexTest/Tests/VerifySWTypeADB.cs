using CfcNexTest.DataAccess;
using System;
using System.Reflection;
using System.Threading;

namespace CfcNexTest.Tests
{
  /// <summary>
  /// Works out the software type from the build id and reports it through ResultReading as one of
  /// the extra precondition values.
  /// </summary>
  [Test(Code = "VSWTAB", Name = "VERIFY_SW_TYPE_ADB", Group = "", CqaGroup = "", Description = "read the SW build ID through ADB")]
  public class VerifySWTypeADB : ADBSHELL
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
      TestSkipped = 3, //This is default test skipped enum value
      /// <summary>
      /// These values are written to ResultReading so that later tests can use them as
      /// preconditions, alongside passed = 0 and skipped = 3.
      /// </summary>
      FactorySW = 4,
      CfcSW = 5,
      AltSW = 6
    }
    #endregion
    #region Defaulted Test Parameters

    [TestParameter(DefaultValue = "ro.build.id", Description = "command to execute")]
    public string Property { get; set; }
    /// <summary>
    /// Each of these strings is compared exactly with the prefix taken from the build id.
    /// </summary>
    [TestParameter(DefaultValue = "", Description = "command to execute")]
    public string FactorySW { get; set; }
    [TestParameter(DefaultValue = "", Description = "command to execute")]
    public string CfcSW { get; set; }
    [TestParameter(DefaultValue = "", Description = "command to execute")]
    public string AltSW { get; set; }
    [TestParameter(DefaultValue = "5", Description = "command to execute")]
    public int nMaxTestCounter { get; set; }
    #endregion

    public override Int32 Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string method = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

      Int32 returnValue = (Int32)CfcNexTestErrorCodes.Success;
      string tempSW = string.Empty;
      string SWType = string.Empty;
      Int32 nRetryCounter = 0;
      Command = "shell getprop " + Property;

      try
      {
        // This retries on an empty string rather than on null, and allows nMaxTestCounter + 1
        // attempts.
        do
        {
          returnValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
          System.Threading.Thread.Sleep(100);
          if (returnValue == (int)CfcNexTestErrorCodes.Success && CommandResponse != "")
          {
            break;
          }
          nRetryCounter++;
        } while (nRetryCounter <= nMaxTestCounter);


        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
          return returnValue;

        tempSW = CommandResponse;
        if (tempSW == null)
        {
          string errorMessage = string.Format("ADB Shell return null SW Build ID.");
          Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errorMessage;
          returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusTestException;
          return returnValue;
        }

        int dindex = tempSW.IndexOf('-');
        int dotindex = tempSW.IndexOf('.');

        // For a build id such as "ABC-12", the prefix is "ABC", the text before the first dash.
        if (dindex > 0)
        {
          SWType = tempSW.Substring(0, dindex);
        }
        // When a dot appears, the first three characters are used instead, overriding the dash
        // rule; "XY.1" gives "XY.", and an id shorter than three characters throws.
        if (dotindex > 0)
        {
          SWType = tempSW.Substring(0, 3);
        }

        // SWType starts as an empty string, so with no dash and no dot it stays empty and is then
        // compared against the three configured types.
        if (SWType == null)
        {
          string errorMessage = string.Format("Sw Type is empty.");
          Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errorMessage;
          returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusTestException;
        }

        // The types are tested in order, so if two parameters are equal, the earlier type wins.
        if (SWType == FactorySW)
        {
          parametricdata.ResultReading = (double)PreConditionEnum.FactorySW;
        }
        else if (SWType == CfcSW)
        {
          parametricdata.ResultReading = (double)PreConditionEnum.CfcSW;
        }
        else if (SWType == AltSW)
        {
          parametricdata.ResultReading = (double)PreConditionEnum.AltSW;
        }
        else
        {
          string errorMessage = string.Format("The SW Type read from unit is {0}, which does not match defined SW Type.", SWType);
          Logger.LogMessage(LogGroup, method, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
          parametricdata.ErrorMessage = errorMessage;
          returnValue = (Int32)CfcNexTestErrorCodes.PhoneStatusTestException;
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
