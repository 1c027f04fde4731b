/*
 * Controls the story reading UI. It hides and shows the UI, toggles the settings panel, sets the
 * opacity of the backing images from a slider, and moves text targets up or down while a button is
 * held. The vertical offset and the opacity are kept in PlayerPrefs and applied again in Awake.
 * Pointer-down and pointer-up handlers set flags that Update polls each frame, so a held button
 * moves one step per frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventStoryUIController : MonoBehaviour {

	// 非表示ボタン
	public Button HiddenBtn;

	// UI表示
	public GameObject UIShow;

	// UI非表示
	public GameObject UIHide;


	// 音声ボタン
	public Button SoundBtn;

	// ログボタン
	public Button LogBtn;

	// 設定ボタン
	public Button SettingBtn;


	// 設定パネル
	public GameObject Setting;

	// 透明度調整スライダー
	public Slider OpacitySlider;
	
	// 透明度変更オブジェクト
	public Image[] OpacityTargets;

	// 移動オブジェクト
	public RectTransform[] MoveTargets;

	// 移動距離
	public float MoveDistance = 1f;

	// 押しているか
	private bool UpPush;
	/// <summary>
	/// Both flags can be true at once; Update then calls both moves, which cancel out.
	/// </summary>
	private bool DownPush;


	/// <summary>
	/// Bounds on the stored step count, which starts at 0 and changes by exactly 1, so it stays
	/// between -80 and 300 inclusive.
	/// </summary>
	float Max = 300f;
	float Min = -80f;
	
	private void Awake(){

		/* 初回起動時の初期化 */
		if (!PlayerPrefs.HasKey (Prefix.STORY_UI_RECT) && !PlayerPrefs.HasKey (Prefix.STORY_UI_OPACITY)) {
			Init ();

		/* 保存されている設定に変更 */
		} else {
			for (var i = 0; i < this.MoveTargets.Length; i++) {
				// Adds the stored step count directly to y, which equals the distance moved only
				// when MoveDistance is 1.
				this.MoveTargets [i].localPosition = new Vector2 (this.MoveTargets [i].localPosition.x, this.MoveTargets [i].localPosition.y + PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT));		
			}
			
			for (var i = 0; i < this.OpacityTargets.Length; i++) {
				this.OpacityTargets [i].color = new Color (0, 0, 0, PlayerPrefs.GetFloat (Prefix.STORY_UI_OPACITY));
				// Set inside the loop, so with no opacity targets the slider keeps its scene
				// value.
				OpacitySlider.value = PlayerPrefs.GetFloat (Prefix.STORY_UI_OPACITY);
			}
		}

	}

	// 初期化
	private void Init()
	{
		// UI移動位置初期値を保存
		PlayerPrefs.SetFloat (Prefix.STORY_UI_RECT, 0f);

		// UI透明度初期値を保存
		PlayerPrefs.SetFloat (Prefix.STORY_UI_OPACITY, 0.75f);

		OpacitySlider.value = PlayerPrefs.GetFloat(Prefix.STORY_UI_OPACITY);
		// Applies the default opacity to the targets; this also saves the slider value again.
		OnValueChangeOpacitySlider ();
	}

	/* 音声ボタンを押したとき */
	public void OnClickSoundBtn()
	{
	}

	/* ログボタンを押したとき */
	public void OnClickLogBtn()
	{
		EventStoryPopupController.Instance.ShowLog ();
	}

	/* 非表示ボタンを押したとき */
	public void OnClickHiddenBtn()
	{
		UIShow.SetActive (false);
		UIHide.SetActive (true);
	}

	/* 表示ボタンを押したとき */
	public void OnClickFullScreen()
	{
		UIShow.SetActive (true);
		UIHide.SetActive (false);
	}

	/* 設定ボタンを押したとき */
	public void OnClickSettingBtn()
	{
		if (Setting.activeInHierarchy) {
			Setting.SetActive(false);
		} else {
			Setting.SetActive(true);
		}
	}

	/* 下に移動 */
	public void  UIDownMove()
	{
		Debug.Log ("PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT): "+PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT));
		// Each call moves one step, so the speed of a held button depends on the frame rate.
		if (PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT) > Min) {
			PlayerPrefs.SetFloat (Prefix.STORY_UI_RECT, (PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT) - 1f));
			
			for (var i = 0; i < this.MoveTargets.Length; i++) {
				this.MoveTargets [i].localPosition = new Vector2 (this.MoveTargets [i].localPosition.x, this.MoveTargets [i].localPosition.y - this.MoveDistance);
			}
		}
	}

	/* 上に移動 */
	public void UIUpMove()
	{
		Debug.Log ("PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT): "+PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT));
		if (PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT) < Max) {
			PlayerPrefs.SetFloat (Prefix.STORY_UI_RECT, (PlayerPrefs.GetFloat (Prefix.STORY_UI_RECT) + 1f));
			
			for (var i = 0; i < this.MoveTargets.Length; i++) {
				this.MoveTargets [i].localPosition = new Vector2 (this.MoveTargets [i].localPosition.x, this.MoveTargets [i].localPosition.y + this.MoveDistance);
			}
		}
	}

	/* 透明度変更 */
	public void OnValueChangeOpacitySlider()
	{
		// Saved on every slider change, so Awake restores the last value.
		PlayerPrefs.SetFloat (Prefix.STORY_UI_OPACITY, OpacitySlider.value);
		
		for (var i = 0; i < this.OpacityTargets.Length; i++) {
			this.OpacityTargets[i].color = new Color(0, 0, 0, OpacitySlider.value);
		}
	}

	public void UIUpPushDown(){ UpPush = true; }
	public void UIUpPushUp(){ UpPush = false; }
	public void UIDownPushDown(){ DownPush = true; }
	public void UIDownPushUp(){ DownPush = false; }

	void Update(){
		if (UpPush) {
			UIUpMove();
		}
		if (DownPush) {
			UIDownMove();
		}
	}
	
	

}
