/*
 * Sends STOP_ALL with optional data, then disposes and clears the shared client the same way STOP
 * does.
 */
using System;
using IMoto;
using EllaNo;

namespace Pritatro.AndroidInterface
{
	public class STOP_ALL : AndroidAPI
	{
		private static string TAG
		{
			get
			{
				return "AndroidAPI.STOP_ALL";
			}
		}

		string stopAllData = string.Empty;

		public STOP_ALL ()
		{
		}

		public STOP_ALL (string stopAllData)
		{
			this.stopAllData = stopAllData;
		}

		/// <summary>
		/// The two parts are joined with one space, e.g. "a" and "b" become "a b"; the
		/// parameterless constructor sends an empty string.
		/// </summary>
		public STOP_ALL (string stopAllData, string stopAllData2)
		{
			this.stopAllData = stopAllData + " " + stopAllData2;
		}

		public override int Execute ()
		{
			if (client != null)
			{
				client.SendCommand ("STOP_ALL", stopAllData);
				((IDisposable) client).Dispose ();
				client = null;
			}
			else
				Moto.Log.Assert (TAG, false, "Cannot stop_all activities on null client");
			return 0;
		}
	}
}
