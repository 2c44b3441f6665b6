using System;
using IMoto;

namespace CfcNexTest.Tests
{
    //Apply the TestAttribute to the class that defines a test (Execute method)
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TestAttribute : System.Attribute
    {
        /// <summary>
        /// Group is not set here, so it stays null unless the attribute sets it.
        /// </summary>
        public TestAttribute()
        {
            Code = string.Empty;
            Description = string.Empty;
            Name = string.Empty;
            CqaGroup = string.Empty;
        }

        public TestAttribute(string code, string name, string group, string cqaGroup, string description)
        {
            Code = code;
            Name = name;
            Group = group;
            CqaGroup = cqaGroup;
            Description = description;
        }

        public string Code   //The Code of the test
        { get; set; }

        public string Name   //Test name
        { get; set; }

        public string Group  //Test group within the protocol: e.g. Modem
        { get; set; }

        public string CqaGroup  //Used for creating summary of test results
        { get; set; }

        public string Description //Description of the procedure executed, e.g. Ok_Set_Mode_To_Online
        { get; set; }
    }
}
