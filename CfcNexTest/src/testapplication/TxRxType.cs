/*
 * Direction flag with TX as 0, the default, and RX as 1.
 */
namespace testapplication
{
    public enum TxRxType
    {
        TX,
        RX
    }
}
