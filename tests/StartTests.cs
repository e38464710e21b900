/*
 * Checks a start with no server, which ends in the no-connection status with Refresh after five
 * seconds, and a start with an unknown saved language, which falls back to English.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void WithNothingOnlineBothChecksEndInNoConnectionAndRefreshComesAfterFiveSeconds()
	{
		using (var launcher = new Launcher(serve: false))
		{
			// Shows at start, at 3 and at 8 seconds, then inside the self-updater. The third
			// screen is the first one where Refresh may appear.
			string[] screens = Launcher.Screens(launcher.Run("show\nwait 3\nshow\nwait 5\nshow\nclick Canvas/Options\nclick Canvas/Popups/Settings/Buttons/0\nshow\n"));

			Assert.Contains("Canvas/Window/Bar/Title: \"RENTAVEX LAUNCHER v.1.0.0\"", screens[0]);
			Assert.Contains("Canvas/Window/Credits: \"Code: Nimbleby - Design: Quillwright\"", screens[0]);
			Assert.Contains("Canvas/Links/Changelog/Text: \"CHANGELOG\"", screens[0]);
			Assert.Contains("Canvas/Options/Text: \"OPTIONS\"", screens[0]);
			Assert.Contains("Canvas/Game/Status: \"Impossible to stablish a connection to the Internet  <size=250%><link=firewallwarning>", screens[1]);
			Assert.DoesNotContain("Canvas/Game/Refresh [button]", screens[1]);
			Assert.Contains("Canvas/Game/Refresh [button]", screens[2]);
			Assert.Contains("Canvas/Popups/SelfUpdater/Status: \"Impossible to stablish a connection to the Internet\"", screens[3]);
		}
	}

	[Fact]
	public void AnUnknownSavedLanguageStartsInEnglish()
	{
		// Pref seeds the saved Language before the run; de must be rejected and logged.
		using (var launcher = new Launcher().Pref("Language", "de"))
		{
			string output = launcher.Run("wait 3\nshow\n");

			Assert.Contains("Trying to stablish an invalid language", output);
			Assert.Contains("Canvas/Game/Play/Text: \"PLAY\"", Launcher.Screens(output)[0]);
			Assert.Contains("Canvas/Game/Status: \"This game isn't installed", Launcher.Screens(output)[0]);
		}
	}
}
