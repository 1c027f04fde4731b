/*
 * Sends two kinds of episode action to the server: spending tickets on an episode and marking an
 * episode read. Each public method builds a form from Me.instance's uuid plus its own fields, then
 * starts a coroutine. Both coroutines post to the same endpoint and replace Me.instance's user
 * data with the first user record in the reply before reporting success. The read path may also
 * queue story talk data in the static GaoTalkPushWrap.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;

namespace Api
{
	public class TEpisodeAPI:MonoBehaviour{
		public delegate void CallBack(bool isSuccess);
		
		/// <summary>
		/// Posted as the value of the readed field, so the server always receives the string "1".
		/// </summary>
		private string PROPATY_READED="1";
		
		public void ConsumeTicket(string episode_id,string consumeTicket,TEpisodeAPI.CallBack callback) 
		{
			WWWForm form = new WWWForm ();		
			form.AddField("uuid",Me.instance.getUuId());
			form.AddField("episode_id",episode_id);
			form.AddField("consume_ticket",consumeTicket);
			StartCoroutine(RequestProgress(form,callback));
		}
		
		public void Readed(string episode_id,string still_file_name,TEpisodeAPI.CallBack callback) 
		{
			WWWForm form = new WWWForm ();		
			form.AddField("uuid",Me.instance.getUuId());
			form.AddField("episode_id",episode_id);
			form.AddField("still_file_name",still_file_name);
			form.AddField("readed",PROPATY_READED);
			StartCoroutine(RequestReaddedProgress(form,callback));
		}
		
		IEnumerator RequestProgress(WWWForm form,TEpisodeAPI.CallBack callback)
		{
			string url = "https://app-server.example/api/16/t_episode.php";
			WWW www = new WWW(url,form);
			yield return www;	
			
			if (www.error == null) {	
				Debug.Log(www.text);
				
				// The ticket reply is a JSON array of users. Element 0 is applied to Me.instance
				// before callback(true), so listeners already see the updated values.
				TUser[] tUser=  JsonMapper.ToObject<TUser[]>(www.text);
				
				Me.instance.setByJson(tUser[0]);
				
				callback(true);
					
			} else {
				Debug.Log("RequestProductsProgress: " + www + " URL: " + www.url);
				callback(false);
			}
		}
		
		IEnumerator RequestReaddedProgress(WWWForm form,TEpisodeAPI.CallBack callback)
		{
			string url = "https://app-server.example/api/16/t_episode.php";
			WWW www = new WWW(url,form);
			yield return www;	
			
			if (www.error == null) {	
				Debug.Log(www.text);
				
				ReadedData readedData	=  JsonMapper.ToObject<ReadedData>(www.text);
				
				Me.instance.setByJson(readedData.t_user[0]);
				
				// Push data is stored only when the array is present and non-empty, so anything
				// already queued in GaoTalkPushWrap stays otherwise. When it is stored, isEmpty is
				// set false and isShowing true.
				if(readedData.push_story_talk_data!=null && readedData.push_story_talk_data.Length>0){
					GaoTalkPushWrap.push_story_talk_data=readedData.push_story_talk_data;
					GaoTalkPushWrap.isEmpty=false;
					GaoTalkPushWrap.isShowing=true;
				}
				
				callback(true);
					
			} else {
				Debug.Log("RequestProductsProgress: " + www + " URL: " + www.url);
				callback(false);
			}
		}
		
		/// <summary>
		/// Shape of the read reply. The JSON keys t_user and push_story_talk_data are matched to
		/// these field names.
		/// </summary>
		private class ReadedData
		{
			public TUser[] t_user;
			public TEpisodeTalkGroup[] push_story_talk_data;
		}
	}
}
