/*
 * Fills the two episode labels from the episode held statically by EventStoryController once, when
 * the panel starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventStoryFinish : MonoBehaviour {
	public Text EpisodeTitleText;
	public Text EpisodeNameText;

	void Start () {
		EpisodeTitleText.text = EventStoryController.eventEpisode.episode_name;
		EpisodeNameText.text = EventStoryController.eventEpisode.episode_title;
	}
}
