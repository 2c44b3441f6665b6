/*
 * Exposes an Agilent 8960 test set, including its power meter functions, by forwarding each member
 * to the inherited Invoke under the same name and casting the results. It extends TestSetWrapper,
 * whose constructor runs first, so the assignments here replace its target type name with
 * TestSetAgilent8960 and set IsStatic. The power meter members cover frequency, signal, band and
 * calibration setup, reading and measuring power, and releasePM and ClosePM.
 */
namespace TorneTo
{
    using IMoto;
    public class TestSetAgilent8960Wrapper : TestSetWrapper, ITestSetAgilent8960
    {
        private string TAG => this.GetType().FullName;
        public TestSetAgilent8960Wrapper()
        {
            this.DefaultAssemblyName = "motoequipment";
            this.WrappedTypeName = "TestSetAgilent8960";
            this.IsStatic = true;
        }
        /// <summary>
        /// The setter forwards the value as is; the getter casts the result to string, where a null
        /// stays null.
        /// </summary>
        public string PowerMeterSerialNumber { get => (string)this.Invoke("get_PowerMeterSerialNumber"); set => this.Invoke("set_PowerMeterSerialNumber", value); }

        public void PowerMeterSetFrequency(double freq)
        {
            this.Invoke("PowerMeterSetFrequency", freq);
        }

        public double PowerMeterReadPower()
        {
            return (double)this.Invoke("PowerMeterReadPower");
        }

        public void releasePM()
        {
            this.Invoke("releasePM");
        }

        public void ClosePM()
        {
            this.Invoke("ClosePM");
        }

        public void PowerMeterSetSignalType(string strSignalType)
        {
            this.Invoke("PowerMeterSetSignalType", strSignalType);
        }

        public void PowerMeterSetBandAndCalFactor(string band, string channel, RfDirection rfDirection, double factor)
        {
            this.Invoke("PowerMeterSetBandAndCalFactor", band, channel, rfDirection, factor);
        }

        /// <summary>
        /// Both PowerMeterSetBandAndCalFactor overloads forward to one name and differ only in
        /// argument count, four versus five. This one puts technology first.
        /// </summary>
        public void PowerMeterSetBandAndCalFactor(string technology, string band, string channel, RfDirection rfDirection, double factor)
        {
            this.Invoke("PowerMeterSetBandAndCalFactor", technology, band, channel, rfDirection, factor);
        }

        public void PowerMeterSetExpectedPower(double power)
        {
            this.Invoke("PowerMeterSetExpectedPower", power);
        }

        public double PowerMeterMeasureChannelPower()
        {
            return (double)this.Invoke("PowerMeterMeasureChannelPower");
        }

        public void PowerMeterSetMeasurementCoordination(string measurementCoordination)
        {
            this.Invoke("PowerMeterSetMeasurementCoordination", measurementCoordination);
        }

        public void PowerMeterSetModulation(string strModulation)
        {
            this.Invoke("PowerMeterSetModulation", strModulation);
        }

        public void PowerMeterClearRfCorrections(string rfPath, string rfDirection)
        {
            this.Invoke("PowerMeterClearRfCorrections", rfPath, rfDirection);
        }

        public void PowerMeterSetSignalBurstingState(string burstingState)
        {
            this.Invoke("PowerMeterSetSignalBurstingState", burstingState);
        }

        public bool IsEquipmentAvailable()
        {
            // A null result throws NullReferenceException when unboxed to bool, so the wrapped
            // member must return a value.
            return (bool)this.Invoke("IsEquipmentAvailable");
        }
    }  
}
