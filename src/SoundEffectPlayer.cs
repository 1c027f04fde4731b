/*
 * Plays short interface sounds from clips assigned in the Inspector, all through one AudioSource
 * on a persistent singleton. Each named Play method passes its clip to PlayEffect, which overlays
 * one-shots, except PlayIncomingCall, which uses PlayEffectLoop and keeps sounding until
 * StopEffect. The "effect" PlayerPrefs value, seeded to 0.25 on first run, is written to the
 * source volume before every sound.
 */
using UnityEngine;

/// <summary>
/// 効果音プレイヤー
/// </summary>
public class SoundEffectPlayer : MonoBehaviour
{
    //どこからでもアクセス出来るようstatic
    public static SoundEffectPlayer Instance;

    //効果音のオーディオクリップ
    public AudioClip Ok;
    public AudioClip Cancel;
    public AudioClip Decision;
    public AudioClip PopupOpen;
    public AudioClip PopupClose;
    public AudioClip ItemGet;
    public AudioClip GachaGet;
    public AudioClip Congratulation;
    public AudioClip LevelUp;
    public AudioClip PowerUp;
    public AudioClip Touch;
    public AudioClip IncomingCall;
    public AudioClip IncomingMsg;
    public AudioClip Stamp;
    public AudioClip StampOnChat;
    public AudioClip Paint;
    public AudioClip Slide;
    /// <summary>
    /// Shared by the one-shots and the looping sound, so its volume and loop settings apply to
    /// both.
    /// </summary>
    private AudioSource As;

    /// <summary>
    /// Only the kept instance runs Init, which caches the AudioSource every Play method uses; later
    /// copies destroy themselves.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Init();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Init()
    {
        As = gameObject.GetComponent<AudioSource>();

        if (!PlayerPrefs.HasKey("effect"))
        {
            PlayerPrefs.SetFloat("effect", 0.25f);
        }

    }

    /// <summary>
    /// オーディオクリップセットしてボリュームを調整してなるべくPlayOneShotで再生する
    /// </summary>
    /// <param name="clip"></param>

    public void PlayEffect(AudioClip clip)
    {
        // A clip left unassigned in the Inspector is ignored without error.
        if (clip != null)
        {
            As.volume = PlayerPrefs.GetFloat("effect");
            // The loop flag is cleared only when the source is idle, so a loop started by
            // PlayEffectLoop keeps repeating while one-shots play over it.
            if (!As.isPlaying) As.loop = false;
            As.PlayOneShot(clip);
        }
        else
        {

        }
    }

    public void PlayEffectLoop(AudioClip clip)
    {
        if (clip != null)
        {
            As.volume = PlayerPrefs.GetFloat("effect");
            As.loop = true;
            // Sets the source's main clip, which one-shots from PlayEffect leave in place.
            As.clip = clip;
            As.Play();
        }
        else
        {

        }
    }

    public void StopEffect()
    {
        // Ends the loop started by PlayEffectLoop.
        As.Stop();
    }

    /// <summary>
    /// OK音を鳴らす
    /// </summary>
    public void PlayOk()
    {
        PlayEffect(Ok);

    }
    /// <summary>
    /// キャンセル音を鳴らす
    /// </summary>
    public void PlayCancel()
    {
        PlayEffect(Cancel);

    }

    public void PlayDecision()
    {
        PlayEffect(Decision);

    }

    /// <summary>
    /// ポップアップオープン音
    /// </summary>
    public void PlayPopupOpen()
    {
        PlayEffect(PopupOpen);

    }

    /// <summary>
    /// ポップアップ閉じる音
    /// </summary>
    public void PlayPopupClose()
    {
        PlayEffect(PopupClose);

    }

    public void PlayItemGet()
    {
        PlayEffect(ItemGet);

    }

    public void PlayGachaGet()
    {
        PlayEffect(GachaGet);

    }

    public void PlayCongratulation()
    {
        PlayEffect(Congratulation);

    }

    public void PlayLevelUp()
    {
        PlayEffect(LevelUp);

    }

    public void PlayPowerUp()
    {
        PlayEffect(PowerUp);

    }

    public void PlayTouch()
    {
        PlayEffect(Touch);

    }

    public void PlayIncomingCall()
    {
        PlayEffectLoop(IncomingCall);

    }

    public void PlayIncomingMsg()
    {
        PlayEffect(IncomingMsg);

    }

    public void PlayStamp()
    {
        PlayEffect(Stamp);

    }
    public void PlayStampOnChat()
    {
        PlayEffect(StampOnChat);

    }

    public void PlayPaint()
    {
        PlayEffect(Paint);

    }

    public void PlaySlide()
    {
        PlayEffect(Slide);

    }
}
