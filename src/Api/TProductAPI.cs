/*
 * Fetches TProduct records for the current user. RequestAll sets the url field and starts a
 * coroutine that posts Me.instance's uuid to it. The parsed array, or null on failure, goes to the
 * callback.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class TProductAPI : MonoBehaviour
	{

		/// <summary>
		/// Set by RequestAll just before RequestProgres reads it to build the request.
		/// </summary>
		string url;

		public delegate void CallBackObject (bool isSuccess, TProduct[] episode);
		
		public void RequestAll (TProductAPI.CallBackObject callback)
		{
			WWWForm form = new WWWForm ();		
			form.AddField ("uuid", Me.instance.getUuId ());
			url = "https://app-server.example/api/16/t_product.php";
			StartCoroutine (RequestProgres (form, callback));
		}
		
		IEnumerator RequestProgres (WWWForm form, TProductAPI.CallBackObject callback)
		{
			WWW www = new WWW (url, form);
			yield return www;	
			
			if (www.error == null) {	
				
				Debug.Log (www.text);
				
				
				TProduct[] objects = JsonMapper.ToObject<TProduct[]>(www.text);
				
				callback (true, objects);
				
			} else {
				
				Debug.Log ("ERROR :: " + www + " URL: " + www.url);
				Debug.Log ("ERROR :: " + www.error);
				callback (false, null);
			}
		}
	}
}
