using UnityEngine;

/// <summary>
/// The fixed voices of the start screens: the company logo call on Splash and the title call on Top.
/// One clip per voice, set in the scene as SoundEffectPlayer's effects are, and played through
/// VoicePlayer, so they follow the saved "voice" volume and cut off any voice still playing. Kept
/// across scene loads like the other players.
/// </summary>
public class VoicePool : MonoBehaviour
{
	public static VoicePool Instance;

	// Company logo call, played on Splash.
	public AudioClip CompanyVoice;
	// Title call, played on Top.
	public AudioClip TitleVoice;

	void Awake ()
	{
		if (Instance == null) {
			Instance = this;
			DontDestroyOnLoad (gameObject);
		} else {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Plays the company logo call.
	/// </summary>
	public void PlayCompanyVoice ()
	{
		PlayPoolVoice (CompanyVoice);
	}

	/// <summary>
	/// Plays the title call.
	/// </summary>
	public void PlayTitleVoice ()
	{
		PlayPoolVoice (TitleVoice);
	}

	/// <summary>
	/// A clip the scene left unset is skipped, as SoundEffectPlayer does.
	/// </summary>
	private void PlayPoolVoice (AudioClip clip)
	{
		if (clip != null && VoicePlayer.instance != null) {
			Debug.Log ("VoicePool: " + clip.name);
			VoicePlayer.instance.PlayVoice (clip);
		}
	}
}
