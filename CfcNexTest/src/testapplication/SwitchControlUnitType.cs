/*
 * Switch control unit hardware kinds, numbered 0 to 3.
 */
namespace testapplication
{
    public enum SwitchControlUnitType
    {
        MiniCircuits,
        Pritatro_I2C,
        Numato,
        RSTechSP8T
    }
}
