/*
 * Runs the paid coin shop and its in-app purchases through the native receiver and the server.
 * OnEnable, and reload after a purchase, fetch the product list, pass it to NativeReciver and
 * build a row for each visible product. A buy tap starts Purchase, which asks the native store,
 * saves the receipt data in PlayerPrefs under the product identity and passes it to
 * OnTransactionComplete. That method sends the data to the server, deletes the saved keys when the
 * server accepts it and branches on the returned status code. isTapped blocks a second native
 * purchase while one is pending, and isRunning blocks a second server send. isEventProduct and
 * PurchasedBeginnerProductName carry the bought product's type into the completion popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Api;
using SocketIO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


/// <summary>
/// ショップポップアップの処理
/// </summary>
public class ShopPopup : MonoBehaviour
{

	//ユーザ情報表示
	public GameObject ScrollContents;		//ScrollRectのContents
	/// <summary>
	/// Each row prefab must have children named Title, Price, Icon, Sale, Detail and BuyBtn, which
	/// SetScrollView finds by name.
	/// </summary>
	public GameObject ProductList;			//ScrollRectのContentの中に入れるプレハブ
	public Sprite CoinImg;					//画像を変更する
	public Text HaveCount;					//UIの所持数

	//決済ステータスコード
	private const string PROPATY_INDICATE = "1";
	/// <summary>
	/// The server returns these in propaty_code. Success codes start with 1 and failure codes with
	/// 2; 2999 is used for any code the switch does not list.
	/// </summary>
	private const string PROPATY_ANDROID_SUCCESS = "1001";
	private const string PROPATY_IOS_SUCCESS = "1002";
	private const string PROPATY_ANDROID_FAILURE = "2001";
	private const string PROPATY_IOS_FAILURE = "2002";
    private const string PROPATY_IOS_DUPLICATION = "2003";
    private const string PROPATY_ANDROID_DUPLICATION = "2004";
    private const string PROPATY_ANOTHER_ERROR = "2999";

    /// <summary>
    /// Buying either of these marks the purchase as an event product, which changes the completion
    /// message and triggers an event data reload.
    /// </summary>
    private const string EVENT_PRODUCT_1200 = "com.dordazo.beastdarling.item09";
    private const string EVENT_PRODUCT_4800 = "com.dordazo.beastdarling.item10";

    /// <summary>
    /// These are also event products, and their list title ends in the gem label instead of the
    /// coin label.
    /// </summary>
    private const string EVENT_GEM_PRODUCT_1200 = "com.dordazo.beastdarling.item13";
    private const string EVENT_GEM_PRODUCT_2400 = "com.dordazo.beastdarling.item14";
    private const string EVENT_GEM_PRODUCT_4800 = "com.dordazo.beastdarling.item15";

    /// <summary>
    /// Beginner sets get a plain title in a smaller font, a fixed completion message and a user
    /// data reload.
    /// </summary>
    private const string BEGINNER_PRODUCT_1200 = "com.dordazo.beastdarling.item11";
    private const string BEGINNER_PRODUCT_4800 = "com.dordazo.beastdarling.item12";


    /// <summary>
    /// Empty unless the last purchase the server accepted was a beginner set; cleared when the
    /// completion popup closes.
    /// </summary>
    string PurchasedBeginnerProductName = string.Empty;

    /// <summary>
    /// Fetches product icon sprites for the rows.
    /// </summary>
    Api.ResRequest resRequest;
	Api.TProductAPI tProductAPI;			//商品データを取得する
    Api.TPaymentAPI tPaymentAPI;            //決済情報をサーバーへ送信する

    /// <summary>
    /// OnTransactionComplete searches this for the purchased identity, so it must be loaded before
    /// a purchase completes.
    /// </summary>
    TProduct[] products;					//商品
	/// <summary>
	/// Set when a server send starts; only showPaymentErrorPopup and PaymentedComplete clear it.
	/// </summary>
	bool isRunning;							//連続で処理を動かない用のフラグ
    /// <summary>
    /// Set when a buy tap starts Purchase and cleared when the native purchase callback returns.
    /// </summary>
    bool isTapped;
    bool isEventProduct;

    /// <summary>
    /// 各変数初期化用
    /// </summary>
    void Awake()
	{
		// The API components are added once to this GameObject.
		resRequest = gameObject.AddComponent<Api.ResRequest>();
        tProductAPI = gameObject.AddComponent<Api.TProductAPI>();
        tPaymentAPI = gameObject.AddComponent<Api.TPaymentAPI>();
    }

    /// <summary>
    /// 所持コインをセットし、商品一覧を取得して表示する
    /// </summary>
    void OnEnable()
    {
		SetHaveCount();

        //スクロールを初期化する
        RemoveScroll();

        // The overlay covers the list request and is hidden on both success and failure.
        LoadingManager.Instance.ViewLoadingProcess();

        //商品データをセットする
        tProductAPI.RequestAll(delegate(bool isSuccess, TProduct[] products_) {
			if (isSuccess)
			{
				products = products_;
				//商品一覧をセットする
				Debug.Log("OKK");

                //ネイティブ課金管理クラスに商品データを渡す
                NativeReciver.Instance.setProducts(products);
                //プロダクトを代入した後
                SetScrollView();
			}
			else
			{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
            LoadingManager.Instance.HiddenLoadingProcess();
        });
    }

    //リロード用
    void reload()
    {
        // Does the same work as OnEnable, but without the loading overlay.
        SetHaveCount();
        RemoveScroll();
        tProductAPI.RequestAll(delegate (bool isSuccess, TProduct[] products_) {
            if (isSuccess)
            {
                products = products_;
                //商品一覧をセットする
                Debug.Log("OKK");

                //ネイティブ課金管理クラスに商品データを渡す
                NativeReciver.Instance.setProducts(products);
                //プロダクトを代入したあと
                SetScrollView();
            }
            else
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    /**
     * 購入完了時にレシートをサーバーへ送信する
     */
    public void OnTransactionComplete(string product_identity, string orderId, string signature, string receipt, string json_data)
    {

        //購入した商品のIDを取得する
        string id = string.Empty;
		string buy_product_amount = string.Empty;
		TProduct buyProduct = null;//計測ツールに送るため
		// A linear search in which the last match wins. If nothing matches, id and amount stay
		// empty and buyProduct stays null, so the analytics calls below are skipped.
		for (int i = 0; i < products.Length; i++)
		{
			if (products[i].product_identity.Equals(product_identity))
			{
				id = products[i].product_id;
				buy_product_amount = products[i].amount;
                buyProduct = products[i];
			}
		}


		// While a send is running, the call is ignored completely, and its receipt data stays in
		// PlayerPrefs.
		if (!isRunning)
		{
			isRunning = true;

            tPaymentAPI.SendPayment(id, product_identity, orderId, signature, receipt, json_data, delegate (bool isSuccess, PaymentStatus paymentStatus) {
                if (isSuccess)
				{
                    // The saved keys are removed only after the server accepts the payment, using
                    // the same key names Purchase wrote.
                    UnityEngine.PlayerPrefs.DeleteKey(paymentStatus.product_identity);
                    UnityEngine.PlayerPrefs.DeleteKey(paymentStatus.product_identity + "order_id");
                    UnityEngine.PlayerPrefs.DeleteKey(paymentStatus.product_identity + "signature");
                    UnityEngine.PlayerPrefs.DeleteKey(paymentStatus.product_identity + "receipt");
                    UnityEngine.PlayerPrefs.DeleteKey(paymentStatus.product_identity + "json_data");

                    //初期化
                    isEventProduct = false;
                    // Both markers are reset for each purchase so that a previous purchase's type
                    // cannot affect this message.
                    PurchasedBeginnerProductName = String.Empty;

					//イベント商品かどうかの判定
                    if (paymentStatus.product_identity.Equals(EVENT_PRODUCT_1200) || paymentStatus.product_identity.Equals(EVENT_PRODUCT_4800))
					{
					    isEventProduct = true;
					}
                    else if (paymentStatus.product_identity.Equals(EVENT_GEM_PRODUCT_1200) || paymentStatus.product_identity.Equals(EVENT_GEM_PRODUCT_2400) || paymentStatus.product_identity.Equals(EVENT_GEM_PRODUCT_4800))
                    {
                        isEventProduct = true;
                    }
                    else if (paymentStatus.product_identity.Equals(BEGINNER_PRODUCT_1200))
                    {
                        PurchasedBeginnerProductName = BEGINNER_PRODUCT_1200;
                    }
                    else if (paymentStatus.product_identity.Equals(BEGINNER_PRODUCT_4800))
                    {
                        PurchasedBeginnerProductName = BEGINNER_PRODUCT_4800;
                    }



                    //	状態によって決済処理を変える (Android or iOS)
                    switch (paymentStatus.propaty_code)
                    {
                        //ステータス1001
                        case PROPATY_ANDROID_SUCCESS:
                            // Android success consumes the product through the native receiver
                            // first; the completion popup appears only if the consume succeeds.
                            ConsumeByProductIdentity(paymentStatus.product_identity, buy_product_amount);
                            if (buyProduct != null)
                            {
                                // Analytics runs only when the product was found; the second
                                // argument is false here and true in the iOS branch.
                                FabricUtil.OnPurchase(buyProduct, false);
                                MobileInsightUtil.OnPuchase(buyProduct, false);
                            }
                            break;
                        //ステータス2001
                        case PROPATY_ANDROID_FAILURE:
                            showPaymentErrorPopup(PROPATY_ANDROID_FAILURE);
                            break;
                        //ステータス1002
                        case PROPATY_IOS_SUCCESS:
                            // iOS success has no consume step and goes straight to the completion
                            // popup.
                            PaymentedComplete(buy_product_amount);
                            if (buyProduct != null)
                            {
                                FabricUtil.OnPurchase(buyProduct, true);
                                MobileInsightUtil.OnPuchase(buyProduct, true);
                            }
                            break;
                        //ステータス2002
                        case PROPATY_IOS_FAILURE:
                            showPaymentErrorPopup(PROPATY_IOS_FAILURE);
                            break;
                        //ステータス2003
                        case PROPATY_IOS_DUPLICATION:
                            showPaymentErrorPopup(PROPATY_IOS_DUPLICATION);
                            break;
                        //ステータス2004
                        case PROPATY_ANDROID_DUPLICATION:
                            showPaymentErrorPopup(PROPATY_ANDROID_DUPLICATION);
                            break;
                        //それ以外
                        default:
                            // Any unlisted status code is reported to the user as 2999.
                            showPaymentErrorPopup(PROPATY_ANOTHER_ERROR);
                            break;
                    }
				}
				else
				{
                    LoadingManager.Instance.HiddenLoadingProcess();
                    // When the server send fails, the popup's button destroys the native
                    // receiver's GameObject and loads the Splash scene; the receipt keys are still
                    // in PlayerPrefs because they are deleted only on success.
                    PopupManager.instance.ShowAlert("コイン購入失敗", "購入に失敗したコインを復元するため、アプリを再起動します。", "再起動", delegate (bool isPopupSuccess) {
                        Destroy(NativeReciver.Instance.gameObject);
                        AppUtil.LoadLevel("Splash");
                    });
				}
                //ここで待機状態を取り消す
                SocketIOManager.instance.isWaitingForPurchase = false;
            });
		}
	}

    //決済失敗時
    void showPaymentErrorPopup(string errorCode)
    {
        LoadingManager.Instance.HiddenLoadingProcess();
        // Duplicate codes show an already-purchased message; every other code is shown in the
        // error text.
        if (errorCode.Equals(PROPATY_IOS_DUPLICATION) || errorCode.Equals(PROPATY_ANDROID_DUPLICATION))
        {
            PopupManager.instance.ShowAlert("購入エラー", "すでに購入しています", "OK");
        }
        else
        {
            //購入エラーのポップメッセージ
            PopupManager.instance.ShowAlert("購入エラー", "購入に失敗しました。\nエラーコード：" + errorCode, "OK");
        }
        // Clearing the flag lets the next transaction be sent.
        isRunning = false;
    }

	//消耗処理が完了したらやりたいこと
	void ConsumeByProductIdentity(string productIdentity, string buyProductAmount)
	{
		NativeReciver.Instance.ConsumeByProductIdentity(productIdentity, delegate (bool isSuccess) {
			if (isSuccess)
			{
				PaymentedComplete(buyProductAmount);
			}else{
                LoadingManager.Instance.HiddenLoadingProcess();
                // A consume failure shows fixed error code 4.
                PopupManager.instance.ShowAlert("購入エラー", "購入に失敗しました。\nエラーコード：4", "OK");
			}
		});
	}

    //アイテム入手完了ポップアップ処理
    void PaymentedComplete(string buyProductAmount)
	{
        LoadingManager.Instance.HiddenLoadingProcess();
        //SE
        SoundEffectPlayer.Instance.PlayItemGet();

        string message = string.Empty;
        // An event product gets a gem message for a map event and a coins-plus-event-candy message
        // for a talk event; if no event is open, the message stays empty.
        if (isEventProduct)
        {
            if (EventManager.Instance.IsOpen())
            {
                if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
                {
                    message = buyProductAmount + "ジェムを購入しました。";
                }
                else if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
                {
                    message = buyProductAmount + "コインを購入しました。\nイベントキャンディをゲットしました。";
                }
            }
        }
        else if (PurchasedBeginnerProductName.Equals(BEGINNER_PRODUCT_1200))
        {
            // The beginner set messages are fixed text and do not use the server's amount.
            message = "ビギナーセット1200を購入しました。\nコイン×1800\nチケット×5\nキャンディ×10";
        }
        else if (PurchasedBeginnerProductName.Equals(BEGINNER_PRODUCT_4800))
        {
            message = "ビギナーセット4800を購入しました。\nコイン×8200\nチケット×20\nキャンディ×50";
        }
        else
        {
            message = buyProductAmount + "コインを購入しました。";
        }

        //ポップアップを表示する
        PopupManager.instance.ShowAlert("購入完了", message, "OK", delegate(bool isSuccess) {
            // When the popup closes, the coin count and list are reloaded, along with any
            // BannerController in the scene.
            reload();
			if(FindObjectOfType<BannerController>() != null){
				FindObjectOfType<BannerController>().Reload();
			}
            if (isEventProduct)
            {
                // Event purchases reload the event data, then clear their flag.
                EventManager.Instance.SetEventDataActiveLoad();
                isEventProduct = false;
            }

            if (StringUtil.isNotNullOrNotEmpty(PurchasedBeginnerProductName))
            {
                // Beginner sets reload the user data, then clear the name so the next purchase
                // starts fresh.
                Me.instance.getUserDataActiveLoad();
                PurchasedBeginnerProductName = String.Empty;
            }
        });
        // The flag is cleared as soon as the popup is shown, not when it closes.
        isRunning = false;
    }

    //スクロールを一掃する
    void RemoveScroll()
    {
        foreach (Transform childGameObject in ScrollContents.transform)
        {
            Destroy(childGameObject.gameObject);
        }
    }

    /// <summary>
    /// スクロールエリアにListをさす
    /// </summary>
    void SetScrollView()
    {
        for (int i = 0; i < this.products.Length; i++)
        {
            /*
             * 当該商品が表示される条件
             * 商品の公開状態 visible フラグが1であること
             * 残時間(second_span)が設定されている場合は0より大きいこと
             * 購入回数の残り(buy_limit)が設定されている場合は0より大きいこと
             */
            if (this.products[i].visible.Equals(PROPATY_INDICATE) &&
				!(StringUtil.isNotNullOrNotEmpty(this.products[i].second_span) && int.Parse(this.products[i].second_span) <= 0) &&
                !(StringUtil.isNotNullOrNotEmpty(this.products[i].buy_limit) && int.Parse(this.products[i].buy_limit) <= 0))
            {
                // Example: a second_span of "0" hides the product; an empty second_span with
                // buy_limit "3" and visible "1" shows it without a timer.
                GameObject obj = Instantiate(ProductList) as GameObject;

                //ポップアップで使うので親要素をscrollcontentsにしてある
                obj.transform.SetParent(ScrollContents.transform);

                //画面サイズが崩れるため
                obj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                Text Title = obj.transform.Find("Title").GetComponent<Text>();
                Text Price = obj.transform.Find("Price").GetComponent<Text>();
                Image Icon = obj.transform.Find("Icon").GetComponent<Image>();
                Text Sale = obj.transform.Find("Sale").GetComponent<Text>();
                Text Detail = obj.transform.Find("Detail").GetComponent<Text>();
                Button BuyBtn = obj.transform.Find("BuyBtn").GetComponent<Button>();

                // Beginner set titles use the product name alone, with tighter line spacing and a
                // 32-point font.
                if (products[i].product_identity.Equals(BEGINNER_PRODUCT_1200) || products[i].product_identity.Equals(BEGINNER_PRODUCT_4800))
                {
                    Title.text = products[i].product_name;
                    Title.lineSpacing = 0.65f;
                    Title.fontSize = 32;
                }
                else {
                    // The unit uses a rich-text size tag; gem products replace the coin label with
                    // the gem label.
                    Title.text = products[i].product_name + "<size=45>コイン</size>";

                    if (products[i].product_identity.Equals(EVENT_GEM_PRODUCT_1200) || products[i].product_identity.Equals(EVENT_GEM_PRODUCT_2400) || products[i].product_identity.Equals(EVENT_GEM_PRODUCT_4800))
                    {
                        Title.text = products[i].product_name + "<size=45>ジェム</size>";
                    }

                }

                // The price is parsed to an int and formatted with a yen sign; a non-numeric price
                // throws.
                Price.text = "¥" + StringUtil.ConvertToPrice(int.Parse(this.products[i].price));

                //商品アイコン画像を非同期通信で取得する
                SetData(Icon, this.products[i].product_id);

                // The "1" sale flag shows the description in the Sale text; otherwise it goes in
                // Detail.
                if (this.products[i].is_sale.Equals(PROPATY_INDICATE))
                {
                    Sale.gameObject.SetActive(true);
                    Sale.text = products[i].discription;
                    Detail.gameObject.SetActive(false);
                }
                else {
                    Sale.gameObject.SetActive(false);
                    Detail.gameObject.SetActive(true);
                    Detail.text = products[i].discription;
                }

                // A timed product always uses the Sale text, even when not on sale, and runs a
                // TimerText countdown from second_span.
                if (StringUtil.isNotNullOrNotEmpty(this.products[i].second_span))
                {
                    Sale.gameObject.SetActive(true);
                    Detail.gameObject.SetActive(false);
                    string buyLimitText = String.Empty;
                    // The remaining-purchases line is added only below 9999. For example, "3" adds
                    // it, while "9999" shows no limit text.
                    if (StringUtil.isNotNullOrNotEmpty(this.products[i].buy_limit) && int.Parse(this.products[i].buy_limit) < 9999 ) {
                        buyLimitText = "\nあと" + this.products[i].buy_limit + "回購入できます";
                    }
					Sale.GetComponent<TimerText>().StartTimer(int.Parse(this.products[i].second_span), buyLimitText);
                }

                int num = i; // closureなアイツ対策

                BuyBtn.onClick.AddListener(() => {
                    // The timer is checked at tap time: if a timed sale has run out, an alert
                    // appears and the list reloads when it closes, and nothing is bought.
                    if (StringUtil.isNotNullOrNotEmpty(products[num].second_span) && Sale.GetComponent<TimerText>().TimeCounter <= 0)
                    {
                        PopupManager.instance.ShowAlert("セール終了", "この商品のセールは終了しました。", "閉じる", delegate (bool isSuccess) {
                            if (isSuccess)
                            {
                                reload();
                            }
                        });
                    }
                    else if (!isTapped)
                    {
                        isTapped = true;
                        // products is read through the captured copy num, not the loop variable i.
                        StartCoroutine(Purchase(products[num]));
                    }
                });
            }
        }
    }

    /// <summary>
	/// ネイティブInAppPurchaseによるコイン購入処理
	/// </summary>
    private IEnumerator Purchase(TProduct product)
    {
        // The loading overlay and the socket's purchase-waiting flag stay set until the purchase
        // path finishes or fails.
        LoadingManager.Instance.ViewLoadingProcess();
        SocketIOManager.instance.isWaitingForPurchase = true;
        NativeReciver.Instance.PurchaseByProductId(product.product_identity, delegate (bool isPuchasedSuccess, string SKU, string orderId, string signature, string receipt, string json_data) {
            //購入に成功したら、SKU~json_dataをローカルに保存しておく
            if (isPuchasedSuccess) {
                // The receipt data is saved before the server send and deleted only after the
                // server accepts it, so it survives a failed send.
                PlayerPrefs.SetInt(product.product_identity, 1);
                PlayerPrefs.SetString(product.product_identity + "order_id", orderId);
                PlayerPrefs.SetString(product.product_identity + "signature", signature);
                PlayerPrefs.SetString(product.product_identity + "receipt", receipt);
                PlayerPrefs.SetString(product.product_identity + "json_data", json_data);
                // The SKU from the native store, not the tapped product's identity, is what the
                // server is sent.
                OnTransactionComplete(SKU, orderId, signature, receipt, json_data);
            } else {
                // On native failure the waiting flag and the overlay are cleared here, because no
                // server step will run.
                SocketIOManager.instance.isWaitingForPurchase = false;
                LoadingManager.Instance.HiddenLoadingProcess();
            }
            // Cleared on both paths, so another product can be tapped.
            isTapped = false;
		});
		// The coroutine yields one frame after starting the native call and does not wait for its
		// callback.
		yield return null;
	}


    /**
	 *  画像の取得
	 */
    void SetData(Image img,string fileName)
    {
        // The icon's file name is the product_id with ".png" added.
        fileName = fileName + ".png";
        Sprite sp = null;
        if (fileName != null)
        {
            // The icon loads asynchronously; if loading fails, the prefab's own sprite remains.
            resRequest.GetProductCoin("" + fileName, delegate (bool isSuccess, Sprite sp_) {
				if (isSuccess)
				{
					img.sprite = sp_;
                    sp = null;
				}
			});
		}
    }

    /// <summary>
    /// ユーザの所持コインを所持数表示Textへセットする
    /// </summary>
    void SetHaveCount()
    {
		//文字列を数値化してから表記を整える
		HaveCount.text = string.Format("{0:000000}", int.Parse(Me.instance.getCoin()));
    }
}
