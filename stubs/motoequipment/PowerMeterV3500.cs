// Stand-in for the RF power meter driver (the V3500 power meter, and the power measurement of the
// Agilent 8960 and R&S CMW500 test sets). With no signal to measure, a reading gives the power the
// caller told it to expect (0 dBm before that), plus the cal factor set for the band.
using IMoto;

namespace MotoEquipment
{
	public class RfInstrument : Instrument
	{
		public RfInstrument(string model) : base(model)
		{
		}

		public string PowerMeterSerialNumber { get; set; }

		public void PowerMeterSetFrequency(double freq) { Set("PM:FREQ", freq); }
		public double PowerMeterReadPower() { return GetDouble("PM:EXPECTED") + GetDouble("PM:CALFACTOR"); }
		public void releasePM() { Set("PM:STATE", "released"); }
		public void ClosePM() { Set("PM:STATE", "closed"); }
		public void PowerMeterSetSignalType(string strSignalType) { Set("PM:SIGNAL", strSignalType); }
		public void PowerMeterSetBandAndCalFactor(string band, string channel, RfDirection rfDirection, double factor) { PowerMeterSetBandAndCalFactor(string.Empty, band, channel, rfDirection, factor); }
		public void PowerMeterSetBandAndCalFactor(string technology, string band, string channel, RfDirection rfDirection, double factor)
		{
			Set("PM:TECHNOLOGY", technology);
			Set("PM:BAND", band);
			Set("PM:CHANNEL", channel);
			Set("PM:CALFACTOR", factor);
		}
		public void PowerMeterSetExpectedPower(double power) { Set("PM:EXPECTED", power); }
		public double PowerMeterMeasureChannelPower() { return PowerMeterReadPower(); }
		public void PowerMeterSetMeasurementCoordination(string measurementCoordination) { Set("PM:COORDINATION", measurementCoordination); }
		public void PowerMeterSetModulation(string strModulation) { Set("PM:MODULATION", strModulation); }
		public void PowerMeterClearRfCorrections(string rfPath, string rfDirection) { Set("PM:CALFACTOR", 0.0); }
		public void PowerMeterSetSignalBurstingState(string burstingState) { Set("PM:BURST", burstingState); }
		public bool IsEquipmentAvailable() { return Get("PM:STATE") != "closed"; }
	}

	public class PowerMeterV3500 : RfInstrument
	{
		public PowerMeterV3500() : base("V3500")
		{
		}
	}
}
