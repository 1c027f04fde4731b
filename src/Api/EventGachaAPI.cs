using UnityEngine;
using System.Collections;
using LitJson;
namespace Api
{
	/// <summary>
	/// Sends event gacha requests to event_gacha.php and turns the JSON replies into data for the
	/// caller; each request runs as a coroutine on this component.
	/// </summary>
	public class EventGachaAPI : MonoBehaviour {
		public delegate void CallBackObjects(bool isSuccess,TEventItem[] items);
		public delegate void CallBackObjectsSetting(bool isSuccess,TEventGacha[] gacha,TEventItem[] items,TEventGachaSample[] gachaSamples);

		public const float TIME_OUT_SEC = 20.0f;

		/// <summary>
		/// Shape of a setting reply; field names must match its JSON keys.
		/// </summary>
		private class EventGachaSetting {
			public TEventGacha[] t_event_gacha;
			public TEventItem[] t_event_item;
			public TEventGachaSample[] t_event_gacha_sample;
		}

		//setting
		public void RequestSetting(CallBackObjectsSetting  callback)
		{
			WWWForm bodyForm = new WWWForm ();
			bodyForm.AddField ("uuid",Me.instance.getUuId());
			bodyForm.AddField ("setting","1");
			StartCoroutine (RequesProgressSetting (bodyForm,callback));
		}
		/// <summary>
		/// Polls once per frame until the request finishes or TIME_OUT_SEC (20 s of Time.time) has
		/// passed since it started. A timeout shows the network error dialog, which restarts the game,
		/// so the answer is no longer awaited.
		/// </summary>
		IEnumerator RequesProgressSetting(WWWForm form,CallBackObjectsSetting  callback)
		{
			WWW www = new WWW("https://game.example/api/16/event_gacha.php",form);
			float requestTime = Time.time;
			while(!www.isDone)
			{
				if(Time.time - requestTime < TIME_OUT_SEC)
				{
					yield return null;
				} else {
					ErrProgress ();
					yield break;
				}
			}
			yield return www;
			// On success the whole reply is mapped to EventGachaSetting, and its three arrays go to
			// the callback in that order.
			if (www.error == null)
			{
				Debug.Log ("EventGachaAPI: " + www.text);
				EventGachaSetting  gachaSetting=JsonMapper.ToObject<EventGachaSetting> (www.text);
				callback (true,gachaSetting.t_event_gacha,gachaSetting.t_event_item,gachaSetting.t_event_gacha_sample);
			}
			else
			{
				// A failed request shows the error dialog and also reports false with all three
				// arrays null.
				ErrProgress ();
				Debug.Log ("RequesProgressSetting: " + www.text);
				Debug.Log ("RequesProgressSetting: " + www + " URL: " + www.url);
				callback (false,null,null,null);
			}
		}

		//draw
		public void RequestDraw(string limit,CallBackObjects  callback)
		{
			WWWForm bodyForm = new WWWForm ();
			bodyForm.AddField ("uuid",Me.instance.getUuId());
			// The draw flag tells the server this is a draw rather than a setting request; limit
			// ("1" or "5") is passed through as given.
			bodyForm.AddField ("draw","1");
			bodyForm.AddField ("limit",limit);
			StartCoroutine (RequesProgress (bodyForm,callback));
		}
		IEnumerator RequesProgress(WWWForm form,CallBackObjects  callback)
		{
			WWW www = new WWW("https://game.example/api/16/event_gacha.php",form);
			float requestTime = Time.time;
			while(!www.isDone)
			{
				if(Time.time - requestTime < TIME_OUT_SEC)
				{
					yield return null;
				} else {
					ErrProgress ();
					yield break;
				}
			}
			yield return www;
			if (www.error == null)
			{
				Debug.Log ("EventGachaAPI: " + www.text);
				EventGachaDraw  eventGachaDraw=JsonMapper.ToObject<EventGachaDraw> (www.text);
				// The player's state (coins, candy) is refreshed from the first t_user entry before
				// the callback runs, so the callback sees updated values.
				Me.instance.setByJson(eventGachaDraw.t_user[0]);
				callback (true,eventGachaDraw.t_event_item);
			}
			else
			{
				// A failed draw only logs and reports false, with no error dialog.
				Debug.Log ("RequesProgress: " + www.text);
				Debug.Log ("RequesProgress: " + www + " URL: " + www.url);
				callback (false,null);
			}
		}

		private void ErrProgress(){
			PopupManager.instance.ShowNetWorkErrDialog ();
		}
	}
}
