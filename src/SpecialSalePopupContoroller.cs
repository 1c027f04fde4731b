/*
 * Drives the limited-time shop popup. Each time the object is enabled, it asks the server for the
 * sale items. It builds one banner page per item in a snapping horizontal scroll view, and it
 * keeps the title, price and buy button in step with whichever page is showing. Buying branches on
 * the item's id: id "9" opens a single-item result popup, id "10" runs a draw whose results are
 * revealed tap by tap through an animation, and any other id shows a plain purchase alert. Most of
 * these paths end in Reload, which fetches the list again and may hide the shop tabs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SpecialSalePopupContoroller : MonoBehaviour {

	[SerializeField]
	public GameObject NowOnSaleObj;
	[SerializeField]
	public GameObject SoldOutObj;

	[SerializeField]
	public GameObject SpecialSaleItem;
	[SerializeField]
	public GameObject ScrollContents;
	[SerializeField]
	public ScrollSnapSelector2 ScrollSnap;
	[SerializeField]
	public Text ItemName; //ガチャ名
	[SerializeField]
	public Text Price; //値段
	[SerializeField]
	public Text Timer;


	/// <summary>
	/// Mirrors the ScrollSnap page index; Update compares against it every frame to detect a page
	/// change, and the timer and SetItemStatus read it.
	/// </summary>
	public int HorizontalIndex = 0;   //横ガチャのインデックス

	public GameObject BuyBtn;
	public GameObject SpecialBtn;

	/// <summary>
	/// Replaced wholesale by every successful request in SetContent or Reload; the index-based
	/// lookups in SetItemStatus and OnClickBuy read whichever array is current.
	/// </summary>
	private TShopSpecial[] shopSpItems;

	private Api.ResRequest resRequest;
	private Api.TShopSpecialAPI tShopSpecialAPI;

	public GameObject SpecialSaleAnime;
	public Sprite[] DrewSprites;
	public Image itemImage;

	public GameObject SeamlessBg;
	public GameObject SpecialItemGetSinglePopup;

	public Sprite emptySprite;
	public bool IsPlayingGachaAnimation;
	/// <summary>
	/// Position of the next drawn item to reveal; startAnimation resets it to 0 and tappedAnimation
	/// advances it.
	/// </summary>
	int itemIndex;
	/// <summary>
	/// Parallel to DrewSprites: index i of both arrays describes the same drawn item.
	/// </summary>
	private TItem[] drewItems;

	public GameObject FiveItemList;
	public Text FiveItemGetText;
	public Text FiveItemKindText;
	public GameObject ItemGetFivePopup;


	private void Awake()
	{
		// Created in Awake because Unity runs Awake before OnEnable, so both API components exist
		// when OnEnable calls SetContent.
		resRequest = gameObject.AddComponent<Api.ResRequest> ();
		tShopSpecialAPI = gameObject.AddComponent <Api.TShopSpecialAPI>();
	}

	private void OnEnable()
	{
		SetContent (); //スペシャルフクフクロ開始
	}

	public void TappedGoToWeb(){ //福袋[TOKUSUMU! ×2.35倍SALE  ★★可愛いChu×Chu系アイテムセットが必ず出るよ！★★]ボタン来たときバナーアドバタイズ
		CommonPopupManager.instance.viewWebInformationPopup("http://game.example/event/info/shop_special.php?uuid=" + Me.instance.getUuId());
	}

	private void SetContent() {
		//特別福袋 リクエストの準備
		LoadingManager.Instance.ViewLoadingProcess();//ローディングスタート
		// The loading overlay shown above is hidden once at the end of this callback, whichever
		// branch runs.
		tShopSpecialAPI.Request(
			(isSuccess, shopSpItems_) =>
			{
			if (isSuccess) {//通信成功
					if (shopSpItems_.Length > 0)
					{
						this.shopSpItems = shopSpItems_;
						NowOnSale();//特別福袋 *現在販売中*

						SetScrollView();// スクロールビュー作成（ガチャのバナー）
						// The countdown uses only the item on the current page, so it reflects
						// that one item's end time.
						GetSecondSpan(this.shopSpItems[HorizontalIndex]); //タイマーを指定した日時にセットする（スタート）
					} else {
					SoldOut(); //sold out に遷移する
					}
				}else { //　通信失敗
					// ガチャ sold outを表示する
					SoldOut();
				}

				LoadingManager.Instance.HiddenLoadingProcess();//ローディング終了
		
			});
	}

	//スクロールビュー ガチャ詰める
	private void SetScrollView() {

		// Children are copied into an array first so the loop does not walk the transform while
		// its children are being destroyed; without clearing them, re-enabling the popup would
		// stack duplicate banners.
		Transform[] array = ScrollContents.transform.Cast<Transform>().ToArray();
		// 子を削除.
		foreach (var child in array) {
			Destroy(child.gameObject);
		}

		LoadingManager.Instance.ViewLoadingProcess();

		//specialsale ガチャ
		if(shopSpItems.Length > 0) {
			//スペシャル福袋ガチャ数だけ生成する
			for (int i = 0; i < shopSpItems.Length; i++) {
				GameObject cell = Instantiate(SpecialSaleItem) as GameObject;
				cell.transform.SetParent(ScrollContents.transform);
				// Reset to 1 because reparenting under a scaled canvas can leave the instantiated
				// cell at another scale.
				cell.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);

				//[TOKUSUMU! ×2.35倍SALE  ★★可愛いChu×Chu系アイテムセットが必ず出るよ！★★]ボタン
				if (this.shopSpItems [i].shop_special_id.Equals ("9") || this.shopSpItems [i].shop_special_id.Equals ("10")) {
					cell.GetComponent<Button> ().interactable = true;
					cell.GetComponent<Button> ().onClick.AddListener (
						() => {
							TappedGoToWeb ();
						}
					);
				} else {
					cell.GetComponent<Button> ().interactable = false;
				}

				// The banner image file is named by the item's id.
				string img_path = this.shopSpItems [i].shop_special_id + ".png";
				// The cell's animation stays frozen until its banner arrives; a failed download
				// leaves it frozen with MiniLoading still visible.
				cell.GetComponent<Animator> ().speed = 0;
				//ガチャ　バナー　リクエスト
				resRequest.GetSpecialSaleImage (img_path,
					(isGetResSuccess, sp) =>
					{
						if (isGetResSuccess) {//通信成功
							cell.GetComponent<Image> ().sprite = sp;
							cell.transform.FindChild ("MiniLoading").gameObject.SetActive (false);
							cell.GetComponent<Animator> ().speed = 1;
							sp = null;
						}
					}
				);							
			}
				
			
			// The page index is read after the cells are built so the text and buy button match
			// the page showing.
			HorizontalIndex = ScrollSnap.GetHorizontalIndex();
			SetItemStatus(HorizontalIndex);
			Vector2 vec    = ScrollSnap.GetComponent<RectTransform>().sizeDelta;
			// Content width is one viewport width per item, e.g. a 600-wide viewport with 3 items
			// gives 1800.
			float newWidth = vec.x * shopSpItems.Length;
			ScrollContents.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth,0);
			ScrollSnap.SetHorizontalPages(shopSpItems.Length);
		} else {
			SoldOut();
		}

		LoadingManager.Instance.HiddenLoadingProcess();

		//スペシャルフクフクロ ポップアップ アルファが０だったら
		if (GetComponent<CanvasGroup>().alpha == 0) {
			// A fully transparent CanvasGroup means the popup has not yet been revealed, so the
			// adapter is told to show it now that content exists.
			CommonMenuPopupAdapter.instance.ShowSpecialSalePopupCallBack ();
		}
	}

	//スペシャル福袋 購入ボタンタップされたときイベントpage
	public void OnClickBuy(int index){
		//間違った index じゃないとき
		if (this.shopSpItems [index] != null) {
			//ダイアログ（福袋……ではなく []）
			PopupManager.instance.ShowSelect (					
				"期間限定SHOP",
				this.shopSpItems [index].title + "\n\nこのアイテムを" + shopSpItems [index].coin + "コインで購入します。\nよろしいですか？",
				"キャンセル",
				"購入",
				(isSuccess) =>
				{
					// isSuccess here is the dialog result (the buy button pressed), not a network
					// result.
					if (isSuccess) {//通信成功
						// Both coin values arrive as strings and are parsed before comparing; a
						// balance equal to the price is enough to buy.
						int uCoin = int.Parse(Me.instance.getCoin());
						int coin = int.Parse(shopSpItems[index].coin);
						if(uCoin >= coin) {//ユーザーのコイン切り捨て coin shopSpItems[index].coin
							BuySpItem(shopSpItems[index]);//購入
						} else { //コイン不足
							PopupManager.instance.ShowSelectBuyCoin(); //コイン購入遷移できる
						}
					}
				}
			);
		}
	}

	/// <summary>
	/// Closes the single-item result popup from the id "9" purchase, hides the shop and its
	/// background, then starts the gift check and switches the BGM.
	/// </summary>
	public void HideSpecialItemGetSinglePopup() {
		SeamlessBg.SetActive(false); //背景シールマスク
		this.SpecialItemGetSinglePopup.SetActive(false); //選ばれし者
		CommonMenuPopupAdapter.instance.HideSpecialSalePopup();
		CommonMenuPopupAdapter.instance.HideBg();
		//ギフトチェック開始
		CommonPopupManager.instance.viewGiftPopup();
		//BGM
		BgmPlayer.instance.SetBGMOnSameScene("main_arrange");
	}
		
	/// <summary>
	/// Same close sequence as HideSpecialItemGetSinglePopup, but for the popup listing the items
	/// from the id "10" draw.
	/// </summary>
	public void HideSpecialItemGetFivePopupp() {
		SeamlessBg.SetActive(false); //背景シールマスク
		this.ItemGetFivePopup.SetActive(false); //清き一票を！
		CommonMenuPopupAdapter.instance.HideSpecialSalePopup();
		CommonMenuPopupAdapter.instance.HideBg();
		//ギフトチェック開始
		CommonPopupManager.instance.viewGiftPopup ();

		//BGM
		BgmPlayer.instance.SetBGMOnSameScene("main_arrange");
	}

	//ガチャ画像設置
	private IEnumerator DownloadDrawImage()
	{
		// Allocated fresh for each draw, so it has the same length as drewItems.
		DrewSprites = new Sprite[drewItems.Length]; //アイテムの数だけ
		
		for (int i = 0; i < drewItems.Length; i++)
		{
			var isDownloading = true;

			// リクエスト
			resRequest.GetItemThumbnailImage(drewItems[i].file_name + ".png",
				(isResRSuccess, sp) => 
				{
					if(isResRSuccess)
					{//通信成功
						DrewSprites[i] = sp;
						sp = null;
						isDownloading = false;
					}
				}
			);

			// Yields a frame at a time until this thumbnail's callback fires, so images load one
			// after another and slot i is filled before the next request.
			while (isDownloading)
			{
				yield return null;
			}

		}

		//アニメーション開始
		startAnimation();
	}

	//スペシャル福袋・とこぶき・おためしガチャ アニメーション開始
	private void startAnimation()
	{
		IsPlayingGachaAnimation = true; //タップできないようにしてアニメーションを再生
		// Reset so the first tap reveals drewItems[0].
		itemIndex = 0; //ここースペシャル福袋のガチャだから初期化

		LoadingManager.Instance.HiddenLoadingProcess(); //読み込んでいるガチャを初期化

		SpecialSaleAnime.SetActive(true); //スペシャル福袋・とこぶき・おためしガチャ アニメーションスタート
		SpecialSaleAnime.GetComponent<Animator>().SetTrigger("startGachaAnime");
	}

	//スペシャル福袋・とこぶき・おためしガチャ アニメーション進行
	public void tappedAnimation() {
		//タップできないようにしてアニメーション再生
		if (itemIndex < drewItems.Length) {
			// Blocks taps on the animation for one second so one tap cannot skip ahead through
			// several reveals.
			StartCoroutine (WaitForAnimationFinish ());
			SpecialSaleAnime.GetComponent<Animator>().SetTrigger ("startGachaItemGet");
			getThumbNail ();
			itemIndex++;
		} else {
			SpecialSaleAnime.GetComponent<Animator>().SetTrigger ("finish");
			StartCoroutine (HideGachaAnimeDelay ());
			showResultPopup ();
		}
	}

	private IEnumerator HideGachaAnimeDelay() {
		Debug.Log ("HideGachaAnimeDelay");
		// The short delay lets the "finish" trigger start before the object is deactivated.
		yield return new WaitForSeconds(0.2f);
		// Cleared so the next draw does not flash the last item's image.
		itemImage.sprite = emptySprite;
		SpecialSaleAnime.SetActive(false);
	}

	//スペシャル福袋・とこぶき・おためしガチャ シャッ！っとしたときの結果画像と結果文言を変更
	//[おためしガチャ]
	//ゲット結果文言・カテゴリ文言・結果アイテム画像
	private void showResultPopup()
	{
		LoadingManager.Instance.ViewLoadingProcess(); //表示されるまで黒いやつ出る

		//カテゴリ文言を変えるためにカテゴリを格納していくすゟ
		string m_kind = string.Empty;
		//ゲット結果文言を空にする(前回のを消す)
		FiveItemGetText.text = string.Empty;


		//子オブジェクト「FiveItemResult」格納用 list
		List<GameObject> resultFiveItemList = GetAllChildObjects.GetAll(FiveItemList);

		// The loop runs once per child of FiveItemList and reads drewItems and DrewSprites at the
		// same index, so it relies on those arrays having at least as many entries as there are
		// children.
		for (int i = 0; i < resultFiveItemList.Count; i++){
			int n = i;
			if (n == 0) {
				//球を打ち切った後の文言
				this.FiveItemGetText.text += "・" + this.drewItems [i].title;
			} else {
				//球を打ち切った後の文言 改行入れて
				this.FiveItemGetText.text += "\n・" + this.drewItems [i].title;
			}

			//カテゴリ文言を変えるためにカテゴリを格納していく
			if (i > 0) {
				// Builds a comma-joined list of kinds, e.g. "2,3,2", for ResultItemKind to turn
				// into a label.
				m_kind = m_kind + "," + drewItems [i].item_kind;
			} else {
				m_kind = m_kind + drewItems [i].item_kind;
			}

			//アニメーションシャッって閉じたときのアイテム＆タイトルカードの設置
			resultFiveItemList[n].gameObject.transform.GetComponent<Image>().sprite = DrewSprites[i];

			// This and the overlay call repeat on every loop pass; the popup ends up active after
			// the first.
			ShowItemGetFivePopup ();//【【【メソッド】】】カードリストが２分割し清き一票を表示
			LoadingManager.Instance.HiddenLoadingProcess(); //表示されるまで黒いやつ出る
		}

		//ゲット結果画像 を呼ぶ
		FiveItemKindText.text = ResultItemKind(m_kind);

		//再取得
		Reload ();
	}


	//【【【メソッド】】】清き一票を開く
	public void ShowItemGetFivePopup(){
		LoadingManager.Instance.HiddenLoadingProcess(); //表示されるまで黒いやつ出る
		this.ItemGetFivePopup.SetActive (true); //「清き一票を」ポップアップを開く
		this.SeamlessBg.SetActive(true);  //シームレス
	}

	// 【【【メソッド】】】 これが出たときの処理(ゲット結果)
	private string ResultItemKind(string kind) {

		//カテゴリ文言を変えるためにカテゴリを格納
		string[] stringSplit = kind.Split(',');

		//カテゴリを格納するよう
		string k_txt = string.Empty;

		//一旦カテゴリ
		//大元になるkindを初期化(毎回アイテムが違うため)

		//bool 初期化
		bool alreadyCharaKind = false;
		bool alreadyVoiceKind = false;
		bool alreadyStampKind = false;
		bool alreadyNomoriKind = false;
		bool alreadyCloKind = false;
		
		Debug.Log(stringSplit.Length);
		for (int x = 0; x < stringSplit.Length; x++) {
			switch (stringSplit[x]) {
			case "2" :
				if (!alreadyCharaKind) {
					// The separator depends on the position x, not on whether text was already
					// written, so it is added before every matched kind except the first entry.
					if (x > 0) {
						k_txt = k_txt + "・";
					}
					k_txt = k_txt + "アバター";
					alreadyCharaKind = true;
				}
				break;
			case "3" :
				if (!alreadyVoiceKind) {
					if (x > 0) {
						k_txt = k_txt + "・";
					}
					k_txt = k_txt + "ボイス";
					alreadyVoiceKind = true;
				}
				break;
			case "4" :
				if (!alreadyStampKind) {
					if (x > 0) {
						k_txt = k_txt + "・";
					}
					k_txt = k_txt + "スタンプ";
					alreadyStampKind = true;
				}
				break;
			case "11" :
				if (!alreadyNomoriKind) {
					if (x > 0) {
						k_txt = k_txt + "・";
					}
					k_txt = k_txt + "会話スタンプ";
					alreadyNomoriKind = true;
				}
				break;
			case "10" :
				if (!alreadyCloKind) {
					if (x > 0) {
						k_txt = k_txt + "・";
					}
					k_txt = k_txt + "壁紙";
					alreadyCloKind = true;
				}
				break;
			default :
				break;
			}
		}

		return k_txt + "ゲット！";
	}

	//スペシャル福袋・とこぶき・おためしガチャ アニメーションをタップした瞬間に画像を翻訳して画像の中に入れるように用意
	public void getThumbNail() {
		Debug.Log ("getThumbNail");
		// A null slot leaves the previous image in place.
		if (this.DrewSprites[itemIndex] != null) {
			itemImage.sprite = this.DrewSprites[itemIndex];
		}
	}
		
	private IEnumerator WaitForAnimationFinish(){
		//タップできないようにしてアニメーション再生
		SpecialSaleAnime.GetComponent<Button>().interactable = false;
		yield return new WaitForSeconds(1f);
		SpecialSaleAnime.GetComponent<Button>().interactable = true; //1秒後にタップできるようになる
	}

	//スペシャル福袋 ＊購入ボタンタップ時日前確認ダイアログ＊ 購入できるとき
	private void BuySpItem(TShopSpecial shopSpItem) {
		//購入画面を隠して「石しづち」バナーがタップされたときの処理
		LoadingManager.Instance.ViewLoadingProcess();
		tShopSpecialAPI.RequestBuy (
			shopSpItem.shop_special_id,
			(isSuccess) => 
			{
				if (isSuccess) {

					// Id "9" is the only path that opens the single-item popup, and it reloads and
					// updates badges right away.
					if (shopSpItem.shop_special_id.Equals ("9")) {
						FabricUtil.OnBuyShopSpecial(shopSpItem.shop_special_id);
						//選ばれし者
						SeamlessBg.SetActive (true);
						this.SpecialItemGetSinglePopup.SetActive (true);

						LoadingManager.Instance.HiddenLoadingProcess(); //表示されるまで黒いやつ出る

						//再取得
						Reload ();
						UserStatusManager.instance.setBadges();
					} else if (shopSpItem.shop_special_id.Equals ("10")) {
						FabricUtil.OnBuyShopSpecial(shopSpItem.shop_special_id);
						//清き一票を
						UserStatusManager.instance.setBadges ();
						// Id "10" needs a second request to draw the items; the loading overlay
						// stays up until startAnimation hides it after all thumbnails load.
						tShopSpecialAPI.RequestDraw (
							(isSuccess2, data) => { //おためしガチャ
								if (isSuccess2) { //おためしガチャを打つ
									drewItems = data;
									// Zero pages are set on the scroll snap while the draw plays.
									ScrollSnap.SetHorizontalPages (0);

									StartCoroutine(DownloadDrawImage());
								} else {
									LoadingManager.Instance.HiddenLoadingProcess();
									PopupManager.instance.ShowNetWorkErrDialog ();
								}
							}
						);
					}　else { //スペシャル福袋 or とこぶき

						//SE
						SoundEffectPlayer.Instance.PlayItemGet();

						//スペシャル福袋アラートとこぶき
						PopupManager.instance.ShowAlert (
							"購入完了",
							shopSpItem.title + " を購入しました。\nクローゼットでさっそく着せ替えよう！",
							"閉じる",
							(isSuccessAlert) => {
								// Data refresh, badges and reload all wait until the purchase
								// alert is closed.
								if (isSuccessAlert) {

									FabricUtil.OnBuyShopSpecial(shopSpItem.shop_special_id);

									//除き一票ではないとき
									Chara.instance.UpdateCharaData ();

									//とこぶきの場合バッジも設置しておく
									if (shopSpItem.item_kind.Equals ("3") || shopSpItem.item_kind.Equals ("2")) { //3 = ボイス 2 = アバター
										TItem c_item = Chara.instance.GetItemDataById (shopSpItem.item_id);
										if (shopSpItem.item_kind.Equals ("3")) {
											// Marks a voice badge for the bought item's character
											// in PlayerPrefs, keyed by chara_id.
											UnityEngine.PlayerPrefs.SetInt ("kisekae_voice_badge" + c_item.chara_id, 1);
										} else
										if (shopSpItem.item_kind.Equals ("2")) {
											UnityEngine.PlayerPrefs.SetInt ("kisekae_avatar_badge" + c_item.chara_id, 1);
										}
										// The my-page controller is only present in some scenes,
										// so its badges are refreshed only when one is found.
										if (GameObject.FindObjectOfType<MypageController> () != null) {
											GameObject.FindObjectOfType<MypageController> ().KisekaeBadgeSetting ();
										}
									}
									LoadingManager.Instance.HiddenLoadingProcess();
									Reload ();
								}
							}
						);
					}
				}else{ 
					LoadingManager.Instance.HiddenLoadingProcess();
					PopupManager.instance.ShowNetWorkErrDialog ();
				}
			});
	}

	//残り時間の設定
	private void GetSecondSpan(TShopSpecial shopSpItem) {
		string from = shopSpItem.now_date.Replace("-", "/"); //現在時刻
		string until = shopSpItem.publish_end.Replace("-", "/"); //priod:配信終了の日時

		// Dashes are replaced with slashes before DateTime.Parse; a string that still cannot be
		// parsed throws here.
		DateTime fromDateTime = DateTime.Parse(from);
		DateTime untilDateTime = DateTime.Parse(until);

		TimeSpan ts = untilDateTime - fromDateTime;

		//ts.Days　は、tsがいくつ分の24時間かを表します。
		int days = ts.Days; //日カウント
		int hour = ts.Hours; //時カウント
		int minute = ts.Minutes; //分カウント
		int second = ts.Seconds; //秒カウント
		// Rebuilds total seconds from the span's parts, e.g. 1 day 2 h 3 m 4 s gives 86400 + 7200
		// + 180 + 4 = 93784.
		int totalSec = (days*86400) + (hour*3600) + (minute*60) + second;

		this.Timer.GetComponent<TimerText> ().StartTimerSp (totalSec);
	}

	/// <summary>
	/// Polls the scroll snap every frame, and SetItemStatus runs only on frames where the page has
	/// changed.
	/// </summary>
	private void Update(){
		//横ガチャに変更があり、前の横ガチャページと異なるとき
		if(HorizontalIndex != ScrollSnap.GetHorizontalIndex()) //現在のページのインデックスとタップされた横インデックスが異なるか
		{
			HorizontalIndex = ScrollSnap.GetHorizontalIndex(); //現在の横ガチャに変更（ガチャ位置インデックスを取得）
			SetItemStatus(HorizontalIndex); //スペシャル福袋 カウントの取得など
		}

	}
		
	//スペシャル福袋に文言を当てはめる
	private void SetItemStatus (int hIndex){
		this.ItemName.text = shopSpItems [hIndex].title;

		//未購入の場合
		Price.text = "×" + shopSpItems [hIndex].coin;
		BuyBtn.SetActive (true);
		// has_get "0" means not yet bought; any other value shows the bought label and disables
		// the button.
		if(shopSpItems[hIndex].has_get.Equals("0")){

			//「おためしガチャ」
			if (shopSpItems[hIndex].shop_special_id.Equals ("10")) {
				// Only id "10" shows how many more can be bought, taken from effect_amount.
				BuyBtn.transform.FindChild ("Text").GetComponent<Text> ().text = "今すぐ購入！<size=30>(あと"+shopSpItems[hIndex].effect_amount+"個購入可能)</size>";
			} else {
				BuyBtn.transform.FindChild ("Text").GetComponent<Text> ().text = "今すぐ購入！";
			}

			BuyBtn.GetComponent<Button> ().interactable = true;
			//すべてのリスナを削除
			BuyBtn.GetComponent <Button>().onClick.RemoveAllListeners();
			//リスナを登録しなおす
			BuyBtn.GetComponent<Button>().onClick.AddListener(() => 
				{
					// Old listeners are removed first, so one tap calls OnClickBuy once, with the
					// index of the page now showing, rather than once for every page visited.
					OnClickBuy(hIndex);
				}
			);

		}else{//購入済みの時
			BuyBtn.transform.FindChild ("Text").GetComponent<Text> ().text = "購入済み";
			BuyBtn.GetComponent<Button> ().interactable = false;
		}
	}

	//公開中
	public void NowOnSale() {
		NowOnSaleObj.SetActive(true);
		SoldOutObj.SetActive(false);
	}

	//販売終了
	public void SoldOut() {
		NowOnSaleObj.SetActive(false);
		SoldOutObj.SetActive(true);
		
		// Hides the overlay so the sold-out state is visible, and like SetScrollView reveals the
		// popup if it is still transparent.
		LoadingManager.Instance.HiddenLoadingProcess(); //バナー取得->ローディング終了 ぽっぷがソールドアウト見えないようにしてる
		//スペシャルフクフクロ ポップアップ アルファが０だったら
		if (GetComponent<CanvasGroup>().alpha == 0) {
			CommonMenuPopupAdapter.instance.ShowSpecialSalePopupCallBack ();
		}
	}

	public void Reload() {
		Debug.Log ("Reload");
		tShopSpecialAPI.Request(
			(bool isSuccess, TShopSpecial[] shopSpItems_) => {
				Debug.Log("Reload :: isSuccess "+isSuccess);
				if (isSuccess) {
					Debug.Log("Reload :: "+shopSpItems_.Length);
					if(shopSpItems_.Length > 0)
					{

						this.shopSpItems = shopSpItems_;
						NowOnSale();
						// Stays true only if no item has has_get "0", meaning everything has been
						// bought.
						bool cflg_69 = true;
						//TShopSpecialタブ削除
						for (int i = 0; i < shopSpItems.Length; i++) {
							Debug.Log("shopSpItems [i].has_get :: "+shopSpItems[i].shop_special_id +" :: "+shopSpItems[i].has_get);
							if(shopSpItems[i].has_get.Equals("0")){
								cflg_69 = false;
								break;
							}
						}

						//[おためしガチャ」・「スペシャル福袋購入は全てタブ消す
						if (cflg_69) {
							// Once all items are bought, both footer shop buttons and the popup
							// are hidden instead of refreshing the page text.
							FooterController.instance.SpecialButton.SetActive (false);
							FooterController.instance.SpecialFukubukuroButton.SetActive (false);
							CommonMenuPopupAdapter.instance.HideSpecialSalePopup ();
						} else {
							SetItemStatus (HorizontalIndex);
						}

					}
					else
					{
						//ソールドアウト
						SoldOut ();
					}

				}else {
					//ソールドアウト
					SoldOut ();
				}
				// Runs on every outcome so the overlay shown before purchase flows ends up hidden
				// after the reload.
				LoadingManager.Instance.HiddenLoadingProcess ();
			}
		);
	}

}
