/*
 * Drives the non-paid shop popup, where items are exchanged for coins. ItemKind is the shared
 * state: 5 ticket, 6 candy, 8 event candy, 9 event gem. On enable and on every tab press,
 * InitScrollContents redraws the tabs, icons, holdings and hint text for that kind, clears the
 * list and requests the kind's items. A sequence counter drops responses that a newer request has
 * replaced. Each row's buy button asks for confirmation, checks the user's coins locally and calls
 * buyItem, which buys on the server and then rebuilds the list, reloading the open event's data
 * first when an event candy or gem item was bought.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// ショップ非課金ポップアップの処理
/// </summary>
public class ShopNonProductPopup : MonoBehaviour
{
    //テキスト
    private const string HINT_TICKET = "チケットを使ってストーリーを読むことができます。";
    private const string HINT_CANDY = "キャンディを使って親密度をアップすることができます。";
    private const string HINT_EVENT_CANDY = "イベントキャンディを使ってイベント親密度を\nアップすることができます。";
    private const string HINT_EVENT_GEM = "ジェムを使ってイベントストーリーを開放することができます。";

    //Prefabs
    public GameObject ScrollContents;       //ScrollRectのContents
    /// <summary>
    /// Instantiated once per shop item under ScrollContents; it must have children named Icon,
    /// Title, Value, Detail and BuyBtn, which SetScrollView looks up by name.
    /// </summary>
    public GameObject ShopListNonProduct;   //ScrollRectのContentの中に入れるプレハブ

    //Data UI
    public Text CoinCount;          //コイン値
    /// <summary>
    /// Holds the count of the item for the current ItemKind, padded to six digits by SetHaveCount.
    /// </summary>
    public Text ItemCount;          //アイテム値
    /// <summary>
    /// SetSpritesByItemKind keeps exactly one of these four icons active for each of the four known
    /// kinds.
    /// </summary>
    public GameObject TicketIcon;       //チケットアイコン画像
    public GameObject CandyIcon;        //キャンディのアイコン画像
    public GameObject EventCandyIcon;   //イベントキャンディのアイコン画像
    public GameObject EventGemIcon;     //イベントジェムのアイコン画像

    //Tab UI
    public int ItemKind = 5;   //リストとタイトルを取得するのに使用する値（非課金）
    /// <summary>
    /// Each tab swaps between TabOnSprite and TabOffSprite to show which one is selected.
    /// </summary>
    public Image CandyTab;                    //キャンディタブ
    public Image EventTab;                    //イベントタブ
    /// <summary>
    /// Only one of these two is active, chosen by whether the open event is a map event or a talk
    /// event.
    /// </summary>
    public GameObject EventCandyTabIcon;          //イベントキャンディタブ:アイコン切り替え
    public GameObject EventGemTabIcon;            //イベントジェム:アイコン切り替え

    //UI
    public GameObject MiniLoading;  //スクロールのロード画面
    public Text HintText;           //説明テキスト

    //Sprite
    public Sprite TicketSprite;         //チケットのスプライト
    /// <summary>
    /// SetScrollView picks one of these for each row from that item's item_kind string.
    /// </summary>
    public Sprite CandySprite;          //キャンディのスプライト
    public Sprite EventCandySprite;     //イベントキャンディのスプライト
    public Sprite EventGemSprite;       //イベントジェムのスプライト
    public Sprite TabOnSprite;          //タブ選択しているのスプライト
    public Sprite TabOffSprite;         //タブ選択していないのスプライト

    //API
    Api.TShopAPI tShopAPI;              //ショップとの通信
    Api.EventAPI EventAPI;              //イベントのAPI

    TShop[] shopItems;                      //非課金ショップ商品リスト
    /// <summary>
    /// Raised before each list request, and the callback compares it with its captured copy. For
    /// example, tapping tab 6 and then tab 8 sends requests 1 and 2; if reply 1 arrives later, 1 !=
    /// 2, so it is dropped.
    /// </summary>
    int listRequestSeq;                     //最新の商品リスト取得の番号
    /// <summary>
    /// Kept across rows: a row whose item_kind is not 5, 6, 8 or 9 keeps the previous row's sprite,
    /// or null if it is the first row.
    /// </summary>
    Sprite IconSprite;                  //アイコンのスプライト

    /// <summary>
    /// Runs once per object, so each API component is added a single time.
    /// </summary>
    void Awake()
    {
        tShopAPI = gameObject.AddComponent<Api.TShopAPI>();
        EventAPI = gameObject.AddComponent<Api.EventAPI>();
    }

    /// <summary>
    /// 画面が有効になった時の処理
    /// </summary>
    void OnEnable()
    {
        //キャンディ区分で開かれた時は、イベント種別に合わせて区分を切り替える
        if (ItemKind == int.Parse("6"))
        {
            // If no event is open, or the event is neither map nor talk, ItemKind stays 6 and the
            // candy list is shown.
            SetItemKindByEventType();
        }

        // The list is rebuilt from the server on every enable, so the counts reflect the current
        // data.
        InitScrollContents();
    }


    /// <summary>
    /// スクロールのセットアップ
    /// </summary>
    void InitScrollContents()
    {
        MiniLoading.SetActive(true);

        //アイコンとタブの表示を切り替える
        SetSpritesByItemKind();

        //所持数とヒントテキストをセットする
        SetHaveCount();

        //スクロールの子要素を一掃する
        RemoveScroll();

        //ショップの商品リストを取得
        int seq = ++listRequestSeq;
        tShopAPI.RequestAll(ItemKind, delegate (bool isSuccess, TShop[] shopItems_) {
            if (seq != listRequestSeq)
            {
                // A superseded reply is ignored even if it failed, so no error dialog appears for
                // it, and MiniLoading stays up for the newer request.
                return;
            }
            if (isSuccess)
            {
                // Stored in a field because the buy button listeners read items through it when
                // clicked.
                shopItems = shopItems_;

                MiniLoading.SetActive(false);

                Debug.Log("OKK");

                SetScrollView();
            }
            else
            {
                // On failure the loading indicator stays visible and the list stays empty.
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });

    }

    /**
	 * スクロールを一掃する
	 */
    private void RemoveScroll()
    {
        // Unity's Destroy takes effect at the end of the frame, so destroying children while
        // enumerating them does not change the enumeration.
        foreach (Transform childGameObject in ScrollContents.transform)
        {
            Destroy(childGameObject.gameObject);
        }
    }

    /**
	 * スクロールにビューをさす
	 */
    private void SetScrollView()
    {
        if (shopItems != null)
        {
            for (int num = 0; num < shopItems.Length; num++)
            {
                GameObject obj = Instantiate(ShopListNonProduct) as GameObject;

                //ポップアップで使うので親要素をscrollcontentsにしてある
                obj.transform.SetParent(ScrollContents.transform);

                //画面サイズが崩れるため
                obj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                // item_kind arrives as a string, so it is compared with string codes, unlike the
                // int ItemKind.
                if (shopItems[num].item_kind.Equals("5"))
                {
                    //アイテムアイコンの変更（チケットver）
                    IconSprite = TicketSprite;
                }
                else if (shopItems[num].item_kind.Equals("6"))
                {
                    //アイテムアイコン変更（キャンディver）
                    IconSprite = CandySprite;
                }
                else if (shopItems[num].item_kind.Equals("8"))
                {
                    //アイテムアイコン変更（イベントキャンディver）
                    IconSprite = EventCandySprite;
                }
                else if (shopItems[num].item_kind.Equals("9"))
                {
                    //アイテムアイコン変更（イベントジェムver）
                    IconSprite = EventGemSprite;
                }

                obj.transform.FindChild("Icon").GetComponent<Image>().sprite = IconSprite;

                //text updata
                obj.transform.FindChild("Title").GetComponent<Text>().text = shopItems[num].title + "×" + shopItems[num].amount;
                // coin is parsed to an int for price formatting; a non-numeric value throws here,
                // and the rows built so far remain.
                obj.transform.FindChild("Value").GetComponent<Text>().text = "×" + StringUtil.ConvertToPrice(int.Parse(shopItems[num].coin));
                // When the description is empty, Detail keeps the prefab's own text.
                if(StringUtil.isNotNullOrNotEmpty(shopItems[num].shop_description))
                {
                    obj.transform.FindChild("Detail").GetComponent<Text>().text = shopItems[num].shop_description;
                }

                //Event Listener
                int index = num; // closureなアイツ対策

                //交換確認ポップアップを表示する
                obj.transform.FindChild("BuyBtn").GetComponent<Button>().onClick.AddListener(delegate () {
                    // The confirmation text is built from the title, coin cost and amount, and the
                    // callback receives whether the user agreed.
                    PopupManager.instance.ShowSelect(shopItems[index].title + "交換", shopItems[index].coin + "コインを" + shopItems[index].title + "×" + shopItems[index].amount + "に交換しますか？", (isSuccess) => {
                        if (isSuccess)
                        {
                            // Compares whole-number coin counts on the client. For example, with
                            // 500 coins and a cost of 300 the item is bought; with 200 coins and a
                            // cost of 300 the coin purchase prompt opens instead.
                            if (int.Parse(Me.instance.getCoin()) >= int.Parse(shopItems[index].coin))
                            {
                                buyItem(shopItems[index]);
                            }
                            else
                            {
                                PopupManager.instance.ShowSelectBuyCoin();
                            }
                        }
                    });
                });
            }
        }
    }

    private void buyItem(TShop shopItem)
    {
        Debug.Log("shopId: " + shopItem.shop_id);
        // The blocking loading overlay stays up until the server's buy callback hides it.
        LoadingManager.Instance.ViewLoadingProcess();
        tShopAPI.RequestBuy(shopItem.shop_id, delegate (bool isSuccess) {
            LoadingManager.Instance.HiddenLoadingProcess();
            if (isSuccess)
            {
                //SE
                SoundEffectPlayer.Instance.PlayItemGet();
                PopupManager.instance.ShowAlert(shopItem.title + "交換完了", shopItem.title + "×" + shopItem.amount + "に交換しました。", "閉じる", (isSuccessAlert) => {
                    if (isSuccessAlert)
                    {
                        // Event items change the event's own counts, so the open event data is
                        // fetched again before the list is redrawn.
                        if (EventManager.Instance.IsOpen())
                        {
                            if (shopItem.item_kind.Equals("8") || shopItem.item_kind.Equals("9"))
                            {
                                LoadingManager.Instance.ViewLoadingProcess();
                                EventAPI.GetEvent(delegate (bool isEventSuccess, bool isEvent) {
                                    // If the event fetch fails or reports no event, the list is
                                    // not redrawn, but the overlay is still hidden below.
                                    if (isEventSuccess && isEvent)
                                    {
                                        EventManager.Instance.SetOpenEventData();
                                        InitScrollContents();
                                    }

                                    LoadingManager.Instance.HiddenLoadingProcess();
                                });
                            }
                            else
                            {
                                InitScrollContents();
                            }
                        }
                        else
                        {
                            InitScrollContents();
                        }
                    }
                });
            }
            else
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    /**
	 * ユーザーの所持コインと、選択中の区分の所持数をセットする
	 */
    private void SetHaveCount()
    {

        // Zero-pads to six digits, for example 1234 becomes "001234"; larger values print in full.
        CoinCount.text = string.Format("{0:000000}", int.Parse(Me.instance.getCoin()));

        //Event対応でint型に変更
        int ticket = int.Parse("5");
        int candy = int.Parse("6");
        int eventCandy = int.Parse("8");
        int eventGem = int.Parse("9");

        if (ItemKind == ticket)
        {
            ItemCount.text = string.Format("{0:000000}", int.Parse(Me.instance.getBuyTicket()));
            HintText.text = HINT_TICKET;
        }
        else if (ItemKind == candy)
        {
            ItemCount.text = string.Format("{0:000000}", int.Parse(Me.instance.getCandy()));
            HintText.text = HINT_CANDY;
        }
        else if (ItemKind == eventCandy)
        {
            // Event counts come from OpenEventData, so kinds 8 and 9 need open event data to be
            // loaded.
            ItemCount.text = string.Format("{0:000000}", int.Parse(EventManager.Instance.OpenEventData.event_candy));
            HintText.text = HINT_EVENT_CANDY;
        }
        else if (ItemKind == eventGem)
        {
            ItemCount.text = string.Format("{0:000000}", int.Parse(EventManager.Instance.OpenEventData.event_gem));
            // The gem hint is built here and appends the event's publish_end, formatted by
            // ConvertToDateTime, as the usage deadline.
            HintText.text = "ジェムを使ってイベントストーリーを開放することができます。\n（使用期限：" + StringUtil.ConvertToDateTime(EventManager.Instance.OpenEventData.publish_end) + "まで）";
        }
    }



    /// <summary>
    /// 開催中のイベント種別（マップ・トーク）に合わせて商品区分とイベントタブの文言を切り替える
    /// </summary>
    private void SetItemKindByEventType()
    {
        // With no open event, ItemKind and the tab label are left unchanged.
        if (EventManager.Instance.IsOpen())
        {
            // A map event selects gems (9) and a talk event selects event candy (8), and the event
            // tab's label is changed to match.
            if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
            {
                ItemKind = int.Parse("9");
                EventTab.transform.Find("Text").GetComponent<Text>().text = "ジェム";

            }
            else if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
            {
                ItemKind = int.Parse("8");
                EventTab.transform.Find("Text").GetComponent<Text>().text = "イベントキャンディ";

            }
        }
    }


    /// <summary>
    /// セットするスプライトたちをItemKindに合わせて設定する
    /// </summary>
    void SetSpritesByItemKind()
    {
        //int型に変更する
        int ticket = int.Parse("5");
        int candy = int.Parse("6");
        int eventCandy = int.Parse("8");
        int eventGem = int.Parse("9");

        //ここでショップのタブの表示の切り替え
        //イベント開催中でない時は、イベントタブは非表示になる
        if (ItemKind != ticket)
        {
            // Tabs are only handled for non-ticket kinds; for the ticket kind, the tab visibility
            // is left as it was.
            if (EventManager.Instance.IsOpen())
            {
                CandyTab.gameObject.SetActive(true);
                EventTab.gameObject.SetActive(true);
                // Event kinds highlight the event tab; candy highlights the candy tab.
                if (ItemKind == eventCandy || ItemKind == eventGem)
                {
                    CandyTab.sprite = TabOffSprite;
                    EventTab.sprite = TabOnSprite;
                }
                else
                {
                    CandyTab.sprite = TabOnSprite;
                    EventTab.sprite = TabOffSprite;
                }

                //イベント種別でタブのアイコンを切り替える
                if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
                {
                    // A map event shows the gem icon on the event tab; a talk event shows the
                    // event candy icon.
                    EventCandyTabIcon.SetActive(false);
                    EventGemTabIcon.SetActive(true);

                }
                else if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
                {
                    EventCandyTabIcon.SetActive(true);
                    EventGemTabIcon.SetActive(false);
                }
            }
            else
            {
                // With no event open, the event tab is hidden, and the candy tab's sprite is not
                // changed.
                CandyTab.gameObject.SetActive(true);
                EventTab.gameObject.SetActive(false);
            }

        }

        /*
		* 各区分で表示するアイコンを切り替える
		*/
        if (ItemKind == ticket)
        {
            // Any ItemKind other than the four codes leaves all four icons as they were.
            TicketIcon.SetActive(true);
            CandyIcon.SetActive(false);
            EventCandyIcon.SetActive(false);
            EventGemIcon.SetActive(false);
        }
        else if (ItemKind == candy)
        {
            TicketIcon.SetActive(false);
            CandyIcon.SetActive(true);
            EventCandyIcon.SetActive(false);
            EventGemIcon.SetActive(false);
        }
        else if (ItemKind == eventCandy)
        {
            TicketIcon.SetActive(false);
            CandyIcon.SetActive(false);
            EventCandyIcon.SetActive(true);
            EventGemIcon.SetActive(false);
        }
        else if (ItemKind == eventGem)
        {
            TicketIcon.SetActive(false);
            CandyIcon.SetActive(false);
            EventCandyIcon.SetActive(false);
            EventGemIcon.SetActive(true);
        }
    }



    /// <summary>
    /// 非課金ショップのタブを押した時
    /// </summary>
    /// <param name="itemKind">商品区分</param>
    public void OnClickTab(int itemKind)
    {
        // Called from tab buttons with the kind code, such as 5 or 6, followed by a full rebuild.
        ItemKind = itemKind;

        InitScrollContents();
    }

    /// <summary>
    /// Event対応で追記
    /// EventTabボタン用（イベント種別による項目区分）
    /// </summary>
    public void OnClickEventTab()
    {
        // The event tab works out its kind from the open event; if none applies, ItemKind keeps
        // its previous value.
        SetItemKindByEventType();
        InitScrollContents();
    }
}
