using Xunit;

// The parts keep their services in static facades and read their settings from the environment, as the program does:
// test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
