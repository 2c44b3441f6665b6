/*
 * Builds the parameter string for the P2K calibration command with opcode "1000" from the
 * properties a caller sets, with a field layout chosen by E_CalAction. Build fills BandDictionary
 * and uses it to turn Band into a two-hex-digit code. It then joins the action byte, the integer
 * fields as fixed-width uppercase hex, and the string fields unchanged, and passes the result to
 * the base Build(string). The three element actions need a known band; without one they return 1
 * and nothing is built.
 */
using System;
using System.Collections.Generic;


namespace testcommandsharp
{
    // E_CAL Test Command: OPCode 1000 --> Used for reading and writing calibrations
    public class E_CAL : testcommandclass
    {
        public override int Build()
        {
            // Indexer assignment overwrites existing keys, so Build can run more than once on the
            // same object without a duplicate-key exception. BAND_26 to BAND_32 are not listed, so
            // they count as unknown bands.
            BandDictionary["BAND_0"] = "00";
            BandDictionary["BAND_1"] = "01";
            BandDictionary["BAND_2"] = "02";
            BandDictionary["BAND_3"] = "03";
            BandDictionary["BAND_4"] = "04";
            BandDictionary["BAND_5"] = "05";
            BandDictionary["BAND_6"] = "06";
            BandDictionary["BAND_7"] = "07";
            BandDictionary["BAND_8"] = "08";
            BandDictionary["BAND_9"] = "09";
            BandDictionary["BAND_10"] = "0A";
            BandDictionary["BAND_11"] = "0B";
            BandDictionary["BAND_12"] = "0C";
            BandDictionary["BAND_13"] = "0D";
            BandDictionary["BAND_14"] = "0E";
            BandDictionary["BAND_15"] = "0F";
            BandDictionary["BAND_16"] = "10";
            BandDictionary["BAND_17"] = "11";
            BandDictionary["BAND_18"] = "12";
            BandDictionary["BAND_19"] = "13";
            BandDictionary["BAND_20"] = "14";
            BandDictionary["BAND_21"] = "15";
            BandDictionary["BAND_22"] = "16";
            BandDictionary["BAND_23"] = "17";
            BandDictionary["BAND_24"] = "18";
            BandDictionary["BAND_25"] = "19";
            BandDictionary["BAND_33"] = "21";
            BandDictionary["BAND_34"] = "22";
            BandDictionary["BAND_35"] = "23";
            BandDictionary["BAND_36"] = "24";
            BandDictionary["BAND_37"] = "25";
            BandDictionary["BAND_38"] = "26";
            BandDictionary["BAND_39"] = "27";
            BandDictionary["BAND_40"] = "28";

            // BandValue stays empty when Band is missing and TryGetValue sets it to null when Band
            // is unknown; the checks below treat both the same as empty.
            String BandValue = string.Empty;
            // TryGetValue throws on a null key, so Band is checked first.
            if (Band != null)
                BandDictionary.TryGetValue(Band, out BandValue);

            switch(this.E_CalAction)
            {
                case Action.ReadSingleCalibrationElement:    
                    // Example: DataLocation 1, RAT 2, Band "BAND_10" and ElementID 300 give
                    // "00"+"01"+"02"+"0A"+"012C" = "0001020A012C". X2 and X4 only set minimum
                    // widths, so a value above 0xFF or 0xFFFF widens its field and shifts every
                    // field after it.
                    string param_str_1 = ((int)E_CalAction).ToString("X2") + this.DataLocation.ToString("X2") +
                    this.RAT.ToString("X2") + BandValue + this.ElementID.ToString("X4");

                    if (!string.IsNullOrEmpty(BandValue))
                    { 
                        return Build(param_str_1); 
                    }

                    else
                    {
                        // Returns 1 when the band is missing or unknown, and the string built
                        // above is discarded.
                        return 1;
                    }

                case Action.WriteSingleCalibrationElementToNVMAndRF:
                    // Unlike the read layout, this one has no DataLocation byte. DataOffset, as
                    // four hex digits, sits between ElementID and the raw CalibrationData text.
                    string param_str_2 = ((int)E_CalAction).ToString("X2") + this.RAT.ToString("X2") + BandValue + this.ElementID.ToString("X4") +
                    this.DataOffset.ToString("X4") + this.CalibrationData;

                    if (!string.IsNullOrEmpty(BandValue))
                    {
                        return Build(param_str_2);
                    }

                    else
                    {
                        return 1;
                    }

                case Action.WriteMulitpleCalibrationElementsToNVMAndRF:
                    // Same layout as the single write, except that SizeOfCalibrationData fills the
                    // four-digit slot that DataOffset holds there.
                    string param_str_3 = ((int)E_CalAction).ToString("X2") + this.RAT.ToString("X2") + BandValue + this.ElementID.ToString("X4") +
                    this.SizeOfCalibrationData.ToString("X4") + this.CalibrationData;

                    if (!string.IsNullOrEmpty(BandValue))
                    {
                        return Build(param_str_3);
                    }

                    else
                    {
                        return 1;
                    }
                    
                case Action.ReadBlockFromRF:
                    // GRAD is appended unchanged and Band is not checked here; a null GRAD adds
                    // nothing to the string.
                    string param_str_4 = ((int)E_CalAction).ToString("X2") + this.GRAD;
                    return Build(param_str_4);

                default:
                    // Reached only when a value outside the four declared actions is cast to
                    // Action; returns 0 without building.
                    return 0;
            }
        }

        public enum Action
        {
            ReadSingleCalibrationElement = 0x00,
            WriteSingleCalibrationElementToNVMAndRF = 0x01,
            WriteMulitpleCalibrationElementsToNVMAndRF = 0x02,
            ReadBlockFromRF = 0x03
        }

        [TestCommandInput]
        public Action E_CalAction { set; get; }

        public int DataLocation { set; get; }

        public int RAT { set; get; }

        public string Band { set; get; }

        public int ElementID { set; get; }

        public int DataOffset { set; get; }

        public string CalibrationData { set; get; }

        public int SizeOfCalibrationData { set; get; }

        public string GRAD { set; get; }

        /// <summary>
        /// Starts with room for 25 entries and grows to hold the 34 bands that Build adds.
        /// </summary>
        private Dictionary<string, string> BandDictionary = new Dictionary<string, string>(25);

        public E_CAL()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "1000";
        }
    }
}
