/*
 * Programs whisper vectors in order. It checks that VectorType is eight hex characters, takes the
 * WHISPER text from the unit data set, and asks VerifyWhisperVectors whether vectors are present,
 * continuing only on WhisperVectorsAreNotInstalled. It then writes the WHISPER text to
 * TempVectorLocation on the device with FSACWriteFile, and sends command 008D naming the vector
 * type and that file path. Each step returns its nonzero code at once. TestCommandException from
 * any step maps to WhisperVectorProgrammingFailure, and other exceptions map to
 * UnhandledExceptionError.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "PGWHSP",
        Name = "PROGRAM_WHISPER_VECTORS",
        Group = "SECURITY",
        CqaGroup = "Security",
        Description = "Programs the whisper vectors from the unit data set into the device"
        )]
    [UnitDataSet(FieldName = "WHISPER", IsValueRequired = false, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWHISPERFieldMissing)]
    public class ProgramWhisperVectors : BaseTest
    {
        #region Enums

        [PreCondition()]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        #endregion

        #region Local Members

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Device path where the vector file is written. The same path is hex-encoded and sent
        /// inside the 008D command data, so both steps always refer to the same file.
        /// </summary>
        [TestParameter(DefaultValue = "/pds/whisper/vector0.dat", Description = "temporary vector install location")]
        public string TempVectorLocation { get; set; }

        /// <summary>
        /// Sent verbatim as four bytes of hex in the 008D payload; the default "00000000" passes
        /// the validation in Execute.
        /// </summary>
        [TestParameter(DefaultValue = "00000000", Description = "vector type")]
        public string VectorType { get; set; }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string executeMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, executeMethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retVal;           
            // A fresh command object used only for the final 008D request. The testcommandsharp
            // argument is passed on to the verify and write sub-tests instead.
            testcommandclass command = new testcommandclass();
            
            string unitDataSetWhisperFileContents = string.Empty;
            try
            {
                // Validation happens before any device traffic. For example, "0000001F" passes,
                // while "1F" (too short) or "0000001G" (not hex) returns WhisperVectorTypeInvalid
                // with the offending value in ErrorMessage.
                if (!CfcTestUtilities.ValidateLength(VectorType, 8, 8) || !CfcTestUtilities.IsHex(VectorType))
                {
                    string message = string.Format("value for VectorType is invalid: {0}", VectorType);
                    Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return (int)CfcNexTestErrorCodes.WhisperVectorTypeInvalid;
                }

                // A nonzero code from the lookup is returned directly; on success the WHISPER text
                // arrives through the out parameter.
                retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WHISPER",
                    CfcNexTestErrorCodes.UnitDataSetWHISPERFieldMissing, ref parametricdata, out unitDataSetWhisperFileContents);
                if (retVal != 0)
                {
                    return retVal;
                }

                /*check if vectors are already installed*/
                VerifyWhisperVectors verify = new VerifyWhisperVectors();
                // The verify sub-test is given this test through UpdateFrom and the same
                // VectorType, so it checks the vector type that will be programmed.
                verify.UpdateFrom(this);
                verify.VectorType = VectorType;
                retVal = verify.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Only WhisperVectorsAreNotInstalled lets programming continue. A result of 0
                // means the vectors are present: ResultReading becomes TestSkipped (3) and 0 is
                // returned. Any other code is returned as a failure without writing anything.
                if (retVal != (int)CfcNexTestErrorCodes.WhisperVectorsAreNotInstalled)
                {
                    string message = string.Format("Whisper vectors are already installed or verify command failed");
                    Logger.LogMessage(LogGroup, executeMethod, message,
                                System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    if (retVal == 0)
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.TestSkipped;
                     }
                    return retVal;
                }

                /*install new vectors*/
                FSACWriteFile writeFileTest = new FSACWriteFile();
                writeFileTest.filepath = TempVectorLocation;
                // The WHISPER field is ASCII text, so it is hex-encoded before being handed to
                // FSACWriteFile as file content.
                writeFileTest.filecontent = Conversion.AsciiStringToHexString(unitDataSetWhisperFileContents);
                retVal = writeFileTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                {
                    return retVal;

                }

                // Payload layout is "0000", then the 8-digit vector type, then the hex ASCII of
                // the path, then a 00 terminator. For example, type "00000001" and path "/a" give
                // "000000000001" + "2F61" + "00".
                string cmdData = "0000" + VectorType;
                cmdData += Conversion.AsciiStringToHexString(TempVectorLocation) + "00";
                command.Build("008D",cmdData);

                // The return code of this command is the test result; 0 means the device accepted
                // the programming request.
                retVal = command.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,WriteTimeOutInMilliseconds,ReadTimeOutInMilliseconds);

            }
            catch (TestCommandException tcEx)
            {
                parametricdata.ErrorMessage = tcEx.Message;
                // Device command exceptions from the file write or the 008D command end up here
                // with a programming-failure code rather than the generic unhandled-exception
                // code.
                retVal = (int)CfcNexTestErrorCodes.WhisperVectorProgrammingFailure;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcEx.ErrorCode, tcEx.Message, tcEx.StackTrace);
                Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, executeMethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, executeMethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retVal;
        }
    }
}
