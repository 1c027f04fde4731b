// Events: the event map (stops, gems, talk and gacha stops), the limited present story, the event
// story reader and the event page, on a map event "3" (or a talk event) that the test serves.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own run from Run, may answer an endpoint again with other data before
/// starting, then drives scenes by pressing named handlers and waits on the screen transcript, the
/// scene name and the posts made. Default data gives 50 gems. The stops cost 10 for a talk, 20 for
/// episode 102's story and 80 for 103's, so a test can pick an affordable stop or one that is not.
/// </summary>
public class EventTests
{
	// A named user (partner 1, owning item 901 of the event's gacha, not 902) with event 3 open.
	static GameRun Run(string progress = "4", string gem = "50", string type = "2", string limitPlay = "1")
	{
		GameRun run = new GameRun();
		run.ServeLaunch();
		// Character 1 has item 901 (has_get 1, talk 301) but not 902 (has_get 0, talk 302). The
		// Concat appends characters 2 to 6, since Enumerable.Range(2, 5) yields 2 through 6, each
		// with empty lists. Gacha stops take item "90" plus their stage, so the stage 1 stop needs
		// the owned 901 and the stage 2 stop needs the missing 902.
		run.Answer("api/16/t_user_chara.php.json", "{\"t_user_chara\":[{\"chara_id\":\"1\",\"lovers_point\":\"0\",\"lovers_level\":\"1\",\"past_necessary_point\":\"0\",\"next_necessary_point\":\"100\",\"t_item\":["
			+ "{\"item_id\":\"901\",\"item_kind\":\"2\",\"is_set\":\"0\",\"has_get\":\"1\",\"chara_id\":\"1\",\"title\":\"浴衣\",\"file_name\":\"i901\",\"episode_talk_id\":\"301\"},"
			+ "{\"item_id\":\"902\",\"item_kind\":\"2\",\"is_set\":\"0\",\"has_get\":\"0\",\"chara_id\":\"1\",\"title\":\"甚平\",\"file_name\":\"i902\",\"episode_talk_id\":\"302\"}],"
			+ "\"t_still\":[],\"t_episode\":[]}" + string.Concat(Enumerable.Range(2, 5).Select(i => ",{\"chara_id\":\"" + i + "\",\"t_item\":[],\"t_still\":[],\"t_episode\":[]}")) + "],\"is_get_level_up_talk\":\"0\"}");
		// Progress, gem count and event type come from the caller, so each test picks the
		// first-visit path, the gem budget and map versus talk event.
		run.Answer("api/16/t_event.php.json", Event(progress, gem, type));
		// Five episodes: 100 (stage 0) and 101 (stage 1, 10 gems) are read; 102 (stage 2, 20 gems)
		// and 103 (stage 3, 80 gems) are not. 104 (stage 0, unread) is the one the limited present
		// story points at.
		run.Answer("api/16/t_event_episode.php.json", "[" + Episode("100", "0", "0", "1") + "," + Episode("101", "1", "10", "1")
			+ "," + Episode("102", "2", "20", "0") + "," + Episode("103", "3", "80", "0") + "," + Episode("104", "0", "0", "0") + "]");
		// The map has seven places. Place 0 holds stage 0 with is_talk 99. Places 1 to 3 hold
		// stage 1 with is_talk 0, 1 and 2. Places 4 and 5 hold stage 2 with 0 and 2, and place 6
		// holds stage 3. The tests open is_talk 1 stops through TalkPopup and is_talk 2 stops
		// through GachaPopup. The limit story's is_play comes from limitPlay and its days_to_start
		// is 3.
		run.Answer("api/16/t_event_map.php.json", "[{\"t_event_map\":[" + Cell(0, "0", "99", "") + "," + Cell(1, "1", "0", "101")
			+ "," + Cell(2, "1", "1", "101") + "," + Cell(3, "1", "2", "101") + "," + Cell(4, "2", "0", "102") + "," + Cell(5, "2", "2", "102")
			+ "," + Cell(6, "3", "0", "103") + "],\"t_event_limit_story\":[{\"event_episode_id\":\"104\",\"is_play\":\"" + limitPlay
			+ "\",\"days_to_start\":\"3\",\"disp_start\":\"12/20\",\"disp_end\":\"12/25\"}]}]");
		// An empty talk answer is enough for the Talk scene to open after a talk or gacha stop.
		run.Answer("api/16/event_situation_talk.php/read.json", "{\"t_event_story_talk\":[],\"t_event_episode_talk_group_member\":[],\"t_episode_talk_group\":[]}");
		return run;
	}

	static string Event(string progress, string gem, string type)
	{
		// One open event, id 3, whose event_user_id and reply and falling-object fields are fixed;
		// only progress, gem and type vary.
		return "[{\"event_master_id\":\"3\",\"title\":\"夏祭り\",\"publish_end\":\"2030-12-31 00:00:00\",\"is_open\":\"1\",\"event_user_id\":\"11\","
			+ "\"event_lovers_point\":\"0\",\"event_lovers_level\":\"1\",\"past_necessary_point\":\"0\",\"next_necessary_point\":\"100\","
			+ "\"progress\":\"" + progress + "\",\"event_type_id\":\"" + type + "\",\"event_gem\":\"" + gem + "\",\"t_event_user_reply\":[{"
			+ "\"item_ids\":\"\",\"event_reply_wrap_ids\":\"\",\"event_reply_wrap_ids_first\":\"\",\"event_reply_wrap_ids_daily\":\"\"}],"
			+ "\"falling_obj\":{\"generate_span\":\"1\",\"fall_speed\":\"1\",\"shake_speed\":\"1\"}}]";
	}

	// An episode of stage N; each has a talk (gem 10) and a gacha talk (item 90N), no thumbnail and no rewards
	// unless given.
	static string Episode(string id, string stage, string gem, string read, string thumb = "", string rewards = "[]", string talkRewards = "[]")
	{
		// Ids are built from the stage. Stage 2 gives item 902, event talk 202 and gacha talk 302;
		// stage 1 gives 901, 201 and 301. That is why opening stage 1's talk stop posts 201 and
		// its gacha stop opens 301. Talk and gacha talks are always unread here.
		return "{\"event_episode_id\":\"" + id + "\",\"event_master_id\":\"3\",\"episode_name\":\"第" + stage + "話\",\"episode_title\":\"題" + id
			+ "\",\"chapter\":\"1\",\"chapter_list\":\"1\",\"select1_reward\":\"5\",\"select2_reward\":\"3\",\"is_read\":\"" + read + "\",\"is_play\":\"1\",\"stage_id\":\"" + stage
			+ "\",\"gem\":\"" + gem + "\",\"kind\":\"0\",\"gem_talk\":\"10\",\"item_id\":\"90" + stage + "\",\"thumb_file_name\":\"" + thumb + "\","
			+ "\"t_event_episode_talk\":{\"event_episode_talk_id\":\"20" + stage + "\",\"event_master_id\":\"3\",\"title\":\"トーク" + stage
			+ "\",\"is_read\":\"0\",\"has_get\":\"0\"},\"t_episode_talk\":{\"episode_talk_id\":\"30" + stage + "\",\"title\":\"ガチャ" + stage
			+ "\",\"is_read\":\"0\",\"event_master_id\":\"3\"},\"t_event_episode_reward\":" + rewards + ",\"t_event_episode_talk_reward\":" + talkRewards + "}";
	}

	static string Cell(int place, string stage, string isTalk, string episode)
	{
		// Every dot and line flag is zero, and each cell carries a single episode at 10 gems for
		// both story and talk. The map shows that 10 as the stop's count.
		return "{\"stage_id\":\"" + stage + "\",\"place\":\"" + place + "\",\"is_talk\":\"" + isTalk + "\",\"dot_top\":\"0\",\"dot_bottom\":\"0\","
			+ "\"dot_left\":\"0\",\"dot_right\":\"0\",\"dot_center\":\"0\",\"line_top\":\"0\",\"line_bottom\":\"0\",\"line_left\":\"0\","
			+ "\"line_right\":\"0\",\"event_episodes\":[{\"event_episode_id\":\"" + episode + "\",\"gem\":\"10\",\"gem_talk\":\"10\","
			+ "\"item_id\":\"90" + stage + "\",\"kind\":\"0\"}]}";
	}

	static string Story()
	{
		string[] lines = {
			"\"1\",\"next_event_story_id\":\"2\",\"method\":\"\",\"name\":\"獅子央\",\"message\":\"花火だよ。\",\"chara\":\"c1\"",
			"\"2\",\"next_event_story_id\":\"3\",\"method\":\"SELECT\",\"name\":\"\",\"message\":\"どうする？\",\"select_1\":\"見る\",\"select_1_next\":\"3\",\"select_2\":\"帰る\",\"select_2_next\":\"4\"",
			"\"3\",\"next_event_story_id\":\"5\",\"method\":\"\",\"name\":\"獅子央\",\"message\":\"待とう。\"",
			"\"4\",\"next_event_story_id\":\"5\",\"method\":\"\",\"name\":\"獅子央\",\"message\":\"またね。\"",
			"\"5\",\"next_event_story_id\":\"0\",\"method\":\"\",\"name\":\"私\",\"message\":\"【やよい】、来てよかった。\"",
		};
		// Every line gets the same background bg1 and neutral fade, zoom, shake and voice fields.
		// The attached episode is 102, unread.
		return "{\"background\":[{\"background\":\"bg1\"}],\"chara\":[{\"chara\":\"c1\"}],\"voice\":[],\"bgm\":[],\"event_story\":["
			+ string.Join(",", lines.Select(l => "{\"event_story_id\":" + l + ",\"background\":\"bg1\",\"fade\":\"0\",\"zoom\":\"\",\"shake\":\"0\",\"vibration\":\"0\",\"voice\":\"\",\"bgm\":\"\",\"chara2\":\"\"}"))
			+ "],\"event_episode\":" + Episode("102", "2", "20", "0") + "}";
	}

	// Taps until the line shows whole, or the next one starts.
	static void Tap(GameRun run, string shown)
	{
		// After the tap, waiting for the expected text and then 30 more frames leaves the screen
		// settled before the caller's next press.
		run.Press("EventStoryController.tappedScreen");
		Assert.True(run.RunUntil(() => run.Screen.Contains(shown)), run.Screen);
		run.Frames(30);
	}

	// The title, the event data in, then the scene.
	static void StartAt(GameRun run, string scene)
	{
		run.StartAt("Top");
		// Waiting for isSetData lets EventManager hold the event data before the scene under test
		// loads.
		Assert.True(run.RunUntil(() => EventManager.Instance.isSetData), run.Screen);
		run.Load(scene);
		run.Frames(2);
	}

	// A stop's popup, its button, the dialog's "yes" where it asks for gems.
	static void Open(GameRun run, int place, string button, bool accept = false)
	{
		// The cell's tap opens the map popup, and the two frames let it appear before its button
		// is pressed.
		run.Press("EventMapSetting/Maps/Map" + place + "/EventMapCell.Tapped");
		run.Frames(2);
		run.Press("tap EventMapPopupController/" + button);
		run.Frames(10);
		// Accept is pressed only where the test expects the gem dialog; otherwise the dialog stays
		// or never appears.
		if (accept) run.Press("PopupManager.OnPressAcceptBtn");
	}

	[Fact]
	public void TheFirstVisitPostsProgress3AndShowsThePageAndAnUnreadStopSpendsGemsOnItsStory()
	{
		// Progress 2 is the first visit: the map posts progress 3 and shows the event page.
		using (GameRun run = Run("2"))
		{
			// The talk stop has a reward, stop 4's story a thumbnail, stop 6's story no reward list.
			run.Answer("api/16/t_event_episode.php.json", "[" + Episode("100", "0", "0", "1") + "," + Episode("101", "1", "10", "1", talkRewards: "[{\"item_kind\":\"1\",\"amount\":\"100\"}]")
				+ "," + Episode("102", "2", "20", "0", "th102") + "," + Episode("103", "3", "30", "0", rewards: "null") + "," + Episode("104", "0", "0", "0") + "]");
			StartAt(run, "EventMap");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[webview] http://webinfo.example/event/info?uuid=" + PlayerPrefs.GetString("uuid"))), run.Screen);
			Assert.Equal("3", run.Posts("api/16/t_event.php").Last()["progress"]);
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] EventMapSetting/Maps/Map6/StageStatusCount: 10")), run.Screen);
			// PUSH_3 starts at "0" and ends holding the place of the stop opened, here 4.
			Assert.Equal("0", PlayerPrefs.GetString("PUSH_3"));
			Open(run, 2, "TalkAppealAndRewardPopup/ReadBtn");
			Assert.Contains("[text] EventMapPopupController/TalkAppealAndRewardPopup/ItemGrid/RewardItem(Clone)/Text: 100", run.Screen);
			Assert.Contains("[text] PopupManager/SelectBody: ジェムを10消費して\\nイベントGAOトークを開放しますか？", run.Screen);
			// Cancelling the dialog leaves gems and episodes unposted, so the later checks see
			// only stop 4's spend.
			run.Press("PopupManager.OnPressCancelBtn");
			Open(run, 6, "NormalPopup/NlNormalBtn");
			Assert.Contains("[text] EventMapPopupController/NormalPopup/Episode: 題103", run.Screen);
			Assert.Contains("[text] PopupManager/SelectBody: ジェムを30消費して\\nイベントストーリーを開放しますか？", run.Screen);
			run.Press("PopupManager.OnPressCancelBtn");
			Open(run, 4, "AppealAndRewardPopup/NlNormalBtn", true);
			Assert.Contains("[text] EventMapPopupController/AppealAndRewardPopup/Episode: 題102", run.Screen);
			Assert.Contains("[text] PopupManager/SelectBody: ジェムを20消費して\\nイベントストーリーを開放しますか？", run.Screen);
			Assert.True(run.RunUntil(() => run.Scene == "EventStory"), run.Screen);
			// 50 gems minus stop 4's 20 leaves the 30 posted.
			Assert.Equal("30", run.Posts("api/16/t_event.php").Last()["gem"]);
			Assert.Equal("102", run.Posts("api/16/t_event_episode.php").Last()["event_episode_id"]);
			Assert.Equal("1", run.Posts("api/16/t_event_episode.php").Last()["readed"]);
			Assert.Equal("102", EventStoryController.eventEpisodeId);
			Assert.Equal("4", PlayerPrefs.GetString("PUSH_3"));
			Assert.DoesNotContain("[error]", run.Screen);
		}
	}

	[Fact]
	public void ProgressFourIsSentAgainWithoutThePageAndBelowTwoThePrologueIsReadFirst()
	{
		using (GameRun run = Run("4"))
		{
			StartAt(run, "EventMap");
			Assert.True(run.RunUntil(() => run.Screen.Contains("Maps/Map6/StageStatusCount")), run.Screen);
			// At progress 4 the same progress is posted again and no page opens.
			Assert.Equal("4", run.Posts("api/16/t_event.php").Last()["progress"]);
			Assert.DoesNotContain("[webview]", run.Screen);
		}
		using (GameRun run = Run("1"))
		{
			// Below progress 2 the prologue answer sets progress to 2 and episode 100 opens in
			// EventStory. The map itself is never fetched.
			run.Answer("api/16/t_event_episode.php/is_prologue.json", "{\"event_master_id\":\"3\",\"progress\":\"2\"}");
			StartAt(run, "EventMap");
			Assert.True(run.RunUntil(() => run.Scene == "EventStory"), run.Screen);
			Assert.Equal("100", run.Posts("api/16/t_event_episode.php").Last()["event_episode_id"]);
			Assert.Equal("2", EventManager.Instance.OpenEventData.progress);
			Assert.Empty(run.Posts("api/16/t_event_map.php"));
		}
	}

	[Fact]
	public void TooFewGemsOpenTheNoGemPopupAndItsGemShopAndAReadStopOpensItsStoryAtOnce()
	{
		using (GameRun run = Run())
		{
			StartAt(run, "EventMap");
			Assert.True(run.RunUntil(() => run.Screen.Contains("Maps/Map6/StageStatusCount")), run.Screen);
			// Stop 6 needs 80 of the 50 gems, so the no-gem popup opens instead of any spending
			// dialog.
			Open(run, 6, "NormalRewardPopup/NlNormalBtn");
			Assert.True(Host.At("EventMapPopupController/NoGemPopup").activeSelf);
			Assert.DoesNotContain("SelectBody", run.Screen);
			run.Press("EventMapPopupController.OnClickGemShopBtn");
			run.Frames(10);
			Assert.False(Host.At("EventMapPopupController/NoGemPopup").activeSelf);
			Assert.True(Host.At("CommonPopupManager/ShopPopup/CandyShop").activeInHierarchy);
			// Stop 1's episode 101 is already read, so its story opens without a dialog and with a
			// single episode post.
			Open(run, 1, "NormalRewardPopup/NlNormalBtn");
			Assert.True(run.RunUntil(() => run.Scene == "EventStory"), run.Screen);
			Assert.Equal("101", EventStoryController.eventEpisodeId);
			Assert.Equal(2, run.Posts("api/16/t_event.php").Count);
			Assert.Single(run.Posts("api/16/t_event_episode.php"));
		}
	}

	[Fact]
	public void ATalkStopSpendsGemsAndOpensItsTalkAndAGachaStopNeedsItsItem()
	{
		using (GameRun run = Run())
		{
			StartAt(run, "EventMap");
			Assert.True(run.RunUntil(() => run.Screen.Contains("Maps/Map6/StageStatusCount")), run.Screen);
			// Stop 2 is stage 1's talk stop: accepting spends 10 of 50, posting 40, and opens talk
			// 201.
			Open(run, 2, "TalkPopup/ReadBtn", true);
			Assert.True(run.RunUntil(() => run.Scene == "Talk"), run.Screen);
			Assert.Equal("40", run.Posts("api/16/t_event.php").Last()["gem"]);
			Assert.Equal("201", run.Posts("api/16/event_situation_talk.php").Last()["event_episode_talk_id"]);
			Assert.Equal("201", EventStoryTalkController.tEventEpisodeTalk.event_episode_talk_id);
		}
		using (GameRun run = Run())
		{
			StartAt(run, "EventMap");
			Assert.True(run.RunUntil(() => run.Screen.Contains("Maps/Map6/StageStatusCount")), run.Screen);
			// Stop 5 is stage 2's gacha stop, which needs item 902. It is not owned, so its title
			// is named in the no-item popup.
			Open(run, 5, "GachaPopup/ReadBtn");
			Assert.Contains("[text] EventMapPopupController/NoGachaItemPopup/GachaText: <color=#FFFF25>甚平</color>", run.Screen);
			// Stop 3 is stage 1's gacha stop with the owned 901, so talk 301 opens without
			// spending and PUSH_3 becomes 3.
			Open(run, 3, "GachaPopup/ReadBtn");
			Assert.True(run.RunUntil(() => run.Scene == "Talk"), run.Screen);
			Assert.Equal("301", StoryTalkController.tEpisodeTalk.episode_talk_id);
			Assert.Equal("3", PlayerPrefs.GetString("PUSH_3"));
		}
	}

	[Fact]
	public void AnOpenPresentMarksItsStoryReadAndOpensIt()
	{
		using (GameRun run = Run())
		{
			StartAt(run, "EventMap");
			// With is_play 1 the present is open: it shows its on image, and tapping it marks 104
			// read and opens its story.
			Assert.True(run.RunUntil(() => run.Screen.Contains("[image] EventLimitStory/OnImage: pre_on")), run.Screen);
			run.Press("EventLimitStory.Tapped");
			run.Frames(2);
			Assert.Contains("[text] EventMapPopupController/PresentPopup/EpisodeTitle: 題104", run.Screen);
			run.Press("PresentPopupController.Tapped");
			Assert.True(run.RunUntil(() => run.Scene == "EventStory"), run.Screen);
			Assert.Equal("104", run.Posts("api/16/t_event_episode.php").Last()["event_episode_id"]);
			Assert.Equal("104", EventStoryController.eventEpisodeId);
		}
	}

	[Fact]
	public void BeforeItsWindowThePresentShowsTheDaysLeft()
	{
		using (GameRun run = Run(limitPlay: "0"))
		{
			StartAt(run, "EventMap");
			// With is_play 0 the present shows days_to_start (3) in both its label and its
			// countdown popup, and no read flag is posted.
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] EventLimitStory/DaysToStart: 解放まであと3日")), run.Screen);
			run.Press("EventLimitStory.Tapped");
			run.Frames(2);
			Assert.Contains("[text] EventMapPopupController/PresentCountdownPopup/CountDownText: 開放まであと3日", run.Screen);
			Assert.Empty(run.Posts("api/16/t_event_episode.php").Where(p => p.ContainsKey("readed")));
		}
	}

	// Episode 102's story, read with the first choice up to its finish panel.
	static void ReadStory(GameRun run, string read)
	{
		run.Answer("api/16/t_event_story.php.json", Story());
		// The episode id is set before the scene loads.
		EventStoryController.eventEpisodeId = "102";
		StartAt(run, "EventStory");
		// The is_read given here decides the points. With "0" the first choice posts
		// select1_reward, 5, as event lovers points; with "1" nothing is posted.
		EventManager.Instance.SetCurrentEventEpisode(new TEventEpisode { event_episode_id = "102", is_read = read, select1_reward = "5" });
		Assert.True(run.RunUntil(() => run.Screen.Contains("[text] EventStoryController/BodyLabel: 花火だよ。")), run.Screen);
		run.Frames(30);
		Tap(run, "[text] EventStoryController/SelectLabel01: 見る");
		run.Press("EventStoryController.OnClickSelect01");
		run.Press("EventStoryController.OnClickSelectDecision");
		Assert.True(run.RunUntil(() => run.Screen.Contains("BodyLabel: 待とう。")), run.Screen);
		run.Frames(30);
		run.Press("EventStoryController.tappedScreen");
		run.Frames(3);
		run.Press("EventStoryController.tappedScreen");
		run.Frames(30);
		Tap(run, "[text] EventStoryPopupController/StoryFinish/EpisodeNameText: 題102");
	}

	[Fact]
	public void AStoryShowsItsLinesTheChoicePostsItsPointsAndTheEndGoesBackToTheMap()
	{
		using (GameRun run = Run())
		{
			ReadStory(run, "0");
			Assert.Contains("[text] EventStoryController/NameLabel: 獅子央", run.Screen);
			Assert.Contains("[image] EventStoryController/bg1: bg1", run.Screen);
			Assert.Contains("[text] EventStoryController/SelectLabel02: 帰る", run.Screen);
			Assert.Contains("BodyLabel: 花子、来てよかった。", run.Screen);
			Assert.Contains("[text] EventStoryPopupController/StoryFinish/EpisodeTitleText: 第2話", run.Screen);
			// The first choice's reward of 5 is posted. event_story_cnt counts the five lines
			// shown, and event_selected records the first choice.
			Assert.Equal("5", run.Posts("api/16/t_event.php").Last()["add_event_lovers_point"]);
			Assert.Equal(1, PlayerPrefs.GetInt("event_selected"));
			Assert.Equal(5, PlayerPrefs.GetInt("event_story_cnt"));
			run.Press("EventStoryPopupController.RequestReaded");
			Assert.True(run.RunUntil(() => run.Scene == "EventMap"), run.Screen);
			Assert.DoesNotContain("[error]", run.Screen);
		}
	}

	[Fact]
	public void AReadEpisodesChoicePostsNoPointsAndATalkEventsStoryEndsOnTheStoryList()
	{
		using (GameRun run = Run(type: "1"))
		{
			// Only episode 102, already read, is listed, and the special shop answer is empty for
			// the Mypage the talk event returns to.
			run.Answer("api/16/t_event_episode.php.json", "[" + Episode("102", "2", "20", "1") + "]");
			run.Answer("api/16/t_shop_special.php.json", "[]");
			ReadStory(run, "1");
			Assert.DoesNotContain(run.Posts("api/16/t_event.php"), p => p.ContainsKey("add_event_lovers_point"));
			Assert.Equal(1, PlayerPrefs.GetInt("event_selected"));
			run.Press("EventStoryPopupController.RequestReaded");
			// Ending a talk event's story flags Mypage to show the story list, with 102 as the
			// episode to show.
			Assert.True(MypageActiveController.toShowStory);
			Assert.Equal("102", CharaStoryController.EventEpisodeIdFromStory);
			Assert.True(run.RunUntil(() => run.Screen.Contains("[image] MypageController/CharaStoryObj/ScrollContents/Grid(Clone)/EpisodeListEvent(Clone): icon_s")), run.Screen);
			Assert.DoesNotContain("[error]", run.Screen);
		}
	}

	[Fact]
	public void TheMapsEventPageOpensWithTheUuidItsLinksLeadOnAndItCloses()
	{
		using (GameRun run = Run())
		{
			StartAt(run, "EventMap");
			string page = "[webview] http://webinfo.example/event/info?uuid=" + PlayerPrefs.GetString("uuid");
			run.Press("EventMapHeaderController.OnClickShowEventInfo");
			Assert.True(run.RunUntil(() => run.Screen.Contains(page)), run.Screen);
			// An openbrowser link's url gains the http scheme's separator when opened, and the
			// popup then closes.
			run.Press("EventMapPopupController/EventWebInformationPopup/WebViewObject/UniWebView.ReceiveMessage uniwebview://openbrowser?url=httpexample.com/a");
			Assert.Contains("[openurl] http://example.com/a", run.Screen);
			run.Frames(10);
			Assert.False(Host.At("EventMapPopupController/EventWebInformationPopup").activeSelf);
			run.Press("EventMapHeaderController.OnClickShowEventInfo");
			run.Frames(10);
			run.Press("EventMapWebInfoPopup.OnClickClose");
			run.Frames(10);
			Assert.False(Host.At("EventMapPopupController/EventWebInformationPopup").activeSelf);
			run.Press("EventMapHeaderController.OnClickShowEventInfo");
			run.Frames(10);
			// A gacha transition sets toShowGacha and leaves the map for Mypage.
			run.Press("EventMapPopupController/EventWebInformationPopup/WebViewObject/UniWebView.ReceiveMessage uniwebview://transition?page=gacha");
			Assert.True(MypageActiveController.toShowGacha);
			Assert.True(run.RunUntil(() => run.Scene == "Mypage"), run.Screen);
		}
	}

	[Fact]
	public void DuringATalkEventTheTalkHeaderOpensThePageWhoseLinksOpenTheCoinShopAndAScene()
	{
		using (GameRun run = Run(type: "1"))
		{
			StartAt(run, "Talk");
			run.Press("EventHeaderController.OnClickEventInfoBtn");
			// The talk event's page comes from another host than the map's, with the same uuid
			// query.
			Assert.True(run.RunUntil(() => run.Screen.Contains("[webview] http://game.example/event/info?uuid=" + PlayerPrefs.GetString("uuid"))), run.Screen);
			run.Press("EventPopupController/EventWebInformationPopup/WebViewObject/UniWebView.ReceiveMessage uniwebview://transition?page=shop_coin");
			Assert.True(Host.At("CommonPopupManager/ShopPopup/CoinShop").activeInHierarchy);
			run.Frames(10);
			run.Press("EventHeaderController.OnClickEventInfoBtn");
			run.Frames(10);
			run.Press("EventPopupController/EventWebInformationPopup/WebViewObject/UniWebView.ReceiveMessage uniwebview://loadlevel?scene=Mypage");
			Assert.True(run.RunUntil(() => run.Scene == "Mypage"), run.Screen);
			// Errors are checked only up to Mypage's entry, so whatever Mypage logs later is not
			// counted.
			Assert.DoesNotContain("[error]", run.Screen.Substring(0, run.Screen.IndexOf("[scene] Mypage")));
		}
	}
}
