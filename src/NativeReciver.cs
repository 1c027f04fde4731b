/*
 * Connects the game to the Android billing, cloud-messaging, local-notification and advertising-ID
 * plugins and to the server APIs, through one persistent object. On Start it fetches the product
 * list from the server and registers those identities with the billing plugin. Once billing setup
 * and product details succeed, it checks each owned product: if PlayerPrefs holds saved purchase
 * data for it, that data is sent to the server again by RePayment; otherwise the product is
 * consumed. Purchase and consume results come back as plugin events to static handlers, which
 * forward them to the single callback held from the latest request. Static flags set from the
 * server's reply in RePayment choose the text and the follow-up reloads of the restore popups.
 */
using UnityEngine;
using System;

public class NativeReciver : MonoBehaviour {

	private const string PROPATY_INDICATE = "1";
	/// <summary>
	/// RePayment's switch compares paymentStatus.propaty_code against these codes; any other code
	/// takes the default branch with PROPATY_ANOTHER_ERROR.
	/// </summary>
	private const string PROPATY_ANDROID_SUCCESS = "1001";
	private const string PROPATY_IOS_SUCCESS = "1002";
	private const string PROPATY_ANDROID_FAILURE = "2001";
	private const string PROPATY_IOS_FAILURE = "2002";
	private const string PROPATY_IOS_DUPLICATION = "2003";
	private const string PROPATY_ANDROID_DUPLICATION = "2004";
	private const string PROPATY_ANOTHER_ERROR = "2999";

	/// <summary>
	/// RePayment compares the server-returned identity against these five to set isEventProduct,
	/// which selects the event wording in the restore popups.
	/// </summary>
	private const string EVENT_PRODUCT_1200 = "com.dordazo.beastdarling.item09";
	private const string EVENT_PRODUCT_4800 = "com.dordazo.beastdarling.item10";

	private const string EVENT_GEM_PRODUCT_1200 = "com.dordazo.beastdarling.item13";
	private const string EVENT_GEM_PRODUCT_2400 = "com.dordazo.beastdarling.item14";
	private const string EVENT_GEM_PRODUCT_4800 = "com.dordazo.beastdarling.item15";


	/// <summary>
	/// A match against one of these is stored in PurchasedBeginnerProductName, which selects that
	/// set's fixed item list in the restore popups.
	/// </summary>
	private const string BEGINNER_PRODUCT_1200 = "com.dordazo.beastdarling.item11";
	private const string BEGINNER_PRODUCT_4800 = "com.dordazo.beastdarling.item12";

	// generate instance for singleton pattern
	public static NativeReciver Instance;

	// NativeReciver member
	public static CallBack callback;

	/// <summary>
	/// Failures pass false, a null SKU and empty strings. An Android purchase fills orderId,
	/// signature and json_data and leaves receipt empty, while UnlockProducts fills only SKU and
	/// receipt.
	/// </summary>
	public delegate void CallBack(bool isSuccess, string SKU, string orderId, string signature, string receipt, string json_data);

	public delegate void CallBackConsume(bool isSuccess);

	/// <summary>
	/// Only one slot exists, so each ConsumeByProductIdentity replaces it, and with several
	/// consumes pending every result reaches the last stored delegate.
	/// </summary>
	public static CallBackConsume callBackConsume;
	public bool isInit = false;
	/// <summary>
	/// Set in RePayment's success branch and read by the restore popups, where PaymentedComplete
	/// clears it again after a successful product reload.
	/// </summary>
	private static string PurchasedBeginnerProductName = string.Empty;
	public static TProduct[] products;
	private static Api.TProductAPI tProductAPI;
	private static Api.TPaymentAPI tPaymentAPI;
	/// <summary>
	/// True while a SendPayment started by RePayment has not yet called back, so overlapping
	/// RePayment calls send nothing.
	/// </summary>
	private static bool isRunning = false;
	Api.TUserAPI tUserAPI;
	Api.TUserAdAPI tUserAdAPI;
	private static bool isEventProduct = false;

	/// <summary>
	/// Only the first instance keeps itself and survives scene loads; a later copy destroys its own
	/// GameObject. After Instance's object is destroyed, Unity's null comparison treats it as null,
	/// so the next copy takes over.
	/// </summary>
	void Awake() {
		if (Instance == null) {
			Instance = this;
			DontDestroyOnLoad(gameObject);
			Init ();
		} else {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Components are added only when their field is null. Because tProductAPI and tPaymentAPI are
	/// static, a new instance reuses them unless their object was destroyed, in which case Unity's
	/// null check makes them be added again.
	/// </summary>
	public void Init() {
		if (tUserAPI == null) {
			tUserAPI = gameObject.AddComponent<Api.TUserAPI> ();
		}
		if (tUserAdAPI == null) {
			tUserAdAPI = gameObject.AddComponent<Api.TUserAdAPI> ();
		}
		if (tProductAPI == null) {
			tProductAPI = gameObject.AddComponent<Api.TProductAPI>();
		}
		if (tPaymentAPI == null) {
			tPaymentAPI = gameObject.AddComponent<Api.TPaymentAPI>();
		}


		// The service is initialised before the device is registered; the registration result
		// arrives through ActionCMDRegistrationResult, which is subscribed in Start.
		SA_Singleton<GoogleCloudMessageService>.Instance.Init();
		SA_Singleton<GoogleCloudMessageService>.instance.RgisterDevice();
	}

	void Start() {
		//GCM
		GoogleCloudMessageService.ActionCMDRegistrationResult += HandleActionCMDRegistrationResult;
		GoogleCloudMessageService.ActionCouldMessageLoaded += OnMessageLoaded;		


		// Local Push Notification
		SA_Singleton<AndroidNotificationManager>.instance.OnNotificationIdLoaded += OnNotificationIdLoaded;
		SA_Singleton<AndroidNotificationManager>.instance.LocadAppLaunchNotificationId();
		GooglePlayUtils.ActionAdvertisingIdLoaded += ActionAdvertisingIdLoaded;
		SA_Singleton<GooglePlayUtils>.Instance.GetAdvertisingId();

		// Store setup waits for this reply. On failure, no products are registered with billing
		// and only the network error dialog is shown.
		tProductAPI.RequestAll (
			delegate(bool isSuccess, TProduct[] products_) {
				if(isSuccess){
					products = products_;
					initStore ();
				} else {
					PopupManager.instance.ShowNetWorkErrDialog();
				}
			}
		);
	}

	// A restart destroys this instance; the next one registers again and its handler takes the result.
	void OnDestroy() {
		GoogleCloudMessageService.ActionCMDRegistrationResult -= HandleActionCMDRegistrationResult;
	}

	private void HandleActionCMDRegistrationResult(GP_GCM_RegistrationResult res){

		if(res.isSuccess) {
			// The device ID from the successful registration is sent to the server with the user's
			// identifiers, and the server's reply is ignored.
			tUserAPI.UserUpdate(Me.instance.getUuId(), Me.instance.getUserId(), res.RegistrationDeviceId, "1", delegate(bool isSuccess) {} );
		}
	}
	
	private void OnMessageLoaded(string msg) {
		Debug.Log ("OnMessageLoaded msg: " + msg);
	}

	private void OnNotificationIdLoaded(int notificationid) {
		Debug.Log ("OnNotificationIdLoaded notificationid: " + notificationid);
	}

	private void ActionAdvertisingIdLoaded(GP_AdvertisingIdLoadResult res) {
		// The handler detaches itself first, so it processes just one advertising-ID result per
		// subscription.
		GooglePlayUtils.ActionAdvertisingIdLoaded -= ActionAdvertisingIdLoaded;
		if (res.IsSucceeded) {
			Debug.Log ("Succeeded!! Advertising Id: " + res.id);
			tUserAdAPI.UpdateAdvertiseId(res.id, delegate(bool isSuccess) {
			} );
		} else {
			Debug.Log ("Failed!! Advertising Id failed to loaed");
		}
		
	}

	private void HandleOnLocalNotificationReceived(ISN_LocalNotification notification) {
		Debug.Log ("HandleOnLocalNotificationReceived notification: " + notification.Message);
	}

	private void OnDeviceTokenReceived(IOSNotificationDeviceToken token) {
		Debug.Log ("OnTokenReceived");
		Debug.Log (token.tokenString);
		tUserAPI.UserUpdate(Me.instance.getUuId(), Me.instance.getUserId(), token.tokenString, "1", delegate(bool isSuccess) {} );
		IOSNotificationController.OnDeviceTokenReceived += OnDeviceTokenReceived;
	}

	private void OnAdvertisingIdentifierLoadedAction (string Identifier) {
		Debug.Log ("OnAdvertisingIdentifierLoadedAction Loaded: " + Identifier); 
		tUserAdAPI.UpdateIdfa (Identifier, delegate(bool isSuccess) {
		});
	} 


	/// <summary>
	/// Only the first setup goes through initStore, so later calls replace the array without
	/// registering new identities with billing again.
	/// </summary>
	public void setProducts(TProduct[] products_){
		products = products_;
		if(!isInit){
			initStore();
		}
	}

	public TProduct[] getProducts(){
		return products;
	}

	/// <summary>
	/// The callback goes into the shared static field before the purchase starts;
	/// OnProductPurchased later calls whatever that field holds.
	/// </summary>
	public void PurchaseByProductId (string productId, CallBack callback_) {
		callback = callback_;
		AndroidInAppPurchaseManager.instance.purchase(productId);
	}

	/// <summary>
	/// Each identity is added to billing before LoadStore. Billing setup then runs
	/// OnBillingConnected, which continues to OnRetrieveProductsFinised and then
	/// CheckPurchasedProduct.
	/// </summary>
	public void initStore () {
		for (int i=0; i<products.Length; i++) {
			AndroidInAppPurchaseManager.instance.AddProduct(products[i].product_identity);
		}

		//Event will be thrown after purchase was completed
		AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
		
		//Event will be thrown after purchased product was consumed
		AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;

		AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
		AndroidInAppPurchaseManager.instance.LoadStore();
		isInit = true;
	}
	
	
	//--------------------------------------
	//  EVENTS
	//--------------------------------------
	
	private static void OnProductPurchased(BillingResult result) {
		// A successful purchase goes to the stored callback with the Google purchase fields. It is
		// not consumed here; consuming is left to the caller.
		if (result.isSuccess) {
			OnProcessingPurchasedProduct(result.purchase);
		} else {
			callback(false, null, string.Empty, string.Empty, string.Empty, string.Empty );
		}
		
		Debug.Log ("Purchased Responce: " + result.response.ToString() + " " + result.message);
	}

	private static void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase) {
		callback(true, purchase.SKU, purchase.orderId, purchase.signature, string.Empty, purchase.originalJson );
	}
	
	/**
	 * @SKU: ProductIndentity
	 */
	public void ConsumeByProductIdentity(string SKU, CallBackConsume _callBackConsume) {
		// Consumes started by CheckPurchasedProduct or RePayment pass a callback that does
		// nothing.
		callBackConsume = _callBackConsume;
		consume (SKU);
	}

	public static void consume(string SKU){
		AndroidInAppPurchaseManager.instance.Consume(SKU);
	}

	private static void OnProductConsumed(BillingResult result) {
		// Success or failure reaches callBackConsume as a bool; the purchase data in the result is
		// not forwarded.
		if (result.isSuccess) {
			OnProcessingConsumeProduct(result.purchase);
		} else {
			callBackConsume(false);
		}
		
		Debug.Log ("Cousume Responce: " + result.response.ToString() + " " + result.message);
	}

	private static void OnProcessingConsumeProduct(GooglePurchaseTemplate purchase) {
		callBackConsume(true);
	}
	
	
	
	private static void OnBillingConnected(BillingResult result) {
		// The handler detaches itself, so one billing setup starts one product-detail request.
		AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
		if (result.isSuccess) {
			//Store connection is Successful. Next we loading product and customer purchasing details
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
			AndroidInAppPurchaseManager.instance.RetrieveProducDetails();
		}
	}
	
	private static void OnRetrieveProductsFinised(BillingResult result) {
		// The handler detaches itself as well, and owned products are checked only after details
		// load successfully.
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
		if (result.isSuccess) {
			// In this moment your products are loaded and ready to be used
			CheckPurchasedProduct();
		}	
	}


	private static void HandleOnVerificationComplete(IOSStoreKitVerificationResponse response) {		
		Debug.Log ("ORIGINAL JSON: " + response.originalJSON);
	}
	
	private static void OnStoreKitInitComplete(ISN_Result result) {
		if(result.IsSucceeded) {
			CheckPurchasedProduct();
		} 
	}
	
	private static void OnRestoreComplete(IOSStoreKitRestoreResult res) {
		if(res.IsSucceeded) {
		}
	}


	private static void OnTransactionComplete(IOSStoreKitResult result) {
		// A purchased state forwards the receipt, and a failed state reports false. A deferred
		// state, or any state not listed, calls no callback, so the caller stays waiting.
		switch(result.State) {
		case InAppPurchaseState.Purchased:
			UnlockProducts(result.ProductIdentifier, result.Receipt);
			break;
		case InAppPurchaseState.Deferred:
			break;
		case InAppPurchaseState.Failed:
			Debug.Log("Transaction failed with error, code: " + result.Error.Code);
			Debug.Log("Transaction failed with error, description: " + result.Error.Description);
			callback(false, null, string.Empty, string.Empty, string.Empty, string.Empty);
			break;
		}
	}

	private static void UnlockProducts (string productIdentifier, string receipt) {
		callback(true, productIdentifier, string.Empty, string.Empty, receipt, string.Empty);
	}



	//--------------------------------------
	//  EVENTS
	//--------------------------------------
	
	private void OnNotificationScheduleResult(ISN_Result res)  {
		IOSNotificationController.OnNotificationScheduleResult -= OnNotificationScheduleResult;
		
		string messageString = string.Empty;
		
		if(res.IsSucceeded) {
			messageString += "Notification was successfully scheduled\n" + " allowed notifications types: " + "\n";
			
			// Each flag is tested by masking, e.g. a mask with the Alert and Badge bits set
			// appends "Alert Badge ".
			if((IOSNotificationController.AllowedNotificationsType & (int) NotificationType.Alert) == (int) NotificationType.Alert) {
				messageString += "Alert ";
			}
			
			if((IOSNotificationController.AllowedNotificationsType & (int) NotificationType.Sound) == (int) NotificationType.Sound) {
				messageString += "Sound ";
			}
			
			if((IOSNotificationController.AllowedNotificationsType & (int) NotificationType.Badge) == (int) NotificationType.Badge) {
				messageString += "Badge ";
			}
		} else {
			messageString += "Notification scheduling failed";
		}
	}

	public void RegistLocalNotification(int notificationId, string title, string message, int time) {
		// The id given here is the one CancelLocalNotificationById later uses to cancel the
		// notification.
		AndroidNotificationBuilder builder = new AndroidNotificationBuilder((int) notificationId, title, message, time);  
		SA_Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(builder);
	}

	public void CancelLocalNotificationById(int notificationId) {
		AndroidNotificationManager.instance.CancelLocalNotification (notificationId, true);
	}

	/** Restore IAP **/	
	private static void CheckPurchasedProduct() {
		//loop through all of the products that we have
		for (int i = 0; i < products.Length; i++) {
			//and check if it was purchased or not		
			if(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(products[i].product_identity)) {
				// The bare product-identity key marks a purchase whose data still has to reach the
				// server; owned products without that key are consumed with a no-op callback.
				if(PlayerPrefs.HasKey(products[i].product_identity)){
					RePayment(products[i]);
				} else {
					Instance.ConsumeByProductIdentity(products[i].product_identity, delegate(bool isSuccess) {});
				}
			}
		}
	}

	/**
	 * re payment
	 */
	private static void RePayment(TProduct product){
		// The loading view is shown before the isRunning check, so a skipped call still shows it
		// until an earlier request hides it.
		LoadingManager.Instance.ViewLoadingProcess ();

		string product_id = product.product_id;
		string productIdentity = product.product_identity;
		string buyProductAmount = product.amount;
		
		// Saved fields use the identity plus a suffix, e.g. identity "X" reads "Xorder_id",
		// "Xsignature", "Xreceipt" and "Xjson_data", each defaulting to empty.
		string order_id = PlayerPrefs.GetString (product.product_identity + "order_id", string.Empty);
		string signature = PlayerPrefs.GetString (product.product_identity + "signature", string.Empty);
		string receipt = PlayerPrefs.GetString (product.product_identity + "receipt", string.Empty);
		string json_data = PlayerPrefs.GetString (product.product_identity + "json_data", string.Empty);

		if(!isRunning){
			isRunning = true;
			tPaymentAPI.SendPayment (product_id, productIdentity, order_id, signature, receipt, json_data,
			                         delegate(bool isSuccess, PaymentStatus paymentStatus) {
				if(isSuccess){
					// 該当するキーの保存したデータを削除
					PlayerPrefs.DeleteKey(productIdentity);
					PlayerPrefs.DeleteKey(productIdentity + "order_id");
					PlayerPrefs.DeleteKey(productIdentity + "signature");
					PlayerPrefs.DeleteKey(productIdentity + "receipt");
					PlayerPrefs.DeleteKey(productIdentity + "json_data");
					// Both flags are reset before being set from this reply, so values left from
					// an earlier restore do not change the popup text.
					isEventProduct = false;
					PurchasedBeginnerProductName = string.Empty;
					if (paymentStatus.product_identity.Equals(EVENT_PRODUCT_1200) 
					    || paymentStatus.product_identity.Equals(EVENT_PRODUCT_4800) 
					    || paymentStatus.product_identity.Equals(EVENT_GEM_PRODUCT_1200) 
					    || paymentStatus.product_identity.Equals(EVENT_GEM_PRODUCT_2400) 
					    || paymentStatus.product_identity.Equals(EVENT_GEM_PRODUCT_4800)) {
						isEventProduct = true;
					} else if (paymentStatus.product_identity.Equals(BEGINNER_PRODUCT_1200)) {
						PurchasedBeginnerProductName = BEGINNER_PRODUCT_1200;
					} else if (paymentStatus.product_identity.Equals(BEGINNER_PRODUCT_4800)) {
						PurchasedBeginnerProductName = BEGINNER_PRODUCT_4800;
					}

					switch(paymentStatus.propaty_code) {
					case PROPATY_ANDROID_SUCCESS:
						PaymentedComplete(buyProductAmount);
						// Only this code consumes the product after the restore popup, which frees
						// it for another purchase; the other codes leave it as is.
						Instance.ConsumeByProductIdentity( productIdentity, delegate(bool isSuccess) {} );
						if(product != null){
							FabricUtil.OnPurchase(product, false);
							MobileInsightUtil.OnPuchase(product, false);
						}
						break;
					case PROPATY_ANDROID_FAILURE:
						showPaymentErrorPopup(PROPATY_ANDROID_FAILURE);
						break;
					case PROPATY_IOS_SUCCESS:
						PaymentedComplete(buyProductAmount);
						if(product != null){
							FabricUtil.OnPurchase(product, true);
							MobileInsightUtil.OnPuchase(product, true);
						}
						break;
					case PROPATY_IOS_FAILURE:
						showPaymentErrorPopup(PROPATY_IOS_FAILURE);
						break;
					case PROPATY_IOS_DUPLICATION:
						RestoreComplete(buyProductAmount);
						break;
					case PROPATY_ANDROID_DUPLICATION:
						RestoreComplete(buyProductAmount);
						break;
					default:
						showPaymentErrorPopup(PROPATY_ANOTHER_ERROR);
						break;
					}
				} else {
					// A failed request keeps the saved keys, and the restart button destroys this
					// object before loading "Splash" so a new instance runs the whole check again.
					LoadingManager.Instance.HiddenLoadingProcess();
					PopupManager.instance.ShowAlert("コイン復元失敗",
			                                "コインの復元に失敗しました。\n電波の良いところでもう一度お試しください。", 
			                                "再起動",
			                                delegate(bool isPopupSuccess) { 
						Destroy(Instance.gameObject);
						AppUtil.LoadLevel("Splash");
					});
				}
				// Cleared after either branch has run, so a later check can send again.
				isRunning = false;
			}
			);
		}
	}

	/**
	 * 復元完了ポップアップ
	 */
	private static void PaymentedComplete(string buyProductAmount) {
		// Text selection: an event product gives gem text for a map event, coin-plus-candy text
		// for a talk event, and an empty text otherwise. The beginner sets get fixed item lists,
		// and anything else gets the generic text, e.g. amount "1200" becomes
		// "購入エラーとなった1200コインを復元しました。".
		LoadingManager.Instance.HiddenLoadingProcess();
		SoundEffectPlayer.Instance.PlayItemGet();

		string infoText = string.Empty;
		if (isEventProduct) {
			if (EventManager.Instance.IsMap (EventManager.Instance.OpenEventData.event_master_id)) {
				infoText = "購入エラーとなった" + buyProductAmount + "ジェムを復元しました。";
			} else if (EventManager.Instance.IsTalk (EventManager.Instance.OpenEventData.event_master_id)) {
				infoText = "購入エラーとなった" + buyProductAmount + "コインを復元しました。\nイベントキャンディをゲットしました。";
			}
		} else if (PurchasedBeginnerProductName.Equals (BEGINNER_PRODUCT_1200)) {
			infoText = "購入エラーとなったビギナーセット1200を復元しました。\nコイン×1800\nチケット×5\nキャンディ×10";
		} else if (PurchasedBeginnerProductName.Equals (BEGINNER_PRODUCT_4800)) {
			infoText = "購入エラーとなったビギナーセット4800を復元しました。\nコイン×8200\nチケット×20\nキャンディ×50";
		} else {
			infoText = "購入エラーとなった" + buyProductAmount + "コインを復元しました。";
		}
		
		// OKで、完了
		PopupManager.instance.ShowAlert("コイン復元完了", 
		                                infoText, "OK",
		                                delegate(bool isSuccess) {
			// After OK, the product list is fetched again. Event data and user data are reloaded
			// only as the flags request, and the flags are cleared only when the fetch succeeds.
			LoadingManager.Instance.ViewLoadingProcess ();
			tProductAPI.RequestAll(
				delegate(bool isGetSuccess, TProduct[] products_) {
					LoadingManager.Instance.HiddenLoadingProcess();
					if(isGetSuccess){
						products = products_;
						if (isEventProduct) {
							EventManager.Instance.SetEventDataActiveLoad ();
							isEventProduct = false;
						}
						if (StringUtil.isNotNullOrNotEmpty (PurchasedBeginnerProductName)) {
							Me.instance.getUserDataActiveLoad();
							PurchasedBeginnerProductName = string.Empty;
						}
					} else {
						PopupManager.instance.ShowNetWorkErrDialog();
					}
				}
			);
		});
	}

	/**
	 * 復元完了ポップアップ
	 */
	private static void RestoreComplete(string buyProductAmount) {
		// Uses the same text selection as PaymentedComplete, but OK triggers no product reload,
		// and the flags stay set until the next RePayment reply resets them.
		LoadingManager.Instance.HiddenLoadingProcess();
		SoundEffectPlayer.Instance.PlayItemGet();
		
		string infoText = string.Empty;
		if (isEventProduct) {
			if (EventManager.Instance.IsMap (EventManager.Instance.OpenEventData.event_master_id)) {
				infoText = "購入エラーとなった" + buyProductAmount + "ジェムを復元しました。";
			} else if (EventManager.Instance.IsTalk (EventManager.Instance.OpenEventData.event_master_id)) {
				infoText = "購入エラーとなった" + buyProductAmount + "コインを復元しました。\nイベントキャンディをゲットしました。";
			}
		} else if (PurchasedBeginnerProductName.Equals (BEGINNER_PRODUCT_1200)) {
			infoText = "購入エラーとなったビギナーセット1200を復元しました。\nコイン×1800\nチケット×5\nキャンディ×10";
		} else if (PurchasedBeginnerProductName.Equals (BEGINNER_PRODUCT_4800)) {
			infoText = "購入エラーとなったビギナーセット4800を復元しました。\nコイン×8200\nチケット×20\nキャンディ×50";
		} else {
			infoText = "購入エラーとなった" + buyProductAmount + "コインを復元しました。";
		}
		
		// OKで、完了
		PopupManager.instance.ShowAlert("コイン復元完了", 
		                                infoText,
		                                "OK",
		                                delegate(bool isSuccess) {
		}
		);
	}

	/**
	 * 決済エラーポップアップ
	 */
	private static void showPaymentErrorPopup(string errorCode) {
		// Hides the loading view shown by RePayment; the error code passed in is not read here.
		LoadingManager.Instance.HiddenLoadingProcess();
	}
}
