using PnPDeviceManagement;
using System.Security.Cryptography;
using System.Xml.Serialization;


namespace Pritatro.NexTestEquipment.TestSet
{
    /// <summary>
    /// This enummaintains the list of equipment codes.
    /// 
    /// The severity bits are used by Station Apps to determine how to react to the error.
    /// 0 = No Error.  
    /// 1 = Informational.  This error masking is used to flag a subordinate message which
    ///   contains more information about what caused the error.  
    ///   eg. "Session not established due to comunications error.  Call NexLogAddError with the comm error details first, and then call NexLogAddError with this to see more specific info" 
    /// 2 = Warning. *** NO LONGER USED *** design sys param values must now analog point values.  Previously, info messages to be logged could not contain spaces. 
    /// 3 = Minor error, normally not fatal, not too deadly.  eg. Noisy, or sweep outside allowable range, or limits, etc.  Station Apps can decide what to do from here.  Logging Level must be set to Verbose to see these.
    /// 4 = Fatal error.  Should stop testing and return results.
    /// </summary>
    public enum TestSetErrorCode
    {
        /// <summary>
        /// Every failure code is negative and counts down by one from -9029999, so a new code takes
        /// the next value below the last one used.
        /// </summary>
        NoError = 0,
        PreactivationInitFailed = -9029999,
        GetIdQueryFailed = -9029998,
        GetIdFailedToReturnValidNumberOfParameters = -9029997,
        EquipmentIdIsInvaild = -9029996,
        ResetTestSetFailed = -9029995,
        SetRfSignalGeneratorSignalTypeFailed = -9029994,
        SetAmFmPmModulationStateFailed = -9029993,
        SetArbModulationStateFailed = -9029992,
        SetModulationStateFailed = -9029991,
        RfSignalGeneratorSignalTypeIsNotSupportedInDriver = -9029990,
        ArbCatalogQueryFailed = -9029989,
        LoadArbWaveformIntoMemoryFailed = -9029988,
        SelectArbWaveformFailed = -9029987,
        SetRfOutputOffFailed = -9029986,
        SetRfOutputOnFailed = -9029985,
        SetRfSignalGeneratorFrequencyFailed = -9029984,
        SetAmplitudeOutputPowerFailed = -9029983,
        AssignRfCorrectionTablesToRfPortsFailed = -9029982,
        Set10MHzReferenceFailed = -9029981,
        Check10MHzReferenceQueryFailed = -9029980,
        /// <summary>
        /// The five codes that follow separate a missing reference signal from the individual
        /// internal lock failures, so the station can tell a cabling fault from a hardware fault.
        /// </summary>
        _10MHzReferenceIsMissing = -9029979,    //Cable issue normally
        _10MHzReferenceFrequencyIsUnlocked = -9029978,  //Internal hardware failure
        _10MHzReference2ndLoIsUnlocked = -9029977,  //Internal hardware error
        _10MHzReferenceIFSynthIsUnlocked = -9029976,    //Internal hardware error
        _10MHzReferenceCalOscIsUnlocked = -9029975,  //Internal hardware error
        _10MHzReferenceEven2ndClockIsUnlocked = -9029974,   //Internal hardware error
        SetStartupSettingsFailed = -9029973,
        SetRfSignalGeneratorPrimaryRfPortFailed = -9029972,
        RfPortHasNotBeenAssignedToCorrectionTable = -9029971,
        RfPathHasNotBeenAssignedToCorrectionTableBecauseRfCorrectionsHaveNotBeenLoaded = -9029970,
        ClearAllRfCorrectionsFailed = -9029969,
        GetAvailableModesFailed = -9029968,
        SetRfSignalAnalyzerSignalTypeFailed = -9029967,
        ModeInitializationFailed = -9029966,
        RfSignalAnalyzerSignalTypeIsNotSupportedInDriver = -9029965,
        RfSignalAnalyzerSignalTypeIsNotSupportedInTestSetEquipment = -9029964,
        SetRfSignalAnalyzerPrimaryRfPortFailed = -9029963,
        SetRfSignalAnalyzerFrequencyFailed = -9029962,
        ChannelToFrequencyConversionFailed = -9029961,
        SetBandwidthFailed = -9029960,
        LoadRfSignalGeneratorCorrectionsFailed = -9029959,
        LoadRfSignalAnalyzerCorrectionsFailed = -9029958,
        LoadRfCorrectionsFailedBecauseTotalRfCorrectionsDoesNotMatchTotalFrequencies = -9029957,
        ClearRfCorrectionsFailed = -9029956,
        RfSignalGeneratorRfCorrectionsAreNotLoadedForSpecificDirectionPathTechnologyAndBand = -9029955,
        RfSignalAnalyzerRfCorrectionsAreNotLoadedForSpecificDirectionPathTechnologyAndBand = -9029954,
        SetChannelPowerMeasurementFailed = -9029953,
        ReadingChannelPowerMeasurementFailed = -9029952,
        RfSignalGeneratorPrimaryRfPathHasNotBeenSet = -9029951,
        RfSignalGeneratorBandHasNotBeenSet = -9029950,
        RfSignalGeneratorFrequencyOrChannelHasNotBeenSet = -9029949,
        RfSignalGeneratorSignalTypeHasNotBeenSet = -9029948,
        RfSignalAnalyzerPrimaryRfPathHasNotBeenSet = -9029947,
        RfSignalAnalyzerBandHasNotBeenSet = -9029946,
        RfSignalAnalyzerFrequencyOrChannelHasNotBeenSet = -9029945,
        RfSignalAnalyzerSignalTypeHasNotBeenSet = -9029944,
        SetExpectedPowerFailed = -9029943,
        TimedOutAttemptingToAcquireTestSetControl = -9029942,
        TestSetEquipmentParameterIsInvalidOrMissing = -9029941,
        MeasurementIntegrityErrorSignalIsOverdriven = -9029940,
        MeasurementIntegrityErrorSignalIsUnderdriven = -9029939,
        MeasurementIntegrityErrorTriggerTimeout = -9029938,
        MeasurementIntegrityErrorAcquisitionError = -9029937,
        MeasurementIntegrityErrorSyncError = -9029936,
        TurnOnRfCorrectionTableFailed = -9029935,
        RfSignalAnalyzerSetFrequencyIsOutsideRangeOfRfCorrectionsForSetSignalTypeAndBand = -9029934,
        RfSignalGeneratorSetFrequencyIsOutsideRangeOfRfCorrectionsForSetSignalTypeAndBand = -9029933,
        SetRfSignalAnalyzerBandFailedDueToInvalidBand = -9029932,
        SetRfSignalGeneratorBandFailedDueToInvalidBand = -9029931,
        SetLteTxSignalQualityMeasurementFailed = -9029930,
        ReadingLteTxSignalQualityMeasurementFailed = -9029929,
        ReadingAclrMeasurementFailed = -9029928,
        AclrTotalOffsetFrequenciesIsGreaterThanMaxAllowed = -9029927,
        AclrTotalOffsetFrequenciesDoesNotMatchTotalOffsetBandwidths = -9029926,
        RfSignalAnalyzerBandwidthHasNotBeenSet = -9029925,
        RfSignalGeneratorModulationIsNotSupportedInDriver = -9029924,
        SetRfSignalGeneratorModulationFailed = -9029923,
        SetFmDeviationFailed = -9029922,
        SetAmDepthFailed = -9029921,
        /// <summary>
        /// Checking the reference depends on it having been set first; this code reports a check
        /// made out of order.
        /// </summary>
        CannotCheck10MHzReferenceBecause10MHzReferenceHasNotBeenSetYet = -9029920,
        /// <summary>
        /// Message uses to notify end-user that the test-equipment firmware revision is not valid for
        /// the requested operation
        /// </summary>
        EquipmentFirmwareIsInvalidForOperation = -9029919,
        SetRfSignalAnalyzerGainStateFailed = -9029918,
        SetRfSignalAnalyzerGainLevelFailed = -9029917,
        SetDisplayStateFailed = -9029916,
        SetZerocalibrationFailed = -9029915,
        InvalidNumberOfMeasuredPointsReturnedForLteEvmSpectrumFlatnessCalcualtion = -9029914,

        /// <summary>
        /// A blank line starts a new group, but the numbering carries on without a gap across
        /// groups.
        /// </summary>
        IntegrityQueryFailed = -9029913,
        MeasurementIntegrityErrorDegradedPerformance = -9029912,
        MeasurementIntegrityErrorBurstNotFound = -9029911,
        MeasurementIntegrityErrorTimingError = -9029910,
        MeasurementIntegrityErrorCarrierIncorrectOrMissing = -9029909,
        MeasurementIntegrityErrorFrequencyOutOfRange = -9029908,
        MeasurementIntegrityErrorDemodulationError = -9029907,
        MeasurementIntegrityErrorSignalTooNoisy = -9029906,
        MeasurementIntegrityErrorSlotError = -9029905,

        /// <summary>
        /// The calibration failure codes from here on each name a single cause; the unknown reason
        /// code at the end catches anything not listed.
        /// </summary>
        SetInternalCalibrationError = -9029904,
        InternalCalibrationFailedDueToDcfmZeroFailure = -9029903,
        InternalCalibrationFailedDueToIqCalibrationFailure = -9029902,
        InternalCalibrationFailedDueToTgAlignmentFailure = -9029901,
        InternalCalibrationFailedDueToRfAlignmentFailure = -9029900,
        InternalCalibrationFailedDueToIfAlignmentFailure = -9029899,
        InternalCalibrationFailedDueToLocalOscillatorAlignmentFailure = -9029898,
        InternalCalibrationFailedDueToAdcAlignmentFailure = -9029897,
        InternalCalibrationFailedDueToFmDemodulationAlignmentFailure = -9029896,
        InternalCalibrationFailedDueToRfInterferenceAtRfInputPort = -9029895,
        InternalCalibrationFailedDueToCorrectionsAreOff = -9029894,
        InternalCalibrationFailedDueToTrackingPeakNeeded = -9029893,
        InternalCalibrationFailedDueTo9kHzTo30MHzAlignmentFailure = -9029892,
        InternalCalibrationFailedDueTo30MHzTo1GHzAlignmentFailure = -9029891,
        InternalCalibrationFailedDueToCharacterizePreselectorFailure = -9029890,
        InternalCalibrationFailedDueToTemperatureDrift = -9029889,
        InternalCalibrationFailedDueToOvenTemperatureOutOfRange = -9029888,
        InternalCalibrationFailedDueToLoopbackSwitchProblem = -9029887,
        InternalCalibrationFailedDueToSourceLevelProblem = -9029886,
        InternalCalibrationFailedDueToUnknownReason = -9029885,

        /// <summary>
        /// Startup is refused until the stated internal calibration has been run.
        /// </summary>
        StartupFailedBecauseAllInternalCalibrationIsRequired = -9029884,
        StartupFailedBecauseRfInternalCalibrationIsRequired = -9029883,

        SystemErrorQueryFailure = -9029882,

        SetRfSignalGeneratorBandFailed = -9029881,
        SetLteUplinkActiveResourceBlocksFailed = -9029880,

        /// <summary>
        /// QueryFailed is a general query error; the specific query codes above are used where they
        /// apply.
        /// </summary>
        QueryFailed = -9029879,       
        MeasurementIntegrityErrorNoResultsAvailable = -9029878,
        MeasurementIntegrityErrorMeasurementUncalibrated = -9029877,
        MeasurementIntegrityErrorSignalIdCalError = -9029876,
        MeasurementIntegrityErrorNoLongCodePhaeCalError = -9029875,
        MeasurementIntegrityErrorUserCalError = -9029874,
        MeasurementIntegrityErrorCalibrationError = -9029873,
        MeasurementIntegrityErrorSourceUncalibratedError = -9029872,
        MeasurementIntegrityErrorInsufficientData = -9029871,
        MeasurementIntegrityErrorMeasureError = -9029870,
        MeasurementIntegrityErrorMemoryError = -9029869,
        MeasurementIntegrityErrorIoError = -9029868,
        MeasurementIntegrityErrorInvalidData = -9029867,
        MeasurementIntegrityErrorSettingsAlert = -9029866,
        MeasurementIntegrityErrorSettingsModified = -9029865,
        MeasurementIntegrityErrorMeasurementHasTimedOut = -9029864,
        MeasurementIntegrityErrorHardwareNotInstalledForMeasurement = -9029863,
        MeasurementIntegrityErrorHardwareError = -9029862,
        MeasurementIntegrityErrorBurstShort = -9029861,
        MeasurementIntegrityErrorCannotCorrelateWithReceivedSignal = -9029860,
        MeasurementIntegrityErrorCalibrationErrorDueToTemperature = -9029859,
        MeasurementIntegrityErrorQuestionableUplinkData = -9029858,
        MeasurementIntegrityErrorMeasurementIsNotLicensed = -9029857,

        /// <summary>
        /// This group continues the measurement integrity codes that come earlier in the enum.
        /// </summary>
        RFDirectionNotAssignedToThisRfStateTrackingObject = -9029856,
        ErrorExecutingEnhancedSequencerIISequenceInLegacyDriver = -9029855,

        MeasureChannelPowerFailed = -9029854,
        MeasureFrequencyErrorFailed = -9029853,
        MeasureTimeErrorFailed = -9029852,
        MeasureWaveformQualityFailed = -9029851,
        MeasureSplatterFailed = -9029850,
        MeasureCodeDomainPowerFailed = -9029849,
        MeasureTxRxFrequencyPowerSweepFailed = -9029848,
        TestSetDhcpNotDisabled = -9029847,
        TestBenchPcDhcpNotDisabled = -9029846,
        SetupTxRxFrequencyPowerSweepFailed = -9029845,
        MeasureDynamicPowerFailed = -9029844,
        SetRfSignalAnalyzerBandFailed = -9029843,

        SetICallProcessorBandFailedDueToInvalidBand = -9029842,
        GsmWaveformQualityInvalidModulation = -9029841,
        StationTestEquipmentIsNotProperlyRegisteredTestEquipmentInCalibrationFile = -9029840,
        TestSystemCalibrationIsOutOfDate = -9029839,
        ErrorGettingRfCorrectionsFromRfCalibratorLibrary = -9029838,
        SignalTypeIsNotSupportedInTestSetEquipment = -9029837,
        MeasureWcdmaInnerLoopPowerFailed = -9029836,
        InvalidTestApplicationLoaded = -9029835,
        CdmaSignalTypeNotSupportedOrLicensed = -9029834,
        WcdmaSignalTypeNotSupportedOrLicensed = -9029833,
        GsmSignalTypeNotSupportedOrLicensed = -9029832,
        /// <summary>
        /// The initial power condition has to be met before an inner loop power measurement is
        /// meaningful.
        /// </summary>
        WcdmaInnerLoopPowerInitialPowerNotMet = -9029831,
        ///<summary>
        /// The activation string that is passed to CMW Toolbox has not been converted for .NET yet.
        ///</summary>
        FailedToConvertParameterForCMWToolbox = -9029830,
        MeasureCdmaSignalQualityFailed = -9029829,
        SetCdmaRadioConfigurationFailed = -9029828,
        RfSignalGeneratorRfCorrectionsHaveNotBeenRegisteredForSpecificDirectionPathTechnologyAndBand = -9029827,
        RfSignalAnalyzerRfCorrectionsHaveNotBeenRegisteredForSpecificDirectionPathTechnologyAndBand = -9029826,
        RfSignalGeneratorRfCorrectionsRfPortDoesNotMatchActiveRfPort = -9029825,
        RfSignalAnalyzerRfCorrectionsRfPortDoesNotMatchActiveRfPort = -9029824,
        SetLteTddConfigurationFailed = -9029823,
        UnsupportedRfBand = -9029822,
        SetPowerControlBitsFailed = -9029821,
        SetWcdmaCodeChannelLevelsFailed = -9029820,
        SetCdmaCodeChannelLevelsFailed = -9029819,
        SetCdmaEsnFailed = -9029818,
        ReadingCdmaTxSignalQualityMeasurementFailed = -9029817,
        ReadingCdmaSplatterMeasurementFailed = -9029816,
        ReadingWcdmaAclrMeasurementFailed = -9029815,
        SetupTxSignalQualityMeasurementFailed = -9029814,
        MeasureIqDataFailed = -9029813,
        MeasureGsmEdgeTxWavformQualityFailed = -9029812,
        MeasurementIntegrityErrorMaskNotMatched = -9029811,
        SetCdmaTxSignalQualityMeasurementFailed = -9029810,
        SetWcdmaTxSignalQualityMeasurementFailed = -9029809,
        ReadingWcdmaTxSignalQualityMeasurementFailed = -9029808,
        MeasureWcdmaSignalQualityFailed = -9029807,
        WcdmaInnerLoopPowerControlSegmentToMeasureIsNotSupported = -9029806,
        MeasurementIntegrityErrorRfNotAvailableDueToIncorrectConfiguredRfInputPath = -9029805,
        MeasurementIntegrityErrorRfLevelOrFrequencyNotSettled = -9029804,
        /// <summary>
        /// This is returned when the instrument reports an integrity value that has no mapping in
        /// this enum.
        /// </summary>
        MeasurementIntegrityErrorUnrecognizedIntegrityErrorValue = -9029803,
        MeasureOrfsFailed = -9029802,
        ///<summary>
        /// One or more measurements for "Offset" did not occur during the ORFS measurement.  This should not occur.
        ///</summary>
        Orfs_Offset_Not_Measured = -9029801,
        TurningOffMeasurementsFailed = -9029800,
        SetFrequencyCouplingFailed = -9029799,
        SetGsmTxSignalQualityMeasurementFailed = -9029798,
        MeasurementConfigurationIsNotSupported = -9029797,
        MeasureGsmSignalQualityFailed = -9029796,
        SetGsmTrainingSequenceFailed = -9029795,
        InitializeCallProcessorFailed = -9029794,
        SetBroadcastChannelFailed = -9029793,
        SetBroadcastLevelFailed = -9029792,
        SetTimingAdvanceFailed = -9029791,
        SetLoopbackModeFailed = -9029790,
        SetPowerControlLevelFailed = -9029789,
        SetConnectionTypeFailed = -9029788,
        SetSlotConfigurationFailed = -9029787,
        GetCallStateFailed = -9029786,
        SetDataPatternTypeFailed = -9029785,
        SetTrafficChannelTypeFailed = -9029784,
        PageMobileFailed = -9029783,
        ReleaseMobileFailed = -9029782,
        HandoverFailed = -9029781,
        HandoverBandFailed = -9029780,
        LoopbackBerFailed = -9029779,
        SetTdscdmaCodeChannelLevelsFailed = -9029778,
        RfSignalGeneratorRfCorrectionsAreInvalid = -9029777,
        RfSignalAnalyzerRfCorrectionsAreInvalid = -9029776,
        TestEquipmentFirmwareError = -9029775,
        SetTdscdmaTxSignalQualityMeasurementFailed = -9029774,
        ReadingTdscdmaTxSignalQualityMeasurementFailed = -9029773,
        MeasureTdscdmaSignalQualityFailed = -9029772,
        SetTdscdmaConfigurationFailed = -9029771,
        SetModulatingSignalFrequencyFailed = -9029770,
        /// <summary>
        /// The verification sweep codes assume a data table has already been loaded from the sweep
        /// file.
        /// </summary>
        VerificationSweepFieldNameDoesNotExistInVfsFile = -9029769,
        VerificationSweepDataTableHasNotBeenLoaded = -9029768,
        VerificationSweepDataTableTotalStepsLessThanSpecified = -9029767,
        VerificationSweepGeneratorSetupFailed = -9029766,
        VerificationSweepAnalyzerSetupFailed = -9029765,
        FailedToReachStartPowerWindowBeforeDoingWcdmaIlpcMeasurement = -9029764,
        /// <summary>
        /// Sweep setup refuses steps of different lengths instead of trying to handle them.
        /// </summary>
        FailedMeasureTxRxFrequencyPowerSweepSetupBecauseVariableStepLengthsArePresentWhichIsNotSupported = -9029763,
        FailedMeasureTxRxFrequencyPowerSweepSetupBecauseSignalTypeIsNotSupported = -9029762,
        ListMeasurementInitiateFailure = -9029761,
        TdscdmaClosedLoopPowerControlSegmentToMeasureIsNotSupported = -9029760,
        MeasureTdscdmaClosedLoopPowerFailed = -9029759,
        FailedToReachStartPowerWindowBeforeDoingTdscdmaClpcMeasurement = -9029758,
        FailedToReachStartPowerThresholdAtBeginningOfTdscdmaClpcMeasurement = -9029757,
        FailedToReachStopPowerThresholdAtEndOfTdscdmaClpcMeasurement = -9029756,
        FailedToReachStartPowerThresholdAtBeginningOfWcdmaIlpcMeasurement = -9029755,
        FailedToReachStopPowerThresholdAtEndOfWcdmaIlpcMeasurement = -9029754,
        ListMeasurementFetchReadingsFailure = -9029753,
        ZeroCalibrationFailed = -9029752,
        /// <summary>
        /// FM license not available to set the test equipment waveform to FM.
        /// </summary>
        FailedToSetWaveformToFmBecauseFmLicenseNotAvailable = -9029751,
        /// <summary>
        /// Test equipment firmware reports an unidentified DSP error was detected.
        /// </summary>
        TestEquipmentUnidentifiedDspError = -9029750,
        /// <summary>
        /// Test equipment firmware reports the error parameter setting error detected.
        /// </summary>
        TestEquipmentParameterSettingError = -9029749,
        // Measurement Integrity Errors (Cont'd)
        MeasurementIntegrityErrorInvalidReading = -9029748,
        /// <summary>
        /// Measurement integrity codes continue here after the break in numbering order above.
        /// </summary>
        MeasurementIntegrityErrorReadingNotAvailable = -9029747,
        AbortMeasurementFailed = -9029746,
        NoSignalDetectedWithinDefinedFrequencySpanRange = -9029745,
        /// <summary>
        /// The power versus time check expects a fixed number of region values, and this code
        /// reports a query that returned a different count.
        /// </summary>
        TdscdmaPowerVsTimeRegionValuesQueryHasInvalidLength = -9029744,
        FailedTdscdmaPowerVsTimeInLeadingTransmitOffRegion = -9029743,
        FailedTdscdmaPowerVsTimeInLeadingRampingRegion = -9029742,
        FailedTdscdmaPowerVsTimeInTrailingTransmitOffRegion = -9029741,
    }

    /// <summary>
    /// Test system self test scheme
    /// </summary>
    public enum TestSetSelfTestScheme
    {
        /// <summary>
        /// Use the default self test scheme defined by the TestSet class.  In this scheme, the TestSet
        /// parameters determine the self test scheme being executed.
        /// </summary>
        Generic = 0,
        /// <summary>
        /// LTE FDD Loopback self test
        /// </summary>
        LTE_FDD_Loopback,
        /// <summary>
        /// LTE FDD BLER self test
        /// </summary>
        LTE_FDD_BLER,
        /// <summary>
        /// LTE TDD Loopback self test
        /// </summary>
        LTE_TDD_Loopback,
        /// <summary>
        /// CDMA Loopback self test
        /// </summary>
        CDMA_Loopback,
        /// <summary>
        /// WCDMA Loopback self test
        /// </summary>
        WCDMA_Loopback,
        /// <summary>
        /// CW Loopback self test
        /// </summary>
        CW_Loopback,
        /// <summary>
        /// RfCorrections self test
        /// </summary>
        RfCorrections,
        /// <summary>
        /// RFCalibrationApp self test
        /// </summary>
        RfCalibrationApp,
        /// <summary>
        /// GSM Loopback self test
        /// </summary>
        GSM_Loopback,
        /// <summary>
        ///  The measure power.
        /// </summary>
        MeasurePower,
        /// <summary>
        /// TD-SCDMA Loopback self test
        /// </summary>
        TD_SCDMA_Loopback,
        /// <summary>
        /// Radio Broadcast Generator.
        /// </summary>
        RadioBroadcastGenerator,
        /// <summary>
        /// Handles Test equipment operating in Radiated test mode.
        /// </summary>
        Radiated,
    }

    /// <summary>
    /// Tar04069 - Specifies the 3rd party library used for communicate.
    /// </summary>
    public enum ThirdPartyLibrary
    {
        /// <summary>
        /// None means no third-party library is used for communication.
        /// </summary>
        None = 0,
        AgilentN7312A2 = 1,
    }
    /// <summary>
    /// Specifies the RF port on the signal source equipment.
    /// </summary>
    public enum TxRfPort
    {
        /// <summary>
        /// The members have no explicit values, so they are numbered from 0 in declaration order
        /// and reordering them changes any stored value.
        /// </summary>
        RF_IN,
        RF_IO_1,
        RF_IO_2,
    }
    /// <summary>
    /// Specifies the configuration of the Wcdma inner-loop power control DPCH data subframe.
    /// </summary>
    public enum WcdmaDpchType
    {
        /// <summary>
        ///  Use the RMC 12.2 kbps setting
        /// </summary>
        RMC12_2kbps = 0,
        /// <summary>
        /// Use the RMC 64 kbps setting
        /// </summary>
        RMC64kbps,
        /// <summary>
        /// Use the RMC 384 kbps setting
        /// </summary>
        RMC384kbps,
    }
    /// <summary>
    /// Specifies the Wcdma inner-loop power control measurement segment.
    /// </summary>
    public enum WcdmaInnerLoopPowerSegment
    {
        /// <summary>
        /// For Wcdma Algorithm 1 or 2
        /// </summary>
        A = 0,
        /// <summary>
        /// For Wcdma Algorithm 1 or 2.
        /// </summary>
        B,
        /// <summary>
        /// For Wcdma Algorithm 1 or 2
        /// </summary>
        C,
        /// <summary>
        /// For Wcdma Algorithm 1 only.
        /// </summary>
        E,
        /// <summary>
        /// For Wcdma Algorithm 1 only.
        /// </summary>
        F,
        /// <summary>
        /// For Wcdma Algorithm 1 only.
        /// </summary>
        G,
        /// <summary>
        /// For Wcdma Algorithm 1 or 2.
        /// </summary>
        H,
    }
    /// <summary>
    /// Specifies the Wcdma power control algorithm
    /// </summary>
    public enum WcdmaPowerControlAlgorithm
    {
        /// <summary>
        /// Use Wcdma power control Algorithm 1
        /// </summary>
        Alg1 = 1,
        /// <summary>
        /// Use wcdma power control Algorithm 2
        /// </summary>
        Alg2 = 2,
    }
    /// <summary>
    /// Specifies the Wcdma power control step size
    /// </summary>
    public enum WcdmaPowerControlStepSize
    {
        /// <summary>
        /// 1dB power step
        /// </summary>
        _1dB = 1,
        /// <summary>
        /// 2dB power step
        /// </summary>
        _2dB = 2,
    }
    /// <summary>
    /// Represents the various Wcdma signal quality measurements routine measure.
    /// </summary>
    public enum WcdmaSignalQualityMeasureFlag
    {
        /// <summary>
        /// Includes Average TX Power, Maximum TX Power and Minimum TX Power measurements.
        /// </summary>
        Power = 0x0001,
        /// <summary>
        ///  Includes Frequency Error measurement
        /// </summary>
        FrequencyError = 0x0002,
        /// <summary>
        ///  Includes Error Vector Magnitude (5MHz, 10MHz and Peak) measurements.
        /// </summary>
        Evm = 0x0004,
        /// <summary>
        ///  Includes Adjacent Channel Leakage Ratio (UTRA) and (EUTRA) measurements.
        /// </summary>
        Aclr = 0x0008,
        /// <summary>
        /// Includes IQ Origin Offset measurement.
        /// </summary>
        IqImbalance = 0x0010,
        /// <summary>
        /// Includes In-phase/Quadrature Origin Offset (dBc) measurements.
        /// </summary>
        IqOriginOffset = 0x0020,
        /// <summary>
        ///  Includes IQ amplitude, IQ phase, IQ composite measurements.
        /// </summary>
        PhaseError = 0x0040,
        /// <summary>
        ///  Includes Code Domain Power Error measurement.
        /// </summary>
        CodeDomainPower = 0x0080,
        /// <summary>
        ///  Includes Data Bits and Data Errors measurements.
        /// </summary>
        Ber = 0x0100,
        /// <summary>
        /// Includes all Tx measurements.
        /// </summary>
        All = 0xffff,
    }
    /// <summary>
    /// Represents the Data Rate.
    /// </summary>
    public enum WlanDataRateType
    {
        /// <summary>
        /// Data Rate for 802.11b.
        /// </summary>
        _1Mbps = 1,
        /// <summary>
        /// Data Rate for 802.11b.
        /// </summary>
        _2Mbps_L = 2,
        /// <summary>
        /// Data Rate for 802.11b.
        /// </summary>
        _2Mbps_S = 3,
        /// <summary>
        /// Data Rate for 802.11b.
        /// </summary>
        _5p5Mbps_L = 4,
        /// <summary>
        /// Data Rate for 802.11b.
        /// </summary>
        _5p5Mbps_S = 5,
        /// <summary>
        /// Data Rate for 802.11a.
        /// </summary>
        _6Mbps = 6,
        /// <summary>
        /// Data Rate for 802.11a.
        /// </summary>
        _9Mbps = 9,
        /// <summary>
        /// Data Rate for 802.11b.
        /// </summary>
        _11Mbps_L = 10,
        /// <summary>
        /// Data Rate for 802.11b.
        /// </summary>
        _11Mbps_S = 11,
        /// <summary>
        /// Data Rate for 802.11a.
        /// </summary>
        _12Mbps = 12,
        /// <summary>
        /// Data Rate for 802.11a.
        /// </summary>
        _18Mbps = 18,
        /// <summary>
        /// Data Rate for 802.11a.
        /// </summary>
        _24Mbps = 24,
        /// <summary>
        /// Data Rate for 802.11a.
        /// </summary>
        _36Mbps = 36,
        /// <summary>
        /// Data Rate for 802.11a.
        /// </summary>
        _48Mbps = 48,
        /// <summary>
        /// Data Rate for 802.11a.
        /// </summary>
        _54Mbps = 54,
        /// <summary>
        /// Data Rate for 802.11n.
        /// </summary>
        _140Mbps = 140,
        /// <summary>
        /// Data Rate for 802.11n/ax.
        /// </summary>
        RATE_MCS_0_20 = 200,
        /// <summary>
        /// Data Rate for 802.11n/ax.
        /// </summary>
        RATE_MCS_1_20 = 201,

    }
    /// <summary>
    /// Represents the different Wlan signal type
    /// </summary>
    public enum WlanStandardType
    {
        /// <summary>
        /// Wlan 802.11a standard
        /// </summary>
        _80211a = 0,
        /// <summary>
        ///  Wlan 802.11b standard
        /// </summary>
        _80211b = 1,
        /// <summary>
        /// Wlan 802.11g standard
        /// </summary>
        _80211g = 2,
        /// <summary>
        /// wlan 802.11n standard
        /// </summary>
        _80211n = 3,
        /// <summary>
        /// Wlan 802.11ac standard
        /// </summary>
        _80211ac = 4,
        /// <summary>
        /// Wlan 802.11p standard
        /// </summary>
        _80211p = 5,
    }

    /// <summary>
    /// DeterminedByTestingMode leaves the yes or no choice to the active testing mode.
    /// </summary>
    public enum YesNoTestingMode
    {
        No,
        Yes,
        DeterminedByTestingMode,
    }

    public enum TrafficChannelType
    {
        /// <summary>
        /// Values are implicit, starting at 0 for FRV1, so new members belong at the end.
        /// </summary>
        FRV1,
        MCS1,
        MCS2,
        MCS3,
        MCS4,
        MCS5,
        MCS6,
        MCS7,
        MCS8,
        MCS9
    }
}
