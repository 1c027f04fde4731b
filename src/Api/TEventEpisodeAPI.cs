/*
 * Sends episode requests to one server endpoint in coroutines and reports the result through
 * caller-supplied delegates. Readed and ReadPrologue both mark an episode as read for
 * EventManager's open event. Only the prologue path parses the reply as a TEvent and writes its
 * progress back into EventManager before the callback runs. RequestAll and RequestById fetch
 * episode lists, and RequestById limits the list to one event; both hand the parsed array to the
 * callback. The work runs under StartCoroutine, so the component must be active on a GameObject.
 */
using System.Collections;
using UnityEngine;
using LitJson;

namespace Api
{
    public class TEventEpisodeAPI : MonoBehaviour
    {

        /// <summary>
        /// Carries only success or failure; the response body is logged and not passed on.
        /// </summary>
        public delegate void CallBack(bool isSuccess);

        public delegate void CallBackWithEpisodeData(bool isSuccess, TEventEpisode[] eventEpisodes);

        /// <summary>
        /// Sends readed=1 with the user id, episode id, still file name and the open event's id,
        /// which is read when the call is made, so OpenEventData must already be set.
        /// </summary>
        public void Readed(string event_episode_id, string still_file_name, CallBack callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("uuid", Me.instance.getUuId());
            form.AddField("event_episode_id", event_episode_id);
            form.AddField("still_file_name", still_file_name);
            form.AddField("readed", 1);
            form.AddField("event_master_id", EventManager.Instance.OpenEventData.event_master_id);
            StartCoroutine(RequestReadedProgress(form, callback));
        }

        public void ReadPrologue(string event_episode_id, string still_file_name, CallBack callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("uuid", Me.instance.getUuId());
            form.AddField("event_episode_id", event_episode_id);
            form.AddField("still_file_name", still_file_name);
            form.AddField("readed", 1);
            //プロローグ用のフィールドを追加
            form.AddField("is_prologue", 1);
            form.AddField("event_master_id", EventManager.Instance.OpenEventData.event_master_id);
            // Builds the same form as Readed plus one extra field; the coroutine it uses also
            // differs in how it handles the response.
            StartCoroutine(RequestReadPrologueProgress(form, callback));
        }


        public void RequestAll(CallBackWithEpisodeData callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("uuid", Me.instance.getUuId());
            StartCoroutine(RequestProgress(form, callback));
        }

        /// <summary>
        /// Same as RequestAll except for the event_master_id field; both share RequestProgress.
        /// </summary>
        public void RequestById(string event_master_id, CallBackWithEpisodeData callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("uuid", Me.instance.getUuId());
            form.AddField("event_master_id", event_master_id);
            StartCoroutine(RequestProgress(form, callback));
        }


        IEnumerator RequestReadedProgress(WWWForm form, CallBack callback)
        {
            WWW www = new WWW("https://game.example/api/16/t_event_episode.php", form);
            yield return www;

            // A null error counts as success; the body is not inspected before the callback.
            if (www.error == null)
            {
                Debug.Log(www.text);
                callback(true);
            }
            else
            {
                Debug.Log("RequestReadedProgress: " + www.ToString() + " URL: " + www.url);
                callback(false);
            }
        }


        IEnumerator RequestReadPrologueProgress(WWWForm form, CallBack callback)
        {
            WWW www = new WWW("https://game.example/api/16/t_event_episode.php", form);
            yield return www;

            if (www.error == null)
            {
                Debug.Log(www.text);

                // The reply is read as a single TEvent, and its progress is copied onto the entry
                // that GetEventDataById returns. SetOpenEventData is then called so OpenEventData
                // reflects the new progress before the callback fires.
                TEvent eventUser = JsonMapper.ToObject<TEvent>(www.text);
                EventManager.Instance.GetEventDataById(eventUser.event_master_id).progress = eventUser.progress;
                EventManager.Instance.SetOpenEventData();

                callback(true);
            }
            else
            {
                Debug.Log("RequestReadedProgress: " + www.ToString() + " URL: " + www.url);
                callback(false);
            }
        }

        IEnumerator RequestProgress(WWWForm form, CallBackWithEpisodeData callback)
        {
            WWW www = new WWW("https://game.example/api/16/t_event_episode.php", form);
            yield return www;

            if (www.error == null)
            {
                Debug.Log(www.text);
                // On success the body is mapped as a JSON array; on failure the callback gets
                // null, so callers must check isSuccess before using the array.
                TEventEpisode[] eventEpisodes = JsonMapper.ToObject<TEventEpisode[]>(www.text);
                callback(true, eventEpisodes);
            }
            else
            {
                Debug.Log("RequestProgress: " + www.ToString() + " URL: " + www.url);
                callback(false, null);
            }
        }
    }
}
