// Launcher scripts on the stand-in player: Awake when a scene loads, Start before the first Update,
// Update every frame, and a coroutine waiting on a web request.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class EngineTests
{
	/// <summary>
	/// Builds a child of parent that holds a Button, with a child named "Text" carrying a Text
	/// component, so each carrousel button has a label under it.
	/// </summary>
	static Button NewButton(string name, GameObject parent)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		new GameObject("Text").transform.SetParent(go.transform);
		go.transform.GetChild(0).gameObject.AddComponent<Text>();
		return go.AddComponent<Button>();
	}

	[Fact]
	public void TheCarrouselWakesHiddenAndCyclesItsEnabledActions()
	{
		GameObject root = null;
		OptionsCarrousel c = null;
		// The components are added inside LoadScene so that Awake runs as it does on a scene load,
		// and the first assertion relies on that Awake having hidden every child.
		StandInPlayer.LoadScene(() =>
		{
			root = new GameObject("carrousel");
			c = root.AddComponent<OptionsCarrousel>();
			c.Previous = NewButton("Previous", root);
			c.Next = NewButton("Next", root);
			c.Install = NewButton("Install", root);
			c.Update = NewButton("Update", root);
			c.Repair = NewButton("Repair", root);
			c.Uninstall = NewButton("Uninstall", root);
			c.Cancel = NewButton("Cancel", root);
		});
		try
		{
			// Gives the names of root's direct children that are themselves active, in child
			// order, which is the order NewButton created them in.
			Func<string[]> shown = () => root.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
			Assert.Empty(shown());

			// With Install and Repair both enabled, the carrousel shows Previous, Next and one
			// action; ShowNext steps to the next enabled action and wraps from Repair back to
			// Install.
			c.SwitchInstall(true);
			c.SwitchRepair(true);
			Assert.Equal(new[] { "Previous", "Next", "Install" }, shown());
			c.ShowNext();
			Assert.Equal(new[] { "Previous", "Next", "Repair" }, shown());
			c.ShowNext();
			Assert.Equal(new[] { "Previous", "Next", "Install" }, shown());
			// Enabling UNINSTALL through Set makes Uninstall the action shown in place of Install.
			c.Set(OptionsCarrousel.UNINSTALL, true);
			Assert.Equal(new[] { "Previous", "Next", "Uninstall" }, shown());
		}
		finally { UnityEngine.Object.DestroyImmediate(root); }
	}

	[Fact]
	public void StatusTextStartsThenFollowsTheManagerEachFrame()
	{
		// The expected texts are the English ones, so the language is set first, without saving
		// the choice.
		Localization.ChangeLanguage("en", false);
		var managerObject = new GameObject("manager");
		// The manager object is inactive and the test writes its state directly; each Frame lets
		// the text controller read that state.
		managerObject.SetActive(false);
		var manager = managerObject.AddComponent<UpdaterManager>();
		var textObject = new GameObject("status");
		var text = textObject.AddComponent<TextMeshProUGUI>();
		try
		{
			textObject.AddComponent<UpdaterTextController>().linkedManager = manager;
			manager.state = UpdaterManager.State.Connecting;
			// A single Frame already gives the Connecting text, so the controller's first frame
			// sets the text without needing a second one.
			StandInPlayer.Frame();
			Assert.Equal("Retrieving data", text.text);
			manager.state = UpdaterManager.State.Unavailable;
			StandInPlayer.Frame();
			Assert.Equal("This game is not available for your computer at the moment", text.text);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(textObject);
			UnityEngine.Object.DestroyImmediate(managerObject);
		}
	}

	[Fact]
	public void AMembersAvatarCoroutineWaitsForTheRequestThenSetsTheSprite()
	{
		// A unique temp name keeps repeated runs apart; finally deletes the file.
		string png = Path.Combine(Path.GetTempPath(), "avatar-" + Guid.NewGuid().ToString("N") + ".png");
		File.WriteAllBytes(png, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 2, 0, 0, 0, 3 });
		var go = new GameObject("member");
		try
		{
			var member = go.AddComponent<DiscordWidgetMemberUI>();
			member.profilePic = go.AddComponent<Image>();
			// The file's URI is passed as the URL, so the request reads the local file.
			member.StartCoroutine(member.SetAvatar(new Uri(png).AbsoluteUri));
			var watch = Stopwatch.StartNew();
			// Frames are run until the sprite appears or five seconds pass, and the short sleep
			// gives the request time between frames.
			while (member.profilePic.sprite == null && watch.Elapsed.TotalSeconds < 5)
			{
				StandInPlayer.Frame();
				System.Threading.Thread.Sleep(10);
			}
			// If the loop timed out, sprite is still null and this line throws rather than
			// comparing widths.
			Assert.Equal(2f, member.profilePic.sprite.rect.width);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(go);
			File.Delete(png);
		}
	}
}
