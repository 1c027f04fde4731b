/*
 * Downloads asset bundles through Unity's cache and passes each one to a callback that the caller
 * supplies. LoadAssetBundle first checks the shared DictLoadedAssets map. If the key is free, it
 * starts the DownloadAndCache coroutine on this component, so the component must be active for the
 * load to run. A bundle is registered under its URL plus version only while it is being handed
 * out, and it is unloaded right after the callback returns. The event URL helpers only build
 * address strings and load nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// キャッシュと遅延読み込み処理.
/// </summary>
/// <remarks>
/// キャッシュで使われているクラスとかに関する知識については
/// http://docs.unity3d.com/ja/4.3/ScriptReference/index.html
/// 等を参照してくださいね。
/// </remarks>
public class CachingLoadAssetBundle : MonoBehaviour {

	/// <summary>
	/// Bundle kinds passed as the cache version. OTHER (the event talk background) is the version
	/// the Download scene pre-loads that bundle with, so the cached copy is reused.
	/// </summary>
	public static class ASSETBUNDLE_KIND {
		public const int OTHER = 4;
	}
	
	/// <summary>
	/// Suffix added to both the bundle URL and the asset name in LoadAssetBundle, so changing it
	/// alters every request URL and every cache key.
	/// </summary>
	public string AssetBundleFileType {
		get {
			return string.Empty;
		}
	}

    /// <summary>
    /// Joins base path, event id, a slash and the category path; both callers pass a category
    /// ending in a slash, so the result is a folder URL.
    /// </summary>
    private string MakeEventResUrl(string eventMasterId, string categoryUrl) {

        string url = "https://game.example/assets/event/" + eventMasterId + "/" + categoryUrl;
        return url;
    }

    /// <summary>
    /// Returns the folder URL of the event's talk background bundles.
    /// </summary>
    public string GetEventTalkBgUrl(string fileName, string eventMasterId) {

        string url = MakeEventResUrl(eventMasterId, "talk/background/assetbundle/");

        return url;
    }

    public string GetOpenEventDataUrl(string eventMasterId) {

        string url = MakeEventResUrl(eventMasterId, "assetbundle/");

        return url;
    }

	/// <summary>
	/// On failure the bundle is always null. On success the bundle is usable only until the
	/// callback returns, because DownloadAndCache unloads it straight afterwards.
	/// </summary>
	public delegate void CallBack(bool isSuccess, AssetBundle bundle);

	/// <summary>
	/// A request whose URL-plus-version key is already in DictLoadedAssets is answered at once with
	/// failure rather than loaded a second time. Otherwise the download runs as a coroutine and the
	/// callback fires when it ends.
	/// </summary>
	public void LoadAssetBundle(string bundleURL, string assetName, int version, CallBack callback) {

		bundleURL += AssetBundleFileType;
		assetName += AssetBundleFileType;

		AssetBundle tempAssetBundle;

		// The key is the URL with the version number appended as text: a URL ending in 1kn-1 with
		// version 4 gives a key ending in 1kn-14.
		if (DictLoadedAssets.TryGetValue(bundleURL + version, out tempAssetBundle)) {
			callback(false, null);
		} else {
			StartCoroutine(DownloadAndCache(bundleURL, assetName, version, callback));
		}

	}

    private IEnumerator DownloadAndCache(string bundleURL, string assetName, int version, CallBack callback) {
        // LoadFromCacheOrDownload needs the cache system to be ready, so the coroutine yields one
        // frame at a time until it is.
        while (!Caching.ready) {
            yield return null;
        }
      
        // Uses the cached copy stored for this URL and version, or downloads and stores it; a
        // different version number forces a fresh download.
        using (WWW www = WWW.LoadFromCacheOrDownload(bundleURL, version)) {
            yield return www;
            if (www.error != null) {
                Debug.LogError ("LoadAssetBundle ERROR :: " + www.error+" :: "+www.url);
                callback (false, null);
            } else {
                AssetBundle bundle = www.assetBundle;
                // The entry is added before the null check, so the null branch has to remove it
                // again; otherwise later requests with the same key would be refused.
                DictLoadedAssets.Add (bundleURL+version, bundle);

                if (bundle == null) {
                        Debug.Log ("BUNDLE IS NULL");
                        DictLoadedAssets.Remove (bundleURL+version);
                        callback (false, null);
                        yield break;
                }

                if (assetName == string.Empty) {
                    callback (true, bundle);
				} else {
                    callback (true, bundle);
				}

                // Unload(false) frees the bundle's own data but keeps any objects the callback
                // already loaded from it, such as a sprite or an audio clip.
                bundle.Unload(false);
               
                DictLoadedAssets.Remove (bundleURL+version);
            }
        }
    }

    /// <summary>
    /// Static, so the key guard is shared by every CachingLoadAssetBundle component, not just this
    /// one.
    /// </summary>
    static Dictionary<string, AssetBundle> DictLoadedAssets = new Dictionary<string, AssetBundle>();
}
