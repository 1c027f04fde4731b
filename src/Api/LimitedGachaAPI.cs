/*
 * Fetches limited-gacha settings and performs a limited-gacha draw by posting forms to
 * limited_gacha.php, running each request as a coroutine on this component. Both coroutines poll
 * the request each frame against a 20-second limit, parse the JSON reply with LitJson and pass the
 * result to the caller's callback. The draw path also updates the local user from the reply.
 * Network failures show the shared network error dialog through ErrProgress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.UI;
namespace Api
{
	public class LimitedGachaAPI : MonoBehaviour {
		public delegate void CallBack(bool isSuccess);
		public delegate void CallBackObjects(bool isSuccess,TItem[] items);
		public delegate void CallBackObjectsSetting(bool isSuccess,TLimitedGacha[] gacha,TItem[] items,TLimitedGachaSample[] gachaSamples);

		/// <summary>
		/// Measured with Time.time, which follows Time.timeScale, so a paused game also pauses the
		/// countdown.
		/// </summary>
		public const float TIME_OUT_SEC = 20.0f;

		//setting
		public void RequestSetting(CallBackObjectsSetting  callback)
		{
			WWWForm bodyForm = new WWWForm ();
			bodyForm.AddField ("uuid",Me.instance.getUuId());
			bodyForm.AddField ("setting","1");
			StartCoroutine (RequesProgressSetting (bodyForm,callback));
		}
		IEnumerator RequesProgressSetting(WWWForm form,CallBackObjectsSetting  callback)
		{
			WWW www = new WWW(HttpHost.API_BASE +"limited_gacha.php",form);
			float requestTime = Time.time;
			while(!www.isDone)
			{
				if(Time.time - requestTime < TIME_OUT_SEC)
				{
					Debug.Log("wait");
					yield return null;
				} else {
					Debug.Log("eee");
					ErrProgress ();
					break;
				}
			}
			// After a timeout the loop only breaks, so this line still waits for the request, and
			// the outcome is then reported through the normal success or error branch.
			yield return www;
			if (www.error == null)
			{
				Debug.Log ("LimitedGachaAPI: " + www.text);
				LimitedGachaSetting  gachaSetting=JsonMapper.ToObject<LimitedGachaSetting> (www.text);
				callback (true,gachaSetting.t_limited_gacha,gachaSetting.t_item,gachaSetting.t_limited_gacha_sample);

			}
			else
			{
				ErrProgress ();
				Debug.Log ("RequestNewsProgress: " + www.text); 
				Debug.Log ("RequestNewsProgress: " + www + " URL: " + www.url);
				callback (false,null,null,null);
			}
		}



		//draw
		public void RequestDraw(string limit,CallBackObjects  callback)
		{
			WWWForm bodyForm = new WWWForm ();
			bodyForm.AddField ("uuid",Me.instance.getUuId());
			bodyForm.AddField ("draw","1");
			bodyForm.AddField ("limit",limit);
			StartCoroutine (RequesProgress (bodyForm,callback));
		}
		IEnumerator RequesProgress(WWWForm form,CallBackObjects  callback)
		{
			WWW www = new WWW(HttpHost.API_BASE +"limited_gacha.php",form);
			float requestTime = Time.time;
			while(!www.isDone)
			{
				if(Time.time - requestTime < TIME_OUT_SEC)
				{
					Debug.Log("wait");
					yield return null;
				} else {
					Debug.Log("eee");
					ErrProgress ();
					// On timeout the draw path disposes the request and reports failure at once,
					// without waiting any longer.
					www.Dispose ();
					callback (false,null);
					yield break;
				}
			}
			yield return www;
			if (www.error == null)
			{
				Debug.Log ("LimitedGachaAPI: " + www.text);
				LimitedGachaDraw  limitedGachaDraw=JsonMapper.ToObject<LimitedGachaDraw> (www.text);
				// Copies the first user row of the reply into Me before the callback runs, so the
				// callback already sees the updated user data.
				Me.instance.setByJson(limitedGachaDraw.t_user[0]);
				callback (true,limitedGachaDraw.t_item);
			}
			else
			{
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
