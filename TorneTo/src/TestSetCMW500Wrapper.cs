/*
 * Exposes a CMW500 test set and its power meter calls by forwarding each member under its own name
 * to the inherited Invoke and casting the returned object. Its constructor runs after
 * TestSetWrapper's and replaces the target type name with TestSetCMW500. Every member has the same
 * name and parameter types as in the Agilent 8960 wrapper.
 */
namespace TorneTo
{
    using IMoto;
    public class TestSetCMW500Wrapper : TestSetWrapper, ITestSetCMW500
    {
        private string TAG => this.GetType().FullName;
        public TestSetCMW500Wrapper()
        {
            this.DefaultAssemblyName = "motoequipment";
            this.WrappedTypeName = "TestSetCMW500";
            this.IsStatic = true;
        }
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
        /// This overload takes the technology string first and sends five arguments, while the
        /// other sends four; both go to the wrapped PowerMeterSetBandAndCalFactor.
        /// </summary>
        public void PowerMeterSetBandAndCalFactor(string techlonogy, string band, string channel, RfDirection rfDirection, double factor)
        {
            this.Invoke("PowerMeterSetBandAndCalFactor", techlonogy, band, channel, rfDirection, factor);
        }

        public void PowerMeterSetExpectedPower(double power)
        {
            this.Invoke("PowerMeterSetExpectedPower", power);
        }

        public double PowerMeterMeasureChannelPower()
        {
            // Unboxing a null result to double throws NullReferenceException, so the wrapped
            // member must return a number.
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
            return (bool)this.Invoke("IsEquipmentAvailable");
        }
    }  
}
