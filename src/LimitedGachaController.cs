/*
 * Runs a limited-time gacha screen: on enable it asks LimitedGachaAPI for the current gacha, its
 * full item list and its voice samples, enables the single and five-draw buttons according to the
 * returned flags, builds a rotating banner from downloaded images and starts a looping
 * sample-voice player. A draw goes from tappedStartGacha (confirmation) to drawGacha (coin check
 * and RequestDraw), then DownloadDrawImage (thumbnails into DrewSprites), startAnimation, repeated
 * tappedAnimation taps, showResultPopup and finally tappedCloseResultPopup, which resets the
 * popups and calls GachaSetting again. The methods share state through fields rather than
 * parameters: gacha[0] holds prices and flags, drewItems and DrewSprites are parallel arrays
 * indexed by itemIndex, flagGachaType picks the single or five-item path, and cnt walks
 * GachaSamples. The item-list popup is rebuilt from allGachaItems on each tab tap by cloning a
 * template button per matching item kind.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LitJson;

using Api;

using UnityEngine.UI;



/// <summary>
/// Most references are assigned in the inspector; only the request, API and asset-bundle components
/// are created in code, in Awake.
/// </summary>
public class LimitedGachaController : MonoBehaviour
{
    /// <summary>
    /// Seconds each banner image stays up in GachaMainFadeSwitch before the next one is switched
    /// in; the fade-out itself runs for 1 second on top of this.
    /// </summary>
    private const float FADE_TIME = 5.0f;

    public GameObject GachaObj;
	//通常ガチャボタン
	public Button fiveGachaBtn, SingleGachaButton;
	//ガチャ値段表示
	public Text FiveGachaPrice, SingleGachaPrice;
	//　期間限定ガチャのMOJI　
	public GameObject GachaMain;
	public GameObject GachaMainImg;
    /// <summary>
    /// Set true once SetGachaMainImg has built the banner; GachaSetting runs on every enable and
    /// after every result popup, and this flag stops it from instantiating the banner images again.
    /// Nothing in this class sets it back to false.
    /// </summary>
    private bool isShowMain;

	//SingleGachaReslutPopUp
	public GameObject SingleResultPopup ;
	//一匹ゲットしたら、"をゲットしたよ！"を表示するために　
	public Text SingleItemKindText, SingleItemGetText;
	//引いたGItemのImg
	public Image SingleItemImg;
	//引いたGItemのロイヤルキャンデーの..
	public GameObject SingleCandyText;

    //5連ガチャのSampleVoice背景
    public GameObject SampleVoiceBg;
    public Image SampleVoiceImg;
    public GameObject MiniLoading;
    public GameObject GaoTalkIcon;

    /// <summary>
    /// True from startAnimation until tappedCloseResultPopup; SetSample's asset-bundle callback
    /// checks it and shows and plays nothing while a draw is on screen.
    /// </summary>
    public bool IsPlayingGachaAnimation = false;
    /// <summary>
    /// Index into GachaSamples of the sample shown next; CountUpSample advances it and wraps it to
    /// 0.
    /// </summary>
    private int cnt = 0;

	//FiveGachaResult結果用
	public GameObject FiveResultPopup ;
	public Text FiveItemKindText, FiveItemGetText;
	public GameObject FiveCandyText;
	/// <summary>
	/// Its child objects serve as the five result slots; showResultPopup gives the i-th child the
	/// sprite of the i-th drawn item.
	/// </summary>
	public GameObject FiveItemList;

	//FiveItemListPopUp
	//4つつのタブ
	public GameObject AvatarTab, VoiceTab, StampTab,WallpaperTab ;

	/// <summary>
	/// Detail popup fields for every kind except wallpaper ("10"), which uses the WP fields below.
	/// </summary>
	public Image ItemDetailImg;
	public Text ItemDetailName, ItemDetailDescription;

    public Image ItemDetailImgWP;
	public Text ItemDetailNameWP, ItemDetailDescriptionWP;

	public GameObject GachaItemList;
	public GameObject GachaAnime;

	//？ガチャタイプ　
	int flagGachaType;
	public Image itemImage;
	/// <summary>
	/// Position in drewItems and DrewSprites of the next item tappedAnimation reveals; reset to 0
	/// by startAnimation.
	/// </summary>
	int itemIndex;
	/// <summary>
	/// Items returned by the latest RequestDraw; DrewSprites is filled in the same order, so both
	/// are indexed by itemIndex.
	/// </summary>
	TItem[] drewItems;
	/// <summary>
	/// Each List object is a template cloned once per item, and the matching Grid is the parent the
	/// clones are attached to.
	/// </summary>
	public GameObject GachaAvatorGrid,GachaAvatorList,GachaVoiceGrid,GachaVoiceList,GachaStampGrid,GachaStampList,GachaWallpaperGrid,GachaWallpaperList;
	/// <summary>
	/// Placeholder sprite put back into image slots when a result or detail popup is cleared.
	/// </summary>
	public Sprite Transparent;
    public Image ChibiCharaIcon;
    /// <summary>
    /// One sprite per character id "1" to "5"; GachaSetting picks one for ChibiCharaIcon.
    /// </summary>
    public Sprite ChibiCharaIconShishio,ChibiCharaIconChitose,ChibiCharaIconKyosuke,ChibiCharaIconShiro,ChibiCharaIconYuto;

    /// <summary>
    /// Badges showing how many single or five draws the current coins cover; see SetGachaBadge.
    /// </summary>
    public GameObject SingleGachaBadge,FiveGachaBadge;
   
	/// <summary>
	/// Scrolls the snap.
	/// </summary>
	public ScrollSnapSelector2 ScrollSnap;
	/// <summary>
	/// The drew sprites.
	/// </summary>
	public Sprite[] DrewSprites;
    /// <summary>
    /// The bg changer.
    /// </summary>
    public GachaBgColorChanger BgChanger;

    /// <summary>
    /// The gacha.
    /// </summary>
    TLimitedGacha[] gacha;
	// 全てのItem
	TItem[] allGachaItems;

    //APIはそれぞれ
    Api.ResRequest resRequest;
    /// <summary>
    /// resRequest downloads sample, banner and thumbnail images, and limitedGachaAPI sends the
    /// setting and draw requests; both are added in Awake.
    /// </summary>
    Api.LimitedGachaAPI limitedGachaAPI;

    //ユーザーがガチャ回せるかの判断するのである
    public bool canPlay = false;

    /// <summary>
    /// Sample voices from the setting response; when null, SetSample hides SampleVoiceBg instead of
    /// looping.
    /// </summary>
    private TLimitedGachaSample[] GachaSamples;
    /// <summary>
    /// Handle of the SetSample cycle now running; each cycle starts its successor and stores it
    /// here, so stopping this handle ends the chain.
    /// </summary>
    private Coroutine SampleVoiceCoroutine;

    CachingLoadAssetBundle cachingLoadAssetBundle;

    /// <summary>
    /// Compared with flagGachaType, which the buttons set to 1 or 5.
    /// </summary>
    private const int IS_ONE = 1;
    private const int IS_FIVE = 5;
    /// <summary>
    /// Value of is_draw and is_draw_five that means the draw is allowed.
    /// </summary>
    private const string PROPATY_CAN_DRAW = "1";

    /// <summary>
    /// These components must exist before OnEnable calls GachaSetting, which uses limitedGachaAPI;
    /// Awake runs before OnEnable on the same object.
    /// </summary>
    void Awake()
    {
        resRequest = this.gameObject.AddComponent<ResRequest>();
        limitedGachaAPI = this.gameObject.AddComponent<LimitedGachaAPI>();
        cachingLoadAssetBundle = this.gameObject.AddComponent<CachingLoadAssetBundle>();
    }

    /// <summary>
    /// The setting is fetched again on every enable, so prices, draw flags and badges follow the
    /// server state.
    /// </summary>
    void OnEnable()
    {
        this.GachaSetting();
    }

    /// <summary>
    /// Stops the sample loop and drops its handle when the screen is hidden.
    /// </summary>
    void OnDisable()
    {
        InitSampleVoiceSetting();
    }

    /// <summary>
    /// Both draw buttons and the candy texts are disabled first and only re-enabled inside the
    /// RequestSetting callback, so no draw can start while the request is in flight. The character
    /// icon sprite is chosen right after the request is sent, without waiting for its reply.
    /// </summary>
    public void  GachaSetting () {

        fiveGachaBtn.interactable = false;
        SingleGachaButton.interactable = false;
        ChibiCharaIcon.GetComponent<Button>().interactable = false;
        SingleCandyText.SetActive(false);
        FiveCandyText.SetActive(false);

        limitedGachaAPI.RequestSetting(
            delegate(bool isSuccess,
                    TLimitedGacha[] gacha_,
                    TItem[] items_,
                    TLimitedGachaSample[] gachaSamples_)
        {
            // On a failed request nothing is enabled, so both buttons stay disabled until the next
            // GachaSetting.
            if (isSuccess)
            {
                // A null gacha array means no limited gacha is running: the pager loses this page
                // and the object deactivates itself.
                if(gacha_ != null)
                {
                    //現在期間限定ガチャ開催中につきガチャの背景にエフェクトをつける

                    if (!EventManager.Instance.IsOpen())
                    {
                        // The background effect is turned on only when EventManager reports no
                        // open event.
                        BgChanger.SwitchOn();
                    }

                    // Page count depends on the event and on this gacha: with both running there
                    // are 3 pages, with only one of them 2, and with neither 1 page and scrolling
                    // turned off.
                    if (EventManager.Instance.IsOpen())
                    {
                        ScrollSnap.SetHorizontalPages(3);
                    }
                    else
                    {
                        ScrollSnap.SetHorizontalPages(2);
                    }

                    allGachaItems = items_;
                    this.gacha = gacha_;
                    GachaSamples = gachaSamples_;

                    // Builds the banner only once per component lifetime; see isShowMain.
                    if (!isShowMain)
                    {
                        StartCoroutine(SetGachaMainImg(gacha[0]));
                    }

                    // Single draws allowed: the price and button are set, the completion key is
                    // removed so the "complete" alert can show again later, and the badges are
                    // recomputed from the coin prices.
                    if (gacha[0].is_draw.Equals(PROPATY_CAN_DRAW))
                    {
                        SingleGachaPrice.text = gacha[0].one_coin;
                        SingleGachaButton.interactable = true;
                        SingleCandyText.SetActive(true);
                        PlayerPrefs.DeleteKey("is_view_limited_gacha_finished");
                        // Badges are only recomputed here, so they keep their previous state when
                        // single draws are not allowed.
                        SetGachaBadge(int.Parse(gacha[0].one_coin), int.Parse(gacha[0].five_coin));
                    }
                    else
                    {
                        // The PlayerPrefs key makes the completion alert appear once; it is
                        // cleared again the next time is_draw comes back as "1".
                        if (!PlayerPrefs.HasKey("is_view_limited_gacha_finished")) 
                        {
                            PlayerPrefs.SetInt("is_view_limited_gacha_finished", 1);

                            PopupManager.instance.ShowAlert("コンプリート！", "全てのアイテムをゲットしたため、\n期間限定ガチャは引けません。", "OK",
	                            delegate(bool isSuccessAlert) {});
                        }
                    }

                    // Five-draw availability is checked separately from single; the chibi icon
                    // button follows the five-draw flag.
                    if (gacha[0].is_draw_five.Equals(PROPATY_CAN_DRAW))
                    {
                        FiveGachaPrice.text = gacha[0].five_coin;
                        fiveGachaBtn.interactable = true;
                        ChibiCharaIcon.GetComponent<Button>().interactable = true;
                        FiveCandyText.SetActive(true);
                    }

                    // The sample loop starts only while the pager is on page 0; GachaSetting also
                    // runs after each result popup closes, which restarts the loop stopped by
                    // DownloadDrawImage.
                    if (ScrollSnap.GetHorizontalIndex().Equals(0))
                    {
                        SampleVoiceCoroutine = StartCoroutine(SetSample());
                    }                        
                }
                else
                {
                    if (EventManager.Instance.IsOpen())
                    {
                        ScrollSnap.SetHorizontalPages(2);
                    }
                    else
                    {
                        ScrollSnap.SetHorizontalPages(1);
                        ScrollSnap.NoScroll();
                    }

                    this.gameObject.SetActive(false);
                }
            }
        });

        // Picks the chibi sprite from the player's character id; an id outside "1" to "5" leaves
        // the current sprite in place.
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
    /// One sample cycle: show the mini loader, fetch the sample image, then the voice asset bundle,
    /// and in that callback set wait to the clip length. The coroutine polls until wait is
    /// positive, waits the clip length plus 1 second, advances cnt and starts the next cycle. For a
    /// 3.2 second clip the next sample starts 4.2 seconds after playback began.
    /// </summary>
    IEnumerator SetSample()
    {
        if (GachaSamples != null) 
        {
            // The bundle and the clip inside it share this name; the version string must parse as
            // an int or int.Parse throws.
            string sampleFileName = GachaSamples[cnt].file_name + "_sample";
            int version = int.Parse(GachaSamples[cnt].version);

            float wait = 0;

            MiniLoading.SetActive(true);
            SampleVoiceImg.gameObject.SetActive(false);
            
            resRequest.GetLimitedGachaSampleImage(GachaSamples[cnt].limited_gacha_sample_id + ".png",
                delegate(bool isSuccess, Sprite sp)
                {
                    if(isSuccess)
                    {
                        cachingLoadAssetBundle.LoadAssetBundle("http://game.app.example/assets/voice/" + sampleFileName, sampleFileName, version, 
                            delegate (bool isABSuccess, AssetBundle bundle) {

                                if (isABSuccess)
                                {
                                    //ガチャアニメーション再生中に呼ばれてしまう可能性があるので
                                    //とりあえず再生中はサンプルボイス再生しない方針で。
                                    if (!IsPlayingGachaAnimation)
                                    {
                                        // While a draw animation plays, this block is skipped and
                                        // wait stays 0, so the coroutine keeps polling at the loop
                                        // below.
                                        SampleVoiceBg.SetActive(true);
                                        MiniLoading.SetActive(false);
                                        SampleVoiceImg.gameObject.SetActive(true);
                                        SampleVoiceImg.sprite = sp;

                                        AudioClip clip = bundle.LoadAsset<AudioClip>(sampleFileName);
                                        VoicePlayer.instance.PlayVoice(clip);
                                        wait = clip.length;

                                        SampleVoiceImg.GetComponent<Animator>().SetTrigger("Play");

                                        // Drops the callback's references to the sprite and bundle
                                        // once they have been used.
                                        sp = null;
                                        bundle = null;
                                    }

                                }
                            });
                    }
            });

            // The talk icon is set at once from episode_talk_id ("0" hides it), before the
            // downloads finish.
            if (!GachaSamples[cnt].episode_talk_id.Equals("0"))
            {
                GaoTalkIcon.SetActive(true);
            }
            else
            {
                GaoTalkIcon.SetActive(false);
            }

            //生成が終わるのを待つ
            while (wait <= 0)
            {
                // wait becomes positive only inside the asset-bundle callback, so this loop spans
                // the whole download.
                yield return null;
            }

            //再生が終わるのを待つ
            yield return new WaitForSeconds(wait + 1.0f);

            // Advances the index before starting the next cycle, which replaces
            // SampleVoiceCoroutine with its own handle.
            CountUpSample();
            SampleVoiceCoroutine = StartCoroutine(SetSample());
        }
        else
        {
            //サンプルボイスが無い場合は非表示に
            SampleVoiceBg.SetActive(false);
        }
    }

    /// <summary>
    /// Skips to the next sample: cnt advances only when a cycle is running; with no running cycle
    /// the current sample is started again.
    /// </summary>
    public void OnClickSample()
    {
        if (SampleVoiceCoroutine != null)
        {
            CountUpSample();
            StopCoroutine(SampleVoiceCoroutine);
        }

        SampleVoiceCoroutine = StartCoroutine(SetSample());
    }

    /// <summary>
    /// Cycles cnt through the sample list and wraps to 0; with 3 samples it goes 0, 1, 2, 0.
    /// </summary>
    void CountUpSample()
    {
        if (cnt >= GachaSamples.Length - 1)
        {
            cnt = 0;
        }
        else
        {
            cnt++;
        }
    }

    /// <summary>
    /// Unlike InitSampleVoiceSetting, this also stops the voice already playing; it is used before
    /// the draw animation and before opening the web info.
    /// </summary>
    public void StopSamplePlaying()
    {
        if (SampleVoiceCoroutine != null)
        {
            StopCoroutine(SampleVoiceCoroutine);
        }

        SampleVoiceCoroutine = null;
        VoicePlayer.instance.StopVoice();
    }

    /// <summary>
    /// Stops the sample chain without touching the voice player.
    /// </summary>
    public void InitSampleVoiceSetting()
    {
        if (SampleVoiceCoroutine != null)
        {
            StopCoroutine(SampleVoiceCoroutine);
        }

        SampleVoiceCoroutine = null;
    }

    /// <summary>
    /// file_name holds comma-separated image names. Each image is downloaded, instantiated under
    /// GachaMain, reset to local origin and scale 1, hidden and moved to first sibling. The loop
    /// waits on isDownloading, so every download finishes before i advances, and the callback
    /// stores into gachaMainImgList[i] for the current image.
    /// </summary>
    IEnumerator SetGachaMainImg (TLimitedGacha gachaInfo)
	{
		if(gachaInfo.file_name != null)
		{
			//gachinfoから取る値を" , "で配列分けする
			string[] fileList = gachaInfo.file_name.Split(',');

			bool isDownloading = false;
            GameObject[] gachaMainImgList = new GameObject[fileList.Length];

			if(fileList.Length > 0)
			{
				for(int i = 0; i < fileList.Length;i++)
				{
					isDownloading = true;

					//loopの数だけImgが下Get
					resRequest.GetLimitedGachaMainImage(fileList[i] + ".png",
						delegate (bool isSuccess, Sprite sp) {
							if(isSuccess)
							{
								gachaMainImgList[i] = Instantiate(GachaMainImg);
								gachaMainImgList[i].transform.SetParent(GachaMain.transform);
								gachaMainImgList[i].transform.GetComponent<RectTransform>().localPosition = new Vector2(0,0);
								gachaMainImgList[i].transform.GetComponent<RectTransform>().localScale = new Vector2(1,1);

								gachaMainImgList[i].GetComponent<Image>().sprite = sp;
								gachaMainImgList[i].SetActive(false);
								gachaMainImgList[i].transform.SetAsFirstSibling();

								// 次のDLへ移行
								isDownloading = false;
								sp = null;
							}
							else 
							{
								return;
							}

					});

					while (isDownloading)
					{
						yield return null;
					}
				}
			}

            // 画像が複数の場合、
			if(gachaMainImgList.Length > 1)
			{
                Debug.Log(gachaMainImgList.Length);
                // With several images they rotate through GachaMainFadeSwitch; with one, that
                // image is simply shown.
                StartCoroutine(GachaMainFadeSwitch(gachaMainImgList));
                isShowMain = true;
			}
			else
			{
                //複数が存在しない場合
		    	//０番目の画像を表示するだけ
		    	gachaMainImgList[0].SetActive(true);
                isShowMain = true;
		    }
	    }
	    else
	    {
		    // A null file_name leaves isShowMain false, so the next GachaSetting tries to build
		    // the banner again.
		    PopupManager.instance.ShowNetWorkErrDialog();
	    }
        yield return null;
    }


    // MainImageからそれをコルーチンの中にフェードスイッチする
    IEnumerator GachaMainFadeSwitch(GameObject[] gachaMainImgList)
    {
        // Runs while GachaObj is active. Every FADE_TIME seconds the current image fades out over
        // 1 second and the next one is shown, wrapping at the end; with 3 images the order is 0,
        // 1, 2, 0, each about 5 seconds apart.
        int index = 0;
        bool turn = false;
        float timer = 0;

        GameObject ex = null;
        
        gachaMainImgList[index].SetActive(true);

        while(GachaObj.activeSelf)
        {
            timer += Time.deltaTime;

            //５秒経ったらfade出来るようにしとく。
            if (timer > FADE_TIME)
            {
                timer = 0;

                // The fade callback captures ex itself, not its value; ex changes only at the next
                // switch, about 5 seconds later, while the fade ends after about 1, so the
                // callback still sees the image that faded.
                ex = gachaMainImgList[index];
                StartCoroutine(DoLerpAlphaScale(
                    ex.GetComponent<CanvasGroup>(),
                    1, //fromalpha
                    0, //toalpha
                    1, //time
                    delegate () {
                        // Restores the faded image to hidden, full alpha and first sibling, so it
                        // is ready to be shown again when its turn comes.
                        ex.SetActive(false);
                        ex.GetComponent<CanvasGroup>().alpha = 1;
                        ex.transform.SetAsFirstSibling();
                }));

                index++;

                if (index > gachaMainImgList.Length - 1)
                {
                    index = 0;
                    turn = true;
                }

                // A hidden image sits at first sibling, so the one switched on here lies beneath
                // the image fading out, and the switch looks like a crossfade.
                gachaMainImgList[index].SetActive(true);
            }
            yield return null;                
        }
    }

    /// <summary>
    /// Parameterless callback type taken by DoLerpAlphaScale.
    /// </summary>
    public delegate void Action();

    /// <summary>
    /// Activates the group's object and moves its alpha from fromAlpha to toAlpha over time
    /// seconds, using elapsed time over duration as the lerp factor. With time 1, a frame at 0.25
    /// seconds gives alpha 0.75 when fading from 1 to 0.
    /// </summary>
    IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float time, Action callback)
    {
        //0になったらfadeストップ
        float timer = 0f;

        //　フェードかけられるCGを活性化する
        c.gameObject.SetActive(true);

        //fromの不透明数を１にする
        c.alpha = fromAlpha;

        // The last frame can run past time; Mathf.Lerp clamps its factor at 1, and the assignment
        // after the loop sets the exact end value.
        while(timer <= time)
        {
            timer += Time.deltaTime;

            //using timer, and we're gonna lerp the alpha of the object from 1.0f to 0.0f
            c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
            yield return null;
        }

        //to のAlpha数を０にする
        c.alpha = toAlpha;

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Badge numbers are coins divided by price with integer division. With 250 coins, a single
    /// price of 30 and a five price of 150, the badges read 8 and 1. A result over 99 shows "99+".
    /// The five badge is only considered when the single price is affordable; otherwise both are
    /// hidden.
    /// </summary>
    private void SetGachaBadge(int oneCoin, int fiveCoin)
    {
        if (int.Parse(Me.instance.getCoin()) >= oneCoin)
        {
            SingleGachaBadge.SetActive(true);
            int OneNum = int.Parse(Me.instance.getCoin()) / oneCoin;
            if (OneNum > 99)
            {
                SingleGachaBadge.transform.Find("NumText").GetComponent<Text>().text = "<size=40>99+</size>";
            }
            else
            {
                SingleGachaBadge.transform.Find("NumText").GetComponent<Text>().text = "" + OneNum;
            }
            if (int.Parse(Me.instance.getCoin()) >= fiveCoin)
            {
                FiveGachaBadge.SetActive(true);
                int FiveNum = int.Parse(Me.instance.getCoin()) / fiveCoin;
                if (FiveNum > 99)
                {
                    FiveGachaBadge.transform.Find("NumText").GetComponent<Text>().text = "<size=40>99+</size>";
                }
                else
                {
                    FiveGachaBadge.transform.Find("NumText").GetComponent<Text>().text = "" + FiveNum;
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
    /// Clears the item image left from the previous animation, remembers the draw type and asks for
    /// confirmation with the price from gacha[0].
    /// </summary>
    public void tappedStartGacha(int gachaType)
	{
		//画像DataはSpriteになってるので、
		//gachine期ガチャアニメーション出てたイメージを一応Transparentで上に載っちゃってるのでーー
		itemImage.sprite = Transparent;

		//何回のガチャなのか判断するのよ
		//一匹のガチャ したら　flagGachaType ー＝１　になる
		//5回のガチャ　したら　flagGachaType　＝5　になる
		flagGachaType = gachaType;

		//通常ガチャ1
		if(flagGachaType == IS_ONE)
		{				
            PopupManager.instance.ShowSelect("期間限定ガチャ", gacha[0].one_coin + "コイン消費して期間限定ガチャを引きます。\nよろしいですか？", "閉じる", "期間限定ガチャを引く", delegate (bool isSuccess) {
                if (isSuccess)
                {
                    drawGacha(int.Parse(gacha[0].one_coin));
                }
            });
		}
		else if(flagGachaType == IS_FIVE)//5回ガチャ
		{
			//マイキャラの何かを持っていて、
			//repのgachisetting情報で　"isdrawmychara"　が１である場合ーー5回ガチャ
			if(gacha[0].is_draw_my_chara == "1")
			{
                // is_draw_my_chara "1" gets the normal price message; any other value warns that
                // the selected character's items are already all owned, but still allows the draw.
                PopupManager.instance.ShowSelect("５連期間限定ガチャ", gacha[0].five_coin + "コイン消費して5連期間限定ガチャを引きます。\nよろしいですか？", "閉じる", "期間限定ガチャを引く", delegate (bool isSuccess) {
                    if (isSuccess)
                    {
                        drawGacha(int.Parse(gacha[0].five_coin));
                    }
                });
			}
			else
			{
				//全部のキャラを持っている場合　このアラーム文が出る。
                PopupManager.instance.ShowSelect("５連期間限定ガチャ", "選択中のキャラクターのアイテムは全て入手していますがよろしいですか？", "閉じる", "期間限定ガチャを引く", delegate (bool isSuccess) {
                    if (isSuccess)
                    {
                        drawGacha(int.Parse(gacha[0].five_coin));
                    }
                });
			}        
		}    
	}
   
	/// <summary>
	/// Coins are checked on the client before the request; too few coins opens the coin purchase
	/// prompt instead.
	/// </summary>
	void drawGacha (int neededCoin)
	{
		//ガチャ毎にチケットがmainにある
		if(int.Parse(Me.instance.getCoin()) >= neededCoin)
		{
			//ローディング意
			LoadingManager.Instance.ViewLoadingProcess();
			limitedGachaAPI.RequestDraw(flagGachaType.ToString(),
				delegate (bool isSuccess, TItem[] items)
					{
						// On failure the loader is hidden and the draw simply ends; drewItems
						// keeps its previous value.
						if (!isSuccess)
						{
							LoadingManager.Instance.HiddenLoadingProcess();
							return;
						}
						//IDの値をdrewItemsで渡して
						drewItems = items;
						// Marks beginner mission "6" done and refreshes the my-page badge if that
						// controller exists.
						UserStatusManager.instance.ClearBeginnerMisson ("6");

						if(MypageController.Instance != null)
						{
							MypageController.Instance.SetGachaBadge ();
						}

						// download画像　
						StartCoroutine(DownloadDrawImage());
					});
		}
		else
		{
			//お金足りなくて飛ばなねえ臭いかいじゃうよ
			PopupManager.instance.ShowSelectBuyCoin ();
		} 
	}

	/// <summary>
	/// 画像をDownした後に移動してくる場所。
	/// GachaManagerをみて、その理由がわかる
	/// </summary>
	 IEnumerator DownloadDrawImage ()
	{
		// Thumbnails are fetched one at a time in draw order. A failed download leaves a null
		// entry but still clears isDownloading, so the loop goes on.
		DrewSprites = new Sprite[drewItems.Length];

		for(int i = 0;i < drewItems.Length; i++)
		{
			// 関数を再生させる、下３行は　Getするためのパラメーター
			bool isDownloading = true;

			resRequest.GetItemThumbnailImage(drewItems[i].file_name + ".png",
				delegate (bool isResRSuccess, Sprite sp)
				{
                    if (isResRSuccess)
					{
                        // 一回分のガチャ　サムネイル　GetしたらDrewSprites　に表示させる
						DrewSprites[i] = sp;
                        sp = null;
					}
					isDownloading = false;
				});

			while (isDownloading) 
			{
				yield return null;
			}
		}

        // Stops the sample voice so it doesn't play over the draw animation.
        StopSamplePlaying();
		// 起動する
		startAnimation();
	}

	// 起動する...
	// アニメーション
	void startAnimation ()
	{
        // Blocks sample playback until tappedCloseResultPopup clears this flag.
        IsPlayingGachaAnimation = true;

	    //また一からスタートー＞
	    itemIndex = 0;
	    //loadIng非表示
	    LoadingManager.Instance.HiddenLoadingProcess();
	    //animation表示
	    GachaAnime.SetActive(true);
	    //期間限定ガチャアニメーション起動することでことになったぞー
	    GachaAnime.GetComponent<Animator>().SetTrigger("startGachaAnime");
	}

	/// <summary>
	/// 推すだけで　次へ進む
	/// </summary>
	public void tappedAnimation ()
	{
		//1より小さい数：ガチャを引いて表示するアニメーション 
		if(itemIndex < drewItems.Length )
		{
			//Hideになるから
			StartCoroutine(WaitForAnimationFinish ());
			// Each tap while items remain reveals item itemIndex and advances the index; the tap
			// after the last one plays the finish trigger and opens the result popup. A single
			// draw takes 2 taps, a five-draw 6.
			GachaAnime.GetComponent<Animator>().SetTrigger("startGachaItemGet");
			//ThumbnailのImgをいかに表示する
			getThumbNail ();
			//一匹終わったから次に進むために
			itemIndex++;
		}
		else//引いたアイテムをゲットしたよ！画面を表示
		{
			//artOfボタンを推すと最後に選ばれたアニメーションISHide

			GachaAnime.GetComponent<Animator>().SetTrigger("finish");
			// The animation object is hidden 0.2 seconds later, while the result popup opens at
			// once.
			StartCoroutine(HideGachaAnimeDelay());
			//それで、呼びおろしけたイメージが表示されたポップUPが表示するぞ！
			showResultPopup();
		}
	}

	/// <summary>
	/// Disables taps on the animation for 1 second, so a reveal cannot be skipped over by a quick
	/// second tap.
	/// </summary>
	IEnumerator WaitForAnimationFinish ()
	{
		GachaAnime.GetComponent<Button>().interactable = false;
		yield return new WaitForSeconds(1f);
		GachaAnime.GetComponent<Button>().interactable = true;
	}

	/// <summary>
	/// Clears the item image and hides the animation after the finish trigger has had 0.2 seconds.
	/// </summary>
	IEnumerator HideGachaAnimeDelay ()
	{
		yield return new WaitForSeconds(0.2f);

		itemImage.sprite = null;

		GachaAnime.SetActive(false);
	}

	// 画像取得
	public void getThumbNail ()
	{
		//DrewSpritesの数をやる
		itemImage.sprite = DrewSprites[itemIndex];
	}

	/// <summary>
	/// ガチャを回したら、期間限定が回ってきたあのポップUPが出る
	/// </summary>
	void showResultPopup ()
	{
        // Shows the loader while the popup is filled; it is hidden again in each branch once the
        // popup is shown.
        LoadingManager.Instance.ViewLoadingProcess();

		//一匹のガチャしたら、repのガチャタイプが "１" になる、
		if (flagGachaType == IS_ONE) 
		{		
			SingleItemGetText.text = drewItems [0].title + "\nをゲットしたよ！";
			//キャラの情報が出たチュー
			//gacha情報を取って来て、数字をItemの情報区分をするyoona
			SingleItemKindText.text = ResultItemKind (drewItems [0].item_kind);
			//IMG取得
			SingleItemImg.sprite = DrewSprites [0];
			//LimitedGachaPopUpController.の 中の　ShowItemGetSinglePopup　を使ってポップUPを表示する
			FindObjectOfType<LimitedGachaPopupController> ().ShowItemGetSinglePopup ();

            LoadingManager.Instance.HiddenLoadingProcess();

            //Fabirc
            FabricUtil.OnDrawGachaOne();

		} 
		else if (flagGachaType == IS_FIVE)
		{
			// The drawn kinds are joined with commas for ResultItemKind; kinds 2, 3, 2, 10, 3
			// become "2,3,2,10,3".
			string kind = string.Empty;

			//get all Child Object
			List<GameObject> list = GetAllChildObjects.GetAll (FiveItemList);

			// Walks the slot children of FiveItemList and uses the same index into drewItems and
			// DrewSprites; titles are appended with "・" bullets, one per line.
			for (int i = 0; i < list.Count; i++) 
			{
				int cnt = i;

				if (cnt == 0)
				{
					FiveItemGetText.text += "・" +  drewItems [i].title;
				}
				else
				{
					FiveItemGetText.text += "\n・" +  drewItems [i].title;
				}

				if (i > 0)
				{
					kind = kind + "," + drewItems [i].item_kind;
				}
				else
				{
					kind += drewItems [i].item_kind;
				}

				//list 2
				list [cnt].gameObject.transform.GetComponent<Image> ().sprite = DrewSprites [i];

				FindObjectOfType<LimitedGachaPopupController> ().ShowItemGetFivePopup ();

                LoadingManager.Instance.HiddenLoadingProcess();
			}

			FiveItemKindText.text = ResultItemKind (kind);

            FabricUtil.OnDrawGachaFive();
		}
	}

	/// <summary>
	/// 結果。kindが
	/// </summary>
	string ResultItemKind (string kind)
	{
		// Builds a list of unique kind labels in order of first appearance. For "2,3,2,10,3":
		// "アバター", then "・ボイス", the repeat 2 is skipped, then "・壁紙", and the second 3 is skipped,
		// giving "アバター・ボイス・壁紙ゲット！".
		string[] splitkind = kind.Split (',');

		string resultString = string.Empty;

		bool isAvator = false;
		bool isVoice = false;
		bool isStamp = false;
        bool isConversationStamp = false;
		bool isWallpaper = false;

		Debug.Log (splitkind.Length);

		for (int i = 0; i < splitkind.Length; i++) 
		{
			// Each label is added at most once, tracked by its flag; the "・" separator depends on
			// the entry's position rather than on whether text was already added. Codes not listed
			// add nothing.
			switch (splitkind[i])
			{
			case "2":
				if(!isAvator)
				{
					if(i > 0)
					{
						resultString += "・";
					}
					resultString += "アバター";
					isAvator = true;
				}
				break;
			case "3":
				if(!isVoice)
				{
					if(i > 0)
					{
						resultString += "・";
					}
					resultString += "ボイス";
					isVoice = true;
				}
				break;
            case "4":
                if(!isStamp)
                {
                    if(i > 0)
                    {
                        resultString += "・";
                    }
                    resultString += "スタンプ";
                    isStamp = true;
                }
                break;
            case "11":
                if(!isConversationStamp)
                {
                    if(i > 0)
                    {
                        resultString += "・";
                    }
                    resultString += "会話スタンプ";
                    isConversationStamp = true;
                }
                break;
			case "10":
				if(!isWallpaper)
				{

					if(i > 0)
					{
						resultString += "・";
					}
					resultString += "壁紙";
					isWallpaper = true;
				}
				break;
			default:
				break;
			}
		}

		// The suffix is always added, so an input with no known kinds returns just "ゲット！".
		return resultString + "ゲット！";
	}

	/// <summary>
	/// Clears the popup that was shown, drops DrewSprites, refreshes badges, and reruns
	/// GachaSetting to fetch fresh flags and restart the sample loop. The playing flag is cleared
	/// last.
	/// </summary>
	public void tappedCloseResultPopup ()
	{
		//一匹のガチャ結果popup　非表示させる
		if (flagGachaType == 1) 
		{
            SingleItemImg.sprite = Transparent;
            //一匹のガチャ結果popup　非表示させる
            FindObjectOfType<LimitedGachaPopupController>().HideItemGetSinglePopup();
		} 
		else if (flagGachaType == 5) 
		{
            FiveResultPopup.SetActive(true);
            // showResultPopup appends titles with +=, so the text must be emptied here before the
            // next five-draw.
            FiveItemGetText.text = string.Empty;

            //get all child object
            List<GameObject> list = GetAllChildObjects.GetAll(FiveItemList);
            for (int i = 0; i < list.Count; i++) 
            {
                int cnt = i;

                //list 2
                list [cnt].gameObject.transform.GetComponent<Image>().sprite = Transparent;
            }

            //5回ガチャ終了　popup delete
            FindObjectOfType<LimitedGachaPopupController>().HideItemGetFivePopup();
		}

		DrewSprites = null;

		// バッジ表示
		UserStatusManager.instance.setBadges ();

        // Fetches the setting again so draw flags, prices and coin badges reflect the coins just
        // spent.
        this.GachaSetting();

        AppUtil.ReleaseMemory();

        IsPlayingGachaAnimation = false;
    }

	/// <summary>
	/// Hides the first talk child of the animation and shows the second.
	/// </summary>
	public void changeDefaultText ()
	{
		//Gacha アニメーション系ポップupから現在posiは最初回された文章を読み込み、
		//Talk１は　実際に表示されるトークを非表示する。
		//文章を読んだ後には　Talk２　を表示する

		GachaAnime.transform.FindChild ("Item/Talk").gameObject.SetActive (false);
		GachaAnime.transform.FindChild ("Item/Talk (1)").gameObject.SetActive (true);

	}

	//アイテム持っている ImageとかText削除違う。最新データ活かして持ち合わせてはならない
	public void destroyPopupChild () 
	{
		// Destroy takes effect at the end of the frame, so the old buttons are still children
		// while the new ones are added in the same call. All four tabs are then hidden, and the
		// caller activates one.
		foreach (Transform n in GachaAvatorGrid.transform) 
		{
			GameObject.Destroy (n.gameObject);
		}

		foreach (Transform n in GachaVoiceGrid.transform) 
		{
			GameObject.Destroy (n.gameObject);
		}

		foreach (Transform n in GachaStampGrid.transform) 
		{
			GameObject.Destroy (n.gameObject);
		}

		foreach (Transform n in GachaWallpaperGrid.transform) 
		{
			GameObject.Destroy (n.gameObject);
		}

		AvatarTab.SetActive(false);
		VoiceTab.SetActive (false);
		StampTab.SetActive (false);
		WallpaperTab.SetActive (false);
	}

	/// <summary>
	/// Tappeds the index of the show gacha item list by.
	/// </summary>
	/// <param name="itemKind">Item kind.</param>
	public void tappedShowGachaItemList (string itemKind)
	{
		//ガチャからItem List　を呼床に
        if (!GachaItemList.activeSelf)
        {
            // The loader is shown only when the list popup is closed; changing tabs inside an open
            // popup rebuilds the list without it.
            LoadingManager.Instance.ViewLoadingProcess();
        }

		//get Child 
		destroyPopupChild ();

		//アイテムKindを２～4　の中から選ぶと、４つのタブの中から一つを表示する
		GameObject tabGrid;
		GameObject tabList;
        //スタンプと会話スタンプを一つのImg遷み時に使う為の苦肉の策。あとでスマートにしたい。
        string kind2 = string.Empty;

		// avator (パンチ1) 
		if (itemKind.Equals ("2"))//アバターの場合
		{
			// Kind "2" is avatar, "3" voice, "4" and "11" share the stamp tab, and "10" is
			// wallpaper; any other code uses the avatar tab but is still filtered by its own code.
			AvatarTab.SetActive(true);
			tabGrid = GachaAvatorGrid;
			tabList = GachaAvatorList; 
		} 
		else if (itemKind.Equals ("3"))//ボイスの場合
		{	
			VoiceTab.SetActive (true);
			tabGrid = GachaVoiceGrid;
			tabList = GachaVoiceList;
		} 
		else if (itemKind.Equals ("4") || itemKind.Equals ("11"))//4(スタンプ)、11(会話スタンプ)の場合
        {
            StampTab.SetActive(true);
            tabGrid = GachaStampGrid;
            tabList = GachaStampList;
            kind2 = "11";
		}
        else if (itemKind.Equals("10")) //10の場合（それ以外はアバター）
       {
            WallpaperTab.SetActive(true);
            tabGrid = GachaWallpaperGrid;
            tabList = GachaWallpaperList;
        }
        else
        {
            AvatarTab.SetActive(true);
            tabGrid = GachaAvatorGrid;
            tabList = GachaAvatorList;
        }

        // kind2 falls back to itemKind, so the filter below checks one code twice. For "4" it
        // matches both "4" and "11"; for "11" it matches "11" only.
        if (!StringUtil.isNotNullOrNotEmpty(kind2))
        {
            kind2 = itemKind;
        }

        for (int i = 0; i < allGachaItems.Length; i++) 
		{
            if (allGachaItems[i].item_kind.Equals(itemKind) || allGachaItems[i].item_kind.Equals(kind2)) 
			{
				GameObject btn = Instantiate (tabList);

				// titleをButtonの表示するものと関連づける
				btn.transform.FindChild ("Text").GetComponent<Text> ().text = (allGachaItems [i].title);

				// The MSG marker shows for items whose episode_talk_id is not "0".
				if (!allGachaItems[i].episode_talk_id.Equals("0"))
				{
					btn.transform.FindChild ("MSG").gameObject.SetActive (true);
				} 
				else
				{
					btn.transform.FindChild ("MSG").gameObject.SetActive (false);
				}

                // Conversation stamps ("11") get the voice marker within the stamp tab.
                if (allGachaItems[i].item_kind.Equals("11"))
                {
                    btn.transform.FindChild ("Voice").gameObject.SetActive (true);
                }
                        
				btn.transform.SetParent(tabGrid.transform);
					
				// SetParent keeps world scale by default, so local scale is put back to 1 after
				// attaching.
				btn.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);

				// A per-iteration copy of i; the for-loop variable is one variable shared by all
				// iterations, so listeners capturing i would all see its final value.
				int index = i;

				btn.GetComponent<Button> ().onClick.AddListener (delegate {
                    
                    LoadingManager.Instance.ViewLoadingProcess();
					// Wallpapers load the "_sample.png" image into the WP detail popup with a note
					// appended; other kinds load ".png", and voices ("3") show voice_text instead
					// of description.
					if(allGachaItems[index].item_kind.Equals("10"))
					{
						resRequest.GetItemThumbnailImage (allGachaItems [index].file_name + "_sample.png",
							delegate (bool isSuccess, Sprite sp) {
								ItemDetailImgWP.sprite = sp;
								ItemDetailNameWP.text = allGachaItems [index].title;

								ItemDetailDescriptionWP.text =
									ItemDetailDescription.GetComponent<HyphenationJpn> ().doHyphenationJpn (allGachaItems[index].description + "\n※画像はイメージです。");
                            
								FindObjectOfType<LimitedGachaPopupController> ().ShowItemDetailPopupForWP ();
                                sp = null;

                                LoadingManager.Instance.HiddenLoadingProcess();
							});
					}
					else
					{
						resRequest.GetItemThumbnailImage (allGachaItems [index].file_name + ".png",
							delegate (bool isSuccess, Sprite sp) {
								ItemDetailImg.sprite = sp;
								ItemDetailName.text = allGachaItems [index].title;

								string description = string.Empty;

								if(allGachaItems[index].item_kind.Equals("3"))
								{
									description = allGachaItems[index].voice_text;
								}
								else
								{
									description = allGachaItems [index].description;
								}

								ItemDetailDescription.text =
									ItemDetailDescription.GetComponent<HyphenationJpn> ().doHyphenationJpn (description);
                            
								FindObjectOfType<LimitedGachaPopupController> ().ShowItemDetailPopup ();
                                sp = null;

                                LoadingManager.Instance.HiddenLoadingProcess();
							});
					}       
				});

				// すでにゲットしているものなら　ゲットから始まってほしい
				if(allGachaItems[i].has_get.Equals("1"))
				{
					// Owned items (has_get "1") show a Get button whose listener opens the same
					// detail view; its wallpaper description has no appended note.
					btn.transform.FindChild("Get").gameObject.SetActive(true);


					btn.transform.FindChild ("Get").GetComponent<Button> ().onClick.AddListener (delegate {

                        LoadingManager.Instance.ViewLoadingProcess();
						if(allGachaItems[index].item_kind.Equals("10"))
						{
							resRequest.GetItemThumbnailImage (allGachaItems [index].file_name + "_sample.png",
								delegate (bool isSuccess, Sprite sp) {
									ItemDetailImgWP.sprite = sp;
									ItemDetailNameWP.text = allGachaItems [index].title;
									ItemDetailDescriptionWP.text =
										ItemDetailDescription.GetComponent<HyphenationJpn> ().doHyphenationJpn (allGachaItems [index].description);

									FindObjectOfType<LimitedGachaPopupController> ().ShowItemDetailPopupForWP ();
                                    sp = null;

                                    LoadingManager.Instance.HiddenLoadingProcess();
								});
						}
						else
						{
							resRequest.GetItemThumbnailImage (allGachaItems [index].file_name + ".png",
								delegate (bool isSuccess, Sprite sp) {
									ItemDetailImg.sprite = sp;
									ItemDetailName.text = allGachaItems [index].title;

									string description = string.Empty;

									if(allGachaItems[index].item_kind.Equals("3"))
									{
										description = allGachaItems[index].voice_text;
									}
									else
									{
										description = allGachaItems [index].description;
									}

									ItemDetailDescription.text =
										ItemDetailDescription.GetComponent<HyphenationJpn> ().doHyphenationJpn (description);

									FindObjectOfType<LimitedGachaPopupController> ().ShowItemDetailPopup ();
                                    sp = null;

                                    LoadingManager.Instance.HiddenLoadingProcess();
								});
						}
					});
				}
			}       
		}

		//ガチャボタン

        if (!GachaItemList.activeSelf)
        {
            // The popup is opened, with its sound, only when it was closed; when already open the
            // list has just been rebuilt in place.
            LoadingManager.Instance.HiddenLoadingProcess();
            FindObjectOfType<LimitedGachaPopupController>().ShowGachaItemListPopup();
            SoundEffectPlayer.Instance.PlayPopupOpen();
		}
	}

	/// <summary>
	/// Closes the item detail popup.
	/// </summary>
	public void closeItemDetailPopup ()
	{
		// Resets only the non-wallpaper detail image to the placeholder.
		ItemDetailImg.sprite = Transparent;
	}

	

	/// <summary>
	/// Tappeds the close avator list.
	/// </summary>
	public void tappedCloseGachaItemList ()
	{
		// Only hides the popup; its buttons stay until the next tappedShowGachaItemList destroys
		// and rebuilds them.
		FindObjectOfType<LimitedGachaPopupController> ().HideGachaItemListPopup ();
	}

    public void OnClickShowWebGachaInfo()
    {
        // Stops the sample voice before opening the web info popup; the request carries the user's
        // uuid and limited=1.
        StopSamplePlaying();
        CommonPopupManager.instance.viewWebInformationPopup("http://game.app.example/gacha_info?uuid=" + Me.instance.getUuId() + "&limited=1");
    }
       
}
