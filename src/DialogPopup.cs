/*
 * Drives a single reusable modal dialog. The typed Show picks the description and title text IDs,
 * the option buttons with their colors and actions, and the Enter action for each dialog kind,
 * then calls the string Show. That overload stores the state, rebuilds text and buttons through
 * UpdateTranslations and sizes the window around them. UpdateTranslations also runs on language
 * changes, rebuilding the buttons in the new language. Cancel clears the IDs and hides the object,
 * so isActive holds exactly while a description ID is set; Escape and Enter are handled each frame
 * in Update.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Analytics;
using System;
using TMPro;

public class DialogPopup : MonoBehaviour{
    /// <summary>
    /// Each read builds a new ColorBlock from normal, highlighted, pressed and disabled colors.
    /// </summary>
    public static ColorBlock red{
		get{
			return ColorBlockFromColors(new Color32(135, 12, 12, 255), new Color32(173, 53, 53, 255), new Color32(221, 116, 116, 255), new Color32(152, 152, 152, 255));
		}
	}

    public static ColorBlock blue{
		get{
			return ColorBlockFromColors(new Color32(12, 120, 135, 255), new Color32(53, 172, 173, 255), new Color32(116, 221, 212, 255), new Color32(152, 152, 152, 255));
		}
	}

    public static ColorBlock green{
		get{
			return ColorBlockFromColors(new Color32(12, 135, 27, 255), new Color32(53, 173, 58, 255), new Color32(116, 221, 128, 255), new Color32(152, 152, 152, 255));
		}
	}

    public enum Type {
        Nothing,
        QuitDownload,  // Asks the user if he really wants to quit while downloading
        QuitInstall,   // Asks the user if he really wants to quit while installing
        Uninstall,     // Are you sure you want to uninstall?
        CancelDownload,// Asks the user if he really wants to cancel while downloading
        CancelInstall, // Asks the user if he really wants to cancel while installing
        InstallFinish, // Asks the user to cancel or close the Patchkit
        UninstallFinish,// Asks the user to cancel or close the Patchkit
        WaitCloseGame, // Asks the user to wait for the game to close
        Obsolete,      // Asks the user if he wants to update/upgrade Rentavex
        Deprecated,    // Asks the user if he wants to update/upgrade Rentavex
        Info,          // Shows information, no action expected
        DataPrivacy,   // Analytics: allow fetching data ? 
    }

    public RectTransform window = null;
    public Text title = null;
    public TMP_Text descr = null;
    public Transform buttonsContainer = null;
    public GameObject buttonPrefab = null;
    public Button closeButton = null;

    private string titleID = "";
    private string descrID = "";
    private List<OptionButton> options= new List<OptionButton>();
    private UnityEvent enterAction;
    public bool isActive{
        get{
            return descrID != "";
        }
    }

    /// <summary>
    /// Shortcut for types that need an action but no info text.
    /// </summary>
    public void Show(Type type, UnityAction action, params OptionButton[] additionalOptions){
        Show(type, "", action, additionalOptions);
    }
    public void Show(Type type, string infoDescr = "", UnityAction action = null, params OptionButton[] additionalOptions){
        switch (type)
        {
            case Type.QuitDownload:
            case Type.QuitInstall:
                // The quit button runs WindowManager.CloseConfirmed, while Enter only dismisses,
                // so Enter never confirms quitting.
                Show(type == Type.QuitDownload ? "quitDownloadingMSG" : "quitInstallingMSG", "quitQuestion", new List<OptionButton>{
                        new OptionButton("quit", DialogPopup.red, CreateButtonAction(new UnityAction(WindowManager.CloseConfirmed))),
                    },
                    hasCancel:true, _enterAction: new UnityAction(Cancel));
                break;
            case Type.Uninstall:
                // Uninstall, cancel and finish types need an action; without one they only log a
                // warning and show nothing.
                if(action == null){
                    Debug.LogWarning("DialogPopup.Show(Type type,string infoDescr = \"\",UnityAction action = null) error: \"type\" is \"Uninstall\" and no action argument is provided");
                }else{
                    // Enter runs the uninstall action as well as Cancel, since the string Show
                    // adds Cancel to any Enter action that is not Cancel itself.
                    Show("uninstallCheck", "uninstall", _options: new List<OptionButton>{
                            new OptionButton("uninstall", DialogPopup.red, CreateButtonAction(action)),
                        },
                        hasCancel:true, _enterAction: action);
                }
                break;
            case Type.CancelDownload:
            case Type.CancelInstall:
                if(action == null){
                    Debug.LogWarning("DialogPopup.Show(Type type,string infoDescr = \"\",UnityAction action = null) error: \"type\" is \"" + type + "\" and no action argument is provided");
                }else{
                    Show(type == Type.CancelDownload ? "cancelDownload" : "cancelInstall", "cancel", _options: new List<OptionButton>{
                            new OptionButton("yes", DialogPopup.red, CreateButtonAction(action)),
                            new OptionButton("no", DialogPopup.blue, CreateButtonAction(new UnityAction(Cancel))),
                        },
                        _enterAction:new UnityAction(Cancel));
                }
                break;
            case Type.InstallFinish:
            case Type.UninstallFinish:
                if(action == null){
                    Debug.LogWarning("DialogPopup.Show(Type type,string infoDescr = \"\",UnityAction action = null) error: \"type\" is \"" + type + "\" and no action argument is provided");
                }else{
                    // Install finish gets a cancel-labelled button that runs the action, while
                    // uninstall finish gets only the standard cancel button; in both, Enter runs
                    // the action and then Cancel.
                    Show((type == Type.InstallFinish ? "installFinish" : "uninstallFinish"), (type == Type.InstallFinish ? "update" : "uninstall"), _options: new List<OptionButton>(
                            type == Type.InstallFinish ? new OptionButton[]{
                                new OptionButton("cancel", DialogPopup.red, CreateButtonAction(action)),
                            } : new OptionButton[0]),
                        hasCancel:(type == Type.UninstallFinish), _enterAction:action);
                }
                break;
            case Type.WaitCloseGame:
                // It follows InstallFinish or UninstallFinish and keeps that dialog's title.
                Show("waitingCloseGame", (titleID == "update" ? "update" : "uninstall"), _options: new List<OptionButton>{
                        new OptionButton("cancel", DialogPopup.blue, null, false),
                    });
                // The string Show re-enables the close button at its end, so it is hidden
                // afterwards; with it hidden, Escape cannot dismiss this dialog.
                closeButton.gameObject.SetActive(false) ;
                break;
            case Type.Obsolete:
            case Type.Deprecated:
                Show((type == Type.Obsolete ? "rentavexObsolete" : "rentavexUnsupported"), "", _options: new List<OptionButton>{
                        new OptionButton("update", DialogPopup.green, CreateButtonAction(new UnityAction(RentavexVersionManager.UpdateRentavex))),
                    },
                    hasAccept: true, _enterAction: new UnityAction(Cancel));
                break;
            case Type.Info:
                // infoDescr is used as the description ID, so it must be a row ID or start with
                // untranslated_, or UpdateTranslations closes the dialog at once.
                if(infoDescr == ""){
                    Debug.LogWarning("DialogPopup.Show(Type type,string infoDescr = \"\",UnityAction action = null) error: \"type\" is \"Info\" and no information is provided on infoDescr");
                }else{
                    Show(infoDescr, _options: new List<OptionButton>(additionalOptions), hasAccept:true, _enterAction: new UnityAction(Cancel));
                }
                break;
            case Type.DataPrivacy:
                // The manage action asks DataPrivacy for the privacy page URL and opens it, then
                // runs the caller's action; on failure this same popup is reused to show the
                // dataSecurity_Error info.
                UnityAction urlAction = new UnityAction(()=>{
                        // fetch url for data privacy link
                        System.Action<string> OnOpenUrl = (url)=>{
                            Application.OpenURL(url);                                
                        };
                        DataPrivacy.FetchPrivacyUrl(OnOpenUrl, (msg)=>{
                            Show(DialogPopup.Type.Info, "dataSecurity_Error");
                            Debug.LogError("DataPrivacy URL error: " + msg);
                        });

                        if(action != null){
                            action();
                        }
                });
                
                // When the player has opted out, the opted-out text is shown, the second button
                // reads ok instead of cancel and Enter only closes the dialog.
                bool isDisabled = Analytics.playerOptedOut;
                Show((isDisabled==false)?"dataSecurity_Disclaimer":"dataSecurity_OptedOut", "dataSecurity", _options: new List<OptionButton>{
                        new OptionButton("dataSecurity_Manage", DialogPopup.green, CreateButtonAction(urlAction), !isDisabled),
                        new OptionButton((isDisabled==false)?"cancel":"ok", DialogPopup.blue, CreateButtonAction(new UnityAction(Cancel)).CreateEvent(action)),
                    },
                    _enterAction:isDisabled ? new UnityAction(Cancel) : urlAction);
                break;
            default:
                Debug.LogWarning("DialogPopup.Show(Type type) error: \"type\" argument is invalid: " + type);
                break;
        }
    }
    public void Show(string _descrID, string _titleID = "", List<OptionButton> _options = null, bool hasCancel = false, bool hasAccept = false, UnityAction _enterAction = null)
    {
        gameObject.SetActive(true);
        
        titleID = _titleID;
        descrID = _descrID;
        // The caller's list is kept and modified: null entries are removed and any cancel or ok
        // button is appended to it.
        options = _options;
        if(_options == null){
            options = new List<OptionButton>();
        }
        options.RemoveAll((item) => item == null);

        if(hasCancel){
            options.Add(new OptionButton("cancel", DialogPopup.blue, CreateButtonAction(new UnityAction(Cancel))));
        }
        if(hasAccept){
            options.Add(new OptionButton("ok", DialogPopup.blue, CreateButtonAction(new UnityAction(Cancel)), OptionButton.TextMode.ToUpper));
        }

        // A new event on each Show keeps Enter actions from earlier dialogs from piling up;
        // delegate equality compares target and method, so Cancel is only added once.
        enterAction = new UnityEvent();
        if(_enterAction != null){
            enterAction.AddListener(_enterAction);
            if(_enterAction != new UnityAction(Cancel)){
                enterAction.AddListener(new UnityAction(Cancel));
            }
        }
        // Creates and sets up the option buttons, so it has to run before their widths are read
        // below.
        UpdateTranslations();

        float minButtonsWidth = 2 * buttonPrefab.GetComponent<RectTransform>().sizeDelta.x;
        float buttonsWidth = 0;
        foreach(OptionButton o in options){
            buttonsWidth += o.assignedButton.GetComponent<RectTransform>().sizeDelta.x;
        }
        // Width is 130.2 plus the larger of the summed button widths and two prefab widths, plus
        // spacing for at least two slots; with a 100-wide prefab, one 100-wide button and spacing
        // 10, that is 130.2 + 200 + 10 = 340.2.
        window.sizeDelta = new Vector2(130.2f + Mathf.Max(buttonsWidth,minButtonsWidth) + (Mathf.Max(options.Count,2)-1)*buttonsContainer.GetComponent<HorizontalLayoutGroup>().spacing, window.sizeDelta.y);
        // Forcing layout makes descr.preferredHeight reflect the new width before the height is
        // computed.
        Canvas.ForceUpdateCanvases();

        float titleH = title.gameObject.activeSelf?(20f + title.preferredHeight):0;
        // Height is at least 56 plus the title block, otherwise the description's preferred height
        // minus its rect's height delta plus the title block.
        window.sizeDelta = new Vector2(window.sizeDelta.x, Mathf.Max(56f + titleH, -descr.GetComponent<RectTransform>().sizeDelta.y + descr.preferredHeight + titleH));

        //                           manual screen adjustment
        for(int i = 3;(window.sizeDelta.y >= Screen.height || window.sizeDelta.x >= Screen.width) && i <= 13;i++){
            minButtonsWidth = i * buttonPrefab.GetComponent<RectTransform>().sizeDelta.x;
            float tempX = 130.2f + Mathf.Max(buttonsWidth,minButtonsWidth) + (Mathf.Max(options.Count,i)-1)*buttonsContainer.GetComponent<HorizontalLayoutGroup>().spacing;
            if(tempX > Screen.width){
                break;
            }
            window.sizeDelta = new Vector2(tempX, window.sizeDelta.y);
            Canvas.ForceUpdateCanvases();
            window.sizeDelta = new Vector2(window.sizeDelta.x, Mathf.Max(56f + titleH, -descr.GetComponent<RectTransform>().sizeDelta.y + descr.preferredHeight + titleH));
        }
        
        title.GetComponent<RectTransform>().sizeDelta = new Vector2(title.GetComponent<RectTransform>().sizeDelta.x,title.preferredHeight);
        closeButton.gameObject.SetActive(true);
    }

    void Update(){
        // Escape only dismisses while the close button is shown, so dialogs that hide it cannot be
        // closed by Escape.
        if(Input.GetKeyDown(KeyCode.Escape) && closeButton.gameObject.activeSelf){
            Cancel();
        }
        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
            enterAction.Invoke();
        }
    }

    public void UpdateTranslations(){
        // The title comes from a Patchkit row ID in upper case, or from an untranslated_ ID shown
        // without its 13-character prefix, so untranslated_Hello becomes Hello; anything else
        // hides the title.
        if(!string.IsNullOrEmpty(titleID) && Patchkit.Instance.rowIDs.Contains(titleID)){
            title.text = Localization.getPatchkit(titleID).ToUpper();
            title.gameObject.SetActive(true);
        }
        else if(!string.IsNullOrEmpty(titleID) && titleID.StartsWith("untranslated_")){
            title.text = titleID.Substring(13);
            title.gameObject.SetActive(true);
        }
        else{
            title.gameObject.SetActive(false);
        }

        if(!string.IsNullOrEmpty(descrID) && Patchkit.Instance.rowIDs.Contains(descrID)){
            descr.text = Localization.getPatchkit(descrID);
        }
        else if(!string.IsNullOrEmpty(descrID) && descrID.StartsWith("untranslated_")){
            descr.text = descrID.Substring(13);
        }
        else{
            // A description that resolves to nothing closes the dialog before any buttons are
            // built.
            descr.text = "";
            Cancel();
            return;
        }

        HorizontalLayoutGroup layoutGroup = buttonsContainer.GetComponent<HorizontalLayoutGroup>();
        // Layout is paused while buttons are replaced and turned back on once all are in place.
        layoutGroup.enabled = false;

        foreach(Transform b in buttonsContainer.GetComponentsInChildren<Transform>()){
            // The prefab sits inside the container as a template, so it is kept while every other
            // child is destroyed.
            if(b != buttonsContainer && b != buttonPrefab.transform){
                Destroy(b.gameObject);
            }
        }

        foreach(OptionButton o in options){
            GameObject newActionButton = Instantiate(buttonPrefab,buttonsContainer);
            newActionButton.name = o.textID;
            Button button = newActionButton.GetComponent<Button>();
            // Each OptionButton sets up its new button, and the button object is named after its
            // text ID.
            o.Setup(button);
            newActionButton.SetActive(true);
        }

        layoutGroup.enabled = true;
    }

    public void Cancel()
    {
        // Clearing descrID makes isActive false; the option list is replaced, not cleared, so a
        // caller's list is not emptied.
        titleID = "";
        descrID = "";
        options = new List<OptionButton>();
        gameObject.SetActive(false);
    }

    public UnityEngine.UI.Button.ButtonClickedEvent CreateButtonAction(UnityAction action){
        // Every option click runs Cancel together with the given action, both chained through
        // CreateEvent onto a new click event.
        return new UnityEngine.UI.Button.ButtonClickedEvent().CreateEvent(new UnityAction(Cancel)).CreateEvent(action);
    }

    public static ColorBlock ColorBlockFromColors(Color32 normal, Color32 highlighted, Color32 pressed, Color32 disabled){
        // Starting from the default block keeps its color multiplier and fade duration.
        ColorBlock v = ColorBlock.defaultColorBlock;
        v.normalColor = normal;
        v.highlightedColor = highlighted;
        v.pressedColor = pressed;
        v.disabledColor = disabled;
        return v;
    }
}
