/*
 * Talks to one news endpoint in two ways. RequestAll posts the uuid and returns the parsed TNews
 * array. RequestReaded additionally posts a news_id and only logs the reply. Both read the uuid
 * from the Me argument they are given rather than from Me.instance.
 */
using UnityEngine;
using System.Collections;
using Api;
namespace Api
{
	public class TNewsAPI:MonoBehaviour{
		public delegate void CallBack(bool isSuccess);
		public delegate void CallBackTNews(bool isSuccess,TNews[] news);
		
		public void RequestAll(Me me,TNewsAPI.CallBackTNews callback) 
		{
			StartCoroutine(RequestNewsProgress(me,callback));
		}
		
		public void RequestReaded(Me me,string news_id,TNewsAPI.CallBackTNews callback) 
		{
			StartCoroutine(RequestReadedProgress(me,news_id,callback));
		}
		
		IEnumerator RequestReadedProgress(Me me,string news_id,TNewsAPI.CallBackTNews callback)
		{		
			WWWForm form = new WWWForm ();		
			form.AddField("uuid",me.getUuId());
			// The added news_id is the only form difference between this request and the list
			// request sent to the same script.
			form.AddField("news_id",news_id);
			string url = "https://app-server.example/api/16/t_news.php";
			WWW www = new WWW(url,form);
			yield return www;	
			
			if (www.error == null) {	
				Debug.Log ("TNewsAPI: " + www.text);
			} else {
				Debug.Log ("RequestNewsProgress: " + www.text);
				Debug.Log ("RequestNewsProgress: " + www + " URL: " + www.url);
			}
		}
		
		IEnumerator RequestNewsProgress(Me me,TNewsAPI.CallBackTNews callback)
		{		
			WWWForm form = new WWWForm ();		
			form.AddField("uuid",me.getUuId());
			string url = "https://app-server.example/api/16/t_news.php";
			WWW www = new WWW(url,form);
			yield return www;	
			
			if (www.error == null) {	
				Debug.Log ("TNewsAPI: " + www.text);
				// The reply must be a JSON array; each element is mapped onto a TNews by field
				// name.
				TNews[] news=LitJson.JsonMapper.ToObject<TNews[]>(www.text);
				callback(true,news);
			} else {
				Debug.Log ("RequestNewsProgress: " + www.text);
				Debug.Log ("RequestNewsProgress: " + www + " URL: " + www.url);
				// Callers must handle a null array whenever isSuccess is false.
				callback(false,null);
			}
		}
	}
}
