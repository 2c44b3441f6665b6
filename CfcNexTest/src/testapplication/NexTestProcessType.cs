/*
 * Process kinds. None is -1, so the default value 0 is Default rather than None.
 */
namespace testapplication
{
    public enum NexTestProcessType
    {
        None = -1,
        Default = 0,
        DutCommandUserInterface = 1,
        JotAutomationDiagnosticTest = 2,
        JotAutomationControllerUserInterface = 3,
        BoardTest = 4,
        ManualTest = 5,
        TciSbaCardValidation = 6,
        SwitchControlUnitUserInterface = 7
    }
}
