// Launch: Splash asks t_user.php for the user, then plays the movie on first access or goes
// to the title screen, which shows the version; without a server the network-error dialog shows.
using UnityEngine;
using Xunit;

public class LaunchTests
{
	// The start-up answers of the singletons that live in Splash.
	static void Serve(GameRun run)
	{
		run.Answer("api/16/t_user.php.json", "[{\"user_id\":\"7\",\"app_version\":\"2.3.4\",\"is_tutofinish\":\"0\","
			+ "\"free_ticket\":\"3\",\"buy_ticket\":\"0\",\"candy\":\"0\",\"coin\":\"0\",\"chara_id\":\"\"}]");
		run.Answer("api/16/t_user_chara.php.json", "{\"t_user_chara\":[],\"is_get_level_up_talk\":\"0\"}");
		run.Answer("api/16/user_status.php.json", "{\"t_maintenance\":{\"is_mente\":\"0\",\"is_update\":\"0\","
			+ "\"new_version\":\"1.0.0\"},\"badges\":{\"count_present\":\"0\",\"count_talk\":\"0\"}}");
		run.Answer("api/16/user_talk_status.php.json", "{\"t_reply_user_history\":[],\"t_reply_image\":[]}");
		run.Answer("api/16/t_event.php.json", "[]");
		run.Answer("api/16/splash.php.json", "{\"countdown\":{\"span\":\"86400\"}}");
		run.Answer("api/16/t_product.php.json", "[]");
		run.Answer("api/16/t_user_ad.php.json", "[]");
	}

	[Fact]
	public void NewUserSeesTheMovieThenTheTitleWithTheServersVersion()
	{
		using (GameRun run = new GameRun())
		{
			Serve(run);
			run.Load("Splash");
			Assert.True(run.RunUntil(() => run.Scene == "Movie"), run.Screen);
			Assert.True(run.RunUntil(() => run.Scene == "Top"), run.Screen);
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] TopSceneController/VersionName: Ver 2.3.4")), run.Screen);
			Assert.Equal("7", PlayerPrefs.GetString("userId"));
			Assert.DoesNotContain("[error]", run.Screen);
		}
	}

	[Fact]
	public void ReturningUserGoesStraightToTheTitle()
	{
		using (GameRun run = new GameRun())
		{
			Serve(run);
			PlayerPrefs.SetInt("has_not_first_access", 1);
			run.Load("Splash");
			Assert.True(run.RunUntil(() => run.Scene == "Top"), run.Screen);
			Assert.DoesNotContain("[scene] Movie", run.Screen);
		}
	}

	[Fact]
	public void WithoutAServerTheNetworkErrorDialogShowsAndSplashStays()
	{
		using (GameRun run = new GameRun(serve: false))
		{
			run.Load("Splash");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] PopupManager/AlertTitle: 通信エラー")), run.Screen);
			run.Frames(120);
			Assert.Equal("Splash", run.Scene);
		}
	}

	[Fact]
	public void AUserAnswerOfMenteShowsTheMaintenanceDialogInsteadOfLeaving()
	{
		using (GameRun run = new GameRun())
		{
			Serve(run);
			run.Answer("api/16/t_user.php.json", "mente");
			run.Load("Splash");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] PopupManager/AlertTitle: メンテナンス中")), run.Screen);
			run.Frames(120);
			Assert.Equal("Splash", run.Scene);
		}
	}
}
