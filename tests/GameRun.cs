// Test helper: runs the game as the start program joins it (its scenes, its button presses),
// against a server stand-in on a free loopback port that answers from a data folder the test writes.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
	readonly string root = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter screen = new StringWriter();
	readonly TextWriter stdout = Console.Out;
	readonly StandIn.GameServer server;

	// serve: false points GAME_SERVER at a closed port.
	public GameRun(bool serve = true)
	{
		Environment.SetEnvironmentVariable("PLAYER_DATA", Path.Combine(root, "player"));
		string url = "http://127.0.0.1:" + FreePort();
		Environment.SetEnvironmentVariable("GAME_SERVER", url);
		if (serve)
		{
			server = new StandIn.GameServer(Path.Combine(root, "data"), url);
			server.Start();
		}
		Host.RealTime = false;
		Host.Reset();
		Scenes.Register();
		Console.SetOut(screen);
	}

	// Writes the server's answer for a path such as "api/16/t_user.php.json".
	public void Answer(string path, string json)
	{
		string file = Path.Combine(root, "data", path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, json);
	}

	public string Screen { get { return screen.ToString(); } }

	public string Scene { get { return SceneManager.GetActiveScene().name; } }

	public void Load(string scene) { Host.LoadScene(scene); }

	public void Press(string line) { Scenes.Press(line); }

	// Runs frames until done() holds; false when it never did.
	public bool RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (done()) return true;
			Host.Frame();
		}
		return done();
	}

	public void Frames(int count) { for (int i = 0; i < count; i++) Host.Frame(); }

	static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Dispose()
	{
		Host.Reset();
		Console.SetOut(stdout);
		if (server != null) server.Stop();
		try { Directory.Delete(root, true); } catch (IOException) { }
	}
}
