/*
 * Handles the takeover password endpoint used to move an account between devices. Four public
 * methods start the same coroutine, differing only in which of passwd and user_passwd they fill
 * and which of the setting, confirm or takeover flags they set to "1". The coroutine always sends
 * the uuid from Me and parses the reply as a Restore. It then either hands that Restore to the
 * callback or, for a takeover, loads the first returned user into Me.
 */
using System.Collections;
using UnityEngine;
using LitJson;


namespace Api
{
	public class TUserPasswordAPI :  MonoBehaviour
	{
		/// <summary>
		/// restore carries the parsed reply only on a successful non-takeover request and is null
		/// otherwise.
		/// </summary>
		public delegate void CallBack (bool isSuccess , Restore restore);
		
		//---------------------------------------------
		//　引き継ぎパスワードチェック
		//---------------------------------------------
		public void Request(  CallBack callback ){
			// Sends only the uuid, with no flag set.
			StartCoroutine( RequestProgress( string.Empty ,string.Empty , string.Empty ,string.Empty ,string.Empty , callback ));
		}

		//---------------------------------------------
		//　引き継ぎパスワード設定
		//---------------------------------------------
		public void Setting(  string userPasswd ,  CallBack callback ){
			StartCoroutine( RequestProgress( string.Empty , userPasswd, "1" ,string.Empty ,string.Empty  , callback ));
		}

		//---------------------------------------------
		//　引き継ぎパスワード確認
		//---------------------------------------------
		public void Confirm( string passwd , string userPasswd , CallBack callback ){
			StartCoroutine( RequestProgress( passwd , userPasswd, string.Empty ,"1" ,string.Empty , callback ));
		}
		//---------------------------------------------
		//　引き継ぎ設定
		//---------------------------------------------
		public void Takeover( string passwd , string userPasswd , CallBack callback ){
			StartCoroutine( RequestProgress( passwd , userPasswd, string.Empty ,string.Empty ,"1"  , callback ));
		}

		/// <summary>
		/// Each public entry point sets at most one of setting, confirm and takeover to "1", and
		/// that flag plus the passwords sent is all that tells the requests apart.
		/// </summary>
		private IEnumerator RequestProgress( string passwd , string userPasswd , string setting , string confirm, string takeover , CallBack callback  ){
			
			WWWForm form = new WWWForm();
			
			form.AddField("uuid",Me.instance.getUuId());

			if( passwd != string.Empty)
				form.AddField("passwd",passwd);
			
			if( userPasswd != string.Empty)
				form.AddField("user_passwd",userPasswd);
			
			if( setting != string.Empty)
				form.AddField("setting",setting);
				
			if( confirm != string.Empty)
				form.AddField("confirm",confirm);
				
			if( takeover != string.Empty)
				form.AddField("takeover",takeover);
			
			WWW www = new WWW( "https://game.example/api/16/t_user_password.php" , form );

			yield return www;
			
			if (www.error == null){
				Debug.Log("TUserPasswordAPI Success");
				Restore ret = JsonMapper.ToObject<Restore>(www.text);

				if( takeover != string.Empty){
					
					// An empty t_user list is reported as false, and Me is not touched.
					if( ret.t_user.Length > 0 ){
						
						Me.instance.TakeOverByJson( ret.t_user[0] );
						callback( true , null );
					}else{
						
						callback( false ,null );
					}
				}else{

					// The whole parsed Restore goes back to the caller for setting, confirm and
					// plain check requests.
					callback( true , ret );
				}
			}else{
				Debug.LogError("TUserPasswordAPI: "+ www.ToString() +" URL: " + www.url);
				callback( false , null );
			}
			
		}

	}
	
}
