// Stand-in for the Socket.IO for Unity plug-in (namespace SocketIO: SocketIOComponent, SocketIOEvent) and its bundled
// JSONObject: hands the connection to the SocketIOClient package; events arrive on its threads and are given to the
// handlers on the player loop (Update). Server: SOCKET_SERVER, else GAME_SERVER, else url.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

// JSON text as the game builds it (JsonUtility output) or receives it.
public class JSONObject
{
    /// <summary>
    /// Keeps the text exactly as given and parses nothing, unlike the plug-in's JSONObject, which
    /// builds a tree of fields and keys.
    /// </summary>
    readonly string json;
    public JSONObject(string json) { this.json = json; }
    public override string ToString() { return json; }

    internal object ToPayload()
    {
        try { using (JsonDocument doc = JsonDocument.Parse(json)) return doc.RootElement.Clone(); }
        catch (JsonException) { return json; }
    }
}

namespace SocketIO
{
    public class SocketIOEvent
    {
        public string name;
        public JSONObject data;
        public SocketIOEvent(string name, JSONObject data = null) { this.name = name; this.data = data; }
    }

    public class SocketIOComponent : MonoBehaviour
    {
        public string url = "ws://127.0.0.1:4567/socket.io/?EIO=4&transport=websocket";

        readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
        readonly ConcurrentQueue<SocketIOEvent> received = new ConcurrentQueue<SocketIOEvent>();
        readonly List<KeyValuePair<string, JSONObject>> unsent = new List<KeyValuePair<string, JSONObject>>();
        readonly object gate = new object();
        SocketIOClient.SocketIO client;
        Task sending = Task.CompletedTask;

        public bool IsConnected { get { SocketIOClient.SocketIO c = client; return c != null && c.Connected; } }

        // The game calls Connect only to reconnect after a pause; the component connects when its scene starts.
        void Start() { Connect(); }

        void Update()
        {
            while (received.TryDequeue(out SocketIOEvent e))
            {
                if (!handlers.TryGetValue(e.name, out List<Action<SocketIOEvent>> list)) continue;
                foreach (Action<SocketIOEvent> handler in list.ToArray()) handler(e);
            }
        }

        void OnDestroy() { Close(false); }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            if (!handlers.TryGetValue(ev, out List<Action<SocketIOEvent>> list)) handlers[ev] = list = new List<Action<SocketIOEvent>>();
            list.Add(callback);
        }

        public void Emit(string ev) { Emit(ev, null); }

        // Sent in order; what is emitted before the connection opens is sent when it does.
        public void Emit(string ev, JSONObject data)
        {
            lock (gate)
            {
                if (IsConnected) Send(ev, data);
                else unsent.Add(new KeyValuePair<string, JSONObject>(ev, data));
            }
        }

        void Send(string ev, JSONObject data)
        {
            SocketIOClient.SocketIO c = client;
            sending = sending.ContinueWith(async _ =>
            {
                try { await (data == null ? c.EmitAsync(ev) : c.EmitAsync(ev, new[] { data.ToPayload() })); }
                catch (Exception x) { Debug.Log("[SocketIO] emit " + ev + " failed: " + x.Message); }
            }, TaskScheduler.Default).Unwrap();
        }

        // Starts a connection in the background; the result comes as "open" or "error" on a later frame.
        public void Connect()
        {
            lock (gate) { if (client != null) return; }
            Uri server;
            try { server = ServerUri(); }
            catch (Exception x) { received.Enqueue(ErrorEvent("bad server url: " + x.Message)); return; }

            var options = new SocketIOClient.SocketIOOptions { Reconnection = false, ConnectionTimeout = TimeSpan.FromSeconds(10) };
            var c = new SocketIOClient.SocketIO(server, options);
            c.OnConnected += (s, a) =>
            {
                lock (gate)
                {
                    if (c != client) return;
                    foreach (KeyValuePair<string, JSONObject> m in unsent) Send(m.Key, m.Value);
                    unsent.Clear();
                }
                received.Enqueue(new SocketIOEvent("open"));
            };
            c.OnDisconnected += (s, reason) => { if (c == client) { Drop(c); received.Enqueue(new SocketIOEvent("close")); } };
            c.OnError += (s, message) =>
            {
                if (c != client) return;
                if (!c.Connected) Drop(c); // a failed attempt: Connect may try again
                received.Enqueue(ErrorEvent(message));
            };
            c.OnAny((ev, ctx) =>
            {
                received.Enqueue(new SocketIOEvent(ev, FirstArgument(ctx.RawText)));
                return Task.CompletedTask;
            });
            lock (gate) client = c;
            Task.Run(async () =>
            {
                try { await c.ConnectAsync(); if (!c.Connected) throw new Exception("not connected"); }
                catch (Exception x)
                {
                    if (c != client) return;
                    Drop(c);
                    received.Enqueue(ErrorEvent(x.Message));
                }
            });
        }

        // Closes the socket (the game calls this when it is paused).
        public void OnApplicationQuit() { Close(true); }

        void Close(bool tell)
        {
            SocketIOClient.SocketIO c;
            lock (gate) { c = client; if (c == null) return; }
            bool wasConnected = c.Connected;
            Drop(c);
            Task.Run(async () => { try { await c.DisconnectAsync(); } catch (Exception) { } c.Dispose(); });
            if (tell && wasConnected) received.Enqueue(new SocketIOEvent("close"));
        }

        void Drop(SocketIOClient.SocketIO c) { lock (gate) { if (client == c) client = null; } }

        Uri ServerUri()
        {
            string s = Environment.GetEnvironmentVariable("SOCKET_SERVER");
            if (string.IsNullOrEmpty(s)) s = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(s)) s = url;
            // Only the scheme, host and port of the chosen address are used, so the path and query
            // of url are dropped, and ws or wss become http or https for SocketIOClient; the
            // plug-in opens url as written.
            var u = new UriBuilder(new Uri(s).GetLeftPart(UriPartial.Authority));
            if (u.Scheme == "ws") u.Scheme = "http";
            if (u.Scheme == "wss") u.Scheme = "https";
            return u.Uri;
        }

        static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static SocketIOEvent ErrorEvent(string message)
        {
            return new SocketIOEvent("error", new JSONObject(JsonSerializer.Serialize(message ?? "", Plain)));
        }

        // RawText is ["event", data, ...]; the plug-in gives the first data item.
        static JSONObject FirstArgument(string rawText)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(rawText))
                {
                    JsonElement root = doc.RootElement;
                    return root.ValueKind == JsonValueKind.Array && root.GetArrayLength() > 1 ? new JSONObject(root[1].GetRawText()) : null;
                }
            }
            catch (Exception) { return null; }
        }
    }
}
