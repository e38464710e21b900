// Runs the example start as the README does: a fresh working folder with PlayerPrefs.txt seeded,
// the online stand-in's files (stubs/online) served on 127.0.0.1 by python's http.server, and
// typed commands on standard input. Output is what the launcher printed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed class Launcher : IDisposable
{
	public readonly string dir = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
	public readonly string online;
	public readonly int port;
	Process server;
	readonly Dictionary<string, string> prefs = new Dictionary<string, string>();

	static string Repo
	{
		get
		{
			string d = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(d, "stubs", "online"))) d = Path.GetDirectoryName(d);
			return d;
		}
	}

	public string gamePath { get { return Path.Combine(dir, "app", "IFSCL"); } }

	public Launcher(bool serve = true)
	{
		online = Path.Combine(dir, "online");
		Directory.CreateDirectory(online);
		foreach (string f in Directory.GetFiles(Path.Combine(Repo, "stubs", "online"), "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(online, f.Substring(Path.Combine(Repo, "stubs", "online").Length + 1));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		port = FreePort();
		string url = "http://127.0.0.1:" + port + "/";
		File.WriteAllText(Path.Combine(online, "sheet.csv"), File.ReadAllText(Path.Combine(online, "sheet.csv")).Replace("http://127.0.0.1:8000/", url));
		File.WriteAllText(Path.Combine(online, "widget.json"), File.ReadAllText(Path.Combine(online, "widget.json")).Replace("http://127.0.0.1:8000/", url));
		Pref("SheetLink", url + "sheet.csv");
		Pref("WidgetLink", url + "widget.json");
		Pref("ThumbnailLink", url + "vi/");
		Pref("VersionFile", "/version.txt");
		Pref("PluginsFile", "/plugins.txt");
		if (serve) Serve();
	}

	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int p = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return p;
	}

	void Serve()
	{
		server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + online)
		{
			UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
		});
		server.BeginOutputReadLine();
		server.BeginErrorReadLine();
		for (int i = 0; i < 100; i++)
		{
			try { using (new TcpClient("127.0.0.1", port)) return; }
			catch (SocketException) { Thread.Sleep(50); }
		}
	}

	public Launcher Pref(string key, string value)
	{
		prefs[key] = value;
		File.WriteAllLines(Path.Combine(dir, "PlayerPrefs.txt"), prefs.Select(p => p.Key + "=" + p.Value));
		return this;
	}

	// Sets one cell of the served version sheet.
	public Launcher Sheet(string id, string column, string value)
	{
		string file = Path.Combine(online, "sheet.csv");
		var lines = File.ReadAllText(file).Split('\n').ToList();
		int col = lines[0].Split(',').ToList().IndexOf(column);
		foreach (string bits in new[] { ".64", ".32", "" })
		{
			int row = lines.FindIndex(l => l.Split(',')[0] == id + bits);
			if (row < 0) continue;
			var cells = lines[row].Split(',');
			cells[col] = value;
			lines[row] = string.Join(",", cells);
		}
		File.WriteAllText(file, string.Join("\n", lines));
		return this;
	}

	// Serves body as the product's download (column of the sheet) from 127.0.0.1 under the name file:
	// HEAD gets its length; a GET gets half of it at once and the rest after pauseMs, so a download is
	// seen under way, or, with cut, the connection closes after the half.
	public Launcher SlowDownload(string column, string file, byte[] body, int pauseMs, bool cut = false)
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		new Thread(() =>
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() =>
				{
					try
					{
						using (client)
						{
							var stream = client.GetStream();
							var reader = new StreamReader(stream);
							string request = reader.ReadLine();
							while (!string.IsNullOrEmpty(reader.ReadLine())) { }
							byte[] head = System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n");
							stream.Write(head, 0, head.Length);
							if (request.StartsWith("HEAD")) return;
							int half = (body.Length + 1) / 2; // at least 50%
							stream.Write(body, 0, half);
							if (cut) return;
							Thread.Sleep(pauseMs);
							stream.Write(body, half, body.Length - half);
						}
					}
					catch (IOException) { } // the launcher went away
				}) { IsBackground = true }.Start();
			}
		}) { IsBackground = true }.Start();
		return Sheet("URL.win", column, "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/" + file);
	}

	public byte[] zip { get { return File.ReadAllBytes(Path.Combine(online, "IFSCL.zip")); } }

	// Puts an installed game of that version in app/IFSCL, as the zip would leave it.
	public Launcher InstallGame(string version)
	{
		Directory.CreateDirectory(Path.Combine(gamePath, "IFSCL"));
		File.WriteAllText(Path.Combine(gamePath, "IFSCL", "version.txt"), version.Replace(".", "\n"));
		File.WriteAllText(Path.Combine(gamePath, "IFSCL", "plugins.txt"), "plugins\n");
		return this;
	}

	// Unzips the stand-in game's IFSCL.exe into app/IFSCL and makes it runnable, as the README does.
	public Launcher RunnableGame()
	{
		using (var zip = Ionic.Zip.ZipFile.Read(Path.Combine(online, "IFSCL.zip")))
			zip["IFSCL.exe"].ExtractWithPassword(gamePath, "xana");
		Process.Start("chmod", "+x \"" + Path.Combine(gamePath, "IFSCL.exe") + "\"").WaitForExit();
		return this;
	}

	public string Run(string commands, int timeoutSeconds = 90)
	{
		var p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\"")
		{
			UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir
		});
		var output = new System.Text.StringBuilder();
		p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
		p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
		p.StandardInput.Write(commands.Replace("\r", ""));
		p.StandardInput.Close();
		if (!p.WaitForExit(timeoutSeconds * 1000)) p.Kill();
		p.WaitForExit();
		lock (output) return output.ToString();
	}

	// The screens printed by each `show`, in order.
	public static string[] Screens(string output)
	{
		return output.Split(new[] { "--- screen ---" }, StringSplitOptions.None).Skip(1).Select(s => s.Substring(0, s.IndexOf("\n---"))).ToArray();
	}

	public void Dispose()
	{
		if (server != null && !server.HasExited) server.Kill();
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}
}
