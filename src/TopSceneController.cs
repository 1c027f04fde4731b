/*
 * Runs the title screen: on start it shows a downloaded or default background, plays the title
 * voice after a short delay and shows the app version. Tapping start waits for user status data
 * and checks maintenance and update flags. It then either opens name setup or waits for user and
 * character data before loading Download, Story or Mypage. Restore and movie buttons open a scaled
 * fade popup or a confirmation dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TopSceneController : MonoBehaviour
{
    public GameObject Top;
    public GameObject NameSetting;
    public GameObject RestorePopup;
    public GameObject TopPopup;

    public Text VersionName;
    public Text RTime;
    public Text NTime;

    public Image Bg;

    private CachingLoadAssetBundle cachingLoadAssetBundle;
    public Sprite defaultBg;

    /// <summary>
    /// Parameterless callback type taken by DoLerpAlphaScale; inside this class it hides
    /// System.Action.
    /// </summary>
    public delegate void Action();

    void Start()
    {
        imgChange();

        StartCoroutine(PlayTitleCall());

        // A version from Me wins; the build version from UniVersionManager is used only when that
        // one is null or empty.
        if (StringUtil.isNotNullOrNotEmpty(Me.instance.getAppVersion()))
        {
            VersionName.text = "Ver " + Me.instance.getAppVersion();
        }
        else
        {
            VersionName.text = "Ver " + UniVersionManager.GetVersion();
        }
    }

    IEnumerator PlayTitleCall()
    {
        yield return new WaitForSeconds(0.25f);
        VoicePool.Instance.PlayTitleVoice();
    }

    void imgChange()
    {
        // GetComponent, not AddComponent: the loader must already be on this object for the call
        // below to work.
        cachingLoadAssetBundle = gameObject.GetComponent<CachingLoadAssetBundle>();

        if (GameManager.Instance.topspecialImg != null)
        {
            string fileName = GameManager.Instance.topspecialImg.file_name;
            // int.Parse throws on a non-numeric version, which ends Start before the title voice
            // and version text are set up.
            int cacheVersion = int.Parse(GameManager.Instance.topspecialImg.version);
            string url = "http://game.example/assets/top/"+fileName;
            cachingLoadAssetBundle.LoadAssetBundle(url, fileName, cacheVersion, delegate (bool isSuccess, AssetBundle bundle)
            {
                // On a failed load the background keeps whatever sprite the scene gave it;
                // defaultBg is used only when no special image is set.
                if (isSuccess)
                {
                    Bg.sprite = bundle.LoadAsset<Sprite>(fileName);
                    bundle = null;
                }
            });
        }
        else
        {
            Bg.sprite = defaultBg;
        }
    }

    public void tappedGameStart()
    {
        StartCoroutine(WaitForSetUserStatus());
    }

    IEnumerator WaitForSetUserStatus()
    {
        LoadingManager.Instance.ViewLoadingProcess();
        // Polled once per frame with no time limit while the loading overlay is shown.
        while (!UserStatusManager.instance.isSetData)
        {
            yield return null;
        }

        LoadingManager.Instance.HiddenLoadingProcess();

        CheckMaintenance();
    }

    private void CheckMaintenance()
    {
        // All three maintenance fields must be non-empty; otherwise the game starts as normal.
        if (StringUtil.isNotNullOrNotEmpty(UserStatusManager.instance.UserStatus.t_maintenance.is_mente) &&
            StringUtil.isNotNullOrNotEmpty(UserStatusManager.instance.UserStatus.t_maintenance.is_update) &&
            StringUtil.isNotNullOrNotEmpty(UserStatusManager.instance.UserStatus.t_maintenance.new_version))
        {

            string is_mente = UserStatusManager.instance.UserStatus.t_maintenance.is_mente;
            string is_update = UserStatusManager.instance.UserStatus.t_maintenance.is_update;
            string version = UserStatusManager.instance.UserStatus.t_maintenance.new_version;


            // Maintenance wins over update: with is_mente "1" the maintenance dialog shows
            // whatever is_update says. The update dialog appears only when is_update is "1" and
            // UniVersionManager reports the given version as newer.
            if (is_mente.Equals("1"))
            {
                PopupManager.instance.ShowNowMaintenanceDialog();
            }
            else if (is_update.Equals("1"))
            {
                if (UniVersionManager.IsNewVersion(version))
                {
                    PopupManager.instance.ShowAppUpdateDialog();
                }
                else
                {
                    Debug.Log("状態：最新バージョン");
                    StartGame();
                }
            }
            else
            {
                Debug.Log("状態：何もなし");
                StartGame();
            }
        }
        else
        {
            Debug.Log("状態：メンテナンス情報がNULL");
            StartGame();
        }
    }

    private void StartGame()
    {
        // When checkEmpty returns false for either name, name setup opens and the login events and
        // scene loads below are skipped.
        if (!StringUtil.checkEmpty(Me.instance.getFirstName()) ||
           !StringUtil.checkEmpty(Me.instance.getLastName()))
        {
            NameSetting.SetActive(true);
            Top.SetActive(false);
            return;
        }

        FabricUtil.OnLogin();
        MobileInsight.SendLoginEvent("LogIn", true, Me.instance.getUserId());

        // A tutorial flag of "0" sends the player through the prologue check; any other value goes
        // straight to Download.
        if (Me.instance.getIsTutoFinish().Equals("0"))
        {
            //未チュートリアル(新しいユーザー)
            StartCoroutine(WaitSingletonSetting());
        }
        else
        {
            //チュートリアル済み
            StartCoroutine(WaitSingletonSettingAfterTuto());
        }
    }

    IEnumerator WaitSingletonSettingAfterTuto()
    {
        LoadingManager.Instance.ViewLoadingProcess();

        // Waits for both user and character data, since the prologue check reads
        // Chara.instance.Status.
        while (!UserStatusManager.instance.isSetData ||
                !Chara.instance.isSetData)
        {
            yield return null;
        }

        LoadingManager.Instance.HiddenLoadingProcess();

        //チュートリアル済み
        AppUtil.LoadLevel("Download");
    }

    IEnumerator WaitSingletonSetting()
    {
        LoadingManager.Instance.ViewLoadingProcess();

        while (!UserStatusManager.instance.isSetData ||
                !Chara.instance.isSetData)
        {
            yield return null;
        }

        LoadingManager.Instance.HiddenLoadingProcess();

        CheckPrologueProgress();
    }

    public void CheckPrologueProgress()
    {
        bool isStory = false;
        // Assumed finished until an unread episode is found.
        MypageController.FinishPrologue = true;
        // The parsed value 6 selects Status[5], since the array is indexed from zero.
        int SyokaiChara = int.Parse("6");
        TEpisode[] episodes = Chara.instance.Status[SyokaiChara - 1].t_episode;

        // Only the first unread episode counts. Example: is_read "1","0" with the second
        // episode_id "2" marks the prologue unfinished but loads Mypage; if the first unread has
        // episode_id "1", Story opens with it. All read or no episodes leaves FinishPrologue true
        // and loads Mypage.
        for (int i = 0; i < episodes.Length; i++)
        {
            if (episodes[i].is_read.Equals("0"))
            {
                MypageController.FinishPrologue = false;

                if (episodes[i].episode_id.Equals("1"))
                {
                    isStory = true;
                    StoryController.episode = episodes[i];
                }

                break;
            }
        }

        if (isStory)
        {
            AppUtil.LoadLevel("Story");
        }
        else
        {
            AppUtil.LoadLevel("Mypage");
        }
    }

    public void OnClickRestoreBtn()
    {
        // Opens the popup with alpha going 0 to 1 and scale 1.4 to 1 over 0.2 s.
        StartCoroutine(DoLerpAlphaScale(RestorePopup.GetComponent<CanvasGroup>(), 0.0f, 1.0f, 1.4f, 1.0f, 0.2f, delegate
        {

        }));
    }

    public void OnClickRestoreCloseBtn()
    {
        // Runs the opening in reverse and hides the popup only after the fade ends.
        StartCoroutine(DoLerpAlphaScale(RestorePopup.GetComponent<CanvasGroup>(), 1.0f, 0.0f, 1.0f, 1.4f, 0.2f, delegate
        {
            RestorePopup.SetActive(false);
        }));
    }

    public void OnClickMovieBtn()
    {
        PopupManager.instance.ShowSelect("オープニングムービー",
            "オープニングムービーを再生します。\nよろしいですか？",
            "いいえ",
            "はい",
                (bool isSuccess) =>
        {
            // Only a true result from the dialog loads the Movie scene.
            if (isSuccess)
            {
                AppUtil.LoadLevel("Movie");
            }
        });
    }

    public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback)
    {
        float timer = 0;

        // The object is activated and set to the start values first, so a hidden popup becomes
        // visible from its first frame.
        c.gameObject.SetActive(true);
        c.alpha = fromAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);

        while (timer <= time)
        {
            // Advances by frame time; Mathf.Lerp clamps the fraction to 1 when the last frame
            // overshoots.
            timer += Time.deltaTime;
            c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
            c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time),
                                                                                Mathf.Lerp(fromScale, toScale, timer / time));
            yield return null;
        }

        // Sets the end values once more so the popup finishes exactly at them before the callback
        // runs.
        c.alpha = toAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);

        if (callback != null)
        {
            callback();
        }
    }

    //ローカル通知テスト
    public void OnClickSetLocalNotification()
    {
        //ダミー数値のメッセージ登録
        NativeReciver.Instance.RegistLocalNotification(
            9999,
            "ローカルプッシュ通知テスト",
            "使っていないチケットがあるよ！さっそく使ってストーリーの続きを読もう！",
            3
            );
    }
}
