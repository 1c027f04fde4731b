/*
 * Reports a completed purchase to the server and updates the local user from the reply.
 * SendPayment starts a coroutine with is_restore fixed to false. The coroutine posts the product
 * id and uuid plus whichever receipt fields are non-empty, then polls the request every frame for
 * up to TIME_OUT_SEC seconds. After a timely success it replaces Me.instance's user data with the
 * first returned user and passes the first payment status to the callback.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;

namespace Api
{
	public class TPaymentAPI : MonoBehaviour
	{
		public delegate void CallBackSendPayment(bool isSuccess,PaymentStatus paymentStatus);
		/// <summary>
		/// Compared against Time.time, so it counts scaled game time rather than wall-clock time.
		/// </summary>
		public const float TIME_OUT_SEC=10f;
		
		public void SendPayment(string productId ,string productIdentity ,string orderId ,string signature ,string receipt ,string json_data , TPaymentAPI.CallBackSendPayment callback){
			StartCoroutine(SendPaymentProgress(productId,productIdentity,orderId,signature,receipt,json_data,false,callback));
		}
		
		IEnumerator SendPaymentProgress(string productId ,string productIdentity ,string orderId ,string signature ,string receipt ,string json_data ,bool is_restore, TPaymentAPI.CallBackSendPayment callback)
		{
			WWWForm form = new WWWForm ();		
			form.AddField("product_id",productId);
			form.AddField("uuid",Me.instance.getUuId());
			// Empty optional arguments are left out of the form entirely instead of being sent as
			// empty fields.
			if(productIdentity!=string.Empty)form.AddField("product_identity",productIdentity);
			if(orderId!=string.Empty)form.AddField("order_id",orderId);
			if(signature!=string.Empty)form.AddField("signature",signature);
			if(receipt!=string.Empty)form.AddField("receipt",receipt);
			if(json_data!=string.Empty)form.AddField("json_data",json_data);
				
			string url = "https://app-server.example/api/16/t_payment.php";
			WWW www = new WWW(url,form);
			
			bool isTimeOut = false;
			float requestTime = Time.time;
			// Checks once per frame. A reply at 3.2 s ends the loop normally; at 10 s the callback
			// gets false and the loop exits with isTimeOut set.
			while( !www.isDone ) {
				if((Time.time - requestTime) < TIME_OUT_SEC) {
					yield return null;
				}else {
					isTimeOut = true;
					callback(false,null);
					break;
				}
			}
			
			yield return www;	
			
			// isTimeOut stops the callback from running a second time after the timeout has
			// already reported failure.
			if (!isTimeOut) {
				
				if (www.error == null) {	
					Debug.Log("購入処理反映:" + www.text );
					
					// The reply is a single object whose t_user and payment_status arrays are both
					// read at index 0.
					PaymentData paymentData=  JsonMapper.ToObject<PaymentData>(www.text);
					
					Debug.Log("paymentData.t_user[0].user_id:"+paymentData.t_user[0].user_id);
					Debug.Log("paymentData.payment_status[0].propaty_code:"+paymentData.payment_status[0].propaty_code);
					
					Me.instance.setByJson(paymentData.t_user[0]);
					callback(true,paymentData.payment_status[0]);
				} else {
					Debug.LogError("RequestProductsProgress: " + www + " URL: " + www.url);
					callback(false,null);
				}
			}
		}
	}
}
