using System.Globalization;
using UnityEngine;
using Fabric.Answers;

/// <summary>
/// The game's events for Fabric Answers (analytics), as MobileInsightUtil does for Mobile Insight.
/// Screens are content views; sign-up, login and paid purchases use the matching Answers events;
/// every other action is a custom event named after it.
/// </summary>
public static class FabricUtil
{
	private const string CONTENT_TYPE_SCREEN = "Screen";
	private const string LOGIN_METHOD = "uuid";

	//画面表示
	public static void OnContentView(string name)
	{
		Answers.LogContentView(name, CONTENT_TYPE_SCREEN, name);
	}

	//イベントシチュエーショントーク開始
	public static void OnOpenEventSituationTalk(TEventEpisodeTalk talk)
	{
		Answers.LogContentView(talk.title, "Event Situation Talk", talk.event_episode_talk_id);
	}

	//会員登録（名前設定の完了）
	public static void OnSignUp()
	{
		Answers.LogSignUp(LOGIN_METHOD, true);
	}

	//ログイン
	public static void OnLogin()
	{
		Answers.LogLogin(LOGIN_METHOD, true);
	}

	/// <summary>
	/// A completed store purchase; the price is the one of the store it went through, in yen.
	/// </summary>
	public static void OnPurchase(TProduct product, bool isIOS)
	{
		string price = isIOS ? product.price_ios : product.price;
		Answers.LogPurchase(decimal.Parse(price, CultureInfo.InvariantCulture), "JPY", true, product.product_name, "Product", product.product_identity);
	}

	//スペシャルショップ購入
	public static void OnBuyShopSpecial(string shopSpecialId)
	{
		Answers.LogCustom("Buy Shop Special " + shopSpecialId);
	}

	public static void OnDrawGachaOne()
	{
		Answers.LogCustom("Draw Gacha One");
	}

	public static void OnDrawGachaFive()
	{
		Answers.LogCustom("Draw Gacha Five");
	}

	public static void OnDrawEventGachaOne()
	{
		Answers.LogCustom("Draw Event Gacha One");
	}

	public static void OnDrawEventGachaFive()
	{
		Answers.LogCustom("Draw Event Gacha Five");
	}

	public static void OnSendFreeTalk()
	{
		Answers.LogCustom("Send Free Talk");
	}

	public static void OnScreenshotFreeTalk()
	{
		Answers.LogCustom("Screenshot Free Talk");
	}

	public static void OnOpenStory()
	{
		Answers.LogCustom("Open Story");
	}

	public static void OnOpenEventStory()
	{
		Answers.LogCustom("Open Event Story");
	}
}
