/*
 * Sensors are numbered from 1, so the default value 0 names no member.
 */
namespace testapplication
{
    public enum ProximitySensorType
    {
        Primary = 1,
        Secondary = 2,
        Third = 3
    }
}
