/*
 * Fetches the event map list from the server as an array of EventMapLimitStory. RequestAll starts
 * RequestProgress, which posts to t_event_map.php and adds the uuid only when it isn't empty. It
 * waits for the reply with no time limit and calls back with either the mapped array or false and
 * null.
 */
using System.Collections;
using UnityEngine;

namespace Api {
	/// <summary>
	/// Ever
	/// イベントマップのデータをサーバーから受け取るAPI
	/// </summary>
    public class TEventMapAPI : MonoBehaviour {

        public delegate void CallBack(bool isSuccess);

		public delegate void CallBackObjects(bool isSuccess, EventMapLimitStory[] eventMapLimitStory);

        public void RequestAll(CallBackObjects callback) {
            StartCoroutine(RequestProgress(Me.instance.getUuId(), callback));
        }

        IEnumerator RequestProgress(string uuId, CallBackObjects callback) {
            WWWForm form = new WWWForm();
            if (uuId != string.Empty) {
                form.AddField("uuid", uuId);
            }
            WWW www = new WWW(Const.serverAddres + "api/16/t_event_map.php", form);
            yield return www;

            if (www.error == null) {
                Debug.Log("TEventMapAPI: " + www.text);

                // The reply has to be a top-level JSON array for this mapping, and each element
                // becomes one EventMapLimitStory.
                EventMapLimitStory[] eventMaps = LitJson.JsonMapper.ToObject<EventMapLimitStory[]>(www.text);

                callback(true, eventMaps);
            } else {
                Debug.Log("RequestProgress: " + www + " URL: " + www.url);
                callback(false, null);
            }
        }
    }
}
