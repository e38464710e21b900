// Stand-in for DiscordRpc (discord-rpc-csharp's wrapper of the Discord client): a presence is
// printed to standard output, one line, whenever it differs from the last one printed.
using System;

public class DiscordRpc
{
	[Serializable]
	public struct DiscordUser
	{
		public string userId;
		public string username;
		public string discriminator;
		public string avatar;
	}

	[Serializable]
	public class RichPresence
	{
		public string details;
		public string state;
		public long startTimestamp;
		public long endTimestamp;
		public string largeImageKey;
		public string largeImageText;
		public string smallImageKey;
		public string smallImageText;
		public string partyId;
		public int partySize;
		public int partyMax;
		public string matchSecret;
		public string joinSecret;
		public string spectateSecret;
	}

	static readonly object printLock = new object();
	static string lastPrinted;

	public static void UpdatePresence(RichPresence presence)
	{
		if (presence == null)
			return;
		// Party fields and secrets, which the real wrapper passes on to Discord, are left out of
		// the line, so a change only in them prints nothing.
		string line = "Discord presence: details=\"" + presence.details + "\" state=\"" + presence.state + "\""
			+ " start=" + presence.startTimestamp + " end=" + presence.endTimestamp
			+ " large=" + presence.largeImageKey + " (\"" + presence.largeImageText + "\")"
			+ " small=" + presence.smallImageKey + " (\"" + presence.smallImageText + "\")";
		lock (printLock)
		{
			if (line == lastPrinted)
				return;
			lastPrinted = line;
			UnityEngine.StandInPlayer.Print(line);
		}
	}
}
