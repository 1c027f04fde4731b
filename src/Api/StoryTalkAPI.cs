/*
 * Requests story talk groups from story_talk.php by posting the user's uuid plus optional flags,
 * running each request as a coroutine on this component. The reply is parsed as an array of
 * TEpisodeTalkGroup and passed to the callback. Timeouts and errors show the network error dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
namespace Api
{
	public class StoryTalkAPI : MonoBehaviour {
		public delegate void CallBack(bool isSuccess);
		public delegate void CallBackObjects(bool isSuccess,TEpisodeTalkGroup[] objects);

		public const float TIME_OUT_SEC = 20.0f;

		public void RequestAll(CallBackObjects  callback)
		{
			WWWForm bodyForm = new WWWForm ();
			bodyForm.AddField ("uuid",Me.instance.getUuId());
			StartCoroutine (RequesProgress (bodyForm,callback));
		}
		public void RequestFirstTalk(CallBackObjects  callback)
		{
			WWWForm bodyForm = new WWWForm ();
			bodyForm.AddField ("uuid",Me.instance.getUuId());
			bodyForm.AddField ("first_talk",1);
			// The first-talk request always asks for episode talk id 1.
			bodyForm.AddField ("episode_talk_id",1);
			StartCoroutine (RequesProgress (bodyForm,callback));
		}
		public void RequestRead(string episodeTalkId,CallBackObjects  callback)
		{
			WWWForm bodyForm = new WWWForm ();
			bodyForm.AddField ("uuid",Me.instance.getUuId());
			bodyForm.AddField ("read",1);
			bodyForm.AddField ("episode_talk_id",episodeTalkId);
			StartCoroutine (RequesProgress (bodyForm,callback));
		}
		IEnumerator RequesProgress(WWWForm form,CallBackObjects  callback)
		{
			WWW www = new WWW(HttpHost.API_BASE +"story_talk.php",form);
			float requestTime = Time.time;
			while(!www.isDone)
			{
				if(Time.time - requestTime < TIME_OUT_SEC)
				{
					yield return null;
				} else {
					ErrProgress ();
					// Breaking here does not cancel the request: the next line keeps waiting for
					// it, and its result still reaches the callback.
					break;
				}
			}
			yield return www;
			if (www.error == null)
			{
				Debug.Log ("StoryTalkAPI: " + www.text);
				TEpisodeTalkGroup[] tEpisodeTalkGroup=JsonMapper.ToObject<TEpisodeTalkGroup[]> (www.text);

				callback (true,tEpisodeTalkGroup);
			}
			else
			{
				// Shows the error dialog, then reports failure with a null array.
				ErrProgress ();
				Debug.Log ("RequestNewsProgress: " + www.text); 
				Debug.Log ("RequestNewsProgress: " + www + " URL: " + www.url);
				callback (false,null);
			}
		}
		private void ErrProgress(){
			PopupManager.instance.ShowNetWorkErrDialog ();
		}
	}
}
