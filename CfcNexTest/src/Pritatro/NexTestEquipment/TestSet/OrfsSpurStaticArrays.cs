using System;

namespace Pritatro.NexTestEquipment.TestSet
{
    /// <summary>
    /// Fixed offset tables for modulation and switching spur measurement. Each spur array is
    /// symmetric around a 0.0 entry, and its negative half lines up index for index with the
    /// matching frequency array. So spur index j and frequency index j name the same offset, and
    /// index Length-1-j is its positive mirror.
    /// </summary>
    public static class OrfsSpurStaticArrays
    {

        //spur measure offset frequency, in ascending order
        public static double[] modulationOrfsSpurArray = {
               //these values should not be changed: FAT, driver, etc. rely on them being in this order and sign
               -1.8,
               -1.6,
               -1.4,
               -1.2,
               -1.0,
               -0.8,
               -.6,
               -.4,
               -.25,
               -.2,
               -.1,

               0.0,

               //these values should not be changed: FAT, driver, etc. rely on them being in this order and sign
               .1,
               .2,
               .25,
               .4,
               .6,
               .8,
               1.0,
               1.2,
               1.4,
               1.6,
               1.8

        };

        //modulation freq array in descending order
        public static int[] modulationOrfsFreqArray = {
	           1800,1600,1400,1200,1000,800,600,400,250,200,100
        };

        //modulation bit position array, in descending order
        public static int[] modulationOrfsBitPositionArray ={
                                            //array index
           21,                              //0
           20,                              //1
           19,                              //2
           18,                              //3
           17,                              //4
           16,                              //5
           15,                              //6
           14,                              //7
           13,                              //8
           12,                              //9
           11,                              //10
           99999, //fake element, 0.0 spur  //11
           //using the "fake element" prevents hardcoding of array element positions in TmTcTransmitOrfs.cs
           10,                              //12
            9,                              //13
            8,                              //14
            7,                              //15
            6,                              //16
            5,                              //17
            4,                              //18
            3,                              //19
            2,                              //20
            1,                              //21
            0                               //22
        };

        /// <summary>
        /// The modulation and switching members reuse the same low bit values, so a mask of one
        /// group cannot be told apart from the other. Combine these flags only within one group.
        /// </summary>
        public enum eOrfsOffsets : int
        {
            //modulation offset frequencies hit & miss
            MOD_100_OFFSET = 0x00000001,
            MOD_200_OFFSET = 0x00000002,
            MOD_250_OFFSET = 0x00000004,
            MOD_400_OFFSET = 0x00000008,
            MOD_600_OFFSET = 0x00000010,
            MOD_800_OFFSET = 0x00000020,
            MOD_1000_OFFSET = 0x00000040,
            MOD_1200_OFFSET = 0x00000080,
            MOD_1400_OFFSET = 0x00000100,
            MOD_1600_OFFSET = 0x00000200,
            MOD_1800_OFFSET = 0x00000400,
            //switching offset frequencies hit & miss
            SWITCH_400_OFFSET = 0x00000001,
            SWITCH_600_OFFSET = 0x00000002,
            SWITCH_1200_OFFSET = 0x00000004,
            SWITCH_1800_OFFSET = 0x00000008
        }

        //switching spur measure offset frequency, in ascending order
        public static double[] switchOrfsSpurArray ={
               //these values should not be changed: FAT, driver, etc. rely on them being in this order and sign
               -1.8,
               -1.2,
               -.6,
               -.4,

               0.0,

               //these values should not be changed: FAT, driver, etc. rely on them being in this order and sign
               .4,
               .6,
               1.2,
               1.8
        };

        //switch freq array, in descending order
        public static int[] switchOrfsFreqArray ={
	           1800,1200,600,400		
        };

        //switch bit position array
        public static int[] switchOrfsBitPositionArray ={
                                            //array index
           30,                              //0
           29,                              //1
           28,                              //2
           27,                              //3
           99999, //fake element, 0.0 spur  //4
           //using the "fake element" prevents hardcoding of array element positions in TmTcTransmitOrfs.cs
           26,                              //5
           25,                              //6
           24,                              //7
           23,                              //8
        };

        /// <summary>
        /// Returns one flag per entry of modulationOrfsSpurArray (23 flags). A first element of
        /// "3gpp" turns every flag on, including the 0.0 entry. Otherwise only the 0.0 flag stays
        /// false, because no frequency maps to it. An empty or null array throws when element 0 is
        /// read.
        /// </summary>
        public static bool[] ModulationOffsetOnOffIndex(string[] spursToMeasure)
        {
            bool[] onOffIndex = new bool[modulationOrfsSpurArray.Length];
            // Only element 0 is checked for "3gpp"; a "3gpp" at a later position is just an
            // unmatched entry.
            if(spursToMeasure[0].CompareTo("3gpp") == 0)
            {
                for (int x = 0; x < onOffIndex.Length; x++)
                {
                    onOffIndex[x] = true;
                }
            }
            else
            {
                // Each requested value is matched as text against the kHz frequency list. Values
                // that match nothing, such as "100.0" or " 100", are skipped silently. Duplicates
                // only set the same flags again.
                int symmetricalOrfsIndex = 0;
                for (int i = 0; i < spursToMeasure.Length; i++)
                {
                    for (int j = 0; j < modulationOrfsFreqArray.Length; j++)
                    {
                        if (spursToMeasure[i].CompareTo(modulationOrfsFreqArray[j].ToString()) == 0)
                        {
                            // This sets the mirror offset. For "1800", j is 0, so flags 0 (-1.8)
                            // and 22 (+1.8) turn on. For "100", j is 10, so flags 10 (-0.1) and 12
                            // (+0.1) turn on.
                            symmetricalOrfsIndex = onOffIndex.Length - j - 1;
                            onOffIndex[j] = true;
                            onOffIndex[symmetricalOrfsIndex] = true;
                            break;
                        }
                    }
                }
            }
            return onOffIndex;
        }
        /// <summary>
        /// Builds a comma-separated list of modulation frequencies that were not requested, in
        /// descending order. For example, requesting only "400" and "200" gives
        /// "1800,1600,1400,1200,1000,800,600,250,100". Requesting all of them gives an empty
        /// string.
        /// </summary>
        public static string ModulationSpursToTurnOff(string[] spursToMeasure) //input parameter is readBackSpurs, which were sent to the BB
        {
            string spursToTurnOff = "";

            bool[] onOffIndex = OrfsSpurStaticArrays.ModulationOffsetOnOffIndex(spursToMeasure);

            // Only the negative half of the flags is read. Index i there is the same offset as
            // modulationOrfsFreqArray[i], and the positive half mirrors it.
            for (int i = 0; i < OrfsSpurStaticArrays.modulationOrfsFreqArray.Length; i++)//for each element in this array
            {
                if (onOffIndex[i] == false) //array elements that are set "true" are the modulation offsets being measured
                {
                    if(0 < spursToTurnOff.Length) //the first time though the loop the length will be zero, therefore don't add the "," on the front
                    {
                        spursToTurnOff = spursToTurnOff + ",";
                    }
                    spursToTurnOff = spursToTurnOff + OrfsSpurStaticArrays.modulationOrfsFreqArray[i];
                }
            }
            // This runs after the loop, so in "3gpp" mode the loop result (empty, since every flag
            // is true) is replaced by the literal "3gpp".
            if (spursToMeasure[0].CompareTo("3gpp") == 0)
            {
                spursToTurnOff = "3gpp";
            }
            return spursToTurnOff;
        }
        /// <summary>
        /// This is the switching counterpart of ModulationOffsetOnOffIndex, with 9 flags. For
        /// "400", j is 3, so flags 3 (-0.4) and 5 (+0.4) turn on. The 0.0 flag at index 4 is set
        /// only in "3gpp" mode.
        /// </summary>
        public static bool[] SwitchingOffsetOnOffIndex(string[] spursToMeasure)
        {
            bool[] onOffIndex = new bool[switchOrfsSpurArray.Length];
            if(spursToMeasure[0].CompareTo("3gpp") == 0)
            {
                for (int x = 0; x < onOffIndex.Length; x++)
                {
                    onOffIndex[x] = true;
                }
            }
            else
            {
                int symmetricalOrfsIndex = 0;
                for (int i = 0; i < spursToMeasure.Length; i++)
                {
                    for (int j = 0; j < switchOrfsFreqArray.Length; j++)
                    {
                        if (spursToMeasure[i].CompareTo(switchOrfsFreqArray[j].ToString()) == 0)
                        {
                            symmetricalOrfsIndex = onOffIndex.Length - j - 1;
                            onOffIndex[j] = true;
                            onOffIndex[symmetricalOrfsIndex] = true;
                            break;
                        }
                    }
                }
            }
            return onOffIndex;
        }
        /// <summary>
        /// Lists the switching frequencies that were not requested, in descending order. For
        /// example, requesting "600" alone gives "1800,1200,400". "3gpp" as the first element
        /// returns "3gpp".
        /// </summary>
        public static string SwitchingSpursToTurnOff(string[] spursToMeasure)
        {
            string spursToTurnOff = "";
            bool[] onOffIndex = OrfsSpurStaticArrays.SwitchingOffsetOnOffIndex(spursToMeasure);
            for (int i = 0; i < OrfsSpurStaticArrays.switchOrfsFreqArray.Length; i++)//for each element in this array
            {
                if (onOffIndex[i] == false) //array elements that are set "true" are the switching offsets being measured
                {
                    if (0 < spursToTurnOff.Length) //the first time though the loop the length will be zero, therefore don't add the "," on the front
                    {
                        spursToTurnOff = spursToTurnOff + ",";
                    }
                    spursToTurnOff = spursToTurnOff + OrfsSpurStaticArrays.switchOrfsFreqArray[i];
                }
            }
            if (spursToMeasure[0].CompareTo("3gpp") == 0)
            {
                spursToTurnOff = "3gpp";
            }
            return spursToTurnOff;
        }

    }
}
