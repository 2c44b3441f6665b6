/*
 * Sends a TELL command for an activity over the shared client and keeps the sorted name/value
 * reply, which GetResponseParameterValue reads by name after Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IMoto;
using EllaNo;

namespace Pritatro.AndroidInterface
{
	public class TELL : AndroidAPI
	{
		private string TAG
		{
			get
			{
				return "AndroidAPI.TELL";
			}
		}

		string activity = string.Empty;
		string tellData = string.Empty;
		SortedList<string, string> tellResults = new SortedList<string, string> ();

		public TELL (string ActivityName, string TellData)
		{
			activity = ActivityName;
			tellData = TellData;
		}

		public override int Execute ()
		{
			if (client != null)
			{
				// A leading TELL_PARAM token is dropped, e.g. "TELL_PARAM A=1" becomes "A=1", and
				// the shortened text replaces tellData.
				if (tellData.StartsWith ("TELL_PARAM") && tellData.Contains (' '))
				{
					tellData = tellData.Substring (tellData.IndexOf (' ') + 1);
				}
				// tellResults is a sorted list
				tellResults = client.SendCommand (string.Format ("TELL {0} {1}", activity, tellData));
			}
			else
				Moto.Log.Assert (TAG, false, "Cannot tell activity on null client");
			return 0;
		}

		public string GetResponseParameterValue (string paramName)
		{
			// Throws KeyNotFoundException for a name missing from the reply, including any call
			// before Execute, when the list is still empty.
			return tellResults[paramName];
		}
		public CommandSession GetLastRetiredCommandSession ()
		{
			return null;
		}
	}
}
