/*
 * Specializes the equipment exception for test set errors, keyed by a TestSetErrorCode enum
 * instead of an int. Each constructor passes a preformatted message to the base's message-only
 * constructor, then sets HResult, the enum code and the priority itself.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Pritatro.NexTestEquipment.TestSet
{
    [Serializable]
    public class TestSetException : EquipmentException
    {
        /// <summary>
        /// This hides the inherited int ErrorCode, which the constructors leave at 0, so reading
        /// ErrorCode through an EquipmentException reference gives 0; HResult holds the enum's
        /// numeric value.
        /// </summary>
        public new TestSetErrorCode ErrorCode { get; set; }



        /// <summary>
        /// Only the priority is set, so ErrorCode keeps the enum's default value.
        /// </summary>
        public TestSetException(string message, TraceEventType exceptionPriorityLevel) : base(message)
        {
            this.ExceptionPriorityLevel = exceptionPriorityLevel;
        }

        /// <summary>
        /// The message holds both the code's name and number; for a member valued 3, the second
        /// line reads "Test set error code: 3".
        /// </summary>
        public TestSetException(TestSetErrorCode errorCode, string message, TraceEventType exceptionPriorityLevel) : base(string.Concat(new object[]
        {
            "Test set error code name: ",
            errorCode.ToString(),
            "\r\nTest set error code: ",
            (int)errorCode,
            "\r\n\r\nTest set error details:\r\n",
            message
        }))
        {
            HResult = (int)errorCode;
            ErrorCode = errorCode;
            ExceptionPriorityLevel = exceptionPriorityLevel;
        }

        /// <summary>
        /// Reads inner.Message, so inner must not be null.
        /// </summary>
        public TestSetException(TestSetErrorCode errorCode, string message, TraceEventType exceptionPriorityLevel, Exception inner) : base(string.Concat(new object[]
        {
            "Test set error code name: ",
            errorCode.ToString(),
            "\r\nTest set error code: ",
            (int)errorCode,
            "\r\n\r\nTest set error details:\r\n",
            message,
            "\r\n\r\n",
            inner.Message
        }), inner)
        {
            HResult = (int)errorCode;
            ErrorCode = errorCode;
            ExceptionPriorityLevel = exceptionPriorityLevel;
        }

        public TestSetException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
