/*
 * Types out the TextList line for the character id from Me.instance.getPreCharaId into this
 * object's Text. It restarts whenever the object is enabled or the id changes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CharaTextBoxSetting : MonoBehaviour {

	public string PreCharaId = string.Empty;
	public float TypingDelay;
	[TextAreaAttribute(3, 10)]
	public string[] TextList;
	public bool Typing = true;
	public float TypingSpeed = 0.06f;
	
	void Start () {
		PreCharaId = Me.instance.getPreCharaId();
	}

	void OnEnable () {
		PreCharaId = Me.instance.getPreCharaId();
		SetText ();
	}

	void Update () {
		if (PreCharaId != Me.instance.getPreCharaId()){
			PreCharaId = Me.instance.getPreCharaId();
			SetText ();
		}
	}

	public void SetText(){
		// Stopping running coroutines first keeps an earlier line from typing over the new one.
		// Ids other than 1 to 5 leave the box empty.
		StopAllCoroutines ();
		gameObject.GetComponent<Text> ().text = string.Empty;
		if(PreCharaId.Equals("1")){
			StartCoroutine (TextCountUp (TextList [0]));
		}else if(PreCharaId.Equals("2")){
			StartCoroutine (TextCountUp (TextList [1]));
		}else if(PreCharaId.Equals("3")){
			StartCoroutine (TextCountUp (TextList [2]));
		}else if(PreCharaId.Equals("4")){
			StartCoroutine (TextCountUp (TextList [3]));
		}else if(PreCharaId.Equals("5")){
			StartCoroutine (TextCountUp (TextList [4]));
		}
	}
	
	IEnumerator TextCountUp(string text){
		if (Typing) {
			yield return new WaitForSeconds (TypingDelay);
			// The loop runs up to i equal to Length, so the last step shows the whole line. "abc"
			// shows "", "a", "ab", "abc", taking TypingDelay plus four TypingSpeed waits, 0.24 s
			// at the default speed.
			for(int i=0; i <= text.Length; i++){
				string t = text.Substring(0,i);
				gameObject.GetComponent<Text> ().text = t;
				yield return new WaitForSeconds (TypingSpeed);
			}
		}else{
			// With Typing off, the full line appears at once without the delay.
			gameObject.GetComponent<Text> ().text = text;
		}
	}
}
