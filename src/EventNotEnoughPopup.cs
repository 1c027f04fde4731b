/*
 * Popup for when the player's event level is below what an event talk needs. On enable it requests
 * the talk's banner sprite and fills in the required and current level texts. Its public methods
 * send the player on to the gacha, free talk or candy popup. The static talk field must be set
 * before the object is enabled, because OnEnable reads it directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventNotEnoughPopup : MonoBehaviour
{
    public static TEventEpisodeTalk tEventEpisodeTalk;
    public Image Banner;
    public Text NeedEventLoversLevel;
    public Text CurrentEventLoversLevel;

    /// <summary>
    /// Added once on the first enable and reused on later enables.
    /// </summary>
    Api.ResRequest resRequest;

    void OnEnable()
    {
        if (resRequest == null)
        {
            resRequest = gameObject.AddComponent<Api.ResRequest>();
        }

        resRequest.GetEventTalkPopupBanner(
            tEventEpisodeTalk.event_master_id, 
            new Api.ResRequest.CallBackSprite((bool isSuccess, Sprite sp) =>
            {
                // Assigned whatever the value of isSuccess, so a failed request still sets
                // whatever sprite the callback passes.
                Banner.sprite = sp;
                sp = null;
            })
        );

        NeedEventLoversLevel.text = tEventEpisodeTalk.event_lovers_level;
        CurrentEventLoversLevel.text = EventManager.Instance.OpenEventData.event_lovers_level;
    }
    public void MoveGacha()
    {
        MypageActiveController.toShowGacha = true;
        AppUtil.LoadLevel("Mypage");
    }

    public void MoveFreeTalk()
    {
        if (TalkController.Instance != null)
        {
            TalkController.Instance.ShowFreeTalk();
            TalkController.Instance.HideEventStoryTalkList();
        }

        if (EventPopupController.Instance != null)
        {
            EventPopupController.Instance.HideEventNotEnoughPopup();
        }
    }

    public void OpenEventCandy()
    {
        if (EventPopupController.Instance != null)
        {
            EventPopupController.Instance.HideEventNotEnoughPopup();
        }
        CommonMenuPopupAdapter.instance.ShowEventUseCandyPopup();
    }

    public void OnClickLoadGacha()
    {
        // The move to the gacha is offered only once the tutorial progress value parses to 4 or
        // more; otherwise the click does nothing.
        if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
        {
            PopupManager.instance.ShowSelect(string.Empty, "イベント限定のアイテムをGETしよう！\nガチャへ移動しますか？", new PopupManager.PopupCallBack((bool isSuccess) => {
                if (isSuccess)
                {
                    MypageActiveController.toShowGacha = true;
                    AppUtil.LoadLevel("Mypage");
                }
            }));
        }
    }
}
