/*
 * Fills a reusable event-talk popup with the open event's title, the talk title, its gem cost, an
 * appeal image downloaded in the background, a grid of reward icons and the read button's
 * behaviour. SetContents is the single entry point: it clears the grid, records whether the talk
 * was read, adds one icon per ordinary reward through SetRewardItem and then one combined icon for
 * all kind "2" rewards through SetRewardItemAvatar. Both builders read is_read, so SetContents
 * must assign it before calling them. The button helpers switch the button between showing the gem
 * cost and hiding it. Awake must run before SetContents, since it creates the image requester.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventMapTalkAppealAndRewardPopupController : MonoBehaviour
{
    public Text Kind;
    public Text Title;
    public Text Episode;
    public Text NeedGem;
    public Text BtnText;

    public Button ReadBtn;
    public Image AppealImage;
    public Sprite Empty;
    public Sprite BtnOn;
    public Sprite BtnOff;
    public GameObject ItemGrid;
    public GameObject RewardText;
    public GameObject RewardItem;
    public Sprite IconCoin;
    public Sprite IconTicket;
    public Sprite IconCandy;
    public Sprite IconAvatar;

    private bool is_read = false;

    private Api.ResRequest resRequest;
    private static Dictionary<string, int> asy = null;

    void Awake()
    {
        // Each popup gets its own ResRequest component; SetContents calls it, so a call before
        // Awake would hit a null field.
        resRequest = this.gameObject.AddComponent<Api.ResRequest>();
    }

    /// <summary>
    /// Clones the RewardItem template under ItemGrid and writes the reward amount into its "Text"
    /// child. The icon is chosen by item_kind: "1" is coin, "5" is ticket and "6" is candy; any
    /// other kind keeps the template's own sprite.
    /// </summary>
    void SetRewardItem(TEventEpisodeTalkReward eventEpisodeTalkReward)
    {
        GameObject newReward = (GameObject)Instantiate(RewardItem);
        newReward.transform.SetParent(ItemGrid.transform);
        // SetParent keeps the world transform, so the parent's scale would alter the clone's local
        // scale; resetting it to 1 keeps the icon at template size.
        newReward.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        newReward.transform.Find("Text").GetComponent<Text>().text = eventEpisodeTalkReward.amount;
        Image rewardItemSprtie = newReward.GetComponent<Image>();

        switch (eventEpisodeTalkReward.item_kind)
        {
            case "1":
                rewardItemSprtie.sprite = IconCoin;
                break;
            case "5":
                rewardItemSprtie.sprite = IconTicket;
                break;
            case "6":
                rewardItemSprtie.sprite = IconCandy;
                break;
            default:
                break;
        }
        // For a talk already read, icons are drawn at 40% opacity (alpha 0.4) while keeping their
        // colours.
        if (is_read)
        {
            rewardItemSprtie.color = new Color(1f, 1f, 1f, 0.4f);
        }
    }

    /// <summary>
    /// Collapses every kind "2" reward into one avatar icon labelled with their count. For example,
    /// three kind "2" entries give one icon showing "3"; with none, no icon is added.
    /// </summary>
    void SetRewardItemAvatar(TEventEpisodeTalkReward[] eventEpisodeTalkReward)
    {
        int count = 0;
        string mycharIds = "0";

        for (int i = 0; i < eventEpisodeTalkReward.Length; i++)
        {
            if (eventEpisodeTalkReward[i].item_kind.Equals("2"))
            {
                count++;
            }
        }

        if (count > 0)
        {
            GameObject newReward = (GameObject)Instantiate(RewardItem);
            newReward.transform.SetParent(ItemGrid.transform);
            newReward.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
            newReward.transform.Find("Text").GetComponent<Text>().text = count.ToString();
            Image rewardItemSprtie = newReward.GetComponent<Image>();
            rewardItemSprtie.sprite = IconAvatar;

            if (is_read)
            {
                rewardItemSprtie.color = new Color(1f, 1f, 1f, 0.4f);
            }
        }
    }

    public void SetContents(TEventEpisode eventEpisode, int stageId, bool isStop)
    {
        Kind.text = EventManager.Instance.OpenEventData.title;
        Title.text = "イベントGAOトーク";
        Episode.text = eventEpisode.t_event_episode_talk.title;
        BtnText.text = "読む";
        NeedGem.text = eventEpisode.gem_talk;

        // The placeholder sprite, the stopped animator and the visible "MiniLoading" child stay
        // until the download callback succeeds; on failure they are left as they are.
        AppealImage.sprite = Empty;
        AppealImage.GetComponent<Animator>().enabled = false;
        AppealImage.transform.Find("MiniLoading").gameObject.SetActive(true);

        // The image file name is the talk id plus ".png", looked up under the open event's master
        // id.
        resRequest.GetEventMapStoryAppealImage(eventEpisode.t_event_episode_talk.event_episode_talk_id + ".png", EventManager.Instance.OpenEventData.event_master_id, 
                                               new Api.ResRequest.CallBackSprite((isSuccess, sp) =>
        {
            if (isSuccess)
            {
                AppealImage.sprite = sp;
                AppealImage.GetComponent<Animator>().enabled = true;
                AppealImage.transform.Find("MiniLoading").gameObject.SetActive(false);
                sp = null;
            }
        }));

        // The popup is reused, so earlier reward icons are removed first. Destroy takes effect at
        // the end of the frame, so the old children still exist while the new ones are added.
        foreach (Transform child in ItemGrid.transform)
        {
            Destroy(child.gameObject);
        }
        // is_read must be set here, before the reward builders run, because they use it to dim the
        // icons.
        is_read = eventEpisode.t_event_episode_talk.is_read.Equals("1");

        foreach (TEventEpisodeTalkReward reward in eventEpisode.t_event_episode_talk_reward)
        {
            // Kind "2" rewards are skipped here because SetRewardItemAvatar shows them as one
            // aggregated icon.
            if (!reward.item_kind.Equals("2"))
            {
                SetRewardItem(reward);
            }
        }

        SetRewardItemAvatar(eventEpisode.t_event_episode_talk_reward);

        // Clearing the listeners stops them piling up when the same popup is filled again for
        // another talk.
        ReadBtn.onClick.RemoveAllListeners();

        // A stopped talk shows the gem-cost layout with the off sprite and gets no listener, so
        // clicks do nothing.
        if (isStop)
        {
            ChangeBtnToNonRead(ReadBtn.gameObject);
            ReadBtn.GetComponent<Image>().sprite = BtnOff;
        }
        else {
            ReadBtn.GetComponent<Image>().sprite = BtnOn;
            // When has_get is "0", a click compares the cost with the event gem balance. Both
            // strings must parse as integers, or Int32.Parse throws. For example, cost 10 with
            // balance 10 opens the confirmation, and cost 11 with balance 10 shows the no-gem
            // popup.
            if (eventEpisode.t_event_episode_talk.has_get.Equals("0"))
            {
                ChangeBtnToNonRead(ReadBtn.gameObject);
                ReadBtn.onClick.AddListener(() =>
                {
                    SoundEffectPlayer.Instance.PlayOk();
                    SoundEffectPlayer.Instance.PlayPopupOpen();
                    if (Int32.Parse(eventEpisode.gem_talk) <= Int32.Parse(EventManager.Instance.OpenEventData.event_gem))
                    {
                        EventMapController.Instance.ConfirmOpenEventTalk(eventEpisode);
                    }
                    else
                    {
                        EventMapPopupController.Instance.ShowNoGemPopup();
                    }

                });
            }
            else
            {
                // Any has_get other than "0" hides the cost, and a click loads the talk directly
                // with no gem check.
                ChangeBtnToReaded(ReadBtn.gameObject);
                ReadBtn.onClick.AddListener(() =>
                {
                    SoundEffectPlayer.Instance.PlayOk();
                    EventMapController.Instance.LoadEventStoryTalk(eventEpisode.t_event_episode_talk);
                });

            }
        }

    }



    /// <summary>
    /// Children are found by the names "Gem", "NeedGem" and "Text", so renaming them in the prefab
    /// makes Find return null and the next call throw.
    /// </summary>
    void ChangeBtnToNonRead(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(true);
        btn.transform.Find("NeedGem").gameObject.SetActive(true);
        RectTransform text = btn.transform.Find("Text").GetComponent<RectTransform>();
        text.localPosition = new Vector2(text.localPosition.x, 0);
    }

    /// <summary>
    /// With the cost hidden, the label is moved 25 units lower than in the cost layout.
    /// </summary>
    void ChangeBtnToReaded(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(false);
        btn.transform.Find("NeedGem").gameObject.SetActive(false);
        RectTransform text = btn.transform.Find("Text").GetComponent<RectTransform>();
        text.localPosition = new Vector2(text.localPosition.x, -25);
    }
}
