/*
 * Plays one voice clip at a time on a persistent singleton's AudioSource; each play replaces the
 * clip and applies the "voice" PlayerPrefs volume, seeded to 0.5 on first run.
 */
using UnityEngine;

/// <summary>
/// ボイスプレイヤー
/// </summary>
public class VoicePlayer : MonoBehaviour
{
	public static VoicePlayer instance;
	private AudioSource As;

	void Awake ()
	{
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);
			Init ();
		}else{
			Destroy(gameObject);
		}


	}

	public void Init ()
	{
		As = gameObject.GetComponent<AudioSource> ();
		
		if (!PlayerPrefs.HasKey ("voice")) {
			PlayerPrefs.SetFloat ("voice", 0.5f);
		}
	}

	/// <summary>
	///  外部ファイルから読み込んだオーディオクリップを再生する
	/// </summary>
	/// <param name="clip">Clip.</param>
	public void PlayVoice (AudioClip clip)
	{
		As.clip = clip;
		As.volume = PlayerPrefs.GetFloat ("voice");
		As.Play ();

	}

    /// <summary>
    /// ボイスソースを返す
    /// </summary>
    /// <param name="clip"></param>
    public AudioSource PlayVoiceAndGetSourse(AudioClip clip)
    {
        // Returns the shared source so the caller can watch it, but any later PlayVoice or
        // StopVoice acts on the same source.
        As.clip = clip;
        As.volume = PlayerPrefs.GetFloat("voice");
        As.Play();

        return As;
    }

	/// <summary>
	/// ボイスを止める
	/// </summary>
	public void StopVoice ()
	{
		if (As.isPlaying) {
			As.Stop ();
		}
	}
}
