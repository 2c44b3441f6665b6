namespace PnPDeviceManagement
{
    /// <summary>
    /// 
    /// The severity bits are used by Station Apps to determine how to react to the error.
    /// 0 = No Error.  
    /// 1 = Informational.  This error masking is used to flag a subordinate message which
    ///   contains more information about what caused the error.  
    ///   eg. "Session not established due to comunications error.  Call NexLogAddError with the 
    ///        comm error details first, and then call NexLogAddError with this to see more specific info" 
    /// 2 = Warning. *** NO LONGER USED *** 
    ///    design sys param values must now analog point values.  Previously, info messages to be logged could not contain spaces. 
    /// 3 = Minor error, normally not fatal, not too deadly.  eg. Noisy, or sweep outside allowable range, 
    ///     or limits, etc.  Station Apps can decide what to do from here.  Logging Level must be set to Verbose to see these.
    /// 4 = Fatal error.  Should stop testing and return results.
    /// </summary>
    public enum PnPErrorCode
    {
        /// <summary>
        /// No error occurred
        /// </summary>
        NoError = 0,
        /// <summary>
        /// Interface object has not been created to send data to.
        /// </summary>
        NoInterfaceFoundToSendDataTo = -9109999,
        /// <summary>
        /// Interface object has not been created to read data back.
        /// </summary>
        NoInterfaceFoundToReadDataFrom = -9109998,
        /// <summary>
        /// No data was read back after sending.
        /// </summary>
        NoDataRead = -9109997,
        /// <summary>
        /// Stop Flag not found in response data
        /// </summary>
        StopFlagNotFoundInResponseData = -9109996,
        /// <summary>
        /// Timeout reached before expected total bytes were read
        /// </summary>
        TimeoutReachedBeforeExpectedTotalBytesWereRead = -9109995,
        /// <summary>
        /// These generic send and read codes are used when a failure fits none of the specific
        /// codes above.
        /// </summary>
        UnknownSendDataError = -9109994,
        UnknownReadDataError = -9109993,
        NetworkSocketSendDataGenericExceptionError = -9109992,
        NetworkSocketReadDataGenericExceptionError = -9109991,
        SerialCommunicationSendDataGenericExceptionError = -9109990,
        SerialCommunicationReadDataGenericExceptionError = -9109989,
        /// <summary>
        /// Gets returned when attenpting to open a serial communication port that was 
        /// allocated to the process but is being used by someone else.
        /// Could also occur for other failures.
        /// </summary>
        FailedConnectionToSerialCommPort = -9109988,
        /// <summary>
        /// UnsupportedCommand is a command that is known but not handled; UnrecognizedCommand is
        /// one that is not known at all.
        /// </summary>
        UnsupportedCommand = -9109987,
        UnrecognizedCommand = -9109986,
        ADB_SendDataFailed = -9109985,
        ADB_ReadDataFailed = -9109984,
        ADB_RemountFailed = -9109983,
        /// <summary>
        /// A serial number has to be given whenever ADB reports more than one device.
        /// </summary>
        ADB_CannotSendCommandBecauseMoreThanOneDeviceDetectedAndNoSerialNumberSpecified = -9109982,
        FailedConnectionToSocket = -9109981,
        WriteTimeout = -9109980,
        ADB_ApplicationCannotBeFound = -9109979,
        NoInterfaceFoundToConnectTo = -9109978,
        ADB_DeviceIsOffline = -9109977,
        ADB_ExpectedDeviceSerialNumberNotAvailableInAdbDevicesList = -9109976,
        /// <summary>
        /// The socket connection failures are split by the kind of exception caught, so the log
        /// shows the exception type.
        /// </summary>
        FailedConnectionToSocketDueToArgumentNullExceptionError = -9109975,
        FailedConnectionToSocketDueToSocketExceptionError = -9109974,
        SerialConfigurationIsNotDefinedForInterface = -9109973,
        PortNameIsNotDefined = -9109972,
        /// <summary>
        /// A comoutnication port's handle is not specified.
        /// </summary>
        InvalidHandle = -9109971,
        /// <summary>
        /// Numbering continues downward by one with no gaps, and the next free value is -9109964.
        /// </summary>
        ADB_CouldNotOpenOutputFile = -9109970,
        ADB_CannotCreateFileOrDirectory = -9109969,
        ADB_NoSuchFileOrDirectory = -9109968,
        FailedConnectionToSocketDueToSocketConnectionFailedToCreate = -9109967,
        FailedConnectionToSocketDueToSocketConnectionReturnedStatusFailure = -9109966,
        FailedConnectionToSocketDueToGenericExceptionError = -9109965,
    }
}
