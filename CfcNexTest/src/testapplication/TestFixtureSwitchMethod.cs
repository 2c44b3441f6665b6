/*
 * Three switch sensing options valued 0 to 2, with NotYetDefined last.
 */
namespace testapplication
{
    public enum TestFixtureSwitchMethod
    {
        I2cReadDvmShortForClosedMethod,
        TypeCInterfaceReadGpioMethod,
        NotYetDefined
    }
}
