/*
 * Fetches TStill records for one character. RequestAll starts a coroutine that posts the given
 * Me's uuid and the character id. The callback receives the parsed array, or null after the
 * failure has been logged.
 */
using UnityEngine;
using System.Collections;
namespace Api
{
	public class TStillAPI:MonoBehaviour{
		public delegate void CallBack(bool isSuccess);
		public delegate void CallBackObjects(bool isSuccess,TStill[] stills);
		
		public void RequestAll(Me me,string characterId,TStillAPI.CallBackObjects callback) 
		{
			StartCoroutine(RequestNewsProgress(me,characterId,callback));
		}
	
		IEnumerator RequestNewsProgress(Me me,string characterId,TStillAPI.CallBackObjects callback)
		{		
			WWWForm form = new WWWForm ();		
			form.AddField("uuid",me.getUuId());
			// Together with the uuid, the character id is the only filter sent to the server.
			form.AddField("character_id",characterId);
			string url = "https://app-server.example/api/16/t_still.php";
			WWW www = new WWW(url,form);
			yield return www;	
			
			if (www.error == null) {	
				Debug.Log ("TStillAPI: " + www.text);
				// The reply must be a JSON array; each element maps onto a TStill by field name.
				TStill[] stills=LitJson.JsonMapper.ToObject<TStill[]>(www.text);
				callback(true,stills);
			} else {
				Debug.Log ("RequestNewsProgress: " + www.text);
				Debug.Log ("RequestNewsProgress: " + www + " URL: " + www.url);
				callback(false,null);
			}
		}
	
	}
}
