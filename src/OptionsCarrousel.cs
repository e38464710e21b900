/*
 * Shows one of five action buttons at a time, with Previous and Next arrows that cycle through
 * whichever actions are enabled. Each Switch method sets a flag and calls AfterSwitch, which picks
 * the visible button; ShowPrev and ShowNext walk the index with wraparound, skipping disabled
 * actions. CheckButtons hides buttons whose flag is off and reselects the first enabled one when
 * none is visible. The int constants index the parallel buttons and actives lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsCarrousel : MonoBehaviour
{
    public static int INSTALL = 0;
    public static int UPDATE = 1;
    public static int REPAIR = 2;
    public static int UNINSTALL = 3;
    public static int CANCEL = 4;

    private List<Button> buttons{
        get{
            // Rebuilt on every read; the order must match the INSTALL to CANCEL constants and the
            // actives list.
            return new List<Button> {Install, Update, Repair, Uninstall, Cancel};
        }
    }
    private List<bool> actives{
        get{
            // A fresh copy of the five flags on each read, indexed like buttons.
            return new List<bool> {install, update, repair, uninstall, cancel};
        }
    }
    private int activeButtons{
        get{
            int n = 0;
            foreach(bool a in actives){
                if(a){
                    n++;
                }
            }
            return n;
        }
    }

    public Button Previous;
    public Button Next;

    public Button Install;
    public Button Update;
    public Button Repair;
    public Button Uninstall;
    public Button Cancel;

    private Text InstallT;
    private Text UpdateT;
    private Text RepairT;
    private Text UninstallT;
    private Text CancelT;

    public bool install = false;
    public bool update = false;
    public bool repair = false;
    public bool uninstall = false;
    public bool cancel = false;

    public int curIndex = 0;

    void Awake()
    {
        InstallT = Install.GetComponentInChildren<Text>();
        UpdateT = Update.GetComponentInChildren<Text>();
        RepairT = Repair.GetComponentInChildren<Text>();
        UninstallT = Uninstall.GetComponentInChildren<Text>();
        CancelT = Cancel.GetComponentInChildren<Text>();

        // Everything starts hidden; a button only appears once a Switch call enables its action.
        foreach(Button b in buttons){
            b.gameObject.SetActive(false);
        }
        Previous.gameObject.SetActive(false);
        Next.gameObject.SetActive(false);
    }

    public void UpdateTranslations(){
        InstallT.text = Localization.getPatchkit("install");
        UpdateT.text = Localization.getPatchkit("update");
        RepairT.text = Localization.getPatchkit("repair");
        UninstallT.text = Localization.getPatchkit("uninstall");
        CancelT.text = Localization.getPatchkit("cancel");
    }

    public void SwitchInstall(bool b)
    {
        // Repeating the current value returns early so the carousel does not move.
        if(install == b) 
            return;
        
        install = b;
        AfterSwitch(INSTALL, b);
    }
    public void SwitchUpdate(bool b)
    {
        if(update == b) 
            return;

        update = b;
        AfterSwitch(UPDATE, b);
    }
    public void SwitchRepair(bool b)
    {
        if(repair == b)
            return;
        
        repair = b;
        AfterSwitch(REPAIR, b);
    }
    public void SwitchUninstall(bool b)
    {
        if(uninstall == b) 
            return;
        
        uninstall = b;
        AfterSwitch(UNINSTALL, b);
    }
    public void SwitchCancel(bool b)
    {
        if(cancel == b)
            return;
        
        cancel = b;
        AfterSwitch(CANCEL, b);
    }


    public void AfterSwitch(int curInd, bool action)
    {
        Previous.gameObject.SetActive(activeButtons > 1);
        Next.gameObject.SetActive(activeButtons > 1);

        // With only one enabled action, stepping back and then forward from its index both land on
        // it again, so that lone button ends up shown.
        if(action == true && activeButtons == 1)
        {
            curIndex = curInd;
            ShowPrev();
            ShowNext();
        }

        // Disabling moves on to the next enabled action: with Install and Repair on and Install
        // shown, turning Install off hides it and steps past Update to show Repair.
        if(action == false && activeButtons != 0)
        {
            ShowNext();
        }
        CheckButtons();
    }

    public void ShowPrev()
    {
        buttons[curIndex].gameObject.SetActive(false);
        if(activeButtons <= 0) 
            return;
        
        int prevInd = curIndex;
        curIndex--;
        if(curIndex < 0)
            curIndex = buttons.Count -1;
        // Stops at the first enabled index or back at the start; activeButtons above zero means an
        // enabled index is always reached.
        while(actives[curIndex] == false &&  curIndex != prevInd)
        {
            curIndex--;
            if(curIndex < 0)
                curIndex = buttons.Count-1;
        }
        buttons[curIndex].gameObject.SetActive(true);
        CheckButtons();
    }
    public void ShowNext()
    {
        buttons[curIndex].gameObject.SetActive(false);
        if(activeButtons <= 0) 
            return;
        
        int prevInd = curIndex;
        curIndex++;
        if(curIndex == buttons.Count)
            curIndex = 0;
        while(actives[curIndex] == false &&  curIndex != prevInd)
        {
            curIndex++;
            if(curIndex == buttons.Count)
                curIndex = 0;
        }
        buttons[curIndex].gameObject.SetActive(true);
        CheckButtons();
    }
    public void Set(int index, bool force = false)
    {
        buttons[curIndex].gameObject.SetActive(false);
        // force skips this early return when no action is enabled.
        if(activeButtons <= 0 && !force) 
            return;
        
        curIndex = Mathf.Clamp(index,0,buttons.Count);
        // actives is a copy, so force turns on the action's own flag
        if(force)
        {
            if(curIndex == INSTALL) install = true;
            else if(curIndex == UPDATE) update = true;
            else if(curIndex == REPAIR) repair = true;
            else if(curIndex == UNINSTALL) uninstall = true;
            else if(curIndex == CANCEL) cancel = true;
        }
        
        if(actives[curIndex])
            buttons[curIndex].gameObject.SetActive(true);
        
        CheckButtons();
    }

    public void CheckButtons()
    {
        int n = 0;
        for(int i = 0;i < buttons.Count;i++)
        {
            if(buttons[i].gameObject.activeSelf && !actives[i])
                buttons[i].gameObject.SetActive(false);
            else if(buttons[i].gameObject.activeSelf)
                n++;
        }
        Previous.gameObject.SetActive(activeButtons > 1);
        Next.gameObject.SetActive(activeButtons > 1);

        // Nothing is visible while actions are enabled, so the first enabled one is shown, e.g.
        // Repair when only Repair and Uninstall are on; Set calls back into CheckButtons, which
        // then finds one visible and stops.
        if(n == 0 && activeButtons > 0)
        {
            for(int i = 0;i < actives.Count;i++)
            {
                if(actives[i]){
                    Set(i);
                    break;
                }
            }
        }
    }
}
