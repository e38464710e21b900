// Settings, languages, side links and the window, dialogs, copy log and firewall link, through
// the example's scene.
using System;
using System.IO;
using System.Linq;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// S prefixes settings nodes, Options opens settings after the three-second start wait, and B
	/// is completed with a button index or a name such as Back to click a settings button.
	/// </summary>
	const string S = "Canvas/Popups/Settings/", Options = "wait 3\nclick Canvas/Options\n", B = "click " + S + "Buttons/";

	/// <summary>
	/// Reads the preferences file that a run left in the launcher directory, so it is called after
	/// Run has returned.
	/// </summary>
	static string Prefs(Launcher l) { return File.ReadAllText(Path.Combine(l.dir, "PlayerPrefs.txt")); }

	[Fact]
	public void RpcTogglesDependOnTheirParentAndAreReadBackOnTheNextStart()
	{
		using (var launcher = new Launcher())
		{
			// The four shows are the root menu, the submenu from button 1, that submenu after
			// clearing its button 1, and the same submenu after clearing its button 0. The second
			// run opens the submenu again to check that the cleared parent was saved.
			string[] s = Launcher.Screens(launcher.Run(Options + "show\n" + B + "1\nshow\n" + B + "1\nshow\n" + B + "0\nshow\n"));
			string[] next = Launcher.Screens(launcher.Run(Options + B + "1\nshow\n"));

			Assert.Contains(S + "Title: \"SETTINGS\"", s[0]);
			Assert.Contains(S + "Buttons/0/Tick [sprite Tick]", s[0]);
			Assert.Contains(S + "Title: \"DATA SHARED ON DISCORD\"", s[1]);
			Assert.Contains(S + "Buttons/2 [button]", s[1]);
			Assert.Contains(S + "Buttons/1/Tick [sprite Empty]", s[2]);
			Assert.Contains(S + "Buttons/2 [button, disabled]", s[2]);
			Assert.Contains(S + "Buttons/3 [button]", s[2]);
			// Clearing the parent toggle must disable all five dependants, including 3, which
			// stayed enabled when only button 1 was cleared.
			foreach (int i in new[] { 1, 2, 3, 4, 5 })
				Assert.Contains(S + "Buttons/" + i + " [button, disabled]", s[3]);
			Assert.Contains("DRPC_show=0", Prefs(launcher));
			Assert.Contains(S + "Buttons/0/Tick [sprite Empty]", next[0]);
			Assert.Contains(S + "Buttons/1 [button, disabled]", next[0]);
		}
	}

	[Fact]
	public void AutoRefreshTicksOnlyTheChosenPeriodAndCloseAfterPlayIsSaved()
	{
		using (var launcher = new Launcher())
		{
			// Button 4 opens the period list and 5 picks the last period there. Back returns to
			// the root, 3 opens another submenu and 1 turns close-after-play on. Index 5 is the
			// "Every 60 minute" label and is saved as AutoRefreshTime=60.
			string[] s = Launcher.Screens(launcher.Run(Options + B + "4\nshow\n" + B + "5\nshow\n" + B + "Back\n" + B + "3\n" + B + "1\nshow\n"));

			Assert.Equal(new[] { "Never", "Every minute", "Every 5 minute", "Every 10 minute", "Every 30 minute", "Every 60 minute" },
				Enumerable.Range(0, 6).Select(i => s[0].Split('\n').First(l => l.StartsWith(S + "Buttons/" + i + "/Text")).Split('"')[1]));
			Assert.Contains(S + "Buttons/3/Tick [sprite Tick]", s[0]);
			// Only one line on the whole screen may mention /Tick, so unchosen periods must not be
			// listed at all, not even with an empty sprite.
			Assert.Equal(new[] { S + "Buttons/5/Tick [sprite Tick]" }, s[1].Split('\n').Where(l => l.Contains("/Tick")));
			Assert.Contains(S + "Buttons/5 [button, disabled]", s[2]); // playing time: off with close after play
			Assert.Contains("AutoRefreshTime=60", Prefs(launcher));
			Assert.Contains("CloseAfterPlay=1", Prefs(launcher));
		}
	}

	[Fact]
	public void EscapeAndBackGoBackAMenuThenClose()
	{
		using (var launcher = new Launcher())
		{
			// Each Escape or Back is followed by a 0.1-second wait before show. Escape in the
			// period list goes up one level to settings, languages replaces settings, its Back
			// reopens settings, and Escape at the root closes every popup.
			string[] s = Launcher.Screens(launcher.Run(Options + B + "4\nkey Escape\nwait 0.1\nshow\n" + B + "2\nshow\nclick Canvas/Popups/Languages/Back\nwait 0.1\nshow\nkey Escape\nwait 0.1\nshow\n"));

			Assert.Contains(S + "Title: \"SETTINGS\"", s[0]);
			Assert.Contains("Canvas/Popups/Languages/Back/Text: \"Back\"", s[1]);
			Assert.DoesNotContain(S, s[1]);
			Assert.Contains(S + "Title: \"SETTINGS\"", s[2]);
			Assert.DoesNotContain("Canvas/Popups/", s[3]);
		}
	}

	[Fact]
	public void SelfUpdaterEntryShowsTheLauncherStateAndOpensTheUpdater()
	{
		using (var launcher = new Launcher())
		{
			// Sheet also works unchained. The newer version it seeds leaves the self-updater open
			// after start, and closing it uncovers settings, whose first entry shows the obsolete
			// icon and reopens the updater.
			launcher.Sheet("curVerNum.win", "Rentavex", "1.1.0");
			string[] s = Launcher.Screens(launcher.Run(Options + "click Canvas/Popups/SelfUpdater/Close\nwait 0.1\nshow\n" + B + "0\nshow\nclick Canvas/Popups/SelfUpdater/Close\nwait 0.1\nshow\n"));

			Assert.Contains(S + "Buttons/0/Tick [sprite Rentavex_Obsolete]", s[0]);
			Assert.Contains("Canvas/Popups/SelfUpdater/Update/Text: \"UPDATE\"", s[1]);
			Assert.DoesNotContain(S, s[1]);
			Assert.Contains(S + "Title: \"SETTINGS\"", s[2]);
		}
	}

	[Fact]
	public void AnonymousDataCheckMyOptionsEndsInTheErrorDialog()
	{
		using (var launcher = new Launcher())
		{
			// Button 5 swaps settings for a dialog. After its manage button, the second screen
			// must hold both the error description and the settings title.
			string[] s = Launcher.Screens(launcher.Run(Options + B + "5\nshow\nclick Canvas/Popups/Dialog/Buttons/dataSecurity_Manage\nwait 0.2\nshow\n"));

			Assert.Contains("Canvas/Popups/Dialog/Title: \"ANONYMOUS DATA\"", s[0]);
			Assert.Contains("Canvas/Popups/Dialog/Buttons/dataSecurity_Manage/Text: \"Check my options\"", s[0]);
			Assert.DoesNotContain(S, s[0]);
			Assert.Contains("Canvas/Popups/Dialog/Descr: \"An error has occurred while fetching the URL where you can manage your choices.\\nPlease try again later.\"", s[1]);
			Assert.Contains(S + "Title: \"SETTINGS\"", s[1]);
		}
	}

	[Fact]
	public void ChosenLanguageChangesEveryTextAndIsUsedOnTheNextStart()
	{
		using (var launcher = new Launcher())
		{
			// Opened from the main screen, the languages popup lists flags but has no Back, and
			// Escape closes it. Picking fr relabels the texts in the same run.
			string[] s = Launcher.Screens(launcher.Run("wait 3\nclick Canvas/Language\nshow\nkey Escape\nwait 0.1\nshow\nclick Canvas/Language\nclick Canvas/Popups/Languages/Flags/fr\nwait 0.1\nshow\n"));
			// This second run over the same directory must start in French from the saved
			// Language=fr, and its Website link opens a different address than the English one
			// expected in the side-links test.
			string output = launcher.Run("wait 3\nshow\nclick Canvas/Links/Website\n");

			Assert.Contains("Canvas/Popups/Languages/Flags/fr [sprite fr]", s[0]);
			Assert.DoesNotContain("Canvas/Popups/Languages/Back", s[0]);
			Assert.DoesNotContain("Canvas/Popups/", s[1]);
			foreach (string line in new[] { "Canvas/Language/Text: \"LANGUAGE\"", "Canvas/Game/Play/Text: \"PLAY\"", "Canvas/Links/Website/Text: \"WEBSITE\"", "Canvas/Game/Status: \"This game isn't installed" })
				Assert.Contains(line, s[1]);
			foreach (string line in new[] { "Canvas/Language/Text: \"LANGUE\"", "Canvas/Game/Play/Text: \"JOUER\"", "Canvas/Links/Website/Text: \"SITE WEB\"", "Canvas/Game/Status: \"Ce jeu n'est pas installé", "Canvas/Language/Images [sprite fr]" })
			{
				Assert.Contains(line, s[2]);
				Assert.Contains(line, Launcher.Screens(output)[0]);
			}
			Assert.DoesNotContain("Canvas/Popups/", s[2]);
			Assert.Contains("Language=fr", Prefs(launcher));
			Assert.Contains("OpenURL: http://www.fansite.example/game", output);
		}
	}

	[Fact]
	public void SideLinksOpenTheirPagesTheDiscordMenuAndTooltips()
	{
		using (var launcher = new Launcher().InstallGame("3.6.2"))
		{
			// Clicks the seven side links in order, then buttons 0 and 1 of the menu that the last
			// link opens, then the plugins tooltip, and finally the link in the dialog it raises.
			string output = launcher.Run("wait 3\n" + string.Concat("Changelog Website Forum Facebook Reddit Youtube Discord".Split(' ').Select(n => "click Canvas/Links/" + n + "\n"))
				+ "show\n" + B + "0\n" + B + "1\nclick Canvas/Game/Plugins/Tooltip\nshow\nclick Canvas/Popups/Dialog/Buttons/pluginsFolder_link\n");
			string[] s = Launcher.Screens(output);

			// Nine addresses in click order: six from the side links (the last link opens a menu
			// instead), two from that menu and one from the plugins dialog. Substring(9) drops the
			// "OpenURL: " prefix.
			Assert.Equal(new[] { "https://docs.google.com/document/d/EXAMPLE_CHANGELOG_DOC_ID/", "http://en.fansite.example/game", "http://forum.fansite.example/viewtopic.php?p=297482",
				"https://www.facebook.com/example.game", "https://www.reddit.com/r/example/comments/000000/fangames/", "https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_ID",
				"https://discord.com/invite/example", "https://discord.me/example_help", "https://discord.gg//EXAMPLE_PLUGINS_INVITE" },
				output.Split('\n').Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring(9).Trim()));
			Assert.Contains(S + "Title: \"DISCORD\"", s[0]);
			Assert.Contains(S + "Buttons/1/Text: \"IFSCL: Help - Fan server\"", s[0]);
			// The last link's tooltip must not be listed once its menu is open.
			Assert.DoesNotContain("Canvas/Links/Discord/Tooltip", s[0]);
			Assert.Contains("Canvas/Popups/Dialog/Descr: \"LyokoAPI allows you to use Plugins with IFSCL.", s[1]);
		}
	}
}

public class WindowTests
{
	/// <summary>
	/// Every quit attempt in these tests starts by clicking the window's close button.
	/// </summary>
	const string Close = "click Canvas/Window/Close\n";

	[Fact]
	public void QuitWhileDownloadingAsksEnterEscapeAndCancelStayQuitCancelsAndQuits()
	{
		using (var launcher = new Launcher())
		{
			// Throttles the game download so it is still running during every close attempt below.
			launcher.SlowDownload("IFSCL", "IFSCL.zip", launcher.zip, 60000);
			// Return, Escape and cancel must each dismiss the close dialog and leave the download
			// running; the fifth show is never reached because quit ends the run.
			string output = launcher.Run("wait 3\nclick Canvas/Game/Carrousel/Install\nwait 1\n" + Close + "show\nkey Return\nwait 0.1\nshow\n" + Close + "key Escape\nwait 0.1\nshow\n"
				+ Close + "click Canvas/Popups/Dialog/Buttons/cancel\nwait 0.1\nshow\n" + Close + "click Canvas/Popups/Dialog/Buttons/quit\nwait 1\nshow\n");
			string[] s = Launcher.Screens(output);

			Assert.Contains("Canvas/Popups/Dialog/Descr: \"A download is in progress.", s[0]);
			Assert.Contains("Canvas/Popups/Dialog/Buttons/quit/Text: \"Close\"", s[0]);
			Assert.Contains("Canvas/Popups/Dialog/Buttons/cancel/Text: \"Cancel\"", s[0]);
			foreach (string screen in s.Skip(1))
			{
				Assert.DoesNotContain("Canvas/Popups/", screen);
				Assert.Contains("Canvas/Game/Status: \"Downloading version", screen);
			}
			Assert.Equal(4, s.Length); // quit ended the run before the last show
			Assert.Contains("Application quit", output);
			// Quitting mid-download must leave no partial archive in the app folder.
			Assert.False(File.Exists(Path.Combine(launcher.dir, "app", "IFSCL.zip")));
		}
	}

	[Fact]
	public void QuitWhileInstallingAsksAndQuitRollsBack()
	{
		using (var launcher = new Launcher())
		{
			// The four-second wait after Install puts the close click in the installation phase,
			// which the dialog text checked below confirms.
			string output = launcher.Run("wait 3\nclick Canvas/Game/Carrousel/Install\nwait 4\n" + Close + "show\nclick Canvas/Popups/Dialog/Buttons/quit\nwait 1\n");

			Assert.Contains("Canvas/Popups/Dialog/Descr: \"An installation is in progress.", Launcher.Screens(output)[0]);
			Assert.Contains("Application quit", output);
			// The rollback must leave the app folder completely empty.
			Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(launcher.dir, "app")));
		}
	}

	[Fact]
	public void WindowMinimizesDragsRefreshesOnFocusAndF5AndCloseQuits()
	{
		using (var launcher = new Launcher())
		{
			// The script minimizes, drags the bar by (100, -40), loses focus and shows. It then
			// regains focus, presses F5 and shows, and closes two seconds later.
			string output = launcher.Run("wait 3\nclick Canvas/Window/Minimize\ndrag Canvas/Window/Bar 100 -40\nfocus off\nshow\nfocus on\nkey F5\nshow\nwait 2\n" + Close + "show\n");
			string[] s = Launcher.Screens(output);
			string[] window = output.Split('\n').Where(l => l.StartsWith("window: ")).Select(l => l.Trim()).ToArray();

			// The window lines in order: the starting style and placement, minimized, the dragged
			// position with x moved from 448 to 498 and y from 300 to 320, and then the style and
			// placement again after focus returns.
			Assert.Equal(new[] { "window: style 1", "window: at 448,300 size 1024x480", "window: minimized", "window: at 498,320 size 1024x480",
				"window: style 1", "window: at 498,320 size 1024x480" }, window);
			// The background is 18,18,18 while unfocused and 53,53,53 after focus returns, when F5
			// has restarted data retrieval.
			Assert.Contains("Canvas/Window/Background [colour RGBA(18, 18, 18, 255)]", s[0]);
			Assert.Contains("Canvas/Window/Background [colour RGBA(53, 53, 53, 255)]", s[1]);
			Assert.Contains("Canvas/Game/Status: \"Retrieving data\"", s[1]);
			// Exactly two version requests succeed in the run: one at start and one after focus
			// returns and F5 is pressed.
			Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("[Log] getOnlineVersionNumber response code: 200")));
			Assert.Equal(2, s.Length); // close quit before the last show
			Assert.Contains("Application quit", output);
		}
	}

	[Fact]
	public void KonamiCodeCopiesTheLogAndSaysSo()
	{
		using (var launcher = new Launcher(serve: false))
		{
			string konami = "UpArrow UpArrow DownArrow DownArrow LeftArrow RightArrow LeftArrow RightArrow B A";
			// First sends a broken sequence whose last two keys are replaced by A, then sends the
			// full sequence, so only the complete code should copy the log.
			string output = launcher.Run("wait 0.5\n" + string.Concat((konami.Replace(" B A", " A ") + konami).Split(' ').Select(k => "key " + k + "\n")) + "wait 0.1\nshow\nclick Canvas/Popups/Dialog/Buttons/ok\nshow\n");
			string[] s = Launcher.Screens(output);

			// Lines starting "Clipboard: 0 " are ignored; exactly one other clipboard line must
			// appear.
			Assert.Single(output.Split('\n'), l => l.StartsWith("Clipboard: ") && !l.StartsWith("Clipboard: 0 "));
			Assert.Contains("Canvas/Popups/Dialog/Descr: \"<u>LOG COPIED TO CLIPBOARD</u>", s[0]);
			Assert.DoesNotContain("Canvas/Popups/", s[1]);
		}
	}

	[Fact]
	public void FirewallLinkInTheNoConnectionTextOpensItsWarning()
	{
		using (var launcher = new Launcher(serve: false))
		{
			// With no server, clicking the status text hits its firewall link, and Return
			// dismisses the warning that opens.
			string[] s = Launcher.Screens(launcher.Run("wait 3\nclick Canvas/Game/Status\nshow\nkey Return\nwait 0.1\nshow\n"));

			Assert.Contains("Canvas/Popups/Dialog/Descr: \"The Rentavex Launcher can't stablish a connection to the Internet.", s[0]);
			Assert.Contains("Canvas/Popups/Dialog/Buttons/ok [button]", s[0]);
			Assert.DoesNotContain("Canvas/Popups/", s[1]);
		}
	}
}
