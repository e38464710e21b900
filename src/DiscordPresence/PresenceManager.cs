/*
 * Holds the scene's presence manager and, while it is on, hands each presence DiscordRichPresence
 * builds to the Discord client through DiscordRpc.
 */
using UnityEngine;

namespace DiscordPresence {
	public class PresenceManager : MonoBehaviour {
		/// <summary>
		/// Set by Awake, so it stays null until the scene's manager wakes, and a later
		/// PresenceManager that wakes replaces an earlier one.
		/// </summary>
		public static PresenceManager instance;

		void Awake() {
			instance = this;
		}

		public static void UpdatePresence(string details, string state = null, long startTimestamp = 0, long endTimestamp = 0,
			string largeImageKey = null, string largeImageText = null, string smallImageKey = null, string smallImageText = null,
			string partyId = null, int partySize = 0, int partyMax = 0, string matchSecret = null, string joinSecret = null, string spectateSecret = null) {
			// Drops the update, rather than holding it for later, before any Awake has run and
			// while the manager's component or object is switched off.
			if (instance == null || !instance.isActiveAndEnabled) return;
			// Arguments left at their defaults reach DiscordRpc as null strings and zero numbers.
			DiscordRpc.UpdatePresence(new DiscordRpc.RichPresence {
				details = details, state = state, startTimestamp = startTimestamp, endTimestamp = endTimestamp,
				largeImageKey = largeImageKey, largeImageText = largeImageText, smallImageKey = smallImageKey, smallImageText = smallImageText,
				partyId = partyId, partySize = partySize, partyMax = partyMax,
				matchSecret = matchSecret, joinSecret = joinSecret, spectateSecret = spectateSecret
			});
		}
	}
}
