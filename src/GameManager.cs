using UnityEngine;
using Api;

/// <summary>
/// Start-up settings from splash.php (the title screen's special image and the countdown to the
/// next day change) and the clocks the date-change dialogs compare. Lives in the Splash scene; the
/// first instance is kept across scene loads and is destroyed by PopupManager.DestroySingletonObjects,
/// so every restart asks again.
/// </summary>
public class GameManager : MonoBehaviour
{
	public static GameManager Instance;

	/// <summary>
	/// Special title background; null when the server names none, and the title shows its default.
	/// </summary>
	public TopSpecialImg topspecialImg;

	/// <summary>
	/// Seconds from the splash answer to the day change (countdown.span). Until a countdown arrives
	/// it is the largest float, so the date-change dialog never shows.
	/// </summary>
	public float NoticeTime = float.MaxValue;

	/// <summary>
	/// Seconds since the splash answer, in real time. PopupManager.ShowDateChangeDialog shows once it
	/// reaches NoticeTime.
	/// </summary>
	public float RemainTime = 0f;

	/// <summary>
	/// Turns true when New Year's Day begins while the game is running.
	/// </summary>
	public bool IsShowNewYearDialog = false;

	private SplashAPI splashAPI;
	private bool isCounting = false;
	private float answerTime;
	private System.DateTime startDate;

	void Awake ()
	{
		if (Instance == null) {
			Instance = this;
			DontDestroyOnLoad (gameObject);
			splashAPI = gameObject.AddComponent<SplashAPI> ();
		} else {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Started here rather than in Awake so that Me, which supplies the uuid, is set up first.
	/// </summary>
	void Start ()
	{
		if (Instance != this) {
			return;
		}
		startDate = System.DateTime.Now.Date;
		splashAPI.Request ((isSuccess, splashData) => {
			if (isSuccess) {
				SetSplashData (splashData);
			} else {
				PopupManager.instance.ShowNetWorkErrDialog ();
			}
		});
	}

	void OnDestroy ()
	{
		if (Instance == this) {
			Instance = null;
		}
	}

	void Update ()
	{
		if (isCounting) {
			// Real time, so a paused or slowed game clock does not delay the notice.
			RemainTime = Time.realtimeSinceStartup - answerTime;
		}

		if (!IsShowNewYearDialog) {
			System.DateTime now = System.DateTime.Now;
			if (now.Date != startDate && now.Month == 1 && now.Day == 1) {
				IsShowNewYearDialog = true;
			}
		}
	}

	private void SetSplashData (SplashData splashData)
	{
		// An entry with no file name counts as none, since the title would parse its empty version.
		if (splashData.top_special_img != null && StringUtil.isNotNullOrNotEmpty (splashData.top_special_img.file_name)) {
			topspecialImg = splashData.top_special_img;
		} else {
			topspecialImg = null;
		}

		float span;
		if (splashData.countdown != null && float.TryParse (splashData.countdown.span, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out span)) {
			NoticeTime = span;
			RemainTime = 0f;
			answerTime = Time.realtimeSinceStartup;
			isCounting = true;
		}
	}
}
