// J21-J27: the shops, currencies and affection, from the header, the footer and the menu popups of Mypage
// (and Talk for the event candy), with the billing stand-in unpaid unless a test pays.
using System;
using UnityEngine;
using Xunit;

public class ShopTests
{
	const string Row = "CommonPopupManager/ShopPopup/CoinShop/ScrollContents/ProductList(Clone)";

	static GameRun Mypage(Action<GameRun> serve = null)
	{
		GameRun run = new GameRun();
		run.ServeLaunch();
		run.Answer("api/16/t_user.php.json", User("900", "5"));
		run.Answer("api/16/t_product.php.json", "[{\"product_id\":\"1\",\"product_name\":\"480\",\"price\":\"480\","
			+ "\"product_identity\":\"item01\",\"discription\":\"\",\"amount\":\"480\",\"is_sale\":\"0\",\"visible\":\"1\","
			+ "\"second_span\":\"\",\"buy_limit\":\"\"}]");
		run.Answer("api/16/t_shop_special.php.json", "[]");
		if (serve != null) serve(run);
		run.StartAt("Mypage");
		return run;
	}

	static string User(string coin, string candy)
	{
		return "[{\"user_id\":\"7\",\"is_tutofinish\":\"4\",\"free_ticket\":\"3\",\"buy_ticket\":\"0\",\"candy\":\"" + candy
			+ "\",\"coin\":\"" + coin + "\",\"chara_id\":\"1\"}]";
	}

	static string Payment(string code)
	{
		return "{\"t_user\":" + User("1380", "5") + ",\"payment_status\":[{\"propaty_code\":\"" + code + "\",\"product_identity\":\"item01\"}]}";
	}

	[Fact]
	public void J21APaidCoinPurchaseSendsTheReceiptConsumesItAndShowsTheCoinsFromTheAnswer()
	{
		using (GameRun run = Mypage(r => r.Answer("api/16/t_payment.php.json", Payment("1001"))))
		{
			run.Press("HeaderController.tappedShowShopCoinPopup");
			Assert.True(run.RunUntil(() => run.Screen.Contains(Row + "/Price: ¥480")), run.Screen);
			AndroidInAppPurchaseManager.instance.PayNextPurchase("item01");
			run.Press("tap " + Row + "/BuyBtn");
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] PopupManager/AlertBody: 480コインを購入しました。")), run.Screen);
			Assert.Equal("GPA.0001", run.Posts("api/16/t_payment.php")[0]["order_id"]);
			Assert.False(PlayerPrefs.HasKey("item01"));
			Assert.False(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased("item01"));
			run.Press("PopupManager.OnPressAcceptBtn");
			Assert.True(run.RunUntil(() => run.Screen.Contains("CoinShop/HaveCount: 001380")), run.Screen);
			System.IO.File.WriteAllText("/tmp/screen9.txt", run.Screen);
		}
	}

	[Fact]
	public void J22AnOwnedPurchaseWithASavedReceiptIsSentAgainAtLaunchAndRestored()
	{
		using (GameRun run = Mypage(r => {
			r.Answer("api/16/t_payment.php.json", Payment("1001"));
			AndroidInAppPurchaseManager.instance.Inventory.AddPurchase("item01");
			PlayerPrefs.SetInt("item01", 1);
			PlayerPrefs.SetString("item01order_id", "GPA.0001");
		}))
		{
			Assert.True(run.RunUntil(() => run.Screen.Contains("[text] PopupManager/AlertBody: 購入エラーとなった480コインを復元しました。")), run.Screen);
			run.Frames(10);
			System.IO.File.WriteAllText("/tmp/screen9.txt", run.Screen);
			Assert.Equal("GPA.0001", run.Posts("api/16/t_payment.php")[0]["order_id"]);
			Assert.False(PlayerPrefs.HasKey("item01order_id"));
			Assert.False(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased("item01"));
		}
	}
}
