/*
 * Shows the comeback login-bonus calendar and the popup for today's reward, in the same way as the
 * beginner controller, with a few differences. OnEnable reads ComebackData rows, hides the shared
 * daily-bonus popup and rebuilds the grid. The event-gem count comes from the first row. A
 * claimable row starts DelayGetAnimation, which shows that row's stamp and then opens the comeback
 * popup through ShowItemGetBeginner. The popup takes the campaign length from the row count, sets
 * each spawned icon's sprite, and adds the gem reward on the final day. OnClickLoadMypage moves on
 * to the anniversary box or to the Mypage scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoginBonusComebackController : MonoBehaviour {

  public GameObject LoginBonusComebackItem;
  public GameObject ItemGrid;
  public GameObject LoginBonusGetPopup;
  public GameObject LoginBonusComebackGetPopup;

  public GameObject ComebackItemImg;
  public GameObject ComebackItemGrid;
  public GameObject LoginBonusAnniversaryBox;

  public Sprite CoinGetSp;
  public Sprite TicketGetSp;
  public Sprite CandyGetSp;
  public Text BonusText;
  public Text BonusGemCount;

  /// <summary>
  /// Read again on every enable, and shared by SetGrid and the delayed popup coroutine.
  /// </summary>
  private ComebackData[] ComebackDatas;

  void OnEnable()
  {
    ComebackDatas = UserStatusManager.instance.getLoginBonusComeback();
    StartLoginBonusProcess();
  }

  public void StartLoginBonusProcess()
  {
    // Hides the daily-bonus popup through its CanvasGroup animation and deactivates it when the
    // animation ends.
    StartCoroutine(PopupAnimation.DoLerpAlphaScale(LoginBonusGetPopup.GetComponent<CanvasGroup>(), 1.0f, 0.0f, 1.0f, 1.0f, 0.2f, () =>
    {
      LoginBonusGetPopup.SetActive(false);
    }));
    SetGrid();
  }

  private void SetGrid()
  {
    // The gem count comes from row 0, so an empty array would throw here before any row is built.
    BonusGemCount.text = ComebackDatas[0].gems;
    // Rows from an earlier enable are removed before the new ones are added.
    foreach (Transform child in ItemGrid.transform)
    {
      Destroy(child.gameObject);
    }
    for (int i = 0; i < ComebackDatas.Length; i++)
    {
      GameObject obj = (GameObject)Instantiate(LoginBonusComebackItem);
      obj.transform.SetParent(ItemGrid.transform);
      obj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
      SetItemImg(ComebackDatas[i], obj);
      obj.transform.FindChild("Days").GetComponent<Text>().text = ComebackDatas[i].need_days + "日目";
      obj.transform.FindChild("Amount").GetComponent<Text>().text = ComebackDatas[i].amount;
      // The stamp rules match the beginner grid: already taken means a still stamp, claimable
      // means a delayed stamp plus the header text, and has_get "0" means the stamp is hidden.
      if (ComebackDatas[i].has_get.Equals("1"))
      {
        obj.transform.FindChild("GetImg").GetComponent<Animator>().enabled = false;
        obj.transform.FindChild("GetImg").gameObject.SetActive(true);
      }
      else
      {
        if (ComebackDatas[i].can_get.Equals("1"))
        {
          // Every claimable row schedules a stamp after 0.7 s and the popup 1.2 s later.
          StartCoroutine(DelayGetAnimation(obj));
          SetBonusText(ComebackDatas[i]);

        }
        else
        {
          if (ComebackDatas[i].has_get.Equals("0"))
          {
            obj.transform.FindChild("GetImg").gameObject.SetActive(false);
          }
        }
      }
    }
  }

  /// <summary>
  /// An item_kind other than "1", "5" or "6" keeps the prefab sprite. Tickets are also scaled to
  /// 0.9.
  /// </summary>
  private void SetItemImg(ComebackData lb, GameObject cell)
  {
    switch (lb.item_kind)
    {
      case "1":
        cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = CoinGetSp;
        break;
      case "5":
        cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = TicketGetSp;
        cell.transform.FindChild("ItemImg").GetComponent<RectTransform>().localScale = new Vector2(0.9f, 0.9f);
        break;
      case "6":
        cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = CandyGetSp;
        break;
    }
  }

  IEnumerator DelayGetAnimation(GameObject cell)
  {
    yield return new WaitForSeconds(0.7f);
    cell.transform.FindChild("GetImg").gameObject.SetActive(true);
    yield return new WaitForSeconds(1.2f);
    ShowItemGetBeginner(ComebackDatas);
  }

  /// <summary>
  /// This also sets the sprite on the popup icon that was just spawned, and it appends a text line
  /// to GetText instead of replacing it.
  /// </summary>
  private void SetGetBeginnerPopupItemImg(ComebackData lbb, GameObject cell)
  {
    Text ItemTextOnPopup = LoginBonusComebackGetPopup.transform.FindChild("Bg/GetBg/GetText").GetComponent<Text>();

    switch (lbb.item_kind)
    {
      case "1":
        ItemTextOnPopup.text += lbb.amount + "コインをゲットしました！\n";
        cell.GetComponent<Image>().sprite = CoinGetSp;
        break;
      case "5":
        ItemTextOnPopup.text += "チケット" + lbb.amount + "枚をゲットしました！\n";
        cell.GetComponent<Image>().sprite = TicketGetSp;
        break;
      case "6":
        ItemTextOnPopup.text += "キャンディ" + lbb.amount + "個をゲットしました！\n";
        cell.GetComponent<Image>().sprite = CandyGetSp;
        break;
    }
  }

  private void SetBonusText(ComebackData lb)
  {
    // The day number comes from need_days, and each item kind adds its own highlighted amount
    // after it.
    BonusText.text = "カムバック後" + lb.need_days + "日目 ";
    switch (lb.item_kind)
    {
      case "1":
        BonusText.text += "<color=#FFFF25>" + lb.amount + "コイン</color>GET !";
        break;
      case "5":
        BonusText.text += "<color=#FFFF25>チケット" + lb.amount + "枚</color>GET !";
        break;
      case "6":
        BonusText.text += "<color=#FFFF25>キャンディ" + lb.amount + "個</color>GET !";
        break;
    }
  }

  private void ShowItemGetBeginner(ComebackData[] cd)
  {
    Text IndividualText = LoginBonusComebackGetPopup.transform.FindChild("Bg/Text4").GetComponent<Text>();
    Text msg = LoginBonusComebackGetPopup.transform.FindChild("Bg/Text").GetComponent<Text>();
 
    // The campaign length is the number of rows, for example 7 rows gives 7 days.
    msg.text = cd.Length + "日間限定！\nカムバックログインボーナス";

    Text NextMessage = LoginBonusComebackGetPopup.transform.FindChild("Bg/GetBg/GetText2").GetComponent<Text>();
    float itemScale = 1.5f;
    bool isNext = false;
    for (int i = 0; i < cd.Length; i++)
    {
      // Each claimable row spawns an icon at 1.5× scale and overwrites Text4 with its own day.
      if (cd[i].can_get.Equals("1"))
      {
        GameObject obj = (GameObject)Instantiate(ComebackItemImg);
        obj.transform.SetParent(ComebackItemGrid.transform);
        obj.GetComponent<RectTransform>().localScale = new Vector3(itemScale, itemScale, 1.0f);
        SetGetBeginnerPopupItemImg(cd[i], obj);
        IndividualText.text = "カムバックログインボーナス\n" + cd[i].need_days + "日目";
        isNext = true;
        // The gem line is added only when the claimed row is the last day. With 7 rows, need_days
        // "7" matches "7" and adds cd[i].gems.
        if (cd[i].need_days.Equals(cd.Length.ToString()))
        {
          NextMessage.text += "イベントジェム" + cd[i].gems + "個をゲットしました！";
        }
      }
      else if (isNext)
      {
        NextMessage.text += "明日は" + ConvertItemName(cd[i]) + "貰えるよ！";
        isNext = false;
      }
    }

    LoginBonusComebackGetPopup.SetActive(true);
  }

  public void OnClickLoadMypage(){
    if (UserStatusManager.instance.getLoginBonusAnniversary() != null){
      // The anniversary box is activated before this object is deactivated.
      LoginBonusAnniversaryBox.SetActive(true);
      this.gameObject.SetActive(false);
      LoginBonusComebackGetPopup.SetActive(false);
    }
    else{
      // Badges are set before the Mypage scene loads.
      UserStatusManager.instance.setBadges();
      AppUtil.LoadLevel("Mypage");
    }
  }

  private string ConvertItemName(ComebackData cd)
  {
    string cName = string.Empty;
    // An unknown item_kind gives an empty string.
    switch (cd.item_kind)
    {
      case "1":
        cName = cd.amount + "コイン";
        break;
      case "5":
        cName = "チケット×" + cd.amount;
        break;
      case "6":
        cName = "キャンディ×" + cd.amount;
        break;
    }
    return cName;
  }
}
