/*
 * Fetches or increments the current player's talk status for a character from the talk-status
 * endpoint and hands the parsed UserTalkStatus to the callback without storing it. requestAll uses
 * the character id held in Me; UpdateAddCount sends add_count=1 with a given character and item.
 */
using System.Collections;
using UnityEngine;
using LitJson;


namespace Api
{
	public class UserTalkStatusAPI :  MonoBehaviour
	{
		public delegate void CallBack( bool isSuccess , UserTalkStatus result );

		//---------------------------------------------
		//　UserTalkStatus　情報をすべて取得
		//---------------------------------------------
		public void requestAll( CallBack callback ){
			// itemId is string.Empty here, and no add_count is sent.
			StartCoroutine(RequestbProgress( Me.instance.getUuId() , Me.instance.getCharaId() ,string.Empty , string.Empty , callback ));
		}

		//---------------------------------------------
		//　UserTalkStatus　更新
		//---------------------------------------------
		
		public void UpdateAddCount( string charaId , string itemId, CallBack callback ){
			StartCoroutine(RequestbProgress(Me.instance.getUuId() , charaId , "1" , itemId , callback ));
		}

		private IEnumerator RequestbProgress( string uuId , string charaId ,string addCount  ,string itemId ,CallBack callback ){
			
			WWWForm form = new WWWForm();
			
			if( uuId != string.Empty )
				form.AddField("uuid", uuId );
			if( charaId != string.Empty )
				form.AddField("chara_id", charaId );
			if( addCount != string.Empty )
				form.AddField("add_count", addCount );
			// Unlike the other fields, item_id is skipped only when the value is exactly "0"; any
			// other value, string.Empty included, passes this check.
			if( itemId != "0" )
				form.AddField("item_id", itemId );

			WWW www = new WWW( "https://game.example/api/16/user_talk_status.php" , form );
			yield return www;
			
			if (www.error == null){
				
				Debug.Log(www.text);
				UserTalkStatus ret =  JsonMapper.ToObject<UserTalkStatus>(www.text);

				callback(true,ret);
			}else{
				callback(false,null);
			}
		}
	}
	
}
