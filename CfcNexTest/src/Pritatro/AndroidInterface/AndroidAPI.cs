/*
 * Base for device commands: one static client, opened by ConnectToDevice, is shared by every
 * subclass, and each subclass's Execute sends one command over it.
 */
using IMoto;
using EllaNo;

namespace Pritatro.AndroidInterface
{
	public abstract class AndroidAPI
	{
		private static string TAG
		{
			get
			{
				return "AndroidAPI";
			}
		}

		protected static ICommServerClient client = null;
		public abstract int Execute ();
		public int CommandTimeout { get; set; }
		public static void SetConnectTimeout (int ConnectTimeoutMs)
		{
			//static only, but ignore the parameter
		}
		public static int ConnectToDevice (string ip)
		{
			Moto.Log.Assert (TAG, (client == null), "Client should be null before connection");
			client = Moto.NewCommServer ();
			client.SetEndPoint (ip);
			client.Connect ();
			return 0;
		}
	}
}
