// Stand-in for the game's chat server: starts the Socket.IO stand-in stubs/chat/server.js (Node.js; its package is
// installed with "npm ci --prefix stubs/chat") on 127.0.0.1 at the port of url, answering from the data folders
// (':'-separated, the first an overlay), and returns once it listens. Each event it takes is kept in Events (name
// and message, in order) and written to standard error. It ends with Stop, or when this program ends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace StandIn
{
	public class ChatServer
	{
		public readonly ConcurrentQueue<KeyValuePair<string, string>> Events = new ConcurrentQueue<KeyValuePair<string, string>>();
		readonly string dataDirs;
		readonly int port;
		Process node;

		public ChatServer(string dataDir, string url)
		{
			dataDirs = string.Join(":", Array.ConvertAll(dataDir.Split(Path.PathSeparator), dir => Path.GetFullPath(dir)));
			port = new Uri(url).Port;
		}

		public void Start()
		{
			string script = null;
			for (string dir = AppContext.BaseDirectory; dir != null && script == null; dir = Path.GetDirectoryName(dir))
			{
				if (File.Exists(Path.Combine(dir, "stubs", "chat", "server.js"))) script = Path.Combine(dir, "stubs", "chat", "server.js");
			}
			ProcessStartInfo start = new ProcessStartInfo("node") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			start.ArgumentList.Add(script ?? "stubs/chat/server.js");
			start.ArgumentList.Add(dataDirs);
			start.ArgumentList.Add(port.ToString());
			ManualResetEventSlim listening = new ManualResetEventSlim();
			node = Process.Start(start);
			node.OutputDataReceived += (s, e) => { if (e.Data == "listening") listening.Set(); };
			node.ErrorDataReceived += (s, e) =>
			{
				if (e.Data == null) return;
				Console.Error.WriteLine(e.Data);
				string[] parts = e.Data.Split(' ', 3);
				if (parts[0] == "[chat]" && parts.Length == 3) Events.Enqueue(new KeyValuePair<string, string>(parts[1], parts[2]));
			};
			node.BeginOutputReadLine();
			node.BeginErrorReadLine();
			if (!listening.Wait(TimeSpan.FromSeconds(20))) throw new Exception("the chat server stand-in did not start (npm ci --prefix stubs/chat)");
		}

		public void Stop()
		{
			try { node.Kill(); } catch (InvalidOperationException) { }
			node.WaitForExit();
		}
	}
}
