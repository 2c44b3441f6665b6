/*
 * Hardware ID checks: Sku, version or ProductName, with AllSubtests as 3.
 */
namespace testapplication
{
    public enum HardwareIdSubtest
    {
        Sku,
        version,
        ProductName,
        AllSubtests
    }
}
