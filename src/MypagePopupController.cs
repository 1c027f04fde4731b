/*
 * Runs the popups of the my-page screen. Each Show method fades a panel in through
 * DoLerpAlphaScale and usually raises the shared dimmed background through ShowBg. Each Hide
 * method fades its panel out through ClosePopup, which leaves the background up for a following
 * popup, or through CloseAll, which lowers it too. Story buttons are rewired on every show so
 * their listeners carry the current episode. A chosen story goes through an SP level check, then
 * ticket confirmation, then a ticket count check before CharaStoryController consumes the ticket.
 * Update watches a static flag to pop the notification panel in.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MypagePopupController : MonoBehaviour
{
    /// <summary>
    /// Set only by the first controller to run Awake. Any later copy neither replaces it nor gets
    /// the helper components added below.
    /// </summary>
    public static MypagePopupController instance;

    /// <summary>ポップアップ背景オブジェクト</summary>
    public GameObject Bg;

    /// <summary>キャラ詳細ポップアップオブジェクト</summary>
    public GameObject CharaDetail;

    /// <summary>初回キャラ詳細ポップアップオブジェクト</summary>
    public GameObject FirstCharaSelect;

    /// <summary>CGギャラリー詳細ポップアップオブジェクト</summary>
    public GameObject AlbumDetail;

    /// <summary>はじめてのミッションポップアップオブジェクト</summary>
    public GameObject BeginnerMission;

    /// <summary>SPストーリー開始ポップアップオブジェクト</summary>
    public GameObject SpStory;

    /// <summary>SPストーリータイトルテキスト</summary>
    public Text SpStoryTitle;

    /// <summary>SPストーリー解放レベルテキスト</summary>
    public Text SpStoryLevel;

    /// <summary>SPストーリーサンプルスチル画像オブジェクト</summary>
    public Image SpStorySampleStill;

    /// <summary>SPストーリーサンプル再生ボタンオブジェクト</summary>
    public Button SpStoryVoiceBtn;

    /// <summary>SPストーリー開始ボタンオブジェクト</summary>
    public Button SpStorySpBtn;

    /// <summary>通常ストーリー開始ボタンオブジェクト</summary>
    public Button SpStoryNormalBtn;

    /// <summary>ボイス付きSPストーリー開始ポップアップオブジェクト</summary>
    public GameObject SpVoiceStory;

    /// <summary>ボイス付きSPストーリータイトルテキスト</summary>
    public Text SpVoiceStoryTitle;

    /// <summary>ボイス付きSPストーリー解放レベルテキスト</summary>
    public Text SpVoiceStoryLevel;

    /// <summary>ボイス付きSPストーリーサンプルスチル兼再生ボタン画像オブジェクト</summary>
    public Image SpVoiceStoryVoiceImg;

    /// <summary>ボイス付きSPストーリー開始ボタンオブジェクト</summary>
    public Button SpVoiceStorySpBtn;

    /// <summary>ボイス付きSPストーリーポップアップの通常ストーリー開始ボタンオブジェクト</summary>
    public Button SpVoiceStoryNormalBtn;

    /// <summary>ありがとうカード消費ポップアップオブジェクト</summary>
    public GameObject TicketConsumePopup;

    /// <summary>ありがとうカード消費ストーリータイトルテキスト</summary>
    public Text TicketConsumeStoryTitle;

    /// <summary>ありがとうカード消費説明テキスト</summary>
    public Text TicketConsumeDescription;

    /// <summary>
    /// Shown instead of the title and normal description when the episode costs no tickets. It
    /// carries the title itself as rich text.
    /// </summary>
    public Text TicketConsumeDescriptionFree;

    /// <summary>ありがとうカード消費OKボタン</summary>
    public Button TicketConsumeOkBtn;

    /// <summary>ありがとうカード消費SPバナー</summary>
    public Button TicketConsumeSpBanner;

    /// <summary>ありがとうカード消費CLEARハートオブジェクト</summary>
    public GameObject TicketConsumeClearImg;

    /// <summary>ありがとうカード消費カード画像オブジェクト</summary>
    public GameObject TicketImg;

    /// <summary>SP開放説明ポップアップオブジェクト</summary>
    public GameObject SpDescriptionPopup;

    /// <summary>SP開放説明クリアレベルテキスト</summary>
    public Text SpDescriptionStoryLevel;

    /// <summary>簡易SP開放説明ポップアップオブジェクト</summary>
    public GameObject SimpleSpDescriptionPopup;

    /// <summary>簡易SP開放説明クリアレベルテキスト</summary>
    public Text SimpleSpDescriptionStoryLevel;

    /// <summary>SP開放条件未達成用ポップアップオブジェクト</summary>
    public GameObject SpNoCondition;

    /// <summary>SP開放条件を満たす方法説明用ポップアップオブジェクト</summary>
    public GameObject SpHowTo;

    /// <summary>はじめてのミッションモーダルオブジェクト</summary>
    public GameObject FirstMissionCharange;

    //通知
    public GameObject GaoTalk;
    
    /// <summary>イベント過去ストーリー一覧ポップアップオブジェクト</summary>
    public GameObject EventPastStoryPopup;

    /// <summary>
    /// Added in Awake. GetSampleStill and GetSampleVoiceStill load sample still sprites through it.
    /// </summary>
    private Api.ResRequest resRequest;
    private Api.TItemAPI tItem;

    /// <summary>
    /// PlaySampleVoice downloads voice asset bundles through this component.
    /// </summary>
    private CachingLoadAssetBundle cachingLoadAssetBundle;

    /// <summary>
    /// Callback type for DoLerpAlphaScale. It runs once the fade has set its exact end values.
    /// </summary>
    public delegate void Action();

    /// <summary>
    /// Callback type for DoLerpFillAmount, run after the fill reaches its target.
    /// </summary>
    public delegate void HeartAction();

    /// <summary>
    /// Callback type for DoLerpNumber, run after the final count is written.
    /// </summary>
    public delegate void NumberAction();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            tItem = gameObject.AddComponent<Api.TItemAPI>();
            resRequest = gameObject.AddComponent<Api.ResRequest>();
            cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
        }
    }

    /// <summary>
    /// The activeSelf check makes the fade-in and the incoming-message sound run once per showing.
    /// While the flag stays set and the panel is already active, nothing happens.
    /// </summary>
    void Update()
    {
        if (GaoTalkPushWrap.isShowing)
        {
            if (!GaoTalk.activeSelf)
            {
                GaoTalk.SetActive(true);
                StartCoroutine(DoLerpAlphaScale(GaoTalk.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => SoundEffectPlayer.Instance.PlayIncomingMsg()));
            }
        }
    }

    public void HideGaoTalkPush()
    {
        // Zooms out from scale 1 to 1.4 while fading. Closing is then handed to GaoTalkPushWrap.
        // If the flag is still set when the panel becomes inactive, Update shows it again.
        StartCoroutine(DoLerpAlphaScale(GaoTalk.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.2f, () => GaoTalk.GetComponent<GaoTalkPushWrap>().closePopup()));
    }

    /// <summary>
    /// Holds the running background fade-out so ShowBg can cancel it. It is cleared when the
    /// fade-out finishes or is stopped.
    /// </summary>
    private Coroutine bgHideCoroutine;

    public void ShowBg()
    {
        // Guard so a second Show call while the background is up does not restart its fade from
        // alpha 0; a fade-out in progress is stopped and the background fades back in.
        if (!Bg.activeSelf || bgHideCoroutine != null)
        {
            if (bgHideCoroutine != null)
            {
                StopCoroutine(bgHideCoroutine);
                bgHideCoroutine = null;
            }
            // The fade always starts from alpha 0, so a background caught half-faded snaps to
            // transparent before fading back in.
            StartCoroutine(DoLerpAlphaScale(Bg.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.2f, () => { }));
        }
    }

    public void HideBg()
    {
        if (Bg.activeSelf)
        {
            // Only an active background is faded out. The callback clears the handle before
            // deactivating, so a later ShowBg sees a plain inactive background.
            bgHideCoroutine = StartCoroutine(DoLerpAlphaScale(Bg.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f, () => { bgHideCoroutine = null; Bg.SetActive(false); }));
        }
    }

    /// <summary>
    /// PreCharaId must name a direct child of the panel's "Bg" child; otherwise Find returns null
    /// and the next line throws. Every sibling is hidden first so only that character's art is
    /// shown. This method does not raise the background, while HideCharaDetail lowers it.
    /// </summary>
    public void ShowCharaDetail(string PreCharaId)
    {
        foreach (Transform t in CharaDetail.transform.Find("Bg").transform)
        {
            t.gameObject.SetActive(false);
        }

        CharaDetail.transform.Find("Bg/" + PreCharaId).gameObject.SetActive(true);
        StartCoroutine(DoLerpAlphaScale(CharaDetail.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.2f, () => { }));
    }

    public void HideCharaDetail()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(CharaDetail.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f, () =>
        {
            CharaDetail.SetActive(false);
            // Any character voice still playing is stopped once the panel is gone.
            VoicePlayer.instance.StopVoice();
        }));
    }

    public void ShowFirstCharaSelect()
    {
        SoundEffectPlayer.Instance.PlayPopupOpen();
        // Scaling from 1.4 down to 1 makes the panel zoom in as it fades.
        StartCoroutine(DoLerpAlphaScale(FirstCharaSelect.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }
    public void HideFirstCharaSelect()
    {
        CloseAll(FirstCharaSelect);
    }

    public void ShowFirstMissionCharange()
    {
        SoundEffectPlayer.Instance.PlayPopupOpen();
        StartCoroutine(DoLerpAlphaScale(FirstMissionCharange.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    public void HideFirstMissionCharange()
    {
        // ClosePopup keeps the background up because ShowBeginnerMission follows at once. Its
        // ShowBg call finds the background active with no fade-out running, so it does nothing.
        ClosePopup(FirstMissionCharange);
        ShowBeginnerMission();
    }

    public void ShowAlbumDetail(TStill still)
    {
        // The panel is activated at alpha 0, so it is in the scene but invisible while its
        // controller downloads data. ShowAlbumDetailCallBack later makes it visible.
        AlbumDetail.GetComponent<CanvasGroup>().alpha = 0f;
        AlbumDetail.SetActive(true);

        AlbumDetail.GetComponent<AlbumDetailController>().DownloadAlbumDetailData(still);
    }

    // JSONダウンロードコールバック完了後に呼ばれる。
    public void ShowAlbumDetailCallBack()
    {
        AlbumDetail.GetComponent<CanvasGroup>().alpha = 1f;
        StartCoroutine(DoLerpAlphaScale(AlbumDetail.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.2f, () => { }));
    }

    public void HideAlbumDetail()
    {
        // The background is not touched here. Voice playback stops after the fade.
        StartCoroutine(DoLerpAlphaScale(AlbumDetail.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.2f, () =>
        {
            AlbumDetail.SetActive(false);
            VoicePlayer.instance.StopVoice();
        }));
    }

    /// <summary>
    /// Prepares the same panel as ShowAlbumDetail, but fetches event still data instead.
    /// </summary>
    public void ShowEventAlbumDetail(TEventStill eventStill)
    {
        AlbumDetail.GetComponent<CanvasGroup>().alpha = 0f;
        AlbumDetail.SetActive(true);

        AlbumDetail.GetComponent<AlbumDetailController>().DownloadEventAlbumDetailData(eventStill);
    }

    public void ShowBeginnerMission()
    {
        ShowBg();
        StartCoroutine(DoLerpAlphaScale(BeginnerMission.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }
    public void HideBeginnerMission()
    {
        CloseAll(BeginnerMission);
    }

    public void ShowSpStory(TEpisode episode)
    {
        ShowBg();
        // Title reads as "name - title", with the same join used by the other story popups.
        SpStoryTitle.text = episode.episode_name + " - " + episode.episode_title;
        SpStoryLevel.text = episode.lovers_level;
        GetSampleStill(SpStorySampleStill, episode.still_id);

        //ボタンのイベント初期化
        SpStoryVoiceBtn.onClick.RemoveAllListeners();
        SpStoryNormalBtn.onClick.RemoveAllListeners();
        SpStorySpBtn.onClick.RemoveAllListeners();

        SpStoryVoiceBtn.onClick.AddListener(() => PlaySampleVoice(episode.sample_voice));
        SpStoryNormalBtn.onClick.AddListener(() => SpStoryToNormal(episode, SpStory));
        SpStorySpBtn.onClick.AddListener(() => SpStoryToSp(episode, SpStory));

        StartCoroutine(DoLerpAlphaScale(SpStory.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    public void HideSpStory()
    {
        CloseAll(SpStory);
    }

    public void ShowSpVoiceStory(TEpisode episode)
    {
        ShowBg();
        SpVoiceStoryTitle.text = episode.episode_name + " - " + episode.episode_title;
        SpVoiceStoryLevel.text = episode.lovers_level;
        // The still here is looked up by the sample voice file name plus ".png". The same image
        // stands in for the play button, so no voice button listener is wired in this popup.
        GetSampleVoiceStill(SpVoiceStoryVoiceImg, episode.sample_voice);

        //ボタンのイベント初期化
        SpVoiceStoryNormalBtn.onClick.RemoveAllListeners();
        SpVoiceStorySpBtn.onClick.RemoveAllListeners();

        SpVoiceStoryNormalBtn.onClick.AddListener(() => SpStoryToNormal(episode, SpVoiceStory));
        SpVoiceStorySpBtn.onClick.AddListener(() => SpStoryToSp(episode, SpVoiceStory));

        StartCoroutine(DoLerpAlphaScale(SpVoiceStory.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    public void HideSpVoiceStory()
    {
        CloseAll(SpVoiceStory);
    }

    /// <summary>
    /// チケットを消費して開くストーリー開始確認ポップアップを表示(選択したストーリー引数付き)
    /// </summary>
    /// <param name="episode">エピソード情報</param>
    public void ShowTicketConsume(TEpisode episode, bool isSp)
    {
        ShowBg();
        TicketConsumeStoryTitle.text = episode.episode_name + " - " + episode.episode_title;

        //ticketが0の場合はチケット不要
        if (episode.ticket.Equals("0"))
        {
            TicketImg.SetActive(false);
            TicketConsumeStoryTitle.gameObject.SetActive(false);
            TicketConsumeDescription.gameObject.SetActive(false);
            TicketConsumeDescriptionFree.gameObject.SetActive(true);

            if (episode.is_special.Equals("0"))
            {
                TicketConsumeDescriptionFree.text = "<size=55>" + episode.episode_name + " - " + episode.episode_title + "</size>" + "\n\nストーリーを開始しますか？" + "\n\n" + "<color=#FFFF25>※一度読んだストーリーは" + "\n" + "チケット消費なしで読めます。</color>";
            }
            else if (episode.is_special.Equals("1"))
            {
                TicketConsumeDescriptionFree.text = "<size=55>" + episode.episode_name + " - " + episode.episode_title + "</size>" + "\n\nボイス付きストーリーを開始しますか？" + "\n\n" + "<color=#FFFF25>※一度読んだストーリーは" + "\n" + "チケット消費なしで読めます。</color>";
            }
            else if (episode.is_special.Equals("2"))
            {
                TicketConsumeDescriptionFree.text = "<size=55>" + episode.episode_name + " - " + episode.episode_title + "</size>" + "\n\nボイス＆スチル付きストーリーを開始しますか？" + "\n\n" + "<color=#FFFF25>※一度読んだストーリーは" + "\n" + "チケット消費なしで読めます。</color>";
            }
        }
        else
        {
            TicketImg.SetActive(true);
            TicketConsumeStoryTitle.gameObject.SetActive(true);
            TicketConsumeDescription.gameObject.SetActive(true);
            TicketConsumeDescriptionFree.gameObject.SetActive(false);

            if (episode.is_special.Equals("0"))
            {
                TicketConsumeDescription.text = "チケットを" + episode.ticket + "枚消費して" + "\n" + "ストーリーを開始しますか？";
            }
            else if (episode.is_special.Equals("1"))
            {
                TicketConsumeDescription.text = "チケットを" + episode.ticket + "枚消費して" + "\n" + "ボイス付きストーリーを開始しますか？";
            }
            else if (episode.is_special.Equals("2"))
            {
                TicketConsumeDescription.text = "チケットを" + episode.ticket + "枚消費して" + "\n" + "ボイス＆スチル付きストーリーを開始しますか？";
            }
        }

        if (isSp)
        {
            TicketConsumeClearImg.SetActive(true);
        }
        else
        {
            TicketConsumeClearImg.SetActive(false);
        }

        if (Chara.instance.IsClearLoveEndCondition())
        {
            TicketConsumeSpBanner.gameObject.SetActive(false);
        }
        else
        {
            TicketConsumeSpBanner.gameObject.SetActive(true);
        }

        //ボタンのイベント初期化
        TicketConsumeOkBtn.onClick.RemoveAllListeners();
        TicketConsumeSpBanner.onClick.RemoveAllListeners();

        // The OK button carries this episode and isSp into OnClickStoryStart.
        TicketConsumeOkBtn.onClick.AddListener(() => OnClickStoryStart(episode, isSp));
        TicketConsumeSpBanner.onClick.AddListener(() => ShowSpDescription());

        StartCoroutine(DoLerpAlphaScale(TicketConsumePopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    /// <summary>
    /// チケットを消費して開くストーリー開始確認ポップアップを表示
    /// </summary>
    public void ShowTicketConsume()
    {
        ShowBg();

        StartCoroutine(DoLerpAlphaScale(TicketConsumePopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    public void HideTicketConsume()
    {
        CloseAll(TicketConsumePopup);
    }

    public void ShowSpDescription()
    {
        // ClosePopup keeps the background up while the description replaces the ticket popup.
        ClosePopup(TicketConsumePopup);
        ShowBg();
        // Prefixing an empty string converts the returned level to text.
        SpDescriptionStoryLevel.text = "" + Chara.instance.GetLoveEndConditionLv();
        StartCoroutine(DoLerpAlphaScale(SpDescriptionPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }
    public void ShowSimpleSpDescription()
    {
        ShowBg();
        SimpleSpDescriptionStoryLevel.text = "" + Chara.instance.GetLoveEndConditionLv();
        StartCoroutine(DoLerpAlphaScale(SimpleSpDescriptionPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    public void HideSpDescription()
    {
        ClosePopup(SpDescriptionPopup);
        // Returning to the ticket popup calls ShowBg, which does nothing while the background
        // stays up.
        ShowTicketConsume();
    }
    public void HideSimpleSpDescription()
    {
        // This popup opens on its own, so closing it lowers the background too.
        CloseAll(SimpleSpDescriptionPopup);
    }

    /// <summary>
    /// ありがとうストーリーSP解放条件未達成用ポップアップを表示
    /// </summary>
    public void ShowSpNoCondition(TEpisode episode)
    {
        ShowBg();
        // Child panels are found by path on each call. The renaming of any of them makes Find
        // return null and this throws. The required level comes from the episode, and the current
        // one from Chara.
        SpNoCondition.transform.Find("PopupBg/NeedLvImg/LvText").GetComponent<Text>().text = episode.lovers_level;
        SpNoCondition.transform.Find("PopupBg/LvBg/NowLvText").GetComponent<Text>().text = Chara.instance.getLoversLevel();
        SpNoCondition.transform.Find("PopupBg/LoveLvButton").GetComponent<Button>().onClick.RemoveAllListeners();
        SpNoCondition.transform.Find("PopupBg/LoveLvButton").GetComponent<Button>().onClick.AddListener(() => ShowSpStoryHowTo(episode));
        StartCoroutine(DoLerpAlphaScale(SpNoCondition.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    public void HideSpNoCondition()
    {
        CloseAll(SpNoCondition);
    }

    /// <summary>
    /// Replaces the no-condition popup while keeping the background. The candy button closes
    /// everything and opens the candy popup. The talk button loads the Talk scene.
    /// </summary>
    public void ShowSpStoryHowTo(TEpisode episode)
    {
        ClosePopup(SpNoCondition);
        ShowBg();
        SpHowTo.transform.Find("Bg1/UseCandyBtn").GetComponent<Button>().onClick.RemoveAllListeners();
        SpHowTo.transform.Find("Bg2/ToTalkBtn").GetComponent<Button>().onClick.RemoveAllListeners();
        SpHowTo.transform.Find("Bg1/UseCandyBtn").GetComponent<Button>().onClick.AddListener(() => ToUseCandy(episode, SpHowTo));
        SpHowTo.transform.Find("Bg2/ToTalkBtn").GetComponent<Button>().onClick.AddListener(() => ToTalk(SpHowTo));
        StartCoroutine(DoLerpAlphaScale(SpHowTo.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    public void HideSpStoryHowTo()
    {
        CloseAll(SpHowTo);
    }
    
    /// <summary>
    /// Same how-to popup opened from the beginner mission panel. The candy handler here needs no
    /// episode.
    /// </summary>
    public void ShowSpStoryHowTo()
    {
        ClosePopup(BeginnerMission);
        ShowBg();
        SpHowTo.transform.Find("Bg1/UseCandyBtn").GetComponent<Button>().onClick.RemoveAllListeners();
        SpHowTo.transform.Find("Bg2/ToTalkBtn").GetComponent<Button>().onClick.RemoveAllListeners();
        SpHowTo.transform.Find("Bg1/UseCandyBtn").GetComponent<Button>().onClick.AddListener(()=> ToUseCandy(SpHowTo));
        SpHowTo.transform.Find("Bg2/ToTalkBtn").GetComponent<Button>().onClick.AddListener(() => ToTalk(SpHowTo));
        StartCoroutine(DoLerpAlphaScale(SpHowTo.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    /// <summary>
    /// イベント過去ストーリー一覧モーダルを表示
    /// </summary>
    /// <param name="eventEpisodes">イベントエピソード配列</param>
    /// <param name="stageId">StageID</param>
    /// <param name="eventMasterId">EventPlotMasterId</param>
    public void ShowEventPastStoryPopup(TEventEpisode[] eventEpisodes, int stageId, string eventMasterId)
    {
        ShowBg();
        // Contents are filled before the fade starts, so the list is never shown empty.
        EventPastStoryPopup.GetComponent<EventPastStoryPopupController>().SetContents(eventEpisodes, stageId, eventMasterId);
        StartCoroutine(DoLerpAlphaScale(EventPastStoryPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => { }));
    }

    /// <summary>
    /// イベント過去ストーリー一覧モーダルを閉じる
    /// </summary>
    public void HideEventPastStoryPopup()
    {
        CloseAll(EventPastStoryPopup);
    }

    /// <summary>
    /// Fades out over 0.15 s while growing from scale 1 to 1.4. The background is left up so
    /// another popup can take over. The panel is deactivated and voice stopped only after the fade.
    /// </summary>
    public void ClosePopup(GameObject go)
    {
        StartCoroutine(DoLerpAlphaScale(go.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () =>
        {
            go.SetActive(false);
            VoicePlayer.instance.StopVoice();
        }));
    }

    /// <summary>
    /// Same fade-out as ClosePopup, but also lowers the background, ending the popup chain.
    /// </summary>
    public void CloseAll(GameObject go)
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(go.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () =>
        {
            go.SetActive(false);
            VoicePlayer.instance.StopVoice();
        }));
    }

    /// <summary>
    /// SPストーリーから通常ストーリーへ遷移するメソッド
    /// </summary>
    public void SpStoryToNormal(TEpisode episode, GameObject go)
    {
        // The normal route always reaches the ticket popup with isSp false, so the clear heart is
        // hidden and OnClickStoryStart sets isSpecial to 0.
        ClosePopup(go);
        ShowTicketConsume(episode, false);
    }

    /// <summary>
    /// 通常ストーリーからSPストーリーへ遷移するメソッド
    /// </summary>
    public void SpStoryToSp(TEpisode episode, GameObject go)
    {
        // An episode with is_special "0" has no SP version. The call does nothing and the popup
        // stays open.
        if(!episode.is_special.Equals("0"))
        {
            // Both levels are parsed as integers and throw on non-numeric text. For example,
            // required "10" and current "12" lead to the ticket popup with isSp true. Required
            // "15" against current "12" leads to the no-condition popup instead.
            if(int.Parse(episode.lovers_level) <= int.Parse(Chara.instance.getLoversLevel()))
            {
                ClosePopup(go);
                ShowTicketConsume(episode, true);
            }
            else
            {
                ClosePopup(go);
                ShowSpNoCondition(episode);
            }
        }
    }

    /// <summary>
    /// チケットを消費してストーリーを開始する。チケットが足りない場合はチケット購入ポップアップを表示する。
    /// </summary>
    private void OnClickStoryStart(TEpisode episode, bool isSp)
    {
        //OKボタンを押せなくする
        TicketConsumeOkBtn.enabled = false;

        CloseAll(TicketConsumePopup);

        if (isSp)
        {
            // Only the SP route passes the episode's is_special through. The normal route forces 0
            // even for special episodes.
            StoryController.isSpecial = int.Parse(episode.is_special);
        }
        else
        {
            StoryController.isSpecial = 0;
        }

        // Free or bought tickets must each cover the cost on their own; the two counts are not
        // added. With a cost of 3, 2 free and 2 bought, the buy popup opens even though 4 tickets
        // exist.
        if (int.Parse(Me.instance.getFreeTicket()) >= int.Parse(episode.ticket) || int.Parse(Me.instance.getBuyTicket()) >= int.Parse(episode.ticket))
        {
            GameObject.FindObjectOfType<CharaStoryController>().ConsumeTicket(episode);
        }
        else
        {
            PopupManager.instance.ShowSelectBuyTicket();
            // The button is re-enabled only on the shortfall path, so the player can retry after
            // buying.
            TicketConsumeOkBtn.enabled = true;
        }
    }

    public void ToTalk(GameObject go)
    {
        AppUtil.LoadLevel("Talk");
    }
    public void ToGacha(GameObject go)
    {
        CloseAll(go);
        FooterController.instance.activeGacha();
    }

    /// <summary>
    /// 選択中キャラのスチル情報からファイル名を取得し、サンプル画像を読み込む。
    /// </summary>
    /// <param name="img">The image.</param>
    /// <param name="still_id">Still_id.</param>
    private void GetSampleStill(Image img, string still_id)
    {
        string filename = null;
        // Character ids start at 1, so id "2" reads Status[1]. Its still list is searched linearly
        // for the id.
        TStill[] still = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].t_still;
        for (int i = 0; i < still.Length; i++)
        {
            if (still[i].still_id.Equals(still_id))
            {
                filename = still[i].file_name;
                break;
            }
        }

        // With no matching still, no request is made and the image keeps its previous sprite.
        if (filename != null)
        {
            filename += ".png";
            resRequest.GetSampleStillImage(filename, 
                (isSuccess, sp) =>
                {
                    if (isSuccess)
                    {
                        img.sprite = sp;
                        sp = null;
                    }
                });
        }
    }

    private void GetSampleVoiceStill(Image img, string fileName)
    {
        // A null name skips loading, leaving the old sprite in place.
        if (fileName != null)
        {
            fileName += ".png";
            resRequest.GetSampleStillImage(fileName, 
                (isSuccess, sp) =>
                {
                    if (isSuccess)
                    {
                        img.sprite = sp;
                        sp = null;
                    }
                });
        }
    }

    private void PlaySampleVoice(string fileName)
    {
        // Null or empty names play nothing. The bundle is fetched by file name, and the clip
        // inside it has the same name.
        if (StringUtil.isNotNullOrNotEmpty(fileName))
        {
            cachingLoadAssetBundle.LoadAssetBundle(
                "http://game.example/assets/voice/" + fileName, 
                fileName, 1, 
                (isSuccess, bundle) =>
                {
                    if (isSuccess)
                    {
                        VoicePlayer.instance.PlayVoice(bundle.LoadAsset<AudioClip>(fileName));
                        bundle = null;
                    }
                });
        }
    }

    private void ToUseCandy(TEpisode episode, GameObject go)
    {
        // The popup and background close before the candy popup opens. That popup opens only when
        // its adapter exists in the scene.
        CloseAll(go);
        if(CommonMenuPopupAdapter.instance != null)
        {
            CommonMenuPopupAdapter.instance.ShowUseCandyPopup();
        }
    }

    private void ToUseCandy(GameObject go)
    {
        CloseAll(go);
        if(CommonMenuPopupAdapter.instance != null)
        {
            CommonMenuPopupAdapter.instance.ShowUseCandyPopup();
        }
    }


    /// <summary>
    /// Activates the object, sets the start values, then steps once per frame with t = timer /
    /// time. Mathf.Lerp clamps t to 0..1, so an overshooting last frame is harmless. For example,
    /// scale 1.4 to 1 is 1.2 halfway through. With time 0, t is infinite, clamps to 1, and the loop
    /// ends after one frame. Exact end values are written before the callback runs.
    /// </summary>
    public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback)
    {
        float timer = 0f;
        c.gameObject.SetActive(true);
        c.alpha = fromAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);
        while (timer <= time)
        {
            timer += Time.deltaTime;
            c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
            c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
            yield return null;
        }
        c.alpha = toAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Same timed stepping as DoLerpAlphaScale, applied to an image's fill amount.
    /// </summary>
    public IEnumerator DoLerpFillAmount(Image i, float now, float to, float time, HeartAction callback)
    {
        float timer = 0f;
        i.fillAmount = now;
        while (timer <= time)
        {
            timer += Time.deltaTime;
            i.fillAmount = Mathf.Lerp(now, to, timer / time);
            yield return null;
        }
        i.fillAmount = to;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Counts a number up or down over time, shown as "value / next". next is read once, at the
    /// start, from Chara's necessary points.
    /// </summary>
    public IEnumerator DoLerpNumber(Text t, int now, int to, float time, NumberAction callback)
    {
        float timer = 0f;
        string next = Chara.instance.getNecessaryPoint();
        // The first frame shows the bare starting number, without the " / next" suffix.
        t.text = string.Empty + now;
        while (timer <= time)
        {
            timer += Time.deltaTime;
            // The int cast truncates. From 10 to 20, the text reads "15 / next" halfway through.
            t.text = ((int)Mathf.Lerp(now, to, timer / time)) + " / " + next;
            yield return null;
        }
        t.text = to + " / " + next;
        if (callback != null)
        {
            callback();
        }
    }
}
