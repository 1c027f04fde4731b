/*
 * Animates the limited-gacha popups and their two backdrops with one shared fade-and-scale
 * coroutine. Show methods fade a popup in from alpha 0 while shrinking it from scale 1.4 to 1.
 * Hide methods run the reverse, then deactivate the object and reset its alpha and scale to 1.
 * List and detail popups use Bg; item-get popups use SeamlessBg and appear without a fade-in. Only
 * Bg tracks its fade-out coroutine, so a show can cancel a hide that is still running.
 */
using System.Collections;
using UnityEngine;

public class LimitedGachaPopupController : MonoBehaviour
{
    public GameObject Bg;
    public GameObject SeamlessBg;
    public GameObject GachaItemListPopup;
    public GameObject ItemDetailPopup;
    public GameObject ItemDetailPopupForWP;
    public GameObject ItemGetSinglePopup;
    public GameObject ItemGetFivePopup;

    public delegate void Action();

    /// <summary>
    /// Non-null only while Bg is fading out; cleared by that fade-out's callback or when ShowBg
    /// cancels it.
    /// </summary>
    private Coroutine bgHideCoroutine;

    public void ShowBg()
    {
        // The activeSelf check keeps a second show from restarting the fade while the backdrop is
        // already up, unless it is fading out.
        if (!Bg.activeSelf || bgHideCoroutine != null)
        {
            if (bgHideCoroutine != null)
            {
                // Stopping the fade-out keeps its callback from deactivating Bg after the new
                // fade-in has started.
                StopCoroutine(bgHideCoroutine);
                bgHideCoroutine = null;
            }
            StartCoroutine(DoLerpAlphaScale(Bg.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.15f, () =>
            {
            }));
        }
    }

    public void HideBg()
    {
        if (Bg.activeSelf)
        {
            bgHideCoroutine = StartCoroutine(DoLerpAlphaScale(Bg.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f, () =>
            {
                bgHideCoroutine = null;
                Bg.SetActive(false);
                SetDefaultAlphaScale(Bg);
            }));
        }
    }

    public void ShowSeamlessBg()
    {
        // A fade-out in progress is not tracked here: while SeamlessBg is still active, this call
        // does nothing.
        if (!SeamlessBg.activeSelf)
        {
            StartCoroutine(DoLerpAlphaScale(SeamlessBg.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.15f, () =>
            {
            }));
        }
    }

    public void HideSeamlessBg()
    {
        if (SeamlessBg.activeSelf)
        {
            StartCoroutine(DoLerpAlphaScale(SeamlessBg.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f, () =>
            {
                SeamlessBg.SetActive(false);
                SetDefaultAlphaScale(SeamlessBg);
            }));
        }
    }

    public void ShowGachaItemListPopup()
    {
        ShowBg();
        StartCoroutine(DoLerpAlphaScale(GachaItemListPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () =>
        {
        }));
    }

    public void HideGachaItemListPopup()
    {
        HideBg();
        StartCoroutine(DoLerpAlphaScale(GachaItemListPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () =>
        {
            GachaItemListPopup.SetActive(false);
            SetDefaultAlphaScale(GachaItemListPopup);
        }));
    }

    public void ShowItemDetailPopup()
    {
        ShowBg();
        StartCoroutine(DoLerpAlphaScale(ItemDetailPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () =>
        {
        }));
    }

    public void HideItemDetailPopup()
    {
        // Unlike HideGachaItemListPopup, this leaves the backdrop as it is, and after the popup is
        // gone it calls AppUtil.ReleaseMemory.
        StartCoroutine(DoLerpAlphaScale(ItemDetailPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () =>
        {
            ItemDetailPopup.SetActive(false);
            SetDefaultAlphaScale(ItemDetailPopup);
            AppUtil.ReleaseMemory();
        }));
    }

    public void ShowItemDetailPopupForWP()
    {
        ShowBg();
        StartCoroutine(DoLerpAlphaScale(ItemDetailPopupForWP.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () =>
        {
        }));
    }

    public void HideItemDetailPopupForWP()
    {
        StartCoroutine(DoLerpAlphaScale(ItemDetailPopupForWP.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () =>
        {
            ItemDetailPopupForWP.SetActive(false);
            SetDefaultAlphaScale(ItemDetailPopupForWP);
            AppUtil.ReleaseMemory();
        }));
    }

    public void ShowItemGetSinglePopup()
    {
        ShowSeamlessBg();
        // Activates the popup at its current alpha and scale with no animation; the hide path's
        // reset leaves those at 1.
        ItemGetSinglePopup.SetActive(true);
    }

    public void HideItemGetSinglePopup()
    {
        HideSeamlessBg();
        StartCoroutine(DoLerpAlphaScale(ItemGetSinglePopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () =>
        {
            ItemGetSinglePopup.SetActive(false);
            SetDefaultAlphaScale(ItemGetSinglePopup);
        }));
    }

    public void ShowItemGetFivePopup()
    {
        ShowSeamlessBg();
        ItemGetFivePopup.SetActive(true);
    }

    public void HideItemGetFivePopup()
    {
        HideSeamlessBg();
        StartCoroutine(DoLerpAlphaScale(ItemGetFivePopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () =>
        {
            ItemGetFivePopup.SetActive(false);
            SetDefaultAlphaScale(ItemGetFivePopup);
        }));
    }

    private void SetDefaultAlphaScale(GameObject go)
    {
        go.GetComponent<CanvasGroup>().alpha = 1f;
        go.GetComponent<RectTransform>().localScale = new Vector2(1f, 1f);
    }

    /// <summary>
    /// Activates the object and applies the start values before the first frame, then moves alpha
    /// and uniform scale each frame by elapsed time. Example: time 0.15 at 60 frames per second
    /// takes about ten frames. The last step can push timer/time above 1, but Mathf.Lerp clamps t
    /// to 1, and the assignments after the loop snap to the exact end values before the optional
    /// callback runs.
    /// </summary>
    public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback)
    {
        var timer = 0f;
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
        if (callback != null) callback();
    }
}
