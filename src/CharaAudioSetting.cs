/*
 * Keeps an AudioSource's clip in step with the character id from Me.instance.getPreCharaId and
 * plays that clip when asked.
 */
using UnityEngine;

public class CharaAudioSetting : MonoBehaviour {

	public string PreCharaId = string.Empty;
	public AudioClip[] AcList;
	void Update () {
		// Polled every frame, and PreCharaId starts empty, so the first Update always runs the
		// switch. Ids 1 to 5 stop playback and load AcList[id - 1] without playing it; other ids
		// keep the previous clip.
		if (PreCharaId != Me.instance.getPreCharaId()){
			PreCharaId = Me.instance.getPreCharaId();
			
			if(PreCharaId.Equals("1")){
				gameObject.GetComponent<AudioSource>().Stop();
				gameObject.GetComponent<AudioSource>().clip = AcList[int.Parse("1")-1];
			}else if(PreCharaId.Equals("2")){
				gameObject.GetComponent<AudioSource>().Stop();
				gameObject.GetComponent<AudioSource>().clip = AcList[int.Parse("2")-1];
			}else if(PreCharaId.Equals("3")){
				gameObject.GetComponent<AudioSource>().Stop();
				gameObject.GetComponent<AudioSource>().clip = AcList[int.Parse("3")-1];
			}else if(PreCharaId.Equals("4")){
				gameObject.GetComponent<AudioSource>().Stop();
				gameObject.GetComponent<AudioSource>().clip = AcList[int.Parse("4")-1];
			}else if(PreCharaId.Equals("5")){
				gameObject.GetComponent<AudioSource>().Stop();
				gameObject.GetComponent<AudioSource>().clip = AcList[int.Parse("5")-1];
			}
		}
	}

	public void OnClickPlayAudio(){
		// Starts the clip only when nothing is playing, so repeated taps do not restart it.
		if (!gameObject.GetComponent<AudioSource>().isPlaying){
		gameObject.GetComponent<AudioSource>().Play();
		}
	}
}
