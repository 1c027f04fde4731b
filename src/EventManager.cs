/*
 * Keeps one persistent component that fetches event data from the server through an EventAPI
 * component, picks the open event and answers questions about it for the talk and map screens.
 * Init starts a fetch. Its callback calls SetOpenEventData, which caches the open TEvent, splits
 * its comma-separated reply-id strings and parses the falling-object numbers. Most keyword and
 * point helpers read those cached arrays, so they need an open event with at least one
 * t_event_user_reply entry. Point additions go through EventAPI.AddEventEffects and then drive
 * popup effects and a per-category gain list, while a coroutine counts down to publish_end using
 * realtimeSinceStartup, sampled in Update.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System;

public class EventManager : MonoBehaviour
{
    /// <summary>
    /// Signature used by AddEventLoversPoint, which invokes it with true once the server call has
    /// succeeded.
    /// </summary>
    public delegate void GemCallBack(bool isSuccess);

    /// <summary>
    /// Set by the first Awake; later copies destroy themselves, so all static access reaches this
    /// object.
    /// </summary>
    public static EventManager Instance;
    /// <summary>
    /// All events known to the client. GetEventDataOpen and GetEventDataById read it, but this
    /// class never assigns it.
    /// </summary>
    public TEvent[] EventData;
    /// <summary>
    /// The currently open event, or null when none is running; IsOpen is only a null test on it.
    /// </summary>
    public TEvent OpenEventData;
    /// <summary>
    /// Set true once a fetch reports an event; nothing in this class sets it back to false.
    /// </summary>
    public bool isSetData;
    /// <summary>
    /// Becomes true when any non-open event has an event_user_id; only Init clears it.
    /// </summary>
    public bool HasCloseData;
    public GameObject EventLoversEffectObjL;
    public GameObject EventLoversEffectObjHalf;

    /// <summary>
    /// Seconds between the start of the countdown and publish_end; Update advances SpentTime only
    /// while this is above zero.
    /// </summary>
    public float TimeToEventEnd;
    public float SpentTime;
    public float RealTime;
    /// <summary>
    /// Raised when the countdown finishes; ResetTimer lowers it.
    /// </summary>
    public bool Reboot;
    /// <summary>
    /// realtimeSinceStartup captured when the countdown starts, used as the base for SpentTime.
    /// </summary>
    private float TimeFromSplash;

    /// <summary>
    /// Added by Init on this GameObject and used for every server call in the class.
    /// </summary>
    private Api.EventAPI EventAPI;
    /// <summary>
    /// Per-category gains that AddEventLoversPoint displays and zeroes; nothing in this class
    /// increments them.
    /// </summary>
    public int LoversPointEvent;
    public int LoversPointNewKeyword;
    public int LoversPointDailyKeyword;
    public int LoversPointKeyword;
    public int LoversPointEventAvatarBonus;

    public TEventEpisode EventEpisode;
    public TEventMap EventMap;
    /// <summary>
    /// The episode list matched against EventMap.event_episodes in IsRead.
    /// </summary>
    public TEventEpisode[] EventEpisodes;

    /// <summary>
    /// Returns true at once when there is no current episode or it is already read. Otherwise it
    /// matches each map episode against the episode list by event_episode_id and returns true on
    /// the first match whose is_read is "1" while the map's is_talk is not "2". The outer break
    /// then stops both loops. A missing map or list gives false.
    /// </summary>
    public bool IsRead()
    {
        bool isAllRead = false;
        if (EventEpisode == null)
        {
            return true;
        }
        else if (EventEpisode.is_read.Equals("1"))
        {
            return true;
        }
        else
        {
            if (EventMap != null && EventEpisodes != null)
            {
                for (int j = 0; j < EventMap.event_episodes.Length; j++)
                {
                    for (int i = 0; i < EventEpisodes.Length; i++)
                    {
                        if (EventMap.event_episodes[j].event_episode_id.Equals(EventEpisodes[i].event_episode_id))
                        {
                            if (EventEpisode == null)
                            {
                                if (EventEpisodes[i].t_episode_talk != null)
                                {

                                }
                                EventEpisode = EventEpisodes[i];
                            }
                            if (EventEpisodes[i].is_read.Equals("1") && (!EventMap.is_talk.Equals("2")))
                            {
                                isAllRead = true;
                                break;
                            }
                        }
                    }
                    if (isAllRead)
                    {
                        break;
                    }
                }
            }
        }
        return isAllRead;
    }

    /// <summary>
    /// The setters store the references as given; IsRead and GetCurrentEventEpisode read them
    /// later.
    /// </summary>
    public void SetCurrentEventEpisodes(TEventEpisode[] EventEpisodes_)
    {
        this.EventEpisodes = EventEpisodes_;
    }

    public void SetCurrentEventMap(TEventMap EventMap_)
    {
        this.EventMap = EventMap_;
    }

    public void SetCurrentEventEpisode(TEventEpisode EventEpisode_)
    {
        this.EventEpisode = EventEpisode_;
    }

    public TEventEpisode GetCurrentEventEpisode()
    {
        return EventEpisode;
    }


    /// <summary>
    /// DontDestroyOnLoad keeps the first instance across scene loads. A copy in a later scene
    /// destroys its whole GameObject, so it never calls Init or starts a second fetch.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
            Init();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// The EventAPI component is added only once, so calling Init again refetches without stacking
    /// components. OpenEventData and HasCloseData are cleared first, so a result with no event
    /// leaves them empty.
    /// </summary>
    public void Init()
    {
        if (EventAPI == null)
        {
            EventAPI = this.gameObject.AddComponent<Api.EventAPI>();
        }
        HasCloseData = false;
        OpenEventData = null;
        SetEventData();
    }

    public void SetEventData()
    {
        // On success with an event, caches it and starts the end-of-event countdown. With no
        // event, clears the open event and the timer. On a network failure, shows the error dialog
        // and leaves the cached state as it was.
        EventAPI.GetEvent(delegate (bool isSuccess, bool isEvent)
        {
            if (isSuccess)
            {
                if (isEvent)
                {
                    isSetData = true;
                    SetOpenEventData();
                    if (IsOpen())
                    {
                        StartCoroutine(EventFinishTimeCulcurate());
                    }
                }
                else
                {
                    DebugUtil.Log("イベントやってないよ");
                    Instance.OpenEventData = null;
                    Instance.ResetTimer();
                }
            }
            else
            {
                // 通信エラーポップアップ
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    /// <summary>
    /// Same fetch as SetEventData but wrapped in the loading overlay, which is hidden in every
    /// branch. It neither starts the countdown nor clears OpenEventData when no event is running.
    /// </summary>
    public void SetEventDataActiveLoad()
    {
        LoadingManager.Instance.ViewLoadingProcess();
        EventAPI.GetEvent(delegate (bool isSuccess, bool isEvent)
        {
            if (isSuccess)
            {
                if (isEvent)
                {
                    isSetData = true;
                    SetOpenEventData();
                }
                else
                {
                    DebugUtil.Log("イベントやってないよ");
                }
            }
            else
            {
                // 通信エラーポップアップ
                PopupManager.instance.ShowNetWorkErrDialog();
            }
            LoadingManager.Instance.HiddenLoadingProcess();
        });
    }

    public void SetOpenEventData()
    {
        // When several events are open, the last one in EventData wins.
        OpenEventData = GetEventDataOpen();

        // Only the first user-reply entry is expanded. Each comma list becomes an array, so "3,7"
        // gives {"3","7"} and a string without commas gives a one-element array; the keyword
        // helpers below depend on these arrays.
        if (Instance.IsOpen())
        {
            // 最初にしか耐えれない。
            Instance.OpenEventData.t_event_user_reply[0].itemIds = Instance.OpenEventData.t_event_user_reply[0].item_ids.Split(',');
            Instance.OpenEventData.t_event_user_reply[0].eventReplyWrapIds = Instance.OpenEventData.t_event_user_reply[0].event_reply_wrap_ids.Split(',');
            Instance.OpenEventData.t_event_user_reply[0].eventReplyWrapIdsFirst = Instance.OpenEventData.t_event_user_reply[0].event_reply_wrap_ids_first.Split(',');
            Instance.OpenEventData.t_event_user_reply[0].eventReplyWrapIdsDaily = Instance.OpenEventData.t_event_user_reply[0].event_reply_wrap_ids_daily.Split(',');

            // The three falling-object values arrive as strings and are parsed once here into the
            // float fields.
            Instance.OpenEventData.falling_obj.GenerateSpan = float.Parse(Instance.OpenEventData.falling_obj.generate_span);
            Instance.OpenEventData.falling_obj.FallSpeed = float.Parse(Instance.OpenEventData.falling_obj.fall_speed);
            Instance.OpenEventData.falling_obj.ShakeSpeed = float.Parse(Instance.OpenEventData.falling_obj.shake_speed);


        }
    }

    // イベント開催中判定
    public bool IsOpen()
    {
        if (OpenEventData != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // 淫紋会話用かどうか
    public bool IsTalk(string eventMasterId)
    {
        // IsTalk and IsMap need eventMasterId to match an entry in EventData, because the lookup
        // result is dereferenced directly. Type "1" means talk and "2" means map; any other value
        // makes both false.
        if (GetEventDataById(eventMasterId).event_type_id.Equals("1"))
        {
            return true;
        }
        return false;
    }
    // マップイベントかどうか
    public bool IsMap(string eventMasterId)
    {
        if (GetEventDataById(eventMasterId).event_type_id.Equals("2"))
        {
            return true;
        }
        return false;
    }

    // 次のレベルに必要なポイント
    public string GetNecessaryPoint()
    {
        // Points are cumulative, so level-relative values subtract past_necessary_point. Example:
        // past 100, next 300 and current 180 give 200 here, 80 in GetNowPoint and 120 in
        // GetLevelUpNecessaryPoint.
        return (int.Parse(OpenEventData.next_necessary_point) - int.Parse(OpenEventData.past_necessary_point)).ToString();
    }

    // 現在ポイント
    public string GetNowPoint()
    {
        return (int.Parse(OpenEventData.event_lovers_point) - int.Parse(OpenEventData.past_necessary_point)).ToString();
    }

    // エフェクト用次のレベルに必要なポイント
    public string GetLevelUpNecessaryPoint()
    {
        return (int.Parse(OpenEventData.next_necessary_point) - int.Parse(OpenEventData.event_lovers_point)).ToString();
    }

    // 淫紋のレベルの合計ボーナスの取得
    public int GetSumEventEffectAmount()
    {
        // Sums effect_amount over every item of every character status that is owned (has_get
        // "1"), belongs to the open event and has item_kind "2". Returns 0 when no event is open.
        int sumEffectAmount = 0;
        if (IsOpen())
        {
            for (int i = 0; i < Chara.instance.Status.Length; i++)
            {
                for (int j = 0; j < Chara.instance.Status[i].t_item.Length; j++)
                {
                    if (Chara.instance.Status[i].t_item[j].event_master_id != null
                        && Chara.instance.Status[i].t_item[j].has_get.Equals("1")
                        && Chara.instance.Status[i].t_item[j].event_master_id.Equals(OpenEventData.event_master_id)
                        && Chara.instance.Status[i].t_item[j].item_kind.Equals("2"))
                    {
                        sumEffectAmount += int.Parse(Chara.instance.Status[i].t_item[j].effect_amount);
                    }
                }
            }
        }
        return sumEffectAmount;
    }

    // アクティブなイベントのETventの取得
    public TEvent GetEventDataOpen()
    {
        TEvent eventData = null;
        for (int i = 0; i < EventData.Length; i++)
        {
            if (EventData[i].is_open.Equals("1"))
            {
                eventData = EventData[i];
            }
            else if (EventData[i].event_user_id != null)
            {
                HasCloseData = true;
            }
        }
        return eventData;
    }
    public TEvent GetEventDataById(string eventMasterId)
    {
        // Scans the whole array, so when ids repeat the last match is returned. Returns null when
        // EventData is null or nothing matches.
        TEvent eventData = null;
        if (EventData != null)
        {
            int i = 0;
            for (i = 0; i < EventData.Length; i++)
            {
                if (EventData[i].event_master_id.Equals(eventMasterId))
                {
                    eventData = EventData[i];
                }
            }
        }
        return eventData;
    }

    // 親密度加算
    public void AddEventLoversPoint(int addEventLoversPoint, GemCallBack callback)
    {
        // The value stored under before_levelup_event_lovers_point depends on the event type: the
        // lovers level for talk events, the gem count for map events, otherwise "0". It is saved
        // before the request goes out.
        string beforeLeveL = "0";
        if (Instance.IsTalk(Instance.OpenEventData.event_master_id))
        {
            beforeLeveL = OpenEventData.event_lovers_level;
        }
        if (Instance.IsMap(Instance.OpenEventData.event_master_id))
        {
            beforeLeveL = OpenEventData.event_gem;
        }

        PlayerPrefs.SetString("before_levelup_event_lovers_point", beforeLeveL);
        EventAPI.AddEventEffects(addEventLoversPoint, delegate (bool isSuccess, bool isEvent)
        {
            if (isSuccess)
            {
                // The callback runs before any effect starts and is called only in this success
                // branch.
                callback(true);

                DebugUtil.Log("イベント親密度を " + addEventLoversPoint + " 追加");
                if (Instance.IsMap(Instance.OpenEventData.event_master_id))
                {
                    // When SocketIOManager has set isAddLoversPoint, the half-size variant of the
                    // effect is shown instead of the full one. The flag is cleared at the end of
                    // the success branch.
                    if (SocketIOManager.instance.isAddLoversPoint)
                    {
                        StartEventGemAnimationHalf(addEventLoversPoint);
                    }
                    else
                    {
                        StartEventGemAnimation(addEventLoversPoint);
                    }
                }
                else if (Instance.IsTalk(Instance.OpenEventData.event_master_id))
                {
                    if (SocketIOManager.instance.isAddLoversPoint)
                    {
                        StartLoversAnimationHalf(addEventLoversPoint);
                    }
                    else
                    {
                        StartLoversAnimationL(addEventLoversPoint);
                    }
                }

                // Only categories above zero are shown. The counters are zeroed only inside this
                // branch, so without a gain list controller they carry over to the next call.
                if (FreeTalkGainListController.Instance != null)
                {
                    if (Instance.IsTalk(Instance.OpenEventData.event_master_id))
                    {
                        if (LoversPointEvent > 0)
                        {
                            FreeTalkGainListController.Instance.ShowLoversPointEvent(LoversPointEvent);
                        }
                        if (LoversPointNewKeyword > 0)
                        {
                            FreeTalkGainListController.Instance.ShowLoversPointNewKeyword(LoversPointNewKeyword);
                        }
                        if (LoversPointDailyKeyword > 0)
                        {
                            FreeTalkGainListController.Instance.ShowLoversPointDailyKeyword(LoversPointDailyKeyword);
                        }
                        if (LoversPointKeyword > 0)
                        {
                            FreeTalkGainListController.Instance.ShowLoversPointKeyword(LoversPointKeyword);
                        }
                        if (LoversPointEventAvatarBonus > 0)
                        {
                            FreeTalkGainListController.Instance.ShowLoversPointEventAvatarBonus(LoversPointEventAvatarBonus);
                        }
                    }
                    // 淫紋
                    else if (Instance.IsMap(Instance.OpenEventData.event_master_id))
                    {
                        if (LoversPointEvent > 0)
                        {
                            FreeTalkGainListController.Instance.ShowGemEvent(LoversPointEvent);
                        }
                        if (LoversPointNewKeyword > 0)
                        {
                            FreeTalkGainListController.Instance.ShowGemEventNewKeyword(LoversPointNewKeyword);
                        }
                        if (LoversPointDailyKeyword > 0)
                        {
                            FreeTalkGainListController.Instance.ShowGemEventDailyKeyword(LoversPointDailyKeyword);
                        }
                        if (LoversPointKeyword > 0)
                        {
                            FreeTalkGainListController.Instance.ShowGemEventKeyword(LoversPointKeyword);
                        }
                        if (LoversPointEventAvatarBonus > 0)
                        {
                            FreeTalkGainListController.Instance.ShowGemEventAvatarBonus(LoversPointEventAvatarBonus);
                        }
                    }

                    LoversPointEvent = 0;
                    LoversPointNewKeyword = 0;
                    LoversPointDailyKeyword = 0;// イベント用（見えないキーワードを見つけた時のボーナス）
                    LoversPointKeyword = 0;
                    LoversPointEventAvatarBonus = 0;
                }
                SocketIOManager.instance.isAddLoversPoint = false;

            }
        });
    }

    /// <summary>
    /// Overlay-wrapped variant that always records event_lovers_level and always plays the
    /// full-size lovers effect, whatever the event type. On failure it only hides the overlay.
    /// </summary>
    public void AddEventLoversPointLoad(int addEventLoversPoint)
    {
        LoadingManager.Instance.ViewLoadingProcess();
        PlayerPrefs.SetString("before_levelup_event_lovers_point", OpenEventData.event_lovers_level);
        EventAPI.AddEventEffects(addEventLoversPoint, delegate (bool isSuccess, bool isEvent)
        {
            if (isSuccess)
            {
                StartLoversAnimationL(addEventLoversPoint);
            }
            LoadingManager.Instance.HiddenLoadingProcess();
        });
    }

    public void StartLoversAnimationL(int addEventLoversPoint)
    {
        PopupManager.instance.ShowEventLoversEffect(addEventLoversPoint);
    }

    public void StartLoversAnimationHalf(int addEventLoversPoint)
    {
        PopupManager.instance.ShowEventLoversEffectHalf(addEventLoversPoint);
    }

    public void StartEventGemAnimation(int addEventLoversPoint)
    {
        PopupManager.instance.ShowEventGemEffect(addEventLoversPoint);
    }
    public void StartEventGemAnimationHalf(int addEventLoversPoint)
    {
        PopupManager.instance.ShowEventGemEffectHalf(addEventLoversPoint);

    }

    //リプライ数更新
    public void UpdateAddCount(int standardPoint, string replyWrapId, string itemId, int firstKeywordPoint, bool isDaily)
    {
        // A standard reply counts only when points were earned and no item was used (itemId "0");
        // the first-keyword flag follows firstKeywordPoint > 0. Example: standardPoint 5 with
        // itemId "12" sends standard as false.
        var standard = false;    //通常リプライ
        if (standardPoint > 0 && itemId.Equals("0"))
        {
            standard = true;
        }

        var first = false;    //初回リプライ
        if (firstKeywordPoint > 0)
        {
            first = true;
        }

        LoadingManager.Instance.ViewLoadingProcess();

        EventAPI.UpdateAddCount(standard, replyWrapId, itemId, first, isDaily, delegate (bool isSuccess, bool isEvent)
        {
            if (isSuccess)    //通信成功
            {
                if (isEvent)    //イベント開催中
                {
                    // Talk-screen keywords are refreshed only while an event is still cached and a
                    // talk controller exists.
                    if (IsOpen())    //APIをたたくアクションが終わったかどうか
                    {
                        if (FreeTalkController.Instance != null)
                        {
                            FreeTalkController.Instance.SetEventKeyword();
                        }
                    }
                }
            }
            else    //通信エラー
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
            // The overlay is hidden after both success and failure.
            LoadingManager.Instance.HiddenLoadingProcess();
        }
        );
    }

    public string getKeywordList()
    {
        // Builds one entry per keyword in wrap order, each followed by ", ". Keywords whose wrap
        // id is among the user's collected ids are prefixed with "○". Example: keywords A and B
        // with only B collected give "A, ○B, ", trailing separator included.
        string _list = string.Empty;
        for (int i = 0; i < OpenEventData.event_reply_keyword_data.t_event_reply_wrap.Length; i++)
        {
            var _word = OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].keyword + ", ";
            for (int j = 0; j < OpenEventData.t_event_user_reply[0].eventReplyWrapIds.Length; j++)
            {
                if (OpenEventData.t_event_user_reply[0].eventReplyWrapIds[j].Equals(OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].event_reply_wrap_id))
                {
                    _word = "○" + OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].keyword + ", ";
                    break;
                }
            }
            _list += _word;
        }
        return _list;
    }

    public string findKeyword(string eventReplyId)
    {
        // Returns the wrap id of the first inner keyword with this reply id, or "0" when none
        // matches.
        string _eventReplyWrapId = "0";
        for (int i = 0; i < OpenEventData.event_reply_keyword_data.t_event_reply_keyword_innner.Length; i++)
        {
            if (OpenEventData.event_reply_keyword_data.t_event_reply_keyword_innner[i].event_reply_id.Equals(eventReplyId))
            {
                _eventReplyWrapId = OpenEventData.event_reply_keyword_data.t_event_reply_keyword_innner[i].event_reply_wrap_id;
                break;
            }
        }
        return _eventReplyWrapId;
    }

    public bool isKeywordByText(string text)
    {
        var _isKeyword = false;
        for (int i = 0; i < OpenEventData.event_reply_keyword_data.t_event_reply_wrap.Length; i++)
        {
            // IndexOf >= 0 acts as a substring test, and the first keyword found stops the scan.
            if ((0) <= text.IndexOf(OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].keyword))
            {
                _isKeyword = true;
                break;
            }
        }
        return _isKeyword;
    }

    public string ChangeColorKeywordByText(string text)
    {
        // Only the first keyword in wrap order that occurs in the text is colored, but Replace
        // wraps every occurrence of it in a rich-text color tag. Later keywords stay plain even if
        // present.
        for (int i = 0; i < OpenEventData.event_reply_keyword_data.t_event_reply_wrap.Length; i++)
        {
            if ((0) <= text.IndexOf(OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].keyword))
            {
                string keyword = OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].keyword;
                text = text.Replace(keyword, "<color=#FF007F>" + keyword + "</color>");
                break;
            }
        }
        return text;
    }

    public bool HasEventWrapReply(string replyWrapId)
    {
        // Checks the collected ids and then the daily ids; the first-time ids are not consulted.
        var hasWrapId = false;
        for (int i = 0; i < OpenEventData.t_event_user_reply[0].eventReplyWrapIds.Length; i++)
        {
            if (OpenEventData.t_event_user_reply[0].eventReplyWrapIds[i].Equals(replyWrapId))
            {
                hasWrapId = true;
                break;
            }
        }
        if (!hasWrapId)
        {
            for (int i = 0; i < OpenEventData.t_event_user_reply[0].eventReplyWrapIdsDaily.Length; i++)
            {
                if (OpenEventData.t_event_user_reply[0].eventReplyWrapIdsDaily[i].Equals(replyWrapId))
                {
                    hasWrapId = true;
                    break;
                }
            }
        }
        return hasWrapId;
    }

    public int getAddEventSpecialValue(string replyWrapId)
    {
        var num = 0;
        // The special value applies only to a wrap id not yet in the collected or daily lists.
        // Returns 0 otherwise, or when no wrap has this id.
        if (!HasEventWrapReply(replyWrapId))
        {
            for (int i = 0; i < OpenEventData.event_reply_keyword_data.t_event_reply_wrap.Length; i++)
            {
                if (OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].event_reply_wrap_id.Equals(replyWrapId))
                {
                    num = int.Parse(OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].add_event_special_value);
                    break;
                }
            }
        }
        return num;
    }

    //イベント用（見えないキーワードを見つけた時のボーナス）
    private bool HasFirstWrapIds(string replyWrapId)
    {
        // True when the id is in the first-time list, unless the matching wrap's first_value is
        // "0". If no wrap has the id, it stays true.
        var hasWrapId = false;
        for (int i = 0; i < OpenEventData.t_event_user_reply[0].eventReplyWrapIdsFirst.Length; i++)
        {
            if (OpenEventData.t_event_user_reply[0].eventReplyWrapIdsFirst[i].Equals(replyWrapId))
            {
                hasWrapId = true;
                break;
            }
        }
        if (hasWrapId)
        {
            for (int i = 0; i < OpenEventData.event_reply_keyword_data.t_event_reply_wrap.Length; i++)
            {
                if (OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].event_reply_wrap_id.Equals(replyWrapId))
                {
                    if (OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].first_value.Equals("0"))
                    {
                        hasWrapId = false;
                    }
                    break;
                }
            }
        }
        return hasWrapId;
    }

    //イベント用（見えないキーワードを見つけた時のボーナス）
    public int getAddFirstSpecialValue(string replyWrapId)
    {
        var num = 0;
        // HasFirstWrapIds is false both for ids not in the first-time list and for wraps whose
        // first_value is "0". So a nonzero result comes only from an id absent from that list.
        // Example: first_value "50" with the id not listed gives 50, and a listed id gives 0.
        if (!HasFirstWrapIds(replyWrapId))
        {
            for (int i = 0; i < OpenEventData.event_reply_keyword_data.t_event_reply_wrap.Length; i++)
            {
                if (OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].event_reply_wrap_id.Equals(replyWrapId))
                {
                    num = int.Parse(OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].first_value);
                    break;
                }
            }
        }
        return num;
    }

    //デイリーキーワードかどうか
    public bool isDailyKeyword(string replyWrapId)
    {
        // The first wrap with this id decides. is_daily must be exactly "1", and an unknown id
        // gives false.
        bool _is_daily = false;
        for (int i = 0; i < OpenEventData.event_reply_keyword_data.t_event_reply_wrap.Length; i++)
        {
            if (OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].event_reply_wrap_id.Equals(replyWrapId))
            {
                if (OpenEventData.event_reply_keyword_data.t_event_reply_wrap[i].is_daily.Equals("1"))
                {
                    _is_daily = true;
                }
                break;
            }
        }

        return _is_daily;
    }

    public IEnumerator EventFinishTimeCulcurate()
    {
        // ターン経過開始時間
        // ターン時間
        TimeToEventEnd = 0;

        // 現在までに経過した時間
        SpentTime = 0;

        TimeFromSplash = Time.realtimeSinceStartup;

        // dif and days only feed the log; the countdown itself comes from the TimeSpan below.
        // Example: a dif of 200000 seconds floors to 2 days.
        double dif = UnixTime.DiffFromNow2StringTime(OpenEventData.publish_end);
        int days = (int)Math.Floor(dif / (1 * 60 * 60 * 24)); //切り捨て
        DebugUtil.Log("LAST!!  :: " + days);

        DateTime nowDateTime = DateTime.Now;


        // Dashes become slashes before DateTime.Parse, and the difference is taken against local
        // DateTime.Now.
        string strDate = OpenEventData.publish_end.Replace('-', '/');
        DateTime eventFinishDateTime = DateTime.Parse(strDate);

        DebugUtil.Log("LAST!!  :: " + eventFinishDateTime.Year + "/" + eventFinishDateTime.Month + "/" + eventFinishDateTime.Day);

        TimeSpan ts = eventFinishDateTime - nowDateTime;
        int tsDay = ts.Days; //差分の日数

        int tsHour = ts.Hours; //差分の時間
        int tsMin = ts.Minutes; //差分の分
        int tsSec = ts.Seconds; //差分の秒
        // Example: 1 day, 2 h, 3 min and 4 s give 86400 + 7200 + 180 + 4 = 93784 seconds.
        int tsSumSec = tsDay * 24 * 60 * 60 + tsHour * 60 * 60 + tsMin * 60 + tsSec;

        TimeToEventEnd = tsSumSec;

        // Polls once per frame until Update pushes SpentTime past TimeToEventEnd, and a negative
        // value ends the loop at once. It then waits one more second before raising Reboot.
        while (TimeToEventEnd >= SpentTime)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1);
        Reboot = true;

        // もしトーク中ならポップアップ
        if (LoadingManager.Instance.IsMatchSceneName("Talk"))
        {
            // The update dialog appears only while the Talk scene is active; elsewhere only Reboot
            // records the end.
            PopupManager.instance.ShowEventUpdateDialog();
        }

    }
    /// <summary>
    /// Clears the countdown. With TimeToEventEnd at 0, Update stops advancing SpentTime, but a
    /// running coroutine is not stopped.
    /// </summary>
    public void ResetTimer()
    {
        Reboot = false;

        TimeToEventEnd = 0;

        SpentTime = 0;
    }

    private void Update()
    {
        // SpentTime is measured from the captured realtimeSinceStartup, so it counts unscaled real
        // time, independent of Time.timeScale.
        if (TimeToEventEnd > 0)
        {
            SpentTime = Time.realtimeSinceStartup - TimeFromSplash;
        }
    }

}
