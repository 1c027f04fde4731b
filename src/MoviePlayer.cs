/*
 * Runs at startup. It fetches the download list and caches every listed BGM bundle while it plays
 * a full-screen intro movie in landscape, then returns to portrait and loads the Top scene. The
 * two flows run side by side, and the scene change does not wait for the BGM loads.
 */
using UnityEngine;
using System.Collections;
using Api;

public class MoviePlayer : MonoBehaviour
{
    // 素材に利用するファイル名
    const string MOVIE_FILE_NAME = "20160406_10mb.mp4";

    private CachingLoadAssetBundle cachingLoadAssetBundle;
    private DownloadAPI downloadAPI;
    private Downloads downloads;

    private void Awake()
    {
        downloadAPI = gameObject.AddComponent<DownloadAPI>();
        cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();        
    }

    // Use this for initialization
    void Start()
    {
        GetDataForDownloadAsync();
        StartCoroutine(PlayMovie());
    }

    void GetDataForDownloadAsync()
    {
        // The BGM downloads start only if the list request succeeds; on failure nothing is cached.
        downloadAPI.RequestAll((isSuccess, _downloads) => {
            if (isSuccess)
            {
                downloads = _downloads;
                StartCoroutine("DownloadAssets");
            }
        });
    }
    private IEnumerator DownloadAssets()
    {
        int i = 0;
        // Entries with a null or empty file name are skipped; each load uses cache version 1, and
        // the bundle is not kept here.
        for (i = 0; i < downloads.bgms.Length; i++)
        {
            if (downloads.bgms[i].file_name.isNotNullOrNotEmpty())
            {
                cachingLoadAssetBundle.LoadAssetBundle("http://cdn.example/assets/bgm/" + downloads.bgms[i].file_name, downloads.bgms[i].file_name, 1, (isSuccess, bundle) =>
                {
                    if (isSuccess)
                    {
                        bundle = null;
                    }

                });
            }
        }

        yield return null;
    }

    IEnumerator PlayMovie()
    {
        Screen.orientation = ScreenOrientation.LandscapeLeft;

        // 待たないと画面がおかしくなる
        yield return new WaitForSeconds(2);

        // The stored key marks that the movie has played once. The first launch plays it with
        // controls hidden, so it cannot be skipped, and later launches let a touch cancel it.
        if (PlayerPrefs.HasKey("has_not_first_access"))
        {
            Handheld.PlayFullScreenMovie(
            MOVIE_FILE_NAME, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
        }
        else
        {
            Handheld.PlayFullScreenMovie(
            MOVIE_FILE_NAME, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);

            PlayerPrefs.SetString("has_not_first_access", "1");
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(2);

        Screen.orientation = ScreenOrientation.Portrait;

        AppUtil.LoadLevel("Top");
    }
}
