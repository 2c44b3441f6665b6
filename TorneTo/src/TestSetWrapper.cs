/*
 * Controls an RF test set through the equipment assembly. The constructor names that assembly and
 * the TestSet type and marks the target static. Each member besides TAG then passes its own name
 * and arguments to the inherited Invoke and casts what comes back. Connection settings such as the
 * instrument address, read timeout, bUseTcpipDirectConnection flag and control interface type are
 * properties reached through get_ and set_ accessor names. Generator members start with
 * IRfSignalGenerator and analyzer members with IRfSignalAnalyzer. Measurement methods return
 * per-technology result types, either singly or as lists, and the code sets no order between
 * calls.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using IMoto_WCDMA;
using IMoto;

namespace TorneTo {
    public class TestSetWrapper : Wrapper, ITestSet {
        /// <summary>
        /// GetType returns the runtime type, so a subclass reports its own full name here rather
        /// than TestSetWrapper.
        /// </summary>
        string TAG => GetType().FullName;

        /// <summary>
        /// The constructor is the only code in this class that assigns DefaultAssemblyName,
        /// WrappedTypeName and IsStatic; every later member passes just a member name and
        /// arguments.
        /// </summary>
        public TestSetWrapper() {
            DefaultAssemblyName = "motoequipment";
            WrappedTypeName = "TestSet";
            IsStatic = true;
        }

        /// <summary>
        /// Type is read-only: only get_Type is forwarded, and there is no setter to send set_Type.
        /// </summary>
        public TestSetType Type => (TestSetType)Invoke("get_Type");

        /// <summary>
        /// There is no backing field, so each read and write is its own Invoke call. Reading a
        /// property straight after setting it asks the target again rather than returning a local
        /// copy.
        /// </summary>
        public string InstrumentAddress {
            get { return (string)Invoke("get_InstrumentAddress"); }
            set { Invoke("set_InstrumentAddress", value); }
        }

        /// <summary>
        /// ReadTimeout is unboxed with (int), so a null reply or a boxed long from the target
        /// throws instead of narrowing.
        /// </summary>
        public int ReadTimeout {
            get { return (int)Invoke("get_ReadTimeout"); }
            set { Invoke("set_ReadTimeout", value); }
        }

        /// <summary>
        /// The setter sends the bool boxed as an object argument. The getter's (bool) unbox throws
        /// NullReferenceException if the target returns null.
        /// </summary>
        public bool bUseTcpipDirectConnection {
            get { return (bool)Invoke("get_bUseTcpipDirectConnection"); }
            set { Invoke("set_bUseTcpipDirectConnection", value); }
        }

        public VISATYPE visaType {
            get { return (VISATYPE)Invoke("get_visaType"); }
            set { Invoke("set_visaType", value); }
        }

        public TestSetControlInterfaceType TestSetControlInterfaceType {
            get { return (TestSetControlInterfaceType)Invoke("get_TestSetControlInterfaceType"); }
            set { Invoke("set_TestSetControlInterfaceType", value); }
        }

        public bool CalibrationRunning {
            get { return (bool)Invoke("get_CalibrationRunning"); }
            set { Invoke("set_CalibrationRunning", value); }
        }

        /// <summary>
        /// The defaultCalFacotor property and SetDefaultCalFacotor below reach different target
        /// member names, and this wrapper keeps no shared state linking them.
        /// </summary>
        public double defaultCalFacotor {
            get { return (double)Invoke("get_defaultCalFacotor"); }
            set { Invoke("set_defaultCalFacotor", value); }
        }

        /// <summary>
        /// The ExpectedPower property and IRfSignalAnalyzerSetExpectedPower further down send
        /// different member names; nothing in this class ties the two together.
        /// </summary>
        public double ExpectedPower {
            get { return (double)Invoke("get_ExpectedPower"); }
            set { Invoke("set_ExpectedPower", value); }
        }

        /// <summary>
        /// The table is typed as object, so whatever the caller passes goes to the target with no
        /// type check in this wrapper.
        /// </summary>
        public void SetCalTable(object newRfCalTable) {
            Invoke("SetCalTable", newRfCalTable);
        }

        public void SetDefaultCalFacotor(double defaultCalFactorValue) {
            Invoke("SetDefaultCalFacotor", defaultCalFactorValue);
        }

        public void SetModel(string newModel) {
            Invoke("SetModel", newModel);
        }

        public void ResetTestSet() {
            Invoke("ResetTestSet");
        }

        public void Write(string output) {
            Invoke("Write", output);
        }

        /// <summary>
        /// A null reply passes through as null, because a reference cast of null succeeds; callers
        /// must handle that case.
        /// </summary>
        public string Read(string output) {
            return (string)Invoke("Read", output);
        }

        /// <summary>
        /// This overload adds a delay in milliseconds. Both Read overloads send the member name
        /// Read, so only the argument count picks the target version.
        /// </summary>
        public string Read(string strOutput, int delayInMilliSeconds) {
            return (string)Invoke("Read", strOutput, delayInMilliSeconds);
        }

        public string ReadOPC() {
            return (string)Invoke("ReadOPC");
        }

        public bool IsNonsignalingHandoffSupported() {
            return (bool)Invoke("IsNonsignalingHandoffSupported");
        }

        public void IRfSignalGeneratorSetSignalType(string strSignalType) {
            Invoke("IRfSignalGeneratorSetSignalType", strSignalType);
        }

        /// <summary>
        /// The two IRfSignalGeneratorSetSignalType overloads differ only by the modulation string,
        /// which is sent as a second argument.
        /// </summary>
        public void IRfSignalGeneratorSetSignalType(string strSignalType, string strModulation) {
            Invoke("IRfSignalGeneratorSetSignalType", strSignalType, strModulation);
        }

        public string IRfSignalGeneratorGetPrimaryRfPath() {
            return (string)Invoke("IRfSignalGeneratorGetPrimaryRfPath");
        }

        /// <summary>
        /// The generator's primary port uses RxRfPort, while the analyzer's SetPrimaryRfPort
        /// further down takes TxRfPort. The two port types cannot be swapped.
        /// </summary>
        public RxRfPort IRfSignalGeneratorGetPrimaryRfPort() {
    			return (RxRfPort)Invoke("IRfSignalGeneratorGetPrimaryRfPort");
    		}

        public void IRfSignalGeneratorSetFrequency(double frequency) {
            Invoke("IRfSignalGeneratorSetFrequency", frequency);
        }

        /// <summary>
        /// Turning output off sends IRfSignalGeneratorSetRfOutputOff, and turning it on sends
        /// IRfSignalGeneratorSetRFOutputOn further down. Each name is sent exactly as written,
        /// including the different capitalisation of Rf and RF.
        /// </summary>
        public void IRfSignalGeneratorSetRfOutputOff() {
            Invoke("IRfSignalGeneratorSetRfOutputOff");
        }

        public void IRfSignalGeneratorSetAmplitudeOutputPower(double amplitude) {
            Invoke("IRfSignalGeneratorSetAmplitudeOutputPower", amplitude);
        }

        public void IRfSignalGeneratorSetBand(string rfBand) {
            Invoke("IRfSignalGeneratorSetBand", rfBand);
        }

        /// <summary>
        /// The band comes first, then SFR and SGA, all as strings in that order; a swap would
        /// compile but send the values in the wrong positions.
        /// </summary>
        public void IRfSignalGeneratorSetBand(string rfBand, string SFR, string SGA) {
            Invoke("IRfSignalGeneratorSetBand", rfBand, SFR, SGA);
        }

        public void IRfSignalGeneratorSetBandAndCalFactor(string band, string channel, RfDirection rfDirection, double factor) {
            Invoke("IRfSignalGeneratorSetBandAndCalFactor", band, channel, rfDirection, factor);
        }

        /// <summary>
        /// The five-argument overload puts technology first. Because technology and band are both
        /// strings, swapping them still compiles but sends each value in the other's slot.
        /// </summary>
        public void IRfSignalGeneratorSetBandAndCalFactor(string technology, string band, string channel, RfDirection rfDirection, double factor) {
            Invoke("IRfSignalGeneratorSetBandAndCalFactor", technology, band, channel, rfDirection, factor);
        }

        /// <summary>
        /// This overload sends a modulation and a waveform file name. The one-argument
        /// IRfSignalGeneratorSetWaveform further down sends a single waveform string under the same
        /// member name.
        /// </summary>
        public void IRfSignalGeneratorSetWaveform(string strModulation, string arbWaveformFile) {
            Invoke("IRfSignalGeneratorSetWaveform", strModulation, arbWaveformFile);
        }

        public void IRfSignalGeneratorSetPrimaryRfPath(string rfPath) {
            Invoke("IRfSignalGeneratorSetPrimaryRfPath", rfPath);
        }

        public void IRfSignalGeneratorSetPrimaryRfPort(RxRfPort rfPort) {
            Invoke("IRfSignalGeneratorSetPrimaryRfPort", rfPort);
        }

        public void IRfSignalGeneratorSetWaveform(string strWaveform) {
            Invoke("IRfSignalGeneratorSetWaveform", strWaveform);
        }

        /// <summary>
        /// SetBandDbl takes the frequency as a double instead of a channel string, and uses its own
        /// member name rather than overloading SetBandAndCalFactor.
        /// </summary>
        public void IRfSignalGeneratorSetBandDbl(string band, double freq, double factor) {
            Invoke("IRfSignalGeneratorSetBandDbl", band, freq, factor);
        }

        public void IRfSignalGeneratorSetChannel(int channel) {
            Invoke("IRfSignalGeneratorSetChannel", channel);
        }

        public void IRfSignalGeneratorSetRFOutputOn() {
            Invoke("IRfSignalGeneratorSetRFOutputOn");
        }

        /// <summary>
        /// The (int) unbox requires the target to return exactly a boxed int; any other numeric
        /// type throws InvalidCastException.
        /// </summary>
        public int IRfSignalGeneratorGetLteCrnti() {
            return (int)Invoke("IRfSignalGeneratorGetLteCrnti");
        }

        /// <summary>
        /// The six values go in this order: four doubles for the pilot, sync, paging and traffic
        /// levels, then two ints for the traffic Walsh code and the OCNS channel. Invoke receives
        /// them by position.
        /// </summary>
        public void IRfSignalGeneratorSetCdmaCodeChannelLevels(double pilotChannelLevel, double syncChannelLevel, double pagingChannelLevel, double trafficChannelLevel, int trafficChannelWalshCode, int ocnsChannel) {
            Invoke("IRfSignalGeneratorSetCdmaCodeChannelLevels", pilotChannelLevel, syncChannelLevel, pagingChannelLevel, trafficChannelLevel, trafficChannelWalshCode, ocnsChannel);
        }

        public void IRfSignalGeneratorSetWcdmaCodeChannelLevels(double cpichLevel, double schLevel) {
            Invoke("IRfSignalGeneratorSetWcdmaCodeChannelLevels", cpichLevel, schLevel);
        }

        /// <summary>
        /// This overload adds the DPCH, PICH, PCCPCH and SCCPCH levels and the DPCH channel code to
        /// the two-level version, all under the same member name.
        /// </summary>
        public void IRfSignalGeneratorSetWcdmaCodeChannelLevels(double cpichLevel, double schLevel, double dpchLevel, double pichLevel, double pccpchLevel, double sccpchLevel, int dpchChannelCode) {
            Invoke("IRfSignalGeneratorSetWcdmaCodeChannelLevels", cpichLevel, schLevel, dpchLevel, pichLevel, pccpchLevel, sccpchLevel, dpchChannelCode);
        }

        public void IRfSignalGeneratorSetAwgnOutputOff() {
            Invoke("IRfSignalGeneratorSetAwgnOutputOff");
        }

        /// <summary>
        /// Setting an AWGN power here sends only that call. Turning AWGN off is the separate
        /// IRfSignalGeneratorSetAwgnOutputOff call above.
        /// </summary>
        public void IRfSignalGeneratorSetAwgnOutputPower(double awgnLevel) {
            Invoke("IRfSignalGeneratorSetAwgnOutputPower", awgnLevel);
        }

        public void IRfSignalGeneratorSetPowerControlBits(string pattern) {
            Invoke("IRfSignalGeneratorSetPowerControlBits", pattern);
        }

        public void IRfSignalGeneratorSetPowerControlAlgorithm(string alg) {
            Invoke("IRfSignalGeneratorSetPowerControlAlgorithm", alg);
        }

        /// <summary>
        /// This overload sends the step size along with the algorithm. It is the same string that
        /// IRfSignalGeneratorSetPowerControlStepSize sends on its own.
        /// </summary>
        public void IRfSignalGeneratorSetPowerControlAlgorithm(string alg, string strPowerControlStepSize) {
            Invoke("IRfSignalGeneratorSetPowerControlAlgorithm", alg, strPowerControlStepSize);
        }

        public void IRfSignalGeneratorSetPowerControlStepSize(string strPowerControlStepSize) {
            Invoke("IRfSignalGeneratorSetPowerControlStepSize", strPowerControlStepSize);
        }

        public void IRfSignalGeneratorSetCdmaRadioConfiguration(string radioConfiguration) {
            Invoke("IRfSignalGeneratorSetCdmaRadioConfiguration", radioConfiguration);
        }

        public void IRfSignalGeneratorSetCdmaEsn(string esn) {
            Invoke("IRfSignalGeneratorSetCdmaEsn", esn);
        }

        /// <summary>
        /// The reply is unboxed to bool, so a null return throws NullReferenceException rather than
        /// counting as false.
        /// </summary>
        public bool IRfSignalGeneratorBypassCdmaLongCode() {
            return (bool)Invoke("IRfSignalGeneratorBypassCdmaLongCode");
        }

        public string IRfSignalGeneratorGetBluetoothMacAddress() {
            return (string)Invoke("IRfSignalGeneratorGetBluetoothMacAddress");
        }

        /// <summary>
        /// The three flags are sent in the order WCP, WWQ, WACL. All three are bool, so a call with
        /// the flags swapped compiles but changes which flag the target receives.
        /// </summary>
        public void IRfSignalAnalyzerInitMeasurements(bool WCP, bool WWQ, bool WACL) {
            Invoke("IRfSignalAnalyzerInitMeasurements", WCP, WWQ, WACL);
        }

        public void IRfSignalAnalyzerSetSignalType(string strSignalType) {
            Invoke("IRfSignalAnalyzerSetSignalType", strSignalType);
        }

        public void IRfSignalAnalyzerSetModulation(string strModulation) {
            Invoke("IRfSignalAnalyzerSetModulation", strModulation);
        }

        public void IRfSignalAnalyzerSetBand(string rfBand) {
            Invoke("IRfSignalAnalyzerSetBand", rfBand);
        }

        /// <summary>
        /// Unlike the generator's SetBandAndCalFactor, the analyzer version takes no factor
        /// argument, only band, channel and direction.
        /// </summary>
        public void IRfSignalAnalyzerSetBandAndCalFactor(string rfBand, string channel, RfDirection rfDirection) {
            Invoke("IRfSignalAnalyzerSetBandAndCalFactor", rfBand, channel, rfDirection);
        }

        /// <summary>
        /// This shares the member name IRfSignalAnalyzerSetBand with the one-argument version
        /// above; only the argument count separates them.
        /// </summary>
        public void IRfSignalAnalyzerSetBand(string band, string SFR, string SGA) {
            Invoke("IRfSignalAnalyzerSetBand", band, SFR, SGA);
        }

        public void IRfSignalAnalyzerSetBandwidth(double bandwidth) {
            Invoke("IRfSignalAnalyzerSetBandwidth", bandwidth);
        }

        public void IRfSignalAnalyzerSetChannel(int channel) {
            Invoke("IRfSignalAnalyzerSetChannel", channel);
        }

        public void IRfSignalAnalyzerSetExpectedPower(double power) {
            Invoke("IRfSignalAnalyzerSetExpectedPower", power);
        }

        public void IRfSignalAnalyzerSetPrimaryRfPath(string rfPath) {
            Invoke("IRfSignalAnalyzerSetPrimaryRfPath", rfPath);
        }

        public void IRfSignalAnalyzerSetPrimaryRfPort(TxRfPort rfPort) {
            Invoke("IRfSignalAnalyzerSetPrimaryRfPort", rfPort);
        }

        public void IRfSignalAnalyzerSetSignalBurstingState(string stringBurstingState) {
            Invoke("IRfSignalAnalyzerSetSignalBurstingState", stringBurstingState);
        }

        /// <summary>
        /// Both timeslot settings are strings sent in one call: the first active uplink timeslot,
        /// then the duplex switch point.
        /// </summary>
        public void IRfSignalAnalyzerSetTdscdmaConfiguration(string firstActiveUplinkTimeslot, string duplexSwitchPointTimeslot) {
            Invoke("IRfSignalAnalyzerSetTdscdmaConfiguration", firstActiveUplinkTimeslot, duplexSwitchPointTimeslot);
        }

        /// <summary>
        /// The number of active resource blocks comes before the start index. Both are int, so
        /// reversing them compiles but sends the wrong values: 12 blocks from index 0 would become
        /// 0 blocks from index 12.
        /// </summary>
        public void IRfSignalAnalyzerSetLteUplinkActiveResourceBlocks(int numberOfActiveResourceBlocks, int activeResourceBlockStartIndex) {
            Invoke("IRfSignalAnalyzerSetLteUplinkActiveResourceBlocks", numberOfActiveResourceBlocks, activeResourceBlockStartIndex);
        }

        public void IRfSignalAnalyzerSetLteTddConfiguration(string strUplinkDownlinkConfiguration, string strSpecialSubframeConfiguration) {
            Invoke("IRfSignalAnalyzerSetLteTddConfiguration", strUplinkDownlinkConfiguration, strSpecialSubframeConfiguration);
        }

        public void IRfSignalAnalyzerSetMeasurementCoordination(string strMeasurementCoordination) {
            Invoke("IRfSignalAnalyzerSetMeasurementCoordination", strMeasurementCoordination);
        }

        public void IRfSignalAnalyzerSetLteCellId(int cellId) {
            Invoke("IRfSignalAnalyzerSetLteCellId", cellId);
        }
        /// <summary>
        /// The analyzer's CDMA radio configuration is a separate target member from
        /// IRfSignalGeneratorSetCdmaRadioConfiguration; setting one does not send the other.
        /// </summary>
        public void IRfSignalAnalyzerSetCdmaRadioConfiguration(string radioConfiguration) {
            Invoke("IRfSignalAnalyzerSetCdmaRadioConfiguration", radioConfiguration);
        }

        /// <summary>
        /// Each measurement comes as a single-result overload and a list overload. Adding
        /// numberOfReadings selects the list form, whose reply is cast to a List of the same result
        /// type.
        /// </summary>
        public CdmaSignalQualityResultsStruct MeasureCdmaSignalQuality(string measureAction, int measureFlags) {
            return (CdmaSignalQualityResultsStruct)Invoke("MeasureCdmaSignalQuality", measureAction, measureFlags);
        }

        public List<CdmaSignalQualityResultsStruct> MeasureCdmaSignalQuality(string measureAction, int measureFlags, int numberOfReadings) {
            return (List<CdmaSignalQualityResultsStruct>)Invoke("MeasureCdmaSignalQuality", measureAction, measureFlags, numberOfReadings);
        }

        /// <summary>
        /// For LTE the list overload is declared first, but declaration order has no effect; only
        /// the argument count selects the target version.
        /// </summary>
        public List<LteSignalQualityResultsStruct> MeasureLteSignalQuality(string measureAction, int measureFlags, int numberOfReadings) {
            return (List<LteSignalQualityResultsStruct>)Invoke("MeasureLteSignalQuality", measureAction, measureFlags, numberOfReadings);
        }

        public LteSignalQualityResultsStruct MeasureLteSignalQuality(string measureAction, int measureFlags) {
            return (LteSignalQualityResultsStruct)Invoke("MeasureLteSignalQuality", measureAction, measureFlags);
        }

        /// <summary>
        /// The WCDMA and TD-SCDMA result types lack the Struct suffix used for CDMA and LTE. A
        /// reply of any other type makes this cast throw InvalidCastException.
        /// </summary>
        public WcdmaSignalQualityResults MeasureWcdmaSignalQuality(string strMasureAction, int measureFlags) {
            return (WcdmaSignalQualityResults)Invoke("MeasureWcdmaSignalQuality", strMasureAction, measureFlags);
        }

        public List<WcdmaSignalQualityResults> MeasureWcdmaSignalQuality(string strMasureAction, int measureFlags, int numberOfReadings) {
            return (List<WcdmaSignalQualityResults>)Invoke("MeasureWcdmaSignalQuality", strMasureAction, measureFlags, numberOfReadings);
        }

        public List<TdscdmaSignalQualityResults> MeasureTdscdmaSignalQuality(string strMasureAction, int measureFlags, int numberOfReadings) {
            return (List<TdscdmaSignalQualityResults>)Invoke("MeasureTdscdmaSignalQuality", strMasureAction, measureFlags, numberOfReadings);
        }

        public TdscdmaSignalQualityResults MeasureTdscdmaSignalQuality(string strMasureAction, int measureFlags) {
            return (TdscdmaSignalQualityResults)Invoke("MeasureTdscdmaSignalQuality", strMasureAction, measureFlags);
        }

        /// <summary>
        /// The frequency error is unboxed with (double), so the target must return exactly a boxed
        /// double.
        /// </summary>
        public double IRfSignalAnalyzerMeasureFrequencyError() {
            return (double)Invoke("IRfSignalAnalyzerMeasureFrequencyError");
        }
    }
}
