/*
 * Keeps one persistent manager for modal popups (an alert and two alternating yes/no dialogs) and
 * for the reward effects shown when points or gems are gained. Each Show method fills the popup's
 * texts, stores the single btnCallback and fades the popup in with DoLerpAlphaScale. The accept
 * and cancel handlers call that callback with true or false and fade the current popup out. The
 * isClick flag blocks presses until a fade-in has finished. SelectedPopup records which popup is
 * open, so a popup opened from inside a callback goes to the other dialog object and is not hidden
 * by the pending fade-out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Api;

public class PopupManager : MonoBehaviour {

	/// <summary>
	/// The first instance to run Awake sets this; later copies destroy themselves, and OnEnable
	/// refills it if it is null.
	/// </summary>
	public static PopupManager instance = null;
	public delegate void Action();
	/// <summary>
	/// The bool is true for the accept button and false for the cancel button. Alerts only have
	/// accept, so they always get true.
	/// </summary>
	public delegate void PopupCallBack (bool isSuccess);

	/// <summary>
	/// There is one slot shared by Alert, Select and Select2. Each Show call overwrites it, so
	/// whichever popup is pressed runs the callback of the popup shown most recently.
	/// </summary>
	private PopupCallBack btnCallback = null;

	// Alert
	public GameObject Alert;
	public Text AlertTitle;
	public Text AlertBody;
	public Text AlertBtn;

	// Select
	public GameObject Select;
	public Text SelectTitle;
	public Text SelectBody;
	public Text SelectCancelBtn;
	public Text SelectAcceptBtn;

	// Select2
	public GameObject Select2;
	public Text Select2Title;
	public Text Select2Body;
	public Text Select2CancelBtn;
	public Text Select2AcceptBtn;

	// Effect
	public GameObject LoversEffect;
	public GameObject LoversEffectHalf;
	public GameObject EventLoversEffect;
	public GameObject EventLoversEffectHalf;
	public GameObject EventGemEffect;
	public GameObject EventGemEffectHalf;

	/// <summary>
	/// Set when a button is handled or a popup starts appearing, and cleared when a popup finishes appearing. It is the guard
	/// against repeated button presses.
	/// </summary>
	private bool isClick = false;
	/// <summary>
	/// Set only when a fade-in completes and cleared when a button hides the popup. While a popup
	/// is still fading in, this still names the previous popup or is null, and the ShowSelect
	/// routing reads it that way.
	/// </summary>
	private GameObject SelectedPopup;

	//api
	private TUserAPI tUser;
	private CharaAPI CharaAPI;
	private UserStatusAPI UserStatusAPI;
	private EventAPI EventAPI;

	void Awake()
	{
		// Only the first copy registers itself, survives scene loads and creates its API
		// components. A duplicate created by reloading a scene removes its own GameObject.
		if (instance == null) {
			
			instance = this;
			// これがないと、破棄されてしまう
			DontDestroyOnLoad(this.gameObject);
			init();
		} else {
			// すでにコレがある場合、自らを破棄
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// The API objects are added as components on this persistent GameObject, so they live as long
	/// as the manager. Only tUser and EventAPI are called in the code below.
	/// </summary>
	void init(){
		tUser = this.gameObject.AddComponent<TUserAPI>();
		CharaAPI = this.gameObject.AddComponent<CharaAPI>();
		UserStatusAPI = this.gameObject.AddComponent<UserStatusAPI>();
		EventAPI = this.gameObject.AddComponent<EventAPI>();
	}

	public void OnEnable(){
		
		if (instance == null) {
			instance = this;
		}
	}

	/*
	 * Effect系
	 */
	public void ShowLoversEffect(int addLoversPoint){

		// The effect object is only activated here and its label set, for example 5 becomes "+5".
		// Nothing in this class deactivates it again.
		GameObject a = LoversEffect.gameObject;
		a.SetActive(true);
		a.transform.FindChild("Heart (15)/Text").GetComponent<Text>().text = "+" + addLoversPoint;
		SoundEffectPlayer.Instance.PlayPowerUp();
	}

	public void ShowLoversEffectHalf(int addLoversPoint){

		GameObject a = LoversEffectHalf.gameObject;
		a.SetActive(true);
		a.transform.FindChild("Heart (15)/Text").GetComponent<Text>().text = "+" + addLoversPoint;
		SoundEffectPlayer.Instance.PlayPowerUp();
	}

	/// <summary>
	/// This works like ShowLoversEffect, and it also shows the "Stars" child when the daily keyword
	/// count is above zero and the "New" child when the new keyword count is above zero. Both are
	/// switched explicitly, so a reused effect does not keep old markers.
	/// </summary>
	public void ShowEventLoversEffect(int addEventLoversPoint){

		GameObject a = EventLoversEffect.gameObject;
		a.SetActive(true);
		a.transform.FindChild("Heart (15)/Text").GetComponent<Text>().text = "+" + addEventLoversPoint;

		if (EventManager.Instance.LoversPointDailyKeyword > 0) {
			a.transform.FindChild("Heart (15)/Stars").gameObject.SetActive(true);
		} else {
			a.transform.FindChild("Heart (15)/Stars").gameObject.SetActive(false);
		}

		if (EventManager.Instance.LoversPointNewKeyword > 0) {
			a.transform.FindChild("Heart (15)/New").gameObject.SetActive(true);
		} else {
			a.transform.FindChild("Heart (15)/New").gameObject.SetActive(false);
		}

		SoundEffectPlayer.Instance.PlayPowerUp();
	}

	public void ShowEventLoversEffectHalf(int addEventLoversPoint){

		GameObject a = EventLoversEffectHalf.gameObject;
		a.SetActive(true);
		a.transform.FindChild("Heart (15)/Text").GetComponent<Text>().text = "+" + addEventLoversPoint;

		if (EventManager.Instance.LoversPointDailyKeyword > 0) {
			a.transform.FindChild("Heart (15)/Stars").gameObject.SetActive(true);
		} else {
			a.transform.FindChild("Heart (15)/Stars").gameObject.SetActive(false);
		}

		if (EventManager.Instance.LoversPointNewKeyword > 0) {
			a.transform.FindChild("Heart (15)/New").gameObject.SetActive(true);
		} else {
			a.transform.FindChild("Heart (15)/New").gameObject.SetActive(false);
		}

		SoundEffectPlayer.Instance.PlayPowerUp();
	}

	/// <summary>
	/// The gem variant finds its children at the effect's root ("Text/Text", "Stars", "New") rather
	/// than under "Heart (15)", and it plays the item-get sound instead of power-up.
	/// </summary>
	public void ShowEventGemEffect(int addEventLoversPoint){

		GameObject a = EventGemEffect.gameObject;
		a.SetActive(true);
		a.transform.FindChild("Text/Text").GetComponent<Text>().text = "+" + addEventLoversPoint;
		if (EventManager.Instance.LoversPointDailyKeyword > 0) {
			a.transform.FindChild("Stars").gameObject.SetActive(true);
		} else {
			a.transform.FindChild("Stars").gameObject.SetActive(false);
		}

		if (EventManager.Instance.LoversPointNewKeyword > 0) {
			a.transform.FindChild("New").gameObject.SetActive(true);
		} else {
			a.transform.FindChild("New").gameObject.SetActive(false);
		}

		SoundEffectPlayer.Instance.PlayItemGet();
	}

	public void ShowEventGemEffectHalf(int addEventLoversPoint){

		GameObject a = EventGemEffectHalf.gameObject;
		a.SetActive(true);
		a.transform.FindChild("Text/Text").GetComponent<Text>().text = "+" + addEventLoversPoint;
		if (EventManager.Instance.LoversPointDailyKeyword > 0) {
			a.transform.FindChild("Stars").gameObject.SetActive(true);
		} else {
			a.transform.FindChild("Stars").gameObject.SetActive(false);
		}

		if (EventManager.Instance.LoversPointNewKeyword > 0) {
			a.transform.FindChild("New").gameObject.SetActive(true);
		} else {
			a.transform.FindChild("New").gameObject.SetActive(false);
		}

		SoundEffectPlayer.Instance.PlayItemGet();
	}

	/* ↓ *************************************
	 * ネットワーク関連
	 * *************************************/
	// 通信エラー
	public void ShowNetWorkErrDialog(){

		// The restart path first destroys the listed singleton objects and then loads the Splash
		// scene. This manager is not among them, so it survives the restart.
		SoundEffectPlayer.Instance.PlayPopupOpen();

		this.ShowAlert (
			"通信エラー",
			"アプリを再起動します。",
			"再起動",
			(bool isSuccess) => {
				DestroySingletonObjects();
				AppUtil.LoadLevel("Splash");
			}
		);
	}

	// メンテナンス
	public void ShowNowMaintenanceDialog(){

		this.ShowAlert (
			"メンテナンス中",
			"ただいまメンテナンス中のため、アプリをプレイすることができません。\nメンテナンス終了までしばらくお待ち下さい。",
			"再起動",
			(bool isSuccess) => {
				DestroySingletonObjects();
				AppUtil.LoadLevel("Splash");
			}
		);
	}

	// アップデート
	public void ShowAppUpdateDialog(){

		this.ShowAlert (
			"アップデート",
			"新しいバージョンがあります。\nストアへ移動します。",
			"ストアへ",
			(bool isSuccess) => {
				// Unlike the other restart dialogs, this one does not call DestroySingletonObjects
				// before returning to Splash.
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.dordazo.beastdarling");
				AppUtil.LoadLevel("Splash");
			}
		);
	}

	// 日付変器
	public void ShowDateChangeDialog(){

		// The dialog appears only when NoticeTime is not greater than RemainTime and the tutorial
		// stage is at least 4. int.Parse throws if the tutorial value is not numeric.
		if (GameManager.Instance.NoticeTime <= GameManager.Instance.RemainTime && int.Parse(Me.instance.getIsTutoFinish ()) >= int.Parse ("4") ) {
			
			this.ShowAlert (
				"日付変更のお知らせ",
				"日付が変わりました。\nタイトルへ戻ります。",
				"OK",
				(bool isSuccess) => {
					DestroySingletonObjects();
					AppUtil.LoadLevel("Splash");
				}
			);
		}
	}

	// お正月をお知らせ
	public void ShowNewYearDialog(){

		// This uses the same text and restart action as ShowDateChangeDialog, but it is gated by
		// the IsShowNewYearDialog flag instead of the time comparison.
		if (GameManager.Instance.IsShowNewYearDialog && int.Parse (Me.instance.getIsTutoFinish ()) >= int.Parse ("4") ) {

			this.ShowAlert (
				"日付変更のお知らせ",
				"日付が変わりました。\nタイトルへ戻ります。",
				"OK",
				(bool isSuccess) => {
					DestroySingletonObjects();
					AppUtil.LoadLevel("Splash");
				}
			);;
		}
	}

	public void ShowAlertUnRelase (TEpisode _episode) {

		ShowAlert (_episode.episode_name + " " + _episode.episode_title,
			"まだ解放できません。",
			"閉じる",
			(bool isSuccess) => {
			}
		);
	}
	/* ↑ *************************************
	 * 通信エラー
	 * *************************************/

	public void ShowAlertChangeCharaComplete (string newCharaId) {

		ShowAlert("キャラクター変更完了",
			"キャラクターを " + Chara.instance.getCharaName() + " に変更しました。",
			"閉じる",
			(bool isSuccess) => {
				// After the user closes the alert, the character change popup is hidden only if it
				// is still active.
				if(CommonMenuPopupAdapter.instance.CharaChangePopup.activeSelf){
					CommonMenuPopupAdapter.instance.HideCharaChangePopup();
				}
			}
		);
	}

	public void ShowAlertEventEpisodeCommingSoon(){
		ShowAlert("Comming Soon!",
			"今後のイベント開催をお楽しみに！",
			"閉じる",
			(bool isSuccess) => {
			}
		);
	}

	//イベントストーリーが更新されたことをお知らせ
	public void ShowEventUpdateDialog(){

		// The dialog opens only when the event data asks for a reboot and the tutorial is
		// finished; otherwise the call does nothing.
		if (EventManager.Instance.Reboot && Me.instance.isFinishTutorial()) {

			SoundEffectPlayer.Instance.PlayPopupOpen();

			ShowAlert (
				"イベント更新のお知らせ",
				"イベントデータが更新されました。\nアプリを再起動します。",
				"再起動",
				(bool isSuccess) => {
					DestroySingletonObjects();
					AppUtil.LoadLevel("Splash");
				}
			);
		}
	}

	/*
	 * select系
	 */
	public void ShowSelectCacheClear(){

		ShowSelect (
			"ダウンロードデータの削除",
			"ダウンロードデータおよびトーク履歴を削除します。\n(削除完了まで時間がかかる場合があります)",
			(bool isSuccess) => {

				if (isSuccess) {

					// The order matters. The cache and the database are cleared while
					// SocketIOManager still exists, and only then are the singletons destroyed and
					// the Splash scene loaded.
					LoadingManager.Instance.ViewLoadingProcess();

					// 外部データ全削除
					Caching.CleanCache();
					
					// sqlite(トーク,ストーリー履歴)削除
					SocketIOManager.instance.DatabaseHelper.DeleteDB();

					LoadingManager.Instance.HiddenLoadingProcess();
					DestroySingletonObjects();
					AppUtil.LoadLevel("Splash");
				}
			}
		);
	}

	public void ShowSelectNameSetting(string lastName, string firstName){

		ShowSelect (
			"名前設定",lastName + "  " + firstName + "\nでよろしいですか？\n\n※名前は後から変更できます。\n※他のユーザーには公開されません。",
			(bool isSuccess) => {
				
				if (isSuccess) {
					
					LoadingManager.Instance.ViewLoadingProcess();
					
					// The name is sent only after the user confirms. On success, the sign-up and
					// login analytics events fire and the top scene checks prologue progress. On
					// failure, the restart dialog is shown.
					tUser.UserUpdateName(
						lastName,
						firstName,
						(bool isUserUpdateSuccess) => {
							
							if(isUserUpdateSuccess){
								
								FabricUtil.OnSignUp();
								FabricUtil.OnLogin();
								MobileInsight.SendSignUpEvent("SignUp", true, Me.instance.getUserId());
								MobileInsight.SendLoginEvent("LogIn", true, Me.instance.getUserId());
								Debug.Log("User Update Success!");
								LoadingManager.Instance.HiddenLoadingProcess();
								GameObject.FindObjectOfType<TopSceneController>().CheckPrologueProgress();

							} else {
								ShowNetWorkErrDialog();
							}
						}
					);

				}
			}
		);
	}
		
	// 設定画面 キャラ変更
	public void ShowSelectCharaChange(string preCharaId){

		ShowSelect (
			"キャラクター変更",
			"<size=43>キャラクターを【" + Chara.instance.getCharaName(preCharaId) + "】に変更します。\nよろしいですか？\n\n※現在選択しているキャラクターの親密度、ストーリー、GAOトーク、スチル、アイテム等は失われません。</size>",
			(bool isSuccess) => {

				if (isSuccess) {

					// Only on yes does the CharaStoryController in the scene switch to the
					// selected character id.
					GameObject.FindObjectOfType<CharaStoryController>().ChangeCharaId(preCharaId);

				}
			}
		);
	}

	// プロローグ進捗状況別のポップアップ表示
	public void ShowSelectPrologue(TEpisode _episode){

		ShowSelect (
			_episode.episode_name + " " + _episode.episode_title,
			"ストーリーを開始しますか？\n※プロローグではチケットは消費されません。",
			(bool isSuccess) => {

				if (isSuccess) {
					
					GameObject.FindObjectOfType<CharaStoryController>().ConsumeTicket(_episode);
				}
			}
		);
	}

	public void ShowSelectHaveSaveEpisode(){

		// The labels are reversed from the usual: the cancel label leads to story selection and
		// reports false, and the accept label resumes reading and reports true.
		ShowSelect (
			"中断データ確認",
			"中断中のストーリーがあります。\n続きを読みますか？\n\n※ストーリー選択に進み、他のストーリーを開始すると、中断データが破棄されます。\n※データが破棄されたストーリーを再度読む場合はチケットが必要になります。",
			"ストーリー選択へ",
			"続きを読む",
			(bool isSuccess) => {

				// To resume, the saved episode is looked up in the current character's list at
				// index charaId minus 1 (for example, id "2" uses Status[1]). It matches the
				// episode whose id string equals the saved int, for example 12 and "12". If
				// nothing matches, no scene is loaded.
				if (isSuccess) {
					
					// 選択
					TEpisode[] episode = Chara.instance.Status[ int.Parse( Me.instance.getCharaId() ) - 1 ].t_episode;

					// 中断時のエピソードIDを取得
					Debug.Log(PlayerPrefs.GetInt("save_episode_id"));
					Debug.Log(PlayerPrefs.GetInt("save_is_special"));

					for (int i = 0; i < episode.Length; i++) {
						
						Debug.Log(episode[i].episode_id);
						if(episode[i].episode_id.Equals(  PlayerPrefs.GetInt("save_episode_id").ToString()  )){
							
							TEpisode passedEpisodeGot = episode[i];
							StoryController.episode = passedEpisodeGot;

							// When the saved flag key is missing, the story falls back to the
							// normal (0) mode.
							if(PlayerPrefs.HasKey("save_is_special")){
								StoryController.isSpecial = PlayerPrefs.GetInt("save_is_special");
							} else {
								StoryController.isSpecial = 0;
							}

							AppUtil.LoadLevel("Story");
						}
					}
				} else {
					
					// ストーリー選択へ
					FooterController.instance.activeCharaStory();
				}
			}
		);
	}

	public void ShowSelectReadEpisode(TEpisode _episode){

		ShowSelect (
			_episode.episode_name + " " + _episode.episode_title,
			"チケットを" + _episode.ticket + "枚消費して\nストーリーを開始しますか？",
			(bool isSuccess) => {

				if (isSuccess) {
					
					// The story mode is reset to normal before the ticket check, even if no ticket
					// is then consumed.
					StoryController.isSpecial = 0;

					// Free and bought tickets are checked separately, not added together. For
					// example, with cost "3", free 2 and bought 2, neither count reaches 3, so
					// ConsumeTicket is not called here.
					if (
						int.Parse(Me.instance.getFreeTicket()) >= int.Parse(_episode.ticket) || 
						int.Parse(Me.instance.getBuyTicket()) >= int.Parse(_episode.ticket)
					) {

						GameObject.FindObjectOfType<CharaStoryController>().ConsumeTicket(_episode);

					}
				}
			}
		);
	}

	// スペシャルストーリーのムービー確認ポップアップ
	public void ShowSelectReadSpecialEpisode(TEpisode _episode){

		string message = string.Empty;

		// Only is_special values "1" (voice) and "2" (still image and voice) produce a message.
		// Any other value leaves the body empty but still opens the dialog.
		if (_episode.is_special.Equals ("1")) {
			
			message = "チケットを" + _episode.ticket + "枚消費して\nボイス付きストーリーを開始しますか？";
		} else if (_episode.is_special.Equals ("2")) {
			
			message = "チケットを" + _episode.ticket + "枚消費して\nスチル＆ボイス付きストーリーを開始しますか？";
		}

		ShowSelect (
			_episode.episode_name + " " + _episode.episode_title,
			message,
			(bool isSuccess) => {

				if (isSuccess) {

					// The parsed is_special value becomes the story mode before the same per-pool
					// ticket check as ShowSelectReadEpisode.
					StoryController.isSpecial = int.Parse (_episode.is_special);

					if (int.Parse (Me.instance.getFreeTicket ()) >= int.Parse (_episode.ticket) || int.Parse (Me.instance.getBuyTicket ()) >= int.Parse (_episode.ticket)) {
						
						GameObject.FindObjectOfType<CharaStoryController> ().ConsumeTicket (_episode);
					}
				}
			}
		);
	}

	public void ShowSelectBuyTicket(){

		// Cancel ("no") reports false; only accept opens the ticket shop popup.
		this.ShowSelect (
			"チケットが足りません",
			"チケットが不足しています。\nSHOPでチケットを購入しますか？",
			"いいえ",
			"チケット購入へ",
			(bool isSuccess) => {
				if (isSuccess) {
					CommonPopupManager.instance.viewShopTicketPopup ();
				}
			}
		);
	}

	public void ShowSuccessBuyTicket (string ticketAmount, TEpisode _episode) {
			
		this.ShowSelect (
			"チケットを購入完了",
			"チケットを" + ticketAmount + "枚購入しました。\n\n「" + _episode.episode_name + " " + _episode.episode_title + "」を読みますか？",
			(bool isSuccess) => {
				if (isSuccess) {
					
					GameObject.FindObjectOfType<CharaStoryController>().ConsumeTicket(_episode);
				}
			}
		);
	}

	public void ShowSelectBuyCoin(){
		
		this.ShowSelect (
			"コインが足りません",
			"コインが不足しています。\nコインを購入しますか？",
			"閉じる",
			"コイン購入へ",
			(bool isSuccess) => {
				if (isSuccess) {
					GameObject.FindObjectOfType<CommonPopupManager>().viewShopCoinPopup();
				}
			}
		);
	}

	public void ShowSelectBuyCandy(){
		
		this.ShowSelect (
			"キャンディが足りません",
			"キャンディが不足しています。\nコインをキャンディに交換しますか？",
			"いいえ",
			"キャンディ交換へ",
			(bool isSuccess) => {
				// A positive coin balance goes to the candy exchange. Zero or less opens the
				// buy-coin prompt from inside this callback, so ShowSelect routes it to the other
				// dialog object.
				if (isSuccess) {

					// 購入するとき
					if(int.Parse(Me.instance.getCoin()) > 0){
						CommonPopupManager.instance.viewShopCandyPopup();

					// 購入するとき-> コイン足りないとき
					} else {
						ShowSelectBuyCoin();
					}
				}
			}
		);
	}

	public void ShowSelectUseCandy(string amount, int effectAmount){
		
		this.ShowSelect (
			string.Empty ,
			"キャンディを" + amount + "個使います。\nよろしいですか？",
			"いいえ",
			"はい",
			(bool isSuccess) => {
				if (isSuccess) {

					LoadingManager.Instance.ViewLoadingProcess();
					// The balance sent to the server is the expected result, not the amount used.
					// For example, 10 candies minus 3 gives 7.
					int expectedCandy = int.Parse (Me.instance.getCandy ()) -int.Parse (amount);

					tUser.UseCandy(
						expectedCandy,
						(bool isUserUpdateSuccess) => {

							// The loading indicator is hidden before the result is checked, so it
							// closes on both success and failure.
							LoadingManager.Instance.HiddenLoadingProcess();

							if(isUserUpdateSuccess){

								// Lover Point 加算
								int expectedAddLoversPoint = effectAmount * int.Parse(amount);
								Chara.instance.AddLoversPointLoad(expectedAddLoversPoint);

							} else {
								ShowNetWorkErrDialog();
							}
						}
					);
				}
			}
		);
	}

	public void ShowSelectUseEventCandy(string amount, int effectAmount){
		
		this.ShowSelect (
			string.Empty ,
			"イベントキャンディを" + amount + "個使います。\nよろしいですか？",
			"いいえ",
			"はい",
			(bool isSuccess) => {
				if (isSuccess) {

					LoadingManager.Instance.ViewLoadingProcess();
					// This mirrors ShowSelectUseCandy but uses the open event's candy count and
					// EventAPI. The callback's second bool is not read here.
					int expectedEventCandy = int.Parse (EventManager.Instance.OpenEventData.event_candy) -int.Parse (amount);

					EventAPI.UseEventCandy(
						expectedEventCandy,
						(bool isEventUpdateSuccess, bool isEvent) => {

							LoadingManager.Instance.HiddenLoadingProcess();

							if(isEventUpdateSuccess){

								// Lover Point 加算
								int expectedAddEventLoversPoint = effectAmount * int.Parse(amount);
								EventManager.Instance.AddEventLoversPointLoad(expectedAddEventLoversPoint);

							} else {
								ShowNetWorkErrDialog();
							}
						}
					);
				}
			}
		);
	}

	public void ShowSelectDontHaveCandy(){
		
		this.ShowSelect (
			"キャンディがありません",
			"キャンディを持っていません。\nキャンディを購入しますか？",
			"いいえ",
			"キャンディ購入へ",
			(bool isSuccess) => {
				if (isSuccess) {

					CommonPopupManager.instance.viewShopCandyPopup();
				}
			}
		);
	}

	public void ShowSelectDontHaveEventCandy(){

		this.ShowSelect (
			"イベントキャンディがありません",
			"イベントキャンディを持っていません。\nイベントキャンディを購入しますか？",
			"いいえ",
			"キャンディ購入へ",
			(bool isSuccess) => {
				if (isSuccess) {

					CommonPopupManager.instance.viewShopCandyPopup();
				}
			}
		);
	}

	public void ShowSelectEventEpisodeReaded(TEventEpisode eventEpisode){

		ShowSelect (
			eventEpisode.episode_name + " " + eventEpisode.episode_title,
			"イベントストーリーを開始しますか？\n※チケットは消費されません。",
			(bool isSuccess) => {

				if (isSuccess) {

					// The static field hands the chosen episode id to the EventStory scene before
					// it loads.
					EventStoryController.eventEpisodeId = eventEpisode.event_episode_id;
					AppUtil.LoadLevel("EventStory");
				}
			}
		);
	}

	public void ShowSelectEventEpisodeNotReaded(TEventEpisode eventEpisode){
		
		ShowSelect (
			eventEpisode.episode_name + " " + eventEpisode.episode_title,
			"まだ解放されていません。\n現在イベントが開催中です！\nイベントで遊びますか？",
			(bool isSuccess) => {

				// A scene is loaded only when the user confirms and the event is open. A map-type
				// event goes to EventMap and a talk-type event goes to Talk. If it is neither
				// type, nothing happens.
				if (isSuccess && EventManager.Instance.IsOpen()) {
					
					if(EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id)){

						// マップ遷移へ
						AppUtil.LoadLevel("EventMap");

					} else if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id)) {

						// トーク遷移へ
						AppUtil.LoadLevel("Talk");
					}
				}
			}
		);
	}

	/* ↑ *************************************
	 * select系
	 * *************************************/

	/*
	 * alert,select,Select2
	 */

	public void ShowAlert (string title, string body, string btnLabel, PopupCallBack callback = null) {

		// isClick is set before the fade starts and cleared in the completion action, so accept
		// presses during the 0.2 second fade-in are ignored.
		this.btnCallback = callback;
		this.AlertTitle.text = title;
		this.AlertBody.text = body;
		this.AlertBtn.text = btnLabel;
		this.isClick = true;

		StartCoroutine(
			DoLerpAlphaScale (this.Alert.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f,
				new Action(() => {
					// SelectedPopup changes and isClick clears only once the fade-in completes, so
					// presses during the animation are ignored.
					this.SelectedPopup = this.Alert;
					this.isClick = false;
				})));
	}

	public void ShowSelect (string title, string body, PopupCallBack callback) {

		// This picks the dialog object that is not currently open. With Select2 open or no popup
		// open, it uses the five-argument overload; with Select or Alert open, it uses Select2. An
		// Alert therefore makes the next confirmation appear on Select2.
		if (this.SelectedPopup == this.Select2 || this.SelectedPopup == null ) {
			ShowSelect (title, body, "いいえ", "はい", callback);
		}else{
			ShowSelect2 (title, body, "いいえ", "はい", callback);
		}
	}

	public void ShowSelect (string title, string body, string noLabel, string yesLabel, PopupCallBack callback) {

		// This check repeats the alternation for callers that pass their own labels. Because this
		// check and the one in ShowSelect2 test different popups, the two methods never call each
		// other back and forth.
		if (this.SelectedPopup == this.Select) {
			ShowSelect2 (title, body, noLabel, yesLabel, callback);
			return;
		}

		this.btnCallback = callback;
		this.SelectTitle.text = title;
		this.SelectBody.text = body;
		this.SelectCancelBtn.text = noLabel;
		this.SelectAcceptBtn.text = yesLabel;
		this.isClick = true;

		StartCoroutine(DoLerpAlphaScale (this.Select.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f,
			new Action(() => {
				this.SelectedPopup = this.Select;
				this.isClick = false;
			})));
	}

	/// <summary>
	/// This is the second copy of the confirmation dialog. It lets a callback from Select open a
	/// new question, which the following HiddenPopup of Select then leaves visible.
	/// </summary>
	void ShowSelect2 (string title, string body, string noLabel, string yesLabel, PopupCallBack callback) {

		// If Select2 is the open popup, the request goes back to Select, so two consecutive nested
		// questions keep alternating.
		if (this.SelectedPopup == this.Select2) {
			ShowSelect (title, body, noLabel, yesLabel, callback);
			return;
		}

		this.btnCallback = callback;
		this.Select2Title.text = title;
		this.Select2Body.text = body;
		this.Select2CancelBtn.text = noLabel;
		this.Select2AcceptBtn.text = yesLabel;
		this.isClick = true;

		StartCoroutine(DoLerpAlphaScale (this.Select2.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f,
			new Action(() => {
				this.SelectedPopup = this.Select2;
				this.isClick = false;
			})));
	}

	public void OnPressAcceptBtn () {

		Debug.Log (this.isClick);

		// Presses are ignored while a popup is fading in or after a callback has been handled.
		if (this.isClick) {
			return;
		}

		if (this.btnCallback != null) {
			// The callback runs before the current popup is hidden. A popup it opens starts fading
			// in while the old one fades out, and SelectedPopup is set to the new one only when
			// that fade-in finishes.
			this.btnCallback (true);
			// isClick is set again after the callback, so further presses are blocked until the
			// next popup finishes appearing. When btnCallback is null, isClick stays unchanged.
			this.isClick = true;
		}

		if (this.SelectedPopup != null) {
			GameObject n = this.SelectedPopup;
			HiddenPopup (n);
			this.SelectedPopup = null;
		}
	}

	public void OnPressCancelBtn () {

		if (this.isClick) {
			return;
		}

		if (this.btnCallback != null) {
			this.btnCallback (false);
			// Cancel clears the callback slot after using it, so a later press without a new popup
			// cannot run it again.
			this.btnCallback = null;
			this.isClick = true;
		}

		if (this.SelectedPopup != null) {
			GameObject n = this.SelectedPopup;
			HiddenPopup (n);
			this.SelectedPopup = null;
		}
	}

	public void HiddenPopup (GameObject obj) {

		// The fade-out reverses the appearing animation: alpha goes from 1 to 0 and scale from 1
		// to 1.4 over 0.2 seconds. The object is deactivated only at the end, so it stays visible
		// during the animation.
		StartCoroutine (DoLerpAlphaScale (obj.GetComponent<CanvasGroup> (), 1f, 0f, 1f, 1.4f, 0.2f, new Action (() => {
			obj.SetActive (false);
		})));
	}

	/* ↑
	 * alert,select,Select2
	 */

	/*
	 * Anitmation 系
	 */

	public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback)
	{
		// The object is activated and set to the starting values before the first frame, so it
		// never flashes at its old alpha or scale.
		float timer = 0.0f;

		c.gameObject.SetActive(true);
		c.GetComponent<CanvasGroup>().alpha = fromAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);

		// The loop advances by frame time. With 60 ms frames and a time of 0.2, the progress is
		// 0.3, 0.6, 0.9 and then 1.2. A fade-in at progress 0.3 has alpha 0.3 and scale 1.4 + (1 −
		// 1.4) × 0.3 = 1.28. Mathf.Lerp clamps progress above 1.
		while(timer <= time)
		{
			timer += Time.deltaTime;
			c.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
			c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
			yield return null;
		}
		// The exact end values are set after the loop because the last interpolated frame can stop
		// short of them.
		c.GetComponent<CanvasGroup>().alpha = toAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);

		// The completion action runs only after the animation reaches its end values. Callers use
		// it to set SelectedPopup and clear isClick, or to deactivate the popup.
		if (callback != null) {
			callback ();
		}
	}

	/* ↑
	 * Anitmation 系
	 */

	public void DestroySingletonObjects(){

		// Logic
		if (Me.instance != null) {
			// Each singleton is destroyed only if its instance exists, so this can run when some
			// managers were never created. PopupManager itself is not destroyed here.
			Destroy (Me.instance.gameObject);	
		}

		if (Chara.instance != null) {
			Destroy (Chara.instance.gameObject);	
		}

		if (UserStatusManager.instance != null) {
			Destroy (UserStatusManager.instance.gameObject);
		}

		if (EventManager.Instance != null) {
			Destroy (EventManager.Instance.gameObject);	
		}

		// Utility
		if (SocketIOManager.instance != null) {
			Destroy (SocketIOManager.instance.gameObject);
		}

		if (GameManager.Instance != null) {
			Destroy (GameManager.Instance.gameObject);
		}

		if (NativeReciver.Instance != null) {
			Destroy (NativeReciver.Instance.gameObject);
		}

		// The download flag is reset alongside the destroyed objects.
		DataDownloader.isFinishDL = false;
	}
}
