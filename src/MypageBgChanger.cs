/*
 * On Start, shows the event background and hides the normal one while EventManager reports an
 * event open, and does the reverse otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class MypageBgChanger : MonoBehaviour {
	public GameObject Bg;
	public Image EventBg;

	void Awake()
	{
	}

	void Start() {
		if(EventManager.Instance.IsOpen())
		{
			Bg.SetActive(false);
			EventBg.gameObject.SetActive(true);
		}
		else
		{
			Bg.SetActive(true);
			EventBg.gameObject.SetActive(false);
		}
	}

	private void ChangeToEventImage()
	{
	}
}
