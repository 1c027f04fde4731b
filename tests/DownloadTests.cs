// Game data download: the Download scene fetches each listed bundle in order with its "i/N" progress, keeps
// them in the bundle cache, then goes on to LoginBonus, Mypage or Talk by the tutorial stage and the bonus due.
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DownloadTests : IDisposable
{
	// The server stand-in writes the GETs it takes to standard error.
	readonly StringWriter server = new StringWriter();
	readonly TextWriter stderr = Console.Error;

	// isFinishDL is a static of the run: each test is a new start.
	public DownloadTests() { Console.SetError(TextWriter.Synchronized(server)); DataDownloader.isFinishDL = false; }

	public void Dispose() { Console.SetError(stderr); DataDownloader.isFinishDL = false; }

	// Two of each kind: avatars, their parts, profile images, BGM, event talk backgrounds, the open event's data.
	const string List = "{\"avatars\":[{\"file_name\":\"a1\",\"version\":\"1\",\"type_name\":\"face\",\"parts_file\":\"p1\"},"
		+ "{\"file_name\":\"a2\",\"version\":\"2\",\"type_name\":\"hair\",\"parts_file\":\"p2\"}],\"profiles\":[{\"file_name\":\"f1\"},"
		+ "{\"file_name\":\"f2\"}],\"bgms\":[{\"file_name\":\"b1\"},{\"file_name\":\"b2\"}],\"event_master_ids\":[{\"event_master_id\":\"8\"},"
		+ "{\"event_master_id\":\"9\"}],\"open_event_datas\":[{\"file_name\":\"o1\",\"version\":\"1\"},{\"file_name\":\"o2\",\"version\":\"1\"}]}";

	static readonly string[] Bundles = { "item/avatar/assetbundle/a1", "item/avatar/assetbundle/a2", "item/parts/face/p1",
		"item/parts/hair/p2", "story/f1", "story/f2", "bgm/b1", "bgm/b2", "event/8/talk/background/assetbundle/8",
		"event/9/talk/background/assetbundle/9", "event/9/assetbundle/o1", "event/9/assetbundle/o2" };

	// A returning user at that tutorial stage, event 9 open, the bundle list, and a login bonus due or not.
	static GameRun Serve(string tutorial = "4", bool bonusDue = true, string list = List)
	{
		GameRun run = new GameRun();
		run.ServeLaunch(tutorial);
		run.Answer("api/16/user_status.php.json", LoginBonusTests.Status(!bonusDue));
		run.Answer("api/16/t_event.php.json", "[{\"event_master_id\":\"9\",\"is_open\":\"1\",\"publish_end\":\"2030-01-01 00:00:00\","
			+ "\"event_type_id\":\"1\",\"t_event_user_reply\":[{\"item_ids\":\"\",\"event_reply_wrap_ids\":\"\",\"event_reply_wrap_ids_first\":\"\","
			+ "\"event_reply_wrap_ids_daily\":\"\"}],\"falling_obj\":{\"generate_span\":\"1\",\"fall_speed\":\"1\",\"shake_speed\":\"1\"}}]");
		if (list != null) run.Answer("api/16/download.php.json", list);
		return run;
	}

	// Enters Download and waits for the scene it goes on to.
	static void Download(GameRun run, string next = "LoginBonus")
	{
		int before = run.Screen.Split("[scene] " + next).Length;
		run.Load("Download");
		Assert.True(run.RunUntil(() => run.Screen.Split("[scene] " + next).Length > before), run.Screen);
	}

	// The first bundle GET in the server's lines from that point, -1 when none.
	int Fetched(int from, string bundle = null)
	{
		string lines = server.ToString();
		int first = -1;
		foreach (string b in bundle == null ? Bundles : new[] { bundle })
		{
			int at = lines.IndexOf("[server] GET /assets/" + b + Environment.NewLine, from);
			if (at >= 0 && (first < 0 || at < first)) first = at;
		}
		return first;
	}

	[Fact]
	public void EachBundleIsFetchedInOrderWithItsProgressThenTheLoginBonusFollows()
	{
		using (GameRun run = Serve())
		{
			run.StartAt("Top");
			Download(run);
			int at = 0;
			foreach (string bundle in Bundles)
			{
				at = Fetched(at, bundle);
				Assert.True(at >= 0, bundle + " not fetched in order:\n" + server);
			}
			Assert.Contains("[text] LoadingManager/ProgressText: 1/12", run.Screen);
			Assert.Contains("[text] LoadingManager/ProgressText: 11/12", run.Screen);
			Assert.DoesNotContain("[error]", run.Screen);
		}
	}

	// isFinishDL skips the list in the same run; a restart lists again but takes the kept bundles; a cleaned
	// cache fetches them again.
	[Fact]
	public void KeptBundlesAreNotFetchedAgainUntilTheCacheIsCleaned()
	{
		using (GameRun run = Serve())
		{
			run.StartAt("Top");
			Download(run);
			Download(run);
			Assert.Single(run.Posts("api/16/download.php"));

			int mark = server.ToString().Length;
			DataDownloader.isFinishDL = false;
			Download(run);
			Assert.Equal(2, run.Posts("api/16/download.php").Count);
			Assert.Equal(-1, Fetched(mark));

			Caching.CleanCache();
			DataDownloader.isFinishDL = false;
			Download(run);
			Assert.True(Fetched(mark) >= 0, server.ToString());
		}
	}

	// Stage 4 goes to LoginBonus only with a bonus due (no bonus: straight to Mypage); stages 1 and 3 to Talk.
	[Theory]
	[InlineData("4", false, "Mypage")]
	[InlineData("3", true, "Talk")]
	[InlineData("2", true, "Mypage")]
	public void TheNextSceneFollowsTheTutorialStageAndTheBonusDue(string tutorial, bool bonusDue, string next)
	{
		using (GameRun run = Serve(tutorial, bonusDue))
		{
			run.StartAt("Top");
			Download(run, next);
			Assert.DoesNotContain("[scene] LoginBonus", run.Screen);
		}
	}

	// An empty list, and items without a file name (empty or absent), are not waited for: the named bundles are
	// fetched and the scene goes on.
	[Theory]
	[InlineData("{\"avatars\":[],\"profiles\":[],\"bgms\":[],\"event_master_ids\":[],\"open_event_datas\":[]}")]
	[InlineData("{\"avatars\":[{\"file_name\":\"\",\"version\":\"1\",\"type_name\":\"face\",\"parts_file\":\"p1\"}],"
		+ "\"profiles\":[{}],\"bgms\":[{\"file_name\":\"b1\"}],\"event_master_ids\":[],\"open_event_datas\":[]}")]
	public void ItemsWithoutAFileNameAreSkippedAndTheSceneGoesOn(string list)
	{
		using (GameRun run = Serve(list: list))
		{
			run.StartAt("Top");
			Download(run);
			Assert.Equal(list.Contains("b1"), Fetched(0, "bgm/b1") >= 0);
		}
	}

	[Fact]
	public void WithoutTheListTheNetworkErrorShowsAndDownloadStays()
	{
		using (GameRun run = Serve(list: null))
		{
			run.StartAt("Download");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] PopupManager/AlertTitle: 通信エラー")), run.Screen);
			run.Frames(60);
			Assert.Equal("Download", run.Scene);
			Assert.Equal(-1, Fetched(0));
		}
	}
}
