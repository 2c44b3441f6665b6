using System.Security;
using IMoto;

namespace PelvoMex
{
    /// <summary>
    /// One record of the phone XML reflash log (PhoneXmlLog): the result of a use case run on a
    /// device, written as a RECORD element.
    /// </summary>
    public class XmlLogRecord
    {
        public XmlLogRecord(string result, UseCase useCase)
        {
            Result = result ?? string.Empty;
            CurrentUseCase = useCase;
        }

        public string MobileSerialNumber { get; set; } = string.Empty;
        public string TimeStamp { get; set; } = string.Empty;
        public string Result { get; set; }
        public UseCase CurrentUseCase { get; private set; }
        public string NewFlashVersion { get; set; } = string.Empty;
        public string NewFlexVersion { get; set; } = string.Empty;

        public override string ToString()
        {
            return "<RECORD>" +
                   Element("MOBILE_SERIAL_NUMBER", MobileSerialNumber) +
                   Element("TIME_STAMP", TimeStamp) +
                   Element("USE_CASE", CurrentUseCase.ToString()) +
                   Element("RESULT", Result) +
                   Element("NEW_FLASH_VERSION", NewFlashVersion) +
                   Element("NEW_FLEX_VERSION", NewFlexVersion) +
                   "</RECORD>";
        }

        private static string Element(string name, string value)
        {
            return "<" + name + ">" + SecurityElement.Escape(value ?? string.Empty) + "</" + name + ">";
        }
    }
}
