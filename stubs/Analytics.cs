// Stand-in for UnityEngine.Analytics (the Unity Analytics service): events are logged, the player
// has not opted out, and the privacy page cannot be fetched since no analytics service exists here.
using System;
using System.Collections;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		NotInitialized,
		AnalyticsDisabled,
		InvalidData
	}

	public static class Analytics
	{
		public static bool playerOptedOut
		{
			get { return false; }
		}

		public static AnalyticsResult CustomEvent(string customEventName)
		{
			if (string.IsNullOrEmpty(customEventName))
				return AnalyticsResult.InvalidData;
			Debug.Log("Analytics event: " + customEventName);
			return AnalyticsResult.Ok;
		}
	}

	public static class DataPrivacy
	{
		// As with the real service, the answer comes back later on the main thread (here on the next
		// frame), never from inside the call.
		public static void FetchPrivacyUrl(Action<string> success, Action<string> failure = null)
		{
			if (failure == null)
				return;
			var answer = new GameObject("DataPrivacy request").AddComponent<DataPrivacyRequest>();
			answer.StartCoroutine(answer.Fail(failure, "No analytics service is available here: the data privacy page URL cannot be fetched"));
		}
	}

	sealed class DataPrivacyRequest : MonoBehaviour
	{
		public IEnumerator Fail(Action<string> failure, string message)
		{
			yield return null;
			Destroy(gameObject);
			failure(message);
		}
	}
}
