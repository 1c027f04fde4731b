/*
 * Drives the popups of the event story scene: it fades and scales the log list in and out, opens
 * the finish panel, and routes the player away once the story is read. ShowStoryFinish only stores
 * the episode id and still file name and activates the panel. RequestReaded reads
 * EventStoryController's static episode to choose the next scene. It then clears that episode, so
 * the episode must still be set when RequestReaded runs.
 */
using UnityEngine;
using System;
using System.Collections;
using Api;
using UnityEngine.UI;

// イベントストーリーポップアップ
public class EventStoryPopupController : MonoBehaviour {
	/// <summary>
	/// Set only by the first Awake; later instances leave it pointing at the first one.
	/// </summary>
	public static EventStoryPopupController Instance;

	// ログ一覧
	public GameObject Log;

	// 読み終わりパネル
	public GameObject StoryFinish;

	string ThisEventEpisodeId;
	string ThisStillFileName;

	private TEventEpisodeAPI tEventEpisodeAPI;
	private CharaAPI Charas;

	private void Awake() {
		if (Instance == null)
		{
			Instance = this;
		}

		tEventEpisodeAPI = gameObject.AddComponent<TEventEpisodeAPI>();
		Charas = gameObject.AddComponent<CharaAPI>();
	}

	// ログ一覧開くボタンを押したとき
	public void ShowLog()
	{
		Log.SetActive (true);
		// The log fades in from transparent while shrinking from 1.4x to normal size over 0.2
		// seconds.
		StartCoroutine (DoLerpAlphaScale (Log.GetComponent<CanvasGroup> (), 0f, 1f, 1.4f, 1.0f, 0.2f, () => { }));
	}

	// ログ一覧閉じるボタンを押したとき
	public void HideLog()
	{
		// Reverse animation over 0.15 seconds; the log is deactivated only in the callback, so it
		// stays visible while fading.
		StartCoroutine(DoLerpAlphaScale( Log.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () => {
				Log.SetActive(false);
				})
			);
	}

	// 読み終わりパネルを表示
	public void ShowStoryFinish(string event_episode_id,string still_file)
	{
		ThisEventEpisodeId = event_episode_id;
		ThisStillFileName = still_file;
		StoryFinish.SetActive (true);
	}

	public delegate void Action();

	// 既読登録リクエスト
	public void RequestReaded()
	{

		// With an open event, the scene depends on the event kind; if it is neither map nor talk,
		// no scene is loaded, though the state below is still cleared.
		if (EventManager.Instance.IsOpen () && EventStoryController.eventEpisode != null) {
			TEvent tEvent = EventManager.Instance.GetEventDataById (EventStoryController.eventEpisode.event_master_id);

			// マップイベントだったら
			if (EventManager.Instance.IsMap (tEvent.event_master_id)) {
				AppUtil.LoadLevel ("EventMap");
			// トークイベントだったら
			} else if (EventManager.Instance.IsTalk (tEvent.event_master_id)) {
				MypageActiveController.toShowStory = true;
				CharaStoryController.EventEpisodeIdFromStory = EventStoryController.eventEpisode.event_episode_id;
				AppUtil.LoadLevel("Mypage");
			}

		} else {
			MypageActiveController.toShowStory = true;
			if (EventStoryController.eventEpisode != null) CharaStoryController.EventEpisodeIdFromStory = EventStoryController.eventEpisode.event_episode_id;
			AppUtil.LoadLevel("Mypage");
		}
			
		// Cleared after the scene load is requested, so every value above was read before being
		// discarded.
		EventStoryController.eventEpisodeId = null;
		EventStoryController.eventEpisode = null;

	}

	// 駆動
	public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action  callback){
		float timer = 0;
		c.gameObject.SetActive(true); 
		c.alpha = fromAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);
		// Example: time 0.2 and deltaTime 0.05 give t = 0.25, 0.5, 0.75, 1, then 1.25, which
		// Mathf.Lerp clamps to 1; the loop then exits and the final assignments snap to the exact
		// targets.
		while(timer <= time) {
			timer += Time.deltaTime;
			c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
			c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
			yield return null;
		}
		c.alpha = toAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);
		if (callback != null) {
			callback ();
		}
	}

}
