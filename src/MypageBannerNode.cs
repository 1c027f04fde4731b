/*
 * Loads a banner's image by file name through the given request helper and, on success, shows it
 * on this node's Image and hides the small spinner.
 */
using Api;
using UnityEngine;
using UnityEngine.UI;

public class MypageBannerNode : MonoBehaviour
{
	public GameObject MiniLoading;

	public void SetData(int index, TBanner banner, ResRequest resR)
	{
		string file_name = banner.file_name;
		if (file_name != null)
		{
			resR.GetBannerImage(file_name, delegate(bool isSuccess, Sprite sp)
			{
				if (isSuccess)
				{
					this.gameObject.GetComponent<Image>().sprite = sp;
					this.MiniLoading.SetActive(false);
					sp = null;
				}
			});
		}
	}
}
