/*
 * Displays and controls the self-update run by RentavexVersionManager. Update polls the manager's
 * state every frame and rewrites the status text, progress bar, close button and option buttons
 * from it, while StartUpdate, CancelUpdate, Install and Refresh pass button presses on to the
 * manager. The manager instance must exist while this is active, because reading state
 * dereferences it. Closing is blocked during Downloading and Downloaded, since Cancel hides the
 * popup only while the close button is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelfUpdaterUI : MonoBehaviour
{

    public Text title;

    public Text statusText;

    public Image progressBar;
    public Button closeButton;

    public Buttons buttons;
    [System.Serializable]
    public class Buttons
    {
        [System.Serializable]
        public class OptionButton
        {
            public Button button;
            public Text text;

            public bool active { get { return button.gameObject.activeSelf; } set { button.gameObject.SetActive(value); } }
            public string Text { get { return text.text; } set { text.text = value; } }
        }

        public OptionButton update;
        public OptionButton repair;
        public OptionButton refresh;
        public OptionButton cancel;
        public OptionButton install;
    }

    /// <summary>
    /// Maps the bar's 0–1 fill to a percentage: setting 42.5 gives a fill of 0.425, and reading it
    /// gives 42.5 back.
    /// </summary>
    public float downloadPercentage
    {
        get { return progressBar.fillAmount * 100; }
        set { progressBar.fillAmount = value / 100; }
    }

    public RentavexVersionManager manager
    {
        get { return RentavexVersionManager.instance ? RentavexVersionManager.instance : null; }
    }

    public RentavexVersionManager.State state
    {
        get { return manager.state; }
        set { manager.state = value; }
    }

    public bool isActive
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }
    /// <summary>
    /// Seconds left before the refresh button reappears while there is no connection; it is reset
    /// to 5 when the button shows or when the state leaves NoConnexion and Error.
    /// </summary>
    public float refreshCountdown = 5;

    public void Show()
    {
        gameObject.SetActive(true);

        UpdateTranslations();
    }

    void Update()
    {
        // Escape and the close button are both disabled while a download runs or waits to be
        // installed.
        bool showCloseButton = !(state == RentavexVersionManager.State.Downloading || state == RentavexVersionManager.State.Downloaded);

        if (Input.GetKeyDown(KeyCode.Escape))
            if (showCloseButton)
                Cancel();

        closeButton.gameObject.SetActive(showCloseButton);

        bool readable = true;

        switch (state)
        {
            case RentavexVersionManager.State.NoConnexion: statusText.text = Localization.getPatchkit("noConnexion"); downloadPercentage = 0; break;
            case RentavexVersionManager.State.Connecting: statusText.text = Localization.getPatchkit("connecting"); downloadPercentage = 0; break;
            case RentavexVersionManager.State.Updated: statusText.text = Localization.getPatchkit("rentavexUpdated").Replace("{cur}", manager.currentVersion.niceNumber(readable)); downloadPercentage = 100; break;
            case RentavexVersionManager.State.Obsolete:
            case RentavexVersionManager.State.Unsupported:
                // The first line's key is "rentavex" plus the state name, i.e. "rentavexObsolete"
                // or "rentavexUnsupported"; the size suffix appears only when totalMBytes is
                // positive, with one decimal, so 12.34 shows " (12.3 MB)".
                statusText.text = Localization.getPatchkit("rentavex" + state) + "\n"
                                + Localization.getPatchkit("obsoleteCurLat").Replace("{cur}", manager.currentVersion.niceNumber(readable)).Replace("{lat}", manager.onlineVersion.niceNumber(readable)) +
                                (manager.totalMBytes > 0 ? " (" + string.Format("{0:0.0}", manager.totalMBytes) + " MB)" : "");
                downloadPercentage = 0; break;
            // Downloading does not write downloadPercentage, so it shows whatever fill was last
            // set; remaining time uses whole total minutes and seconds, so 125 s shows "02:05" and
            // 75 min shows "75:00", and it is left out when it is zero.
            case RentavexVersionManager.State.Downloading: statusText.text = Localization.getPatchkit("downloading") + " " + manager.onlineVersion.niceNumber(readable) + ": " + downloadPercentage +
                    "%, " + string.Format("{0:0.0}", manager.downloadMBytes) + " MB" + (manager.totalMBytes > 0 ? " / " + string.Format("{0:0.0}", manager.totalMBytes) + " MB" : "") +
                    (manager.timeRemaining != default(System.TimeSpan) ? " (" + ((int)manager.timeRemaining.TotalMinutes).ToString("00") + ":" + manager.timeRemaining.Seconds.ToString("00") + ")" : ""); break;
            case RentavexVersionManager.State.Downloaded: statusText.text = Localization.getPatchkit("quitAndInstall").Replace("{lat}", manager.onlineVersion.niceNumber(readable)); downloadPercentage = 100; break;
            case RentavexVersionManager.State.Error: statusText.text = Localization.getPatchkit("error"); downloadPercentage = 0; break;
            default:
                //Hide self as something is wrong with this instance of the manager
                Cancel();
                break;
        }

        //Update options
        if (state == RentavexVersionManager.State.NoConnexion)
        {
            // While the refresh button is hidden, the countdown drops by each frame's time; once
            // it falls below 0 the button shows and stays until the state changes, which takes a
            // little over 5 seconds of frames.
            if (!buttons.refresh.active)
            {
                if (refreshCountdown < 0)
                {
                    buttons.refresh.active = true;
                    refreshCountdown = 5;
                }
                else
                {
                    buttons.refresh.active = false;
                    refreshCountdown -= Time.deltaTime;
                }
            }
        }
        else if (state == RentavexVersionManager.State.Error)
            buttons.refresh.active = true;
        else
        {
            buttons.refresh.active = false;
            refreshCountdown = 5;
        }

        // Update needs Obsolete or Unsupported, and repair needs Updated, each only with a
        // non-empty updateURL.
        buttons.update.active = ((state == RentavexVersionManager.State.Obsolete || state == RentavexVersionManager.State.Unsupported) && !string.IsNullOrEmpty(manager.updateURL));
        buttons.repair.active = (state == RentavexVersionManager.State.Updated && !string.IsNullOrEmpty(manager.updateURL));
        buttons.cancel.active = (state == RentavexVersionManager.State.Downloading);
        buttons.install.active = (state == RentavexVersionManager.State.Downloaded);
    }

    /// <summary>
    /// Clears the status text, which Update refills on its next frame.
    /// </summary>
    public void UpdateTranslations()
    {
        //header
        title.text = Localization.getPatchkit("rentavexSelfUpdater").ToUpper();

        //text
        statusText.text = "";

        //buttons
        buttons.refresh.Text = Localization.getPatchkit("refresh").FirstToUpper();
        buttons.update.Text = Localization.getPatchkit("update").ToUpper();
        buttons.repair.Text = Localization.getPatchkit("repair").FirstToUpper();
        buttons.cancel.Text = Localization.getPatchkit("cancel").FirstToUpper();
        buttons.install.Text = Localization.getPatchkit("install").ToUpper();
    }

    public void Cancel()
    {
        if (!closeButton.gameObject.activeSelf)
            return;

        gameObject.SetActive(false);
    }

    public void Refresh()
    {
        manager.Refresh();
    }

    public void StartUpdate()
    {
        manager.StartDownload();
    }

    public void Install()
    {
        manager.Install();
    }

    public void CancelUpdate()
    {
        manager.CancelDownload();
    }
}
