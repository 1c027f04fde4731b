/*
 * Talks to the gacha endpoint in two modes, selected by form flags. The setting request returns
 * gacha definitions, items and samples. The draw request returns the won items and an updated user
 * record, which is stored in Me.instance. Both coroutines poll each frame and show the network
 * error dialog once TIME_OUT_SEC passes, then wait on the request and report through their
 * callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Api {
	public class GachaAPI : MonoBehaviour {
		public delegate void CallBack(bool isSuccess);
		public delegate void CallBackObjects (bool isSuccess, TItem[] items);
		public delegate void CallBackObjectsSetting(bool isSuccess, TGacha[] gacha, TItem[] items, TGachaSample[] gachaSamples);

		/// <summary>
		/// Measured against Time.time, so it counts scaled game time.
		/// </summary>
		public const float TIME_OUT_SEC = 20f;

		public void RequestSetting(CallBackObjectsSetting callback) {
			WWWForm form = new WWWForm();

			form.AddField("uuid", Me.instance.getUuId());
			form.AddField("setting", "1");

			StartCoroutine(RequesProgressSetting(form, callback));
		}

		/// <summary>
		/// Passes limit through unchanged as the form's limit field.
		/// </summary>
		public void RequestDraw(string limit, CallBackObjects callback) {
			WWWForm form = new WWWForm();

			form.AddField("uuid", Me.instance.getUuId());
			form.AddField("draw", "1");
			form.AddField("limit", limit);

			StartCoroutine(RequesProgress(form, callback));
		}

		IEnumerator RequesProgressSetting(WWWForm form, CallBackObjectsSetting callback) {

			WWW www = new WWW (Url.GACHA, form);
			float requestTime = Time.time;
			// Checks once per frame. Past the timeout it shows the dialog and stops polling.
			while (!www.isDone)
			{
				if(Time.time - requestTime < TIME_OUT_SEC)
				{
					Debug.Log("wait");
					yield return null;
				}
				else
				{
					Debug.Log("eee");
					ErrProgress();
					break;
				}
			}

			yield return www;

			if (www.error == null) {
				Debug.Log ("GachaAPI: " + www.text);

				GachaSetting GachaSetting = LitJson.JsonMapper.ToObject<GachaSetting>(www.text);

				callback (true, GachaSetting.t_gacha, GachaSetting.t_item, GachaSetting.t_gacha_sample);

			} else {	
				ErrProgress();
				Debug.Log ("RequestNewsProgress: " + www.text);
				Debug.Log ("RequestNewsProgress: " + www.ToString () + " URL: " + www.url);

				callback (false, null, null, null);
			}
		}

		IEnumerator RequesProgress(WWWForm form, CallBackObjects callback) {

			WWW www = new WWW (Url.GACHA, form);

			float requestTime = Time.time;
			while (!www.isDone)
			{
				if(Time.time - requestTime < TIME_OUT_SEC)
				{
					Debug.Log("wait");
					yield return null;
				}
				else
				{
					Debug.Log("eee");
					ErrProgress();
					break;
				}
			}

			yield return www;
			
			if (www.error == null) {
				Debug.Log ("GachaAPI: " + www.text);

				GachaDraw GachaDraw = LitJson.JsonMapper.ToObject<GachaDraw>(www.text);
				// Applies only the first t_user entry. An empty array throws here before the
				// callback runs.
				Me.instance.setByJson(GachaDraw.t_user[0]);
				callback (true, GachaDraw.t_item);
			} else {
				Debug.Log ("RequestNewsProgress: " + www.text);
				Debug.Log ("RequestNewsProgress: " + www.ToString () + " URL: " + www.url);

				callback (false, null);
			}
		}

		void ErrProgress() {
			PopupManager.instance.ShowNetWorkErrDialog ();
		}
	}
}
