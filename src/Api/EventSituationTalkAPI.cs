/*
 * Posts requests to the event situation talk endpoint and hands the parsed reply to the caller's
 * callback. RequestAll and RequestByEventMasterId build a form with the uuid, optionally adding an
 * event master id, and both run RequesProgress, which maps the JSON onto an EventSituationtalk.
 * RequestRead adds read=1 plus talk and user ids and runs RequesReadProgress, which splits the
 * reply into three arrays. Both coroutines use the same URL, the same 15-second polling limit and
 * ErrProgress's network error dialog.
 */
using System.Collections;
using UnityEngine;

namespace Api {
    /// <summary>
    /// Ever
	/// イベント確認シーン
	/// イベント会話用API
    /// </summary>
    public class EventSituationTalkAPI : MonoBehaviour {

        /// <summary>
        /// リクエストタイムアウト時間.
        /// </summary>
        public const float TIME_OUT_SEC = 15f;

        public delegate void CallBack(bool isSuccess);

		public delegate void CallBackObjects(bool isSuccess, EventSituationtalk eventSituationtalk);

        /// <summary>
        /// Only the uuid goes into the form, so unlike RequestByEventMasterId no event id is sent;
        /// the result arrives through callback when the coroutine ends.
        /// </summary>
        public void RequestAll(CallBackObjects callback) {
            WWWForm form = new WWWForm();
            form.AddField("uuid", Me.instance.getUuId());
            StartCoroutine(RequesProgress(form, callback));
        }

        /// <summary>
        /// イベント詳細用API
        /// </summary>
        /// <param name="eventMasterId">t_eventのid</param>
        /// <param name="callback">Callback.</param>
        public void RequestByEventMasterId(string eventMasterId, CallBackObjects callback) {
            WWWForm form = new WWWForm();
            form.AddField("uuid", Me.instance.getUuId());
            form.AddField("event_master_id", eventMasterId);
            StartCoroutine(RequesProgress(form, callback));
        }

		/// <summary>
		/// LitJson binds the read reply onto this class by field name, so each field name has to
		/// match its JSON key exactly.
		/// </summary>
		private class EventStoryTalkData{
			public TEventStoryTalk[] t_event_story_talk;
			public TEventEpisodeTalkGroupMember[] t_event_episode_talk_group_member;
			public TEpisodeTalkGroup[] t_episode_talk_group;
		}


		public delegate void CallBackStoryTalk(bool isSuccess, TEventStoryTalk[] tEventStoryTalk,TEventEpisodeTalkGroupMember[] tEventEpisodeTalkGroupMember,TEpisodeTalkGroup[] tEpisodeTalkGroup);

        /// <summary>
        /// isDone is polled once per frame. Once 15 seconds of Time.time have passed, the error
        /// dialog is shown and polling stops. The following yield return www then waits for the
        /// request itself, so the callback still runs when the request finishes, after the dialog.
        /// </summary>
        IEnumerator RequesProgress(WWWForm form, CallBackObjects callback) {
            WWW www = new WWW(Const.serverAddres + "api/16/event_situation_talk.php", form);

			float requestTime = Time.time;
			while(!www.isDone){
				if((Time.time - requestTime) < TIME_OUT_SEC){
					yield return null;
				}else{
					ErrProgress();
					break;
				}
			}
            yield return www;

            if (www.error == null) {
                Debug.Log("EventSituationTalkAPI: " + www.text);

                EventSituationtalk eventSituationtalk = LitJson.JsonMapper.ToObject<EventSituationtalk>(www.text);

                callback(true, eventSituationtalk);

            } else {
                Debug.Log("RequestNewsProgress: " + www.text);
                callback(false, null);
            }
        }

		/// <summary>
		/// SituationTalkの会話内容を取得する
		/// </summary>
		/// <param name="eventMasterId">Event master identifier.</param>
		/// <param name="eventEpisodeTalkId">Event episode talk identifier.</param>
		/// <param name="eventUserId">Event user identifier.</param>
		/// <param name="callback">Callback.</param>
		public void RequestRead(string eventMasterId, string eventEpisodeTalkId, string eventUserId, CallBackStoryTalk callback){
			WWWForm form = new WWWForm();
			form.AddField("uuid", Me.instance.getUuId());
			// Only this request adds read=1 to the form; it is posted to the same URL that
			// RequesProgress uses.
			form.AddField("read", 1);
			form.AddField("event_master_id", eventMasterId);
			form.AddField("event_episode_talk_id", eventEpisodeTalkId);
			form.AddField("event_user_id", eventUserId);
			StartCoroutine(RequesReadProgress(form, callback));
		}


		/// <summary>
		/// Follows RequesProgress step for step and differs only in parsing into EventStoryTalkData
		/// and passing its three arrays separately.
		/// </summary>
		IEnumerator RequesReadProgress(WWWForm form, CallBackStoryTalk callback) {
			WWW www = new WWW(Const.serverAddres + "api/16/event_situation_talk.php", form);

			float requestTime = Time.time;
			while(!www.isDone){
				if((Time.time - requestTime) < TIME_OUT_SEC){
					yield return null;
				}else{
					ErrProgress();
					break;
				}
			}
			yield return www;

			if (www.error == null) {
				Debug.Log("EventSituationTalkAPI: " + www.text);

				EventStoryTalkData eventStoryTalkData = LitJson.JsonMapper.ToObject<EventStoryTalkData>(www.text);

				// A key absent from the reply leaves that array at its default null, and it is
				// passed on as null.
				callback(true, eventStoryTalkData.t_event_story_talk, eventStoryTalkData.t_event_episode_talk_group_member, eventStoryTalkData.t_episode_talk_group);

			} else {
				Debug.Log("RequestNewsProgress: " + www.text);
				callback(false,null,null,null);
			}

		}

		/// <summary>
		/// Both coroutines call this on timeout; it only shows the dialog and stops neither the
		/// request nor the callback.
		/// </summary>
		private void ErrProgress() {
			PopupManager.instance.ShowNetWorkErrDialog();
		}

    }
}
