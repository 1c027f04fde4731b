/*
 * Asks the server for the current user's items of one kind. The three public methods differ only
 * in the flag field they add to the uuid form: candy, event_candy or have_stamp, each set to "1".
 * All of them share one coroutine, which posts to the item endpoint and returns the parsed TItem
 * array, or null if the request failed.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class TItemAPI : MonoBehaviour
	{

		public void RequestCandyData (TItemAPI.CallBackObjects callback)
		{ 
				WWWForm form = new WWWForm ();
				form.AddField ("uuid", Me.instance.getUuId ());
				form.AddField ("candy", "1");
				StartCoroutine (RequesProgress (form, callback));
		}

		public void RequestEventCandyData (TItemAPI.CallBackObjects callback)
		{ 
				WWWForm form = new WWWForm ();
				form.AddField ("uuid", Me.instance.getUuId ());
				form.AddField ("event_candy", "1");
				StartCoroutine (RequesProgress (form, callback));
		}

		public void RequestHaveStampData (TItemAPI.CallBackObjects callback)
		{ 
				WWWForm form = new WWWForm ();
				form.AddField ("uuid", Me.instance.getUuId ());
				form.AddField ("have_stamp", "1");
				StartCoroutine (RequesProgress (form, callback));
		}
		
		/// <summary>
		/// Spans several frames: yield return www suspends until the download finishes. A null
		/// error string is the only success test, and the body is then read as a JSON array of
		/// TItem.
		/// </summary>
		IEnumerator RequesProgress (WWWForm form, TItemAPI.CallBackObjects callback)
		{
				string url = "https://app-server.example/api/16/t_item.php";
				WWW www = new WWW (url, form);
				yield return www;	
			
				if (www.error == null) {	
						Debug.Log (www.text);
						TItem[] objects = JsonMapper.ToObject<TItem[]>(www.text);
						callback (true, objects);
				} else {
						Debug.Log ("RequestProductsProgress: " + www + " URL: " + www.url);
						callback (false, null);
				}
		}
		
		public delegate void CallBackObjects (bool isSuccess,TItem[] items);
	}
}
