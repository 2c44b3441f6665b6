// Stand-in for the RF test set drivers (generic test set, Agilent 8960, R&S CMW500), which need the
// instrument: each generator and analyser setting is kept, and read back by the getters and the
// SCPI queries. With no phone signal to analyse, a signal-quality measurement gives one empty
// result per reading, and the frequency error is the offset set by the caller (0 before that).
using System.Collections.Generic;
using System.Linq;
using IMoto;
using IMoto_WCDMA;

namespace MotoEquipment
{
	public class TestSet : RfInstrument
	{
		public TestSet() : this("TestSet")
		{
		}

		protected TestSet(string model) : base(model)
		{
			ReadTimeout = 5000;
			defaultCalFacotor = 0.0;
		}

		public TestSetType Type { get; set; }
		public string InstrumentAddress { get; set; }
		public int ReadTimeout { get; set; }
		public bool bUseTcpipDirectConnection { get; set; }
		public VISATYPE visaType { get; set; }
		public TestSetControlInterfaceType TestSetControlInterfaceType { get; set; }
		public bool CalibrationRunning { get; set; }
		public double defaultCalFacotor { get; set; }
		public double ExpectedPower { get; set; }

		public void SetCalTable(object newRfCalTable) { Set("CALTABLE", newRfCalTable); }
		public void SetDefaultCalFacotor(double defaultCalFactorValue) { defaultCalFacotor = defaultCalFactorValue; }
		public void SetModel(string newModel) { Set("MODEL", newModel); }
		public void ResetTestSet() { Write("*RST"); }
		public string Read(string strOutput, int delayInMilliSeconds)
		{
			System.Threading.Thread.Sleep(delayInMilliSeconds);
			return Read(strOutput);
		}
		public bool IsNonsignalingHandoffSupported() { return true; }

		public void IRfSignalGeneratorSetSignalType(string strSignalType) { Set("GEN:SIGNAL", strSignalType); }
		public void IRfSignalGeneratorSetSignalType(string strSignalType, string strModulation) { Set("GEN:SIGNAL", strSignalType); Set("GEN:MODULATION", strModulation); }
		public string IRfSignalGeneratorGetPrimaryRfPath() { return Get("GEN:PATH"); }
		public RxRfPort IRfSignalGeneratorGetPrimaryRfPort() { return (RxRfPort)(int)GetDouble("GEN:PORT"); }
		public void IRfSignalGeneratorSetFrequency(double frequency) { Set("GEN:FREQ", frequency); }
		public void IRfSignalGeneratorSetRfOutputOff() { Set("GEN:OUTPUT", "OFF"); }
		public void IRfSignalGeneratorSetAmplitudeOutputPower(double amplitude) { Set("GEN:POWER", amplitude); }
		public void IRfSignalGeneratorSetBand(string rfBand) { Set("GEN:BAND", rfBand); }
		public void IRfSignalGeneratorSetBand(string rfBand, string SFR, string SGA) { Set("GEN:BAND", rfBand); Set("GEN:SFR", SFR); Set("GEN:SGA", SGA); }
		public void IRfSignalGeneratorSetBandAndCalFactor(string band, string channel, RfDirection rfDirection, double factor) { IRfSignalGeneratorSetBandAndCalFactor(string.Empty, band, channel, rfDirection, factor); }
		public void IRfSignalGeneratorSetBandAndCalFactor(string technology, string band, string channel, RfDirection rfDirection, double factor) { Set("GEN:TECHNOLOGY", technology); Set("GEN:BAND", band); Set("GEN:CHANNEL", channel); Set("GEN:CALFACTOR", factor); }
		public void IRfSignalGeneratorSetWaveform(string strModulation, string arbWaveformFile) { Set("GEN:MODULATION", strModulation); Set("GEN:WAVEFORM", arbWaveformFile); }
		public void IRfSignalGeneratorSetPrimaryRfPath(string rfPath) { Set("GEN:PATH", rfPath); }
		public void IRfSignalGeneratorSetPrimaryRfPort(RxRfPort rfPort) { Set("GEN:PORT", (int)rfPort); }
		public void IRfSignalGeneratorSetWaveform(string strWaveform) { Set("GEN:WAVEFORM", strWaveform); }
		public void IRfSignalGeneratorSetBandDbl(string band, double freq, double factor) { Set("GEN:BAND", band); Set("GEN:FREQ", freq); Set("GEN:CALFACTOR", factor); }
		public void IRfSignalGeneratorSetChannel(int channel) { Set("GEN:CHANNEL", channel); }
		public void IRfSignalGeneratorSetRFOutputOn() { Set("GEN:OUTPUT", "ON"); }
		public int IRfSignalGeneratorGetLteCrnti() { return (int)GetDouble("GEN:CRNTI"); }
		public void IRfSignalGeneratorSetCdmaCodeChannelLevels(double pilotChannelLevel, double syncChannelLevel, double pagingChannelLevel, double trafficChannelLevel, int trafficChannelWalshCode, int ocnsChannel) { Set("GEN:CDMA:LEVELS", string.Join(",", pilotChannelLevel, syncChannelLevel, pagingChannelLevel, trafficChannelLevel, trafficChannelWalshCode, ocnsChannel)); }
		public void IRfSignalGeneratorSetWcdmaCodeChannelLevels(double cpichLevel, double schLevel) { Set("GEN:WCDMA:LEVELS", string.Join(",", cpichLevel, schLevel)); }
		public void IRfSignalGeneratorSetWcdmaCodeChannelLevels(double cpichLevel, double schLevel, double dpchLevel, double pichLevel, double pccpchLevel, double sccpchLevel, int dpchChannelCode) { Set("GEN:WCDMA:LEVELS", string.Join(",", cpichLevel, schLevel, dpchLevel, pichLevel, pccpchLevel, sccpchLevel, dpchChannelCode)); }
		public void IRfSignalGeneratorSetAwgnOutputOff() { Set("GEN:AWGN", "OFF"); }
		public void IRfSignalGeneratorSetAwgnOutputPower(double awgnLevel) { Set("GEN:AWGN", awgnLevel); }
		public void IRfSignalGeneratorSetPowerControlBits(string pattern) { Set("GEN:PCB", pattern); }
		public void IRfSignalGeneratorSetPowerControlAlgorithm(string alg) { Set("GEN:PCA", alg); }
		public void IRfSignalGeneratorSetPowerControlAlgorithm(string alg, string strPowerControlStepSize) { Set("GEN:PCA", alg); Set("GEN:PCSTEP", strPowerControlStepSize); }
		public void IRfSignalGeneratorSetPowerControlStepSize(string strPowerControlStepSize) { Set("GEN:PCSTEP", strPowerControlStepSize); }
		public void IRfSignalGeneratorSetCdmaRadioConfiguration(string radioConfiguration) { Set("GEN:CDMA:RC", radioConfiguration); }
		public void IRfSignalGeneratorSetCdmaEsn(string esn) { Set("GEN:CDMA:ESN", esn); }
		public bool IRfSignalGeneratorBypassCdmaLongCode() { return Get("GEN:CDMA:ESN") == string.Empty; }
		public string IRfSignalGeneratorGetBluetoothMacAddress() { return Get("GEN:BTADDR"); }

		public void IRfSignalAnalyzerInitMeasurements(bool WCP, bool WWQ, bool WACL) { Set("ANA:INIT", string.Join(",", WCP, WWQ, WACL)); }
		public void IRfSignalAnalyzerSetSignalType(string strSignalType) { Set("ANA:SIGNAL", strSignalType); }
		public void IRfSignalAnalyzerSetModulation(string strModulation) { Set("ANA:MODULATION", strModulation); }
		public void IRfSignalAnalyzerSetBand(string rfBand) { Set("ANA:BAND", rfBand); }
		public void IRfSignalAnalyzerSetBandAndCalFactor(string rfBand, string channel, RfDirection rfDirection) { Set("ANA:BAND", rfBand); Set("ANA:CHANNEL", channel); }
		public void IRfSignalAnalyzerSetBand(string band, string SFR, string SGA) { Set("ANA:BAND", band); Set("ANA:SFR", SFR); Set("ANA:SGA", SGA); }
		public void IRfSignalAnalyzerSetBandwidth(double bandwidth) { Set("ANA:BANDWIDTH", bandwidth); }
		public void IRfSignalAnalyzerSetChannel(int channel) { Set("ANA:CHANNEL", channel); }
		public void IRfSignalAnalyzerSetExpectedPower(double power) { ExpectedPower = power; PowerMeterSetExpectedPower(power); }
		public void IRfSignalAnalyzerSetPrimaryRfPath(string rfPath) { Set("ANA:PATH", rfPath); }
		public void IRfSignalAnalyzerSetPrimaryRfPort(TxRfPort rfPort) { Set("ANA:PORT", (int)rfPort); }
		public void IRfSignalAnalyzerSetSignalBurstingState(string stringBurstingState) { Set("ANA:BURST", stringBurstingState); }
		public void IRfSignalAnalyzerSetTdscdmaConfiguration(string firstActiveUplinkTimeslot, string duplexSwitchPointTimeslot) { Set("ANA:TDSCDMA", firstActiveUplinkTimeslot + "," + duplexSwitchPointTimeslot); }
		public void IRfSignalAnalyzerSetLteUplinkActiveResourceBlocks(int numberOfActiveResourceBlocks, int activeResourceBlockStartIndex) { Set("ANA:LTE:RB", numberOfActiveResourceBlocks + "," + activeResourceBlockStartIndex); }
		public void IRfSignalAnalyzerSetLteTddConfiguration(string strUplinkDownlinkConfiguration, string strSpecialSubframeConfiguration) { Set("ANA:LTE:TDD", strUplinkDownlinkConfiguration + "," + strSpecialSubframeConfiguration); }
		public void IRfSignalAnalyzerSetMeasurementCoordination(string strMeasurementCoordination) { Set("ANA:COORDINATION", strMeasurementCoordination); }
		public void IRfSignalAnalyzerSetLteCellId(int cellId) { Set("ANA:LTE:CELLID", cellId); }
		public void IRfSignalAnalyzerSetCdmaRadioConfiguration(string radioConfiguration) { Set("ANA:CDMA:RC", radioConfiguration); }

		public CdmaSignalQualityResultsStruct MeasureCdmaSignalQuality(string measureAction, int measureFlags) { return new CdmaSignalQualityResultsStruct(); }
		public List<CdmaSignalQualityResultsStruct> MeasureCdmaSignalQuality(string measureAction, int measureFlags, int numberOfReadings) { return Readings(numberOfReadings, () => MeasureCdmaSignalQuality(measureAction, measureFlags)); }
		public List<LteSignalQualityResultsStruct> MeasureLteSignalQuality(string measureAction, int measureFlags, int numberOfReadings) { return Readings(numberOfReadings, () => MeasureLteSignalQuality(measureAction, measureFlags)); }
		public LteSignalQualityResultsStruct MeasureLteSignalQuality(string measureAction, int measureFlags) { return new LteSignalQualityResultsStruct(); }
		public WcdmaSignalQualityResults MeasureWcdmaSignalQuality(string strMasureAction, int measureFlags) { return new WcdmaSignalQualityResults(); }
		public List<WcdmaSignalQualityResults> MeasureWcdmaSignalQuality(string strMasureAction, int measureFlags, int numberOfReadings) { return Readings(numberOfReadings, () => MeasureWcdmaSignalQuality(strMasureAction, measureFlags)); }
		public List<TdscdmaSignalQualityResults> MeasureTdscdmaSignalQuality(string strMasureAction, int measureFlags, int numberOfReadings) { return Readings(numberOfReadings, () => MeasureTdscdmaSignalQuality(strMasureAction, measureFlags)); }
		public TdscdmaSignalQualityResults MeasureTdscdmaSignalQuality(string strMasureAction, int measureFlags) { return new TdscdmaSignalQualityResults(); }
		public double IRfSignalAnalyzerMeasureFrequencyError() { return GetDouble("ANA:FREQERROR"); }

		private static List<T> Readings<T>(int count, System.Func<T> measure)
		{
			return Enumerable.Range(0, count).Select(i => measure()).ToList();
		}
	}

	public class TestSetAgilent8960 : TestSet
	{
		public TestSetAgilent8960() : base("Agilent 8960")
		{
		}
	}

	public class TestSetCMW500 : TestSet
	{
		public TestSetCMW500() : base("R&S CMW500")
		{
		}
	}
}
