/*
 * Sets up one limited-story marker on the event map from the is_play state of a TEventLimitStory.
 * "1" shows the unlocked image and remembers the matching episode, "2" hides the marker, and any
 * other value shows a days-to-start countdown with the locked image. Images come through a
 * ResRequest that Start adds, so SetData must run after Start. Tapped opens a popup chosen from
 * the same state.
 */
using UnityEngine;
using Api;
using UnityEngine.UI;

public class EventLimitStory : MonoBehaviour {


	public GameObject PresentOff;

	public GameObject PresentOn;

	public Text DaysToStart;

	public Image OnImage;

	public Image OffImage;

	private ResRequest resRequest;

	private TEventLimitStory tEventLimitStory;

	private TEventEpisode eventEpisode;


	public void SetData(TEventLimitStory tEventLimitStory_,TEventEpisode[] EventEpisodes) {

		this.tEventLimitStory = tEventLimitStory_;

		if (this.tEventLimitStory.is_play.Equals("1")) {

			// Linear search by event_episode_id; the first match is kept.
			for (int i = 0; i < EventEpisodes.Length; i++) {

				if (EventEpisodes[i].event_episode_id.Equals(this.tEventLimitStory.event_episode_id)) {

					this.eventEpisode = EventEpisodes[i];
					break;
				}
			}

            if (eventEpisode.is_read.Equals("1"))
            {
                // For an episode already read, the animation on the unlocked image is frozen by
                // setting its Animator speed to zero.
                OnImage.GetComponent<Animator>().speed = 0;
            }

            // The image is keyed by the first episode's event_master_id, so EventEpisodes must not
            // be empty.
            resRequest.GetEventMapStoryAppealImage("pre_on.png", EventEpisodes[0].event_master_id, (isSuccess, sp) => {

				if (isSuccess) {

					this.PresentOn.SetActive (true);
					this.OnImage.sprite = sp;
				}
			});



		}else if (this.tEventLimitStory.is_play.Equals("2")) {

			this.gameObject.SetActive (false);
			return;

		} else {

			DaysToStart.text = "解放まであと"+tEventLimitStory.days_to_start+"日";

			resRequest.GetEventMapStoryAppealImage("pre_off.png", EventEpisodes[0].event_master_id, (isSuccess, sp) => {

				if (isSuccess) {

					OffImage.sprite = sp;
					this.PresentOff.SetActive (true);
				}
			});
		}
	}


	public void Tapped() {


		// Only "0" opens the countdown popup; every other value opens the present popup with the
		// episode found in SetData.
		if(tEventLimitStory.is_play.Equals("0")) {
			EventMapPopupController.Instance.ShowPresentCountdownPopup (this.tEventLimitStory);

		} else {
			EventMapPopupController.Instance.ShowPresentPopup (this.tEventLimitStory, this.eventEpisode);
		}
	}


	// Use this for initialization
	void Start () {
		resRequest = gameObject.AddComponent<Api.ResRequest>();

	}

	void Update () {

	}
}
