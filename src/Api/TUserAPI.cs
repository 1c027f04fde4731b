/*
 * Sends user-record changes to the server's user endpoint as POST forms from coroutines and
 * reports the outcome through a bool callback. Most public methods only choose which of twelve
 * fields to fill. They pass the rest as string.Empty to the twelve-argument UserUpdate, which
 * starts UserUpdateProgress. That coroutine adds only the non-empty fields, then either shows a
 * maintenance, update or custom alert, or parses a TUser array into the shared Me instance.
 * TutoFinish, UseCandy, BuyTicket and ChangeCharaId build their own forms and share
 * RequestProgress, which has no text checks and shows a network-error dialog on failure. Because
 * every request runs through StartCoroutine, this component's GameObject must be active when a
 * method is called.
 */
using System.Collections;
using UnityEngine;
using LitJson;

namespace Api
{
	public class TUserAPI :  MonoBehaviour
	{
		/// <summary>
		/// Receives true only after the response has been parsed into Me, and false on a network
		/// error or an empty takeover result; in the maintenance, update and custom-alert branches
		/// it is not called at all.
		/// </summary>
		public delegate void CallBackUserUpdate(bool isSuccess);

	
		//---------------------------------------------
		//　新規ユーザ登録
		//---------------------------------------------

		public void UserRegist( string uuid , CallBackUserUpdate callback ){

			// Sends uuid as the only optional field, so the server sees the same request as
			// UserGet.
			UserUpdate( uuid , string.Empty, string.Empty , string.Empty , string.Empty , string.Empty ,string.Empty , string.Empty , string.Empty , string.Empty , string.Empty , string.Empty , callback );
		}

		//---------------------------------------------
		//　ユーザー情報　取得
		//---------------------------------------------
		
		public void UserGet( string uuid , CallBackUserUpdate callback ){
		
			UserUpdate( uuid , string.Empty, string.Empty , string.Empty , string.Empty , string.Empty ,string.Empty , string.Empty , string.Empty , string.Empty , string.Empty , string.Empty , callback );
		}

		//---------------------------------------------
		//　ユーザー情報　引き継ぎ
		//---------------------------------------------
		
		public void UserTakeOver( string passWord ,string takeover , CallBackUserUpdate callback ){
			
			// Takes uuid and user id from Me, so Me must already hold the current user; the
			// non-empty takeover value switches the response handling to TakeOverByJson.
			UserUpdate( Me.instance.getUuId() , Me.instance.getUserId() , string.Empty , string.Empty , string.Empty , string.Empty ,passWord , takeover , string.Empty , string.Empty , string.Empty , string.Empty , callback );
		}


		//---------------------------------------------
		//　ユーザー情報　変更
		//　パスワード
		//---------------------------------------------
		public void UserUpdatePasswd( string uuid , string userId , string passWord , CallBackUserUpdate callback ){
			
			UserUpdate( uuid , userId , string.Empty , string.Empty , string.Empty , string.Empty , passWord , string.Empty , string.Empty , string.Empty , string.Empty , string.Empty , callback );
		}

		//名前
		//---------------------------------------------
		public void UserUpdateName( string uuid , string userId , string lastName , string firstName , CallBackUserUpdate callback ){
		
			UserUpdate( uuid , userId , string.Empty ,string.Empty , lastName , firstName , string.Empty ,string.Empty ,string.Empty , string.Empty , string.Empty , string.Empty ,callback );
		}

		/// <summary>
		/// Overload that reads uuid and user id from Me instead of taking them as arguments.
		/// </summary>
		public void UserUpdateName( string lastName , string firstName , CallBackUserUpdate callback ){
			
			UserUpdate( Me.instance.getUuId() , Me.instance.getUserId() , string.Empty ,string.Empty , lastName , firstName , string.Empty ,string.Empty ,string.Empty , string.Empty , string.Empty , string.Empty ,callback );
		}

		//誕生日
		//---------------------------------------------
		public void UserUpdateBirthDay( string birthM , string birthD , CallBackUserUpdate callback ){
			
			UserUpdate( Me.instance.getUuId() , Me.instance.getUserId() , string.Empty ,string.Empty ,string.Empty , string.Empty , string.Empty , string.Empty ,birthM , birthD , string.Empty , string.Empty , callback );
		}
		
		//---------------------------------------------
		//　ユーザー情報　変更

		//好きな色
		//---------------------------------------------
		public void UserUpdateColor( string color, CallBackUserUpdate callback ){
			
			UserUpdate( Me.instance.getUuId() , Me.instance.getUserId() , string.Empty ,string.Empty ,string.Empty , string.Empty , string.Empty , string.Empty ,string.Empty ,string.Empty , color , string.Empty , callback );
		}

		//好きな食べ物
		//---------------------------------------------
		public void UserUpdateFood( string food, CallBackUserUpdate callback ){
			
			UserUpdate( Me.instance.getUuId() , Me.instance.getUserId() , string.Empty ,string.Empty ,string.Empty , string.Empty, string.Empty , string.Empty,string.Empty ,string.Empty ,string.Empty , food , callback );
		}

		//----------------------------------------------
		public void UserUpdate( string uuid , string userId , string deviceToken , string isPush , CallBackUserUpdate callback ){
			
			UserUpdate( uuid ,  userId ,  deviceToken ,  isPush , string.Empty , string.Empty , string.Empty , string.Empty , string.Empty ,string.Empty ,string.Empty ,string.Empty , callback );
		}
		/// <summary>
		/// Arguments are matched by position, not by name, so a value in the wrong slot is sent
		/// under the wrong form key; every wrapper above passes string.Empty for the slots it does
		/// not use.
		/// </summary>
		public void UserUpdate( string uuid , string userId , string deviceToken , string isPush , string lastName , string firstName , string passWord ,string takeover , string birthM , string birthD , string color , string food ,CallBackUserUpdate callback ){
			StartCoroutine( UserUpdateProgress( uuid , userId , deviceToken , isPush , lastName , firstName  ,passWord , takeover ,  birthM , birthD , color , food  , callback ));
		}
		private IEnumerator UserUpdateProgress( string uuid , string userId , string deviceToken , string isPush, string lastName , string firstName , string passWord ,string takeover , string birthM , string birthD , string color, string food , CallBackUserUpdate callback ){
			
			WWWForm form = new WWWForm();
			
			form.AddField("device_token", deviceToken);

			// string.Empty means "leave unchanged": each field below is added only when non-empty,
			// so a name update sends uuid, user_id, last_name and first_name along with the fields
			// added unconditionally around this block.
			if( uuid != string.Empty )
				form.AddField("uuid", uuid );
			if( userId != string.Empty )
				form.AddField("user_id", userId );
			if( deviceToken != string.Empty )
				form.AddField("device_token", deviceToken );
			if( isPush != string.Empty )
				form.AddField("is_push", isPush );
			if( lastName != string.Empty )
				form.AddField("last_name", lastName );
			if( firstName != string.Empty )
				form.AddField("first_name", firstName );
			if( passWord != string.Empty )
				form.AddField("passwd", passWord );
			if( takeover != string.Empty )
				form.AddField("takeover", takeover );
			if( birthM != string.Empty )
				form.AddField("birth_m", birthM );
			if( birthD != string.Empty )
				form.AddField("birth_d", birthD );
			if( color != string.Empty )
				form.AddField("color", color );
			if( food != string.Empty )
				form.AddField("food", food );

			// Sent as 0 on every platform; the trailing note gives 1 for iOS and 0 for Android.
			form.AddField("is_ios", 0);	// 1->ios  0->androis

			// app_version comes from UniVersionManager.GetVersion and is added to every request
			// built here.
			string version = UniVersionManager.GetVersion();

			form.AddField("app_version", version);

			WWW www = new WWW( "https://game.example/api/16/t_user.php" , form );
			// Yielding the WWW suspends the coroutine until the download finishes; text and error
			// are read only after that.
			yield return www;
			
			if (www.error == null){
				
				Debug.Log(www.text);
				
				Debug.Log("ユーザー登録完了:"+www.text);

                // The body is compared with fixed words before JSON parsing, since those replies
                // are not a TUser array.
                if (www.text.Equals("mente"))
                {
                    PopupManager.instance.ShowNowMaintenanceDialog();
                }
                else if (www.text.Equals("update"))
                {
                    PopupManager.instance.ShowAppUpdateDialog();
                }
                else if (www.text.IndexOf("custom:") >= 0)
                {
                    string alertText = www.text.Replace("custom:", string.Empty);
                    // Closing the alert loads the Splash scene; the caller's callback is not
                    // invoked on this path.
                    PopupManager.instance.ShowAlert(string.Empty, alertText, "閉じる", (isAlertSuccess) => {
                        AppUtil.LoadLevel("Splash");
                    });
                }
                else
                {
                    // The reply is read as a JSON array of TUser, and element 0 is taken as the
                    // current user.
                    TUser[] ret = JsonMapper.ToObject<TUser[]>(www.text);

                    // A takeover request checks for an empty array and reports false instead of
                    // updating Me; other requests go straight to setByJson with element 0.
                    if (takeover != string.Empty)
                    {

                        if (ret.Length > 0)
                        {
                           
                            Me.instance.TakeOverByJson(ret[0]);
                            callback(true);
                        }
                        else
                        {

                            callback(false);
                        }
                    }
                    else
                    {

                        Me.instance.setByJson(ret[0]);
                        callback(true);
					}
                }

			}else{
				// Only logs and reports false; unlike RequestProgress, no network-error dialog is
				// shown here.
				Debug.Log("RequestProductsProgress: "+ www.ToString() +" URL: " + www.url);
				callback(false);
			}

		}

		//---------------------------------------------
		public void TutoFinish( string charaId ,string isTutoFinish ,CallBackUserUpdate callback){
		
			// Sends uuid, chara_id and the tutorial-finished flag exactly as given; the reply
			// refreshes Me through RequestProgress.
			WWWForm form = new WWWForm();
			form.AddField("uuid",Me.instance.getUuId());
			form.AddField("chara_id",charaId);
			form.AddField("is_tutofinish",isTutoFinish);

			//	通信してJson取得
			StartCoroutine(RequestProgress( form , callback ));
		}
		
		//---------------------------------------------
		public void UseCandy( int candy, CallBackUserUpdate callback){
			
			WWWForm form = new WWWForm();
			form.AddField("uuid",Me.instance.getUuId());
			// The int overload of AddField sends the count as decimal text, so 3 is sent as "3".
			form.AddField("candy",candy);
			
			//	通信してJson取得
			StartCoroutine(RequestProgress( form , callback ));
		}
		
		//---------------------------------------------
		public void BuyTicket( string getTicket , string consumeCoin, CallBackUserUpdate callback){
			
			// Both values are passed through as strings; the resulting totals in Me come from the
			// reply parsed by RequestProgress.
			WWWForm form = new WWWForm();
			form.AddField("uuid",Me.instance.getUuId());
			form.AddField("get_ticket",getTicket);
			form.AddField("consume_coin",consumeCoin);
			
			//	通信してJson取得
			StartCoroutine(RequestProgress( form , callback ));
		}
		
		//---------------------------------------------
		public void ChangeCharaId( string charaId , CallBackUserUpdate callback){
			
			WWWForm form = new WWWForm();
			form.AddField("uuid",Me.instance.getUuId());
			form.AddField("chara_id",charaId);
			
			//	通信してJson取得
			StartCoroutine(RequestProgress( form , callback ));
		}



		//---------------------------------------------
		private IEnumerator RequestProgress( WWWForm form , CallBackUserUpdate callback ){
			
			// Posts to the same endpoint as UserUpdateProgress but skips the maintenance, update
			// and custom checks and the version fields, so the body must be a TUser array.
			WWW www = new WWW( "https://game.example/api/16/t_user.php" , form );
			yield return www;

			if (www.error == null){
				
				Debug.Log(www.text);
				TUser[] ret = JsonMapper.ToObject<TUser[]>(www.text);
				// Overwrites Me from element 0 of the reply.
				Me.instance.setByJson(ret[0]);
				callback(true);
			}else{
                // Shows the network-error dialog before reporting false.
                PopupManager.instance.ShowNetWorkErrDialog();
                Debug.Log("RequestProductsProgress: "+ www.ToString() +" URL: " + www.url);
				callback(false);
			}
			
		}	


		
		/// <summary>
		/// Walks Unity's JNI bridge from the current Android activity to its application context
		/// and PackageManager. It then asks for the package info of this app's own package name
		/// with the GET_ACTIVITIES flag, so it works only on Android.
		/// </summary>
		private AndroidJavaObject GetPackageInfo()
		{
			AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject obj_Context = obj_Activity.Call<AndroidJavaObject>("getApplicationContext");
			//パッケージマネージャーを取得
			AndroidJavaObject obj_PackageManager = obj_Context.Call<AndroidJavaObject>("getPackageManager");
			AndroidJavaObject obj_packageInfo = obj_PackageManager.Call<AndroidJavaObject>("getPackageInfo", obj_Context.Call<string>("getPackageName"), obj_PackageManager.GetStatic<int>("GET_ACTIVITIES"));
			
			return obj_packageInfo;
		}


	}

}
