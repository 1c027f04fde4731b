/*
 * Lists a user's presents and claims them, either one by id or all at once. Each public method
 * builds a form, stores the endpoint in the shared url field and starts a coroutine that reads it.
 * A claim replaces Me.instance's user data with the first user in the reply and may queue story
 * talk data in GaoTalkPushWrap. It then waits one second and calls back with success and a null
 * TPrezents. Listing returns the parsed TPrezents object.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class TPrezentAPI : MonoBehaviour
	{
		public delegate void CallBackObject (bool isSuccess, TPrezents prezents);


			
		/// <summary>
		/// Shared by every request method. It is set just before each coroutine starts and read
		/// when that coroutine builds its request.
		/// </summary>
		string url;

		public void receive (string present_id, string eventMasterId, TPrezentAPI.CallBackObject callback)
		{
			WWWForm form = new WWWForm ();		
			form.AddField ("uuid", Me.instance.getUuId ());
			form.AddField ("present_id", present_id);
			form.AddField ("receive", "1");
			form.AddField ("event_master_id", eventMasterId);
			url = "https://app-server.example/api/16/t_prezent.php";
			StartCoroutine (RequestReceiveProgres (form, callback));
		}
		
		public void receiveAll (string eventMasterId, TPrezentAPI.CallBackObject callback)
		{
			WWWForm form = new WWWForm ();		
			form.AddField ("uuid", Me.instance.getUuId ());
			form.AddField ("receive_all", "1");
			form.AddField ("event_master_id", eventMasterId);
			url = "https://app-server.example/api/16/t_prezent.php";
			StartCoroutine (RequestReceiveProgres (form, callback));
		}
		
		/// <summary>
		/// Serves both receive and receiveAll; only the form fields tell the server which kind of
		/// claim is being made.
		/// </summary>
		IEnumerator RequestReceiveProgres (WWWForm form, TPrezentAPI.CallBackObject callback)
		{
			WWW www = new WWW (url, form);
			yield return www;	
			
			if (www.error == null) {	
				
				Debug.Log (www.text);
				
				Debug.Log (www.url);
				ReceivePresent receivePresent = JsonMapper.ToObject<ReceivePresent>(www.text);
	
				Me.instance.setByJson(receivePresent.t_user[0]);
				
				// Unlike the episode read path, this clears only isEmpty and leaves isShowing
				// unchanged.
				if(receivePresent.push_story_talk_data!=null && receivePresent.push_story_talk_data.Length>0){
					GaoTalkPushWrap.push_story_talk_data=receivePresent.push_story_talk_data;
					GaoTalkPushWrap.isEmpty=false;
				}
				
				// The callback fires one second after the reply has been applied, and always with
				// a null presents object.
				yield return new WaitForSeconds(1f);
				callback (true, null);
				
			} else {
				
				Debug.Log ("ERROR :: " + www + " URL: " + www.url);
				Debug.Log ("ERROR :: " + www.error);
				callback (false, null);
			}
		}
		
		/// <summary>
		/// Shape of a claim reply; JSON keys are matched to these field names.
		/// </summary>
		private class ReceivePresent{
			public TUser[] t_user;
			public TEpisodeTalkGroup[] push_story_talk_data;
		}
		
		public void RequestAll (TPrezentAPI.CallBackObject callback)
		{
			WWWForm form = new WWWForm ();		
			form.AddField ("uuid", Me.instance.getUuId ());
			url = "https://app-server.example/api/16/t_prezent.php";
			StartCoroutine (RequestProgres (form, callback));
		}

		IEnumerator RequestProgres (WWWForm form, TPrezentAPI.CallBackObject callback)
		{
			WWW www = new WWW (url, form);
			yield return www;	
			
			if (www.error == null) {	
				
				Debug.Log (www.text);
				
				Debug.Log (www.url);
				
				TPrezents objects = JsonMapper.ToObject<TPrezents>(www.text);
				
				callback (true, objects);
				
			} else {
				
				Debug.Log ("ERROR :: " + www + " URL: " + www.url);
				Debug.Log ("ERROR :: " + www.error);
				callback (false, null);
			}
		}
	}
}
