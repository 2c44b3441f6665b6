/*
 * Counts the interfaces on a port through the shared manager, using the static port unless
 * IgnoreStaticPortNumber selects the argument, and returns 0.
 */
namespace testcommandsharp
{
    public class IsDeviceConnected : testcommandclass
    {
        public int InterfaceCount { get; set; }

        public override int Execute(int portNumber1)
        {
            InterfaceCount = 0;
            int portNumber = testcommandclass.portNumber;
            if (IgnoreStaticPortNumber)
            {
                portNumber = portNumber1;
            }

            InterfaceCount = testcommandclass.MyManager.GetInterfaceCount(portNumber);

            return 0;
        }

    }
}
