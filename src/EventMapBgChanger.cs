/*
 * Swaps the event map background for the "event_bg_map" sprite from the open event's asset bundle,
 * loaded in Start through the CachingLoadAssetBundle fetched in Awake. EventBg is set and
 * activated only after a successful load.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventMapBgChanger : MonoBehaviour
{

    #region Inspector
    public Image EventBg;

    #endregion

    #region Private
    CachingLoadAssetBundle cachingLoadAssetBundle;

    #endregion

    void Awake()
    {
        cachingLoadAssetBundle = gameObject.GetComponent<CachingLoadAssetBundle>();
    }

    void Start()
    {
        ChangeToEventImage();
    }

    private void ChangeToEventImage()
    {
        string fileName = "event_bg_map";
        int version = AssetBundleManager.GetCurrentVersion(fileName);
        // The path is the event's base URL plus the bundle name, and the asset inside the bundle
        // has the same name.
        string path = cachingLoadAssetBundle.GetOpenEventDataUrl(EventManager.Instance.OpenEventData.event_master_id) + fileName;
        cachingLoadAssetBundle.LoadAssetBundle(path, fileName, version, (isSuccess, bundle) =>
        {
            if (isSuccess)
            {
                Sprite sprite = bundle.LoadAsset<Sprite>(fileName);
                EventBg.sprite = sprite;
                EventBg.gameObject.SetActive(true);
                bundle = null;
            }
        });
    }
}
