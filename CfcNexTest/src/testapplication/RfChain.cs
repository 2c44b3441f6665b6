/*
 * NotDefined is -1, so the default value 0 is Primary; no member takes the value 2.
 */
namespace testapplication
{
    public enum RfChain
    {
        NotDefined = -1,
        Primary = 0,
        Diversity = 1,
        PrimaryAndDiveristy = 3,
        Secondary = 4,
        SimultaneousVoice = 5,
        HORxD1 = 6
    }
}
