/*
 * Reports whether whisper vectors are on the unit as a precondition reading rather than as a pass
 * or fail. It reuses VerifyWhisperVectors.Execute with UpdateUnitDataSet switched off, so the base
 * check runs without writing the WHISPER unit data field. It then turns the base result into
 * ResultReading and CurrentPhoneIdentifiers.IsWhiperKeyProgrammed. The test itself returns Pass
 * whatever the base returned, and only an exception caught here changes that.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "ISWHSP", Name = "IS_WHISPER_VECTORS_PROGRAMMED", Group = "SECURITY", CqaGroup = "Security",
        Description = "Checks whether whisper vectors are programmed in the unit")]
    
    public class IsWhisperVectorsProgrammed : VerifyWhisperVectors
    {
        /// <summary>
        /// The initialiser runs inside the constructor, so DeclaringType is this class and logs
        /// here use "IsWhisperVectorsProgrammed". The base class keeps its own private copy, which
        /// names "VerifyWhisperVectors".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Values ResultReading can carry for this test; Execute sets only 4 and 5.
        /// </summary>
        [PreCondition]
        public enum IsWhisperPreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            WhisperKeyProgrammed = 4,
            WhisperKeyNotProgrammed = 5
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentmethodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentmethodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retcode = (int)CfcNexTestErrorCodes.Pass;

            try
            {
                // Set before calling the base so it skips converting and storing the WHISPER field
                // after a "01" reply.
                UpdateUnitDataSet = false;
                // Both outputs start at not-programmed, so any non-Pass base result or an
                // exception leaves them in that state.
                parametricdata.ResultReading = (int)IsWhisperPreConditionEnum.WhisperKeyNotProgrammed;
                CurrentPhoneIdentifiers.IsWhiperKeyProgrammed = false;
                // Any other base result, including WhisperVectorsNotProgrammed or a failed
                // command, keeps the not-programmed reading while this method still returns Pass.
                if (base.Execute(testname, portNumber, testcommandsharp, ref parametricdata) == (int)CfcNexTestErrorCodes.Pass)
                {
                    CurrentPhoneIdentifiers.IsWhiperKeyProgrammed = true;
                    // Later tests can key their preconditions on this reading.
                    parametricdata.ResultReading = (int)IsWhisperPreConditionEnum.WhisperKeyProgrammed;
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.VerifyWhisperVectorsFail;
                string errormessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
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
