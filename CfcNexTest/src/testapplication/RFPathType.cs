/*
 * The RF path is Conducted (0) or Radiated (1).
 */
namespace testapplication
{
    public enum RFPathType
    {
        Conducted,
        Radiated
    }
}
