/*
 * Shows an in-app web view with event information and reacts to messages sent by the page.
 * OnEnable shows the loading indicator, rebinds the three web-view handlers, sizes the view
 * relative to the screen, chooses the address and starts loading. Each handler removes itself
 * after it first fires, and enabling again subscribes it anew. OnLoadComplete hides the loading
 * indicator and may hand the view to the popup controller. OnReceivedMessage dispatches on the
 * message path and then closes the popup.
 */
using System;
using UnityEngine;

public class EventMapWebInfoPopup : MonoBehaviour
{
    /// <summary>
    /// This static value is shared by all instances; when it is non-empty it replaces the default
    /// address. Other code sets it before this object is enabled.
    /// </summary>
    public static string Url;
    public EventMapPopupController eventMapPopupController;
    public UniWebView WebViewObject;

    void Awake()
    {
        // Falls back to searching the scene only when no controller was assigned in the inspector.
        if (eventMapPopupController == null && FindObjectOfType<EventMapPopupController>() != null)
        {
            eventMapPopupController = FindObjectOfType<EventMapPopupController>();
        }
    }

    void OnEnable()
    {
        LoadingManager.Instance.ViewLoadingProcess();

        WebViewObject.gameObject.SetActive(true);

        // Removing each handler before adding it keeps exactly one subscription no matter how
        // often the object is enabled; removing a handler that is not subscribed has no effect.
        WebViewObject.OnReceivedMessage -= OnReceivedMessage;
        WebViewObject.OnLoadComplete -= OnLoadComplete;
        WebViewObject.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
        WebViewObject.OnReceivedMessage += OnReceivedMessage;
        WebViewObject.OnLoadComplete += OnLoadComplete;
        WebViewObject.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;

        // The margins are screen fractions: 11% and 13.5% of the height, and 4.1% of the width on
        // both sides. For example, a 1080×1920 screen gives 211, 44, 259 and 44 pixels.
        WebViewObject.insets = new UniWebViewEdgeInsets((int)(Screen.height * 0.11f),
                                                        (int)(Screen.width * 0.041f),
                                                        (int)(Screen.height * 0.135f),
                                                        (int)(Screen.width * 0.041f));

        if (StringUtil.isNotNullOrNotEmpty(EventMapWebInfoPopup.Url))
        {
            WebViewObject.url = EventMapWebInfoPopup.Url;
        }
        else
        {
            // Without an override, the default event-info address carries the player's uuid as a
            // query parameter.
            WebViewObject.url = "http://webinfo.example/" + "event/info?uuid=" + Me.instance.getUuId();
        }

        WebViewObject.SetTransparentBackground(true);
        WebViewObject.SetShowSpinnerWhenLoading(false);
        
        WebViewObject.Load();
    }

    /// <summary>
    /// The loading indicator is hidden whether or not the load succeeds. Unsubscribing afterwards
    /// means later page loads during the same enable do not notify again.
    /// </summary>
    void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (success)
        {
            // CanvasGroup 가 초기에 alpha = 0 일때만 호출
            if (gameObject.GetComponent<CanvasGroup>().alpha == 0)
            {
                eventMapPopupController.ShowEventWebInfoPopupCallBack(webView);
            }
        }
        else {
            Debug.Log("Something wrong in webview loading: " + errorMessage);
        }

		LoadingManager.Instance.HiddenLoadingProcess();
        WebViewObject.OnLoadComplete -= OnLoadComplete;
    }

    /// <summary>
    /// The path checks are separate ifs rather than else-ifs. The gacha, shop_special and
    /// chara_story transitions only run once the tutorial is finished; they set a flag for the
    /// Mypage scene and load it. The shop and help pages open popups over the current scene. Any
    /// message, even one with an unknown path, ends with the popup closed.
    /// </summary>
    void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
    {
        Debug.Log("message.path::::" + message.path);

        SoundEffectPlayer.Instance.PlayOk();

        if (message.path == "transition")
        {
            // message.args must contain "page" for this path; a missing key makes the dictionary
            // lookup throw.
            if (message.args["page"].Equals("gacha") && Me.instance.isFinishTutorial())
            {
                MypageActiveController.toShowGacha = true;
                AppUtil.LoadLevel("Mypage");
            }

            if (message.args["page"].Equals("shop_special") && Me.instance.isFinishTutorial())
            {
                MypageActiveController.toShopSpecial = true;
                AppUtil.LoadLevel("Mypage");
            }

            if (message.args["page"].Equals("chara_story") && Me.instance.isFinishTutorial())
            {
                MypageActiveController.toShowStory = true;
                AppUtil.LoadLevel("Mypage");
            }

            if (message.args["page"].Equals("shop_coin"))
            {
                CommonPopupManager.instance.viewShopCoinPopup();
            }

            if (message.args["page"].Equals("shop_ticket"))
            {
                CommonPopupManager.instance.viewShopTicketPopup();
            }

            if (message.args["page"].Equals("shop_candy"))
            {
                CommonPopupManager.instance.viewShopCandyPopup();
            }

            if (message.args["page"].Equals("help"))
            {
                CommonPopupManager.instance.viewHelpPopup();
            }
        }
        
        if (message.path == "loadlevel")
        {
            Debug.Log(message.rawMessage);
            AppUtil.LoadLevel(message.args["scene"]);
        }
        
        if (message.path == "openbrowser")
        {
            string openURL = message.args["url"].Replace("http", "http://");
            Debug.Log("url :: " + openURL);
            Application.OpenURL(openURL);
        }
        
        if (message.path == "openbrowserssl")
        {
            string openURL = message.args["url"].Replace("https", "https://");
            Debug.Log("url :: " + openURL);
            Application.OpenURL(openURL);
        }
        
        // Calls a static method on a native Java class through the Android bridge, passing the
        // package and the url. This only works on Android builds.
        if (message.path == "callapps")
        {
            Debug.Log("message.args url :: " + message.args["url"]);
            AndroidJavaClass aj_DORDAZO = new AndroidJavaClass("com.dordazo.util.NativeMethod");
            aj_DORDAZO.CallStatic("callApps", message.args["package"], message.args["url"]);
        }

        // The popup closes and message handling stops after the first message, so a page can
        // trigger only one action per enable.
        EventMapPopupController.Instance.HideEventWebInfoPopup();
        WebViewObject.OnReceivedMessage -= OnReceivedMessage;
    }

    void OnEvalJavaScriptFinished(UniWebView webView, string result)
    {
        Debug.Log("js result: " + result);
        WebViewObject.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
    }

    public void OnClickClose()
    {
        EventMapPopupController.Instance.HideEventWebInfoPopup();
    }
}
