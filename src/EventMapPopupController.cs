/*
 * Manages the event map's popups: each Show method fills a popup with event data, activates it and
 * fades it in while it zooms from 1.4 to 1, and each Hide method fades it out while it grows back
 * to 1.4, deactivating it when the fade ends. Every animation goes through DoLerpAlphaScale, whose
 * completion callback is the only place objects get deactivated, so a hiding popup counts as
 * active until its fade finishes. Most story popups first call ShowBg, which hides the map and
 * footer, and their Hide methods call HideBg, which restores them once Bg has faded out. The web
 * page popup pairs with BgBlack, and AllHide resets everything at once.
 */
using UnityEngine;
using System.Collections;

// <summary>
// ポップアップ管理
// </summary>
public class EventMapPopupController : MonoBehaviour
{
    // ==================== Property ====================
    public static EventMapPopupController Instance;

    /// <summary>
    /// Backdrop for the story popups; while it is shown EventMap and EventMapFooter are kept
    /// inactive.
    /// </summary>
    public GameObject Bg;
    /// <summary>
    /// Dark backdrop used behind the web page popup, separate from Bg.
    /// </summary>
    public GameObject BgBlack;
    public GameObject NormalPopup;                      // 通常小ポップアップ
    public GameObject NormalRewardPopup;                // 通常小ポップアップ
    public GameObject AppealAndRewardPopup;             // 説明と報酬中ポップアップ
    public GameObject TalkPopup;                        // 会話小ポップアップ
    public GameObject TalkAppealAndRewardPopup;         // 会話中ポップアップ
    public GameObject GachaPopup;                       // ガチャポップアップ
    public GameObject EventWebInformationPopup;         // ウェブビューポップアップ
    public GameObject NoGemPopup;                       // ジェムが足りないポップアップ
    public GameObject NoGachaItemPopup;                 // ガチャキャンペーンアイテムがないポップアップ
    public GameObject WebViewObject;                    // ウェブビューオブジェクト
    public GameObject EventMapFooter;
    public GameObject EventMap;
    public GameObject PresentCountdownPopup;            // プレゼントカウントダウンポップアップ
    public GameObject PresentPopup;                     // プレゼントポップアップ

    /// <summary>
    /// Non-null only from the start of a HideBg fade until its callback runs, which is how ShowBg
    /// can tell a fade-out from a fully shown Bg.
    /// </summary>
    private Coroutine bgHideCoroutine;                  // Bg fade-out in progress

    // <summary>
    // Awake
    // </summary>
    void Awake()
    {
        // Only the first instance is kept, so a later copy leaves Instance pointing at the earlier
        // one.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    // <summary>
    // OnDestroy
    // </summary>
    void OnDestroy()
    {
        Instance = null;
    }

    // <summary>
    // ポップアップ表示状態リセット
    // </summary>
    public void AllHide()
    {
        // Both backdrop hides check activeSelf themselves, so calling them unconditionally does
        // nothing when the backdrops are already hidden.
        HideBg();
        HideBlackBg();
        
        // 出ているポップアップを隠す
        if (WebViewObject.activeInHierarchy)
        {
            HideEventWebInfoPopup();
        }

        if (NormalPopup.activeInHierarchy)
        {
            HideNormalPopup();
        }

        if (NormalRewardPopup.activeInHierarchy)
        {
            HideNormalRewardPopup();
        }
        
        if (TalkPopup.activeInHierarchy)
        {
            HideTalkPopup();
        }
        
        if (TalkAppealAndRewardPopup.activeInHierarchy)
        {
            HideTalkAppealAndRewardPopup();
        }
        
        if (GachaPopup.activeInHierarchy)
        {
            HideGachaPopup();
        }
        
        if (AppealAndRewardPopup.activeInHierarchy)
        {
            HideAppealRewardPopup();
        }
        
        if (NoGemPopup.activeInHierarchy)
        {
            HideNoGemPopup();
        }

        if (PresentCountdownPopup.activeInHierarchy)
        {
            HidePresentCountdownPopup();
        }

        if (PresentPopup.activeInHierarchy)
        {
            HidePresentPopup();
        }

        if (NoGachaItemPopup.activeInHierarchy)
        {
            HideNoGachaItemPopup();
        }
    }

    // <summary>
    // Bg表示
    // </summary>
    public void ShowBg()
    {
        // The second condition lets a Show interrupt a running fade-out; without it Bg would still
        // count as active and the fade-out would finish and deactivate it under the new popup.
        if (!Bg.activeSelf || bgHideCoroutine != null)
        {
            if (bgHideCoroutine != null)
            {
                // Stopping the fade-out also drops its callback, so Bg is not deactivated and the
                // map is not switched back on.
                StopCoroutine(bgHideCoroutine);
                bgHideCoroutine = null;
            }
            EventMapFooter.SetActive(false);
            EventMap.SetActive(false);
            // Bg fades in from alpha 0 at constant scale over 0.2 s; this fade-in is not tracked,
            // so it cannot be cancelled by HideBg.
            StartCoroutine(DoLerpAlphaScale(Bg.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.2f, delegate {}));
        }
    }
    
    // <summary>
    // Bg非表示
    // </summary>
    public void HideBg()
    {
        // While a fade-out is running the object is still active, so a second call restarts the
        // fade-out.
        if (Bg.activeSelf)
        {
            if (bgHideCoroutine != null)
            {
                StopCoroutine(bgHideCoroutine);
            }
            // The 0.15 s fade-out's callback is the point where the map and footer come back, so
            // they stay hidden for the whole fade.
            bgHideCoroutine = StartCoroutine(DoLerpAlphaScale(Bg.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f, delegate
            {
                bgHideCoroutine = null;
                Bg.SetActive(false);
                EventMapFooter.SetActive(true);
                EventMap.SetActive(true);
            }));
        }
    }

    // <summary>
    // 暗転Bg表示
    // </summary>
    public void ShowBlackBg()
    {
        // BgBlack remains active until its fade-out callback runs, so a call during that fade-out
        // finds it active and starts nothing.
        if (!BgBlack.activeSelf)
        {
            StartCoroutine(DoLerpAlphaScale(BgBlack.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.2f, delegate { }));
        }
    }
    
    // <summary>
    // 暗転Bg非表示
    // </summary>
    public void HideBlackBg()
    {
        if (BgBlack.activeSelf)
        {
            StartCoroutine(DoLerpAlphaScale(BgBlack.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f, delegate
            {
                BgBlack.SetActive(false);
            }));
        }
    }

    // <summary>
    // 外部Webページ案内ポップアップ表示
    // </summary>
    public void ShowEventWebInfoPopup()
    {
        // Clears the static Url on EventWebInfoPopup so that a previously set address is not
        // carried over.
        EventWebInfoPopup.Url = string.Empty;
        // Alpha is forced to 0 before activation so the panel is invisible until
        // ShowEventWebInfoPopupCallBack plays the fade-in.
        EventWebInformationPopup.GetComponent<CanvasGroup>().alpha = 0f;
        EventWebInformationPopup.SetActive(true);
    }
    
    // <summary>
    // 外部Webページ案内ポップアップ表示
    // </summary>
    // <param name="url">Field url.</param>
    public void ShowEventWebInfoPopup(string url)
    {
        EventWebInfoPopup.Url = url;
        EventWebInformationPopup.GetComponent<CanvasGroup>().alpha = 0f;
        EventWebInformationPopup.SetActive(true);
    }

    // <summary>
    // 外部Webページ案内ポップアップ表示コールバック
    // </summary>
    // <param name="webView">Web view.</param>
    public void ShowEventWebInfoPopupCallBack(UniWebView webView)
    {
        ShowBlackBg();
        EventWebInformationPopup.GetComponent<CanvasGroup>().alpha = 1f;
        SoundEffectPlayer.Instance.PlayPopupOpen();
        // The native web view is shown only in the completion callback, after the 0.2 s fade and
        // zoom from 1.4 to 1 have ended, so it appears over a settled panel.
        StartCoroutine(DoLerpAlphaScale(EventWebInformationPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { webView.Show(); }));
    }

    // <summary>
    // 外部Webページ案内ポップアップ非表示
    // </summary>
    public void HideEventWebInfoPopup()
    {
        HideBlackBg();
        // The web view is hidden and its object deactivated right away, before the panel's 0.15 s
        // fade-out starts.
        WebViewObject.GetComponent<UniWebView>().Hide();
        WebViewObject.SetActive(false);
        StartCoroutine(DoLerpAlphaScale(EventWebInformationPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            EventWebInformationPopup.SetActive(false);
        }));
    }

    // <summary>
    // 通常ポップアップ表示
    // </summary>
    public void ShowNormalPopup(TEventEpisode[] eventEpisodes, int stageId, bool isStop)
    {
        ShowBg();
        // The panel is activated before SetContents, and DoLerpAlphaScale then resets it to alpha
        // 0 at scale 1.4 on its first step.
        NormalPopup.SetActive(true);
        NormalPopup.GetComponent<EventMapNormalPopupController>().SetContents(eventEpisodes, stageId, isStop);
        StartCoroutine(DoLerpAlphaScale(NormalPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // 通常ポップアップ非表示
    // </summary>
    public void HideNormalPopup()
    {
        HideBg();
        // The panel fades out while growing from 1 to 1.4 over 0.15 s, the same timing as Bg's
        // fade-out, and is deactivated only in the callback.
        StartCoroutine(DoLerpAlphaScale(NormalPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            NormalPopup.SetActive(false);
        }));
    }

    // <summary>
    // 通常報酬ポップアップ表示
    // </summary>
    public void ShowNormalRewardPopup(TEventEpisode[] eventEpisodes, int stageId, bool isStop)
    {
        ShowBg();
        NormalRewardPopup.SetActive(true);
        NormalRewardPopup.GetComponent<EventMapNormalRewardPopupController>().SetContents(eventEpisodes, stageId, isStop);
        StartCoroutine(DoLerpAlphaScale(NormalRewardPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // 通常報酬ポップアップ非表示
    // </summary>
    public void HideNormalRewardPopup()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(NormalRewardPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            NormalRewardPopup.SetActive(false);
        }));
    }

    // <summary>
    // 会話ポップアップ表示
    // </summary>
    public void ShowTalkPopup(TEventEpisode eventEpisode, bool isStop)
    {
        ShowBg();
        TalkPopup.SetActive(true);
        TalkPopup.GetComponent<EventMapTalkPopupController>().SetContents(eventEpisode, isStop);
        StartCoroutine(DoLerpAlphaScale(TalkPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // 会話ポップアップ非表示
    // </summary>
    public void HideTalkPopup()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(TalkPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            TalkPopup.SetActive(false);
        }));
    }

    // <summary>
    // 会話中ポップアップ表示
    // </summary>
    public void ShowTalkAppealAndRewardPopup(TEventEpisode eventEpisode, int stageId, bool isStop)
    {
        ShowBg();
        TalkAppealAndRewardPopup.SetActive(true);
        TalkAppealAndRewardPopup.GetComponent<EventMapTalkAppealAndRewardPopupController>().SetContents(eventEpisode, stageId, isStop);
        StartCoroutine(DoLerpAlphaScale(TalkAppealAndRewardPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // 会話中ポップアップ非表示
    // </summary>
    public void HideTalkAppealAndRewardPopup()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(TalkAppealAndRewardPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            TalkAppealAndRewardPopup.SetActive(false);
        }));
    }

    // <summary>
    // ガチャポップアップ表示
    // </summary>
    public void ShowGachaPopup(TEventEpisode eventEpisode)
    {
        ShowBg();
        GachaPopup.SetActive(true);
        GachaPopup.GetComponent<EventMapGachaPopupController>().SetContents(eventEpisode);
        StartCoroutine(DoLerpAlphaScale(GachaPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // ガチャポップアップ非表示
    // </summary>
    public void HideGachaPopup()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(GachaPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            GachaPopup.SetActive(false);
        }));
    }

    // <summary>
    // 説明と報酬ポップアップ表示
    // </summary>
    public void ShowAppealRewardPopup(TEventEpisode[] eventEpisodes, int stageId, bool isStop)
    {
        ShowBg();
        AppealAndRewardPopup.SetActive(true);
        AppealAndRewardPopup.GetComponent<EventMapAppealRewardPopupController>().SetContents(eventEpisodes, stageId, isStop);
        StartCoroutine(DoLerpAlphaScale(AppealAndRewardPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }
    
    // <summary>
    // 説明と報酬ポップアップ非表示
    // </summary>
    public void HideAppealRewardPopup()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(AppealAndRewardPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            AppealAndRewardPopup.SetActive(false);
        }));
    }

    // <summary>
    // ジェムが足りないというポップアップの表示
    /// </summary>
    public void ShowNoGemPopup()
    {
        // This popup does not touch Bg, so it opens over whatever backdrop and popup are already
        // showing.
        NoGemPopup.SetActive(true);
        StartCoroutine(DoLerpAlphaScale(NoGemPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // ジェムが足りないというポップアップの非表示
    /// </summary>
    public void HideNoGemPopup()
    {
        StartCoroutine(DoLerpAlphaScale(NoGemPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            NoGemPopup.SetActive(false);
        }));
    }

    // <summary>
    // プレゼントカウントダウンの表示
    /// </summary>
    public void ShowPresentCountdownPopup(TEventLimitStory EventLimitStory)
    {
        // Like the gem popup, the countdown popup leaves Bg and the map as they are.
        PresentCountdownPopup.SetActive(true);
        PresentCountdownPopup.GetComponent<PresentCountdownPopupController>().SetContents(EventLimitStory);
        StartCoroutine(DoLerpAlphaScale(PresentCountdownPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // プレゼントカウントダウンの非表示
    /// </summary>
    public void HidePresentCountdownPopup()
    {
        StartCoroutine(DoLerpAlphaScale(PresentCountdownPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            PresentCountdownPopup.SetActive(false);
        }));
    }

    // <summary>
    // プレゼントの表示
    /// </summary>
    public void ShowPresentPopup(TEventLimitStory EventLimitStory, TEventEpisode eventEpisode)
    {
        // Receives both the limited story and the episode and passes them on unchanged to
        // PresentPopupController.
        PresentPopup.SetActive(true);
        PresentPopup.GetComponent<PresentPopupController>().SetContents(EventLimitStory, eventEpisode);
        StartCoroutine(DoLerpAlphaScale(PresentPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // プレゼントの非表示
    /// </summary>
    public void HidePresentPopup()
    {
        StartCoroutine(DoLerpAlphaScale(PresentPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            PresentPopup.SetActive(false);
        }));
    }

    // <summary>
    // ガチャキャンペーンアイテムがない場合の表示
    /// </summary>
    public void ShowNoGachaItemPopup(TEventEpisode eventEpisode)
    {
        // Opens without changing Bg, on top of any popup already open.
        NoGachaItemPopup.SetActive(true);
        NoGachaItemPopup.GetComponent<EventMapNoGachaItemPopupController>().SetContents(eventEpisode);
        StartCoroutine(DoLerpAlphaScale(NoGachaItemPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate { }));
    }

    // <summary>
    // ガチャキャンペーンアイテムがない場合の非表示
    /// </summary>
    public void HideNoGachaItemPopup()
    {
        StartCoroutine(DoLerpAlphaScale(NoGachaItemPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            NoGachaItemPopup.SetActive(false);
        }));
    }

    // <summary>
    // フリートーク開始ボタンクリック
    /// </summary>
    public void OnClickFreeTalkBtn()
    {
        // The static flag is set before the scene load so it is already in place when the Talk
        // scene starts.
        TalkController.FromEventMapToFreeTalk = true;
        AppUtil.LoadLevel("Talk");
    }

    // <summary>
    // ジェムショップへ
    /// </summary>
    public void OnClickGemShopBtn()
    {
        // The gem popup is closed first, if showing, so it does not remain under the shop popup.
        if (NoGemPopup.activeSelf)
        {
            HideNoGemPopup();
        }

        CommonPopupManager.instance.viewShopCandyPopup();
    }

    // <summary>
    // ガチャへ
    /// </summary>
    public void OnClickGachaBtn()
    {
        // Same pattern as the free talk button: a static flag set before loading the Mypage scene.
        MypageActiveController.toShowGacha = true;
        AppUtil.LoadLevel("Mypage");
    }

    /// <summary>フェード</summary>
    /// <param name="c">コンポーネント</param>
    /// <param name="fromAlpha">フェード前の値</param>
    /// <param name="toAlpha">フェード後の値</param>
    /// <param name="fromScale">スケール前の値</param>
    /// <param name="toScale">スケール後の値</param>
    /// <param name="time">個別秒数</param>
    public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale,
        float time, Action callback)
    {
        // 管理用時間
        var timer = 0.0f;
        // 判別用に表示状態に設定
        c.gameObject.SetActive(true);
        // 値の初期化
        c.alpha = fromAlpha;
        // The start values are applied before the first yield, so a fade-in never shows a frame at
        // the previous alpha or scale; the Vector2 becomes a Vector3 with z set to 0.
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);
        // Runs until the elapsed time exceeds time; for 0.2 s at 60 fps that is about twelve
        // frames.
        while (timer <= time)
        {
            timer += Time.deltaTime;
            // t = timer / time; Mathf.Lerp clamps t to 0..1, so the last frame's overshoot stays
            // in range. At timer 0.1 of a 0.2 s fade-in, alpha is 0.5 and scale 1.4→1 gives 1.2.
            c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
            c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
            yield return null;
        }
        // 誤差も考え値を指定する
        c.alpha = toAlpha;
        // Exact end values are written after the loop because the last frame usually lands past
        // time, and the callback only runs once these values are set.
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Parameterless callback type used by DoLerpAlphaScale; it is declared here because the file
    /// has no using System.
    /// </summary>
    public delegate void Action();
}
