/*
 * Reads the shop list and buys shop entries. Both coroutines post the current user's user_id and
 * uuid. The list request may add an item_kind filter and returns the parsed TShop array. The buy
 * request sends shop_id with buy set to 1 and replaces Me.instance's user data with the first user
 * in the reply.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;
using System.Collections.Generic;

namespace Api
{
	public class TShopAPI : MonoBehaviour
	{
		public delegate void CallBack (bool isSuccess);
		
		public delegate void CallBackObject (bool isSuccess, TShop[] data);
		
		/// <summary>
		/// Passing 0 means no filter, because item_kind is then left out of the form.
		/// </summary>
		public void RequestAll (TShopAPI.CallBackObject callback)
		{ 
			RequestAll (0, callback);
		}
		
		public void RequestAll (int itemKind, TShopAPI.CallBackObject callback)
		{ 
			StartCoroutine (RequestProgres (itemKind, callback));
		}
		
		IEnumerator RequestProgres (int itemKind, TShopAPI.CallBackObject callback)
		{
			WWWForm form = new WWWForm ();
		
			// For example, RequestAll(3, cb) posts item_kind=3, while RequestAll(cb) posts no
			// item_kind field.
			if (itemKind != 0) {
				form.AddField ("item_kind", itemKind);
			}
			form.AddField ("user_id", Me.instance.getUserId ());
		
			form.AddField ("uuid", Me.instance.getUuId ());
			string url = "https://app-server.example/api/16/t_shop.php";
			
			WWW www = new WWW (url, form);
			yield return www;	
			
			if (www.error == null) {	
				
				Debug.Log (www.text);
				
				Debug.Log (www.url);
				
				TShop[] objects = JsonMapper.ToObject<TShop[]>(www.text);
				
				callback (true, objects);
				
			} else {
				
				Debug.Log ("ERROR :: " + www + " URL: " + www.url);
				Debug.Log ("ERROR :: " + www.error);
				callback (false, null);
			}
		}
	
		public void RequestBuy (string shopId, TShopAPI.CallBack callback)
		{ 
			StartCoroutine (RequestBuyProgres (shopId, callback));
		}
		
		IEnumerator RequestBuyProgres (string shopId, TShopAPI.CallBack callback)
		{
			WWWForm form = new WWWForm ();
			
			// An empty shopId omits shop_id, so only buy, user_id and uuid are sent.
			if (shopId != string.Empty) {
				form.AddField ("shop_id", shopId);
			}
			form.AddField ("buy", 1);
			form.AddField ("user_id", Me.instance.getUserId ());
		
			form.AddField ("uuid", Me.instance.getUuId ());
			string url = "https://app-server.example/api/16/t_shop.php";
			
			WWW www = new WWW (url, form);
			yield return www;	
			
			if (www.error == null) {	
				
				Debug.Log (www.text);
				
				Debug.Log (www.url);
				
				// The buy reply is a JSON array of users. Element 0 is applied to Me.instance
				// before callback(true), so listeners see the updated values.
				TUser[] tUser=  JsonMapper.ToObject<TUser[]>(www.text);
				
				Me.instance.setByJson(tUser[0]);			
				
				callback (true);
				
			} else {
				
				Debug.Log ("ERROR :: " + www + " URL: " + www.url);
				Debug.Log ("ERROR :: " + www.error);
				callback (false);
			}
		}
	}
}
