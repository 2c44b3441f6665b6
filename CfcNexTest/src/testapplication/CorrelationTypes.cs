using System;

namespace testapplication
{
    /// <summary>
    /// One correlated test of a correlation file: its value and, optionally, an offset per frequency.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.testvendor.example/globaltest/nextest2010/correlation")]
    public class TestType
    {
        public string Name { get; set; }

        public string BenchName { get; set; }

        public DateTime CalibrationDate { get; set; }

        public double Value { get; set; }

        public string ValueDescription { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("FrequencyOffset")]
        public FrequencyOffsetType[] FrequencyOffset { get; set; }
    }

    /// <summary>
    /// The offset a correlated test applies at one frequency.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.testvendor.example/globaltest/nextest2010/correlation")]
    public class FrequencyOffsetType
    {
        public double Frequency { get; set; }

        public double Offset { get; set; }
    }
}
