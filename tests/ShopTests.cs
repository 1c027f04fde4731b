// The coin shop with the billing stand-in, pending receipts, coin exchanges, the special shop, candy,
// event candy and level-ups, from the buttons of Mypage and Talk.
using System;
using UnityEngine;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Screen paths are matched as plain substrings, so Row matches whichever product row clone
	/// holds the asserted text, not only the first row.
	/// </summary>
	const string Coins = "CommonPopupManager/ShopPopup/CoinShop/";
	const string Row = Coins + "ScrollContents/ProductList(Clone)";
	const string Candy = "CommonPopupManager/ShopPopup/CandyShop/";
	const string Special = "CommonMenuPopupAdapter/SpecialSalePopup/";
	/// <summary>
	/// Picker and EventPicker already start with the tap command, so a button name appended to them
	/// can go straight to Press.
	/// </summary>
	const string Picker = "tap CommonMenuPopupAdapter/UseCandyPopup/";
	const string EventPicker = "tap CommonMenuPopupAdapter/EventUseCandyPopup/";

	// A returning user with 900 coins and 5 candy, partner 1 at level 1 (0 of 100 points), one coin product, no
	// special sale, no news or push to show; serve adds or replaces answers before the start.
	static GameRun Start(string scene, Action<GameRun> serve = null)
	{
		// Defaults are served first, and the serve callback runs afterwards. A callback answering
		// the same path therefore replaces the default rather than adding a second one.
		GameRun run = new GameRun();
		run.ServeLaunch();
		Serve(run, "api/16/t_user.php.json", User("900", "5"));
		Serve(run, "api/16/t_user_chara.php.json", Chara("0", "1", "0"));
		Serve(run, "api/16/t_product.php.json", "[" + Product("1", "480", "1", "", "") + "]");
		Serve(run, "api/16/t_shop_special.php.json", "[]");
		Serve(run, "api/16/story_talk.php.json", "[]");
		Serve(run, "api/16/t_mypage_banner.php.json", "[]");
		MypageController.ShowNews = true;
		GaoTalkPushWrap.isEmpty = true;
		GaoTalkPushWrap.isShowing = false;
		// The callback runs after the static flags are set and before StartAt, so its answers are
		// in place for the first requests the starting scene makes.
		if (serve != null) serve(run);
		run.StartAt(scene);
		return run;
	}

	static string User(string coin, string candy, string tickets = "2")
	{
		// Values are sent as strings, as the server's JSON does. User("900", "5") gives 900 coins,
		// 5 candy and the default of 2 bought tickets.
		return "[{'user_id':'7','is_tutofinish':'4','free_ticket':'3','buy_ticket':'" + tickets + "','candy':'" + candy
			+ "','coin':'" + coin + "','chara_id':'1'}]";
	}

	static string Chara(string point, string level, string past, string talk = "0")
	{
		// next_necessary_point is always past plus 100, so each level band is 100 points wide.
		// Chara("150", "2", "100") sits halfway through the 100 to 200 band. past must parse as an
		// int, or int.Parse throws.
		return "{'t_user_chara':[{'chara_id':'1','lovers_point':'" + point + "','lovers_level':'" + level
			+ "','past_necessary_point':'" + past + "','next_necessary_point':'" + (int.Parse(past) + 100)
			+ "','t_still':[],'t_item':[],'t_episode':[]}],'is_get_level_up_talk':'" + talk + "'}";
	}

	static string Product(string id, string amount, string visible, string span, string limit)
	{
		// amount serves as name, price and amount alike, and the identity is "item0" plus id. Id
		// "1" becomes item01, the key later used by PayNextPurchase, PlayerPrefs and the
		// inventory. An empty span and limit give a row with no sale timer or buy limit.
		return "{'product_id':'" + id + "','product_name':'" + amount + "','price':'" + amount + "','product_identity':'item0"
			+ id + "','discription':'','amount':'" + amount + "','is_sale':'0','visible':'" + visible
			+ "','second_span':'" + span + "','buy_limit':'" + limit + "'}";
	}

	static string Payment(string code)
	{
		// The user in the answer holds 1380 coins, which is 900 plus the 480 of product 1.
		// propaty_code alone chooses the outcome the client shows.
		return "{'t_user':" + User("1380", "5") + ",'payment_status':[{'propaty_code':'" + code + "','product_identity':'item01'}]}";
	}

	// An open event: type "1" talk (event candy), "2" map (gems).
	static string Event(string type, string candy, string point, string level)
	{
		// event_gem is fixed at 10, which the map-event test reads back as ItemCount 000010.
		// next_necessary_point is 100, so 20 event points fill the gauge to 0.2.
		return "[{'event_master_id':'3','is_open':'1','event_type_id':'" + type + "','event_candy':'" + candy
			+ "','event_gem':'10','event_lovers_point':'" + point + "','event_lovers_level':'" + level
			+ "','past_necessary_point':'0','next_necessary_point':'100','progress':'4','publish_end':'2026-12-31 23:59:59',"
			+ "'t_event_user_reply':[{'item_ids':'','event_reply_wrap_ids':'','event_reply_wrap_ids_first':'',"
			+ "'event_reply_wrap_ids_daily':''}],'falling_obj':{'generate_span':'1','fall_speed':'1','shake_speed':'1'}}]";
	}

	// An answer of the server, its JSON written with single quotes.
	static void Serve(GameRun run, string path, string json)
	{
		// Every single quote becomes a double quote, so no JSON value written through this helper
		// can contain an apostrophe.
		run.Answer(path, json.Replace('\'', '"'));
	}

	static void Shows(GameRun run, string line)
	{
		// RunUntil advances frames until the predicate holds and reports whether it did. On
		// failure the whole screen dump goes into the assertion message.
		Assert.True(run.RunUntil(() => run.Screen.Contains(line)), line + " never came:\n" + run.Screen);
	}

	// The OK/yes button of the dialog on screen, once it has faded in.
	static void Accept(GameRun run)
	{
		// Ten frames let the dialog finish fading in before its accept button is pressed.
		run.Frames(10);
		run.Press("PopupManager.OnPressAcceptBtn");
	}

	[Fact]
	public void TheCoinShopListsTheVisibleProductsAndAnUnpaidPurchaseSendsNothing()
	{
		// Product 3 has visible "0" and must not be listed. Product 2 carries a 7200-second span
		// and a buy limit of 3.
		using (GameRun run = Start("Mypage", r => Serve(r, "api/16/t_product.php.json", "[" + Product("1", "480", "1", "", "") + ","
			+ Product("2", "1200", "1", "7200", "3") + "," + Product("3", "9800", "0", "", "") + "]")))
		{
			run.Press("HeaderController.tappedShowShopCoinPopup");
			// 7200 seconds is rendered as 02:00:00, and the limit of 3 as the number of purchases
			// still allowed.
			Shows(run, Row + "/Sale: 残り02:00:00\\nあと3回購入できます");
			Assert.Contains(Row + "/Price: ¥1,200", run.Screen);
			// The coin count is zero-padded to six digits, so 900 shows as 000900.
			Assert.Contains(Coins + "HaveCount: 000900", run.Screen);
			Assert.DoesNotContain("¥9,800", run.Screen);
			// No payment was queued with PayNextPurchase, so the purchase response logs 1 and the
			// flow must stop there.
			run.Press("tap " + Row + "/BuyBtn");
			Shows(run, "[log] Purchased Responce: 1 ");
			// Thirty extra frames give any late payment post time to appear before asserting that
			// none was sent.
			run.Frames(30);
			Assert.Empty(run.Posts("api/16/t_payment.php"));
			Assert.False(PlayerPrefs.HasKey("item01"));
			Assert.Equal("900", Me.instance.getCoin());
		}
	}

	// The server's propaty_code: 1001 consumes and completes, 2001 is an error with its code, 2003 a duplicate;
	// the saved receipt goes once the server has answered.
	[Fact]
	public void APaidPurchaseFollowsThePaymentCodeOfTheServer()
	{
		using (GameRun run = Start("Mypage", r => Serve(r, "api/16/t_payment.php.json", Payment("1001"))))
		{
			run.Press("HeaderController.tappedShowShopCoinPopup");
			Shows(run, Row + "/Price: ¥480");
			// Queues a successful payment for item01 that the next purchase will receive.
			AndroidInAppPurchaseManager.instance.PayNextPurchase("item01");
			run.Press("tap " + Row + "/BuyBtn");
			Shows(run, "[text] PopupManager/AlertBody: 480コインを購入しました。");
			Assert.Equal("GPA.0001", run.Posts("api/16/t_payment.php")[0]["order_id"]);
			// After code 1001 the saved order id is gone and item01 is no longer owned, so the
			// receipt has been cleared and the purchase consumed.
			Assert.False(PlayerPrefs.HasKey("item01order_id"));
			Assert.False(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased("item01"));
			Accept(run);
			// 001380 is the 1380 coins from the Payment answer, padded to six digits.
			Shows(run, Coins + "HaveCount: 001380");

			// Each pair holds a propaty_code and the alert body it must produce. 2001 shows the
			// code in the text, and 2003 shows the already-purchased message.
			foreach (string[] code in new[] { new[] { "2001", "購入に失敗しました。\\nエラーコード：2001" }, new[] { "2003", "すでに購入しています" } })
			{
				Serve(run, "api/16/t_payment.php.json", Payment(code[0]));
				AndroidInAppPurchaseManager.instance.PayNextPurchase("item01");
				// These frames let the previous alert close before the buy button is pressed
				// again.
				run.Frames(10);
				run.Press("tap " + Row + "/BuyBtn");
				Shows(run, "[text] PopupManager/AlertBody: " + code[1]);
				// Neither failure code leaves an item01 receipt flag behind.
				Assert.False(PlayerPrefs.HasKey("item01"));
				Accept(run);
			}
		}
	}

	[Fact]
	public void AtLaunchAnOwnedPurchaseIsSentAgainWithItsSavedReceiptAndOneWithoutIsOnlyConsumed()
	{
		using (GameRun run = Start("Top", r => {
			Serve(r, "api/16/t_product.php.json", "[" + Product("1", "480", "1", "", "") + "," + Product("2", "1200", "1", "", "") + "]");
			Serve(r, "api/16/t_payment.php.json", Payment("1001"));
			// Both products are owned at launch, but only item01 has a saved flag and order id.
			// The test therefore covers both restore branches.
			AndroidInAppPurchaseManager.instance.Inventory.AddPurchase("item01");
			AndroidInAppPurchaseManager.instance.Inventory.AddPurchase("item02");
			PlayerPrefs.SetInt("item01", 1);
			PlayerPrefs.SetString("item01order_id", "GPA.0001");
		}))
		{
			Shows(run, "[text] PopupManager/AlertBody: 購入エラーとなった480コインを復元しました。");
			run.Frames(10);
			// Exactly one payment post is made, for item01 with its saved order id. item02, which
			// had no saved receipt, is consumed without any post.
			Assert.Single(run.Posts("api/16/t_payment.php"));
			Assert.Equal("GPA.0001", run.Posts("api/16/t_payment.php")[0]["order_id"]);
			Assert.False(PlayerPrefs.HasKey("item01order_id"));
			Assert.False(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased("item01"));
			Assert.False(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased("item02"));
			Assert.DoesNotContain("[error]", run.Screen);
		}
	}

	[Fact]
	public void ACoinExchangePostsTheRowAndShowsTheCountsOfTheAnswerButNotBeyondTheCoins()
	{
		using (GameRun run = Start("Mypage", r => {
			// Row 1 trades 100 coins for 1 ticket, and row 2 trades 1000 coins for 10 tickets. The
			// exchange answer holds 800 coins and 3 tickets.
			Serve(r, "api/16/t_shop.php/item_kind=5.json", "[{'shop_id':'1','item_kind':'5','title':'チケット','amount':'1',"
				+ "'coin':'100'},{'shop_id':'2','item_kind':'5','title':'チケット','amount':'10','coin':'1000'}]");
			Serve(r, "api/16/t_shop.php/shop_id.json", User("800", "5", "3"));
		}))
		{
			run.Press("HeaderController.tappedShowShopTicketPopup");
			string rows = "CommonPopupManager/ShopPopup/TikectShop/ScrollContents/ShopListNonProduct(Clone)";
			Shows(run, rows + "/Value: ×1,000");
			// The second row costs 1000, more than the 900 coins held, so confirming it must bring
			// up the not-enough-coins prompt.
			run.Press("tap " + rows + "#2/BuyBtn");
			Accept(run);
			Shows(run, "[text] PopupManager/Select2Title: コインが足りません");
			run.Frames(10);
			run.Press("PopupManager.OnPressCancelBtn");
			run.Press("tap " + rows + "/BuyBtn");
			Shows(run, "[text] PopupManager/SelectBody: 100コインをチケット×1に交換しますか？");
			Accept(run);
			Shows(run, "[text] PopupManager/AlertBody: チケット×1に交換しました。");
			Accept(run);
			// Both counts come from the exchange answer: 3 tickets, and 800 coins, which is 900
			// minus 100.
			Shows(run, "TikectShop/ItemCount: 000003");
			Assert.Contains("TikectShop/CoinCount: 000800", run.Screen);
			Assert.Equal("5", run.Posts("api/16/t_shop.php")[0]["item_kind"]);
			// Only one post carries buy. The post at index 1 names row 1, so the refused 1000-coin
			// row sent nothing.
			Assert.Single(run.Posts("api/16/t_shop.php").FindAll(p => p.ContainsKey("buy")));
			Assert.Equal("1", run.Posts("api/16/t_shop.php")[1]["shop_id"]);
		}
	}

	// The candy shop opens on the open event's own currency (gems for a map event); its candy tab lists candy.
	[Fact]
	public void DuringAMapEventTheCandyShopSellsGemsAndItsCandyTabCandy()
	{
		// Event type "2" is a map event, and its currency of 10 gems comes from Event. The shop
		// list is served empty because only the request kinds are checked.
		using (GameRun run = Start("Mypage", r => {
			Serve(r, "api/16/t_event.php.json", Event("2", "0", "0", "1"));
			Serve(r, "api/16/t_shop.php.json", "[]");
		}))
		{
			run.Press("HeaderController.tappedShowShopCandyPopup");
			Shows(run, Candy + "EventTab/Text: ジェム");
			Shows(run, Candy + "ItemCount: 000010");
			// The test waits for the first list post before switching tabs, so index 0 belongs to
			// the opening tab and index 1 to tab 6.
			run.RunUntil(() => run.Posts("api/16/t_shop.php").Count == 1);
			run.Press("ShopNonProductPopup.OnClickTab 6");
			Shows(run, Candy + "HintText: キャンディを使って親密度をアップすることができます。");
			run.RunUntil(() => run.Posts("api/16/t_shop.php").Count == 2);
			// The gem tab requests item_kind 9, and the candy tab requests the kind named in its
			// OnClickTab argument, 6.
			Assert.Equal("9", run.Posts("api/16/t_shop.php")[0]["item_kind"]);
			Assert.Equal("6", run.Posts("api/16/t_shop.php")[1]["item_kind"]);
		}
	}

	static string SpecialItem(string id, string kind, string coin, string got)
	{
		// Every item shares item_id 101. has_get "1" marks an item as already bought. publish_end
		// falls three days after now_date, which the popup shows as its three-day timer.
		return "{'shop_special_id':'" + id + "','item_id':'101','item_kind':'" + kind + "','coin':'" + coin + "','title':'福袋" + id
			+ "','effect_kind':'3','effect_amount':'1','has_get':'" + got + "','now_date':'2026-12-14 12:00:00','publish_end':'2026-12-17 12:00:00'}";
	}

	[Fact]
	public void TheSpecialShopShowsItsItemsAndABoughtLuckyBagOpensTheGiftBoxWhenClosed()
	{
		using (GameRun run = Start("Mypage", r => {
			// Two lucky bags of kind 1 cost 500 and 300. The buy answer leaves 400 coins, which is
			// 900 minus 500.
			Serve(r, "api/16/t_shop_special.php.json", "[" + SpecialItem("9", "1", "500", "0") + "," + SpecialItem("10", "1", "300", "0") + "]");
			Serve(r, "api/16/t_shop_special.php/shop_special_id.json", User("400", "5"));
		}))
		{
			run.Press("CommonMenuPopupAdapter.ShowSpecialSalePopup");
			Shows(run, Special + "Timer: あと3日");
			Assert.Contains(Special + "ItemName: 福袋9", run.Screen);
			Assert.Contains(Special + "Price: ×500", run.Screen);
			// The argument 0 selects the first listed item, the 500-coin bag 9.
			run.Press("SpecialSalePopupContoroller.OnClickBuy 0");
			Shows(run, "このアイテムを500コインで購入します。");
			Accept(run);
			Assert.True(run.RunUntil(() => CommonMenuPopupAdapter.instance.SpecialSalePopup.GetComponent<SpecialSalePopupContoroller>().SpecialItemGetSinglePopup.activeSelf));
			Assert.Equal("9", run.Posts("api/16/t_shop_special.php").Find(p => p.ContainsKey("buy"))["shop_special_id"]);
			Assert.Equal("400", Me.instance.getCoin());
			// While the single-item result is still shown, the gift box stays closed. It opens
			// only after that popup is hidden.
			Assert.False(CommonPopupManager.instance.GiftPopup.activeSelf);
			run.Press("SpecialSalePopupContoroller.HideSpecialItemGetSinglePopup");
			run.Frames(2);
			Assert.True(CommonPopupManager.instance.GiftPopup.activeSelf);
		}
	}

	[Fact]
	public void TheTrialDrawShowsItsFiveItemsAfterTheAnimationsTaps()
	{
		using (GameRun run = Start("Mypage", r => {
			// The single item costs 300, and the buy answer leaves 600 coins. The draw answer
			// returns five items that mix kinds 2 and 3.
			Serve(r, "api/16/t_shop_special.php.json", "[" + SpecialItem("10", "1", "300", "0") + "]");
			Serve(r, "api/16/t_shop_special.php/shop_special_id.json", User("600", "5"));
			Serve(r, "api/16/t_shop_special.php/draw.json", "[{'title':'A','item_kind':'2','file_name':'a'},{'title':'B','item_kind':'3',"
				+ "'file_name':'b'},{'title':'C','item_kind':'2','file_name':'c'},{'title':'D','item_kind':'3','file_name':'d'},"
				+ "{'title':'E','item_kind':'2','file_name':'e'}]");
		}))
		{
			run.Press("CommonMenuPopupAdapter.ShowSpecialSalePopup");
			Shows(run, Special + "BuyBtn/Text: 今すぐ購入！<size=30>(あと1個購入可能)</size>");
			run.Press("SpecialSalePopupContoroller.OnClickBuy 0");
			Accept(run);
			SpecialSalePopupContoroller shop = CommonMenuPopupAdapter.instance.SpecialSalePopup.GetComponent<SpecialSalePopupContoroller>();
			Assert.True(run.RunUntil(() => shop.IsPlayingGachaAnimation));
			// Six taps are pressed to step the gacha animation through to its result screen.
			for (int i = 0; i < 6; i++) run.Press("SpecialSalePopupContoroller.tappedAnimation");
			// Items of both kinds 2 and 3 give the combined avatar and voice heading. The listed
			// names follow the answer's order, A to E.
			Shows(run, Special + "FiveItemKindText: アバター・ボイスゲット！");
			Assert.Contains(Special + "FiveItemGetText: ・A\\n・B\\n・C\\n・D\\n・E", run.Screen);
			// The fifth result slot shows the fifth item's file_name, "e".
			Assert.Contains(Special + "FiveItemList/FiveItemResult5: e", run.Screen);
			Assert.Single(run.Posts("api/16/t_shop_special.php").FindAll(p => p.ContainsKey("draw")));
		}
	}

	// Other items: the closet alert and the closet badge; once all are bought the footer button goes; an item
	// dearer than the coins prompts the coin shop and posts nothing.
	[Fact]
	public void AnAvatarSetIsBoughtWithTheClosetAlertAndTheLastPurchaseHidesTheFootersButton()
	{
		using (GameRun run = Start("Mypage", r => {
			// Character 1 already owns item 101, the item_id every SpecialItem uses.
			Serve(r, "api/16/t_user_chara.php.json", Chara("0", "1", "0").Replace("'t_item':[]", "'t_item':[{'item_id':'101','chara_id':'1'}]"));
			// Bag 9 costs 1000, more than the 900 coins held. Item 12 is of kind 2 and costs 800,
			// leaving the 100 coins of the buy answer.
			Serve(r, "api/16/t_shop_special.php.json", "[" + SpecialItem("9", "1", "1000", "0") + "," + SpecialItem("12", "2", "800", "0") + "]");
			Serve(r, "api/16/t_shop_special.php/shop_special_id.json", User("100", "5"));
		}))
		{
			Assert.True(run.RunUntil(() => FooterController.instance.SpecialButton.activeSelf));
			run.Press("CommonMenuPopupAdapter.ShowSpecialSalePopup");
			Shows(run, Special + "Timer: あと3日");
			run.Press("SpecialSalePopupContoroller.OnClickBuy 0");
			Accept(run);
			Shows(run, "[text] PopupManager/Select2Title: コインが足りません");
			run.Frames(10);
			run.Press("PopupManager.OnPressCancelBtn");
			run.Press("SpecialSalePopupContoroller.OnClickBuy 1");
			Accept(run);
			Shows(run, "[text] PopupManager/AlertBody: 福袋12 を購入しました。\\nクローゼットでさっそく着せ替えよう！");
			Assert.Equal("12", run.Posts("api/16/t_shop_special.php").Find(p => p.ContainsKey("buy"))["shop_special_id"]);
			// The list is re-served with both items marked has_get before the alert is accepted.
			// The refresh that follows then finds nothing left to buy.
			Serve(run, "api/16/t_shop_special.php.json", "[" + SpecialItem("9", "1", "1000", "1") + "," + SpecialItem("12", "2", "800", "1") + "]");
			Accept(run);
			Assert.True(run.RunUntil(() => !FooterController.instance.SpecialButton.activeSelf && !CommonMenuPopupAdapter.instance.SpecialSalePopup.activeSelf));
			// The closet badge for character 1 is set to 1 by the kind 2 purchase.
			Assert.Equal(1, PlayerPrefs.GetInt("kisekae_avatar_badge1"));
		}
	}

	[Fact]
	public void CandyChosenInThePickerIsSpentAndItsAffectionPosted()
	{
		using (GameRun run = Start("Mypage", r => {
			// The candy answer holds 3, which is 5 minus 2. The affection answer holds 20 points
			// at level 1.
			Serve(r, "api/16/t_user.php/candy.json", User("900", "3"));
			Serve(r, "api/16/t_user_chara.php/lovers_point.json", Chara("20", "1", "0"));
		}))
		{
			run.Press("HeaderController.OnClickLoversPlusBtn");
			Shows(run, "UseCandyPopup/UseCandyCandyCount: 所持数 : 5");
			// Three adds and one remove leave a chosen count of 2.
			for (int i = 0; i < 3; i++) run.Press(Picker + "UseCandyAddBtn");
			run.Press(Picker + "UseCandyRemoveBtn");
			run.Frames(15);
			Assert.Contains("UseCandyPopup/UseCandyAddCount: 2", run.Screen);
			// LastIndexOf reads the last gauge label on screen. With 2 candies chosen it reads 20
			// of 100, and the add heart fills 0.2, which is 20 divided by 100.
			Assert.StartsWith("UseCandyLoversCount: 20 / 100\n", run.Screen.Substring(run.Screen.LastIndexOf("UseCandyLoversCount")));
			Assert.Equal(0.2f, CommonMenuPopupAdapter.instance.UseCandyPopup.GetComponent<UseCandyPopup>().UseCandyHeartAdd.fillAmount, 3);
			run.Press(Picker + "UseCandyOkBtn");
			Shows(run, "[text] PopupManager/SelectBody: キャンディを2個使います。\\nよろしいですか？");
			Accept(run);
			Shows(run, "[text] PopupManager/LoversEffect/Heart (15)/Text: +20");
			// The last candy post sends the remaining count, 3, rather than the 2 spent.
			Assert.Equal("3", run.Posts("api/16/t_user.php").FindLast(p => p.ContainsKey("candy"))["candy"]);
			Assert.Equal("20", run.Posts("api/16/t_user_chara.php").FindLast(p => p.ContainsKey("lovers_point"))["lovers_point"]);
			Assert.Equal("3", Me.instance.getCandy());
		}
	}

	[Fact]
	public void WithoutCandyThePickerOffersTheCandyShop()
	{
		// With 0 candy, pressing add shows the no-candy prompt instead of raising the count.
		// Accepting the prompt opens the candy shop.
		using (GameRun run = Start("Mypage", r => Serve(r, "api/16/t_user.php.json", User("900", "0"))))
		{
			run.Press("HeaderController.OnClickLoversPlusBtn");
			run.Frames(10);
			run.Press(Picker + "UseCandyAddBtn");
			Shows(run, "[text] PopupManager/SelectTitle: キャンディがありません");
			Accept(run);
			Shows(run, Candy + "HintText: キャンディを使って親密度をアップすることができます。");
			Assert.Empty(run.Posts("api/16/t_user_chara.php").FindAll(p => p.ContainsKey("lovers_point")));
		}
	}

	[Fact]
	public void EventCandyInATalkEventIsSpentAndItsEventPointsPosted()
	{
		using (GameRun run = Start("Talk", r => {
			// The talk event holds 5 event candy. The spend answer leaves 3, and the point answer
			// gives 20 points at event level 1.
			Serve(r, "api/16/t_event.php.json", Event("1", "5", "0", "1"));
			Serve(r, "api/16/t_event.php/event_candy.json", Event("1", "3", "0", "1"));
			Serve(r, "api/16/t_event.php/add_event_lovers_point.json", Event("1", "3", "20", "1"));
		}))
		{
			run.Press("EventPopupController.OnClickShowEventUseCandyPopup");
			Shows(run, "EventUseCandyPopup/UseCandyCandyCount: 所持数 : 5");
			for (int i = 0; i < 3; i++) run.Press(EventPicker + "UseCandyAddBtn");
			run.Press(EventPicker + "UseCandyRemoveBtn");
			run.Press(EventPicker + "UseCandyOkBtn");
			Shows(run, "[text] PopupManager/SelectBody: イベントキャンディを2個使います。\\nよろしいですか？");
			Accept(run);
			Shows(run, "[text] PopupManager/EventLoversEffect/Heart (15)/Text: +20");
			Assert.Equal("3", run.Posts("api/16/t_event.php").Find(p => p.ContainsKey("event_candy"))["event_candy"]);
			Assert.Equal("20", run.Posts("api/16/t_event.php").Find(p => p.ContainsKey("add_event_lovers_point"))["add_event_lovers_point"]);
			run.Frames(2);
			// Two frames let the event header update its gauge. 20 points out of the 100 needed
			// give 0.2.
			Assert.Equal(0.2f, EventHeaderController.Instance.EventGauge.fillAmount, 3);
		}
	}

	[Fact]
	public void AffectionCrossingALevelShowsTheLevelUpClearsMissionSevenAndOpensTheGiftBox()
	{
		using (GameRun run = Start("Mypage", r => {
			// Character 1 starts at level 2 with 150 points in the 100 to 200 band. The affection
			// answer moves to level 3 with past 200 and a level-up talk flag of 1.
			Serve(r, "api/16/t_user_chara.php.json", Chara("150", "2", "100"));
			Serve(r, "api/16/t_user.php/candy.json", User("900", "0"));
			Serve(r, "api/16/t_user_chara.php/lovers_point.json", Chara("200", "3", "200", "1"));
		}))
		{
			run.Press("HeaderController.OnClickLoversPlusBtn");
			run.Frames(10);
			// The use-all button picks all 5 candies, so no add presses are needed.
			run.Press(Picker + "UseCandyAllBtn");
			run.Press(Picker + "UseCandyOkBtn");
			Accept(run);
			Shows(run, "[text] CommonMenuPopupAdapter/LevelUpPopup/LvSmallText: 2 → 3");
			// The stored value is "3", the level from the affection answer.
			Assert.Equal("3", PlayerPrefs.GetString("before_levelup_lovers_point"));
			// Crossing the level posts beginner mission 7 to user_status.
			Assert.Equal("7", run.Posts("api/16/user_status.php").Find(p => p.ContainsKey("clear_beginner_mission"))["beginner_mission_id"]);
			Assert.True(CommonMenuPopupAdapter.instance.LevelUpPopup.transform.Find("Bg/ItemGet").gameObject.activeSelf);
			run.Press("LevelUpController.OnClickShowGiftPopup");
			run.Frames(10);
			Assert.True(CommonPopupManager.instance.GiftPopup.activeSelf);
			Assert.False(CommonMenuPopupAdapter.instance.LevelUpPopup.activeSelf);
		}
	}

	[Fact]
	public void AnEventLevelCrossingShowsTheUnlockedTalkAndLeadsToTheEventTalkList()
	{
		using (GameRun run = Start("Talk", r => {
			Serve(r, "api/16/t_event.php.json", Event("1", "5", "0", "1"));
			// The point answer moves the event from level 1 to 2 with 50 points. The episode list
			// holds a talk at level 2, which the cleared-level display needs.
			Serve(r, "api/16/t_event.php/add_event_lovers_point.json", Event("1", "0", "50", "2"));
			Serve(r, "api/16/event_situation_talk.php.json", "{'t_event_episode_talk_group':[{'t_event_episode_talk':["
				+ "{'event_lovers_level':'1'},{'event_lovers_level':'2'}]}]}");
		}))
		{
			run.Press("EventPopupController.OnClickShowEventUseCandyPopup");
			run.Frames(10);
			run.Press(EventPicker + "UseCandyAllBtn");
			run.Press(EventPicker + "UseCandyOkBtn");
			Accept(run);
			Shows(run, "[text] CommonMenuPopupAdapter/EventLevelUpPopup/LvSmallText: 1 → 2");
			GameObject clear = CommonMenuPopupAdapter.instance.EventLevelUpPopup.GetComponent<EventLevelUpController>().ClearLevel;
			Assert.True(run.RunUntil(() => clear.activeSelf));
			// The stored value is "2", the event level from the answer.
			Assert.Equal("2", PlayerPrefs.GetString("before_levelup_event_lovers_point"));
			run.Press("EventLevelUpController.OnClickTransitionEventTalk");
			run.Frames(10);
			Assert.True(TalkController.Instance.EventStoryTalkList.activeSelf);
			Assert.False(CommonMenuPopupAdapter.instance.EventLevelUpPopup.activeSelf);
		}
	}
}
