// Stand-in for the digital multimeter drivers (generic, Agilent 34972A with the 34901A multiplexer),
// which need the instrument: commands written are kept and queries answered from them (see
// Instrument).
using IMoto;

namespace MotoEquipment
{
	public class DigitalMultiMeter : Instrument
	{
		public DigitalMultiMeter() : this("DigitalMultiMeter")
		{
		}

		protected DigitalMultiMeter(string model) : base(model)
		{
		}

		public string Address { get; set; }
		public VISATYPE VisaType { get; set; }
		public TestSetControlInterfaceType ControlInterfaceType { get; set; }

		public void Preset() { Write("*RST"); }
		public void WriteCmd(string cmd) { Write(cmd); }
		public string QueryCmd(string cmd) { return Read(cmd); }
	}

	public class DigitalMultiMeter_34972A_34901A : DigitalMultiMeter
	{
		public DigitalMultiMeter_34972A_34901A() : base("Agilent 34972A/34901A")
		{
		}
	}
}
