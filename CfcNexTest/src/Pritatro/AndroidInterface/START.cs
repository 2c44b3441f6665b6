/*
 * Sends START with an activity name over the shared AndroidAPI client and leaves the connection
 * open; Execute returns 0 even when there is no client.
 */
using IMoto;
using EllaNo;

namespace Pritatro.AndroidInterface
{
	public class START : AndroidAPI
	{
		private static string TAG
		{
			get
			{
				return "AndroidAPI.START";
			}
		}

		string activity = string.Empty;

		public START (string ActivityName)
		{
			activity = ActivityName;
		}
		public override int Execute ()
		{
			if (client != null)
			{
				client.SendCommand ("START", activity);
			}
			else
				Moto.Log.Assert (TAG, false, "Cannot start activity on null client");
			return 0;
		}
	}
}
