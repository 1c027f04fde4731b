/*
 * Drives the profile setting popup: it fills the name, user id, birthday and favorite food from
 * Me, validates edits, and sends them through a TUserAPI component added in Awake. Each successful
 * update shows a completion alert whose callback refreshes the shown value from Me, closes the
 * matching popup through CommonPopupManager, and rechecks the beginner profile mission. A birthday
 * can be registered once; after that its edit controls stay disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Api;

public class ProfileSettingPopup : MonoBehaviour
{
    public Text Name;

    public Text UserId;

    public Text BirthDay;
    public GameObject BirthDayEditBtn;
    public Button BirthDayAreaBtn;

    public Text Food;

    public GameObject InputFieldLastName;
    public GameObject InputFieldFirstName;
    public GameObject InputFieldBirthM;
    public GameObject InputFieldBirthD;
    public GameObject InputFieldFood;

    private TUserAPI tUser;

    void Awake()
    {
        this.tUser = base.gameObject.AddComponent<TUserAPI>();
    }

    void Start()
    {
        Name.text = Me.instance.getLastName() + " " + Me.instance.getFirstName();

        UserId.text = Me.instance.getUserId();

        Food.text = Me.instance.getFood();
        // A non-empty birth month means the birthday is already registered, so the edit button is
        // hidden and the area button disabled to lock it.
        if (!Me.instance.getBirthM().Equals(string.Empty))
        {
            BirthDay.text = Me.instance.getBirthM() + "月" + Me.instance.getBirthD() + "日";
            BirthDayEditBtn.SetActive(false);
            BirthDayAreaBtn.enabled = false;
        }
        else
        {
            BirthDay.text = string.Empty;
        }

        InputFieldLastName.GetComponent<InputField>().text = Me.instance.getLastName();
        InputFieldFirstName.GetComponent<InputField>().text = Me.instance.getFirstName();
        InputFieldFood.GetComponent<InputField>().text = Me.instance.getFood();
        InputFieldBirthM.GetComponent<InputField>().text = Me.instance.getBirthM();
        InputFieldBirthD.GetComponent<InputField>().text = Me.instance.getBirthD();

        // The introductory alert appears once the tutorial progress value is at least 4 and only
        // until the PlayerPrefs key exists; the key is written when the alert closes, so later
        // openings skip it.
        if(int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4") && !PlayerPrefs.HasKey("is_first_view_setting_profile"))
        {
            PopupManager.instance.ShowAlert("自己紹介カードについて", "【自己紹介カード】を入力しておくと、いいことがあるかも…？\n誕生日には必ずログインしてね！", "OK", delegate (bool isSuccess)
            {
                PlayerPrefs.SetInt("is_first_view_setting_profile", 1);
            });
        }
    }

    public void tappedFoodEdit()
    {
        //入力チェック
        if (InputFieldFood.GetComponent<InputField>().text.Length > 10)
        {
            PopupManager.instance.ShowAlert("入力確認", "好きな食べ物は\n10文字以内で入力してください。", "閉じる", delegate (bool isSuccess)
            {

            });
            return;
        }

        // Reached only with 10 characters or fewer; an 11-character entry was stopped above.
        tUser.UserUpdateFood(InputFieldFood.GetComponent<InputField>().text, delegate (bool isSuccess)
        {
            if (isSuccess)
            {
                PopupManager.instance.ShowAlert("登録完了", "好きな食べ物の登録が完了しました。", "OK", delegate (bool isSuccessAlert)
                {
                    // Reads the value back from Me rather than the input field, so the label shows
                    // what Me holds after the update.
                    Food.text = Me.instance.getFood();
                    FindObjectOfType<CommonPopupManager>().hiddenFavFoodEditPopup();
                    ClearMissonProfile();
                });
            }
            else
            {
                // On failure the popup closes with no alert or retry.
                FindObjectOfType<CommonPopupManager>().hiddenFavFoodEditPopup();
            }
        });
    }

    public void tappedColorEdit(string color)
    {
        Debug.Log("tappedColorEdit PR Color: " + color);
        // Unlike the food and name edits, a failed color update only logs and leaves the popup
        // open.
        tUser.UserUpdateColor(color, delegate (bool isSuccess)
        {
            if (isSuccess)
            {
                PopupManager.instance.ShowAlert("登録完了", "好きな色の登録が完了しました。", "OK", delegate (bool isSuccessAlert)
                {
                    FindObjectOfType<FavColorArea>().SetColor(color);
                    FindObjectOfType<CommonPopupManager>().hiddenFavColorPopup();
                    ClearMissonProfile();
                });
            }
            else
            {
                Debug.Log("ERROR");
            }
        });
    }

    public void tappedBirthDayEdit()
    {
        // Month and day must each pass the numeric check before the date check sees them.
        if (!Validate.IsNumeric(InputFieldBirthM.GetComponent<InputField>().text))
        {
            PopupManager.instance.ShowAlert("入力確認", "半角数字で入力してください。", "閉じる", delegate (bool isSuccess)
            {

            });
            return;
        }

        if (!Validate.IsNumeric(InputFieldBirthD.GetComponent<InputField>().text))
        {
            PopupManager.instance.ShowAlert("入力確認", "半角数字で入力してください。", "閉じる", delegate (bool isSuccess)
            {

            });
            return;
        }

        // Month and day are joined with the fixed year 2016, a leap year, so a pair such as 2 and
        // 29 is judged as the date 2016/2/29.
        if (!Validate.IsDate("2016" + "/" + InputFieldBirthM.GetComponent<InputField>().text + "/" + InputFieldBirthD.GetComponent<InputField>().text))
        {
            PopupManager.instance.ShowAlert("入力確認", "正しい日付を入力してください。", "閉じる", delegate (bool isSuccess)
            {

            });
            return;
        }

        tUser.UserUpdateBirthDay(InputFieldBirthM.GetComponent<InputField>().text, InputFieldBirthD.GetComponent<InputField>().text, delegate (bool isSuccess)
        {
            if (isSuccess)
            {
                PopupManager.instance.ShowAlert("登録完了", "誕生日を登録が完了しました。", "OK", delegate (bool isSuccessAlert)
                {
                    BirthDay.text = Me.instance.getBirthM() + "月" + Me.instance.getBirthD() + "日";
                    // Once saved, the birthday edit controls are locked just as Start locks them
                    // for an existing birthday.
                    BirthDayEditBtn.SetActive(false);
                    BirthDayAreaBtn.enabled = false;
                    FindObjectOfType<CommonPopupManager>().hiddenBirthdaySettingPopup();
                    ClearMissonProfile();
                });
            }
            else
            {
                Debug.Log("ERROR");
            }
        });
    }

    public void tappedNameEdit()
    {
        InputField lastName = InputFieldLastName.GetComponent<InputField>();
        InputField firstName = InputFieldFirstName.GetComponent<InputField>();
        bool isOk = true;

        // Both name parts are required; an empty last or first name stops here.
        if (lastName.text.CompareTo(string.Empty) == 0 || firstName.text.CompareTo(string.Empty) == 0)
        {
            PopupManager.instance.ShowAlert("入力確認", "未入力の項目があります。", "閉じる", delegate (bool isSuccess)
            {
                // EMPTY
            });
            return;
        }

        // Length counts UTF-16 characters, so each part may hold at most five of any character,
        // full-width or not.
        if (lastName.text.Length > 5 || firstName.text.Length > 5)
        {
            PopupManager.instance.ShowAlert("入力確認", "名前は全角５文字以内で\nお願いします。。", "閉じる", delegate (bool isSuccess)
            {
                // EMPTY
            });
            return;
        }

        if (isOk)
        {
            UpdateUser(lastName.text, firstName.text);
        }
    }

    private void UpdateUser(string LastName, string FirstName)
    {
        tUser.UserUpdateName(LastName, FirstName, delegate (bool isSuccess)
        {
            if (isSuccess)
            {
                PopupManager.instance.ShowAlert("登録完了", "名前の登録が完了しました。", "OK", delegate (bool isSuccessAlert)
                {
                    Name.text = Me.instance.getLastName() + " " + Me.instance.getFirstName();
                    FindObjectOfType<CommonPopupManager>().hiddenNameEdit();
                    ClearMissonProfile();
                });
            }
            else
            {
                // Name failures, unlike the other edits, show an alert asking to try again.
                PopupManager.instance.ShowAlert("登録失敗", "名前の登録に失敗しました。\nもう一度お試しください。", "閉じる", delegate (bool isSuccessAlert) {
                    // EMPTY
                });
            }
        });
    }

    private void ClearMissonProfile()
    {
        // Called after each successful food, color, birthday or name save; mission "8" is cleared
        // only when StringUtil.checkEmpty accepts all four of color, birth day, birth month and
        // food, and the name plays no part.
        if (StringUtil.checkEmpty(Me.instance.getColor()) &&
            StringUtil.checkEmpty(Me.instance.getBirthD()) &&
            StringUtil.checkEmpty(Me.instance.getBirthM()) &&
            StringUtil.checkEmpty(Me.instance.getFood()))
        {
            UserStatusManager.instance.ClearBeginnerMisson("8");
        }
    }
}
