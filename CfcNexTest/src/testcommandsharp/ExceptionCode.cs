namespace testcommandsharp
{
    /// <summary>
    /// Response checks of testcommandclass.ValidateResponse. Each value is the
    /// TestCommandResponseCode it is reported as, so Execute can tell foreign frames (tag or op code
    /// mismatch) by their response code.
    /// </summary>
    public enum ExceptionCode : byte
    {
        ResponseHeaderLengthLessThan12Bytes = (byte)TestCommandResponseCode.ResponseLengthIsInvalid,
        ResponseSequenceTagMismatch = (byte)TestCommandResponseCode.ResponseSequenceTagMismatch,
        ResponseOpCodeMismatch = (byte)TestCommandResponseCode.ResponseOpCodeMismatch
    }
}
