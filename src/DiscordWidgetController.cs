/*
 * Fetches a server's public Discord widget JSON and builds a panel listing its voice channels and
 * online members, with a join button. Setting isActive shows or hides the body and, when no data
 * is held yet, starts Refresh, whose coroutine downloads and parses the data and then calls
 * SetupUI. ResetUI clears generated rows and text, and it runs before every rebuild. Update polls
 * dataObtained each frame to animate a loading sprite or reveal the content. The loadingNo field
 * is shared between the coroutine and Update: -1 marks a failed request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

public class DiscordWidgetController : MonoBehaviour
{
	/// <summary>
	/// Last Awake wins, so with several controllers in a scene only one is reachable here.
	/// </summary>
	public static DiscordWidgetController instance;

	/// <summary>
	/// Substituted for the "[serverID]" token in the request URL.
	/// </summary>
	public string serverID = "YOUR_DISCORD_SERVER_ID";
	/// <summary>
	/// False while a request is pending or after a failure; Update and isActive both branch on it.
	/// </summary>
	public bool dataObtained;
	public DiscordWidgetData data;

	[Header("UI")]
	public Text headerText;
	public Text footerText;
	public Button joinButton;

	public VerticalLayoutGroup bodyContent;

	public Text channelsHeader;
	public Transform channelsContainer;
	public DiscordWidgetChannelUI channelPrefab;

	public Text membersHeader;
	public Transform membersContainer;
	public DiscordWidgetMemberUI memberPrefab;

	public GameObject buttonToPanelLink;
	private DiscordWidgetButtonMove _activator;
	/// <summary>
	/// Lazily cached lookup of the child named "Header"; its movedUp flag is the real storage
	/// behind isActive.
	/// </summary>
	private DiscordWidgetButtonMove activator
	{
		get
		{
			if(!_activator)
			{
				_activator = transform.Find("Header").GetComponent<DiscordWidgetButtonMove>();
			}
			return _activator;
		}
	}

	private CanvasGroup _canvasGroup;
	private CanvasGroup canvasGroup
	{
		get
		{
			if(!_canvasGroup)
			{
				_canvasGroup = transform.Find("BodyGroup").GetComponent<CanvasGroup>();
			}
			return _canvasGroup;
		}
	}

	private CanvasGroup _contentGroup;
	private CanvasGroup contentGroup
	{
		get
		{
			if(!_contentGroup)
			{
				_contentGroup = canvasGroup.transform.Find("Body/Scroll View").GetComponent<CanvasGroup>();
			}
			return _contentGroup;
		}
	}
	/// <summary>
	/// Treated as visible only when alpha is exactly 1. The setter also toggles raycast blocking so
	/// hidden rows cannot be clicked.
	/// </summary>
	private bool contentActive
	{
		get
		{
			if(!contentGroup) return false;
			return (contentGroup.alpha == 1);
		}
		set
		{
			if(!contentGroup) return;
			contentGroup.alpha = (value == true ? 1 : 0);
			contentGroup.blocksRaycasts = value;
		}
	}

	public bool isActive
	{
		get
		{
			return activator.movedUp;
		}
		// On showing, fetches only if no data is held yet, then re-applies localized text and
		// retries any avatars that failed earlier.
		set
		{
			activator.movedUp = value;

			if(value == true)
			{
				if(!dataObtained) Refresh();
				UpdateTranslations();
				RecheckAllIcons();
				canvasGroup.alpha = 1;
				canvasGroup.interactable = true;
			}
			else
			{
				canvasGroup.alpha = 0;
				canvasGroup.interactable = false;
			}
		}
	}

	public Image loading;
	/// <summary>
	/// Frame counter for the loading animation, or -1 after an error so the error sprite stays
	/// shown.
	/// </summary>
	private float loadingNo;


	private void Awake()
	{
		instance = this;
		// Runs the setter's hide branch, so the body starts transparent and non-interactive
		// without starting a request.
		isActive = false;
	}

	private void Update()
	{
		if(isActive && !dataObtained)
		{
			contentActive = false;
			loading.gameObject.SetActive(true);
			if(loadingNo != -1)
			{
				// Frames are named "00" to "20". The counter advances 20 frames per second and
				// wraps at 21, so 20.9 shows "20" and then resets to 0.
				loading.sprite = Resources.Load<Sprite>("DiscordWidgetLoading/" + ((int)loadingNo).ToString("00"));
				loadingNo += (Time.deltaTime * 20);
				if(loadingNo >= 21) loadingNo = 0;
			}
			else
			{
				// After an error, clears any previous server's text once; the empty header stops
				// this from repeating every frame.
				if(headerText.text != "") ResetUI();
			}
		}
		else
		{
			if(isActive) contentActive = dataObtained;
			loading.gameObject.SetActive(false);
		}
	}

	IEnumerator getWidgetData(bool forceRefresh=false)
	{
		// Guard for a plain call. Refresh always passes true, so this only matters for non-forced
		// callers.
		if(forceRefresh == false && dataObtained == true)
		{
			Debug.Log("Trying to refresh Discord Widget data - data is already present");
			yield break;
		}
		dataObtained = false;
		loadingNo = 0;
		// The URL template comes from PlayerPrefs "WidgetLink" if it is set, otherwise from the
		// built-in default.
		UnityWebRequest www = new UnityWebRequest(PlayerPrefs.GetString("WidgetLink", Decrypt.Destlit("f\u007Fneo$\u0010#r`6fAn=btj\u0004mdw:}nV#q|,iJovXw\u007FXxnh\\XC\u0010{\u007Fm\"`Z23pkt")).Replace("[serverID]", serverID));
		www.downloadHandler = new DownloadHandlerBuffer();
		www.SendWebRequest();
		yield return new WaitUntil(() => www.isDone);
		if(www.responseCode != 200)
		{
			Debug.LogWarning("The HTTP request for the Discord Widget data returned an error code: " + www.responseCode);
			loading.sprite = Resources.Load<Sprite>("DiscordWidgetError");
			loadingNo = -1;
			www.Dispose();
			yield break;
		}
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.LogWarning("Error while downloading Discord Widget data: " + www.error);
			loading.sprite = Resources.Load<Sprite>("DiscordWidgetError");
			loadingNo = -1;
			www.Dispose();
			yield break;
		}
		// Compares the whole body text with one exact response string, so a differently formatted
		// body gets past this check.
		if(www.downloadHandler.text == "{\"code\": 50004, \"message\": \"Widget Disabled\"}")
		{
			Debug.LogWarning("Widget disabled on Discord's Server Settings");
			loading.sprite = Resources.Load<Sprite>("DiscordWidgetError");
			loadingNo = -1;
			www.Dispose();
			yield break;
		}
		data = JsonUtility.FromJson<DiscordWidgetData>(www.downloadHandler.text);
		www.Dispose();
		dataObtained = true;
		SetupUI();
	}

	public void Refresh()
	{
		// Stops any earlier fetch or avatar coroutine on this object so two responses cannot both
		// rebuild the UI.
		StopAllCoroutines();
		ResetUI();
		StartCoroutine(getWidgetData(true));
	}

	public void SetupUI()
	{
		ResetUI();
		contentActive = true;

		UpdateTranslations();

		// Pre-fills a list with nulls so each Insert at a channel's position stays in range, then
		// strips the nulls. Example: positions 2,0,1 give a count of 2, so the list goes [n,n],
		// then [n,n,c2], then [c0,n,n,c2], then [c0,c1,n,n,c2], and ends as c0,c1,c2.
		int channelsCount = 0;
		foreach(DiscordWidgetChannels c in data.channels)
		{
			if(c.position+1 > channelsCount) channelsCount = c.position; 
		}
		List<DiscordWidgetChannels> channels = new List<DiscordWidgetChannels>(new DiscordWidgetChannels[channelsCount]);
		foreach(DiscordWidgetChannels c in data.channels)
		{
			channels.Insert(c.position, c);
		}
		channels.RemoveAll(item => item == null);

		foreach(DiscordWidgetChannels c in channels)
		{
			GameObject newChannel = Instantiate(channelPrefab.gameObject, channelsContainer);
			newChannel.SetActive(true);
			newChannel.name = c.name;
			newChannel.GetComponent<DiscordWidgetChannelUI>().Setup(c);
		}

		foreach(DiscordWidgetMembers m in data.members)
		{
			GameObject newMember = Instantiate(memberPrefab.gameObject, membersContainer);
			newMember.SetActive(true);
			newMember.name = m.username;
			newMember.GetComponent<DiscordWidgetMemberUI>().Setup(m);

			// A member in a voice channel gets its own row and is also handed to that channel's
			// row. If several rows match, the last one found is used.
			if(m.channel_id != "")
			{
				DiscordWidgetChannelUI ultimateParent = null;
				DiscordWidgetChannelUI[] hopefullyParents = channelsContainer.GetComponentsInChildren<DiscordWidgetChannelUI>();
				foreach(DiscordWidgetChannelUI d in hopefullyParents)
				{
					if(d.channelData.id == m.channel_id)
					{
						ultimateParent = d;
					}
				}
				ultimateParent.AddMember(m, memberPrefab.gameObject);
			}
		}

		// ResetUI removed this listener first, so repeated rebuilds do not stack Join handlers.
		joinButton.onClick.AddListener(Join);
		joinButton.interactable = true;

		// Hidden again here; Update sets it back to dataObtained on the next frame while the panel
		// is active.
		contentActive = false;
		RefreshUILayout();
	}

	public void UpdateTranslations()
	{
		headerText.text = Localization.getDiscordWidget("serverName", "").Replace("{name}", "<b>" + data.name + "</b>");
		
		joinButton.GetComponentInChildren<Text>().text = Localization.getDiscordWidget("join", "");
		footerText.text = Localization.getDiscordWidget("joinUs", "");

		channelsHeader.text = Localization.getDiscordWidget("voiceChannels", "");

		membersHeader.text = Localization.getDiscordWidget("membersOnline", "").Replace("{num}", "<b>" + data.members.Count.ToString() + "</b>");
	}

	public void RecheckAllIcons()
	{
		foreach(DiscordWidgetMemberUI m in membersContainer.GetComponentsInChildren<DiscordWidgetMemberUI>())
		{
			if(m != memberPrefab)
				m.CheckAvatar();
		}
	}

	public void ResetUI()
	{
		// Destroys every descendant except the container itself and the prefab's own hierarchy,
		// which lives inside the container as the template. Destroy is deferred to the end of the
		// frame.
		foreach(Transform t in channelsContainer.GetComponentsInChildren<Transform>())
		{
			if(t != channelsContainer && !new List<Transform>(channelPrefab.GetComponentsInChildren<Transform>()).Contains(t))
			{
				Destroy(t.gameObject);
			}
		}
		
		foreach(Transform t in membersContainer.GetComponentsInChildren<Transform>())
		{
			if(t != membersContainer && !new List<Transform>(memberPrefab.GetComponentsInChildren<Transform>()).Contains(t))
			{
				Destroy(t.gameObject);
			}
		}
		
		channelPrefab.gameObject.SetActive(false);
		memberPrefab.gameObject.SetActive(false);

		joinButton.onClick.RemoveListener(Join);
		joinButton.interactable = false;

		headerText.text = "";
		channelsHeader.text = "";
		membersHeader.text = "";

		RefreshUILayout();
	}

	/// <summary>
	/// Disabling and re-enabling the layout group between forced canvas updates makes it recompute
	/// sizes after rows are added or removed.
	/// </summary>
	public void RefreshUILayout()
	{
		Canvas.ForceUpdateCanvases();
		bodyContent.enabled = false;
		Canvas.ForceUpdateCanvases();
		bodyContent.enabled = true;
		Canvas.ForceUpdateCanvases();
	}

	public void Join()
	{
		Application.OpenURL(data.instant_invite);
	}

	/// <summary>
	/// Guarded so the setter, which can start a fetch, runs only on a real state change.
	/// </summary>
	public void Display()
	{
		if(isActive == false) isActive = true;
	}
	public void Hide()
	{
		if(isActive == true) isActive = false;
	}
}

/// <summary>
/// Field names match the widget's JSON keys because JsonUtility maps public fields by name.
/// </summary>
[System.Serializable]
public class DiscordWidgetData
{
	public List<DiscordWidgetChannels> channels = new List<DiscordWidgetChannels>();
	public string instant_invite = "";
	public string id = "";
	public List<DiscordWidgetMembers> members = new List<DiscordWidgetMembers>();
	public string name = "";
}
[System.Serializable]
public class DiscordWidgetGame
{
	public string name = "";
}
[System.Serializable]
public class DiscordWidgetMembers
{
	public bool mute = false;
	public bool suppress = false;
	public bool deaf = false;
	public bool bot = false;
	public DiscordWidgetGame game;
	public bool self_deaf = false;
	public bool self_mute = false;
	public string username = "";
	public string status = "";
	public string channel_id = "";
	public string nick = "";
	public string avatar_url = "";
	public string avatar = "";
	public string discriminator = "";
	public string id = "";
}
