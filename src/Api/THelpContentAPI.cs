/*
 * Downloads help content entries for a user. RequestAll stores the endpoint in the url field and
 * then starts the coroutine, which reads that field to post the uuid form. The callback gets the
 * parsed THelpContent array, or null on a network error.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class THelpContentAPI :MonoBehaviour{
		public delegate void CallBackObject(bool isSuccess,THelpContent[] episode);
		public void RequestAll(Me me,THelpContentAPI.CallBackObject callback) 
		{

			WWWForm form = new WWWForm ();		

			form.AddField("uuid",me.getUuId());
			url="https://app-server.example/api/16/t_help_content.php";
			StartCoroutine(RequestProgres(form,callback));
		}
		/// <summary>
		/// Written by RequestAll and read by RequestProgres when it builds the request, so it must
		/// be assigned before the coroutine starts.
		/// </summary>
		string url;

		IEnumerator RequestProgres(WWWForm form,THelpContentAPI.CallBackObject callback)
		{
			WWW www = new WWW(url,form);
			yield return www;	
			
			if (www.error == null) {	
				
				Debug.Log(www.text);
				Debug.Log(www.url);
				
				THelpContent[] objects=  JsonMapper.ToObject<THelpContent[]>(www.text);
				
				callback(true,objects);
					
			} else {
				
				Debug.Log("ERROR :: " + www+" URL: "+www.url);
				Debug.Log("ERROR :: " + www.error);
				callback(false,null);
			}
		}
	}
}
