/*
 * Binds the sound, text speed and vibration settings popup to PlayerPrefs. Start restores each
 * control from its stored value or a default, the slider handlers save a new volume and apply it
 * at once to the matching player's AudioSource, and the end-drag handlers play a sample so the
 * level can be heard. Speed and vibration are two-button toggles whose setters both swap the
 * sprites and write the preference.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingPopup : MonoBehaviour
{
    public Slider BGMSlider;

    public Slider VOICESlider;

    public Slider EFFECTSlider;

    public Image SpeedFast;

    public Image SpeedSlow;

    public Sprite SpeedFastOn;

    public Sprite SpeedFastOff;

    public Sprite SpeedSlowOn;

    public Sprite SpeedSlowOff;

    public Image VibrationOn;

    public Image VibrationOff;

    public Sprite OnActive;

    public Sprite OnInActive;

    public Sprite OffActive;

    public Sprite OffInActive;

    public AudioClip VoiceFile;

    void Start ()
    {
	    // Defaults when nothing is stored: BGM 0.25, voice 0.5, effect 0.25.
	    if(PlayerPrefs.HasKey("bgm"))
        {
            BGMSlider.value = PlayerPrefs.GetFloat("bgm");
        }
        else
        {
            BGMSlider.value = 0.25f;
        }

        if(PlayerPrefs.HasKey("voice"))
        {
            VOICESlider.value = PlayerPrefs.GetFloat("voice");
        }
        else
        {
            VOICESlider.value = 0.5f;
        }

        if(PlayerPrefs.HasKey("effect"))
        {
            EFFECTSlider.value = PlayerPrefs.GetFloat("effect");
        }
        else
        {
            EFFECTSlider.value = 0.25f;
        }

        if (PlayerPrefs.HasKey("speed"))
        {
            // SetSpeedFast stores exactly 0.05f, so this exact float comparison matches it; any
            // other stored value, such as 0.1, shows the slow setting.
            if (PlayerPrefs.GetFloat("speed") == 0.05f)
            {
                SetSpeedFast();
            }
            else
            {
                SetSpeedSlow();
            }
        }
        else
        {
            // With no stored speed the fast setting is chosen, and SetSpeedFast also writes the
            // key, so the default is saved on first opening.
            SetSpeedFast();
        }

        if (PlayerPrefs.HasKey("vibration"))
        {
            // Only a stored 1 counts as on; any other integer shows vibration off.
            if (PlayerPrefs.GetInt("vibration") == 1)
            {
                SetVibrationOn();
            }
            else
            {
                SetVibrationOff();
            }
        }
        else
        {
            SetVibrationOn();
        }
    }

    public void OnValueChengeBGM()
    {
        PlayerPrefs.SetFloat("bgm", BGMSlider.value);
        // The new volume takes effect at once on the BGM player's AudioSource as well as being
        // saved.
        BgmPlayer.instance.GetComponent<AudioSource>().volume = BGMSlider.value;
    }

    public void OnValueChengeVOICE()
    {
        PlayerPrefs.SetFloat("voice", VOICESlider.value);
        VoicePlayer.instance.GetComponent<AudioSource>().volume = VOICESlider.value;
    }

    public void OnValueChengeEFFECT()
    {
        PlayerPrefs.SetFloat("effect", EFFECTSlider.value);
        SoundEffectPlayer.Instance.GetComponent<AudioSource>().volume = EFFECTSlider.value;
    }

    public void OnEndDragVoiceSlider()
    {
        Debug.Log("EndDragVoiceSlider called.");
        // Plays the VoiceFile sample through the voice player, whose volume the slider just set.
        VoicePlayer.instance.PlayVoice(VoiceFile);
    }

    public void OnEndDragEffectSlider()
    {
        Debug.Log("EndDragEffectSlider called.");
        SoundEffectPlayer.Instance.PlayOk();
    }

    public void SetSpeedFast()
    {
        Debug.Log("SetSpeedFast");
        SpeedFast.sprite = SpeedFastOn;
        SpeedSlow.sprite = SpeedSlowOff;
        PlayerPrefs.SetFloat("speed", 0.05f);
    }

    public void SetSpeedSlow()
    {
        Debug.Log("SetSpeedSlow");
        SpeedFast.sprite = SpeedFastOff;
        SpeedSlow.sprite = SpeedSlowOn;
        PlayerPrefs.SetFloat("speed", 0.1f);
    }

    public void SetVibrationOn()
    {
        Debug.Log("SetVibrationOn");
        VibrationOn.sprite = OnActive;
        VibrationOff.sprite = OffInActive;
        PlayerPrefs.SetInt("vibration", 1);
    }

    public void SetVibrationOff()
    {
        Debug.Log("SetVibrationOff");
        VibrationOn.sprite = OnInActive;
        VibrationOff.sprite = OffActive;
        PlayerPrefs.SetInt("vibration", 0);
    }

    public void ClosePopUp()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Nothing is cleared here; this only asks PopupManager to show the confirmation dialog.
    /// </summary>
    public void OnClickCacheCler()
    {
        // キャッシュ消去確認ダイアログ
        PopupManager.instance.ShowSelectCacheClear();
        }
    }
