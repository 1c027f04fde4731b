/*
 * Sets this object's Image sprite once at start from the player's character id, mapping "1"
 * through "5" to CharaSprites entries 0 through 4.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaIcon : MonoBehaviour {

	/// <summary>
	/// Needs at least five entries for ids up to "5".
	/// </summary>
	public Sprite[] CharaSprites;

	// Use this for initialization
	void Start () {
		if (Me.instance.getCharaId ().Equals ("1")) {
			GetComponent<Image> ().sprite = CharaSprites [0];
		} else if(Me.instance.getCharaId ().Equals ("2")){
			GetComponent<Image> ().sprite = CharaSprites [1];
		} else if(Me.instance.getCharaId ().Equals ("3")){
			GetComponent<Image> ().sprite = CharaSprites [2];
		} else if(Me.instance.getCharaId ().Equals ("4")){
			GetComponent<Image> ().sprite = CharaSprites [3];
		} else if(Me.instance.getCharaId ().Equals ("5")){
			// Any other id leaves the existing sprite unchanged.
			GetComponent<Image> ().sprite = CharaSprites [4];
		}
	}
}
