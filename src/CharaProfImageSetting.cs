/*
 * Loads a profile sprite from an asset bundle for the character id from Me.instance.getPreCharaId
 * and shows it on this object's Image. isBeast selects a second set of bundle names. Each id
 * change starts a new load through the CachingLoadAssetBundle added in Awake. EmptySp is shown
 * until the sprite arrives, or stays when the id has no bundle.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaProfImageSetting : MonoBehaviour {

	public string PreCharaId = string.Empty;

    public Sprite EmptySp;

    public bool isBeast = false;

    CachingLoadAssetBundle cachingLoadAssetBundle;

    /// <summary>
    /// Added in Awake so the loader exists before Start calls SetImgs.
    /// </summary>
    void Awake() {
        cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle> ();
    }

	void Start () {
        PreCharaId = Me.instance.getPreCharaId();
        SetImgs ();
	}

	void Update () {
		if (PreCharaId != Me.instance.getPreCharaId()){
			PreCharaId = Me.instance.getPreCharaId();
			SetImgs ();
		}
	}

    /// <summary>
    /// Maps ids 1 to 5 to one bundle name per set; any other id shows EmptySp without loading.
    /// </summary>
    private void SetImgs(){
        if(isBeast){
            if (PreCharaId.Equals ("1")) {
                SetData("1kn-1");
            } else if (PreCharaId.Equals ("2")) {
                SetData("2kn-6");
            } else if (PreCharaId.Equals ("3")) {
                SetData("3kn-1");
            } else if (PreCharaId.Equals ("4")) {
                SetData("4kn-8");
            } else if (PreCharaId.Equals ("5")) {
                SetData("5kn-4");
            } else {
                gameObject.GetComponent<Image>().sprite = EmptySp;
            }
        }else{
            if (PreCharaId.Equals ("1")) {
                SetData("1n-7");
            } else if (PreCharaId.Equals ("2")) {
                SetData("2n-9");
            } else if (PreCharaId.Equals ("3")) {
                SetData("3n-9");
            } else if (PreCharaId.Equals ("4")) {
                SetData("4n-7");
            } else if (PreCharaId.Equals ("5")) {
                SetData("5n-7");
            } else {
                gameObject.GetComponent<Image>().sprite = EmptySp;
            }
        }
    }

    private void SetData(string fileName){

        Image img = gameObject.GetComponent<Image> ();
        // Cleared first so the previous character's sprite does not stay visible during the
        // download or after a failure.
        img.sprite = EmptySp;

        string url = "https://game.example/assets/item/avatar/assetbundle/" + fileName;


        // Passes 4 as the cache version. The sprite has the same name as its bundle and must be
        // taken inside the callback, before the bundle is unloaded. Quick id changes start
        // overlapping loads, and whichever finishes last sets the sprite.
        cachingLoadAssetBundle.LoadAssetBundle(url, fileName, 4, (isSuccess, bundle) => {

            if(isSuccess){
                img.sprite = bundle.LoadAsset<Sprite>(fileName);
                bundle = null;
            }
            
        }); 
    }
}
