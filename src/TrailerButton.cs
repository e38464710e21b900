/*
 * Shows a trailer button only when its UpdaterManager has a trailer ID. Start resolves the manager
 * from the object's parents, keeping any preset one, and hides the button when there is no manager
 * or the ID is empty. Otherwise it sets the trailer picture and the localized label. OnClick opens
 * a YouTube watch URL built from the trailer ID and the list ID.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TrailerButton : MonoBehaviour
{
    // Variables
    Text text;
    public UpdaterManager updaterManager;
    
    /// <summary>
    /// Reload and UpdateTranslations both rerun Start by hand, because Unity calls it only once.
    /// </summary>
    public void Reload()
    {
        gameObject.SetActive(true);
        Start();
    }

    public void UpdateTranslations()
    {
        Start();
    }

    void Start()
    {
        text = GetComponentInChildren<Text>();
        UpdaterManager updaterManager = gameObject.GetComponentInParent<UpdaterManager>();
        if (updaterManager != null)
            this.updaterManager = updaterManager;

        if (this.updaterManager == null)
        {
            Debug.LogWarning("TrailerButton doesn't have any UpdaterManager reference", this);
            gameObject.SetActive(false);
        }
        else
        {
            // The early return also skips the label update while the button is hidden.
            if (this.updaterManager.latTrailerID == "")
            {
                gameObject.SetActive(false);
                return;
            }
            else
                gameObject.SetActive(true);

            GetComponent<Image>().sprite = this.updaterManager.latTrailerPic;
        }

        if (text)
            text.text = Localization.getPatchkit("trailer");
    }

    public string GetCurrentLink()
    {
        return "http://www.youtube.com/watch?v=" + updaterManager.latTrailerID + "&list=" + updaterManager.trailerListID;
    }

    public void OnClick()
    {
        Link(GetCurrentLink());
    }

    void Link(string link)
    {
        Debug.Log("TrailerButton clicked: " + updaterManager.gameName + ": " + link);
        if (!String.IsNullOrEmpty(link.Trim()))
        {
            Application.OpenURL(link.Trim());
        }
    }
}
