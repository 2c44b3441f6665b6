using System;


namespace CfcNexTest.DataAccess
{
    #region Public Delegate Declarations

    #endregion Public Delegate Declarations

    #region Public Structure Declarations
    #endregion Public Structure Declarations

    #region Public Enum Declarations
    /// <summary>
    /// Numeric values are explicit so stored or transmitted codes keep their meaning if members are
    /// reordered.
    /// </summary>
    public enum EMSDataConnectorElemntType
    {
        POST = 0,
        FLEX = 1

    }
    /// <summary>
    /// Connection contract for a data connector. Failures are reported through the error out
    /// parameter alongside the return value.
    /// </summary>
    public interface IDataConnector
    {
        bool IsConnected { get; set; }
        bool EstablishConnection(DataConnectorSection section, 
                                 out string error);
        string Collect(string inforequest, out string error);
        bool Distribute(string request, out string error);

    }
    /// <summary>
    /// One parametric test result record. TestTime and RecycleTime are in seconds.
    /// </summary>
    public struct ParametricDataStruct
    {
        /// <summary>
        /// ResultReading values a step reports besides pass (0) and skip (3) when its outcome is
        /// a state, not a pass or fail: unknown, programmed, not programmed.
        /// </summary>
        public const int ResultCodeUnknownRange = 100;
        public const int ResultCodeProgrammedRange = 101;
        public const int ResultCodeNotProgrammedRange = 102;
        public Int32 SequenceNumber;
        public string RecipeSection;
        public string ErrorMessage;
        public String TestName;
        public String TestCode;
        public String TestRevision;
        public double HighSpecification;
        public double LowSpecification;
        public double ResultReading;
        public double TestTime;          // In seconds.
        public double RecycleTime;       // In seconds.
        public Int32 Attempts;
        public Int32 Recycles;
        /// <summary>
        /// Only the listed codes are interpreted: 'P' pass, 'F' fail, ' ' not run, '-' skipped, '*'
        /// continue on fail.
        /// </summary>
        public char PassFail; // If ('F', FAIL // If ('P', PASS
        //   If (' ', NOT RUN // If ('-', SKIPPED
        //   If ('*', CONTINUE ON FAIL
        public String ClassName;
        public Double AlarmWarningLimit;
        public String UserDefined1;
        public String UserDefined2;
        
        // Additional Parametric Data include these fields:        
        public String TestDescription;
        public String TestCategory;
        public String TestSubCategory;
        public String TestTextValue;
        public bool TestHasVariableResultReading;
        public UInt32 MaxAttempts;


    }
    /// <summary>
    /// Unit_Data_Set field names; const, as data attributes take them.
    /// </summary>
    public static class TestConstants
    {
        public const string ULMA1_FieldName = "ULMA1";
    }
    public enum PhonePartStatus
    {
        Unknown = 0,
        Engineering = 1,
        Production = 2
    }

    #endregion Public Enum Declarations

    #region Public Classes
    #endregion Public Classes
}
