/*
 * Builds the beginner mission list from the missions held by UserStatusManager, then plays a
 * reward sequence for missions that are cleared but not yet rewarded. OnEnable clears the grid and
 * calls SetGrid, which makes one row per mission and collects the pending missions in
 * ClearMissionList. StartMissonClearAnimation then works through that list, claiming each reward
 * and stamping its row. It waits on ItemGetPopupClose, which only OnclickItemGetPopupClose sets,
 * so the sequence moves on only when the player closes each item popup. Every popup opens and
 * closes through DoLerpAlphaScale, which fades and scales a CanvasGroup over 0.15 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Api;

public class BeginnerMissionController : MonoBehaviour
{
    /// <summary>
    /// Number of rows SetGrid builds, taken from indices 0 to 8 of the mission array.
    /// </summary>
    private const int BEGINNER_MISSION_COUNT = 9;
    /// <summary>
    /// Set in Awake only while empty, so the first instance to wake is the one kept.
    /// </summary>
    public static BeginnerMissionController instance;
    public GameObject Grid;
    public Button CloseBtn;
    public GameObject MissionListWhite;
    public GameObject MissionListPink;
    public GameObject MissionClearPopup;
    public GameObject MissionItemGetPopup;
    public GameObject MissionAllClearPopup;
    public GameObject MissionDetailBg;
    public GameObject[] MissionDetailPopups;
    public GameObject PopupParent;
    public GameObject Mask;
    public Image ItemImg;
    public Text GetText;
    public Sprite CoinSp;
    public Sprite TicketSp;
    public Sprite CandySp;
    /// <summary>
    /// Both close flags are reset before each reward step; only ItemGetPopupClose is waited on.
    /// </summary>
    public bool ClearPopupClose = false;
    public bool ItemGetPopupClose = false;
    public bool ShowAllMissionClear = false;

    /// <summary>
    /// Missions that are cleared but whose reward is not yet taken; filled by SetGrid and drained
    /// by the reward coroutine.
    /// </summary>
    private List<TBeginnerMission> ClearMissionList;
    private TUserAPI tUser;

    /// <summary>
    /// This nested delegate is the callback type of DoLerpAlphaScale and hides System.Action inside
    /// this class.
    /// </summary>
    public delegate void Action();

    private void Awake()
    {
        if (instance == null) instance = this;
    }

    private void OnEnable()
    {
        Debug.Log("ビギナーミッションはクリア済か: " + UserStatusManager.instance.AllClearBeginnerMission());
        // Rebuilt on every enable so pending rewards are worked out again from fresh mission data.
        ClearMissionList = new List<TBeginnerMission>();
        foreach (Transform child in Grid.transform)
        {
            // Rows from the last time the panel was shown are removed before the new ones are
            // made.
            Destroy(child.gameObject);
        }
        // The loading view stays up until SetGrid hides it at its end.
        LoadingManager.Instance.ViewLoadingProcess();
        TBeginnerMission[] beginnerMissions = UserStatusManager.instance.getBeginnerMission();
        SetGrid(beginnerMissions);
    }

    private void SetGrid(TBeginnerMission[] beginnerMissions)
    {
        GameObject beginnerMissionObj = null;
        for (int i = 0; i < BEGINNER_MISSION_COUNT; i++)
        {
            // Rows alternate by mission id, not by position: id "3" gives 3 % 2 == 1 and a white
            // row, id "4" a pink one.
            if (int.Parse(beginnerMissions[i].beginner_mission_id) % 2 == 1)
            {
                beginnerMissionObj = Instantiate(MissionListWhite);
            }
            else
            {
                beginnerMissionObj = Instantiate(MissionListPink);
            }
            //beginnerMissions[i]で値を格納すると最後の値が格納される仕様の為、代替値を入れておく
            beginnerMissionObj.name = beginnerMissions[i].beginner_mission_id;
            // The row is named after its mission id so the reward coroutine can find its stamps by
            // the path "id/ClearImg".
            beginnerMissionObj.transform.SetParent(Grid.transform);
            // SetParent keeps the world transform, so the local scale is reset to keep the row at
            // its prefab size under the grid.
            beginnerMissionObj.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

            beginnerMissionObj.transform.FindChild("TitleText").GetComponent<Text>().text = beginnerMissions[i].title;
            beginnerMissionObj.transform.FindChild("RewardText").GetComponent<Text>().text = beginnerMissions[i].item_name + " × " + beginnerMissions[i].amount;

            if (beginnerMissions[i].is_clear.Equals("1"))
            {
                if (beginnerMissions[i].has_get_reward.Equals("1"))
                {
                    // Rewards already taken show their stamp and badge at once, with the Animator
                    // off so nothing replays.
                    beginnerMissionObj.transform.FindChild("ClearImg").GetComponent<Animator>().enabled = false;
                    beginnerMissionObj.transform.FindChild("ClearImg").gameObject.SetActive(true);

                    beginnerMissionObj.transform.FindChild("BadgeImg").GetComponent<Animator>().enabled = false;
                    beginnerMissionObj.transform.FindChild("BadgeImg").gameObject.SetActive(true);
                }
                else if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
                {
                    ClearMissionList.Add(beginnerMissions[i]);
                }
                else if (beginnerMissions[i].beginner_mission_id.Equals("5"))
                {
                    ClearMissionList.Add(beginnerMissions[i]);
                }
            }
            else
            {
                // Uncleared rows hide both stamps, since a row can come from a prefab where they
                // start active.
                beginnerMissionObj.transform.FindChild("ClearImg").gameObject.SetActive(false);
                beginnerMissionObj.transform.FindChild("BadgeImg").gameObject.SetActive(false);
            }

            // Each listener must capture its own copy of the index; the loop variable i is shared
            // by all iterations, so capturing it would give every row the final value.
            int tmp = i;
            beginnerMissionObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Detail popups open only once tutorial progress reaches 4; earlier taps on a row
                // do nothing.
                if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
                {
                    ShowMissionDetail(beginnerMissions[tmp].beginner_mission_id);
                }
                else
                {
                    return;
                }
            });
        }

        if (ClearMissionList.Count > 0)
        {
            // The queue is played only when something is pending, so a fully rewarded list shows
            // no mask.
            StartCoroutine(StartMissonClearAnimation(beginnerMissions));
        }
        LoadingManager.Instance.HiddenLoadingProcess();
    }

    private IEnumerator StartMissonClearAnimation(TBeginnerMission[] beginnerMissions)
    {
        // The close button and the mask block input until the whole sequence ends, when both are
        // restored.
        CloseBtn.enabled = false;
        Mask.SetActive(true);
        float time = 0.75f;
        for (int i = 0; i < ClearMissionList.Count; i++)
        {
            ClearPopupClose = false;
            ItemGetPopupClose = false;

            // The item popup text is filled before the reward request, so it shows the mission
            // that this step is claiming.
            SetItemImg(ClearMissionList[i]);

            UserStatusManager.instance.GetBeginnerMissonReward(ClearMissionList[i].beginner_mission_id);

            // Timing per mission: stamp, 0.75 s, badge, 0.75 s, clear popup for 1.5 s, then the
            // item popup until the player closes it.
            Grid.transform.FindChild(ClearMissionList[i].beginner_mission_id + "/ClearImg").gameObject.SetActive(true);
            SoundEffectPlayer.Instance.PlayStamp();
            yield return new WaitForSeconds(time);
            Grid.transform.FindChild(ClearMissionList[i].beginner_mission_id + "/BadgeImg").gameObject.SetActive(true);
            SoundEffectPlayer.Instance.PlayPopupClose();
            yield return new WaitForSeconds(time);

            ShowMissionDetailPopup(MissionClearPopup);

            SoundEffectPlayer.Instance.PlayCongratulation();
            SoundEffectPlayer.Instance.PlayLevelUp();
            yield return new WaitForSeconds(time * 2);
            // The clear popup is swapped for the item popup while the background stays, so the
            // backdrop does not flash between them.
            HideMissionDetailPopupExceptBg(MissionClearPopup);
            ShowMissionDetailPopupExceptBg(MissionItemGetPopup);
            SoundEffectPlayer.Instance.PlayItemGet();
            //アイテムゲットポップアップの表示待ち  (OnclickItemGetPopupCloseで表示待ちを解除する)
            while (ItemGetPopupClose == false)
            {
                yield return null;
            }
        }
        //すべて終了した場合
        if (UserStatusManager.instance.AllClearBeginnerMission())
        {
            ClearPopupClose = false;
            ItemGetPopupClose = false;
            // This flag tells OnclickItemGetPopupClose that the final popup is the one being
            // closed.
            ShowAllMissionClear = true;

            SetItemImg(beginnerMissions[9]);

            UserStatusManager.instance.GetBeginnerMissonReward(beginnerMissions[9].beginner_mission_id);

            ShowMissionDetailPopup(MissionAllClearPopup);
            SoundEffectPlayer.Instance.PlayCongratulation();
            SoundEffectPlayer.Instance.PlayLevelUp();
            yield return new WaitForSeconds(time * 2);

            HideMissionDetailPopupExceptBg(MissionAllClearPopup);
            ShowMissionDetailPopupExceptBg(MissionItemGetPopup);
            SoundEffectPlayer.Instance.PlayItemGet();
            //アイテムゲットポップアップの表示待ち  (OnclickItemGetPopupCloseで表示待ちを解除する)
            while (ItemGetPopupClose == false)
            {
                yield return null;
            }
        }
        Mask.SetActive(false);
        CloseBtn.enabled = true;
    }

    private void SetItemImg(TBeginnerMission bm)
    {
        // Item kinds "1", "5" and "6" choose the coin, ticket or candy sprite; any other kind
        // leaves the sprite and text from the last call.
        switch (bm.item_kind)
        {
            case "1":
                ItemImg.sprite = CoinSp;
                // Line breaks in the title are removed so the mission name stays on one line above
                // the reward line.
                GetText.text = bm.title.Replace("\n", string.Empty) + "\nをクリアしました！\n" + bm.amount + "コインをゲットしました！";
                break;
            case "5":
                ItemImg.sprite = TicketSp;
                GetText.text = bm.title.Replace("\n", string.Empty) + "\nをクリアしました！\nチケット" + bm.amount + "枚をゲットしました！";
                break;
            case "6":
                ItemImg.sprite = CandySp;
                GetText.text = bm.title.Replace("\n", string.Empty) + "\nをクリアしました！\nキャンディ" + bm.amount + "個をゲットしました！";
                break;
            default:
                break;
        }
    }

    public void OnclickClearPopupClose()
    {
        ClearPopupClose = true;
        MissionClearPopup.SetActive(false);
    }

    public void OnclickItemGetPopupClose()
    {
        // Setting the flag first lets the waiting coroutine move on whichever branch below runs.
        ItemGetPopupClose = true;
        // Before tutorial progress reaches 4, closing the item popup leads straight into detail
        // popup index 1, the one mission "2" also opens.
        if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("4"))
        {
            HideMissionDetailPopupExceptBg(MissionItemGetPopup);
            ShowMissionDetailPopup(MissionDetailPopups[1]);
        }
        else if (UserStatusManager.instance.AllClearBeginnerMission())
        {
            // After the final all-clear reward, the whole beginner mission panel is closed and any
            // banner present is reloaded.
            if (ShowAllMissionClear)
            {
                HideMissionDetailPopup(MissionItemGetPopup);
                MypagePopupController.instance.HideBeginnerMission();
                if (FindObjectOfType<BannerController>() != null)
                {
                    FindObjectOfType<BannerController>().Reload();
                }
            }
            else
            {
                // The background is kept here because the all-clear popup follows on it.
                HideMissionDetailPopupExceptBg(MissionItemGetPopup);
            }
        }
        else
        {
            HideMissionDetailPopup(MissionItemGetPopup);
        }
    }

    #region 各詳細画面

    //各ミッションの詳細画像表示
    public void ShowMissionDetail(string BeginnerMissionId)
    {
        // Ids "1" to "9" open MissionDetailPopups[0] to [8]; any other id opens nothing.
        if (BeginnerMissionId.Equals("1"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[0]);
        }
        else if (BeginnerMissionId.Equals("2"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[1]);
        }
        else if (BeginnerMissionId.Equals("3"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[2]);
        }
        else if (BeginnerMissionId.Equals("4"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[3]);
        }
        else if (BeginnerMissionId.Equals("5"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[4]);
        }
        else if (BeginnerMissionId.Equals("6"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[5]);
        }
        else if (BeginnerMissionId.Equals("7"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[6]);
        }
        else if (BeginnerMissionId.Equals("8"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[7]);
        }
        else if (BeginnerMissionId.Equals("9"))
        {
            ShowMissionDetailPopup(MissionDetailPopups[8]);
        }
    }

    /// <summary>
    /// Hides every popup under PopupParent at once, with no fade and without touching
    /// MissionDetailBg.
    /// </summary>
    public void CloseMissionDetail()
    {
        foreach (Transform child in PopupParent.transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void CloseMissionDetailFreeTalk(GameObject go)
    {
        // Before tutorial progress reaches 4, closing this popup loads the Talk scene instead of
        // only hiding it.
        if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("4"))
        {
            AppUtil.LoadLevel("Talk");
        }
        else
        {
            HideMissionDetailPopup(go);
        }
    }

    /// <summary>
    /// Each navigation handler fades out its popup and closes the beginner panel before it moves to
    /// the target screen.
    /// </summary>
    public void OnClickToFreeTalk(GameObject go)
    {
        AppUtil.LoadLevel("Talk");
        HideMissionDetailPopup(go);
        MypagePopupController.instance.HideBeginnerMission();
    }

    public void OnClickToStorySelect(GameObject go)
    {
        HideMissionDetailPopup(go);
        MypagePopupController.instance.HideBeginnerMission();
        FooterController.instance.activeCharaStory();
    }

    public void OnClickToKisekae(GameObject go)
    {
        HideMissionDetailPopup(go);
        MypagePopupController.instance.HideBeginnerMission();
        FooterController.instance.activeMypageChangeOnTop();
    }

    public void OnClickToPrologue(GameObject go)
    {
        HideMissionDetailPopup(go);
        MypagePopupController.instance.HideBeginnerMission();
        FooterController.instance.activeCharaStory();
    }

    public void OnClickToGacha(GameObject go)
    {
        HideMissionDetailPopup(go);
        MypagePopupController.instance.HideBeginnerMission();
        FooterController.instance.activeGacha();
    }

    public void OnClickToProfile(GameObject go)
    {
        HideMissionDetailPopup(go);
        MypagePopupController.instance.HideBeginnerMission();
        CommonPopupManager.instance.viewProfileSettingPopup();
    }

    public void OnClickToSpStoryHowTo(GameObject go)
    {
        HideMissionDetailPopup(go);
        // Unlike the other handlers, this one does not close the beginner panel first.
        MypagePopupController.instance.ShowSpStoryHowTo();
    }
    #endregion

    #region ポップアップのアニメーション
    //背景を表示
    public void ShowBg()
    {
        // The active check stops a second fade-in from starting over a background that is already
        // showing.
        if (MissionDetailBg.activeSelf == false)
        {
            StartCoroutine(DoLerpAlphaScale(MissionDetailBg.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.15f
                 , () =>
                 {
                 }
            ));
        }
    }

    //背景を非表示
    public void HideBg()
    {
        if (MissionDetailBg.activeSelf == true)
        {
            // The background is turned off only when its fade ends, so it still covers the screen
            // while fading out.
            StartCoroutine(DoLerpAlphaScale(MissionDetailBg.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.15f
             , () =>
             {
                 MissionDetailBg.SetActive(false);
             }
            ));
        }
    }

    public void ShowMissionDetailPopup(GameObject go)
    {
        ShowBg();
        // Popups open by growing from 1.4 times size down to normal while fading in.
        StartCoroutine(DoLerpAlphaScale(go.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.15f
             , () =>
             {
             }
        ));
    }

    public void HideMissionDetailPopup(GameObject go)
    {
        HideBg();
        // Closing reverses the opening, and the popup is turned off only after the animation ends.
        StartCoroutine(DoLerpAlphaScale(go.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f
         , () =>
         {
             go.SetActive(false);
         }
        ));
    }

    /// <summary>
    /// These two variants leave MissionDetailBg alone, for swapping one popup for the next on the
    /// same backdrop.
    /// </summary>
    public void ShowMissionDetailPopupExceptBg(GameObject go)
    {
        StartCoroutine(DoLerpAlphaScale(go.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.15f
             , () =>
             {
             }
        ));
    }

    public void HideMissionDetailPopupExceptBg(GameObject go)
    {
        StartCoroutine(DoLerpAlphaScale(go.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f
         , () =>
         {
             go.SetActive(false);
         }
        ));
    }

    /// <summary>
    /// The object is activated first so a hidden popup can be animated in; the callback runs once,
    /// after the final values are set.
    /// </summary>
    public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback)
    {
        float timer = 0f;
        c.gameObject.SetActive(true);
        c.alpha = fromAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);
        while (timer <= time)
        {
            timer += Time.deltaTime;
            // Mathf.Lerp clamps timer / time to at most 1, so the last frame cannot overshoot: at
            // time 0.15, a timer of 0.16 still gives toAlpha.
            c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
            c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
            yield return null;
        }
        // The end values are set outright after the loop, so the final state is exact whatever
        // frame timing the loop saw.
        c.alpha = toAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);
        if (callback != null)
        {
            callback();
        }
    }
    #endregion

}
