/*
 * Keeps a Discord Rich Presence status in step with the launcher. Each frame RefreshValues scans
 * the registered UpdaterManager objects, takes a playing game and then the first busy downloader,
 * and SetValues sends the result through PresenceManager.UpdatePresence. One instance survives
 * scene loads. Display options live in PlayerPrefs, and CheckPrefsLogic switches off any detail
 * option whose parent option is off.
 */
using UnityEngine;
using System;
using DiscordPresence;
using System.Collections.Generic;
public class DiscordRichPresence : MonoBehaviour
{
	public static DiscordRichPresence instance;
	public PresenceManager manager
	{
		get{ return PresenceManager.instance;}
	}
	public RentavexVersionManager rentavexManager
	{
		get{ return RentavexVersionManager.instance;}
	}
	public bool showRichPresence
	{
		get
		{
			return _showRichPresence;
		}
		set{
			// Deactivating the object also stops Update, so no further refreshes are sent while
			// the presence is hidden.
			gameObject.SetActive(value);
			_showRichPresence = value;
			SavePreferences();
		}
	}
	bool _showRichPresence = true;
	[Header("Customization variables")]
	public bool displayDownloads = true;
	public bool displayDownloadInfo = true;
	public bool displayPlayingInfo = true;
	public bool displayRentavexUpdates = true;
	public bool displayRentavexUpdatesInfo = true;
		
	public enum Type
	{
		Rentavex,
		IFSCL
	}
	public Type type;
	public bool downloading;
	public bool playing;
	public Version version;
	public string description;
	public string smallPicInfo;
	public long timeStart = -1;
	public long timeEnd = -1;

	public List<UpdaterManager> updaterManagers = new List<UpdaterManager>();
	void Awake()
	{
		// The first instance becomes the shared one, and a later duplicate destroys its own
		// object, although the rest of Awake still runs for it.
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			Destroy(gameObject);
		}
		DontDestroyOnLoad(gameObject);
		LoadPreferences();
	}

	private void OnDisable() {
		SavePreferences();
	}
	public void LoadPreferences()
	{

		// Every option defaults to on when no key is stored, and showRichPresence is set last
		// through its setter, which already saves the corrected values.
		displayDownloads = PlayerPrefs.GetInt("DRPC_dispDown", 1) == 1;
		displayDownloadInfo = PlayerPrefs.GetInt("DRPC_dispDownInfo", 1) == 1;
		displayPlayingInfo = PlayerPrefs.GetInt("DRPC_dispPlayInfo", 1) == 1;
		displayRentavexUpdates = PlayerPrefs.GetInt("DRPC_dispKolUp", 1) == 1;
		displayRentavexUpdatesInfo = PlayerPrefs.GetInt("DRPC_dispKolUpInfo", 1) == 1;
		showRichPresence = PlayerPrefs.GetInt("DRPC_show", 1) == 1;
		if(!CheckPrefsLogic())
		{
			SavePreferences();
		}
	}
	public void SavePreferences()
	{
		CheckPrefsLogic();
		PlayerPrefs.SetInt("DRPC_show", (showRichPresence) ? 1 : 0);
		PlayerPrefs.SetInt("DRPC_dispDown", (displayDownloads) ? 1 : 0);
		PlayerPrefs.SetInt("DRPC_dispDownInfo", (displayDownloadInfo) ? 1 : 0);
		PlayerPrefs.SetInt("DRPC_dispPlayInfo", (displayPlayingInfo) ? 1 : 0);
		PlayerPrefs.SetInt("DRPC_dispKolUp", (displayRentavexUpdates) ? 1 : 0);
		PlayerPrefs.SetInt("DRPC_dispKolUpInfo", (displayRentavexUpdatesInfo) ? 1 : 0);
	}
	/// <summary>
	/// Returns false when it changed anything. Hiding the presence turns off downloads, playing
	/// info and update display, and the later checks then clear download info and update info.
	/// closeAfterPlay turns off playing info.
	/// </summary>
	public bool CheckPrefsLogic()
	{
		bool logic = true;
		if(!showRichPresence)
		{
			if(displayDownloads || displayPlayingInfo || displayRentavexUpdates)
			{
				displayDownloads = displayPlayingInfo = displayRentavexUpdates = false;
				logic = false;
			}
		}
		if(!displayDownloads)
		{
			if(displayDownloadInfo)
			{
				displayDownloadInfo = false;
				logic = false;
			}
		}
		if(!displayRentavexUpdates)
		{
			if(displayRentavexUpdatesInfo)
			{
				displayRentavexUpdatesInfo = false;
				logic = false;
			}
		}
		if(WindowManager.closeAfterPlay)
		{
			if(displayPlayingInfo)
			{
				displayPlayingInfo = false;
				logic = false;
			}
		}
		return logic;
	}
	public void OnStartup()
	{
		if(!showRichPresence)
		{
			return;
		}
		type = Type.Rentavex;
		downloading = false;
		description = "Rentavex Launcher " + Version.CreateFromFullNumber(Application.version).niceNumber(true);
		smallPicInfo = "";
		timeStart = -1;
		timeEnd = -1;
		updaterManagers.Clear();
	}
	/// <summary>
	/// Each call starts again from the launcher status and clears timeEnd. A playing manager then
	/// sets the game, and a busy one overwrites it, so a download is shown instead of play when
	/// both are happening.
	/// </summary>
	public void RefreshValues()
	{
	
		description = "Rentavex Launcher " + Version.CreateFromFullNumber(Application.version).niceNumber(true);
		smallPicInfo = "";
		timeEnd = 0;
		playing = false;
		downloading = false;
		type = Type.Rentavex;
		foreach (UpdaterManager um in updaterManagers)
		{
			if(um.isPlaying)
			{
				playing = true;
				type = (Type)System.Enum.Parse(typeof(Type), um.gameName.ToString());
				version = um.currentVersion;
				description = "Playing " + type.ToString() + " " + version.niceNumber(true);
				// timeStart is set only while it is 0, so the play timer keeps its start across
				// frames, and it is zeroed below once nothing plays or playing info is hidden.
				if(timeStart == 0)
				{
					if(displayPlayingInfo)
					{
						timeStart = DiscordTime.TimeNow();
					}
				}
			}
		}
		if(!playing || !displayPlayingInfo)
		{
			timeStart = 0;
		}

		if(displayDownloads)
		{
			foreach (UpdaterManager um in updaterManagers)
			{
				// A nonzero canClose counts as busy, and the value 2 is labelled Installing and
				// skips the end time.
				if(um.canClose != 0)
				{
					downloading = true;
					type = (Type)System.Enum.Parse(typeof(Type), um.gameName.ToString());
					version = um.onlineVersion;
					if(displayDownloadInfo)
					{
						smallPicInfo = um.downloadPercentage + "%";
						if(um.timeRemaining != TimeSpan.Zero && um.canClose != 2)
						{
							timeEnd = DiscordTime.AddTime(seconds: (int)um.timeRemaining.TotalSeconds);
						}
					}
					string prog = um.canClose != 2 ? "Downloading" : "Installing";
					description = prog + " " + type.ToString() + " " + version.niceNumber(true);
					break;
				}
			}
		}
	
		SetValues();
	}
	public void SetValues()
	{
		string details 						= this.description;
		// While downloading with info shown, the state reads, for example, "42% completed", and
		// the small image key prefers "downloading" over "playing".
		string stateValue		 			= downloading ? smallPicInfo + " completed" : "";
		string largeImageKey				= TypeToKey(type, version);
		string largeImageText				= TypeToName(type, version);
		string smallImageKey				= downloading ? "downloading" : playing ? "playing" : "";
		string smallImageText				= smallPicInfo;
		PresenceManager.UpdatePresence(
		details						:details						,
		state						:stateValue						,
		startTimestamp				:timeStart						,
		endTimestamp				:timeEnd						,
		largeImageKey				:largeImageKey					,
		largeImageText				:largeImageText					,
		smallImageKey				:smallImageKey					,
		smallImageText				:smallImageText					,
		partyId						:null							,
		partySize					:-1								,
		partyMax					:-1								,
		matchSecret					:null							,
		spectateSecret				:null							,
		joinSecret					:null							);


	}
	// Update is called once per frame
	void Update()
	{
		RefreshValues();
	}

	/// <summary>
	/// Duplicates are ignored, and a new manager is shown at once instead of waiting for the next
	/// Update.
	/// </summary>
	public void RegisterManager(UpdaterManager um)
	{
		if(!updaterManagers.Contains(um))
		{
			updaterManagers.Add(um);
			RefreshValues();
		}
	}
	public string TypeToKey(Type t, Version v)
	{
		switch (t)
		{
			default:
			{
				return "rentavex";
			}
			case Type.IFSCL:
			{
				string num = "unk";
				// IFSCL versions from 3.6 onward get a key from the first two numbers, so 4.1
				// gives "ifscl_41x", and earlier versions get "ifscl_unk".
				if(v.num1 > 3 || (v.num1 == 3 && v.num2 >= 6))
				{
					num = v.num1.ToString() + v.num2.ToString() + "x";
				}
				return "ifscl_" + num;
			}
		}
	}	
	public string TypeToName(Type t, Version v)
	{
		string activity = downloading ? "Downloading " : playing ? "Playing " : "";
		switch (t)
		{
			default:
			{
				return activity + "Rentavex Launcher " + Version.CreateFromFullNumber(Application.version).niceNumber(true);
			}
			case Type.IFSCL:
			{
				return activity + "IFSCL " + v.niceNumber(true);
			}
		}
	}	
}
