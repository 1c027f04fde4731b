/*
 * Builds the talk list screen for the event whose id is in the static selectedEventMasterId, so
 * that id must be set before this component is enabled or reloaded. OnEnable and Reload both run
 * initScrollContents. It sizes the two viewports around the downloaded header and banner images,
 * fills in the publish period, then requests the talk list. On success it clears the old rows and
 * SetScrollView builds one row per talk, in the "now" scroll for an open event or the "past"
 * scroll otherwise. A tapped row puts its talk into a static field of EventStoryTalkController or
 * EventNotEnoughPopup before TalkController switches views.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Api;

public class EventStoryTalkListController : MonoBehaviour {

		//static
		public static string selectedEventMasterId;
		/// <summary>
		/// Last successful talk-list response; SetScrollView reads it and it is only replaced when
		/// a later request succeeds.
		/// </summary>
		private EventSituationtalk eventSituationtalk;

		/// <summary>
		/// Both helpers are added in Awake, so one pair exists per object and they are ready before
		/// OnEnable makes its requests.
		/// </summary>
		private ResRequest resRequest;
		private EventSituationTalkAPI eventSituationTalkAPI;

		public GameObject NowScrollRect;
		public RectTransform NowViewport;
		public GameObject NowScrollContents;
		public GameObject NowEventTalkRow;
		public GameObject NowEventTalkRowSp;

		public GameObject PastScrollRect;
		public RectTransform PastViewport;
		public GameObject PastScrollContents;
		public GameObject PastEventTalkRow;

		public Image Bg;
		public Image EventHeading;
		public Image EventBanner;
		public Text PublishDate;
		public GameObject Footer;

		void Awake()
		{
				// Unity runs Awake before the first OnEnable on the same object, so these
				// components exist by the time initScrollContents uses them.
				resRequest = this.gameObject.AddComponent<ResRequest> ();
				eventSituationTalkAPI = this.gameObject.AddComponent<EventSituationTalkAPI> ();
		}

		public void tappedEpisodeTalk(int index)
		{
		}

		/// <summary>
		/// Rebuilds the list for another event without disabling and re-enabling the object, so the
		/// progress update in OnEnable is not triggered.
		/// </summary>
		public void Reload(string eventMasterId)
		{
				selectedEventMasterId = eventMasterId;
				initScrollContents ();
		}

		void OnEnable()
		{
				// The rebuild starts before the progress check, so the list loads even while the
				// progress request below is pending.
				initScrollContents ();

				//受付終了状態でパネルを 表示させた時に is_open=1として表示させているので、それを打ち消す作戦
				//未開始の場合はAPI通信自体行わず、エラーダイアログとなる為問題なし
				if (EventManager.Instance.GetEventDataById (selectedEventMasterId).is_open.Equals ("1") && int.Parse (EventManager.Instance.OpenEventData.progress) < 2) {

						// A new EventAPI component is added each time this branch runs.
						EventAPI _eventAPI = this.gameObject.AddComponent<EventAPI> ();
						// Progress is only pushed up to 2 when it was below 2; the web info popup
						// is shown only if that update reports success.
						_eventAPI.UpdateProgress (2, delegate(bool isSuccess, bool isEvent) {

								if (isSuccess) {
										// 進行状態をロビーにする
										EventPopupController.Instance.ShowEventWebInfoPopup ();
								}
						});
				}
		}

		/// <summary>
		/// Fires up to three independent requests (header, banner for open events, talk list) whose
		/// callbacks may finish in any order; the viewport insets depend only on the images, and
		/// the rows depend only on the list response.
		/// </summary>
		void initScrollContents() {

				//webから取得したマスターデータ利用
				resRequest.GetEventHeader(selectedEventMasterId, delegate(bool isSuccess, Sprite sp) {

						this.EventHeading.sprite = sp;
						//大きさを調整
						RectTransform headingRect = EventHeading.GetComponent<RectTransform>();
						// The heading keeps its width and takes the sprite's pixel height; e.g. a
						// 180 px tall header gives a heading 180 high.
						headingRect.sizeDelta = new Vector2(headingRect.sizeDelta.x, sp.rect.height);

						// Pushes both viewports' top edges down by the heading height (offsetMax.y
						// = -180 in the example) so the list starts below the header.
						NowViewport.offsetMax = new Vector2(NowViewport.offsetMax.x, -(EventHeading.GetComponent<RectTransform>().sizeDelta.y));
						PastViewport.offsetMax = new Vector2(PastViewport.offsetMax.x, -(EventHeading.GetComponent<RectTransform>().sizeDelta.y));

						sp = null;
				});

				//受付中か否か
				if (EventManager.Instance.GetEventDataById (selectedEventMasterId).is_open.Equals ("1")) {
						//webから取得したマスターデータ利用
						resRequest.GetEventTalkListBanner (selectedEventMasterId, delegate(bool isSuccess, Sprite sp) {
							
								//先に有効化、アニメーションの有無で、Viewportの調整がおかしくなる為
								this.EventBanner.gameObject.SetActive (true);
							
								// The callback sets the sprite and size without checking
								// isSuccess.
								this.EventBanner.sprite = sp;

								//大きさを調整
								RectTransform bannerRect = EventBanner.GetComponent<RectTransform>();
								bannerRect.sizeDelta = new Vector2(bannerRect.sizeDelta.x, sp.rect.height);

								// Raises the now viewport's bottom edge by the banner height so
								// rows are not hidden behind the banner; only the now viewport
								// gets this inset.
								NowViewport.offsetMin = new Vector2 (NowViewport.offsetMin.x, EventBanner.GetComponent<RectTransform> ().sizeDelta.y);
							
								sp = null;
						});
				} else {
						//先に非有効化、アニメーションの有無で、Viewportの調整がおかしくなる為
						this.EventBanner.gameObject.SetActive (false);
						// With no banner for a closed event, the past viewport's bottom edge goes
						// back to the parent's edge.
						PastViewport.offsetMin = new Vector2 (PastViewport.offsetMin.x, 0);
				}

				//event-master-tableから検索して取得
				TEvent _tEvent = EventManager.Instance.GetEventDataById (selectedEventMasterId);

				//期間表記
				if (_tEvent!=null) {
						// Both dates go through StringUtil.ConvertToDateTime; the label keeps its
						// previous text when no event data is found.
						PublishDate.text = "開催期間 : " + StringUtil.ConvertToDateTime (_tEvent.publish_date) + "〜" + StringUtil.ConvertToDateTime (_tEvent.publish_end);
				}
				// The loading overlay stays up until the talk-list callback, which hides it on
				// success and on failure alike.
				LoadingManager.Instance.ViewLoadingProcess();

				//成功した場合、apiの結果を変数にしまう
				this.eventSituationTalkAPI.RequestByEventMasterId (selectedEventMasterId, delegate(bool isSuccess, EventSituationtalk result) {

						if (isSuccess) {

								// Stored before the rebuild because SetScrollView reads the field,
								// not the callback argument.
								this.eventSituationtalk = result;

								// Unity's Destroy takes effect after the current frame, so the old
								// rows are still children while the new ones are added but
								// disappear before the next frame.
								RemoveScroll ();

								SetScrollView ();
						}
						// On failure the old rows and stored result are left as they were.
						LoadingManager.Instance.HiddenLoadingProcess();

				});
		}

		/// <summary>
		/// Chooses the visible scroll by is_open, then creates one row per talk: interactive,
		/// level-gated rows in the now scroll, or history rows in the past scroll.
		/// </summary>
		private void SetScrollView() {
			
				// Only the first talk group is read; with no group there is no talk.
				TEventEpisodeTalk[] tEventEpisodeTalks = eventSituationtalk.t_event_episode_talk_group.Length > 0 ? eventSituationtalk.t_event_episode_talk_group[0].t_event_episode_talk : new TEventEpisodeTalk[0];
				//訪問中イベント用のビューか過去イベント用のビューか
				if (EventManager.Instance.GetEventDataById (selectedEventMasterId).is_open.Equals("1")) {
						// Only one of the two scrolls is visible, matching the row prefab used
						// below.
						NowScrollRect.SetActive (true);
						PastScrollRect.SetActive (false);
				} else {
						NowScrollRect.SetActive (false);
						PastScrollRect.SetActive (true);
				}
				//番外編トークの有無
				if (tEventEpisodeTalks.Length > 0) {

						// isLocked marks that the first row above the user's level has been seen;
						// only that row gets the NewFrame and an unmasked cell.
						bool isLocked = false;//一つしかないが未解放かどうか
						// isNoGray is set together with isLocked and never cleared, so every
						// reward cell from the first locked row onward gets true; e.g. with talk
						// levels 0, 1, 3, 5 and user level 2, the rows for 3 and 5 both pass true.
						bool isNoGray = false;//トークのみの時に一番最初にグレー状態を消すフラグを立てる
						
						//話数分のcellを取得
						for (int row = 0; row < tEventEpisodeTalks.Length; row++) {

								// Declared inside the loop, so each image callback captures its
								// own row's cell.
								GameObject cell = null;

								//受付中か否か
								if (EventManager.Instance.GetEventDataById (selectedEventMasterId).is_open.Equals("1")) {
										// The clone is parented without resetting its transform;
										// the scale is corrected at the end of the loop body.
										cell = Instantiate (NowEventTalkRow);
										cell.transform.SetParent (NowScrollContents.transform);

										//webから取得したマスターデータ利用
										resRequest.GetEventAppealImage (tEventEpisodeTalks [row].event_episode_talk_id + ".png", selectedEventMasterId, delegate(bool isSuccess, Sprite sp) {

												//アニメーションと, MiniLoadingの関係で、アニメーションを最後に有効化する
												//MiniLoading非有効化
												cell.transform.FindChild("Appeal/MiniLoading").gameObject.SetActive(false);

												//Imageをアニメーションさせる
												cell.transform.FindChild("Appeal").GetComponent<Animator>().enabled = true;

												//Imageをセット
												cell.transform.FindChild("Appeal").GetComponent<Image>().sprite = sp;

												sp = null;
										});

										// Titles are split on spaces into an episode label and a
										// title, e.g. "Ep1 Beginning" gives "Ep1" and "Beginning";
										// a title with no space leaves one element and index 1 is
										// out of range, and words after the second are dropped.
										string[] episodeTitles = tEventEpisodeTalks[row].title.Split(' ');

										cell.transform.FindChild("Episode/Name").GetComponent<Text>().text = episodeTitles[0];
										cell.transform.FindChild("Title").GetComponent<Text>().text = episodeTitles[1];

										// The rich-text size tag shrinks only the "LV" prefix.
										cell.transform.FindChild ("Level").GetComponent<Text>().text = "<size=40>LV</size>"+ tEventEpisodeTalks[row].event_lovers_level;

										// Both levels are numeric strings parsed with int.Parse;
										// the row is unlocked when the user's event level is at
										// least the talk's required level.
										if (int.Parse (EventManager.Instance.GetEventDataById (selectedEventMasterId).event_lovers_level) >= int.Parse (tEventEpisodeTalks [row].event_lovers_level)) {
												cell.transform.FindChild ("Locked").gameObject.SetActive (false);
												cell.transform.FindChild ("NewFrame").gameObject.SetActive (false);
												cell.GetComponent<Mask>().enabled = true;
						
												cell.transform.FindChild ("Key").gameObject.SetActive (false);
												cell.transform.FindChild ("Way").gameObject.SetActive (true);
												cell.transform.FindChild ("WayGray").gameObject.SetActive (false);

												cell.transform.FindChild ("Status").gameObject.SetActive (true);
												cell.transform.FindChild ("StatusGray").gameObject.SetActive (false);

												//レベル0でスタート
												if (tEventEpisodeTalks [row].event_lovers_level.Equals ("0")) {
														// A required level of "0" replaces the level label
														// with START.
														cell.transform.FindChild ("Level").GetComponent<Text> ().text = "<size=30>START</size>";
												}

												// The New badge shows only for unlocked talks whose
												// is_read is "0".
												if (tEventEpisodeTalks [row].is_read.Equals ("0")) {
														cell.transform.FindChild ("New").gameObject.SetActive (true);
												} else {
														cell.transform.FindChild ("New").gameObject.SetActive (false);
												}

										} else {

												// Only the first locked row drops the lock overlay
												// and shows NewFrame; every later locked row keeps
												// the overlay and the mask.
												if (!isLocked) {
														isLocked = true;
														isNoGray = true;
														cell.transform.FindChild ("Locked").gameObject.SetActive (false);
														cell.transform.FindChild ("NewFrame").gameObject.SetActive (true);

														cell.GetComponent<Mask>().enabled = false;

												} else {

														cell.transform.FindChild ("Locked").gameObject.SetActive (true);
														cell.transform.FindChild ("NewFrame").gameObject.SetActive (false);

														cell.GetComponent<Mask>().enabled = true;
												}

												// Every locked row, first or not, shows the key and
												// the gray way and status images.
												cell.transform.FindChild ("Key").gameObject.SetActive (true);
												cell.transform.FindChild ("Way").gameObject.SetActive (false);
												cell.transform.FindChild ("WayGray").gameObject.SetActive (true);

												cell.transform.FindChild ("Status").gameObject.SetActive (false);
												cell.transform.FindChild ("StatusGray").gameObject.SetActive (true);
										}

										// A copy is needed because the for-loop variable row is
										// shared by all iterations; a delegate capturing row would
										// see its final value on every button.
										int index = row;
								
										// The level check is repeated at tap time against the
										// current event level, not the state the row was drawn
										// with.
										cell.transform.GetComponent<Button>().onClick.AddListener(delegate() {

												//イベントのポップアップが実装されている場合場合
												if (EventPopupController.Instance != null) {

														//タップ時に音楽
														SoundEffectPlayer.Instance.PlayOk();

														//プロローグとその他で分岐
														if (index == 0) {
																// The first row in the list is treated as the
																// prologue regardless of its content.
																EventStoryTalkController.isPrologue = true;
														} else {
																EventStoryTalkController.isPrologue = false;
														}

														//交流レベル条件で分岐
														if (int.Parse (tEventEpisodeTalks [index].event_lovers_level) <= int.Parse (EventManager.Instance.GetEventDataById (selectedEventMasterId).event_lovers_level)) {

																// The static field is set before ShowEventStoryTalk
																// so the talk view can read it when it opens.
																EventStoryTalkController.tEventEpisodeTalk = tEventEpisodeTalks [index];
																
																TalkController.Instance.ShowEventStoryTalk ();
																TalkController.Instance.HideEventStoryTalkList ();

														} else {

																//トークポップアップ表示
																SoundEffectPlayer.Instance.PlayPopupOpen();

																// Too low a level opens the not-enough popup, which
																// reads the talk from its static field.
																EventNotEnoughPopup.tEventEpisodeTalk = tEventEpisodeTalks [index];
																EventPopupController.Instance.ShowEventNotEnoughPopup ();
														}
												}
										});
				
										//番外編カードのcellのセット
										SetRewardCell (index, tEventEpisodeTalks [index], isNoGray);

								} else {

										//受付終了時はこちらに分岐
										cell = Instantiate (PastEventTalkRow);
										// Past rows show a history view: one shared group icon per
										// row, plus text labels.
										cell.transform.SetParent (PastScrollContents.transform);

										//webから取得したマスターデータ利用
										resRequest.GetEventGroupIcon ("icon_s.png", selectedEventMasterId, delegate(bool isSuccess, Sprite sp) {

												// Every past row requests the same "icon_s.png" for
												// this event.
												cell.transform.FindChild ("Icon").GetComponent<Image> ().sprite = sp;
												sp = null;
										});

										// Setting the background color is repeated on every past
										// row.
										Bg.color = Color.white;

										cell.transform.FindChild ("Name").GetComponent<Text> ().text = tEventEpisodeTalks [row].title;
										// Required level is highlighted in pink using a rich-text
										// color tag.
										cell.transform.FindChild ("Message").GetComponent<Text> ().text = "イベントレベル<color=#FF007F>" + tEventEpisodeTalks [row].event_lovers_level + "</color>で開放";
										cell.transform.FindChild ("Level").GetComponent<Text> ().text = "<size=30>LV</size>" + tEventEpisodeTalks [row].event_lovers_level;

										//アイコンのオーラ
										if (tEventEpisodeTalks [row].is_memorial_still.Equals ("1")) {
												// StillIcon shows only when is_memorial_still is
												// "1".
												cell.transform.FindChild ("Icon/StillIcon").gameObject.SetActive (true);
										} else {
												cell.transform.FindChild ("Icon/StillIcon").gameObject.SetActive (false);
										}
						
										// For map events the level labels and message are hidden
										// and only already obtained talks (has_get "1") are
										// tappable; the others stay as inert rows.
										if (EventManager.Instance.IsMap (tEventEpisodeTalks [row].event_master_id)) {
						
												cell.transform.FindChild ("Level").gameObject.SetActive (false);
												cell.transform.FindChild ("Clear").gameObject.SetActive (false);
												cell.transform.FindChild ("NeedLevel").gameObject.SetActive (false);
												cell.transform.FindChild ("Message").gameObject.SetActive (false);

												if (tEventEpisodeTalks [row].has_get.Equals ("1")) {
							
														int index = row;
														cell.transform.GetComponent<Button> ().onClick.AddListener (delegate() {
																//タップ時に音楽
																SoundEffectPlayer.Instance.PlayOk ();
								
																EventStoryTalkController.tEventEpisodeTalk = tEventEpisodeTalks [index];
																TalkController.Instance.ShowEventStoryTalk();
																TalkController.Instance.HideEventStoryTalkList ();
														});
												} else {
														// The button is made non-interactable, not hidden,
														// so the row still lists the talk.
														cell.transform.GetComponent<Button> ().interactable = false;
												}
										} else {

												// Obtained talks and level-0 talks are shown as
												// cleared and tappable; level-0 talks also have all
												// level labels hidden.
												if (tEventEpisodeTalks [row].has_get.Equals ("1") || tEventEpisodeTalks [row].event_lovers_level.Equals ("0")) {
							
														cell.transform.FindChild ("NeedLevel").gameObject.SetActive (false);
														cell.transform.FindChild ("Clear").gameObject.SetActive (true);

														//レベル0でスタートのトークを表示させない処理
														if (tEventEpisodeTalks [row].event_lovers_level.Equals ("0")) {

																cell.transform.FindChild ("Message").gameObject.SetActive (false);
																cell.transform.FindChild ("Level").gameObject.SetActive (false);
																cell.transform.FindChild ("NeedLevel").gameObject.SetActive (false);
																cell.transform.FindChild ("Clear").gameObject.SetActive (false);;
														}

														int index = row;
														cell.transform.GetComponent<Button> ().onClick.AddListener (delegate() {
																//タップ時に音楽
																SoundEffectPlayer.Instance.PlayOk ();
								
																EventStoryTalkController.tEventEpisodeTalk = tEventEpisodeTalks [index];
																TalkController.Instance.ShowEventStoryTalk();
																TalkController.Instance.HideEventStoryTalkList ();
														});
												} else {
														// Talks not yet obtained show the required level and
														// get no click listener.
														cell.transform.FindChild ("Clear").gameObject.SetActive (false);
														cell.transform.FindChild ("NeedLevel").gameObject.SetActive (true);
												}
										}
								}
				
								// SetParent keeps the world scale by default, which can change the
								// local scale under a scaled canvas; resetting to 1 keeps the
								// prefab's size.
								cell.GetComponent<RectTransform> ().localScale = new Vector3 (1.0f, 1.0f, 1.0f);
						}
				}

		}

		/// <summary>
		/// Creates the reward cell right after its talk row only when the talk has a nonzero
		/// event_episode_id or requires level "4"; everything else about the cell is decided when
		/// its "_sp.png" image arrives.
		/// </summary>
		private void SetRewardCell(int index, TEventEpisodeTalk tEventEpisodeTalk, bool isNoGray) {

				//ボタンの有無// 報酬が存在しないループの処理をスキップ処理
				if (!tEventEpisodeTalk.event_episode_id.Equals ("0") || tEventEpisodeTalk.event_lovers_level.Equals("4")) {

						//SPのボタンのGameObjectを作る
						GameObject cell = Instantiate (NowEventTalkRowSp);
						// As the next child of NowScrollContents, the cell sits directly after the
						// talk row just added.
						cell.transform.SetParent (NowScrollContents.transform);

						cell.GetComponent<RectTransform> ().localScale = new Vector3 (1.0f, 1.0f, 1.0f);

						//webから取得したマスターデータ利用
						resRequest.GetEventAppealImage (tEventEpisodeTalk.event_episode_talk_id + "_sp.png", selectedEventMasterId, delegate(bool isSuccess, Sprite sp) {

								// If the image fails to load, the cell is destroyed, so rewards
								// without an image leave no row.
								if (isSuccess) {
										//Imageをアニメーションさせる
										cell.GetComponent<Animator>().enabled = true;
										
										cell.GetComponent<Image> ().sprite = sp;

										// Same level rule as the talk row: unlocked when the
										// user's event level is at least the required level.
										if (int.Parse (EventManager.Instance.GetEventDataById (selectedEventMasterId).event_lovers_level) >= int.Parse (tEventEpisodeTalk.event_lovers_level)) {
												cell.transform.FindChild ("Locked").gameObject.SetActive (false);

												//event_episode_idが0かどうかで制御
												if (!tEventEpisodeTalk.event_episode_id.Equals ("0")) {
														// An unlocked reward with an episode id sets
														// toShowStory and loads the Mypage scene.
														cell.transform.GetComponent<Button> ().onClick.AddListener (delegate() {
																MypageActiveController.toShowStory = true;
																AppUtil.LoadLevel ("Mypage");
														});
												} else {
														// With episode id "0" the cell is shown but inert,
														// with no press transition.
														cell.transform.GetComponent<Button> ().transition = Selectable.Transition.None;
														cell.transform.GetComponent<Button> ().interactable = false;
												}
										} else {

												// From the first locked talk onward the reward has
												// no lock overlay; otherwise the lock is sized to
												// the sprite's pixel size, e.g. 600 by 200.
												if (isNoGray) {
														cell.transform.FindChild ("Locked").gameObject.SetActive (false);
												} else {
														cell.transform.FindChild ("Locked").gameObject.SetActive (true);

														//鍵のアイコンのサイズを変える
														RectTransform SpOverLayRect = cell.transform.FindChild ("Locked").GetComponent<RectTransform> ();
														SpOverLayRect.sizeDelta = new Vector2 (sp.rect.width, sp.rect.height);
												}

												// Any locked reward opens the not-enough popup for
												// its talk, whether or not the lock overlay is
												// shown.
												cell.transform.GetComponent<Button> ().onClick.AddListener (delegate() {

														//トークポップアップ表示
														SoundEffectPlayer.Instance.PlayPopupOpen();

														EventNotEnoughPopup.tEventEpisodeTalk = tEventEpisodeTalk;
														EventPopupController.Instance.ShowEventNotEnoughPopup ();
												});
										}
										sp = null;

								} else {
										Destroy (cell);
								}

						});
				}
		}

		/// <summary>
		/// Looping over children while calling Destroy is fine because Unity defers the removal
		/// until the end of the frame.
		/// </summary>
		private void RemoveScroll() {

				foreach (Transform n in NowScrollContents.transform) {
						Destroy (n.gameObject);
				}

				foreach (Transform n in PastScrollContents.transform) {
						Destroy (n.gameObject);
				}
		}

		/// <summary>
		/// Does nothing unless the tutorial progress value parses to 4 or more.
		/// </summary>
		public void OnClickLoadGacha() {

				if (int.Parse (Me.instance.getIsTutoFinish ()) >= int.Parse ("4")) {

						// The empty title leaves only the message; choosing no just closes the
						// dialog.
						PopupManager.instance.ShowSelect (string.Empty, "イベント限定のアイテムをGETしよう！\nガチャへ移動しますか？", delegate(bool isSuccess) {
								if (isSuccess) {
										//マイページのガチャタブに持ってくように変更するように言われた
										MypageActiveController.toShowGacha = true;
										// The flag is set before the scene load so Mypage can read
										// it when it starts.
										AppUtil.LoadLevel("Mypage");

								} else {
								}
						});
				}
		}
}
