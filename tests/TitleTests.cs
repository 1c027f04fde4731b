// Title and account: the opening movie, start from the title, name entry, takeover of another
// account, and the takeover password set from the global menu.
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own GameRun, serves the launch answers plus its own, and then checks the
/// screen text, the posts sent, PlayerPrefs and the active objects.
/// </summary>
public class TitleTests
{
	/// <summary>
	/// The takeover popup lives on the title scene. The password popup of the same name lives under
	/// CommonPopupManager in the menu.
	/// </summary>
	const string RestorePopup = "TopSceneController/RestorePopup";
	const string PasswordPopup = "CommonPopupManager/RestorePopup";

	// The account found by the code "Code9" (confirm and takeover answer alike).
	const string Found = "{\"t_user\":[{\"user_id\":\"9\",\"uuid\":\"u-9\",\"last_name\":\"佐藤\",\"first_name\":\"美咲\","
		+ "\"is_tutofinish\":\"4\",\"chara_id\":\"2\"}],\"t_user_password\":[{\"passwd\":\"Code9\",\"user_passwd\":\"pass9999\"}]}";

	// Character 6 with the prologue's episodes, the first unread being episode 1.
	const string Prologue = "{\"t_user_chara\":[{},{},{},{},{},{\"chara_id\":\"6\",\"t_episode\":["
		+ "{\"episode_id\":\"1\",\"chara_id\":\"6\",\"is_read\":\"0\"},{\"episode_id\":\"2\",\"chara_id\":\"6\",\"is_read\":\"0\"}]}],"
		+ "\"is_get_level_up_talk\":\"0\"}";

	// Waits for the popup's text, lets its fade end, and presses its OK.
	static void Accept(GameRun run, string text)
	{
		// Thirty frames before pressing let the popup fade in. Thirty after let it close, and let
		// any scene change it starts get under way.
		Assert.True(run.RunUntil(() => run.Screen.Contains(text)), run.Screen);
		run.Frames(30);
		run.Press("PopupManager.OnPressAcceptBtn");
		run.Frames(30);
	}

	/// <summary>
	/// Reports activeInHierarchy for the object found at path, which is false when the object or
	/// any of its parents is inactive.
	/// </summary>
	static bool Shown(string path) { return GameObject.Find(path).activeInHierarchy; }

	[Fact]
	public void TheMovieOnFirstLaunchAndFromTheTitleFetchesTheBgmAndComesBack()
	{
		TextWriter stderr = Console.Error;
		using (StringWriter server = new StringWriter())
		using (GameRun run = new GameRun())
		{
			// The server writes its request log to Console.Error, so the log is captured in this
			// writer. The finally block restores the original stream even when an assertion fails.
			Console.SetError(server);
			try
			{
				run.ServeLaunch();
				// The download answer lists two BGM files. The test checks that the second one is
				// fetched.
				run.Answer("api/16/download.php.json", "{\"avatars\":[],\"gachas\":[],\"stamps\":[],\"profiles\":[],"
					+ "\"bgms\":[{\"file_name\":\"bgm_a\"},{\"file_name\":\"bgm_b\"}],\"voices\":[],\"event_master_ids\":[],\"open_event_datas\":[]}");
				// Deleting the first-access key makes Splash route through Movie. The key is set
				// again by the time Top is reached.
				PlayerPrefs.DeleteKey("has_not_first_access");
				run.Load("Splash");
				Assert.True(run.RunUntil(() => run.Scene == "Movie"), run.Screen);
				Assert.True(run.RunUntil(() => run.Scene == "Top"), run.Screen);
				Assert.Contains("[movie] 20160406_10mb.mp4", run.Screen);
				Assert.Contains("GET /assets/bgm/bgm_b", server.ToString());
				Assert.True(PlayerPrefs.HasKey("has_not_first_access"));

				run.Press("TopSceneController.OnClickMovieBtn");
				run.Frames(30);
				// Cancelling the movie prompt must leave the title on Top.
				run.Press("PopupManager.OnPressCancelBtn");
				run.Frames(60);
				Assert.Equal("Top", run.Scene);
				run.Press("TopSceneController.OnClickMovieBtn");
				Accept(run, "[text] PopupManager/SelectTitle: オープニングムービー");
				Assert.Equal("Movie", run.Scene);
				Assert.True(run.RunUntil(() => run.Scene == "Top"), run.Screen);
				// Two download posts are made, one for each time the movie was shown.
				Assert.Equal(2, run.Posts("api/16/download.php").Count);
			}
			finally { Console.SetError(stderr); }
		}
	}

	[Fact]
	public void StartTakesAFinishedUserToDownloadAndANamedNewUserToThePrologue()
	{
		using (GameRun run = new GameRun())
		{
			// With launch state "4" the start goes to Download. In the second run, "0" plus the
			// Prologue answer lead to Story instead.
			run.ServeLaunch("4");
			run.StartAt("Top");
			run.Press("TopSceneController.tappedGameStart");
			Assert.True(run.RunUntil(() => run.Scene == "Download"), run.Screen);
		}
		using (GameRun run = new GameRun())
		{
			run.ServeLaunch("0");
			run.Answer("api/16/t_user_chara.php.json", Prologue);
			run.StartAt("Top");
			run.Press("TopSceneController.tappedGameStart");
			Assert.True(run.RunUntil(() => run.Scene == "Story"), run.Screen);
			// The first unread episode, 1, belongs to character 6. That character is the sixth
			// entry of Prologue's list, after five empty ones.
			Assert.Equal("1", StoryController.episode.episode_id);
			Assert.Equal("6", StoryController.episode.chara_id);
		}
	}

	// Maintenance wins over an update; an update flag stops only a version newer than the installed one.
	[Fact]
	public void MaintenanceAndANewerVersionStopTheStartAndRestart()
	{
		// Each case gives is_mente, new_version, the text expected on screen and the scene that
		// must follow. is_update is "1" in every case.
		string[][] cases = {
			new[] { "1", "999.0.0", "[text] PopupManager/AlertTitle: メンテナンス中", "Splash" },
			new[] { "0", "999.0.0", "[openurl] https://play.google.com/store/apps/details?id=com.dordazo.beastdarling", "Splash" },
			new[] { "0", UniVersionManager.GetVersion(), "", "Download" },
		};
		foreach (string[] c in cases)
		{
			using (GameRun run = new GameRun())
			{
				run.ServeLaunch();
				run.Answer("api/16/user_status.php.json", "{\"t_maintenance\":{\"is_mente\":\"" + c[0] + "\",\"is_update\":\"1\","
					+ "\"new_version\":\"" + c[1] + "\"},\"badges\":{\"count_present\":\"0\",\"count_talk\":\"0\"}}");
				run.StartAt("Top");
				run.Press("TopSceneController.tappedGameStart");
				run.Frames(30);
				// Accept is pressed in every case, including the last one, which shows no dialog.
				run.Press("PopupManager.OnPressAcceptBtn");
				Assert.True(run.RunUntil(() => run.Scene == c[3]), run.Screen);
				// The last case expects the empty string, which Contains always finds. Only its
				// Download scene is checked.
				Assert.True(run.Screen.Contains(c[2]), c[2] + "\n" + run.Screen);
			}
		}
	}

	[Fact]
	public void ASplashAnswerNamingATopImageGivesTheTitleItsBundle()
	{
		using (GameRun run = new GameRun())
		{
			run.ServeLaunch();
			// The answer's top image file name and version make the title background show that
			// bundle's image.
			run.Answer("api/16/splash.php.json", "{\"countdown\":{\"span\":\"86400\"},\"top_special_img\":{\"file_name\":\"top_xmas\",\"version\":\"3\"}}");
			run.StartAt("Top");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[image] TopSceneController/Bg: top_xmas")), run.Screen);
		}
	}

	[Fact]
	public void ANewUsersNameIsPostedKeptAndThePrologueOpens()
	{
		using (GameRun run = new GameRun())
		{
			run.ServeLaunch("0");
			// The plain user answer has empty names. The answer to the last_name post returns the
			// names just entered.
			run.Answer("api/16/t_user.php.json", "[{\"user_id\":\"7\",\"is_tutofinish\":\"0\",\"last_name\":\"\",\"first_name\":\"\"}]");
			run.Answer("api/16/t_user.php/last_name.json", "[{\"user_id\":\"7\",\"is_tutofinish\":\"0\",\"last_name\":\"鈴木\",\"first_name\":\"一花\"}]");
			run.Answer("api/16/t_user_chara.php.json", Prologue);
			run.StartAt("Top");
			run.Press("TopSceneController.tappedGameStart");
			Assert.True(run.RunUntil(() => Shown("TopSceneController/NameSetting")), run.Screen);
			run.Press("type TopSceneController/NameSetting/InputFieldLastName 鈴木");
			run.Press("type TopSceneController/NameSetting/InputFieldFirstName 一花");
			run.Press("NameSettingPopupController.OnTappedConfirm");
			// The confirmation text puts two spaces between the last and first names.
			Accept(run, "鈴木  一花\\nでよろしいですか？");
			Assert.True(run.RunUntil(() => run.Scene == "Story"), run.Screen);
			Assert.Equal("1", StoryController.episode.episode_id);
			var named = run.Posts("api/16/t_user.php").Find(post => post.ContainsKey("last_name"));
			Assert.Equal("鈴木", named["last_name"]);
			Assert.Equal("一花", named["first_name"]);
			Assert.Equal("鈴木", PlayerPrefs.GetString("lastName"));
			Assert.Equal("一花", PlayerPrefs.GetString("firstName"));
		}
	}

	[Fact]
	public void AnEmptyOrTooLongNameIsRefusedAndReturnGoesBackToTheTitle()
	{
		using (GameRun run = new GameRun())
		{
			run.ServeLaunch("0");
			run.Answer("api/16/t_user.php.json", "[{\"user_id\":\"7\",\"is_tutofinish\":\"0\",\"last_name\":\"\",\"first_name\":\"\"}]");
			run.StartAt("Top");
			run.Press("TopSceneController.tappedGameStart");
			Assert.True(run.RunUntil(() => Shown("TopSceneController/NameSetting")), run.Screen);
			Assert.False(Shown("TopSceneController/Top"));
			run.Press("type TopSceneController/NameSetting/InputFieldLastName 鈴木");
			run.Press("NameSettingPopupController.OnTappedConfirm");
			// With only the last name typed, the empty-field alert appears.
			Accept(run, "[text] PopupManager/AlertBody: 未入力の項目があります。");
			// The seven-character first name exceeds the five-character limit the alert states.
			run.Press("type TopSceneController/NameSetting/InputFieldFirstName 一花ちゃんです");
			run.Press("NameSettingPopupController.OnTappedConfirm");
			Accept(run, "[text] PopupManager/AlertBody: 名前は全角５文字以内");
			// Neither refused name reached the server.
			Assert.DoesNotContain(run.Posts("api/16/t_user.php"), post => post.ContainsKey("last_name"));
			run.Press("NameSettingPopupController.OntappedReturn");
			Assert.True(Shown("TopSceneController/Top"));
			Assert.False(Shown("TopSceneController/NameSetting"));
		}
	}

	[Fact]
	public void TakeoverShowsTheFoundUserAndRestartsAsThatUser()
	{
		using (GameRun run = new GameRun())
		{
			run.ServeLaunch();
			// The answer is keyed by the code in the request path, and it serves both the confirm
			// and the takeover posts.
			run.Answer("api/16/t_user_password.php/passwd=Code9.json", Found);
			run.Answer("api/16/t_user.php/uuid=u-9.json", "[{\"user_id\":\"9\",\"last_name\":\"佐藤\",\"first_name\":\"美咲\",\"is_tutofinish\":\"4\"}]");
			run.StartAt("Top");
			run.Press("TopSceneController.OnClickRestoreBtn");
			run.Frames(30);
			run.Press("type " + RestorePopup + "/RestoreCode Code9");
			run.Press("type " + RestorePopup + "/RestoreUserPasswd pass9999");
			run.Press("RestorePopupController.CheckCode");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] " + RestorePopup + "/RestoreConfirm/RestoreName: 佐藤 美咲")), run.Screen);
			Assert.Contains("[text] " + RestorePopup + "/RestoreConfirm/RestoreUserID: 9", run.Screen);
			// The first post is the confirm lookup.
			Assert.Equal("1", run.Posts("api/16/t_user_password.php")[0]["confirm"]);
			run.Press("RestoreConfirmPopupController.Close");
			Assert.False(Shown(RestorePopup));
			run.Press("TopSceneController.OnClickRestoreBtn");
			run.Frames(30);
			// Reopening the popup hides the confirm pane. The typed code survives the close,
			// because CheckCode finds the account again without any typing.
			Assert.False(Shown(RestorePopup + "/RestoreConfirm"));
			run.Press("RestorePopupController.CheckCode");
			Assert.True(run.RunUntil(() => Shown(RestorePopup + "/RestoreConfirm")), run.Screen);
			run.Press("RestoreConfirmPopupController.Restore");
			Accept(run, "[text] PopupManager/AlertTitle: データ引き継ぎ成功");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[scene] Splash")), run.Screen);
			// Posts 0 and 1 are the two confirm lookups, and post 2 is the takeover.
			Assert.Equal("1", run.Posts("api/16/t_user_password.php")[2]["takeover"]);
			Assert.True(run.RunUntil(() => run.Scene == "Top"), run.Screen);
			// The new account's uuid, user id and last name are saved, and the restarted launch
			// sends that uuid.
			Assert.Equal("u-9", PlayerPrefs.GetString("uuid"));
			Assert.Equal("9", PlayerPrefs.GetString("userId"));
			Assert.Equal("佐藤", PlayerPrefs.GetString("lastName"));
			Assert.Equal("u-9", run.Posts("api/16/t_user.php").FindLast(post => post.ContainsKey("uuid"))["uuid"]);
			Assert.DoesNotContain("[error]", run.Screen);
		}
	}

	[Fact]
	public void TakeoverRefusesASymbolTheOwnCodeAndAnUnknownCode()
	{
		using (GameRun run = new GameRun())
		{
			run.ServeLaunch();
			run.Answer("api/16/t_user.php.json", "[{\"user_id\":\"7\",\"last_name\":\"山田\",\"first_name\":\"花子\",\"passwd\":\"Mine7\"}]");
			// The confirm answer is empty, so an unknown code finds no user.
			run.Answer("api/16/t_user_password.php/confirm.json", "");
			run.StartAt("Top");
			run.Press("TopSceneController.OnClickRestoreBtn");
			run.Frames(30);
			// The hyphen is rejected as a symbol before any request is made.
			run.Press("type " + RestorePopup + "/RestoreCode Code-9");
			run.Press("type " + RestorePopup + "/RestoreUserPasswd pass9999");
			run.Press("RestorePopupController.CheckCode");
			Accept(run, "[text] PopupManager/AlertBody: 引き継ぎコードは\\n半角英数字で入力してください。");
			run.Press("type " + RestorePopup + "/RestoreCode Mine7");
			run.Press("RestorePopupController.CheckCode");
			// The account's own code, Mine7 from the user answer, is refused without a request.
			Accept(run, "[text] PopupManager/AlertBody: この引き継ぎコードは使用できません。");
			Assert.Empty(run.Posts("api/16/t_user_password.php"));
			run.Press("type " + RestorePopup + "/RestoreCode Nobody1");
			run.Press("RestorePopupController.CheckCode");
			Accept(run, "[text] PopupManager/AlertBody: ユーザーが存在しません");
			Assert.False(Shown(RestorePopup + "/RestoreConfirm"));
			run.Press("RestorePopupController.Close");
			Assert.False(Shown(RestorePopup));
		}
	}

	[Fact]
	public void TheTakeoverPasswordIsShownSetAndItsPageLeadsBackToThePopup()
	{
		using (GameRun run = new GameRun())
		{
			run.ServeLaunch();
			// The account has a code but no password set yet.
			run.Answer("api/16/t_user_password.php.json", "{\"t_user\":[],\"t_user_password\":[{\"passwd\":\"Mine7\",\"user_passwd\":\"\"}]}");
			MypageController.ShowNews = true;
			run.StartAt("Mypage");
			run.Press("FooterController.tappedMenu");
			run.Press("CommonPopupManager.viewRestorePopup");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] " + PasswordPopup + "/Passwd: Mine7")), run.Screen);
			run.Press("type " + PasswordPopup + "/UserPasswd newpass2026");
			run.Press("RestorePopup.OnTappedSetting");
			Accept(run, "[text] PopupManager/AlertBody: パスワードの設定が完了しました。");
			// Post 0 is the fetch when the popup opens, and post 1 is the setting post carrying
			// the new password.
			Assert.Equal("1", run.Posts("api/16/t_user_password.php")[1]["setting"]);
			Assert.Equal("newpass2026", run.Posts("api/16/t_user_password.php")[1]["user_passwd"]);
			run.Press("RestorePopup.ShowInfo");
			// The info page opens with the saved uuid and hides the password popup. Closing the
			// page brings the popup back.
			Assert.True(run.RunUntil(() => run.Screen.Contains("[webview] http://game.example/takeover_info/?uuid=" + PlayerPrefs.GetString("uuid"))), run.Screen);
			Assert.False(Shown(PasswordPopup));
			run.Press("CommonPopupManager.hiddenWebInformationPopup");
			run.Frames(30);
			Assert.True(Shown(PasswordPopup));
			Assert.False(Shown("CommonPopupManager/WebInfoPopup"));
		}
	}

	[Fact]
	public void AnEmptyShortOrSymbolPasswordIsRefusedUnsent()
	{
		using (GameRun run = new GameRun())
		{
			run.ServeLaunch();
			run.Answer("api/16/t_user_password.php.json", "{\"t_user\":[],\"t_user_password\":[{\"passwd\":\"Mine7\",\"user_passwd\":\"\"}]}");
			MypageController.ShowNews = true;
			run.StartAt("Mypage");
			run.Press("CommonPopupManager.viewRestorePopup");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] " + PasswordPopup + "/Passwd: Mine7")), run.Screen);
			// Pressing set with an empty field gives the empty-field alert.
			run.Press("RestorePopup.OnTappedSetting");
			Accept(run, "[text] PopupManager/AlertBody: 未入力の項目があります。");
			// abc1234 has seven characters, one short of the eight-character minimum.
			run.Press("type " + PasswordPopup + "/UserPasswd abc1234");
			run.Press("RestorePopup.OnTappedSetting");
			Accept(run, "[text] PopupManager/AlertBody: パズワードは半角英数字、8文字以上32文字以内でお願いします。");
			// The underscore is refused with the same alert text the takeover code uses.
			run.Press("type " + PasswordPopup + "/UserPasswd abcd_12345");
			run.Press("RestorePopup.OnTappedSetting");
			Accept(run, "[text] PopupManager/AlertBody: 引き継ぎコードは\\n半角英数字で入力してください。");
			// The only post is the fetch made when the popup opened, so none of the refused
			// passwords was sent.
			Assert.Single(run.Posts("api/16/t_user_password.php"));
		}
	}
}
