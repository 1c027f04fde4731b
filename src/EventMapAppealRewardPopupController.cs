/*
 * Fills an event-map popup for one stage from an array of event episodes. It picks one of two
 * layouts by how many episodes share the stage id, rebuilds the reward icon grid from the first
 * matching episode, starts an asynchronous load of the appeal image, and sets up the read buttons.
 * SetContents drives all of this, using the two button-state helpers to show or hide the gem cost
 * and the two reward builders to add tiles under ItemGrid. The image loader is created in Awake,
 * so SetContents must run after Awake. Button clicks later pass the chosen episode to the event
 * map controller, either to confirm a gem spend or to read it directly.
 */
using UnityEngine.UI;
using UnityEngine;
using Api;

public class EventMapAppealRewardPopupController : MonoBehaviour
{
    public Text Title;
    public Text Episode;
    /// <summary>
    /// SpNeedGemSpecial and SpNeedGemNormal are written only when two or more episodes match the
    /// stage. NlNeedGemNormal is written only when exactly one matches.
    /// </summary>
    public Text SpNeedGemSpecial;
    public Text SpNeedGemNormal;
    public Text NlNeedGemNormal;

    /// <summary>
    /// After SetContents exactly one of these is active. SpecialLayout is active when two or more
    /// episodes match. Otherwise NormalLayout is active, including when none match, and in that
    /// case nothing else in the popup is updated.
    /// </summary>
    public GameObject SpecialLayout;
    public GameObject NormalLayout;

    public Button SpSpecialBtn;
    public Button SpNormalBtn;
    public Button NlNormalBtn;

    public Text SpSpecialBtnText;
    public Text SpNormalBtnText;
    public Text NlNormalBtnText;

    public GameObject ItemGrid;
    public GameObject RewardText;

    /// <summary>
    /// Prefab cloned once per reward tile. It needs an Image on its root and a child named Text
    /// that carries a Text component.
    /// </summary>
    public GameObject RewardItem;
    public Sprite IconCoin;
    public Sprite IconTicket;
    public Sprite IconCandy;
    public Sprite IconAvatar;

    public Image AppealImage;
    public Sprite Empty;

    /// <summary>
    /// The Sp sprites go on SpSpecialBtn and NlNormalBtn, and the plain ones go on SpNormalBtn. The
    /// Off variants are used when isStop is true.
    /// </summary>
    public Sprite BtnOnSp;
    public Sprite BtnOn;
    public Sprite BtnOffSp;
    public Sprite BtnOff;

    private ResRequest resRequest;

    private void Awake()
    {
        // Added at runtime so each popup owns its own loader. SetContents called before Awake
        // would find it null.
        resRequest = gameObject.AddComponent<ResRequest>();
    }

    public void SetContents(TEventEpisode[] eventEpisodes, int stageId, bool isStop)
    {
        // A first pass counts matches to choose the layout. For example, stage 12 with stage_ids
        // "12", "12" and "13" gives 2, which selects SpecialLayout.
        int numberOfId = 0;
        bool isInited = false;
        bool isSetImage = false;

        for (int i = 0; i < eventEpisodes.Length; i++)
        {
            // stage_id is compared as a string with stageId.ToString(), so a stage_id of "012"
            // would not match 12.
            if (stageId.ToString().Equals(eventEpisodes[i].stage_id))
            {
                numberOfId += 1;
            }
        }

        if (numberOfId > 1)
        {
            SpecialLayout.SetActive(true);
            NormalLayout.SetActive(false);
        }
        else
        {
            SpecialLayout.SetActive(false);
            NormalLayout.SetActive(true);
        }

        for (int index = 0; index < eventEpisodes.Length; index++)
        {
            if (stageId.ToString().Equals(eventEpisodes[index].stage_id))
            {
                // isInited makes the reward grid come only from the first matching episode.
                if (!isInited)
                {
                    isInited = true;

                    bool isSetAvatar = false;
                    // Destroy is deferred until the end of the frame, so old tiles are still under
                    // the grid while the new ones are added.
                    foreach (Transform child in ItemGrid.transform)
                    {
                        Destroy(child.gameObject);
                    }

                    if (eventEpisodes[index].t_event_episode_reward != null)
                    {

                        RewardText.SetActive(true);

                        for (int i = 0; i < eventEpisodes[index].t_event_episode_reward.Length; i++)
                        {
                            // Every reward except kind "2" gets its own tile. All kind "2" entries
                            // are merged into one avatar tile, placed where the first of them
                            // appears. For example, kinds 1, 2, 5, 2 give a coin tile, then an
                            // avatar tile showing 2, then a ticket tile.
                            if (!eventEpisodes[index].t_event_episode_reward[i].item_kind.Equals("2"))
                            {
                                SetRewardItem(eventEpisodes[index].t_event_episode_reward[i]);
                            }
                            else
                            {
                                if (!isSetAvatar)
                                {
                                    isSetAvatar = true;
                                    SetRewardItemAvatar(eventEpisodes[index].t_event_episode_reward);
                                }
                            }
                        }

                    }
                    else
                    {
                        RewardText.SetActive(false);
                    }
                }

                // The image comes from the first matching episode with a non-empty
                // thumb_file_name. This can be a later match than the one that supplied the
                // rewards.
                if (!isSetImage)
                {
                    if (StringUtil.isNotNullOrNotEmpty(eventEpisodes[index].thumb_file_name))
                    {
                        isSetImage = true;
                        // The placeholder sprite and spinner are shown, and the animator is paused
                        // while the download is pending.
                        AppealImage.sprite = Empty;
                        AppealImage.GetComponent<Animator>().enabled = false;
                        AppealImage.transform.Find("MiniLoading").gameObject.SetActive(true);
                        // The request appends ".png" and is keyed by the currently open event's
                        // master id. On failure the callback changes nothing, so the placeholder
                        // and spinner stay as set above.
                        resRequest.GetEventMapStoryAppealImage(eventEpisodes[index].thumb_file_name + ".png", EventManager.Instance.OpenEventData.event_master_id, (isSuccess, sp) =>
                        {
                            if (isSuccess)
                            {
                                AppealImage.sprite = sp;
                                AppealImage.GetComponent<Animator>().enabled = true;
                                AppealImage.transform.Find("MiniLoading").gameObject.SetActive(false);
                                sp = null;
							}
                        });
                    }
                }

                // A per-iteration copy, because the closures below would otherwise all capture the
                // single shared loop variable `index`.
                int tempIndex = index;
            
                 if (numberOfId > 1)
                {
                    // The kind "0" episode supplies the title, the subtitle and SpNormalBtn.
                    // Because this layout does not break out of the loop, the last kind "0" match
                    // wins if there are several.
                    if (eventEpisodes[index].kind.Equals("0"))
                    {
                        Title.text = eventEpisodes[index].episode_name;
                        Episode.text = eventEpisodes[index].episode_title;
                        SpNeedGemNormal.text = eventEpisodes[index].gem;

                        if (eventEpisodes[index].kind.Equals("1"))
                        {
                            SpSpecialBtnText.text = "ボイスなしで読む";
                        }
                        else if (eventEpisodes[index].kind.Equals("2"))
                        {
                            SpSpecialBtnText.text = "スチル＆ボイスなしで読む";
                        }

                        // Clearing runtime listeners stops handlers stacking up when SetContents
                        // is called again. When isStop is true no listener is added, so the button
                        // does nothing on click.
                        SpNormalBtn.onClick.RemoveAllListeners();
                        if (isStop)
                        {
                            ChangeBtnToNonRead(SpNormalBtn.gameObject);
                            SpNormalBtn.GetComponent<Image>().sprite = BtnOff;
                        }
                        else
                        {
                            SpNormalBtn.GetComponent<Image>().sprite = BtnOn;

                            // An is_read of "0" shows the gem cost and requires a gem check. Any
                            // other value is treated as already read and opens the story directly.
                            if (eventEpisodes[index].is_read.Equals("0"))
                            {
                                ChangeBtnToNonRead(SpNormalBtn.gameObject);
                                SpNormalBtn.onClick.AddListener(() =>
                                {
                                    SoundEffectPlayer.Instance.PlayOk();
                                    SoundEffectPlayer.Instance.PlayPopupOpen();
                                    // Both values are parsed at click time, so the balance in
                                    // effect when the user clicks is used. For example, a cost of
                                    // "30" against "50" confirms the spend, "50" against "50" also
                                    // passes, and "60" against "50" shows the no-gem popup. A
                                    // non-integer string throws a FormatException here.
                                    if (int.Parse(eventEpisodes[tempIndex].gem) <= int.Parse(EventManager.Instance.OpenEventData.event_gem))
                                    {
                                        EventMapController.Instance.ConfirmOpenEventStory(eventEpisodes[tempIndex]);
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
                                    EventMapController.Instance.ReadEventStory(eventEpisodes[tempIndex]);
                                });
                            }
                        }
                    }
                    else if (eventEpisodes[index].kind.Equals("1") || eventEpisodes[index].kind.Equals("2"))
                    {
                        SpNeedGemSpecial.text = eventEpisodes[index].gem;

                        // The label wording is chosen by kind, "1" or "2".
                        if (eventEpisodes[index].kind.Equals("1"))
                        {
                            SpSpecialBtnText.text = "ボイスありで読む";
                        }
                        else if (eventEpisodes[index].kind.Equals("2"))
                        {
                            SpSpecialBtnText.text = "スチル＆ボイスありで読む";
                        }

                        SpSpecialBtn.onClick.RemoveAllListeners();

                        if (isStop)
                        {
                            ChangeBtnToNonRead(SpSpecialBtn.gameObject);
                            SpSpecialBtn.GetComponent<Image>().sprite = BtnOffSp;
                        }
                        else
                        {
                            SpSpecialBtn.GetComponent<Image>().sprite = BtnOnSp;

                            if (eventEpisodes[index].is_read.Equals("0"))
                            {
                                ChangeBtnToNonRead(SpSpecialBtn.gameObject);
                                SpSpecialBtn.onClick.AddListener(() =>
                                {
                                    SoundEffectPlayer.Instance.PlayOk();
                                    SoundEffectPlayer.Instance.PlayPopupOpen();
                                    if (int.Parse(eventEpisodes[tempIndex].gem) <= int.Parse(EventManager.Instance.OpenEventData.event_gem))
                                    {
                                        EventMapController.Instance.ConfirmOpenEventStory(eventEpisodes[tempIndex]);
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
                                    EventMapController.Instance.ReadEventStory(eventEpisodes[tempIndex]);
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Single-match case: the first matching episode fills the title and
                    // NlNormalBtn. Rewards and image were already handled above in the same
                    // iteration.
                    Title.text = eventEpisodes[index].episode_name;
                    Episode.text = eventEpisodes[index].episode_title;
                    NlNeedGemNormal.text = eventEpisodes[index].gem;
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

                        if (eventEpisodes[index].is_read.Equals("0"))
                        {
                            ChangeBtnToNonRead(NlNormalBtn.gameObject);
                            NlNormalBtn.onClick.AddListener(() =>
                            {
                                SoundEffectPlayer.Instance.PlayOk();
                                SoundEffectPlayer.Instance.PlayPopupOpen();
                                if (int.Parse(eventEpisodes[tempIndex].gem) <= int.Parse(EventManager.Instance.OpenEventData.event_gem))
                                {
                                    EventMapController.Instance.ConfirmOpenEventStory(eventEpisodes[tempIndex]);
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
                                EventMapController.Instance.ReadEventStory(eventEpisodes[tempIndex]);
                            });
                        }
                    }
                    // Ends the loop once the only matching episode has been applied.
                    break;
                }   
            }
        }
    }

    /// <summary>
    /// Expects child objects named Gem, NeedGem and Text. It shows the cost parts and puts the
    /// label back at y = 0.
    /// </summary>
    private void ChangeBtnToNonRead(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(true);
        btn.transform.Find("NeedGem").gameObject.SetActive(true);
        RectTransform _rt = btn.transform.Find("Text").GetComponent<RectTransform>();
        _rt.localPosition = new Vector2(_rt.localPosition.x, 0);
    }

    /// <summary>
    /// Inverse of ChangeBtnToNonRead. It hides the cost parts and moves the label 25 units below
    /// its unread position.
    /// </summary>
    private void ChangeBtnToReaded(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(false);
        btn.transform.Find("NeedGem").gameObject.SetActive(false);
        RectTransform _rt = btn.transform.Find("Text").GetComponent<RectTransform>();
        _rt.localPosition = new Vector2(_rt.localPosition.x, -25);
    }


    /// <summary>
    /// Adds one tile for a single reward, showing its amount string as given.
    /// </summary>
    private void SetRewardItem(TEventEpisode.TEventEpisodeReward eventEpisodeRewards)
    {
        GameObject _treward = Instantiate(RewardItem);
        _treward.transform.SetParent(ItemGrid.transform);
        // SetParent keeps the world transform by default, which can change the local scale under a
        // scaled canvas. Resetting the local scale to 1 makes the tile follow the grid's scale.
        _treward.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        _treward.transform.Find("Text").GetComponent<Text>().text = eventEpisodeRewards.amount;

        Image icon = _treward.GetComponent<Image>();
        // Kinds other than "1", "5" and "6" keep the prefab's own sprite.
        switch (eventEpisodeRewards.item_kind)
        {
            case "1":
                icon.sprite = IconCoin;
                break;

            case "5":
                icon.sprite = IconTicket;
                break;

            case "6":
                icon.sprite = IconCandy;
                break;

            default:
                break;
        }

        // A has_get of "1" dims the tile to 40% alpha.
        if (eventEpisodeRewards.has_get.Equals("1"))
        {
            icon.color = new Color(1, 1, 1, 0.4f);
        }
    }

    /// <summary>
    /// Builds at most one tile summarising every kind "2" reward, with the count as its text. It
    /// adds nothing if there are none.
    /// </summary>
    private void SetRewardItemAvatar(TEventEpisode.TEventEpisodeReward[] eventEpisodeRewards)
    {
        int avatarCount = 0;
        string hasReceived = "0";
        for (int i = 0; i < eventEpisodeRewards.Length; i++ )
        {
            if (eventEpisodeRewards[i].item_kind.Equals("2"))
            {
                avatarCount += 1;
                // The dimming follows only the last avatar entry. For example, has_get values "1",
                // "0" give hasReceived "0", so the tile stays fully opaque even though one avatar
                // was obtained.
                hasReceived = eventEpisodeRewards[i].has_get;
            }
        }

        if (avatarCount > 0)
        {
            GameObject _treward = Instantiate(RewardItem);
            _treward.transform.SetParent(ItemGrid.transform);
            _treward.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
            _treward.transform.Find("Text").GetComponent<Text>().text = avatarCount.ToString();

            Image icon = _treward.GetComponent<Image>();
            icon.sprite = IconAvatar;

            if (hasReceived.Equals("1"))
            {
                icon.color = new Color(1, 1, 1, 0.4f);
            }
        }
    }
}
