using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class DiscordTests
{
	/// <summary>
	/// W is the widget's path in the screen dumps and C the scroll content inside its body, so W +
	/// "Header" or C + "Members/Odd/Game" spell the exact paths the assertions look for.
	/// </summary>
	const string W = "Canvas/DiscordWidget/", C = W + "BodyGroup/Body/Scroll View/Content/";
	/// <summary>
	/// The presence line expected whenever nothing is downloading: no state, start and end both 0,
	/// and an empty small image and text.
	/// </summary>
	const string Idle = "Discord presence: details=\"Rentavex Launcher 1.0.0\" state=\"\" start=0 end=0 large=rentavex (\"Rentavex Launcher 1.0.0\") small= (\"\")";

	/// <summary>
	/// Splits on \n and trims a trailing \r so that lines with either line ending compare equal,
	/// then keeps only the presence lines, in their printed order.
	/// </summary>
	internal static string[] Presences(string output) { return output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("Discord presence: ")).ToArray(); }

	[Fact]
	public void WidgetHeaderSlidesUpLoadsTheServerJoinsRefreshesAndSlidesDown()
	{
		using (var launcher = new Launcher())
		{
			// Five shows give five screens: screens[0] before the header is clicked, [1] 3 s after
			// it opens, [2] right after Join and Refresh with no wait, [3] 2 s later once
			// reloaded, and [4] 1 s after the header is clicked again.
			string output = launcher.Run("show\nclick " + W + "Header\nwait 3\nshow\nclick " + W + "BodyGroup/Join\nclick " + W + "BodyGroup/Refresh\nshow\nwait 2\nshow\nclick " + W + "Header\nwait 1\nshow\n");
			string[] screens = Launcher.Screens(output);

			Assert.DoesNotContain(W + "Header/Text", screens[0]);
			string open = screens[1];
			foreach (string line in new[] {
				W + "Header/Text: \"<b>IFSCL Stand-in Server</b> server\"",
				C + "ChannelsHeader: \"VOICE CHANNELS\"",
				C + "Channels/Factory/Users/ulrich_s/Name: \"Ulrich\"",
				C + "MembersHeader: \"<b>5</b> MEMBERS ONLINE\"",
				C + "Members/Aelita/Avatar [sprite ]",
				C + "Members/Aelita/Status [colour RGBA(67, 181, 129, 255)]",
				C + "Members/Aelita/Game: \"Playing IFSCL\"",
				C + "Members/Odd/Status [colour RGBA(250, 166, 26, 255)]",
				C + "Members/Odd/Game: \"Listening to Spotify\"",
				C + "Members/ulrich_s/Name: \"Ulrich\"",
				C + "Members/ulrich_s/Status [colour RGBA(240, 71, 71, 255)]",
				C + "Members/SuperCalculator/Bot: \"BOT\"",
				C + "Members/SuperCalculator/Game: \"Rentavex Launcher\"",
				W + "BodyGroup/Footer: \"Join us on Discord!\"",
				W + "BodyGroup/Join/Text: \"Join\"" })
				Assert.Contains(line, open);
			// Voice channels must be printed in the order Lobby, Factory, Tower of Babel, compared
			// by where their Name lines first appear in the dump.
			Assert.True(open.IndexOf("Channels/Lobby/Name") < open.IndexOf("Channels/Factory/Name") && open.IndexOf("Channels/Factory/Name") < open.IndexOf("Channels/Tower of Babel/Name"));
			Assert.DoesNotContain(C + "Members/ulrich_s/Avatar", open); // its avatar URL answers 404
			Assert.DoesNotContain(C + "Members/Yumi/Game", open);
			Assert.DoesNotContain(C + "Members/Aelita/Bot", open);
			Assert.Contains("OpenURL: https://discord.com/invite/example", output);
			// Refresh empties the widget and loads it again.
			Assert.DoesNotContain(C + "Members/", screens[2]);
			Assert.Contains(W + "BodyGroup/Loading [sprite 00]", screens[2]);
			// The reloaded screen must match the first opened one line for line, so a refresh has
			// to rebuild exactly the same widget.
			Assert.Equal(open, screens[3]);
			Assert.DoesNotContain("VOICE CHANNELS", screens[4]);
			// (.|\n)* lets the match span lines, so the slide up to y 300 must be printed before
			// the slide back to 0.
			Assert.Matches("tween: Canvas/DiscordWidget moved to \\(0, 300, 0\\)(.|\\n)*tween: Canvas/DiscordWidget moved to \\(0, 0, 0\\)", output);
		}
	}

	[Fact]
	public void WidgetTextsFollowTheChosenLanguage()
	{
		using (var launcher = new Launcher())
		{
			// The only show comes after French is picked from the flags popup, with the widget
			// already open and loaded.
			string screen = Launcher.Screens(launcher.Run("click " + W + "Header\nwait 3\nclick Canvas/Language\nclick Canvas/Popups/Languages/Flags/fr\nshow\n"))[0];

			Assert.Contains(W + "Header/Text: \"Serveur <b>IFSCL Stand-in Server</b>\"", screen);
			Assert.Contains(C + "ChannelsHeader: \"SALONS AUDIOS\"", screen);
			Assert.Contains(C + "MembersHeader: \"<b>5</b> MEMBRES EN LIGNE\"", screen);
			Assert.Contains(C + "Members/Aelita/Game: \"Joue à IFSCL\"", screen);
			Assert.Contains(C + "Members/Odd/Game: \"Écoute Spotify\"", screen);
			Assert.Contains(W + "BodyGroup/Join/Text: \"Rejoindre\"", screen);
		}
	}

	[Fact]
	public void WidgetShowsTheErrorImageOnAnHttpErrorAndWhenDisabled()
	{
		using (var launcher = new Launcher())
		{
			// Only disabled.json is written by this test, into the folder the local server serves,
			// with an error code and message as its body.
			File.WriteAllText(Path.Combine(launcher.online, "disabled.json"), "{\"code\": 50004, \"message\": \"Widget Disabled\"}");
			foreach (string file in new[] { "missing.json", "disabled.json" })
			{
				// Points the widget at each file in turn on the local server's port; the same
				// launcher is run once per file and each run's first screen is checked.
				launcher.Pref("WidgetLink", "http://127.0.0.1:" + launcher.port + "/" + file);
				string screen = Launcher.Screens(launcher.Run("click " + W + "Header\nwait 3\nshow\n"))[0];

				Assert.Contains(W + "BodyGroup/Loading [sprite DiscordWidgetError]", screen);
				Assert.Contains(W + "BodyGroup/Join [button, disabled]", screen);
				Assert.DoesNotContain(W + "Header/Text", screen);
				Assert.DoesNotContain("VOICE CHANNELS", screen);
			}
		}
	}

	[Fact]
	public void PresenceShowsTheLauncherThenTheDownloadWithTimeLeftThenTheInstall()
	{
		using (var launcher = new Launcher())
		{
			// The download is served slowly enough that presences are printed while it is still in
			// progress.
			string[] presences = Presences(launcher.SlowDownload("IFSCL", "IFSCL.zip", launcher.zip, 1500).Run("wait 3\nclick Canvas/Game/Carrousel/Install\nwait 5\n"));

			Assert.Equal(Idle, presences[0]);
			// Needs a two-digit percentage from 10 to 99 and a nonzero end time, and \1 ties the
			// small text to the state: state="42% completed" only matches with small=downloading
			// ("42%").
			Assert.Contains(presences, p => Regex.IsMatch(p, "^Discord presence: details=\"Downloading IFSCL 3.6.2\" state=\"([1-9]\\d)% completed\" start=0 end=[1-9]\\d+ large=ifscl_36x \\(\"Downloading IFSCL 3.6.2\"\\) small=downloading \\(\"\\1%\"\\)$"));
			Assert.StartsWith("Discord presence: details=\"Installing IFSCL 3.6.2\" state=\"", presences.Last());
		}
	}

	[Fact]
	public void DownloadSettingsHideTheDownloadOrItsDetails()
	{
		using (var launcher = new Launcher())
		{
			// Downloads off in the Discord RPC menu: its details toggle goes off and is disabled, as is the
			// playing time's with "close after play" on; the download is not shown.
			launcher.Pref("CloseAfterPlay", "1");
			string output = launcher.SlowDownload("IFSCL", "IFSCL.zip", launcher.zip, 1500).Run("wait 3\nclick Canvas/Options\nclick Canvas/Popups/Settings/Buttons/1\nclick Canvas/Popups/Settings/Buttons/1\nshow\nclick Canvas/Popups/Settings/Close\nclick Canvas/Game/Carrousel/Install\nwait 3\n");
			string screen = Launcher.Screens(output)[0];
			Assert.Contains("Canvas/Popups/Settings/Buttons/2 [button, disabled]", screen);
			Assert.Contains("Canvas/Popups/Settings/Buttons/2/Tick [sprite Empty]", screen);
			Assert.Contains("Canvas/Popups/Settings/Buttons/5 [button, disabled]", screen);
			Assert.Contains("Canvas/Popups/Settings/Buttons/5/Tick [sprite Empty]", screen);
			Assert.Contains("Starting download", output);
			// Only the idle presence is printed, even though the download starts.
			Assert.Equal(new[] { Idle }, Presences(output));

			// Download details off: the download without its percentage and time left.
			string[] presences = Presences(launcher.Pref("CloseAfterPlay", "0").Pref("DRPC_dispDownInfo", "0").Run("wait 3\nclick Canvas/Game/Carrousel/Install\nwait 3\n"));
			Assert.Equal(new[] { Idle, "Discord presence: details=\"Downloading IFSCL 3.6.2\" state=\" completed\" start=0 end=0 large=ifscl_36x (\"Downloading IFSCL 3.6.2\") small=downloading (\"\")" }, presences.Take(2));
			// With details off, no presence may show a percentage or a nonzero end time.
			Assert.DoesNotContain(presences, p => p.Contains("%") || !p.Contains(" end=0 "));
		}
	}

	[Fact]
	public void RichPresenceTurnedOffShowsNothingAndStaysOff()
	{
		using (var launcher = new Launcher())
		{
			string output = launcher.Run("wait 3\nclick Canvas/Options\nclick Canvas/Popups/Settings/Buttons/1\nclick Canvas/Popups/Settings/Buttons/0\nclick Canvas/Popups/Settings/Close\nclick Canvas/Game/Carrousel/Install\nwait 1\n");
			Assert.Contains("Starting download", output);
			Assert.Equal(new[] { Idle }, Presences(output));

			// A fresh run prints no presence at all, so the setting is kept between runs.
			Assert.Empty(Presences(launcher.Run("wait 2\n")));
		}
	}
}
