// The Talk scene: the talk list, free talk over the chat server stand-in, stamps, calls, pictures,
// wallpaper, screenshot share, hints, group talk, event talk and past events; then the rules of the chat replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives a GameRun through the Talk scene against canned game-server answers registered with
/// run.Answer and, for chat tests, a local ChatServer wrapped by Chat, whose URL goes into
/// SOCKET_SERVER. Start fills in the answers and PlayerPrefs that every test shares. The string
/// builders produce JSON with single quotes, which J turns into double quotes before anything is
/// written. Each test presses controller methods or taps objects by path, waits with RunUntil or
/// Until, then checks the text dump in run.Screen, object visibility, the posts the game made, the
/// chat events and the local chat database. Chat is created before Start in each using pair, so
/// SOCKET_SERVER is already set when the run launches.
/// </summary>
public class TalkTests
{
	/// <summary>
	/// Path prefix of the free talk objects in the hierarchy; tests append child names to it to
	/// build lookup paths for Host.At and for lines in the screen dump.
	/// </summary>
	const string FreeTalk = "TalkController/FreeTalk/";
	const string Send = "FreeTalkController.tappedSend";

	// The chat server stand-in on a free port, answering from its own folder; what it took is in Events.
	sealed class Chat : IDisposable
	{
		/// <summary>
		/// A fresh folder per instance, named with a 32-digit hex Guid, so two Chat objects never
		/// read each other's answer files.
		/// </summary>
		readonly string data = Path.Combine(Path.GetTempPath(), "chat-test-" + Guid.NewGuid().ToString("N"));
		readonly StandIn.ChatServer server;

		public Chat()
		{
			// Binding to port 0 makes the OS pick a free port; the number is read back and the
			// listener stopped so the ChatServer can bind that port itself.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// Dispose clears this variable again, so it only holds while the Chat is alive.
			Environment.SetEnvironmentVariable("SOCKET_SERVER", url);
			// Default answers are written before the server starts. The publish reply value holds
			// two parts split by a comma, and the free talk test expects them as two separate
			// bubbles and two log rows. It also asks for 3 lovers points.
			Answer("publishme.json", "{'reply_time':'08:01'}");
			Answer("publish.json", Reply("そうなんだ,もっと聞かせて", ",'is_add_point':'1','add_lovers_point':'3'"));
			server = new StandIn.ChatServer(data, url);
			server.Start();
		}

		/// <summary>
		/// Writes one answer file under the chat folder. File.WriteAllText overwrites an existing
		/// file, so a test can replace a default answer, and the answer passes through J.
		/// </summary>
		public void Answer(string file, string json)
		{
			// The directory is taken from the full target path, so a name such as
			// "publish/value=X.json" also creates the "publish" subfolder.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, "chat", file)));
			File.WriteAllText(Path.Combine(data, "chat", file), J(json));
		}

		// The messages the game emitted under that event name.
		public List<Dictionary<string, JsonElement>> Events(string name)
		{
			// Keeps the server's order of events and parses each payload again on every call, so
			// callers get a new list that reflects everything received so far.
			return server.Events.Where(e => e.Key == name).Select(e => JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(e.Value)).ToList();
		}

		public void Dispose()
		{
			server.Stop();
			Environment.SetEnvironmentVariable("SOCKET_SERVER", null);
			// An IOException while deleting is ignored, so a file still held open does not fail a
			// test that has otherwise passed.
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// Every single quote becomes a double quote, so values passed through the builders cannot
	/// contain an apostrophe.
	/// </summary>
	static string J(string json) { return json.Replace('\'', '"'); }

	/// <summary>
	/// Builds a chat reply from user 7 for character 1. The more argument is pasted in raw and must
	/// begin with a comma, for example ",'lovers_level':'5'".
	/// </summary>
	static string Reply(string value, string more = "")
	{
		return "{'user_id':'7','chara_id':'1','value':'" + value + "','reply_time':'08:02'" + more + "}";
	}

	/// <summary>
	/// has is the has_get flag ("1" owned, "0" not) and effect fills effect_kind. Start passes "1"
	/// only for wallpaper 201, the one the wallpaper test expects to turn the name text white.
	/// </summary>
	static string Item(string id, string kind, string chara, string file, string has, string effect = "0")
	{
		return "{'item_id':'" + id + "','item_kind':'" + kind + "','chara_id':'" + chara + "','file_name':'" + file
			+ "','effect_kind':'" + effect + "','effect_amount':'0','is_set':'0','has_get':'" + has + "','event_master_id':'0','is_show':'1'}";
	}

	/// <summary>
	/// Every character starts at 0 lovers points and level 1, and items is pasted into t_item as
	/// raw joined objects. The free talk test's posted total of 3 rests on this 0.
	/// </summary>
	static string Chara(string id, string name, string items)
	{
		return "{'chara_id':'" + id + "','lovers_point':'0','lovers_level':'1','past_necessary_point':'0','next_necessary_point':'100',"
			+ "'chara_name':'" + name + "','t_still':[],'t_item':[" + items + "],'t_episode':[],'naked_file':''}";
	}

	/// <summary>
	/// lines is a raw, comma-joined list of t_story_talk objects. file names the talk's voice,
	/// which the group test expects to play when the call is answered.
	/// </summary>
	static string Talk(string id, string read, string title, string lines, string file = "")
	{
		return "{'episode_talk_id':'" + id + "','title':'" + title + "','is_read':'" + read + "','file_name':'" + file
			+ "','event_master_id':'0','t_story_talk':[" + lines + "]}";
	}

	/// <summary>
	/// members and talks are raw joined objects, so callers add their own commas between entries.
	/// </summary>
	static string Group(string id, string icon, string name, string members, string talks)
	{
		return "{'episode_talk_group_id':'" + id + "','group_icon':'" + icon + "','group_name':'" + name + "','group_description':'',"
			+ "'t_episode_talk_group_member':[" + members + "],'t_user_episode_talk':[" + talks + "]}";
	}

	/// <summary>
	/// Two groups: group 1 with one read talk, and group 3 with two members, read talk 3 and talk 4
	/// whose is_read comes from read. Start serves Groups("0") for the list and Groups("1") for the
	/// read endpoint, so talk 4 counts as unread until it has been played.
	/// </summary>
	static string Groups(string read)
	{
		return "[" + Group("1", "1", "獅子央", "{'chara_id':'1'}", Talk("1", "1", "はじめまして", "{'chara_id':'1','time':'10:00','message':'よろしくな'}")) + ","
			+ Group("3", "group_1", "みんな", "{'chara_id':'1'},{'chara_id':'2'}", Talk("3", "1", "作戦会議", "{'chara_id':'1','time':'18:00','message':'集合だ'}")
			+ "," + Talk("4", read, "夜の電話", "{'chara_id':'1','time':'21:00','message':'起きてるか？'},{'chara_id':'0','time':'21:01','message':'起きてるよ'},"
			+ "{'chara_id':'1','time':'21:02','message':'called'}", "voice_talk_4")) + "]";
	}

	// A returning user on the device that knows the user (so the chat is set up at launch): partner 1 with stamps
	// (101 used, 102 earning, 103 not owned) and wallpapers (201 owned, white text; 202 not), character 2 with stamp 121, the
	// reply counter at 7 of 10, reply pictures, a hint, a share present to get, and the talk groups.
	static GameRun Start(string hints = "{'hint_text':'話しかけてみよう','time_status':'0'}", string events = "[]")
	{
		// Every answer is registered here before any scene starts, so the first requests already
		// find them.
		GameRun run = new GameRun();
		run.ServeLaunch();
		// events defaults to an empty array, which leaves the event rows out of the list.
		run.Answer("api/16/t_event.php.json", J(events));
		run.Answer("api/16/t_user_chara.php.json", J("{'t_user_chara':[" + Chara("1", "獅子央", Item("101", "4", "1", "stamp_101", "1") + ","
			+ Item("102", "4", "1", "stamp_102", "1") + "," + Item("103", "4", "1", "stamp_103", "0") + "," + Item("201", "10", "1", "bg_201", "1", "1") + ","
			+ Item("202", "10", "1", "bg_202", "0")) + "," + Chara("2", "千歳", Item("121", "4", "2", "stamp_121", "1")) + "],'is_get_level_up_talk':'0'}"));
		run.Answer("api/16/user_status.php.json", J("{'t_maintenance':{'is_mente':'0','is_update':'0','new_version':'1.0.0'},"
			+ "'badges':{'count_present':'0','count_talk':'0'},'share_item':{'item_kind':'5','amount':'1','can_add':'1'}}"));
		// add_count 7 against max_add_count_text 10 leaves 10 - 7 = 3 replies, the count the free
		// talk title area shows.
		run.Answer("api/16/user_talk_status.php.json", J("{'t_reply_user_history':[{'add_count':'7','t_reply_user_stamp_history':"
			+ "[{'chara_id':'1','item_ids':'101'}]}],'t_reply_image':[{'reply_image_id':'1','file_name':'reply_1.png'},"
			+ "{'reply_image_id':'2','file_name':'reply_2.png'}],'max_add_count_text':'10','banner_file_name':'','t_freetalk_hint':[" + hints + "]}"));
		run.Answer("api/16/story_talk.php.json", J(Groups("0")));
		run.Answer("api/16/story_talk.php/read.json", J(Groups("1")));
		// These two keys are set before any scene loads; charaId "1" makes character 1 the partner
		// whose free talk opens.
		PlayerPrefs.SetString("isTutoFinish", "4");
		PlayerPrefs.SetString("charaId", "1");
		// WasShow is static, so it keeps its value between tests in one process; resetting it lets
		// the share popup show again.
		SharePopupController.WasShow = false;
		return run;
	}

	/// <summary>
	/// Waits in real time rather than game frames; tests use it where the answer comes from the
	/// chat server over the socket.
	/// </summary>
	static bool Until(GameRun run, Func<bool> done) { return run.RunUntilInRealTime(done); }

	/// <summary>
	/// A missing object counts as not shown, and activeInHierarchy is false when any parent is
	/// inactive.
	/// </summary>
	static bool Shown(string path) { GameObject g = Host.At(path); return g != null && g.activeInHierarchy; }

	static void OpenFreeTalk(GameRun run)
	{
		run.StartAt("Talk");
		run.Press("GroupListController.tappedFreeTalk");
		// Five frames give the free talk panel time to open before the test reads the screen.
		run.Frames(5);
	}

	/// <summary>
	/// Types into the input field through a "type" press, then sends it; with nothing typed, Send
	/// emits no publish.
	/// </summary>
	static void Say(GameRun run, string text)
	{
		run.Press("type " + FreeTalk + "InputText " + text);
		run.Press(Send);
	}

	[Fact]
	public void TalkListShowsUnreadCountsGroupsUnreadFirstTheEventAndPastEvents()
	{
		// Uses Events() so the list has an open event and a joined closed one.
		using (GameRun run = Start(events: Events()))
		{
			run.StartAt("Top");
			// Rows inserted with the last argument false are counted unread; two of them give the
			// badge count of 2.
			SocketIOManager.instance.DatabaseHelper.InsertDB(1, "おはよう", "08:00", false);
			SocketIOManager.instance.DatabaseHelper.InsertDB(1, "起きてる？", "08:01", false);
			run.Load("Talk");
			Assert.True(run.RunUntil(() => run.Screen.Contains("FreeTalkCharaIcon")), run.Screen);
			Assert.Contains("[text] TalkController/GroupList/FreeTalkBadge/NumOfNotice: 2", run.Screen);
			string[] rows = Host.At("TalkController/GroupList/ScrollContents").transform.Cast<Transform>().Select(t => t.name).ToArray();
			// Expected order: free talk, the open event, the two groups with the unread group
			// first, then the past-events row.
			Assert.Equal(new[] { "FreeTalk", "EventGroupList", "GroupList(Clone)", "GroupList(Clone)", "PastEventListRow" }, rows);
			// The first group clone is group 3, because its talk 4 is unread under Groups("0").
			Assert.Equal("みんな", Host.At("TalkController/GroupList/ScrollContents/GroupList(Clone)#1/Name").GetComponent<UnityEngine.UI.Text>().text);
			// A badge of 1 comes from talk 4, the only unread talk.
			Assert.Contains("Badge/NumOfNotice: 1", run.Screen);
			Assert.Contains("EventGroupList/Message: 開催期間 : 2026/12/10〜2026/12/24", run.Screen);
			// Event 2 is closed and has an event_user_id, and that is what brings up the
			// past-events row.
			Assert.True(Shown("TalkController/GroupList/ScrollContents/PastEventListRow"));
			run.Press("GroupListController.OnClickLoadMypage");
			Assert.True(run.RunUntil(() => run.Scene == "Mypage"));
		}
	}

	[Fact]
	public void AGroupListThatFailsToLoadStillTakesAwayTheLoadingScreen()
	{
		using (GameRun run = Start())
		{
			run.StartAt("Top");
			// GAME_SERVER is pointed at a local port after the launch data has been served, so the
			// story_talk request fails.
			Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");
			run.Load("Talk");
			// The failed request's URL shows up on screen, which marks that the error path has
			// run.
			Assert.True(run.RunUntil(() => run.Screen.Contains("URL: https://game.example/api/16/story_talk.php")), run.Screen);
			run.Frames(5);
			// The loading overlay must be gone even though the list never loaded.
			Assert.False(Shown("LoadingManager/LoadingProcess"));
		}
	}

	[Fact]
	public void FreeTalkSendsEachMessageShowsTheEchoAndTheReplySplitIntoBubbles()
	{
		using (Chat chat = new Chat())
		using (GameRun run = Start())
		{
			OpenFreeTalk(run);
			Assert.Contains("[text] " + FreeTalk + "TitleText: フリートーク 獅子央", run.Screen);
			// 10 - 7 = 3, from Start's reply counter.
			Assert.Contains("[text] " + FreeTalk + "RemainingAddCount: あと<size=45>3</size>回", run.Screen);
			// A send with empty input; the later count of exactly two publish events shows it
			// emitted nothing.
			run.Press(Send);
			Say(run, "こんにちは");
			Assert.True(Until(run, () => run.Screen.Contains("Message: もっと聞かせて")), run.Screen);
			Say(run, "また明日");
			// Splitting on the reply text gives 3 pieces when it appears twice, once per message
			// sent.
			Assert.True(Until(run, () => chat.Events("publish").Count == 2 && run.Screen.Split("Message: もっと聞かせて").Length == 3), run.Screen);
			Dictionary<string, JsonElement> sent = chat.Events("publish")[0];
			// is_add_point is "1" because the counter is still under the daily maximum.
			Assert.Equal(new[] { "7", "1", "こんにちは", "1" }, new[] { "user_id", "chara_id", "value", "is_add_point" }.Select(f => sent[f].GetString()));
			Assert.Contains("[text] " + FreeTalk + "Content/ListMe(Clone)/MessageBox/MessageBg/Message: こんにちは", run.Screen);
			Assert.Contains("[text] FreeTalkGainListController/LoversPointStandard/Amount: +3", run.Screen);
			// The posted total is 0 + 3, from the starting points in Chara and add_lovers_point in
			// the default reply.
			Assert.Equal("3", run.Posts("api/16/t_user_chara.php").First(p => p.ContainsKey("lovers_point"))["lovers_point"]);
			DataTable log = SocketIOManager.instance.DatabaseHelper.findByCharaId(1);
			// Rows come newest first. Each reply's two comma parts are stored as two rows, the
			// second part newer, so each message is followed by the two parts of its reply, in
			// reverse.
			Assert.Equal(new[] { "もっと聞かせて", "そうなんだ", "また明日", "もっと聞かせて", "そうなんだ", "こんにちは" }, log.Rows.Take(6).Select(r => (string)r["chat_log"]));
			// Messages arriving while the free talk is open leave no unread rows.
			Assert.Equal(0, (int)SocketIOManager.instance.DatabaseHelper.countUnreadByCharaId(1).Rows[0]["count"]);
		}
	}

	[Fact]
	public void StampTrayListsOwnedStampsWithUpMarksAndATapSendsTheStamp()
	{
		using (Chat chat = new Chat())
		using (GameRun run = Start())
		{
			// publishme answers are chosen by item_id, so each stamp sent gets its own stamp
			// reply.
			chat.Answer("publishme/item_id=121.json", "{'value':'[stamp:121]'}");
			chat.Answer("publishme/item_id=101.json", "{'value':'[stamp:101]'}");
			// The badge key for stamp 121 is set here; sending that stamp must remove it.
			PlayerPrefs.SetInt("stamp_badge121", 1);
			OpenFreeTalk(run);
			run.Press("FreeTalkController.tappedStampList");
			string tray = FreeTalk + "StampWrap/Scroll/ScrollView/Viewport/Content/StampList(Clone)";
			Assert.False(Shown(tray + "#1/UpImg"));
			Assert.True(Shown(tray + "#2/UpImg"));
			Assert.True(Shown(tray + "#3"));
			Assert.False(Shown(tray + "#4"));
			// Switches the tray to character 2's stamps, where the first cell is stamp 121.
			run.Press("FreeTalkController.tappedOpenStampList 2");
			run.Frames(2);
			Assert.Contains("[image] " + tray + ": stamp_121", run.Screen);
			// Opening character 2's tray clears the up mark on its first cell.
			Assert.False(Shown(tray + "#1/UpImg"));
			run.Press("tap " + tray + "#1");
			Assert.True(Until(run, () => run.Screen.Contains("ListMeImg(Clone)/MessageBox/MessageBg/ThumbNailList: stamp_121")), run.Screen);
			Assert.Equal("121", chat.Events("publish")[0]["item_id"].GetString());
			Assert.False(PlayerPrefs.HasKey("stamp_badge121"));
			run.Press("FreeTalkController.tappedStampList");
			run.Frames(2);
			run.Press("tap " + tray + "#1");
			Assert.True(Until(run, () => run.Screen.Contains("ListMeImg(Clone)/MessageBox/MessageBg/ThumbNailList: stamp_101")), run.Screen);
			// A received stamp is logged as its bracketed text rather than as an image.
			Assert.Contains("[stamp:101]", SocketIOManager.instance.DatabaseHelper.findByCharaId(1).Rows.Select(r => (string)r["chat_log"]));
		}
	}

	[Fact]
	public void ACallingReplyRingsAndAnsweringPlaysTheVoiceThenCloses()
	{
		using (Chat chat = new Chat())
		using (GameRun run = Start())
		{
			// This reply's value asks for a call, naming the voice to play.
			chat.Answer("publish/value=電話して.json", Reply("[calling:voice_call_1]"));
			OpenFreeTalk(run);
			Say(run, "電話して");
			Assert.True(Until(run, () => Shown("TalkPopupController/CallPopup")), run.Screen);
			Assert.Contains("[text] TalkPopupController/CallPopup/CharactorName: 獅子央", run.Screen);
			Assert.Contains("[sound] IncomingCall", run.Screen);
			run.Press("CallPopupController.AnswerThePhone");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[sound] voice_call_1")), run.Screen);
			// The popup closes when the voice ends, and the music comes back.
			Assert.True(run.RunUntil(() => !Shown("TalkPopupController/CallPopup")));
			Assert.False(Shown("TalkPopupController/FinishPopup"));
			// The background music volume comes back to the saved bgm setting once the call ends.
			Assert.Equal(PlayerPrefs.GetFloat("bgm"), BgmPlayer.instance.GetComponent<AudioSource>().volume);
			// Counts the rings so far, so the next check can prove that a second call rings once
			// more.
			int rings = run.Screen.Split("[sound] IncomingCall").Length;
			Say(run, "電話して");
			Assert.True(Until(run, () => Shown("TalkPopupController/CallPopup")), run.Screen);
			Assert.Equal(rings + 1, run.Screen.Split("[sound] IncomingCall").Length);
		}
	}

	[Fact]
	public void APictureReplyOpensFullSizeAndAnUnreachableOneShowsThePopupsError()
	{
		using (Chat chat = new Chat())
		using (GameRun run = Start())
		{
			// Image ids 1 and 2 map to reply_1 and reply_2 through t_reply_image in Start.
			chat.Answer("publish/value=写真.json", Reply("[image:1]"));
			chat.Answer("publish/value=もう一枚.json", Reply("[image:2]"));
			OpenFreeTalk(run);
			string thumb = "tap " + FreeTalk + "Content/ListImg(Clone)/MessageBox/MessageBg/ThumbNailList";
			Say(run, "写真");
			Assert.True(Until(run, () => run.Screen.Contains("ThumbNailList: reply_1")), run.Screen);
			run.Press(thumb);
			Assert.True(run.RunUntil(() => run.Screen.Contains("[image] TalkPopupController/ReplyImagePopup/ReplyImage: reply_1")), run.Screen);
			run.Press("TalkPopupController.HideReplyImagePopup");
			Assert.True(run.RunUntil(() => !Shown("TalkPopupController/ReplyImagePopup")));
			Say(run, "もう一枚");
			Assert.True(Until(run, () => run.Screen.Contains("ThumbNailList: reply_2")), run.Screen);
			// The game server is made unreachable only after the thumbnail has shown, so the
			// full-size load is what fails.
			Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");
			run.Press(thumb);
			Assert.True(run.RunUntil(() => Shown("TalkPopupController/ReplyImagePopup/ErrorMessage")), run.Screen);
			// On failure the small loading mark is hidden and the error message shows instead.
			Assert.False(Shown("TalkPopupController/ReplyImagePopup/MiniLoading"));
		}
	}

	[Fact]
	public void AnOwnedWallpaperIsSetAndANotOwnedOneLeadsToTheGacha()
	{
		using (GameRun run = Start())
		{
			run.StartAt("Top");
			// One unread row makes sure a bubble exists, so the name text colour can be read.
			SocketIOManager.instance.DatabaseHelper.InsertDB(1, "おはよう", "08:00", false);
			run.Load("Talk");
			run.Frames(2);
			run.Press("GroupListController.tappedFreeTalk");
			Assert.True(run.RunUntil(() => Host.At(FreeTalk + "Content/List(Clone)") != null), run.Screen);
			UnityEngine.UI.Text name = Host.At(FreeTalk + "Content/List(Clone)/MessageBox/Name").GetComponent<UnityEngine.UI.Text>();
			// 0.4 is the name colour before a wallpaper is chosen.
			Assert.Equal(0.4f, name.color.r);
			run.Press("FreeTalkController.OnClickBgChangeBtn");
			string cell = "tap " + FreeTalk + "FreeTalkBgChange/ScrollContents/Thumbnail(Clone)#";
			Assert.True(run.RunUntil(() => run.Screen.Contains("Thumbnail(Clone): bg_202")), run.Screen);
			// Cell 2 is bg_201, which is owned and has effect_kind 1; choosing it turns the name
			// white (red channel 1).
			run.Press(cell + "2");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[image] " + FreeTalk + "Bg: bg_201")), run.Screen);
			Assert.Equal(1f, name.color.r);
			run.Press("FreeTalkBgChangeController.OnClickChange");
			Assert.True(run.RunUntil(() => run.Posts("api/16/t_user_chara.php").Any(p => p.ContainsKey("item_ids"))));
			Dictionary<string, string> post = run.Posts("api/16/t_user_chara.php").Last();
			// Expected values: the posted item id 201, with change and background_ft both "1".
			Assert.Equal(new[] { "201", "1", "1" }, new[] { post["item_ids"], post["change"], post["background_ft"] });
			// Cell 3 is bg_202, which is not owned, so Change opens the gacha popup instead of
			// posting.
			run.Press(cell + "3");
			run.Press("FreeTalkBgChangeController.OnClickChange");
			Assert.Contains("[text] PopupManager/SelectBody: 期間限定ガチャで配信中！今すぐGETしよう！", run.Screen);
			run.Frames(10);
			run.Press("PopupManager.OnPressAcceptBtn");
			Assert.True(run.RunUntil(() => run.Scene == "Mypage"));
			// Exactly one item_ids post shows that the not-owned wallpaper posted nothing.
			Assert.Single(run.Posts("api/16/t_user_chara.php").Where(p => p.ContainsKey("item_ids")));
		}
	}

	[Fact]
	public void AScreenshotIsSavedAndSharingItRegistersThePresentOnlyWhenAccepted()
	{
		using (GameRun run = Start())
		{
			OpenFreeTalk(run);
			// The ticket count 1 comes from share_item amount in Start's user_status answer.
			Assert.Contains("[text] TalkPopupController/SharePopup/TextObj: <size=40>チケット×</size>1", run.Screen);
			run.Press("ScreenshotUtill.saveScreenshot");
			Assert.True(run.RunUntil(() => run.Screen.Contains("SelectTitle: Twitter投稿")), run.Screen);
			// Exactly one png in the cache folder means one save made one file.
			Assert.Single(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("PLAYER_DATA"), "cache"), "*.png"));
			// Frames are run before each popup button press so the popup can settle; cancelling
			// must post nothing.
			run.Frames(10);
			run.Press("PopupManager.OnPressCancelBtn");
			run.Frames(10);
			run.Press("ScreenshotUtill.saveScreenshot");
			run.Frames(15);
			run.Press("PopupManager.OnPressAcceptBtn");
			Assert.True(run.RunUntil(() => run.Posts("api/16/user_status.php").Any(p => p.ContainsKey("add_share_item"))));
			// Only the accepted share posts add_share_item, so there is exactly one such post.
			Assert.Single(run.Posts("api/16/user_status.php").Where(p => p.ContainsKey("add_share_item")));
		}
	}

	[Fact]
	public void TheHintShowsOnFreeTalkUntilItIsSetOff()
	{
		using (GameRun run = Start())
		{
			OpenFreeTalk(run);
			Assert.Contains("[text] TalkPopupController/HintPopup/TextObj: 話しかけてみよう", run.Screen);
			run.Press("HintPopupController.changeHintShowState");
			run.Frames(10);
			run.Press("PopupManager.OnPressCancelBtn");
			// After the hint is switched off, isShowHint is stored as 0.
			Assert.Equal(0, PlayerPrefs.GetInt("isShowHint"));
			Assert.Contains("[text] PopupManager/AlertBody: ヒントの設定が完了しました。", run.Screen);
			// Reloading the scene and reopening free talk checks that the setting is kept.
			run.Load("Talk");
			run.Frames(2);
			run.Press("GroupListController.tappedFreeTalk");
			run.Frames(30);
			Assert.False(Shown("TalkPopupController/HintPopup"));
		}
	}

	[Fact]
	public void AGroupTalkPlaysItsLinesRingsTheCallAndComesBackRead()
	{
		using (GameRun run = Start())
		{
			run.StartAt("Talk");
			Assert.True(run.RunUntil(() => run.Screen.Contains("GroupList(Clone)/Name: みんな")));
			// Group clone 1 is group 3, listed first because it is unread.
			run.Press("tap TalkController/GroupList/ScrollContents/GroupList(Clone)#1");
			// Row 2 is talk 4, the unread night-call talk that shows the New mark.
			string row = "TalkController/StoryTalkList/ScrollContents/StoryTalkRow(Clone)#2";
			Assert.Contains("[text] TalkController/StoryTalkList/ScrollContents/StoryTalkRow(Clone)/Title: 夜の電話", run.Screen);
			Assert.True(Shown(row + "/New"));
			run.Press("tap " + row);
			Assert.True(run.RunUntil(() => run.Screen.Contains("StoryTalk/Content/List(Clone)/MessageBox/MessageBg/Message: 起きてるか？")), run.Screen);
			// Opening talk 4 posts it as read.
			Assert.Equal("4", run.Posts("api/16/story_talk.php").Last()["episode_talk_id"]);
			Assert.Equal("1", run.Posts("api/16/story_talk.php").Last()["read"]);
			// Stepping past the last line starts the call, because the talk has a voice file.
			run.Press("StoryTalkController.tappedNext");
			Assert.True(run.RunUntil(() => Shown("TalkPopupController/CallPopup")), run.Screen);
			Assert.Contains("StoryTalk/Content/ListMe(Clone)/MessageBox/MessageBg/Message: 起きてるよ", run.Screen);
			run.Press("CallPopupController.AnswerThePhone");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[sound] voice_talk_4")));
			run.Press("CallPopupController.CloseCallPopup");
			Assert.True(run.RunUntil(() => Shown("TalkPopupController/FinishPopup")));
			// The list is refreshed from the read answer, Groups("1"), where talk 4 is read, so
			// the New mark goes away.
			run.Press("TalkController.ShowStoryTalkList");
			run.Frames(2);
			Assert.False(Shown(row + "/New"));
		}
	}

	// A talk event (3, open, level 1, progress 1) and two closed ones, 2 joined and 1 not; its talks: level 0 read,
	// level 1 unread unlocking event story 5, level 3.
	static string Events()
	{
		// Event 1 has no user and is closed, event 2 is closed with user 12, and event 3 is open
		// with user 13.
		return "[" + Event("1", "0", null) + "," + Event("2", "0", "12") + "," + Event("3", "1", "13") + "]";
	}

	/// <summary>
	/// A null user is written as a bare JSON null instead of a quoted string. progress defaults to
	/// "1" so StartEvent can find and swap it.
	/// </summary>
	static string Event(string id, string open, string user, string progress = "1")
	{
		return "{'event_master_id':'" + id + "','publish_date':'2026-12-10 00:00:00','publish_end':'2026-12-24 23:59:59','is_open':'" + open + "',"
			+ "'event_user_id':" + (user == null ? "null" : "'" + user + "'") + ",'event_lovers_level':'1','event_lovers_point':'10',"
			+ "'past_necessary_point':'0','next_necessary_point':'50','progress':'" + progress + "','event_type_id':'1','event_candy':'0','event_gem':'0',"
			+ "'group_name':'イベント" + id + "','t_event_user_reply':[{'item_ids':'','event_reply_wrap_ids':'','event_reply_wrap_ids_first':'',"
			+ "'event_reply_wrap_ids_daily':'','add_count':'0','max_add_count_text':'10'}],"
			+ "'event_reply_keyword_data':{'t_event_reply_wrap':[],'t_event_reply_keyword_innner':[]},"
			+ "'falling_obj':{'generate_span':'1','fall_speed':'1','shake_speed':'1','asset_bundles':[]}}";
	}

	static GameRun StartEvent()
	{
		// The progress=2 answer is the same event list with every progress raised from 1 to 2,
		// served when the game posts a progress of 2.
		GameRun run = Start(events: Events());
		run.Answer("api/16/t_event.php/progress=2.json", J(Events().Replace("'progress':'1'", "'progress':'2'")));
		// Shared head of each event talk entry, all for event 3 and all with has_get "1"; each
		// line below adds the id, story id, title, level and read flag.
		string talk = "{'event_master_id':'3','file_name':'','is_memorial_still':'0','has_get':'1',";
		run.Answer("api/16/event_situation_talk.php.json", J("{'t_event_episode_talk_group':[{'t_event_episode_talk':["
			+ talk + "'event_episode_talk_id':'31','event_episode_id':'0','title':'第1話 月の出','event_lovers_level':'0','is_read':'1'},"
			+ talk + "'event_episode_talk_id':'32','event_episode_id':'5','title':'第2話 月の道','event_lovers_level':'1','is_read':'0'},"
			+ talk + "'event_episode_talk_id':'33','event_episode_id':'0','title':'第3話 満月','event_lovers_level':'3','is_read':'0'}]}]}"));
		// Every event talk plays these two lines: a character line and then the user's line.
		run.Answer("api/16/event_situation_talk.php/read.json", J("{'t_event_story_talk':[{'chara_id':'1','time':'20:00','message':'月が出てるぞ'},"
			+ "{'chara_id':'0','time':'20:01','message':'きれいだね'}],'t_event_episode_talk_group_member':[{'chara_id':'1','chara_name':'獅子央'}],"
			+ "'t_episode_talk_group':[]}"));
		run.StartAt("Talk");
		return run;
	}

	const string NowRow = "TalkController/EventStoryTalkList/NowScrollContents/NowEventTalkRow(Clone)#";

	[Fact]
	public void AnEventTalkListsLevelLocksPlaysTheTalkAndEndsOnTheFinishPopup()
	{
		using (GameRun run = StartEvent())
		{
			run.Press("GroupListController.tappedEventGroupList 3");
			Assert.True(run.RunUntil(() => run.Screen.Contains("Title: 満月")), run.Screen);
			// The level-0 talk's level label reads START instead of a number.
			Assert.Contains("[text] TalkController/EventStoryTalkList/NowScrollContents/NowEventTalkRow(Clone)/Level: <size=30>START</size>", run.Screen);
			// Only talk 33 is locked; it needs level 3 while the event level is 1.
			Assert.Equal(new[] { false, false, true }, new[] { 1, 2, 3 }.Select(i => Shown(NowRow + i + "/Key")));
			// Talk 31 is read and talk 32 is not, so only row 2 shows New.
			Assert.Equal(new[] { false, true }, new[] { 1, 2 }.Select(i => Shown(NowRow + i + "/New")));
			// Opening the list posts a progress update to the event endpoint.
			Assert.True(run.RunUntil(() => run.Posts("api/16/t_event.php").Any(p => p.ContainsKey("progress"))));
			run.Press("tap " + NowRow + "1");
			Assert.True(run.RunUntil(() => run.Screen.Contains("EventStoryTalk/Content/List(Clone)/MessageBox/MessageBg/Message: 月が出てるぞ")), run.Screen);
			Assert.Equal("31", run.Posts("api/16/event_situation_talk.php").Last()["event_episode_talk_id"]);
			run.Press("EventStoryTalkController.tappedNext");
			Assert.Contains("EventStoryTalk/Content/ListMe(Clone)/MessageBox/MessageBg/Message: きれいだね", run.Screen);
			run.Press("EventStoryTalkController.tappedNext");
			// Two Next presses go past both lines; closing the finish popup then brings up the
			// event finish popup.
			run.Press("EventStoryTalkController.closeFinishPopup");
			Assert.True(run.RunUntil(() => Shown("EventPopupController/EventTalkFinishPopup")));
			run.Press("EventTalkFinishPopup.OnClickShowFreeTalk");
			Assert.True(run.RunUntil(() => Shown("TalkController/FreeTalk") && !Shown("TalkController/EventStoryTalk")));
		}
	}

	[Fact]
	public void ATalkThatUnlocksAStoryOffersItAndOneAboveTheEventLevelShowsTheNotEnoughPopup()
	{
		using (GameRun run = StartEvent())
		{
			run.Press("GroupListController.tappedEventGroupList 3");
			Assert.True(run.RunUntil(() => run.Screen.Contains("Title: 満月")), run.Screen);
			// Row 3 is talk 33, above the event level, so it opens the not-enough popup instead of
			// the talk.
			run.Press("tap " + NowRow + "3");
			Assert.True(Shown("EventPopupController/EventNotEnoughPopup"));
			Assert.Contains("[text] EventPopupController/EventNotEnoughPopup/NeedEventLoversLevel: 3", run.Screen);
			run.Press("EventNotEnoughPopup.MoveFreeTalk");
			Assert.True(run.RunUntil(() => Shown("TalkController/FreeTalk") && !Shown("TalkController/EventStoryTalkList")));
			run.Press("TalkController.HideAll");
			// HideAll and then ShowEventStoryTalkList bring the list back on its own.
			run.Press("TalkController.ShowEventStoryTalkList");
			Assert.True(run.RunUntil(() => Shown(NowRow + "3")), run.Screen);
			run.Press("tap " + NowRow + "2");
			// Either line counts, since the talk may already show its second line.
			Assert.True(run.RunUntil(() => run.Screen.Contains("Message: きれいだね") || run.Screen.Contains("Message: 月が出てるぞ")), run.Screen);
			run.Press("EventStoryTalkController.tappedNext");
			run.Press("EventStoryTalkController.tappedNext");
			// Talk 32 has event_episode_id 5, so finishing it offers that story.
			Assert.Contains("[text] PopupManager/SelectTitle: ストーリーGET！", run.Screen);
			run.Frames(10);
			run.Press("PopupManager.OnPressAcceptBtn");
			Assert.True(run.RunUntil(() => run.Scene == "EventStory"));
			// Accepting passes the story id 5 on to the EventStory scene.
			Assert.Equal("5", EventStoryController.eventEpisodeId);
		}
	}

	[Fact]
	public void PastEventsListsTheClosedEventsJoinedAndOpensOneInPastMode()
	{
		using (GameRun run = StartEvent())
		{
			run.Press("GroupListController.tappedEventList");
			// Only event 2 is listed: event 1 was never joined and event 3 is still open.
			Assert.Contains("[text] TalkController/EventList/ScrollContents/EventGroupListClose(Clone)/Name: イベント2", run.Screen);
			Assert.DoesNotContain("EventGroupListClose(Clone)/Name: イベント1", run.Screen);
			Assert.DoesNotContain("EventGroupListClose(Clone)/Name: イベント3", run.Screen);
			Assert.Contains("EventGroupListClose(Clone)/Message: 開催期間 : 2026/12/10〜2026/12/24", run.Screen);
			run.Press("tap TalkController/EventList/ScrollContents/EventGroupListClose(Clone)");
			// Past mode lists the talks under another row type, using the same talk answer.
			Assert.True(run.RunUntil(() => run.Screen.Contains("PastEventTalkRow(Clone)/Name: 第3話 満月")), run.Screen);
			Assert.True(Shown("TalkController/EventStoryTalkList/PastScrollRect") && !Shown("TalkController/EventStoryTalkList/NowScrollRect"));
			// The past event's talks are requested with event id 2.
			Assert.Equal("2", run.Posts("api/16/event_situation_talk.php").Last()["event_master_id"]);
			run.Press("TalkController.ShowEventList");
			run.Press("EventListController.OnClickLoadMypage");
			Assert.True(run.RunUntil(() => run.Scene == "Mypage"));
		}
	}

	// The rules a reply goes through: one for another character is dropped; one needing a higher level, or the
	// favourite food while none is set, is asked for again with "refind"; one past the daily count earns nothing.
	[Fact]
	public void RepliesForAnotherCharaAreDroppedAndRepliesTheUserCannotHaveAreAskedForAgain()
	{
		using (Chat chat = new Chat())
		using (GameRun run = Start())
		{
			// This reply is for character 2 while character 1's free talk is open.
			chat.Answer("publish/value=誰.json", "{'chara_id':'2','value':'千歳です','reply_time':'08:02'}");
			// lovers_level 5 is above character 1's level of 1.
			chat.Answer("publish/value=好き.json", Reply("俺も好きだ", ",'lovers_level':'5'"));
			// The reply holds a placeholder that needs a favourite food, and the test sets none.
			chat.Answer("publish/value=ごはん.json", Reply("【好きな食べ物】が好きなんだな"));
			// One refind answer serves both re-asked replies.
			chat.Answer("refind.json", Reply("ありがとな"));
			OpenFreeTalk(run);
			Say(run, "誰");
			// The dropped reply still reaches the game; this line shows it arrived before the
			// checks that it was discarded.
			Assert.True(Until(run, () => run.Screen.Contains("Publish received: publish {\"chara_id\":\"2\"")), run.Screen);
			// Frames are run between steps so each reply has been handled before the next message
			// is sent.
			run.Frames(60);
			Assert.DoesNotContain("千歳です", string.Join("", SocketIOManager.instance.DatabaseHelper.findByCharaId(1).Rows.Select(r => r["chat_log"])));
			Assert.DoesNotContain("Message: 千歳です", run.Screen);
			run.Frames(60);
			Say(run, "好き");
			Assert.True(Until(run, () => run.Screen.Contains("Message: ありがとな")), run.Screen);
			run.Frames(60);
			Say(run, "ごはん");
			// refind is asked twice, once for each held-back reply, and each answer shows up as
			// its own message.
			Assert.True(Until(run, () => chat.Events("refind").Count == 2 && run.Screen.Split("Message: ありがとな").Length == 3), run.Screen);
			Assert.Equal(new[] { "好き", "ごはん" }, chat.Events("refind").Select(e => e["value"].GetString()));
			// The reply needing a higher level must never be shown.
			Assert.DoesNotContain("Message: 俺も好きだ", run.Screen);
		}
	}

	[Fact]
	public void OnceTheDailyCountIsUsedTheAdviceShowsAndMessagesAskForNoPoints()
	{
		using (Chat chat = new Chat())
		using (GameRun run = Start())
		{
			// Registered after Start and before the scene opens, so this answer replaces the
			// default counter with 10 used out of 10.
			run.Answer("api/16/user_talk_status.php.json", J("{'t_reply_user_history':[{'add_count':'10','t_reply_user_stamp_history':[]}],"
				+ "'t_reply_image':[],'max_add_count_text':'10','banner_file_name':'','t_freetalk_hint':[{'hint_text':'','time_status':'0'}]}"));
			OpenFreeTalk(run);
			// 10 - 10 = 0 replies remain.
			Assert.Contains("[text] " + FreeTalk + "RemainingAddCount: あと<size=45>0</size>回", run.Screen);
			// Either advice popup path is accepted.
			Assert.True(Shown(FreeTalk + "AdvicePopup") || Shown("TalkPopupController/AdvicePopup"));
			Say(run, "こんにちは");
			Assert.True(Until(run, () => chat.Events("publish").Count == 1));
			// With the daily count used up, the message asks for no points.
			Assert.Equal("0", chat.Events("publish")[0]["is_add_point"].GetString());
		}
	}
}
