/*
 * Fills the popup shown when an event talk's required item is not owned: it names the item in the
 * message and loads its thumbnail asynchronously, keeping the placeholder and MiniLoading
 * indicator visible unless the load succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class EventMapNoGachaItemPopupController : MonoBehaviour
{
    public Image GachaThumb;
    public Text GachaText;
    public Sprite Empty;

    Api.ResRequest resRequest;

    void Awake()
    {
        resRequest = gameObject.AddComponent<Api.ResRequest>();
    }

    public void SetContents(TEventEpisode eventEpisode)
    {
        TItem itemData = Chara.instance.GetItemDataById(eventEpisode.item_id);

        GachaText.text = "<color=#FFFF25>" + itemData.title + "</color>\nをGETすると読めるようになるよ！";

        GachaThumb.sprite = Empty;
        GachaThumb.GetComponent<Animator>().enabled = false;
        GachaThumb.transform.Find("MiniLoading").gameObject.SetActive(true);

        // The thumbnail file is the item's file_name plus .png, fetched under the open event's
        // event_master_id; resRequest is set only in Awake, so Awake must run before this call.
        resRequest.GetEventItemThumbnailImage(itemData.file_name + ".png", EventManager.Instance.OpenEventData.event_master_id, (bool isResRSuccess, Sprite sp) =>
        {
            if (isResRSuccess)
            {
                GachaThumb.sprite = sp;
                GachaThumb.GetComponent<Animator>().enabled = true;
                GachaThumb.transform.Find("MiniLoading").gameObject.SetActive(false);
                sp = null;
            }
        });
    }
}
