/*
 * Fills the countdown popup for a locked limited story with the days remaining and the display
 * window during which visiting the event page unlocks it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PresentCountdownPopupController : MonoBehaviour {


	public Text CountDownText;

	public Text Description;


	public void SetContents(TEventLimitStory eventLimitStory) {

		CountDownText.text = "開放まであと" + eventLimitStory.days_to_start+"日";

		Description.text = eventLimitStory.disp_start + "~" +eventLimitStory.disp_end+"\nの間にイベントページにアクセスすると\nスペシャルストーリーが開放されるよ！\nお楽しみにね！";

	
	
	}

	// Use this for initialization
	void Start () {
		
		

	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
