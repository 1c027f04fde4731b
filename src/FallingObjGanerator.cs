/*
 * Spawns falling decorations while an event is open. Start reads the spawn interval and bundle
 * names from the open event and loads one sprite per bundle into Sprites asynchronously. Each time
 * Delta passes Span, Update gives the prefab a random sprite and instantiates it at a random x
 * near the top. A CachingLoadAssetBundle on the same GameObject is required; Awake fetches it.
 */
using UnityEngine;

public class FallingObjGanerator : MonoBehaviour
{
    public GameObject FallingObjPrefab;

    float Delta;
    float Span = 0.19f;

    public Sprite[] Sprites;

    int SpritesLength;

    private CachingLoadAssetBundle cachingLoadAssetBundle;

    private bool IsOpenEvent;

    void Awake()
    {
        cachingLoadAssetBundle = gameObject.GetComponent<CachingLoadAssetBundle>();
    }

    void Start () {
        IsOpenEvent = EventManager.Instance.IsOpen();

        if (IsOpenEvent)
        {
            Span = EventManager.Instance.OpenEventData.falling_obj.GenerateSpan;
            string[] bindles = EventManager.Instance.OpenEventData.falling_obj.asset_bundles;
            SpritesLength = bindles.Length;
            // Sized up front; each slot stays null until its bundle has loaded.
            Sprites = new Sprite[SpritesLength];
            for (int i = 0; i < SpritesLength; i++)
            {
                string fileName = bindles[i];
                int version = AssetBundleManager.GetCurrentVersion(fileName);
                string path = cachingLoadAssetBundle.GetOpenEventDataUrl(EventManager.Instance.OpenEventData.event_master_id) + fileName;
                // A copy of i so each callback fills its own slot.
                int index = i;
                cachingLoadAssetBundle.LoadAssetBundle(path, fileName, version, (isSuccess, bundle) =>
                {
                    if (isSuccess)
                    {
                        Sprites[index] = bundle.LoadAsset<Sprite>(fileName);
                        bundle = null;
                    }
                });
            }
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (IsOpenEvent)
        {
            Delta += Time.deltaTime;

            // Integer Range excludes the maximum, so n runs from 0 to SpritesLength-1.
            int n = Random.Range(0, SpritesLength);

            if (Delta > Span)
            {
                Delta = 0;
                // The sprite is set on the prefab itself before cloning, so the new clone picks it
                // up.
                FallingObjPrefab.GetComponent<SpriteRenderer>().sprite = Sprites[n];
                GameObject newObj = Instantiate(FallingObjPrefab);
                // x falls between -3 and 3 inclusive, and objects start at y=7, above the -5 point
                // where FallingObjController destroys them.
                int x = Random.Range(-3, 4);

                newObj.transform.position = new Vector3(x, 7, 0);
            }
        }
    }
}
