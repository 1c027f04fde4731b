using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene transitions and the two loading screens: the modal overlay shown around API calls and the
/// asset-download screen with its progress bar. Lives in the Splash scene; the first instance is
/// kept across scene loads and any later copy destroys itself. AppUtil.LoadLevel creates a bare one
/// when none exists, so every screen object is null-checked.
/// </summary>
public class LoadingManager : MonoBehaviour
{
	/// <summary>
	/// Settable from outside: AppUtil.LoadLevel assigns a freshly added component to it.
	/// </summary>
	public static LoadingManager Instance;

	// Modal overlay that blocks input while a request is running.
	[SerializeField]
	private GameObject LoadingProcess;

	// Asset-download screen: the bar fill goes from 0 to 1, the text shows "loaded/total".
	[SerializeField]
	private GameObject LoadingAssets;
	[SerializeField]
	private Image ProgressBar;
	[SerializeField]
	private Text ProgressText;

	void Awake ()
	{
		if (Instance == null || Instance == this) {
			Instance = this;
			DontDestroyOnLoad (gameObject);
			// Both screens start hidden whatever state the scene left them in.
			HiddenLoadingProcess ();
			HiddenLoadingAssets ();
		} else {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Loads the named scene. Both loading screens are closed first, so a screen left open by the
	/// previous scene does not cover the next one, while an overlay that the next scene opens while
	/// it is being built stays open.
	/// </summary>
	public void LoadLevel (string sceneName)
	{
		HiddenLoadingProcess ();
		HiddenLoadingAssets ();
		SceneManager.LoadScene (sceneName);
	}

	/// <summary>
	/// True when the active scene has exactly this name.
	/// </summary>
	public bool IsMatchSceneName (string sceneName)
	{
		return SceneManager.GetActiveScene ().name.Equals (sceneName);
	}

	public void ViewLoadingProcess ()
	{
		if (LoadingProcess != null) {
			LoadingProcess.SetActive (true);
		}
	}

	public void HiddenLoadingProcess ()
	{
		if (LoadingProcess != null) {
			LoadingProcess.SetActive (false);
		}
	}

	/// <summary>
	/// Opens the download screen with an empty bar and no count, until the first SetProgress.
	/// </summary>
	public void ViewLoadingAssets ()
	{
		SetProgress (0f, string.Empty);
		if (LoadingAssets != null) {
			LoadingAssets.SetActive (true);
		}
	}

	public void HiddenLoadingAssets ()
	{
		if (LoadingAssets != null) {
			LoadingAssets.SetActive (false);
		}
	}

	/// <summary>
	/// progress is the loaded share (0 to 1) and progressText the "loaded/total" label. Callers
	/// divide by the total, so an empty list gives NaN; that and values outside 0..1 are clamped.
	/// Callers run this every frame, so the label is only written when it changes.
	/// </summary>
	public void SetProgress (float progress, string progressText)
	{
		float fill = progress;
		if (float.IsNaN (fill) || fill < 0f) {
			fill = 0f;
		} else if (fill > 1f) {
			fill = 1f;
		}

		if (ProgressBar != null) {
			ProgressBar.fillAmount = fill;
		}

		if (ProgressText != null && ProgressText.text != progressText) {
			ProgressText.text = progressText;
		}
	}
}
