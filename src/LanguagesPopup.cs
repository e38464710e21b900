/*
 * Builds a language picker: Show clones one flag button per entry of Localization.languages into
 * flagsContainer and sizes the popup to fit them, and Cancel destroys those clones and hides the
 * popup. The prefab is deactivated while clones exist and reactivated on Cancel, and Show does not
 * clear old clones, so each Show should follow a Cancel to avoid duplicate flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguagesPopup : MonoBehaviour
{
	public Text title;

	Sprite flags;
	public RectTransform popup;
	public Transform flagsContainer;
	public GameObject prefab;
	public GameObject returnToSettings;

	public bool active
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}

	public void Show()
	{
		active = true;

		foreach (var lang in Localization.languages)
		{
			var fb = Instantiate(prefab, flagsContainer);
			fb.name = lang;
			fb.GetComponent<LanguageButton>().language = lang;
			fb.GetComponent<LanguageButton>().SetFlag(GetFlag(lang));
		}

		// Width is the larger of all flags side by side or the title width plus 40, then 30 more;
		// e.g. 3 flags 100 wide and a 200-wide title give max(300, 240) + 30 = 330.
		var popupSize = Mathf.Max(prefab.GetComponent<LayoutElement>().preferredWidth * Localization.languages.Count, title.GetComponent<RectTransform>().sizeDelta.x + 40) + 30;
		popup.sizeDelta = new Vector2(popupSize, popup.sizeDelta.y);

		prefab.SetActive(false);

		returnToSettings.SetActive(PopupsManager.Settings.menuType == SettingsPopup.Menu.Languages);

		UpdateTranslations();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
			Cancel();
	}

	public void UpdateTranslations()
	{
		title.text = Localization.getPatchkit("languageSelection");
		returnToSettings.GetComponentInChildren<Text>(true).text = Localization.getPatchkit("back");
	}

	public void Cancel()
	{
		foreach (var t in flagsContainer.GetComponentsInChildren<Transform>())
			if (t.gameObject != prefab && t != flagsContainer)
				Destroy(t.gameObject);

		prefab.SetActive(true);

		active = false;
	}

	/// <summary>
	/// A name not in Localization.languages falls back to the sprite named "empty", and the lookup
	/// scans every sprite under Resources/Flags for a matching name.
	/// </summary>
	public static Sprite GetFlag(string name)
	{
		if (!Localization.languages.Contains(name))
			name = "empty";
		foreach (var x in Resources.LoadAll<Sprite>("Flags"))
			if (x.name == name)
				return x;
		return (Sprite)Resources.Load("Flags");
	}
}
