/*
 * Retries the base Execute until it returns 0 or MaxRetries attempts have run, then rethrows a
 * TestCommandException only if the last attempt threw one.
 */
namespace testcommandsharp
{
    //PING Test Command: OPCode 0FFF --> Used for sending and receiving blank packet
    public class PING : testcommandclass
    {
        public PING()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0FFF";
        }

        public override int Execute()
        {
            int commandOutput = -1;
            int attempt = 0;
            TestCommandException caughtException = null;
            // The do-while runs once even when MaxRetries is 0 or negative; MaxRetries 3 allows
            // attempts 0, 1 and 2.
            do
            {
                try
                {
                    //invoke ping command
                	commandOutput = base.Execute();
                    caughtException = null;
                }
                catch (TestCommandException ex)
                {
                    // commandOutput keeps the earlier non-zero value, or -1, at this point, so an
                    // attempt that throws never ends the loop.
                    caughtException = ex;
                }

                //Verify ping command fail status                
                if (commandOutput == 0)
                {
                    break; //success exit
                }

            } while (++attempt < MaxRetries);

            if (caughtException != null)
            {
                throw caughtException;
            }

            return commandOutput;
        }

        [TestCommandInput]
        public int MaxRetries { get; set; }
    }
}
