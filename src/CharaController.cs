/*
 * When enabled, resets the previewed character to the current one, but keeps "6" once the tutorial
 * is finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaController : MonoBehaviour {

	void OnEnable () {

		if (Me.instance.getPreCharaId ().Equals ("6") && Me.instance.isFinishTutorial ()) {
			Me.instance.setPreCharaId ("6");

		} else {
			Me.instance.setPreCharaId (Me.instance.getCharaId ());
		}
	}
}
