using System;
using Pritatro.NexTestEquipment.TestSet;

namespace Pritatro.DraleBex.Conversions
{
    /// <summary>
    /// Band and technology helpers of the test set types.
    /// </summary>
    public static partial class Conversion
    {
        /// <summary>
        /// The band number of an RF band: the CDMA band class (e.g. CDMA_800 gives 0, CDMA_AWS 15),
        /// the 3GPP operating band for WCDMA, TD-SCDMA and LTE (e.g. WCDMA_2100 gives 1, BAND_7 7),
        /// and for GSM the 3GPP band of the same frequencies (GSM_850 5, GSM_900 8, GSM_1800 3,
        /// GSM_1900 2). Bands without a number (NONE, broadcast bands) give 0.
        /// </summary>
        public static uint ConvertRfBandToBandNumber(RfBand band)
        {
            switch (band)
            {
                case RfBand.CDMA_800: return 0;
                case RfBand.CDMA_1900: return 1;
                case RfBand.CDMA_1800: return 4;
                case RfBand.CDMA_AWS: return 15;
                case RfBand.CDMA_BC10: return 10;
                case RfBand.CDMA_BC14: return 14;
                case RfBand.GSM_850: return 5;
                case RfBand.GSM_900: return 8;
                case RfBand.GSM_1800: return 3;
                case RfBand.GSM_1900: return 2;
                case RfBand.WCDMA_2100: return 1;
                case RfBand.WCDMA_1900: return 2;
                case RfBand.WCDMA_1800: return 3;
                case RfBand.WCDMA_1700: return 4;
                case RfBand.WCDMA_850: return 5;
                case RfBand.WCDMA_900: return 8;
            }
            // The other bands carry their number in the name: WCDMA_BAND_6, TD_SCDMA_BAND_34, BAND_7...
            string name = band.ToString();
            int index = name.LastIndexOf("BAND_", StringComparison.Ordinal);
            uint number;
            if (index >= 0 && uint.TryParse(name.Substring(index + 5), out number))
            {
                return number;
            }
            return 0;
        }

        /// <summary>
        /// The band class byte of an RF band; the same number as ConvertRfBandToBandNumber.
        /// </summary>
        public static byte ConvertRfBandToBandClass(RfBand band)
        {
            return (byte)ConvertRfBandToBandNumber(band);
        }

        public static bool DoesSignalTypeHaveCdma(SignalType signalType)
        {
            return signalType == SignalType.CDMA || signalType == SignalType.CDMA2000 || signalType == SignalType.EVDO_REV0 || signalType == SignalType.EVDO_REVA;
        }

        public static bool DoesSignalTypeHaveGsm(SignalType signalType)
        {
            return signalType == SignalType.GSM || signalType == SignalType.EDGE;
        }

        public static bool DoesSignalTypeHaveWcdma(SignalType signalType)
        {
            return signalType == SignalType.WCDMA || signalType == SignalType.WCDMA_HSDPA || signalType == SignalType.WCDMA_HSPA || signalType == SignalType.WCDMA_HSPA_PLUS;
        }

        public static bool DoesSignalTypeHaveTdScdma(SignalType signalType)
        {
            return signalType == SignalType.TD_SCDMA;
        }

        public static bool DoesSignalTypeHaveLte(SignalType signalType)
        {
            return signalType == SignalType.LTE_FDD || signalType == SignalType.LTE_TDD;
        }
    }
}
