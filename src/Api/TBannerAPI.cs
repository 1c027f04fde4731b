/*
 * Fetches the banner list for a user and hands the parsed array to a callback. RequestAll starts a
 * coroutine that posts the given Me's uuid and waits for the reply. It then reports success with
 * the banners, or failure with null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson; 

namespace Api
{
	public class TBannerAPI:MonoBehaviour{
		public delegate void CallBack(bool isSuccess);
		public delegate void CallBackObjects(bool isSuccess,TBanner[] banners);
	
		public void RequestAll(Me me,TBannerAPI.CallBackObjects callback) 
		{
			StartCoroutine(RequestBannerProgress(me,callback));
		}
		
		IEnumerator RequestBannerProgress(Me me,TBannerAPI.CallBackObjects callback)
		{		
			WWWForm form = new WWWForm ();		
			form.AddField("uuid",me.getUuId());
			string url = "https://app-server.example/api/16/t_banner.php";
			WWW www = new WWW(url,form);
			yield return www;	
			
			if (www.error == null) {	
				Debug.Log ("TBannerAPI: " + www.text);
				// The body must be a JSON array; JsonMapper maps each element onto a TBanner by
				// field name.
				TBanner[] banners = JsonMapper.ToObject<TBanner[]>(www.text);
				callback(true,banners);
			} else {
				Debug.Log ("TBannerAPI: " + www.error);
				Debug.Log ("TBannerAPI: " + www.url);
				callback(false,null);
			}
		}
	
	}
}
