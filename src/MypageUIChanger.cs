/*
 * Swaps the my-page background and event button for event artwork while an event is open, and
 * otherwise shows the default background. Start picks the branch once. Each swap fetches an asset
 * bundle through the CachingLoadAssetBundle on this GameObject and changes the UI only in the
 * success callback, so the current look stays until a bundle arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class MypageUIChanger : MonoBehaviour
{
    public GameObject Bg;
    public Image EventBg;
    public Image EventBtn;

    private CachingLoadAssetBundle cachingLoadAssetBundle;

    void Awake()
    {
        // GetComponent means a CachingLoadAssetBundle must already be attached to this GameObject;
        // Awake runs before Start, so the field is set before any load.
        cachingLoadAssetBundle = gameObject.GetComponent<CachingLoadAssetBundle>();
    }

    // Use this for initialization
    void Start()
    {
        if (EventManager.Instance.IsOpen())
        {
            ChangeToEventBg();
            ChangeToEventBtn();
        }
        else
        {
            Bg.SetActive(true);
            EventBg.gameObject.SetActive(false);
        }
    }

    void ChangeToEventBg()
    {
        string fileName = "event_bg_mypage";
        int version = AssetBundleManager.GetCurrentVersion(fileName);
        string url = cachingLoadAssetBundle.GetOpenEventDataUrl(EventManager.Instance.OpenEventData.event_master_id) + fileName;
        // 使用Asset Bundle
        cachingLoadAssetBundle.LoadAssetBundle(url, fileName, version, (isSuccess, bundle) =>
        {
            if (isSuccess)
            {
                // 從bundle取得圖片原始檔
                EventBg.sprite = bundle.LoadAsset<Sprite>(fileName);
                Bg.SetActive(false);
                EventBg.gameObject.SetActive(true);
                bundle = null;
            }
        });
    }

    void ChangeToEventBtn()
    {
        // The button artwork is replaced only for events this check accepts; otherwise EventBtn
        // keeps its current sprite.
        if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
        {
            string fileName = "event_btn";
            int version = AssetBundleManager.GetCurrentVersion(fileName);
            string url = cachingLoadAssetBundle.GetOpenEventDataUrl(EventManager.Instance.OpenEventData.event_master_id) + fileName;
            // 使用Asset Bundle
            cachingLoadAssetBundle.LoadAssetBundle(url, fileName, version, (isSuccess, bundle) =>
            {
                if (isSuccess)
                {
                    // 從bundle取得圖片原始檔
                    EventBtn.sprite = bundle.LoadAsset<Sprite>(fileName);
                    bundle = null;
                }
            });
        }
    }
}
