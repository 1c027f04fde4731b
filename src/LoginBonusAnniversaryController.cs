/*
 * Builds the anniversary login bonus grid from data cached in UserStatusManager and plays the
 * claim sequence. OnEnable fades out the regular login bonus popup and fills one cell per day.
 * Claimed cells show a static stamp, while a claimable cell animates its stamp and then opens a
 * summary popup. Pressing OK updates the beginner mission and the badges and returns to Mypage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Api;

public class LoginBonusAnniversaryController : MonoBehaviour {

    public GameObject LoginBonusAnniversaryItem, ItemGrid, LoginBonusGetPopup;
    public GameObject LoginBonusAnniversaryGetPopup, AnniversaryItemImg, AnniversaryItemGrid;
    public Sprite ShishioGetSp, ChitoseGetSp, KyosukeGetSp, ShiroGetSp, YutoGetSp;

    public UserStatus UserStatus;
    Api.UserStatusAPI UserStatusAPI;
    TLoginBonus[] LoginBonuses;
    AnniversaryData[] AnniversaryDatas;

    void OnEnable()
    {
        AnniversaryDatas = UserStatusManager.instance.getLoginBonusAnniversary();
        StartLoginBonusProcess();
    }

    public void StartLoginBonusProcess()
    {
        // The regular bonus popup's CanvasGroup is animated through PopupAnimation, and the object
        // is deactivated in the completion callback.
        StartCoroutine(PopupAnimation.DoLerpAlphaScale(LoginBonusGetPopup.GetComponent<CanvasGroup>(), 1.0f, 0, 1.0f, 1.0f, 0.2f, () =>
        {
            LoginBonusGetPopup.SetActive(false);
        }));
        SetGrid();
    }

    void SetGrid()
    {
        for (int i = 0; i < AnniversaryDatas.Length; i++)
        {
            GameObject LoginBonusAnniversaryCell = Instantiate(LoginBonusAnniversaryItem) as GameObject;
            LoginBonusAnniversaryCell.transform.SetParent(ItemGrid.transform);
            LoginBonusAnniversaryCell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

            //Set ImageItem
            SetItemImg(AnniversaryDatas[i], LoginBonusAnniversaryCell);

            // has_get is checked before can_get, so a day already claimed shows its stamp with the
            // Animator turned off, even if can_get is also "1".
            if (AnniversaryDatas[i].has_get.Equals("1"))
            {
                //既に取得済み
                LoginBonusAnniversaryCell.transform.FindChild("GetImg").GetComponent<Animator>().enabled = false;
                LoginBonusAnniversaryCell.transform.FindChild("GetImg").gameObject.SetActive(true);
            }
            else if (AnniversaryDatas[i].can_get.Equals("1"))
            {
                //アニメーション取得
                StartCoroutine(DelayGetAnimation(LoginBonusAnniversaryCell));
            }
            else if (AnniversaryDatas[i].has_get.Equals("0"))
            {
                //消す
                LoginBonusAnniversaryCell.transform.FindChild("GetImg").gameObject.SetActive(false);
            }
        }
    }

    private void SetItemImg(AnniversaryData lb, GameObject cell)
    {
        // An unknown chara_id leaves the cell's default sprite in place.
        switch (lb.chara_id)
        {
            case "1":
                cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = ShishioGetSp;
                break;
            case "2":
                cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = ChitoseGetSp;
                break;
            case "3":
                cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = KyosukeGetSp;
                break;
            case "4":
                cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = ShiroGetSp;
                break;
            case "5":
                cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = YutoGetSp;
                break;
            default:
                break;

        }
    }

    /// <summary>
    /// The stamp appears 0.7 seconds after the cell is built and the summary popup 1.2 seconds
    /// later, 1.9 seconds in all. The coroutine runs once for each claimable cell and passes the
    /// whole data array on.
    /// </summary>
    private IEnumerator DelayGetAnimation(GameObject cell)
    {
        yield return new WaitForSeconds(0.7f);
        cell.transform.FindChild("GetImg").gameObject.SetActive(true);
        yield return new WaitForSeconds(1.2f);
        ShowItemGetBeginner(AnniversaryDatas);
    }

    private void SetGetBeginnerPopupItemImg(AnniversaryData lbb, GameObject cell)
    {
        // Texts are appended with +=, so each claimable day adds its own line to whatever the
        // popup text already held.
        Text GetText = LoginBonusAnniversaryGetPopup.transform.FindChild("Bg/GetBg/GetText").GetComponent<Text>();
        switch (lbb.chara_id)
        {
            case "1":
                GetText.text += "1周年記念ログインボーナスで\n獅子央のボイスをゲットしました！\n";
                cell.GetComponent<Image>().sprite = ShishioGetSp;
                break;
            case "2":
                GetText.text += "1周年記念ログインボーナスで\n千歳のボイスをゲットしました！\n";
                cell.GetComponent<Image>().sprite = ChitoseGetSp;
                break;
            case "3":
                GetText.text += "1周年記念ログインボーナスで\n京介のボイスをゲットしました！\n";
                cell.GetComponent<Image>().sprite = KyosukeGetSp;
                break;
            case "4":
                GetText.text += "1周年記念ログインボーナスで\n史狼のボイスをゲットしました！\n";
                cell.GetComponent<Image>().sprite = ShiroGetSp;
                break;
            case "5":
                GetText.text += "1周年記念ログインボーナスで\n佑兎のボイスをゲットしました！\n";
                cell.GetComponent<Image>().sprite = YutoGetSp;
                break;
            default:
                break;

        }
    }

    private void ShowItemGetBeginner(AnniversaryData[] ad)
    {
        Text PopupText = LoginBonusAnniversaryGetPopup.transform.FindChild("Bg/Text").GetComponent<Text>();
        // The headline count is the number of anniversary entries; for example, 7 entries give a
        // 7-day headline.
        PopupText.text = ad.Length + "日間限定！\n1周年記念ログインボーナス";

        Text PopupText2 = LoginBonusAnniversaryGetPopup.transform.FindChild("Bg/GetBg/GetText2").GetComponent<Text>();
        Text PopupText3 = LoginBonusAnniversaryGetPopup.transform.FindChild("Bg/TextPresent").GetComponent<Text>();
        PopupText3.text = "※アイテムはギフトボックスに入ります";

        // Claimed item icons are drawn at 1.5 times scale in the popup grid.
        float ImgSize = 1.5f;
        //次以降追加する場合の文言設定
        bool IsSetSpLastText = false;

        // IsSetSpLastText makes only the first unclaimable day after a claimable one add a preview
        // of tomorrow's item. For example, can_get values 0, 1, 0, 0 add one icon for day 2 and
        // one preview line for day 3.
        for (int i = 0; i < ad.Length; i++)
        {
            if (ad[i].can_get.Equals("1"))
            {
                GameObject item = Instantiate(AnniversaryItemImg) as GameObject;
                item.transform.SetParent(AnniversaryItemGrid.transform);
                item.GetComponent<RectTransform>().localScale = new Vector3(ImgSize, ImgSize, 1f);

                SetGetBeginnerPopupItemImg(ad[i], item);
                IsSetSpLastText = true;
            }
            else if (IsSetSpLastText)
            {
                PopupText2.text += "明日は" + ConvertItemName(ad[i]) + "が貰えるよ！";
                IsSetSpLastText = false;
            }
        }
        LoginBonusAnniversaryGetPopup.SetActive(true);
    }

    /// <summary>
    /// Searches the regular login bonuses for one with need_days of at least 1 that is already
    /// claimed. On the first match it clears beginner mission "1", then refreshes the badges. The
    /// loading view stays on while Mypage loads.
    /// </summary>
    public void OnClickGetPopupOk()
    {
        LoadingManager.Instance.ViewLoadingProcess();
        LoginBonuses = UserStatusManager.instance.getLoginBonus();
        for (int i = 0; i < LoginBonuses.Length; i++)
        {
            if (int.Parse(LoginBonuses[i].need_days) >= 1 && LoginBonuses[i].has_get.Equals("1"))
            {
                UserStatusManager.instance.ClearBeginnerMisson("1");
                break;
            }
        }
        UserStatusManager.instance.setBadges();
        AppUtil.LoadLevel("Mypage");
    }

    /// <summary>
    /// Returns the voice item label for chara_id "1" to "5" and an empty string otherwise, which
    /// leaves the preview line with an empty item name.
    /// </summary>
    private string ConvertItemName(AnniversaryData ad)
    {
        string beginnerItemName = string.Empty;
        switch (ad.chara_id)
        {
            case "1":
                beginnerItemName = "獅子央のボイス";
                break;
            case "2":
                beginnerItemName = "千歳のボイス";
                break;
            case "3":
                beginnerItemName = "京介のボイス";
                break;
            case "4":
                beginnerItemName = "史狼のボイス";
                break;
            case "5":
                beginnerItemName = "佑兎のボイス";
                break;
            default:
                break;

        }
        return beginnerItemName;
    }
}
