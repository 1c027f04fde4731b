/*
 * Drives an incoming-call popup: enabling it rings, and AnswerThePhone stops the ring, swaps the
 * call button for the close button and loads the clip named by SetVoiceFile from an asset bundle
 * for VoicePlayer to play. Update watches that clip's AudioSource. When playback ends, it restarts
 * BGM and closes the popup unless isDontEndPhone is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Api;

public class CallPopupController : MonoBehaviour {
	private AudioSource ASPhone;

	public AudioClip callingSE;
	private bool isBgmStop = false;
	public bool isDontEndPhone = false;

	private CachingLoadAssetBundle cachingLoadAssetBundle;
	private string VoiceFileName;

    private bool IsFreeTalk;

	void Awake () {
		cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
	}

	void Start () {}

    void OnEnable () {
        SoundEffectPlayer.Instance.PlayIncomingCall ();
    }

	/// <summary>
	/// isBgmStop is raised once the voice is seen playing, so the end branch runs a single time per
	/// playback, on the first frame the source is no longer playing.
	/// </summary>
	void Update () {
		if (ASPhone != null) {
			if (ASPhone.isPlaying) {
				if (!isBgmStop) {
					isBgmStop = true;
				}
			} else if (isBgmStop) {
				if (!isDontEndPhone) {
					CloseCallPopup ();
				}

				BgmPlayer.instance.restartBgm ();
				isBgmStop = false;
			}				
		}
	}

    public void FromFreeTalk (bool isFreeTalk) {
        IsFreeTalk = isFreeTalk;
    }

	public void SetVoiceFile (string voiceFileName) {
		VoiceFileName = voiceFileName;
	}

	public void AnswerThePhone () {
        SoundEffectPlayer.Instance.StopEffect ();

		transform.FindChild ("CloseButton").gameObject.SetActive (true);
		transform.FindChild ("CallButton").gameObject.SetActive (false);

		cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/voice/" + VoiceFileName, VoiceFileName, 1, (isSuccess, bundle) => {
				if(isSuccess) {
					ASPhone = VoicePlayer.instance.PlayVoiceAndGetSourse(bundle.LoadAsset<AudioClip> (VoiceFileName));
					bundle = null;
				}
		});
	}

	public void CloseCallPopup () {
		// Set first so that when the voice stops afterwards, Update only restarts BGM and does not
		// call this method a second time.
		isDontEndPhone = true;
            VoicePlayer.instance.StopVoice ();
            if(int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("2")) {
                TUserAPI TUser = gameObject.AddComponent<TUserAPI> ();
                TUser.TutoFinish (Me.instance.getCharaId(), "2", (isSuccess) => {
                    AppUtil.LoadLevel ("Mypage");
                });
            }else {
                TalkPopupController.Instance.HideCallPopup ();
                if (!IsFreeTalk) {
                    TalkPopupController.Instance.ShowFinishPopup ();
                }
            }
	}

}
