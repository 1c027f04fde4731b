using UnityEngine;
using System.Collections;
namespace Api
{
	public class TEventStillAPI:MonoBehaviour{
		public delegate void CallBackObjects(bool isSuccess,TEventStill[] eventStills);

		/// <summary>
		/// Event stills are requested per character; charaId is always sent, even when empty.
		/// </summary>
		public void RequestByCharaId(string charaId,TEventStillAPI.CallBackObjects callback)
		{
			StartCoroutine(RequestProgress(charaId,callback));
		}

		IEnumerator RequestProgress(string charaId,TEventStillAPI.CallBackObjects callback)
		{
			WWWForm form = new WWWForm ();
			form.AddField("uuid",Me.instance.getUuId());
			form.AddField("chara_id",charaId);
			string url = "https://game.example/api/16/t_event_still.php";
			WWW www = new WWW(url,form);
			yield return www;

			if (www.error == null) {
				Debug.Log ("TEventStillAPI: " + www.text);
				// The reply is a top-level array; a malformed body throws here and the callback
				// is never invoked.
				TEventStill[] eventStills=LitJson.JsonMapper.ToObject<TEventStill[]>(www.text);
				callback(true,eventStills);
			} else {
				Debug.Log ("RequestProgress: " + www.text);
				Debug.Log ("RequestProgress: " + www + " URL: " + www.url);
				callback(false,null);
			}
		}

	}
}
