/*
 * Asks for a password on behalf of an UpdaterManager: Show stores the caller, Check hands the
 * typed text back through PassCheck, and Cancel asks for confirmation before CancelPassword runs.
 * The caller is kept until a check ends without an error or cancelling is confirmed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PasswordPopup : MonoBehaviour
{

    public Text prompt;

    public Text checkText;

    public InputField inputField;

    public Button okButton;
    public Text okText;

    UpdaterManager caller;
    bool errored;

    //show me! :D
    public void Show(UpdaterManager calledFrom, bool error = false)
    {
        gameObject.SetActive(true);
        caller = calledFrom;

        UpdateTranslations();

        inputField.text = "";

        if (error)	//is this an error?
            checkText.text = Localization.getPatchkit("passwordErr");
        else
            checkText.text = "";

        errored = error;

        EventSystem.current.SetSelectedGameObject(inputField.gameObject);
    }

    void Update()
    {
        if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && inputField.text != "")
            Check();

        if (Input.GetKeyDown(KeyCode.Escape))
            Cancel();
    }

    public void UpdateTranslations()
    {
        prompt.text = Localization.getPatchkit("passwordAsk");
        okText.text = Localization.getPatchkit("passwordCheck");
    }

    public void RefreshOk(string input)
    {
        okButton.interactable = input != "";
    }

    /// <summary>
    /// Only Show sets errored to true, so clearing it first means it is true afterwards only if
    /// PassCheck re-opened this popup with an error; the popup then stays open and keeps the caller
    /// for another try.
    /// </summary>
    public void Check()
    {
        //reset the error message
        errored = false;

        //hide me.
        gameObject.SetActive(false);

        //pass back the password
        caller.PassCheck(inputField.text);

        if (errored)
        {
            gameObject.SetActive(true);
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
            return;
        }

        caller = null;
    }

    public void Cancel()
    {
        // Escape or the cancel button only opens a dialog, and nothing is cancelled until that
        // dialog calls CancelConfirmed.
        PopupsManager.Dialog.Show(DialogPopup.Type.CancelInstall, CancelConfirmed);
    }

    public void CancelConfirmed()
    {
        caller.CancelPassword();

        caller = null;

        gameObject.SetActive(false);
    }

}
