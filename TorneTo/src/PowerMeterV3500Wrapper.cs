/*
 * Drives a power meter through a different assembly from the utility wrappers. The constructor
 * names that assembly and marks the target static, and each member besides TAG then passes its
 * member name and arguments to the inherited Invoke and casts the result. Frequency, signal type,
 * band and calibration factor, expected power and modulation are set by separate calls, and this
 * code imposes no order among them. The serial number is read and written through its get_ and
 * set_ accessor names.
 */
using IMoto;
using System.Windows.Forms;

namespace TorneTo {
    public class PowerMeterV3500Wrapper : Wrapper, IPowerMeterV3500 {
        string TAG => GetType().FullName;

        public PowerMeterV3500Wrapper() {
            DefaultAssemblyName = "motoequipment";
            WrappedTypeName = "PowerMeterV3500";
            IsStatic = true;
        }

        public string PowerMeterSerialNumber {
            get { return (string)Invoke("get_PowerMeterSerialNumber"); }
            set { Invoke("set_PowerMeterSerialNumber", value); }
        }

        public void PowerMeterSetFrequency(double freq) {
            Invoke("PowerMeterSetFrequency", freq);
        }

        /// <summary>
        /// Unboxing to double throws if the target returns null or a boxed value of another numeric
        /// type, such as a float, rather than converting it.
        /// </summary>
        public double PowerMeterReadPower() {
            return (double)Invoke("PowerMeterReadPower");
        }

        public void releasePM() {
            Invoke("releasePM");
        }

        public void ClosePM() {
            Invoke("ClosePM");
        }

        public void PowerMeterSetSignalType(string strSignalType) {
            Invoke("PowerMeterSetSignalType", strSignalType);
        }

        public void PowerMeterSetBandAndCalFactor(string band, string channel, RfDirection rfDirection, double factor) {
            Invoke("PowerMeterSetBandAndCalFactor", band, channel, rfDirection, factor);
        }

        /// <summary>
        /// Both overloads send the member name PowerMeterSetBandAndCalFactor. Only the extra
        /// leading technology string separates the two, so the argument count is what selects the
        /// target version.
        /// </summary>
        public void PowerMeterSetBandAndCalFactor(string technology, string band, string channel, RfDirection rfDirection, double factor) {
            Invoke("PowerMeterSetBandAndCalFactor", technology, band, channel, rfDirection, factor);
        }

        public void PowerMeterSetExpectedPower(double power) {
            Invoke("PowerMeterSetExpectedPower", power);
        }

        public double PowerMeterMeasureChannelPower() {
            return (double)Invoke("PowerMeterMeasureChannelPower");
        }

        public void PowerMeterSetMeasurementCoordination(string measurementCoordination) {
            Invoke("PowerMeterSetMeasurementCoordination", measurementCoordination);
        }

        public void PowerMeterSetModulation(string strModulation) {
            Invoke("PowerMeterSetModulation", strModulation);
        }

        public void PowerMeterClearRfCorrections(string rfPath, string rfDirection) {
            Invoke("PowerMeterClearRfCorrections", rfPath, rfDirection);
        }

        public void PowerMeterSetSignalBurstingState(string burstingState) {
            Invoke("PowerMeterSetSignalBurstingState", burstingState);
        }

        /// <summary>
        /// The bool unbox means a null reply throws NullReferenceException instead of reading as
        /// false.
        /// </summary>
        public bool IsEquipmentAvailable() {
            return (bool)Invoke("IsEquipmentAvailable");
        }
    }
}
