namespace CfcNexTest
{
    /// <summary>
    /// The test executive's command line as the host hands it in. SystemName selects the
    /// per-system configuration sections ("SYSTEM/sectionname"); an empty SystemProcess makes the
    /// data manager take the process from the station setup section.
    /// </summary>
    public static class CommandLineArguments
    {
        public static string SystemName { get; set; }

        public static string SystemProcess { get; set; }

        public static string SystemStation { get; set; }
    }
}
