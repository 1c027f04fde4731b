// The tutorial: a new user's first partner choice on Mypage, the first group talk's call, the first
// mission, the first free-talk message and its level-up, then the login bonus; and the stage gates it rests on.
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	/// <summary>
	/// J turns every single quote into a double quote, so the JSON below can be written without
	/// escapes; for example {'a':'1'} becomes {"a":"1"}. Because of this, no text passed through J
	/// may contain an apostrophe.
	/// </summary>
	static string J(string s) { return s.Replace('\'', '"'); }

	/// <summary>
	/// The stage goes into is_tutofinish and the character into chara_id, both as strings, inside a
	/// one-element array.
	/// </summary>
	static string User(string stage, string chara)
	{
		return J("[{'user_id':'7','app_version':'1.0.0','is_tutofinish':'" + stage + "','last_name':'山田','first_name':'花子','free_ticket':'3',"
			+ "'buy_ticket':'0','candy':'0','coin':'0','chara_id':'" + chara + "'}]");
	}

	// Six characters at level 1; character 2 at level 2 when levelled; character 6 with the prologue, read or not.
	static string Charas(bool levelled, string read = "0")
	{
		// Only character 2 changes when levelled is true, moving to 100 points at level 2; the
		// rest stay at level 1. The read flag only reaches character 6's single episode.
		return J("{'t_user_chara':[" + string.Join(",", Enumerable.Range(1, 6).Select(i => "{'chara_id':'" + i + "','lovers_point':'"
			+ (levelled && i == 2 ? "100','lovers_level':'2','past_necessary_point':'100','next_necessary_point':'200'" : "0','lovers_level':'1','past_necessary_point':'0','next_necessary_point':'100'")
			+ ",'chara_name':'c" + i + "','t_still':[],'t_item':[],'t_episode':[" + (i == 6 ? "{'episode_id':'1','episode_name':'プロローグ','episode_title':'はじまり',"
			+ "'chara_id':'99','select1_reward':'0','select2_reward':'0','ticket':'0','is_read':'" + read + "'}" : "") + "],'naked_file':''}")) + "],'is_get_level_up_talk':'0'}");
	}

	// A plain line of the prologue.
	static string Line(string id, string next, string text)
	{
		// The result still has single quotes, so the caller must pass it through J, as the story
		// reply in NewUser does.
		return "{'story_id':'" + id + "','next_story_id':'" + next + "','method':'NORMAL','effect':'','name':'','message':'" + text
			+ "','background':'','chara':'','chara2':'','fade':'0','zoom':'','shake':'0','vibration':'0','voice':'','bgm':''}";
	}

	// Ten missions, those in cleared cleared (none rewarded), and a first day's login bonus.
	static string Status(string cleared, string more = "")
	{
		// Clearing tests each id as a substring of cleared, so "52" marks missions 5 and 2. The
		// string in more is appended inside the outer object, so it must begin with a comma, as
		// Push does.
		return J("{'t_maintenance':{'is_mente':'0','is_update':'0','new_version':'1.0.0'},'badges':{'count_present':'0','count_talk':'0'},"
			+ "'t_beginner_mission':[" + string.Join(",", Enumerable.Range(1, 10).Select(i => "{'beginner_mission_id':'" + i + "','title':'M" + i
			+ "','item_kind':'5','amount':'1','item_name':'チケット','is_clear':'" + (cleared.Contains("" + i) ? 1 : 0) + "','has_get_reward':'0'}"))
			+ "],'t_login_bonus':[{'login_bonus_id':'1','item_kind':'1','amount':'100','need_days':'1','can_get':'1','has_get':'0'}]" + more + "}");
	}

	// The first group talk: the partner ("99") greets, the player answers, the partner calls.
	const string Push = ",'push_story_talk_data':[{'group_icon':'group_1','group_name':'みんな','t_user_episode_talk':[{'episode_talk_id':'1',"
		+ "'title':'はじめまして','is_read':'0','file_name':'voice_talk_1','event_master_id':'0','t_story_talk':["
		+ "{'chara_id':'99','time':'10:00','message':'よう'},{'chara_id':'0','time':'10:01','message':'よろしくね'},{'chara_id':'99','time':'10:02','message':'called'}]}]}]";

	// A new user (stage 0, partner 1 until chosen) whose answers follow the posted stage, missions and points.
	static GameRun NewUser(string stage = "0")
	{
		GameRun run = new GameRun();
		run.ServeLaunch(stage);
		// This reply is used until the first stage post and keeps partner 1. The four stage
		// replies below return partner 2, the character the test picks.
		run.Answer("api/16/t_user.php.json", User(stage, "1"));
		for (int i = 1; i <= 4; i++) run.Answer("api/16/t_user.php/is_tutofinish=" + i + ".json", User("" + i, "2"));
		run.Answer("api/16/t_user_chara.php.json", Charas(false));
		// Posting chara_id=1 returns the same characters with the prologue marked read.
		run.Answer("api/16/t_user_chara.php/chara_id=1.json", Charas(false, "1"));
		// Posting 100 love points returns character 2 at level 2, which is the level-up the first
		// test closes.
		run.Answer("api/16/t_user_chara.php/lovers_point=100.json", Charas(true));
		run.Answer("api/16/t_story.php.json", J("{'background':[],'chara':[],'voice':[],'bgm':[],'story':[" + Line("1", "2", "はじまり。") + "," + Line("2", "0", "おわり。") + "]}"));
		// User(...) already has double quotes, so this body is written with escaped quotes and is
		// not passed through J.
		run.Answer("api/16/t_episode.php/readed.json", "{\"t_user\":" + User(stage, "1") + ",\"push_story_talk_data\":[]}");
		run.Answer("api/16/download.php.json", J("{'avatars':[],'profiles':[],'bgms':[{'file_name':'b1'}],'event_master_ids':[],'open_event_datas':[]}"));
		run.Answer("api/16/user_status.php.json", Status(""));
		// The isTutorial reply carries Push, which supplies the greeting the first test expects on
		// the push popup.
		run.Answer("api/16/user_status.php/isTutorial.json", J("{'badges':{'count_present':'0','count_talk':'1'}" + Push + "}"));
		// The clear replies build on each other: after mission 5 comes "52", so mission 5 stays
		// cleared when mission 2 is added.
		run.Answer("api/16/user_status.php/beginner_mission_id=5.json", Status("5"));
		run.Answer("api/16/user_status.php/beginner_mission_id=2.json", Status("52"));
		run.Answer("api/16/story_talk.php.json", "[]");
		run.Answer("api/16/t_mypage_banner.php.json", "[]");
		MypageController.ShowNews = true;
		return run;
	}

	/// <summary>
	/// The null check comes first, so a path that is not present yields false and does not throw.
	/// </summary>
	static bool Shown(string path) { return Host.At(path) != null && Host.At(path).activeInHierarchy; }

	/// <summary>
	/// run.Screen is passed as the failure message, so a wait that never ends shows what was on
	/// screen.
	/// </summary>
	static void Until(GameRun run, System.Func<bool> done) { Assert.True(run.RunUntil(done), run.Screen); }

	[Fact]
	public void FromThePrologueAndThePartnerChoiceToTheLoginBonus()
	{
		using (GameRun run = NewUser())
		{
			run.StartAt("Top");
			run.Press("TopSceneController.tappedGameStart");
			// Each prologue line gets 20 frames after it appears before the tap moves on. After
			// the second line, whose next id is 0, the finish popup is expected.
			foreach (string line in new[] { "はじまり。", "おわり。" })
			{
				Until(run, () => run.Screen.Contains("[text] StoryController/BodyLabel: " + line));
				run.Frames(20);
				run.Press("StoryController.tappedScreen");
			}
			Until(run, () => Shown("StoryPopupController/StoryFinish"));
			run.Press("StoryPopupController.RequestReaded");
			Until(run, () => run.Scene == "Download");
			Until(run, () => Shown("MypagePopupController/FirstCharaSelect"));
			// The right-hand button selects character 2; the first stage post must carry chara_id
			// 2, as checked below.
			run.Press("tap MypageController/CharaObj/RightButtonTuto");
			run.Press("CharaCommonController.OnClickFirstCharaSelectBtn");
			Until(run, () => Shown("MypagePopupController/GaoTalk/GaoTalkPushTuto"));
			// This is the first message of Push, from chara 99.
			Assert.Contains("[text] MypagePopupController/GaoTalk/GaoTalkPushTuto/Bg/PoppupBg/TalkText: よう", run.Screen);
			run.Press("GaoTalkPushWrap.startTalk");
			Until(run, () => run.Screen.Contains("StoryTalk/Content/List(Clone)/MessageBox/MessageBg/Message: よう"));
			run.Press("StoryTalkController.tappedNext");
			Until(run, () => Shown("TalkPopupController/CallPopup"));
			run.Press("CallPopupController.AnswerThePhone");
			run.Press("CallPopupController.CloseCallPopup");
			Until(run, () => run.Scene == "Mypage" && Shown("MypagePopupController/FirstMissionCharange"));
			run.Press("MypagePopupController.HideFirstMissionCharange");
			Until(run, () => Shown("MypagePopupController/BeginnerMission/MissionItemGetPopup"));
			run.Press("BeginnerMissionController.OnclickItemGetPopupClose");
			// The #2 suffix picks the second mission detail popup, the one whose free-talk button
			// leads to Talk.
			run.Press("BeginnerMissionController.OnClickToFreeTalk MypagePopupController/BeginnerMission/MissionDetailPopups#2");
			Until(run, () => run.Scene == "Talk" && Shown("TalkController/GroupList"));
			run.Press("GroupListController.tappedFreeTalk");
			Until(run, () => run.Screen.Contains("FreeTalk/Content/List(Clone)/MessageBox/MessageBg/Message: 寮生さんが増えて、嬉しいです♪"));
			Assert.Equal("よろしくお願いします", Host.At("TalkController/FreeTalk/InputText").GetComponent<UnityEngine.UI.InputField>().text);
			run.Press("FreeTalkController.tappedSend");
			// The free-talk send ends when all four stage posts have been made. Only after that
			// are the level-up popups closed, in this order.
			Until(run, () => run.Posts("api/16/t_user.php").Count(p => p.ContainsKey("is_tutofinish")) == 4);
			run.Frames(5);
			run.Press("LevelUpController.OnClickClose");
			run.Press("tap CommonMenuPopupAdapter/LevelUpPopup/CloseBtn");
			Until(run, () => Shown("CommonMenuPopupAdapter/FirstLevelUpPopup"));
			run.Press("FirstLevelUpPopupController.OnClickTutorialAllFinish");
			Until(run, () => run.Scene == "LoginBonus");
			Until(run, () => run.Screen.Contains("[text] LoginBonusController/BonusText: 連続ログイン1日目 <color=#FFFF25>100コイン</color>GET !"));
			run.Press("LoginBonusController.OnClickGetPopupOk");
			Until(run, () => run.Scene == "Mypage" && HeaderController.instance != null);
			Assert.True(HeaderController.instance.LoversLvBtn.enabled && HeaderController.instance.CoinBtn.enabled);

			// The stage posts must arrive in ascending order 1 to 4, one per step.
			Assert.Equal(new[] { "1", "2", "3", "4" }, run.Posts("api/16/t_user.php").Where(p => p.ContainsKey("is_tutofinish")).Select(p => p["is_tutofinish"]));
			Assert.Equal("2", run.Posts("api/16/t_user.php").First(p => p.ContainsKey("is_tutofinish"))["chara_id"]);
			// Missions are cleared in tutorial order, 5 before 2, matching the cumulative replies
			// set up in NewUser.
			Assert.Equal(new[] { "5", "2" }, run.Posts("api/16/user_status.php").Where(p => p.ContainsKey("clear_beginner_mission")).Select(p => p["beginner_mission_id"]));
			Assert.Equal("4", PlayerPrefs.GetString("isTutoFinish"));
			// The stored rows for character 2 are reversed before comparing, so the expected
			// messages read in the order listed: greeting, player reply, partner answer.
			var log = SocketIOManager.instance.DatabaseHelper.findByCharaId(2).Rows.Select(r => (string)r["chat_log"]).Reverse();
			Assert.Equal(new[] { "寮生さんが増えて、嬉しいです♪", "よろしくお願いします", "これからよろしくお願いしますね〜(｡･(ｴ)･｡)ﾉ " }, log);
			Assert.DoesNotContain("[error]", run.Screen);
		}
	}

	// Stage 1: closing the push instead of opening it still leads to Talk, whose list asks for the first talk
	// and opens it (talk 1 only); the talk top cannot be left before stage 4.
	[Fact]
	public void AtStageOneClosingThePushStillOpensTheFirstTalkFromTheList()
	{
		using (GameRun run = NewUser("1"))
		{
			// At stage 1, mission 5 is already cleared, and the push comes straight from the
			// status reply.
			run.Answer("api/16/user_status.php.json", Status("5", Push));
			// Talk 3 is listed before talk 1, so the posted id below shows the talk is chosen by
			// id, not by position.
			run.Answer("api/16/story_talk.php/first_talk.json", J("[{'group_icon':'group_1','group_name':'みんな','t_user_episode_talk':["
				+ "{'episode_talk_id':'3','title':'ほか','t_story_talk':[]},{'episode_talk_id':'1','title':'はじめまして','t_story_talk':[]}]}]"));
			run.StartAt("Mypage");
			Until(run, () => Shown("MypagePopupController/GaoTalk/GaoTalkPushTuto"));
			run.Press("GaoTalkPushWrap.closePopup");
			Until(run, () => run.Scene == "Talk" && Shown("TalkController/StoryTalk"));
			Assert.Equal("1", run.Posts("api/16/story_talk.php").First()["episode_talk_id"]);
			Assert.Contains("[text] TalkController/StoryTalk/TitleText: はじめまして", run.Screen);
			Assert.False(Shown("TalkController/GroupList"));
			// At stage 1, the Mypage button must leave the scene on Talk.
			run.Press("GroupListController.OnClickLoadMypage");
			run.Frames(5);
			Assert.Equal("Talk", run.Scene);
		}
	}
}
