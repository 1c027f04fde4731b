/*
 * Shows the event info web page inside a popup through UniWebView. Each enable shows the loading
 * indicator, binds the web view handlers again, sizes the view from the screen, picks the URL and
 * loads it. When loading completes, the indicator is hidden, and the popup controller's callback
 * is called if the popup is still transparent. Each message from the page is dispatched by path to
 * a scene change, a shop or help popup, the external browser or an Android app launch. The popup
 * is then closed. Every handler unbinds itself after its first call, so each enable handles one
 * load result and one message.
 */
using UnityEngine;
using System;

/// <summary>
/// イベント情報ポップアップ
/// </summary>
public class EventWebInfoPopup : MonoBehaviour {
	/// <summary>
	/// Static so callers can set it before the popup is enabled; null or empty falls back to the
	/// default pages.
	/// </summary>
	public static string Url;
	public EventPopupController EventPopupController;
	public UniWebView WebViewObject;


	private void Awake()
	{
		// Searches the scene only when the inspector field was left empty.
		if (this.EventPopupController == null && FindObjectOfType<EventPopupController> () != null) 
		{
			this.EventPopupController = FindObjectOfType<EventPopupController> ();
		}
	}

	private void OnEnable()
	{
		LoadingManager.Instance.ViewLoadingProcess ();

		WebViewObject.gameObject.SetActive (true);
		// Removing before adding leaves exactly one subscription per handler, however often the
		// popup is enabled.
		this.WebViewObject.OnReceivedMessage -= OnReceivedMessage;
		this.WebViewObject.OnLoadComplete -= OnLoadComplete;
		this.WebViewObject.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
		this.WebViewObject.OnReceivedMessage += OnReceivedMessage;
		this.WebViewObject.OnLoadComplete += OnLoadComplete;
		this.WebViewObject.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;


		// The first and third insets come from screen height and the other two from width; at 1080
		// wide by 1920 high they are 211, 44, 259 and 44.
		WebViewObject.insets = new UniWebViewEdgeInsets ((int)(Screen.height * 0.11f) , (int)(Screen.width * 0.041f), (int)(Screen.height *0.135f), (int)(Screen.width * 0.041f));

		// An explicit Url wins, then the free talk page when a FreeTalkController exists,
		// otherwise the page for this user's uuid.
		if (StringUtil.isNotNullOrNotEmpty (Url)) {
			WebViewObject.url = Url;
		} else if (FindObjectOfType<FreeTalkController>() != null) {
			WebViewObject.url = "http://game.example/event/info?free_talk=1";
		}else {
			WebViewObject.url = "http://game.example/event/info?uuid=" + Me.instance.getUuId ();
		}

		WebViewObject.SetTransparentBackground (true);
		WebViewObject.SetShowSpinnerWhenLoading(false);
		WebViewObject.Load();
	}

	void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
	{
        if (success) {
            // The callback is called only while the popup's CanvasGroup is fully transparent, that
            // is, before it has been shown.
            if (this.gameObject
				.GetComponent<CanvasGroup>()
				.alpha == 0) {
				this.EventPopupController.ShowEventWebInfoPopupCallBack (webView);
			}
		} else {
			Debug.Log("Something wrong in webview loading: " + errorMessage);
		}

		// Hidden on both success and failure, so a failed load does not leave the indicator on
		// screen.
		LoadingManager.Instance.HiddenLoadingProcess ();

		// remove event handling bindings
		this.WebViewObject.OnLoadComplete -= OnLoadComplete;
	}

	void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
		Debug.Log ("message.path::::" + message.path);

		// Plays for every message, including paths that nothing below handles.
		SoundEffectPlayer.Instance.PlayOk();

		//「ガチャを引く」ボタン押下の場合
		if (message.path == "transition")
		{
			if (message.args["page"].Equals("gacha")) {

				// もしチュートリアルが完了していたら
				if (Me.instance.isFinishTutorial()) {
					MypageActiveController.toShowGacha = true;
					AppUtil.LoadLevel("Mypage");
				}
				
			// キャラストーリーボタン
			} else if (message.args["page"].Equals("chara_story")) {
				
				// もしチュートリアルが完了していたら
				if (Me.instance.isFinishTutorial()) {
					MypageActiveController.toShowStory = true;
					AppUtil.LoadLevel("Mypage");		
				}
			// コイン購入
			} else if (message.args["page"].Equals("shop_coin")) {
				CommonPopupManager.instance.viewShopCoinPopup();
			// チケット購入
			}else if (message.args["page"].Equals("shop_ticket")) {
				CommonPopupManager.instance.viewShopTicketPopup();
			// あめ玉購入
			} else if (message.args["page"].Equals("shop_candy")) {
				CommonPopupManager.instance.viewShopCandyPopup();
			// ヘルプ
			} else if (message.args["page"].Equals("help")) {
				CommonPopupManager.instance.viewHelpPopup();
			}
		}

		//ゲーム開始の場合
		if (message.path == "loadlevel")
		{
			Debug.Log(message.rawMessage);
			AppUtil.LoadLevel (message.args["scene"]);
		}

		//他ブラウザ起動の場合
		if (message.path == "openbrowser")
		{
			string url = message.args ["url"].Replace ("http","http://");
			Debug.Log("url :: " + url);
			Application.OpenURL (url);
		}

		//他ブラウザ起動(httpsの場合)
		if (message.path == "openbrowserssl")
		{
			// Same expansion for the https form of the link argument.
			string url = message.args ["url"].Replace ("https","https://");
			Debug.Log("url :: " + url);
			Application.OpenURL (url);
		}

		//アプリ起動の場合
		if (message.path == "callapps") { 
			Debug.Log ("message.args url :: " + message.args ["url"]);
			AndroidJavaClass jc = new AndroidJavaClass ("com.dordazo.util.NativeMethod");
			// Passes the package and url arguments to the static callApps method of that Java
			// class.
			jc.CallStatic ("callApps", message.args ["package"], message.args ["url"]);
		}

		// Runs after every message, handled or not, and unbinds the handler, so later messages are
		// ignored until OnEnable binds it again.
		global::EventPopupController.Instance.HideEventWebInfoPopup ();
		this.WebViewObject.OnReceivedMessage -= OnReceivedMessage;
	}

	void OnEvalJavaScriptFinished(UniWebView webView, string result) {
		Debug.Log("js result: " + result);
		this.WebViewObject.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
	}

	/// <summary>
	/// 閉じるボタン押下時
	/// </summary>
	public void OnClickClose()
	{
		// Uses the same hide path as the message handler does.
		global::EventPopupController.Instance.HideEventWebInfoPopup ();

	}


}
