using System;

namespace testcommandsharp
{

    /// <summary>
    /// The error codes are aggregated in a single enum. The error code offset value is a parameter of the 
    /// defined enum within TestCommandErrorCodeOffset struct and defined in the UML model.
    /// </summary>
    public enum TestCommandErrorCode
    {
        #region No Error
        /// <summary>
        /// No error occured.
        /// </summary>
		NoError = 0,
        /// <summary>
        /// Same value as NoError.
        /// </summary>
        OK = NoError,
        #endregion

        #region SEEM
		/// <summary>
		/// Every error other than NoError is negative. This block counts up by one from -9049999,
		/// so each later member is one greater than the one before it. The sequence continues
		/// unbroken through -9049859 (CommandInternalError).
		/// </summary>
		StelemStatusFailureSeemNotAllowed = -9049999,
		StelemStatusFailureSeemBadRecordNumber = -9049998,
		StelemStatusFailureSeemBadPin = -9049997,
		StelemStatusFailureSeemBadLength = -9049996,
		StelemStatusFailureSeemOtherTechnicalProblem = -9049995,
		StelemStatusFailureSpecialProcessingUnsupportedForElement = -9049994,
		StelemStatusFailureGenericSpecialProcessingFailure = -9049993,
		StelemStatusFailureWriteAccessOutofBound = -9049992,
		StelemStatusFailureSeemWriteTimeout = -9049991,
		StelemStatusFailureUnknown = -9049990,
        #endregion

        #region RDELEM
        /// <summary>
        /// RDELEM continues directly from the last SEEM value: -9049990 + 1 = -9049989.
        /// </summary>
        RDELEMStatusFailureNotAllowed = -9049989,
        RDELEMStatusFailureBadRecordNumber = -9049988,
        RDELEMStatusFailureBadPin = -9049987,
        RDELEMStatusFailureOtherTechnicalProblem = -9049986,
        RDELEMStatusFailureDataElementUnavailable = -9049985,
        RDELEMStatusFailureBadLength = -9049984,
        RDELEMStatusFailureSpecialProcessingUnsupportedForElelement = -9049983,
        RDELEMStatusFailureGenericSpecialProcessingFailure = -9049982,
        RDELEMStatusFailureReadAccessOutOfBound = -9049981,
        RDELEMStatusFailureUnknown = -9049980,
        #endregion

        #region PHASETCMD
        /// <summary>
        /// The suffixes 00 to 06 and FF are part of the names. The values themselves are still
        /// sequential: 00 is -9049979 and FF is -9049972.
        /// </summary>
        PHASETCMDStatusFailure00 = -9049979,
        PHASETCMDStatusFailure01 = -9049978,
        PHASETCMDStatusFailure02 = -9049977,
        PHASETCMDStatusFailure03 = -9049976,
        PHASETCMDStatusFailure04 = -9049975,
        PHASETCMDStatusFailure05 = -9049974,
        PHASETCMDStatusFailure06 = -9049973,
        PHASETCMDStatusFailureFF = -9049972,
        PHASETCMDStatusFailureUnknown = -9049971,
        #endregion

        #region Logging Configuration
		/// <summary>
		/// Codes are spread across regions strictly in numeric order, so region grouping does not
		/// restart the count.
		/// </summary>
		LoggingConfigurationResponseStatusErrorOfInvalidEquipmentId = -9049970,
		LoggingConfigurationUnknownResponseStatusError = -9049969,

		/// <summary>
		/// The status failed because the EquipmentIdMaskBitToSet field that is a parameter of the set log code mask command
		/// does not match the EquipmentId field passed to the LoggingConfiguration object.
		/// </summary>
		LoggingConfigurationSetLogCodeMaskBitErrorBecauseLogCodeEquipmentIdDoesNotMatchLoggingConfigEquipmentId = -9049968,

		/// <summary>
		/// The status failed because the get log code mask command returned the number of
		/// LogCodeMaskBitLength in the response which is less than the specified LogCodeMaskBitToSet that is a
		/// parameter of the set log code mask command.
		/// </summary> 
		LoggingConfigurationSetLogCodeMaskBitErrorBecauseMaskLengthIsLessThanMaskBitToSet = -9049967,
        #endregion

        #region TX SWEEP CAL
        TxSweepCalResponseFailed = -9049966,
        #endregion

        #region RF V1 NON DAL
        /// <summary>
        /// The trailing 01 to 10 in these names follow each member's place in the list. The enum
        /// values are the sequential negatives.
        /// </summary>
        ReadWriteNVResponseInternalDMSSUseError01 = -9049965,
        ReadWriteNVResponseUnrecognizableCommandError02 = -9049964,
        ReadWriteNVResponseNvMemoryIsFullError03 = -9049963,
        ReadWriteNVResponseCommandFailedError04 = -9049962,
        ReadWriteNVResponseVariableWasNotActiveError05 = -9049961,
        ReadWriteNVResponseBadParameterInCommandBlockError06 = -9049960,
        ReadWriteNVResponseItemWasReadOnlyError07 = -9049959,
        ReadWriteNVResponseItemNotDefinedForThisTargetError08 = -9049958,
        ReadWriteNVResponseFreeMemoryExhaustedError09 = -9049957,
        ReadWriteNVResponseInternalUseError10 = -9049956,
        ReadWriteNVResponseUnknownError = -9049955,
		WriteNVHasNoDataToWrite = -9049954,
        #endregion

        #region CM STATE INFO F COMMAND
		CmLogStateInfoFCommandDidNotGoIntoExpectedMode = -9049953,
        #endregion

        #region DIAGNOSTIC LOGIN CODE MATCH
        DiagnosticLogCodeMismatch = -9049952,
        #endregion

        #region BATT
        BATTTCMDStatusFailureDataElementNotAvailable = -9049951,
        #endregion

        #region FTM LOG ID MISMATCH
		FtmLogIdMismatch = -9049950,
        #endregion

        #region TURN ON
        TurnOnWaitForArrivalTimeout = -9049949,
        TurnOnConnectFail = -9049948,
        #endregion

        #region RF CAL SWEEP CAL
        TxRxFreqCalSweepCalSetupErrorBecauseOneSendListIsNull = -9049947,
        TxRxFreqCalSweepCalSetupErrorBecauseMismatchInNumberOfElementsInSendLists = -9049946,
        TxRxFreqCalSweepCalPowerStepsInvalid = -9049945,
        TxRxFreqCalSweepCalChannelsInvalid = -9049944,
        TxRxFreqCalSweepCalStepLengthInvalid = -9049943,
        #endregion

        #region GSM TX GAIN SWEEP
        GsmTxGainSweepSetupErrorBecauseOneSendListIsNull = -9049942,
        GsmTxGainSweepSetupErrorBecauseMismatchInNumberOfElementsInSendLists = -9049941,
        #endregion

        #region UNREGONIZED STATUS ERROR
        UnrecognizedStatusErrorCode = -9049940,
        #endregion

        #region WCDMA EVENT LOG ID MISMATCH
		WcdmaEventLogIdMismatch = -9049939,
        #endregion

        #region GSM EVENT LOG ID MISMATCH
        GsmEventLogIdMismatch = -9049938,        
        #endregion

        #region EGPRS TBF INDICATION TYPE MISMATCH
        EgprsTbfIndicationTypeMismatch = -9049937,
        #endregion

        #region COMMIT RF CAL TO NV
        CommitRfCalibrationToNvSetupErrorBecauseOneSendListIsNull = -9049936,
        #endregion

        #region CALIBRATE DAVGA
        CalibrateDvgaSetupErrorBecauseOneSendListIsNull = -9049935,
        #endregion

        #region CALIBRATE LNA
        CalibrateLnaSetupErrorBecauseOneSendListIsNull = -9049934,        
        #endregion

        #region CALIBRATE IM2
        CalibrateIM2SetupErrorBecauseOneSendListIsNull = -9049933,      
        #endregion

        #region CALIBRATE INTELLICEIVER
        CalibrateIntelliceiverSetupErrorBecauseOneSendListIsNull = -9049932,
        #endregion

        #region CalStateVariable Is Not Set
        CalibrationStateVariableIsNotSet = -9049931,
        #endregion

        #region DEVICE NOT FOUND
        DeviceNotFound = -9049930,
        #endregion

        #region CONNECTION TO DEVICE FAILED
        ConnectionToDeviceFailed = -9049929,
        #endregion

        #region DISCONNECT TO DEVICE FAILED
		DisconnectionFromDeviceFailed = -9049928,
        #endregion

        #region HDET
        /// <summary>
        /// The name states that a large HDET count would break a later cast. This code reports that
        /// case before the cast happens.
        /// </summary>
        NumberOfHdetsTooBigAndWillCauseCastingError = -9049927,        
        #endregion

        #region NV ITEM MISMATCH
		NVItemMismatchOnResponse = -9049926,
        #endregion

        #region EFS SYNC
		EfsSyncNoWaitResponseError = -9049925,
		EfsSyncGetStatusResponseError = -9049924,
		EfsSyncDidNotComplete = -9049923,
        #endregion

        #region RF NV READ/WRITE
		RfNvReadFailedDueToResponseErrorCodeOfReadFailed = -9049922,
		RfNvReadFailedDueToResponseErrorCodeOfInactiveNvItem = -9049921,
        RfNvWriteFailed = -9049920,
        #endregion

        #region APT
        FirstSweepDataIsMissingBeforeEnablingApt = -9049919,
        #endregion

        #region TX LINEARIZER CAL DATA
		LoadTxLinearizerCalDataCommandFormatError = -9049918,
		LoadTxLinearizerCalDataCommandFailure = -9049917,
        #endregion

        #region TX FREQCOMP CAL DATA
		LoadTxFreqcompCalDataCommandFormatError = -9049916,
		LoadTxFreqcompCalDataCommandFailure = -9049915,
        #endregion

        #region WCDMA NON SIGNALING
		ConfigAndExecSweepPacketSetupError = -9049914,
        #endregion

        #region GSM TX ENV/DC/CS SWEEP SETUP ERROR
		GsmTxEnvDcCsSweepSetupErrorBecauseOneSendListIsNull = -9049913,
		GsmTxEnvDcCsSweepSetupErrorBecauseMismatchInNumberOfElementsInSendLists = -9049912,
        #endregion

        #region EFS READ
		EfsReadDidNotReceiveAtLeast20Bytes = -9049911,
		EfsReadBYTES_READIsEqualToZero = -9049910,
        #endregion

        #region EVENT RESPONSE
        EventResponseIsLessThenSpecfiedLength = -9049909,
        EventIDPayloadDataIsUndefined = -9049908,
        EventIDTimeDataIsUndefined = -9049907,
        GSdiDiagEventPayloadLengthTooShort = -9049906,
        #endregion

        #region EVENT ID PAYLOAD IS UNDEFINED
        /// <summary>
        /// This member is separate from EventIDPayloadDataIsUndefined (-9049908). The two differ
        /// only in the case of "Load", and each has its own value.
        /// </summary>
        EventIDPayLoadDataIsUndefined = -9049905,
        #endregion

        #region GSDI DIAG EVENT
		GSdiDiagEventPayloadStatusFailed = -9049904,
		GSdiDiagEventPayloadTransactiuonIdDoesNotMatch = -9049903,
		GSdiDiagEventDoesNotHaveALenghtOf6 = -9049902,
        #endregion

        #region EVENT ID TIME
        EventIDTimePayLoadOutOfRange = -9049901,
        EventIDTimeIndexOutOfRange = -9049900,
        #endregion

        #region FTM WLAN 
		FtmWlanCommandParameterNotSet = -9049899,
        #endregion

        #region AUDIO ACTION
        AudioActionNotSet = -9049898,
        #endregion

        #region GPS
        GPSCommandReturnedFailure = -9049897,
        #endregion

        #region SELF TEST
		SelfTestLimitLengthMismatch = -9049896,
		ReportListLengthMismatch = -9049895,
		ReportReturnedIncorrectDataSize = -9049894,
        #endregion

        #region TouchscreenFirmwareDownloadFailed
        TouchscreenFirmwareDownloadFailed = -9049893,
        #endregion

        #region TDSCDMA NON-SIGNALING
        TdscdmaWaitForEventFailed = -9049892,
        #endregion

        #region SEQUENCER
        FtmSequencerQueueIsEmpty = -9049891,
        #endregion

        #region VERIFICATION SWEEP
        VerificationSweepFieldNameDoesNotExistInVfsFile = -9049890,
        VerificationSweepDataTableTotalStepsLessThanSpecified = -9049889,
        VerificationSweepDataTableHasNotBeenLoaded = -9049888,
        #endregion

        #region WAIT FOR QUEUED COMMAND RESPONSES
        CoundNotFindQueuedCommandResponsesAssociatedFtmSequencerFtmLog = -9049887,
        #endregion

        #region QUALCOMM LOGGING FTM LOG COMMAND ID MISMATCH
        FtmSequencerFtmLogCommandIdMismatch = -9049886,
        #endregion
        #region   WCDMA NON SIGNALING EVENT MODULE

        /// <summary>
        /// This region keeps the sequential numbering. Its members run from -9049885 to -9049880.
        /// </summary>
        WcdmaNonSignalingEventGenericFailure = -9049885,

        /// <summary>
        /// The self enabled event from the UMTS module was not achieved within the timeout.  
        /// </summary>
        WcdmaNonSignalingEventWasNotAchievedWithinTimeout = -9049884,
        WcdmaNonSignalingEventStatusFailed = -9049883,

        /// <summary>
        /// common.dll: wcdma.dll: event.cs: Wcdma.dll wcdma_acquire_cell test command returned a "status" value of false parameter.
        /// </summary>
        WcdmaAcquireCellFailedDueToEventResponseStatusFailure = -9049882,

        /// <summary>
        /// common.dll: wcdma.dll: event.cs: Wcdma.dll wcdma_rmc_handoff test command returned a "status" value of false parameter.
        /// </summary>
        WcdmaRmcHandoffStatusFailedDueToEventResponseStatusFailure = -9049881,

        /// <summary>
        /// common.dll: wcdma.dll: event.cs: Wcdma.dll wcdma_start_layer1 test command returned a "status" value of false parameter.
        /// </summary>
         WcdmaStartLayer1FailedDueToEventResponseStatusFailure = -9049880,
        #endregion

        #region P2k XPT packet errors
        /// <summary>
        /// P2k returned the Error code defined in the XPT packet
        /// </summary>
        ErrorCodeReturnedFromXptPacket = -9049879,
        #endregion

        /// <summary>
        /// This is used if you pass opcodes into the external status bar's set async command method that are
        /// not GPIB.
        /// </summary>
        EscInvalidOpcodeCombination = -9049878,
        /// <summary>
        /// This is used if you ask the GPIB response parser class to parse response data from the 
        /// other device communicating with it over GPIB, but it cannot parse it correctly.
        /// 
        /// The format of the data it was expecting needs to match up with what's being specified
        /// in the GPIB Response Parser Instruction object, as that's what currenty dictates
        /// how it parses responses.
        /// </summary>
        EscBadResponseDataParsing = -9049877,

        /// <summary>
        /// This is thrown by when a TCMD instruction has been put in, but the global variables needed
        /// to send the TCMD aren't yet initialized.
        /// </summary>
        TestCommandVariablesNotSet = -9049876,

        /// <summary>
        /// Thrown by the External status bar if you ask it to parse the data it gets back
        /// but upon attempting to, found it doesn't have at least 2 bytes to read.
        /// 
        /// All responses have 2 bytes in this list as a minimum.
        /// </summary>
        EscReturnedInsufficientData = -9049875,

        /// <summary>
        /// The count continues by one through here: -9049874, then -9049873 for
        /// InvalidParameterSentForCommand.
        /// </summary>
        DigitalTvChannelOutOfRange = -9049874,


			/// <summary>
		/// When asked to parse a response, this error is thrown
		/// if the data buffer is not long enough to cover the byte
		/// ranges of the parameters.
		/// </summary>
		InvalidParameterSentForCommand = -9049873,

        /// <summary>
        /// Verifies if DiagnosticOpCode and the command code that is embedded in the event response 
        /// payload are equal, and return this error if they are not.
        /// </summary>
        BluetoothDiagnosticLogEventCodeOrCommandOpCodeMismatch = -9049872,

        NoBluetoothPacketsRecieved = -9049871,

        QualcommSetModeBandDoesNotHaveModeIdEnum = -9049870,

        QualcommEscV4ParameterError = -9049869,

        QualcommWlanTlvCommandExecutionFailedDueToIoctlFailure = -9049868,


        QualcommWlanTlvCommandExecutionFailedDueToSocketFailure = -9049867,


        QualcommWlanTlvCommandExecutionFailedDueToUnrecognizedFtmCommandFailure = -9049866,


        QualcommWlanTlvCommandExecutionFailedDueToUnknownFailure = -9049865,


        QualcommWlanTlvCommandUnsupportedParameterCode = -9049864,


        QualcommWlanTlvRxStatusReportNotAvailable = -9049863,


        /// <summary>
        /// Indicates an error in building the external binary command.
        /// </summary>
        EscCommandBuiltIncorrectly = -9049862,

        /// <summary>
        /// The expected event (e.g. the device's removal) did not happen in time.
        /// </summary>
        Fail = -9049861,

        /// <summary>
        /// A subsystem reply does not fit the mode configuration the command asked for (e.g. a log
        /// whose length does not match its length field).
        /// </summary>
        ModeConfigurationInvalidParameter = -9049860,

        /// <summary>
        /// The command could not handle the reply it got (e.g. an unknown packet version).
        /// </summary>
        CommandInternalError = -9049859,
        #region B A T C H   E R R O R   O F F S E T S 

        /// <summary>
        /// The batch block has its own base of -9042000, away from the sequential block above. Its
        /// sub-groups start at base + n × 256: file errors at -9041744 (+256), instruction errors
        /// at -9041488 (+512), TCMD errors at -9041232 (+768), client errors at -9040976 (+1024),
        /// variable errors at -9040720 (+1280), file descriptor errors at -9040464 (+1536) and
        /// label errors at -9040208 (+1792). Inside each sub-group, codes count up by one from its
        /// start.
        /// </summary>
        BatchErrorCodeOffset = -9042000,

        /// <summary>
        /// Generic failure.
        /// </summary> 
        BatchGenericFailure = -9041999,

        /// <summary>
        /// Memory allocation error.
        /// </summary> 
        BatchMemoryAllocationError = -9041998,

        /// <summary>
        /// Batch file was HALTED.
        /// </summary> 
        BatchFileHalted = -9041997,

        /// <summary>
        /// File does not exist.
        /// </summary> 
        BatchFileDoesNotExist = -9041744,

        /// <summary>
        /// Error writing log file.
        /// </summary> 
        BatchLogFileWriteError = -9041743,

        /// <summary>
        /// Error closing file.
        /// </summary> 
        BatchFileCloseError = -9041742,

        /// <summary>
        /// Error closing log file.
        /// </summary> 
        BatchLogFileCloseError = -9041741,

        /// <summary>
        /// Error opening file.
        /// </summary> 
        BatchFileOpenError = -9041740,

        /// <summary>
        /// Error closing log file.
        /// </summary> 
        BatchLogFileCloseError2 = -9041739,

        /// <summary>
        /// Error reading file.
        /// </summary> 
        BatchFileReadError = -9041738,

        /// <summary>
        /// Error seeking in  file.
        /// </summary> 
        BatchFileSeekError = -9041737,

        /// <summary>
        /// Invalid command (syntax error).
        /// </summary> 
        InvalidBatchInstructionFound = -9041488,

        /// <summary>
        /// Instruction must be at least BATCH_INSTRUCTION_HDR_LENGTH bytes, reserved field.
        /// </summary> 
        BatchInstructionTooShort = -9041487,

        /// <summary>
        /// The header type is incorrect, for Batch file. 
        /// </summary> 
        BatchFileHeaderTypeIncorrect = -9041486,

        /// <summary>
        /// The header version is incorrect for Batch file. 
        /// </summary> 
        BatchFileHeaderVersionIncorrect = -9041485,

        /// <summary>
        /// Recursion is not suppoted.
        /// </summary> 
        BatchFileRecursionMaxReached = -9041484,

        /// <summary>
        /// The header length is too big. 
        /// </summary> 
        BatchInvalidHeaderLength = -9041483,

        /// <summary>
        /// Invalid number of arguments to instruction. 
        /// </summary> 
        BatchInvalidNumberOfArguments = -9041482,

        /// <summary>
        /// Invalid argument to instruction. 
        /// </summary> 
        BatchArgumentInvalid = -9041481,

        /// <summary>
        /// Command unsuccessful on call TCMD instruction.
        /// </summary> 
        BatchTCMDResponseIndicatesFailure = -9041232,

        /// <summary>
        /// Communications response timeout on TCMD intruction.
        /// </summary> 
        BatchTCMDResponseTimeout = -9041231,

        /// <summary>
        /// Failed to send TCMD instruction.
        /// </summary> 
        BatchSendingTCMDFailed = -9041230,

        /// <summary>
        /// BATCH_FAILED_PARSING_TCMD_RESPONSE.
        /// </summary> 
        BatchFailedParsingTCMDResponse = -9041229,

        /// <summary>
        /// Message length too short (<size of struct>).
        /// </summary> 
        BatchClientRequestTooShort = -9040976,

        /// <summary>
        /// Client requested Batch functionality in wrong state.
        /// </summary> 
        InvalidBatchState = -9040975,

        /// <summary>
        /// Attempt to load non-allowed variable name.
        /// </summary> 
        BatchIllegalVariableNameAccessed = -9040720,

        /// <summary>
        /// Attempt to load variable before declaration with value.
        /// </summary> 
        BatchVariableUndefined = -9040719,

        /// <summary>
        /// Invlaid variable reference: -positive invalid.
        /// </summary> 
        BatchVariableReferenceOutOfBounds = -9040718,

        /// <summary>
        /// Variable has already been declared.
        /// </summary> 
        BatchVariableAlreadyDeclared = -9040717,

        /// <summary>
        /// Invalid variable size.
        /// </summary> 
        BatchInvalidVariableSize = -9040716,

        /// <summary>
        /// Trying to set reserved variable.
        /// </summary> 
        BatchTriedToSetValueOfReservedVariable = -9040715,

        /// <summary>
        /// Bad file descriptor number in call.
        /// </summary> 
        BatchFileDescriptorNotFound = -9040464,

        /// <summary>
        /// Invalid file descriptor header version .
        /// </summary> 
        BatchFileDescriptorHeaderVersionInvalid = -9040463,

        /// <summary>
        /// Illegal label name.
        /// </summary> 
        BatchIllegalLabelName = -9040208,

        /// <summary>
        /// Everytime the PC instrction is GOTO or PC @goto point, it is a 'potential' of Undeclared Label.
        /// </summary> 
        BatchUndeclaredLabelName = -9040207,


        /// <summary>
        /// Label name has already been declared.
        /// </summary> 
        BatchLabelNameAlreadyDeclared = -9040206,

        /// <summary>
        /// Unsolicited response read timeout
        /// </summary> 
        BatchUnsolicitedResponseReadTimeout = -9040205,

        #endregion  BatchErrorCodeOffset
    }
}
