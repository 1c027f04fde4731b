// Daily login bonus: the calendar of day 3 of 7, the "get" popup, its OK claiming the bonus and clearing
// beginner mission 1, the 22:00 ticket reminder, then the beginner, comeback and anniversary boxes in turn, then Mypage.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LoginBonusTests
{
	// A user status whose daily bonus is day 3 of 7 (coin, ticket, candy, ...), days 1 and 2 taken, day 3 due
	// unless taken; more: further members.
	public static string Status(bool taken, string more = "")
	{
		string[] kinds = { "1", "5", "6", "1", "5", "6", "1" };
		string rows = "";
		for (int day = 1; day <= 7; day++)
		{
			rows += (day > 1 ? "," : "") + "{\"login_bonus_id\":\"" + day + "\",\"item_kind\":\"" + kinds[day - 1] + "\",\"amount\":\"" + day
				+ "\",\"need_days\":\"" + day + "\",\"can_get\":\"" + (day <= 3 ? 1 : 0) + "\",\"has_get\":\"" + (day < 3 || taken && day == 3 ? 1 : 0) + "\"}";
		}
		return "{\"t_maintenance\":{\"is_mente\":\"0\",\"is_update\":\"0\",\"new_version\":\"1.0.0\"},\"badges\":{\"count_present\":\"0\","
			+ "\"count_talk\":\"0\"},\"t_beginner_mission\":[],\"t_login_bonus\":[" + rows + "]" + more + "}";
	}

	static GameRun Serve(string more = "")
	{
		GameRun run = new GameRun();
		run.ServeLaunch();
		run.Answer("api/16/user_status.php.json", Status(false, more));
		run.Answer("api/16/user_status.php/update_login_bonus=1.json", Status(true, more));
		run.StartAt("LoginBonus");
		return run;
	}

	static bool Shown(string path) { return Host.At(path) != null && Host.At(path).activeInHierarchy; }

	[Fact]
	public void TheDaysBonusIsShownClaimedAndMissionOneClearedThenMypage()
	{
		using (GameRun run = Serve())
		{
			Assert.Contains("[text] LoginBonusController/BonusText: 連続ログイン3日目 <color=#FFFF25>キャンディ3個</color>GET !", run.Screen);
			Assert.Contains("[text] LoginBonusController/ItemTextOnPopup: キャンディ3個をゲットしました！", run.Screen);
			Match reminder = Regex.Match(run.Screen, @"\[notification\] cancel 1\n\[notification\] 1 (\d+) 今日の無料チケットはもう使った？？");
			Assert.True(reminder.Success, run.Screen);
			int toTen = (int)(DateTime.Today.AddHours(22) - DateTime.Now).TotalSeconds;
			Assert.InRange(int.Parse(reminder.Groups[1].Value), (toTen + 86400) % 86400 - 5, (toTen + 86400) % 86400 + 5);

			Assert.False(Shown("LoginBonusController/LoginBonusGetPopup"));
			run.Press("LoginBonusController.OnClickShowLoginBonusGet");
			Assert.True(Shown("LoginBonusController/LoginBonusGetPopup"));
			run.Press("LoginBonusController.OnClickGetPopupOk");
			Assert.True(run.RunUntil(() => run.Scene == "Mypage"), run.Screen);
			Assert.Equal("1", run.Posts("api/16/user_status.php").Find(p => p.ContainsKey("update_login_bonus"))["update_login_bonus"]);
			Assert.Equal("1", run.Posts("api/16/user_status.php").Find(p => p.ContainsKey("clear_beginner_mission"))["beginner_mission_id"]);
		}
	}

	// The beginner box comes before the comeback box (which then never shows), either before the anniversary box;
	// with an anniversary bonus, mission 1 is cleared by the anniversary box's OK, not the day's.
	[Theory]
	[InlineData(true, "LoginBonusBeginnerController")]
	[InlineData(false, "LoginBonusComebackController")]
	public void TheFurtherBoxesOpenInTurnThenMypage(bool beginner, string box)
	{
		string beginnerRows = beginner ? "{\"elasped_days\":\"1\",\"max_elasped_days\":\"3\",\"item_kind\":\"5\",\"amount\":\"2\",\"has_get\":\"0\",\"can_get\":\"1\"}" : "";
		using (GameRun run = Serve(",\"t_login_bonus_beginner\":[" + beginnerRows + "],\"comeback_data\":[{\"need_days\":\"1\",\"item_kind\":\"1\","
			+ "\"amount\":\"50\",\"has_get\":\"0\",\"can_get\":\"1\",\"gems\":\"10\"}],\"anniversary_data\":[{\"chara_id\":\"2\",\"has_get\":\"0\",\"can_get\":\"1\"}]"))
		{
			run.Press("LoginBonusController.OnClickGetPopupOk");
			Assert.True(run.RunUntil(() => Shown(box)), run.Screen);
			Assert.False(Shown("LoginBonusController"));
			run.Frames(90);
			run.Press(box + ".OnClickLoadMypage");
			Assert.True(Shown("LoginBonusAnniversaryController"));
			Assert.False(Shown(box));
			Assert.DoesNotContain(run.Posts("api/16/user_status.php"), p => p.ContainsKey("clear_beginner_mission"));
			Assert.True(run.RunUntil(() => run.Screen.Contains("千歳のボイスをゲットしました")), run.Screen);
			run.Press("LoginBonusAnniversaryController.OnClickGetPopupOk");
			Assert.True(run.RunUntil(() => run.Scene == "Mypage"), run.Screen);
			Assert.Contains(run.Posts("api/16/user_status.php"), p => p.ContainsKey("clear_beginner_mission"));
			Assert.DoesNotContain(beginner ? "LoginBonusComebackController/" : "LoginBonusBeginnerController/", run.Screen);
		}
	}
}
