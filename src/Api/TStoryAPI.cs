/*
 * Fetches story data either for a whole episode or for a range of story ids. Both public methods
 * feed one coroutine with Me.instance's uuid and pass string.Empty for the fields they do not use.
 * The coroutine leaves empty fields out of the form and returns the parsed Storys object.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class TStoryAPI :MonoBehaviour{
		public delegate void CallBack(bool isSuccess,Storys storys);
		
		public void RequestAll(string episode_id,TStoryAPI.CallBack callback) 
		{
			
			// Only episode_id is filled in, so the request asks for the episode rather than a
			// story range.
			StartCoroutine(RequestProgress(Me.instance.getUuId(),episode_id,string.Empty,string.Empty,callback));
		}
		
		public void RequestStillStory(string start_story_id,string end_story_id,TStoryAPI.CallBack callback) 
		{
			StartCoroutine(RequestProgress(Me.instance.getUuId(),string.Empty,start_story_id,end_story_id,callback));
		}
		
		IEnumerator RequestProgress(string uuId,string episode_id,string start_story_id,string end_story_id,TStoryAPI.CallBack callback)
		{
			WWWForm form = new WWWForm ();	
			// For example, RequestStillStory("5", "9", cb) sends uuid, start_story_id=5 and
			// end_story_id=9, with no episode_id.
			if(uuId!=string.Empty)form.AddField("uuid",uuId);
			if(episode_id!=string.Empty)form.AddField("episode_id",episode_id);
			if(start_story_id!=string.Empty)form.AddField("start_story_id",start_story_id);
			if(end_story_id!=string.Empty)form.AddField("end_story_id",end_story_id);
			string url = "https://app-server.example/api/16/t_story.php";
			WWW www = new WWW(url,form);
			yield return www;	
						
			if (www.error == null) {	
				Debug.Log(www.text);
				
				Storys storys=JsonMapper.ToObject<Storys>(www.text);
				
				
				callback(true,storys);
					
			} else {
				// Failure is not logged; the callback gets false and null.
				callback(false,null);
			}
		}
	}
}
