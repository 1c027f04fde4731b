using System.Collections;
using UnityEngine;
using LitJson;

namespace Api
{
	/// <summary>
	/// Coroutine client for the event record of the user; every request posts to t_event.php, and
	/// the form fields after uuid select the action. Except for the push data, every reply is the
	/// user's list of events (TEvent[]), which is stored into EventManager.Instance.EventData.
	/// </summary>
	public class EventAPI : MonoBehaviour
	{
		/// <summary>
		/// isEvent is true when the reply holds at least one event, open or past; which one is open
		/// is decided by EventManager.SetOpenEventData from is_open.
		/// </summary>
		public delegate void CallBack(bool isSuccess, bool isEvent);

		public delegate void CallBackPushData(bool isSuccess, TEventEpisodeTalk tEventEpisodeTalk, string mapEventMessage);

		/// <summary>
		/// Shape of the push reply: the talk to preview for a talk event, the message for a map
		/// event.
		/// </summary>
		private class EventPushData
		{
			public TEventEpisodeTalk t_event_episode_talk;
			public string map_event_message;
		}

		/// <summary>
		/// Loads the user's events. The callers pick the open one themselves (SetOpenEventData)
		/// when isEvent is true.
		/// </summary>
		public void GetEvent(CallBack callback)
		{
			WWWForm form = new WWWForm();
			form.AddField("uuid", Me.instance.getUuId());
			StartCoroutine(RequestProgress(form, false, callback));
		}

		/// <summary>
		/// Sets the tutorial progress of the open event to the given step.
		/// </summary>
		public void UpdateProgress(int progress, CallBack callback)
		{
			WWWForm form = new WWWForm();
			form.AddField("uuid", Me.instance.getUuId());
			form.AddField("progress", progress);
			StartCoroutine(RequestProgress(form, true, callback));
		}

		/// <summary>
		/// Adds event lovers points (talk event) or gems (map event) to the open event; the amount
		/// already includes the bonuses.
		/// </summary>
		public void AddEventEffects(int addEventLoversPoint, CallBack callback)
		{
			WWWForm form = new WWWForm();
			form.AddField("uuid", Me.instance.getUuId());
			form.AddField("add_event_lovers_point", addEventLoversPoint);
			StartCoroutine(RequestProgress(form, true, callback));
		}

		/// <summary>
		/// Sends the gems left after a purchase on the map (the new total, not the cost).
		/// </summary>
		public void UseEventGem(int gemAmount, CallBack callback)
		{
			WWWForm form = new WWWForm();
			form.AddField("uuid", Me.instance.getUuId());
			form.AddField("gem", gemAmount);
			StartCoroutine(RequestProgress(form, true, callback));
		}

		/// <summary>
		/// Sends the event candy left after use (the new total, not the amount used).
		/// </summary>
		public void UseEventCandy(int eventCandy, CallBack callback)
		{
			WWWForm form = new WWWForm();
			form.AddField("uuid", Me.instance.getUuId());
			form.AddField("event_candy", eventCandy);
			StartCoroutine(RequestProgress(form, true, callback));
		}

		/// <summary>
		/// Counts a reply of the open event: flags are sent as "1"/"0", itemId "0" means no item.
		/// The reply carries the refreshed t_event_user_reply.
		/// </summary>
		public void UpdateAddCount(bool standard, string replyWrapId, string itemId, bool first, bool isDaily, CallBack callback)
		{
			WWWForm form = new WWWForm();
			form.AddField("uuid", Me.instance.getUuId());
			form.AddField("standard", standard ? "1" : "0");
			form.AddField("event_reply_wrap_id", replyWrapId);
			form.AddField("item_id", itemId);
			form.AddField("first", first ? "1" : "0");
			form.AddField("is_daily", isDaily ? "1" : "0");
			StartCoroutine(RequestProgress(form, true, callback));
		}

		/// <summary>
		/// Asks for the newest event message to preview in the push popup.
		/// </summary>
		public void RequestPushData(CallBackPushData callback)
		{
			WWWForm form = new WWWForm();
			form.AddField("uuid", Me.instance.getUuId());
			form.AddField("push_data", "1");
			StartCoroutine(RequestPushDataProgress(form, callback));
		}

		/// <summary>
		/// Stores the reply into EventManager.Instance.EventData. After an update the open event
		/// is picked again, so OpenEventData shows the new values (progress, points, gems, candy,
		/// reply counters); after GetEvent the callers do that themselves.
		/// </summary>
		IEnumerator RequestProgress(WWWForm form, bool isUpdate, CallBack callback)
		{
			WWW www = new WWW("https://game.example/api/16/t_event.php", form);
			yield return www;

			// Only transport errors count as failure; the callers show the error dialog.
			if (www.error == null)
			{
				Debug.Log("EventAPI: " + www.text);
				// A malformed body makes JsonMapper throw inside the coroutine, and then the
				// callback is never invoked.
				TEvent[] events = JsonMapper.ToObject<TEvent[]>(www.text);
				EventManager.Instance.EventData = events;
				if (isUpdate)
				{
					EventManager.Instance.SetOpenEventData();
				}
				callback(true, events.Length > 0);
			}
			else
			{
				Debug.Log("RequestProgress: " + www.ToString() + " URL: " + www.url);
				callback(false, false);
			}
		}

		IEnumerator RequestPushDataProgress(WWWForm form, CallBackPushData callback)
		{
			WWW www = new WWW("https://game.example/api/16/t_event.php", form);
			yield return www;

			if (www.error == null)
			{
				Debug.Log("EventAPI: " + www.text);
				EventPushData pushData = JsonMapper.ToObject<EventPushData>(www.text);
				callback(true, pushData.t_event_episode_talk, pushData.map_event_message);
			}
			else
			{
				Debug.Log("RequestPushDataProgress: " + www.ToString() + " URL: " + www.url);
				callback(false, null, null);
			}
		}
	}
}
