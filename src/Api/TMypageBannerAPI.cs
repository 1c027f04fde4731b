/*
 * Fetches TMypageBanner records for the current user. RequestAll posts Me.instance's uuid from a
 * coroutine and hands the parsed array, or null after a failed request, to the callback.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class TMypageBannerAPI :MonoBehaviour{
		public delegate void CallBack(bool isSuccess);
		public delegate void CallBackObjects(bool isSuccess,TMypageBanner[] banners);
		
		public void RequestAll( TMypageBannerAPI.CallBackObjects callback) 
		{
			WWWForm form = new WWWForm ();		
			form.AddField("uuid",Me.instance.getUuId());
			StartCoroutine(RequestProgress(form,callback));
		}

		IEnumerator RequestProgress(WWWForm form,TMypageBannerAPI.CallBackObjects callback)
		{
			string url = "https://app-server.example/api/16/t_mypage_banner.php";
			WWW www = new WWW(url,form);
			yield return www;
			
			if (www.error == null) {	
				Debug.Log(www.text);
				TMypageBanner[] objects=  JsonMapper.ToObject<TMypageBanner[]>(www.text);
				callback(true,objects);
			} else {
				// Failure is not logged; only the callback reports it.
				callback(false,null);
			}
		}
	}
}
