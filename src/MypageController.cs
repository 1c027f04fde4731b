/*
 * Runs the home screen. On each enable it refreshes the outfit and gacha badges and shows the
 * event map and talk entries when the open event has them. It runs a one-time setup that branches
 * on the tutorial state string: it either hides the voice background, or completes a tutorial step
 * through a server call, or shows the news and builds the voice list. Button handlers switch
 * footer panels or load the Talk and EventMap scenes. Static flags last for the whole process run,
 * while isInit limits setup to once per instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Api;
public class MypageController : MonoBehaviour
{
    /// <summary>
    /// Coins needed for one draw. Badge counts use integer division, so 750 coins / 300 gives 2
    /// draws.
    /// </summary>
    const int GACHA_PRICE = 300;
    /// <summary>
    /// Set by the first instance to wake, and never overwritten by later instances.
    /// </summary>
    public static MypageController Instance;

    public static bool PlayedAvatarVoice = false;
    public static bool FinishPrologue = true;
    /// <summary>
    /// Set once the information popup has been shown, so news appears automatically only once per
    /// process run, not on every return to this screen.
    /// </summary>
    public static bool ShowNews = false;
    public GameObject MypageObj;
    public GameObject MypageChangeObj;
    public GameObject MypageUIObj;
    public GameObject CharaObj;
    public GameObject CharaStoryObj;
    public GameObject CharaProfileObj;
    public GameObject CharaAlbumObj;
    public GameObject GachaObj;
    public GameObject MsgBadge;
    public GameObject GachaBadge;
    public GameObject ChangeBadge;
    public GameObject ChangeVoiceBadge;
    public GameObject ChangeAvatarBadge;

    public Text StoryBtnText;

    public GameObject OpenEventIcon;
    public Image TalkBtn;
    public Sprite EventTalkBtn;

    /// <summary>
    /// Set at the end of SetUpMypage, even while the tutorial server call is still pending, so
    /// later enables skip setup.
    /// </summary>
    public bool isInit = false;

    public GameObject EventMapBtn;

    private TUserAPI tUser;
    private CachingLoadAssetBundle cachingLoadAssetBundle;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        cachingLoadAssetBundle = this.gameObject.AddComponent<CachingLoadAssetBundle>();

    }

    void OnEnable()
    {
        // Outfit, voice and gacha badges are refreshed on every enable, not only on first setup, so
        // changes made in the wardrobe show on return and the coins held on entry show as draws.
        KisekaeBadgeSetting();
        SetGachaBadge();

        // The event map button and talk icon are only switched on here, never off, so once shown
        // they stay visible for the life of this object.
        if (EventManager.Instance.IsOpen())
        {
            if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
            {
                EventMapBtn.SetActive(true);
            }

            if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
            {
                OpenEventIcon.SetActive(true);
                TalkBtn.sprite = EventTalkBtn;
            }
        }

        if (!isInit)
        {
            SetUpMypage();
        }
    }

    private void SetUpMypage()
    {
        UserStatusManager.instance.getMypageMsgBadge();

        // State "1": the voice background is hidden, and any queued push talk is flagged as
        // showing.
        if (Me.instance.getIsTutoFinish().Equals("1"))
        {
            this.gameObject.transform.FindChild("UI/VoiceBg").gameObject.SetActive(false);

            if (!GaoTalkPushWrap.isEmpty)
            {
                GaoTalkPushWrap.isShowing = true;
            }
        }
        else if (Me.instance.getIsTutoFinish().Equals("2"))
        {
            LoadingManager.Instance.ViewLoadingProcess();
            tUser = this.gameObject.AddComponent<TUserAPI>();
            tUser.TutoFinish(Me.instance.getCharaId(), "3", (isSuccess) => {
                if (isSuccess)
                {
                    Debug.Log("UserStatus Update Success!");
                    LoadingManager.Instance.HiddenLoadingProcess();
                    bool result = SocketIOManager.instance.DatabaseHelper.InsertDB(
                        int.Parse(Me.instance.getCharaId()), 
                        Chara.instance.getfirstTalkSend(),
                        "10:00",
                        false);
                    MypagePopupController.instance.ShowFirstMissionCharange();
                }
                else
                {
                    PopupManager.instance.ShowNetWorkErrDialog();
                }
            });
        }
        else
        {
            // Any other state string, including an empty one, takes this branch.
            if (!ShowNews)
            {
                CommonPopupManager.instance.ViewInformationAuto();
                ShowNews = true;
            }

            // Needs an active MypageVoiceController in the scene; if there is none,
            // FindObjectOfType returns null and the call throws.
            FindObjectOfType<MypageVoiceController>().MakeVoiceList();
        }

        isInit = true;
    }

    public void SetTalkBadge()
    {
        // Only the exact string "0" hides the badge; any other count string is shown exactly as
        // given.
        if (!UserStatusManager.instance.msgBadgeCount.Equals("0"))
        {
            MsgBadge.SetActive(true);
            this.MsgBadge.transform.FindChild("NumText").gameObject.GetComponent<Text>().text = UserStatusManager.instance.msgBadgeCount;
        }
        else
        {
            MsgBadge.SetActive(false);
        }
    }

    public void SetGachaBadge()
    {
        // Throws if the coin string is not an integer. For example, 29999 coins give 99 and show
        // "99", while 30000 give 100 and show "99+" in a smaller size.
        int gachaCount = int.Parse(Me.instance.getCoin()) / GACHA_PRICE;
        if (gachaCount >= 1)
        {
            GachaBadge.SetActive(true);

            int coin = int.Parse(Me.instance.getCoin()) / GACHA_PRICE;

            if (coin > 99)
            {
                GachaBadge.transform.FindChild("NumText").gameObject.GetComponent<Text>().text = "<size=40>99+</size>";
            }
            else
            {
                GachaBadge.transform.FindChild("NumText").gameObject.GetComponent<Text>().text = coin.ToString();
            }
        }
        else
        {
            GachaBadge.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // Creates the shared sprite pool if needed, then empties it, so cached sprites are dropped
        // whenever this screen is destroyed.
        if (AppUtil.ImageDataPool == null)
            AppUtil.ImageDataPool = new Dictionary<string, Sprite>();
        AppUtil.ImageDataPool.Clear();
    }

    IEnumerator StartMypageAnimation()
    {
        // Only waits half a second and does nothing more.
        yield return new WaitForSeconds(0.5f);
    }

    private void SetNowEpisodeOnStoryBtn()
    {
        TEpisode hogehoge = null;
        // Status is indexed by character id minus one, so id "1" reads index 0. The id must be at
        // least 1 and within the array.
        TEpisode[] tEpisodes = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].t_episode;
        for (int i = 0; i < tEpisodes.Length; i++)
        {
            // The first unread episode in array order is the one shown. If every episode is read,
            // the button shows "Clear!".
            if (tEpisodes[i].is_read.Equals("0"))
            {
                hogehoge = tEpisodes[i];
                break;
            }
        }

        if (hogehoge != null)
        {
            // For example, chapter 2 and chapter_list 3 give the character name followed by a
            // smaller "Episode2-3" line.
            StoryBtnText.text = Chara.instance.getCharaName() + "<size=33>\nEpisode" + hogehoge.chapter + "-" + hogehoge.chapter_list + "</size>";
        }
        else
        {
            StoryBtnText.text = Chara.instance.getCharaName() + "<size=33>\nClear!</size>";
        }
    }

    public void KisekaeBadgeSetting()
    {
        // The flags are stored per character id. The main badge shows when either flag is above
        // zero, and each sub-badge follows its own flag.
        if (PlayerPrefs.GetInt("kisekae_voice_badge" + Me.instance.getCharaId(), 0) > 0 || PlayerPrefs.GetInt("kisekae_avatar_badge" + Me.instance.getCharaId(), 0) > 0)
        {
            ChangeBadge.SetActive(true);
            if (PlayerPrefs.GetInt("kisekae_voice_badge" + Me.instance.getCharaId(), 0) > 0)
            {
                ChangeVoiceBadge.SetActive(true);
            }
            else
            {
                ChangeVoiceBadge.SetActive(false);
            }

            if (PlayerPrefs.GetInt("kisekae_avatar_badge" + Me.instance.getCharaId(), 0) > 0)
            {
                ChangeAvatarBadge.SetActive(true);
            }
            else
            {
                ChangeAvatarBadge.SetActive(false);
            }
        }
        else
        {
            ChangeBadge.SetActive(false);
            ChangeVoiceBadge.SetActive(false);
            ChangeAvatarBadge.SetActive(false);
        }
    }

    public void OnClickStoryBtn()
    {
        FindObjectOfType<FooterController>().HideSpecialShopFukidashi();

        // Because of the OR, any stored save_episode_id key, even one holding 0, opens the
        // resume-choice popup.
        if (PlayerPrefs.HasKey("save_episode_id") || PlayerPrefs.GetInt("save_episode_id") > 0)
        {
            PopupManager.instance.ShowSelectHaveSaveEpisode();
        }
        else
        {
            FooterController.instance.activeCharaStory();
        }
    }

    public void OnClickGachaBtn()
    {
        if (FooterController.instance != null)
        {
            FooterController.instance.activeGacha();
            FindObjectOfType<FooterController>().HideSpecialShopFukidashi();
        }
    }

    public void OnClickClosetBtn()
    {
        if (FooterController.instance != null)
        {
            FooterController.instance.activeMypageChangeOnTop();
        }
    }

    public void OnClickLoadTalk()
    {
        // Replaces the current scene with the Talk scene, which destroys this object and triggers
        // OnDestroy.
        AppUtil.LoadLevel("Talk");
    }

    public void OnClickLoadEventMap()
    {
        AppUtil.LoadLevel("EventMap");
    }

}
