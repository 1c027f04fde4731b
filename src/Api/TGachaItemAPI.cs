/*
 * Posts the user's uuid and a character id to the gacha item endpoint and parses the reply as a
 * JSON array of TGachaItem. RequestAll only starts the coroutine; the callback receives true and
 * the array, or false and null when WWW reports an error.
 */
using UnityEngine;
using System.Collections;
using LitJson;

namespace Api{
public class TGachaItemAPI : MonoBehaviour {
	public delegate void CallBack(bool isSuccess);
	public delegate void CallBackObjects(bool isSuccess, TGachaItem[] data);
	
	public void RequestAll(Me me, string characterId, CallBackObjects callback)
	{
		StartCoroutine(RequestNewsProgress(me, characterId, callback));
	}
	
	private IEnumerator RequestNewsProgress(Me me, string characterId, CallBackObjects callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("uuid", me.getUuId());
        form.AddField("character_id", characterId);
		WWW www = new WWW("http://game.example/api/6/t_gacha_item.php", form);
		yield return www;
		
		if(www.error == null)
		{
			Debug.Log("API: " + www.text);
			
			TGachaItem[] news = JsonMapper.ToObject<TGachaItem[]>(www.text);
			
			callback(true, news);

		} 
		else
		{
			Debug.Log("RequestNewsProgress: " + www.text);
			Debug.Log("RequestNewsProgress: " + www + " URL: " + www.url);
			callback(false, null);
		}
	}
}
}
