/*
 * Three quality levels, explicitly ascending from StandardDefinition 0 to UltraHighDefinition 2.
 */
namespace testapplication
{
    public enum VideoQualtiyType
    {
        StandardDefinition = 0,
        HighDefinition = 1,
        UltraHighDefinition = 2,
    }
}
