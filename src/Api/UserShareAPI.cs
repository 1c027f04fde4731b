/*
 * Posts the uuid to the user share endpoint and stores the JSON reply as the current user's Badges
 * before reporting success; a network error only reports false.
 */
using UnityEngine;
using System.Collections;
using LitJson;

namespace Api{
	public class UserShareAPI : MonoBehaviour {
		public delegate void CallBack(bool isSuccess);
		
		
		public void canAddShare(CallBack callback)
		{
			StartCoroutine(BadgesUpdateProgress(Me.instance.getUuId(),callback));
		}
		
		
		private IEnumerator BadgesUpdateProgress(string uuId,CallBack callback)
		{
			WWWForm form = new WWWForm();
			// An empty uuid is left out of the form entirely.
			if (uuId != string.Empty) {
				form.AddField("uuid", uuId);
			}
			//PostされるURL
			WWW www = new WWW("http://game.example/api/6/t_user_share.php", form);
			
			//ポスト終わるまで待つ
			yield return www;
			
			if(www.error == null)
			{
				Debug.Log (www.text);
			
				if (www.text != null)
				{
					UserStatusManager.instance.UserStatus.badges = JsonMapper.ToObject<Badges>(www.text);
				}
				callback(true);
			} 
			else
			{
				callback(false);
			}
		}
	}
}
