/*
 * Number encodings: Unsigned, SignMagnitude, TwosComplement or Absolute.
 */
namespace testapplication
{
    public enum NumericType
    {
        Unsigned,
        SignMagnitude,
        TwosComplement,
        Absolute
    }
}
