/*
 * Programs the NWSCP lock code by running a chain of other tests. Each step runs only while the
 * return code so far is CfcTestPassed, and the first failing code is carried to the end.
 * IsTheFileSystemLockedDown sets the shared CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked
 * flag. That flag then decides whether the store, open, read and close-delete file steps run, and
 * whether the PROGRAM_EFUSE order value is read and LockDownFileSystem can run. Subsidy lock
 * activation also needs CurrentPhoneIdentifiers.IsSubsidyLockRequired. Every sub-test shares
 * parametricdata by ref, so the caller sees the error text left by the step that failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;
using QualcommCommands;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The OrderInfo attribute names the PROGRAM_EFUSE tag and error code that step 8 passes to
    /// GetOrderInfoData.
    /// </summary>
    [Test(Code = "PNWSCP", Name = "PROGRAM_NWSCP_FTM", Group = "SUBSIDY_LOCK", CqaGroup = "Security", Description = "programs the nwscp lockcode via ftm approach")]
    [OrderInfo(TagName = "PROGRAM_EFUSE", IsValueRequired = false, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoProgramEFuseFieldMissing)]
    public class ProgramNWSCPFTM : BaseTest
    {
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Steps that are skipped leave the return code unchanged. The method therefore returns
        /// CfcTestPassed only when every step that ran passed.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String ProcessName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, ProcessName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            Int32 returncode = 0;

            QualcommRawCommand qualcommrawcommand = new QualcommRawCommand();
            try
            {
                //1 check if all condtions are right to write the lockcode
                //  Skip is readback is disabled, and the device is unlocked
                IsNWSCPLockRequired isnwscplockrequired = new IsNWSCPLockRequired();
                isnwscplockrequired.UpdateFrom(this);
                // This result gates all later steps. Any code other than CfcTestPassed skips them
                // and is returned at the end.
                returncode= isnwscplockrequired.Execute(testname, portNumber, testcommandsharp, ref parametricdata);


                //2 Setup Carrier Codes
                if (returncode == (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                {
                    returncode = new SetupCarrierCodes().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
                
                //Check if file is already locked (in that case disable the essential steps for NWSCP write)

                if (returncode == (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                {
                    IsTheFileSystemLockedDown istestAvailable = new IsTheFileSystemLockedDown();
                    istestAvailable.UpdateFrom(this);
                    // Besides its return code, this run sets NWSCPFileDescriptorLocked when the
                    // open returns the descriptor text FFFFFFFF. It never clears the flag.
                    returncode = istestAvailable.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }


                //Go over Create-Open-Write-Close-Delete file only if file is not already locked
                if (CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked == false)
                {

                    //3 Store the value from business systems into the file
                    if (returncode == (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                    {
                        returncode = new StorePasscodeInFile().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    }

                    //4 Open the Lockcode File
                    if (returncode == (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                    {
                        OpenLockcodeFile openlockcodefile = new OpenLockcodeFile();
                        openlockcodefile.UpdateFrom(this);
                        returncode = openlockcodefile.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    }

                    //5 Read and verify the file payload
                    if (returncode == (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                    {
                        ReadLockcodeFile readlockcodefile = new ReadLockcodeFile();
                        readlockcodefile.UpdateFrom(this);
                        returncode = readlockcodefile.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    }

                    //6 Close and Delete the Lockcode File
                    if (returncode == (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                    {
                        CloseDeleteLockcodeFile closedeletelockcode = new CloseDeleteLockcodeFile();
                        closedeletelockcode.UpdateFrom(this);
                        returncode = closedeletelockcode.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, ProcessName, "file descriptor is already locked", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }



                //7 Actual Subsidy lock
                if ((returncode == (Int32)CfcNexTestErrorCodes.CfcTestPassed) && CurrentPhoneIdentifiers.IsSubsidyLockRequired)
                {
                    // Activation runs on both the locked and the unlocked path, as long as every
                    // earlier step passed and IsSubsidyLockRequired is true.
                    SubsidyLockActivation subsidylockactivation = new SubsidyLockActivation();
                    subsidylockactivation.UpdateFrom(this);
                    returncode= subsidylockactivation.Execute(testname, portNumber, testcommandsharp, ref parametricdata);   
                }


                //8 Send EFuse only if requested and if device is not locked
                if (returncode == (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                {
                    String TagName = "PROGRAM_EFUSE";
                    String TagValue = String.Empty;

                    // On the locked path the order info is never read, so a missing PROGRAM_EFUSE
                    // tag cannot fail the test there.
                    if (CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked == false)
                    {
                        returncode = (Int32)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, TagName, false, CfcNexTestErrorCodes.OrderInfoProgramEFuseFieldMissing, ref parametricdata, out TagValue);
                        if (returncode != (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                        {
                            // This early return still passes through finally, so the exit line is
                            // logged.
                            return returncode;
                        }
                        else
                        {
                            // The comparison is exact and case-sensitive. Only NO skips the file
                            // system lock, while no, No or any other value runs
                            // LockDownFileSystem.
                            if (TagValue.Equals("NO") == false)
                            {
                                returncode=new LockDownFileSystem().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                            }
                        }
                    }
                    else
                    {
                        //Skip lock down of file system, since file system is already locked
                        Logger.LogMessage(LogGroup, ProcessName, "file system is already locked...skipping LockDownFileSystem", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    }
                }




            }
            catch (TestCommandException testcommandexception)
            {
                parametricdata.ErrorMessage = testcommandexception.Message;
                // A device command exception that escapes any sub-test is reported here as
                // NWSCPProgramFTMGenericTestFailure, whichever step raised it.
                returncode = (Int32)CfcNexTestErrorCodes.NWSCPProgramFTMGenericTestFailure;

                String errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage); ;
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, ProcessName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                String exceptionMessage = String.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, exceptionMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exception.Message;
                returncode = (Int32)CfcNexTestErrorCodes.ToBeDefined;
            }
            finally
            {
                Logger.LogMessage(LogGroup, ProcessName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
            
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
