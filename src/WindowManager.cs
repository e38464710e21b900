/*
 * Drives the borderless launcher window through user32 calls, setting its style, position and size
 * and moving it during a drag. Quitting is gated by RentavexVersionManager and by the
 * UpdaterManagers registered through CanClose: while any of them reports it cannot close, a quit
 * dialog shows instead. CloseConfirmed cancels their work and sets skipCanClose before quitting.
 * Update redraws the title when Shift or Ctrl change and broadcasts Refresh on F5 or when the
 * auto-refresh minutes run out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class WindowManager : MonoBehaviour {
	public static int _autoRefresh = 10; // Default to 10 minutes
	/// <summary>
	/// Every set also writes AutoRefreshTime to PlayerPrefs.
	/// </summary>
	public static int autoRefresh { get => _autoRefresh; set { _autoRefresh = value; PlayerPrefs.SetInt("AutoRefreshTime", value); } }
	private static bool _closeAfterPlay = false;
	/// <summary>
	/// Turning this on also switches off displayPlayingInfo on DiscordRichPresence.instance when an
	/// instance exists.
	/// </summary>
	public static bool closeAfterPlay { get => _closeAfterPlay; set { _closeAfterPlay = value; PlayerPrefs.SetInt("CloseAfterPlay", value ? 1 : 0); if(value && DiscordRichPresence.instance) DiscordRichPresence.instance.displayPlayingInfo = false; } }

	[DllImport("user32.dll")]
	private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);
	[DllImport("user32.dll")]
	private static extern IntPtr GetActiveWindow();
	[DllImport("user32.dll")]
	private static extern IntPtr SetWindowLong(IntPtr hwnd, int _nIndex, int dwNewLong);
	[DllImport("user32.dll")]
	private static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
	const uint SWP_SHOWWINDOW	= 0x0040;
	const int GWL_STYLE			= -16;
	const int WS_BORDER			= 1;

	public Text title; //Title, version
	public Text credits;
	public Button minimize; //Minimize
	public UnityEngine.UI.Button close; // Quit;
	public GameObject drag;
	public UnityEngine.UI.Image background;

	private static DateTime lastRefresh;
	/// <summary>
	/// Filled by CanClose and read by CheckCanClose, CantCloseCode and GetGlobalProgress; nothing
	/// in this class removes entries.
	/// </summary>
	private static List<UpdaterManager> ums = new List<UpdaterManager>();

	/// <summary>
	/// Cancels the RentavexVersionManager setup download when it blocks closing, then walks every
	/// UpdaterManager found, registered or not. A canClose of 1 cancels the download, 2 cancels the
	/// install, and any other non-zero value cancels everything.
	/// </summary>
	public static void CloseConfirmed() {
		if(!RentavexVersionManager.instance.canClose && RentavexVersionManager.instance.downloadingSetup) RentavexVersionManager.instance.CancelDownload();
		foreach(var um in FindObjectsOfType<UpdaterManager>()) {
			if(um.canClose != 0) {
				if(um.canClose == 1) { // Can cancel download
					um.CancelDownload();
				} else if(um.canClose == 2) { // Can cancel install
					um.CancelInstallation();
				} else { // Cancel everything
					um.Cancel();
				}
			}
		}
		// Set before Close so that both Close and the wantsToQuit check in CheckQuit let the quit
		// through.
		skipCanClose = true;
		Close();
	}
	public static void Close() {
		if(!CheckCanClose() && !Input.GetKey(KeyCode.LeftShift) && !skipCanClose) {
			PromptQuitPopup();
		} else {
			Application.Quit();
		}
	}
	public static void Minimize() {
		ShowWindow(GetActiveWindow(), 2);
	}
	/// <summary>
	/// Hooked to Application.wantsToQuit in Awake, and returning false makes Unity cancel the quit.
	/// </summary>
	public bool CheckQuit() {
		if(!CheckCanClose() && !Input.GetKey(KeyCode.LeftShift) && !skipCanClose) {
			PromptQuitPopup();
			return false;
		} else {
			return true;
		}
	}
	public static void PromptQuitPopup() {
		// A code of 1 shows the download dialog, and any other value, 0 included, shows the
		// install dialog.
		if(CantCloseCode() == 1) {
			PopupsManager.Dialog.Show(DialogPopup.Type.QuitDownload);
		} else {
			PopupsManager.Dialog.Show(DialogPopup.Type.QuitInstall);
		}
	}
	public void CallClose() { Close(); }
	public void CallMinimize() { Minimize(); }
	public void OpenURL(string _url) { Application.OpenURL(_url); } // Useless function, just to trigger function through UI events
	public static void CanClose(UpdaterManager um) { if(!ums.Contains(um)) ums.Add(um); }
	public static bool CheckCanClose() {
		var res = true;
		if(!RentavexVersionManager.instance.canClose) res = false;
		foreach(var um in ums) {
			if(um.canClose != 0) res = false;
		}
		return res;
	}
	public static int CantCloseCode() {
		var res = 0;
		foreach(var um in ums) {
			// Keeps the largest positive code, so managers at 1 and 2 yield 2.
			if(um.canClose != 0 && um.canClose > res) res = um.canClose;
		}
		return res;
	}

	public void UpdateTranslations() {
		// Holding Shift and Ctrl together passes isPublic false to niceNumber, which adds the
		// build suffix to the title.
		bool showHiddenContent = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
		title.text = Localization.getPatchkit("title")+" v."+(Version.CreateFromFullNumber(Application.version).niceNumber(!showHiddenContent));
		credits.text = Localization.getPatchkit("credits");

		// Fixes position of main elements
		title.transform.parent.GetComponent<HorizontalLayoutGroup>().enabled = false;
		// Disabling the layout group and then re-enabling it, with a forced canvas update after
		// each step, makes it lay out again against the new text widths within this frame.
		Canvas.ForceUpdateCanvases();
		title.transform.parent.GetComponent<HorizontalLayoutGroup>().enabled = true;
		Canvas.ForceUpdateCanvases();
	}

	private int logPos = 0;
	void OnGUI () {
		Event e = Event.current;
		if (e.isKey && Input.anyKeyDown) {
			if(e.keyCode.ToString() != "None") {
				var curcomb = new KeyCode[] { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A };
				// A wrong key resets to the start without counting itself, so Up, Up, Up leaves
				// the position at 0.
				if(e.keyCode == curcomb[logPos]) {
					logPos++;
					if(logPos >= curcomb.Length) {
						logPos = 0;
						Logger.CopyLog();
						PopupsManager.Dialog.Show(DialogPopup.Type.Info,
							"untranslated_"
							+"<u>LOG COPIED TO CLIPBOARD</u>"
							+"\n\n"
							+ "If this was asked by MelbeLio, please send him the report through:"
							+ "\n\n"
							+ "Discord:\nMelbeLio#0757 (though PM) (I'm at the linked server)"
							+ "\n\n"
							+ "E-Mail:\nmelbelio@gmail.com"
							+ "\n\n"
							+ "The log is <u>in your clipboard</u>, you just need to <u>paste it</u> to send it"
						);
					}
				} else {
					logPos = 0;
				}
			}
		}
	}
	void Update() {
		if(
			Input.GetKeyDown(KeyCode.LeftShift)
			|| Input.GetKeyDown(KeyCode.RightShift)
			|| Input.GetKeyDown(KeyCode.LeftControl)
			|| Input.GetKeyDown(KeyCode.RightControl)
			|| Input.GetKeyUp(KeyCode.LeftShift)
			|| Input.GetKeyUp(KeyCode.RightShift)
			|| Input.GetKeyUp(KeyCode.LeftControl)
			|| Input.GetKeyUp(KeyCode.RightControl)
		) { UpdateTranslations(); }


		// lastRefresh starts at DateTime's default value, so the first Update refreshes whenever
		// autoRefresh is positive, and an autoRefresh of 0 leaves only F5.
		var autoRefreshHappened = (DateTime.Now.Subtract(lastRefresh) > new TimeSpan(0, autoRefresh, 0));
		if(Input.GetKeyDown(KeyCode.F5) || autoRefresh > 0 && autoRefreshHappened) {
			CallRefresh();
		}
	}
	public static void CallRefresh() {
		lastRefresh = DateTime.Now;
		foreach(var t in FindObjectsOfType<Transform>()) {
			// Any component with a Refresh method receives the call, and DontRequireReceiver keeps
			// objects without one from raising errors.
			t.SendMessage("Refresh", SendMessageOptions.DontRequireReceiver);
		}
	}
	void OnApplicationFocus(bool focus) {
		if(focus) Setup();
		background.color = focus ? new UnityEngine.Color32(53, 53, 53, 255) : new UnityEngine.Color32(18, 18, 18, 255);
	}

	private static bool skipCanClose = false;

	void Awake() {
		Debug.Log("Rentavex initialization: version "+(Version.CreateFromFullNumber(Application.version).niceNumber(false))+" on "+SystemInfo.operatingSystem);
		// Loading through the setters writes both values back to PlayerPrefs, and a missing
		// CloseAfterPlay reads as 0, which is false.
		autoRefresh = PlayerPrefs.GetInt("AutoRefreshTime", 10);
		closeAfterPlay = PlayerPrefs.GetInt("CloseAfterPlay")==1;
		Application.wantsToQuit += this.CheckQuit;

		AwakeContinued();
	}

	/// <summary>
	/// Centres the window using the current Screen size but sets a fixed 1024 by 480 size. On a
	/// 1920 by 1080 desktop with a 1024 by 480 screen, this gives x 448 and y 300.
	/// </summary>
	public Rect defaultRect => new Rect(Screen.currentResolution.width / 2 - Screen.width / 2, (Screen.currentResolution.height / 2 - Screen.height / 2), 1024, 480);

	void AwakeContinued() {
		screenRect = defaultRect;
		Setup();
	}

	/// <summary>
	/// Averages the percentages of downloading and installing managers, with installs counting as
	/// 100, so one at 40% and one installing give 70. With neither present, the float division 0/0
	/// gives NaN.
	/// </summary>
	double GetGlobalProgress() {
		var sum = 0;
		var überSum = 0f;
		foreach(var um in ums) {
			if(um.state == UpdaterManager.State.Downloading) {
				sum++;
				überSum += um.downloadPercentage;
			} else if(um.state == UpdaterManager.State.Installing) {
				sum++;
				überSum += 100; // Always 100% when installing
			}
		}
		return überSum / sum;
	}

	Rect screenRect;

	/// <summary>
	/// Applies the style first, then places and sizes the window from screenRect, then matches
	/// Unity's windowed resolution to it.
	/// </summary>
	void Setup() {
		SetWindowLong(GetActiveWindow(), GWL_STYLE, WS_BORDER);
		SetWindowPos(GetActiveWindow(), 0, (int)screenRect.x, (int)screenRect.y, (int)screenRect.width, (int)screenRect.height, SWP_SHOWWINDOW);
		Screen.SetResolution((int)screenRect.width, (int)screenRect.height, false);
		UpdateTranslations();
	}

	/// <summary>
	/// Flips y so it grows downward from the top, like the coordinates SetWindowPos takes.
	/// </summary>
	Vector2 mousePosition => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
	Vector2 initialMouseDif;
	public void InitDrag() {
		initialMouseDif = mousePosition;
	}
	Vector2 mouseDif;
	public void DragWindow() {
		// Moving window to that new pos
		mouseDif = mousePosition - initialMouseDif;
		// initialMouseDif is set only in InitDrag, so each call adds half the cursor's offset from
		// the drag start: a cursor 20 pixels right of the start moves the window 10.
		screenRect.x += 0.5f * mouseDif.x;
		screenRect.y += 0.5f * mouseDif.y;
		SetWindowPos(GetActiveWindow(), 0, (int)screenRect.x, (int)screenRect.y, (int)screenRect.width, (int)screenRect.height, SWP_SHOWWINDOW);
	}
	public void EndDrag() {
	}
}
