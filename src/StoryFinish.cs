/*
 * Fills the episode-finish panel from StoryController.episode and, for an unread episode, counts
 * up the lovers-point label. If a choice was saved under "selected", the count runs to that
 * choice's reward. Otherwise, once tutorial step 4 is reached and the episode's ticket is not "0",
 * it runs to five and adds five points through Chara.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class StoryFinish : MonoBehaviour {

    private const int FIRST_CLEAR_POINT = 5;

		public Text EpisodeTitleText;
		public Text EpisodeNameText;
    public Text LoversPointText;

    private int Cnt;




    void Start () {
        Debug.Log ("選択肢 : " + PlayerPrefs.GetInt ("selected"));
				EpisodeTitleText.text = StoryController.episode.episode_name;
				EpisodeNameText.text = StoryController.episode.episode_title;
	    	LoversPointText.text = "+0";
    }

    void OnEnable () {
        if (StoryController.episode.is_read.Equals ("0")) {
            if (PlayerPrefs.HasKey ("selected")) {
                StartCoroutine (LoversPointAnimation (0));
            } else if (int.Parse (Me.instance.getIsTutoFinish ()) >= int.Parse ("4")) {
                if (!StoryController.episode.ticket.Equals ("0")) {
                    StartCoroutine (LoversPointAnimation (FIRST_CLEAR_POINT));
                    Chara.instance.AddLoversPointLoad (FIRST_CLEAR_POINT);                        
                }
            }
        }
    }
    
    /// <summary>
    /// The two-second wait lets Start set "+0" after OnEnable has begun the coroutine, before
    /// counting begins. Each step then writes the running total, e.g. a reward of 3 shows +1, +2,
    /// +3 at 0.025 s apart; a "selected" value other than 1 or 2 leaves "+0".
    /// </summary>
    private IEnumerator LoversPointAnimation (int loversPoint) {
        yield return new WaitForSeconds (2);

        if (loversPoint > 0) {
            for (int i = 0; i < loversPoint; i++) {
                LoversPointText.text = "+" + (i + 1);
                yield return new WaitForSeconds (0.1f);
            }
        } else {

            if (PlayerPrefs.GetInt ("selected") == 1) {
                for (int i = 0; i < int.Parse (StoryController.episode.select1_reward); i++) {
                    LoversPointText.text = "+" + (i + 1);
                    yield return new WaitForSeconds (0.025f);
                }                    
            } else if (PlayerPrefs.GetInt ("selected") == 2) {
                for (int i = 0; i < int.Parse (StoryController.episode.select2_reward); i++) {
                    LoversPointText.text = "+" + (i + 1);
                    yield return new WaitForSeconds (0.025f);
                }                    
            }

        }
    }
}
