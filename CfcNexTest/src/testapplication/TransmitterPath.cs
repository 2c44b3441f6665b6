/*
 * Two transmitter path selectors, with Tx0 as 0 and Tx1 as 1.
 */
namespace testapplication
{
    public enum TransmitterPath
    {
        Tx0,
        Tx1
    }
}
