/*
 * Installs, updates, repairs, uninstalls and launches one game from a launcher window. It reads
 * the latest version, download URL and trailer ID from an online spreadsheet and the installed
 * version from files in the game folder, then compares them to pick a State. Update runs every
 * frame as a state machine: Downloading starts DownloadRoutine, which writes a zip to zipPath and
 * moves to Installing, and Installing starts Install on a background task. Install renames the old
 * game folder to a "_old" backup, asks for the zip password until it matches, extracts, copies the
 * plugin folder back from the backup, then deletes the backup and the zip. Extraction progress
 * reaches the progress bar through a float that Update copies on the main thread, and
 * CancelInstallation waits on the unzipping lock before rolling back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Ionic.Zip;
using UnityEngine.Networking;
using CielaSpike;

using Debug = UnityEngine.Debug;
using UnityEngine.Events;
using UnityEngine.Analytics;

public class UpdaterManager : MonoBehaviour
{
    /// <summary>
    /// Selects the game: its name builds the folder, exe, zip and resource names and picks the
    /// spreadsheet row.
    /// </summary>
    public Game gameName;
    public string gameNameLong
    {
        get
        {
            return gameName.ToString();
        }
    }

    /// <summary>
    /// Sits in an "app" folder beside the launcher's own folder, e.g. a dataPath of
    /// C:/L/Launcher_Data gives C:/L/app/&lt;name&gt;.
    /// </summary>
    public string gamePath
    {
        get { return Directory.GetParent(Application.dataPath).FullName + "/app/" + gameNameLong; }
    }
    public string exePath
    {
        get { return gamePath + "/" + gameNameLong + ".exe"; }
    }

    /// <summary>
    /// The game's data folder inside gamePath; gameInstalled needs it to exist, and the version and
    /// icon files are read from it.
    /// </summary>
    public string saLoc
    {
        get { return gamePath + "/" + gameNameLong + Decrypt.Destlit("QO{a}1lxdl$hGr>BwiOzx5"); }
    }

    /// <summary>
    /// Empty unless a marker file (name from PlayerPrefs "PluginsFile") exists in the game folder;
    /// otherwise the user-file folder inside saLoc. Install uses it to copy plugins back from the
    /// backup.
    /// </summary>
    public string LAPIPath
    {
        get
        {
            if (!File.Exists(gamePath + "/" + gameNameLong + PlayerPrefs.GetString("PluginsFile", Decrypt.Destlit("QO{a}1rmxh\"`J3\u0015zkqE^gorupscwm w.x5o")))) return "";
            return saLoc + "LyokoAPI_UserFile~";
        }
    }

    /// <summary>
    /// Both the game folder and its data folder must exist, so a half-extracted folder without the
    /// data folder counts as not installed.
    /// </summary>
    public bool gameInstalled
    {
        get
        {
            return (Directory.Exists(gamePath) && Directory.Exists(saLoc));
        }
    }

    /// <summary>
    /// Written by the extraction callback on the worker thread, which must not touch progressBar;
    /// Update copies any value above zero to the bar and resets this to 0.
    /// </summary>
    float downloadPercentage_threadSafe;
    /// <summary>
    /// Kept only in progressBar.fillAmount, scaled from 0–100 to 0–1: setting 50 gives a fill of
    /// 0.5, and reading it back gives 50.
    /// </summary>
    public float downloadPercentage
    {
        get
        {
            return progressBar.fillAmount * 100;
        }
        set
        {
            progressBar.fillAmount = value / 100;
        }
    }

    //IFSCL GOOGLE DRIVE - ADD NEW VERSION ID below
    private static string IFSCLVersionDocPublicID = "?Mw$SrIa@~rk\x001f$\x0014HVQ\x0018fdROn.LNOy/RhO,3J#{ad^B,i";

    /// <summary>
    /// Only the one game case has a sheet ID; any other game gets an empty string. The value is
    /// decrypted before use in getOnlineVersionNumber.
    /// </summary>
    private string latestVersionDocID
    {
        get
        {
            switch (gameName)
            {
                case Game.IFSCL:
                    return IFSCLVersionDocPublicID;
            }
            return "";
        }
    }

    //FIELDS
    public UnityWebRequest downloadUWR; //request sent to the server for downloading IFSCL update file
    public int downloadBytes; //to know the size of downloaded file in bytes
    /// <summary>
    /// Zero means the size is unknown: DownloadRoutine then reads Content-Length itself and skips
    /// the completeness check.
    /// </summary>
    public int downloadSize; //to know the size of file to be downloaded

    public Version currentVersion = new Version(0); //current version of the game
    public Version onlineVersion = new Version(0); //latest available version of the game
    /// <summary>
    /// Empty means no download is available: SetStateWithOnlineData and RefreshButtons treat it
    /// like a missing online version.
    /// </summary>
    private string updateURL = ""; //string that represents URL of the update to be applied if the game is not up to date
    //remaining time estimation
    public DateTime downloadStart;
    public TimeSpan timeRemaining = new TimeSpan();
    public DateTime installStart;
    //other
    public State state = State.Connecting; //current state of the game

    public string errorCode;
    /// <summary>
    /// Set once the online data is parsed. Start skips Initialize when it is already true, and
    /// Update in disabled mode reinitializes when it is true.
    /// </summary>
    public bool checkDone = false;
    public bool dataDownloaded = false;
    /// <summary>
    /// Blocks a second DownloadUpdate while one runs; cleared when the download succeeds or fails
    /// and by Initialize.
    /// </summary>
    public bool downloadingSetup = false; //currently downloading update startup flag
    /// <summary>
    /// Blocks a second Install, and is also read by the extraction callback: clearing it stops
    /// extraction.
    /// </summary>
    public bool installationLaunched = false;
    public bool isConnected = true;

    public Image progressBar;
    public Button refreshButton;
    public Button playButton;
    public OptionsCarrousel optionsCarrousel;
    Text refreshText;
    Text playText;
    /// <summary>
    /// Set each frame by RefreshButtons from the state; Cancel picks its dialog from it.
    /// </summary>
    public int canClose; //0 = noclose / 1 = downloadopened / 2 = installerpwindopen
    public GameObject loadIcon;
    public bool showLoad;
    public Image titleImage;
    public Image iconImage;
    Sprite overrideIcon;
    Sprite overrideTitle;
    /// <summary>
    /// Seconds left in NoConnexion before the refresh button is shown.
    /// </summary>
    float refreshCountdown = 5;
    /// <summary>
    /// The zip password: null before the first check, "" while Install waits for PassCheck to
    /// supply user input.
    /// </summary>
    string pass = "";

    public SideButton GameFolder;
    public SideButton LAPIButton;
    public TrailerButton trailerButton;

    public string latTrailerID = "";
    public Sprite latTrailerPic;
    public string trailerListID = "";

    /// <summary>
    /// Handle from StartCoroutineAsync for the running Install.
    /// </summary>
    protected Task task;
    /// <summary>
    /// CancelInstallation takes the same lock, so it blocks until UnzipWithPass returns.
    /// </summary>
    readonly object unzipping = new object(); //held while the zip is extracted

    /// <summary>
    /// Loads the default title and icon sprites named after the game; Initialize calls this again
    /// when the game is not installed to undo sprites set by updateIcon.
    /// </summary>
    private void Awake()
    {
        titleImage.sprite = Resources.Load("title" + gameName.ToString(), typeof(Sprite)) as Sprite;
        iconImage.sprite = Resources.Load("icon" + gameName.ToString(), typeof(Sprite)) as Sprite;
    }

    //all methods for UpdaterManager
    IEnumerator getOnlineVersionNumber()
    {
        //GetData
        this.downloadPercentage = 0f;
        showLoad = true;
        // Downloads sheet "0" of the version spreadsheet as text; the bar shows 0, then 50 when
        // the reply arrives, then 100 after parsing.
        UnityWebRequest www = new UnityWebRequest(Online.GoogleDrive.GetSheetDownloadLink(Decrypt.Destlit(latestVersionDocID).Trim(), "0"));
        www.downloadHandler = new DownloadHandlerBuffer();

        www.SendWebRequest();

        yield return new WaitUntil(() => www.isDone);
        this.downloadPercentage = 50f;
        Debug.Log("getOnlineVersionNumber response code: " + www.responseCode);

        // Any request error counts as offline: Update's NoConnexion case then only waits, and
        // shows the refresh button after its countdown.
        if (!String.IsNullOrEmpty(www.error))
        {
            isConnected = false;
            dataDownloaded = false;
            state = State.NoConnexion;
            Debug.Log("Error on downloading data (" + gameNameLong + ") " + www.error + "\nAssuming no connexion");
        }
        else
        {
            //IFSCL
            CSVReader data = CSVReader.New(www.downloadHandler.text);
            string os = "", bits = "";
            // The keys carry platform suffixes, so on 64-bit Windows the version is read from
            // "curVerNum.win.64" and the URL from "URL.win.64", both for this game.
            os = ".win";

            if (Environment.Is64BitOperatingSystem)
            {
                bits = ".64";
            }
            else
            {
                bits = ".32";
            }
            string onlineVersionString = data.SafeParse("curVerNum"+os+bits, gameName.ToString(), "", false);
            updateURL = data.SafeParse("URL"+os+bits, gameName.ToString(), "", false);
            latTrailerID = data.SafeParse("trailerID", gameName.ToString(), "", false);
            // Unlike the other keys, this one has a fixed playlist ID as its fallback.
            trailerListID = data.SafeParse("overrideListID", gameName.ToString(), "PL22E20FC527F52BEB", true);

            // The thumbnail is fetched only for a non-blank trailer ID, from a base URL that
            // PlayerPrefs "ThumbnailLink" can override; on a failed fetch the previous picture
            // stays.
            if (!String.IsNullOrEmpty(latTrailerID.Trim()))
            {
                UnityWebRequest wwwT = new UnityWebRequest(PlayerPrefs.GetString("ThumbnailLink", "https://i.ytimg.com/vi/") + latTrailerID + "/mqdefault.jpg");
                wwwT.downloadHandler = new DownloadHandlerTexture();

                wwwT.SendWebRequest();

                yield return new WaitUntil(() => wwwT.isDone);

                if (String.IsNullOrEmpty(wwwT.error))
                {
                    Texture2D Thumb = ((DownloadHandlerTexture)wwwT.downloadHandler).texture;
                    // Covers the whole texture with a centred pivot; Reload lets the trailer
                    // button show the new picture.
                    latTrailerPic = Sprite.Create(
                        Thumb,
                        new Rect(0, 0, Thumb.width, Thumb.height),
                        new Vector2(0.5f, 0.5f)
                        );

                    trailerButton.Reload();
                }
            }

            downloadPercentage = 100f;
            onlineVersion = Version.CreateFromFullNumber(onlineVersionString);
            //put here because nothing can be done later on the update
            if (!String.IsNullOrEmpty(updateURL))
            {
                UnityWebRequest req = new UnityWebRequest(updateURL);
                req.method = UnityWebRequest.kHttpVerbHEAD;
                req.SendWebRequest();
                yield return new WaitUntil(() => req.isDone);
                Debug.Log("Size request responseCode: "+req.responseCode);
                if (req.responseCode == 404)
                {
                    Debug.Log("404 error on url:" + updateURL);
                    updateURL = "";
                    downloadSize = 0;
                }
                else
                {
                int result = 0;
                    int.TryParse(req.GetResponseHeader("Content-Length"), out result);
                    downloadSize = result;
                }
            }
            else
            {
                downloadSize = 0;
            }
            // These flags also let Update's NoConnexion and Connecting cases call
            // SetStateWithOnlineData on later frames.
            isConnected = true;
            dataDownloaded = true;
            checkDone = true;
            SetStateWithOnlineData();
        }
        showLoad = false;
        
    }

    /// <summary>
    /// The value "cl.fr" opens a web page in the current language and cancels; a blank URL resets
    /// and marks the game Unavailable; a call during a running download only logs. Otherwise
    /// DownloadRoutine writes the zip to zipPath.
    /// </summary>
    void DownloadUpdate()
    {
        //Fix FR, unreadable download link
        if (updateURL == "cl.fr")
        {
            Application.OpenURL("http://" + (Localization.language == "fr" ? "www" : "en") + ".fansite.example/ifscl/download.cl");
            CancelDownload();
            return;
        }
        if (updateURL.Trim() == "")
        {
            Initialize();
            // Set after Initialize, because Initialize resets the state to Connecting.
            state = State.Unavailable;
            return;
        }
        if (downloadingSetup)
        {
            Debug.LogWarning("Download called more than once");
            return;
        }

        downloadingSetup = true;
        showLoad = true;

        Debug.Log("Starting download from: " + updateURL + "\nto: " + zipPath);

        StartCoroutine(DownloadRoutine(updateURL, zipPath));
    }

    /// <summary>
    /// Polls each frame for bytes, percentage, size and remaining time. After completion it waits
    /// two seconds, takes final readings, and fails on a non-200 code, a request error, or a byte
    /// count that differs from a known size. On success it only sets Installing; Update then starts
    /// Install.
    /// </summary>
    public IEnumerator DownloadRoutine(string url, string path)
    {
        UnityWebRequest req = new UnityWebRequest(url); //download setup (Rentavex_Launcher) 
        // Kept so Initialize and CancelDownload can abort the transfer.
        this.downloadUWR = req;
        req.downloadHandler = new DownloadHandlerFile(path);
        downloadStart = DateTime.Now;
        req.SendWebRequest();
        while (!req.isDone)
        {
            downloadBytes = (int)req.downloadedBytes;
            downloadPercentage = (int)(req.downloadProgress * 100);

            // If the HEAD request gave no size, the GET's header is tried instead; until headers
            // arrive TryParse yields 0, so it is retried next frame.
            if (downloadSize == 0)
            {
                int result = 0;
                int.TryParse(req.GetResponseHeader("Content-Length"), out result);
                downloadSize = result;
            }

            CalculateRemainingTime();

            yield return null;
        }
        
        yield return new WaitForSeconds(2); //to handle a bug where download was still being considered as downloading.

        downloadBytes = (int)req.downloadedBytes;
        downloadPercentage = (int)(req.downloadProgress * 100);
        if (downloadSize == 0)
        {
            int result = 0;
            int.TryParse(req.GetResponseHeader("Content-Length"), out result);
            downloadSize = result;
        }

        Debug.Log("Download finished at: " + downloadPercentage + "% " + (downloadBytes / 1024 / 1024) + "MB ("+ downloadBytes + " bytes) / " + (downloadSize / 1024 / 1024) + "MB ("+ downloadSize + " bytes) after " + (DateTime.Now - downloadStart).ToHMSString());

        // Each failure clears downloadingSetup so a later attempt can start, and stores errorCode.
        if (req.responseCode != 200)
        {
            state = State.Error;
            Debug.LogError("The HTTP request returned an error code: " + req.responseCode);
            errorCode = req.responseCode.ToString();
            downloadingSetup = false;
            yield break;
        }
        if (!String.IsNullOrEmpty(req.error))
        {
            state = State.Error;
            Debug.LogError("Error on downloading setup:\n" + req.error);
            errorCode = req.error;
            downloadingSetup = false;
            yield break;
        }

        // Only checked for a known size: 1,000,000 bytes expected and 999,000 written shows the
        // incomplete dialog and sets Error.
        if (downloadBytes != downloadSize && downloadSize != 0)
        {
            state = State.Error;
            PopupsManager.Dialog.Show(DialogPopup.Type.Info, "downloadIncomplete");
            Debug.LogError("Downloaded zip file is incomplete. The download was interrupted for an unknown reason before finishing.");
            downloadingSetup = false;
            yield break;
        }

        //ONDL
        Debug.Log("Download completed");
        downloadPercentage = 100f;
        installStart = DateTime.Now;
        // Also records installStart, which Install uses for its final duration log.
        StateInstalling();
        Debug.Log("Downloading finished: bytes written: " + (downloadBytes / 1024 / 1024) + "MB ("+ downloadBytes + " bytes) / " + (downloadSize / 1024 / 1024) + "MB ("+ downloadSize + " bytes)");
        showLoad = false;
        downloadingSetup = false;
    }

    /// <summary>
    /// Extrapolates from the average speed: total ≈ elapsed × size / bytes, minus elapsed; 20 s for
    /// 10 MB of 50 MB gives 20 × 50 / 10 − 20 = 80 s left. At 5 percent or less it reports zero.
    /// </summary>
    public void CalculateRemainingTime() // Calcul de l'estimation du temps restant
    {
        if (downloadPercentage > 5)
        {
            double elapsed = (DateTime.Now - downloadStart).TotalSeconds;
            double remainingSecondsProbable = elapsed * downloadSize / downloadBytes - elapsed;

            timeRemaining = TimeSpan.FromSeconds(remainingSecondsProbable);
        }
        else
        {
            timeRemaining = new TimeSpan();
        }
    }

    //Coroutine launched to externalize unzipping process from the main thread (which gets stuck during the process because of unzipping)
    private IEnumerator Install() {
        //extraction
        string pathSave;
        bool checkPassed;

        // Install is started through StartCoroutineAsync; JumpToUnity moves it to the main thread,
        // so only the extraction between JumpBack and JumpToUnity runs on a worker thread.
        yield return Ninja.JumpToUnity;

        if (installationLaunched) {
            Debug.LogWarning("Installation coroutine called more than once");
            yield break;
        }
        installationLaunched = true;
        showLoad = true;
        downloadPercentage = 0f;
        downloadBytes = 0;
        downloadSize = 0;
        timeRemaining = new TimeSpan();

        // While the game runs, a dialog offers to cancel and the routine polls isPlaying each
        // frame until the process exits.
        if (isPlaying) {
            PopupsManager.Dialog.Show(DialogPopup.Type.InstallFinish, CancelDownload);
            yield return new WaitWhile(() => isPlaying);
            PopupsManager.Dialog.Show(DialogPopup.Type.WaitCloseGame);
        }
        checkPassed = false; //while not in use path
        pathSave = gamePath;
        Debug.Log("Installation started" + "\nZip path: " + zipPath + "\nGame path: " + pathSave);

        // CheckFile creates an empty file if the zip is missing, then returns false. Every early
        // exit here clears installationLaunched, rereads version and icon and hides the loader.
        if (!CheckFile(zipPath)) {
            state = State.Error;
            Debug.LogError("Installation error: no zip file saved");
            installationLaunched = false;
            StartCoroutine(this.getVersion());
            StartCoroutine(this.updateIcon());
            showLoad = false;
            yield break;
        }

        // Creates the parent of the game folder (the app folder) if missing; the result is not
        // used.
        CheckDir(pathSave);

        // A leftover backup is removed first so the rename below cannot collide with it; if that
        // fails the install stops.
        if (Directory.Exists(gamePath + "_old")) {
            try
            {
                Directory.Delete(gamePath + "_old", true); //get rid of old game folder if power cut off during installation|update
            }
            catch (Exception ex)
            {
                state = State.Error;
                Debug.LogError(gamePath + "_old" + "\ndeletion error (installation startup):\n" + ex.Message);
                installationLaunched = false;
                StartCoroutine(this.getVersion());
                StartCoroutine(this.updateIcon());
                showLoad = false;
                yield break;
            }
        }

        // Retries the rename every frame; an IOException is taken as the running game holding
        // files. Afterwards the game folder is gone and the old files live under "_old" until
        // extraction succeeds.
        while (!checkPassed)
        {
            //After startup, if error, game folder already exists -> we make a copy of it to continue
            if (Directory.Exists(gamePath))
            {
                //try get to rename to _old
                try
                {
                    checkPassed = true;
                    Directory.Move(gamePath, gamePath + "_old");
                }
                catch (IOException ex)
                {
                    checkPassed = false;
                    Debug.Log("Exception when moving game to reversion path: assuming game in use: " + ex.Message);
                }

                if (!checkPassed)
                {
                    //we can't do it but maybe next time we will be able to 
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                //no game, continue
                checkPassed = true;
            }
        }
        // Closes the wait dialog shown while the game was running.
        PopupsManager.Dialog.Cancel();

        // A zip that is not a valid archive restores the backup under the game path before ending
        // in Error.
        if (!ZipFile.IsZipFile(zipPath) || !ZipFile.CheckZip(zipPath))
        {
            state = State.Error;
            Debug.LogError("Installation error: downloaded zip is empty");
            if (Directory.Exists(gamePath + "_old")) Directory.Move(gamePath + "_old", gamePath); //put the previous version back
            installationLaunched = false;
            StartCoroutine(this.getVersion());
            StartCoroutine(this.updateIcon());
            showLoad = false;
            yield break;
        }

        yield return new WaitForEndOfFrame();
        bool passOK = false;
        // The first check uses null, so a failed first check shows the prompt without its
        // wrong-password warning.
        pass = null;
        while (!passOK) {
            if (!ZipUtil.CheckPass(zipPath, pass)) {//Si le mdp est incorrect
                PopupsManager.Password.Show(this, pass != null); //we show the warning when a typed pass is incorrect
                pass = "";

                // Waits each frame until PassCheck stores the typed password, then checks it
                // again.
                yield return new WaitWhile(() => pass == "");
            }
            else {
                passOK = true;
            }
        }
        yield return new WaitForEndOfFrame();

        //CREATION DU JEU
        string pathSource = zipPath;
        // Extraction runs on the worker thread while holding the lock; if installationLaunched was
        // already cleared by a cancel, extraction is skipped.
        yield return Ninja.JumpBack;
        lock (unzipping) if (installationLaunched) ZipUtil.UnzipWithPass(pathSource, pathSave, pass, UpdateInstallProgress);
        yield return Ninja.JumpToUnity;

        //restore LAPI folder from the backup saved before update
        string prevLAPIPath = LAPIPath.Replace(gamePath, gamePath + "_old");
        if (Directory.Exists(prevLAPIPath))
        {
            DirectoryExtensions.DirectoryCopy(prevLAPIPath, LAPIPath, true);
        }
        if (Directory.Exists(gamePath + "_old")) {
            try
            {
                Directory.Delete(gamePath + "_old", true); //remove backup version since update worked without issue
            }
            catch (Exception ex)
            {
                Debug.LogError(gamePath + "_old deletion error (installation finished):\n"+ ex.Message);
            }
        }

        try
        {
            File.Delete(zipPath); //remove the now useless zip archive
        }
        catch (Exception ex)
        {
            Debug.LogError(zipPath + " deletion error (installation finished):\n" + ex.Message);
        }

        Analytics.CustomEvent("New installation");

        // Rereading the version and icon afterwards loads the newly installed files.
        StateDownloaded();
        installationLaunched = false;
        StartCoroutine(this.getVersion());
        StartCoroutine(this.updateIcon());
        showLoad = false;
        Debug.Log("Installation finished after " + (DateTime.Now - installStart).ToHMSString());
    }

    /// <summary>
    /// Runs on the extraction thread and only writes the float, not the UI. Setting Cancel from the
    /// flag lets CancelInstallation stop extraction. Before entry 25 of 200, progress is 12; a
    /// result of 0 is ignored by Update.
    /// </summary>
    public void UpdateInstallProgress(System.Object sender, ExtractProgressEventArgs e)
    {
        e.Cancel = !installationLaunched; //the installation was cancelled: stop extracting
        if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry)
        {
            downloadPercentage_threadSafe = (int)((float)e.EntriesExtracted / e.EntriesTotal * 100);
        }
    }

    IEnumerator getVersion(){
        string dataFile="file:///" + saLoc + PlayerPrefs.GetString("VersionFile", Decrypt.Destlit("jjntJ"));
        dataFile = dataFile.Replace("\\", "/");
        UnityWebRequest www = new UnityWebRequest(dataFile + Decrypt.Destlit(" o{a"));
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SendWebRequest();
        yield return new WaitUntil(() => www.isDone);
        if (www.responseCode == 404)
        {
            www = new UnityWebRequest(dataFile + Decrypt.Destlit(" \u007Fba"));
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SendWebRequest();
            yield return new WaitUntil(() => www.isDone);
            if (www.responseCode == 404)
            {
                state = State.Uninstalled;
                yield break;
            }
        }
        currentVersion = Version.CreateFromFullNumber(www.downloadHandler.text.Replace("\n","."));
    }
    /// <summary>
    /// Loads icon and title overrides from the data folder, each with a fallback name tried on 404.
    /// When both names are missing, the current sprite stays and the matching flag is false; loaded
    /// sprites use the Image's own pivot.
    /// </summary>
    IEnumerator updateIcon()
    {
        bool icon = true;
        bool title = true;
        string dataFile = "file:///" + saLoc + Decrypt.Destlit("jjnt");
        dataFile = dataFile.Replace("\\", "/");
        UnityWebRequest www = new UnityWebRequest(dataFile + Decrypt.Destlit("G%~th"));
        www.downloadHandler = new DownloadHandlerTexture();
        www.SendWebRequest();
        yield return new WaitUntil(() => www.isDone);
        if (www.responseCode == 404)
        {
            www = new UnityWebRequest(dataFile + Decrypt.Destlit("G%j{{"));
            www.downloadHandler = new DownloadHandlerTexture();
            www.SendWebRequest();
            yield return new WaitUntil(() => www.isDone);
            if (www.responseCode == 404)
            {
                overrideIcon = iconImage.sprite;
                icon = false;
            }
        }

        UnityWebRequest www2 = new UnityWebRequest(dataFile + Decrypt.Destlit("Z%~th"));
        www2.downloadHandler = new DownloadHandlerTexture();
        www2.SendWebRequest();
        yield return new WaitUntil(() => www2.isDone);
        if (www2.responseCode == 404)
        {
            www2 = new UnityWebRequest(dataFile + Decrypt.Destlit("Z%j{{"));
            www2.downloadHandler = new DownloadHandlerTexture();
            www2.SendWebRequest();
            yield return new WaitUntil(() => www2.isDone);
            if (www2.responseCode == 404)
            {
                overrideTitle = titleImage.sprite;
                title = false;
            }
        }

        // Both textures are read even when a flag is false, but only used under their flag.
        Texture2D myTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
        Texture2D myTexture2 = ((DownloadHandlerTexture)www2.downloadHandler).texture;

        if (icon)
        {
        if ((www != null) && (myTexture != null))
        {
            overrideIcon = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), this.iconImage.GetComponent<RectTransform>().pivot);
            this.iconImage.sprite = overrideIcon;
        }
        }

        if (title)
        {
        if ((www2 != null) && (myTexture2 != null))
        {
            overrideTitle = Sprite.Create(myTexture2, new Rect(0, 0, myTexture2.width, myTexture2.height), this.titleImage.GetComponent<RectTransform>().pivot);
            this.titleImage.sprite = overrideTitle;
        }
        }
    }

    /// <summary>
    /// Initialize runs only when no check has completed yet; the text caches must be filled before
    /// UpdateTranslations.
    /// </summary>
    void Start()
    {
        //Adapte l'interface à l'état
        if (!checkDone)
        {
            Initialize();
        }
        // Includes inactive children, because the refresh button can be hidden.
        refreshText = refreshButton.GetComponentInChildren<Text>(true);
        playText = playButton.GetComponentInChildren<Text>();
        UpdateTranslations();
        refreshButton.gameObject.SetActive(false);
    }

    public void UpdateTranslations()
    {
        refreshText.text = Localization.getPatchkit("refresh");
        playText.text = Localization.getPatchkit("play");
        optionsCarrousel.UpdateTranslations();
    }

    /// <summary>
    /// Stops every coroutine, aborts the download, resets all flags and restarts the online and
    /// local checks; it also deletes a leftover zip and backup folder.
    /// </summary>
    public void Initialize()
    {
        //stop all background tasks in order to avoid corruption of buttons' state
        StopAllCoroutines();
        //abort download for version check if any is ongoing
        if (downloadUWR != null) downloadUWR.Abort();
        //initialize values to recognize that the program shall update button's state
        checkDone = dataDownloaded = downloadingSetup = installationLaunched = showLoad = false;
        isConnected = true;
        downloadPercentage = 0f;
        state = State.Connecting;
        updateURL = "";
        pass = "";
        refreshCountdown = 5;
        refreshButton.gameObject.SetActive(false);
        loadIcon.SetActive(false);

        // Falls back to a default game so the paths below are built from a real name.
        if (gameName == Game.Nothing)
        {
            Debug.LogError("gameName is Nothing - you must assign this variable prior to initializing the UpdaterManager (called on Start())");
            gameName = Game.IFSCL;
        }
        //On Download Data and Launch Checks
        if (!RentavexVersionManager.launcherDisabled)
        {
            StartCoroutine(getOnlineVersionNumber());
            if (gameInstalled)
            {
                StartCoroutine(getVersion());
                StartCoroutine(updateIcon());
            }
            else
            {
                // Restores the default sprites, since a removed game leaves no override files.
                this.Awake();
            }
        }
        if (File.Exists(zipPath))
        {
            try
            {
                File.Delete(zipPath); //remove remaining zip archive (maybe from installation interruption)
            }
            catch (IOException ex)
            {
                Debug.LogError(ex.Message);
            }
        }
        if (Directory.Exists(gamePath + "_old"))
        {
            try
            {
                Directory.Delete(gamePath + "_old", true); //remove potential _old folder for game installation (maybe installation unsuccessful)
            }
            catch (IOException ex)
            {
                Debug.LogError(ex.Message);
            }

        }
    }

    /// <summary>
    /// Restarts the checks only when WindowManager.CheckCanClose returns true.
    /// </summary>
    public void Refresh()
    {
        if (WindowManager.CheckCanClose())
        {
            Initialize();
        }
    }

    /// <summary>
    /// Runs the state machine each frame, then shows the refresh button or loading icon.
    /// </summary>
    void Update()
    {
        // Initialize clears checkDone, so this block runs once after the launcher is disabled,
        // leaving only Uninstall and Play enabled when the game is installed.
        if(RentavexVersionManager.launcherDisabled)
        {
            if(checkDone)
            { 
                Initialize();

                optionsCarrousel.SwitchInstall(false);
                optionsCarrousel.SwitchUpdate(false);
                optionsCarrousel.SwitchRepair(false);
                optionsCarrousel.SwitchUninstall(gameInstalled);
                playButton.interactable = gameInstalled;
            }
            return;
        }

        // Zero means no new extraction progress since the last frame.
        if(downloadPercentage_threadSafe > 0)
        {
            downloadPercentage = downloadPercentage_threadSafe;
            downloadPercentage_threadSafe = 0;
        }
        RefreshButtons();
        WindowManager.CanClose(this);
        DiscordRichPresence.instance.RegisterManager(this);

        switch (state) {
            case State.NoConnexion:
                this.downloadPercentage = 0f;
                // Leaves NoConnexion only after a later fetch sets isConnected: back to Connecting
                // if no data arrived yet, otherwise straight to the comparison.
                if (isConnected) {
                    if (!dataDownloaded)
                    {
                        state = State.Connecting;
                    }
                    else
                    {
                        this.SetStateWithOnlineData();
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
            case State.Uninstalled:
                // Online but with no download URL, an uninstalled game cannot be installed.
                if (updateURL == "" && isConnected)
                {
                    state = State.Unavailable;
                }
                this.downloadPercentage = 0f;
                break;
            case State.Unavailable:
                // Re-evaluates once the game folders appear.
                if (gameInstalled)
                {
                    SetStateWithOnlineData();
                }
                this.downloadPercentage = 0f;
                break;
            case State.Updated:
                this.downloadPercentage = 100f;
                break;
            case State.Obsolete:
                this.downloadPercentage = 0f;
                break;
            case State.Downloading:
                // Starts the download when a state change reached Downloading before
                // DownloadUpdate ran.
                if (!downloadingSetup)
                {
                    DownloadUpdate();
                }
                break;
            case State.Installing:
                if (!this.installationLaunched)
                {
                    Debug.Log("Requesting installation startup");
                    showLoad = true;
                    // Install runs as an async coroutine so the worker thread can extract;
                    // installationLaunched stops this from starting it twice.
                    this.StartCoroutineAsync(Install(), out task);
                }
                break;
            case State.Downloaded:
                this.downloadPercentage = 100f;
                break;
            case State.Beta:
                this.downloadPercentage = 100f;
                break;
            case State.Error:
                this.downloadPercentage = 0f;
                showLoad = false;
                break;
        }

        // In NoConnexion the button appears after 5 seconds and stays shown with the countdown
        // reset; Error shows it at once, and any other state hides it and resets the countdown.
        if (state == State.NoConnexion) {
            if (!refreshButton.gameObject.activeSelf) {
                if (refreshCountdown < 0) {
                    refreshButton.gameObject.SetActive(true);
                    refreshCountdown = 5;
                } else {
                    refreshButton.gameObject.SetActive(false);
                    refreshCountdown -= Time.deltaTime;
                }
            }

        }
        else if (state == State.Error)
        {
            refreshButton.gameObject.SetActive(true);
        }
        else
        {
            refreshButton.gameObject.SetActive(false);
            refreshCountdown = 5;
        }
        // The loading icon is hidden whenever the refresh button is shown.
        if (showLoad && !refreshButton.gameObject.activeSelf)
        {
            loadIcon.SetActive(true);
        }
        else
        {
            loadIcon.SetActive(false);
        }
    }
    /// <summary>
    /// Unavailable when nothing is online and nothing is installed, Uninstalled when only online
    /// data exists; otherwise the versions decide, e.g. installed 1.3 and online 1.2 gives Beta. If
    /// no comparison holds, the state is unchanged.
    /// </summary>
    public void SetStateWithOnlineData() {
        //Determine state
        if ((onlineVersion == new Version(0) || updateURL == "") && !gameInstalled)
        {
            state = State.Unavailable;
        }
        else if (!gameInstalled)
        {
            state = State.Uninstalled;
        }
        else if (onlineVersion < currentVersion)
        {
            state = State.Beta;
        }
        else if (onlineVersion == currentVersion)
        {
            state = State.Updated;
        }
        else if (onlineVersion > currentVersion)
        {
            state = State.Obsolete;
        }
        //Launch default button animation
        SetDefaultButton();
    }

    /// <summary>
    /// RefreshButtons runs first so the switches match the state before a default option is chosen;
    /// states without a case choose none.
    /// </summary>
    public void SetDefaultButton() {
        RefreshButtons();
        switch (this.state)
        {
            case State.Uninstalled:
                optionsCarrousel.Set(OptionsCarrousel.INSTALL, false);
                break;
            case State.Updated:
            case State.Downloaded:
            case State.Beta:
                optionsCarrousel.Set(OptionsCarrousel.UNINSTALL, false);
                break;
            case State.Obsolete:
                optionsCarrousel.Set(OptionsCarrousel.UPDATE, false);
                break;
            case State.Downloading:
            case State.Installing:
                optionsCarrousel.Set(OptionsCarrousel.CANCEL, false);
                break;
        }
    }

    public void RefreshButtons() {
        // Available means a nonzero online version and a download URL.
        bool isAvailable = !(this.onlineVersion == new Version(0) || updateURL == "");
        bool isGameInstalled = this.gameInstalled;
        optionsCarrousel.SwitchInstall(this.state == State.Uninstalled && !isGameInstalled && isAvailable);
        optionsCarrousel.SwitchUpdate(this.state == State.Obsolete && isAvailable);
        // Repair is offered only in Updated, Downloaded, Beta and Error, with the game installed
        // and available.
        optionsCarrousel.SwitchRepair(
            this.state != State.NoConnexion
            && this.state != State.Connecting
            && this.state != State.Uninstalled
            && this.state != State.Unavailable
            && this.state != State.Obsolete
            && this.state != State.Downloading
            && this.state != State.Installing
            && isGameInstalled
            && isAvailable
        );
        optionsCarrousel.SwitchUninstall(
            this.state != State.Uninstalled
            && this.state != State.Downloading
            && this.state != State.Installing
            && isGameInstalled
        );
        optionsCarrousel.SwitchCancel(this.state == State.Downloading || this.state == State.Installing);
        playButton.interactable = this.state != State.Installing && isGameInstalled;
        GameFolder.Refresh();
        LAPIButton.Refresh();

        // Downloading gives 1 and Installing 2; every other state gives 0.
        switch (state)
        {
            case State.Downloading:
                canClose = 1;
                break;
            case State.Installing:
                canClose = 2;
                break;
            case State.Downloaded:
                canClose = 0;
                break;
            default:
                canClose = 0;
                break;
        }
    }

    //Button methods
    public string GetGamePath() {
        // Empty when not installed, so the side buttons get no path.
        if (!gameInstalled) return "";
        return gamePath;
    }
    public string GetPluginsPath() {
        if (!gameInstalled) return "";
        return LAPIPath;
    }
    /// <summary>
    /// Starts the exe, then closes the launcher if that option is set and WindowManager allows
    /// closing.
    /// </summary>
    public void Play()
    {
        System.Diagnostics.Process.Start(exePath);
        if (WindowManager.closeAfterPlay && WindowManager.CheckCanClose()) {
            WindowManager.Close();
        }
    }
    public void Uninstall()
    {
        PopupsManager.Dialog.Show(
            DialogPopup.Type.Uninstall,
            UninstallChecked
            );
        
        
    }
    /// <summary>
    /// Runs after the uninstall dialog is confirmed.
    /// </summary>
    public void UninstallChecked() {
        StartCoroutine(UninstallCoroutine());
    }

    /// <summary>
    /// Waits for the game to exit, then retries deletion each frame while an IOException says files
    /// are in use. Initialize then resets the state and rechecks.
    /// </summary>
    public IEnumerator UninstallCoroutine()
    {
        if (isPlaying)
        {
            PopupsManager.Dialog.Show(DialogPopup.Type.UninstallFinish, CancelDownload);
            yield return new WaitWhile(() => isPlaying);
            PopupsManager.Dialog.Show(DialogPopup.Type.WaitCloseGame);
        }
        bool deleted = false;
        while (!deleted)
        {
            try
            {
                deleted = true;
                Directory.Delete(gamePath, true);
                state = State.Uninstalled;
            }
            catch(IOException ex)
            {
                deleted = false;
                Debug.Log("Exception when deleting game files: assuming game in use: " + ex.Message);
            }
            if (!deleted)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        PopupsManager.Dialog.Cancel();
        Initialize();
    }
    /// <summary>
    /// Leaves the refresh to WindowManager.
    /// </summary>
    public void UpdateInternet() {
        WindowManager.CallRefresh();
    }

    //Outsourced methods
    static public bool CheckDir(string path) {
        // Creates the parent folder of path when missing; returns whether it already existed.
        if (!Directory.Exists(Path.GetDirectoryName(path))) {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return false;
        }
        else {
            return true;
        }
    }
    /// <summary>
    /// Creates the parent folder and an empty file when missing; returns whether the file already
    /// existed.
    /// </summary>
    static public bool CheckFile(string path) {
        if (!Directory.Exists(Path.GetDirectoryName(path))) {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }
        if (!File.Exists(path)) {
            File.CreateText(path).Close();
            return false;
        }
        else {
            return true;
        }
    }
    /// <summary>
    /// Called with the typed password; Install's wait loop resumes once it is not "".
    /// </summary>
    public void PassCheck(string input) {
        pass = input;
    }
    /// <summary>
    /// Rolls back an install: deletes the zip and any partly extracted game folder, moves the
    /// backup back, then resets.
    /// </summary>
    public void CancelPassword() { //Remet tout en place si l'installation ne se fait pas
        //Zip
        if (File.Exists(zipPath)) {
            try
            {
                File.Delete(zipPath);
            }
            catch (IOException ex)
            {
                installationLaunched = false;
                showLoad = false;
                Debug.LogError(ex.Message);
            }

        }
        if (Directory.Exists(gamePath))
        {
            try
            {
                Directory.Delete(gamePath, true);
            }
            catch (IOException ex)
            {
                installationLaunched = false;
                showLoad = false;
                Debug.LogError(ex.Message);
            }
        }
        if (Directory.Exists(gamePath + "_old")) {
            try
            {
                Directory.Move(gamePath + "_old", gamePath);
            }
            catch (IOException ex)
            {
                installationLaunched = false;
                showLoad = false;
                Initialize();
                Debug.LogError(ex.Message);
            }
        }
        installationLaunched = false;
        showLoad = false;
        Initialize();
    }

    /// <summary>
    /// With canClose 0, the dialog is shown with type Nothing and no action.
    /// </summary>
    public void Cancel() { 
        DialogPopup.Type dialogType = DialogPopup.Type.Nothing;
        UnityAction action = null;
        if (canClose == 1) {
            dialogType = DialogPopup.Type.CancelDownload;
            action = CancelDownload;
        } else if (canClose==2) {
            dialogType = DialogPopup.Type.CancelInstall;
            action = CancelInstallation;
        }
        PopupsManager.Dialog.Show(dialogType, action);
    }

    /// <summary>
    /// Initialize then deletes the partial zip left by the aborted download.
    /// </summary>
    public void CancelDownload() {
        StopAllCoroutines();
        if (this.downloadUWR != null) this.downloadUWR.Abort();
        Initialize();
        canClose = 0;
    }

    /// <summary>
    /// The flag is cleared first so the extraction callback cancels; the lock then waits for
    /// extraction to return before CancelPassword restores the backup.
    /// </summary>
    public void CancelInstallation() {
        StopAllCoroutines();
        installationLaunched = false;
        lock (unzipping) { } //wait for the extraction to stop before rolling back
        CancelPassword();
        canClose = 0;
    }

    /// <summary>
    /// DownloadUpdate runs before the state changes, so Update's Downloading case sees
    /// downloadingSetup already set.
    /// </summary>
    public void StateDownloading()
    {
        DownloadUpdate();
        state = State.Downloading;
    }

    public void StateInstalling()
    {
        state = State.Installing;
    }

    public void StateDownloaded() {
        state = State.Downloaded;
        SetDefaultButton();
    }

    /// <summary>
    /// Update switches on these each frame; RefreshButtons maps them to options and canClose.
    /// </summary>
    public enum State {
        NoConnexion,
        Connecting,
        Unavailable,
        Uninstalled,
        Updated,
        Obsolete,
        Downloading,
        Installing,
        Downloaded,
        Beta,
        Error
    }

    /// <summary>
    /// The zip is saved next to the game folder as app/&lt;name&gt;.zip, so removing the game
    /// folder keeps it.
    /// </summary>
    public string zipPath {
        get { return Directory.GetParent(Application.dataPath).FullName+"/app/"+gameNameLong + "" + ".zip"; }
    }

    /// <summary>
    /// Matches processes by name, then compares each main module path with exePath with slashes
    /// normalised, so only this install counts; each Process is disposed after the check.
    /// </summary>
    public bool isPlaying {
        get {
            bool running = false;
            foreach (Process checkProc in Process.GetProcessesByName(gameNameLong)) { //accès aux processus
                if (checkProc.MainModule.FileName.Replace(@"\","/") == exePath.Replace(@"\", "/"))
                {
                    running = true;
                }
                checkProc.Dispose();
            }
            return running;
        }
    }
}
