/*
 * RF instrument kind: TestSet (0) or PowerMeter (1).
 */
namespace testapplication
{
    public enum RfEquipmentType
    {
        TestSet,
        PowerMeter
    }
}
