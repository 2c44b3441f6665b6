/*
 * Builds the result log for one device session: it turns step results into records, adds device
 * state, serial numbers, timing and named data values to each, and writes them out once at the
 * end. The constructor reads the device's starting values (flash, flex, serials, fingerprint and
 * blur, carrier) so that each later record can pair old and new values. Recipe steps call LogData
 * to store named values and AddRecordToLog for each step result; AddRecordToLog filters steps,
 * fills the record in place, and buffers a structured record and a text line. FinalizeLog, which
 * can be called once, writes the structured records to a JSON file, starts an upload thread when
 * an account exists, and appends the text lines to a monthly file. After finalization, any further
 * call to AddRecordToLog or FinalizeLog throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IMoto;
using System.Threading;

namespace PelvoMex
{
    public class PhoneUpgradeLog
    {
        /// <summary>
        /// The device is read once here, and these values are the "old" side of every record. When
        /// account is null, FinalizeLog still writes files but skips the upload.
        /// </summary>
        public PhoneUpgradeLog(AccountHandler account, IDevice device)
        {
            mAccount = account;
            mOldFlash = device.GetData(DeviceDataType.FlashVersion);
            mOldFlex = device.GetData(DeviceDataType.FlexVersion);
            mOldSerialNumber = device.SerialNumber;
			mOldSerialNumber2 = device.GetData(DeviceDataType.SerialNumber2);
            mLogSN = device.GetData(DeviceDataType.SerialToLog);

            // The status is fixed for the life of the instance. For example, an empty serial, or
            // one that starts with fourteen zeros, gives "DefaultSN".
            if (IsDefaultSerialNumber(mOldSerialNumber))
            {
                mSerialNumberStatus = "DefaultSN";
            }
            else
            {
                mSerialNumberStatus = "ProdSN";
            }
            Moto.Log.Info(TAG, string.Format("mOldSerialNumber={0} mSerialNumberStatus={1}",
                                             mOldSerialNumber, mSerialNumberStatus));

            // FindProfile caches the profile in mProfiles, so the profile branch of AddRecordToLog
            // reuses this lookup for the same device.
            DeviceProfile deviceProfile = FindProfile(device);

            mOldRoCarrier = device.GetData(DeviceDataType.RoCarrier);
            mOldCitMarketName = deviceProfile.PhoneModel; //initialize it to phone model, so it doesn't look empty in the DB

            mStationId = Moto.Rsd.GetStationDescriptor().ToId();

            // mStartTime measures the whole cycle for the last record; mLastTime measures the gap
            // between non-last records.
            mStartTime = DateTime.Now;
            mLastTime = DateTime.Now;

            string fingerprintAndBlur = device.GetData(DeviceDataType.FingerprintAndBlur);
            // The split always returns two entries, which are empty when the device reports
            // nothing.
            string[] parts = SplitFingerPrintAndBlur(fingerprintAndBlur);
            mOldFingerPrint = parts[0];
            mOldBlur = parts[1];

            // Starts empty and is filled only by LogData. The first value stored under a name is
            // the one every later record sees.
            mDataSets = new Dictionary<string, string>();
        }

        /// <summary>
        /// The passed record is changed in place and then buffered. Any exception inside the try is
        /// logged and swallowed, so that record is never buffered. For example, a null string
        /// reaching TrimStringToLength throws there.
        /// </summary>
        public void AddRecordToLog(RsdLog record, IDevice device)
        {
            // This check sits outside the try, so calling after FinalizeLog really throws to the
            // caller.
            if (mFinalized)
                throw new InvalidOperationException("PhoneUpgradeLog was finalized");

            try
            {
                // Is this step an audit step?
                bool isAuditStep = record.StepInfo.StepName.EndsWith("-Audit");

                // Error is downgraded to Failed, so every later Failed check (the filter and the
                // remembered failure) also applies to it.
                if (record.StepResult == StepResult.Error)
                {
                    // This should not happen if it is from hardware
                    record.StepResult = StepResult.Failed;
                }

                // StepInfo is replaced by a copy whose step name has the enum name added, for
                // example "FLASH" becomes "FLASH-AttentionNeeded". The error code and message are
                // set on the copy after construction so they are carried over.
                if (record.StepResult == StepResult.AttentionNeeded)
                {
                    StepInfo stepInfo = record.StepInfo;
                    stepInfo = new StepInfo(stepInfo.StepName + "-" + StepResult.AttentionNeeded, stepInfo.RecipeName, stepInfo.ApiName,
                                            stepInfo.TestCode, stepInfo.DetailedCode, stepInfo.Level2Code, stepInfo.Level1Code,
                                            stepInfo.HighLimit, stepInfo.LowLimit, stepInfo.TestValue, stepInfo.TextTestValue,
                                            record.StepInfo.UseCaseData);
                    stepInfo.ErrorCode = record.StepInfo.ErrorCode;
                    stepInfo.ErrorMessage = record.StepInfo.ErrorMessage;
                    stepInfo.UseCaseData = record.StepInfo.UseCaseData;
                    record.StepInfo = stepInfo;
                }

                // Both step names set the rooted flag from the step result: passing means "N" and
                // anything else means "Y". The ROOTED_STATUS check further down sets "Y" again for
                // a step that did not pass.
                if (record.StepInfo.StepName.Contains("ROOTED_STATUS") || record.StepInfo.StepName.Contains("VERIFY_QE_STATE"))
                {
                    mDeviceRooted = (record.StepResult == StepResult.Passed) ? "N" : "Y";
                }

                // Filter: an intermediate step that is not Failed, TestStarted or AttentionNeeded
                // and is not an audit step returns here without being buffered. The exception is
                // the two clone-recovery use cases. Passed and Cancelled steps are the usual cases
                // that return.
                if (!record.LastRecord && record.StepResult != StepResult.Failed && record.StepResult != StepResult.TestStarted
                    && !isAuditStep && record.StepResult != StepResult.AttentionNeeded)
                {
                    // A filtered step can still set the board-swap flag before returning. For
                    // example, a passing "X_NewSerialNumberOption" step sets "NewSN", and that
                    // flag is stamped on every later record.
                    if (record.StepInfo.StepName.Contains("NewSerialNumberOption"))
                    {
                        mSerialNumberFlag = "NewSN";
                    }
                    else if (record.StepInfo.StepName.Contains("SameSerialNumberOption"))
                    {
                        mSerialNumberFlag = "SameSN";
                    }
                    if (record.CurrentUseCase != UseCase.CloneRecovery && record.CurrentUseCase != UseCase.BlankPcbaCloneRecovery)
                        return;
                }

                // The old serial falls back in this order: the serial read at construction, then
                // the device's log serial, then the SerialToLog value read at construction.
                string oldSN = mOldSerialNumber;
                if (mOldSerialNumber == string.Empty)
                {
                    oldSN = device.GetLogSerialNumber();
                    if (oldSN == string.Empty)
                        oldSN = mLogSN;
                }                

                record.RSDLoginID = AccountHandler.UserName;
                record.EtokenIP = record.StepInfo.UseCaseData.HwTokenIp;
                record.WorkOrder = record.StepInfo.UseCaseData.WorkOrder;

                // Decides CFC or CIT formatting for the rest of the method. It is true when the
                // first loaded recipe creator supports the record's use case.
                bool isCfcRecipe = sCfcRecipeCreators[0].SupportedUseCases.Contains(record.CurrentUseCase);

                // Only Passed maps to "PASS". Cancelled, TestStarted and AttentionNeeded all
                // become "FAIL".
                if (record.StepResult == StepResult.Passed)
                    record.Result = "PASS";
                else
                    record.Result = "FAIL";

                // Label examples: Cit with station type "FrontEnd" gives "CIT-FE", and "CIT-FE-M"
                // when ManualCit is "UserSelected". A CFC EF_Recovery step whose inner use case is
                // ValidateSerialNumber, with ValidationBypassed set to "ValidTAC", gives
                // "EF-ValidateSerialNumber-T".
                string useCaseString = record.CurrentUseCase.ToString();
                if (!isCfcRecipe)
                {
                    if (record.CurrentUseCase == UseCase.Cit)
                    {
                        if ("frontend".Equals(record.StepInfo.UseCaseData.CitStationType, StringComparison.InvariantCultureIgnoreCase))
                            useCaseString = "CIT-FE";
                        else if ("backend".Equals(record.StepInfo.UseCaseData.CitStationType, StringComparison.InvariantCultureIgnoreCase))
                            useCaseString = "CIT-BE";
                    }
                    // The ContainsKey guard comes first because the dictionary indexer throws
                    // KeyNotFoundException for a missing key.
                    if ((mDataSets.ContainsKey("ManualCit")) && (mDataSets["ManualCit"] == "UserSelected"))
                        useCaseString += "-M";
                }
                else
                {
                    var useCase = record.CurrentUseCase;
                    if (record.CurrentUseCase == UseCase.EF_Recovery)
                    {
                        // For EF_Recovery the use case that counts is the inner one from
                        // UseCaseData, so the "-T" check below tests that inner use case.
                        useCase = record.StepInfo.UseCaseData.UseCaseName;
                        useCaseString = "EF-" + useCase;
                    }
                    if (useCase == UseCase.ValidateSerialNumber && (mDataSets.ContainsKey("ValidationBypassed")) && mDataSets["ValidationBypassed"] == "ValidTAC")
                        useCaseString += "-T";
                }

                record.OperationType = useCaseString;
                record.OperationType = string.Empty;
                record.UseCase = useCaseString;
                // NameExtension is added only to UseCase.
                if (mDataSets.ContainsKey("NameExtension"))
                {
                    record.UseCase += mDataSets["NameExtension"];
                }

                // this field has different meaning in CIT and CFC, in Cit, record still fill in error code as we don't have error data line.
                if (!record.LastRecord && isCfcRecipe)
                    record.FailureCode = TrimStringToLength("CFCError:" + record.StepInfo.ErrorCode, EXTRA_FIELD_WIDTH);
                else
                {
                    // This path covers CIT records and every last record. FailureCode comes from
                    // CITErrorDescription or stays empty, and ErrorDescription can overwrite it
                    // further down.
                    string citErrorDescription = string.Empty;
                    if (mDataSets.ContainsKey("CITErrorDescription"))
                    {
                        citErrorDescription = TrimStringToLength(mDataSets["CITErrorDescription"], EXTRA_FIELD_WIDTH);
                    }
                    record.FailureCode = citErrorDescription;                    
                }

                // Both fields are reset first, so any branch below that sets neither leaves them
                // empty.
                record.CITTestName = string.Empty;
                record.ResultDescription = string.Empty;
                if (!record.LastRecord)
                {
                    if (isCfcRecipe)
                    {
                        //parse the actual message from errormessage to first carriage return
                        int errorMessageEnd = record.StepInfo.ErrorMessage.IndexOf('\n');
                        string errorMessage;
                        if (errorMessageEnd > 0)
                        {
                            errorMessage = record.StepInfo.ErrorMessage.Substring(0, errorMessageEnd);
                            errorMessage = errorMessage.Replace("\r", string.Empty).Trim();
                        }
                        else
                        {
                            errorMessage = record.StepInfo.ErrorMessage.Trim();
                        }
                        record.ResultDescription = TrimStringToLength(errorMessage, NORNAL_FIELD_WIDTH);
                        record.CITTestName = TrimStringToLength(record.StepInfo.StepName, NORNAL_FIELD_WIDTH);
                    }
                    else
                    {
                        record.ResultDescription = TrimStringToLength(record.StepInfo.StepName, NORNAL_FIELD_WIDTH);
                    }

                    // Remembers failure details for the last record. Each Failed or
                    // AttentionNeeded step overwrites them, so the latest one wins. Cancelled
                    // counts only while nothing has been remembered yet, so a later cancel cannot
                    // hide an earlier failure. Blank DynamicError leaves the previous dynamic data
                    // in place.
                    if (record.StepResult == StepResult.Failed || record.StepResult == StepResult.AttentionNeeded ||
                        (record.StepResult == StepResult.Cancelled
                         && (mLastFailedStep == string.Empty && mLastFailedStepName == string.Empty &&
                             mLastFailedDynamicData == string.Empty)))
                    {
                        mLastFailedStep = record.StepInfo.StepName;
                        mLastFailedStepName = record.StepInfo.ApiName;
                        if (mDataSets.ContainsKey("DynamicError") && mDataSets["DynamicError"].Trim() != string.Empty)
                        {
                            mLastFailedDynamicData = TrimStringToLength(mDataSets["DynamicError"], EXTRA_FIELD_WIDTH);
                        }
                    }
                }
                else
                {
                    // Last record: CFC reports nothing on pass and the last failed step name
                    // otherwise. CIT reports "FinalResult", or "FinalResult-AttentionNeeded".
                    if (isCfcRecipe)
                    {
                        if (record.StepResult == StepResult.Passed)
                            record.ResultDescription = string.Empty;
                        else
                            record.ResultDescription = TrimStringToLength(mLastFailedStep, NORNAL_FIELD_WIDTH);
                    }
                    else
                    {
                        record.ResultDescription = "FinalResult";
                        if(record.StepResult == StepResult.AttentionNeeded)
                        {
                            record.ResultDescription = record.ResultDescription + "-" + record.StepResult.ToString();
                        }
                    }
                }

                string scannedSN = device.GetData(DeviceDataType.SerialNumber);
                Moto.Log.Info(TAG, "Scanned serial number " + scannedSN);

                // Scanned serial priority: the FetchedSerialNumber data value, then the device's
                // scanned serial, then oldSN. The value persists in the field, and its final value
                // names the JSON file.
                if (mDataSets.ContainsKey("FetchedSerialNumber"))
                {
                    mScannedSerialNumber = mDataSets["FetchedSerialNumber"];
                }
                else if ((scannedSN != null) && (scannedSN != String.Empty))
                {
                    mScannedSerialNumber = scannedSN;
                }
                else
                {
                    mScannedSerialNumber = oldSN;
                }

                // ValidateSerialNumber always reports the pre-run serial and ignores the fetched
                // and scanned values.
                if (record.CurrentUseCase == UseCase.ValidateSerialNumber)
                    mScannedSerialNumber = oldSN;

                string progSN = device.GetData(DeviceDataType.ProgrammedSerial);
                Moto.Log.Info(TAG, "Programmed serial number " + progSN);
                // Placeholder serials ("UNKNOWN", fifteen zeros, empty) are replaced by the
                // programmed serial only for the two programming use cases. An empty programmed
                // serial leaves the field empty.
                if (mScannedSerialNumber == "UNKNOWN" || mScannedSerialNumber == "000000000000000" || mScannedSerialNumber == String.Empty)
                {
                    if (record.CurrentUseCase == UseCase.ProgramBarcode || record.CurrentUseCase == UseCase.ProgramSerialNumber)
                    {
                        mScannedSerialNumber = progSN;
                    }
                }

                Moto.Log.Debug(TAG, "mScannedSerialNumber " + mScannedSerialNumber);

                record.MobileSerialNumber = mScannedSerialNumber;
                // The same clock reading is not reused, so these fields come from separate
                // DateTime.Now calls.
                record.ClientTimeStamp = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                // Invariant "G" gives month/day/year, a space, then hours:minutes:seconds.
                // Splitting at the first space therefore yields the date part and the time part.
                string timestamp = DateTime.Now.ToString("G", DateTimeFormatInfo.InvariantInfo);
                int divider = timestamp.IndexOf(' ');
                record.ClientTimeStampDate = timestamp.Substring(0, divider);
                record.ClientTimeStampTime = timestamp.Substring(divider + 1);
                record.OldFlashVersion = mOldFlash;

                // NewSN priority: a non-blank NewSerialNumber data value, then the programmed
                // serial, then device.SerialNumber. The ValidateSerialNumber and WiFiOta blocks
                // below can still override it.
                if (progSN != null && progSN != String.Empty)
                {
                    record.NewSN = progSN;
                }
                else
                {
                    record.NewSN = device.SerialNumber;
                }

                if (mDataSets.ContainsKey("NewSerialNumber") && mDataSets["NewSerialNumber"].Trim() != String.Empty)
                {
                    record.NewSN = mDataSets["NewSerialNumber"];
                }

                // NewSN2 is set here only when SerialOutDual holds a non-blank value; otherwise
                // the record keeps whatever it already had.
                if (mDataSets.ContainsKey("SerialOutDual") && mDataSets["SerialOutDual"].Trim() != String.Empty)
                {
                    record.NewSN2 = mDataSets["SerialOutDual"];
                }

                string flash = device.GetData(DeviceDataType.FlashVersion);
                string flex = device.GetData(DeviceDataType.FlexVersion);

                // For a passing GenericFlash, an empty version read from the device falls back to
                // the device's latest flash or flex ID.
                if (record.Result == "PASS" && record.CurrentUseCase == UseCase.GenericFlash)
                {
                    if (flash == string.Empty)
                        flash = device.LatestFlashId;
                    if(flex == string.Empty)
                        flex = device.LatestFlexId;
                }

                record.NewFlashVersion = flash;
                record.OldFlexVersion = mOldFlex;
                record.NewFlexVersion = flex;

                record.ClientVersion = "MS_" + Configurations.SoftwareVersion;

                record.WindowsSWInfo = TrimStringToLength(Utilities.GetOSInfo(), NORNAL_FIELD_WIDTH);

                String recipeFileName = string.Empty;

                // A non-empty UserCarrier means the user picked model and carrier, so those values
                // and the recipe path come from UseCaseData. Otherwise they come from the cached
                // device profile. Country is filled only in the profile branch.
                if (record.StepInfo.UseCaseData.UserCarrier != string.Empty)
                {
                    record.PhoneModel = record.StepInfo.UseCaseData.UserPhoneName;
                    record.CarrierName = record.StepInfo.UseCaseData.UserCarrier;
                    recipeFileName = record.StepInfo.UseCaseData.RecipeFileName;
                    record.Technology = record.StepInfo.UseCaseData.Technology;
                    // An empty channel ID is written as a single space rather than an empty
                    // string; the profile branch does the same.
                    record.ChannelID = record.StepInfo.UseCaseData.ChannelId == string.Empty ? " " : record.StepInfo.UseCaseData.ChannelId;

                    UseCase detectUseCase = record.CurrentUseCase;
                    if (record.CurrentUseCase == UseCase.EF_Recovery)
                    {
                        detectUseCase = record.StepInfo.UseCaseData.UseCaseName;
                    }

                    // RewritePropertyB prefers the detected model and falls back to the market
                    // name in UseCaseData when none was detected.
                    if (detectUseCase == UseCase.RewritePropertyB)
                    {
                        if (record.StepInfo.UseCaseData.DetectedModel != string.Empty)
                        {
                            record.MSMarketName = record.StepInfo.UseCaseData.DetectedModel;
                        }
                        else
                        {
                            record.MSMarketName = record.StepInfo.UseCaseData.MSMarketName;
                        }
                    }
                    else
                    {
                        record.MSMarketName = record.StepInfo.UseCaseData.MSMarketName;
                    }
                }
                else
                {
                    DeviceProfile deviceProfile = FindProfile(device);

                    record.PhoneModel = deviceProfile.PhoneName;
                    record.CarrierName = deviceProfile.Carrier;
                    record.Country = Utilities.GetCountryFromCarrierName(deviceProfile.Carrier);

                    // When the profile has no recipe entry for this use case, recipeFileName stays
                    // empty and RecipeName becomes empty.
                    if (isCfcRecipe)
                    {
                        DeviceProfile.CfcRecipe cfcRecipe;
                        if (deviceProfile.CfcUseCases.TryGetValue(record.CurrentUseCase, out cfcRecipe))
                        {
                            recipeFileName = cfcRecipe.RecipeFile;
                        }
                    }
                    else
                    {
                        DeviceProfile.CitRecipe citRecipe;
                        if (deviceProfile.CitUseCases.TryGetValue(record.CurrentUseCase, out citRecipe))
                        {
                            recipeFileName = citRecipe.UseCaseData.RecipeFileName;
                        }
                    }
                    record.Technology = deviceProfile.Technology;
                    record.ChannelID = deviceProfile.ChannelId == string.Empty ? " " : deviceProfile.ChannelId;
                    record.MSMarketName = mOldCitMarketName;
                }

                if (recipeFileName != string.Empty)
                {
                    // FileInfo.Name drops the directory part, so only the file name of the recipe
                    // path is stored.
                    System.IO.FileInfo fi = new System.IO.FileInfo(recipeFileName);
                    record.RecipeName = TrimStringToLength(fi.Name, NORNAL_FIELD_WIDTH);
                }
                else
                {
                    record.RecipeName = string.Empty;
                }

                record.NewFSGVersion = device.GetData(DeviceDataType.FSGVersion);

                record.PCHWInfo = TrimStringToLength(Utilities.GetHardwareInfo(), NORNAL_FIELD_WIDTH);

                record.OldRoCarrier = mOldRoCarrier;
                record.NewRoCarrier = device.GetData(DeviceDataType.RoCarrier);

                record.StationID = mStationId;

                if (record.StepInfo.StepName.Contains("ROOTED_STATUS") && record.StepResult != StepResult.Passed)
                {
                    mDeviceRooted = "Y";
                }
                // Rooted persists across records; it stays empty until a rooted or QE-state step
                // is seen.
                record.Rooted = mDeviceRooted;

                // The last record gets total seconds since construction. Other records get seconds
                // since the previous logged non-last record and then reset mLastTime. Steps
                // filtered out above do not reset it, so their time counts toward the next logged
                // step. Convert.ToInt32 rounds half to even, so 12.5 s gives 12.
                if (record.LastRecord)
                {
                    TimeSpan timeSpan = (DateTime.Now - mStartTime);
                    int cycleTime = System.Convert.ToInt32(timeSpan.TotalSeconds);
                    record.CycleTime = cycleTime.ToString().Replace(',', '.');
                }
                else
                {
                    TimeSpan timeSpan = (DateTime.Now - mLastTime);
                    int cycleTime = System.Convert.ToInt32(timeSpan.TotalSeconds);
                    record.CycleTime = cycleTime.ToString().Replace(',', '.');
                    mLastTime = System.DateTime.Now;
                }

                record.BoardswapFlag = mSerialNumberFlag;
                record.BoardSNStatus = mSerialNumberStatus;

                record.CITAudit = string.Empty;
                record.CITAuditLevel = string.Empty;
                if (isAuditStep)
                {
                    record.CITAudit = "Audit";
                    record.CITAuditLevel = record.StepInfo.UseCaseData.AuditLevel;
                }

                // Read again now so the new fingerprint and blur reflect the device after the
                // step; the old ones were captured at construction.
                String fingerprintAndBlur = device.GetData(DeviceDataType.FingerprintAndBlur);
                string[] parts = SplitFingerPrintAndBlur(fingerprintAndBlur);
                record.OldFingerPrint = mOldFingerPrint;
                record.NewFingerPrint = parts[0];
                record.OldBlur = mOldBlur;
                record.NewBlur = parts[1];
                record.PCBANumber = device.GetData(DeviceDataType.PCBANumber);

                // A stored ErrorDescription overrides the FailureCode set above, for CFC, CIT and
                // last records alike.
                if (mDataSets.ContainsKey("ErrorDescription"))
                {
                    record.FailureCode = TrimStringToLength(mDataSets["ErrorDescription"], EXTRA_FIELD_WIDTH);
                }

				if (mDataSets.ContainsKey("AmpModUid"))
                {
                    record.UID = TrimStringToLength(mDataSets["AmpModUid"], NORNAL_FIELD_WIDTH);
                    if (record.CurrentUseCase == UseCase.AmpMod)
                    {
                        record.MobileSerialNumber = TrimStringToLength(mDataSets["AmpModUid"], NORNAL_FIELD_WIDTH);
                    }
                }

                // For AmpMod the market name is replaced by the stored mod type, or "NO_MOD" when
                // none was logged. This overrides the market name chosen above.
                if (record.CurrentUseCase == UseCase.AmpMod)
                {
                    if (mDataSets.ContainsKey("AmpModType"))
                    {
                        record.MSMarketName = TrimStringToLength(mDataSets["AmpModType"], NORNAL_FIELD_WIDTH);
                    }
                    else
                    {
                        record.MSMarketName = "NO_MOD";
                    }
                }

                record.TrackID = device.GetData(DeviceDataType.TrackID);

                // Second serial priority: a non-blank SerialInDual data value, then the device's
                // SerialNumber2. If both are empty, SerialNumber3 is used when it differs from the
                // primary serial, and MEID is used when it does not.
                String sn2 = String.Empty;
                if (mDataSets.ContainsKey("SerialInDual") && mDataSets["SerialInDual"].Trim() != String.Empty)
                {
                    sn2 = mDataSets["SerialInDual"];
                }
                else
                {
                    sn2 = device.GetData(DeviceDataType.SerialNumber2);
                }

                if (sn2 == String.Empty)
                {
                    string sim3Sn = device.GetData(DeviceDataType.SerialNumber3);
                    if (sim3Sn != string.Empty)
                    {
                        if (sim3Sn != device.SerialNumber)
                            sn2 = sim3Sn;
                        else
                            sn2 = device.GetData(DeviceDataType.Meid);
                    }
                }

                record.MobilSerialNumber2 = sn2;

                record.LstID = device.GetData(DeviceDataType.SimlockPasscode);

                // Order is important for many properties below
                if (record.CurrentUseCase == UseCase.ValidateSerialNumber)
                {
                    // With a stored SerialIn value, all four serial fields come from the data
                    // sets, and a missing key becomes empty. Otherwise they are read from the
                    // device, and the second scanned serial is cleared. Either way this overrides
                    // the values set above.
                    string bbvalue = GetFromDataSets("SerialIn");
                    if (bbvalue == string.Empty)
                    {
                        // recipe doesn't contain BB commands for SNs
                        record.MobileSerialNumber = device.GetData(DeviceDataType.SerialNumber);
                        record.MobilSerialNumber2 = string.Empty;
                        record.NewSN = device.SerialNumber;
                        record.NewSN2 = device.GetData(DeviceDataType.SerialNumber2);
                    }
                    else
                    {
                        // recipe contains BB commands
                        record.MobileSerialNumber = bbvalue;
                        record.MobilSerialNumber2 = GetFromDataSets("SerialInDual");
                        record.NewSN = GetFromDataSets("SerialOut");
                        record.NewSN2 = GetFromDataSets("SerialOutDual");
                    }
                }

                // The device's second serial is kept unless IsDefaultSerialNumber flags it (empty,
                // a listed prefix, or the default MSN); in that case the stored SerialOutDual
                // value is used.
                if (record.CurrentUseCase == UseCase.ProgramDualSerialNumber)
                {
                    string serialOutDual = device.GetData(DeviceDataType.SerialNumber2);
                    if (IsDefaultSerialNumber(serialOutDual))
                    {
                        serialOutDual = GetFromDataSets("SerialOutDual");
                    }
                    record.NewSN2 = serialOutDual;
                }

                // For Wifi OTA, we have to be explicit source for NewSN as well.
                if (record.CurrentUseCase == UseCase.WiFiOta)
                {
                    record.MobileSerialNumber = device.GetData(DeviceDataType.SerialNumber);
                    record.MobilSerialNumber2 = device.GetData(DeviceDataType.SerialNumber2);
                    record.NewSN = device.GetData(DeviceDataType.SerialNumber);
                    record.NewSN2 = device.GetData(DeviceDataType.SerialNumber2);
                }

                // RemoteUSB is written only when the integrity check fails; otherwise the record's
                // existing value is kept.
                if (!Moto.Security.IntegrityCheck())
                {
                    record.RemoteUSB = "YES";
                }

                PopulateImeiFields(record);

                // The last record carries the API name and dynamic data of the most recent
                // remembered failure. Both are empty when nothing failed.
                if (record.LastRecord)
                {
                    record.StepName = mLastFailedStepName;
                    record.DynamicData = mLastFailedDynamicData;
                }
                else
                {
                    record.StepName = record.StepInfo.ApiName;
                    if (mDataSets.ContainsKey("DynamicError") && mDataSets["DynamicError"].Trim() != string.Empty)
                    {
                        record.DynamicData = TrimStringToLength(mDataSets["DynamicError"], EXTRA_FIELD_WIDTH);
                    }
                }

                // CFC has no last record
                if (record.LastRecord || !isCfcRecipe)
                {
                    // For a CFC use case only a record flagged LastRecord is buffered, even though
                    // intermediate CFC records were fully built above. The structured record and
                    // the text line are added together, so the two lists stay the same length.
                    mRecords.Add(record.ToUpgradeRecordDef());
                    mLocalRecords.Add(record.ToString());
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, string.Format("Exception in AddRecordToLog() - Error message: {0}", ex.Message));
                Moto.Log.Error(TAG, ex.StackTrace);
            }
        }
        /// <summary>
        /// The first value for a name wins; a later call with the same name is ignored. For
        /// example, a DynamicError logged by an early step stays in effect for every later record.
        /// </summary>
        public void LogData(string name, string value)
        {
            if (!mDataSets.ContainsKey(name))
            {
                mDataSets.Add(name, value);
            }
        }

        // Not thread safe.
        private IMoto.DeviceProfile FindProfile(IMoto.IDevice device)
        {
            if (!mProfiles.ContainsKey(device))
            {
                mProfiles[device] = Moto.Rsd.LookupDeviceProfile(device);
            }

            return mProfiles[device];
        }

        /// <summary>
        /// The flag is set before the try, so a failed write still leaves the log finalized. After
        /// that, any further AddRecordToLog or FinalizeLog call throws.
        /// </summary>
        public void FinalizeLog()
        {
            Moto.Log.Info(TAG, "Start FinalizeLog...");

            if (mFinalized)
                throw new InvalidOperationException("PhoneUpgradeLog was finalized");

            mFinalized = true;

            try
            {
                // The name embeds the current time and a sequence number. It is computed once and
                // handed to the upload thread so that both refer to the same file.
                String logFileName = GetJsonLogFileName();

                String jsonLogFile = Configurations.PhoneLogPath;
                String jsonLogFileName = Path.Combine(jsonLogFile, logFileName);

                UpgradeLogDef upgradeLog = new UpgradeLogDef();
                upgradeLog.UpgradeLog = mRecords.ToArray();
                string contents = Moto.Serialize.DumpString(upgradeLog);
                // The JSON file is written before the upload starts. The upload deletes it only on
                // success, so a failed upload leaves the file on disk.
                File.WriteAllText(jsonLogFileName, contents, Encoding.UTF8);

                // Minimize any risk of memory leak
                mRecords.Clear();

                if (mAccount == null)
                {
                    Moto.Log.Info(TAG, "Cannot upload repair log (not logged in)");
                }
                else
                {
                    // The thread is started and not joined, so FinalizeLog returns without waiting
                    // for the upload.
                    Thread uploadThread = new Thread(delegate() { UploadUpgradeLog(logFileName); });
                    uploadThread.Start();
                }

                Moto.Log.Info(TAG, "Start appends the records to local UpgradeLogs file...");

                // appends the records to local UpgradeLogs file
                lock (sSharedLock)
                {
                    using (StreamWriter sw = File.AppendText(Path.Combine(jsonLogFile, GetMonthlyLogFileName())))
                    {
                        foreach(string line in mLocalRecords)
                        {
                            sw.WriteLine(line);
                        }
                    }

                    // Minimize any risk of memory leak
                    mLocalRecords.Clear();
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, "Exception in FinalizeLog() error: " + ex.Message);
                Moto.Log.Error(TAG, ex.StackTrace);
            }
        }

        /// <summary>
        /// The number is formatted to four digits before the increment, and the counter is static,
        /// so it is shared by all instances. After 9999 it wraps to 1. For example, scanned serial
        /// " ABC " and sequence 1 give "RSDNC_ABC_&lt;yyyyMMddHHmmss&gt;-0001_Log.json".
        /// </summary>
        string GetJsonLogFileName()
        {
            string sequeceString = mSequenceNumber.ToString("D4");
            if (++mSequenceNumber == 10000)
            {
                mSequenceNumber = 1;
            }
            return "RSDNC_" + mScannedSerialNumber.Trim() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + sequeceString + "_Log.json";
        }

        string GetMonthlyLogFileName()
        {
            // The month is padded to two digits, so March gives "_03_", and a new file starts each
            // calendar month.
            return DateTime.Now.Year + "_" + DateTime.Now.Month.ToString("00") + "_MS.txt";
        }

        /// <summary>
        /// Null or empty counts as default. Otherwise the serial is compared against each listed
        /// prefix, ignoring case, so a lowercase "ffffffffffffff..." matches. Only an exact match
        /// is accepted for the MSN default.
        /// </summary>
        private bool IsDefaultSerialNumber(string serialNumber)
        {
            if (serialNumber == null || serialNumber == string.Empty)
                return true;

            foreach (string toMatch in sDefaultSerialNumbers)
            {
                if (serialNumber.ToLowerInvariant().StartsWith(toMatch.ToLowerInvariant()))
                    return true;
            }

            return sDefaultMsn == serialNumber;
        }

        /// <summary>
        /// The "Blur" search is case-sensitive. "abcBlur_x" splits into "abc" and "Blur_x"; a value
        /// starting with "Blur" is all blur; a value without the marker is all fingerprint. Both
        /// parts are then trimmed to the long field width.
        /// </summary>
        private string[] SplitFingerPrintAndBlur(string fingerprintAndBlur)
        {
            string[] parts = new string[] { string.Empty, string.Empty };
            if (fingerprintAndBlur != null && fingerprintAndBlur != String.Empty)
            {
                int index = fingerprintAndBlur.IndexOf("Blur");
                if (index > 0)
                {
                    parts[0] = fingerprintAndBlur.Substring(0, index);
                    parts[1] = fingerprintAndBlur.Substring(index);
                }
                else if (index == 0)
                {
                    parts[1] = fingerprintAndBlur;
                }
                else
                {
                    parts[0] = fingerprintAndBlur;
                }

                parts[0] = TrimStringToLength(parts[0], LONG_FIELD_WIDTH);
                parts[1] = TrimStringToLength(parts[1], LONG_FIELD_WIDTH);
            }
            return parts;
        }

        /// <summary>
        /// Runs on the thread started by FinalizeLog. Its exceptions are caught and logged here,
        /// since nothing joins the thread to observe them.
        /// </summary>
        private void UploadUpgradeLog(string logName)
        {
            try
            {
                String jsonLogFile = Configurations.PhoneLogPath;
                String jsonLogFileName = Path.Combine(jsonLogFile, logName);

                bool is5minuteCutOff;
                Moto.Log.Info(TAG, "Start to upload Upgrade log(RSD server Log/BigQuery Log) for " + jsonLogFileName);
                ErrorCode srpResult = mAccount.SrpOperation.UploadLogRealTime(jsonLogFile, logName, "Repairlog", out is5minuteCutOff);

                if (srpResult == ErrorCode.SUCCESS)
                {
                    Moto.Log.Info(TAG, "Upgrade log(RSD server Log/BigQuery Log) uploaded successfully");
                    System.IO.File.Delete(jsonLogFileName);
                }
                else
                {
                    Moto.Log.Info(TAG, "Fail to upload upgrade log " + logName);
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, "Exception in UploadUpgradeLog() error: " + ex.Message);
                Moto.Log.Error(TAG, ex.StackTrace);
            }
        }

        /// <summary>
        /// Commas are replaced with dashes before the length check. Overlong values keep their tail
        /// when the original contains "LimitCheck" and their head otherwise. For example, with len
        /// 5 "a,bcdefg" gives "a-bcd". A null s throws a NullReferenceException.
        /// </summary>
        private string TrimStringToLength(string s, int len)
        {
            string newStr = s.Replace(',', '-');

            if (newStr.Length > len)
            {
                if (s.Contains("LimitCheck"))
                {
                    newStr = newStr.Substring(newStr.Length - len);
                }
                else
                {
                    newStr = newStr.Substring(0, len);
                }
            }

            return newStr;
        }

        /// <summary>
        /// A missing key gives an empty string instead of throwing.
        /// </summary>
        private string GetFromDataSets(string key)
        {
            string val;
            if (!mDataSets.TryGetValue(key, out val))
            {
                val = string.Empty;
            }
            return val;
        }

        private void ValidateSerialNumber(String serialNumber)
        {
            if (serialNumber.Any(c => !((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f'))))
            {
                Moto.Log.Error(TAG, "Bad serial number: " + serialNumber);
                throw new FormatException("Bad serial number - " + serialNumber);
            }
        }

        /// <summary>
        /// Copies optional stored values into the IMEI, carrier and model fields. An absent key
        /// leaves the record's field unchanged.
        /// </summary>
        private void PopulateImeiFields(RsdLog record)
        {
            // IMEI 1 scanned
            if (mDataSets.ContainsKey("InputSerialNumber"))
            {
                record.Imei1Scanned = mDataSets["InputSerialNumber"];
            }
            // IMEI 2 Identity Database. This may have been updated by IMEI2 validation cmd.
            if (mDataSets.ContainsKey("DispatchedSn2"))
            {
                record.Imei2Ibase = mDataSets["DispatchedSn2"];
            }
            // IMEI 1 Physical SN Start: Programmed(1st) IMEI
            if (mDataSets.ContainsKey("PhysicalSnStart"))
            {
                record.Imei1PhysicalStart = mDataSets["PhysicalSnStart"];
            }
            // IMEI 2 Physical SN Start: Programmed(1st) IMEI
            if (mDataSets.ContainsKey("PhysicalSnStart2"))
            {
                record.Imei2PhysicalStart = mDataSets["PhysicalSnStart2"];
            }
            // IMEI 1 Physical SN End: Programmed(Last) IMEI
            if (mDataSets.ContainsKey("PhysicalSnEnd"))
            {
                record.Imei1PhysicalEnd = mDataSets["PhysicalSnEnd"];
            }
            // IMEI 2 Physical SN End: Programmed(Last) IMEI
            if (mDataSets.ContainsKey("PhysicalSnEnd2"))
            {
                record.Imei2PhysicalEnd = mDataSets["PhysicalSnEnd2"];
            }
            // User Selected Carrier
            if (mDataSets.ContainsKey("InputCarrier"))
            {
                record.UserSelectedCarrier = mDataSets["InputCarrier"];
            }
            // User Selected Model
            if (mDataSets.ContainsKey("InputModel"))
            {
                record.UserSelectedModel = mDataSets["InputModel"];
            }
        }

        private void LogAllSerialNumbers(UseCase useCase, IDevice device, StepResult result)
        {
            Moto.Log.Debug(TAG, string.Format("### UseCase: {0} Status: {1} - Available serial numbers:", useCase.ToString(), result.ToString()));
            Moto.Log.Debug(TAG, "### device serial number 1 (before recipe run): " + mOldSerialNumber);
            Moto.Log.Debug(TAG, "### device serial number 2 (before recipe run): " + mOldSerialNumber2);
            Moto.Log.Debug(TAG, "### device serial number 1 (after recipe run): " + device.SerialNumber);
            Moto.Log.Debug(TAG, "### device serial number 2 (after recipe run): " + device.GetData(DeviceDataType.SerialNumber2));
            Moto.Log.Debug(TAG, "### FetchedSerialNumber serial number: " + GetFromDataSets("FetchedSerialNumber"));
            Moto.Log.Debug(TAG, "### FetchedDualSerialNumber serial number: " + GetFromDataSets("FetchedDualSerialNumber"));
            Moto.Log.Debug(TAG, "### Scanned serial number: " + device.GetData(DeviceDataType.SerialNumber));
            Moto.Log.Debug(TAG, "### NewSerialNumber serial number: " + GetFromDataSets("NewSerialNumber"));
            Moto.Log.Debug(TAG, "### SerialIn serial number: " + GetFromDataSets("SerialIn"));
            Moto.Log.Debug(TAG, "### SerialInDual serial number: " + GetFromDataSets("SerialInDual"));
            Moto.Log.Debug(TAG, "### SerialOut serial number: " + GetFromDataSets("SerialOut"));
            Moto.Log.Debug(TAG, "### SerialOutDual serial number: " + GetFromDataSets("SerialOutDual"));
        }

        /// <summary>
        /// The full type name is used as the tag for every log line.
        /// </summary>
        private string TAG { get { return GetType().FullName; } }

        private AccountHandler mAccount;
        private string mOldFlash;
        private string mOldFlex;
        private string mOldSerialNumber;
        private string mOldSerialNumber2;
        private string mLogSN;
        private string mOldRoCarrier;
        private string mOldCitMarketName;
        /// <summary>
        /// Overwritten on every record that gets past the filter; the last value names the JSON
        /// file.
        /// </summary>
        private string mScannedSerialNumber;
        private string mStationId;
        private bool mFinalized;
        private string mOldFingerPrint = String.Empty;
        private string mOldBlur = String.Empty;
        private string mDeviceRooted = String.Empty;
        private string mSerialNumberFlag = String.Empty;
        private String mSerialNumberStatus = String.Empty;

        private DateTime mStartTime;
        private DateTime mLastTime;

        /// <summary>
        /// Structured records for the JSON file and text lines for the monthly file; both are
        /// cleared after they are written.
        /// </summary>
        private List<UpgradeRecordDef> mRecords = new List<UpgradeRecordDef>();
        private List<string> mLocalRecords = new List<string>();

        // these numbers are from database design document
        private const int NORNAL_FIELD_WIDTH = 50;
        private const int LONG_FIELD_WIDTH = 100;
        private const int EXTRA_FIELD_WIDTH = 256;
        /// <summary>
        /// Static, so all instances share it when appending to the monthly file.
        /// </summary>
        private static object sSharedLock = new Object();

        private Dictionary<String, String> mDataSets;

        /// <summary>
        /// Static and shared by every instance; GetJsonLogFileName keeps it between 1 and 9999.
        /// </summary>
        private static int mSequenceNumber = 1;

        /// <summary>
        /// Prefixes, compared without regard to case, that mark a serial as default.
        /// </summary>
        private static List<string> sDefaultSerialNumbers = new List<string>
        {
            "00000001123456",
            "00000000000000", "FFFFFFFFFFFFFF",
            "00499901064999",
            "00499901064000",
            "000000500000005",
            "000050000000005",
            "000000500000021"
        };
        /// <summary>
        /// Matched exactly, not as a prefix.
        /// </summary>
        private static string sDefaultMsn = "0000000000";

        private SortedList<IDevice, IMoto.DeviceProfile> mProfiles = new SortedList<IDevice, DeviceProfile>();

        /// <summary>
        /// Details of the most recent failure, set while intermediate records are processed and
        /// reported on the last record.
        /// </summary>
        private string mLastFailedStep = String.Empty;
        private string mLastFailedStepName = String.Empty;
        private string mLastFailedDynamicData = String.Empty;

        /// <summary>
        /// Loaded once for the type; only its first element is consulted to decide whether a use
        /// case is CFC.
        /// </summary>
        private static List<IRecipeCreator> sCfcRecipeCreators = Moto.LoadRecipeCreators(new List<String> { "torredex" });
    }
}
