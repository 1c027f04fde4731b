// The background jobs: push and advertising ids, local notifications, restart dialogs, music, the image
// cache, the chat socket over pauses, event data, the debug clear; each from the scene that sets it going.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class BackgroundTests
{
	static string J(string s) { return s.Replace('\'', '"'); }

	static bool Shown(string path) { return Host.At(path) != null && Host.At(path).activeInHierarchy; }

	static void Until(GameRun run, Func<bool> done) { Assert.True(run.RunUntil(done), run.Screen); }

	static void Until(GameRun run, string text) { Until(run, () => run.Screen.Contains(text)); }

	// Presses the dialog's button once its show animation is over.
	static void Accept(GameRun run, string title)
	{
		Until(run, "[text] PopupManager/AlertTitle: " + title);
		run.Frames(30);
		run.Press("PopupManager.OnPressAcceptBtn");
	}

	// An open event of that type ending at end, with its reply ids and falling objects.
	static string Event(string type, DateTime end)
	{
		return J("[{'event_master_id':'5','title':'','publish_date':'2026-12-01 00:00:00','publish_end':'" + end.ToString("yyyy-MM-dd HH:mm:ss")
			+ "','is_open':'1','event_user_id':'1','event_candy':'0','event_lovers_point':'0','event_lovers_level':'1','past_necessary_point':'0',"
			+ "'next_necessary_point':'100','progress':'4','event_type_id':'" + type + "','event_gem':'0','group_icon':'','group_name':'e5',"
			+ "'t_event_user_reply':[{'item_ids':'101,102','event_reply_wrap_ids':'1,2','event_reply_wrap_ids_first':'3',"
			+ "'event_reply_wrap_ids_daily':'','add_count':'0','max_add_count_text':'10'}],"
			+ "'falling_obj':{'generate_span':'0.5','fall_speed':'2.5','shake_speed':'1','asset_bundles':[]}}]");
	}

	static string User(string free, string coin)
	{
		return J("[{'user_id':'7','app_version':'1.0.0','is_tutofinish':'4','last_name':'山田','first_name':'花子','free_ticket':'" + free
			+ "','buy_ticket':'0','candy':'0','coin':'" + coin + "','chara_id':'1'}]");
	}

	// Six characters at level 1, the first with those chapters.
	static void Charas(GameRun run, string chapters)
	{
		run.Answer("api/16/t_user_chara.php.json", J("{'t_user_chara':[" + string.Join(",", Enumerable.Range(1, 6).Select(i => "{'chara_id':'" + i
			+ "','lovers_point':'0','lovers_level':'1','past_necessary_point':'0','next_necessary_point':'100','t_still':[],'t_item':[],'t_episode':["
			+ (i == 1 ? chapters : "") + "]}")) + "]}"));
	}

	// A returning user whose answers the test may add to before the start.
	static GameRun Returning(Action<GameRun> serve = null)
	{
		GameRun run = new GameRun();
		run.ServeLaunch();
		run.Answer("api/16/t_mypage_banner.php.json", "[]");
		run.Answer("api/16/t_shop_special.php.json", "[]");
		Charas(run, "");
		MypageController.ShowNews = true;
		if (serve != null) serve(run);
		return run;
	}

	[Fact]
	public void AtStartThePushTokenAndTheAdvertisingIdArePosted()
	{
		using (GameRun run = Returning())
		{
			run.StartAt("Top");
			Until(run, () => run.Posts("api/16/t_user_ad.php").Count == 1 && run.Posts("api/16/t_user.php").Any(p => p.ContainsKey("is_push")));
			var push = run.Posts("api/16/t_user.php").Single(p => p.ContainsKey("is_push"));
			Assert.Equal(new[] { "1", "7" }, new[] { push["is_push"], push["user_id"] });
			Assert.NotEmpty(push["device_token"]);
			Assert.Equal("7", run.Posts("api/16/t_user_ad.php")[0]["user_id"]);
			Assert.NotEmpty(run.Posts("api/16/t_user_ad.php")[0]["advertising_id"]);
		}
	}

	// The title's test button schedules id 9999 in 3 s; a chapter that spends the last free ticket cancels the
	// daily reminder (id 1).
	[Fact]
	public void TheTestNotificationIsScheduledAndTheLastFreeTicketCancelsTheReminder()
	{
		using (GameRun run = Returning(r => {
			Charas(r, "{'episode_id':'11','episode_name':'第1話','episode_title':'t','chara_id':'1','chapter':'1','chapter_list':'1','ticket':'1',"
				+ "'lovers_level':'1','is_special':'0','still_id':'0','is_read':'0'}");
			r.Answer("api/16/t_episode.php.json", User("0", "0"));
			PlayerPrefs.SetInt("is_first_view_chara_story", 1);
		}))
		{
			run.StartAt("Top");
			run.Press("TopSceneController.OnClickSetLocalNotification");
			Assert.Contains("[notification] 9999 3 ローカルプッシュ通知テスト", run.Screen);
			run.Load("Mypage");
			run.Frames(2);
			run.Press("MypageController.OnClickStoryBtn");
			Until(run, () => Shown("MypageController/CharaStoryObj/ScrollContents/Grid(Clone)/EpisodeList(Clone)"));
			Assert.DoesNotContain("[notification] cancel 1", run.Screen);
			run.Press("tap MypageController/CharaStoryObj/ScrollContents/Grid(Clone)/EpisodeList(Clone)");
			Until(run, () => Shown("MypagePopupController/TicketConsumePopup"));
			run.Press("tap MypagePopupController/TicketConsumeOkBtn");
			Until(run, "[notification] cancel 1");
		}
	}

	[Fact]
	public void AFailedRequestMidGameRestartsFromSplash()
	{
		using (GameRun run = Returning())
		{
			run.StartAt("Mypage");
			Me before = Me.instance;
			run.Press("FooterController.tappedShowGiftPopup");
			Accept(run, "通信エラー");
			Until(run, () => run.Scene == "Top");
			Assert.NotSame(before, Me.instance);
		}
	}

	// The day changes once the splash answer's countdown is reached: the next tab switch, not an earlier one,
	// offers the restart.
	[Fact]
	public void TheDateChangeShowsOnTheNextTabSwitchOnceTheCountdownIsReached()
	{
		using (GameRun run = Returning(r => r.Answer("api/16/splash.php.json", J("{'countdown':{'span':'3'}}"))))
		{
			run.StartAt("Mypage");
			run.Press("FooterController.activeMypage");
			run.Frames(100);
			Assert.DoesNotContain("日付変更のお知らせ", run.Screen);
			run.Press("FooterController.activeMypage");
			Accept(run, "日付変更のお知らせ");
			Until(run, () => run.Scene == "Splash");
		}
	}

	// In Talk (playing the event's music) the end of the open event shows the update dialog at once, without a tab switch.
	[Fact]
	public void AnEventsEndPassingInTalkShowsTheUpdateDialogAtOnce()
	{
		using (GameRun run = Returning(r => r.Answer("api/16/t_event.php.json", Event("1", DateTime.Now.AddSeconds(20)))))
		{
			run.Answer("api/16/story_talk.php.json", "[]");
			run.StartAt("Talk");
			Until(run, "[sound] event_talk\n");
			Assert.DoesNotContain("イベント更新のお知らせ", run.Screen);
			Accept(run, "イベント更新のお知らせ");
			Until(run, () => run.Scene == "Splash");
		}
	}

	// Silence on Splash, main_arrange on LoginBonus, the home panel's main, the gacha panel's gacha, Talk's msg, at
	// the volume the settings keep.
	[Fact]
	public void EachSceneAndPanelPlaysItsMusicAtTheKeptVolume()
	{
		using (GameRun run = Returning(r => {
			r.Answer("api/16/gacha.php.json", J("{'t_gacha':[],'t_item':[],'t_gacha_sample':[]}"));
			r.Answer("api/16/story_talk.php.json", "[]");
			PlayerPrefs.SetFloat("bgm", 0.5f);
			PlayerPrefs.SetInt("is_first_view_gacha", 1);
		}))
		{
			AudioSource music = null;
			run.Load("Splash");
			run.Frames(2);
			music = BgmPlayer.instance.GetComponent<AudioSource>();
			Assert.Null(music.clip);
			run.StartAt("LoginBonus");
			Until(run, "[sound] main_arrange");
			run.Load("Mypage");
			Until(run, "[sound] main\n");
			run.Press("FooterController.activeGacha");
			Until(run, "[sound] gacha\n");
			run.Load("Talk");
			Until(run, "[sound] msg\n");
			run.Frames(30);
			Assert.Equal(0.5f, music.volume, 3);
		}
	}

	// A fetched image is written to the temporary cache and served from the pool the next time.
	[Fact]
	public void AnImageIsFetchedOnceAndKeptForTheNextTime()
	{
		TextWriter stderr = Console.Error;
		using (StringWriter server = new StringWriter())
		using (GameRun run = Returning(r => r.Answer("api/16/t_mypage_banner.php.json", J("[{'mypage_banner_id':'1','file_name':'banner_1','link_kind':'1','visible':'1'}]"))))
		{
			Console.SetError(server);
			try
			{
				run.StartAt("Mypage");
				Until(run, "[image] BannerController/ScrollContents/BannerList(Clone): banner_1");
				Assert.Single(Directory.GetFiles(Application.temporaryCachePath, "banner_1.png", SearchOption.AllDirectories));
				run.Press("BannerController.Reload");
				Until(run, () => run.Screen.Split("BannerList(Clone): banner_1").Length == 3);
				Assert.Single(server.ToString().Split('\n'), l => l.Contains("GET") && l.Contains("banner_1.png"));
			}
			finally { Console.SetError(stderr); }
		}
	}

	// The chat socket announces the user at start; the device pausing closes it and resuming reconnects and
	// announces again, but not while a coin purchase waits for the store.
	[Fact]
	public void TheSocketClosesOnPauseAndReconnectsOnResumeUnlessAPurchaseWaits()
	{
		string chatData = Path.Combine(Path.GetTempPath(), "chat-" + Guid.NewGuid().ToString("N"));
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Environment.SetEnvironmentVariable("SOCKET_SERVER", url);
		StandIn.ChatServer chat = new StandIn.ChatServer(chatData, url);
		chat.Start();
		try
		{
			using (GameRun run = Returning(r => {
				r.Answer("api/16/t_product.php.json", J("[{'product_id':'1','product_identity':'item01','price':'480','amount':'480','visible':'1','is_sale':'0','second_span':'','buy_limit':''}]"));
				PlayerPrefs.SetString("isTutoFinish", "4");
				PlayerPrefs.SetString("userId", "7");
				PlayerPrefs.SetString("charaId", "1");
			}))
			{
				Func<int> connected = () => chat.Events.Count(e => e.Key == "connected");
				run.StartAt("Mypage");
				SocketIO.SocketIOComponent socket = SocketIOManager.instance.socket;
				Assert.True(run.RunUntilInRealTime(() => connected() == 1 && socket.IsConnected), run.Screen);
				Assert.Contains("\"user_id\":\"7\",\"item_id\":\"0\",\"chara_id\":\"1\"", chat.Events.First(e => e.Key == "connected").Value);
				run.Press("pause");
				Assert.False(socket.IsConnected);
				run.Press("resume");
				Assert.True(run.RunUntilInRealTime(() => connected() == 2 && socket.IsConnected), run.Screen);
				run.Press("HeaderController.tappedShowShopCoinPopup");
				Until(run, () => Shown("CommonPopupManager/ShopPopup/CoinShop/ScrollContents/ProductList(Clone)"));
				run.Press("tap CommonPopupManager/ShopPopup/CoinShop/ScrollContents/ProductList(Clone)/BuyBtn");
				run.Press("pause");
				Assert.True(socket.IsConnected);
			}
		}
		finally
		{
			chat.Stop();
			Environment.SetEnvironmentVariable("SOCKET_SERVER", null);
		}
	}

	// The open event's reply ids and falling objects are parsed at start, and its data is asked again after a
	// present is received.
	[Fact]
	public void TheOpenEventIsParsedAtStartAndAskedAgainAfterAPresent()
	{
		using (GameRun run = Returning(r => {
			r.Answer("api/16/t_event.php.json", Event("1", DateTime.Now.AddDays(3)));
			r.Answer("api/16/t_prezent.php.json", J("{'count':1,'prezents':[{'present_id':'1','item_id':'0','item_kind':'1','amount':'100','title':'100コイン',"
				+ "'description':'','prz_date':'2026/12/14','episode_talk_id':'0'}]}"));
			r.Answer("api/16/t_prezent.php/present_id.json", "{\"t_user\":" + User("3", "100") + ",\"push_story_talk_data\":[]}");
		}))
		{
			run.StartAt("Mypage");
			TEventUserReply reply = EventManager.Instance.OpenEventData.t_event_user_reply[0];
			Assert.Equal(new[] { "101", "102", "1", "2", "3" }, reply.itemIds.Concat(reply.eventReplyWrapIds).Concat(reply.eventReplyWrapIdsFirst));
			FallingObj falling = EventManager.Instance.OpenEventData.falling_obj;
			Assert.Equal(new[] { 0.5f, 2.5f, 1f }, new[] { falling.GenerateSpan, falling.FallSpeed, falling.ShakeSpeed });
			Assert.True(Shown("MypageController/OpenEventIcon"));
			Assert.Single(run.Posts("api/16/t_event.php"));
			run.Press("FooterController.tappedShowGiftPopup");
			Until(run, () => Shown("CommonPopupManager/GiftPopup/ScrollContents/GiftList(Clone)"));
			run.Press("tap CommonPopupManager/GiftPopup/ScrollContents/GiftList(Clone)/ReceiveButton");
			Until(run, () => run.Posts("api/16/t_event.php").Count == 2);
			Assert.Equal("5", run.Posts("api/16/t_prezent.php").Last()["event_master_id"]);
		}
	}

	// The bundle cache clear empties the bundles and the chat log and stays; the all clear also forgets the
	// user and starts again as a new one (the movie, a new uuid).
	[Fact]
	public void TheDebugClearsEmptyTheCacheAndTheLogAndTheAllClearStartsANewUser()
	{
		using (GameRun run = Returning())
		{
			run.StartAt("Top");
			string bundles = Path.Combine(Environment.GetEnvironmentVariable("PLAYER_DATA"), "bundles");
			Directory.CreateDirectory(bundles);
			SocketIOManager.instance.DatabaseHelper.InsertDB(1, "やあ", "10:00", false);
			run.Press("DebugUtil.OnClickBandleCacheClear");
			Accept(run, "キャッシュクリア完了");
			Assert.False(Directory.Exists(bundles));
			Assert.Empty(SocketIOManager.instance.DatabaseHelper.findByCharaId(1).Rows);
			Assert.Equal("Top", run.Scene);
			string uuid = PlayerPrefs.GetString("uuid");
			run.Press("DebugUtil.OnClickAllClear");
			Until(run, "ユーザーを消しちゃったよ〜");
			run.Frames(30);
			run.Press("PopupManager.OnPressAcceptBtn");
			Until(run, () => run.Scene == "Movie");
			Assert.NotEqual(uuid, run.Posts("api/16/t_user.php").Last()["uuid"]);
			Assert.Equal(PlayerPrefs.GetString("uuid"), run.Posts("api/16/t_user.php").Last()["uuid"]);
		}
	}
}
