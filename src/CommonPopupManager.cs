/*
 * Runs the app's shared popup layer: a dimming background (Bg), a global menu and a set of popups,
 * each shown or hidden through the DoLerpAlphaScale coroutine, which fades a CanvasGroup's alpha
 * and scales its RectTransform together. Popups appear by shrinking from 1.4 to 1 while fading in,
 * and leave by growing from 1 to 1.4 while fading out, being deactivated in the completion
 * callback. Several popups (information, web information, gift) open in two steps: a view method
 * activates them at alpha 0, and a separate CallBack method later plays the fade-in and the open
 * sound. Bg is shared by every popup, and bgHideCoroutine tracks its fade-out so that a popup
 * opened in the meantime can cancel it.
 */
using System;
using UnityEngine;
using System.Collections;

public class CommonPopupManager : MonoBehaviour
{
	/// <summary>
	/// Parameterless completion callback taken by DoLerpAlphaScale; inside this class it is the
	/// type the name Action refers to.
	/// </summary>
	public delegate void Action ();


	/// <summary>
	/// Set by the first instance to run Awake; later instances leave it unchanged and are not
	/// destroyed.
	/// </summary>
	public static CommonPopupManager instance;

	public GameObject Bg;
	public GameObject GrobalMenu;

	public GameObject ProfileSettingPopup; //MyProfile
	public GameObject SettingPopup;
	public GameObject RestorePopup;
	public GameObject InformationPopup;
	public GameObject InformationDetailPopup;
	public GameObject WebInfoPopup;
	public GameObject GiftPopup;
	public GameObject ShopPopup;

	public GameObject EditPopup;
	public GameObject NameEditPopup;
	public GameObject BirthdaySettingPopup;
	public GameObject FavColorPopup;
	public GameObject FavFoodEditPopup;

	public GameObject HelpPopup;
	public GameObject HelpDetailPopup;

	private GameObject SelectedPopup;

	public GameObject WebViewObject;
	/// <summary>
	/// When true, closing the web information popup keeps Bg and reopens the restore popup;
	/// hiddenWebInformationPopup clears it after use.
	/// </summary>
	public bool fromRestore = false;
	private void Awake (){

		if( instance == null ){
			instance = this;
		}

	}

	/// <summary>
	/// Handle to the running Bg fade-out, or null when none runs; hiddenBg's callback resets it to
	/// null once the fade completes.
	/// </summary>
	private Coroutine bgHideCoroutine;

	public void viewBg(){
		// The guard stops an already visible Bg from snapping back to alpha 0, unless it is fading out.
		if (!Bg.activeSelf || bgHideCoroutine != null) {
			if (bgHideCoroutine != null) {
				StopCoroutine (bgHideCoroutine);
				bgHideCoroutine = null;
			}
			StartCoroutine (DoLerpAlphaScale (Bg.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.2f , delegate{ }));
		}
	}

	/// <summary>
	/// The handle is kept so viewBg can stop this fade-out; if it were lost, the callback would
	/// deactivate Bg under a popup that had just opened.
	/// </summary>
	public void hiddenBg(){
		bgHideCoroutine = StartCoroutine (DoLerpAlphaScale (Bg.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f , delegate{
			bgHideCoroutine = null;
			Bg.SetActive(false);
		}));
	}

	/// <summary>
	/// Shows the menu at once, with no animation; alpha and scale are reset because a finished hide
	/// animation leaves them at 0 and 1.4.
	/// </summary>
	public void viewGrobalMenu(){
		viewBg();
		GrobalMenu.SetActive (true);
		GrobalMenu.GetComponent<CanvasGroup>().alpha = 1;
		GrobalMenu.GetComponent<RectTransform> ().localScale = new Vector2 (1, 1);
	}

	public void hiddenGrobalMenu(){
		hiddenBg ();
		StartCoroutine (DoLerpAlphaScale (GrobalMenu.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			GrobalMenu.SetActive(false);
		}));
	}

	/// <summary>
	/// Because DoLerpAlphaScale activates its target first, this fade runs even when the menu is
	/// already hidden, ending with the menu inactive.
	/// </summary>
	public void hiddenGrobalMenuExceptBg(){
		StartCoroutine (DoLerpAlphaScale (GrobalMenu.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			GrobalMenu.SetActive(false);
		}));
	}


	/// <summary>
	/// The menu fades out while the restore popup fades in over it, and Bg stays visible
	/// throughout.
	/// </summary>
	public void viewRestorePopup(){
		viewBg();
		hiddenGrobalMenuExceptBg();
		StartCoroutine (DoLerpAlphaScale (RestorePopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f , delegate{ }));
	}

	/// <summary>
	/// Reverses viewRestorePopup: the menu is restored at once while the restore popup fades out.
	/// </summary>
	public void hiddenRestorePopup(){
		viewBg();
		viewGrobalMenu();
		StartCoroutine (DoLerpAlphaScale (RestorePopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			RestorePopup.SetActive(false);
		}));
	}

	/// <summary>
	/// Deactivates instantly, without a fade, leaving Bg and the menu as they are.
	/// </summary>
	public void hiddenRestorePopupToInfo()
	{
		RestorePopup.SetActive (false);
	}

	public void viewHelpPopup(){
		viewBg();
		hiddenGrobalMenuExceptBg();
        HelpPopup.SetActive (true);

        StartCoroutine (DoLerpAlphaScale (HelpPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f , delegate{ }));
	}

	public void hiddenHelpPopup(){
		viewBg();
		viewGrobalMenu();
		StartCoroutine (DoLerpAlphaScale (HelpPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			HelpPopup.SetActive(false);
		}));
	}

	/// <summary>
	/// Cross-fades: the help list fades out while the detail view fades in, with both coroutines
	/// running in parallel.
	/// </summary>
	public void viewHelpDetailPopup(){
		viewBg();

		StartCoroutine (DoLerpAlphaScale (HelpPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.2f , delegate{
			HelpPopup.SetActive(false);
		}));

		StartCoroutine (DoLerpAlphaScale (HelpDetailPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.15f , delegate{ }));

	}

	/// <summary>
	/// viewHelpPopup fades the list back in and also runs the menu's hide fade, so the menu stays
	/// hidden.
	/// </summary>
	public void hiddenHelpDetailPopup(){
		viewBg();
		viewHelpPopup();

		StartCoroutine (DoLerpAlphaScale (HelpDetailPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			HelpDetailPopup.SetActive(false);
		}));
	}

	/// <summary>
	/// Shown instantly, unlike most popups here; values left over from a previous hide animation
	/// are reset by hand.
	/// </summary>
	public void viewProfileSettingPopup(){
		viewBg();
		ProfileSettingPopup.SetActive (true);
		ProfileSettingPopup.GetComponent<CanvasGroup>().alpha = 1;
		ProfileSettingPopup.GetComponent<RectTransform> ().localScale = new Vector2 (1, 1);
	}

	public void hiddenProfileSettingPopup(){
		// With the menu open, Bg stays visible and the menu is switched off and on again, which
		// re-runs OnDisable/OnEnable on its components; otherwise Bg fades away along with this
		// popup.
		if (GrobalMenu.activeSelf) {
			viewBg();
			GrobalMenu.SetActive(false);
			viewGrobalMenu();
		} else {
			hiddenBg();
		}

		StartCoroutine (DoLerpAlphaScale (ProfileSettingPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			ProfileSettingPopup.SetActive(false);
		}));
	}

	/// <summary>
	/// The edit popups share the EditPopup container, so hiding any one of them also hides the
	/// container.
	/// </summary>
	public void viewFavFoodEditPopup(){
		EditPopup.SetActive (true);
		FavFoodEditPopup.SetActive (true);
	}

	public void hiddenFavFoodEditPopup(){
		EditPopup.SetActive (false);
		FavFoodEditPopup.SetActive (false);
	}

	public void viewFavColorPopup(){
		EditPopup.SetActive (true);
		FavColorPopup.SetActive (true);
	}

	public void hiddenFavColorPopup(){
		EditPopup.SetActive (false);
		FavColorPopup.SetActive (false);
	}

	public void viewNameEdit(){
		EditPopup.SetActive (true);
		NameEditPopup.SetActive (true);
	}
	
	public void hiddenNameEdit(){
		EditPopup.SetActive (false);
		NameEditPopup.SetActive (false);
	}

	public void viewBirthdaySettingPopup(){
		EditPopup.SetActive (true);
		BirthdaySettingPopup.SetActive (true);
	}
	
	public void hiddenBirthdaySettingPopup(){
		EditPopup.SetActive (false);
		BirthdaySettingPopup.SetActive (false);
	}

	public void tappedContact(){
		// Opens the external browser with the player's uuid appended as a query parameter.
		Application.OpenURL ("http://game.service.example/contact/inquiry.php?uuid=" + Me.instance.getUuId());
	}

	public void tappedCredit(){
		Application.OpenURL ("http://game.service.example/contact/credit.php?uuid=" + Me.instance.getUuId());
	}

	public void tappedTopScene(){
		AppUtil.LoadLevel ("Top");
	}

	public void viewSettingPopup(){
		viewBg();
		hiddenGrobalMenuExceptBg();
		StartCoroutine (DoLerpAlphaScale (SettingPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f , delegate{ }));
	}

	public void hiddenSettingPopup(){
		viewBg();
		viewGrobalMenu();
		StartCoroutine (DoLerpAlphaScale (SettingPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			SettingPopup.SetActive(false);
		}));
	}

	/**
	 * お知らせ
	 */
	 
	public void viewWebInformationPopup(){
		// The news flow: the static fields on WebInformationPopup are set before the popup is
		// activated, and the popup stays at alpha 0 until viewWebInformationPopupCallBack fades it
		// in.
		WebInformationPopup.Url = string.Empty;
		WebInformationPopup.isShowNews = true;

		WebInfoPopup.GetComponent<CanvasGroup> ().alpha = 0;
		WebInfoPopup.SetActive (true);
		// The information popup is activated invisibly behind the web popup, so closing the news
		// can fade back into it through hiddenWebInformationPopupExpectBg.
		activeInformationPopup ();
	}

	/// <summary>
	/// Opens a given page; with isShowNews false, closing goes through the gacha branch of
	/// hiddenWebInformationPopupExpectBg.
	/// </summary>
	public void viewWebInformationPopup(string url){
		WebInformationPopup.Url = url;
		WebInformationPopup.isShowNews = false;

		WebInfoPopup.GetComponent<CanvasGroup> ().alpha = 0;
		WebInfoPopup.SetActive (true);
	}

	public void viewWebInformationPopupCallBack(UniWebView webView){
		viewBg();
		WebInfoPopup.GetComponent<CanvasGroup> ().alpha = 1;
		SoundEffectPlayer.Instance.PlayPopupOpen ();

		StartCoroutine (DoLerpAlphaScale (WebInfoPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f , delegate{
			// The web view is shown only after the frame has finished fading in, so it never
			// appears over a half-visible popup.
			webView.Show (false, UniWebViewTransitionEdge.None, 0.4f, null);
		}));
	}
	
	public void hiddenWebInformationPopup(){
		// Bg stays visible when the restore popup is about to be reopened below.
		if (!fromRestore) {
			hiddenBg();
		}

		WebViewObject.GetComponent<UniWebView> ().Hide (false, UniWebViewTransitionEdge.None, 0.4f, null);
		WebViewObject.SetActive (false);

		StartCoroutine (DoLerpAlphaScale (WebInfoPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			WebInfoPopup.SetActive(false);
		}));
		
		if(fromRestore){
			fromRestore = false;
			viewRestorePopup();
		}
	}

	public void hiddenWebInformationPopupExpectBg(){
		
		// News closes back to the information popup that activeInformationPopup prepared; any
		// other page closes fully.
		if (WebInformationPopup.isShowNews) {
			WebViewObject.SetActive (false);
			WebViewObject.GetComponent<UniWebView> ().Hide (false, UniWebViewTransitionEdge.None, 0.4f, null);
		
			viewInformationPopupCallBack ();

			StartCoroutine (DoLerpAlphaScale (WebInfoPopup.GetComponent<CanvasGroup> (), 1f, 0f, 1f, 1.4f, 0.15f, delegate {
				WebInfoPopup.SetActive (false);
			}));
		} else {
			hiddenWebInformationPopup ();
				
			// Chooses which sample to replay from the scroll page: page 0 uses
			// EventGachaController while an event is open and LimitedGachaController otherwise,
			// and every other page uses GachaController. Nothing runs if there is no
			// GachaBgColorChanger.
			if (EventManager.Instance.IsOpen ()) {
				if (FindObjectOfType<GachaBgColorChanger> () != null) {
					if (FindObjectOfType<GachaBgColorChanger> ().ScrollSnap.GetHorizontalIndex () == 0) {
						if (FindObjectOfType<EventGachaController> () != null) {
							FindObjectOfType<EventGachaController> ().OnClickSample ();
						}
					} else {
						if (FindObjectOfType<GachaController> () != null) {
							FindObjectOfType<GachaController> ().OnClickSample ();
						}
					}
				}
			} else {
				if (FindObjectOfType<GachaBgColorChanger> () != null) {
					if (FindObjectOfType<GachaBgColorChanger> ().ScrollSnap.GetHorizontalIndex () == 0) {
						if (FindObjectOfType<LimitedGachaController> () != null) {
							FindObjectOfType<LimitedGachaController> ().OnClickSample ();
						}
					} else {
						if (FindObjectOfType<GachaController> () != null) {
							FindObjectOfType<GachaController> ().OnClickSample ();
						}
					}
				}
			}
		}
	}

	public void activeInformationPopup(){
		InformationPopup.GetComponent<CanvasGroup> ().alpha = 0;
		InformationPopup.SetActive (true);
		// The popup has to be activated first, because FindObjectOfType returns only active
		// objects.
		FindObjectOfType<InformationPopup> ().FromWebView = true;
	}

	//情報
	public void viewInformationPopup(){
		// Activated at alpha 0, so it stays invisible until viewInformationPopupCallBack runs.
		InformationPopup.GetComponent<CanvasGroup> ().alpha = 0;
		InformationPopup.SetActive (true);
	}
	
	public void viewInformationPopupCallBack(){
		viewBg();
		InformationPopup.GetComponent<CanvasGroup> ().alpha = 1;
		SoundEffectPlayer.Instance.PlayPopupOpen ();
		
		StartCoroutine (DoLerpAlphaScale (InformationPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f , delegate{ }));
	}

	/// <summary>
	/// Alpha is reset to 1 so that a later direct activation is visible.
	/// </summary>
	public void InactiveInformationPopup(){
		InformationPopup.GetComponent<CanvasGroup> ().alpha = 1;
		InformationPopup.SetActive (false);
	}

	public void hiddenInformationPopup(){
		hiddenBg();
	
		StartCoroutine (DoLerpAlphaScale (InformationPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			InformationPopup.SetActive(false);
		}));

		// After the popup closes, push talk is flagged for display. While an event is open with
		// progress below 1 (for example "0"), it is also flagged as an event; otherwise it shows
		// only when GaoTalkPushWrap is not empty. Int32.Parse throws if progress is not an integer
		// string.
		if (EventManager.Instance.IsOpen()) {
			if(System.Int32.Parse(EventManager.Instance.OpenEventData.progress) < 1){
				GaoTalkPushWrap.isEvent = true;
				GaoTalkPushWrap.isShowing = true;
			}else{
				if(!GaoTalkPushWrap.isEmpty){
					GaoTalkPushWrap.isShowing = true;
				}
			}
		}else{
			if(!GaoTalkPushWrap.isEmpty){
				GaoTalkPushWrap.isShowing = true;
			}
		}
	}

	public void hiddenInformationPopupExpectBg(){
		StartCoroutine (DoLerpAlphaScale (InformationPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			InformationPopup.SetActive(false);
		}));
	}

	/// <summary>
	/// Cross-fades the list out and the detail in, with Bg kept visible.
	/// </summary>
	public void viewInformationDetailPopup(){
		viewBg();

		StartCoroutine (DoLerpAlphaScale (InformationPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			InformationPopup.SetActive(false);
		}));

		StartCoroutine (DoLerpAlphaScale (InformationDetailPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f , delegate{ }));
	}

	public void hiddenInformationDetailPopup(){
		viewBg();
		// The list comes back at alpha 0 and becomes visible only once
		// viewInformationPopupCallBack runs.
		viewInformationPopup();

		StartCoroutine (DoLerpAlphaScale (InformationDetailPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			InformationDetailPopup.SetActive(false);
		}));
	}

	//ギフトポップ

	public void viewGiftPopup(){
		// The first of the two opening steps; viewGiftPopupCallBack plays the fade-in.
		GiftPopup.GetComponent<CanvasGroup> ().alpha = 0;
		GiftPopup.SetActive (true);
	}
	
	public void viewGiftPopupCallBack(){
		viewBg();
		GiftPopup.GetComponent<CanvasGroup> ().alpha = 1;
		SoundEffectPlayer.Instance.PlayPopupOpen ();
		
		StartCoroutine (DoLerpAlphaScale (GiftPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f , delegate{ }));
	}

	public void hiddenGiftPopup(){
		hiddenBg();
		
		StartCoroutine (DoLerpAlphaScale (GiftPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			GiftPopup.SetActive(false);
		}));
	}
	
	//ショップ

	public void viewShopCoinPopup(){
		viewBg();

		// Each shop method activates one child panel by name and deactivates the other two.
		ShopPopup.transform.FindChild ("CoinShop").gameObject.SetActive (true);
		ShopPopup.transform.FindChild ("TikectShop").gameObject.SetActive (false);
		ShopPopup.transform.FindChild ("CandyShop").gameObject.SetActive (false);

		// Fades in only when the shop is closed; while it is open, the call just switches the
		// visible panel.
		if (!ShopPopup.activeSelf) {
						StartCoroutine (DoLerpAlphaScale (ShopPopup.GetComponent<CanvasGroup> (), 0f, 1f, 1.4f, 1f, 0.2f, delegate {					
						}));
				}
	}

	public void viewShopTicketPopup(){
		viewBg();

		ShopPopup.transform.FindChild ("TikectShop").gameObject.SetActive (true);
		ShopPopup.transform.FindChild ("CoinShop").gameObject.SetActive (false);
		ShopPopup.transform.FindChild ("CandyShop").gameObject.SetActive (false);

		if (!ShopPopup.activeSelf) {
						StartCoroutine (DoLerpAlphaScale (ShopPopup.GetComponent<CanvasGroup> (), 0f, 1f, 1.4f, 1f, 0.2f, delegate {
						}));
				}
	}

	public void viewShopCandyPopup(){
		viewBg();

		ShopPopup.transform.FindChild ("CandyShop").gameObject.SetActive (true);
		ShopPopup.transform.FindChild ("CoinShop").gameObject.SetActive (false);
		ShopPopup.transform.FindChild ("TikectShop").gameObject.SetActive (false);

		if (!ShopPopup.activeSelf) {
						StartCoroutine (DoLerpAlphaScale (ShopPopup.GetComponent<CanvasGroup> (), 0f, 1f, 1.4f, 1f, 0.2f, delegate {
						}));
				}
	}

	public void hiddenShopPopup(){
		hiddenBg();	

		StartCoroutine (DoLerpAlphaScale (ShopPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f , delegate{
			// All three panels are cleared after the fade, so the next view method starts from a
			// single active panel.
			ShopPopup.SetActive(false);
			ShopPopup.transform.FindChild ("CoinShop").gameObject.SetActive (false);
			ShopPopup.transform.FindChild ("TikectShop").gameObject.SetActive (false);
			ShopPopup.transform.FindChild ("CandyShop").gameObject.SetActive (false);
		}));
	}

	public void ViewInformationAuto(){
		viewWebInformationPopup ();
	}
	

	/// <summary>
	/// Activates c's object and sets the starting values, then on each frame lerps alpha and
	/// uniform scale by timer/time, which Mathf.Lerp clamps to [0,1]. When time is 0.2 at about 60
	/// frames per second, that takes roughly 13 frames.
	/// </summary>
	public IEnumerator DoLerpAlphaScale (CanvasGroup c , float fromAlpha , float toAlpha , float fromScale , float toScale , float time , Action callback ) {
		float timer = 0; 

		c.gameObject.SetActive (true);
		c.alpha = fromAlpha;
		c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (fromScale, fromScale);
		
		// With time 0, the loop body runs once and the division gives infinity, which the clamp
		// turns into the target value.
		while( timer <= time ){
			timer += Time.deltaTime;
			c.alpha = Mathf.Lerp (fromAlpha, toAlpha, timer / time);
			c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (Mathf.Lerp (fromScale, toScale, timer / time), Mathf.Lerp (fromScale, toScale, timer / time));
			yield return null;
		}
		
		// The final values are set exactly, because the last lerp step can stop short of them;
		// after that the callback runs, which is where callers deactivate the object.
		c.alpha = toAlpha;
		c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (toScale, toScale);

		if( callback != null ){
			callback.Invoke ();
		}

	}
		

}
