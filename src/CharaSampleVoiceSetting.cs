/*
 * Plays a sample voice for the character id from Me.instance.getPreCharaId, loading the clip from
 * an asset bundle on each tap.
 */
using UnityEngine;

public class CharaSampleVoiceSetting : MonoBehaviour {

	public string PreCharaId = string.Empty;
	public string[] FileNameList;
    CachingLoadAssetBundle cachingLoadAssetBundle;

    void Awake(){
        cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle> ();
    }

	public void OnClickPlay(){
		// FileNameList is indexed by id minus one, so id 1 plays FileNameList[0]; a non-numeric id
		// throws FormatException.
		DownloadAndPlay(FileNameList[int.Parse(Me.instance.getPreCharaId())-1]);
	}

    private void DownloadAndPlay(string fileName){
        string url = "https://game.example/assets/voice/" + fileName;
        
        // The clip goes to VoicePlayer inside the callback, before the bundle is unloaded; 1 is
        // the cache version.
        cachingLoadAssetBundle.LoadAssetBundle(url, fileName, 1, (isSuccess, bundle) => {
            
            if(isSuccess){
								VoicePlayer.instance.PlayVoice(bundle.LoadAsset<AudioClip>(fileName));
                bundle = null;
            }
            
        }); 
    }
}
