/*
 * Plays a scripted chat conversation for one event episode, taking its data from the static
 * tEventEpisodeTalk, which must be set before the object is enabled. OnEnable resets the view,
 * requests the talk lines, group members and groups, loads the background bundle and sets the
 * title. Lines are consumed in order through storyTalkIndex. UpdateNext either prefills the
 * player's line (chara_id "0") and waits for tappedNext, or posts another character's line through
 * nextTalk, directly or after WaitAndNext. nextTalk adds a bubble with SetScrollContents, advances
 * the index and calls UpdateNext again, so the chain runs until the player's turn or the end.
 * After the last line, tappedNext opens either the event story prompt or the finish popup.
 */
using UnityEngine;
using System.Collections;
using Api;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine.UI;

public class EventStoryTalkController : MonoBehaviour
{

	public GameObject Content;
	public GameObject List;
	public GameObject ListImg;
	public GameObject ListVoice;
	public GameObject ListMe;
	public GameObject ListMeImg;
	public GameObject CallPopup;
	public UnityEngine.UI.Text TitleText;

	/// <summary>
	/// Read throughout OnEnable and the popups and cleared in OnDisable, so it must be assigned
	/// again before each enable or OnEnable throws on the null.
	/// </summary>
	public static TEventEpisodeTalk tEventEpisodeTalk = null;

	public UnityEngine.UI.InputField InputField;
	public Button SubmitButton;

	public Sprite[] BgSprites;
	public Sprite Empty;

	public TEventStoryTalk[] tEventStoryTalk;
	public TEventEpisodeTalkGroupMember[] tEventEpisodeTalkGroupMember;
	public TEpisodeTalkGroup[] tEpisodeTalkGroup;

	/// <summary>
	/// Index of the next line to post; it equals tEventStoryTalk.Length once the conversation is
	/// over.
	/// </summary>
	private int storyTalkIndex;

	private ResRequest resRequest;
	private CachingLoadAssetBundle cachingLoadAssetBundle;
	private EventSituationTalkAPI EventSituationTalkAPI;

	public Sprite calledIcon;

	private AudioSource AsPhone; //通話中のAudioSource

	public AudioClip callingSE;


	private bool isBgmStop;
	public bool isDontEndPhone;
	public GameObject Popup;
	/// <summary>
	/// True only while a player line is waiting in the input field, so taps during other
	/// characters' lines are ignored.
	/// </summary>
	private bool isActive;

	private TUserAPI tUser;

	public Image EventBg;

	public static bool isPrologue;

	/// <summary>
	/// Substring that marks a line as a call: it opens the call popup and uses the voice cell with
	/// no message text.
	/// </summary>
	private const string PROPATY_CALLING = "called";


	void Awake()
	{
		resRequest = gameObject.AddComponent<ResRequest>();
		EventSituationTalkAPI = gameObject.AddComponent<EventSituationTalkAPI>();
		cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();

		// Tutorial progress is compared numerically; below 4 both Close buttons stay disabled. A
		// non-numeric value would make int.Parse throw.
		if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("4"))
		{
			gameObject.transform.FindChild("Close").GetComponent<Button>().interactable = false;
			gameObject.transform.FindChild("Close/Back").GetComponent<Button>().interactable = false;
		}
	}


	// Update is called once per frame
	void Update()
	{
		// isBgmStop records that call audio has started, so the stop is handled only once: the BGM
		// restarts, and the call popup closes unless isDontEndPhone is set.
		if (AsPhone != null)
		{
			if (AsPhone.isPlaying)
			{
				if (!isBgmStop)
				{
					isBgmStop = true;
				}
			}
			else
			{
				if (isBgmStop)
				{
					if (!isDontEndPhone)
					{
						closeCallPopup();
					}
					BgmPlayer.instance.restartBgm();
					isBgmStop = false;
				}
			}
		}
	}


	void init()
	{
		AsPhone = null;
		storyTalkIndex = 0;
		isDontEndPhone = false;
		SubmitButton.interactable = false;
		RemoveScroll();
		InputField.text = string.Empty;
	}

	void OnEnable()
	{
		init();

		FabricUtil.OnContentView("Event Situation Talk");

		// The callback stores data only on success; on failure tEventStoryTalk stays null and
		// tappedNext returns early.
		EventSituationTalkAPI.RequestRead(tEventEpisodeTalk.event_master_id, tEventEpisodeTalk.event_episode_talk_id,
			EventManager.Instance.GetEventDataById(tEventEpisodeTalk.event_master_id).event_user_id,
			delegate (bool isSuccess, TEventStoryTalk[] _tEventStoryTalk, TEventEpisodeTalkGroupMember[] _tEventEpisodeTalkGroupMember, TEpisodeTalkGroup[] _tEpisodeTalkGroup)
		{
			if (isSuccess)
			{
				tEventStoryTalk = _tEventStoryTalk;
				tEventEpisodeTalkGroupMember = _tEventEpisodeTalkGroupMember;
				tEpisodeTalkGroup = _tEpisodeTalkGroup;
				UpdateNext();
			}
		});

		string fileName = tEventEpisodeTalk.event_master_id;
		// The bundle URL is the base URL followed by the file name, and the sprite inside the
		// bundle shares that name, the event master id.
		string url = cachingLoadAssetBundle.GetEventTalkBgUrl(fileName, tEventEpisodeTalk.event_master_id) + fileName;
		cachingLoadAssetBundle.LoadAssetBundle(url, fileName, (int)AbsAssetBundleManager.CategoryBunlde.events, delegate (bool isSuccess, AssetBundle bundle)
		{
			if (isSuccess)
			{
				EventBg.sprite = bundle.LoadAsset<Sprite>(fileName);
				bundle = null;
			}
		});
		TitleText.text = tEventEpisodeTalk.title;
		FabricUtil.OnOpenEventSituationTalk(tEventEpisodeTalk);
	}

	void OnDisable()
	{
		tEventEpisodeTalk = null;
		tEventStoryTalk = null;
		isPrologue = false;
		
	}


	private void RemoveScroll(){
		// Destroy is deferred to the end of the frame, so removing children while iterating
		// Content.transform is allowed.
		foreach (Transform child in Content.transform) {
			Destroy(child.gameObject);
		}
	}

	private void UpdateNext(){
		// Past the last line nothing happens; ending the talk is left to tappedNext.
		if (storyTalkIndex < tEventStoryTalk.Length) {
			string charaId = tEventStoryTalk [storyTalkIndex].chara_id;
			if(charaId.Equals("0")){
				// Stamp and image lines show a fixed label in the input field instead of the raw
				// tag, which SetScrollContents decodes later.
				if (0 <= tEventStoryTalk [storyTalkIndex].message.IndexOf ("[stamp:")) {
					InputField.text = "スタンプを送信";
				} else if (0 <= tEventStoryTalk [storyTalkIndex].message.IndexOf ("[image:")) {
					InputField.text = "画像を送信";
				} else if (0 <= tEventStoryTalk [storyTalkIndex].message.IndexOf ("[eve:")) {
					InputField.text = "画像を送信";
				} else {
					// チャラ名と自分の名前を入れ替え
					InputField.text = StringUtil.changeForMyName(tEventStoryTalk [storyTalkIndex].message);
				}
				SubmitButton.interactable = true;
				isActive = true;
			} else {
				SubmitButton.interactable = false;
				isActive = false;

				// The first line is posted at once; later ones wait through WaitAndNext so replies
				// appear paced.
				if(storyTalkIndex == 0){
					nextTalk();
				}else{
					StartCoroutine (WaitAndNext());
				}
			}
		}
	}

	public void tappedNext(){

		if (tEventStoryTalk == null) {
			return;
		}

		if (storyTalkIndex < tEventStoryTalk.Length) {
			// 会話が終わっている場合は何もしない
		} else {
			// A positive episode id means the talk unlocks a story, so the player is asked whether
			// to jump to it; otherwise the finish popup is shown.
			if (int.Parse (tEventEpisodeTalk.event_episode_id) > 0) {
				SoundEffectPlayer.Instance.PlayPopupOpen ();
				PopupManager.instance.ShowSelect ("ストーリーGET！", "限定イベントストーリーが開放されました！\nこのままストーリーへ移動しますか？", "いいえ", "はい", delegate(bool isSuccess) {
					if (isSuccess) {
						EventStoryController.eventEpisodeId = tEventEpisodeTalk.event_episode_id;
						AppUtil.LoadLevel ("EventStory");
					} else {
					}
				});
			} else {
				TalkPopupController.SelectedEventMasterId = tEventEpisodeTalk.event_master_id;
				TalkPopupController.Instance.ShowEventFinishPopup ();
			}
		}

		// Reached on every tap, even after the end; when a player line is pending, nextTalk posts
		// it.
		if (!isActive) {
			return;
		}

		nextTalk();
	}

	void nextTalk(){
		InputField.text = string.Empty;
		InputField.transform.FindChild("Text").GetComponent<TypingText>().TextExist = false;
		if (storyTalkIndex < tEventStoryTalk.Length) {
			string charaId = tEventStoryTalk [storyTalkIndex].chara_id;
			// Chara id "99" stands for the player's chosen character and is replaced before the
			// icon lookup and bubble creation.
			if (charaId.Equals("99")) {
				charaId = Me.instance.getCharaId ();
			}

			// The call popup is set up only when the line contains the call marker and the episode
			// has a file name to pass to ShowCallPopup.
			if (0 <= tEventStoryTalk [storyTalkIndex].message.IndexOf (PROPATY_CALLING) && !string.IsNullOrEmpty(tEventEpisodeTalk.file_name)) {
				CallPopup.transform.FindChild ("Icon").GetComponent<Image> ().sprite = Empty;
				resRequest.GetGroupIcon (TalkUtil.GetEventIconKey(tEventEpisodeTalk.event_master_id, charaId) + ".png", delegate(bool isSuccess, Sprite sp) {
					CallPopup.transform.FindChild ("Icon").GetComponent<Image> ().sprite = sp;
					sp = null;
				});
				CallPopup.transform.FindChild ("CharactorName").GetComponent<Text> ().text = GetCharaName (charaId);
				TalkPopupController.Instance.ShowCallPopup(tEventEpisodeTalk.file_name);
				SoundEffectPlayer.Instance.PlayIncomingCall();
			}
			SetScrollContents (charaId, tEventStoryTalk [storyTalkIndex].time, tEventStoryTalk [storyTalkIndex].message);
			storyTalkIndex++;
			// UpdateNext may call nextTalk again, so consecutive lines from other characters form
			// a chain that stops at a player line or the end.
			UpdateNext ();
		}
	}

	public void closeFinishPopup(){
		TalkPopupController.Instance.HideEventFinishPopup();
	}

	public void closeCallPopup(){
		// Set first so the stop check in Update does not call this method again.
		isDontEndPhone = true;
		VoicePlayer.instance.StopVoice();
		// チュートリアルが終わっていない場合はMypageに戻る
		if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("2"))
		{
			tUser = gameObject.AddComponent<TUserAPI>();
			tUser.TutoFinish(Me.instance.getCharaId(), "2", delegate(bool isSuccess) {
				AppUtil.LoadLevel("Mypage");
			});
		} else {
			TalkPopupController.Instance.HideCallPopup();
			// Restores the popup's buttons to their starting state for the next call.
			CallPopup.transform.FindChild("PlayButton").gameObject.SetActive(false);
			CallPopup.transform.FindChild("CallButton").gameObject.SetActive(true);
			CallPopup.transform.FindChild("CloseButton").gameObject.SetActive(false);
			TalkPopupController.SelectedEventMasterId = tEventEpisodeTalk.event_master_id;
			TalkPopupController.Instance.ShowEventFinishPopup();
		}
	}

	// 会話コンテンツ作成
	public void SetScrollContents(string charaId, string replyTime, string str){
		
		// チャラ名と自分の名前を入れ替え
		str = StringUtil.changeForMyName(str);
		
		GameObject cell = null;
		// 0は会話ルームの主人公。
		// 1以上は他キャラの吹き出しに相当する。
		
		if(charaId.Equals("0")){
			// Player bubbles are right-side cells with no icon or name; only their time later gets
			// the read marker.
			if (0 <= str.IndexOf ("[image:") || 0 <= str.IndexOf ("[eve:") || 0 <= str.IndexOf ("[stamp:")) {
				cell = Instantiate (ListMeImg);
			} else {
				cell = Instantiate (ListMe);
			}
			// StartCoroutine runs until the first yield, and the 0.1 second wait inside lets the
			// time below be set before it is read.
			this.StartCoroutine (ActiveReadedBatch (cell));
		}else{
			if (0 <= str.IndexOf ("[image:") || 0 <= str.IndexOf ("[eve:") || 0 <= str.IndexOf ("[stamp:"))
			{
				cell = Instantiate (ListImg);
			} else if (0 <= str.IndexOf (PROPATY_CALLING)) {
				cell = Instantiate (ListVoice);
			} else {
				cell = Instantiate (List);
			}
			// Prologue talks take icons from tEpisodeTalkGroup; other talks look them up by event
			// master id.
			if (!isPrologue) {
				TalkUtil.FindEventGroupMemberIconSpriteByCharaId (charaId, tEventEpisodeTalk.event_master_id, cell.transform.FindChild("Icon").GetComponent<Image>(), resRequest);
			} else {
				TalkUtil.FindGroupIconSpriteByCharaId (charaId, tEpisodeTalkGroup, cell.transform.FindChild("Icon").GetComponent<Image>(), resRequest);
			}
			cell.transform.FindChild ("MessageBox/Name").GetComponent<Text>().text = GetCharaName (charaId);
			ChangeTextColor(cell.transform.FindChild ("MessageBox/Name").GetComponent<Text>());
		}
		cell.transform.FindChild ("Time").GetComponent<Text>().text = replyTime ;

		cell.transform.SetParent (Content.transform);
		// Each new cell is placed before earlier ones in the Content hierarchy.
		cell.transform.SetAsFirstSibling();
		cell.GetComponent<RectTransform>().localScale = new Vector3 (1f, 1f, 1f);  // ローカルスケールが変わるバグを防ぐために、生成の時点で1,1,1にしてます。

		if (0 <= str.IndexOf ("[stamp:")) {
			TItem stampData = TalkUtil.GetStampData(str);
			// An event master id of "0" marks a regular stamp; any other id loads an event stamp.
			if (stampData.event_master_id.Equals("0")) {
				cell.transform.FindChild ("MessageBox/MessageBg/ThumbNailList").GetComponent<ThumbNailList> ().SetStampData (stampData.file_name + ".png", resRequest);
			} else {
				cell.transform.FindChild ("MessageBox/MessageBg/ThumbNailList").GetComponent<ThumbNailList> ().SetEventStampData (stampData.file_name + ".png", stampData.event_master_id, resRequest);
			}
		} else if (0 <= str.IndexOf ("[image:")) {
			string data = TalkUtil.GetImageData (str);
			cell.transform.FindChild ("MessageBox/MessageBg/ThumbNailList").GetComponent<ThumbNailList> ().SetReplyImageData (data, resRequest);
		} else if (0 <= str.IndexOf ("[eve:")) {
			TEventReplyImage data = TalkUtil.GetEventImageData (str);
			cell.transform.FindChild ("MessageBox/MessageBg/ThumbNailList").GetComponent<ThumbNailList> ().SetEventReplyImageData (data.file_name, data.event_master_id, resRequest);
		}
		else if (str.IndexOf (PROPATY_CALLING) < 0) {
			cell.transform.FindChild ("MessageBox/MessageBg/Message").GetComponent<Text>().text = str ;
		}
	}

	IEnumerator ActiveReadedBatch(GameObject cell){
		
		yield return new WaitForSeconds (0.1f);

		string time = cell.transform.FindChild ("Time").GetComponent<Text> ().text;
		// Prefixes the time with the read marker on its own line.
		cell.transform.FindChild ("Time").GetComponent<Text> ().text = "既読" + "\n" + time;
		ChangeTextColor(cell.transform.FindChild ("Time").GetComponent<Text> ());
	}

	IEnumerator WaitAndNext(){
		float waitTime = 0.1f;
		int messageLength = 1;
		if ( tEventStoryTalk[storyTalkIndex].message.Length > 17 ) {
			messageLength = 17;
		} else if ( tEventStoryTalk[storyTalkIndex].message.Length < 10 ) {
			messageLength = 10;
		} else {
			messageLength =	tEventStoryTalk[storyTalkIndex].message.Length;
		}
		waitTime *= messageLength;
		yield return new WaitForSeconds (waitTime);
		nextTalk ();
	}

	/// <summary>
	/// 会話を読んだかどうかで色を変える
	/// </summary>
	private void ChangeTextColor(Text t){
		// White when the event is open or its master id is 2, 3 or 4; any other event uses grey
		// 0.4.
		if (EventManager.Instance.GetEventDataById (tEventEpisodeTalk.event_master_id).is_open.Equals("1") || tEventEpisodeTalk.event_master_id.Equals("2")
			|| tEventEpisodeTalk.event_master_id.Equals("3") || tEventEpisodeTalk.event_master_id.Equals("4")) {
			t.color = Color.white;
		} else {
			t.color = new Color (0.4f, 0.4f, 0.4f);
		}
	}

	private string GetCharaName(string charaId){
		string charaName = string.Empty;
		// Returns the first member whose id matches, or an empty string when none does; the
		// members array is only filled by a successful request.
		for (int i = 0; i < tEventEpisodeTalkGroupMember.Length; i++) {
			if (tEventEpisodeTalkGroupMember [i].chara_id.Equals (charaId)) {
				charaName = tEventEpisodeTalkGroupMember [i].chara_name;
				break;
			}
		}
		return charaName;
	}

}
