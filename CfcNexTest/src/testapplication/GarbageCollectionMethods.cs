/*
 * Garbage collection choices, numbered 0 to 4. Each name adds one more option to the one before
 * it: all generations, then a chosen generation, timing, blocking and finally compacting.
 */
namespace testapplication
{
    public enum GarbageCollectionMethods
    {
        ForceGarbageCollectionOfAllGenerations,
        ForceGarbageCollectionOfGenZeroThroughSpecifiedGen,
        ForceGarbageCollectionOfGenZeroThroughSpecifiedGenAtSpecificTime,
        ForceGarbageCollectionOfGenZeroThroughSpecifiedGenAtSpecificTimeWithBlocking,
        ForceGarbageCollectionOfGenZeroThroughSpecifiedGenAtSpecificTimeWithBlockingAndCompacting
    }
}
