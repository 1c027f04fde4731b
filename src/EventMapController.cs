/*
 * Coordinates the event map scene. It advances event progress on start and spends event gems
 * before opening story or talk content. Confirm methods ask the player, save current_place_id
 * under PUSH_ plus event_master_id in PlayerPrefs, and pass the gem balance left after the cost to
 * the Open methods. Those chain the gem request and then the read request, and only after both
 * succeed do they set static fields on the target controller and load the EventStory or Talk
 * scene. current_place_id comes from EventMapCell.Tapped through SetCurrentPlaceId.
 */
using UnityEngine;
using UnityEngine.UI;


using Api;
using UnityEngine.SceneManagement;

public class EventMapController : MonoBehaviour {
    /// <summary>
    /// Set by the first instance's Awake; a later instance leaves it unchanged but still adds its
    /// own API components.
    /// </summary>
    public static EventMapController Instance;

    TEventEpisodeAPI tEventEpisodeAPI;
    EventAPI EventAPI;
    EventSituationTalkAPI EventSituationTalkAPI;


    public string current_place_id;

    public void SetCurrentPlaceId (string value) {
        current_place_id = value;
    }

    void Awake()
    {
        if (Instance == null)
            Instance = this;

        EventAPI = gameObject.AddComponent<EventAPI>();
        tEventEpisodeAPI = gameObject.AddComponent<TEventEpisodeAPI>();
        EventSituationTalkAPI = gameObject.AddComponent<EventSituationTalkAPI>();
    }

    void Start () {
        // Progress 2 is advanced to 3, and on success the web info popup is shown; progress 4 or
        // higher is sent back unchanged. Progress must parse as an integer.
        if(int.Parse(EventManager.Instance.OpenEventData.progress) == 2){
            LoadingManager.Instance.ViewLoadingProcess();
            EventAPI.UpdateProgress(3, (bool isSuccess, bool isEvent) => {
                LoadingManager.Instance.HiddenLoadingProcess ();
                if(isSuccess){
                    EventMapPopupController.Instance.ShowEventWebInfoPopup();
                }
            });
        }


        if(int.Parse(EventManager.Instance.OpenEventData.progress) >= 4) {
            LoadingManager.Instance.ViewLoadingProcess();
            EventAPI.UpdateProgress(int.Parse(EventManager.Instance.OpenEventData.progress), (bool isSuccess, bool isEvent) => {
                if(isSuccess){

                }
                LoadingManager.Instance.HiddenLoadingProcess ();
            });
        }
    }



    /// <summary>
    /// gemAmount is the balance after spending, not the cost (see SubtractionGem). An empty
    /// still_id is sent as an empty string. On full success the loading overlay is left up while
    /// ReadEventStory loads a new scene.
    /// </summary>
    public void OpenEventStoryByGem(TEventEpisode eventEpisode, int gemAmount){
        LoadingManager.Instance.ViewLoadingProcess ();

        string stillName = string.Empty;
        if(StringUtil.isNotNullOrNotEmpty(eventEpisode.still_id)){
            stillName = eventEpisode.still_id;
        }

        // If spending fails an error is shown and the loading screen is hidden.
        EventAPI.UseEventGem(gemAmount, (bool isSuccess, bool isEvent) => {
            if(isSuccess){
                // The episode is marked read only after the gem request succeeds, and badges are
                // refreshed before the scene change.
                tEventEpisodeAPI.Readed(eventEpisode.event_episode_id, stillName, (bool isUpdateSuccess) => {
                    if(isUpdateSuccess){
                        UserStatusManager.instance.setBadges ();
                        ReadEventStory(eventEpisode);
                    } else {
                        PopupManager.instance.ShowNetWorkErrDialog ();
                    }
                });
            } else {
                PopupManager.instance.ShowNetWorkErrDialog ();
                LoadingManager.Instance.HiddenLoadingProcess ();
            }
        });
    }


    public void OpenEventTalkByGem(TEventEpisode eventEpisode, int gemAmount){
        LoadingManager.Instance.ViewLoadingProcess ();

        TEventEpisodeTalk eventEpiaodeTalk = eventEpisode.t_event_episode_talk;


        EventAPI.UseEventGem(gemAmount, (bool isSuccess, bool isEvent) => {
            if(isSuccess){
                // The talk read request needs the event_user_id of the event that owns the talk,
                // looked up by its event_master_id.
                EventSituationTalkAPI.RequestRead (eventEpiaodeTalk.event_master_id, eventEpiaodeTalk.event_episode_talk_id, 
                    EventManager.Instance.GetEventDataById (eventEpiaodeTalk.event_master_id).event_user_id, 
                    (bool isReadedSuccess, TEventStoryTalk[] _tEventStoryTalk, TEventEpisodeTalkGroupMember[] _tEventEpisodeTalkGroupMember, TEpisodeTalkGroup[] _tEpisodeTalkGroup) => {
                    if (isReadedSuccess) {
                        LoadEventStoryTalk (eventEpisode.t_event_episode_talk);
                    } else {
                        PopupManager.instance.ShowNetWorkErrDialog ();
                        LoadingManager.Instance.HiddenLoadingProcess ();
                    }
                });
            } else {
                PopupManager.instance.ShowNetWorkErrDialog ();
                LoadingManager.Instance.HiddenLoadingProcess ();
            }
        });
    }

    
    public void ConfirmOpenEventStory(TEventEpisode eventEpisode){
        PopupManager.instance.ShowSelect (eventEpisode.episode_name + " " +  eventEpisode.episode_title, "ジェムを" + eventEpisode.gem +"消費して\nイベントストーリーを開放しますか？", (bool isSuccess) => {
            
            if (isSuccess) {
                // Saved before spending, so the map marks this place on return even if a later
                // request fails.
                PlayerPrefs.SetString("PUSH_" + eventEpisode.event_master_id, current_place_id);
                OpenEventStoryByGem(eventEpisode, SubtractionGem(int.Parse(eventEpisode.gem)));
            }
        });
    }


    public void ConfirmOpenEventTalk(TEventEpisode eventEpisode){
        PopupManager.instance.ShowSelect (eventEpisode.t_event_episode_talk.title, "ジェムを" + eventEpisode.gem_talk +"消費して\nイベントGAOトークを開放しますか？", (bool isSuccess) => {
            
            if (isSuccess) {
                PlayerPrefs.SetString("PUSH_" + eventEpisode.event_master_id, current_place_id);
                OpenEventTalkByGem(eventEpisode, SubtractionGem(int.Parse(eventEpisode.gem_talk)));
            }
        });
    }


    /// <summary>
    /// Returns the event gem balance minus the cost; for example, a balance of 100 and a cost of 30
    /// give 70. The result can be negative.
    /// </summary>
    private int SubtractionGem(int gem){
        int gemAmount = int.Parse(EventManager.Instance.OpenEventData.event_gem) - gem;
        return gemAmount;
    }
      
    public void LoadEventStoryTalk(TEventEpisodeTalk eventEpisodeTalk){
        PlayerPrefs.SetString("PUSH_" + eventEpisodeTalk.event_master_id, current_place_id);

        // Static flags are set before the scene load so the Talk scene can read them on start.
        TalkController.fromEventPush = true;

        EventStoryTalkController.tEventEpisodeTalk = eventEpisodeTalk;

        AppUtil.LoadLevel ("Talk");
    }

    public void LoadStoryTalk(TUserEpisodeTalk episodeTalk){
        PlayerPrefs.SetString("PUSH_" + episodeTalk.event_master_id, current_place_id);

        TalkController.FromEventMapToSituationTalk = true;

        StoryTalkController.tEpisodeTalk = episodeTalk;

        AppUtil.LoadLevel ("Talk");
    }

    public void ReadEventStory(TEventEpisode eventEpisode){
        Debug.Log("ReadEventStory");
        // Only a value that Validate.IsNumeric accepts is saved; otherwise the previous PUSH_
        // entry stays.
        if(Validate.IsNumeric(current_place_id)){
            PlayerPrefs.SetString("PUSH_" + eventEpisode.event_master_id, current_place_id);
        }
        
        EventStoryController.eventEpisodeId = eventEpisode.event_episode_id;
        EventManager.Instance.SetCurrentEventEpisode(eventEpisode);
        AppUtil.LoadLevel ("EventStory");
    }
}
