using System.Collections.Generic;
using IMoto_WCDMA;

namespace IMoto
{
	/// <summary>
	/// An RF test set: signal generator and signal analyser.
	/// </summary>
	public interface ITestSet
	{
		TestSetType Type { get; }
		string InstrumentAddress { get; set; }
		int ReadTimeout { get; set; }
		bool bUseTcpipDirectConnection { get; set; }
		VISATYPE visaType { get; set; }
		TestSetControlInterfaceType TestSetControlInterfaceType { get; set; }
		bool CalibrationRunning { get; set; }
		double defaultCalFacotor { get; set; }
		double ExpectedPower { get; set; }
		void SetCalTable(object newRfCalTable);
		void SetDefaultCalFacotor(double defaultCalFactorValue);
		void SetModel(string newModel);
		void ResetTestSet();
		void Write(string output);
		string Read(string output);
		string Read(string strOutput, int delayInMilliSeconds);
		string ReadOPC();
		bool IsNonsignalingHandoffSupported();
		void IRfSignalGeneratorSetSignalType(string strSignalType);
		void IRfSignalGeneratorSetSignalType(string strSignalType, string strModulation);
		string IRfSignalGeneratorGetPrimaryRfPath();
		RxRfPort IRfSignalGeneratorGetPrimaryRfPort();
		void IRfSignalGeneratorSetFrequency(double frequency);
		void IRfSignalGeneratorSetRfOutputOff();
		void IRfSignalGeneratorSetAmplitudeOutputPower(double amplitude);
		void IRfSignalGeneratorSetBand(string rfBand);
		void IRfSignalGeneratorSetBand(string rfBand, string SFR, string SGA);
		void IRfSignalGeneratorSetBandAndCalFactor(string band, string channel, RfDirection rfDirection, double factor);
		void IRfSignalGeneratorSetBandAndCalFactor(string technology, string band, string channel, RfDirection rfDirection, double factor);
		void IRfSignalGeneratorSetWaveform(string strModulation, string arbWaveformFile);
		void IRfSignalGeneratorSetPrimaryRfPath(string rfPath);
		void IRfSignalGeneratorSetPrimaryRfPort(RxRfPort rfPort);
		void IRfSignalGeneratorSetWaveform(string strWaveform);
		void IRfSignalGeneratorSetBandDbl(string band, double freq, double factor);
		void IRfSignalGeneratorSetChannel(int channel);
		void IRfSignalGeneratorSetRFOutputOn();
		int IRfSignalGeneratorGetLteCrnti();
		void IRfSignalGeneratorSetCdmaCodeChannelLevels(double pilotChannelLevel, double syncChannelLevel, double pagingChannelLevel, double trafficChannelLevel, int trafficChannelWalshCode, int ocnsChannel);
		void IRfSignalGeneratorSetWcdmaCodeChannelLevels(double cpichLevel, double schLevel);
		void IRfSignalGeneratorSetWcdmaCodeChannelLevels(double cpichLevel, double schLevel, double dpchLevel, double pichLevel, double pccpchLevel, double sccpchLevel, int dpchChannelCode);
		void IRfSignalGeneratorSetAwgnOutputOff();
		void IRfSignalGeneratorSetAwgnOutputPower(double awgnLevel);
		void IRfSignalGeneratorSetPowerControlBits(string pattern);
		void IRfSignalGeneratorSetPowerControlAlgorithm(string alg);
		void IRfSignalGeneratorSetPowerControlAlgorithm(string alg, string strPowerControlStepSize);
		void IRfSignalGeneratorSetPowerControlStepSize(string strPowerControlStepSize);
		void IRfSignalGeneratorSetCdmaRadioConfiguration(string radioConfiguration);
		void IRfSignalGeneratorSetCdmaEsn(string esn);
		bool IRfSignalGeneratorBypassCdmaLongCode();
		string IRfSignalGeneratorGetBluetoothMacAddress();
		void IRfSignalAnalyzerInitMeasurements(bool WCP, bool WWQ, bool WACL);
		void IRfSignalAnalyzerSetSignalType(string strSignalType);
		void IRfSignalAnalyzerSetModulation(string strModulation);
		void IRfSignalAnalyzerSetBand(string rfBand);
		void IRfSignalAnalyzerSetBandAndCalFactor(string rfBand, string channel, RfDirection rfDirection);
		void IRfSignalAnalyzerSetBand(string band, string SFR, string SGA);
		void IRfSignalAnalyzerSetBandwidth(double bandwidth);
		void IRfSignalAnalyzerSetChannel(int channel);
		void IRfSignalAnalyzerSetExpectedPower(double power);
		void IRfSignalAnalyzerSetPrimaryRfPath(string rfPath);
		void IRfSignalAnalyzerSetPrimaryRfPort(TxRfPort rfPort);
		void IRfSignalAnalyzerSetSignalBurstingState(string stringBurstingState);
		void IRfSignalAnalyzerSetTdscdmaConfiguration(string firstActiveUplinkTimeslot, string duplexSwitchPointTimeslot);
		void IRfSignalAnalyzerSetLteUplinkActiveResourceBlocks(int numberOfActiveResourceBlocks, int activeResourceBlockStartIndex);
		void IRfSignalAnalyzerSetLteTddConfiguration(string strUplinkDownlinkConfiguration, string strSpecialSubframeConfiguration);
		void IRfSignalAnalyzerSetMeasurementCoordination(string strMeasurementCoordination);
		void IRfSignalAnalyzerSetLteCellId(int cellId);
		void IRfSignalAnalyzerSetCdmaRadioConfiguration(string radioConfiguration);
		CdmaSignalQualityResultsStruct MeasureCdmaSignalQuality(string measureAction, int measureFlags);
		List<CdmaSignalQualityResultsStruct> MeasureCdmaSignalQuality(string measureAction, int measureFlags, int numberOfReadings);
		List<LteSignalQualityResultsStruct> MeasureLteSignalQuality(string measureAction, int measureFlags, int numberOfReadings);
		LteSignalQualityResultsStruct MeasureLteSignalQuality(string measureAction, int measureFlags);
		WcdmaSignalQualityResults MeasureWcdmaSignalQuality(string strMasureAction, int measureFlags);
		List<WcdmaSignalQualityResults> MeasureWcdmaSignalQuality(string strMasureAction, int measureFlags, int numberOfReadings);
		List<TdscdmaSignalQualityResults> MeasureTdscdmaSignalQuality(string strMasureAction, int measureFlags, int numberOfReadings);
		TdscdmaSignalQualityResults MeasureTdscdmaSignalQuality(string strMasureAction, int measureFlags);
		double IRfSignalAnalyzerMeasureFrequencyError();
	}

	/// <summary>
	/// An RF power meter.
	/// </summary>
	public interface IPowerMeterV3500
	{
		string PowerMeterSerialNumber { get; set; }
		void PowerMeterSetFrequency(double freq);
		double PowerMeterReadPower();
		void releasePM();
		void ClosePM();
		void PowerMeterSetSignalType(string strSignalType);
		void PowerMeterSetBandAndCalFactor(string band, string channel, RfDirection rfDirection, double factor);
		void PowerMeterSetBandAndCalFactor(string technology, string band, string channel, RfDirection rfDirection, double factor);
		void PowerMeterSetExpectedPower(double power);
		double PowerMeterMeasureChannelPower();
		void PowerMeterSetMeasurementCoordination(string measurementCoordination);
		void PowerMeterSetModulation(string strModulation);
		void PowerMeterClearRfCorrections(string rfPath, string rfDirection);
		void PowerMeterSetSignalBurstingState(string burstingState);
		bool IsEquipmentAvailable();
	}

	/// <summary>
	/// A programmable power supply.
	/// </summary>
	public interface IPowerSupply
	{
		void Write(string output);
		string Read(string output);
		string ReadOPC();
		void SetVoltage(double volt);
		void SetCurrent(double current);
		void SetOutputOn();
		void SetOutputOff();
		double ReadCurrent();
		string psAddress { get; set; }
		TestSetControlInterfaceType psControlInterfaceType { get; set; }
		VISATYPE visaType { get; set; }
		int PowerSupplyChannel { get; set; }
		string PowerSupplyModel { get; set; }
		void Reset();
		void SetCurrentLimit(double currentLimit);
		void SetCurrentLimitType(string currentLimiType);
		void SetOutputResponseMode(string outputResponseMode);
		void SetOutputState(string outputState);
		double MeasureCurrent();
		void SetCurrentMeasureRange(string currentMeasureRange);
		void SetLoadCapacitanceCompensation(string capacitanceCompensation);
	}

	/// <summary>
	/// A digital multimeter.
	/// </summary>
	public interface IDMM
	{
		string Address { get; set; }
		VISATYPE VisaType { get; set; }
		TestSetControlInterfaceType ControlInterfaceType { get; set; }
		void Preset();
		void WriteCmd(string cmd);
		string QueryCmd(string cmd);
	}

	/// <summary>
	/// The Agilent 8960 test set, which also measures power.
	/// </summary>
	public interface ITestSetAgilent8960 : ITestSet, IPowerMeterV3500
	{
	}

	/// <summary>
	/// The R&amp;S CMW500 test set, which also measures power.
	/// </summary>
	public interface ITestSetCMW500 : ITestSet, IPowerMeterV3500
	{
	}

	public interface IPowerSupply_Agilent : IPowerSupply
	{
	}

	public interface IPowerSupply_Keithley : IPowerSupply
	{
	}

	public interface IDMM_34972A_34901A : IDMM
	{
	}

	public enum TestSetType
	{
	}

	public enum TestSetControlInterfaceType
	{
	}

	public enum VISATYPE
	{
	}

	public enum RfDirection
	{
	}

	public enum RxRfPort
	{
	}

	public enum TxRfPort
	{
	}

	public struct CdmaSignalQualityResultsStruct
	{
	}

	public struct LteSignalQualityResultsStruct
	{
	}
}

namespace IMoto_WCDMA
{
	public class WcdmaSignalQualityResults
	{
	}

	public class TdscdmaSignalQualityResults
	{
	}
}
