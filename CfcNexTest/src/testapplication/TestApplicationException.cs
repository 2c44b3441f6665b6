using System;
using System.Diagnostics;

namespace testapplication
{
    /// <summary>
    /// Failure raised by the test application, carrying its TestAppErrorCode (also copied into
    /// HResult) and a priority level.
    /// </summary>
    [Serializable]
    public class TestApplicationException : Exception
    {
        public TestAppErrorCode ErrorCode { get; set; }
        public TraceEventType ExceptionPriorityLevel { get; set; }

        public TestApplicationException(TestAppErrorCode errorCode, string message, TraceEventType exceptionPriorityLevel) : base(string.Concat(new object[]
        {
            "Test application error code name: ",
            errorCode.ToString(),
            "\r\nTest application error code: ",
            (int)errorCode,
            "\r\n\r\nTest application error details:\r\n",
            message
        }))
        {
            HResult = (int)errorCode;
            ErrorCode = errorCode;
            ExceptionPriorityLevel = exceptionPriorityLevel;
        }
    }
}
