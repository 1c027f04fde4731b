/*
 * Fills the past-story popup for one stage of one event and wires its read buttons. A first pass
 * counts the episodes matching both the stage and the event master id. More than one match selects
 * the special layout, with separate buttons per kind; otherwise the normal layout is used. A
 * second pass writes the texts and listeners. Only episodes whose is_read is not "0" get a
 * listener, and ReadEventStory hands the chosen id to the EventStory scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EventPastStoryPopupController : MonoBehaviour
{
    public Text Title;
    public Text Episode;
    
    public GameObject SpecialLayout;
    public GameObject NormalLayout;

    public Button SpSpecialBtn;
    public Button SpNormalBtn;
    public Button NlNormalBtn;

    public Text SpSpecialBtnText;
    public Text SpNormalBtnText;
    public Text NlNormalBtnText;

    public Sprite BtnOnSp;
    public Sprite BtnOn;
    public Sprite BtnOffSp;
    public Sprite BtnOff;

    private Api.EventAPI EventAPI;

    void Awake()
    {
        EventAPI = this.gameObject.AddComponent<Api.EventAPI>();
    }

    /// <summary>
    /// stageId is compared as text, so 3 matches "3" but not "03".
    /// </summary>
    public void SetContents(TEventEpisode[] eventEpisodes, int stageId, String eventMasterId)
    {
        int storyCnt = 0;
        for (int i = 0; i < eventEpisodes.Length; i++)
        {
            if (stageId.ToString().Equals(eventEpisodes[i].stage_id) && eventMasterId.Equals(eventEpisodes[i].event_master_id))
            {
                Debug.Log("QQQQQQQQQQQQ :: " + eventEpisodes[i].event_master_id);
                storyCnt++;
            }
        }

        // With zero matches the normal layout is still shown, but its texts and listeners keep
        // whatever an earlier call left.
        if (storyCnt > 1)
        {
            SpecialLayout.SetActive(true);
            NormalLayout.SetActive(false);
        }
        else {
            SpecialLayout.SetActive(false);
            NormalLayout.SetActive(true);
        }

        for (int i = 0; i < eventEpisodes.Length; i++)
        {
            if (stageId.ToString().Equals(eventEpisodes[i].stage_id) && eventMasterId.Equals(eventEpisodes[i].event_master_id)) 
            {
                // This is a per-iteration copy, because a C# for-loop variable is shared across
                // iterations. Without it, every listener would read the final value of i, which is
                // eventEpisodes.Length, and index out of range.
                int index = i;

                // Special(SP 이벤트) Layout
                if (storyCnt > 1)
                {
                    // In the special layout, kind "0" sets the plain button and kinds "1" and "2"
                    // set the special button and both labels. Every match overwrites Title and
                    // Episode, so the last matching episode's text is shown. Kind "0" leaves the
                    // plain button's label as it was.
                    if (eventEpisodes[i].kind.Equals("0"))
                    {
                        Title.text = eventEpisodes[i].episode_name;
                        Episode.text = eventEpisodes[i].episode_title;

                        SpNormalBtn.onClick.RemoveAllListeners();

                        // An unread episode keeps the off sprite and gets no listener, so it
                        // cannot be opened from this popup.
                        if (eventEpisodes[i].is_read.Equals("0"))
                        {
                            SpNormalBtn.GetComponent<Image>().sprite = BtnOff;
                        }
                        else
                        {
                            SpNormalBtn.GetComponent<Image>().sprite = BtnOn;

                            SpNormalBtn.onClick.AddListener(() =>
                            {
                                SoundEffectPlayer.Instance.PlayOk();
                                ReadEventStory(eventEpisodes[index]);
                            });
                        }
                    }
                    else if (eventEpisodes[i].kind.Equals("1"))
                    {
                        Title.text = eventEpisodes[i].episode_name;
                        Episode.text = eventEpisodes[i].episode_title;
                        SpNormalBtnText.text = "ボイスなしで読む";
                        SpSpecialBtnText.text = "ボイスありで読む";

                        SpSpecialBtn.onClick.RemoveAllListeners();

                        if (eventEpisodes[i].is_read.Equals("0"))
                        {
                            SpSpecialBtn.GetComponent<Image>().sprite = BtnOffSp;
                        }
                        else
                        {
                            SpSpecialBtn.GetComponent<Image>().sprite = BtnOnSp;

                            SpSpecialBtn.onClick.AddListener(() =>
                            {
                                SoundEffectPlayer.Instance.PlayOk();
                                ReadEventStory(eventEpisodes[index]);
                            });
                        }
                    }
                    else if (eventEpisodes[i].kind.Equals("2"))
                    {
                        Title.text = eventEpisodes[i].episode_name;
                        Episode.text = eventEpisodes[i].episode_title;
                        SpNormalBtnText.text = "スチル＆ボイスなしで読む";
                        SpSpecialBtnText.text = "スチル＆ボイスありで読む";

                        SpSpecialBtn.onClick.RemoveAllListeners();

                        if (eventEpisodes[i].is_read.Equals("0"))
                        {
                            SpSpecialBtn.GetComponent<Image>().sprite = BtnOffSp;
                        }
                        else
                        {
                            SpSpecialBtn.GetComponent<Image>().sprite = BtnOnSp;

                            SpSpecialBtn.onClick.AddListener(() =>
                            {
                                SoundEffectPlayer.Instance.PlayOk();
                                ReadEventStory(eventEpisodes[index]);
                            });
                        }
                    }
                }
                // Normal(그냥 이벤트) Layout
                else {
                    Title.text = eventEpisodes[i].episode_name;
                    Episode.text = eventEpisodes[i].episode_title;
                    NlNormalBtnText.text = "読む";

                    NlNormalBtn.onClick.RemoveAllListeners();

                    if (eventEpisodes[i].is_read.Equals("0"))
                    {
                        NlNormalBtn.GetComponent<Image>().sprite = BtnOffSp;
                    }
                    else
                    {
                        NlNormalBtn.GetComponent<Image>().sprite = BtnOnSp;

                        NlNormalBtn.onClick.AddListener(() =>
                        {
                            SoundEffectPlayer.Instance.PlayOk();
                            ReadEventStory(eventEpisodes[index]);
                        });
                    }
                    // In the normal layout only the first matching episode is used, and the method
                    // returns at once.
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The episode id is handed over through a static field on EventStoryController, and it is set
    /// before the scene loads so the new scene can read it.
    /// </summary>
    public void ReadEventStory(TEventEpisode eventEpisode)
    {
        EventStoryController.eventEpisodeId = eventEpisode.event_episode_id;
        AppUtil.LoadLevel("EventStory");
    }
}
