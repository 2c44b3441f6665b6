/* Stand-in for the phasing calculator library (cadvancedphasingcalculatorim.dll): its one function the
   test commands call, RetrievingHexNumberFromSevenToEight. Built by CfcNexTest.csproj into
   libcadvancedphasingcalculatorim.so, which Mono loads for the DllImport in testcommandclass. */
#include <stdlib.h>

/* Reads Dec_in, a 7.8 signed fixed-point number written as hex digits (e.g. "0180" = 1.5,
   "FF00" = -1), and returns its value. pCDM and szEquipmentName name the calculator instance. */
double RetrievingHexNumberFromSevenToEight(void *pCDM, const char *szEquipmentName, const char *Dec_in)
{
    long value = strtol(Dec_in, NULL, 16) & 0xFFFF;
    if (value >= 0x8000)
    {
        value -= 0x10000;
    }
    return value / 256.0;
}
