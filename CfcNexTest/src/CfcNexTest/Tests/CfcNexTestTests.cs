/*
 * Holds plain data shapes used by tests, with no behaviour: Android ringtone entries with their
 * category enum, two Android key event values, and a description of a base test. BaseTestInfo
 * nests arrays of the precondition and parameter structs, tying the three base structs together.
 */
using System;
using System.Xml.Serialization;


namespace CfcNexTest.Tests
{
    #region ********** ANDROID **********
    #region Public Structure Declarations
    public struct AndroidRingtoneInfo
    {
        public string title;
        public string path; // This can be a URL.
        public string uri;
    }
    
    public enum ANDROID_RINGTONE_TYPE
    {
        RINGTONE = 0,
        NOTIFICATION = 1,
        ALARM = 2
    }

    #endregion Public Structure Declarations

    #region Public Enum Declarations
    
    public enum AndroidAPIkeyEvent
    {
        KEYCODE_NUMPAD_0 = 7,
        KEYCODE_NUMPAD_1 = 8

    }

    #endregion Public Enum Declarations
    #endregion ********** ANDROID **********

    #region ********** HCHT **********
    #endregion ********** HCHT **********
    #region ********** BASE **********

    public struct BaseTestInfo
    {
        public string Code;
        public string Name;
        public string Group;
        public string Description;
        public string FullTypeName;
        public string TypeName;
        /// <summary>
        /// Both arrays stay null until assigned, because a default struct leaves reference fields
        /// null.
        /// </summary>
        public BaseTestPreConditionInfo[] PreConditionInfo;
        public BaseTestParameterInfo[] ParametersInfo;
    }

    public struct BaseTestPreConditionInfo
    {
        public string Name;
        public string Value;
        public string Type;
    }

    /// <summary>
    /// Every field, including DefaultValue, is held as text alongside a Type string.
    /// </summary>
    public struct BaseTestParameterInfo
    {
        public string Name;
        public string DefaultValue;
        public string Description;
        public string Type;
    }
    #endregion ********** BASE **********
}
