/*
 * Shows the linked UpdaterManager's progress as localized text, with Update picking a message for
 * the manager's state each frame and writing it to the TMP_Text on the same GameObject. The
 * private properties forward to that manager, and sensitivity rounds percentages and megabytes to
 * one decimal. Start disables the component when no TMP_Text is found, so Update never writes to a
 * null text, and RentavexVersionManager.launcherDisabled overrides every state. DownloadData
 * builds the progress fragment with a short <ms> tag and expands it into TextMeshPro mspace tags
 * at the end.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpdaterTextController : MonoBehaviour {
	public UpdaterManager linkedManager;
	public Version currentVersion { get { return linkedManager.currentVersion; } }
	public Version onlineVersion { get { return linkedManager.onlineVersion; } }
	float downloadPercentage {get { return linkedManager.downloadPercentage; } }
	/// <summary>
	/// Rounds to one decimal: 42.37 becomes 423.7, then 424, then 42.4.
	/// </summary>
	float roundedPercentage {get{ return Mathf.Round(downloadPercentage * sensitivity) / sensitivity; } }
	int downloadBytes { get { return linkedManager.downloadBytes; } }
	/// <summary>
	/// The float sensitivity makes the product a float before dividing, so 5,242,880 bytes gives
	/// 52,428,800 / 1,048,576 = 50, shown as 5.0 MB.
	/// </summary>
	float downloadMBytes { get { return Mathf.Round(downloadBytes * sensitivity / 1024 / 1024) / sensitivity; } }
	int totalBytes { get { return linkedManager.downloadSize; } }
	float totalMBytes { get { return Mathf.Round(totalBytes * sensitivity / 1024 / 1024) / sensitivity; } }
	string errorCode { get { return linkedManager.errorCode; } }
	TimeSpan timeRemaining { get { return linkedManager.timeRemaining; } }
	private const float sensitivity = 10;

	private TMP_Text thisText;

	void Start () {
		thisText = GetComponent<TMP_Text>();
		if (thisText == null) enabled = false;
	}

	void Update () {
		// This is passed as niceNumber's isPublic argument, so the build suffix appears whenever
		// num4 is non-zero.
		bool showHiddenContent = false;

		if (RentavexVersionManager.launcherDisabled) {
			thisText.text = Localization.getPatchkit("updateRentavex");
			return;
		}

		// States without a case leave the previous text in place.
		switch (linkedManager.state) {
			case UpdaterManager.State.NoConnexion:
				// Appends a question-mark sprite at 250% size, wrapped in a TMP link with id
				// firewallwarning.
				thisText.text = Localization.getPatchkit("noConnexion")+"  <size=250%><link=firewallwarning><sprite=\"QuestionMark\" index=0></link></size>";
				break;
			case UpdaterManager.State.Connecting:
				thisText.text = Localization.getPatchkit("connecting");
				break;
			case UpdaterManager.State.Unavailable:
				thisText.text = Localization.getPatchkit("unavailable");
				break;
			case UpdaterManager.State.Uninstalled:
				// The size suffix appears only once the total is known, for example " (5.0 MB)".
				thisText.text = Localization.getPatchkit("uninstalled")
					+ (totalMBytes > 0 ? " (" + (string.Format("{0:0.0}", totalMBytes)) + " MB)" : "");
				break;
			case UpdaterManager.State.Updated:
				thisText.text = Localization.getPatchkit("updated") + " " + currentVersion.niceNumber(showHiddenContent);
				break;
			case UpdaterManager.State.Obsolete:
				thisText.text = Localization.getPatchkit("obsolete")
					+ "\n" + Localization.getPatchkit("obsoleteCurLat").Replace("{cur}", currentVersion.niceNumber(showHiddenContent)).Replace("{lat}", onlineVersion.niceNumber(showHiddenContent))
					+ (totalMBytes > 0 ? " (" + (string.Format("{0:0.0}", totalMBytes)) + " MB)" : "");
				break;
			case UpdaterManager.State.Downloading:
				thisText.text = Localization.getPatchkit("downloading") + " " + onlineVersion.niceNumber(showHiddenContent) + ": " + DownloadData();
				break;
			case UpdaterManager.State.Installing:
				thisText.text = Localization.getPatchkit("installing").Replace("{lat}", onlineVersion.niceNumber(showHiddenContent)) + "\n" + DownloadData();
				break;
			case UpdaterManager.State.Downloaded:
				thisText.text = Localization.getPatchkit("installed") + " (" + onlineVersion.niceNumber(showHiddenContent) + ")";
				break;
			case UpdaterManager.State.Beta:
				thisText.text = Localization.getPatchkit("beta")
					+ "\n[" + currentVersion.niceNumber(showHiddenContent) + "]";
				break;
			case UpdaterManager.State.Error:
				thisText.text = Localization.getPatchkit("error")
					+ (!string.IsNullOrEmpty(errorCode) ? " " + errorCode : "");
				break;
		}
	}

	/// <summary>
	/// With 42.6% done, 5.0 of 12.3 MB loaded and 135 seconds left, this yields "43%, 5.0 / 12.3 MB
	/// (02:15)" with each number monospaced. The comma replacements keep a comma decimal separator
	/// and the time colons outside the monospaced runs. A zero TimeSpan drops the time part.
	/// </summary>
	public string DownloadData() {
		int mspaceSize = 10;
		return (
			"<ms>"+string.Format("{0:00}", (downloadPercentage))+"</ms>%"
				+ (downloadMBytes > 0 ? ", <ms>"+(string.Format("{0:0.0}", (downloadMBytes)).Replace(",","</ms>,<ms>"))+"</ms> MB" : "")
				+ ((downloadMBytes > 0 && totalMBytes > 0) ? " / <ms>"+(string.Format("{0:0.0}", (totalMBytes)).Replace(",","</ms>,<ms>"))+"</ms> MB" : "")
				+ (timeRemaining != default(TimeSpan) ? " (<ms>"+timeRemaining.ToHMSString().Replace(":","</ms>:<ms>")+"</ms>)" : "")
		).Replace("<ms>","<mspace="+mspaceSize+">").Replace("</ms>","</mspace>");
	}
}

public static class TimeSpanExtensions
{
    public static string ToHMSString(this TimeSpan time)
    {
        // Under an hour it prints minutes and seconds, so 90 seconds gives "01:30". Otherwise
        // total hours lead, so 3725 seconds gives "01:02:05".
        if (time.TotalMinutes < 60)
        {
            return $"{(int)time.TotalMinutes:00}:{time.Seconds:00}";
        }
        return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
    }
}
