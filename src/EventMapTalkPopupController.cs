/*
 * Fills a reusable event-talk popup with the event title, the talk title, its gem cost and an
 * appeal image loaded in the background, then sets how the read button behaves. SetContents is the
 * only entry point and needs Awake to have created the requester first. The two button helpers
 * switch the button between showing the gem cost and hiding it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EventMapTalkPopupController : MonoBehaviour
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

    private Api.ResRequest resRequest;

    void Awake()
    {
        // This requester is used by SetContents for the appeal image, so SetContents must not run
        // before Awake.
        resRequest = this.gameObject.AddComponent<Api.ResRequest>();
    }

    public void SetContents(TEventEpisode eventEpisode, bool isStop)
    {
        Kind.text = EventManager.Instance.OpenEventData.title;
        Title.text = "イベントGAOトーク";
        Episode.text = eventEpisode.t_event_episode_talk.title;
        BtnText.text = "読む";
        NeedGem.text = eventEpisode.gem_talk;

        // The placeholder and the loading child stay visible until the download succeeds; a failed
        // download leaves them in place.
        AppealImage.sprite = Empty;
        AppealImage.GetComponent<Animator>().enabled = false;
        AppealImage.transform.Find("MiniLoading").gameObject.SetActive(true);


        resRequest.GetEventMapStoryAppealImage(eventEpisode.t_event_episode_talk.event_episode_talk_id + ".png", 
                                               EventManager.Instance.OpenEventData.event_master_id, 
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

        // Old listeners are removed so that refilling the popup does not stack click actions.
        ReadBtn.onClick.RemoveAllListeners();

        // In the stopped state the button shows the cost with the off sprite and has no listener.
        if (isStop)
        {
            ChangeBtnToNonRead(ReadBtn.gameObject);
            ReadBtn.GetComponent<Image>().sprite = BtnOff;
        }
        else
        {
            ReadBtn.GetComponent<Image>().sprite = BtnOn;
            // When has_get is "0", a click opens the confirmation only if the parsed cost is at
            // most the parsed event gem balance (equal passes), and otherwise shows the no-gem
            // popup. Non-numeric strings make Int32.Parse throw.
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
                // Any other has_get value hides the cost, and a click loads the talk without a gem
                // check.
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
    /// The children are looked up by name, so the prefab must keep "Gem", "NeedGem" and "Text"
    /// under the button.
    /// </summary>
    void ChangeBtnToNonRead(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(true);
        btn.transform.Find("NeedGem").gameObject.SetActive(true);
        RectTransform text = btn.transform.Find("Text").GetComponent<RectTransform>();
        text.localPosition = new Vector2(text.localPosition.x, 0);
    }

    /// <summary>
    /// Hides the cost children and moves the label to y = -25.
    /// </summary>
    void ChangeBtnToReaded(GameObject btn)
    {
        btn.transform.Find("Gem").gameObject.SetActive(false);
        btn.transform.Find("NeedGem").gameObject.SetActive(false);
        RectTransform text = btn.transform.Find("Text").GetComponent<RectTransform>();
        text.localPosition = new Vector2(text.localPosition.x, -25);
    }
}
