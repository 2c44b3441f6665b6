/*
 * Declares an internal class with no fields, members, or behavior beyond an empty constructor.
 */
namespace CfcNexTest.Data
{
    class DummyCfcNexTestData
    {
        public DummyCfcNexTestData()
        {
        }
    }
}
