// The host's part: registers the game's scenes, loads Splash and runs the player loop in real time.
// Each line on standard input is a person's input (Scenes.Press: a button press, a tap, typing, the device
// pausing), done at the next frame; the program ends when standard input ends. With "--server DATA" it first starts the game's server
// stand-in on GAME_SERVER (default http://127.0.0.1:8080), answering from the folder DATA, and the chat server
// stand-in on SOCKET_SERVER (default: the next port), answering from DATA too.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

static class Program
{
	static void Main(string[] args)
	{
		if (args.Length == 2 && args[0] == "--server")
		{
			string url = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:8080";
			Environment.SetEnvironmentVariable("GAME_SERVER", url);
			new StandIn.GameServer(args[1], url).Start();
			string chat = Environment.GetEnvironmentVariable("SOCKET_SERVER") ?? new UriBuilder(url) { Port = new Uri(url).Port + 1 }.Uri.ToString();
			Environment.SetEnvironmentVariable("SOCKET_SERVER", chat);
			new StandIn.ChatServer(args[1], chat).Start();
		}
		ConcurrentQueue<string> presses = new ConcurrentQueue<string>();
		bool ended = false;
		new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null) presses.Enqueue(line);
			ended = true;
		}) { IsBackground = true }.Start();

		Host.RealTime = true;
		Scenes.Register();
		Host.LoadScene("Splash");
		while (!ended || !presses.IsEmpty)
		{
			string press;
			while (presses.TryDequeue(out press)) Scenes.Press(press);
			Host.Frame();
		}
	}
}
