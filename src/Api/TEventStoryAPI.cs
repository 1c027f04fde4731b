/*
 * Fetches event stories, either for one episode or for a range of story ids, and returns them
 * mapped to EventStorys. Both public methods go through RequestProgress, where string.Empty means
 * "leave this field out", so RequestAll sends uuid and episode id while RequestStillStory sends
 * uuid and the start and end ids.
 */
using System.Collections;
using UnityEngine;
using LitJson;

namespace Api
{
    public class TEventStoryAPI : MonoBehaviour
    {

        public delegate void CallBack(bool isSuccess, EventStorys storys);

        /// <summary>
        /// 全てのイベントストーリーを取得
        /// </summary>
        public void RequestAll(string event_episode_id, CallBack callback)
        {
           StartCoroutine(RequestProgress(Me.instance.getUuId(),event_episode_id,string.Empty,string.Empty, callback)); 
        }

        public void RequestStillStory(string start_event_story_id,string end_event_story_id,CallBack callback)
        {
            StartCoroutine(RequestProgress(Me.instance.getUuId(),string.Empty, start_event_story_id, end_event_story_id, callback));
        }

        /// <summary>
        /// Only arguments equal to string.Empty are dropped from the form; these checks do not
        /// treat null as empty.
        /// </summary>
        IEnumerator RequestProgress(string uuId,string event_episode_id,string start_event_story_id,string end_event_story_id, CallBack callback)
        {
            WWWForm form = new WWWForm();
            if(uuId != string.Empty)
                form.AddField("uuid", uuId);

            if (event_episode_id != string.Empty)
                form.AddField("event_episode_id", event_episode_id);

            if (start_event_story_id != string.Empty)
                form.AddField("start_event_story_id", start_event_story_id);

            if (end_event_story_id != string.Empty)
                form.AddField("end_event_story_id", end_event_story_id);

            WWW www = new WWW("https://game.example/api/16/t_event_story.php", form);
            yield return www;

            if (www.error == null)
            {
                Debug.Log(www.text);
                var storys = JsonMapper.ToObject<EventStorys>(www.text);

                callback(true, storys);
            }
            else
            {
                // A failure passes null storys and logs nothing here.
                callback(false, null);
            }
        }
    }
}
