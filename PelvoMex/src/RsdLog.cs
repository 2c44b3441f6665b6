/*
 * Builds one log record for a step and turns it into a text line or a field-only record. RsdLog
 * takes a StepInfo, a StepResult, a UseCase, a last-record flag and a log id. It copies the step's
 * limits and test value, reads the site id from configuration, and turns Failed into Warning for
 * six setup steps. Most other data is set through dozens of string properties that start out
 * empty. ToString joins them into one comma-separated line, and Equals and GetHashCode are both
 * built on that line. ToUpgradeRecordDef copies the properties into an UpgradeRecordDef, and
 * UpgradeLogDef carries an array of these records.
 */
using System;
using IMoto;

namespace PelvoMex {
    public class RsdLog {
        /// <summary>
        /// stepInfo is dereferenced right away, so it must not be null; LowLimit, HighLimit and
        /// TestValue are stored as their ToString text.
        /// </summary>
        public RsdLog(StepInfo stepInfo, StepResult result, UseCase useCase, bool lastRecord, string logId) {
            this.LastRecord = lastRecord;
            this.CurrentUseCase = useCase;
            this.StepInfo = stepInfo;
            this.StepResult = result;
            this.LoLimit = stepInfo.LowLimit.ToString();
            this.UpLimit = stepInfo.HighLimit.ToString();
            this.TestVal = stepInfo.TestValue.ToString();
            this.LocalUserUID = string.Empty;
            // Read from static configuration when the record is built, so a later change to the
            // shop id does not reach records that already exist.
            this.SiteIdentifier = Configurations.StationDescriptor.ShopId;
            this.RSDLogId = logId;

            // Exact, case-sensitive name comparisons. For example, "ScanSerialNumberSetup" with
            // Failed is stored as Warning, while "ScanSerialNumber" with Failed stays Failed. Any
            // other result is kept as given.
            if ((stepInfo.StepName == "ScanSerialNumberSetup") || (stepInfo.StepName == "FindActiveSerialNumberSetup") ||
                (stepInfo.StepName == "SwapSerialNumberSetup") || (stepInfo.StepName == "DownloadDeviceDataSetup") ||
                (stepInfo.StepName == "DownloadWhisperVectorSetup") || (stepInfo.StepName == "SetOrderInfoSetup")) {
                if (this.StepResult == StepResult.Failed) {
                    this.StepResult = StepResult.Warning;
                }
            }
        }

        public bool LastRecord { get; private set; }
        /// <summary>
        /// StepInfo and StepResult have public setters, so the constructor's Failed-to-Warning
        /// change can be overwritten later.
        /// </summary>
        public StepInfo StepInfo { get; set; }
        public StepResult StepResult { get; set; }
        public UseCase CurrentUseCase { get; private set; }


        /// <summary>
        /// ToString swaps an empty value for fifteen zeros; a null value skips that swap.
        /// </summary>
        public string MobileSerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// ToUpgradeRecordDef copies this value into the record's ClientTimeStampDate, while
        /// ToString uses the two properties below instead.
        /// </summary>
        public string ClientTimeStamp { get; set; } = string.Empty;
        /// <summary>
        /// This property and the next have no initializer, so they stay null until set; string
        /// concatenation in ToString renders null as empty text.
        /// </summary>
        public string ClientTimeStampDate { get; set; }
        public string ClientTimeStampTime { get; set; }
        public string Technology { get; set; } = string.Empty;

        public string PhoneModel { get; set; } = string.Empty;

        public string OldFlashVersion { get; set; } = string.Empty;

        public string NewFlashVersion { get; set; } = string.Empty;

        public string OldFlexVersion { get; set; } = string.Empty;

        public string NewFlexVersion { get; set; } = string.Empty;

        /// <summary>
        /// Free text, separate from the StepResult enum; nothing here derives one from the other.
        /// </summary>
        public string Result { get; set; } = string.Empty;

        public string ResultDescription { get; set; } = string.Empty;

        public string CarrierName { get; set; } = string.Empty;

        /// <summary>
        /// Copied by ToUpgradeRecordDef but not part of ToString, so it plays no part in Equals.
        /// </summary>
        public string Country { get; set; } = string.Empty;

        public string OperationType { get; set; } = string.Empty;

        public string SiteIdentifier { get; set; } = string.Empty;

        public string CycleTime { get; set; } = string.Empty;

        public string EtokenIP { get; set; } = string.Empty;

        public string CITTestName { get; set; } = string.Empty;

        public string Rooted { get; set; } = string.Empty;

        public string CITAuditLevel { get; set; } = string.Empty;

        public string CITAudit { get; set; } = string.Empty;

        public string ClientVersion { get; set; } = string.Empty;

        public string WindowsSWInfo { get; set; } = string.Empty;

        public string PCHWInfo { get; set; } = string.Empty;

        public string OldFingerPrint { get; set; } = string.Empty;

        public string NewFingerPrint { get; set; } = string.Empty;

        public string MSMarketName { get; set; } = string.Empty;

        public string RSDLoginID { get; set; } = string.Empty;

        public string StationID { get; set; } = string.Empty;

        public string OldRoCarrier { get; set; } = string.Empty;

        public string NewRoCarrier { get; set; } = string.Empty;

        public string ChannelID { get; set; } = string.Empty;

        public string FailureCode { get; set; } = string.Empty;

        public string BoardswapFlag { get; set; } = string.Empty;

        public string NewFSGVersion { get; set; } = string.Empty;

        /// <summary>
        /// A string set by callers, separate from CurrentUseCase, which the constructor sets from
        /// its UseCase argument.
        /// </summary>
        public string UseCase { get; set; } = string.Empty;

        public string RecipeName { get; set; } = string.Empty;

        public string NewSN { get; set; } = string.Empty;

        public string BoardSNStatus { get; set; } = string.Empty;

        public string WorkOrder { get; set; } = string.Empty;

        public string LocalUser { get; set; } = string.Empty;

        public string OldBlur { get; set; } = string.Empty;

        public string NewBlur { get; set; } = string.Empty;

        public string PCBANumber { get; set; } = string.Empty;

        public string UID { get; set; } = string.Empty;

        public string TrackID { get; set; } = string.Empty;

        /// <summary>
        /// The constructor overwrites this initializer and the next two with text from StepInfo,
        /// and the setters allow replacing that text.
        /// </summary>
        public string LoLimit { get; set; } = string.Empty;

        public string UpLimit { get; set; } = string.Empty;

        public string TestVal { get; set; } = string.Empty;

        public string MobilSerialNumber2 { get; set; } = string.Empty;

        public string NewSN2 { get; set; } = string.Empty;

        public string LstID { get; set; } = string.Empty;

        public string LocalUserUID { get; set; } = string.Empty;

        public string RemoteUSB { get; set; } = string.Empty;

        public string ICCID { get; set; } = string.Empty;

        public string EID { get; set; } = string.Empty;

        public string NTFScore { get; set; } = string.Empty;

        /// <summary>
        /// The constructor sets this from its logId argument.
        /// </summary>
        public string RSDLogId { get; set; } = string.Empty;

        public string FlipID { get; set; } = string.Empty;

        public string BatteryHealth { get; set; } = string.Empty;

        public string Imei1Scanned { get; set; } = string.Empty;


        public string Imei2Ibase { get; set; } = string.Empty;

        public string Imei1PhysicalStart { get; set; } = string.Empty;

        public string Imei2PhysicalStart { get; set; } = string.Empty;

        public string Imei1PhysicalEnd { get; set; } = string.Empty;

        public string Imei2PhysicalEnd { get; set; } = string.Empty;

        public string UserSelectedCarrier { get; set; } = string.Empty;

        public string UserSelectedModel { get; set; } = string.Empty;

        public string DeviceType { get; set; } = string.Empty;

        public string SalesModel { get; set; } = string.Empty;

        public string Detection { get; set; } = string.Empty;

        public string Svnkit { get; set; } = string.Empty;

        public string StepName { get; set; } = string.Empty;

        public string DynamicData { get; set; } = string.Empty;

        /// <summary>
        /// Equality compares only the text line, so StepResult, StepInfo, CurrentUseCase,
        /// LastRecord, Country and ClientTimeStamp do not count. obj must not be null, since its
        /// ToString is called. An object of any other type whose ToString gives the same line also
        /// compares equal.
        /// </summary>
        public override bool Equals(object obj) {
            return this.ToString().Equals(obj.ToString());
        }

        /// <summary>
        /// The hash comes from the same line as Equals, so the two stay consistent; each call
        /// builds the full string again.
        /// </summary>
        public override int GetHashCode() {
            return this.ToString().GetHashCode();
        }

        public override string ToString() {
            // Works on a local copy, so the property itself is never padded or cut.
            string mobileSerialNumber = this.MobileSerialNumber;
            if (mobileSerialNumber == string.Empty) {
                mobileSerialNumber = "000000000000000";
            }

            // For this one model the serial is cut to 14 characters. For example,
            // "123456789012345" becomes "12345678901234", and the zero placeholder becomes
            // fourteen zeros. A non-empty serial shorter than 14 characters makes Substring throw
            // ArgumentOutOfRangeException, and a null serial throws NullReferenceException.
            if (this.PhoneModel == "XT1028/MOTXT1028PP") {
                mobileSerialNumber = mobileSerialNumber.Substring(0, 14);
            }

            // Fixed column order, with ", " between values; values are not quoted, so a comma
            // inside a value adds a column for any reader that splits on commas. Adding or moving
            // a field here also changes what Equals and GetHashCode compare.
            return mobileSerialNumber + ", " + this.ClientTimeStampDate + ", " + this.ClientTimeStampTime + ", " +
                   this.PhoneModel + ", "

                   + this.Technology + ", " + this.OldFlashVersion + ", " + this.NewFlashVersion + ", " +
                   this.OldFlexVersion + ", " + this.NewFlexVersion + ", " + this.Result + ", " +
                   this.ResultDescription + ", "

                   + this.CarrierName + ", " + this.OperationType + ", " + this.SiteIdentifier + ", " + this.EtokenIP +
                   ", " + this.CycleTime + ", " + this.CITTestName + ", "

                   + this.Rooted + ", " + this.CITAuditLevel + ", " + this.CITAudit + ", " + this.ClientVersion + ", " +
                   this.WindowsSWInfo + ", " + this.PCHWInfo + ", "

                   + this.OldFingerPrint + ", " + this.NewFingerPrint + ", " + this.MSMarketName + ", " +
                   this.RSDLoginID + ", " + this.StationID + ", " + this.OldRoCarrier + ", "

                   + this.NewRoCarrier + ", " + this.ChannelID + ", " + this.FailureCode + ", " + this.BoardswapFlag +
                   ", " + this.NewFSGVersion + ", "

                   + this.UseCase + ", " + this.RecipeName + ", " + this.NewSN + ", " + this.BoardSNStatus + ", " +
                   this.WorkOrder + ", " + this.LocalUser + ", "

                   + this.OldBlur + ", " + this.NewBlur + ", " + this.PCBANumber + ", " + this.UID + ", " + this.TrackID +
                   ", " + this.LoLimit + ", "

                   + this.UpLimit + ", " + this.TestVal + ", " + this.MobilSerialNumber2 + ", " + this.NewSN2 + ", " +
                   this.LstID + ", " + this.LocalUserUID + ", "

                   + this.RemoteUSB + ", " + this.ICCID + ", " + this.EID + ", " + this.NTFScore + ", " +
                   this.RSDLogId + ", " + this.FlipID + ", "

                   + this.BatteryHealth + ", " + this.Imei1Scanned + ", " + this.Imei2Ibase + ", " +
                   this.Imei1PhysicalStart + ", " + this.Imei2PhysicalStart + ", " + this.Imei1PhysicalEnd + ", "

                   + this.Imei2PhysicalEnd + ", " + this.UserSelectedCarrier + ", " + this.UserSelectedModel + ", " +
                   this.DeviceType + ", " + this.SalesModel + ", " + this.Detection + ", " + this.Svnkit + ", "

                   + this.StepName + ", " + this.DynamicData;
        }

        /// <summary>
        /// Copies each string property by name, except that ClientTimeStamp goes into
        /// ClientTimeStampDate and the separate date and time properties are not copied. The serial
        /// is copied as is, without ToString's placeholder or cut. StepInfo, StepResult,
        /// CurrentUseCase and LastRecord are not carried over.
        /// </summary>
        public UpgradeRecordDef ToUpgradeRecordDef() {
            UpgradeRecordDef r = new UpgradeRecordDef {
                MobileSerialNumber = this.MobileSerialNumber,
                ClientTimeStampDate = this.ClientTimeStamp,
                Technology = this.Technology,
                PhoneModel = this.PhoneModel,
                OldFlashVersion = this.OldFlashVersion,
                NewFlashVersion = this.NewFlashVersion,
                OldFlexVersion = this.OldFlexVersion,
                NewFlexVersion = this.NewFlexVersion,
                Result = this.Result,
                ResultDescription = this.ResultDescription,
                CarrierName = this.CarrierName,
                Country = this.Country,
                OperationType = this.OperationType,
                SiteIdentifier = this.SiteIdentifier,
                CycleTime = this.CycleTime,
                EtokenIP = this.EtokenIP,
                CITTestName = this.CITTestName,
                Rooted = this.Rooted,
                CITAuditLevel = this.CITAuditLevel,
                CITAudit = this.CITAudit,
                ClientVersion = this.ClientVersion,
                WindowsSWInfo = this.WindowsSWInfo,
                PCHWInfo = this.PCHWInfo,
                OldFingerPrint = this.OldFingerPrint,
                NewFingerPrint = this.NewFingerPrint,
                MSMarketName = this.MSMarketName,
                RSDLoginID = this.RSDLoginID,
                StationID = this.StationID,
                OldRoCarrier = this.OldRoCarrier,
                NewRoCarrier = this.NewRoCarrier,
                ChannelID = this.ChannelID,
                FailureCode = this.FailureCode,
                BoardswapFlag = this.BoardswapFlag,
                NewFSGVersion = this.NewFSGVersion,
                UseCase = this.UseCase,
                RecipeName = this.RecipeName,
                NewSN = this.NewSN,
                BoardSNStatus = this.BoardSNStatus,
                WorkOrder = this.WorkOrder,
                LocalUser = this.LocalUser,
                OldBlur = this.OldBlur,
                NewBlur = this.NewBlur,
                PCBANumber = this.PCBANumber,
                UID = this.UID,
                TrackID = this.TrackID,
                LoLimit = this.LoLimit,
                UpLimit = this.UpLimit,
                TestVal = this.TestVal,
                MobilSerialNumber2 = this.MobilSerialNumber2,
                NewSN2 = this.NewSN2,
                LstID = this.LstID,
                LocalUserUID = this.LocalUserUID,
                RemoteUSB = this.RemoteUSB,
                ICCID = this.ICCID,
                EID = this.EID,
                NTFScore = this.NTFScore,
                RSDLogId = this.RSDLogId,
                FlipID = this.FlipID,
                BatteryHealth = this.BatteryHealth,
                Imei1Scanned = this.Imei1Scanned,
                Imei2Ibase = this.Imei2Ibase,
                Imei1PhysicalStart = this.Imei1PhysicalStart,
                Imei2PhysicalStart = this.Imei2PhysicalStart,
                Imei1PhysicalEnd = this.Imei1PhysicalEnd,
                Imei2PhysicalEnd = this.Imei2PhysicalEnd,
                UserSelectedCarrier = this.UserSelectedCarrier,
                UserSelectedModel = this.UserSelectedModel,
                DeviceType = this.DeviceType,
                SalesModel = this.SalesModel,
                Detection = this.Detection,
                Svnkit = this.Svnkit,
                StepName = this.StepName,
                DynamicData = this.DynamicData
            };

            return r;
        }
    }

    public class UpgradeLogDef {
        /// <summary>
        /// Array of records; null until assigned.
        /// </summary>
        public UpgradeRecordDef[] UpgradeLog;
    }

    /// <summary>
    /// Public-field copy of RsdLog's string properties, filled here only by ToUpgradeRecordDef; it
    /// has no separate time field.
    /// </summary>
    public class UpgradeRecordDef {
        public string MobileSerialNumber;


        /// <summary>
        /// Receives RsdLog.ClientTimeStamp, not RsdLog.ClientTimeStampDate.
        /// </summary>
        public string ClientTimeStampDate;

        public string Technology;

        public string PhoneModel;

        public string OldFlashVersion;

        public string NewFlashVersion;

        public string OldFlexVersion;

        public string NewFlexVersion;

        public string Result;

        public string ResultDescription;

        public string CarrierName;

        public string Country;

        public string OperationType;

        public string SiteIdentifier;

        public string CycleTime;

        public string EtokenIP;

        public string CITTestName;

        public string Rooted;

        public string CITAuditLevel;

        public string CITAudit;

        public string ClientVersion;

        public string WindowsSWInfo;

        public string PCHWInfo;

        public string OldFingerPrint;

        public string NewFingerPrint;

        public string MSMarketName;

        public string RSDLoginID;

        public string StationID;

        public string OldRoCarrier;

        public string NewRoCarrier;

        public string ChannelID;

        public string FailureCode;

        public string BoardswapFlag;

        public string NewFSGVersion;

        public string UseCase;

        public string RecipeName;

        public string NewSN;

        public string BoardSNStatus;

        public string WorkOrder;

        public string LocalUser;

        public string OldBlur;

        public string NewBlur;

        public string PCBANumber;

        public string UID;

        public string TrackID;

        public string LoLimit;

        public string UpLimit;

        public string TestVal;

        public string MobilSerialNumber2;

        public string NewSN2;

        public string LstID;

        public string LocalUserUID;

        public string RemoteUSB;

        public string ICCID;

        public string EID;

        public string NTFScore;

        public string RSDLogId;

        public string FlipID;

        public string BatteryHealth;

        public string Imei1Scanned;

        public string Imei2Ibase;

        public string Imei1PhysicalStart;

        public string Imei2PhysicalStart;

        public string Imei1PhysicalEnd;

        public string Imei2PhysicalEnd;

        public string UserSelectedCarrier;

        public string UserSelectedModel;

        public string DeviceType;

        public string SalesModel;

        public string Detection;

        public string Svnkit;

        public string StepName;

        public string DynamicData;
    }
}
