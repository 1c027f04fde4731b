/*
 * Runs the daily consecutive-login bonus screen and schedules a local notification. Start reads
 * the login-bonus rows, builds the item grid and icon markers, and registers the notification. A
 * claimable row starts a coroutine that shows the stamp and then opens the get popup, whose image
 * and text SetGetPopupItemImg has already filled. When the popup's OK is pressed, UpdateLoginBonus
 * is called through the UserStatusAPI component added in Awake. On success the flow hands off to
 * the beginner, comeback or anniversary box, in that order of priority, or loads Mypage. A network
 * error shows a dialog.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Api;

public class LoginBonusController : MonoBehaviour {

  public static LoginBonusController instance;
  public GameObject ItemGrid;
  public GameObject IconGrid;
  public GameObject LoginBonusItem;
  public GameObject LoginBonusGetPopup;
  public Text BonusText;
  public Image ItemImgOnPopup;
  public Text ItemTextOnPopup;
  public Sprite CoinGetSp;
  public Sprite TicketGetSp;
  public Sprite CandyGetSp;
  public UserStatus UserStatus;

  public GameObject LoginBonusBeginnerBox;
  public GameObject LoginBonusComebackBox;
  public GameObject LoginBonusAnniversaryBox;
  
  private TLoginBonus[] LoginBonuses;

  /// <summary>
  /// Added in Awake as a component on this GameObject, and used by OnClickGetPopupOk.
  /// </summary>
  private UserStatusAPI UserStatusAPI;

  void Awake()
  {
    UserStatusAPI = this.gameObject.AddComponent<UserStatusAPI>();
  }
  
  void Start()
  {
    // Unlike the beginner and comeback boxes, this runs once in Start, not on every enable.
    LoginBonuses = UserStatusManager.instance.getLoginBonus();
    StartLoginBonusProcess();

    RegistTicketLocalNorification();
  }

  public void StartLoginBonusProcess()
  {
    SetGrid();
  }

  private void SetGrid()
  {
    for (int i = 0; i < LoginBonuses.Length; i++)
    {
      GameObject obj = (GameObject)Instantiate(LoginBonusItem);
      obj.transform.SetParent(ItemGrid.transform);
      obj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
      SetItemImg(LoginBonuses[i], obj);
      obj.transform.FindChild("Amount").GetComponent<Text>().text = LoginBonuses[i].amount;
      // The stamp rules: already taken means the stamp is shown with no animation, claimable means
      // a delayed stamp plus filling in the popup and header, and has_get "0" means the stamp is
      // hidden.
      if (LoginBonuses[i].has_get.Equals("1"))
      {
        obj.transform.FindChild("GetImg").GetComponent<Animator>().enabled = false;
        obj.transform.FindChild("GetImg").gameObject.SetActive(true);
      }
      else
      {
        if (LoginBonuses[i].can_get.Equals("1"))
        {
          StartCoroutine(DelayGetAnimation(obj));
          SetGetPopupItemImg(LoginBonuses[i], obj);
          SetBonusText(LoginBonuses[i]);
          // Icons are found by the path "<need_days>/Get" under IconGrid, so the child names must
          // match the day numbers.
          IconGrid.transform.FindChild(LoginBonuses[i].need_days + "/Get").gameObject.SetActive(true);
          // The next day's "Tomorrow" marker is shown only while a later day exists. With 7 rows,
          // need_days "3" shows "4/Tomorrow", and need_days "7" shows nothing. need_days must
          // parse as an int.
          if (LoginBonuses.Length > int.Parse(LoginBonuses[i].need_days)) {
            Debug.Log((int.Parse(LoginBonuses[i].need_days) + 1).ToString() + "/Tomorrow");
            IconGrid.transform.FindChild((int.Parse(LoginBonuses[i].need_days) + 1).ToString() + "/Tomorrow").gameObject.SetActive(true);
          }
        }
        else
        {
          if (LoginBonuses[i].has_get.Equals("0")){
            //Off Get Animation
            obj.transform.FindChild("GetImg").gameObject.SetActive(false);
          }
        }
      }
    }
  }


  /// <summary>
  /// The stamp appears after 0.7 s and the get popup opens 1.2 s later.
  /// </summary>
  IEnumerator DelayGetAnimation(GameObject cell)
  {
    yield return new WaitForSeconds(0.7f);
    cell.transform.FindChild("GetImg").gameObject.SetActive(true);
    yield return new WaitForSeconds(1.2f);
    OnClickShowLoginBonusGet();
  }



  /// <summary>
  /// An item_kind other than "1", "5" or "6" keeps the prefab sprite. Tickets are scaled to 0.9.
  /// </summary>
  private void SetItemImg(TLoginBonus lb, GameObject cell)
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

  /// <summary>
  /// This sets the popup's single image and replaces its text.
  /// </summary>
  private void SetGetPopupItemImg(TLoginBonus lb, GameObject cell)
  {
    switch (lb.item_kind)
    {
      case "1":
        ItemImgOnPopup.sprite = CoinGetSp;
        ItemTextOnPopup.text = lb.amount + "コインをゲットしました！";
        break;
      case "5":
        ItemImgOnPopup.sprite = TicketGetSp;
        ItemTextOnPopup.text = "チケット" + lb.amount + "枚をゲットしました！";
        break;
      case "6":
        ItemImgOnPopup.sprite = CandyGetSp;
        ItemTextOnPopup.text = "キャンディ" + lb.amount + "個をゲットしました！";
        break;
    }
  }

  /// <summary>
  /// Builds the header text from the day count and a highlighted amount.
  /// </summary>
  private void SetBonusText(TLoginBonus lb)
  {
    BonusText.text = "連続ログイン" + lb.need_days + "日目 ";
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

  public void OnClickShowLoginBonusGet()
  {
    LoginBonusGetPopup.SetActive(true);
  }

  public void OnClickGetPopupOk()
  {
    LoadingManager.Instance.ViewLoadingProcess();
    // The callback receives the success flag and the updated status, and the loading view is
    // hidden after either branch.
    UserStatusAPI.UpdateLoginBonus((isSuccess, us) =>
    {
      if(isSuccess)
        {
          // When there is no anniversary data, the beginner mission "1" is cleared once if any
          // returned row with need_days of 1 or more has has_get "1". The break stops further
          // calls.
          if (UserStatusManager.instance.getLoginBonusAnniversary() == null){
            for (int i = 0; i < us.t_login_bonus.Length; i++)
            {
              if (int.Parse(us.t_login_bonus[i].need_days) >= 1 && us.t_login_bonus[i].has_get.Equals("1"))
              {
                UserStatusManager.instance.ClearBeginnerMisson("1");
                break;
              }
            }
          }

          // The next box is chosen in priority order: beginner, then comeback, then anniversary,
          // then Mypage. Activating a box runs its OnEnable, which builds that box's grid.
          if (UserStatusManager.instance.getLoginBonusBeginner() != null){
            LoginBonusBeginnerBox.SetActive(true);
            this.gameObject.SetActive(false);
          }
          else if (UserStatusManager.instance.getLoginBonusComeback() != null){
            LoginBonusComebackBox.SetActive(true);
            this.gameObject.SetActive(false);
          }
          else if (UserStatusManager.instance.getLoginBonusAnniversary() != null){
            LoginBonusAnniversaryBox.SetActive(true);
            this.gameObject.SetActive(false);
          }
          else{
            UserStatusManager.instance.setBadges();
            AppUtil.LoadLevel("Mypage");
          }
        }
        else
        {
          PopupManager.instance.ShowNetWorkErrDialog();
        }
        LoadingManager.Instance.HiddenLoadingProcess();
    });
  }

  public void ActiveLoginBonus()
  {
    // Shows or hides only the child "Bg", and leaves this component active.
    this.gameObject.transform.FindChild("Bg").gameObject.SetActive(true);
  }

  public void InActiveLoginBonus()
  {
    this.gameObject.transform.FindChild("Bg").gameObject.SetActive(false);
  }

  private void RegistTicketLocalNorification()
  {
    // Notification id 1 is cancelled before it is registered again, so only one is pending.
    NativeReciver.Instance.CancelLocalNotificationById(1);
    int hour = System.DateTime.Now.Hour;
    int minute = System.DateTime.Now.Minute;
    int second = System.DateTime.Now.Second;

    // Seconds since local midnight, for example 21:30:00 gives 77400.
    int currentSecond = (hour * 3600) + (minute * 60) + (second);

    int targetHour = 22;
    int targetMinute = 0;
    int targetSecond = 0;
    // 22:00:00 gives 79200.
    int targetSeconds = (targetHour * 3600) + (targetMinute * 60) + (targetSecond);

    int OneDay = 60 * 60 * 24; // 86400sec (24時間)

    int sendTime = 0;
    // At 21:30 the delay is 79200 - 77400 = 1800 s. At 23:00 it is 86400 - 82800 + 79200 = 82800
    // s. At exactly 22:00 the else branch gives 86400 s, which is the next day.
    if (currentSecond < targetSeconds)
    {
      sendTime = targetSeconds - currentSecond;
    }
    else
    {
      sendTime = OneDay - currentSecond + targetSeconds;
    }

    NativeReciver.Instance.RegistLocalNotification(1, "今日の無料チケットはもう使った？？", "気になるストーリーの続きを今すぐCHECK★", sendTime);
  }
}
