/*
 * Public methods that hide or destroy their own GameObject, or ask a GachaController found in the
 * scene to change its default text.
 */
using UnityEngine;

public class AnimationFunctions : MonoBehaviour
{
	public void InactiveThis()
	{
		this.gameObject.SetActive(false);
	}
	
	public void DestroyThis()
	{
		GameObject.Destroy(this.gameObject);
	}

	/// <summary>
	/// ガチャエフェクトの最終動作
	/// </summary>
	public void finishGachaAnimation()
	{
	
		// ガチャじゃなければ処理しない
		if(GameObject.FindObjectOfType<GachaController>() != null)
		{
			GameObject.FindObjectOfType<GachaController>().changeDefaultText();
		}

		return;
	}
}
