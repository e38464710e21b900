/*
 * Keeps every translated string as a Row of six trimmed language columns and resolves text for the
 * current language. The language is read lazily from PlayerPrefs, or from the system language when
 * no preference is saved. Changing it saves the choice and sends UpdateTranslations to every
 * active object so screens refresh. getTranslation looks a row up in the given database, falls
 * back to English when the cell is empty, and returns a NOTFOUND marker when the lookup throws.
 */
using System.Collections.Generic;
using UnityEngine;

public class Row{
	public string _en;
	public string _fr;
	public string _es;
	public string _it;
	public string _pl;
	public string _pt;
	
	public Row(string __ID, string __en, string __fr, string __es, string __it, string __pl, string __pt){
		_en = __en.Trim();
		_fr = __fr.Trim();
		_es = __es.Trim();
		_it = __it.Trim();
		_pl = __pl.Trim();
		_pt = __pt.Trim();
	}

	public string GetStringData(string colID){
		if(colID == "en")
			return _en;
		if(colID == "fr")
			return _fr;
		if(colID == "es")
			return _es;
		if(colID == "it")
			return _it;
		if(colID == "pl")
			return _pl;
		if(colID == "pt")
			return _pt;
		if(colID == ""){
			Debug.LogError("The language variable is empty.");
			return "NO LANGUAGE";
		}
		Debug.LogError("The language variable doesn't match any accepted language");
		return "UNKNOWN LANGUAGE";
	}

	/// <summary>
	/// Column order here is en, fr, es, it, pl, pt, unlike Localization.languages; an index outside
	/// 0 to 5 gives an empty string.
	/// </summary>
	public string GetStringDataByIndex(int index){
		switch(index){
			case 0: return _en;
			case 1: return _fr;
			case 2: return _es;
			case 3: return _it;
			case 4: return _pl;
			case 5: return _pt;
			default: return string.Empty;
		}
	}

	public override string ToString(){
		return
		"{en : " + _en + "} " +
		"{fr : " + _fr + "} " +
		"{es : " + _es + "} " +
		"{it : " + _it + "} " +
		"{pl : " + _pl + "} " +
		"{pt : " + _pt + "} ";
	}

	public string this[int i]{
		get{
			return GetStringDataByIndex(i);
		}
	}

	public int Length{
		get{
			return 6;
		}
	}
}

public class Localization : MonoBehaviour{
	/// <summary>
	/// Parallel lists: GetLanguage maps a SystemLanguage to the code at the same index, and
	/// languages[0] is the English fallback used throughout.
	/// </summary>
	public static List<string> languages = new List<string>() {"en","es", "fr", "it", "pl", "pt"};
	public static List<SystemLanguage> systemLanguages = new List<SystemLanguage>() {SystemLanguage.English, SystemLanguage.Spanish, SystemLanguage.French, SystemLanguage.Italian, SystemLanguage.Polish, SystemLanguage.Portuguese};

	static string _language = "";
	public static string language{
		get{
			// The first read resolves the language without saving it or broadcasting a refresh.
			if(_language == ""){
				ChangeLanguage(PlayerPrefs.GetString("Language", GetLanguage(Application.systemLanguage)), false);
			}
			return _language;
		}
		private set{
			_language = value;
		}
	}

	/// <summary>
	/// loc must follow the order of languages, so with French set loc[2] is returned; an array of
	/// any other length gives the error text.
	/// </summary>
	public static string Translate(string[] loc) {
		if(loc.Length != languages.Count){
			Debug.LogError("Translation array incomplete or has too many items");
			return "ARRAY ERROR";
		}else if(languages.IndexOf(language) == -1) {
			return "LANG ERR";
		}
		else {
			return loc[languages.IndexOf(language)];
		}
	}

	public static string getPatchkit(string ID, string lang = "") {
		return getTranslation(Patchkit.Instance, ID, lang);
	}

	public static string getDiscordWidget(string ID, string lang = "") {
		return getTranslation(DiscordWidget.Instance, ID, lang);
	}

	public static string getTranslation(DB database, string ID, string lang = "") {
		if(string.IsNullOrEmpty(lang)) {
			lang = language;
		}

		// Codes are lowercased and unknown ones replaced by en, so getTranslation(db, "install",
		// "FR") reads the fr column.
		lang = lang.ToLower();
		if(!languages.Contains(lang)) {
			lang = languages[0];
		}

		string temp = "NOTFOUND : " + ID;
		try {
			temp = database.GetRow(ID).GetStringData(lang);
			// Only an empty cell in a non-English language falls back to English; a lookup that
			// throws keeps the NOTFOUND text.
			if(temp == string.Empty && lang != languages[0]) {
				temp = database.GetRow(ID).GetStringData(languages[0]);
			}
		} catch {
			Debug.Log("NOTFOUND : " + ID);
		}

		return temp;
	}

	public void SetLanguage(string newLang){
		ChangeLanguage(newLang, true);
	}

	public static void ChangeLanguage(string newLang, bool sendUpdate = true){
		// _language is always stored lowercase, so this runs on the first call or when the
		// requested code really changes.
		if(_language == "" || newLang.ToLower() != _language){
			if(languages.Contains(newLang.ToLower())){
				language = newLang.ToLower();
				
				if(sendUpdate){
					PlayerPrefs.SetString("Language", language);
					UpdateAllTranslations();
				}
			}
			else{
				if(_language == ""){
					ChangeLanguage("en", sendUpdate);
				}
				Debug.LogWarning("Trying to stablish an invalid language");
			}
		}
	}

	public static void UpdateAllTranslations(){
		// FindObjectsOfType skips inactive objects, so hidden screens are not refreshed here;
		// DontRequireReceiver lets objects without the method pass silently.
		Transform[] transforms = FindObjectsOfType<Transform>();
		foreach(Transform t in transforms) {
			t.SendMessage("UpdateTranslations", SendMessageOptions.DontRequireReceiver);
		}
	}

	public static string GetLanguage(SystemLanguage l){
		if(systemLanguages.Contains(l))
			return languages[systemLanguages.IndexOf(l)];
		else
			return languages[0];
	}
	
}
