/*
 * Shows a UniWebView page in a popup and turns messages sent by the page into app actions.
 * OnEnable clears the busy flag, shows the loading indicator, subscribes three web view events,
 * sets the insets and URL, then starts the load. When the load completes the indicator is hidden,
 * and CommonPopupManager may be notified. A received message either plays a voice clip from a
 * downloaded asset bundle, or runs a navigation, browser or native call and then hides the popup.
 * isRun keeps one such action in flight at a time.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Api;

public class WebInformationPopup : MonoBehaviour
{
	// URL
	public static string Url;

	// ニュース画面にするか
	public static bool isShowNews;

	// ウェブビュー
	public UniWebView WebViewObject;

	// アセットバンドルローダー
	private CachingLoadAssetBundle cachingLoadAssetBundle;
	
	// スクリプト実行済みか？
	private bool isRun = false;

	// コールバック
	private static PopupManager.PopupCallBack callBack;

	/// <summary>
	/// スレッド開始前
	/// </summary>
	void Awake()
	{
		// Added here so OnReceivedMessage can fetch voice bundles through it.
		this.cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
	}

	/// <summary>
	/// 開始処理
	/// </summary>
    void OnEnable()
    {
		// Cleared on each enable so a flag left set by an earlier showing does not block new
		// messages.
		this.isRun = false;

		LoadingManager.Instance.ViewLoadingProcess();
		
		this.WebViewObject.gameObject.SetActive(true);
		this.WebViewObject.OnReceivedMessage += OnReceivedMessage;
		this.WebViewObject.OnLoadComplete += OnLoadComplete;
		this.WebViewObject.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;

		// The insets scale with screen size; at 1080x1920 they truncate to top 211, left 44,
		// bottom 259 and right 44.
		this.WebViewObject.insets = new UniWebViewEdgeInsets((int)(Screen.height * 0.11f), (int)(Screen.width * 0.041f), (int)(Screen.height * 0.135f), (int)(Screen.width * 0.041f));
		
		// A set Url is used as given; otherwise a default page keyed by the user's uuid is loaded.
		if(StringUtil.isNotNullOrNotEmpty(Url))
		{
			this.WebViewObject.url = Url;
		}
		else
		{
			this.WebViewObject.url = "http://game.example/info?uuid=" + Me.instance.getUuId();
		}

		this.WebViewObject.SetTransparentBackground(true);
		this.WebViewObject.SetShowSpinnerWhenLoading(false);

		this.WebViewObject.Load();
    }

    void OnDisable()
    {
		// The voice is stopped only when an EventGachaController is present in the scene.
		if(FindObjectOfType<EventGachaController>() != null)
		{
			VoicePlayer.instance.StopVoice();
		}
    }

	/// <summary>
	/// 読み込み完了通知
	/// </summary>
	/// <param name="webView">ウェブコントローラー.</param>
	/// <param name="success">成功したか.</param>
	/// <param name="errorMessage">エラーメッセージ.</param>
	private void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
		if (success) {
			// The popup callback fires only when the CanvasGroup is fully transparent, so an
			// already visible popup is left as it is.
			if(this.gameObject.GetComponent<CanvasGroup>().alpha == 0)
			{
				CommonPopupManager.instance.viewWebInformationPopupCallBack(webView);
			}
		} else {
			Debug.Log("Something wrong in webview loading: " + errorMessage);
		}
		
		// This runs on both success and failure, so the indicator is hidden either way; the
		// handler then unsubscribes, so later page loads skip this.
		LoadingManager.Instance.HiddenLoadingProcess();

		//	メソッド解放
		this.WebViewObject.OnLoadComplete -= OnLoadComplete;
	}

	/// <summary>
	/// スクリプト通知
	/// </summary>
	/// <param name="webView">ウェブコントローラー.</param>
	/// <param name="message">スクリプト.</param>
	private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {

		Debug.Log("message.path: " + message.path);
		Debug.Log("message.args: " + message.args);

		// ボイス再生
		if (message.path == "audio") {

			// While a bundle is loading, a second audio message is dropped.
			if(!isRun)
			{
				this.isRun = true;
				
				string voiceFileName = message.args["file_name"];
				
				// The file name is appended to the bundle path and is also used as the asset name
				// inside the bundle.
				this.cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/voice/" + voiceFileName, voiceFileName, 1,(isSuccess, bundle) => {
					if(isSuccess)
					{
						VoicePlayer.instance.PlayVoice(bundle.LoadAsset<AudioClip>(voiceFileName));

						bundle = null;
						// isRun returns to false only in the success branch, which lets the next
						// audio message through.
						this.isRun = false;
					}
				});
			}
		}
		else
		{
			// OKサウンド
			if(!isRun)
			{	
				// The handler is removed after this branch, so only one non-audio message is
				// handled per subscription.
				this.isRun = true;

				// SE再生
				SoundEffectPlayer.Instance.PlayOk();
				
				// コールバック用
				bool isBackToInformationPopup = false;
				
				// ギャチャ画面へ遷移(Footerへ)
				if (message.path == "transition") {
					// Each page check is a separate if against the same argument, so at most one
					// matches. The shop and help pages set isBackToInformationPopup, which picks
					// the hide call used at the end.
					if (message.args["page"] == "gacha")
					{
						FooterController.instance.activeGacha();
					}

					// マイページへ遷移(Footerへ)
					if (message.args["page"] == "closet")
					{	
						FooterController.instance.activeMypageChangeOnTop();
					}
					
					// 図鑑、ストーリー画面
					if (message.args["page"] == "story")
					{
						FooterController.instance.activeCharaStory();
					}
					
					// 図鑑、アルバム画面
					if (message.args["page"] == "album")
					{
						FooterController.instance.activeCharaAlbum();
					}
					
					// 図鑑、プロフィール画面
					if (message.args["page"] == "profile")
					{
						FooterController.instance.activeCharaProfile();
					}
					
					// ショップコイン画面へ
					if (message.args["page"] == "shop_coin")
					{
						isBackToInformationPopup = true;

						CommonPopupManager.instance.viewShopCoinPopup();
					}
					
					// ショップチケット画面へ
					if (message.args["page"] == "shop_ticket")
					{
						isBackToInformationPopup = true;

						CommonPopupManager.instance.viewShopTicketPopup();
					}
					
					// ショップキャンデー画面へ
					if (message.args["page"] == "shop_candy")
					{
						isBackToInformationPopup = true;

						CommonPopupManager.instance.viewShopCandyPopup();
					}

					// ヘルプ
					if (message.args["page"] == "help")
					{
						isBackToInformationPopup = true;

						CommonPopupManager.instance.viewHelpPopup();
					}

					// スペシャルセールにジャンプ
					if (message.args["page"] == "shop_special")
					{
						CommonMenuPopupAdapter.instance.ShowSpecialSalePopup();
					}
				
					// イベント画面に飛ぶ
					if (message.args["page"] == "event")
					{
						// With an open event, its master id chooses EventMap or Talk; an id that
						// is neither loads nothing. With no open event, an alert is shown.
						if(EventManager.Instance.IsOpen())
						{
							// イベント中
							if(EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
							{
								AppUtil.LoadLevel("EventMap");
							}
							else if(EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
							{
								TalkController.fromEventBanner = true;
								AppUtil.LoadLevel("Talk");
							}
						}
						else
						{
							// イベント終了
							PopupManager.instance.ShowAlert(string.Empty, "イベントは終了しました。", "閉じる", (isSuccess) => {
							});
						}
					}
					
					// ガチャエグジットで飛ぶ
					if (message.args["page"] == "gacha_item_list")
					{
						// Scroll index 0 selects the event controller when an event is open, or
						// the limited controller otherwise. Any other index, or a missing
						// background when no event is open, uses GachaController.
						if(EventManager.Instance.IsOpen())
						{
							var eventBg = FindObjectOfType<GachaBgColorChanger>();
							if(eventBg != null)
							{
								if(eventBg.ScrollSnap.GetHorizontalIndex().Equals(0))
								{
									var eventController = FindObjectOfType<EventGachaController>();
									if(eventController != null)
									{
										eventController.tappedShowGachaItemList("2");

										// 説明文表示
										eventController.OnClickSample();
									}
								}
								else
								{
									var normal = FindObjectOfType<GachaController>();
									if(normal != null)
									{
										normal.tappedShowGachaItemList("2");
										
										// 説明文表示
										normal.OnClickSample();
									}
								}
							}
						}
						else
						{
							var gachaBg = FindObjectOfType<GachaBgColorChanger>();
							if(gachaBg != null && gachaBg.ScrollSnap.GetHorizontalIndex().Equals(0))
							{
								var limitedController = FindObjectOfType<LimitedGachaController>();
								if(limitedController != null)
								{
									limitedController.tappedShowGachaItemList("2");
									
									// 説明文表示
									limitedController.OnClickSample();
								}
							}
							else
							{
								var normal = FindObjectOfType<GachaController>();
								if(normal != null)
								{
									normal.tappedShowGachaItemList("2");
									
									// 説明文表示
									normal.OnClickSample();
								}
							}
						}
					}
				}

				// ロード
				if (message.path == "loadlevel") {

					Debug.Log(message.rawMessage);

					// The scene name comes straight from the page's scene argument.
					AppUtil.LoadLevel(message.args["scene"]);
				}
				
				// fbなど
				if (message.path == "openbrowser") {
					string url = message.args["url"].Replace("http", "http://");
					Debug.Log("url :: " + url);
					
					Application.OpenURL(url);
				}

				// SSLフラグ
				if (message.path == "openbrowserssl") {
					string url = message.args["url"].Replace("https", "https://");
					Debug.Log("url :: " + url);
					
					Application.OpenURL(url);
				}

				// アプリ呼び出し
				if (message.path == "callapps") {
					// Android実装
					Debug.Log("message.args url :: " + message.args["url"]);

					// AndroidJavaClass calls a static Java method with the package and url
					// arguments, so this path needs the Android runtime.
					AndroidJavaClass NativeMethodClass = new AndroidJavaClass ("com.dordazo.util.NativeMethod");
					NativeMethodClass.CallStatic ("callApps", message.args["package"], message.args["url"]);
				}

				// ポップアップを非表示（ショップなどに飛ぶ場合用にコールバックあり）
				if(isBackToInformationPopup)
				{
					// Both branches deactivate the popup; they differ only in which hide call
					// runs, and the ExpectBg call is used for the shop and help pages.
					CommonPopupManager.instance.hiddenWebInformationPopupExpectBg();
					CommonPopupManager.instance.InactiveInformationPopup();
				}
				else
				{
					CommonPopupManager.instance.hiddenWebInformationPopup();
					CommonPopupManager.instance.InactiveInformationPopup();
				}
			}
			
			// 処理済みなため、メソッド解放
			this.WebViewObject.OnReceivedMessage -= OnReceivedMessage;
		}
	}

	/// <summary>
	/// Logs one JavaScript evaluation result, then unsubscribes until OnEnable adds the handler
	/// again.
	/// </summary>
	void OnEvalJavaScriptFinished(UniWebView webView, string result) {
		Debug.Log("js result: " + result);

		// 処理済みなため、メソッド解放
		this.WebViewObject.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
	}
}
