/*
 * Exposes a digital multimeter through IDMM. Each property accessor and method is forwarded to the
 * inherited Invoke with its member name as a string, and the returned object is cast back to the
 * declared type. The constructor only records the target assembly and type name and sets IsStatic.
 * The 34972A_34901A subclass reuses every forwarding member and changes only the target type name,
 * because its constructor runs after the base constructor and overwrites the values set there.
 */
namespace TorneTo
{
    using IMoto;
    public class DigitalMultiMeterWrapper : Wrapper, IDMM
    {
        private string TAG => this.GetType().FullName;

        public DigitalMultiMeterWrapper()
        {
            this.DefaultAssemblyName = "motoequipment";
            this.WrappedTypeName = "DigitalMultiMeter";
            this.IsStatic = true;
        }

        public string Address
        {
            get
            {
                // get_Address and set_Address are the CLR names of a property's accessors, so
                // these strings must match the target property name exactly.
                return (string)this.Invoke("get_Address");
            }
            set
            {
                this.Invoke("set_Address", value);
            }
        }

        public VISATYPE VisaType
        {
            get
            {
                return (VISATYPE)this.Invoke("get_VisaType");
            }
            set
            {
                this.Invoke("set_VisaType", value);
            }
        }

        public TestSetControlInterfaceType ControlInterfaceType
        {
            get
            {
                return (TestSetControlInterfaceType)this.Invoke("get_ControlInterfaceType");
            }
            set
            {
                this.Invoke("set_ControlInterfaceType", value);
            }
        }

        public void Preset()
        {
            this.Invoke("Preset");
        }

        public void WriteCmd(string cmd)
        {
            this.Invoke("WriteCmd", cmd);
        }

        public string QueryCmd(string cmd)
        {
            return (string)this.Invoke("QueryCmd", cmd);
        }
    }
    public class DigitalMultiMeter_34972A_34901AWrapper : DigitalMultiMeterWrapper, IDMM_34972A_34901A
    {
        private string TAG => this.GetType().FullName;
        public DigitalMultiMeter_34972A_34901AWrapper()
        {
            this.DefaultAssemblyName = "motoequipment";
            this.WrappedTypeName = "DigitalMultiMeter_34972A_34901A";
            this.IsStatic = true;
        }
    }
}
