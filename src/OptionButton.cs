/*
 * Describes one menu button's text, colors, click event and interactivity, and Setup applies them
 * to a real Button, resolving the label text and widening the button to fit it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class OptionButton
{
    public string textID;

    public ColorBlock colors;

    public Color NormalColor;
    public Color HighlightedColor;
    public Color PressedColor;
    public Color DisabledColor;

    public Button.ButtonClickedEvent action;
    public TextMode textMode;
    public enum TextMode { DoNotModify, FirstToUpper, ToUpper, ToLower };

    public Button assignedButton;

    public bool interactable = true;

    //load with action
    public OptionButton(string _textID, ColorBlock _colors, Button.ButtonClickedEvent _action, bool _interactable)
    {
        textID = _textID;
        colors = _colors;
        action = _action;
        textMode = TextMode.FirstToUpper;
        interactable = _interactable;
    }

    //load with action and text mode
    public OptionButton(string _textID, ColorBlock _colors, Button.ButtonClickedEvent _action, TextMode _textMode = TextMode.FirstToUpper, bool _interactable = true)
    {
        textID = _textID;
        colors = _colors;
        action = _action;
        textMode = _textMode;
        interactable = _interactable;
    }

    public void Setup(Button b)
    {
        var t = b.gameObject.GetComponentInChildren<Text>();
        b.colors = colors;
        // Replaces the button's whole click event with this one, so listeners previously on b are
        // no longer invoked.
        b.onClick = action;

        string txt = "";
		// The label comes from a translated Patchkit row ID, or from the ID with its 13-character
		// "untranslated_" prefix stripped, so "untranslated_Play" shows "Play", or else from "NF:"
		// plus the ID.
		if (!string.IsNullOrEmpty(textID) && Patchkit.Instance.rowIDs.Contains(textID)) {
			txt = Localization.getPatchkit(textID);
		} else if (!string.IsNullOrEmpty(textID) && textID.StartsWith ("untranslated_")) {
			txt = textID.Substring (13);
		} else
        	txt = "NF:" + textID;

		switch (textMode) {
			default:
			case TextMode.DoNotModify:		t.text = txt;					break;
			case TextMode.FirstToUpper:		t.text = txt.FirstToUpper();	break;
			case TextMode.ToUpper:			t.text = txt.ToUpper();			break;
			case TextMode.ToLower:			t.text = txt.ToLower();			break;
		}

        // Width is the text width plus 20, at least 153.9, and x moves to half that width; e.g.
        // text 200 wide gives width 220 at x 110, and text 50 wide gives width 153.9.
        var tSize = t.preferredWidth + 20;
        var finalWidth = Mathf.Max(153.9f, tSize);

        var rt = b.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(finalWidth / 2, rt.anchoredPosition.y);
        rt.sizeDelta = new Vector2(finalWidth, rt.sizeDelta.y);

        b.interactable = interactable;

        assignedButton = b;
    }
}
