/*
 * Posts the current user's uuid to the mypage endpoint and maps the JSON reply onto MyPage. The
 * callback gets its status, album, item and episode arrays, or false and four nulls on a network
 * error.
 */
using UnityEngine;
using System.Collections;
using LitJson;

namespace Api{
public class MyPageAPI : MonoBehaviour {
	public delegate void CallBack(bool isSuccess);
	public delegate void CallBackObjects(bool isSuccess, UserStatus[] userStatus, UserAlbumData[] userAlbumData, UserItemData[] userItemData, TEpisode[] episode);
	
	public void Request(CallBackObjects callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("uuid", Me.instance.getUuId());

		StartCoroutine(RequestProgress(form, callback));
	}

	private IEnumerator RequestProgress(WWWForm form, CallBackObjects callback)
	{

		var www = new WWW("http://game.example/api/6/mypage.php", form);
		
		yield return www;
		
		if(www.error == null)
		{
			

			Debug.Log("MypageAPI: " + www.text);
			
			// LitJson fills the MyPage fields whose names match the JSON keys.
			MyPage objects = JsonMapper.ToObject<MyPage>(www.text);
			
			
			
			
			callback(true, objects.user_status, objects.user_album_data, objects.user_item_data, objects.episodes);

	
		} 
		else
		{
			Debug.Log("MypageAPI: " + www.text);
			Debug.Log("MypageAPI: " + www + " URL: " + www.url);
			callback(false, null, null, null, null);
		}
	}
}
	
}
