/*
 * Reads the SIM card ID from the phone over FTM and stores it in the unit's SIM data field.
 * Execute first reads NUMBER_OF_USIM_CARDS from the download set and skips when it is 0. It then
 * narrows event reporting to one event, sends the FTM SIM read with an EFS file name, opens and
 * reads that EFS file back, and hands the descriptor to CloseAndCleanUpEFS, which closes and
 * deletes the file. The bytes read are nibble-swapped by SwapNibble, turned into a hex string,
 * checked for length and all zeros, trimmed and saved. Each step runs only after the one before it
 * succeeds, and the first failure returns its code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;
using QualcommCommands;
using PnPDeviceManagement;
using System.Linq;
using System.Text;
using CfcNexTest.DataAccess;
using System.Reflection;
using System.Net.NetworkInformation;
namespace CfcNexTest.Tests
{
    [Test(Code = "FGUCTS", Name = "FTM_Get_USIM_CardID_to_Store_To_BPEFS_Block", Group = "MODEM", CqaGroup = "SIM Card", Description = "")]
    [UnitDataSet(FieldName = "SIM",
       IsValueRequired = false,
       FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetSIMFieldMissing)]

    [DownloadSet(CategoryName="NUMBER_OF_USIM_CARDS",
        CategoryMissingErrorCode=CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]

    public class FTMGetUSIMCardIDtoStoreToBPEFSBlock : BaseTest
    {
        /// <summary>
        /// Inside a field initializer the current method is the constructor, so DeclaringType.Name
        /// gives this class's own name, used as the log group for every message.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        //TestParameter Object for : Radio location filename for SIM card ID
        [TestParameter(DefaultValue = ("/Simcardid"), Description = "Radio location filename for SIM card ID")]
        public string RadioLocationFilename { get; set; }

        /// <summary>
        /// Compared against the hex string length, which is two characters per byte of data, so the
        /// default 20 matches the 10 bytes requested below; a shorter ID fails, a longer one passes
        /// this check.
        /// </summary>
        [TestParameter(DefaultValue = ("20"), Description = "Expected Length in characters of Sim card ID")]
        public int ExpectedSimLength { get; set; }

        /// <summary>
        /// Characters cut from the end of the hex ID before it is stored; 0 or less leaves it
        /// whole. For a 20-character ID and a value of 2, 18 characters are stored. A value above
        /// the ID length makes String.Remove throw, which ends in the general exception handler.
        /// </summary>
        [TestParameter(DefaultValue = ("0"), Description = "The number of ending characters of the sim ID that you do not want loaded to the data system")]
        public int NumberofEndingCharactersToExclude { get; set; }

        /// <summary>
        /// Result values for this test: 0 for passed and 3 for skipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Returns 0 on success or skip; otherwise the status of the first failing command, a
        /// device-reported error number, or a code from CfcNexTestErrorCodes. Most failures also
        /// set parametricdata.ErrorMessage, while a skip sets ResultReading instead.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // GetCurrentMethod here yields "Execute", which tags every log line written below.
            String MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = 0;

            // One command object per device request; after Execute each exposes its response
            // fields, such as ErrorCode, CmdStatus, ERRNO, FD and DATA, which are checked below.
            FtmSimReadCmd MyFtmSimReadCmd = new FtmSimReadCmd();

            EventReportControl MyEventReportControl = new EventReportControl();
            GetMaskRequest MyGetMaskRequest = new GetMaskRequest();
            SetMaskRequest MySetMaskRequest = new SetMaskRequest();

            Efs2DiagHello MyEfs2DiagHello = new Efs2DiagHello();
            Efs2DiagOpen MyEfs2DiagOpen = new Efs2DiagOpen();
            Efs2DiagRead MyEfs2DiagRead = new Efs2DiagRead();

            // Sixteen zero bytes sent as the SIM application ID, paired with an ID length of 0
            // below.
            byte[] NULLMmeCode = new byte[16]; // default
            // Caps both the SIM read data length and the EFS read size at 10 bytes, which later
            // become 20 hex characters.
            const int MAX_SIM_LOCK_LENGTH = 10;
            string sDownloadSetData = string.Empty;
            #region Send Raw Diag Command to ReadNVItem
            #region EventReportControl

            int number_of_sim_cards_needed = 0;

            // Reads this unit's NUMBER_OF_USIM_CARDS value. This runs before the try, so an
            // exception here leaves this method uncaught and no exit message is logged; the early
            // returns below also skip the exit log.
            status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "NUMBER_OF_USIM_CARDS", "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD, ref parametricdata, out sDownloadSetData);
            if (status != 0)
            {
                return status;
            }

            // Only a whole number passes; an empty or non-numeric value returns the
            // missing-category code without sending any command.
            if (!int.TryParse(sDownloadSetData, out number_of_sim_cards_needed))
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Number of sim cards required is not a number", new Object[] { }), TraceEventType.Error, AddTimeToLogMessage);
                status = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS;
                return status;
            }

            // Only exactly 0 skips; any other number, negative included, runs the full read, which
            // always asks for SIM slot 1.
            if (number_of_sim_cards_needed == 0)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Number of sim cards required is 0, skipping test", new Object[] { }), TraceEventType.Information, AddTimeToLogMessage);
                parametricdata.ResultReading = SKIPPING_TEST;
                return 0;
            }


            // Every return inside the try passes through the finally, which writes the exit log
            // line.
            try
            {
                // Each command below is checked twice: first the status from Execute, then the
                // error field in the device's response. Either one nonzero ends the method with
                // that value.
                MyEventReportControl.OperationSwitch = EventReportControl.Scheduling.ON;
                status = MyEventReportControl.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command EventReportControl returned fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command EventReportControl returned nstatus of {0}", status);
                    return status;
                }

                // Fetches the current event mask so its bit count and byte list can seed the set
                // request.
                MyGetMaskRequest.Pad = 0;
                status = MyGetMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command GetMaskRequest returned fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command GetMaskRequest returned nstatus of {0}", status);
                    return status;
                }

                // A request that was sent fine can still carry a device error code; that code
                // itself becomes the returned status.
                if (MyGetMaskRequest.ErrorCode != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command GetMaskRequest returned fail code {0}", MyGetMaskRequest.ErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command GetMaskRequest returned nstatus of {0}", MyGetMaskRequest.ErrorCode);
                    status = (int)MyGetMaskRequest.ErrorCode;
                    return status;
                }

                MySetMaskRequest.Pad = 0;
                // NumBits is copied so the set request describes a mask of the same size the
                // device reported.
                MySetMaskRequest.NumBits = MyGetMaskRequest.NumBits;
                List<byte> tempEventMasks = MyGetMaskRequest.Mask;
                // Clearing every byte and then enabling event 1000 leaves that one event as the
                // only enabled bit in the mask that is sent.
                for (int k = 0; k < tempEventMasks.Count; k++)
                {
                    tempEventMasks[k] = (byte)0;
                }
                MySetMaskRequest.SetEventIdEnable(1000, true, ref tempEventMasks);
                MySetMaskRequest.Mask = tempEventMasks;
                status = MySetMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command SetMaskRequest returned fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command SetMaskRequest returned nstatus of {0}", status);
                    return status;
                }

                if (MySetMaskRequest.ErrorCode != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command SetMaskRequest returned fail code {0}", MySetMaskRequest.ErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command SetMaskRequest returned nstatus of {0}", MySetMaskRequest.ErrorCode);
                    status = (int)MySetMaskRequest.ErrorCode;
                    return status;
                }

                // The SIM read is given the same EFS file name that is later opened, read and
                // deleted; the code then reads that file back as the SIM ID.
                MyFtmSimReadCmd.SimSlotNumber = 1;
                MyFtmSimReadCmd.SimAppIdLen = 0;
                MyFtmSimReadCmd.SimAppId = NULLMmeCode.ToList<byte>();
                MyFtmSimReadCmd.SimElementaryFile = 1;
                MyFtmSimReadCmd.SimpleReq = 1;
                MyFtmSimReadCmd.SimIndexMode = 0;
                MyFtmSimReadCmd.SimRecNum = 0;
                MyFtmSimReadCmd.SimDataLen = MAX_SIM_LOCK_LENGTH;
                // Raised to 60000 ms just before the SIM read; the new value stays in effect for
                // every later command in this method, including the EFS calls and the cleanup.
                ReadTimeOutInMilliseconds = 60000;
                // ASCII bytes of the name plus a trailing 0 byte, so "/Simcardid" (10 characters)
                // becomes 11 bytes.
                MyFtmSimReadCmd.EfsFilename = Encoding.ASCII.GetBytes(RadioLocationFilename).ToList<byte>();
                MyFtmSimReadCmd.EfsFilename.Add((byte)0);
                status = MyFtmSimReadCmd.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command FtmSimReadCmd returned fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command FtmSimReadCmd returned nstatus of {0}", status);
                    return status;
                }

                // A bad command status sets an error code and returns it at once.
                if (MyFtmSimReadCmd.CmdStatus != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command return Command Status of {0}", MyFtmSimReadCmd.CmdStatus), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.FTMSimReadCmdFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                // Turns event reporting back off now that the SIM read has finished.
                MyEventReportControl.OperationSwitch = EventReportControl.Scheduling.OFF;
                status = MyEventReportControl.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command EventReportControl returned fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command EventReportControl returned nstatus of {0}", status);
                    return status;
                }

                // The hello is sent before any EFS file request in this method.
                status = MyEfs2DiagHello.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command Efs2DiagHello returned fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command Efs2DiagHello returned nstatus of {0}", status);
                    return status;
                }

                // Drops the first character, so "/Simcardid" is opened as "Simcardid", while the
                // SIM read and the delete use the full name. An empty name makes Remove throw and
                // ends in the general exception handler.
                String RadioLocationFilenameTemp = RadioLocationFilename.Remove(0, 1);
                MyEfs2DiagOpen.Path = Encoding.ASCII.GetBytes(RadioLocationFilenameTemp).ToList<byte>();
                MyEfs2DiagOpen.Path.Add((byte)0);
                // Opened read-only; the descriptor returned in FD is used by the read below and by
                // the close in CloseAndCleanUpEFS.
                MyEfs2DiagOpen.Mode = Efs2DiagOpen.MODE.S_IREAD;
                status = MyEfs2DiagOpen.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command Efs2DiagOpen returned nstatus of {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command Efs2DiagOpen returned nstatus of {0}", status);
                    return status;
                }

                if (MyEfs2DiagOpen.ERRNO != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command MyEfs2DiagOpen returned ERRNO of {0}", MyEfs2DiagOpen.ERRNO), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)MyEfs2DiagOpen.ERRNO;
                    parametricdata.ErrorMessage = string.Format("ftm test command MyEfs2DiagOpen returned ERRNO of {0}", MyEfs2DiagOpen.ERRNO);
                    return status;
                }

                // An FD of uint.MaxValue counts as a failed open even when ERRNO is 0; the cleanup
                // is still attempted, its result is discarded, and the open-failure code is
                // returned.
                if (MyEfs2DiagOpen.FD == uint.MaxValue)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command MyEfs2DiagOpen returned FileDescriptor of {0}", MyEfs2DiagOpen.FD), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.FTMSwitchTSNCommandMMOpenFailed47;
                    parametricdata.ErrorMessage = string.Format("ftm test command MyEfs2DiagOpen returned FileDescriptor of {0}", MyEfs2DiagOpen.FD);
                    CloseAndCleanUpEFS(MethodName, portNumber, testcommandsharp, ref parametricdata, MyEfs2DiagOpen);
                    return status;
                }

                // Reads from the start of the file; NBYTE is only the upper bound, and the actual
                // count comes back in BYTES_READ.
                MyEfs2DiagRead.OFFSET = 0;
                MyEfs2DiagRead.NBYTE = MAX_SIM_LOCK_LENGTH;  // max read value is 10  decimal so 0x0A in hex.
                MyEfs2DiagRead.FD = MyEfs2DiagOpen.FD;
                status = MyEfs2DiagRead.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command MyEfs2DiagRead returned nstatus of {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("ftm test command MyEfs2DiagRead returned nstatus of {0}", status);
                    return status;
                }
                // The device's ERRNO for the read becomes the returned status unchanged.
                if (MyEfs2DiagRead.ERRNO != 0)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command return Command Status of {0}", MyEfs2DiagRead.ERRNO), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)MyEfs2DiagRead.ERRNO;
                    parametricdata.ErrorMessage = string.Format("ftm test command return Command Status of {0}", MyEfs2DiagRead.ERRNO);
                    return status;
                }
                // Only the first BYTES_READ bytes are nibble-swapped, e.g. bytes 0x98 0x10 become
                // 0x89 0x01.
                long readBytes = (long)MyEfs2DiagRead.BYTES_READ;
                for (var i = 0; i < readBytes; i++)
                {
                    MyEfs2DiagRead.DATA[i] = SwapNibble(MyEfs2DiagRead.DATA[i]);
                }

                // Hex text with the dashes stripped, two characters per byte: 0x89 0x01 gives
                // "8901", so 10 bytes give 20 characters. The string covers every byte in DATA.
                string ReadSimID = BitConverter.ToString(MyEfs2DiagRead.DATA.ToArray()).Replace("-", "");
                // The file is closed and deleted before the ID is checked, so it is removed
                // whether or not the ID passes; a cleanup failure is returned before any check.
                status = CloseAndCleanUpEFS(MethodName, portNumber, testcommandsharp, ref parametricdata, MyEfs2DiagOpen);
                if (status != 0)
                {
                    return status;
                }
                // For example, a DATA list of 9 bytes gives 18 characters, below the default 20,
                // and fails with the length code.
                if (ReadSimID.Length < ExpectedSimLength)
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Sim length is {0} and expected to be {1}", ReadSimID.Length, ExpectedSimLength), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.FTMSimReadCmdSimIDLengthLessThanExpected;
                    parametricdata.ErrorMessage = string.Format("Sim length is {0} and expected to be {1}", ReadSimID.Length, ExpectedSimLength);
                    return status;
                }

                // An ID of exactly twenty '0' characters is rejected with its own code, though the
                // logged and stored message reuses the length wording.
                if (ReadSimID.Equals("00000000000000000000"))
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Sim length is {0} and expected to be {1}", ReadSimID.Length, ExpectedSimLength), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.FTMSIMReadReturned000;
                    parametricdata.ErrorMessage = string.Format("Sim length is {0} and expected to be {1}", ReadSimID.Length, ExpectedSimLength);
                    return status;
                }

                // Trimming comes after both checks, so the length and all-zero tests always see
                // the full hex string.
                if (NumberofEndingCharactersToExclude > 0)
                {
                    ReadSimID = ReadSimID.Remove(ReadSimID.Length - NumberofEndingCharactersToExclude);
                }
                // Stores the ID in the unit's SIM field and returns that call's status; the ID is
                // logged whether or not storing succeeded.
                status = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "SIM", ReadSimID, CfcNexTestErrorCodes.UnitDataSIMFieldMissing, ref parametricdata);
                Logger.LogMessage(LogGroup, MethodName, string.Format("Sim read from phone is {0}", ReadSimID), TraceEventType.Information, AddTimeToLogMessage);
                return status;
            }
            catch (TestCommandException ex)
            {
                // A TestCommandException from any step, not just the SIM read, maps to the
                // SIM-read-failed code and returns at once.
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.FTMSimReadCmdFailed; // Test Command Exception
                string exceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                return status;
            }
            catch (Exception ex)
            {
                // Other exceptions set UnableToCheckTDD and fall out of the try to the final
                // return below.
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised", new Object[] { }), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.UnableToCheckTDD;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            #endregion
            #endregion
            // Reached only after the general exception handler, since every other path returns
            // inside the try.
            return status;
        }
        /// <summary>
        /// Swaps the high and low four bits of a byte: 0x98 splits into low 0x8 and high 0x9, which
        /// recombine as 0x89.
        /// </summary>
        private byte SwapNibble(byte value)
        {
            byte LSB = Convert.ToByte(value & Convert.ToByte(0x0F));
            byte MSB = Convert.ToByte((value & Convert.ToByte(0xF0)) >> 4);
            return Convert.ToByte((LSB << 4) | MSB);
        }
        /// <summary>
        /// Closes the descriptor from the given open request, then deletes the file by its full
        /// RadioLocationFilename. Returns 0 only when both steps report neither a send status nor
        /// an ERRNO. The first failure sets ErrorMessage and returns its code, so a failed close
        /// means no delete is tried.
        /// </summary>
        private int CloseAndCleanUpEFS(string MethodName, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata, Efs2DiagOpen MyEfs2DiagOpen)
        {
            int status = 0;
            #region Efs2DiagClose
            Efs2DiagClose MyEfs2DiagClose = new Efs2DiagClose(); //Use Efs2DiagClose object to close the opened file.
            // The close must use the descriptor the open returned; the path is not used until the
            // delete step.
            MyEfs2DiagClose.FD = MyEfs2DiagOpen.FD;
            status = MyEfs2DiagClose.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
            if (status != 0)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command MyEfs2DiagClose returned nstatus of {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = string.Format("ftm test command MyEfs2DiagClose returned nstatus of {0}", status);
                return status;
            }
            if (MyEfs2DiagClose.ERRNO != 0)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command return Command Status of {0}", MyEfs2DiagClose.ERRNO), TraceEventType.Error, AddTimeToLogMessage);
                status = (int)MyEfs2DiagClose.ERRNO;
                parametricdata.ErrorMessage = string.Format("ftm test command return Command Status of {0}", MyEfs2DiagClose.ERRNO);
                return status;
            }
            #endregion

            #region Efs2DiagUnlink
            Efs2DiagUnlink MyEfs2DiagEfs2DiagUnlink = new Efs2DiagUnlink(); //Use Efs2DiagUnlink object to delete the EFS file.

            MyEfs2DiagEfs2DiagUnlink.Path = Encoding.ASCII.GetBytes(RadioLocationFilename).ToList<byte>(); //Assign EFS file path to the Efs2DiagUnlink object member variable Path
            MyEfs2DiagEfs2DiagUnlink.Path.Add((byte)0); //Add one extra 0 to make for a NULL terminated string.
            status = MyEfs2DiagEfs2DiagUnlink.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

            if (status != 0)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command MyEfs2DiagEfs2DiagUnlink returned nstatus of {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = string.Format("ftm test command MyEfs2DiagEfs2DiagUnlink returned nstatus of {0}", status);
                return status;
            }

            // The device's ERRNO for the delete becomes the returned status unchanged.
            if (MyEfs2DiagEfs2DiagUnlink.ERRNO != 0)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("ftm test command MyEfs2DiagEfs2DiagUnlink returned Command Status of {0}", MyEfs2DiagEfs2DiagUnlink.ERRNO), TraceEventType.Error, AddTimeToLogMessage);
                status = (int)MyEfs2DiagEfs2DiagUnlink.ERRNO;
                parametricdata.ErrorMessage = string.Format("ftm test command MyEfs2DiagEfs2DiagUnlink returned Command Status of {0}", MyEfs2DiagEfs2DiagUnlink.ERRNO);
                return status;
            }
            #endregion
            return status;
        }
    }
}
