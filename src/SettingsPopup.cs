/*
 * Drives one popup that switches between several submenus by reusing a fixed pool of
 * SettingsButton objects. InstantiateMenuType records the current Menu, hides every pooled button
 * and re-initializes each one through Action. Action decides, from the pair of menuType and
 * button.id, what a button shows and what a click on it does. Clicks come back into Action as
 * ActionType.Click: they either change a setting and call RefreshMenu to redraw, or switch to
 * another Menu. The Languages and updater menus fade out this popup's CanvasGroup and hand over to
 * other popups, and Update returns to the Settings menu once those close.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPopup : MonoBehaviour
{
    // Variables
    public Menu menuType;
    /// <summary>
    /// Pool shared by every submenu. A button means nothing by itself: its role comes from menuType
    /// plus its id. Ids 0–5 are menu entries, and id 10 is the Back entry in every menu except
    /// Settings and Discord.
    /// </summary>
    public List<SettingsButton> buttons = new List<SettingsButton>();
    public Text title;
    public RectTransform popup;
    public VerticalLayoutGroup buttonsContainer;

    /// <summary>
    /// Cache filled lazily by the cg property.
    /// </summary>
    CanvasGroup _cg;
    /// <summary>
    /// The group counts as shown only when alpha is exactly 1. Setting the flag also sets
    /// blocksRaycasts, so a hidden popup stays active in the scene but receives no pointer input.
    /// </summary>
    bool cgEnabled
    {
        get { return cg.alpha == 1; }
        set
        {
            cg.alpha = value ? 1 : 0;
            cg.blocksRaycasts = value;
        }
    }

    /// <summary>
    /// Maps onto the GameObject's own active flag. Setting it false disables the object, so Update
    /// stops running until Show or ShowDiscord activates it again.
    /// </summary>
    public bool active { get { return gameObject.activeSelf; } set { gameObject.SetActive(value); } }

    /// <summary>
    /// Reads the singleton on every access instead of caching it, so it always follows whatever
    /// instance is current.
    /// </summary>
    public DiscordRichPresence DRPC { get { return DiscordRichPresence.instance; } }

    /// <summary>
    /// Fetched from the same GameObject on first use. It stays null, and the lookup is retried, if
    /// no CanvasGroup is attached.
    /// </summary>
    CanvasGroup cg
    {
        get
        {
            if (_cg == null)
                _cg = GetComponent<CanvasGroup>();
            return _cg;
        }
    }

    /// <summary>
    /// UpdateTitle also uses the member names as localization keys with the first letter
    /// lowercased, e.g. DiscordRPC gives "discordRPC". Renaming a member therefore changes its
    /// title key.
    /// </summary>
    public enum Menu { Settings, DiscordRPC, AutoRefresh, Languages, RentavexUpdater, Discord }

    /// <summary>
    /// Always opens on the top-level Settings menu. The data privacy dialog also uses this as its
    /// callback to reopen the popup.
    /// </summary>
    public void Show()
    {
        active = true;
        InstantiateMenuType(Menu.Settings);
    }

    public void ShowDiscord()
    {
        active = true;
        InstantiateMenuType(Menu.Discord);
    }

    /// <summary>
    /// ForceUpdateCanvases runs first so that the layout group's preferredHeight reflects the
    /// buttons that were just shown or hidden. The height is preferredHeight + 75 with a floor of
    /// 150, and the width is kept. For example, a preferred height of 40 gives max(115, 150) = 150,
    /// while 300 gives 375.
    /// </summary>
    public void CheckPopupSize()
    {
        Canvas.ForceUpdateCanvases();

        float height = Mathf.Max(buttonsContainer.preferredHeight + 75, 150);
        popup.sizeDelta = new Vector2(popup.sizeDelta.x, height);
    }

    /// <summary>
    /// Rebuilds the current menu from the current setting values. Toggle clicks call this so that
    /// dependent buttons pick up the new parent state.
    /// </summary>
    public void RefreshMenu()
    {
        InstantiateMenuType(menuType);
    }

    public void InstantiateMenuType(Menu type)
    {
        menuType = type;
        // Every button is hidden first. Initialize then calls Setup only for the ids the new menu
        // handles, so the other buttons receive no new Setup from this rebuild.
        foreach (SettingsButton btn in buttons)
        {
            btn.gameObject.SetActive(false);
            Action(btn, SettingsButton.ActionType.Initialize);
        }
        // These two menus are served by other popups. This group is faded out and made
        // non-blocking, but the GameObject stays active so that Update can keep polling for the
        // other popup to close.
        if (menuType == Menu.Languages)
        {
            cgEnabled = false;
            PopupsManager.Languages.Show();
        }
        else if (menuType == Menu.RentavexUpdater)
        {
            cgEnabled = false;
            RentavexVersionManager.instance.UI.Show();
        }
        else
            cgEnabled = true;
        // This must run after cgEnabled is set, because UpdateTitle blanks the title whenever the
        // group is hidden.
        UpdateTitle();

        CheckPopupSize();
    }

    /// <summary>
    /// One dispatcher for both building and clicking. The outer switch picks the menu, the middle
    /// switch picks button.id and the inner switch picks Initialize or Click. Setup's third
    /// argument is the toggle or update value. For dependent toggles, its fourth argument receives
    /// the state of the parent setting.
    /// </summary>
    public void Action(SettingsButton button, SettingsButton.ActionType action)
    {
        switch (menuType)
        {
            case Menu.Settings:
                switch (button.id)
                {
                    case 0:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                // Maps the version state to a button value: Updated gives 0,
                                // Obsolete gives 1 and Unsupported gives 2. Any other state stays
                                // at -1, which turns the entry into a plain Button instead of the
                                // Update type.
                                RentavexVersionManager.State state = RentavexVersionManager.instance.state;
                                int updateValue = -1;
                                if (state == RentavexVersionManager.State.Updated)
                                    updateValue = 0;
                                else if (state == RentavexVersionManager.State.Obsolete)
                                    updateValue = 1;
                                else if (state == RentavexVersionManager.State.Unsupported)
                                    updateValue = 2;
                                button.Setup(Localization.getPatchkit("rentavexSelfUpdater"), updateValue == -1 ? SettingsButton.ButtonType.Button : SettingsButton.ButtonType.Update, updateValue, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                // Switches to the updater menu, which hides this group and shows
                                // the updater UI in its place.
                                InstantiateMenuType(Menu.RentavexUpdater);
                                break;
                        }
                        break;
                    case 1:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                // The toggle only mirrors the master rich-presence flag. Clicking
                                // it opens the DiscordRPC submenu rather than flipping the flag.
                                button.Setup(Localization.getPatchkit("discordRPC"), SettingsButton.ButtonType.Toggle, DRPC.showRichPresence ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                InstantiateMenuType(Menu.DiscordRPC);
                                break;
                        }
                        break;
                    case 2:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("languageSelection").FirstToUpper(), SettingsButton.ButtonType.Button);
                                break;
                            case SettingsButton.ActionType.Click:
                                InstantiateMenuType(Menu.Languages);
                                break;
                        }
                        break;
                    case 3:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("closeAfterPlay"), SettingsButton.ButtonType.Toggle, WindowManager.closeAfterPlay ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                // Flips the static flag directly; this entry has no submenu.
                                WindowManager.closeAfterPlay = !WindowManager.closeAfterPlay;
                                break;
                        }
                        break;
                    case 4:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                // Shows as on whenever any nonzero auto-refresh period is stored,
                                // e.g. 5 gives 1 and 0 gives 0. Clicking opens the period picker.
                                button.Setup(Localization.getPatchkit("autoRefresh"), SettingsButton.ButtonType.Toggle, WindowManager.autoRefresh != 0 ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                InstantiateMenuType(Menu.AutoRefresh);
                                break;
                        }
                        break;
                    case 5:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("dataSecurity"), SettingsButton.ButtonType.Button);
                                break;
                            case SettingsButton.ActionType.Click:
                                // The dialog receives a callback that reopens this popup on the
                                // Settings menu, and this popup is closed in the meantime.
                                PopupsManager.Dialog.Show(DialogPopup.Type.DataPrivacy, () => Show());
                                Cancel();
                                break;
                        }
                        break;
                }
                break;
            // Each toggle in this menu flips one rich-presence flag, lets CheckPrefsLogic act on
            // the new values, then rebuilds the menu. Downloads and updates depend on the master
            // flag. Their Info toggles depend on both the master flag and their own parent. The
            // playing toggle depends on the master flag and on closeAfterPlay being off.
            case Menu.DiscordRPC:
                switch (button.id)
                {
                    case 0:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("discordRPC_enabled"), SettingsButton.ButtonType.Toggle, DRPC.showRichPresence ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                DRPC.showRichPresence = !DRPC.showRichPresence;
                                DRPC.CheckPrefsLogic();
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 1:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("discordRPC_down"), SettingsButton.ButtonType.Toggle, DRPC.displayDownloads ? 1 : 0, DRPC.showRichPresence);
                                break;
                            case SettingsButton.ActionType.Click:
                                DRPC.displayDownloads = !DRPC.displayDownloads;
                                DRPC.CheckPrefsLogic();
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 2:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("discordRPC_downInfo"), SettingsButton.ButtonType.Toggle, DRPC.displayDownloadInfo ? 1 : 0, DRPC.showRichPresence && DRPC.displayDownloads);
                                break;
                            case SettingsButton.ActionType.Click:
                                DRPC.displayDownloadInfo = !DRPC.displayDownloadInfo;
                                DRPC.CheckPrefsLogic();
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 3:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("discordRPC_upd"), SettingsButton.ButtonType.Toggle, DRPC.displayRentavexUpdates ? 1 : 0, DRPC.showRichPresence);
                                break;
                            case SettingsButton.ActionType.Click:
                                DRPC.displayRentavexUpdates = !DRPC.displayRentavexUpdates;
                                DRPC.CheckPrefsLogic();
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 4:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("discordRPC_updInfo"), SettingsButton.ButtonType.Toggle, DRPC.displayRentavexUpdatesInfo ? 1 : 0, DRPC.showRichPresence && DRPC.displayRentavexUpdates);
                                break;
                            case SettingsButton.ActionType.Click:
                                DRPC.displayRentavexUpdatesInfo = !DRPC.displayRentavexUpdatesInfo;
                                DRPC.CheckPrefsLogic();
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 5:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                // Playing info follows the master flag and is tied to
                                // closeAfterPlay being off.
                                button.Setup(Localization.getPatchkit("discordRPC_playing"), SettingsButton.ButtonType.Toggle, DRPC.displayPlayingInfo ? 1 : 0, DRPC.showRichPresence && !WindowManager.closeAfterPlay);
                                break;
                            case SettingsButton.ActionType.Click:
                                DRPC.displayPlayingInfo = !DRPC.displayPlayingInfo;
                                DRPC.CheckPrefsLogic();
                                RefreshMenu();
                                break;
                        }
                        break;
                }
                break;
            // Six fixed periods, indexed by id: 0, 1, 5, 10, 30 and 60 minutes. Only the button
            // whose period equals WindowManager.autoRefresh becomes a Toggle with value 1; the
            // others stay plain Buttons, so the menu acts as a radio group. A stored value outside
            // this list marks no button. Each click stores its period and rebuilds.
            case Menu.AutoRefresh:
                switch (button.id)
                {
                    case 0:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                int period_0 = 0;
                                bool active_0 = WindowManager.autoRefresh == period_0;
                                button.Setup(GetAutoRefreshText(period_0), active_0 ? SettingsButton.ButtonType.Toggle : SettingsButton.ButtonType.Button, active_0 ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                WindowManager.autoRefresh = 0;
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 1:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                int period_1 = 1;
                                bool active_1 = WindowManager.autoRefresh == period_1;
                                button.Setup(GetAutoRefreshText(period_1), active_1 ? SettingsButton.ButtonType.Toggle : SettingsButton.ButtonType.Button, active_1 ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                WindowManager.autoRefresh = 1;
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 2:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                int period_2 = 5;
                                bool active_2 = WindowManager.autoRefresh == period_2;
                                button.Setup(GetAutoRefreshText(period_2), active_2 ? SettingsButton.ButtonType.Toggle : SettingsButton.ButtonType.Button, active_2 ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                WindowManager.autoRefresh = 5;
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 3:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                int period_3 = 10;
                                bool active_3 = WindowManager.autoRefresh == period_3;
                                button.Setup(GetAutoRefreshText(period_3), active_3 ? SettingsButton.ButtonType.Toggle : SettingsButton.ButtonType.Button, active_3 ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                WindowManager.autoRefresh = 10;
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 4:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                int period_4 = 30;
                                bool active_4 = WindowManager.autoRefresh == period_4;
                                button.Setup(GetAutoRefreshText(period_4), active_4 ? SettingsButton.ButtonType.Toggle : SettingsButton.ButtonType.Button, active_4 ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                WindowManager.autoRefresh = 30;
                                RefreshMenu();
                                break;
                        }
                        break;
                    case 5:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                int period_5 = 60;
                                bool active_5 = WindowManager.autoRefresh == period_5;
                                button.Setup(GetAutoRefreshText(period_5), active_5 ? SettingsButton.ButtonType.Toggle : SettingsButton.ButtonType.Button, active_5 ? 1 : 0, true);
                                break;
                            case SettingsButton.ActionType.Click:
                                WindowManager.autoRefresh = 60;
                                RefreshMenu();
                                break;
                        }
                        break;
                }
                break;
            case Menu.Discord:
                switch (button.id)
                {
                    case 0:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("discord_off"), SettingsButton.ButtonType.Button);
                                break;
                            case SettingsButton.ActionType.Click:
                                // Uses the invite from the widget controller only when the
                                // controller exists and has obtained its data; otherwise it opens
                                // a fixed invite.
                                if (DiscordWidgetController.instance && DiscordWidgetController.instance.dataObtained)
                                    Application.OpenURL(DiscordWidgetController.instance.data.instant_invite);
                                else
                                    Application.OpenURL("https://discord.gg/EXAMPLE_INVITE");
                                break;
                        }
                        break;
                    case 1:
                        switch (action)
                        {
                            case SettingsButton.ActionType.Initialize:
                                button.Setup(Localization.getPatchkit("discord_help"), SettingsButton.ButtonType.Button);
                                break;
                            case SettingsButton.ActionType.Click:
                                Application.OpenURL("https://discord.me/example_help");
                                break;
                        }
                        break;
                }
                break;
        }
        // Runs after the menu switch, so id 10 becomes Back in every submenu except the two
        // top-level menus, where Back closes the popup instead. None of the menu cases above use
        // id 10.
        if (menuType != Menu.Settings && menuType != Menu.Discord && button.id == 10)
        {
            switch (action)
            {
                case SettingsButton.ActionType.Initialize:
                    button.Setup(Localization.getPatchkit("back"), SettingsButton.ButtonType.Button);
                    break;
                case SettingsButton.ActionType.Click:
                    Back();
                    break;
            }
        }

        // Called for every button on every action, including buttons that no case above touched.
        button.RefreshUI();
    }

    /// <summary>
    /// Escape always steps back. While the Languages or updater menu is current, the popup also
    /// steps back to Settings on the first frame in which the other popup reports it is no longer
    /// active.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || (menuType == Menu.Languages && !PopupsManager.Languages.active) || (menuType == Menu.RentavexUpdater && !RentavexVersionManager.instance.UI.isActive))
            Back();
    }

    /// <summary>
    /// The top-level menus close the popup, and every other menu returns to Settings.
    /// </summary>
    public void Back()
    {
        switch (menuType)
        {
            case Menu.Settings:
            case Menu.Discord:
                Cancel();
                break;
            default:
                InstantiateMenuType(Menu.Settings);
                break;
        }
    }

    /// <summary>
    /// Builds the localization key from the enum name with its first character lowercased, e.g.
    /// Settings gives "settings" and AutoRefresh gives "autoRefresh". The localized text is then
    /// shown in upper case.
    /// </summary>
    public void UpdateTitle()
    {
        if (cgEnabled)
        {
            string typeStr = menuType.ToString().ToLower()[0] + menuType.ToString().Substring(1);
            title.text = Localization.getPatchkit(typeStr).ToUpper();
        }
        else
            title.text = "";
    }

    /// <summary>
    /// A full rebuild, so every label and the title re-read the current localization.
    /// </summary>
    public void UpdateTranslations()
    {
        RefreshMenu();
    }

    /// <summary>
    /// 0 gives the "never" text and 1 gives the singular text. Any other value fills {min} in the
    /// time template, e.g. 30 puts "30" into that template.
    /// </summary>
    public static string GetAutoRefreshText(int time)
    {
        if (time == 0)
            return Localization.getPatchkit("autoRefresh_Never");
        else if (time == 1)
            return Localization.getPatchkit("autoRefresh_singular");
        else
            return Localization.getPatchkit("autoRefresh_Time").Replace("{min}", time.ToString());
    }

    /// <summary>
    /// Deactivating the GameObject also stops Update's Escape polling.
    /// </summary>
    public void Cancel()
    {
        active = false;
    }
}
