// Test helper: runs the game as the start program joins it (its scenes, its button presses),
// against a server stand-in on a free loopback port that answers from a data folder the test writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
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
		FreshStatics();
		Scenes.Register();
		Console.SetOut(screen);
	}

	// Each run is a new start of the program: the game's static fields are put back to their first values.
	static Dictionary<FieldInfo, object> firstStatics;

	static void FreshStatics()
	{
		if (firstStatics == null)
		{
			firstStatics = new Dictionary<FieldInfo, object>();
			foreach (Type type in typeof(SplashSceneController).Assembly.GetTypes())
			{
				if (type.IsGenericTypeDefinition) continue;
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsLiteral && !field.IsInitOnly) firstStatics[field] = field.GetValue(null);
				}
			}
		}
		foreach (KeyValuePair<FieldInfo, object> field in firstStatics) field.Key.SetValue(null, field.Value);
	}

	// Writes the server's answer for a path such as "api/16/t_user.php.json".
	public void Answer(string path, string json)
	{
		string file = Path.Combine(root, "data", path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, json);
	}

	// The answers the singletons of Splash need to start: a named user at the tutorial stage given, who has
	// been here before (no movie).
	public void ServeLaunch(string tutorial = "4")
	{
		Answer("api/16/t_user.php.json", "[{\"user_id\":\"7\",\"app_version\":\"1.0.0\",\"is_tutofinish\":\"" + tutorial + "\","
			+ "\"last_name\":\"山田\",\"first_name\":\"花子\",\"free_ticket\":\"3\",\"buy_ticket\":\"0\",\"candy\":\"0\","
			+ "\"coin\":\"0\",\"chara_id\":\"1\"}]");
		Answer("api/16/t_user_chara.php.json", "{\"t_user_chara\":[],\"is_get_level_up_talk\":\"0\"}");
		Answer("api/16/user_status.php.json", "{\"t_maintenance\":{\"is_mente\":\"0\",\"is_update\":\"0\","
			+ "\"new_version\":\"1.0.0\"},\"badges\":{\"count_present\":\"0\",\"count_talk\":\"0\"}}");
		Answer("api/16/user_talk_status.php.json", "{\"t_reply_user_history\":[],\"t_reply_image\":[]}");
		Answer("api/16/t_event.php.json", "[]");
		Answer("api/16/splash.php.json", "{\"countdown\":{\"span\":\"86400\"}}");
		Answer("api/16/t_product.php.json", "[]");
		Answer("api/16/t_user_ad.php.json", "[]");
		PlayerPrefs.SetInt("has_not_first_access", 1);
	}

	// Starts the program (Splash, its singletons, the title) and, once the user's data is in, loads the scene.
	public void StartAt(string scene)
	{
		Load("Splash");
		if (!RunUntil(() => Scene == "Top" && UserStatusManager.instance.isSetData && Chara.instance.isSetData))
			throw new Exception("the title never came:\n" + Screen);
		if (scene != "Top") Load(scene);
		Frames(2);
	}

	// The fields of each POST the server stand-in took at that path ("api/16/t_user.php"), in order.
	public List<Dictionary<string, string>> Posts(string path)
	{
		List<Dictionary<string, string>> posts = new List<Dictionary<string, string>>();
		foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> post in server.Posts)
		{
			if (post.Key != path) continue;
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> field in post.Value) fields[field.Key] = field.Value;
			posts.Add(fields);
		}
		return posts;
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

	// The same for what answers in real time (the chat server): frames 5 ms apart, 10 s at most.
	public bool RunUntilInRealTime(Func<bool> done)
	{
		for (int i = 0; i < 2000 && !done(); i++) { System.Threading.Thread.Sleep(5); Host.Frame(); }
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
