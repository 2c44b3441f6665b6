using System;
using System.Collections.Generic;

namespace Moto
{
	/// <summary>
	/// Named message channels within the program: a channel's handler answers each message sent
	/// to it.
	/// </summary>
	public class Messages
	{
		private static readonly Dictionary<string, Func<string, string>> channels = new Dictionary<string, Func<string, string>>();

		public static void CreateChannel(string channelName, Func<string, string> handler)
		{
			lock (channels)
			{
				channels[channelName] = handler;
			}
		}

		public static bool IsChannelOpen(string channelName)
		{
			lock (channels)
			{
				return channels.ContainsKey(channelName);
			}
		}

		/// <summary>
		/// The handler's answer; throws when no such channel is open.
		/// </summary>
		public static string SendMessage(string channelName, string message)
		{
			Func<string, string> handler;
			lock (channels)
			{
				if (!channels.TryGetValue(channelName, out handler))
				{
					throw new InvalidOperationException("No channel " + channelName);
				}
			}
			return handler(message);
		}
	}
}
