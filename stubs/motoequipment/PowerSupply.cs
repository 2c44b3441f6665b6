// Stand-in for the programmable power supply drivers (generic, Agilent 663xx, Keithley), which need
// the instrument: voltage, current limit, output state and the other settings are kept. With no
// phone drawing current, the current read is 0 while the output is off and the set current while
// it is on.
using IMoto;

namespace MotoEquipment
{
	public class PowerSupply : Instrument
	{
		public PowerSupply() : this("PowerSupply")
		{
		}

		protected PowerSupply(string model) : base(model)
		{
			PowerSupplyModel = model;
			PowerSupplyChannel = 1;
		}

		public string psAddress { get; set; }
		public TestSetControlInterfaceType psControlInterfaceType { get; set; }
		public VISATYPE visaType { get; set; }
		public int PowerSupplyChannel { get; set; }
		public string PowerSupplyModel { get; set; }

		public void SetVoltage(double volt) { Write("VOLT " + volt.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public void SetCurrent(double current) { Write("CURR " + current.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public void SetOutputOn() { Write("OUTP ON"); }
		public void SetOutputOff() { Write("OUTP OFF"); }
		public double ReadCurrent() { return Read("OUTP?") == "ON" ? GetDouble("CURR") : 0.0; }
		public void Reset() { Write("*RST"); }
		public void SetCurrentLimit(double currentLimit) { Set("CURR:LIM", currentLimit); }
		public void SetCurrentLimitType(string currentLimiType) { Set("CURR:LIM:TYPE", currentLimiType); }
		public void SetOutputResponseMode(string outputResponseMode) { Set("OUTP:RESP", outputResponseMode); }
		public void SetOutputState(string outputState) { Write("OUTP " + outputState.ToUpperInvariant()); }
		public double MeasureCurrent() { return ReadCurrent(); }
		public void SetCurrentMeasureRange(string currentMeasureRange) { Set("SENS:CURR:RANG", currentMeasureRange); }
		public void SetLoadCapacitanceCompensation(string capacitanceCompensation) { Set("OUTP:COMP", capacitanceCompensation); }
	}

	public class PowerSupply_Agilent663xx : PowerSupply
	{
		public PowerSupply_Agilent663xx() : base("Agilent 663xx")
		{
		}
	}

	public class PowerSupply_Keithley : PowerSupply
	{
		public PowerSupply_Keithley() : base("Keithley")
		{
		}
	}
}
