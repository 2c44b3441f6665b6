/*
 * Connection over serial or USB, through the preloader or combo keys, numbered 0 to 3.
 */
namespace testapplication
{
    public enum MtkPhoneConnectionMode
    {
        SerialPreloader,
        SerialComboKeys,
        UsbPreloader,
        UsbComboKeys
    }
}
