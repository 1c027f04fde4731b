/*
 * Fetches TLoadingDescription records for the current user. GetLoadingDescription posts
 * Me.instance's uuid through a coroutine and passes the parsed array to the callback, or null on
 * failure.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class TLoadingDescriptionAPI:MonoBehaviour
	{
		public delegate void CallBack(bool isSuccess);
		public delegate void CallBackObjects(bool isSuccess,TLoadingDescription[] lds);
		
		public void GetLoadingDescription (TLoadingDescriptionAPI.CallBackObjects callback)
		{ 
				WWWForm form = new WWWForm ();
				form.AddField ("uuid", Me.instance.getUuId ());
				StartCoroutine (RequestProgress (form, callback));
		}
		
		IEnumerator RequestProgress (WWWForm form, TLoadingDescriptionAPI.CallBackObjects callback)
		{
			string url = "https://app-server.example/api/16/t_loading_description.php";
			WWW www = new WWW (url, form);
			yield return www;
		
			if (www.error == null) {	
				Debug.Log (www.text);
				TLoadingDescription[] objects = JsonMapper.ToObject<TLoadingDescription[]>(www.text);
				callback (true, objects);
			} else {
				// Nothing is logged on this path; the callback simply receives false and null.
				callback (false, null);
			}
		}
	}
}
