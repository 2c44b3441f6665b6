/*
 * Write, read, read with verification, or write and then verify by reading, numbered 0 to 3.
 */
namespace testapplication
{
    public enum DataProgramActionType
    {
        WriteData,
        ReadData,
        ReadDataWithVerification,
        WriteDataAndReadDataWithVerification
    }
}
