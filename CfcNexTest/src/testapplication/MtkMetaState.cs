/*
 * Meta mode: MODEM_META (0) or SP_META (1).
 */
namespace testapplication
{
    public enum MtkMetaState
    {
        MODEM_META,
        SP_META
    }
}
