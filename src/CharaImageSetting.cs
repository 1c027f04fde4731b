/*
 * Shows a sprite from SpList on this object's Image for the character id from
 * Me.instance.getPreCharaId. It is set at Start and again whenever the polled id changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaImageSetting : MonoBehaviour {

	public string PreCharaId = string.Empty;
	public Sprite[] SpList;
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

    private void SetImgs(){
        // Ids 1 to 5 use SpList[id - 1]; ids that match no branch leave the sprite as it was.
        if(PreCharaId.Equals("1")){
            gameObject.GetComponent<Image>().sprite = SpList[int.Parse("1")-1];
        }else if(PreCharaId.Equals("2")){
            gameObject.GetComponent<Image>().sprite = SpList[int.Parse("2")-1];
        }else if(PreCharaId.Equals("3")){
            gameObject.GetComponent<Image>().sprite = SpList[int.Parse("3")-1];
        }else if(PreCharaId.Equals("4")){
            gameObject.GetComponent<Image>().sprite = SpList[int.Parse("4")-1];
        }else if(PreCharaId.Equals("5")){
            gameObject.GetComponent<Image>().sprite = SpList[int.Parse("5")-1];
        }else if(PreCharaId.Equals("6")){
            // Id "6" is optional. With more than five entries it uses SpList[5], and a null entry
            // there clears the sprite; with five or fewer entries nothing changes.
            if(SpList.Length > 5){
                if(SpList[int.Parse(Me.instance.getPreCharaId())-1] != null){
                    gameObject.GetComponent<Image>().sprite = SpList[int.Parse(Me.instance.getPreCharaId())-1];
                }else{
                    gameObject.GetComponent<Image>().sprite = null;
                }
            }
        }
    }
}
