/*
 * Fills a talk-start popup from two static fields, groupIcon and tEventEpisodeTalk, which must be
 * set before it is enabled. OnEnable shows the icon, level, title and memorial marker and loads
 * the appeal image asynchronously. tappedEventStoryTalkStart compares levels again to either open
 * the story talk or switch to the not-enough popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Api;

public class EventTalkStartPopupController : MonoBehaviour {

    public static Sprite groupIcon;
		public static TEventEpisodeTalk tEventEpisodeTalk;

		private ResRequest resRequest;

    public Image EventIcon;
    public Text LevelText;
    public Text Title;
    public Image AppealImg;
    public GameObject MemorialIcon;

		public Sprite Transparent;
		
		void Awake()
		{
				resRequest = this.gameObject.AddComponent<ResRequest>();
		}

    void OnEnable()
    {
				// Starts from the transparent sprite so the previous talk's image is not shown
				// while the new one loads.
				AppealImg.sprite = Transparent;
				
				EventIcon.sprite = groupIcon;
				LevelText.text = tEventEpisodeTalk.event_lovers_level;
				Title.text = tEventEpisodeTalk.title;

				// The callback sets the sprite without checking isSuccess.
				resRequest.GetEventAppealImage (tEventEpisodeTalk.event_episode_talk_id + ".png", tEventEpisodeTalk.event_master_id, delegate(bool isSuccess, Sprite sp) {

						AppealImg.sprite = sp;
						sp = null;
				});

				//アイコンのオーラ
				if (tEventEpisodeTalk.is_memorial_still.Equals("1")) {
						MemorialIcon.SetActive (true);
				} else {
						MemorialIcon.SetActive (false);
				}
    }

		/// <summary>
		/// The talk is handed to the next screen through a static field before that screen is
		/// shown; both popup calls are skipped when no EventPopupController exists.
		/// </summary>
		public void tappedEventStoryTalkStart()
		{
				//交流レベル条件で分岐
				if (int.Parse (tEventEpisodeTalk.event_lovers_level) <= int.Parse (EventManager.Instance.GetEventDataById (tEventEpisodeTalk.event_master_id).event_lovers_level)) {

						EventStoryTalkController.tEventEpisodeTalk = tEventEpisodeTalk;
						
						TalkController.Instance.ShowEventStoryTalk ();
						TalkController.Instance.HideEventStoryTalkList ();
						
						if (EventPopupController.Instance != null) {
								
								EventPopupController.Instance.HideEventTalkStartPopup ();
						}

				} else {

						EventNotEnoughPopup.tEventEpisodeTalk = tEventEpisodeTalk;
						if (EventPopupController.Instance != null) {

								EventPopupController.Instance.HideEventTalkStartPopup (true);
								EventPopupController.Instance.ShowEventNotEnoughPopup ();
						}
				}
		}

    void Start () {
    }
		
		// Update is called once per frame
		void Update () {
		}
}
