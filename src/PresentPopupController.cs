/*
 * Popup for an unlocked limited story. SetContents stores the episode and shows its title. Tapped
 * marks the episode read; on success it sets the episode as current and starts the story, and on
 * failure it shows a network error. The API component is added in Start, so Tapped relies on Start
 * having run.
 */
using UnityEngine;
using UnityEngine.UI;
using Api;

public class PresentPopupController : MonoBehaviour {



	public Text EpisodeTitle;

	private TEventEpisode eventEpisode;

	private TEventEpisodeAPI tEventEpisodeAPI;

	public void SetContents(TEventLimitStory eventLimitStory,TEventEpisode eventEpisode_) {

		this.eventEpisode = eventEpisode_;
		EpisodeTitle.text = eventEpisode.episode_title;

	}

	public void Tapped() {

		SoundEffectPlayer.Instance.PlayOk ();

		// The still file name is sent as an empty string.
		tEventEpisodeAPI.Readed (this.eventEpisode.event_episode_id,
			string.Empty, 
			(isUpdateSuccess) => {
				if (isUpdateSuccess) {
					EventManager.Instance.SetCurrentEventEpisode(this.eventEpisode);
					EventMapController.Instance.ReadEventStory(this.eventEpisode);
				} else {
					PopupManager.instance.ShowNetWorkErrDialog();
				}
			});


	}


	// Use this for initialization
	void Start () {

		this.tEventEpisodeAPI = gameObject.AddComponent<TEventEpisodeAPI>();



	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
