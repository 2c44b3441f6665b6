/*
 * Exposes a bootloader unlock request that always logs a warning and throws NotSupportedException,
 * so callers never receive a server id or error code.
 */
using System;

using EllaNo;

namespace CfcNexTest.DataAccess
{
	public class UnlockBootloaderWebServiceTransport
	{
		private static string TAG
		{
			get
			{
				return "UnlockBootloaderWebServiceTransport";
			}
		}

		public string ExecuteUnlockBootloaderRequest (string serialNumber, string secondarySerialNumber, string processorUid,
		        string bootloaderHash, out string ServerId, out int nErrorCode, out string sErrorMessage)
		{
			Moto.Log.Warning (TAG, "ExecuteUnlockBootloaderRequest should not be called");
			throw new NotSupportedException ("Bootloader web service not supported");
		}
	}
}
