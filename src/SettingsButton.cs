/*
 * Drives one row of the settings menu as a plain button, an on/off toggle or an update-status
 * indicator. Setup sets its label, type, starting value and interactivity and routes clicks to
 * OnClick. OnClick reports the click to PopupsManager.Settings, flips a toggle, redraws and asks
 * the settings popup to refresh its menu. RefreshUI chooses the icon sprite and one of four color
 * sets from the type and value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsButton : MonoBehaviour
{
    public int id;

    public Text description;
    public Button button;
    public Image toggableImage;

    //Toggable Button Properties
    public ButtonType type;
    public enum ButtonType { Button, Toggle, Update }
    /// <summary>
    /// For Toggle, 1 is on and 0 is off; for Update, 0 selects the tick icon, 1 the obsolete icon
    /// and any other value the deprecated icon.
    /// </summary>
    public int value = 0;
    public enum ActionType { Initialize, Click }

    ColorBlock blueColors
    {
        get
        {
            // Each color property builds a fresh block from Unity's defaults and overrides only
            // the four state colors, so other settings such as fade duration keep their default
            // values.
            ColorBlock c = ColorBlock.defaultColorBlock;

            //normal
            c.normalColor = new Color32(12, 120, 135, 255);
            c.highlightedColor = new Color32(53, 172, 172, 255);
            c.pressedColor = new Color32(116, 221, 212, 255);
            c.disabledColor = new Color32(152, 152, 152, 255);

            return c;
        }
    }

    ColorBlock redColors
    {
        get
        {
            ColorBlock c = ColorBlock.defaultColorBlock;

            //normal
            c.normalColor = new Color32(92, 9, 9, 255);
            c.highlightedColor = new Color32(191, 70, 70, 255);
            c.pressedColor = new Color32(255, 70, 70, 255);
            // The red, green and grey sets draw disabled buttons at half opacity (alpha 128),
            // unlike blue.
            c.disabledColor = new Color32(191, 70, 70, 128);

            return c;
        }
    }

    ColorBlock greenColors
    {
        get
        {
            ColorBlock c = ColorBlock.defaultColorBlock;

            //normal
            c.normalColor = new Color32(92, 200, 9, 255);
            c.highlightedColor = new Color32(157, 222, 9, 255);
            c.pressedColor = new Color32(174, 228, 132, 255);
            c.disabledColor = new Color32(157, 222, 9, 128);

            return c;
        }
    }

    ColorBlock greyColors
    {
        get
        {
            ColorBlock c = ColorBlock.defaultColorBlock;

            //normal
            c.normalColor = new Color32(70, 74, 75, 255);
            c.highlightedColor = new Color32(119, 126, 127, 255);
            c.pressedColor = new Color32(05, 09, 09, 255);
            c.disabledColor = new Color32(70, 74, 75, 128);

            return c;
        }
    }


    //Setup the button
    public void Setup(string text, ButtonType setType = ButtonType.Button, int setValue = -1, bool dependsOn = true)
    {
        description.text = text;
        
        type = setType;

        if (type != ButtonType.Button)
        {
            // A setValue of -1 picks the type's default: Toggle starts on (1) and Update starts at
            // 0, while a plain Button never has its value changed.
            if (setValue == -1)
                setValue = type == ButtonType.Toggle ? 1 : type == ButtonType.Update ? 0 : -1;

            value = setValue;
        }

        button.interactable = dependsOn;

        // Clearing runtime listeners first keeps repeated Setup calls from running OnClick more
        // than once per click.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnClick);

        RefreshUI();

        gameObject.SetActive(true);
    }

    public void OnClick()
    {
        // Settings.Action runs before the toggle flips, so it sees the value from before the
        // click.
        PopupsManager.Settings.Action(this, ActionType.Click);

        if (type == ButtonType.Toggle)
            value = value == 0 ? 1 : 0;

        RefreshUI();

        PopupsManager.Settings.RefreshMenu();
    }

    public void RefreshUI()
    {
        toggableImage.gameObject.SetActive(type != ButtonType.Button);
        // A sizeDelta of -60 makes the label 60 units narrower than its anchor span while the icon
        // is shown.
        description.GetComponent<RectTransform>().sizeDelta = new Vector2(type != ButtonType.Button ? -60 : 0, 0);

        ColorBlock colors = ColorBlock.defaultColorBlock;

        if (type == ButtonType.Toggle)
        {
            if (value == 1)
            {
                toggableImage.sprite = Resources.Load<Sprite>("Tick");
                colors = greenColors;
            }
            else
            {
                toggableImage.sprite = Resources.Load<Sprite>("Empty");
                colors = greyColors;
            }
        }
        else if (type == ButtonType.Update)
        {
            if (value == 0)
            {
                toggableImage.sprite = Resources.Load<Sprite>("Tick");
                colors = greenColors;
            }
            else if (value == 1)
            {
                toggableImage.sprite = Resources.Load<Sprite>("Rentavex_Obsolete");
                colors = redColors;
            }
            else
            {
                toggableImage.sprite = Resources.Load<Sprite>("Rentavex_Deprecated");
                colors = redColors;
            }
        }
        else
        {
            toggableImage.sprite = null;
            colors = blueColors;
        }

        button.colors = colors;
    }
}
