/*
 * Four source kinds valued 0 to 3, with UPD the default zero.
 */
namespace testapplication
{
    public enum UpdModelfileOrToken
    {
        UPD,
        Modelfile,
        Token,
        IMEI
    }
}
