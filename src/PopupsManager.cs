/*
 * Gives static access to the scene's popups through whichever PopupsManager ran Awake last; each
 * static property returns null instead of throwing when no instance exists or it has been
 * destroyed.
 */
using UnityEngine;

public class PopupsManager : MonoBehaviour
{

    public static PopupsManager Instance;

    void Awake()
    {
        // A later Awake overwrites this, so only the most recent manager is reachable.
        Instance = this;
    }

    public static PasswordPopup Password
    {
        get
        {
            return Instance ? Instance.password : null;
        }
    }

    public PasswordPopup password;

    public static LanguagesPopup Languages
    {
        get
        {
            return Instance ? Instance.languages : null;
        }
    }

    public LanguagesPopup languages;

    public static DialogPopup Dialog
    {
        get
        {
            return Instance ? Instance.dialog : null;
        }
    }

    public DialogPopup dialog;

    public static SelfUpdaterUI SelfUpdater
    {
        get
        {
            return Instance ? Instance.selfUpdater : null;
        }
    }

    public SelfUpdaterUI selfUpdater;

    public static SettingsPopup Settings
    {
        get
        {
            return Instance ? Instance.settings : null;
        }
    }

    public SettingsPopup settings;
}
