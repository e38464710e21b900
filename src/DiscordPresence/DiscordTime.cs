/*
 * Produces Unix-epoch second counts for Discord presence timestamps and shifts them by seconds,
 * minutes and hours. It also declares serializable UnityEvent types carrying a string or a
 * DiscordRpc.DiscordUser, so handlers can be assigned in the Inspector.
 */
using System;
using UnityEngine;

namespace DiscordPresence {
	public static class DiscordTime {
		/// <summary>
		/// Use to get the time now, but in the correct format for Discord. This function returns the correct type and does not require a cast.
		/// </summary>
		public static long TimeNow() => (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		[Obsolete("AddTime (ref) is deprecated. Use regular add time method instead.")]
		public static long AddTime(ref long time, int seconds, int minutes = 0, int hours = 0) {
			time += seconds;
			time += minutes * 60;
			time += hours * 60 * 60;
			return 0;
		}
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
		public static long AddTime(long time = -1, int seconds = 0, int minutes = 0, int hours = 0) {
			// A time of -1 stands for now, so AddTime(seconds: 30, minutes: 2) returns the current
			// Unix time plus 150.
			if(time == -1) time = TimeNow();
			time += seconds;
			time += minutes * 60;
			time += hours * 60 * 60;
			return time;
		}
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
		public static long SubtractTime(long time = -1, int seconds = 0, int minutes = 0, int hours = 0) {
			// Uses the same -1 default as AddTime, so SubtractTime(hours: 1) returns the current
			// Unix time minus 3600.
			if(time == -1) time = TimeNow();
			time -= seconds;
			time -= minutes * 60;
			time -= hours * 60 * 60;
			return time;
		}
	}

	[System.Serializable]
	public class DiscordJoinEvent : UnityEngine.Events.UnityEvent<string> { }

	[System.Serializable]
	public class DiscordSpectateEvent : UnityEngine.Events.UnityEvent<string> { }

	[System.Serializable]
	public class DiscordJoinRequestEvent : UnityEngine.Events.UnityEvent<DiscordRpc.DiscordUser> { }
}
