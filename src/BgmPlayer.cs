/*
 * Keeps one persistent background-music player alive across scenes and drives its AudioSource from
 * scene changes and from calls by other scripts. Update notices each change of active scene, and
 * SetBGM picks a track or silence for a few named scenes. Other requests go through SetBGMClip,
 * which starts FadeOut; FadeOut fades any different current clip down and then calls
 * SetBGMClipPlay. SetBGMClipPlay loads the named clip from an asset bundle through
 * CachingLoadAssetBundle and starts it at volume zero with FadeIn. The "bgm" PlayerPrefs value is
 * the shared target volume, and DuplicateFile remembers the last requested track name.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class BgmPlayer : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; BgmSetter reaches the player through it.
    /// </summary>
    public static BgmPlayer instance;
    private string LastLoadedLevel = string.Empty;
    /// <summary>
    /// Name of the last track passed to SetBGMClipPlay; a repeat request for it restarts or keeps
    /// the current clip instead of loading again.
    /// </summary>
    private string DuplicateFile = string.Empty;

    private CachingLoadAssetBundle cachingLoadAssetBundle;

    /// <summary>
    /// The first instance is kept through scene loads and initialised; any later copy destroys its
    /// whole GameObject, so only one player remains.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            Init();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Init()
    {
        if (cachingLoadAssetBundle == null)
        {
            cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
        }

        // Seeds the music volume to 0.25 on first run only, so a value the player changed is kept;
        // FadeIn and restartBgm read it as the target volume.
        if (!PlayerPrefs.HasKey("bgm"))
        {
            PlayerPrefs.SetFloat("bgm", 0.25f);
        }
    }

    /// <summary>
    /// LastLoadedLevel starts empty, so the first frame always calls SetBGM for the starting scene;
    /// after that SetBGM runs once per scene change, not every frame.
    /// </summary>
    void Update()
    {
        //downloadシーンでダウンロードが終わったら
        if (!LastLoadedLevel.Equals(SceneManager.GetActiveScene().name))
        {
            LastLoadedLevel = SceneManager.GetActiveScene().name;
            SetBGM();
        }
    }

    /// <summary>
    /// シーンが切り替えわった
    /// </summary> 
    private void SetBGM()
    {
        // Only these four scenes are handled here; in any other scene the current music keeps
        // playing until a BgmSetter or another caller asks for a track.
        if (SceneManager.GetActiveScene().name.Equals("LoginBonus") || SceneManager.GetActiveScene().name.Equals("Download"))
        {
            SetBGMClip("main_arrange");
        }
        if (SceneManager.GetActiveScene().name.Equals("Splash") || SceneManager.GetActiveScene().name.Equals("Movie"))
        {
            SetBGMNUll();
        }
    }

    /// <summary>
    /// シーンは同じだけどマイページからミニゲームに移動した時などに流すだけ
    /// </summary>
    /// <param name="fileName"></param>
    public void SetBGMOnSameScene(string fileName)
    {

        if (fileName != null)
        {
            SetBGMClip(fileName);
        }

    }
    /// <summary>
    ///  ダウンロードシーンに切り替わるタイミング
    /// </summary>
    public void SetBGMNUll()
    {
        AudioSource audio = gameObject.GetComponent<AudioSource>();
        // Clearing the clip, not just stopping, makes the next SetBGMClipPlay treat the source as
        // empty.
        audio.clip = null;
        audio.Stop();
    }

    /// <summary>
    /// クリアファイルに格納されているクリップをセットしてフェード再生する
    /// </summary>
    /// <param name="soundFile"></param>
    public void SetBGMStory(string soundFile)
    {
        // Skips FadeOut, so when the name differs the current clip keeps playing at its volume
        // until the new bundle has loaded and replaces it.
        SetBGMClipPlay(soundFile);
    }

    /// <summary>
    ///  外部ファイルから読み込んだオーディオクリップを再生する
    /// </summary>
    /// <param name="soundFile"></param>
    private void SetBGMClip(string soundFile)
    {
        // Started by name so that FadeIn can end it with StopCoroutine("FadeOut").
        StartCoroutine("FadeOut", soundFile);
    }

    public void StopBgm()
    {
        // Keeps the clip assigned, so BgmSetter or a repeat request can start it again with Play.
        gameObject.GetComponent<AudioSource>().Stop();
    }

    //applicationWillResignActive　applicationDidBecomeActiveで
    //bgmの停止、開始を行います。
    public void stopBgm(){
        // Mutes without stopping, so the track keeps running and restartBgm only has to restore
        // the saved volume.
        gameObject.GetComponent<AudioSource>().volume = 0.0f;
    }

    public void restartBgm(){
        gameObject.GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("bgm");
    }

    void SetBGMClipPlay(string soundFile)
    {
        AudioSource audio = gameObject.GetComponent<AudioSource>();

        // Repeat request for the last name while the source is empty or holds that same clip.
        // Example: "main" was the last request and is loaded; asking for "main" again does nothing
        // if it is playing, or restarts it with a fade-in if it was stopped.
        if (soundFile.Equals(DuplicateFile) && (audio.clip == null || audio.clip.name.CompareTo(soundFile) == 0))
        {
            DebugUtil.Log("BGM Duplicated");
            //クリップが設定されていた場合
            if (audio.clip != null)
            {
                if (!audio.isPlaying)
                {
                    audio.volume = 0;
                    audio.Play();
                    StartCoroutine("FadeIn");
                }
            }
            else
            {
                // After SetBGMNUll cleared the clip, this call only forgets the name and loads
                // nothing; the next request for the same name takes the load path below.
                DuplicateFile = string.Empty;
            }
        }
        else
        {
            DuplicateFile = soundFile;
            //クリップが設定されていた場合
            if (audio.clip != null)
            {
                // When the current clip already has this name but another name was requested last,
                // nothing is loaded or restarted.
                if (audio.clip.name.CompareTo(soundFile) != 0)
                {
                    int id = 1;
                    // Event tracks requested while an event is open use the event's master id,
                    // parsed with int.Parse, as the third LoadAssetBundle argument; every other
                    // track uses 1.
                    if (StringUtil.hasStrings(soundFile, "event") && EventManager.Instance.IsOpen())
                    {
                        id = int.Parse(EventManager.Instance.OpenEventData.event_master_id);
                    }
                    string url = "http://game.example/assets/bgm/" + soundFile;
                    // Loading is asynchronous; on failure the callback does nothing and the
                    // current clip stays as it was. The clip is looked up in the bundle by the
                    // same name as the file.
                    cachingLoadAssetBundle.LoadAssetBundle(url, soundFile, id, delegate (bool isSuccess, AssetBundle bundle)
                    {
                        if (isSuccess)
                        {
                            AudioClip clip = bundle.LoadAsset<AudioClip>(soundFile);
                            audio.clip = clip;
                            audio.volume = 0;
                            audio.Play();
                            StartCoroutine("FadeIn");
                            bundle = null;
                        }

                    });
                }
            }
            else
            {
                // Same load as above, for a source with no clip.
                int id = 1;

                if (StringUtil.hasStrings(soundFile, "event") && EventManager.Instance.IsOpen())
                {
                    id = int.Parse(EventManager.Instance.OpenEventData.event_master_id);
                }


                string url = "http://game.example/assets/bgm/" + soundFile;
                cachingLoadAssetBundle.LoadAssetBundle(url, soundFile, id, delegate (bool isSuccess, AssetBundle bundle)
                {
                    if (isSuccess)
                    {
                        AudioClip clip = bundle.LoadAsset<AudioClip>(soundFile);
                        audio.clip = clip;
                        audio.volume = 0;
                        audio.Play();
                        StartCoroutine("FadeIn");
                        bundle = null;
                    }

                });
            }
        }
    }

    /// <summary>
    /// Volume is recomputed from zero, not from the current level: with a target of 0.25 it steps
    /// 0, about 0.042, 0.083 and on every 0.05 s, reaching 0.25 after 0.3 s. If the target is zero
    /// or the volume is already at or above it, nothing changes.
    /// </summary>
    private IEnumerator FadeIn()
    {
        // Stopping a running FadeOut keeps it from lowering the volume and from calling
        // SetBGMClipPlay again after this clip has started.
        StopCoroutine("FadeOut");

        float duration = 0.3f;
        float time = 0;
        float wait = 0.05f;
        float Volume = gameObject.GetComponent<AudioSource>().volume;

        while (Volume < PlayerPrefs.GetFloat("bgm"))
        {
            Volume = Mathf.Lerp(0, PlayerPrefs.GetFloat("bgm"), time / duration);
            gameObject.GetComponent<AudioSource>().volume = Volume;
            yield return new WaitForSeconds(wait);
            time += wait;
        }
    }

    private IEnumerator FadeOut(string soundFile)
    {
        StopCoroutine("FadeIn");

        float time = 0;
        float wait = 0.2f;
        float Volume = gameObject.GetComponent<AudioSource>().volume;

        if (gameObject.GetComponent<AudioSource>().clip != null)
        {
            // When the current clip already has the requested name, the coroutine ends without
            // calling SetBGMClipPlay, so a stopped clip of that name is not restarted here.
            if (gameObject.GetComponent<AudioSource>().clip.name.CompareTo(soundFile) != 0)
            {
                while (Volume > 0.0f)
                {
                    // Each step lerps from the already lowered volume, so it shrinks by a growing
                    // fraction: from 0.25 it goes 0.25, 0.1875, about 0.094, about 0.023, then 0
                    // once time reaches 0.8, about one second in all.
                    Volume = Mathf.Lerp(Volume, 0, time / 0.8f);
                    gameObject.GetComponent<AudioSource>().volume = Volume;
                    yield return new WaitForSeconds(wait);
                    time += wait;
                }

                SetBGMClipPlay(soundFile);
            }
        }
        else
        {
            SetBGMClipPlay(soundFile);
        }
    }

    public void FadeOutBGM(float duration)
    {
        StartCoroutine("FadeOutBGMManager", duration);
    }

    private IEnumerator FadeOutBGMManager(float duration)
    {
        float time = 0;
        float wait = 0.2f;
        float firstVolume = gameObject.GetComponent<AudioSource>().volume;

        while (duration > time)
        {
            // Linear fade from the starting volume; with duration 1 and start 0.25 it sets 0.25,
            // 0.2, 0.15 and so on every 0.2 s. A duration of zero or less changes nothing.
            gameObject.GetComponent<AudioSource>().volume = Mathf.Lerp(firstVolume, 0, time / duration);
            yield return new WaitForSeconds(wait);
            time += wait;
        }
    }
}
