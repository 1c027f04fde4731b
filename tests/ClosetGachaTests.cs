// The closet and the gacha panels of Mypage: outfits and home voices, the normal, limited and
// event gacha with their result popups, and the gacha extras (item list, detail, samples, info page).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a GameRun, writes the JSON answers the game's requests will read, starts at
/// Mypage, presses controls by name and advances frames. It then checks the printed screen log, the
/// POSTs the server recorded and the game's singletons.
/// </summary>
public class ClosetGachaTests
{
	// An item of the partner (chara 1): kind 2 avatar, 3 voice, 4 stamp.
	static string Item(string id, string kind, string owned = "1", string set = "0")
	{
		// Builds one item row by plain concatenation, with owned going to has_get and set to
		// is_set. For example, Item("203","2","0") is an avatar the user lacks, and
		// Item("201","2","1","1") is the worn one. No value is escaped, so arguments must hold no
		// quote marks.
		return "{\"item_id\":\"" + id + "\",\"item_kind\":\"" + kind + "\",\"file_name\":\"item_" + id + "\",\"title\":\"アイテム" + id
			+ "\",\"description\":\"説明" + id + "\",\"voice_text\":\"セリフ" + id + "\",\"is_show\":\"1\",\"has_get\":\"" + owned
			+ "\",\"is_set\":\"" + set + "\",\"episode_talk_id\":\"0\",\"t_item_avatar\":{\"version\":\"1\",\"parts_file\":\"parts_" + id + "\"}}";
	}

	static string Charas(params string[] items)
	{
		// Wraps the items into a t_user_chara answer with a single chara, id 1, whose still and
		// episode lists are empty.
		return "{\"t_user_chara\":[{\"chara_id\":\"1\",\"chara_name\":\"獅子央\",\"t_still\":[],\"t_episode\":[],\"naked_file\":\"naked_1\","
			+ "\"t_item\":[" + string.Join(",", items) + "]}],\"is_get_level_up_talk\":\"0\"}";
	}

	static string User(string coin)
	{
		// The coin string is spliced in raw. It sets the balance that the gacha checks, as with
		// "50" against the one-draw price of 100.
		return "[{\"user_id\":\"7\",\"is_tutofinish\":\"4\",\"last_name\":\"山田\",\"first_name\":\"花子\",\"free_ticket\":\"3\","
			+ "\"buy_ticket\":\"0\",\"candy\":\"0\",\"coin\":\"" + coin + "\",\"chara_id\":\"1\"}]";
	}

	// An open event of that type ("1" talk, "2" map).
	static string Event(string type)
	{
		// publish_end lies far ahead so the event counts as open, and the single reply row holds
		// only empty id lists.
		return "[{\"event_master_id\":\"10\",\"is_open\":\"1\",\"event_user_id\":\"1\",\"event_type_id\":\"" + type + "\",\"progress\":\"4\","
			+ "\"publish_end\":\"2080-12-31 23:59:59\",\"t_event_user_reply\":[{\"item_ids\":\"\",\"event_reply_wrap_ids\":\"\","
			+ "\"event_reply_wrap_ids_first\":\"\",\"event_reply_wrap_ids_daily\":\"\"}],\"falling_obj\":{\"generate_span\":\"1\","
			+ "\"fall_speed\":\"1\",\"shake_speed\":\"1\"}}]";
	}

	// A gacha's setting (its keys carry kind: "", "limited_" or "event_"; draw "0" once all is owned) and its draws.
	static void ServeGacha(GameRun run, string php, string kind, string draw = "1")
	{
		// The event gacha lists its items under t_event_item while the other two use t_item, and
		// the draw answers below follow the same key.
		string items = kind == "event_" ? "t_event_item" : "t_item";
		// Writes three answers per gacha: the setting (prices 100 and 500, item 202 owned and
		// voice 302 not, two voice samples), then the one-draw and five-draw results. The draw
		// answers sit under "/limit=1" and "/limit=5", the same limit values that Draws reads back
		// from the posts.
		run.Answer("api/16/" + php + ".json", "{\"t_" + kind + "gacha\":[{\"one_coin\":\"100\",\"five_coin\":\"500\",\"file_name\":\"main\","
			+ "\"is_draw\":\"" + draw + "\",\"is_draw_five\":\"" + draw + "\",\"is_draw_my_chara\":\"1\"}],\"" + items + "\":[" + Item("202", "2")
			+ "," + Item("302", "3", "0") + "],\"t_" + kind + "gacha_sample\":[{\"" + kind + "gacha_sample_id\":\"1\",\"version\":\"1\","
			+ "\"file_name\":\"voice_a\",\"episode_talk_id\":\"0\"},{\"" + kind + "gacha_sample_id\":\"2\",\"version\":\"1\","
			+ "\"file_name\":\"voice_b\",\"episode_talk_id\":\"0\"}]}");
		// The balances follow the default 900 coins: 900 − 100 = 800 after one draw, then 800 −
		// 500 = 300 after five. Asserts of "300" only hold for that start and that order.
		run.Answer("api/16/" + php + "/limit=1.json", "{\"t_user\":" + User("800") + ",\"" + items + "\":[" + Item("202", "2") + "]}");
		run.Answer("api/16/" + php + "/limit=5.json", "{\"t_user\":" + User("300") + ",\"" + items + "\":[" + Item("202", "2") + ","
			+ Item("302", "3") + "," + Item("203", "2") + "," + Item("303", "3") + "," + Item("401", "4") + "]}");
	}

	// Mypage's gacha panel for a user with that many coins; event: the type of an open event, or null.
	static GameRun Gacha(string coin = "900", string limited = null, string evnt = null, string draw = "1")
	{
		GameRun run = new GameRun();
		run.ServeLaunch();
		// Answer overwrites the file ServeLaunch wrote, so this coin count and the chara below
		// replace the launch defaults; the overwrite only works because these calls come after
		// ServeLaunch.
		run.Answer("api/16/t_user.php.json", User(coin));
		run.Answer("api/16/t_user_chara.php.json", Charas(Item("201", "2", "1", "1")));
		if (evnt != null) run.Answer("api/16/t_event.php.json", Event(evnt));
		ServeGacha(run, "gacha.php", "", draw);
		ServeGacha(run, "limited_gacha.php", "limited_", draw);
		ServeGacha(run, "event_gacha.php", "event_", draw);
		// Comes after ServeGacha so it overwrites the limited setting; tests pass "{}" to leave no
		// limited offer.
		if (limited != null) run.Answer("api/16/limited_gacha.php.json", limited);
		PlayerPrefs.SetInt("is_first_view_gacha", 1);
		// The answers are all written before StartAt, so the requests made during launch and on
		// opening the panel find them.
		run.StartAt("Mypage");
		run.Press("MypageController.OnClickGachaBtn");
		run.Frames(30);
		return run;
	}

	// A draw of count items, accepted, each reveal tapped, then the result popup.
	static void Draw(GameRun run, string gacha, int count)
	{
		// The count rides on the press line as the argument of tappedStartGacha; the accept that
		// follows confirms the draw after 10 frames.
		run.Press(gacha + ".tappedStartGacha " + count);
		run.Frames(10);
		run.Press("PopupManager.OnPressAcceptBtn");
		run.Frames(30);
		// i runs from 0 to count inclusive, so one draw taps twice and five draws tap six times,
		// one tap past the last reveal to reach the result popup.
		for (int i = 0; i <= count; i++) run.Press(gacha + ".tappedAnimation");
		run.Frames(10);
	}

	static string Draws(GameRun run, string php)
	{
		// Each post becomes "setting" when it has a setting field, else "draw" plus its limit. So
		// "setting draw1 setting draw5" means the setting was fetched again before each draw. A
		// post with neither field makes the indexer throw.
		return string.Join(" ", run.Posts(php).Select(p => p.ContainsKey("setting") ? "setting" : "draw" + p["limit"]));
	}

	/// <summary>
	/// activeSelf reads only the object's own flag, so a child of a hidden parent still counts as
	/// shown here.
	/// </summary>
	static bool Shown(string path) { return Host.At(path).activeSelf; }

	// The closet of a partner with avatars 201 (worn), 202, 203 (not owned) and voices 301-303, 304 (not owned).
	static GameRun Closet(bool reachable = true)
	{
		GameRun run = new GameRun();
		run.ServeLaunch();
		// Avatar 201 is worn, 203 and voice 304 are not owned, and the rest are owned but not set.
		run.Answer("api/16/t_user_chara.php.json", Charas(Item("201", "2", "1", "1"), Item("202", "2"), Item("203", "2", "0"),
			Item("301", "3"), Item("302", "3"), Item("303", "3"), Item("304", "3", "0")));
		PlayerPrefs.SetInt("is_first_view_kisekae", 1);
		run.StartAt("Mypage");
		// Set only after StartAt, so launch still reaches the server; what the closet requests
		// after this goes to a closed port.
		if (!reachable) System.Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");
		run.Press("MypageController.OnClickClosetBtn");
		run.Press("FooterController.activeMypageChange"); // what the "ActiveKisekae" animation shows
		run.Frames(60);
		return run;
	}

	/// <summary>
	/// Prefix for tap lines on the closet's list cells; "#n" picks the nth clone of a cell.
	/// </summary>
	const string Cells = "tap MypageController/MypageChangeObj/";

	[Fact]
	public void TheClosetDressesThePartnerAndSetsTwoHomeVoices()
	{
		using (GameRun run = Closet())
		{
			// The answer for the change post: 202 now worn and voices 301 and 302 set, the voices
			// coming before the avatar in item_ids.
			run.Answer("api/16/t_user_chara.php/item_ids=301,302,202.json", Charas(Item("201", "2"), Item("202", "2", "1", "1"),
				Item("301", "3", "1", "1"), Item("302", "3", "1", "1")));
			// Cell #2 is avatar 202; voice cells #1, #2 and #4 are 301, 302 and the unowned 304.
			run.Press(Cells + "ClosetScrollContents/ClosetList(Clone)#2");
			run.Press("ChangeController.OnClickVoiceBtn");
			run.Press(Cells + "VoiceScrollContents/VoiceList(Clone)#1");
			run.Press(Cells + "VoiceScrollContents/VoiceList(Clone)#2");
			run.Press(Cells + "VoiceScrollContents/VoiceList(Clone)#4");
			run.Frames(30);
			run.Press("ChangeController.OnClickDecideBtn");
			// Waits for the mission-4 status post, which the decide press leads to, before the
			// screen is read.
			Assert.True(run.RunUntil(() => run.Posts("api/16/user_status.php").Any(p => p.GetValueOrDefault("beginner_mission_id") == "4")), run.Screen);
			Assert.Contains("[image] MypageController/MypageChangeObj/ClosetScrollContents/ClosetList(Clone): item_203", run.Screen);
			Assert.Contains("[text] MypageController/MypageChangeObj/VoiceScrollContents/VoiceList(Clone)/ItemText: アイテム304", run.Screen);
			Assert.Contains("/Avatar: item_202", run.Screen); // the preview, wherever the loader that has it sits
			Assert.Contains("[sound] item_301", run.Screen);
			Assert.Contains("[text] MypageController/MypageChangeObj/VoiceText: セリフ302", run.Screen);
			Assert.Contains("[text] PopupManager/SelectAcceptBtn: ガチャへ", run.Screen);
			var change = run.Posts("api/16/t_user_chara.php").Last();
			Assert.Equal(new[] { "301,302,202", "1" }, new[] { change["item_ids"], change["change"] });
			Assert.Contains(run.Posts("api/16/user_status.php"), p => p.GetValueOrDefault("beginner_mission_id") == "4");
			// the home voice list is made from the voices the answer sets
			Assert.Equal(new[] { "301", "302" }, Chara.instance.Status[0].t_item.Where(i => i.item_kind == "3" && i.is_set == "1").Select(i => i.item_id));
		}
	}

	[Fact]
	public void AnOutfitThatFailsToDownloadDoesNotStopTheNextOnes()
	{
		// Every bundle request fails here, so the appearance of item_202's bundle on screen shows
		// that the loader goes on after a failure.
		using (GameRun run = Closet(reachable: false))
		{
			Assert.True(run.RunUntil(() => run.Screen.Contains("assetbundle/item_202")), run.Screen);
		}
	}

	[Fact]
	public void TheClosetRefusesToDecideWithNoAvatarWorn()
	{
		using (GameRun run = Closet())
		{
			// Cell #1 is the worn 201; tapping it leaves no avatar worn, which the decide press
			// then refuses.
			run.Press(Cells + "ClosetScrollContents/ClosetList(Clone)#1");
			run.Press("ChangeController.OnClickDecideBtn");
			run.Frames(30);
			Assert.Contains("[text] PopupManager/AlertTitle: アバター未着", run.Screen);
			// No post carries "change", so nothing was sent, and the closet panel stays open.
			Assert.DoesNotContain(run.Posts("api/16/t_user_chara.php"), p => p.ContainsKey("change"));
			Assert.True(Shown("MypageController/MypageChangeObj"));
		}
	}

	[Fact]
	public void TheNormalGachaDrawsOneThenFive()
	{
		// limited "{}" replaces the limited setting, so there is no limited offer.
		using (GameRun run = Gacha(limited: "{}"))
		{
			Draw(run, "GachaController", 1);
			Assert.Contains("[text] MypageController/GachaObj/Normal/SingleItemGetText: アイテム202\\nをゲットしたよ！", run.Screen);
			Assert.True(Shown("MypageController/GachaObj/Normal/SingleResultPopup"));
			run.Press("GachaController.tappedCloseResultPopup");
			run.Frames(30);
			Draw(run, "GachaController", 5);
			Assert.Contains("[text] MypageController/GachaObj/Normal/SingleGachaPrice: 100", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Normal/FiveGachaPrice: 500", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Normal/SingleGachaBadge/NumText: 9", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Normal/FiveItemGetText: ・アイテム202\\n・アイテム302\\n・アイテム203\\n・アイテム303\\n・アイテム401", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Normal/FiveItemKindText: アバター・ボイス・スタンプゲット！", run.Screen);
			Assert.True(Shown("MypageController/GachaObj/Normal/FiveResultPopup"));
			Assert.Equal("setting draw1 setting draw5", Draws(run, "api/16/gacha.php"));
			// 900 − 100 − 500 = 300, taken from the five-draw answer's t_user.
			Assert.Equal("300", Me.instance.getCoin());
			Assert.Contains(run.Posts("api/16/user_status.php"), p => p.GetValueOrDefault("beginner_mission_id") == "6");
			// no limited offer: its panel goes and the carousel has one page
			Assert.False(Shown("MypageController/GachaObj/Limited"));
			Assert.Equal(1, Object.FindObjectOfType<GachaBgColorChanger>().ScrollSnap.horizontalPages);
			Assert.False(float.IsNaN(Object.FindObjectOfType<GachaBgColorChanger>().ScrollSnap.normalizedPosition.x));
		}
	}

	[Fact]
	public void TheSidewaysCarouselTurnsByItselfAndComesBackToTheFirstPage()
	{
		using (GameRun run = Gacha())
		{
			ScrollSnapSelector2 carousel = Object.FindObjectOfType<GachaBgColorChanger>().ScrollSnap;
			carousel.vertical = false; // as the panel's scene has it: the normal and limited gacha side by side
			// Each wait allows up to 10000 frames, since no press is made and the carousel must
			// turn by itself.
			Assert.True(run.RunUntil(() => carousel.GetHorizontalIndex() == 1, 10000), run.Screen);
			Assert.True(run.RunUntil(() => carousel.GetHorizontalIndex() == 0, 10000), run.Screen);
		}
	}

	[Fact]
	public void TheLimitedGachaDrawsOneThenFiveIntoItsOwnPopups()
	{
		using (GameRun run = Gacha())
		{
			Draw(run, "LimitedGachaController", 1);
			Assert.Contains("[text] MypageController/GachaObj/Limited/SingleItemGetText: アイテム202\\nをゲットしたよ！", run.Screen);
			Assert.True(Shown("MypageController/GachaObj/Limited/SingleResultPopup"));
			run.Press("LimitedGachaController.tappedCloseResultPopup");
			run.Frames(30);
			Draw(run, "LimitedGachaController", 5);
			Assert.Contains("[text] MypageController/GachaObj/Limited/FiveItemKindText: アバター・ボイス・スタンプゲット！", run.Screen);
			Assert.True(Shown("MypageController/GachaObj/Limited/FiveResultPopup"));
			Assert.False(Shown("MypageController/GachaObj/Normal/FiveResultPopup"));
			Assert.Equal("setting draw1 setting draw5", Draws(run, "api/16/limited_gacha.php"));
			// With a limited offer the carousel has two pages, against one in the test without it.
			Assert.Equal(2, Object.FindObjectOfType<GachaBgColorChanger>().ScrollSnap.horizontalPages);
		}
	}

	[Fact]
	public void TheEventGachaOfAMapEventDrawsWithItsGemBonus()
	{
		using (GameRun run = Gacha(evnt: "2"))
		{
			Draw(run, "EventGachaController", 1);
			run.Press("EventGachaController.tappedCloseResultPopup");
			run.Frames(30);
			Draw(run, "EventGachaController", 5);
			Assert.Contains("[text] MypageController/GachaObj/Event/ItemCount1: 50", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Event/ItemCount5: 300", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Event/SingleItemGetText: アイテム202\\nをゲットしたよ！", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Event/FiveItemKindText: アバター・ボイス・スタンプゲット！", run.Screen);
			Assert.True(Shown("MypageController/GachaObj/Event/FiveResultPopup"));
			Assert.Equal("setting draw1 setting draw5", Draws(run, "api/16/event_gacha.php"));
			Assert.Equal("300", Me.instance.getCoin());
		}
	}

	[Fact]
	public void ItemListDetailNextSampleAndTheInfoPage()
	{
		using (GameRun run = Gacha())
		{
			run.Press("CommonPopupManager.hiddenWebInformationPopup"); // the day's news closed
			run.Frames(10);
			// The voice grid then holds one clone, 302, the only voice in the setting, so its
			// detail shows セリフ302.
			run.Press("GachaController.tappedShowGachaItemList 3");
			run.Frames(10);
			Assert.True(Shown("MypageController/GachaObj/Normal/GachaItemList"));
			run.Press("tap MypageController/GachaObj/Normal/GachaVoiceGrid/GachaVoiceList(Clone)");
			run.Frames(10);
			Assert.Contains("[text] MypageController/GachaObj/Normal/ItemDetailDescription: セリフ302", run.Screen);
			Assert.True(Shown("MypageController/GachaObj/NormalPopup/ItemDetailPopup"));
			run.Press("GachaController.closeItemDetailPopup");
			run.Press("GachaController.tappedCloseGachaItemList");
			run.Frames(10);
			Assert.False(Shown("MypageController/GachaObj/Normal/GachaItemList"));
			run.Press("GachaController.OnClickSample");
			run.Frames(10);
			// After the sample press, the image shows 2, the id of the setting's second sample.
			Assert.Contains("[image] MypageController/GachaObj/Normal/SampleVoiceImg: 2", run.Screen);
			run.Press("GachaController.OnClickShowWebGachaInfo");
			run.Frames(30);
			// The info page URL carries the user's uuid, read back from Me.
			Assert.Contains("[webview] http://content-server.example/gacha_info?uuid=" + Me.instance.getUuId(), run.Screen);
			run.Press("CommonPopupManager.hiddenWebInformationPopupExpectBg");
			run.Frames(10);
			// page 0, the limited gacha, is the one shown: its next sample plays
			Assert.Contains("[image] MypageController/GachaObj/Limited/SampleVoiceImg: 2", run.Screen);
		}
	}

	// A tap while the question still fades in is not taken: a quick tap and one after it draw once.
	[Fact]
	public void AnAcceptWhileTheQuestionFadesInIsNotTakenSoTwoTapsDrawOnce()
	{
		using (GameRun run = Gacha())
		{
			// Accept is pressed in the same frame as the start, before any frame runs, and is not
			// taken; only the second accept, 30 frames later, draws.
			run.Press("GachaController.tappedStartGacha 1");
			run.Press("PopupManager.OnPressAcceptBtn");
			run.Frames(30);
			run.Press("PopupManager.OnPressAcceptBtn");
			run.Frames(30);
			Assert.Equal("setting draw1", Draws(run, "api/16/gacha.php"));
		}
	}

	[Fact]
	public void TooFewCoinsOfferTheCoinShopAndDrawNothing()
	{
		// 50 coins is below the one-draw price of 100.
		using (GameRun run = Gacha(coin: "50"))
		{
			run.Press("GachaController.tappedStartGacha 1");
			run.Frames(10);
			// The first accept answers the draw question. The second answers the shortage prompt
			// and leads to the coin shop, and no draw post follows.
			run.Press("PopupManager.OnPressAcceptBtn");
			run.Frames(10);
			run.Press("PopupManager.OnPressAcceptBtn");
			run.Frames(10);
			Assert.Contains("[text] PopupManager/Select2Title: コインが足りません", run.Screen);
			Assert.True(CommonPopupManager.instance.ShopPopup.transform.Find("CoinShop").gameObject.activeInHierarchy);
			Assert.Equal("setting", Draws(run, "api/16/gacha.php"));
		}
	}

	[Fact]
	public void EachGachaSaysWhenEverythingIsOwnedAndATalkEventsBonusIsCandy()
	{
		// draw "0" marks every gacha as fully owned, and the loop expects all three alerts
		// somewhere in the screen log.
		using (GameRun run = Gacha(evnt: "1", draw: "0"))
		{
			foreach (string gacha in new[] { "通常", "期間限定", "イベント" })
				Assert.Contains("[text] PopupManager/AlertBody: 全てのアイテムをゲットしたため、\\n" + gacha + "ガチャは引けません。", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Event/ItemCount1: 1", run.Screen);
			Assert.Contains("[text] MypageController/GachaObj/Event/ItemCount5: 10", run.Screen);
			// With nothing left to draw, the event gacha's single-draw button cannot be pressed.
			Assert.False(Object.FindObjectOfType<EventGachaController>().SingleGachaButton.interactable);
		}
	}
}
