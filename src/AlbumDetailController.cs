/*
 * Drives the album detail screen. When a regular or event still is chosen, it loads the full
 * image, requests the story lines that still covers and caches every voice bundle those lines
 * name. It then writes the lines into StoryText and shows the still. Both branches share the state
 * that OnEnable resets, the needAssetBundleCount counter and the isEvent flag, which
 * OnFinishedDownload reads to pick the text builder. Once the still is shown, taps on the
 * full-screen view step through the cached voice names and play them in turn.
 */
using System.Collections;
using System.Collections.Generic;
using Api;
using UnityEngine;
using UnityEngine.UI;

public class AlbumDetailController : MonoBehaviour
{
    public Image StillImg;
    public GameObject UI;
    public Text EpisodeText;
    public Text StoryText;
    //アセットバンドルのダウンロードカウント
    private int needAssetBundleCount;
    /// <summary>
    /// Counts the same voices as needAssetBundleCount but is never decremented here, so it holds
    /// the total requested since the last OnEnable.
    /// </summary>
    private int totalAssetBundleCount;
    /// <summary>
    /// Bundle names of the current still's voices in story order; OnClickScreenBtn indexes into it
    /// with PlayCount.
    /// </summary>
    public List<string> VoiceClipList;
    public int PlayCount;
    /// <summary>
    /// Set by the two download entry points so OnFinishedDownload knows whether storys or
    /// eventStorys holds the text.
    /// </summary>
    public bool isEvent;

    private CachingLoadAssetBundle cachingLoadAssetBundle;
    private ResRequest resRequest;
    private TStoryAPI tStoryAPI;
    private TEventStoryAPI tEventStoryAPI;
    private Storys storys;
    private EventStorys eventStorys;

    /// <summary>
    /// Adds the helper components once per GameObject but clears the voice list and counters on
    /// every enable, so reopening the screen starts with an empty playlist at index 0.
    /// </summary>
    private void OnEnable()
    {
        if (resRequest == null)
        {
            resRequest = gameObject.AddComponent<ResRequest>();
        }
        if (cachingLoadAssetBundle == null)
        {
            cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();  
        }
        VoiceClipList = new List<string>();
        PlayCount = 0;
        needAssetBundleCount = 0;
        totalAssetBundleCount = 0;
    }

    //アルバムからサムネイルボタン押下時に呼ばれる
    public void DownloadAlbumDetailData(TStill still)
    {
        LoadingManager.Instance.ViewLoadingProcess();
        isEvent = false;
        var fileName = still.file_name + ".png";
        //CG画像
        //通常のSprite作る前にResRequestやで
        if (tStoryAPI == null)
        {
            tStoryAPI = gameObject.AddComponent<TStoryAPI>();
        }
        // Three async steps run in a chain: image, then story text, then voices. Each step starts
        // only inside the previous step's success callback, and a failure at any step shows the
        // network error dialog and ends the chain.
        resRequest.GetAlbumImage(fileName, (isSuccess, sp) =>
        {
            if (isSuccess)
            {
                StillImg.sprite = sp;
                sp = null;
                //物語テキスト
                tStoryAPI.RequestStillStory(still.start_story_id, still.end_story_id, (isStoryReqSuccess, _storys) =>
                {
                    if (isStoryReqSuccess)
                    {
                        storys = _storys;
                        StartCoroutine(DownloadVoiceAssets());
                    }
                    else
                    {
                        FindObjectOfType<PopupManager>().ShowNetWorkErrDialog();
                    }
                });
            }
            else
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    /// <summary>
    /// Counts all voices before starting any load, so a callback that completes at once cannot
    /// bring the counter to zero while loads are still being registered. Example: three lines, one
    /// with no voice: the counter becomes 2, two loads start, and the second callback to finish
    /// brings it to 0 and calls OnFinishedDownload.
    /// </summary>
    private IEnumerator DownloadVoiceAssets()
    {
        if (storys.voice.Length > 0)
        {
            for (int i = 0; i < storys.voice.Length; i++)
            {
                if (storys.voice[i].voice != null)
                {
                    needAssetBundleCount += 1;
                    totalAssetBundleCount += 1;
                }
            }
            for (int i = 0; i < storys.voice.Length; i++)
            {
                if (storys.voice[i].voice != null)
                {
                    VoiceClipList.Add(storys.voice[i].voice);
                    // Only the name is kept and the bundle reference is dropped; OnClickScreenBtn
                    // requests the bundle again by this name when the voice is played.
                    cachingLoadAssetBundle.LoadAssetBundle("http://cdn.example/assets/voice/" + storys.voice[i].voice, storys.voice[i].voice, 1, (isSuccess, bundle) =>
                    {
                        // Every finished load decrements the count, whether it succeeded or not,
                        // so the text is shown once all voices have finished.
                        needAssetBundleCount -= 1;
                        if (needAssetBundleCount == 0)
                        {
                            OnFinishedDownload();
                        }
                        bundle = null;

                    });
                }
            }
        }
        else
        {
            // With no voice entries at all, finishes at once so the text still appears.
            OnFinishedDownload();
        }

        yield return null;
    }

    private void OnFinishedDownload()
    {
        //ロードオフ
        LoadingManager.Instance.HiddenLoadingProcess();
        if (isEvent)
        {
            SetEventAssetsToObject();
        }
        else
        {
            SetAssetsToObject();
        }
    }

    //オブジェクトのComponentにSpriteやAudioClipを振る
    private void SetAssetsToObject()
    {
        //メッセージ表記を改行する
        StoryText.text = string.Empty;
        // Each line becomes one block: an optional speaker name with the first-person token
        // replaced by the player's first name plus a colon, then the message with its two
        // bracketed tokens replaced by the player's first and last name, then a blank line.
        for (var i = 0; i < storys.story.Length; i++)
        {
            if (storys.story[i].name.isNotNullOrNotEmpty())
            {
                StoryText.text = StoryText.text + storys.story[i].name.Replace("私", Me.instance.getFirstName()) + ": ";
            }
            StoryText.text = StoryText.text + storys.story[i].message.Replace("【やよい】", Me.instance.getFirstName()).Replace("【緒方】", Me.instance.getLastName());
            StoryText.text = StoryText.text + "\n\n";
        }
        StillImg.gameObject.SetActive(true);
        //多分ここで消さないとポップ出てから消えちゃう
        LoadingManager.Instance.HiddenLoadingProcess();
        // Tells the my-page popup controller that the detail view is filled and can be shown.
        MypagePopupController.instance.ShowAlbumDetailCallBack();
    }

    //フルスクリーンボタン側の描画処理
    public void OnClickFullScreenBtn()
    {
        // Hiding the UI overlay leaves only the still visible; OnClickStill turns the overlay back
        // on.
        UI.SetActive(false);
    }

    //立ち絵をクリックしてフルスクリーンから戻る
    public void OnClickStill()
    {
        UI.SetActive(true);
    }

    public void OnClickCloseBtn()
    {
        gameObject.SetActive(false);
    }
    //フルスクリーン画面をタップした際にボイスを再生する
    public void OnClickScreenBtn()
    {
        // Wraps the index before use: with 3 clips, a tap at PlayCount 3 resets it to 0 and
        // replays the first voice. PlayCount advances only after a successful load, so a failed
        // load retries the same voice on the next tap.
        if (VoiceClipList.Count > 0)
        {
            if (PlayCount >= VoiceClipList.Count)
            {
                PlayCount = 0;
            }
            //前はボイスのcacheとるのにダウンロード処理かんじだったけど、今はcache取ってるだけなのでオーバーヘッドに
            cachingLoadAssetBundle.LoadAssetBundle("http://cdn.example/assets/voice/" + VoiceClipList[PlayCount], VoiceClipList[PlayCount], 1, (isSuccess, bundle) =>
            {
                if (isSuccess)
                {
                    // PlayCount is read when the load finishes, so the clip name is the list entry
                    // at that index at that moment.
                    VoicePlayer.instance.PlayVoice(bundle.LoadAsset<AudioClip>(VoiceClipList[PlayCount]));
                    PlayCount++;
                }
            });
        }
    }

    //イベントサムネイルが押された時
    public void DownloadEventAlbumDetailData(TEventStill eventStill)
    {
        //初期化
        //初期化
        LoadingManager.Instance.ViewLoadingProcess();
        // Follows the same chain as DownloadAlbumDetailData, using the event image request, which
        // also takes the event master id, and the event story API.
        isEvent = true;
        var fileName = eventStill.file_name + ".png";
        if (tEventStoryAPI == null)
        {
            tEventStoryAPI = gameObject.AddComponent<TEventStoryAPI>();
        }
        resRequest.GetEventAlbumImage(fileName, eventStill.event_master_id, (isSuccess, sp) =>
        {
            if (isSuccess)
            {
                StillImg.sprite = sp;
                sp = null;
                //物語テキスト
                tEventStoryAPI.RequestStillStory(eventStill.start_event_story_id, eventStill.end_event_story_id, (isStoryReqSuccess, _storys) =>
                {
                    if (isStoryReqSuccess)
                    {
                        eventStorys = _storys;
                        StartCoroutine(DownloadEventVoiceAssets());
                    }
                    else
                    {
                        PopupManager.instance.ShowNetWorkErrDialog();
                    }
                });
            }
            else
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    //イベント用
    private IEnumerator DownloadEventVoiceAssets()
    {
        // Same count-then-load scheme as DownloadVoiceAssets, applied to eventStorys.
        if (eventStorys.voice.Length > 0)
        {
            for (int i = 0; i < eventStorys.voice.Length; i++)
            {
                if (eventStorys.voice[i].voice != null)
                {
                    needAssetBundleCount += 1;
                    totalAssetBundleCount += 1;
                }
            }
            for (int i = 0; i < eventStorys.voice.Length; i++)
            {
                if (eventStorys.voice[i].voice != null)
                {
                    VoiceClipList.Add(eventStorys.voice[i].voice);
                    cachingLoadAssetBundle.LoadAssetBundle("http://cdn.example/assets/voice/" + eventStorys.voice[i].voice, eventStorys.voice[i].voice, 1, (isSuccess, bundle) =>
                    {
                        needAssetBundleCount -= 1;
                        if (needAssetBundleCount == 0)
                        {
                            OnFinishedDownload();
                        }
                        bundle = null;
                    });
                }
            }
        }
        else
        {
            OnFinishedDownload();
        }

        yield return null;
    }

    //イベントストーリー用
    private void SetEventAssetsToObject()
    {
        //メッセージ表記を改行する
        StoryText.text = string.Empty;
        // Same text layout as SetAssetsToObject, read from the event_story entries.
        for (var i = 0; i < eventStorys.event_story.Length; i++)
        {
            if (eventStorys.event_story[i].name.isNotNullOrNotEmpty())
            {
                StoryText.text = StoryText.text + eventStorys.event_story[i].name.Replace("私", Me.instance.getFirstName()) + ": ";
            }
            StoryText.text = StoryText.text + eventStorys.event_story[i].message.Replace("【やよい】", Me.instance.getFirstName()).Replace("【緒方】", Me.instance.getLastName());
            StoryText.text = StoryText.text + "\n\n";
        }
        StillImg.gameObject.SetActive(true);
        LoadingManager.Instance.HiddenLoadingProcess();
        MypagePopupController.instance.ShowAlbumDetailCallBack();
    }
}
