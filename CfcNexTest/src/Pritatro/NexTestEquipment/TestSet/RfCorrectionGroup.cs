/*
 * Maps an RF band name to a SignalType: substring checks run in a fixed order, then exact matches
 * against RfBand enum names, and anything unmatched gives DO_NOT_CARE. Numbered BAND_ names are
 * parsed and range-checked, and a number outside the supported ranges shows a blocking message box
 * before DO_NOT_CARE is returned.
 */
using System;
using System.Linq;

namespace Pritatro.NexTestEquipment.TestSet
{
    public class RfCorrectionGroup
    {
        /// <summary>
        /// Only non-string arguments bind here, because a string argument picks the more specific
        /// string overload; the result is always an empty string.
        /// </summary>
        public static string ConvertRfBandToSignalType (object ignore)
        {
            return string.Empty;
        }

        public static SignalType ConvertRfBandToSignalType (string rfBand)
        {
            SignalType convertedBandType = SignalType.DO_NOT_CARE;

            // Order matters: "WCDMA" and "TD_SCDMA" both contain "CDMA" and so are tested first,
            // and "BAND_n" is tested before "BAND_", which it contains.
            if (rfBand.Contains ("WCDMA"))
            {
                convertedBandType = SignalType.WCDMA;
            }
            else if (rfBand.Contains ("TD_SCDMA"))
            {
                convertedBandType = SignalType.TD_SCDMA;
            }
            else if (rfBand.Contains ("CDMA"))
            {
                convertedBandType = SignalType.CDMA;
            }
            else if (rfBand.Contains ("GSM"))
            {
                convertedBandType = SignalType.GSM;
            }
            else if (rfBand.Contains ("BAND_n"))        // NR (5G) bands
            {
                // Splitting on 'n' must give exactly two parts, e.g. "BAND_n78" gives "BAND_" and
                // "78", so band 78 and NR5GFR1; a name with another 'n' or a non-numeric tail
                // returns DO_NOT_CARE.
                string[] tmp = rfBand.Split ('n');
                int bandNumber;
                if (tmp.Length != 2 || !int.TryParse (tmp[1], out bandNumber)) // Ex: BAND_n14
                {
                    return SignalType.DO_NOT_CARE;
                }
                // 1 to 255 maps to FR1 and 257 to 261 to FR2; e.g. n258 falls in FR2, while n256
                // falls in neither range and reaches the message box.
                if (bandNumber >= 1 && bandNumber <= 255)
                {
                    convertedBandType = SignalType.NR5GFR1;
                }
                else if (bandNumber >= 257 && bandNumber <= 261)
                {
                    convertedBandType = SignalType.NR5GFR2;
                }
                else      // NR band not supported
                {
                    // After the box is closed, convertedBandType is still DO_NOT_CARE, and that is
                    // what is returned.
                    System.Windows.Forms.MessageBox.Show ("Invalid band of '" + rfBand + "' sent to " +
                                        "ConvertRfBandToSignalType (in Pritatro.NextestEquipment solution, " +
                                        "RfCorrection.cs), Please check for supported band",
                                        "BAND ERROR", System.Windows.Forms.MessageBoxButtons.OK);
                }
            }
            else if (rfBand.Contains ("BAND_"))         // LTE bands
            {
                int bandNumber;
                // The number must be the second underscore-separated field: "BAND_13" gives 13 and
                // LTE_FDD, "BAND_41" gives LTE_TDD, while "LTE_BAND_3" yields "BAND", fails to
                // parse and returns DO_NOT_CARE.
                if (!int.TryParse (rfBand.Split ('_')[1], out bandNumber)) // Ex: BAND_13
                {
                    return SignalType.DO_NOT_CARE;
                }
                if ((bandNumber >= 1 && bandNumber <= 32) ||    // 1 to 32
                    (bandNumber >= 65 && bandNumber <= 76) ||    // 65 to 76
                    (bandNumber == 252) ||
                    (bandNumber == 255))
                {
                    convertedBandType = SignalType.LTE_FDD;
                }
                else if (bandNumber >= 33 && bandNumber <= 51) // 33 to 51
                {
                    convertedBandType = SignalType.LTE_TDD;
                }
                else     // LTE band not supported
                {
                    System.Windows.Forms.MessageBox.Show ("Invalid band of '" + rfBand + "' sent to " +
                                        "ConvertRfBandToSignalType (in Pritatro.NextestEquipment solution, " +
                                        "RfCorrection.cs), Please check for supported band",
                                        "BAND ERROR", System.Windows.Forms.MessageBoxButtons.OK);
                }
            }
            else if (rfBand.Contains ("WLAN"))
            {
                convertedBandType = SignalType.WLAN;
            }
            else if (rfBand == RfBand.LBAND.ToString ())
            {
                // This check and the ones after it compare the whole string with an RfBand name,
                // so any extra text around the name matches nothing and leaves DO_NOT_CARE.
                convertedBandType = SignalType.GPS;
            }
            else if (rfBand == RfBand.ISM.ToString ())
            {
                convertedBandType = SignalType.BLUETOOTH;
            }
            else if (rfBand == RfBand.NONE.ToString ())
            {
                convertedBandType = SignalType.CW;
            }
            else if (rfBand == RfBand.FM.ToString ())
            {
                convertedBandType = SignalType.RADIO_BROADCAST;
            }
            else if (rfBand == RfBand.AM.ToString ())
            {
                convertedBandType = SignalType.RADIO_BROADCAST;
            }
            else if (rfBand == RfBand.ISDB_T_UHF.ToString ())
            {
                convertedBandType = SignalType.ISDB_T;
            }
            else if (rfBand == RfBand.ISDB_T_VHF.ToString ())
            {
                convertedBandType = SignalType.ISDB_T;
            }
            else if (rfBand == RfBand.ISDB_Tb_UHF.ToString ())
            {
                convertedBandType = SignalType.ISDB_Tb;
            }
            else if (rfBand == RfBand.ISDB_Tb_VHF.ToString ())
            {
                convertedBandType = SignalType.ISDB_Tb;
            }
            return convertedBandType;
        }
    }
}
