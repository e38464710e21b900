/*
 * Configures one sidebar button according to its TypeButton. Start finds the enclosing
 * UpdaterManager, loads the icon and colours, and shows a tooltip button only when a matching
 * tooltip key exists. It then lays out the label, localizes it and refreshes it. GetCurrentLink
 * resolves the target for the type and the current game, and Refresh dims and disables the button
 * whenever that target is empty. OnClick passes the target to Link, which routes "internal_"
 * tokens to popups and opens everything else with Application.OpenURL.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SideButton : MonoBehaviour
{
    // Variables
    Button _button;
    Text _text;
    Image _image;
    Image _smallImage;
    Button _tooltipButton;
    CanvasGroup _cg;
    public UpdaterManager updaterManager;
    public TypeButton typeButton;

    public enum TypeButton
    {
        Nothing,
        Changelog,
        Website,
        Discord,
        Youtube,
        Forum,
        Facebook,
        Reddit,
        InstallationFolder,
        PluginsFolder,
        Language,
        Options
    }

    Button button { get { if (_button == null) { _button = GetComponent<Button>(); } return _button; } }
    Text text { get { if (_text == null) { _text = GetComponentInChildren<Text>(); } return _text; } }
    /// <summary>
    /// Looked up under the child named "Images". If that child is missing, the value stays null and
    /// the lookup is retried on the next access.
    /// </summary>
    Image image
    {
        get
        {
            if (_image == null)
            {
                Transform imageObj = transform.Find("Images");
                if (imageObj)
                    _image = imageObj.GetComponent<Image>();
            }
            return _image;
        }
    }
    /// <summary>
    /// Searched under image's transform, so image must be found first.
    /// </summary>
    Image smallImage
    {
        get
        {
            if (_smallImage == null)
            {
                Transform smallImageObj = image.transform.Find("Small");
                if (smallImageObj)
                    _smallImage = smallImageObj.GetComponent<Image>();
            }
            return _smallImage;
        }
    }
    /// <summary>
    /// Found under the child named "Tooltip"; the same retry-on-null caching applies.
    /// </summary>
    Button tooltipButton
    {
        get
        {
            if (_tooltipButton == null)
            {
                Transform btnObj = transform.Find("Tooltip");
                if (btnObj)
                    _tooltipButton = btnObj.GetComponent<Button>();
            }
            return _tooltipButton;
        }
    }
    CanvasGroup cg { get { if (_cg == null) { _cg = GetComponent<CanvasGroup>(); } return _cg; } }

    /// <summary>
    /// The enum name with its first letter lowercased, e.g. InstallationFolder gives
    /// "installationFolder". It serves as the localization key, the icon name suffix and the
    /// tooltip key prefix.
    /// </summary>
    public string typeStr { get { return char.ToLower(typeButton.ToString()[0]) + typeButton.ToString().Substring(1); } }

    /// <summary>
    /// Reactivates the object and reruns Start by hand, because Unity calls Start only once per
    /// component.
    /// </summary>
    public void Reload()
    {
        gameObject.SetActive(true);
        Start();
    }

    /// <summary>
    /// The Language button also swaps its icon for the flag of the current language.
    /// </summary>
    public void UpdateTranslations()
    {
        if (text)
            text.text = Localization.getPatchkit(typeStr);
        if (typeButton == TypeButton.Language)
            image.sprite = LanguagesPopup.GetFlag(Localization.language);
    }

    void Start()
    {
        // This local variable shadows the field. The field is overwritten only when a parent
        // manager is found, so a value assigned in the Inspector survives otherwise.
        UpdaterManager updaterManager = gameObject.GetComponentInParent<UpdaterManager>();
        // The small overlay icon is hidden by default; only PluginsFolder turns it back on.
        smallImage.gameObject.SetActive(false);
        if (updaterManager != null)
            this.updaterManager = updaterManager;

        // Nothing keeps whatever sprite it already has.
        switch (typeButton)
        {
            case TypeButton.Changelog:
            case TypeButton.Website:
            case TypeButton.Discord:
            case TypeButton.Youtube:
            case TypeButton.Forum:
            case TypeButton.Facebook:
            case TypeButton.Reddit:
                image.sprite = Resources.Load<Sprite>("ButtonIcons/Left/socialNetworkIcon_" + typeStr);
                break;
            case TypeButton.InstallationFolder:
                image.sprite = Resources.Load<Sprite>("ButtonIcons/Right/folderIcon");
                break;
            case TypeButton.PluginsFolder:
                smallImage.gameObject.SetActive(true);
                smallImage.sprite = Resources.Load<Sprite>("ButtonIcons/Right/folderIconLapi");
                // Adds the small overlay, then falls into the InstallationFolder case to get the
                // same main folder icon.
                goto case TypeButton.InstallationFolder;
            case TypeButton.Language:
                image.sprite = LanguagesPopup.GetFlag(Localization.language);
                break;
            case TypeButton.Options:
                image.sprite = Resources.Load<Sprite>("ButtonIcons/Right/Gear");
                break;
        }

        // Changelog uses one colour for both its icon and its label; every other type shares a
        // different icon and label pair.
        image.color = typeButton == TypeButton.Changelog ? new Color32(74, 228, 255, 255) : new Color32(204, 202, 173, 255);
        text.color = typeButton == TypeButton.Changelog ? new Color32(74, 228, 255, 255) : new Color32(140, 159, 153, 255);

        // The tooltip button appears only when the loaded row ids contain typeStr + "_tooltip".
        tooltipButton.gameObject.SetActive(Patchkit.Instance.rowIDs.Contains(typeStr + "_tooltip"));

        RectTransform textRT = text.GetComponent<RectTransform>();
        // Label offset and width depend on whether the tooltip button is visible: with it the
        // values are 15 and -70, without it 25 and -50.
        textRT.localPosition = tooltipButton.gameObject.activeSelf ? new Vector3(15, 0f, 0f) : new Vector3(25, 0f, 0f);
        textRT.anchoredPosition = tooltipButton.gameObject.activeSelf ? new Vector2(15, 0f) : new Vector2(25, 0f);
        textRT.sizeDelta = tooltipButton.gameObject.activeSelf ? new Vector2(-70, -16) : new Vector2(-50, -16);

        UpdateTranslations();
        Refresh();
    }

    /// <summary>
    /// An empty link counts as unusable, and the group becomes non-interactable at half alpha.
    /// Nothing happens if no CanvasGroup is attached.
    /// </summary>
    public void Refresh()
    {
        if (cg)
        {
            bool interactable = GetCurrentLink() != "";
            cg.interactable = interactable;
            cg.alpha = interactable ? 1f : 0.5f;
        }
    }

    /// <summary>
    /// Returns a web address, a folder path, an "internal_" token handled by Link, or "" for no
    /// target. The game-specific types give a target for only one Game value. Every other game,
    /// including Game.Nothing when no UpdaterManager is set, gives "".
    /// </summary>
    public string GetCurrentLink()
    {
        Game gameName = updaterManager != null ? updaterManager.gameName : Game.Nothing;

        switch (typeButton)
        {
            case TypeButton.Changelog:
                switch (gameName)
                {
                    case Game.IFSCL:
                        return "https://docs.google.com/document/d/EXAMPLE_CHANGELOG_DOC_ID/";
                    case Game.Nothing:
                    default:
                        return "";
                }
            case TypeButton.Website:
                // French selects one host prefix, and every other language selects the other.
                string lang = Localization.language == "fr" ? "www" : "en";
                switch (gameName)
                {
                    case Game.IFSCL:
                        return "http://" + lang + ".fansite.example/game";
                    case Game.Nothing:
                    default:
                        return "";
                }
            case TypeButton.Discord:
                return "internal_discordLinks";
            case TypeButton.Youtube:
                return "https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_ID";
            case TypeButton.Forum:
                switch (gameName)
                {
                    case Game.IFSCL:
                        return "http://forum.fansite.example/viewtopic.php?p=297482";
                    case Game.Nothing:
                    default:
                        return "";
                }
            case TypeButton.Facebook:
                switch (gameName)
                {
                    case Game.IFSCL:
                        return "https://www.facebook.com/example.game";
                    case Game.Nothing:
                    default:
                        return "";
                }
            case TypeButton.Reddit:
                return "https://www.reddit.com/r/example/comments/000000/fangames/";
            case TypeButton.InstallationFolder:
                if (updaterManager == null)
                    return "";
                // Folder targets are withheld while the game is downloading or installing, which
                // Refresh turns into a disabled button.
                if (updaterManager.state == UpdaterManager.State.Downloading || updaterManager.state == UpdaterManager.State.Installing)
                    return "";
                return updaterManager.GetGamePath();
            case TypeButton.PluginsFolder:
                if (updaterManager == null)
                    return "";
                if (updaterManager.state == UpdaterManager.State.Downloading || updaterManager.state == UpdaterManager.State.Installing)
                    return "";
                return updaterManager.GetPluginsPath();
            case TypeButton.Language:
                return "internal_language";
            case TypeButton.Options:
                return "internal_options";
            default:
                return "";
        }
    }

    public void OnClick()
    {
        Link(GetCurrentLink());
    }

    public void OnTooltipClick()
    {
        // Opens an info dialog keyed by typeStr + "_tooltip". Only PluginsFolder gets an extra
        // green option that opens an invite link.
        PopupsManager.Dialog.Show(DialogPopup.Type.Info, typeStr + "_tooltip", null, typeButton == TypeButton.PluginsFolder ? new OptionButton("pluginsFolder_link", DialogPopup.green, PopupsManager.Dialog.CreateButtonAction(() => Application.OpenURL("https://discord.gg//EXAMPLE_PLUGINS_INVITE"))) : null);
    }

    /// <summary>
    /// Blank or whitespace-only links do nothing. An "internal_" token has its 9-character prefix
    /// stripped and is dispatched to a popup, and unknown tokens are ignored. Any other target that
    /// doesn't start with "http" is treated as a local path: the directory is created if it is
    /// missing, then the path is opened.
    /// </summary>
    void Link(string link)
    {
        Debug.Log("Link clicked: " + typeButton + ": " + link);
        if (!String.IsNullOrEmpty(link.Trim()))
        {
            if (link.Trim().StartsWith("internal_"))
            {
                switch (link.Trim().Substring(9))
                {
                    case "discordLinks":
                        PopupsManager.Settings.ShowDiscord();
                        break;
                    case "language":
                        PopupsManager.Languages.Show();
                        break;
                    case "options":
                        PopupsManager.Settings.Show();
                        break;
                    default:
                        break;
                }
                return;
            }
            if (!link.StartsWith("http") && !Directory.Exists(link))
                Directory.CreateDirectory(link);
            Application.OpenURL(link.Trim());
        }
    }
}
