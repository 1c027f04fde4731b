/*
 * Configures the story popup for one map stage from the event's episode list. SetContents counts
 * the episodes carrying this stage's id. More than one selects the special layout, where kind "0"
 * fills the no-voice button and kind "1" the voiced button; one or zero selects the single normal
 * button. Each button then gets a disabled look when the event is stopped, a gem-cost purchase
 * flow when unread, or a direct read when already read. ChangeBtnToNonRead and ChangeBtnToReaded
 * switch the cost display on each button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class EventMapNormalPopupController : MonoBehaviour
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

    public Text SpSpecialBtnText;
    public Text SpNormalBtnText;
    public Text NlNormalBtnText;

    public Sprite BtnOnSp;
    public Sprite BtnOn;
    public Sprite BtnOffSp;
    public Sprite BtnOff;

    Api.EventAPI EventAPI;

    void Awake()
    {
        EventAPI = gameObject.AddComponent<Api.EventAPI>();
    }

    //ストーリ読むをクリック
    public void SetContents(TEventEpisode[] eventEpisodes, int stageId, bool isStop)
    {
        // stage_id is compared as a string against stageId.ToString(), so a stageId of 3 matches
        // only "3", not "03".
        int sameStageCnt = 0;
        for (int i = 0; i < eventEpisodes.Length; i++)
        {
            if (stageId.ToString().Equals(eventEpisodes[i].stage_id)) { sameStageCnt++; }
        }
        // Two matching episodes, such as one kind "0" and one kind "1", show SpecialLayout and a
        // single match shows NormalLayout; with zero matches NormalLayout still shows, but the
        // loop below sets nothing on it.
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

        for (int i = 0; i < eventEpisodes.Length; i++)
        {
            if (stageId.ToString().Equals(eventEpisodes[i].stage_id))
            {
                // index copies i so each click handler captures the episode for this iteration
                // rather than the loop's final value.
                int index = i;

                if (sameStageCnt > 1)
                {
                    // Only kind "0" writes Title and Episode in the special layout; an episode
                    // whose kind is neither "0" nor "1" is skipped.
                    if (eventEpisodes[i].kind.Equals("0"))
                    {
                        Title.text = eventEpisodes[i].episode_name;
                        Episode.text = eventEpisodes[i].episode_title;

                        SpNeedGemNormal.text = eventEpisodes[i].gem;
                        SpNormalBtnText.text = "ボイスなしで読む";

                        // Clearing listeners before adding one keeps repeated SetContents calls
                        // from stacking handlers; when isStop is true the button is left with no
                        // listener at all.
                        SpNormalBtn.onClick.RemoveAllListeners();

                        // When stopped, the button keeps its gem cost visible but gets the off
                        // sprite and no click handler.
                        if (isStop)
                        {
                            ChangeBtnToNonRead(SpNormalBtn.gameObject);
                            SpNormalBtn.GetComponent<Image>().sprite = BtnOff;
                        }
                        else
                        {
                            SpNormalBtn.GetComponent<Image>().sprite = BtnOn;

                            // is_read "0" means unread, so the cost stays visible and a click
                            // checks gems; any other value hides the cost and reads directly.
                            if (eventEpisodes[i].is_read.Equals("0"))
                            {
                                ChangeBtnToNonRead(SpNormalBtn.gameObject);
                                SpNormalBtn.onClick.AddListener(() =>
                                {
                                    SoundEffectPlayer.Instance.PlayOk();
                                    SoundEffectPlayer.Instance.PlayPopupOpen();

                                    // Both gem strings are parsed at click time, so the check uses
                                    // the balance current then: a cost of 30 with 30 gems opens
                                    // the confirmation, while a cost of 31 shows the no-gem popup.
                                    // int.Parse throws on a non-numeric string.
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
                        // The voiced episode fills only its own cost and label, leaving Title and
                        // Episode to the kind "0" episode.
                        SpNeedGemSpecial.text = eventEpisodes[i].gem;
                        SpSpecialBtnText.text = "ボイスありで読む";

                        SpSpecialBtn.onClick.RemoveAllListeners();
                        if (isStop)
                        {
                            ChangeBtnToNonRead(SpSpecialBtn.gameObject);
                            // The voiced button uses the Sp sprite pair (BtnOffSp/BtnOnSp), while
                            // the no-voice button uses BtnOff/BtnOn.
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
                    // With a single matching episode its kind is not checked; it fills Title,
                    // Episode and the normal button, which also uses the Sp sprites.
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
                    // The loop stops at the first match in the normal layout. The special layout
                    // keeps scanning so both the kind "0" and kind "1" episodes are applied, and a
                    // later episode of the same kind overwrites an earlier one.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Shows the Gem and NeedGem children and puts Text at y 0; the button needs children named
    /// Gem, NeedGem and Text, or Find returns null and the member access on it throws.
    /// </summary>
    void ChangeBtnToNonRead(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(true);
        btn.transform.Find("NeedGem").gameObject.SetActive(true);

        RectTransform text = btn.transform.Find("Text").GetComponent<RectTransform>();
        text.localPosition = new Vector2(text.localPosition.x, 0);
    }

    /// <summary>
    /// Hides the cost children and moves Text to y -25 within its parent, keeping its current x.
    /// </summary>
    void ChangeBtnToReaded(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(false);
        btn.transform.Find("NeedGem").gameObject.SetActive(false);

        RectTransform text = btn.transform.Find("Text").GetComponent<RectTransform>();
        text.localPosition = new Vector2(text.localPosition.x, -25);
    }
}
