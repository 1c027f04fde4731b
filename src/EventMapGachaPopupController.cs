/*
 * Fills a popup for one event talk episode with the open event's title, the talk title and a read
 * button, then starts an asynchronous fetch of the appeal image. The button's action depends on
 * whether the linked item is owned. Awake must run before SetContents, because SetContents uses
 * the request component that Awake adds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class EventMapGachaPopupController : MonoBehaviour
{
    public Text Kind;
    public Text Title;
    public Text Episode;
    public Text BtnText;
    public Button ReadBtn;
    public Image AppealImage;
    public Sprite Empty;

    Api.ResRequest resRequest;

    void Awake()
    {
        resRequest = gameObject.AddComponent<Api.ResRequest>();
    }

    public void SetContents(TEventEpisode eventEpisode)
    {
        TItem itemData = Chara.instance.GetItemDataById(eventEpisode.item_id);

        Kind.text = EventManager.Instance.OpenEventData.title;

        Title.text = "イベントGAOトーク";
        Episode.text = eventEpisode.t_episode_talk.title;
        BtnText.text = "読む";

        // The placeholder sprite, the stopped Animator and the MiniLoading object stay in place
        // until the fetch succeeds; if it fails they stay as set here.
        AppealImage.sprite = Empty;
        AppealImage.GetComponent<Animator>().enabled = false;
        AppealImage.transform.Find("MiniLoading").gameObject.SetActive(true);

        // The file name is the item's episode_talk_id plus .png, so an id of 12 requests 12.png,
        // fetched under the open event's event_master_id.
        resRequest.GetEventMapTalkAppealImage(itemData.episode_talk_id + ".png", EventManager.Instance.OpenEventData.event_master_id, (bool isSuccess, Sprite sp) =>
        {
            if (isSuccess)
            {
                AppealImage.sprite = sp;
                AppealImage.GetComponent<Animator>().enabled = true;
                AppealImage.transform.Find("MiniLoading").gameObject.SetActive(false);
                sp = null;
            }
        });

        // Old listeners are cleared before one is added so reusing the popup does not stack
        // handlers; has_get "0" opens the no-item popup and any other value loads the talk.
        ReadBtn.onClick.RemoveAllListeners();
        if (itemData.has_get.Equals("0"))
        {
            ReadBtn.onClick.AddListener(() =>
            {
                SoundEffectPlayer.Instance.PlayOk();
                SoundEffectPlayer.Instance.PlayPopupOpen();

                EventMapPopupController.Instance.ShowNoGachaItemPopup(eventEpisode);
            });
        }
        else
        {
            ReadBtn.onClick.AddListener(() =>
            {
                SoundEffectPlayer.Instance.PlayOk();

                EventMapController.Instance.LoadStoryTalk(eventEpisode.t_episode_talk);
            });
        }
    }
}
