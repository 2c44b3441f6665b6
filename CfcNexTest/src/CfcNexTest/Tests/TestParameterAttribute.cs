using System;

namespace CfcNexTest.Tests
{
    //Apply this attribute to each test property that should be exposed to the user via the xml package, or UI
    //These will appear as defaults when the test is used by the test engine (colored magenta after the package is setup for a phone)

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class TestParameterAttribute : System.Attribute
    {
        /// <summary>
        /// Both values start empty, so a parameter declared without a DefaultValue gets "" rather
        /// than null.
        /// </summary>
        public TestParameterAttribute()
        {
            DefaultValue = string.Empty;
            Description = string.Empty;
        }

        public TestParameterAttribute(string defaultValue, string description)
        {
            DefaultValue = defaultValue;
            Description = description;
        }

        public string DefaultValue
        { get; set; } //Default value of the test parameter
        public string Description   //Description of the property
        { get; set; }
    }

}
