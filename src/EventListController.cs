/*
 * Fills a scroll list with event cells each time the object is enabled. OnEnable removes earlier
 * clones and then adds one cell per EventManager event whose is_open is not "1" and whose
 * event_user_id is non-null. Tapping a cell stores the event id for EventStoryTalkListController
 * and switches TalkController's views. Both navigation handlers load Mypage only when the tutorial
 * value is at least 4.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventListController : MonoBehaviour {

	public GameObject EventGroupListClose;

	public GameObject ScrollContents;

	Api.ResRequest resRequest;
	Api.StoryTalkAPI StoryTalkAPI;

	// Use this for initialization
	void Awake () {
		// Created in Awake because OnEnable, which runs before Start, already uses it to load
		// icons.
		this.resRequest = gameObject.AddComponent<Api.ResRequest>();
	}

	// Use this for initialization
	void Start () {

	}

	void OnEnable() {
		LoadingManager.Instance.ViewLoadingProcess ();
		this.RemoveScroll ();
		this.SetScrollView ();
		// Icon loads are asynchronous, so hiding the loader here does not wait for them to finish.
		LoadingManager.Instance.HiddenLoadingProcess ();
	}



	public void tappedEventGroupList(string eventMasterId) {

		EventStoryTalkListController.selectedEventMasterId = eventMasterId;

		TalkController.Instance.ShowEventStoryTalkList ();

		TalkController.Instance.HideEventList ();

	}

	private void SetScrollView() {
	
		for(int i = 0;i < EventManager.Instance.EventData.Length;i++) {

			if(!EventManager.Instance.EventData[i].is_open.Equals("1") && EventManager.Instance.EventData[i].event_user_id != null) {

			GameObject cell = (GameObject)Instantiate (EventGroupListClose);
			cell.transform.SetParent(ScrollContents.transform);
			// Reset to unit scale because SetParent keeps world scale by default, which can leave
			// the cell scaled relative to the list.
			cell.GetComponent<RectTransform> ().localScale = new Vector3 (1,1,1);

			this.resRequest.GetEventGroupIcon ("icon_s.png", 
				EventManager.Instance.EventData[i].event_master_id, 
				(isSuccess,sp)=>{

					cell.transform.FindChild("Icon").GetComponent<Image> ().sprite = sp;
					sp = null;
				});

			cell.transform.FindChild("Name").GetComponent<Text> ().text = EventManager.Instance.EventData[i].group_name;
			cell.transform.FindChild("Message").GetComponent<Text> ().text = "開催期間 : "+StringUtil.ConvertToDate(EventManager.Instance.EventData[i].publish_date)+"〜"+StringUtil.ConvertToDate(EventManager.Instance.EventData[i].publish_end);
		
			// Copies the index for each iteration so every click listener captures its own value,
			// not the shared loop variable i.
			int j = i;

				cell.transform.GetComponent<Button> ().onClick.AddListener (() => {
					this.tappedEventGroupList (EventManager.Instance.EventData [j].event_master_id );
				});

		}
   		}

	}

	private void RemoveScroll() {
		foreach (Transform tra in this.ScrollContents.transform) {

			// Removes only clones of EventGroupListClose, matched by Unity's "(Clone)" name
			// suffix, and leaves other children in place; Destroy takes effect at the end of the
			// frame.
			if (tra.gameObject.name.Equals ("EventGroupListClose(Clone)")) {
				Destroy (tra.gameObject);

			}
		}
	}


	public void OnClickLoadGacha () {

		// The tutorial value is parsed with int.Parse, which throws FormatException on non-numeric
		// text.
		if(int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
		{
			MypageActiveController.toShowGacha = true;
			AppUtil.LoadLevel("Mypage");
		}
	}
	/**  <summary>マイページに遷移  </summary>**/
	public void OnClickLoadMypage () {

		if(int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
		{
			AppUtil.LoadLevel("Mypage");
		}
	}
}
