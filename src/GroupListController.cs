/*
 * Drives the talk group list screen. Each time it is enabled, it refreshes the free-talk unread
 * badge and clears previously built rows. It then either runs the first-talk tutorial path or
 * fetches all episode talk groups through StoryTalkAPI. A successful fetch is stored in the static
 * tEpisodeTalkGroup, picks the free-talk icon, and lets SetScrollView clone a row per group and
 * place the event and past-event rows. Tap handlers pass the chosen group index or event id to the
 * next controller's static field, then ask TalkController to swap screens.
 */
using UnityEngine;
using Api;
using UnityEngine.UI;

public class GroupListController : MonoBehaviour
{

	/// <summary>
	/// Added in Awake and passed to every image lookup in this class, so Start, OnEnable and
	/// SetScrollView all rely on Awake having run first.
	/// </summary>
	private ResRequest resRequest;

	public GameObject FreeTalk;

	public GameObject FreeTalkBadge;

	public Image FreeTalkCharaIcon;

	/// <summary>
	/// Shared across instances and overwritten by each RequestAll or RequestFirstTalk callback;
	/// SetScrollView reads it, and its array positions are the indexes tappedGroupList hands on as
	/// selectedGroupIndex.
	/// </summary>
	public static TEpisodeTalkGroup[] tEpisodeTalkGroup;

	public GameObject EventList;

	public GameObject EventStoryTalkList;

	public GameObject GroupList;

	private StoryTalkAPI StoryTalkAPI;


	public GameObject ScrollContents;

	public GameObject StoryTalkList;

	public GameObject StoryTalk;

	// Banner
	public Image Banner;

	public GameObject EventGroupList;

	public GameObject PastEventListRow;

	void Awake ()
	{
		// Both components are added here because Unity calls Awake before the first OnEnable,
		// which uses StoryTalkAPI and resRequest straight away.
		StoryTalkAPI = gameObject.AddComponent<StoryTalkAPI> ();
		resRequest = gameObject.AddComponent<ResRequest> ();
		//チュートリアル終了していない時は閉じるボタンを押せないようにする
		if (int.Parse (Me.instance.getIsTutoFinish ()) < int.Parse ("4")) {
			gameObject.transform.FindChild ("Close").GetComponent<Button> ().interactable = false;
		}
	}

	void Start ()
	{
		// Nothing is requested or shown when the user talk status has not been loaded yet.
		if (UserStatusManager.instance.userTalkStatus != null) {
			// バナー画像を置き換え
			string image = UserStatusManager.instance.userTalkStatus.banner_file_name + ".png";
			if (StringUtil.isNotNullOrNotEmpty (image)) {
				resRequest.GetTalkBannerImage (image, delegate(bool isSuccess, Sprite sp) {
					if (isSuccess) {
						Banner.sprite = sp;
						sp = null;
						// Only after the banner has loaded, and only while an event is open with
						// progress of 4 or more, the current progress is sent through a new
						// EventAPI component; the loading overlay stays up until its callback
						// fires.
						if (EventManager.Instance.IsOpen () && int.Parse (EventManager.Instance.OpenEventData.progress) >= 4) {
							//進捗状況を更新する
							LoadingManager.Instance.ViewLoadingProcess ();
							var eventAPI = gameObject.AddComponent<EventAPI> ();
							eventAPI.UpdateProgress (int.Parse (EventManager.Instance.OpenEventData.progress), delegate (bool isUpdateGem, bool isEvent) {
								LoadingManager.Instance.HiddenLoadingProcess ();
							});
						}

					}
				});
			}
		}
	}

	void OnEnable(){
		//NoticeBadgeの取得
		DataTable dt = SocketIOManager.instance.DatabaseHelper.countUnreadByCharaId(int.Parse(Me.instance.getCharaId()));
		// Reads the count column of the first row, so the query must return at least one row; when
		// the badge is hidden, a count of 3 shows it with the text 3, and a count of 0 hides it.
		int numOfNotice = (int)dt.Rows[0]["count"];
		if (numOfNotice > 0) {
			//通知バッジを表示
			if (!FreeTalkBadge.gameObject.activeSelf) {
				FreeTalkBadge.gameObject.SetActive (true);
				FreeTalkBadge.gameObject.transform.FindChild("NumOfNotice").gameObject.GetComponent<Text>().text = numOfNotice.ToString();
			}
		}else if (FreeTalkBadge.gameObject.activeSelf) {
			FreeTalkBadge.gameObject.SetActive (false);
		}
		
		// This overlay is hidden by the RequestAll callback, or on the tutorial path by doTutorial
		// once it finds talk 1.
		LoadingManager.Instance.ViewLoadingProcess ();

		// Old rows are removed before any new ones are built, so enabling the screen again does
		// not list groups twice.
		RemoveScroll ();

		// With a tutorial value below 2, the normal list is never requested and the screen goes
		// straight to the first story talk.
		if (int.Parse (Me.instance.getIsTutoFinish ()) < int.Parse ("2")) {
			doTutorial ();
			return;
		}

		StoryTalkAPI.RequestAll (delegate(bool isSuccess, TEpisodeTalkGroup[] tEpisodeTalkGroup_) {
			if (isSuccess) {
				tEpisodeTalkGroup = tEpisodeTalkGroup_;
				// 自由会話でのアイコン表示(イベント開催時はイベントキャラクターを表示)
				if (EventManager.Instance.IsOpen ()) {
					TalkUtil.FindEventGroupMemberIconSpriteByCharaId (
						Me.instance.getCharaId (), 
						EventManager.Instance.OpenEventData.event_master_id, 
						FreeTalkCharaIcon, 
						resRequest);
				} else {
					TalkUtil.FindGroupIconSpriteByCharaId (
						Me.instance.getCharaId (), 
						tEpisodeTalkGroup, 
						FreeTalkCharaIcon, 
						resRequest);
				}
				SetScrollView ();
			}
			// Hidden on both success and failure, so a failed request leaves the list unbuilt
			// without a stuck overlay.
			LoadingManager.Instance.HiddenLoadingProcess ();
		});
	}

	/// <summary>
	/// Swaps screens directly by activating FreeTalk and deactivating this object, instead of going
	/// through TalkController.
	/// </summary>
	public void tappedFreeTalk ()
	{
		this.FreeTalk.gameObject.SetActive (true);

		gameObject.SetActive (false);
	}

	/// <summary>
	/// The index is set before the story list is shown so that list can read the selected group
	/// from the static field.
	/// </summary>
	public void tappedGroupList (int index)
	{
		StoryTalkListController.selectedGroupIndex = index;

		TalkController.Instance.ShowStoryTalkList ();

		TalkController.Instance.HideGroupList ();
	}

	public void tappedEventGroupList (string eventMasterId)
	{
		EventStoryTalkListController.selectedEventMasterId = eventMasterId;

		TalkController.Instance.ShowEventStoryTalkList ();

		TalkController.Instance.HideGroupList ();
	}

	public void tappedEventList ()
	{
		TalkController.Instance.ShowEventList ();

		TalkController.Instance.HideGroupList ();
	}

	/// <summary>
	/// Builds one row for each group with at least one talk, filling icon, name, description and
	/// unread badge, and wires the row to tappedGroupList with that group's array index.
	/// showingIndex ends as the number of built rows plus two and becomes the past-event row's
	/// sibling index. For example, with 3 built rows it is 1 + 3 + 1 = 5.
	/// </summary>
	private void SetScrollView ()
	{

		//スクロールで表示する会話一覧での表示順を管理
		int showingIndex = 0;
		showingIndex++;

		for (int i = 0; i < tEpisodeTalkGroup.Length; i++) {
			if (tEpisodeTalkGroup [i].t_user_episode_talk.Length > 0) {
				showingIndex++;
				GameObject view = (GameObject)Instantiate (GroupList);
				view.transform.SetParent (ScrollContents.transform);
				view.GetComponent<RectTransform> ().localScale = new Vector3 (1f, 1f, 1f);

				// The group's group_icon value is passed as the chara id argument of the icon
				// lookup.
				TalkUtil.FindGroupIconSpriteByCharaId (tEpisodeTalkGroup [i].group_icon, tEpisodeTalkGroup, view.transform.FindChild ("Icon").GetComponent<Image> (), resRequest);

				view.transform.FindChild ("Name").GetComponent<Text> ().text = tEpisodeTalkGroup [i].group_name;
				view.transform.FindChild ("Message").GetComponent<Text> ().text = tEpisodeTalkGroup [i].group_description;

				int count = 0;

				// A talk counts as unread only when is_read is exactly "0"; a null is_read counts
				// as read.
				for (int j = 0; j < tEpisodeTalkGroup[i].t_user_episode_talk.Length; j++) {
					if (tEpisodeTalkGroup[i].t_user_episode_talk[j].is_read != null
						&& tEpisodeTalkGroup [i].t_user_episode_talk [j].is_read.Equals ("0")) {
						count++;
					}
				}

				// Each row with unread talks moves to sibling index 1 as it is built, so a later
				// unread row ends up above an earlier one.
				if (count > 0) {
					//未読があるので、ソートを
					view.transform.SetSiblingIndex (1);

					view.transform.FindChild ("Badge").gameObject.SetActive (true);

					view.transform.FindChild ("Badge/NumOfNotice").GetComponent<Text> ().text = count.ToString ();
				} else {
					view.transform.FindChild ("Badge").gameObject.SetActive (false);
				}

				//チュートリアル終了していない時はボタンが使えないようにする
				if (int.Parse (Me.instance.getIsTutoFinish ()) < int.Parse ("4")) {
					view.GetComponent<Button> ().interactable = false;

				}

				// Copies i into a local declared inside the loop so each listener captures its own
				// index; capturing i itself would give every row the value left after the loop.
				int index = i;
				view.transform.GetComponent<Button> ().onClick.AddListener (() => {
					tappedGroupList (index);
				});

			}

		}

		showingIndex++;

		// イベントたのしくおしゃべり表示部
		if (EventManager.Instance.IsOpen ()) {
			// The event row is filled and shown only when the open event has talk content.
			if (EventManager.Instance.IsTalk (EventManager.Instance.OpenEventData.event_master_id)) {
				resRequest.GetEventGroupIcon ("icon_s.png", EventManager.Instance.OpenEventData.event_master_id, delegate(bool isSuccess, Sprite sp) {
					EventGroupList.transform.FindChild ("Icon").GetComponent<Image> ().sprite = sp;
					sp = null;
				});
				EventGroupList.transform.FindChild ("Name").GetComponent<Text> ().text = EventManager.Instance.OpenEventData.group_name;
				EventGroupList.transform.FindChild ("Message").GetComponent<Text> ().text = "開催期間 : " + StringUtil.ConvertToDate (EventManager.Instance.OpenEventData.publish_date) 
					+ "〜" + StringUtil.ConvertToDate (EventManager.Instance.OpenEventData.publish_end);
				EventGroupList.SetActive (true);
				// Moved to sibling index 1 after all group rows are placed, so it sits above any
				// unread rows moved there.
				EventGroupList.transform.SetSiblingIndex (1);
				// The event id is read from OpenEventData when the row is tapped, not when the
				// listener is added.
				EventGroupList.transform.GetComponent<Button> ().onClick.AddListener (() => {
					tappedEventGroupList (EventManager.Instance.OpenEventData.event_master_id);
				});
			}
		} else {
			EventGroupList.SetActive (false);
		}

		//レイアウトの下に開催済みのアイコンを下に下げる
		PastEventListRow.transform.SetSiblingIndex (showingIndex);
		if (EventManager.Instance.HasCloseData) {
			PastEventListRow.SetActive (true);
		}
	}

	// 表示されている会話リストを破壊する
	private void RemoveScroll ()
	{
		// Only clones of the GroupList prefab are matched, by Unity's (Clone) name suffix, so the
		// other children stay. Destroy takes effect at the end of the frame, so the old rows still
		// exist while the new ones are added.
		foreach (Transform child in ScrollContents.transform) {
			if (child.gameObject.name.Equals ("GroupList(Clone)")) {
				Destroy (child.gameObject);
			}
		}
	}

	//初回特別会話の表示
	private void doTutorial ()
	{

		StoryTalkAPI = gameObject.AddComponent<StoryTalkAPI> ();

		// Searches every group for the talk whose episode_talk_id is "1", hands it to
		// StoryTalkController through its static field, then hides this screen, shows StoryTalk
		// and hides the loading overlay.
		StoryTalkAPI.RequestFirstTalk (delegate(bool isSuccess, TEpisodeTalkGroup[] tEpisodeTalkGroup_) {
			tEpisodeTalkGroup = tEpisodeTalkGroup_;
			for (int j = 0; j < tEpisodeTalkGroup.Length; j++) {
				for (int i = 0; i < tEpisodeTalkGroup [j].t_user_episode_talk.Length; i++) {
					if (tEpisodeTalkGroup [j].t_user_episode_talk [i].episode_talk_id.Equals ("1")) {
						StoryTalkController.tEpisodeTalk = tEpisodeTalkGroup [j].t_user_episode_talk [i];

						gameObject.SetActive (false);
						StoryTalk.gameObject.SetActive (true);
						LoadingManager.Instance.HiddenLoadingProcess ();
						break;
					}
				}
			}
		});
	}

	/// <summary>
	/// Both navigation handlers do nothing until the tutorial value reaches 4; this one also sets
	/// MypageActiveController.toShowGacha before loading Mypage.
	/// </summary>
	public void OnClickLoadGacha ()
	{
		if (int.Parse (Me.instance.getIsTutoFinish ()) >= int.Parse ("4")) {
			MypageActiveController.toShowGacha = true;
			AppUtil.LoadLevel ("Mypage");
		}
	}

	public void OnClickLoadMypage ()
	{
		if (int.Parse (Me.instance.getIsTutoFinish ()) >= int.Parse ("4")) {
			AppUtil.LoadLevel ("Mypage");
		}
	}

}
