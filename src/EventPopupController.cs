/*
 * Runs the event screen's popups on one shared background. Most Show methods activate a popup and
 * fade it in from alpha 0 and scale 1.4 down to 1 over 0.2 seconds. Each Hide method reverses this
 * over 0.15 seconds and deactivates the popup in the completion callback. ShowBg and HideBg fade
 * the background alongside them and track a pending fade-out, so a show call arriving mid-fade
 * cancels it. The web information popup opens in two steps: ShowEventWebInfoPopup stores a URL and
 * activates the popup invisibly, and ShowEventWebInfoPopupCallBack later fades it in and then
 * shows the given web view.
 */
using System.Collections;
using UnityEngine;

public class EventPopupController : MonoBehaviour
{
    public delegate void Action();
    /// <summary>
    /// Set only by the first instance to wake, but destroying any instance clears it.
    /// </summary>
    public static EventPopupController Instance;
    public GameObject Bg;
    public GameObject EventWebInformationPopup;
    public GameObject EventHowToPopup;
    public GameObject EventTalkStartPopup;
    public GameObject EventNotEnoughPopup;
    public GameObject EventTalkFinishPopup;
    public GameObject WebViewObject;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Holds the running background fade-out so ShowBg can stop it before its callback deactivates
    /// Bg; null when no fade-out is pending.
    /// </summary>
    private Coroutine bgHideCoroutine;

    public void ShowBg()
    {
        // The coroutine re-activates Bg itself, so this check only skips a fade-in when Bg is
        // already showing and not fading out.
        if (!Bg.activeSelf || bgHideCoroutine != null)
        {
            if (bgHideCoroutine != null)
            {
                StopCoroutine(bgHideCoroutine);
                bgHideCoroutine = null;
            }
            StartCoroutine(DoLerpAlphaScale(Bg.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.2f, delegate
            {
            }));
        }
    }

    public void HideBg()
    {
        if (Bg.activeSelf)
        {
            // Nothing runs if Bg is already inactive. The callback clears the field before
            // deactivating Bg, so a later ShowBg sees no pending fade.
            bgHideCoroutine = StartCoroutine(DoLerpAlphaScale(Bg.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f, delegate
            {
                bgHideCoroutine = null;
                Bg.SetActive(false);
            }));
        }
    }

    public void ShowEventWebInfoPopup()
    {
        EventWebInfoPopup.Url = string.Empty;
        // Alpha is set to 0 before activation, so the popup stays invisible until
        // ShowEventWebInfoPopupCallBack fades it in.
        EventWebInformationPopup.GetComponent<CanvasGroup>().alpha = 0f;
        EventWebInformationPopup.SetActive(true);
    }

    public void ShowEventWebInfoPopup(string url)
    {
        EventWebInfoPopup.Url = url;
        EventWebInformationPopup.GetComponent<CanvasGroup>().alpha = 0f;
        EventWebInformationPopup.SetActive(true);
    }

    public void ShowEventWebInfoPopupCallBack(UniWebView webView)
    {
        ShowBg();
        EventWebInformationPopup.GetComponent<CanvasGroup>().alpha = 1f;
        SoundEffectPlayer.Instance.PlayPopupOpen();
        // The web view is shown only from the completion callback, once the roughly 0.2-second
        // fade-in has finished.
        StartCoroutine(DoLerpAlphaScale(EventWebInformationPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate
        {
            webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }));
    }

    public void HideEventWebInfoPopup()
    {
        HideBg();
        // The web view is hidden and its object deactivated at once, before the popup's fade-out
        // begins rather than after it.
        WebViewObject.GetComponent<UniWebView>().Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
        WebViewObject.SetActive(false);
        StartCoroutine(DoLerpAlphaScale(EventWebInformationPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            EventWebInformationPopup.SetActive(false);
        }));
    }

    public void ShowEventHowToPopup()
    {
        ShowBg();
        EventHowToPopup.SetActive(true);
        StartCoroutine(DoLerpAlphaScale(EventHowToPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate
        {
        }));
    }

    public void HideEventHowToPopup()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(EventHowToPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            EventHowToPopup.SetActive(false);
        }));
    }

    public void ShowEventTalkStartPopup(TEventEpisodeTalk tEventEpisodeTalk, Sprite groupIcon)
    {
        EventTalkStartPopupController.tEventEpisodeTalk = tEventEpisodeTalk;
        EventTalkStartPopupController.groupIcon = groupIcon;
        ShowBg();
        EventTalkStartPopup.SetActive(true);
        StartCoroutine(DoLerpAlphaScale(EventTalkStartPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate
        {
        }));
    }

    public void HideEventTalkStartPopup()
    {
        HideEventTalkStartPopup(false);
    }

    /// <summary>
    /// When isSwitch is true the background is left showing, so a popup opened right after can keep
    /// it without a fade-out and fade-in.
    /// </summary>
    public void HideEventTalkStartPopup(bool isSwitch)
    {
        if (!isSwitch)
        {
            HideBg();
        }
        StartCoroutine(DoLerpAlphaScale(EventTalkStartPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            EventTalkStartPopup.SetActive(false);
        }));
    }

    public void ShowEventNotEnoughPopup()
    {
        ShowBg();
        EventNotEnoughPopup.SetActive(true);
        StartCoroutine(DoLerpAlphaScale(EventNotEnoughPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate
        {
        }));
    }

    public void HideEventNotEnoughPopup()
    {
        HideEventNotEnoughPopup(false);
    }

    public void HideEventNotEnoughPopup(bool isSwitch)
    {
        if (!isSwitch)
        {
            HideBg();
        }
        StartCoroutine(DoLerpAlphaScale(EventNotEnoughPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            EventNotEnoughPopup.SetActive(false);
        }));
    }

    public void ShowEventTalkFinishPopup()
    {
        SoundEffectPlayer.Instance.PlayPopupOpen();
        ShowBg();
        EventTalkFinishPopup.SetActive(true);
        StartCoroutine(DoLerpAlphaScale(EventTalkFinishPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate
        {
        }));
    }

    public void HideEventTalkFinishPopup()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(EventTalkFinishPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, delegate
        {
            EventTalkFinishPopup.SetActive(false);
        }));
    }

    /// <summary>
    /// Activates the group's object, snaps it to the start values, then each frame lerps alpha and
    /// uniform scale by timer/time. For example, with time 0.2 and scale 1.4 to 1, at timer 0.1 the
    /// scale is 1.2. The callback runs only after the end values are applied.
    /// </summary>
    public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback)
    {
        float timer = 0f;
        c.gameObject.SetActive(true);
        c.alpha = fromAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);
        // The loop runs until timer passes time. Mathf.Lerp clamps its factor to 1, so an
        // overshoot on the last frame still gives the end values.
        while (timer <= time)
        {
            timer += Time.deltaTime;
            c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
            c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
            yield return null;
        }
        // Exact end values are written regardless of how the frame times summed.
        c.alpha = toAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);
        if (callback != null)
        {
            callback();
        }
    }

    public void OnClickShowEventUseCandyPopup()
    {
        // The how-to popup starts its fade-out and background hide before the candy popup is
        // opened elsewhere.
        HideEventHowToPopup();
        CommonMenuPopupAdapter.instance.ShowEventUseCandyPopup();
    }

    public void OnClickTransitionFreeTalk()
    {
        // Same hand-off as above, but to the free talk view, and the event story talk list is
        // hidden.
        HideEventHowToPopup();
        TalkController.Instance.ShowFreeTalk();
        TalkController.Instance.HideEventStoryTalkList();
    }
}
