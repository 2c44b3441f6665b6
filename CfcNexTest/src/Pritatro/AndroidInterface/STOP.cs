/*
 * Sends STOP for one activity, then disposes the shared client and clears it, so ConnectToDevice's
 * expectation of a null client holds for the next connection; Execute always returns 0.
 */
using System;
using IMoto;
using EllaNo;

namespace Pritatro.AndroidInterface
{
	public class STOP : AndroidAPI
	{
		private static string TAG
		{
			get
			{
				return "AndroidAPI.STOP";
			}
		}

		string activity = string.Empty;

		public STOP (string ActivityName)
		{
			activity = ActivityName;
		}
		public override int Execute ()
		{
			if (client != null)
			{
				client.SendCommand ("STOP", activity);
				((IDisposable) client).Dispose ();
				client = null;
			}
			else
				Moto.Log.Assert (TAG, false, "Cannot stop activity on null client");
			return 0;
		}
	}
}
