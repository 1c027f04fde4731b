/*
 * Configures the story-and-reward popup for one map stage. The number of episodes sharing stageId
 * picks the special (voiced and no-voice) or normal layout, and each button is wired for the
 * stopped, unread or read state. SetContents also rebuilds the reward grid from the first matching
 * episode. Non-avatar rewards each get their own icon through SetRewardItem, while all avatar
 * rewards (item_kind "2") are merged into one icon by SetRewardItemAvatar. Icons for rewards
 * already received are drawn translucent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class EventMapNormalRewardPopupController : MonoBehaviour
{
    public Text Title;
    public Text Episode;

    public Text SpNeedGemSpecial;
    public Text SpNeedGemNormal;
    public Text NlNeedGemNormal;

    public GameObject SpecialLayout;
    public GameObject NormalLayout;

    public Button SpSpecialBtn;
    public Button SpNormalBtn;
    public Button NlNormalBtn;

    public GameObject ItemGrid;
    public GameObject RewardText;
    public GameObject RewardItem;
    public Sprite IconCoin;
    public Sprite IconTicket;
    public Sprite IconCandy;
    public Sprite IconAvatar;

    public Text SpSpecialBtnText;
    public Text SpNormalBtnText;
    public Text NlNormalBtnText;

    public Sprite BtnOnSp;
    public Sprite BtnOn;
    public Sprite BtnOffSp;
    public Sprite BtnOff;

    // ストーリ読むをクリック
    public void SetContents(TEventEpisode[] eventEpisodes, int stageId, bool isStop)
    {
        // stage_id is compared as a string to stageId.ToString(); a count above one shows
        // SpecialLayout, otherwise NormalLayout is shown, including when nothing matches.
        int sameStageCnt = 0;
        for (int i = 0; i < eventEpisodes.Length; i++)
        {
            if (stageId.ToString().Equals(eventEpisodes[i].stage_id)) { sameStageCnt++; }
        }
        if (sameStageCnt > 1)
        {
            SpecialLayout.SetActive(true);
            NormalLayout.SetActive(false);
        }
        else
        {
            SpecialLayout.SetActive(false);
            NormalLayout.SetActive(true);
        }

        // isRewardControl limits the reward grid to the first episode that matches the stage, so a
        // stage with a kind "0" and a kind "1" episode shows one set of rewards, taken from
        // whichever comes first in the array.
        bool isRewardControl = false;
        for (int i = 0; i < eventEpisodes.Length; i++)
        {
            if (stageId.ToString().Equals(eventEpisodes[i].stage_id))
            {
                // 報酬の表示 入ってない場合は、ステージ一つに対して１個のみ表示
                if (!isRewardControl)
                {
                    isRewardControl = true;

                    // Old icons are removed before new ones are added; Unity's Destroy takes
                    // effect at the end of the frame, so old and new children coexist until then.
                    foreach (Transform child in ItemGrid.transform) { GameObject.Destroy(child.gameObject); }

                    // A null reward array hides RewardText; an empty array shows RewardText with
                    // no icons.
                    if (eventEpisodes[i].t_event_episode_reward != null)
                    {
                        RewardText.SetActive(true);

                        bool isAppear = false;
                        for (int j = 0; j < eventEpisodes[i].t_event_episode_reward.Length; j++)
                        {
                            // Each reward whose item_kind is not "2" gets its own icon in array
                            // order. The first kind "2" entry triggers one merged avatar icon
                            // built from the whole array, and isAppear stops later kind "2"
                            // entries from adding more.
                            if (!eventEpisodes[i].t_event_episode_reward[j].item_kind.Equals("2"))
                            {
                                SetRewardItem(eventEpisodes[i].t_event_episode_reward[j]);
                            }
                            else
                            {
                                if (!isAppear)
                                {
                                    isAppear = true;
                                    SetRewardItemAvatar(eventEpisodes[i].t_event_episode_reward);
                                }
                            }
                        }
                    }
                    else
                    {
                        RewardText.SetActive(false);
                    }
                }

                // index copies i so each click handler refers to this episode, not the loop's last
                // value.
                int index = i;

                if (sameStageCnt > 1)
                {
                    // In the special layout kind "0" fills Title, Episode and the no-voice button;
                    // kind "1" fills only the voiced button, and other kinds are ignored.
                    if (eventEpisodes[i].kind.Equals("0"))
                    {
                        Title.text = eventEpisodes[i].episode_name;
                        Episode.text = eventEpisodes[i].episode_title;

                        SpNeedGemNormal.text = eventEpisodes[i].gem;
                        SpNormalBtnText.text = "ボイスなしで読む";

                        // Listeners are removed before any are added so reusing the popup does not
                        // stack handlers; a stopped event leaves the button with none.
                        SpNormalBtn.onClick.RemoveAllListeners();

                        if (isStop)
                        {
                            ChangeBtnToNonRead(SpNormalBtn.gameObject);
                            SpNormalBtn.GetComponent<Image>().sprite = BtnOff;
                        }
                        else
                        {
                            SpNormalBtn.GetComponent<Image>().sprite = BtnOn;

                            // is_read "0" keeps the gem cost shown and checks the balance on
                            // click; any other value hides the cost and reads directly.
                            if (eventEpisodes[i].is_read.Equals("0"))
                            {
                                ChangeBtnToNonRead(SpNormalBtn.gameObject);
                                SpNormalBtn.onClick.AddListener(() =>
                                {
                                    SoundEffectPlayer.Instance.PlayOk();
                                    SoundEffectPlayer.Instance.PlayPopupOpen();

                                    // Both gem strings are parsed when clicked: a cost of 20 with
                                    // 20 gems opens the confirmation, and with 19 gems it shows
                                    // the no-gem popup. int.Parse throws on a non-numeric string.
                                    if (int.Parse(eventEpisodes[index].gem) <= int.Parse(EventManager.Instance.OpenEventData.event_gem))
                                    {
                                        EventMapController.Instance.ConfirmOpenEventStory(eventEpisodes[index]);
                                    }
                                    else
                                    {
                                        EventMapPopupController.Instance.ShowNoGemPopup();
                                    }
                                });
                            }
                            else
                            {
                                ChangeBtnToReaded(SpNormalBtn.gameObject);
                                SpNormalBtn.onClick.AddListener(() =>
                                {
                                    SoundEffectPlayer.Instance.PlayOk();

                                    EventMapController.Instance.ReadEventStory(eventEpisodes[index]);
                                });
                            }
                        }
                    }
                    else if (eventEpisodes[i].kind.Equals("1"))
                    {
                        SpNeedGemSpecial.text = eventEpisodes[i].gem;
                        SpSpecialBtnText.text = "ボイスありで読む";

                        SpSpecialBtn.onClick.RemoveAllListeners();
                        if (isStop)
                        {
                            ChangeBtnToNonRead(SpSpecialBtn.gameObject);
                            // The voiced button uses the Sp sprite pair, while the no-voice button
                            // uses BtnOn/BtnOff.
                            SpSpecialBtn.GetComponent<Image>().sprite = BtnOffSp;
                        }
                        else
                        {
                            SpSpecialBtn.GetComponent<Image>().sprite = BtnOnSp;

                            if (eventEpisodes[i].is_read.Equals("0"))
                            {
                                ChangeBtnToNonRead(SpSpecialBtn.gameObject);
                                SpSpecialBtn.onClick.AddListener(() =>
                                {
                                    SoundEffectPlayer.Instance.PlayOk();
                                    SoundEffectPlayer.Instance.PlayPopupOpen();

                                    if (int.Parse(eventEpisodes[index].gem) <= int.Parse(EventManager.Instance.OpenEventData.event_gem))
                                    {
                                        EventMapController.Instance.ConfirmOpenEventStory(eventEpisodes[index]);
                                    }
                                    else
                                    {
                                        EventMapPopupController.Instance.ShowNoGemPopup();
                                    }
                                });
                            }
                            else
                            {
                                ChangeBtnToReaded(SpSpecialBtn.gameObject);
                                SpSpecialBtn.onClick.AddListener(() =>
                                {
                                    SoundEffectPlayer.Instance.PlayOk();

                                    EventMapController.Instance.ReadEventStory(eventEpisodes[index]);
                                });
                            }
                        }
                    }
                }
                else
                {
                    // With one matching episode its kind is not checked; the normal layout's
                    // single button takes it, using the Sp sprites.
                    Title.text = eventEpisodes[i].episode_name;
                    Episode.text = eventEpisodes[i].episode_title;

                    NlNeedGemNormal.text = eventEpisodes[i].gem;
                    NlNormalBtnText.text = "読む";

                    NlNormalBtn.onClick.RemoveAllListeners();
                    if (isStop)
                    {
                        ChangeBtnToNonRead(NlNormalBtn.gameObject);
                        NlNormalBtn.GetComponent<Image>().sprite = BtnOffSp;
                    }
                    else
                    {
                        NlNormalBtn.GetComponent<Image>().sprite = BtnOnSp;

                        if (eventEpisodes[i].is_read.Equals("0"))
                        {
                            ChangeBtnToNonRead(NlNormalBtn.gameObject);
                            NlNormalBtn.onClick.AddListener(() =>
                            {
                                SoundEffectPlayer.Instance.PlayOk();
                                SoundEffectPlayer.Instance.PlayPopupOpen();

                                if (int.Parse(eventEpisodes[index].gem) <= int.Parse(EventManager.Instance.OpenEventData.event_gem))
                                {
                                    EventMapController.Instance.ConfirmOpenEventStory(eventEpisodes[index]);
                                }
                                else
                                {
                                    EventMapPopupController.Instance.ShowNoGemPopup();
                                }
                            });
                        }
                        else
                        {
                            ChangeBtnToReaded(NlNormalBtn.gameObject);
                            NlNormalBtn.onClick.AddListener(() =>
                            {
                                SoundEffectPlayer.Instance.PlayOk();

                                EventMapController.Instance.ReadEventStory(eventEpisodes[index]);
                            });
                        }
                    }
                    // break ends the scan after the single normal-layout episode, once the reward
                    // block above has run for it. The special layout keeps scanning so both kinds
                    // are applied, and a later episode of the same kind overwrites an earlier one.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Shows the Gem and NeedGem children and puts Text at y 0; the button needs children named
    /// Gem, NeedGem and Text, or the lookups throw.
    /// </summary>
    void ChangeBtnToNonRead(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(true);
        btn.transform.Find("NeedGem").gameObject.SetActive(true);

        RectTransform text = btn.transform.Find("Text").GetComponent<RectTransform>();
        text.localPosition = new Vector2(text.localPosition.x, 0);
    }

    /// <summary>
    /// Hides the cost children and moves Text to y -25, keeping its x.
    /// </summary>
    void ChangeBtnToReaded(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(false);
        btn.transform.Find("NeedGem").gameObject.SetActive(false);

        RectTransform text = btn.transform.Find("Text").GetComponent<RectTransform>();
        text.localPosition = new Vector2(text.localPosition.x, -25);
    }

    /// <summary>
    /// Adds one icon for a single reward, labelled with its amount string. The sprite depends on
    /// item_kind: "1" is coin, "2" avatar, "5" ticket and "6" candy; any other kind keeps the
    /// prefab's sprite.
    /// </summary>
    void SetRewardItem(TEventEpisode.TEventEpisodeReward eventEpisodeRewards)
    {
        GameObject item = Instantiate(RewardItem);
        item.transform.SetParent(ItemGrid.transform);
        // Scale is reset to 1 after reparenting, because SetParent keeps world scale by default
        // and the grid's scale would otherwise change the icon's local scale.
        item.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);

        item.transform.Find("Text").GetComponent<Text>().text = eventEpisodeRewards.amount;

        Image img = item.GetComponent<Image>();
        switch (eventEpisodeRewards.item_kind)
        {
            case "1":
                img.sprite = IconCoin;
                break;
            case "2":
                img.sprite = IconAvatar;
                break;
            case "5":
                img.sprite = IconTicket;
                break;
            case "6":
                img.sprite = IconCandy;
                break;
            default:
                break;
        }
        // has_get "1" marks a reward already received, and its icon is drawn at 40% opacity.
        if(eventEpisodeRewards.has_get.Equals("1"))
        {
            img.color = new Color(1, 1, 1, 0.4f);
        }
    }

    /// <summary>
    /// Merges every item_kind "2" reward into one icon whose label is their count, so three avatar
    /// entries show "3".
    /// </summary>
    void SetRewardItemAvatar(TEventEpisode.TEventEpisodeReward[] eventEpisodeRewards)
    {
        int cnt = 0;
        string hasGet = "0";
        for (int i = 0; i < eventEpisodeRewards.Length; i++)
        {
            if(eventEpisodeRewards[i].item_kind.Equals("2"))
            {
                cnt++;

                // hasGet ends as the has_get of the last kind "2" entry, so the merged icon is
                // faded only when that last entry has been received.
                hasGet = eventEpisodeRewards[i].has_get;
            }
        }

        // With no kind "2" entries nothing is added; SetContents calls this only after finding
        // one.
        if (cnt > 0)
        {
            GameObject item = Instantiate(RewardItem);
            item.transform.SetParent(ItemGrid.transform);
            item.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            item.transform.Find("Text").GetComponent<Text>().text = cnt.ToString();

            Image img = item.GetComponent<Image>();
            img.sprite = IconAvatar;

            if (hasGet.Equals("1"))
            {
                img.color = new Color(1, 1, 1, 0.4f);
            }
        }
    }
}
