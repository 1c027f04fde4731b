/*
 * Reports advertising identifiers for the current user to the server's ad endpoint.
 * UpdateAdvertiseId and UpdateIdfa each fill one identifier, take the user id from Me and go
 * through UserAdUpdate, which starts a coroutine that posts only the non-empty fields. The
 * callback reflects only whether the request finished without a transport error; the reply body is
 * not read.
 */
using System.Collections;
using UnityEngine;

namespace Api
{
	public class TUserAdAPI :  MonoBehaviour
	{
		public delegate void CallBack (bool isSuccess);
		
		//---------------------------------------------
		//AdvertisingId更新
		//---------------------------------------------
		public void UpdateAdvertiseId( string advertisingId , CallBack callback ){
			
			UserAdUpdate( Me.instance.getUserId(), advertisingId , string.Empty,  callback );
		}
		
		//---------------------------------------------
		//IDFA更新
		//---------------------------------------------
		public void UpdateIdfa( string idfa , CallBack callback ){
			
			UserAdUpdate( Me.instance.getUserId() , string.Empty , idfa , callback );
		}

		//---------------------------------------------
		public void UserAdUpdate( string userId , string advertisingId , string idfa , CallBack callback ){
			// Callers pass string.Empty for an identifier they do not send.
			StartCoroutine( UserAdUpdateProgress( userId , advertisingId , idfa , callback ));
		}
		
		private IEnumerator UserAdUpdateProgress( string userId , string advertisingId , string idfa , CallBack callback ){
			
			WWWForm form = new WWWForm();
			
			// Empty values are left out, so UpdateIdfa sends user_id and idfa only.
			if( userId != string.Empty )
				form.AddField("user_id", userId );
			if( advertisingId != string.Empty )
				form.AddField("advertising_id", advertisingId );
			if( idfa != string.Empty )
				form.AddField("idfa", idfa);			

			WWW www = new WWW( "https://game.example/api/16/t_user_ad.php" , form );
			yield return www;
			
			if (www.error == null){
				callback(true);
			}else{
				Debug.LogError("UserAdUpdateProgress: "+ www.ToString() +" URL: " + www.url);
				callback(false);
			}
			
		}	
		
	}
	
}
