/*
 * Six comparison modes valued 0 to 5; None is the default zero.
 */
namespace testapplication
{
    public enum ValidationCriteria
    {
        None,
        ExactMatch,
        Contains,
        SubstringExactMatch,
        ValueCheck,
        SubstringValueCheck
    }
}
