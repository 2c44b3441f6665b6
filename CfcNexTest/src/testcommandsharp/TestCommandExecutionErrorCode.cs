namespace testcommandsharp
{
    /// <summary>
    /// Error codes of a command's own execution, by the group callers name them with.
    /// </summary>
    public static class TestCommandExecutionErrorCode
    {
        public const TestCommandErrorCode CommandInternalError = TestCommandErrorCode.CommandInternalError;
    }

    /// <summary>
    /// Error codes of a subsystem command's execution, by the group callers name them with.
    /// </summary>
    public static class TestCommandSubSystemExecutionErrorCode
    {
        public const TestCommandErrorCode ModeConfigurationInvalidParameter = TestCommandErrorCode.ModeConfigurationInvalidParameter;
    }
}
