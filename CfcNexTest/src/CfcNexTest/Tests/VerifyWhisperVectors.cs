/*
 * Asks the unit whether a whisper vector of the configured VectorType is programmed and can record
 * the reply in the WHISPER unit data field. Execute validates VectorType, sends one command
 * through a new testcommandclass over the NETWORK interface type, and reads the first response
 * byte. "01" means programmed; anything else fails with WhisperVectorsNotProgrammed. The protected
 * UpdateUnitDataSet switch, true by default, lets subclasses such as IsWhisperVectorsProgrammed
 * run the check without storing the reply.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    using PnPDeviceManagement;
    using Pritatro.DraleBex.Conversions;
    
    [Test(Code = "VFWHSP", Name = "VERIFY_WHISPER_VECTORS", Group = "SECURITY", CqaGroup = "Security",
        Description = "Verifies whisper vectors are programmed in the unit")]
    [UnitDataSet(FieldName = "WHISPER")]
    public class VerifyWhisperVectors : BaseTest
    {
        /// <summary>
        /// Private to this class, so it names "VerifyWhisperVectors" even when Execute runs on a
        /// subclass instance.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private bool _updateunitdataset = true;

        private string LogGroup
        {
            get { return loggroup; }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Must be exactly 8 hex characters; the default passes the check.
        /// </summary>
        [TestParameter(DefaultValue = "00000000", Description = "vector type")]
        public String VectorType { get; set; }

        /// <summary>
        /// Read only after a "01" reply; when false, the reply is not converted and WHISPER is left
        /// unchanged.
        /// </summary>
        protected bool UpdateUnitDataSet
        {
            get
            {
                return _updateunitdataset;
            }
            set
            {
                _updateunitdataset = value;
            }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentmethodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentmethodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retcode = (int)CfcNexTestErrorCodes.Pass;
            testcommandclass tc = new testcommandclass();
            string errormessage = string.Empty;
            try
            {
                // validate VectorType
                if (!CfcTestUtilities.ValidateLength(VectorType, 8, 8) || !CfcTestUtilities.IsHex(VectorType))
                {
                    String sLog = String.Format("value for VectorType is invalid : {0}", VectorType);
                    Logger.LogMessage(LogGroup, currentmethodname, sLog, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = sLog;
                    return (int)CfcNexTestErrorCodes.InvalidVectorType;
                }

                // For VectorType "0000000A" the data is "00010000000A", 12 hex characters.
                String datain = String.Concat("0001", VectorType);
                tc.Build("008D", datain);
                retcode = tc.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-Pass code from Execute skips the reply checks and is returned as is, with
                // no error message set here.
                if (retcode == (int)CfcNexTestErrorCodes.Pass)
                {
                    // The first two hex characters are the first reply byte. A reply shorter than
                    // that throws and ends as InternalError through the general catch.
                    String testcomanndresult = tc.GetTestCommandDataStringHex().Substring(0, 2);
                    if (testcomanndresult == "01")
                    {
                        if (UpdateUnitDataSet)
                        {
                            // Hex from character 18 on, after the first nine reply bytes, is
                            // turned into ASCII text; a reply under 18 characters throws here. The
                            // store's return code becomes the test result.
                            String whisperoutput = Conversion.HexStringToAsciiString(tc.GetTestCommandDataStringHex().Substring(18));
                            retcode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "WHISPER", whisperoutput, CfcNexTestErrorCodes.UnitDataSetWHISPERFieldMissing, ref parametricdata);
                        }
                    }
                    else
                    {
                        string sLog = String.Format("Response for verify whisper is : {0}", tc.GetTestCommandDataStringHex().Substring(0, 2));
                        Logger.LogMessage(LogGroup, currentmethodname, sLog, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = sLog;
                        retcode = (int)CfcNexTestErrorCodes.WhisperVectorsNotProgrammed;
                    }
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Every TestCommandException maps to VerifyWhisperVectorsFail, whatever retcode
                // held before.
                retcode = (int)CfcNexTestErrorCodes.VerifyWhisperVectorsFail;
                errormessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, currentmethodname, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentmethodname, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.InternalError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentmethodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retcode;
        }
    }
}
