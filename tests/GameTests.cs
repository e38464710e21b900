// The game panel through the example's scene: state text and carrousel, install/update with the
// zip password, cancels with rollback, uninstall, play, folder buttons and the trailer.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class GameTests
{
	const string Plugins = "IFSCLLyokoAPI_UserFile~"; // app/IFSCL/IFSCL + the hidden part (empty) + this

	/// <summary>
	/// Takes the quoted text after the Status path on a screen; when there is no status line, the
	/// failed match's group value is "", so the assertion compares against an empty string.
	/// </summary>
	static string Status(string screen) => Regex.Match(screen, "Canvas/Game/Status: \"(.*)\"").Groups[1].Value;
	static string Action(string screen)
	{
		// Only the action buttons are matched, not Previous or Next, so the result is the one
		// action the carrousel shows, or "none" when it shows no action.
		Match m = Regex.Match(screen, @"Carrousel/(Install|Update|Repair|Uninstall|Cancel) \[button");
		return m.Success ? m.Groups[1].Value : "none";
	}
	/// <summary>
	/// version.txt holds one version part per line, as InstallGame writes it, so replacing the
	/// newlines with dots gives back text such as "3.6.1".
	/// </summary>
	static string Version(Launcher l) => File.ReadAllText(Path.Combine(l.gamePath, "IFSCL", "version.txt")).Replace("\n", ".");

	// The game zip with entries added by add, under its password.
	static byte[] GameZipWith(Launcher l, Action<Ionic.Zip.ZipFile> add)
	{
		var ms = new MemoryStream();
		// The served zip is read, the password is set before add so that added entries are saved
		// under it too, and the result goes to memory, leaving the served file as it was.
		using (var zip = Ionic.Zip.ZipFile.Read(Path.Combine(l.online, "IFSCL.zip")))
		{
			zip.Password = "xana";
			add(zip);
			zip.Save(ms);
		}
		return ms.ToArray();
	}

	// The game zip with 1.2 MB of incompressible padding, so its size and progress show.
	static byte[] PaddedZip(Launcher l)
	{
		// 1258291 is 1.2 × 1048576 rounded down, so the launcher reports 1.2 MB. Random bytes from
		// seed 1 hardly compress, so the zip keeps that size, and every run gets the same bytes.
		var pad = new byte[1258291];
		new Random(1).NextBytes(pad);
		return GameZipWith(l, zip => zip.AddEntry("IFSCL/pad.bin", pad));
	}

	/// <summary>
	/// Each case gives the installed version (null for no game in the sheet), the expected status,
	/// and the action shown on three screens: at start, after Next, and after Previous.
	/// </summary>
	[Theory]
	[InlineData("3.6.2", @"Your game is updated to the latest version\nInstalled version: 3.6.2", "Uninstall Repair Uninstall")]
	[InlineData("3.6.1", @"You're not running the latest version\nCurrent: 3.6.1 → Latest: 3.6.2 (1.2 MB)", "Update Uninstall Update")]
	[InlineData("3.7.0", @"You're using an unpublished version of the game\n[3.7.0]", "Uninstall Repair Uninstall")]
	[InlineData(null, "This game is not available for your computer at the moment", "none none none")]
	public void StatusAndCarrouselFollowTheSheetAndTheDisk(string installed, string status, string actions)
	{
		using (var launcher = new Launcher())
		{
			// big.zip is 1258291 zero bytes, and the URL row points at it, so the Update case
			// shows the download size as 1.2 MB.
			File.WriteAllBytes(Path.Combine(launcher.online, "big.zip"), new byte[1258291]);
			launcher.Sheet("URL.win", "IFSCL", "http://127.0.0.1:" + launcher.port + "/big.zip");
			// Blanking the version, URL, trailer and override rows takes the game out of the
			// sheet, which gives the unavailable status and no actions.
			if (installed == null) // no game in the sheet
				foreach (string row in new[] { "curVerNum.win", "URL.win", "trailerID", "overrideListID" }) launcher.Sheet(row, "IFSCL", "");
			else
				launcher.InstallGame(installed);
			// The three-second wait lets the launcher fetch the sheet before the first show. The
			// second and third screens come after stepping the carrousel forward and then back.
			string[] screens = Launcher.Screens(launcher.Run("wait 3\nshow\nclick Canvas/Game/Carrousel/Next\nshow\nclick Canvas/Game/Carrousel/Previous\nshow\n"));

			Assert.Equal(status, Status(screens[0]));
			// For 3.6.2, Next moves from Uninstall to Repair and Previous comes back. For 3.6.1
			// the carrousel steps between Update and Uninstall.
			Assert.Equal(actions, string.Join(" ", Array.ConvertAll(screens, Action)));
			Assert.Equal(installed != null, screens[0].Contains("Canvas/Game/Trailer [button]")); // only with a trailer ID
			// The Folder button is disabled when no game is installed.
			Assert.Contains(installed == null ? "Folder [button, disabled]" : "Folder [button]", screens[0]);
		}
	}

	[Fact]
	public void InstallShowsTheSizeDownloadsWithProgressAsksThePasswordAgainWhenWrongAndUnzips()
	{
		using (var launcher = new Launcher())
		{
			// The padded zip is sent in two halves with a 1.8-second pause between them. One
			// second after the Install click, the download therefore stands at 50%, that is 0.6 of
			// 1.2 MB.
			launcher.SlowDownload("IFSCL", "IFSCL.zip", PaddedZip(launcher), 1800);
			// Screens in order: before installing; one second into the download; after the
			// download, when the password popup is up; after a wrong password; after the right
			// one; and after the F5 key.
			string output = launcher.Run("wait 3\nshow\nclick Canvas/Game/Carrousel/Install\nwait 1\nshow\nwait 4.5\nshow\n" +
				"type Canvas/Popups/Password/Field swordfish\nclick Canvas/Popups/Password/OK\nwait 0.5\nshow\n" +
				"type Canvas/Popups/Password/Field xana\nclick Canvas/Popups/Password/OK\nwait 1\nshow\nkey F5\nwait 1.5\nshow\n");
			string[] screens = Launcher.Screens(output);

			Assert.Equal(@"This game isn't installed in your computer\nDo you wish to install it? (1.2 MB)", Status(screens[0]));
			Assert.Equal("Install", Action(screens[0]));
			Assert.Contains("Canvas/Game/Folder [button, disabled]", screens[0]);
			// Only the start of the remaining time is checked, because the seconds depend on
			// timing.
			Assert.StartsWith("Downloading version 3.6.2: <mspace=10>50</mspace>%, <mspace=10>0.6</mspace> MB / <mspace=10>1.2</mspace> MB (<mspace=10>00</mspace>:<mspace=10>0", Status(screens[1]));
			Assert.Equal("Cancel", Action(screens[1]));
			Assert.Contains("Canvas/Game/Folder [button, disabled]", screens[1]);
			Assert.StartsWith("Installation in progress (3.6.2).", Status(screens[2]));
			Assert.Contains("Canvas/Game/Plugins [button, disabled]", screens[2]);
			Assert.Contains("Canvas/Popups/Password/Prompt: \"PASSWORD REQUIRED\"", screens[2]);
			// The mismatch line is absent until a wrong password has been sent.
			Assert.DoesNotContain("Password/Check", screens[2]);
			Assert.Contains("Canvas/Popups/Password/Check: \"Password mismatch\"", screens[3]);
			Assert.Equal("Installation finished (3.6.2)", Status(screens[4]));
			Assert.DoesNotContain("Canvas/Popups/Password", screens[4]);
			Assert.Equal(@"Your game is updated to the latest version\nInstalled version: 3.6.2", Status(screens[5]));
			Assert.True(File.Exists(Path.Combine(launcher.gamePath, "IFSCL.exe")));
			// After unzipping, the downloaded zip is no longer in app.
			Assert.False(File.Exists(Path.Combine(launcher.dir, "app", "IFSCL.zip")));
		}
	}

	[Fact]
	public void UpdateKeepsThePluginsFolder()
	{
		using (var launcher = new Launcher())
		{
			launcher.InstallGame("3.6.1");
			// A file inside the plugins folder has to keep its content through the update, while
			// version.txt changes to the new version.
			Directory.CreateDirectory(Path.Combine(launcher.gamePath, Plugins));
			File.WriteAllText(Path.Combine(launcher.gamePath, Plugins, "mod.dll"), "mod");
			// No screen is taken during the download. Three seconds after the Update click the
			// password popup is expected, and the screen is taken one second after the password is
			// sent.
			string[] screens = Launcher.Screens(launcher.Run("wait 3\nclick Canvas/Game/Carrousel/Update\nwait 3\n" +
				"type Canvas/Popups/Password/Field xana\nclick Canvas/Popups/Password/OK\nwait 1\nshow\n"));

			Assert.Equal("Installation finished (3.6.2)", Status(screens[0]));
			Assert.Equal("3.6.2", Version(launcher));
			Assert.Equal("mod", File.ReadAllText(Path.Combine(launcher.gamePath, Plugins, "mod.dll")));
			// No gamePath_old folder is left once the update has finished.
			Assert.False(Directory.Exists(launcher.gamePath + "_old"));
		}
	}

	[Fact]
	public void CancellingADownloadOrAnInstallAsksThenRollsBack()
	{
		using (var launcher = new Launcher())
		{
			launcher.InstallGame("3.6.1");
			// The first cancel comes right after Update, during the download, and yes confirms it.
			// The second run is cancelled at the password prompt by closing it, which asks the
			// same confirmation with install-stage text.
			string[] screens = Launcher.Screens(launcher.Run("wait 3\nclick Canvas/Game/Carrousel/Update\nclick Canvas/Game/Carrousel/Cancel\nshow\n" +
				"click Canvas/Popups/Dialog/Buttons/yes\nwait 2.5\nshow\n" +
				"click Canvas/Game/Carrousel/Update\nwait 3\nclick Canvas/Popups/Password/Close\nshow\nclick Canvas/Popups/Dialog/Buttons/yes\nwait 1\nshow\n"));

			Assert.StartsWith("Downloading version 3.6.2", Status(screens[0]));
			Assert.Contains("Canvas/Popups/Dialog/Descr: \"All downloaded data will be lost.\\nHowever, you will keep", screens[0]);
			// A cancelled download returns to the outdated status, and no popup is left.
			Assert.StartsWith("You're not running the latest version", Status(screens[1]));
			Assert.DoesNotContain("Canvas/Popups/", screens[1]);
			Assert.StartsWith("Installation in progress", Status(screens[2]));
			Assert.Contains("Canvas/Popups/Dialog/Descr: \"All downloaded data will be lost.\\nThe previously installed version should be restored", screens[2]);
			Assert.Equal(@"You're not running the latest version\nCurrent: 3.6.1 → Latest: 3.6.2", Status(screens[3]));
			Assert.DoesNotContain("Canvas/Popups/", screens[3]);
			// After the cancelled install, version.txt is 3.6.1 again and neither IFSCL.exe nor
			// the zip is left behind.
			Assert.Equal("3.6.1", Version(launcher));
			Assert.False(File.Exists(Path.Combine(launcher.gamePath, "IFSCL.exe")));
			Assert.False(File.Exists(Path.Combine(launcher.dir, "app", "IFSCL.zip")));
		}
	}

	[Fact]
	public void CancellingWhileUnzippingStopsTheUnzipBeforeRollingBack()
	{
		using (var launcher = new Launcher())
		{
			// 4000 entries of 2048 bytes each make unzipping last long enough to cancel during it.
			// The result replaces the served IFSCL.zip before InstallGame sets up 3.6.1.
			byte[] big = GameZipWith(launcher, zip => { for (int i = 0; i < 4000; i++) zip.AddEntry("IFSCL/data/" + i + ".bin", new byte[2048]); });
			File.WriteAllBytes(Path.Combine(launcher.online, "IFSCL.zip"), big);
			launcher.InstallGame("3.6.1");
			string[] screens = Launcher.Screens(launcher.Run("wait 3\nclick Canvas/Game/Carrousel/Update\nwait 4\n" +
				"type Canvas/Popups/Password/Field xana\nclick Canvas/Popups/Password/OK\nwait 1\nshow\nclick Canvas/Game/Carrousel/Cancel\nclick Canvas/Popups/Dialog/Buttons/yes\nwait 3\nshow\n"));

			Assert.DoesNotContain("<mspace=10>00</mspace>%", Status(screens[0])); // unzipping
			Assert.StartsWith(@"You're not running the latest version\nCurrent: 3.6.1 → Latest: 3.6.2", Status(screens[1]));
			Assert.Equal("3.6.1", Version(launcher));
			// The data folder exists only in the big zip, so its absence shows that the partial
			// unzip was undone.
			Assert.False(Directory.Exists(Path.Combine(launcher.gamePath, "IFSCL", "data")));
			Assert.False(Directory.Exists(launcher.gamePath + "_old"));
		}
	}

	[Fact]
	public void AnUpdateThatIsNoZipLeavesTheInstalledGame()
	{
		using (var launcher = new Launcher())
		{
			// 4096 zero bytes are not a zip, so the failure comes after the download has finished.
			File.WriteAllBytes(Path.Combine(launcher.online, "bad.zip"), new byte[4096]);
			// Sheet returns the Launcher, so InstallGame chains onto it.
			launcher.Sheet("URL.win", "IFSCL", "http://127.0.0.1:" + launcher.port + "/bad.zip").InstallGame("3.6.1");
			string output = launcher.Run("wait 3\nclick Canvas/Game/Carrousel/Update\nwait 4\n");

			// The error shows only in the printed log, so the whole output is searched rather than
			// a screen.
			Assert.Contains("Installation error: downloaded zip is empty", output);
			Assert.Equal("3.6.1", Version(launcher));
			Assert.False(Directory.Exists(launcher.gamePath + "_old"));
		}
	}

	[Fact]
	public void AfterADownloadBreaksRepairDownloadsAgain()
	{
		using (var launcher = new Launcher())
		{
			// With cut, the server closes the connection after half the zip, so the update's
			// download breaks; the pause of 0 is then never used.
			launcher.InstallGame("3.6.1").SlowDownload("IFSCL", "IFSCL.zip", launcher.zip, 0, cut: true);
			string output = launcher.Run("wait 3\nclick Canvas/Game/Carrousel/Update\nwait 3\nclick Canvas/Game/Carrousel/Repair\nwait 3\n");

			// Two finished downloads are expected, the broken one and the one Repair starts, and
			// Repair must not trip the downloader's single-call message.
			Assert.Equal(2, Regex.Matches(output, "Download finished at").Count);
			Assert.DoesNotContain("Download called more than once", output);
		}
	}

	[Fact]
	public void UninstallAsksThenDeletesTheGame()
	{
		using (var launcher = new Launcher())
		{
			launcher.InstallGame("3.6.2");
			// Uninstall opens a dialog, and its uninstall button confirms.
			string[] screens = Launcher.Screens(launcher.Run("wait 3\nclick Canvas/Game/Carrousel/Uninstall\nshow\nclick Canvas/Popups/Dialog/Buttons/uninstall\nwait 1\nshow\n"));

			Assert.Contains("Canvas/Popups/Dialog/Descr: \"Are you sure you want to uninstall this game data files?\"", screens[0]);
			Assert.StartsWith("This game isn't installed", Status(screens[1]));
			Assert.Equal("Install", Action(screens[1]));
			Assert.False(Directory.Exists(launcher.gamePath));
		}
	}

	[Fact]
	public void PlayStartsTheGameAndClosesTheLauncherWhenAsked()
	{
		using (var launcher = new Launcher())
		{
			// CloseAfterPlay set to 1 makes a Play click quit the launcher once the game has
			// started.
			launcher.Pref("CloseAfterPlay", "1").InstallGame("3.6.2").RunnableGame();
			string output = launcher.Run("wait 3\nclick Canvas/Game/Play\nwait 1\n");

			// The game prints its arguments, and this expects an empty list followed by a newline.
			Assert.Contains("IFSCL stand-in game started with arguments: \n", output);
			Assert.Contains("Application quit", output);
		}
	}

	[Fact]
	public void WhileTheGameRunsDiscordShowsItAndAnUninstallWaitsForItToClose()
	{
		using (var launcher = new Launcher())
		{
			launcher.InstallGame("3.6.2").RunnableGame();
			// Uninstall is clicked while the game runs. The dialog asks to close the game first,
			// and the ten-second wait covers the game closing, after which the uninstall goes
			// ahead.
			string output = launcher.Run("wait 3\nclick Canvas/Game/Play\nwait 1\nclick Canvas/Game/Carrousel/Uninstall\nclick Canvas/Popups/Dialog/Buttons/uninstall\nwait 1\nshow\nwait 10\nshow\n");
			string[] screens = Launcher.Screens(output), presences = DiscordTests.Presences(output);

			// The second presence is the one set after Play: it has a nonzero start time and an
			// end of 0.
			Assert.Matches("^Discord presence: details=\"Playing IFSCL 3.6.2\" state=\"\" start=[1-9]\\d+ end=0 large=ifscl_36x \\(\"Playing IFSCL 3.6.2\"\\) small=playing", presences[1]);
			Assert.Contains("Canvas/Popups/Dialog/Descr: \"The game is still open.\\nThe uninstallation needs you to close the game firstly.", screens[0]);
			Assert.Equal("Uninstall", Action(screens[0]));
			// After the game closes, the last presence is the launcher's own again.
			Assert.StartsWith("Discord presence: details=\"Rentavex Launcher 1.0.0\"", presences.Last());
			Assert.StartsWith("This game isn't installed", Status(screens[1]));
			Assert.False(Directory.Exists(launcher.gamePath));
		}
	}

	[Fact]
	public void FolderButtonsTheirTooltipAndTheTrailerOpenTheirLinks()
	{
		using (var launcher = new Launcher())
		{
			launcher.InstallGame("3.6.2");
			// The Tooltip click opens a dialog, and its link button is clicked after the show.
			string output = launcher.Run("wait 3\nclick Canvas/Game/Folder\nclick Canvas/Game/Plugins\nclick Canvas/Game/Trailer\n" +
				"click Canvas/Game/Plugins/Tooltip\nshow\nclick Canvas/Popups/Dialog/Buttons/pluginsFolder_link\n");
			string screen = Launcher.Screens(output)[0];

			Assert.Contains("OpenURL: " + launcher.gamePath + "\n", output);
			Assert.Contains("OpenURL: " + Path.Combine(launcher.gamePath, Plugins) + "\n", output);
			// InstallGame makes no plugins folder, so clicking Plugins must create it before
			// opening it.
			Assert.True(Directory.Exists(Path.Combine(launcher.gamePath, Plugins)));
			Assert.Contains("OpenURL: http://www.youtube.com/watch?v=dQw_example&list=PL_example_list\n", output);
			Assert.Contains("Canvas/Game/Trailer [sprite ]", screen); // the thumbnail (a sprite made from the download has no name)
			Assert.Contains("Canvas/Popups/Dialog/Descr: \"LyokoAPI allows you to use Plugins with IFSCL.", screen);
			Assert.Contains("Canvas/Popups/Dialog/Buttons/pluginsFolder_link/Text: \"Join lyokoapi on discord\"", screen);
			Assert.Contains("OpenURL: https://discord.gg//EXAMPLE_PLUGINS_INVITE\n", output);
		}
	}
}
