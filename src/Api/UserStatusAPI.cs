/*
 * Reads and updates the player's status record on the user-status endpoint and keeps
 * UserStatusManager.instance.UserStatus in step with the replies. Public methods pick flags and
 * start one of five coroutines. The general, login-bonus and birthday coroutines replace the whole
 * status object, while the two episode-talk coroutines replace only its badges. The general and
 * tutorial coroutines also copy any pushed story talk groups into the static GaoTalkPushWrap
 * fields. Every coroutine reports failure as false with no logging or dialog.
 */
using System.Collections;
using UnityEngine;
using LitJson;
using System.Collections.Generic;

namespace Api
{
	public class UserStatusAPI :  MonoBehaviour
	{
		public delegate void CallBack (bool isSuccess);
		/// <summary>
		/// Also passes the newly parsed status, or null on failure.
		/// </summary>
		public delegate void CallBackLoginBonus (bool isSuccess , UserStatus us);

		//---------------------------------------------
		//　UserStatus情報　変更パターン
		//---------------------------------------------
		public void UserStatusUpdate( CallBack callback ){
			// With every flag empty only uuid is sent, so this is a plain refresh of the stored
			// status.
			StartCoroutine( UserStatusUpdateProgress( Me.instance.getUuId() , string.Empty , string.Empty , string.Empty , string.Empty , string.Empty , callback ));
		}


		//---------------------------------------------
		//　ダードトーク既読情報を更新
		//　背景スライドショー挿入有り
		//---------------------------------------------
		public void addEpisodeTalkForId( int episodeTalkId , CallBack callback ){
			// episodeTalkId.ToString() is never empty, so episode_talk_id and add_episode_talk are
			// always sent together; for id 12 they are "12" and "1".
			StartCoroutine( BadgesUpdateProgress( Me.instance.getUuId() , episodeTalkId.ToString(), callback ));
		}
		//---------------------------------------------
		//　ダードトーク既読情報を更新
		//　背景スライドショー挿入無し
		//---------------------------------------------
		public void addEpisodeTalkForIdToTutorial( int episodeTalkId , CallBack callback ){
			// Like addEpisodeTalkForId, but it also sends isTutorial=1, and the reply is read as a
			// FirstGaoTalk instead of a bare Badges object.
			StartCoroutine( BadgesUpdateToTutorialProgress( Me.instance.getUuId() , episodeTalkId.ToString(), callback ));
		}

		//---------------------------------------------
		//　初心者ミッション情報　変更クリア
		//---------------------------------------------
		public void ClearBeginnerMission ( string beginnerMissionId , CallBack callback ){
			// Sends clear_beginner_mission=1 with the mission id.
			StartCoroutine( UserStatusUpdateProgress( Me.instance.getUuId() , string.Empty , "1" , string.Empty , beginnerMissionId , string.Empty , callback ));
		}
		//---------------------------------------------
		//　初心者ミッション情報　報酬取得
		//---------------------------------------------
		public void GetBeginnerMissionReward ( string beginnerMissionId , CallBack callback ){
			// Sends get_beginner_mission_reward=1 with the mission id.
			StartCoroutine( UserStatusUpdateProgress( Me.instance.getUuId() , string.Empty , string.Empty , "1" , beginnerMissionId , string.Empty , callback ));
		}
		
		//---------------------------------------------
		//　ログインボーナス　変更クリア
		//---------------------------------------------
		public void UpdateLoginBonus ( CallBackLoginBonus callback ){
			// Uses its own coroutine so that the callback can receive the parsed status.
			StartCoroutine( LoginBonusUpdateProgress( Me.instance.getUuId() , "1"  , callback ));
		}

		//---------------------------------------------
		//誕生日メッセージ　取得
		//---------------------------------------------
		
		public void UpdateGetBirthdayMessage( CallBack callback ){

			StartCoroutine( UpdateGetBirthdayMessageProgress( Me.instance.getUuId() , callback ));
		}


		//---------------------------------------------
		// シェア情報　変更クリア
		// シェアアイテム情報を更新;
		// シェアしたら呼ぶ;
		//---------------------------------------------
		public void AddShereItem( CallBack callback ){
			// Reads can_add from the currently stored status, so that status must be loaded first;
			// when can_add is not "1", no request is made and the callback still gets true.
			if(UserStatusManager.instance.UserStatus.share_item.can_add.Equals("1")){
				StartCoroutine( UserStatusUpdateProgress( Me.instance.getUuId() , string.Empty , string.Empty , string.Empty , string.Empty , "1"  , callback ));
			}else{
				callback(true);}
		}


		//---------------------------------------------
		private IEnumerator UserStatusUpdateProgress( string uuId , string updateLoginBonus , string clearBeginnerMission , string getBeginnerMissionReward ,string beginnerMissionId , string addShareItem , CallBack callback ){
			
			WWWForm form = new WWWForm();
		
			// Each field is sent only when non-empty; the public wrappers set at most one flag to
			// "1".
			if( uuId != string.Empty )
				form.AddField("uuid", uuId );
			if( updateLoginBonus != string.Empty )
				form.AddField("update_login_bonus", updateLoginBonus );
			if( clearBeginnerMission != string.Empty)
				form.AddField("clear_beginner_mission", clearBeginnerMission );
			if( getBeginnerMissionReward != string.Empty )
				form.AddField("get_beginner_mission_reward", getBeginnerMissionReward );
			if( beginnerMissionId != string.Empty )
				form.AddField("beginner_mission_id", beginnerMissionId );

			if( addShareItem != string.Empty )
				form.AddField("add_share_item", addShareItem );
			
			WWW www = new WWW( "https://game.example/api/16/user_status.php" , form );
			yield return www;
			
			if (www.error == null){
				
				Debug.Log(www.text);
				// The whole stored status object is replaced, so a reference held to the old
				// object no longer reflects the stored status.
				UserStatusManager.instance.UserStatus = JsonMapper.ToObject<UserStatus>(www.text);

				// Push data is copied only when the array is present and non-empty; isEmpty is set
				// to false here and never set back to true in this class.
				if( null != UserStatusManager.instance.UserStatus.push_story_talk_data && UserStatusManager.instance.UserStatus.push_story_talk_data.Length > 0){
					GaoTalkPushWrap.push_story_talk_data = UserStatusManager.instance.UserStatus.push_story_talk_data;
					GaoTalkPushWrap.isEmpty = false;
				}

				callback(true);
				
			}else{
				callback(false);
			}
		}

		//---------------------------------------------
		private IEnumerator LoginBonusUpdateProgress( string uuId , string updateLoginBonus , CallBackLoginBonus callback ){
			
			WWWForm form = new WWWForm();
			
			if( uuId != string.Empty )
				form.AddField("uuid", uuId );
			if( updateLoginBonus != string.Empty )
				form.AddField("update_login_bonus", updateLoginBonus );
		
			WWW www = new WWW( "https://game.example/api/16/user_status.php" , form );
			yield return www;
			
			if (www.error == null){
				
				Debug.Log(www.text);
				// The same object is stored and also returned to the caller.
				UserStatus ret =  JsonMapper.ToObject<UserStatus>(www.text);
				UserStatusManager.instance.UserStatus = ret;
				callback(true,ret);
			}else{
				callback(false,null);
			}
		}

		//---------------------------------------------
		private IEnumerator UpdateGetBirthdayMessageProgress( string uuId  , CallBack callback ){
			
			WWWForm form = new WWWForm();
			
			if( uuId != string.Empty )
				form.AddField("uuid", uuId );
			
			// get_birthday_message is always "1", and the reply replaces the whole stored status.
			form.AddField("get_birthday_message", "1" );
			
			WWW www = new WWW( "https://game.example/api/16/user_status.php" , form );
			yield return www;
			
			if (www.error == null){
				
				Debug.Log(www.text);
				UserStatusManager.instance.UserStatus =  JsonMapper.ToObject<UserStatus>(www.text);
				callback(true);
			}else{
				callback(false);
			}
		}

		//---------------------------------------------
		//--------------------------------------------
		private IEnumerator BadgesUpdateProgress( string uuId , string episodeTalkId , CallBack callback ){
			
			WWWForm form = new WWWForm();
			
			if( uuId != string.Empty )
				form.AddField("uuid", uuId );

			// Both fields share the same condition, so they are sent together or not at all.
			if( episodeTalkId != string.Empty )
				form.AddField("episode_talk_id", episodeTalkId );
			
			if( episodeTalkId != string.Empty )
				form.AddField("add_episode_talk", "1" );
			
			WWW www = new WWW( "https://game.example/api/16/user_status.php" , form );
			yield return www;
			
			if (www.error == null){
				
				Debug.Log(www.text);
				// Only the badges member is replaced and the rest of the stored status is kept, so
				// UserStatus must already be non-null.
				UserStatusManager.instance.UserStatus.badges = JsonMapper.ToObject<Badges>(www.text);
				callback(true);
			}else{
				
				callback(false);
			}
		}

		//---------------------------------------------
		//--------------------------------------------
		private IEnumerator BadgesUpdateToTutorialProgress( string uuId , string episodeTalkId , CallBack callback ){
			
			WWWForm form = new WWWForm();
			
			if( uuId != string.Empty )
				form.AddField("uuid", uuId );
			
			if( episodeTalkId != string.Empty )
				form.AddField("episode_talk_id", episodeTalkId );
			
			if( episodeTalkId != string.Empty )
				form.AddField("add_episode_talk", "1" );

			// isTutorial is the only field this adds over BadgesUpdateProgress.
			if( episodeTalkId != string.Empty )
				form.AddField("isTutorial", "1" );
			
			WWW www = new WWW( "https://game.example/api/16/user_status.php" , form );
			yield return www;
			
			if (www.error == null){
				
				Debug.Log(www.text);
				// The tutorial reply wraps badges together with pushed story talk groups, hence
				// the private FirstGaoTalk shape.
				FirstGaoTalk tmp = JsonMapper.ToObject<FirstGaoTalk>(www.text);
				UserStatusManager.instance.UserStatus.badges = tmp.badges;


				if( null != tmp.push_story_talk_data && tmp.push_story_talk_data.Length > 0){
					GaoTalkPushWrap.push_story_talk_data = tmp.push_story_talk_data;
					GaoTalkPushWrap.isEmpty = false;
				}

				callback(true);
			}else{
				
				callback(false);
			}
		}

		//----------------------
		private class FirstGaoTalk {
				/// <summary>
				/// Field names match the JSON keys that JsonMapper fills.
				/// </summary>
				public Badges badges;
				public TEpisodeTalkGroup[] push_story_talk_data;
		}

		
	}
	
}
