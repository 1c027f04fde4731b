/*
 * Fills the event level-up popup every time it is enabled: it shows the new event lovers level and
 * a "previous → new" line, then stores the new level in PlayerPrefs so the next popup shows it as
 * the previous one. It plays the level-up sound and, while the event is open, asks the server for
 * the event's talks and reveals ClearLevel when one of them matches the new level. Both buttons
 * hide the popup and clear EventHeaderController.isEventLevelUp, which lets a waiting character
 * level-up continue.
 */
using UnityEngine;
using Api;


public class EventLevelUpController : MonoBehaviour
{
	#region public
	public UnityEngine.UI.Text LvLargeText;
	public UnityEngine.UI.Text LvSmallText;
	public UnityEngine.UI.Button CloseBtn;

    public GameObject ClearLevel;


    #endregion

    void OnEnable()
	{
        // ClearLevel is hidden first so a match from an earlier opening does not carry over to
        // this one.
        ClearLevel.SetActive(false);//レベルクリア表示はリセット
		LvLargeText.text = EventManager.Instance.OpenEventData.event_lovers_level;

		// The saved value is read before it is overwritten two lines below; the order matters, or
		// the line would show the new level on both sides.
		LvSmallText.text = PlayerPrefs.GetString("before_levelup_event_lovers_point") + " → " + EventManager.Instance.OpenEventData.event_lovers_level;

        PlayerPrefs.SetString("before_levelup_event_lovers_point",EventManager.Instance.OpenEventData.event_lovers_level);

        SoundEffectPlayer.Instance.PlayLevelUp();

        if (EventManager.Instance.IsOpen()) { SearchEventSituationTalk(); }
    }
    #region レベルアップトークを取得する

    void SearchEventSituationTalk()
    {
        LoadingManager.Instance.ViewLoadingProcess();
        // Each search adds a new EventSituationTalkAPI component to this object.
        EventSituationTalkAPI API = this.gameObject.AddComponent<EventSituationTalkAPI>();
        TEvent openEventData = EventManager.Instance.OpenEventData;
        API.RequestByEventMasterId(openEventData.event_master_id, delegate(bool isSuccess, EventSituationtalk result)
        {
            if (isSuccess && result.t_event_episode_talk_group.Length > 0)
            {
                // Only the first talk group is searched; a response without groups skips the search.
                TEventEpisodeTalk[] events = result.t_event_episode_talk_group[0].t_event_episode_talk;
                for (int j = 0; j < events.Length; j++)
                {
                    if (events[j].event_lovers_level.Equals(openEventData.event_lovers_level))
                    {
                        ClearLevel.SetActive(true);//レベルクリア
                        EventStoryTalkListController.selectedEventMasterId = openEventData.event_master_id;
                        break;
                    }
                }
            }
            // Runs whether the request succeeded or not, so the loading view opened above is
            // always hidden.
            LoadingManager.Instance.HiddenLoadingProcess();
        });
    }
    #endregion

    #region クローズボタン

    /// <summary>
    /// とじるボタン
    /// </summary>
    public void OnClickClose() {
        CommonMenuPopupAdapter.instance.HideEventLevelUpPopup();
        // The talk list is reloaded only when one exists in the scene and the event is still open.
        if (FindObjectOfType<EventStoryTalkListController>() != null && EventManager.Instance.IsOpen())
        {
            FindObjectOfType<EventStoryTalkListController>().Reload(EventManager.Instance.OpenEventData.event_master_id);
        }
        // Without this reset, a StartLevelUp coroutine waiting on isEventLevelUp would never show
        // its popup.
        if(EventHeaderController.Instance != null){ EventHeaderController.Instance.isEventLevelUp = false; }
    }

    #endregion

    #region トーク画面に遷移する
    public void OnClickTransitionEventTalk() {
        CommonMenuPopupAdapter.instance.HideEventLevelUpPopup();
        if (TalkController.Instance != null) { TalkController.Instance.HideAll(); TalkController.Instance.ShowEventStoryTalkList(); }
        if (EventHeaderController.Instance != null) { EventHeaderController.Instance.isEventLevelUp = false; }
    }

    #endregion
}
