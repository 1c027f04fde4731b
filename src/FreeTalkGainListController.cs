using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FreeTalkGainListController : MonoBehaviour {

	public static FreeTalkGainListController Instance;
	public GameObject LoversPointStandard;
	public GameObject LoversPointAvatarBonus;
	public GameObject LoversPointEvent;
	public GameObject LoversPointNewKeyword; 
	public GameObject LoversPointDailyKeyword;
	public GameObject LoversPointKeyword;
	public GameObject LoversPointEventAvatarBonus;
	public GameObject GemEvent;
	public GameObject GemEventNewKeyword;
	public GameObject GemEventDailyKeyword;
	public GameObject GemEventKeyword;
	public GameObject GemEventAvatarBonus;
	private List<Coroutine> CoroutineList;

	private void Awake()
	{
		if(Instance == null)
		{
			Instance = this;
			Init();
		}
	}

	public void Init()
	{
		CoroutineList = new List<Coroutine>();
	}

	public void HideAll(){
		if(CoroutineList.Count > 0){
			for(int i = 0; i < CoroutineList.Count; i++){
				StopCoroutine(CoroutineList[i]);
			}
			Init();
		}
		foreach(Transform obj in gameObject.transform){
			obj.gameObject.SetActive(false);
			obj.GetComponent<CanvasGroup>().alpha = 0;
		}
	}

	/// <summary>
	/// ラブリィポイントの獲得枠を呼び出す
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void ShowLoversPointStandard(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			LoversPointStandard.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(LoversPointStandard));
		}
	}

	public void ShowLoversPointAvatarBonus(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			LoversPointAvatarBonus.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(LoversPointAvatarBonus));
		}
	}

	public void ShowLoversPointEvent(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			LoversPointEvent.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(LoversPointEvent));
		}
	}

	public void ShowLoversPointNewKeyword(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			LoversPointNewKeyword.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(LoversPointNewKeyword));
		}
	}

	public void ShowLoversPointDailyKeyword(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			LoversPointDailyKeyword.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(LoversPointDailyKeyword));
		}
	}

	public void ShowLoversPointKeyword(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			LoversPointKeyword.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(LoversPointKeyword));
		}
	}

	public void ShowLoversPointEventAvatarBonus(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			LoversPointEventAvatarBonus.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(LoversPointEventAvatarBonus));
		}
	}

	/// <summary>
	/// ジェム獲得枠を呼び出す
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void ShowGemEvent(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			GemEvent.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(GemEvent));
		}
	}

	public void ShowGemEventNewKeyword(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			GemEventNewKeyword.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(GemEventNewKeyword));
		}
	}

	public void ShowGemEventDailyKeyword(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			GemEventDailyKeyword.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(GemEventDailyKeyword));
		}
	}

	public void ShowGemEventKeyword(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			GemEventKeyword.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(GemEventKeyword));
		}
	}

	public void ShowGemEventAvatarBonus(int amount)
	{
		if(gameObject.activeInHierarchy)
		{
			GemEventAvatarBonus.transform.FindChild("Amount").GetComponent<Text>().text = "+" + amount;
			StartCoroutine(ShowList(GemEventAvatarBonus));
		}
	}

	IEnumerator ShowList(GameObject list)
	{
		list.SetActive(true);
		CoroutineList.Add(StartCoroutine(DoLerpAlphaScale(
			list.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.5f,
			() => {
				CoroutineList.Add(StartCoroutine(HideList(list)));
			}
			)));
		yield return null;
	}

	IEnumerator HideList(GameObject list)
	{
		yield return new WaitForSeconds(3f);
		CoroutineList.Add(StartCoroutine(DoLerpAlphaScale(
			list.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.5f,
			() => {
				list.SetActive(false);
			}
			)));
	}

	public delegate void Action();

	public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback)
	{
		float timer = 0;
		c.gameObject.SetActive(true);
		c.alpha = fromAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);

		while(timer <= time)
		{
			timer += Time.deltaTime;	
			c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
			c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
			yield return null;
		}
		c.alpha = toAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);
		if(callback != null)
		{
			callback();
		}
	}
}
