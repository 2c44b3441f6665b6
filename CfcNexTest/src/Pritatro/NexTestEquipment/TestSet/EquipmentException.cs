/*
 * Defines an equipment-failure exception that carries an integer error code and a TraceEventType
 * priority along with the message. The coded constructors put the code and details into the
 * message text and also copy the code into HResult. The plain constructors leave both extra
 * properties at their defaults.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Pritatro.NexTestEquipment.TestSet
{
    [Serializable]
    public class EquipmentException : Exception
    {
        public int ErrorCode { get; set; }
        public TraceEventType ExceptionPriorityLevel { get; set; }

        public EquipmentException()
        {
        }

        public EquipmentException(string message) : base(message)
        {
        }

        public EquipmentException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// For code 5 and message "Timeout", the message reads "Error code: 5", a blank line,
        /// "Details:", then "Timeout".
        /// </summary>
        public EquipmentException(int errorCode, string message, TraceEventType exceptionPriorityLevel) : base(string.Concat(new object[]
        {
            "Error code: ",
            errorCode,
            "\r\n\r\nDetails:\r\n",
            message
        }))
        {
            HResult = errorCode;
            ErrorCode = errorCode;
            ExceptionPriorityLevel = exceptionPriorityLevel;
        }

        /// <summary>
        /// The inner exception's message is appended after a blank line, so inner must not be null.
        /// </summary>
        public EquipmentException(int errorCode, string message, TraceEventType exceptionPriorityLevel, Exception inner) : base(string.Concat(new object[]
        {
            "Error code: ",
            errorCode,
            "\r\n\r\nDetails:\r\n",
            message,
            "\r\n\r\n",
            inner.Message
        }), inner)
        {
            HResult = errorCode;
            ErrorCode = errorCode;
            ExceptionPriorityLevel = exceptionPriorityLevel;
        }

        public EquipmentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
