/*
 * Tints every Image in ImageList with the color chosen for the character id from
 * Me.instance.getPreCharaId, once at Start and again whenever that id changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaColorSetting : MonoBehaviour {

	public string PreCharaId = string.Empty;
	public Image[] ImageList;
	public Color[] ColorPaterns;

	void Start () {
        PreCharaId = Me.instance.getPreCharaId();
        BranchByCharaId(PreCharaId);
	}


	void Update () {
		if (PreCharaId != Me.instance.getPreCharaId()){
			PreCharaId = Me.instance.getPreCharaId();
            BranchByCharaId(PreCharaId);
		}
	}

    /// <summary>
    /// Ids 1 to 5 map to ColorPaterns[0] through [4], so that array needs at least five entries;
    /// any other id leaves the current colors.
    /// </summary>
    private void BranchByCharaId(string charaId){
        if(charaId.Equals("1")){
            SetColor (ColorPaterns[0]);
        }else if(charaId.Equals("2")){
            SetColor (ColorPaterns[1]);
        }else if(charaId.Equals("3")){
            SetColor (ColorPaterns[2]);
        }else if(charaId.Equals("4")){
            SetColor (ColorPaterns[3]);
        }else if(charaId.Equals("5")){
            SetColor (ColorPaterns[4]);
        }

    }

    private void SetColor(Color patern){

        for (int i = 0; i < ImageList.Length; i++) {
            ImageList [i].color = patern;
        }

    }
}
