/*
 * Runs the launcher from command scripts and checks its self-updater popup. It covers the
 * up-to-date message, the offer of a newer version with its download size, a blocked game when the
 * running version is listed as unsupported or is below the earliest supported one, the offline
 * refresh delay, and downloading, failing, cancelling and installing the setup. Each test seeds
 * version sheets or a throttled download, runs one newline-separated script, and reads the
 * captured screens in the order of the show commands.
 */
using System.IO;
using Xunit;

public class SelfUpdateTests
{
	/// <summary>
	/// Prefix shared by the self-updater node paths; assertions append a node name and its rendered
	/// state.
	/// </summary>
	const string Popup = "Canvas/Popups/SelfUpdater/";

	[Fact]
	public void SameVersionIsUpToDateInTheSettingsSelfUpdater()
	{
		using (var launcher = new Launcher())
		{
			// screens[0] is taken before any click, so it shows the popup does not open by itself
			// when the versions match; screens[1] follows opening it from the settings' first
			// button.
			var screens = Launcher.Screens(launcher.Run("wait 3\nshow\nclick Canvas/Options\nclick Canvas/Popups/Settings/Buttons/0\nshow\n"));
			Assert.DoesNotContain(Popup, screens[0]);
			Assert.Contains(Popup + "Status: \"You're using the latest version of the Rentavex Launcher (1.0.0).\"", screens[1]);
		}
	}

	[Fact]
	public void NewerVersionOpensTheSelfUpdaterWithCurrentLatestAndSizeAfterRefresh()
	{
		using (var launcher = new Launcher().Sheet("curVerNum.win", "Rentavex", "1.1.0"))
		{
			// Sizes the served setup to 1572864 bytes, which is 1.5 × 1048576, so the status
			// checked after F5 and a two-second wait must read (1.5 MB).
			using (var setup = File.OpenWrite(Path.Combine(launcher.online, "RentavexSetup.exe"))) setup.SetLength(1572864);
			var screens = Launcher.Screens(launcher.Run("wait 3\nshow\nkey F5\nwait 2\nshow\n"));
			Assert.Contains(Popup + "Status: \"There is a newer version of Rentavex.\\nCurrent: 1.0.0 → Latest: 1.1.0", screens[0]);
			Assert.Contains(Popup + "Update [button]", screens[0]);
			Assert.Contains(Popup + "Status: \"There is a newer version of Rentavex.\\nCurrent: 1.0.0 → Latest: 1.1.0 (1.5 MB)\"", screens[1]);
		}
	}

	[Fact]
	public void ListedOrTooOldVersionDisablesTheLauncher()
	{
		// Each pair is a sheet name and its value. One is a semicolon-separated list that includes
		// the running 1.0.0, and the other is an earliest supported version above it. Either one
		// must hide Install, and each pair gets a fresh launcher.
		foreach (var sheet in new[] { new[] { "unsupVer.win", "0.9.0;1.0.0" }, new[] { "earSupVerNum.win", "1.1.0" } })
			using (var launcher = new Launcher().Sheet("curVerNum.win", "Rentavex", "1.1.0").Sheet(sheet[0], "Rentavex", sheet[1]))
			{
				string screen = Launcher.Screens(launcher.Run("wait 3\nshow\n"))[0];
				Assert.Contains("Canvas/Game/Status: \"Rentavex is not updated. Please update it.\"", screen);
				Assert.DoesNotContain("Canvas/Game/Carrousel/Install", screen);
			}
	}

	[Fact]
	public void WithTheServerDownTheSelfUpdaterOffersRefreshAfterFiveSeconds()
	{
		using (var launcher = new Launcher(serve: false))
		{
			// The first show comes one second after the popup opens and the second 5.5 seconds
			// later, on either side of the five-second delay before Refresh appears.
			var screens = Launcher.Screens(launcher.Run("wait 3\nclick Canvas/Options\nclick Canvas/Popups/Settings/Buttons/0\nwait 1\nshow\nwait 5.5\nshow\n"));
			Assert.DoesNotContain(Popup + "Refresh [button]", screens[0]);
			Assert.Contains(Popup + "Refresh [button]", screens[1]);
		}
	}

	[Fact]
	public void UpdateDownloadsTheSetupAndInstallStartsItInTheChosenLanguageAndQuits()
	{
		using (var launcher = new Launcher().Sheet("curVerNum.win", "Rentavex", "1.1.0"))
		{
			// French is chosen before updating because the setup arguments checked below must end
			// in /LANG=fr; the 3.5-second wait lets the download finish so Install is offered.
			string output = launcher.Run("wait 3\nclick Canvas/Language\nclick Canvas/Popups/Languages/Flags/fr\nclick " + Popup + "Update\nwait 3.5\nshow\nclick " + Popup + "Install\nwait 1\n");
			Assert.Contains(Popup + "Install [button]", Launcher.Screens(output)[0]);
			// The copy saved under app must match the served setup byte for byte.
			Assert.Equal(File.ReadAllBytes(Path.Combine(launcher.online, "RentavexSetup.exe")), File.ReadAllBytes(Path.Combine(launcher.dir, "app", "RentavexSetup.exe")));
			Assert.Contains("Application quit", output);
			Assert.Contains("Rentavex setup stand-in ran with arguments: /SP- /SILENT /NORESTART /LANG=fr", output);
		}
	}

	[Fact]
	public void AFailedDownloadShowsTheErrorAndRefreshChecksAgain()
	{
		// cut: true is what this test uses to make the 2097152-byte download fail, so the popup
		// shows Refresh instead of Update until Refresh checks again.
		using (var launcher = new Launcher().Sheet("curVerNum.win", "Rentavex", "1.1.0").SlowDownload("Rentavex", "RentavexSetup.exe", new byte[2097152], 0, cut: true))
		{
			var screens = Launcher.Screens(launcher.Run("wait 3\nclick " + Popup + "Update\nwait 3\nshow\nclick " + Popup + "Refresh\nwait 2\nshow\n"));
			Assert.Contains(Popup + "Refresh [button]", screens[0]);
			Assert.DoesNotContain(Popup + "Update [button]", screens[0]);
			Assert.Contains(Popup + "Update [button]", screens[1]);
		}
	}

	[Fact]
	public void DownloadShowsPercentageAndMegabytesAndCancelAsksThenGoesBack()
	{
		// With 2097152 bytes (2.0 MB) to fetch, the status after one second must read 50%, that is
		// 1048576 bytes or 1.0 MB; confirming yes in the cancel dialog brings Update back.
		using (var launcher = new Launcher().Sheet("curVerNum.win", "Rentavex", "1.1.0").SlowDownload("Rentavex", "RentavexSetup.exe", new byte[2097152], 60000))
		{
			var screens = Launcher.Screens(launcher.Run("wait 3\nclick " + Popup + "Update\nwait 1\nshow\nclick " + Popup + "Cancel\nshow\nclick Canvas/Popups/Dialog/Buttons/yes\nwait 1\nshow\n"));
			Assert.Contains(Popup + "Status: \"Downloading version 1.1.0: 50%, 1.0 MB / 2.0 MB", screens[0]);
			Assert.Contains("Canvas/Popups/Dialog/Descr: \"All downloaded data will be lost.", screens[1]);
			Assert.Contains(Popup + "Update [button]", screens[2]);
		}
	}
}
