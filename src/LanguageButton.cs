/*
 * A flag button that switches to its language code, which saves the choice and refreshes text,
 * then closes the language popup.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LanguageButton : MonoBehaviour{

	public string language = "";

	public void SetFlag(Sprite newFlag){
		GetComponent<Image>().sprite = newFlag;
	}

	public void Clicked(){
		Localization.ChangeLanguage(language, true);
		PopupsManager.Languages.Cancel();
	}
}
