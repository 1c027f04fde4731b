/*
 * Handles a special shop: listing its entries, drawing items and buying an entry. Each public
 * method builds a uuid form with its own fields and starts a coroutine. Each of the three
 * coroutines posts to the same endpoint, polls the request every frame for up to TIME_OUT_SEC
 * seconds, and reports failure once if that limit passes. Successful replies are parsed as
 * TShopSpecial entries for the list, TItem entries for a draw, or a user array whose first element
 * replaces Me.instance's data after a purchase.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class TShopSpecialAPI : MonoBehaviour
	{
		public delegate void CallBack (bool isSuccess);
		
		public delegate void CallBackObject (bool isSuccess, TShopSpecial[] data);
		
		public delegate void CallBackTItem (bool isSuccess, TItem[] data);
		
		/// <summary>
		/// Seconds of scaled game time measured with Time.time; all three coroutines use it.
		/// </summary>
		public const float TIME_OUT_SEC=10f;
		
		public void RequestDraw (TShopSpecialAPI.CallBackTItem callback)
		{ 
			WWWForm form = new WWWForm ();
			form.AddField ("uuid", Me.instance.getUuId ());
			form.AddField ("draw", "1");
			StartCoroutine (RequestProgress (form, callback));
		}		
		
		/// <summary>
		/// This is one of two RequestProgress overloads, chosen by callback type. RequestDraw
		/// passes a CallBackTItem, so it lands here.
		/// </summary>
		IEnumerator RequestProgress (WWWForm form, TShopSpecialAPI.CallBackTItem callback)
		{
			string url = "https://app-server.example/api/16/t_shop_special.php";
			WWW www = new WWW (url, form);
			bool isTimeOut = false;
			float requestTime = Time.time;
			// The loop ends normally once the download finishes. Past the limit it calls back with
			// failure and sets isTimeOut.
			while (!www.isDone) {
				
				if ((Time.time - requestTime) < TIME_OUT_SEC) {
					yield return null;
				} else {
					isTimeOut = true;
					callback (false, null);
					break;
				}
			}
			
			yield return www;	
			
			// Skipped after a timeout, so the callback is never invoked twice for one request.
			if (!isTimeOut) {
				if (www.error == null) {	
					Debug.Log ("TShopSpecialAPI Success: " + www.text);
					TItem[] data = 	JsonMapper.ToObject<TItem[]>(www.text);
					callback (true, data);
				} else {
					Debug.LogError ("TShopSpecialAPI Error: " + www + " URL: " + www.url);
					callback (false, null);
				}
			}
		}

		public void Request (TShopSpecialAPI.CallBackObject callback)
		{ 
			WWWForm form = new WWWForm ();
			form.AddField ("uuid", Me.instance.getUuId ());
			// The callback here is a CallBackObject, which selects the overload that parses
			// TShopSpecial entries.
			StartCoroutine (RequestProgress (form, callback));
		}		
		
		IEnumerator RequestProgress (WWWForm form, TShopSpecialAPI.CallBackObject callback)
		{
			string url = "https://app-server.example/api/16/t_shop_special.php";
			WWW www = new WWW (url, form);
			bool isTimeOut = false;
			float requestTime = Time.time;
			while (!www.isDone) {
				
				if ((Time.time - requestTime) < TIME_OUT_SEC) {
					yield return null;
				} else {
					isTimeOut = true;
					callback (false, null);
					break;
				}
			}
			
			yield return www;	
			
			if (!isTimeOut) {
				if (www.error == null) {	
					Debug.Log ("TShopSpecialAPI Success: " + www.text);
					TShopSpecial[] data = JsonMapper.ToObject<TShopSpecial[]>(www.text);
					callback (true, data);
				} else {
					Debug.LogError ("TShopSpecialAPI Error: " + www + " URL: " + www.url);
					callback (false, null);
				}
			}
		}

		public void RequestBuy (string shopSpecialId, TShopSpecialAPI.CallBack callback)
		{ 
			WWWForm form = new WWWForm ();
			form.AddField ("uuid", Me.instance.getUuId ());
			// The entry id and buy=1 go to the same endpoint as the list and draw requests.
			form.AddField ("shop_special_id", shopSpecialId);
			form.AddField ("buy", 1);
			StartCoroutine (RequestBuyProgress (form, callback));
		}		

		IEnumerator RequestBuyProgress (WWWForm form, TShopSpecialAPI.CallBack callback)
		{
			string url = "https://app-server.example/api/16/t_shop_special.php";
			WWW www = new WWW (url, form);
			bool isTimeOut = false;
			float requestTime = Time.time;
			while (!www.isDone) {
				
				if ((Time.time - requestTime) < TIME_OUT_SEC) {
					yield return null;
				} else {
					isTimeOut = true;
					callback (false);
					break;
				}
			}
			
			yield return www;	
			
			if (!isTimeOut) {
				if (www.error == null) {	
					Debug.Log ("TShopSpecialAPI Success: " + www.text);
					// The purchase reply is a JSON array of users. Index 0 is applied before
					// callback(true), so listeners see the new state.
					TUser[] tUser = JsonMapper.ToObject<TUser[]>(www.text);
					Me.instance.setByJson (tUser [0]);
					callback (true);
				} else {
					Debug.LogError ("TShopSpecialAPI Error: " + www + " URL: " + www.url);
					callback (false);
				}
			}
		}
	}
}
