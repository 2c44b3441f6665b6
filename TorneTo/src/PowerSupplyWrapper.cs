/*
 * Forwards power supply control to the inherited Invoke by member name and casts each result to
 * its declared type; this ranges from raw Write and Read strings to voltage, current and output
 * settings. The constructor targets the PowerSupply type in the assembly named by
 * DefaultAssemblyName and sets IsStatic. The Agilent and Keithley subclasses reuse every member
 * here and change only that target name. Connection settings such as psAddress and
 * PowerSupplyChannel are properties whose accessors forward the same way.
 */
using IMoto;

namespace TorneTo
{
    public class PowerSupplyWrapper : Wrapper, IPowerSupply
    {
        private string TAG => this.GetType().FullName;

        /// <summary>
        /// The three settings below are assigned after the base constructor has run, so they
        /// replace any value it sets.
        /// </summary>
        public PowerSupplyWrapper() : base()
        {
            this.DefaultAssemblyName = "motoequipment";
            this.WrappedTypeName = "PowerSupply";
            this.IsStatic = true;
        }

        public void Write(string output)
        {
            this.Invoke("Write", output);
        }

        public string Read(string output)
        {
            return (string)this.Invoke("Read", output);
        }

        public string ReadOPC()
        {
            return (string)this.Invoke("ReadOPC");
        }
        public void SetVoltage(double volt)
        {
            this.Invoke("SetVoltage", volt);
        }

        public void SetCurrent(double current)
        {
            this.Invoke("SetCurrent", current);
        }

        public void SetOutputOn()
        {
            this.Invoke("SetOutputOn");
        }

        public void SetOutputOff()
        {
            this.Invoke("SetOutputOff");
        }

        public double ReadCurrent()
        {
            // ReadCurrent and MeasureCurrent forward to two different member names, so each needs
            // its own counterpart in the wrapped type. A null result throws NullReferenceException
            // on the unboxing cast to double.
            return (double)this.Invoke("ReadCurrent");
        }

        /// <summary>
        /// The accessor strings repeat these lowercase names, so they must keep matching the
        /// wrapped type's property names whatever the C# property is called.
        /// </summary>
        public string psAddress { get => (string)this.Invoke("get_psAddress"); set => this.Invoke("set_psAddress", value); }
        public TestSetControlInterfaceType psControlInterfaceType { get => (TestSetControlInterfaceType)this.Invoke("get_psControlInterfaceType"); set => this.Invoke("set_psControlInterfaceType", value); }
        public VISATYPE visaType { get => (VISATYPE)this.Invoke("get_visaType"); set => this.Invoke("set_visaType", value); }
        public int PowerSupplyChannel { get => (int)this.Invoke("get_PowerSupplyChannel"); set => this.Invoke("set_PowerSupplyChannel", value); }

        public string PowerSupplyModel { get => (string)this.Invoke("get_PowerSupplyModel"); set => this.Invoke("set_PowerSupplyModel", value); }

        public void Reset()
        {
            this.Invoke("Reset");
        }

        public void SetCurrentLimit(double currentLimit)
        {
            this.Invoke("SetCurrentLimit", currentLimit);
        }

        public void SetCurrentLimitType(string currentLimiType)
        {
            this.Invoke("SetCurrentLimitType", currentLimiType);
        }

        public void SetOutputResponseMode(string outputResponseMode)
        {
            this.Invoke("SetOutputResponseMode", outputResponseMode);
        }

        public void SetOutputState(string outputState)
        {
            this.Invoke("SetOutputState", outputState);
        }

        public double MeasureCurrent()
        {
            return (double)this.Invoke("MeasureCurrent");
        }

        public void SetCurrentMeasureRange(string currentMeasureRange)
        {
            this.Invoke("SetCurrentMeasureRange", currentMeasureRange);
        }

        public void SetLoadCapacitanceCompensation(string capacitanceCompensation)
        {
            this.Invoke("SetLoadCapacitanceCompensation", capacitanceCompensation);
        }
    }
}
