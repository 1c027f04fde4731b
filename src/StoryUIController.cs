/*
 * Controls the story screen's UI. It hides and shows the UI layer, toggles settings, highlights
 * one of two choices, and shows the skip button while the tutorial flag is "0". It also keeps a
 * vertical offset and a background opacity in PlayerPrefs under "rect" and "opacity". Holding the
 * up or down button moves the targets every frame through Update, and Awake reapplies the saved
 * values so the layout persists across scenes.
 */
using UnityEngine;
using UnityEngine.UI;
using Api;

public class StoryUIController : MonoBehaviour {

	public GameObject SkipBtn;

	public Button HiddenBtn;
	public GameObject UIShow;
	public GameObject UIHide;

	public Button SoundBtn;
	public Button LogBtn;

	public Button SettingBtn;
	public GameObject Setting;

	public Slider OpacitySlider;

	public Image Select01BgImg;
	public Image Select02BgImg;

	public Sprite SelectOffBg;
	public Sprite SelectOnBg;

	public Image[]OpacityTargets;
	public RectTransform[]MoveTargets;

	public float MoveDistance = 1.0f;
	private float Max = 300f;
	private float Min = -80f;

	private bool UpPush = false;
	private bool DownPush = false;

	private bool is01Select = false;
	private bool is02Select = false;

	private TUserAPI tUser;

	void Awake() {
		tUser = gameObject.AddComponent<TUserAPI> ();
		// Defaults are written only when neither key exists; if just one exists, the missing one
		// reads as 0 from PlayerPrefs.GetFloat.
		if (!PlayerPrefs.HasKey ("rect") && !PlayerPrefs.HasKey ("opacity")) {
			Init ();			
		} else {
			for (int i = 0; i < MoveTargets.Length; i++) {
				// The stored offset is added in units directly to each target's y, e.g. a saved 20
				// lifts every target by 20.
				MoveTargets [i].localPosition = new Vector2 (MoveTargets [i].localPosition.x, MoveTargets [i].localPosition.y + PlayerPrefs.GetFloat ("rect"));
			}

			for (int i = 0; i < OpacityTargets.Length; i++) {
				OpacityTargets [i].color = new Color (0, 0, 0, PlayerPrefs.GetFloat ("opacity"));
				OpacitySlider.value = PlayerPrefs.GetFloat ("opacity");
			}
		}
	}

	void Start() {
		if (Me.instance.getIsTutoFinish ().Equals ("0")) {
			SkipBtn.SetActive (true);
		}
	}

	private void Init () {
		PlayerPrefs.SetFloat ("rect", 0f);
		PlayerPrefs.SetFloat ("opacity", 0.75f);
		OpacitySlider.value = PlayerPrefs.GetFloat ("opacity");

		// Applying the slider once colors every target black at 0.75 alpha.
		OnValueChangeOpacitySlider ();
	}

	public void OnClickSoundBtn () {

	}

	public void OnClickLogBtn () {

	}

	public void OnClickHiddenBtn () {
		UIShow.SetActive(false);
		UIHide.SetActive(true);
	}

	public void OnClickFullScreen () {
		UIShow.SetActive(true);
		UIHide.SetActive(false);
	}

	public void OnClickSettingBtn () {
		if (Setting.activeInHierarchy) {
			Setting.SetActive (false);
		} else {
			Setting.SetActive (true);
		}
	}

	public void UIDownMove() {
		Debug.Log ("PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT): " + PlayerPrefs.GetFloat ("rect"));
	    // The stored offset drops one step per call and stops once it reaches Min, -80, while the
	    // targets move by MoveDistance each step.
	    if (PlayerPrefs.GetFloat ("rect") > Min) {
	    	PlayerPrefs.SetFloat ("rect", PlayerPrefs.GetFloat ("rect") - 1.0f);
		    for (int i = 0; i < MoveTargets.Length; i++) {
		        MoveTargets[i].localPosition = new Vector2 (MoveTargets[i].localPosition.x, MoveTargets[i].localPosition.y - MoveDistance);
			}
		}
	}

	public void UIUpMove() {
		Debug.Log ("PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT): " + PlayerPrefs.GetFloat ("rect"));
	    // Mirrors UIDownMove, stopping once the offset reaches Max, 300.
	    if (PlayerPrefs.GetFloat ("rect") < Max) {
	    	PlayerPrefs.SetFloat ("rect", PlayerPrefs.GetFloat ("rect") + 1.0f);
		    for (int i = 0; i < MoveTargets.Length; i++) {
		        MoveTargets[i].localPosition = new Vector2 (MoveTargets[i].localPosition.x, MoveTargets[i].localPosition.y + MoveDistance);
			}
		}
	}

	public void OnValueChangeOpacitySlider() {
		PlayerPrefs.SetFloat ("opacity", OpacitySlider.value);

	    for (int i = 0; i < OpacityTargets.Length; i++) {
	        OpacityTargets[i].color = new Color (0, 0, 0, OpacitySlider.value);
		}
    }

	/// <summary>
	/// These set the flags Update polls, so while a flag is true the UI moves one step every frame.
	/// </summary>
	public void UIUpPushDown() {
		UpPush = true;
	}

	public void UIUpPushUp() {
		UpPush = false;
	}

	public void UIDownPushDown() {
		DownPush = true;
	}

	public void UIDownPushUp() {
		DownPush = false;
	}

	void Update () {
		if (UpPush) {
			UIUpMove ();
		}
		if (DownPush) {
			UIDownMove ();
		}
	}

	public void OnClickSelect01() {
		// Option 1 is taken when option 2 is chosen or neither is; pressing it again while it is
		// already chosen does nothing. OnClickSelect02 mirrors this.
		if (is02Select || (!is01Select && !is02Select)) {
			
			is01Select = true;
			is02Select = false;

			Select01BgImg.sprite = SelectOnBg;
			Select02BgImg.sprite = SelectOffBg;
		}
	}

	public void OnClickSelect02() {
		if (is01Select || (!is01Select && !is02Select)) {
			
			is01Select = false;
			is02Select = true;

			Select01BgImg.sprite = SelectOffBg;
			Select02BgImg.sprite = SelectOnBg;
		}
	}

	public void OnClickSelectDecision () {
		if (!is01Select && is02Select) {
		}
	}

	public void OnClickSkipBtn() {
		PopupManager.instance.ShowSelect ("プロローグをスキップ", "プロローグをスキップします。\nよろしいですか？<size=38><color=#FFFF25>\n\n※プロローグは後で読むこともできます。</color></size>",  "いいえ", "はい", (isSuccess) => {
			// Only a confirmed choice while the tutorial flag is still "0" skips: the prologue is
			// marked finished, saved progress is cleared, and Download loads.
			if (isSuccess && Me.instance.getIsTutoFinish ().Equals ("0")) {
				MypageController.FinishPrologue = true;

				PlayerPrefs.DeleteKey ("story_cnt");
				PlayerPrefs.DeleteKey ("selected");
				PlayerPrefs.DeleteKey ("save_episode_id");

				AppUtil.LoadLevel ("Download");
			}
		});
	}
}
