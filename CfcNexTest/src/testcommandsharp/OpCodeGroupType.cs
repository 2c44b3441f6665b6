using System;

namespace testcommandsharp
{
	/// <summary>
	/// Used to distinguish the source of test commands. 
	/// </summary>
	public enum OpCodeGroupType : int
	{
        /// <summary>
        /// p2k opcode
        /// </summary>
        P2K = 16,
        /// <summary>
        /// qualcomm diagnostic opcodes
        /// </summary>
        QualcommDiagnostic = 17,
        /// <summary>
        /// common.dll test commands
        /// </summary>
        QualcommFtmRf = 18,
        /// <summary>
        /// ccommon.dll test commands
        /// </summary>
        QualcommFtmCdmaRf = 19,
        /// <summary>
        /// cdma.dll test commands
        /// </summary>
        QualcommFtmCdmaNonSig = 20,
        /// <summary>
        /// wcdma.dll test commands
        /// </summary>
        QualcommFtmWcdmaRf = 21,
        /// <summary>
        /// common.dll test commands
        /// </summary>
        QualcommFtmWcdmaNonSig = 22,
        /// <summary>
        /// gsm.dll test commands
        /// </summary>
        QualcommFtmGsmRf = 23,
        /// <summary>
        /// gsm.dll test commands
        /// </summary>
        QualcommFtmGsmNonSig = 24,
        /// <summary>
        /// Qualcomm diagnostic commands
        /// </summary>
        QualcommDiagnosticLogging = 25,
        /// <summary>
        /// Qualcomm logging configuration commands
        /// </summary>
        QualcommLoggingConfig = 26,
        /// <summary>
        /// Qualcomm log on demand commands
        /// </summary>
        QualcommLogOnDemand = 27,
        /// <summary>
        /// Qualcomm extended messages commands
        /// </summary>
        QualcommExtendedMessages = 28,
        /// <summary>
        /// Qualcomm get event mask commands
        /// </summary>
        QualcommGetEventMask = 29,
        /// <summary>
        /// Qualcomm set event mask commands
        /// </summary>
        QualcommSetEventMask = 30,
        /// <summary>
        /// Qualcomm FTM LTE non signaling commands
        /// </summary>
        QualcommFtmLteNonSig = 31,
        /// <summary>
        /// Qualcomm FTM RF calibration V2 commands
        /// </summary>
        QualcommFtmRfCalibrationV2 = 32,
        /// <summary>
        /// Qualcomm FTM logging commands
        /// </summary>
        QualcommFtmLogging = 33,
        /// <summary>
        /// Qualcomm FTM Single ended BER
        /// </summary>
        QualcommSingleEndedBer = 34,
        /// <summary>
        /// Qualcomm event logging commands
        /// </summary>
        QualcommWcdmaEventLogging = 35,
        /// <summary>
        /// Qualcomm FTM event logging commands
        /// </summary>
        QualcommGsmEventLogging = 36,
        /// <summary>
        /// Android Debug Bridge commands
        /// </summary>
        ADB = 37,
        /// <summary>
        /// Qualcomm FTM GPS commands
        /// </summary>
        QualcommFtmGps = 38,
        /// <summary>
        /// Qualcomm FTM TDSCDMA non signaling commands
        /// </summary>
        QualcommFtmTdscdmaNonSig = 39,
        /// <summary>
        /// Qualcomm FTM Sequencer commands
        /// </summary>
        QualcommFtmSequencer = 40,
        /// <summary>
        /// Qualcomm commands
        /// </summary>
        Qualcomm = 41,
        /// <summary>
        /// Qualcomm FTM WLAN commands
        /// </summary>
        QualcommFtmWlan = 42,
        /// <summary>
        /// Qualcomm FTM bluetooth commands
        /// </summary>
        QualcommBluetooth = 43,
        /// <summary>
        /// Qualcomm FTM RF TEST commands
        /// </summary>
        QualcommFtmRfTest = 44,
        /// <summary>
        /// Qualcomm common modem API commands
        /// </summary>
        QualcommCommonModemApi = 45,

        /// <summary>
        /// All is 46, one past the last real group (45). A new group placed before it would have to
        /// take 46 or renumber All.
        /// </summary>
        All = 46
    }

}
