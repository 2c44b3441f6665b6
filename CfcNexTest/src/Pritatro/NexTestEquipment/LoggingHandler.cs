using System.Diagnostics;

namespace Pritatro.NexTestEquipment
{
    /// <summary>
    /// Receives the log messages of a piece of test equipment.
    /// </summary>
    /// <param name="equipmentName">Name of the equipment that logs.</param>
    /// <param name="logGroup">Log group.</param>
    /// <param name="message">Message text.</param>
    /// <param name="eventType">Severity.</param>
    public delegate void LoggingHandler(string equipmentName, string logGroup, string message, TraceEventType eventType);
}
