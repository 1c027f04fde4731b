/*
 * Switches which main screen panel is active (my page, its change view, the chara story, profile
 * and album, and gacha), and manages the footer buttons and their badges. Start asks the special
 * shop API whether to show the special buttons, and sets the mission and gift badges from
 * UserStatusManager. Each screen switch toggles the panels, and most stop the playing voice. They
 * then set the home button through HomeBtnActiveSwitch, which keeps it hidden until the tutorial
 * progress value reaches 4. Most switches finish by asking PopupManager for the date change and
 * event update dialogs. The coroutine variants wait for a preload or an animator transition before
 * finishing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FooterController : MonoBehaviour
{
    /// <summary>
    /// Set by the first controller to run Awake; any later instance does not replace it.
    /// </summary>
    public static FooterController instance;

    public GameObject MypageObj;
    public GameObject MypageChangeObj;
    public GameObject MypageUIObj;
    public GameObject CharaObj;
    public GameObject CharaStoryObj;
    public GameObject CharaProfileObj;
    public GameObject CharaAlbumObj;
    public GameObject GachaObj;
    public Button MenuButton;
    public Button BackButton;
    public Button HomeButton;
    public Button MissionButton;
    public Button NewsButton;
    public Button GiftButton;
    public Button CharaChangeButton;
    public GameObject SpecialButton;
    public GameObject SpecialFukubukuroButton;
    //初心者ミッションのクリア項目数
    public int MissionClearCount;

    TBeginnerMission[] BeginnerMissions;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    // Use this for initialization
    void Start()
    {
        //スペシャルショップ
        GetSpecialSaleData();
        InitBeginnerMissionBadge();
        //ギフトボックスのバッジ処理
        InitGiftBoxBadge();

    }

    /// <summary>
    /// Looks up the mission button's "Badge" child. If the child exists, it is shown and its
    /// NumText gets the count; if not, nothing happens.
    /// </summary>
    private void SetMissionBadge(int badgeNum)
    {
        if (MissionButton.transform.FindChild("Badge")!= null)
        {
            MissionButton.transform.FindChild("Badge").gameObject.SetActive(true);
            MissionButton.transform.FindChild("Badge/NumText").GetComponent<Text>().text = badgeNum.ToString();
        }
    }

    private void HiddenMissionBadge()
    {
        if (MissionButton.transform.FindChild("Badge")!= null){
            MissionButton.transform.FindChild("Badge").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Once every beginner mission is cleared, the whole mission button is hidden. Otherwise a
    /// clear count above 0 shows the badge with that number, and 0 hides the badge.
    /// </summary>
    public void InitBeginnerMissionBadge()
    {
        if (UserStatusManager.instance.AllClearBeginnerMission())
        {
            MissionButton.gameObject.SetActive(false);
        }
        else
        {
            if (UserStatusManager.instance.CheckMissionClearCount() > 0)
            {
                SetMissionBadge(UserStatusManager.instance.CheckMissionClearCount());
            }
            else
            {
                HiddenMissionBadge();
            }
        }
    }

    /// <summary>
    /// The badge value is a string. "0" hides the badge, and any other value is parsed with
    /// int.Parse, so it must be a decimal integer. Above 99 the badge shows "+99" in rich-text size
    /// 28; for example, "150" gives "+99" and "12" is shown as "12".
    /// </summary>
    public void InitGiftBoxBadge()
    {
        if (!UserStatusManager.instance.getFooterGiftBadge().Equals("0")) {
            GiftButton.transform.FindChild ("Badge").gameObject.SetActive (true);
            if (int.Parse (UserStatusManager.instance.getFooterGiftBadge ()) > 99) {
                GiftButton.transform.FindChild ("Badge/NumText").GetComponent<Text> ().text = "<size=28>+99</size>";
            } else {
                GiftButton.transform.FindChild ("Badge/NumText").GetComponent<Text> ().text = UserStatusManager.instance.getFooterGiftBadge ();
            }
        } else {
            GiftButton.transform.FindChild ("Badge").gameObject.SetActive (false);
        }
    }


    /// <summary>
    /// Each flag shows or hides exactly one button; the back button and the special buttons are
    /// left as they are.
    /// </summary>
    public void setPatern(bool isActiveMenu, bool isActiveHome, bool isActiveMission, bool isActiveInfo, bool isActiveGift, bool isActiveCharaChange)
    {
        if (isActiveMenu)
        {
            MenuButton.gameObject.SetActive(true);
        }
        else {
            MenuButton.gameObject.SetActive(false);
        }

        if (isActiveHome)
        {
            HomeButton.gameObject.SetActive(true);
        }
        else {
            HomeButton.gameObject.SetActive(false);
        }

        if (isActiveMission)
        {
            MissionButton.gameObject.SetActive(true);
        }
        else {
            MissionButton.gameObject.SetActive(false);
        }

        if (isActiveInfo)
        {
            NewsButton.gameObject.SetActive(true);
        }
        else {
            NewsButton.gameObject.SetActive(false);
        }

        if (isActiveGift)
        {
            GiftButton.gameObject.SetActive(true);
        }
        else {
            GiftButton.gameObject.SetActive(false);
        }

        if (isActiveCharaChange)
        {
            CharaChangeButton.gameObject.SetActive(true);
        }
        else
        {
            CharaChangeButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Does not switch screens now: it only registers a click listener on BackButton that calls
    /// activeMypage later.
    /// </summary>
    public void BackToMypage()
    {
        BackButton.onClick.AddListener(() =>
        {
            activeMypage();
        });
    }

    public void tappedShowGiftPopup()
    {
        CommonPopupManager.instance.viewGiftPopup();
    }
    public void tappedMyPage()
    {
        AppUtil.LoadLevel("Mypage");
    }

    public void tappedMenu()
    {
        CommonPopupManager.instance.viewGrobalMenu();
    }

    /// <summary>
    /// Fires the "ActiveMypage" animator trigger and hides the chara and gacha panels.
    /// MypageChangeObj and MypageUIObj keep whatever state they had.
    /// </summary>
    public void activeMypage()
    {
        MypageObj.SetActive(true);
        Animator anim = MypageObj.GetComponent<Animator>();
        anim.SetTrigger("ActiveMypage");
        CharaObj.SetActive(false);
        CharaStoryObj.SetActive(false);
        CharaProfileObj.SetActive(false);
        CharaAlbumObj.SetActive(false);
        GachaObj.SetActive(false);
        VoicePlayer.instance.StopVoice();

        HomeBtnActiveSwitch(false);


        PopupManager.instance.ShowDateChangeDialog();
        PopupManager.instance.ShowEventUpdateDialog();
    }

    /// <summary>
    /// Runs the same steps as activeMypage.
    /// </summary>
    public void activeMypageFirst()
    {
        MypageObj.SetActive(true);
        Animator anim = MypageObj.GetComponent<Animator>();
        anim.SetTrigger("ActiveMypage");
        CharaObj.SetActive(false);
        CharaStoryObj.SetActive(false);
        CharaProfileObj.SetActive(false);
        CharaAlbumObj.SetActive(false);
        GachaObj.SetActive(false);
        VoicePlayer.instance.StopVoice();

        HomeBtnActiveSwitch(false);

        PopupManager.instance.ShowDateChangeDialog();
        PopupManager.instance.ShowEventUpdateDialog();

    }

    public void activeCharaStory()
    {
        StartCoroutine(activeCharaStoryDelay());
    }

    /// <summary>
    /// When the tutorial is finished and the current chara id differs from the previous one (and
    /// the previous one is not "6"), the chara panel and its Story child are activated at alpha 0
    /// behind the loading overlay for 0.5 s. They are then deactivated and alpha is restored to 1
    /// before the normal switch below.
    /// </summary>
    IEnumerator activeCharaStoryDelay()
    {
        if (Me.instance.isFinishTutorial()
            && !Me.instance.getCharaId().Equals(Me.instance.getPreCharaId())
            && !Me.instance.getPreCharaId().Equals("6"))
        {
            LoadingManager.Instance.ViewLoadingProcess();
            CharaObj.GetComponent<CanvasGroup>().alpha = 0;
            CharaObj.gameObject.SetActive(true);
            CharaObj.transform.Find("Story").gameObject.SetActive(true);

            yield return new WaitForSeconds(0.5f);
            CharaObj.transform.Find("Story").gameObject.SetActive(false);
            CharaObj.gameObject.SetActive(false);
            CharaObj.GetComponent<CanvasGroup>().alpha = 1;
            LoadingManager.Instance.HiddenLoadingProcess();
        }
        // Normal switch, also reached directly when the preload condition fails.
        MypageObj.SetActive(false);
        MypageChangeObj.SetActive(false);
        MypageUIObj.SetActive(true);
        CharaObj.SetActive(true);
        CharaStoryObj.SetActive(true);
        CharaProfileObj.SetActive(false);
        CharaAlbumObj.SetActive(false);
        // The chara panels pass 0 for story, 1 for album and 2 for profile to buttonPattern.
        FindObjectOfType<CharaCommonController>().buttonPattern(0);
        VoicePlayer.instance.StopVoice();

        HomeBtnActiveSwitch(true);

        PopupManager.instance.ShowDateChangeDialog();
        PopupManager.instance.ShowEventUpdateDialog();

    }

    public void activeCharaProfile()
    {
        MypageObj.SetActive(false);
        MypageChangeObj.SetActive(false);
        MypageUIObj.SetActive(true);
        CharaObj.SetActive(true);
        CharaStoryObj.SetActive(false);
        CharaProfileObj.SetActive(true);
        CharaAlbumObj.SetActive(false);
        FindObjectOfType<CharaCommonController>().buttonPattern(2);
        VoicePlayer.instance.StopVoice();

        HomeBtnActiveSwitch(true);

        PopupManager.instance.ShowDateChangeDialog();
        PopupManager.instance.ShowEventUpdateDialog();

    }

    public void activeCharaAlbum()
    {
        MypageObj.SetActive(false);
        MypageChangeObj.SetActive(false);
        MypageUIObj.SetActive(true);
        CharaObj.SetActive(true);
        CharaStoryObj.SetActive(false);
        CharaProfileObj.SetActive(false);
        CharaAlbumObj.SetActive(true);
        FindObjectOfType<CharaCommonController>().buttonPattern(1);
        VoicePlayer.instance.StopVoice();

        HomeBtnActiveSwitch (true);

        PopupManager.instance.ShowDateChangeDialog();
        PopupManager.instance.ShowEventUpdateDialog();

    }

    /// <summary>
    /// Shows the change view over my page and hides MypageUIObj. It has no animation, does not stop
    /// the voice and does not request dialogs.
    /// </summary>
    public void activeMypageChange()
    {
        GachaObj.SetActive(false);
        CharaObj.SetActive(false);
        MypageObj.SetActive(true);
        MypageChangeObj.SetActive(true);
        MypageUIObj.SetActive(false);

        HomeBtnActiveSwitch (false);
    }

    public void activeMypageChangeOnTop()
    {
        StartCoroutine(ChangeTransitionAnim());
    }

    /// <summary>
    /// Sets the "ActiveMypageStatic" trigger and the "ActiveKisekae" bool, and hides the home
    /// button at once. The dialogs are requested only after the 1.05 s wait.
    /// </summary>
    IEnumerator ChangeTransitionAnim()
    {
        GachaObj.SetActive(false);
        CharaObj.SetActive(false);
        MypageObj.SetActive(true);

        Animator anim = MypageObj.GetComponent<Animator>();
        anim.SetTrigger("ActiveMypageStatic");
        anim.SetBool("ActiveKisekae", true);
        HomeBtnActiveSwitch(false);
        yield return new WaitForSeconds(1.05f);

        PopupManager.instance.ShowDateChangeDialog();
        PopupManager.instance.ShowEventUpdateDialog();
    }

    public void activeMypageStandard()
    {
        CharaObj.SetActive(false);
        MypageObj.SetActive(true);
        MypageChangeObj.SetActive(false);
        MypageUIObj.SetActive(true);
        HomeBtnActiveSwitch(false);
    }

    public void activeMypageStandardOnTop()
    {
        StartCoroutine(StandardTransitionAnim());
    }

    /// <summary>
    /// Clears "ActiveKisekae", then waits 1.0 s before setting the home button and requesting the
    /// dialogs, so both happen after the wait here.
    /// </summary>
    IEnumerator StandardTransitionAnim()
    {
        GachaObj.SetActive(false);
        CharaObj.SetActive(false);
        MypageObj.SetActive(true);

        Animator anim = MypageObj.GetComponent<Animator>();
        anim.SetBool("ActiveKisekae", false);
        yield return new WaitForSeconds(1.0f);
        HomeBtnActiveSwitch(false);

        PopupManager.instance.ShowDateChangeDialog();
        PopupManager.instance.ShowEventUpdateDialog();

    }

    public void activeGacha()
    {
        GachaObj.SetActive(true);
        CharaObj.SetActive(false);
        MypageObj.SetActive(false);
        MypageChangeObj.SetActive(false);
        MypageUIObj.SetActive(true);
        VoicePlayer.instance.StopVoice();

        HomeBtnActiveSwitch (true);

        PopupManager.instance.ShowDateChangeDialog();
        PopupManager.instance.ShowEventUpdateDialog();

    }
    
    /// <summary>
    /// Tutorial progress is a numeric string compared with 4; for example, "3" forces the home
    /// button hidden whatever active is, and returns before the voice list is rebuilt. At 4 or
    /// above, hiding the button first rebuilds the voice text list on the MypageVoiceController
    /// found in the scene.
    /// </summary>
    void HomeBtnActiveSwitch (bool active) {
        if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("4")) {
            HomeButton.gameObject.SetActive (false);
            return;
        }

        if (active == false) {
            FindObjectOfType<MypageVoiceController> ().MakeVoiceTextList ();
        }
        HomeButton.gameObject.SetActive (active);
    }

    public void FooterBtnSetting(int patern)
    {
        switch (patern)
        {
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            case 4:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Does nothing when no CommonPopupManager has registered itself.
    /// </summary>
    public void OnClickInfoBtn()
    {
        if (CommonPopupManager.instance != null)
        {
            CommonPopupManager.instance.viewWebInformationPopup();
        }
    }

    public void OnClickBeginnerMissionBtn()
    {
        if (MypagePopupController.instance != null)
        {
            MypagePopupController.instance.ShowBeginnerMission();
        }
    }

    public GameObject SpecialShopFukidashi;
    public Text SpecialShopFukidashiText;

    /// <summary>
    /// Called from CommonMenuPopupAdapter.ShowSpecialSalePopup, which finds this controller with
    /// FindObjectOfType.
    /// </summary>
    public void HideSpecialShopFukidashi()
    {
        SpecialShopFukidashi.SetActive(false);
    }

	public void HideSpecialButton() {
		SpecialButton.SetActive (false);
		SpecialFukubukuroButton.SetActive (false);
	}

    /// <summary>
    /// Runs once from Start. The API component is added to this object and answers through a
    /// callback, so the buttons change only when the request completes.
    /// </summary>
    void GetSpecialSaleData()
    {
        //チュートリアル終了していないならアクセスしない
        if (Me.instance.isFinishTutorial() != true)
        {
            SpecialButton.SetActive(false);
            SpecialShopFukidashi.SetActive(false);
            SpecialFukubukuroButton.SetActive(false);
            return;
        }
        tShopSpecialAPI = gameObject.AddComponent<Api.TShopSpecialAPI>();
        tShopSpecialAPI.Request((isSuccess, shopSpItems) =>
        {
            //成功したら
            if (isSuccess)
            {
                if (shopSpItems.Length > 0)
                {
					// Both buttons are hidden first. Then only the first item whose has_get is "0"
					// turns SpecialButton on, and if its shop_special_id is "9" or "10" it also
					// shows the fukubukuro button and puts its effect_kind into the bubble text.
					// The loop stops at that item, and if no item has "0" both buttons stay
					// hidden. This branch does not change the bubble's active state.
					SpecialButton.SetActive(false);
                    SpecialFukubukuroButton.SetActive(false);

                    for (int i = 0; i < shopSpItems.Length; i++)
                    {
                        if (shopSpItems[i].has_get.Equals("0"))
                        {
                            SpecialButton.SetActive(true);

                            if (shopSpItems[i].shop_special_id.Equals("9") || shopSpItems[i].shop_special_id.Equals("10"))
                            {
                                SpecialFukubukuroButton.SetActive(true);
                                SpecialShopFukidashiText.text = "あと\n" + shopSpItems[i].effect_kind + "日";
                            }

                            break;
                        }
                    }
                }
                else
                {
                    // An empty item list hides all three, the same as a failed request below.
                    SpecialButton.SetActive(false);
                    SpecialShopFukidashi.SetActive(false);
                    SpecialFukubukuroButton.SetActive(false);
                }
            }
            else
            {
                SpecialButton.SetActive(false);
                SpecialShopFukidashi.SetActive(false);
                SpecialFukubukuroButton.SetActive(false);
            }
        });
    }

    //ここからAPIの処理
    private Api.TShopSpecialAPI tShopSpecialAPI;

}
