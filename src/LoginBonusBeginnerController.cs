/*
 * Builds the beginner login-bonus calendar each time this box is enabled and then shows a popup
 * for the reward that can be claimed today. OnEnable reads the rows from UserStatusManager, hides
 * the shared daily-bonus popup and rebuilds the grid through SetGrid. Each row that can be claimed
 * starts DelayGetAnimation, which shows that row's stamp and then calls ShowItemGetBeginner to
 * fill in and open the beginner popup. OnClickLoadMypage opens the anniversary box if there is
 * anniversary data, and otherwise loads the Mypage scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoginBonusBeginnerController : MonoBehaviour {

  public GameObject LoginBonusBeginnerItem;
  public GameObject ItemGrid;
  public GameObject LoginBonusGetPopup;
  public GameObject LoginBonusBeginnerGetPopup;

  public GameObject BeginnerItemImg;
  public GameObject BeginnerItemGrid;
  public GameObject LoginBonusAnniversaryBox;

  public Sprite CoinGetSp;
  public Sprite TicketGetSp;
  public Sprite CandyGetSp;
  public Text BonusText;

  /// <summary>
  /// Holds the rows read in OnEnable; SetGrid and the delayed popup coroutine both read this same
  /// array.
  /// </summary>
  private TLoginBonusBeginner[] LoginBonusBeginners;

  /// <summary>
  /// Runs on every activation, not once, so the data is read again and the grid is rebuilt each
  /// time the box is shown.
  /// </summary>
  void OnEnable()
  {
    LoginBonusBeginners = UserStatusManager.instance.getLoginBonusBeginner();
    StartLoginBonusProcess();
  }

  public void StartLoginBonusProcess()
  {
    // Runs PopupAnimation.DoLerpAlphaScale on the shared daily-bonus popup's CanvasGroup and
    // deactivates that popup in the completion callback, so it does not stay over this box.
    StartCoroutine(PopupAnimation.DoLerpAlphaScale(LoginBonusGetPopup.GetComponent<CanvasGroup>(), 1.0f, 0.0f, 1.0f, 1.0f, 0.2f, () =>
    {
      LoginBonusGetPopup.SetActive(false);
    }));
    SetGrid();
  }

  private void SetGrid()
  {
    // Rows from an earlier enable are removed before the current rows are appended.
    foreach (Transform child in ItemGrid.transform)
    {
      Destroy(child.gameObject);
    }
    for (int i = 0; i < LoginBonusBeginners.Length; i++)
    {
      GameObject obj = (GameObject)Instantiate(LoginBonusBeginnerItem);
      obj.transform.SetParent(ItemGrid.transform);
      obj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
      SetItemImg(LoginBonusBeginners[i], obj);
      obj.transform.FindChild("Days").GetComponent<Text>().text = LoginBonusBeginners[i].elasped_days + "日目";
      obj.transform.FindChild("Amount").GetComponent<Text>().text = LoginBonusBeginners[i].amount;
      // Each row is in one of three states: already taken (stamp shown at once), claimable today
      // (stamp shown after a delay), or not yet reached (stamp hidden).
      if (LoginBonusBeginners[i].has_get.Equals("1"))
      {
        // The Animator is turned off so that past claims show a still stamp, not the stamp
        // animation.
        obj.transform.FindChild("GetImg").GetComponent<Animator>().enabled = false;
        obj.transform.FindChild("GetImg").gameObject.SetActive(true);
      }
      else
      {
        if (LoginBonusBeginners[i].can_get.Equals("1"))
        {
          // Each claimable row starts its own coroutine, and the header text is set from that row.
          StartCoroutine(DelayGetAnimation(obj));
          SetBonusText(LoginBonusBeginners[i]);

        }
        else
        {
          // A row with has_get other than "0" or "1" and no claim keeps the stamp state that the
          // prefab had.
          if (LoginBonusBeginners[i].has_get.Equals("0"))
          {
            //Off Get Animation
            obj.transform.FindChild("GetImg").gameObject.SetActive(false);
          }
        }
      }
    }
  }

  private void SetItemImg(TLoginBonusBeginner lb, GameObject cell)
  {
    // An item_kind other than "1", "5" or "6" leaves the prefab's sprite unchanged.
    switch (lb.item_kind)
    {
      case "1":
        cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = CoinGetSp;
        break;
      case "5":
        cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = TicketGetSp;
        // Only the ticket sprite is scaled down, to 0.9.
        cell.transform.FindChild("ItemImg").GetComponent<RectTransform>().localScale = new Vector2(0.9f, 0.9f);
        break;
      case "6":
        cell.transform.FindChild("ItemImg").GetComponent<Image>().sprite = CandyGetSp;
        break;
    }
  }

  /// <summary>
  /// The stamp appears 0.7 s after the grid is built, and the popup opens 1.2 s after that, 1.9 s
  /// in total.
  /// </summary>
  IEnumerator DelayGetAnimation(GameObject cell)
  {
    yield return new WaitForSeconds(0.7f);
    cell.transform.FindChild("GetImg").gameObject.SetActive(true);
    yield return new WaitForSeconds(1.2f);
    ShowItemGetBeginner(LoginBonusBeginners);
  }

  private void SetGetBeginnerPopupItemImg(TLoginBonusBeginner lbb)
  {
    Text ItemTextOnPopup = LoginBonusBeginnerGetPopup.transform.FindChild("Bg/GetBg/GetText").GetComponent<Text>();

    switch (lbb.item_kind)
    {
      case "1":
        // Text is appended to the popup's existing GetText, with one line per claimed row.
        ItemTextOnPopup.text += lbb.amount + "コインをゲットしました！\n";
        break;
      case "5":
        ItemTextOnPopup.text += "チケット" + lbb.amount + "枚をゲットしました！\n";
        break;
      case "6":
        ItemTextOnPopup.text += "キャンディ" + lbb.amount + "個をゲットしました！\n";
        break;
    }
  }

  private void SetBonusText(TLoginBonusBeginner lb)
  {
    BonusText.text = "インストール後" + lb.elasped_days + "日目 ";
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

  private void ShowItemGetBeginner(TLoginBonusBeginner[] lbb)
  {
    // Child paths are looked up by name under the popup, so renaming these objects in the prefab
    // breaks the lookup.
    Text IndividualText = LoginBonusBeginnerGetPopup.transform.FindChild("Bg/Text4").GetComponent<Text>();
    Text msg = LoginBonusBeginnerGetPopup.transform.FindChild("Bg/Text").GetComponent<Text>();


    // The campaign length is taken from the first row's max_elasped_days, so the array must not be
    // empty here.
    msg.text = lbb[0].max_elasped_days + "日間限定！\nビギナーログインボーナス";

    Text NextMessage = LoginBonusBeginnerGetPopup.transform.FindChild("Bg/GetBg/GetText2").GetComponent<Text>();
    float itemScale = 1.5f;
    // isNext marks that the previous row was claimed. For rows whose can_get is [0,1,0,0], row 1
    // fills the popup and row 2 adds the "tomorrow" line, and row 3 adds nothing because isNext
    // was reset.
    bool isNext = false;
    for (int i = 0; i < lbb.Length; i++)
    {
      if (lbb[i].can_get.Equals("1"))
      {
        GameObject obj = (GameObject)Instantiate(BeginnerItemImg);
        obj.transform.SetParent(BeginnerItemGrid.transform);
        obj.GetComponent<RectTransform>().localScale = new Vector3(itemScale, itemScale, 1.0f);
        SetGetBeginnerPopupItemImg(lbb[i]);
        IndividualText.text = "ビギナーログインボーナス\n" + lbb[i].elasped_days + "日目";
        isNext = true;
      }
      else if(isNext)
      {
        NextMessage.text += "明日は" + ConvertItemName(lbb[i]) + "貰えるよ！";
        isNext = false;
      }
    }
    LoginBonusBeginnerGetPopup.SetActive(true);
  }

  public void OnClickLoadMypage(){
    // If anniversary data exists, the flow moves to that box instead of leaving for Mypage.
    if (UserStatusManager.instance.getLoginBonusAnniversary() != null){
      this.gameObject.SetActive(false);
      LoginBonusBeginnerGetPopup.SetActive(false);
      LoginBonusAnniversaryBox.SetActive(true);
    }
    else{
      // Badges are set before the scene load.
      UserStatusManager.instance.setBadges();
      AppUtil.LoadLevel("Mypage");
    }
  }

  private string ConvertItemName(TLoginBonusBeginner lbb)
  {
    // An unknown item_kind returns an empty name, so the tomorrow message has no item in it.
    string itemName = string.Empty;
    switch (lbb.item_kind)
    {
      case "1":
        itemName = lbb.amount + "コイン";
        break;
      case "5":
        itemName = "チケット×" + lbb.amount;
        break;
      case "6":
        itemName = "キャンディ×" + lbb.amount;
        break;
    }
    return itemName;
  }
}
