/*
 * A story list row. On enable its image animator is frozen, and SetData asks ResRequest for the
 * episode thumbnail. On success it swaps the sprite in and hides the mini loader, and then
 * ShowNode restarts the animation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class StoryListNode : MonoBehaviour {
	public GameObject StoryImg;
	public GameObject StillOn;
	public GameObject MiniLoading;

	private TEpisode epsode;

	void OnEnable()
	{
		Animator animator = StoryImg.GetComponent<Animator>() as Animator;
		animator.speed = 0;
	}

	public void SetData(int index, TEpisode epsode_, Api.ResRequest resR)
	{
		epsode = epsode_;
		Me me = new Me();

		// An episode id of "12" gives "s_12.png".
		string imgName = "s_" + epsode.episode_id +".png";
		if( imgName != null) 
		{
			resR.GetReplyImage(imgName, (isSuccess, sp) =>
			                   {
				if(isSuccess)
				{
					//画像切り替え
					MiniLoading.SetActive(false);
					StoryImg.GetComponent<Image>().sprite = sp;
					
					StartCoroutine(ShowNode());
					//刺さりが悪いのでここでも外しておく
					sp = null;
				}
				else
				{
					Debug.Log("読み込み失敗");
					ErrProgress();
				}
			});
		} else {
			ErrProgress();
		}
	}

	private IEnumerator ShowNode()
	{
		// Resumes the frozen animator about 0.01 seconds after the sprite is set.
		yield return new WaitForSeconds(0.01f);
		Animator animator = StoryImg.GetComponent<Animator>() as Animator;
		animator.speed = 1;
	}

	private void ErrProgress()
	{
		//見つからなかった
	}
	
	void Start () {
	}

	void Update () {
	}
}
