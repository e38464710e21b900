/*
 * Checks a downloaded spreadsheet of version data against the running build and drives a state
 * machine that reports whether the build is current, outdated or unsupported.
 * getOnlineVersionNumber fills the shared version fields and flags, and then
 * SetStateWithOnlineData picks the state. Update reacts to state on each frame: setting
 * Downloading through StartDownload makes it call DownloadUpdate, which runs DownloadRoutine to
 * stream the installer into a file. Install then launches that installer and closes the window.
 * Awake must run before Start so that currentVersion is set before the first check.
 */
using Ionic.Zip;
using Ionic.Zlib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Net;
using UnityEngine.Networking;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Debug = UnityEngine.Debug;

public class RentavexVersionManager : MonoBehaviour
{
    public static RentavexVersionManager instance;

    public State state = State.Connecting;
    public Version currentVersion = new Version(0);
    public Version onlineVersion = new Version(0);
    public Version earliestSupportedVersion = new Version(0);
    public List<Version> unsupportedVersions = new List<Version>();

    /// <summary>
    /// Set when the running version is listed with a "!" prefix. It blanks updateURL, so no
    /// download is offered.
    /// </summary>
    public Boolean verDis = false;
    public bool isConnected = true;
    /// <summary>
    /// Static so other components can read it. SetStateWithOnlineData sets it to true in both
    /// Unsupported branches.
    /// </summary>
    public static bool launcherDisabled = false;
    public Boolean checkDone = false;
    public Boolean dataDownloaded = false;
    public Boolean checking = false;

    //download  
    public Boolean downloadingSetup = false;
    public UnityWebRequest downloadUWR;
    public int downloadBytes;
    public Boolean setupDownloaded = false;
    public string setupName;
    public DateTime downloadStart;
    public TimeSpan timeRemaining;
    public string updateURL;
    public int downloadSize;

    public SelfUpdaterUI UI => PopupsManager.SelfUpdater;

    public float downloadPercentage
    {
        get
        {
            return UI.downloadPercentage;
        }
        set
        {
            UI.downloadPercentage = value;
        }
    }
    public float downloadMBytes
    {
        get
        {
            // Rounds to one decimal place. For example, 1,572,864 bytes gives 1,572,864 × 10 /
            // 1,048,576 = 15, and 15 / 10 = 1.5.
            return Mathf.Round(downloadBytes * 10f / 1024f / 1024f) / 10f;
        }
    }
    public string fullPath
    {
        get
        {
            // Depends on setupName, which DownloadUpdate sets before DownloadRoutine starts. The
            // file goes into an "app" folder beside the data folder.
            return Directory.GetParent(Application.dataPath).FullName + "/app/" + setupName;
        }
    }
    public float totalMBytes
    {
        get
        {
            return Mathf.Round(downloadSize * 10f / 1024f / 1024f) / 10f;
        }
    }
    public Boolean canClose = true;

    /// <summary>
    /// Stored encoded. Decrypt.Destlit turns it into the sheet identifier before the link is built.
    /// </summary>
    private static string latestVersionDocID = "?ecD^nEoEl 3I/anG}]d<`|F[JHZB\u000F4`I`\\c_ZFn}RFG";

    private IEnumerator getOnlineVersionNumber()
    {
        downloadPercentage = 0;
        checking = true;

        UnityWebRequest www = new UnityWebRequest(Online.GoogleDrive.GetSheetDownloadLink(Decrypt.Destlit(latestVersionDocID), "0"));
        www.downloadHandler = new DownloadHandlerBuffer();

        www.SendWebRequest();

        yield return new WaitUntil(() => www.isDone);

        // A non-200 status or an error string both end in NoConnexion. isConnected stays false
        // until Initialize runs again.
        if (www.responseCode != 200)
        {
            isConnected = false;
            dataDownloaded = false;
            state = State.NoConnexion;
        }
        else if (!string.IsNullOrEmpty(www.error))
        {
            isConnected = false;
            dataDownloaded = false;
            state = State.NoConnexion;
        }
        else
        {
            downloadPercentage = 100;
            CSVReader docText = CSVReader.New(www.downloadHandler.text);

            string os = "";
            string bits = "";

            // Sheet keys get ".win" plus ".64" or ".32", so a 64-bit system reads keys such as
            // "curVerNum.win.64".
            if (SystemInfo.operatingSystem.EndsWith("64bit"))
            {
                bits = ".64";
                os = ".win";
            }
            else
            {
                bits = ".32";
                os = ".win";
            }

            // Each lookup supplies a default string as its last argument. If the defaults come
            // back, both versions exceed any ordinary build, and SetStateWithOnlineData lands on
            // Unsupported.
            onlineVersion = Version.CreateFromFullNumber(docText.SafeParse("curVerNum" + os + bits, "Rentavex", "9999.9999.9999.9999"));
            earliestSupportedVersion = Version.CreateFromFullNumber(docText.SafeParse("earSupVerNum" + os + bits, "Rentavex", "9999.9999.9999.9999"));

            // The list is separated by ";". A leading "!" is stripped before parsing, and the
            // Contains check keeps repeated refreshes from adding duplicates.
            foreach (string s in docText.SafeParse("unsupVer" + os + bits, "Rentavex", currentVersion.fullNumber).Split(';'))
            {
                Version version = Version.CreateFromFullNumber(s.StartsWith("!") ? s.Substring(1) : s);
                if (!unsupportedVersions.Contains(version))
                    unsupportedVersions.Add(version);

                if (version == currentVersion && s.StartsWith("!"))
                {
                    verDis = true;
                }
            }

            updateURL = docText.SafeParse("URL" + os + bits, "Rentavex", "");
            if(verDis)
                updateURL = "";

            // A HEAD request reads the installer size only when there is a URL and a newer
            // version. If Content-Length is missing or unparsable, TryParse leaves the size at 0.
            if (!string.IsNullOrEmpty(updateURL) && onlineVersion > currentVersion)
            {
                try
                {
                    WebRequest httpRequest = WebRequest.Create(updateURL);
                    httpRequest.Method = "HEAD";

                    using (WebResponse httpResponse = httpRequest.GetResponse())
                    {
                        int.TryParse(httpResponse.Headers.Get("Content-Length"), out int value);
                        downloadSize = value;
                    }
                }
                catch (Exception exp)
                {
                    Debug.Log("RentavexVersionManager: updateURL is not valid: " + exp.Message);
                    // This marker tells DownloadUpdate to open the download page in a browser
                    // instead of downloading.
                    updateURL = "cl.fr";
                    downloadSize = 0;
                }
            }
            else
            {
                downloadSize = 0;
            }
            

            isConnected = true;
            dataDownloaded = true;
            checkDone = true;
            // Passing true lets the popup appear when a newer version exists.
            SetStateWithOnlineData(true);
        }

        www.Dispose();
        checking = false;
    }

    /// <summary>
    /// Runs from Update while state is Downloading. An empty URL restarts the check and recomputes
    /// the state instead.
    /// </summary>
    private void DownloadUpdate()
    {
        if (updateURL.Trim() == "")
        {
            Debug.Log("Trying to download an update for the Rentavex Launcher: updateURL is empty");
            Initialize();
            SetStateWithOnlineData();
            return;
        }
        else if (updateURL == "cl.fr")
        {
            Application.OpenURL("http://" + (Localization.language == "fr" ? "www" : "en") + ".gamesite.example/game/download.cl");
            ConfirmCancel();
            return;
        }

        // Update calls this on every frame while downloadingSetup is false, so the flag set next
        // stops a second download from starting.
        if (downloadingSetup)
        {
            Debug.LogWarning("Download called more than once");
            return;
        }
        downloadingSetup = true;
        Debug.Log("Starting download from: " + updateURL + "\nto: memory");
        // LocalPath drops the query string, so ".../files/setup.exe?x=1" gives "setup.exe".
        setupName = Path.GetFileName(new Uri(updateURL).LocalPath);

        StartCoroutine(DownloadRoutine(updateURL, fullPath));
    }
    public IEnumerator DownloadRoutine(string url, string path)
    {
        UnityWebRequest req = new UnityWebRequest(url);
        downloadUWR = req;
        req.downloadHandler = new DownloadHandlerFile(path);
        // Remembered so Start on a later launch deletes the installer file.
        PlayerPrefs.SetString("SetupDelete", path);
        downloadStart = DateTime.Now;
        req.SendWebRequest();
        while (!req.isDone)
        {
            downloadBytes = (int)req.downloadedBytes;
            downloadPercentage = (int)(req.downloadProgress*100);
            // Falls back to the response header when the HEAD request found no size.
            if(downloadSize == 0)
            {
                int.TryParse(req.GetResponseHeader("Content-Length"), out int value);
                downloadSize = value;
            }

            CalculateRemainingTime();
            yield return null;
        }

        // Waits two seconds before the final read of bytes and progress.
        yield return new WaitForSeconds(2f);

        downloadBytes = (int)req.downloadedBytes;
        downloadPercentage = (int)(req.downloadProgress * 100);
        if (downloadSize == 0)
        {
            int.TryParse(req.GetResponseHeader("Content-Length"), out int value);
            downloadSize = value;
        }

        Debug.Log("Download finished at: " + downloadPercentage + "% " + downloadBytes / 1024 / 1024 + "MB (" + downloadBytes + " bytes) / " + downloadSize / 1024 / 1024 + "MB (" + downloadSize + " bytes) after " + (DateTime.Now - downloadStart).ToHMSString());

        if (!string.IsNullOrEmpty(req.error))
        {
            state = State.Error;
            Debug.LogError("Error on downloading setup:\n" + req.error);
            downloadingSetup = false;
            yield break;
        }

        if (req.responseCode != 200)
        {
            state = State.Error;
            Debug.LogError("The HTTP request returned an error code: " + req.responseCode);
            downloadingSetup = false;
            yield break;
        }

        // A size mismatch is an error only when the size is known. For example, 9,000,000 bytes
        // received out of 10,485,760 shows the incomplete dialog.
        if (downloadBytes != downloadSize && downloadSize != 0)
        {
            state = State.Error;

            PopupsManager.Dialog.Show(DialogPopup.Type.Info, "downloadIncomplete");

            Debug.LogError("Downloaded zip file is incomplete. The download was interrupted for an unknown reason before finishing.");
            downloadingSetup = false;
            yield break;
        }

        Debug.Log("Download completed");
        downloadPercentage = 100;

        state = State.Downloaded;

        Debug.Log("Downloading finished: bytes written: " + downloadBytes / 1024 / 1024 + "MB (" + downloadBytes + " bytes) / " + downloadSize / 1024 / 1024 + "MB (" + downloadSize + " bytes)");

        downloadingSetup = false;
        setupDownloaded = true;
    }
    public void CalculateRemainingTime()
    {
        // Skips the estimate until progress passes 10%. For example, 20 s elapsed with 25 of 100
        // MB gives 20 × 100 / 25 − 20 = 60 s.
        if (downloadPercentage > 10)
        {
            double elapsedTime = (DateTime.Now - downloadStart).TotalSeconds;
            double remainingTime = (elapsedTime * downloadSize / downloadBytes) - elapsedTime;
            timeRemaining = TimeSpan.FromSeconds(remainingTime);
        }
        else
        {
            timeRemaining = new TimeSpan();
        }
    }

    public void Install()
    {
        string language = Localization.language.ToLower();

        // Runs the downloaded installer with silent-install switches and the current language,
        // then closes the window.
        Process.Start(fullPath, "/SP- /SILENT /NORESTART /LANG=" + language);
        WindowManager.CloseConfirmed();
    }

    void Awake()
    {
        instance = this;

        currentVersion = Version.CreateFromFullNumber(Application.version);
    }

    /// <summary>
    /// If the delete fails, the key is kept, so deletion is tried again on the next launch.
    /// </summary>
    void Start()
    {
        if (!checkDone)
        {
            Initialize();
        }
        if (PlayerPrefs.HasKey("SetupDelete"))
        {
            try
            {
                File.Delete(PlayerPrefs.GetString("SetupDelete"));
                PlayerPrefs.DeleteKey("SetupDelete");
            }
            catch (Exception exp)
            {
                Debug.Log("Couldn't delete an installer previously created: " + PlayerPrefs.GetString("SetupDelete") + "\n" + exp.Message);
            }
            
        }
    }


    /// <summary>
    /// Stops any running check or download coroutine, aborts the web request, clears the flags and
    /// starts a fresh check in the Connecting state. unsupportedVersions and verDis are not reset
    /// here.
    /// </summary>
    public void Initialize()
    {
        StopAllCoroutines();

        checkDone = dataDownloaded = false;

        if (downloadUWR != null) downloadUWR.Abort();
        downloadingSetup = setupDownloaded = false;
        downloadBytes = 0;

        isConnected = true;
        state = State.Connecting;

        StartCoroutine(getOnlineVersionNumber());
    }

    /// <summary>
    /// Does nothing while a check or download is in progress, so neither gets aborted.
    /// </summary>
    public void Refresh()
    {
        if (!checking && !downloadingSetup)
        {
            Initialize();
        }
    }




    void Update()
    {
        // Closing is blocked while the installer is downloading or waiting to be installed.
        canClose = state != State.Downloading && state != State.Downloaded;
        switch (state)
        {
            case State.NoConnexion:
                // isConnected becomes true again only through Initialize or a successful check.
                if (isConnected)
                {
                    if (dataDownloaded)
                    {
                        SetStateWithOnlineData();
                    }
                    else
                    {
                        state = State.Connecting;
                    }
                }
                break;
            case State.Connecting:
                if (!isConnected)
                {
                    state = State.NoConnexion;
                }
                else
                {
                    if (dataDownloaded)
                    {
                        SetStateWithOnlineData();
                    }
                }
                break;
            case State.Downloading:
                if (!downloadingSetup)
                {
                    DownloadUpdate();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Checks run in this order: the unsupported list first, then up to date (or no data, version
    /// 0), then the earliest supported version. For example, running 1.2 with online 1.5: earliest
    /// 1.0 gives Obsolete, while earliest 1.3 gives Unsupported.
    /// </summary>
    public void SetStateWithOnlineData(bool showPopup = false)
    {
        if (unsupportedVersions.Contains(currentVersion))
        {
            launcherDisabled = true;
            foreach (UpdaterManager updater in FindObjectsOfType<UpdaterManager>())
            {
                updater.Initialize();
            }
            state = State.Unsupported;
        }
        else if (onlineVersion <= currentVersion || onlineVersion == new Version(0))
        {
            launcherDisabled = false;
            state = State.Updated;
        }
        else
        {
            if (earliestSupportedVersion <= currentVersion)
            {
                launcherDisabled = false;
                state = State.Obsolete;
            }
            else
            {
                launcherDisabled = true;
                foreach (UpdaterManager updater in FindObjectsOfType<UpdaterManager>())
                {
                    updater.Initialize();
                }
                state = State.Unsupported;
            }
            // The popup is shown only when a newer version exists.
            if (showPopup)
            {
                UI.Show();
            }
        }
        // Shows the settings popup again if it is open, so it reflects the new state.
        if (PopupsManager.Settings.active)
        {
            PopupsManager.Settings.Show();
        }
    }

    public void SafePopup(String msg)
    {
        // Closes the language popup before showing the dialog.
        if (PopupsManager.Languages.gameObject.activeSelf)
            PopupsManager.Languages.Cancel();
        PopupsManager.Dialog.Show(DialogPopup.Type.Info, msg);
    }

    public static void UpdateRentavex()
    {
        Application.OpenURL("http://" + (Localization.language == "fr" ? "www" : "en") + ".gamesite.example/game/download.cl");
    }

    public void UpdateTranslations()
    {
        SetStateWithOnlineData();
    }

    public void UpdateInternet()
    {
        WindowManager.CallRefresh();
    }
    public void StartDownload()
    {
        state = State.Downloading;
    }
    public void CancelDownload()
    {
        // ConfirmCancel runs only if the user confirms in the dialog.
        PopupsManager.Dialog.Show(DialogPopup.Type.CancelDownload, ConfirmCancel);
    }
    public void ConfirmCancel()
    {
        if(downloadUWR != null)
            downloadUWR.Abort();
        StopAllCoroutines();
        Initialize();
        // Update recomputes canClose from state on the next frame.
        canClose = true;
    }

    public enum State
    {
        NoConnexion, Connecting, Updated, Obsolete, Downloading, Downloaded, Error, Unsupported
    }
}
