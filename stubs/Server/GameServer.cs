// Stand-in for the game's servers: a plain HTTP server on 127.0.0.1 that answers from a data folder.
// It is not the game's server rebuilt: no state, no logic. A POST to /api/16/x.php answers with
// <data>/api/16/x.php/<field>.json for the first posted field (in posted order) that has such a file,
// else <data>/api/16/x.php.json, where a file <field>=<value>.json answers before <field>.json; a GET answers
// with the file at its path, or a blank placeholder (a 1x1 PNG for images, empty bytes otherwise). Each POST is
// kept in Posts (path and fields, in order) and written to standard error, as is each GET's path. Several data
// folders, separated by ':' (the first is an overlay: a file it holds answers before the same file of the next,
// and its answers to the posted fields before the next's), serve as one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace StandIn
{
	public class GameServer
	{
		static readonly byte[] BlankPng = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

		public readonly ConcurrentQueue<KeyValuePair<string, List<KeyValuePair<string, string>>>> Posts =
			new ConcurrentQueue<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
		readonly string[] dataDirs;
		readonly HttpListener listener = new HttpListener();

		public GameServer(string dataDir, string baseUrl)
		{
			dataDirs = Array.ConvertAll(dataDir.Split(Path.PathSeparator), dir => Path.GetFullPath(dir));
			listener.Prefixes.Add(baseUrl.TrimEnd('/') + "/");
		}

		public void Start()
		{
			listener.Start();
			Task.Run(Serve);
		}

		public void Stop()
		{
			listener.Close();
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				try { Answer(context); }
				catch (Exception) { context.Response.StatusCode = 500; }
				context.Response.Close();
			}
		}

		static string Decode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		// The file at that path of the first data folder, else of the next that has it; null when none has it.
		byte[] Read(string file)
		{
			foreach (string dir in dataDirs)
			{
				string at = dir + file.Substring(dataDirs[0].Length);
				if (File.Exists(at)) return File.ReadAllBytes(at);
			}
			return null;
		}

		void Answer(HttpListenerContext context)
		{
			string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
			if (path.Split('/').Contains("..")) { context.Response.StatusCode = 404; return; }
			string file = Path.Combine(dataDirs[0], path);
			byte[] body;
			if (context.Request.HttpMethod == "GET") Console.Error.WriteLine("[server] GET /" + path);
			if (context.Request.HttpMethod == "POST")
			{
				body = null;
				string form = new StreamReader(context.Request.InputStream).ReadToEnd();
				List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
				foreach (string pair in form.Split('&'))
				{
					string[] parts = pair.Split('=');
					if (parts[0].Length == 0) continue;
					fields.Add(new KeyValuePair<string, string>(Decode(parts[0]), parts.Length > 1 ? Decode(parts[1]) : ""));
				}
				Posts.Enqueue(new KeyValuePair<string, List<KeyValuePair<string, string>>>(path, fields));
				Console.Error.WriteLine("[server] POST /" + path + " " + form);
				// An overlay's answers to the posted fields come before the next folder's.
				foreach (string dir in dataDirs)
				{
					foreach (KeyValuePair<string, string> field in fields)
					{
						foreach (string name in new[] { field.Key + "=" + field.Value, field.Key })
						{
							string answer = dir + Path.Combine(file, name + ".json").Substring(dataDirs[0].Length);
							if (body == null && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(answer)) body = File.ReadAllBytes(answer);
						}
					}
				}
				if (body == null) body = Read(file + ".json");
				if (body == null) { context.Response.StatusCode = 404; return; }
				context.Response.ContentType = "application/json; charset=utf-8";
			}
			else if ((body = Read(file)) == null)
			{
				string ext = Path.GetExtension(file).ToLowerInvariant();
				body = ext == ".png" || ext == ".jpg" || ext == ".jpeg" ? BlankPng : new byte[0];
			}
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
