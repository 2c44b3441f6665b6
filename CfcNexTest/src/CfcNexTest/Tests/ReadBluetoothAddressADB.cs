using CfcNexTest.DataAccess;
using System;
using System.Reflection;
using System.Threading;

namespace CfcNexTest.Tests
{
  /// <summary>
  /// Reads the Bluetooth address from a phone property and writes it into the ULMA1 field of the
  /// unit data.
  /// </summary>
  [Test(Code = "RCBTAB", Name = "READ_BLUETOOTH_ADDRESS_ADB", Group = "", CqaGroup = "", Description = "read the bluetooth mac address using adb command")]
  [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
  public class ReadBluetoothAddressADB : ADBSHELL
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

    [TestParameter(DefaultValue = "", Description = "command to execute")]
    public string Property { get; set; }

    [TestParameter(DefaultValue = "5", Description = "Max Test times")]
    public int nMaxTestCounter { get; set; }

    #endregion

    /// <summary>
    /// This is reset to empty at the start of every run, so it only ever holds the value from the
    /// current run.
    /// </summary>
    public string BluetoothAddress { get; set; }

    public override Int32 Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
    {
      string method = System.Reflection.MethodBase.GetCurrentMethod().Name;
      Logger.LogMessage(LogGroup, method, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

      Int32 returnValue = (Int32)CfcNexTestErrorCodes.Success;
      BluetoothAddress = string.Empty;
      Command = "shell getprop " + Property;

      try
      {
        // This allows nMaxTestCounter + 1 attempts, stopping at the first successful, non-null
        // response.
        for (int nCounter = 0; nCounter <= nMaxTestCounter; nCounter++)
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

        BluetoothAddress = CommandResponse;
        // An address of all Fs or all zeros is rejected before anything is stored, so ULMA1 is
        // left unchanged.
        if (BluetoothAddress.Equals("FFFFFFFFFFFF") || BluetoothAddress.Equals("000000000000"))
        {
          returnValue = (int)CfcNexTestErrorCodes.ReadBluetoothAddressReadZero;
          return returnValue;
        }

        String columnNameToSave = "ULMA1";
        String stringValueToSave;
        // This only confirms that the ULMA1 field exists; the value that was read is discarded and
        // then overwritten below.
        returnValue = (Int32)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, columnNameToSave, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out stringValueToSave);
        if (returnValue != (Int32)CfcNexTestErrorCodes.Success)
          return returnValue;

        // Only the first row of the unit data set is written, and any earlier value is
        // overwritten.
        CurrentPhoneUnitData.UnitDataSet.GetRows()[0][columnNameToSave] = BluetoothAddress;
      }
      catch (testcommandsharp.TestCommandException testcommandexception)
      {
        parametricdata.ErrorMessage = testcommandexception.Message;
        returnValue = (Int32)CfcNexTestErrorCodes.ReadBluetoothAddressTestException;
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
