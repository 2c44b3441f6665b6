/*
 * Bitwise operation choice: AND (0), XOR (1) or OR (2).
 */
namespace testapplication
{
    public enum OperationMethod
    {
        AND,
        XOR,
        OR
    }
}
