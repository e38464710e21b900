/*
 * Fills one member row: display name, role or bot color, status dot, current game line and avatar
 * image. Setup stores the member and applies everything, SetAvatar downloads the image, and
 * CheckAvatar lets the controller retry that download when the panel reopens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;

[System.Serializable]
public class DiscordWidgetMemberUI : MonoBehaviour
{
	/// <summary>
	/// Lists of member IDs for role colors; the entries are stored encoded.
	/// </summary>
	private static List<string> gameCreator = new List<string>(new string[]{Decrypt.Destlit("<?#!%*\u000E9/?w<\u001A$m37)")});
	private static List<string> superTester = new List<string>(new string[]{Decrypt.Destlit("<?#!%*\u000E9/?w<\u001A$m37)"), Decrypt.Destlit("<;/ +-\t=/8v4\u001C-`:2\"")});
	private static List<string> moderator = new List<string>(new string[]{Decrypt.Destlit("<?#!%*\u000E9/?w<\u001A$m37)"), Decrypt.Destlit("<;/ +-\t=/8v4\u001C-`:2\""), Decrypt.Destlit("?=)--.\u00069$0u0\u001A%i77("), Decrypt.Destlit(":3.!-'\u000E>\"=v6\u001B-a54(")});

	public Image profilePic;
	public Image status;
	public Text name;
	public GameObject botSign;

	public TMP_Text game;

	DiscordWidgetMembers memberData;
	bool avatarSet = false;

	public void Setup(DiscordWidgetMembers _memberData)
	{
		StopAllCoroutines();
		memberData = _memberData;

		// The nickname wins over the username when present.
		name.text = string.IsNullOrEmpty(memberData.nick) ? memberData.username : memberData.nick;

		// Applied from lowest to highest rank, so later matches overwrite earlier ones. An ID
		// found in all three lists ends orange, and the bot flag overrides all of them.
		if(moderator.Contains(memberData.id)) name.color = new Color32(52,152,219,255);
		if(superTester.Contains(memberData.id)) name.color = new Color32(46,204,113,255);
		if(gameCreator.Contains(memberData.id)) name.color = new Color32(230,126,34,255);
		if(memberData.bot)
		{
			botSign.SetActive(true);
			name.color = new Color32(32,102,148,255);
		}
		else
		{
			botSign.SetActive(false);
		}
		UpdateTranslations();

		// Any other status value leaves the status dot's existing color unchanged.
		switch(memberData.status)
		{
			case "online":
				status.color = new Color32(67,181,129,255);
				break;
			case "idle":
				status.color = new Color32(250,166,26,255);
				break;
			case "dnd":
				status.color = new Color32(240,71,71,255);
				break;
		}

		StartCoroutine(SetAvatar(memberData.avatar_url));
	}

	public IEnumerator SetAvatar(string fromURL)
	{
		// Any failure exits silently with avatarSet still false, so CheckAvatar will try again.
		if(string.IsNullOrEmpty(fromURL)) yield break;
		
		UnityWebRequest www = new UnityWebRequest(fromURL);
		www.downloadHandler = new DownloadHandlerTexture();
		www.SendWebRequest();
		yield return new WaitUntil(() => www.isDone);
		if(www.responseCode != 200)
		{
			yield break;
		}
		if(!string.IsNullOrEmpty(www.error))
		{
			yield break;
		}

		Texture2D newProfilePic = ((DownloadHandlerTexture)www.downloadHandler).texture;
		// Uses the whole texture with a centered pivot.
		profilePic.sprite = Sprite.Create(newProfilePic, new Rect(0.0f, 0.0f, newProfilePic.width, newProfilePic.height), new Vector2(0.5f, 0.5f));

		avatarSet = true;
	}

	public void UpdateTranslations()
	{
		// An empty game name hides the line. Bots show the name as is, while people get a
		// localized "playing" template, or "listening" for one specific name.
		if(memberData.game.name == "")
		{
			game.gameObject.SetActive(false);
			return;
		}
		else
		{
			game.gameObject.SetActive(true);
		}
		if(memberData.bot)
		{
			game.text = memberData.game.name;
		}
		else
		{
			game.text = 
				(memberData.game.name == "Spotify" ?
				 Localization.getDiscordWidget("listening", "").Replace("{name}", memberData.game.name) :
				 Localization.getDiscordWidget("playing", "").Replace("{name}", memberData.game.name)
				);
		}
		// One specific game name also gets its own highlight color; other names keep the existing
		// color.
		if(memberData.game.name == "Rentavex Launcher") game.color = new Color32(243,130,0,255);
	}

	public void CheckAvatar()
	{
		if(avatarSet == false)
			StartCoroutine(SetAvatar(memberData.avatar_url));
	}
}
