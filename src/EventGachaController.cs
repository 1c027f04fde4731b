/*
 * Drives the event gacha screen: on enable it fetches the gacha settings, the item catalogue and
 * the voice samples, enables the single and five-draw buttons from the returned flags, builds the
 * rotating main images and starts a looping voice-sample player. A draw runs tappedStartGacha,
 * then a confirmation popup, drawGacha, the server draw, DownloadDrawImage and startAnimation;
 * each tap on the animation then reveals the next drawn item, and the tap after the last one opens
 * the result popup. Closing that popup clears the shown results and calls GachaSetting again, so
 * prices, flags and badges show the new state. The fields gacha, drewItems, DrewSprites,
 * flagGachaType and itemIndex are shared across these steps, and IsPlayingGachaAnimation keeps
 * sample voices from playing while a draw is shown. A separate path lists the event items of one
 * kind and opens a detail popup for a tapped entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LitJson;

public class EventGachaController : MonoBehaviour
{
    /// <summary>
    /// Seconds each main image stays fully shown before GachaMainFadeSwitch fades it out and shows
    /// the next one.
    /// </summary>
    private const float FADE_TIME = 5.0F;
    /// <summary>
    /// Values of flagGachaType for a single draw and a five-draw; they are also sent to the draw
    /// request as the type string.
    /// </summary>
    private const int IS_ONE = 1;
    private const int IS_FIVE = 5;
    /// <summary>
    /// Value of the server flags is_draw and is_draw_five that enables the matching draw button.
    /// </summary>
    private const string PROPATY_CAN_DRAW = "1";

    #region Event Gacha Variables
    public GameObject GachaObj;
    public Button fiveGachaBtn;
    public Button SingleGachaButton;
    public Text FiveGachaPrice;
    public Text SingleGachaPrice;
    public GameObject GachaMain;
    public GameObject GachaMainImg;
    /// <summary>
    /// Set once the main images are built, so later GachaSetting calls (for example after closing a
    /// result popup) don't add a second set of images under GachaMain.
    /// </summary>
    private bool isShowMain;

    public GameObject SingleResultPopup;
    public Text SingleItemKindText;
    public Text SingleItemGetText;
    public Image SingleItemImg;
    public GameObject SingleCandyText;

    public GameObject FiveResultPopup;
    public Text FiveItemKindText;
    public Text FiveItemGetText;
    public GameObject FiveCandyText;
    public GameObject FiveItemList;

    public GameObject AvatarTab;
    public GameObject VoiceTab;
    public GameObject StampTab;

    public Image ItemDetailImg;
    public Text ItemDetailName;
    public Text ItemDetailDescription;

    public GameObject GachaItemList;

    public GameObject GachaAnime;
    /// <summary>
    /// The draw type chosen in tappedStartGacha; drawGacha, showResultPopup and
    /// tappedCloseResultPopup read it later, so it must not change while a draw is in progress.
    /// </summary>
    private int flagGachaType;

    public Image itemImage;
    /// <summary>
    /// Position of the next item to reveal in drewItems; startAnimation resets it to 0 and each
    /// tappedAnimation call advances it by one.
    /// </summary>
    private int itemIndex;
    private TEventItem[] drewItems;

    public GameObject GachaAvatorGrid;
    public GameObject GachaAvatorList;

    public GameObject GachaVoiceGrid;
    public GameObject GachaVoiceList;

    public GameObject GachaStampGrid;
    public GameObject GachaStampList;

    public Sprite Transparent;

    public Image ChibiCharaIcon;
    public Sprite ChibiCharaIconShishio;
    public Sprite ChibiCharaIconChitose;
    public Sprite ChibiCharaIconKyosuke;
    public Sprite ChibiCharaIconShiro;
    public Sprite ChibiCharaIconYuto;

    public GameObject SingleGachaBadge;
    public GameObject FiveGachaBadge;

    public ScrollSnapSelector2 ScrollSnap;

    /// <summary>
    /// Thumbnails for the current draw, stored at the same index as the matching entry in
    /// drewItems; a failed download leaves that slot null.
    /// </summary>
    public Sprite[] DrewSprites;

    public GachaBgColorChanger BgChanger;

    TEventGacha[] gacha;
    TEventItem[] allGachaItems;
    Api.ResRequest resRequest;
    Api.EventGachaAPI EventGachaAPI;
    #endregion

    #region Sample Voice
    public bool canPlay;
    public GameObject SampleVoiceBg;
    public Image SampleVoiceImg;
    public GameObject MiniLoading;
    public GameObject GaoTalkIcon;
    public GameObject CandyIcon1;
    public GameObject GemIcon1;
    public GameObject CandyIcon5;
    public GameObject GemIcon5;
    public Text ItemCount1;
    public Text ItemCount5;

    /// <summary>
    /// True from startAnimation until tappedCloseResultPopup ends; a sample whose asset bundle
    /// finishes loading while this is set is not shown or played.
    /// </summary>
    public bool IsPlayingGachaAnimation;
    /// <summary>
    /// Index of the current entry in EventGachaSamples; CountUpSample moves it forward and wraps it
    /// to 0.
    /// </summary>
    private int cnt;
    private TEventGachaSample[] EventGachaSamples;
    private Coroutine SampleVoiceCoroutine;
    private CachingLoadAssetBundle cachingLoadAssetBundle;
    #endregion

    void Awake()
    {
        // The helpers are added at runtime to this same GameObject; Unity runs Awake before
        // OnEnable, so they exist before GachaSetting first uses them.
        resRequest = gameObject.AddComponent<Api.ResRequest>();
        EventGachaAPI = gameObject.AddComponent<Api.EventGachaAPI>();
        cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
    }

    void OnEnable()
    {
        GachaSetting();
    }

    void OnDisable()
    {
        // Only the sample coroutine is stopped here; unlike StopSamplePlaying, VoicePlayer is not
        // told to stop.
        InitSampleVoiceSetting();
    }

    /// <summary>
    /// イベント設定の情報を取得.
    /// </summary>
    public void GachaSetting()
    {
        // Every draw control starts disabled and is turned back on only inside the settings
        // callback, so a failed request leaves both draw buttons unusable.
        fiveGachaBtn.interactable = false;
        SingleGachaButton.interactable = false;
        ChibiCharaIcon.GetComponent<Button>().interactable = false;
        SingleCandyText.SetActive(false);
        FiveCandyText.SetActive(false);
        if (EventManager.Instance.IsOpen())
        {
            BgChanger.SwitchOn();
            // Every field read below comes from this callback, so gacha[0] is assumed to exist
            // whenever the request succeeds.
            EventGachaAPI.RequestSetting((bool isSuccess, TEventGacha[] gacha_, TEventItem[] items_, TEventGachaSample[] eventGachaSamples_) =>
            {
                if (!isSuccess)
                {
                    return;
                }
                allGachaItems = items_;
                gacha = gacha_;
                EventGachaSamples = eventGachaSamples_;

                // The main images are downloaded only on the first successful settings load.
                if (!isShowMain)
                {
                    StartCoroutine(SetGachaMainImg(gacha[0]));
                }

                if (gacha[0].is_draw.Equals(PROPATY_CAN_DRAW))
                {
                    SingleGachaPrice.text = gacha[0].one_coin;
                    SingleGachaButton.interactable = true;
                    SingleCandyText.SetActive(true);
                    // Clearing the key while draws are possible lets the completion alert below
                    // appear again the next time the gacha runs out.
                    PlayerPrefs.DeleteKey("is_view_event_gacha_finished");
                    // one_coin and five_coin are parsed with int.Parse, so a non-numeric price
                    // from the server throws here.
                    SetGachaBadge(int.Parse(gacha[0].one_coin), int.Parse(gacha[0].five_coin));
                }
                else if (!PlayerPrefs.HasKey("is_view_event_gacha_finished"))
                {
                    PlayerPrefs.SetInt("is_view_event_gacha_finished", 1);
                    PopupManager.instance.ShowAlert("コンプリート！", "全てのアイテムをゲットしたため、\nイベントガチャは引けません。", "OK", (isSuccessAlert) => { });
                }

                if (gacha[0].is_draw_five.Equals(PROPATY_CAN_DRAW))
                {
                    FiveGachaPrice.text = gacha[0].five_coin;
                    fiveGachaBtn.interactable = true;
                    ChibiCharaIcon.GetComponent<Button>().interactable = true;
                    FiveCandyText.SetActive(true);
                }

                SetBonusItem();

                // The sample loop starts only when the scroll selector is on its first page.
                if (ScrollSnap.GetHorizontalIndex().Equals(0))
                {
                    SampleVoiceCoroutine = StartCoroutine(SetSample());
                }
            }
            );
        }
        else
        {
            gameObject.SetActive(false);
        }

        // Picks the chibi icon from the player's character id "1" to "5"; any other id leaves the
        // current sprite as it is. This runs whether or not the event is open.
        if (Me.instance.getCharaId().Equals("1"))
        {
            ChibiCharaIcon.sprite = ChibiCharaIconShishio;
        }
        else if (Me.instance.getCharaId().Equals("2"))
        {
            ChibiCharaIcon.sprite = ChibiCharaIconChitose;
        }
        else if (Me.instance.getCharaId().Equals("3"))
        {
            ChibiCharaIcon.sprite = ChibiCharaIconKyosuke;
        }
        else if (Me.instance.getCharaId().Equals("4"))
        {
            ChibiCharaIcon.sprite = ChibiCharaIconShiro;
        }
        else if (Me.instance.getCharaId().Equals("5"))
        {
            ChibiCharaIcon.sprite = ChibiCharaIconYuto;
        }
    }

    /// <summary>
    /// 開催中イベントのタイプから,
    /// 引いた場合のボーナスアイテム表示を変更する
    /// </summary>
    void SetBonusItem()
    {
        // Map events show gem bonuses (50 for a single draw, 300 for five) and talk events show
        // candy bonuses (1 and 10); for any other event type the icons and counts keep their
        // previous state.
        if (EventManager.Instance.IsOpen())
        {
            if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
            {
                CandyIcon1.SetActive(false);
                CandyIcon5.SetActive(false);
                GemIcon1.SetActive(true);
                GemIcon5.SetActive(true);

                ItemCount1.text = "50";
                ItemCount5.text = "300";
            }
            else if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
            {
                CandyIcon1.SetActive(true);
                CandyIcon5.SetActive(true);
                GemIcon1.SetActive(false);
                GemIcon5.SetActive(false);

                ItemCount1.text = "1";
                ItemCount5.text = "10";
            }
        }
    }

    #region 声優サンプル流し
    /// <summary>
    /// サンプル音声をAssetBundleからDLして流す
    /// </summary>
    /// <returns>The sample.</returns>
    private IEnumerator SetSample()
    {
        // Runs one sample: loads its image, then its audio bundle, plays the clip, waits out the
        // clip length plus one second, advances cnt and starts itself again, so samples loop in
        // order until the coroutine is stopped.
        if(EventGachaSamples != null)
        {
            string sampleFileName = EventGachaSamples[cnt].file_name + "_sample";
            int version = int.Parse(EventGachaSamples[cnt].version);
            // Stays 0 until the bundle callback sets it to the clip length; if either load fails
            // or a gacha animation is playing, it stays 0 and the loop below keeps waiting on this
            // sample until the coroutine is stopped.
            float wait = 0.0f;
            MiniLoading.SetActive(true);
            SampleVoiceImg.gameObject.SetActive(false);
            resRequest.GetEventGachaSampleImage(EventGachaSamples[cnt].event_gacha_sample_id + ".png",
            EventManager.Instance.OpenEventData.event_master_id,
            (bool isSuccess, Sprite sp) =>
            {
                if (isSuccess)
                {
                    // The bundle name is the sample file name plus "_sample", and the server-given
                    // version number goes to the caching loader together with it.
                    cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/voice/" + sampleFileName, sampleFileName, version,
                        (bool isABSuccess, AssetBundle bundle) =>
                    {
                        if (isABSuccess && !IsPlayingGachaAnimation)
                        {
                            SampleVoiceBg.SetActive(true);
                            MiniLoading.SetActive(false);
                            SampleVoiceImg.gameObject.SetActive(true);
                            SampleVoiceImg.sprite = sp;
                            AudioClip sound = bundle.LoadAsset<AudioClip>(sampleFileName);
                            VoicePlayer.instance.PlayVoice(sound);
                            wait = sound.length;
                            SampleVoiceImg.GetComponent<Animator>().SetTrigger("Play");
                            // Clearing the captured locals drops the lambda's references to the
                            // sprite and bundle once they have been used.
                            sp = null;
                            bundle = null;
                        }
                    });
                }
            });

            // An episode_talk_id of "0" means the sample has no linked talk episode, so the talk
            // icon is hidden.
            if (!EventGachaSamples[cnt].episode_talk_id.Equals("0"))
            {
                GaoTalkIcon.SetActive(true);
            }
            else
            {
                GaoTalkIcon.SetActive(false);
            }

            while (wait <= 0.0f)
            {
                yield return null;
            }

            // Example: a 4.5 second clip waits 5.5 seconds before the next sample starts.
            yield return new WaitForSeconds(wait + 1);
            //流し終わったらカウントしていき、同じ画像を連続で流さないようにする
            CountUpSample();
            SampleVoiceCoroutine = StartCoroutine(SetSample());
        }
        else
        {
            SampleVoiceBg.SetActive(false);
        }

    }

    /// <summary>
    /// 声優サンプルタップしたら
    /// </summary>
    public void OnClickSample()
    {
        // On a tap while a sample is running, the index moves to the next sample before the
        // restart, so the tapped sample is not replayed; with no running coroutine the current
        // index is played again.
        if (SampleVoiceCoroutine != null)
        {
            CountUpSample();
            StopCoroutine(SampleVoiceCoroutine);
        }
        SampleVoiceCoroutine = StartCoroutine(SetSample());
    }

    /// <summary>
    /// サンプル声優をカウントアップ
    /// </summary>
    private void CountUpSample()
    {
        // Wraps around the sample list: with 3 samples cnt goes 0, 1, 2, 0.
        if (cnt >= EventGachaSamples.Length - 1)
        {
            cnt = 0;
        }
        else
        {
            ++cnt;
        }
    }

    /// <summary>
    /// サンプルのコルーチンを止めて音声を止める
    /// </summary>
    public void StopSamplePlaying()
    {
        // Stops the loop and also silences any clip already playing; it is used before a draw
        // animation and before opening the web info page.
        if (SampleVoiceCoroutine != null)
        {
            StopCoroutine(SampleVoiceCoroutine);
        }
        SampleVoiceCoroutine = null;
        VoicePlayer.instance.StopVoice();
    }

    /// <summary>
    /// コルーチンと画像を初期状態に戻す処理
    /// </summary>
    public void InitSampleVoiceSetting()
    {
        if (SampleVoiceCoroutine != null)
        {
            StopCoroutine(SampleVoiceCoroutine);
        }
        SampleVoiceCoroutine = null;
    }
    #endregion

    /// <summary>
    /// イベント表紙ファイルを取得して，メインの背景画像を作る
    /// </summary>
    /// <returns>The gacha main image list.</returns>
    /// <param name="gachaInfo">Gacha info.</param>
    private IEnumerator SetGachaMainImg(TEventGacha gachaInfo)
    {
        // file_name is a comma-separated list of image names, each fetched as name plus ".png";
        // for example "a,b" yields two images that alternate with a fade.
        if (gachaInfo.file_name != null)
        {
            string[] fileList = gachaInfo.file_name.Split(',');

            bool isDownloading = false;
            GameObject[] gachaMainImgList = new GameObject[fileList.Length];

            if (fileList.Length > 0)
            {
                for (int i = 0; i < fileList.Length; i++)
                {
                    // Images are downloaded one at a time: the loop waits below until the callback
                    // clears isDownloading, so i still holds the current index when the callback
                    // stores into gachaMainImgList[i].
                    isDownloading = true;
                    resRequest.GetEventGachaMainImage(fileList[i] + ".png",
                    EventManager.Instance.OpenEventData.event_master_id,
                    (bool isSuccess, Sprite sp) =>
                    {

                        if (isSuccess)
                        {
                            // Each image is a copy of the GachaMainImg template, parented under
                            // GachaMain at the origin with scale 1, hidden, and moved to the first
                            // sibling so it draws behind the earlier ones.
                            gachaMainImgList[i] = Instantiate(GachaMainImg);
                            gachaMainImgList[i].transform.SetParent(GachaMain.transform);
                            gachaMainImgList[i].transform.GetComponent<RectTransform>().localPosition = new Vector2(0, 0);
                            gachaMainImgList[i].transform.GetComponent<RectTransform>().localScale = new Vector2(1, 1);
                            gachaMainImgList[i].GetComponent<Image>().sprite = sp;
                            gachaMainImgList[i].SetActive(false);
                            gachaMainImgList[i].transform.SetAsFirstSibling();
                            isDownloading = false;
                            sp = null;
                        }
                    });


                    while (isDownloading)
                    {
                        yield return null;
                    }
                }
            }
            //2枚以上ある場合はフェードイン・フェードアウト
            if (gachaMainImgList.Length > 1)
            {
                Debug.Log(gachaMainImgList.Length);
                StartCoroutine(GachaMainFadeSwitch(gachaMainImgList));
                isShowMain = true;
            }
            else
            {
                gachaMainImgList[0].SetActive(true);
                isShowMain = true;
            }
        }
        else
        {
            // A missing file_name is treated as a network error.
            PopupManager.instance.ShowNetWorkErrDialog();
        }
        yield return null;
    }

    /// <summary>
    /// Declared inside the class, so Action in this class means this parameterless callback type
    /// and not System.Action.
    /// </summary>
    public delegate void Action();

    /// <summary>
    /// ガチャのメイン画像を切り替え
    /// </summary>
    /// <returns>The main fade process.</returns>
    /// <param name="gachaMainImgList">Gacha main image list.</param>
    private IEnumerator GachaMainFadeSwitch(GameObject[] gachaMainImgList)
    {
        int index = 0;
        bool turn = false;
        float timer = 0.0f;
        GameObject ex = null;
        //はじめの背景をアクティブに
        gachaMainImgList[index].SetActive(true);
        // The rotation lasts only while GachaObj is active; once it is inactive the coroutine
        // ends.
        while (GachaObj.activeSelf)
        {
            timer += Time.deltaTime;
            //画像が切り替わる時間になったらフェードイン・フェードアウト
            if (timer > FADE_TIME)
            {
                timer = 0.0f;
                ex = gachaMainImgList[index];
                StartCoroutine(DoLerpAlphaScale(ex.GetComponent<CanvasGroup>(), 1f, 0f, 1f, (() =>
                {
                    // After the fade the old image is hidden, its alpha reset to 1 for its next
                    // turn, and it is sent to the back of the sibling order.
                    ex.SetActive(false);
                    ex.GetComponent<CanvasGroup>().alpha = 1;
                    ex.transform.SetAsFirstSibling();
                })));

                index += 1;
                // Wraps to the first image after the last: with 3 images the index goes 0, 1, 2,
                // 0.
                if (index > gachaMainImgList.Length - 1)
                {
                    index = 0;
                    turn = true;
                }
                gachaMainImgList[index].SetActive(true);
            }
            yield return null;
        }
    }

    /// <summary>
    /// アニメーションする制御を行う
    /// </summary>
    /// <param name="c">CanvesGroup.</param>
    /// <param name="fromAlpha">From alpha.</param>
    /// <param name="toAlpha">To alpha.</param>
    /// <param name="time">Time.</param>
    /// <param name="callback">Callback.</param>
    private IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float time, Action callback)
    {
        float timer = 0f;
        c.gameObject.SetActive(true);
        c.alpha = fromAlpha;
        // Alpha follows timer / time; for example with time 1 and alpha going from 1 to 0, it is
        // 0.5 about half a second in. The loop stops once timer passes time.
        while (timer <= time)
        {
            timer += Time.deltaTime;

            c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
            yield return null;
        }
        // Sets the exact end value, because the last step of the loop may leave alpha slightly
        // short of toAlpha.
        c.alpha = toAlpha;
        if (callback != null)
        {
            callback();
        }

    }

    /// <summary>
    /// Badges show how many draws the current coin balance pays for, capped at a "99+" label.
    /// Example: 250 coins with prices 30 and 150 gives 8 and 1; the five-draw badge is checked only
    /// when a single draw is affordable.
    /// </summary>
    void SetGachaBadge(int oneCoin, int fiveCoin)
    {

        if (int.Parse(Me.instance.getCoin()) >= oneCoin)
        {
            SingleGachaBadge.SetActive(true);
            int num = int.Parse(Me.instance.getCoin()) / oneCoin;
            if (num > 99)
            {
                SingleGachaBadge.transform.FindChild("NumText").GetComponent<Text>().text = "<size=40>99+</size>";
            }
            else
            {
                SingleGachaBadge.transform.FindChild("NumText").GetComponent<Text>().text = string.Empty + num;
            }

            if (int.Parse(Me.instance.getCoin()) >= fiveCoin)
            {
                FiveGachaBadge.SetActive(true);
                int num2 = int.Parse(Me.instance.getCoin()) / fiveCoin;
                if (num2 > 99)
                {
                    FiveGachaBadge.transform.FindChild("NumText").GetComponent<Text>().text = "<size=40>99+</size>";
                }
                else
                {
                    FiveGachaBadge.transform.FindChild("NumText").GetComponent<Text>().text = string.Empty + num2;
                }

            }
            else
            {
                FiveGachaBadge.SetActive(false);
            }

        }
        else
        {
            SingleGachaBadge.SetActive(false);
            FiveGachaBadge.SetActive(false);
        }

    }

    /// <summary>
    /// ガチャを引くみるボタンをタップした時の処理. ガチャタイプはここで決定.
    /// </summary>
    /// <param name="gachaType">ガチャの種類</param>
    public void tappedStartGacha(int gachaType)
    {
        // The reveal image is cleared before the confirmation popup so nothing from the last draw
        // shows when the animation starts.
        itemImage.sprite = Transparent;
        flagGachaType = gachaType;
        if (flagGachaType == IS_ONE)
        {
            PopupManager.instance.ShowSelect("イベントガチャ", gacha[0].one_coin + "コイン消費してイベントガチャを引きます。\nよろしいですか？", "閉じる", "ガチャを引く", (bool isSuccess) =>
            {
                if (isSuccess)
                {
                    drawGacha(int.Parse(gacha[0].one_coin));
                }
            });
        }
        else if (flagGachaType == IS_FIVE)
        {
            // When is_draw_my_chara is not "1", the five-draw confirmation warns that every item
            // for the selected character is already owned; both branches draw at the five-draw
            // price.
            if (gacha[0].is_draw_my_chara == "1")
            {
                PopupManager.instance.ShowSelect("５連イベントガチャ", gacha[0].five_coin + "コイン消費して5連イベントガチャを引きます。\nよろしいですか？", "閉じる", "ガチャを引く", (bool isSuccess) =>
                {
                    if (isSuccess)
                    {
                        drawGacha(int.Parse(gacha[0].five_coin));
                    }
                });
            }
            else
            {
                PopupManager.instance.ShowSelect("５連イベントガチャ", "選択中のキャラクターのアイテムは全て入手していますがよろしいですか？", "閉じる", "ガチャを引く", (bool isSuccess) =>
                {
                    if (isSuccess)
                    {
                        drawGacha(int.Parse(gacha[0].five_coin));
                    }
                });
            }
        }
    }

    /// <summary>
    /// ガチャを引くAPIにコイン使用の確認1
    /// </summary>
    /// <param name="neededCoin">Needed coin.</param>
    private void drawGacha(int neededCoin)
    {
        // The coin check uses the locally known balance before any request is sent; too few coins
        // opens the coin purchase prompt.
        if (int.Parse(Me.instance.getCoin()) >= neededCoin)
        {
            // The loading overlay shown here stays up through the image downloads and is hidden in
            // startAnimation, or right away if the draw request fails.
            LoadingManager.Instance.ViewLoadingProcess();
            // On success the draw result is used as returned.
            EventGachaAPI.RequestDraw(flagGachaType.ToString(), (bool isSuccess, TEventItem[] items) =>
            {
                if (!isSuccess)
                {
                    LoadingManager.Instance.HiddenLoadingProcess();
                    PopupManager.instance.ShowNetWorkErrDialog();
                    return;
                }
                drewItems = items;
                // After a successful draw this clears beginner mission "6" and refreshes the
                // MyPage gacha badge if a MyPage controller exists.
                UserStatusManager.instance.ClearBeginnerMisson("6");
                if (MypageController.Instance != null)
                {
                    MypageController.Instance.SetGachaBadge();
                }
                StartCoroutine(DownloadDrawImage());
            });
        }
        else
        {
            PopupManager.instance.ShowSelectBuyCoin();
        }
    }

    /// <summary>
    /// 引いたアイテムの画像を取得してアニメーションを開始
    /// </summary>
    /// <returns>The draw image.</returns>
    private IEnumerator DownloadDrawImage()
    {
        // Thumbnails download one at a time; each wait below ends when the callback runs, success
        // or not, so i still matches the slot being filled.
        DrewSprites = new Sprite[drewItems.Length];
        for (int i = 0;i < drewItems.Length; i++)
        {
            bool isDownloading = true;

            //アイテム画像を取ってくる
            resRequest.GetEventItemThumbnailImage(drewItems[i].file_name +".png",
            EventManager.Instance.OpenEventData.event_master_id,
            (bool isResRSuccess, Sprite sp) =>
            {
                if (isResRSuccess)
                {
                    DrewSprites[i] = sp;
                    sp = null;
                }
                isDownloading = false;
            });

            // If a thumbnail fails to load, its slot stays empty and the reveal still starts.
            while (isDownloading)
            {
                yield return null;
            }
        }
        // The sample voice is stopped before the reveal begins, so a sample and the draw animation
        // don't play together.
        StopSamplePlaying();
        startAnimation();
    }

    /// <summary>
    /// ガチャアニメーションを開始.
    /// </summary>
    private void startAnimation()
    {
        // Setting this flag keeps any sample callback still in flight from showing or playing.
        IsPlayingGachaAnimation = true;
        itemIndex = 0;
        LoadingManager.Instance.HiddenLoadingProcess();
        GachaAnime.SetActive(true);
        GachaAnime.GetComponent<Animator>().SetTrigger("startGachaAnime");
    }

    /// <summary>
    /// ガチャアニメーションのボタンをタップした時の処理.
    /// </summary>
    public void tappedAnimation()
    {
        // With 5 drawn items, taps 1 to 5 reveal items 0 to 4, and the sixth tap plays the finish
        // animation and opens the result popup.
        if (itemIndex < drewItems.Length)
        {
            StartCoroutine(WaitForAnimationFinish());
            GachaAnime.GetComponent<Animator>().SetTrigger("startGachaItemGet");
            // getThumbNail reads DrewSprites[itemIndex], so it must run before itemIndex is
            // advanced.
            getThumbNail();
            itemIndex += 1;
        }
        else
        {
            GachaAnime.GetComponent<Animator>().SetTrigger("finish");
            StartCoroutine(HideGachaAnimeDelay());
            showResultPopup();
        }
    }

    /// <summary>
    /// アニメーション中の1秒間、画面のタップを抑止する
    /// </summary>
    /// <returns>The for animation finish.</returns>
    private IEnumerator WaitForAnimationFinish()
    {
        GachaAnime.GetComponent<Button>().interactable = false;
        yield return new WaitForSeconds(1.0f);
        GachaAnime.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// ガチャアニメーションが最後まで行ったら再生を抑止して画像をnullに。
    /// </summary>
    /// <returns>The gacha anime delay.</returns>
    private IEnumerator HideGachaAnimeDelay()
    {
        // The short delay lets the finish trigger start before the animation object is hidden and
        // its image cleared.
        yield return new WaitForSeconds(0.2f);
        itemImage.sprite = null;
        GachaAnime.SetActive(false);
    }

    /// <summary>
    /// 現在のアイテム画像をアニメーションに表示する.
    /// </summary>
    public void getThumbNail()
    {
        itemImage.sprite = DrewSprites[itemIndex];
    }

    /// <summary>
    /// ガチャ結果を表示するポップアップを開く.
    /// </summary>
    private void showResultPopup()
    {
        LoadingManager.Instance.ViewLoadingProcess();
        // A single draw shows drewItems[0]; a five-draw fills one image per child of FiveItemList,
        // using the draw result at the same index.
        if (flagGachaType == IS_ONE)
        {
            SingleItemGetText.text = drewItems[0].title + "\nをゲットしたよ！";
            SingleItemKindText.text = ResultItemKind(drewItems[0].item_kind);
            SingleItemImg.sprite = DrewSprites[0];
            FindObjectOfType<EventGachaPopupController>().ShowItemGetSinglePopup();
            LoadingManager.Instance.HiddenLoadingProcess();
            FabricUtil.OnDrawEventGachaOne();
        }
        else if (flagGachaType == IS_FIVE)
        {
            string SixItemKind = string.Empty;

            GameObject[] FiveItemImgs;
            List<GameObject> go = new List<GameObject>();
            go = GetAllChildObjects.GetAll(FiveItemList);
            FiveItemImgs = new GameObject[go.Count];
            // Reading drewItems[i] and DrewSprites[i] here requires at least as many drawn items
            // as FiveItemList has children.
            for (int i = 0; i < go.Count; i++)
            {
                int num = i;
                if (num == 0)
                {
                    // Titles are added with +=, so this text relies on tappedCloseResultPopup
                    // clearing it before the next five-draw.
                    FiveItemGetText.text += "・" + drewItems[i].title;
                }
                else
                {
                    FiveItemGetText.text += "\n・" + drewItems[i].title;
                }

                if (i > 0)
                {
                    // Builds a comma-separated kind list such as "2,3,2" for ResultItemKind.
                    SixItemKind += "," + drewItems[i].item_kind;
                }
                else
                {
                    SixItemKind += drewItems[i].item_kind;
                }

                FiveItemImgs[num] = go[num].gameObject.transform.GetComponent<Image>().gameObject;
                FiveItemImgs[num].GetComponent<Image>().sprite = DrewSprites[i];
                FindObjectOfType<EventGachaPopupController>().ShowItemGetFivePopup();
                LoadingManager.Instance.HiddenLoadingProcess();
            }
            FiveItemKindText.text = ResultItemKind(SixItemKind);
            FabricUtil.OnDrawEventGachaFive();
        }
    }

    /// <summary>
    /// ガチャ結果テキストの生成.
    /// </summary>
    /// <returns>ガチャ結果テキスト</returns>
    /// <param name="kind">Kind.</param>
    private string ResultItemKind(string kind)
    {
        // Turns a comma-separated list of kind codes into a label that lists each known kind once,
        // in first-seen order, joined by "・". Example: "2,3,2" gives アバター at j=0, ・ボイス at j=1, and
        // the repeated "2" is skipped, so the result is アバター・ボイスゲット！. Unknown codes add nothing.
        string[] item_kinds = kind.Split(',');
        //ガチャ結果表記
        //アバター、ボイス、スタンプ、壁紙
        string resultKindText = string.Empty;
        //2
        bool isSameResultAvator = false;
        //3
        bool isSameResultVoice = false;
        //4
        bool isSameResultStamp = false;
        //11 会話スタンプ
        bool issameToku = false;
        //10 壁紙
        bool issameWall = false;

        Debug.Log(item_kinds.Length);
        for (int j = 0; j < item_kinds.Length; j++)
        {
            switch (item_kinds[j])
            {
                case "2":
                    if (!isSameResultAvator)
                    {
                        if(j > 0)
                        {
                            resultKindText += "・";
                        }
                        resultKindText += "アバター";
                        isSameResultAvator = true;
                    }
                    break;
                case "3":
                    if (!isSameResultVoice)
                    {
                        if (j > 0)
                        {
                            resultKindText += "・";
                        }
                        resultKindText += "ボイス";
                        isSameResultVoice = true;
                    }
                    break;
                case "4":
                    if (!isSameResultStamp)
                    {
                        if (j > 0)
                        {
                            resultKindText += "・";
                        }
                        resultKindText += "スタンプ";
                        isSameResultStamp = true;
                    }
                    break;
                case "11":
                    if (!issameToku)
                    {
                        if (j > 0)
                        {
                            resultKindText += "・";
                        }
                        resultKindText += "会話スタンプ";
                        issameToku = true;
                    }
                    break;

                case "10":
                    if (!issameWall)
                    {
                        if (j > 0)
                        {
                            resultKindText += "・";
                        }
                        resultKindText += "壁紙";
                        issameWall = true;
                    }
                    break;
                default:
                    break;
            }
        }
        return resultKindText + "ゲット！";
    }

    /// <summary>
    /// ガチャ結果ポップアップを閉じる.
    /// </summary>
    public void tappedCloseResultPopup()
    {

        // Clears the result shown for the draw type just used, then refreshes badges and calls
        // GachaSetting again so buttons, prices and flags match the server after the draw.
        if (flagGachaType == IS_ONE)
        {
            SingleItemImg.sprite = Transparent;
            FindObjectOfType<EventGachaPopupController>().HideItemGetSinglePopup();
        }
        else if (flagGachaType == IS_FIVE)
        {
            FiveResultPopup.SetActive(true);
            FiveItemGetText.text = string.Empty;
            List<GameObject> go = new List<GameObject>();
            go = GetAllChildObjects.GetAll(FiveItemList);
            for (int i = 0; i < go.Count; i++)
            {
                int num = i;
                // Each five-draw slot goes back to the Transparent sprite so old results don't
                // show next time.
                go[num].gameObject.transform.GetComponent<Image>().sprite = Transparent;
            }
            FindObjectOfType<EventGachaPopupController>().HideItemGetFivePopup();
        }

        DrewSprites = null;

        UserStatusManager.instance.setBadges();

        GachaSetting();

        AppUtil.ReleaseMemory();

        // Cleared last, after GachaSetting has started a fresh settings request, so samples can
        // play again.
        IsPlayingGachaAnimation = false;
    }

    /// <summary>
    /// ガチャアニメーション中 画面抑止時にアニメーションする表示を一つだけにしておく
    /// </summary>
    public void changeDefaultText()
    {
        Debug.Log("ここにきて");
        // Hides the child "Item/Talk" and shows "Item/Talk (1)" in its place.
        GachaAnime.transform.FindChild("Item/Talk").gameObject.SetActive(false);
        GachaAnime.transform.FindChild("Item/Talk (1)").gameObject.SetActive(true);
    }

    /// <summary>
    /// Empties all three item grids and hides every tab; Unity's Destroy takes effect at the end of
    /// the frame, so the old children are still attached while new entries are added in the same
    /// frame.
    /// </summary>
    public void destroyPopupChild()
    {
        foreach (Transform current in GachaAvatorGrid.transform)
        {
            Destroy(current.gameObject);
        }
        foreach (Transform current in GachaVoiceGrid.transform)
        {
            Destroy(current.gameObject);
        }
        foreach (Transform current in GachaStampGrid.transform)
        {
            Destroy(current.gameObject);
        }
        AvatarTab.SetActive(false);
        VoiceTab.SetActive(false);
        StampTab.SetActive(false);

    }

    /// <summary>
    /// Lists every catalogue item whose item_kind equals itemKind. "2", "3" and "4" choose the
    /// avatar, voice and stamp tabs; any other value uses the avatar tab and grid but still filters
    /// by the given kind.
    /// </summary>
    public void tappedShowGachaItemList(string itemKind)
    {
        // The loading overlay is shown and hidden only when the list popup is not open yet;
        // switching tabs inside an open list skips both.
        if (!GachaItemList.activeSelf)
        {
            LoadingManager.Instance.ViewLoadingProcess();
        }

        destroyPopupChild();

        GameObject tab;
        GameObject parent;
        if (itemKind.Equals("2"))
        {
            AvatarTab.SetActive(true);
            tab = GachaAvatorGrid;
            parent = GachaAvatorList;
        }
        else if (itemKind.Equals("3"))
        {
            VoiceTab.SetActive(true);
            tab = GachaVoiceGrid;
            parent = GachaVoiceList;
        }
        else if (itemKind.Equals("4"))
        {
            StampTab.SetActive(true);
            tab = GachaStampGrid;
            parent = GachaStampList;
        }
        else
        {
            AvatarTab.SetActive(true);
            tab = GachaAvatorGrid;
            parent = GachaAvatorList;
        }

        for(int i = 0; i < allGachaItems.Length; i++)
        {
            if (allGachaItems[i].item_kind.Equals(itemKind))
            {
                GameObject itemlistObj = Instantiate(parent);
                itemlistObj.transform.FindChild("Text").GetComponent<Text>().text = allGachaItems[i].title;

               // An episode_talk_id of "0" means no linked talk, so the MSG marker is hidden.
               if (!allGachaItems[i].episode_talk_id.Equals("0"))
               {
                   itemlistObj.transform.FindChild("MSG").gameObject.SetActive(true);
               }
               else
               {
                   itemlistObj.transform.FindChild("MSG").gameObject.SetActive(false);
               }

                //アイテム一覧にアイテムを入れる
                itemlistObj.transform.SetParent(tab.transform);
                itemlistObj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                //アイテム一覧のアイテムをタップしたとき（共通）
                int index = i;
                itemlistObj.GetComponent<Button>().onClick.AddListener(
                    () =>
                {
                  LoadingManager.Instance.ViewLoadingProcess();
                  resRequest.GetEventItemThumbnailImage(allGachaItems[index].file_name + ".png",
                  EventManager.Instance.OpenEventData.event_master_id,
                  (bool isSuccess, Sprite sp) =>
                  {
                      ItemDetailImg.sprite = sp;
                      ItemDetailName.text = allGachaItems[index].title;
                        string descriptionText = string.Empty;
                        // Voice items (kind "3") show their voice_text, and all other kinds show
                        // their description.
                        if (allGachaItems[index].item_kind.Equals("3"))
                      {
                          descriptionText = allGachaItems[index].voice_text;
                      }
                      else
                      {
                          descriptionText = allGachaItems[index].description;
                      }
                        ItemDetailDescription.text = ItemDetailDescription.GetComponent<HyphenationJpn>().doHyphenationJpn(descriptionText);
                      FindObjectOfType<EventGachaPopupController>().ShowItemDetailPopup();
                      sp = null;
                      LoadingManager.Instance.HiddenLoadingProcess();
                  });

                });

                //ゲットしたアイテムに対してへんしんボタンの処理を作る
                if (allGachaItems[i].has_get.Equals("1"))
                {
                    itemlistObj.transform.FindChild("Get").gameObject.SetActive(true);
                    itemlistObj.transform.FindChild("Get").GetComponent<Button>().onClick.AddListener(
                        () =>
                    {
                        LoadingManager.Instance.ViewLoadingProcess();
                        resRequest.GetEventItemThumbnailImage(allGachaItems[index].file_name + ".png",
                        EventManager.Instance.OpenEventData.event_master_id,
                        (bool isSuccess, Sprite sp) =>
                        {
                            ItemDetailImg.sprite = sp;
                            ItemDetailName.text = allGachaItems[index].title;
                            string descriptionText = string.Empty;
                            if (allGachaItems[index].item_kind.Equals("3"))
                            {
                                descriptionText = allGachaItems[index].voice_text;
                            }
                            else
                            {
                                descriptionText = allGachaItems[index].description;
                            }
                            ItemDetailDescription.text = ItemDetailDescription.GetComponent<HyphenationJpn>().doHyphenationJpn(descriptionText);
                            FindObjectOfType<EventGachaPopupController>().ShowItemDetailPopup();
                            sp = null;
                            LoadingManager.Instance.HiddenLoadingProcess();
                        });

                    });
                }
            }
        }

        if (!GachaItemList.activeSelf)
        {
            LoadingManager.Instance.HiddenLoadingProcess();
            FindObjectOfType<EventGachaPopupController>().ShowGachaItemListPopup();
            SoundEffectPlayer.Instance.PlayPopupOpen();
        }
    }

    public void closeItemDetailPopup()
    {
        // Resets the detail image so the previous item's picture doesn't flash up when the next
        // detail opens.
        ItemDetailImg.sprite = Transparent;
    }

    public void tappedCloseGachaItemList()
    {
        FindObjectOfType<EventGachaPopupController>().HideGachaItemListPopup();
    }

    /// <summary>
    /// ガチャ詳細ページを開く
    /// </summary>
    public void OnClickShowWebEventGachaInfo()
    {
        StopSamplePlaying();
        // The info page opens with the player's uuid and event=1 as query parameters; sample
        // playback is stopped first.
        CommonPopupManager.instance.viewWebInformationPopup("http://game.example/gacha_info?uuid=" + Me.instance.getUuId() + "&event=1");
    }
}
