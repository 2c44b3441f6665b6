using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System;
using System.Globalization;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;
using INTERFACE_DESCRIPTOR_TYPE = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verifies the battery charge in the device
    /// </summary>
    [Test(Name = "VERIFY_BATTERY_CHARGE_USING_ADCONV", Group = "BATTERY", CqaGroup = "Battery/Charging",
     Description = "verifies the battery charge in the device", Code = "VBCADC")]
    public class VerifyBatteryChargeUsingAdConv : BaseTest
    {
        /// <summary>
        /// test command pre-requisite
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Test has passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// Test has been skipped
            /// </summary>
            TestSkipped = 3
        }

        /// <summary>
        /// Gets the log group.
        /// </summary>
        private string LogGroup { get { return __loggroup; } }

        /// <summary>
        /// __loggroup Being private field of class VerifyBatteryChargeUsingAdConv created for the purpose of lOG.
        /// </summary>
        private string __loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Gets or sets the minimum battery charge level.
        /// </summary>
        /// <value>
        /// The minimum battery charge level.
        /// </value>
        [TestParameter(DefaultValue = "50", Description = "minimum allowable battery charge level")]
        public int MinimumBatteryChargeLevel { get; set; }

        /// <summary>
        /// Gets or sets the maximum battery charge level.
        /// </summary>
        /// <value>
        /// The maximum battery charge level.
        /// </value>
        [TestParameter(DefaultValue = "80", Description = "maximum allowable battery charge level")]
        public int MaximumBatteryChargeLevel { get; set; }

        /// <summary>
        /// test method responsible for executing VerifyBatteryChargeUsingAdConv_Test
        /// </summary>
        /// <param name="testname">The testname.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametric data.</param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName,"enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 ReturnStatus = 0;
            testcommandclass testcommand = new testcommandclass();

            // The limits are written into the parametric record before the command runs, so they
            // are logged even when the read fails.
            parametricdata.LowSpecification = MinimumBatteryChargeLevel;
            parametricdata.HighSpecification = MaximumBatteryChargeLevel;     

            try
            {
                parametricdata.TestHasVariableResultReading = true;
                testcommand.Build("0001", "000C");
                ReturnStatus = testcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ReturnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("reading of battery charge failed with test command return code {0}", ReturnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_CHARGE_LEVEL_READ;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }

                // The device returns the charge level as a hex string, which is parsed with the
                // invariant culture; for example "3C" becomes 60. A reply that is not valid hex
                // throws and is reported as FAILED_UNKNOWN_EXCEPTION, not as a read failure.
                Int32 BatteryChargeLevel = Int32.Parse((string)testcommand.GetTestCommandDataStringHex(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                parametricdata.ResultReading = BatteryChargeLevel;

                // Both limits are inclusive, so a reading equal to either limit passes. With the
                // defaults, readings from 50 to 80 pass.
                if (BatteryChargeLevel < MinimumBatteryChargeLevel)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("reading of battery charge {0} is lower than setting value {1}", BatteryChargeLevel, MinimumBatteryChargeLevel), TraceEventType.Error, AddTimeToLogMessage);
                    // On a limit failure the method does not return early; the error code falls
                    // through to the final return, and unlike the gauge tests it sets no
                    // ErrorMessage.
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.BATTERY_CHARGE_IS_LESS_THAN_MINIMUM;        
                }
                else if (BatteryChargeLevel > MaximumBatteryChargeLevel)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("reading of battery charge {0} is higher than setting value {1}", BatteryChargeLevel, MaximumBatteryChargeLevel), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.BATTERY_CHARGE_IS_MORE_THAN_MAXIMUM;        
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                // Failures raised by the test command itself are reported with the read-failure
                // code. Any other exception, such as a parse failure, is caught below as an
                // unknown exception.
                ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_CHARGE_LEVEL_READ;

                string LogMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string LogMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (int)CfcNexTestErrorCodes.FAILED_UNKNOWN_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ReturnStatus;
        }
    }

    /// <summary>
    /// Verifies the battery capacity in the device
    /// </summary>
    [Test(Name = "VERIFY_BATTERY_GUAGE", Group = "BATTERY", CqaGroup = "Battery/Charging",
     Description = "verifies the battery guage level in the device", Code = "VBGUAG")]
    public class VerifyBatteryGuageCapacity : BaseTest
    {
        /// <summary>
        /// test command pre-requisite
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Test has passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// Test has been skipped
            /// </summary>
            TestSkipped = 3
        }

        /// <summary>
        /// Gets the log group.
        /// </summary>
        private string LogGroup { get { return __loggroup; } }

        /// <summary>
        /// __loggroup Being private field of class VerifyBatteryGuageCapacity created for the purpose of lOG.
        /// </summary>
        private string __loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Gets or sets the minimum battery guage level.
        /// </summary>
        /// <value>
        /// The minimum BMI Values guage level.
        /// </value>
        [TestParameter(DefaultValue = "50", Description = "minimum allowable battery guage level")]
        public int MinimumBatteryGuageLevel { get; set; }



        /// <summary>
        /// Gets or sets the maximum battery guage level.
        /// </summary>
        /// <value>
        /// The maximum BMI Values guage level.
        /// </value>
        [TestParameter(DefaultValue = "80", Description = "maximum allowable battery guage level")]
        public int MaximumBatteryGuageLevel { get; set; }
        
    
        /// <summary>
        /// VerifyMaximumBatteryGuageLevel
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "verifies maximum allowable battery guage level")]
        public bool VerifyMaximumBatteryGuageLevel { get; set; }

        /// <summary>
        /// test method responsible for executing VerifyBatteryGuageCapacity_Test
        /// </summary>
        /// <param name="testname">The testname.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametric data.</param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName,"enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 ReturnStatus = 0;
            testcommandclass testcommand = new testcommandclass();

            parametricdata.LowSpecification = MinimumBatteryGuageLevel;
            // The high specification recorded here is fixed at 100 and does not follow
            // MaximumBatteryGuageLevel. That parameter only matters when
            // VerifyMaximumBatteryGuageLevel is true.
            parametricdata.HighSpecification = 100;             

            try
            {
                parametricdata.TestHasVariableResultReading = true;
                // This sends the same command code as the voltage test and the battery data reads;
                // only the payload differs: "040000" here, "040005" for voltage.
                testcommand.Build("0085", "040000");
                ReturnStatus = testcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ReturnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("reading of battery charge failed with test command return code {0}", ReturnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_CHARGE_LEVEL_READ;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }

                // The gauge reading is parsed as hex with the invariant culture; for example a
                // reply of "50" gives 80.
                Int32 BatteryLevel = Int32.Parse(testcommand.GetTestCommandDataStringHex(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                parametricdata.ResultReading = BatteryLevel;

                if (BatteryLevel < MinimumBatteryGuageLevel) 
                {
                    // The battery level is lower than the minimum allowed value.
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Battery level of {0} is less than acceptable value of {1}", BatteryLevel, MinimumBatteryGuageLevel), TraceEventType.Error, AddTimeToLogMessage);

                    ReturnStatus = (Int32)CfcNexTestErrorCodes.BATTERY_CHARGE_IS_LESS_THAN_MINIMUM;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);        
                }
                else if (VerifyMaximumBatteryGuageLevel && BatteryLevel > MaximumBatteryGuageLevel)
                {
                    // The battery level is greater than the maximum allowed value.
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Battery level of {0} is greater than acceptable value of {1}", BatteryLevel, MaximumBatteryGuageLevel), TraceEventType.Error, AddTimeToLogMessage);

                    ReturnStatus = (Int32)CfcNexTestErrorCodes.BATTERY_CHARGE_IS_MORE_THAN_MAXIMUM;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);        
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_CHARGE_LEVEL_READ;

                string LogMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string LogMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (int)CfcNexTestErrorCodes.FAILED_UNKNOWN_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ReturnStatus;
        }
    }

    /// <summary>
    /// Verifies the battery voltage reading in the device
    /// </summary>
    [Test(Name = "VERIFY_BATTERY_VOLTAGE", Group = "BATTERY", CqaGroup = "Battery/Charging",
     Description = "verifies the battery voltage reading in the device", Code = "VBGUVL")]
    public class VerifyBatteryGuageVoltage : BaseTest
    {
        #region TestConditions

        /// <summary>
        /// test command pre-requisite
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Test has passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// Test has been skipped
            /// </summary>
            TestSkipped = 3,
        }

        #endregion TestConditions

        /// <summary>
        /// Gets the log group.
        /// </summary>
        private string LogGroup { get { return __loggroup; } }

        /// <summary>
        /// __loggroup Being private field of class VerifyBatteryGuageVoltage created for the purpose of lOG.
        /// </summary>
        private string __loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Gets or sets the minimum battery guage level.
        /// </summary>
        /// <value>
        /// The minimum BMI Values guage level.
        /// </value>
        [TestParameter(DefaultValue = "3816", Description = "minimum allowable battery guage level")]
        public int MinimumBatteryLevel { get; set; }
        
        /// <summary>
        /// Gets or sets the maximum battery guage level.
        /// </summary>
        /// <value>
        /// The maximum BMI Values guage level.
        /// </value>
        [TestParameter(DefaultValue = "4700", Description = "maximum allowable battery guage level")]
        public int MaximumBatteryLevel { get; set; }


        /// <summary>
        /// Bool for verify maximumbatterlevel
        /// </summary>
        /// <value>
        /// The VerifyMaximumBatteryLevel. 
        /// </value>
        [TestParameter(DefaultValue = "false", Description = "determines if test should verify max allowable battery guage level")]
        public bool VerifyMaximumBatteryLevel { get; set; }

        /// <summary>
        /// test method responsible for executing VerifyBatteryGuageVoltage_Test
        /// </summary>
        /// <param name="testname">The testname.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametric data.</param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName,"enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 ReturnStatus = 0;
            testcommandclass testcommand = new testcommandclass();

            // The recorded high specification is MaximumBatteryLevel even though that limit is
            // enforced only when VerifyMaximumBatteryLevel is true.
            parametricdata.LowSpecification = MinimumBatteryLevel;
            parametricdata.HighSpecification = MaximumBatteryLevel;             

            try
            {
                parametricdata.TestHasVariableResultReading = true;
                testcommand.Build("0085", "040005");
                ReturnStatus = testcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ReturnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("reading of battery charge failed with test command return code {0}", ReturnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_CHARGE_LEVEL_READ;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }

                // The voltage reading is parsed as hex; for example "0EE8" gives 3816, the default
                // minimum.
                Int32 BatteryLevel = Int32.Parse((string)testcommand.GetTestCommandDataStringHex(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                parametricdata.ResultReading = BatteryLevel;

                if (BatteryLevel < MinimumBatteryLevel) 
                {
                    // The battery level is lower than the minimum allowed value.
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Battery level of {0} is less than acceptable value of {1}", BatteryLevel, MinimumBatteryLevel), TraceEventType.Error, AddTimeToLogMessage);

                    ReturnStatus = (Int32)CfcNexTestErrorCodes.BATTERY_CHARGE_IS_LESS_THAN_MINIMUM;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);        
                }
                else if (VerifyMaximumBatteryLevel && BatteryLevel > MaximumBatteryLevel)
                {
                    // The battery level is greater than the maximum allowed value.
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Battery level of {0} is greater than acceptable value of {1}", BatteryLevel, MaximumBatteryLevel), TraceEventType.Error, AddTimeToLogMessage);

                    ReturnStatus = (Int32)CfcNexTestErrorCodes.BATTERY_CHARGE_IS_MORE_THAN_MAXIMUM;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);        
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                // A command exception in this test is reported with the phasing read code, not the
                // charge read code used by the other two measurement tests.
                ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_PHASING_READ;
                string LogMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string LogMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (int)CfcNexTestErrorCodes.FAILED_UNKNOWN_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ReturnStatus;
        }
    }

    /// <summary>
    /// base class to read battery data parameters
    /// </summary>
    public class ReadBatteryData : BaseTest
    {
        /// <summary>
        /// Gets or sets the log group.
        /// </summary>
        /// <value>
        /// The log group.
        /// </value>
        public string LogGroup { get; set; }

        /// <summary>
        /// Gets or sets the battery data element to read.
        /// </summary>
        /// <value>
        /// The battery data element.
        /// </value>
        public string BatteryDataElement { get; set; }

        /// <summary>
        /// test method responsible for reading the battery data element
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;

            // A derived test sets LogGroup before calling this method. The fallback applies only
            // when it is empty, and then uses the name of this base class.
            if( string.IsNullOrEmpty(LogGroup) )
            {
                LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name ;
            }
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            Int32 ReturnStatus = 0;
            testcommandclass testcommand = new testcommandclass();
            
            try
            {
                // The request payload is "00" followed by the element code that the derived class
                // sets, so BatteryDataElement must be a four-character hex string such as "0000";
                // an empty or null element sends only "00".
                string tcInputData = "00" + BatteryDataElement;
                testcommand.Build("0085", tcInputData);
                ReturnStatus = testcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ReturnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("reading of battery phasing with test command return code {0}", ReturnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_PHASING_READ;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }

                string testCommandResult = testcommand.GetTestCommandDataStringHex();
                // StartsWith is a culture-sensitive comparison in .NET Framework; the check passes
                // only when the first reply byte is a zero status.
                if( ! testCommandResult.StartsWith("00") )
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("failed because test command returned failed status {0}", testCommandResult.Substring(0, 2)), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_PHASING_READ;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }

                // The reply is read as hex text, two characters per byte: the first two characters
                // are a status byte that must be "00", characters 4 to 7 give the data length in
                // bytes, and the data starts at character 8. The length is doubled to count hex
                // characters; for example a length field of "0004" means 4 bytes, so exactly 8 hex
                // characters must follow.
                int dataLength = int.Parse( testCommandResult.Substring(4,4), NumberStyles.HexNumber, CultureInfo.InvariantCulture ) * 2;
                // The whole tail after the header must match the declared length exactly, so both
                // a short reply and trailing extra characters fail as a read failure rather than
                // being parsed.
                if ( testCommandResult.Substring(8).Length != dataLength )
                {
                    Logger.LogMessage( LogGroup, MethodName, string.Format("failed because test command length {0} does not match data length {1}", dataLength, testCommandResult.Substring(8).Length ), TraceEventType.Error, AddTimeToLogMessage );
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_PHASING_READ;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }

                // A payload made only of F characters, for the full declared length, is taken to
                // mean the element holds no stored data. It is reported with its own error code,
                // separate from a failed read, so the record shows data that is absent rather than
                // a command that failed.
                string noDiagnosticDataValue = new String( 'F', dataLength );
                // The payload is upper-cased before comparing so that lower-case "f" digits count
                // the same as "F".
                if ( testCommandResult.Substring(8).ToUpper().Equals( noDiagnosticDataValue ) )
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("failed because data is all Fs {0}", testCommandResult.Substring(8)), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (Int32)CfcNexTestErrorCodes.NO_BATTERY_DIAGNOSTIC_DATA;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (Int32)CfcNexTestErrorCodes.FAILED_BATTERY_PHASING_READ;
                string LogMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string LogMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (int)CfcNexTestErrorCodes.FAILED_UNKNOWN_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ReturnStatus;
        }
    }

    /// <summary>
    /// checks battery is phased
    /// </summary>
    [Test(Name = "CHECK_BATTERY_PHASING", Group = "BATTERY", CqaGroup = "Battery/Charging",
     Description = "checks the battery is phased", Code = "CBPDAT")]
    public class CheckBatteryPhasingData : ReadBatteryData
    {
        /// <summary>
        /// test command pre-requisite
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Test has passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// Test has been skipped
            /// </summary>
            TestSkipped = 3
        }

        /// <summary>
        /// test method responsible for executing CheckBatteryPhasingData_Test
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // The log group is set before calling the base class so that its log lines are filed
            // under this class name and not under ReadBatteryData.
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name ;
            // "0000" selects phasing data. With the "00" prefix added in the base class, the
            // request payload becomes "000000".
            BatteryDataElement = "0000"; // battery phasing data
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }

    /// <summary>
    /// checks battery is tuned
    /// </summary>
    [Test(Name = "CHECK_BATTERY_TUNING", Group = "BATTERY", CqaGroup = "Battery/Charging",
     Description = "checks the battery is tuned", Code = "CBTDAT")]
    public class CheckBatteryTuningData : ReadBatteryData
    {
        /// <summary>
        /// test command pre-requisite
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Test has passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// Test has been skipped
            /// </summary>
            TestSkipped = 3
        }

        /// <summary>
        /// test method responsible for executing CheckBatteryTuningData_Test
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name ;
            BatteryDataElement = "0001"; // battery tuning data
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }

    /// <summary>
    /// checks battery has valid offset data
    /// </summary>
    [Test(Name = "CHECK_BATTERY_OFFSET", Group = "BATTERY", CqaGroup = "Battery/Charging",
     Description = "checks the battery offset data", Code = "CBODAT")]
    public class CheckBatteryOffsetData : ReadBatteryData
    {
        /// <summary>
        /// test command pre-requisite
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Test has passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// Test has been skipped
            /// </summary>
            TestSkipped = 3
        }

        /// <summary>
        /// test method responsible for executing CheckBatteryOffsetData_Test
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name ;
            BatteryDataElement = "0002"; // battery offset data
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }

    /// <summary>
    /// issues test command to command to UIM for battery type to detect whether the battery is attached
    /// </summary>
    [Test(Name = "DETECT_BATTERY", Group="BATTERY", CqaGroup="Battery/Charging", Description="detects whether battery is present", Code="DETBATT")]
    public class DetectBattery : BaseTest
    {

        #region TestConditions

        /// <summary>
        /// test command pre-requisite
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Test has passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// Test has been skipped
            /// </summary>
            TestSkipped = 3
        }

        #endregion TestConditions


        /// <summary>
        /// Gets the log group.
        /// </summary>
        private static string LogGroup { get { return __loggroup; } }

        /// <summary>
        /// __loggroup being a private field of class DetectBattery created for the purpose of LOG.
        /// </summary>
        private static string __loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// test method responsible for executing DetectBattery_Test
        /// </summary>
        /// <param name="testname">The testname.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametric data.</param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName,"enter...", TraceEventType.Information, AddTimeToLogMessage);

            // The status starts out as failed, but it is replaced by the command's return code on
            // the next line, so a zero return leaves the test passing.
            Int32 ReturnStatus = (int)CfcNexTestErrorCodes.DetectBatteryTestFailed;;
            testcommandclass TestCommand = new testcommandclass();
            try
            {
                TestCommand.Build("0026", "02");
                ReturnStatus = TestCommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
            
                // Presence is judged only by the command succeeding; the reply data is not
                // inspected.
                if(ReturnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("DetectBatteryTestFailed failed with status {0}", ReturnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (int)CfcNexTestErrorCodes.DetectBatteryTestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (int)CfcNexTestErrorCodes.DetectBatteryTestFailed;
                Logger.LogMessage(LogGroup, MethodName, string.Format("DetectBatteryTestFailed failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                string LogMessage = string.Format("TestCommandException Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("DetectBatteryTestFailed arrival failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string LogMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (int)CfcNexTestErrorCodes.FAILED_UNKNOWN_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ReturnStatus;
        }
    }

    /// <summary>
    /// issues test command to command takes the BatteryDataLineCheck values from UIM and responds
    /// </summary>
    [Test(Name = "BATTERY_DATA_LINE_CHECK", Group="BATTERY", CqaGroup="Battery/Charging", Description="battery data line check is within limits", Code="BATDLC")]
    public class BatteryDataLineCheck : BaseTest
    {

        #region TestConditions

        /// <summary>
        /// test command pre-requisite
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// Test has passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// Test has been skipped
            /// </summary>
            TestSkipped = 3
        }

        #endregion TestConditions


        /// <summary>
        /// __loggroup being a private field of class BatteryDataLineCheck created for the purpose of LOG.
        /// </summary>
        private static string __loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// LogGroup
        /// </summary>
        private static string LogGroup { get { return __loggroup; } }

        /// <summary>
        /// test method responsible for executing BatteryDataLineCheck_Test
        /// </summary>
        /// <param name="testname">The testname.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametric data.</param>
        /// <returns></returns>
        public override Int32 Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName,"enter...", TraceEventType.Information, AddTimeToLogMessage);

            // The initial failure code is replaced by the command's return code, so passing
            // depends on the result check below and on ReturnStatus still being 0 when the method
            // ends.
            Int32 ReturnStatus = (int)CfcNexTestErrorCodes.BatteryDataLineCheckTestFailed;
            testcommandclass TestCommand = new testcommandclass();
 
            try
            {
                // This sends the same command and payload as DetectBattery. The difference is that
                // this test also checks the first reply byte.
                TestCommand.Build("0026", "02");
                ReturnStatus = TestCommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
            
                if(ReturnStatus != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("battery data line check failed test command with status {0}", ReturnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (int)CfcNexTestErrorCodes.BatteryDataLineCheckTestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }
                
                // The reply must begin with byte "01"; any other first byte, including an empty
                // reply, fails the check.
                const string expectedResult = "01";
                if( TestCommand.GetTestCommandDataStringHex().StartsWith(expectedResult) )
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("first byte of battery data line check has expected value of {0}", expectedResult), TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("failed because first byte of battery data line check response is not {0}", expectedResult), TraceEventType.Error, AddTimeToLogMessage);
                    ReturnStatus = (int)CfcNexTestErrorCodes.BatteryDataLineCheckTestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ReturnStatus);
                    return ReturnStatus;
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (int)CfcNexTestErrorCodes.BatteryDataLineCheckTestFailed;

                Logger.LogMessage(LogGroup, MethodName, string.Format("BatteryDataLineCheck failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                string LogMessage = string.Format("TestCommandException Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("BatteryDataLineCheck arrival failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string LogMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, LogMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                ReturnStatus = (int)CfcNexTestErrorCodes.FAILED_UNKNOWN_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ReturnStatus;
        }
    }

}
