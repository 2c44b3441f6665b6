/*
 * Batch type with one integer test-command output and no parsing or building of its own.
 */
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchAMPSTest : Batch
    {
        [TestCommandOutput]
        public int TcmdSuccessResponseByte { get; private set; }

        
    }
}
