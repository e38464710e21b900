// The launcher's helper classes, run in-process. Engine state is static, so every class here is
// in the "engine" collection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DiscordPresence;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class HelpersTests
{
	[Collection("engine")]
	public class Csv
	{
		/// <summary>
		/// A header row whose ID column names the rows, a row with quoted cells holding a comma and
		/// a newline, and a row whose Rentavex cell is blank.
		/// </summary>
		static readonly CSVReader sheet = CSVReader.New(
			"ID,Rentavex,IFSCL\ncurVer,1.2.3,4.5.6\nquoted,\"a, b\",\"one\ntwo\"\nblank,,x");

		[Fact]
		public void ParseFindsTheCellByRowIdAndColumnName()
		{
			// A cell is found by the first cell of its row and the name in the header row.
			Assert.Equal("4.5.6", sheet.Parse("curVer", "IFSCL"));
			Assert.Equal("1.2.3", sheet.Parse("curVer", "Rentavex"));
		}

		[Fact]
		public void QuotedCellsKeepTheirCommasAndNewlines()
		{
			Assert.Equal("a, b", sheet.Parse("quoted", "Rentavex"));
			Assert.Equal("one\ntwo", sheet.Parse("quoted", "IFSCL"));
		}

		[Fact]
		public void AnUnknownColumnGivesTheErrorText()
		{
			Assert.Equal("Error: language undefined", sheet.Parse("curVer", "Nope"));
		}

		[Fact]
		public void SafeParseGivesTheBackupForABlankCellOnlyWhenAsked()
		{
			// A blank cell comes back as "" unless the fourth argument asks for blanks to count as
			// missing.
			Assert.Equal("", sheet.SafeParse("blank", "Rentavex", "backup"));
			Assert.Equal("backup", sheet.SafeParse("blank", "Rentavex", "backup", true));
		}

		[Fact]
		public void SafeParseGivesTheBackupForAMissingRow()
		{
			// A missing row gives the backup even without that argument.
			Assert.Equal("backup", sheet.SafeParse("missing", "Rentavex", "backup"));
		}

		[Fact]
		public void SimpleColumnsLeaveTheHeaderRowAsItIs()
		{
			var reader = CSVReader.New("ID,Rentavex,IFSCL\ncurVer,1.2.3,4.5.6");
			// GetSimpleColumns lists the header names after ID, and the reader still parses by
			// column name afterwards.
			Assert.Equal(new List<string> { "Rentavex", "IFSCL" }, reader.GetSimpleColumns());
			Assert.Equal("4.5.6", reader.Parse("curVer", "IFSCL"));
		}
	}

	[Collection("engine")]
	public class Versions
	{
		[Fact]
		public void CreateFromFullNumberReadsTwoThreeAndFourParts()
		{
			// A two-part number puts -1 in num1 and its parts in num2 and num3. num3 is a float,
			// and num4 is 0 unless a fourth part is given.
			Version two = Version.CreateFromFullNumber("2.3"), three = Version.CreateFromFullNumber("1.2.3"), four = Version.CreateFromFullNumber("1.2.3.4");
			Assert.Equal(new object[] { -1, 2, 3f, 0 }, new object[] { two.num1, two.num2, two.num3, two.num4 });
			Assert.Equal(new object[] { 1, 2, 3f, 0 }, new object[] { three.num1, three.num2, three.num3, three.num4 });
			Assert.Equal(new object[] { 1, 2, 3f, 4 }, new object[] { four.num1, four.num2, four.num3, four.num4 });
		}

		[Fact]
		public void ComparisonsGoPartByPartDownToTheBuild()
		{
			Version v = Version.CreateFromFullNumber("1.2.3");
			Assert.True(v < Version.CreateFromFullNumber("1.3.0"));
			Assert.True(Version.CreateFromFullNumber("2.0.0") > v);
			// A missing fourth part counts as 0, so 1.2.3 equals 1.2.3.0.
			Assert.True(v == Version.CreateFromFullNumber("1.2.3.0"));
			Version build = Version.CreateFromFullNumber("1.2.3.1");
			// A build difference orders the two versions and makes them unequal, while
			// IsSameVersionDifferentBuild still pairs them.
			Assert.True(v < build && v != build && v.IsSameVersionDifferentBuild(build));
		}

		[Fact]
		public void NumbersSplitIntoOneDigitAPart()
		{
			// The constructor and CreateFromNumber both split 1234 into one digit per part: 1, 2,
			// 3 and 4.
			foreach (Version v in new[] { new Version(1234), Version.CreateFromNumber(1234) })
				Assert.Equal(new object[] { 1, 2, 3f, 4 }, new object[] { v.num1, v.num2, v.num3, v.num4 });
			// Three digits fill num1 to num3, as "1.2.3" does.
			Assert.True(Version.CreateFromNumber(123) == Version.CreateFromFullNumber("1.2.3"));
		}

		[Fact]
		public void EqualityGoesPartByPartAndTakesNull()
		{
			Version v = Version.CreateFromFullNumber("1.12.3");
			// Parts are compared one by one, so 1.12.3 and 11.2.3 differ even though both read
			// 1123 without the dots.
			Assert.False(v == Version.CreateFromFullNumber("11.2.3"));
			Assert.False(v == null);
			// Comparing with null does not throw: null equals only null.
			Assert.True((Version)null == null);
			// An empty string gives the same version as the number 0.
			Assert.True(new Version(0) == Version.CreateFromFullNumber(""));
		}

		[Fact]
		public void NiceNumberShowsTheBuildOnlyWhenNotPublic()
		{
			Version v = Version.CreateFromFullNumber("1.2.3.4");
			// niceNumber leaves the build out by default. With false it adds "[ build 4 ]", but
			// only when there is a build part.
			Assert.Equal("1.2.3", v.niceNumber());
			Assert.Equal("1.2.3 [ build 4 ]", v.niceNumber(false));
			Assert.Equal("1.2.3", Version.CreateFromFullNumber("1.2.3").niceNumber(false));
			// A two-part version prints two parts, with no trace of the -1 first part.
			Assert.Equal("2.3", Version.CreateFromFullNumber("2.3").niceNumber());
		}
	}

	[Collection("engine")]
	public class Translation
	{
		class OneRow : DB
		{
			/// <summary>
			/// Every ID gets this same row: English first, then an empty cell, then four other
			/// texts.
			/// </summary>
			public Row GetRow(string ID) { return new Row(ID, "Hello", "", "Hola", "Ciao", "Cześć", "Olá"); }
		}

		[Fact]
		public void AnEmptyCellFallsBackToEnglish()
		{
			// French gets the English text here, and the uppercase code "ES" still finds the
			// Spanish cell.
			Assert.Equal("Hello", Localization.getTranslation(new OneRow(), "hi", "fr"));
			Assert.Equal("Hola", Localization.getTranslation(new OneRow(), "hi", "ES"));
		}

		[Fact]
		public void AnUnknownIdGivesTheNotFoundText()
		{
			// With Patchkit.Instance as the table, an unknown ID gives NOTFOUND followed by the
			// ID.
			Assert.Equal("NOTFOUND : noSuchRow", Localization.getTranslation(Patchkit.Instance, "noSuchRow", "en"));
		}

		[Fact]
		public void ChangeLanguageSavesTheChoice()
		{
			// Starting from English without saving keeps this test independent of the language
			// left by earlier tests.
			Localization.ChangeLanguage("en", false);
			try
			{
				// With true, the choice is saved under the Language key, and both the language and
				// the saved value are lower-cased.
				Localization.ChangeLanguage("PL", true);
				Assert.Equal("pl", Localization.language);
				Assert.Equal("pl", PlayerPrefs.GetString("Language"));
				Assert.Equal("Instalacja zakończona", Localization.getPatchkit("installed"));
			}
			finally
			{
				// Engine state is shared across the collection, so English is restored and the
				// saved key is removed.
				Localization.ChangeLanguage("en", false);
				PlayerPrefs.DeleteKey("Language");
			}
		}

		[Fact]
		public void TranslatePicksTheCurrentLanguagesElement()
		{
			Localization.ChangeLanguage("fr", false);
			try
			{
				// With French current, Translate takes the third element, so the array order is E,
				// S, F, I, P, T. An array of any other length gives "ARRAY ERROR".
				Assert.Equal("F", Localization.Translate(new[] { "E", "S", "F", "I", "P", "T" }));
				Assert.Equal("ARRAY ERROR", Localization.Translate(new[] { "E", "F" }));
			}
			finally { Localization.ChangeLanguage("en", false); }
		}
	}

	[Collection("engine")]
	public class Copying
	{
		[Fact]
		public void DirectoryCopyTakesSubfoldersOnlyWhenAsked()
		{
			string root = Path.Combine(Path.GetTempPath(), "copy-" + Guid.NewGuid().ToString("N"));
			string from = Path.Combine(root, "from");
			try
			{
				Directory.CreateDirectory(Path.Combine(from, "sub"));
				File.WriteAllText(Path.Combine(from, "a.txt"), "A");
				File.WriteAllText(Path.Combine(from, "sub", "b.txt"), "B");

				// Without the flag, only top-level files are copied and no subfolder is created.
				DirectoryExtensions.DirectoryCopy(from, Path.Combine(root, "flat"), false);
				Assert.Equal("A", File.ReadAllText(Path.Combine(root, "flat", "a.txt")));
				Assert.False(Directory.Exists(Path.Combine(root, "flat", "sub")));

				DirectoryExtensions.DirectoryCopy(from, Path.Combine(root, "deep"), true);
				Assert.Equal("B", File.ReadAllText(Path.Combine(root, "deep", "sub", "b.txt")));
			}
			finally { Directory.Delete(root, true); }
		}

		[Fact]
		public void AMissingSourceThrows()
		{
			string missing = Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N"));
			Assert.Throws<DirectoryNotFoundException>(() => DirectoryExtensions.DirectoryCopy(missing, missing + "-to", true));
		}
	}

	[Collection("engine")]
	public class WebTimeout
	{
		[Fact]
		public async Task ASilentServerTimesOut()
		{
			// Nothing accepts: the connection waits in the listener's backlog and gets no answer.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
				// The download runs on a pool thread so the test can bound its wait, and a timeout
				// of 1 should end it long before the ten-second guard.
				Task<string> download = Task.Run(() => new MyWebClient { timeout = 1 }.DownloadString(url));
				// If the delay wins, the client did not time out, and Assert.Same fails instead of
				// the test hanging.
				Assert.Same(download, await Task.WhenAny(download, Task.Delay(10000)));
				var e = await Assert.ThrowsAsync<WebException>(() => download);
				// The failure must be reported as a timeout, not as some other kind of
				// WebException.
				Assert.Equal(WebExceptionStatus.Timeout, e.Status);
			}
			finally { listener.Stop(); }
		}
	}

	[Collection("engine")]
	public class DiscordTimes
	{
		[Fact]
		public void AddAndSubtractCountSecondsMinutesAndHours()
		{
			// The arguments after the base are seconds, minutes and hours: 1000 + 5 + 120 + 3600 =
			// 4725. SubtractTime undoes it.
			Assert.Equal(1000 + 5 + 2 * 60 + 3600, DiscordTime.AddTime(1000, 5, 2, 1));
			Assert.Equal(1000, DiscordTime.SubtractTime(1000 + 5 + 2 * 60 + 3600, 5, 2, 1));
		}

		[Fact]
		public void TimeNowAndTheDefaultTimeAreUnixSecondsNow()
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			Assert.InRange(DiscordTime.TimeNow(), now - 2, now + 2);
			// Without a base time, AddTime starts from now, so one minute gives now + 60, with two
			// seconds allowed either way.
			Assert.InRange(DiscordTime.AddTime(minutes: 1), now + 58, now + 62);
		}
	}

	[Collection("engine")]
	public class Logging
	{
		[Fact]
		public void LogItemsAreColouredByTypeAndJoinedByLines()
		{
			var error = new Logger.LogItem("boom", "at A", LogType.Error);
			var warning = new Logger.LogItem("hmm", "at B\n", LogType.Warning);
			var log = new Logger.LogItem("note", "at C\n", LogType.Log);
			// An item prints its message and stack trace on two lines and drops the trace's
			// trailing newline. Errors are wrapped in red, warnings in orange, and plain logs get
			// no colour.
			Assert.Equal("<color=red>boom\nat A</color>", error.ToString());
			Assert.StartsWith("<color=orange>hmm\nat B", warning.ToString());
			Assert.EndsWith("</color>", warning.ToString());
			Assert.Equal("note\nat C", Logger.LogItem.ListToString(new List<Logger.LogItem> { log }));
			// ListToString joins the items with a newline and adds none at the end.
			Assert.Equal("<color=red>boom\nat A</color>\nnote\nat C", Logger.LogItem.ListToString(new List<Logger.LogItem> { error, log }));
		}

		[Fact]
		public void ALoggerCapturesDebugLogsWhileItLives()
		{
			// logHistory is static, so it is cleared before this test's own logs are counted.
			Logger.ClearLog();
			var go = new GameObject("log");
			go.AddComponent<Logger>();
			try
			{
				UnityEngine.Debug.Log("first");
				UnityEngine.Debug.LogError("second");
				// While the Logger component exists, every Debug.Log and Debug.LogError call is
				// recorded in logHistory.
				Assert.Equal(new[] { "first", "second" }, Logger.logHistory.ConvertAll(i => i.logString));
				Assert.StartsWith("first\n", Logger.GetCurrentLog());
				Assert.Contains("\n<color=red>second\n", Logger.GetCurrentLog());

				Logger.CopyLog();
				// CopyLog puts the current log text on the system clipboard.
				Assert.Equal(Logger.GetCurrentLog(), GUIUtility.systemCopyBuffer);
				Logger.ClearLog();
				Assert.Equal("", Logger.GetCurrentLog());
			}
			finally { UnityEngine.Object.DestroyImmediate(go); }
			// Once the component is destroyed, new logs are no longer recorded.
			UnityEngine.Debug.Log("after");
			Assert.Empty(Logger.logHistory);
		}
	}

	[Collection("engine")]
	public class Extension
	{
		class Counter { public int hits; public void Hit() { hits++; } }

		[Fact]
		public void FirstToUpperCapitalisesOnlyTheFirstLetter()
		{
			// The letters after the first are lower-cased, not kept as they were.
			Assert.Equal("Install", "iNSTALL".FirstToUpper());
		}

		[Fact]
		public void CreateEventAddsTheSameListenerOnce()
		{
			Counter a = new Counter(), b = new Counter();
			// CreateEvent returns the event, so the calls chain. a.Hit, passed once as a method
			// group and once as a UnityAction, is added only once, so a single Invoke gives one
			// hit to each counter.
			var e = new Button.ButtonClickedEvent().CreateEvent(a.Hit).CreateEvent(new UnityAction(a.Hit)).CreateEvent(b.Hit);
			e.Invoke();
			Assert.Equal(new[] { 1, 1 }, new[] { a.hits, b.hits });
		}
	}
}
