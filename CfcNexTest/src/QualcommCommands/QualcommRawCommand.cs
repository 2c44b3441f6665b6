using System.Collections.Generic;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Sends a command given as a hex string: the first two characters are the command code and the
    /// rest are raw data.
    /// </summary>
    public class QualcommRawCommand : QualcommCommand
    {
	    public string ResponseData
	    {
            get
            {
                return (ReceiveString);
            }
	    }

        public List<string> ResponseDataList
        {
            get
            {
                return ReceivedStringList;
            }
        }

        public override int Build()
	    {
            // SendString holds only the data part, since the command code was already split off by
            // Execute.
            byte[] sendHexBytes = SendString.HexStringToByteArray();
            SendDataBytes.AddRange(sendHexBytes);
            return (0);
	    }

        public int Execute(string sendHexData, int sendTimeout, int receiveTimeout)
        {
            // use first two chars of sendHexData as the command code
            CommandCode = System.Convert.ToByte(sendHexData.Substring(0, 2), 16);

            // use the rest of the string (if any) as the commmand data
            SendString = sendHexData.Substring(2);

            // execute the command-response transaction using port, enhanced request queue and timeouts (in milliseconds)
            return base.Execute(portNumber, cq, sendTimeout, receiveTimeout);
        }

        public int Execute(string sendHexData, int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
        {
            // use first two chars of sendHexData as the command code
            CommandCode = System.Convert.ToByte(sendHexData.Substring(0, 2), 16);

            // use the rest of the string (if any) as the commmand data
            SendString = sendHexData.Substring(2);

            // execute the command-response transaction using port, interface type and timeouts (in milliseconds)
            return Execute(portNumber1, type, sendTimeout, receiveTimeout);
        }

        /// <summary>
        /// Waits for an unsolicited response identified by the given command code, sending nothing.
        /// </summary>
        public int ExecuteAsynchronousRead(byte commandCode, int timeout)
        {
            CommandCode = commandCode;
            return base.ExecuteAsynchronousRead(timeout);
        }

        public int ExecuteAsynchronousRead(int portNumber1, byte commandCode, int timeout)
        {
            CommandCode = commandCode;
            return base.ExecuteAsynchronousRead(portNumber1, cq, timeout);
        }
    }
}
