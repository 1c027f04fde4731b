/*
 * Shows the previewed character's profile in a normal or a beast look, switching three image pairs
 * and the two toggle buttons together. The profile resets to the normal look when enabled and
 * whenever Update sees a new preview id in Me.instance. OnClickTransformation swaps the images at
 * once and fires an Animator trigger. The two Finish methods set the same final states as
 * Transformation, without any trigger.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaProfileController : MonoBehaviour
{

	/// <summary>
	/// Last previewed id seen; compared each frame with Me.instance.getPreCharaId().
	/// </summary>
	public string PreCharaId;
	public bool BeastMode;

	/// <summary>
	/// Each pair holds a normal and a beast Image; the methods below enable exactly one of each
	/// pair.
	/// </summary>
	public GameObject Triangle, TriangleBeast;
	public GameObject Avater, AvaterBeast;
	public GameObject Splash, SplashBeast;
	public GameObject ToNormalButton;
	public GameObject ToBeastButton;

	void OnEnable ()
	{
		PreCharaId = Me.instance.getPreCharaId ();
		Transformation (false);
	}

	/// <summary>
	/// Any change of preview id, for example from the character arrows, drops back to the normal
	/// look.
	/// </summary>
	void Update ()
	{
		if (PreCharaId != Me.instance.getPreCharaId ()) {
			PreCharaId = Me.instance.getPreCharaId ();
			Transformation (false);
		}
	}

	public void OnClickTransformation (bool _BeastMode)
	{
		TransformationPlayAnimation (_BeastMode);
	}

	public void OnClickCharaDetail ()
	{
		MypagePopupController.instance.ShowCharaDetail (Me.instance.getPreCharaId ());
	}

	/// <summary>
	/// True shows the beast images and the to-normal button, false the normal images and the
	/// to-beast button, with no animation.
	/// </summary>
	private void Transformation (bool BeastMode)
	{
		if (BeastMode) {
			ToNormalButton.SetActive (true);
			ToBeastButton.SetActive (false);
			Triangle.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			TriangleBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			Avater.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			AvaterBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			Splash.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			SplashBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;
		} else {
			ToNormalButton.SetActive (false);
			ToBeastButton.SetActive (true);
			Triangle.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			TriangleBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			Avater.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			AvaterBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			Splash.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			SplashBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;
		}
	}

	/// <summary>
	/// Sets the same images as Transformation, then fires TransformBeast or TransformNormal on this
	/// GameObject's Animator, which must be present.
	/// </summary>
	private void TransformationPlayAnimation (bool BeastMode)
	{
		if (BeastMode) {
			ToNormalButton.SetActive (true);
			ToBeastButton.SetActive (false);
			Triangle.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			TriangleBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			Avater.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			AvaterBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			Splash.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			SplashBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;

			gameObject.GetComponent<Animator> ().SetTrigger ("TransformBeast");
		} else {
			ToNormalButton.SetActive (false);
			ToBeastButton.SetActive (true);
			Triangle.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			TriangleBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			Avater.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			AvaterBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;
			Splash.GetComponent<UnityEngine.UI.Image> ().enabled = true;
			SplashBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;

			gameObject.GetComponent<Animator> ().SetTrigger ("TransformNormal");
		}
	}

	/// <summary>
	/// Sets the beast look, the same state as Transformation(true).
	/// </summary>
	public void TransformBeastFinish ()
	{
		Debug.Log ("ケモノバージョンだよ");
		ToNormalButton.SetActive (true);
		ToBeastButton.SetActive (false);
		Triangle.GetComponent<UnityEngine.UI.Image> ().enabled = false;
		TriangleBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;
		Avater.GetComponent<UnityEngine.UI.Image> ().enabled = false;
		AvaterBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;
		Splash.GetComponent<UnityEngine.UI.Image> ().enabled = false;
		SplashBeast.GetComponent<UnityEngine.UI.Image> ().enabled = true;
	}

	/// <summary>
	/// Sets the normal look, the same state as Transformation(false).
	/// </summary>
	public void TransformNormalFinish ()
	{
		Debug.Log ("ノーマルバージョンだよ");
		ToNormalButton.SetActive (false);
		ToBeastButton.SetActive (true);
		Triangle.GetComponent<UnityEngine.UI.Image> ().enabled = true;
		TriangleBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;
		Avater.GetComponent<UnityEngine.UI.Image> ().enabled = true;
		AvaterBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;
		Splash.GetComponent<UnityEngine.UI.Image> ().enabled = true;
		SplashBeast.GetComponent<UnityEngine.UI.Image> ().enabled = false;
	}
}
