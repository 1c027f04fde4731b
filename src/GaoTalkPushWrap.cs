/*
 * Shows a push-style preview of the latest talk message and, when it is tapped, opens the talk or
 * event scene. OnEnable takes one of three routes: a tutorial preview, a standard preview, or an
 * event preview fetched from the server, depending on the static isEvent flag and the tutorial
 * progress. The static fields are shared by all instances, so push_story_talk_data and isEvent
 * have to be set before this object is enabled, and startTalk and closePopup reset them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Api;

public class GaoTalkPushWrap : MonoBehaviour
{
    /// <summary>
    /// Static so the pending push state outlives this object and can be read by other code; it goes
    /// back to true whenever the popup is used or closed.
    /// </summary>
    public static bool isEmpty = true;
    public static bool isShowing;
    public static TEpisodeTalkGroup[] push_story_talk_data;
    public GameObject GaoTalkPush;
    public GameObject GaoTalkPushSelf;
    public GameObject GaoTalkPushTuto;
    public static bool isEvent;
    public TEventEpisodeTalk PushEventEpisodeTalkData;
    private ResRequest resRequest;

    private void Awake()
    {
        resRequest = gameObject.AddComponent<ResRequest>();
    }

    private void OnEnable()
    {
        isShowing = false;
        if (!isEvent)
        {
            // Tutorial progress is stored as a string: values below 4 show the tutorial popup, and
            // 4 or above the standard one. A non-numeric value makes int.Parse throw.
            if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("4"))
            {
                ShowTuto();
            }
            else
            {
                ShowStandard();
            }
        }
        else
        {
            GetEventPush();
        }
    }

    private void GetEventPush()
    {
        EventAPI mEventAPI = gameObject.AddComponent<EventAPI>();
        // On failure nothing is shown. For a map-type event, the server's map message is displayed
        // in place of the talk, and the talk data is not kept.
        mEventAPI.RequestPushData(delegate (bool isSuccess, TEventEpisodeTalk tEventEpisodeTalk, string MapEventMessage)
        {

            if (isSuccess)
            {
                if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
                {
                    ShowEventMap(MapEventMessage);
                    return;
                }
                PushEventEpisodeTalkData = tEventEpisodeTalk;
                ShowEvent();
            }
        });
    }

    private void ShowEvent()
    {
        // A chara_id of "0" marks a message from the user, which uses the separate self popup and
        // needs no text or icon.
        if (PushEventEpisodeTalkData.t_event_story_talk[0].chara_id.Equals("0"))
        {
            GaoTalkPushSelf.SetActive(true);
            return;
        }

        string str = PushEventEpisodeTalkData.t_event_story_talk[0].message;
        // A message containing a stamp tag is not shown as it is; a fixed notice naming the sender
        // replaces it.
        if (0 <= str.IndexOf("[stamp:"))
        {
            str = Chara.instance.getCharaName(PushEventEpisodeTalkData.t_event_story_talk[0].chara_id) + "が\nスタンプを送信しました";
        }
        else
        {
			str = StringUtil.replacedByTalkingText(str);
            // Carriage returns, newlines and <br> tags are stripped so the preview text renders on
            // a single line.
            str = str.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("<br>", string.Empty);
        }
        GaoTalkPush.transform.FindChild("Bg/PoppupBg/TalkText").GetComponent<Text>().text = str;
        // The popup is activated inside the icon callback, so it appears only after the icon
        // request has answered.
        resRequest.GetEventGroupIcon("icon_s.png", EventManager.Instance.OpenEventData.event_master_id, delegate (bool isSuccess, Sprite sp)
        {
            GaoTalkPush.transform.FindChild("Bg/PoppupBg/Icon").GetComponent<Image>().sprite = sp;
            sp = null;
            GaoTalkPush.SetActive(true);
        });
    }

    private void ShowEventMap(string mapEventMessage)
    {
        GaoTalkPush.transform.FindChild("Bg/PoppupBg/TalkText").GetComponent<Text>().text = mapEventMessage;
        GaoTalkPush.transform.FindChild("Bg/PoppupBg/ReplyButton/Text").GetComponent<Text>().text = "行ってみる";
        resRequest.GetEventGroupIcon("icon_s.png", EventManager.Instance.OpenEventData.event_master_id, delegate (bool isSuccess, Sprite sp)
        {
            GaoTalkPush.transform.FindChild("Bg/PoppupBg/Icon").GetComponent<Image>().sprite = sp;
            sp = null;
            GaoTalkPush.SetActive(true);
        });
    }

    private void ShowTuto()
    {
        // With no pending talk data the method returns at once, and no popup is shown.
        if (push_story_talk_data == null)
        {
            return;
        }
        // Only the first message of the first episode talk of the first group is previewed, so
        // each of these arrays needs at least one element.
        string str = push_story_talk_data[0].t_user_episode_talk[0].t_story_talk[0].message;
        if (0 <= str.IndexOf("[stamp:"))
        {
            str = push_story_talk_data[0].group_name + "が\nスタンプを送信しました";
        }
        else
        {
			str = StringUtil.replacedByTalkingText(str);
            str = str.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("<br>", string.Empty);
        }
        GaoTalkPushTuto.transform.FindChild("Bg/PoppupBg/TalkText").GetComponent<Text>().text = str;

        resRequest.GetGroupIcon(push_story_talk_data[0].group_icon + "_s.png", delegate (bool isSuccess, Sprite sp)
        {
            GaoTalkPushTuto.transform.FindChild("Bg/PoppupBg/Icon").GetComponent<Image>().sprite = sp;
            sp = null;
            GaoTalkPushTuto.SetActive(true);
        });
    }

    private void ShowStandard()
    {
        if (push_story_talk_data == null)
        {
            return;
        }
        if (push_story_talk_data[0].t_user_episode_talk[0].t_story_talk[0].chara_id.Equals("0"))
        {
            GaoTalkPushSelf.SetActive(true);
        }
        else
        {
            // Uses the same message cleanup as the tutorial route, but the text goes to the
            // standard popup and the stamp notice has no line break.
            string str = push_story_talk_data[0].t_user_episode_talk[0].t_story_talk[0].message;
            if (0 <= str.IndexOf("[stamp:"))
            {
                str = push_story_talk_data[0].group_name + "がスタンプを送信しました";
            }
            else
            {
				str = StringUtil.replacedByTalkingText(str);
                str = str.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("<br>", string.Empty);
            }
            GaoTalkPush.transform.FindChild("Bg/PoppupBg/TalkText").GetComponent<Text>().text = str;

            resRequest.GetGroupIcon(push_story_talk_data[0].group_icon + "_s.png", delegate (bool isSuccess, Sprite sp)
            {
                GaoTalkPush.transform.FindChild("Bg/PoppupBg/Icon").GetComponent<Image>().sprite = sp;
                sp = null;
                GaoTalkPush.SetActive(true);
            });
        }
    }

    /// <summary>
    /// Clears the shared push state first, then asks for the open event's episodes under a loading
    /// view. If progress is below 2, the prologue is marked read and EventStory opens on it;
    /// otherwise EventMap opens. For example, "1" leads to EventStory and "2" to EventMap.
    /// </summary>
    private void startStory()
    {
        isEvent = false;
        isEmpty = true;
        PushEventEpisodeTalkData = null;
        push_story_talk_data = null;

        TEventEpisodeAPI tEventEpisodeAPI = gameObject.AddComponent<TEventEpisodeAPI>();
        LoadingManager.Instance.ViewLoadingProcess();
        tEventEpisodeAPI.RequestById(EventManager.Instance.OpenEventData.event_master_id, delegate (bool isSuccess, TEventEpisode[] eventEpisodes)
        {
            if (isSuccess)
            {
                if (int.Parse(EventManager.Instance.OpenEventData.progress) < 2)
                {
                    //Prologue
                    TEventEpisode prologueEpisode = eventEpisodes[0];
                    string stillId = string.Empty;
                    if (StringUtil.isNotNullOrNotEmpty(prologueEpisode.still_id))
                        stillId = prologueEpisode.still_id;
                    tEventEpisodeAPI.ReadPrologue(prologueEpisode.event_episode_id, stillId, delegate (bool isUpdateSuccess)
                    {
                        if (isUpdateSuccess)
                        {
                            EventManager.Instance.SetCurrentEventEpisode(prologueEpisode);
                            EventStoryController.eventEpisodeId = prologueEpisode.event_episode_id;
                            AppUtil.LoadLevel("EventStory");
                        }
                        else
                        {
                            PopupManager.instance.ShowNetWorkErrDialog();
                        }
                    });
                }
                else
                {
                    AppUtil.LoadLevel("EventMap");
                }
            }
            else
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
            // Runs right after ReadPrologue is issued rather than inside its callback, and it also
            // runs on the failure path.
            LoadingManager.Instance.HiddenLoadingProcess();
        });
    }

    /// <summary>
    /// Passes the previewed data to the target controllers through static fields, clears the shared
    /// push state and loads Talk. Map events go through startStory and return early; an event that
    /// is neither map nor talk still loads Talk without setting any event data.
    /// </summary>
    public void startTalk()
    {
        if (!isEvent)
        {
            // Needs push_story_talk_data to be non-null here, since it is cleared only a few lines
            // further down.
            StoryTalkController.tEpisodeTalk = push_story_talk_data[0].t_user_episode_talk[0];
            TalkController.fromPush = true;
        }
        else
        {
            if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
            {
                startStory();
                return;
            }
            if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
            {
                EventStoryTalkController.isPrologue = true;
                EventStoryTalkController.tEventEpisodeTalk = PushEventEpisodeTalkData;
                EventStoryTalkListController.selectedEventMasterId = PushEventEpisodeTalkData.event_master_id;
                TalkController.fromEventPush = true;
            }
        }
        isEvent = false;
        isEmpty = true;
        PushEventEpisodeTalkData = null;
        push_story_talk_data = null;
        AppUtil.LoadLevel("Talk");
    }

    public void closePopup()
    {
        gameObject.SetActive(false);
        GaoTalkPush.SetActive(false);
        GaoTalkPushSelf.SetActive(false);
        isEmpty = true;
        push_story_talk_data = null;
        // If tutorial progress is below 2, closing the popup still moves on to the Talk scene.
        if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("2"))
        {
            AppUtil.LoadLevel("Talk");
        }
        PushEventEpisodeTalkData = null;
        isEvent = false;
    }
}
