/*
 * Fades and scales a fixed set of popup panels and a shared dim background in and out. Every
 * animation goes through DoLerpAlphaScale, which drives a CanvasGroup's alpha and the
 * RectTransform's scale over a given time and then runs a completion callback. Show methods
 * activate a panel and grow it in, and hide methods reverse the animation, deactivating the panel
 * in the callback. The candy, special sale and chara change popups also show or hide the
 * background, while the level-up popups leave it alone. ShowBg and HideBg share bgHideCoroutine so
 * that a show can cancel a fade-out that is still pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CommonMenuPopupAdapter : MonoBehaviour {
    /// <summary>
    /// Set by the first adapter to run Awake; any later instance leaves it pointing at that first
    /// one.
    /// </summary>
    public static CommonMenuPopupAdapter instance;

    public GameObject Bg;
    public GameObject LevelUpPopup;
    public GameObject FirstLevelUpPopup;
    public GameObject EventLevelUpPopup;
    public GameObject EventUseCandyPopup;
    public GameObject UseCandyPopup;
    public GameObject SpecialSalePopup;
    public GameObject CharaChangePopup;

    public delegate void Action ();

    /// <summary>
    /// Handle of the running background fade-out, or null when none is pending. It is cleared by
    /// that fade's own callback or by ShowBg when it cancels the fade.
    /// </summary>
    private Coroutine bgHideCoroutine;

    // Use this for initialization
    void Awake () {
        if (instance == null) {
            instance = this;
        }
    }

    /// <summary>
    /// The activeSelf check stops a second ShowBg from restarting the fade while the background is
    /// already up, unless a fade-out is still pending.
    /// </summary>
    public void ShowBg () {
        if (!Bg.activeSelf || bgHideCoroutine != null) {
            if (bgHideCoroutine != null) {
                StopCoroutine (bgHideCoroutine);
                bgHideCoroutine = null;
            }
            Bg.SetActive (true);

            StartCoroutine (DoLerpAlphaScale (Bg.GetComponent<CanvasGroup> (), 0.0f, 1.0f, 1, 1, 0.2f, () => {

            }));
        }
    }

    public void HideBg () {
        if (Bg.activeSelf) {
            // Bg stays active until the 0.15 s fade ends; a ShowBg call in that window stops this
            // fade-out and fades the background back in.
            bgHideCoroutine = StartCoroutine (DoLerpAlphaScale (Bg.GetComponent<CanvasGroup> (), 1.0f, 0.0f, 1, 1, 0.15f, () => {
                bgHideCoroutine = null;
                Bg.SetActive (false);
            }));
        }
    }

    public void ShowLevelUpPopup () {
        LevelUpPopup.SetActive (true);
        // The panel starts transparent at 1.4 times its size and shrinks to normal size while
        // fading in over 0.2 s.
        StartCoroutine (DoLerpAlphaScale (LevelUpPopup.GetComponent<CanvasGroup> (), 0.0f, 1.0f, 1.4f, 1, 0.2f, () => {

        }));
    }

    public void HideLevelUpPopup () {
        // This is the reverse of the show: the panel grows from 1 to 1.4 while fading out over
        // 0.15 s. It is deactivated only when the fade has finished.
        StartCoroutine (DoLerpAlphaScale (LevelUpPopup.GetComponent<CanvasGroup> (), 1.0f, 0.0f, 1f, 1.4f, 0.15f, () => {
            LevelUpPopup.SetActive (false);
        }));

    }

    public void ShowFirstLevelUpPopup () {
        FirstLevelUpPopup.SetActive (true);
        StartCoroutine (DoLerpAlphaScale (FirstLevelUpPopup.GetComponent<CanvasGroup> (), 0.0f, 1.0f, 1.4f, 1, 0.2f, () => {

        }));
    }

    public void HideFirstLevelUpPopup () {
        StartCoroutine (DoLerpAlphaScale (FirstLevelUpPopup.GetComponent<CanvasGroup> (), 1.0f, 0.0f, 1f, 1.4f, 0.15f, () => {
            FirstLevelUpPopup.SetActive (false);
        }));

    }

    public void ShowEventLevelUpPopup () {
        EventLevelUpPopup.SetActive (true);
        StartCoroutine (DoLerpAlphaScale (EventLevelUpPopup.GetComponent<CanvasGroup> (), 0.0f, 1.0f, 1.4f, 1, 0.2f, () => {

        }));
    }

    public void HideEventLevelUpPopup () {
        StartCoroutine (DoLerpAlphaScale (EventLevelUpPopup.GetComponent<CanvasGroup> (), 1.0f, 0.0f, 1f, 1.4f, 0.15f, () => {
            EventLevelUpPopup.SetActive (false);
        }));

    }

    public void ShowEventUseCandyPopup () {
        ShowBg ();
        this.EventUseCandyPopup.SetActive (true);
        StartCoroutine (DoLerpAlphaScale (this.EventUseCandyPopup.GetComponent<CanvasGroup> (), 0.0f, 1.0f, 1.4f, 1, 0.2f, () => {

        }));
    }

    public void HideEventUseCandyPopup () {
        HideBg ();
        StartCoroutine (DoLerpAlphaScale (this.EventUseCandyPopup.GetComponent<CanvasGroup> (), 1.0f, 0.0f, 1f, 1.4f, 0.15f, () => {
            this.EventUseCandyPopup.SetActive (false);
        }));
    }

    public void ShowUseCandyPopup () {
        ShowBg ();
        this.UseCandyPopup.SetActive (true);
        StartCoroutine (DoLerpAlphaScale (this.UseCandyPopup.GetComponent<CanvasGroup> (), 0.0f, 1.0f, 1.4f, 1, 0.2f, () => {

        }));
    }

    public void HideUseCandyPopup () {
        HideBg ();
        StartCoroutine (DoLerpAlphaScale (this.UseCandyPopup.GetComponent<CanvasGroup> (), 1.0f, 0.0f, 1f, 1.4f, 0.15f, () => {
            this.UseCandyPopup.SetActive (false);
        }));
    }

    /// <summary>
    /// Activates the panel at alpha 0, so it stays invisible and no background or fade runs here;
    /// the visible fade-in, sound and background come from ShowSpecialSalePopupCallBack.
    /// </summary>
    public void ShowSpecialSalePopup () {
        GameObject.FindObjectOfType<FooterController>().HideSpecialShopFukidashi();
        SpecialSalePopup.GetComponent<CanvasGroup>().alpha = 0;
        SpecialSalePopup.SetActive(true);
    }

    public void ShowSpecialSalePopupCallBack()
    {
        SoundEffectPlayer.Instance.PlayPopupOpen();
        ShowBg();
        SpecialSalePopup.SetActive(true);
        StartCoroutine(DoLerpAlphaScale(SpecialSalePopup.GetComponent<CanvasGroup>(), 0.0f, 1.0f, 1.4f, 1, 0.2f, () => {

        }));
    }

    public void HideSpecialSalePopup () {
        HideBg ();
        StartCoroutine(DoLerpAlphaScale(SpecialSalePopup.GetComponent<CanvasGroup> (), 1.0f, 0.0f, 1f, 1.4f, 0.15f, () => {
            SpecialSalePopup.SetActive (false);
        }));
    }

    public void ShowCharaChangePopup () {
        ShowBg();
        CharaChangePopup.SetActive (true);
        StartCoroutine (DoLerpAlphaScale (CharaChangePopup.GetComponent<CanvasGroup> (), 0.0f, 1.0f, 1.4f, 1, 0.2f, () => {

        }));
    }

    public void HideCharaChangePopup () {
        HideBg ();
        StartCoroutine (DoLerpAlphaScale (CharaChangePopup.GetComponent<CanvasGroup> (), 1.0f, 0.0f, 1f, 1.4f, 0.15f, () => {
            CharaChangePopup.SetActive (false);
        }));
    }

    /// <summary>
    /// Activates the target and applies the start values, then each frame adds Time.deltaTime to
    /// timer and lerps by timer / time. Mathf.Lerp clamps t to 0..1, so the last frame's overshoot
    /// stays at the end value; for example, with time 0.2 and timer 0.25, t is 1.25 and is clamped
    /// to 1. With time 0 the loop still runs one frame, where a positive timer over 0 gives an
    /// infinite t that is clamped to 1. After the loop the end values are set exactly and a
    /// non-null callback is invoked.
    /// </summary>
    public IEnumerator DoLerpAlphaScale (CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback) {
        float timer = 0.0f;

        c.gameObject.SetActive (true);
        c.alpha = fromAlpha;
        c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (fromScale, fromScale);
        while (timer <= time) {
            timer += Time.deltaTime;
            c.alpha = Mathf.Lerp (fromAlpha, toAlpha, timer / time);
            c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (Mathf.Lerp (fromScale, toScale, timer / time), Mathf.Lerp (fromScale, toScale, timer / time));
            yield return null;
        }
        c.alpha = toAlpha;
        c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (toScale, toScale);
        if (callback != null) callback ();
    }
}
