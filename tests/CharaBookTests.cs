// The character book on Mypage's panels (profiles, partner change, chapters and tickets, resume,
// album, past event stories) and the story reader (the Story scene).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CharaBookTests
{
	/// <summary>
	/// Entry i is the chara_name of character i + 1 in ServeCharas, so the sixth character, which
	/// holds the past event stories in these tests, has an empty name.
	/// </summary>
	static readonly string[] Names = { "獅子央", "千歳", "京介", "史狼", "佑兎", "" };

	// JSON written with ' for ".
	static string J(string s) { return s.Replace('\'', '"'); }

	/// <summary>
	/// Returns a one-element array for the user record. tutorial fills is_tutofinish, free fills
	/// free_ticket and chara fills chara_id. The defaults give partner 1 with three free tickets,
	/// which is the Mypage user.
	/// </summary>
	static string User(string tutorial = "4", string free = "3", string chara = "1")
	{
		// With two dollar signs, only {{...}} interpolates, so the single braces stay literal JSON
		// braces.
		return J($$"""[{'user_id':'7','app_version':'1.0.0','is_tutofinish':'{{tutorial}}','last_name':'山田','first_name':'花子','free_ticket':'{{free}}','buy_ticket':'0','candy':'0','coin':'0','chara_id':'{{chara}}'}]""");
	}

	/// <summary>
	/// Builds one chapter episode. list fills chapter_list, and the tests expect a cell text such
	/// as "1-3" for list "3". Name and title are derived from id, so Ep("12", ...) is named 第12話
	/// with title t12. special, lv and ticket fill is_special, lovers_level and ticket.
	/// </summary>
	static string Ep(string id, string list, string read, string special = "0", string lv = "1", string ticket = "1", string chara = "1")
	{
		return J($$"""{'episode_id':'{{id}}','next_episode_id':'0','episode_name':'第{{id}}話','episode_title':'t{{id}}','chara_id':'{{chara}}','chapter':'1','chapter_list':'{{list}}','outline':'','select1_reward':'3','select2_reward':'1','ticket':'{{ticket}}','lovers_level':'{{lv}}','is_special':'{{special}}','still_id':'1','sample_voice':'sv{{id}}','sample_voice_text':'','is_read':'{{read}}'}""");
	}

	static string Still(string file, string open)
	{
		return J($$"""{'still_id':'1','event_id':'0','chara_id':'1','file_name':'{{file}}','episode_id':'11','start_story_id':'1','end_story_id':'6','is_open':'{{open}}'}""");
	}

	/// <summary>
	/// stage fills both chapter_list and stage_id, and episode_name is "e" plus the master id, so
	/// every episode of event 5 is titled e5. The test of character 6 opens the kind 1 episode
	/// through the special button.
	/// </summary>
	static string EventEp(string id, string master, string stage, string kind, string read)
	{
		return J($$"""{'event_episode_id':'{{id}}','event_master_id':'{{master}}','episode_name':'e{{master}}','episode_title':'t{{id}}','chara_id':'99','chapter':'1','chapter_list':'{{stage}}','outline':'','still_id':'0','is_read':'{{read}}','is_play':'1','stage_id':'{{stage}}','gem':'0','kind':'{{kind}}','event_episode_talk_id':'0','item_id':'0','gem_talk':'0','thumb_file_name':'','t_event_episode_reward':[],'t_event_episode_talk_reward':[]}""");
	}

	/// <summary>
	/// type fills event_type_id and open fills is_open. The test names treat type 1 as a talk
	/// event, type 2 as a map event, and open "1" as running. The publish window and the reply and
	/// falling settings are fixed.
	/// </summary>
	static string Event(string master, string type, string open)
	{
		return J($$"""{'event_master_id':'{{master}}','title':'','description':'','publish_date':'2026-10-01 00:00:00','publish_end':'2099-10-14 23:59:59','is_open':'{{open}}','event_user_id':'1','event_candy':'0','event_lovers_point':'0','event_lovers_level':'1','past_necessary_point':'0','next_necessary_point':'100','progress':'4','event_type_id':'{{type}}','event_gem':'0','group_icon':'','group_name':'','group_description':'','t_event_user_reply':[{'item_ids':'','event_reply_wrap_ids':'','event_reply_wrap_ids_first':'','event_reply_wrap_ids_daily':'','add_count':'0','max_add_count_text':'10'}],'falling_obj':{'generate_span':'1','fall_speed':'1','shake_speed':'1','asset_bundles':[]} }""");
	}

	// Chapters of character 1: 1-1 read (a still special), 1-2 unread (a voice special of level 3, 2 tickets), 1-3.
	static readonly string Chapters = Ep("11", "1", "1", "2") + "," + Ep("12", "2", "0", "1", "3", "2") + "," + Ep("13", "3", "0");

	/// <summary>
	/// Answers t_user_chara.php with six characters at lovers level 1. Character 1 gets episodes1
	/// and stills1, character 6 gets episodes6, and the others get empty lists.
	/// </summary>
	static void ServeCharas(GameRun run, string episodes1, string stills1 = "", string episodes6 = "")
	{
		string[] charas = Enumerable.Range(0, 6).Select(i => J($$"""{'chara_id':'{{i + 1}}','lovers_point':'0','lovers_level':'1','past_necessary_point':'0','next_necessary_point':'100','chara_name':'{{Names[i]}}','t_still':[{{(i == 0 ? stills1 : "")}}],'t_item':[],'t_episode':[{{(i == 0 ? episodes1 : i == 5 ? episodes6 : "")}}],'naked_file':''}""")).ToArray();
		// is_get_level_up_talk is "0" in every answer built here.
		run.Answer("api/16/t_user_chara.php.json", "{\"t_user_chara\":[" + string.Join(",", charas) + "],\"is_get_level_up_talk\":\"0\"}");
	}

	static string Line(string id, string next, string method, string name, string message, string bg = "bg", string chara = "", string chara2 = "", string voice = "")
	{
		return J($$"""{'story_id':'{{id}}','episode_id':'12','next_story_id':'{{next}}','method':'{{method}}','effect':'','name':'{{name}}','message':'{{message}}','background':'{{bg}}','chara':'{{chara}}','chara2':'{{chara2}}','select_1':'うん','select_1_next':'4','select_2':'ううん','select_2_next':'5','fade':'0','zoom':'','shake':'0','vibration':'0','voice':'{{voice}}','bgm':'bgm1'}""");
	}

	// A story of six lines: names, a background, two characters, voices, a BGM, a choice, an end on a still.
	static void ServeStory(GameRun run)
	{
		string lines = string.Join(",", Line("1", "2", "NORMAL", "私", "【緒方】【やよい】、二年生。"), Line("2", "3", "W-LEFT", "獅子央", "よう、【やよい】。", chara: "c1", chara2: "c2", voice: "v1"),
			Line("3", "4", "SELECT", "", ""), Line("4", "6", "NORMAL", "獅子央", "決まりだな！", chara: "c1", voice: "v2"), Line("5", "6", "NORMAL", "獅子央", "ちぇっ。"),
			Line("6", "0", "NORMAL", "", "屋上にいた。", bg: "01_001"));
		// The asset lists name every background, character image, voice and BGM that the six lines
		// use.
		run.Answer("api/16/t_story.php.json", J("{'background':[{'background':'bg'},{'background':'01_001'}],'chara':[{'chara':'c1'},{'chara':'c2'}],'voice':[{'voice':'v1'},{'voice':'v2'}],'bgm':[{'bgm':'bgm1'}],'story':[") + lines + "]}");
	}

	// A returning user (partner 1) on Mypage, who has seen the first-view tips of the story list and the album.
	static GameRun AtMypage(string episodes1 = "", string stills1 = "", string free = "3", bool tips = true, string events = "[]", string eventEpisodes = "[]")
	{
		// Each test builds its own run, so answers and presses do not carry between runs.
		// PlayerPrefs and static fields, however, are process-wide.
		GameRun run = new GameRun();
		run.ServeLaunch();
		run.Answer("api/16/t_user.php.json", User(free: free));
		// Character 6 gets one read episode of chara_id 99 that costs no ticket.
		ServeCharas(run, episodes1, stills1, Ep("1", "1", "1", chara: "99", ticket: "0"));
		// Both event answers default to empty arrays, so only the past event tests show event
		// columns.
		run.Answer("api/16/t_event.php.json", events);
		run.Answer("api/16/t_event_episode.php.json", eventEpisodes);
		// With tips false, the flags stay unset, so the first visit to the story list or album
		// raises an explanation alert. The profile test checks that the story flag is 1 after that
		// alert.
		if (tips)
		{
			PlayerPrefs.SetInt("is_first_view_chara_story", 1);
			PlayerPrefs.SetInt("is_first_view_chara_album", 1);
		}
		run.StartAt("Mypage");
		return run;
	}

	/// <summary>
	/// A missing object and an object whose own or parent's active flag is off both count as not
	/// shown.
	/// </summary>
	static bool Shown(string path) { return Host.At(path) != null && Host.At(path).activeInHierarchy; }

	/// <summary>
	/// The assertion message is the screen dump, so a timeout reports what was on screen instead of
	/// a bare false.
	/// </summary>
	static void Until(GameRun run, string text) { Assert.True(run.RunUntil(() => run.Screen.Contains(text)), run.Screen); }

	// An accept on the dialog once its show animation is over (PopupManager takes no press before that).
	static void Accept(GameRun run, string text, bool accept = true)
	{
		Until(run, text);
		run.Frames(10);
		run.Press(accept ? "PopupManager.OnPressAcceptBtn" : "PopupManager.OnPressCancelBtn");
	}

	/// <summary>
	/// Prefix of the story list's grid cells. Tests append a cell name and, where names repeat, a
	/// #n suffix, as in EpisodeList(Clone)#2 for the second cell.
	/// </summary>
	const string Cells = "MypageController/CharaStoryObj/ScrollContents/Grid(Clone)/";

	[Fact]
	public void ProfilesPageThroughTheCharactersAndCharacter6OpensTheStoryTab()
	{
		// tips false, so the story alert appears when character 6 is reached.
		using (GameRun run = AtMypage(tips: false))
		{
			run.Press("FooterController.activeCharaProfile");
			Until(run, "[image] MypageController/CharaProfileObj/Avater: 1n-7");
			// From character 1 the right arrow moves to character 2, whose avatar, profile and
			// name entries are checked next.
			run.Press("tap MypageController/CharaObj/RightButton");
			Until(run, "[text] MypageController/CharaProfileObj/Profile: TextList#2");
			Assert.Contains("[image] MypageController/CharaProfileObj/Avater: 2n-9", run.Screen);
			Assert.Contains("[image] MypageController/CharaProfileObj/Name: SpList#2", run.Screen);
			// The beast form shows the ToNormal button and hides ToBeast. Turning back swaps them.
			run.Press("CharaProfileController.OnClickTransformation true");
			Until(run, "[image] MypageController/CharaProfileObj/AvaterBeast: 2kn-6");
			Assert.True(Shown("MypageController/CharaProfileObj/ToNormalButton") && !Shown("MypageController/CharaProfileObj/ToBeastButton"));
			run.Press("CharaProfileController.OnClickTransformation false");
			Assert.True(Shown("MypageController/CharaProfileObj/ToBeastButton") && !Shown("MypageController/CharaProfileObj/ToNormalButton"));
			run.Press("CharaProfileController.OnClickCharaDetail");
			Assert.True(Shown("MypagePopupController/CharaDetail/Bg/2"));
			run.Press("CharaSampleVoiceSetting.OnClickPlay");
			Until(run, "[sound] FileNameList#2");
			// Two left taps from character 2 pass character 1 and reach character 6. Character 6
			// opens its story tab and the first-view story alert, and accepting that alert sets
			// the flag to 1.
			run.Press("tap MypageController/CharaObj/LeftButton");
			run.Frames(2);
			run.Press("tap MypageController/CharaObj/LeftButton");
			Accept(run, "[text] PopupManager/AlertTitle: ストーリーについて");
			Assert.True(Shown("MypageController/CharaStoryObj"));
			Assert.Equal(1, PlayerPrefs.GetInt("is_first_view_chara_story"));
		}
	}

	[Fact]
	public void ThePartnerChangesInThePopupAndFromAnotherCharactersStoryPage()
	{
		using (GameRun run = AtMypage(Chapters))
		{
			// Both change requests are answered before they are sent, one for each partner the
			// test picks.
			run.Answer("api/16/t_user.php/chara_id=3.json", User(chara: "3"));
			run.Answer("api/16/t_user.php/chara_id=2.json", User(chara: "2"));
			run.Press("CommonMenuPopupAdapter.ShowCharaChangePopup");
			// The change button stays disabled until a character is picked in the popup.
			Assert.False(Host.At("CommonMenuPopupAdapter/CharaChangePopup/ChangeBtn").GetComponent<Button>().interactable);
			run.Press("CharaChangePopupController.OnClickCharaBtn 3");
			run.Press("CharaChangePopupController.OnClickChangeBtn");
			Accept(run, "キャラクターを【京介】に変更します。");
			// The change is done only once the dialog is accepted. The new partner id then appears
			// in PlayerPrefs and in the last t_user.php post.
			Assert.True(run.RunUntil(() => PlayerPrefs.GetString("charaId") == "3"), run.Screen);
			Assert.Equal("3", run.Posts("api/16/t_user.php").Last()["chara_id"]);
			Until(run, "[text] PopupManager/AlertBody: キャラクターを 京介 に変更しました。");

			// The story page opens on the new partner, character 3. Its change button is hidden
			// because that character is already the partner.
			run.Press("MypageController.OnClickStoryBtn");
			run.Frames(30);
			Assert.False(Shown("MypageController/CharaStoryObj/CharaChangeBtn"));
			// One left tap moves to character 2, where the change button appears and offers that
			// character.
			run.Press("tap MypageController/CharaObj/LeftButton");
			Assert.True(run.RunUntil(() => Shown("MypageController/CharaStoryObj/CharaChangeBtn")), run.Screen);
			run.Press("CharaStoryController.OnClickCharaChangeBtn");
			Accept(run, "キャラクターを【千歳】に変更します。");
			Until(run, "[text] PopupManager/AlertBody: キャラクターを 千歳 に変更しました。");
			Assert.Equal("2", PlayerPrefs.GetString("charaId"));
		}
	}

	[Fact]
	public void AChapterCellSpendsItsTicketsAndOpensTheStory()
	{
		using (GameRun run = AtMypage(Chapters))
		{
			// The answer after spending holds one free ticket, which is three minus the two that
			// episode 12 costs.
			run.Answer("api/16/t_episode.php.json", User(free: "1"));
			run.Press("MypageController.OnClickStoryBtn");
			// Episode 13 is listed locked because episode 12 before it is unread.
			Until(run, "[text] " + Cells + "EpisodeListLocked(Clone)/Text: 1-3");
			// Cell 1 is episode 11: read, is_special 2, showing a still icon and no NowIcon. Cell
			// 2 is episode 12: unread, is_special 1, showing a voice icon and NowIcon.
			Assert.True(Shown(Cells + "EpisodeList(Clone)#1/Still") && !Shown(Cells + "EpisodeList(Clone)#1/NowIcon"));
			Assert.True(Shown(Cells + "EpisodeList(Clone)#2/Voice") && Shown(Cells + "EpisodeList(Clone)#2/NowIcon"));
			run.Press("tap " + Cells + "EpisodeList(Clone)#2");
			Until(run, "[text] MypagePopupController/SpVoiceStoryTitle: 第12話 - t12");
			// The normal route of the voice special still costs the episode's two tickets, as the
			// consume text and the posted consume_ticket show.
			run.Press("tap MypagePopupController/SpVoiceStoryNormalBtn");
			Until(run, "[text] MypagePopupController/TicketConsumeDescription: チケットを2枚消費して");
			run.Press("tap MypagePopupController/TicketConsumeOkBtn");
			Assert.True(run.RunUntil(() => run.Scene == "Story"), run.Screen);
			Assert.Equal("2", run.Posts("api/16/t_episode.php").Single()["consume_ticket"]);
			Assert.Equal("12", StoryController.episode.episode_id);
			// A ticket-spending start saves the episode id and ticket count for resuming.
			Assert.Equal(12, PlayerPrefs.GetInt("save_episode_id"));
			Assert.Equal(2, PlayerPrefs.GetInt("consume_ticket_count"));
		}
	}

	// A chapter of fewer than ten episodes, all read, is cleared.
	[Fact]
	public void AChapterWhoseEpisodesAreAllReadShowsClear()
	{
		using (GameRun run = AtMypage(Ep("11", "1", "1") + "," + Ep("12", "2", "1")))
		{
			run.Press("MypageController.OnClickStoryBtn");
			Until(run, "EpisodeCount: CLEAR!");
			// The cleared chapter shows its last episode's name.
			Assert.Contains("EpisodeName: 第12話", run.Screen);
		}
	}

	[Fact]
	public void TooFewTicketsALockedChapterAndASpecialRouteUnderItsLevelStopBeforeTheStory()
	{
		// One free ticket against episode 12's cost of two.
		using (GameRun run = AtMypage(Chapters, free: "1"))
		{
			run.Press("MypageController.OnClickStoryBtn");
			Until(run, "[text] " + Cells + "EpisodeListLocked(Clone)/Text: 1-3");
			// A locked cell raises an alert and sends nothing.
			run.Press("tap " + Cells + "EpisodeListLocked(Clone)");
			Until(run, "[text] PopupManager/AlertBody: まだ解放できません。");
			run.Press("tap " + Cells + "EpisodeList(Clone)#2");
			// The special route needs lovers level 3, but ServeCharas gives level 1, so the
			// condition popup shows 3 and its button opens the how-to panel.
			run.Press("tap MypagePopupController/SpVoiceStorySpBtn");
			Until(run, "[text] MypagePopupController/SpNoCondition/PopupBg/NeedLvImg/LvText: 3");
			run.Press("tap MypagePopupController/SpNoCondition/PopupBg/LoveLvButton");
			Assert.True(Shown("MypagePopupController/SpHowTo"));
			run.Press("tap " + Cells + "EpisodeList(Clone)#2");
			run.Press("tap MypagePopupController/SpVoiceStoryNormalBtn");
			// Too few tickets raise a dialog whose accept leads to the ticket shop, and no
			// t_episode.php request is ever sent.
			run.Press("tap MypagePopupController/TicketConsumeOkBtn");
			Accept(run, "[text] PopupManager/SelectTitle: チケットが足りません");
			Assert.True(run.RunUntil(() => Shown("CommonPopupManager/ShopPopup/TikectShop")), run.Screen);
			Assert.Empty(run.Posts("api/16/t_episode.php"));
		}
	}

	[Fact]
	public void AReadSpecialChapterReplaysWithoutTicketsOrResumeData()
	{
		using (GameRun run = AtMypage(Chapters))
		{
			// The answer keeps three tickets, matching a start that spends none.
			run.Answer("api/16/t_episode.php.json", User());
			run.Press("MypageController.OnClickStoryBtn");
			Until(run, "[text] " + Cells + "EpisodeList(Clone)/Text: 1-1");
			run.Press("tap " + Cells + "EpisodeList(Clone)#1");
			// Episode 11 is a read still special (is_special 2), so the special button starts it
			// with the clear image and consume_ticket "0". isSpecial becomes 2, and no resume id
			// is saved.
			run.Press("tap MypagePopupController/SpStorySpBtn");
			Until(run, "ボイス＆スチル付きストーリーを開始しますか？");
			Assert.True(Shown("MypagePopupController/TicketConsumeClearImg"));
			run.Press("tap MypagePopupController/TicketConsumeOkBtn");
			Assert.True(run.RunUntil(() => run.Scene == "Story"), run.Screen);
			Assert.Equal("0", run.Posts("api/16/t_episode.php").Single()["consume_ticket"]);
			Assert.Equal(2, StoryController.isSpecial);
			Assert.False(PlayerPrefs.HasKey("save_episode_id"));
		}
	}

	[Fact]
	public void ASavedStoryResumesWithoutTicketsOrGoesToTheList()
	{
		using (GameRun run = AtMypage(Chapters))
		{
			// A saved id makes the story button offer to resume before showing the list.
			// Cancelling shows the list instead.
			PlayerPrefs.SetInt("save_episode_id", 12);
			PlayerPrefs.SetInt("save_is_special", 1);
			run.Press("MypageController.OnClickStoryBtn");
			Accept(run, "[text] PopupManager/SelectCancelBtn: ストーリー選択へ", false);
			Assert.True(run.RunUntil(() => Shown("MypageController/CharaStoryObj")), run.Screen);
			// The second press waits ten frames before the accept, for the same reason as Accept.
			// This time it resumes episode 12 with isSpecial 1 from save_is_special and posts
			// nothing.
			run.Frames(10);
			run.Press("MypageController.OnClickStoryBtn");
			run.Frames(10);
			run.Press("PopupManager.OnPressAcceptBtn");
			Assert.True(run.RunUntil(() => run.Scene == "Story"), run.Screen);
			Assert.Equal("12", StoryController.episode.episode_id);
			Assert.Equal(1, StoryController.isSpecial);
			Assert.Empty(run.Posts("api/16/t_episode.php"));
		}
	}

	// Waits for the line, then taps once its typing (0.05 s a character) has ended.
	static void Read(GameRun run, string line)
	{
		Until(run, "[text] StoryController/BodyLabel: " + line);
		// Two frames a character plus five. The six-character line 決まりだな！ waits 17 frames.
		run.Frames(line.Length * 2 + 5);
		run.Press("StoryController.tappedScreen");
	}

	// The Story scene on an unread episode: 1-2 of character 1, or the prologue's two lines.
	static GameRun AtStory(string tutorial)
	{
		GameRun run = new GameRun();
		// tutorial "0" sets up the prologue. Other values give episode 12 of character 1.
		run.ServeLaunch(tutorial);
		ServeCharas(run, Chapters, "", Ep("1", "1", "1", chara: "99", ticket: "0"));
		ServeStory(run);
		// The prologue's story answer is given again as two plain lines with no assets, and the
		// prologue test expects those lines.
		if (tutorial == "0") run.Answer("api/16/t_story.php.json", J("{'background':[],'chara':[],'voice':[],'bgm':[],'story':[") + Line("1", "2", "NORMAL", "", "はじまり。") + "," + Line("2", "0", "NORMAL", "", "おわり。") + "]}");
		// The read request is answered with the user record at the same tutorial value and no
		// pushed talks.
		run.Answer("api/16/t_episode.php/readed.json", "{\"t_user\":" + User(tutorial) + ",\"push_story_talk_data\":[]}");
		// episode and isSpecial are static and are set before StartAt. Setting isSpecial to 0 also
		// clears any value left by an earlier test.
		StoryController.episode = LitJson.JsonMapper.ToObject<TEpisode>(tutorial == "0" ? Ep("1", "1", "0", chara: "99", ticket: "0") : Ep("12", "2", "0"));
		StoryController.isSpecial = 0;
		run.StartAt("Story");
		return run;
	}

	[Fact]
	public void TheReaderShowsEachLineTakesTheChoiceAndMarksTheEpisodeRead()
	{
		using (GameRun run = AtStory("4"))
		{
			Read(run, "山田花子、二年生。");
			Assert.Contains("[text] StoryController/NameLabel: 花子", run.Screen);
			Assert.Contains("[image] StoryController/bg: bg", run.Screen);
			Assert.Contains("[sound] bgm1", run.Screen);
			// The W-LEFT line shows chara on the left, chara2 on the right, and plays its voice.
			Read(run, "よう、花子。");
			Assert.Contains("[sound] v1", run.Screen);
			Assert.Contains("[image] StoryController/CharaLeftImg: c1", run.Screen);
			Assert.Contains("[image] StoryController/CharaRightImg: c2", run.Screen);
			Until(run, "[text] StoryController/SelectLabel01: うん");
			run.Press("StoryUIController.OnClickHiddenBtn");
			Assert.True(Shown("StoryUIController/UIHide"));
			run.Press("StoryUIController.OnClickSettingBtn");
			Assert.True(Shown("StoryUIController/Setting"));
			// The slider value is typed and then the change handler is pressed. The stored opacity
			// is compared to three decimal places.
			run.Press("type StoryUIController/OpacitySlider 0.4");
			run.Press("StoryUIController.OnValueChangeOpacitySlider");
			Assert.Equal(0.4f, PlayerPrefs.GetFloat("opacity"), 3);
			run.Press("StoryPopupController.ShowLog");
			Assert.True(Shown("StoryPopupController/Log"));
			// Newlines are escaped so the log entry's speaker-then-message layout can be matched
			// as one string.
			Assert.Contains("獅子央\\nよう、花子。", Host.At("StoryController/LogText").GetComponent<Text>().text.Replace("\n", "\\n"));
			run.Press("StoryPopupController.HideLog");
			// Confirming the first answer posts lovers_point 3 from select1_reward, keeps selected
			// 1, and stores story_cnt 4, the id of the line that answer leads to.
			run.Press("StoryController.OnClickSelect01");
			run.Press("StoryController.tappedComfirmYes");
			Assert.True(run.RunUntil(() => run.Posts("api/16/t_user_chara.php").Any(p => p.ContainsKey("lovers_point"))), run.Screen);
			Assert.Equal("3", run.Posts("api/16/t_user_chara.php").Single(p => p.ContainsKey("lovers_point"))["lovers_point"]);
			Assert.Equal(1, PlayerPrefs.GetInt("selected"));
			Assert.Equal(4, PlayerPrefs.GetInt("story_cnt"));
			Read(run, "決まりだな！");
			Read(run, "屋上にいた。");
			// The finish popup shows the +3 gained from the choice.
			Until(run, "[text] StoryPopupController/StoryFinish/LoversPointText: +3");
			run.Press("StoryPopupController.RequestReaded");
			Assert.True(run.RunUntil(() => run.Scene == "Mypage" && Shown("MypageController/CharaStoryObj")), run.Screen);
			var read = run.Posts("api/16/t_episode.php").Single();
			// The read post sends the episode id, readed "1" and, as still_file_name, the last
			// line's background 01_001. After that, selected is cleared.
			Assert.Equal(new[] { "12", "01_001", "1" }, new[] { read["episode_id"], read["still_file_name"], read["readed"] });
			Assert.False(PlayerPrefs.HasKey("selected"));
		}
	}
	[Fact]
	public void TheEndOfThePrologueAndItsSkipLeadToTheDownload()
	{
		using (GameRun run = AtStory("0"))
		{
			// Skipping the prologue needs the dialog to be accepted. That run then goes to the
			// Download scene.
			run.Press("StoryUIController.OnClickSkipBtn");
			Accept(run, "[text] PopupManager/SelectTitle: プロローグをスキップ");
			Assert.True(run.RunUntil(() => run.Scene == "Download"), run.Screen);
		}
		// A second run plays the prologue's two lines through. It gains +0, goes to Download, and
		// sets FinishPrologue.
		using (GameRun run = AtStory("0"))
		{
			Read(run, "はじまり。");
			Read(run, "おわり。");
			Until(run, "[text] StoryPopupController/StoryFinish/LoversPointText: +0");
			run.Press("StoryPopupController.RequestReaded");
			Assert.True(run.RunUntil(() => run.Scene == "Download"), run.Screen);
			Assert.True(MypageController.FinishPrologue);
		}
	}

	[Fact]
	public void TheAlbumShowsStillsFourARowAndTheDetailPlaysTheVoicesInTurn()
	{
		// Five stills, with s3 closed.
		string stills = string.Join(",", Still("s1", "1"), Still("s2", "1"), Still("s3", "0"), Still("s4", "1"), Still("s5", "1"));
		using (GameRun run = AtMypage(Chapters, stills, tips: false))
		{
			ServeStory(run);
			run.Answer("api/16/t_event_still.php.json", J("[{'event_master_id':'5','chara_id':'1','file_name':'ev1','start_event_story_id':'1','end_event_story_id':'2','is_open':'1'},{'event_master_id':'5','chara_id':'99','file_name':'ev99','start_event_story_id':'3','end_event_story_id':'4','is_open':'1'}]"));
			run.Press("FooterController.activeCharaAlbum");
			Accept(run, "[text] PopupManager/AlertTitle: アルバムについて");
			// The page count shows 4/5, four open stills out of five.
			Until(run, "[text] MypageController/CharaAlbumObj/PageCount: 4/5");
			Until(run, "[image] MypageController/CharaAlbumObj/ScrollContents/Grid(Clone)/AlbumOnList(Clone): s5");
			// The first row holds s1 to s4, so s5 starts the second row alone.
			Assert.Equal(4, Host.At("MypageController/CharaAlbumObj/ScrollContents/Grid(Clone)#1").transform.childCount);
			Assert.Equal("s5", Host.At("MypageController/CharaAlbumObj/ScrollContents/Grid(Clone)#2/AlbumOnList(Clone)").GetComponent<Image>().sprite.name);
			// The event tab posts chara_id 1 and shows ev1 only, although the answer also holds a
			// still of chara 99. Its count is 1/1.
			run.Press("CharaAlbumController.OnClickTab true");
			Until(run, "[image] MypageController/CharaAlbumObj/ScrollContents/Grid(Clone)/AlbumOnList(Clone): ev1");
			Assert.Equal("1", run.Posts("api/16/t_event_still.php").Single()["chara_id"]);
			Assert.Contains("[text] MypageController/CharaAlbumObj/PageCount: 1/1", run.Screen);
			run.Press("CharaAlbumController.OnClickTab false");
			run.Frames(2);
			run.Press("tap MypageController/CharaAlbumObj/ScrollContents/Grid(Clone)/AlbumOnList(Clone)");
			Until(run, "[text] MypagePopupController/AlbumDetail/StoryText: 花子: 山田花子、二年生。");
			Assert.Contains("[image] MypagePopupController/AlbumDetail/StillImg: s1", run.Screen);
			var range = run.Posts("api/16/t_story.php").Single();
			Assert.Equal(new[] { "1", "6" }, new[] { range["start_story_id"], range["end_story_id"] });
			for (int i = 0; i < 3; i++)
			{
				run.Press("AlbumDetailController.OnClickScreenBtn");
				run.Frames(5);
			}
			Assert.Equal(new[] { "v1", "v2", "v1" }, run.Screen.Split('\n').Where(l => l.StartsWith("[sound] v")).Select(l => l.Substring(8)));
			// Full screen hides the detail UI, a tap on the still brings it back, and close hides
			// the detail.
			run.Press("AlbumDetailController.OnClickFullScreenBtn");
			Assert.False(Shown("MypagePopupController/AlbumDetail/UI"));
			run.Press("AlbumDetailController.OnClickStill");
			Assert.True(Shown("MypagePopupController/AlbumDetail/UI"));
			run.Press("AlbumDetailController.OnClickCloseBtn");
			Assert.False(Shown("MypagePopupController/AlbumDetail"));
		}
	}

	static GameRun AtPastEvents(string events, string episodes)
	{
		// Opens the partner's story page, then one left tap moves to character 6, which holds the
		// event columns.
		GameRun run = AtMypage(Chapters, events: events, eventEpisodes: episodes);
		run.Press("MypageController.OnClickStoryBtn");
		run.Frames(30);
		run.Press("tap MypageController/CharaObj/LeftButton");
		return run;
	}

	[Fact]
	public void Character6MergesPastEventStoriesInColumnsAndReplaysAReadOne()
	{
		// Event 4 has one read episode. Event 5 has two read stage 1 episodes, one of them kind 1,
		// and an unread stage 2 episode.
		string episodes = "[" + string.Join(",", EventEp("401", "4", "1", "0", "1"), EventEp("501", "5", "1", "0", "1"), EventEp("502", "5", "1", "1", "1"), EventEp("503", "5", "2", "0", "0")) + "]";
		using (GameRun run = AtPastEvents("[" + Event("4", "1", "0") + "," + Event("5", "2", "0") + "]", episodes))
		{
			Until(run, "[text] " + Cells + "EpisodeList(Clone)/Text: 0-1");
			// Character 6 gets three columns, the third holding an event cell, and no fourth.
			Assert.True(run.RunUntil(() => Host.At("MypageController/CharaStoryObj/ScrollContents/Grid(Clone)#3/EpisodeListEvent(Clone)") != null), run.Screen);
			Assert.Null(Host.At("MypageController/CharaStoryObj/ScrollContents/Grid(Clone)#4"));
			// The tapped cell of event 5 opens a popup titled e5 with the special layout. Its
			// special button replays episode 502, the kind 1 episode, in the EventStory scene.
			run.Press("tap MypageController/CharaStoryObj/ScrollContents/Grid(Clone)#3/EpisodeListEvent(Clone)");
			Until(run, "[text] MypagePopupController/EventPastStoryPopup/Title: e5");
			Assert.True(Shown("MypagePopupController/EventPastStoryPopup/SpecialLayout"));
			run.Press("tap MypagePopupController/EventPastStoryPopup/SpSpecialBtn");
			Assert.True(run.RunUntil(() => run.Scene == "EventStory"), run.Screen);
			Assert.Equal("502", EventStoryController.eventEpisodeId);
		}
	}

	[Fact]
	public void TheRunningMapEventsColumnGetsNoPageAndTheNextColumnTakesItsPlaceAndItsHeader()
	{
		string episodes = "[" + string.Join(",", EventEp("401", "4", "1", "0", "1"), EventEp("601", "6", "1", "0", "1"), EventEp("501", "5", "1", "0", "1"), EventEp("502", "5", "1", "1", "1")) + "]";
		// Event 6 is open and of type 2, so it gets no column of its own. Event 5 still fills the
		// third column.
		using (GameRun run = AtPastEvents("[" + Event("4", "1", "0") + "," + Event("6", "2", "1") + "," + Event("5", "2", "0") + "]", episodes))
		{
			Assert.True(run.RunUntil(() => Host.At("MypageController/CharaStoryObj/ScrollContents/Grid(Clone)#3/EpisodeListEvent(Clone)") != null), run.Screen);
			Assert.Null(Host.At("MypageController/CharaStoryObj/ScrollContents/Grid(Clone)#4"));
			// Two page turns reach the third page, whose header names e5 and never e6.
			run.Press("MypageController/CharaStoryObj/ScrollSnap/ScrollSnapSelector2.NextPage");
			run.Press("MypageController/CharaStoryObj/ScrollSnap/ScrollSnapSelector2.NextPage");
			Until(run, "[text] MypageController/CharaStoryObj/EpisodeName: e5");
			Assert.DoesNotContain("EpisodeName: e6", run.Screen);
		}
	}

	[Fact]
	public void AnUnreadEpisodeOfTheRunningTalkEventOffersTheEvent()
	{
		string episodes = "[" + string.Join(",", EventEp("401", "4", "1", "0", "1"), EventEp("402", "4", "1", "0", "0")) + "]";
		// Event 4 is open, so tapping its second, unread episode offers the event. Accepting goes
		// to the Talk scene.
		using (GameRun run = AtPastEvents("[" + Event("4", "1", "1") + "]", episodes))
		{
			Assert.True(run.RunUntil(() => Host.At("MypageController/CharaStoryObj/ScrollContents/Grid(Clone)#2/EpisodeListEvent(Clone)#2") != null), run.Screen);
			run.Press("tap MypageController/CharaStoryObj/ScrollContents/Grid(Clone)#2/EpisodeListEvent(Clone)#2");
			Accept(run, "イベントで遊びますか？");
			Assert.True(run.RunUntil(() => run.Scene == "Talk"), run.Screen);
		}
	}
}
