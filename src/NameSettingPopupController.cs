/*
 * Checks the last and first names typed into the two input fields. When both are filled and
 * neither is longer than five characters, it stores them and passes them to PopupManager's
 * name-setting popup; otherwise it shows an alert and stops. The return handler hides this popup
 * and shows Top again.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameSettingPopupController : MonoBehaviour
{
    private const string PROPATY_GET_LOGIN_BONUS = "1";

    public GameObject Top;
    public GameObject InputFieldLastName;
    public GameObject InputFieldFirstName;

    private string FirstName = string.Empty;
    private string LastName = string.Empty;
    private Api.TUserAPI tUser;

    //確定ボタン押した時
    public void OnTappedConfirm()
    {
        InputField inputLastName = InputFieldLastName.GetComponent<InputField>();
        InputField inputFirstName = InputFieldFirstName.GetComponent<InputField>();

        bool isValid = true;
        //未記入チェック
        if (inputLastName.text.CompareTo(string.Empty) == 0 || inputFirstName.text.CompareTo(string.Empty) == 0) {
            PopupManager.instance.ShowAlert("入力確認。", "未入力の項目があります。", "閉じる", (bool isSuccess) =>
            {
            });
            return;
        }

        //文字制限オーバー
        if (inputLastName.text.Length > 5 || inputFirstName.text.Length > 5)
        {
            PopupManager.instance.ShowAlert("入力確認。", "名前は全角５文字以内でお願いします。。", "閉じる", (bool isSuccess) =>
            {
            });
            return;
        }

        if (isValid)
        {
            LastName = inputLastName.text;
            FirstName = inputFirstName.text;
            OnTappedDecision();
        }
    }

    //戻るを押したとき
    public void OntappedReturn()
    {
        gameObject.SetActive(false);
        Top.SetActive(true);
    }

    public void OnTappedDecision()
    {
        Debug.Log("苗字：" + LastName);
        Debug.Log("名前：" + FirstName);
        PopupManager.instance.ShowSelectNameSetting(LastName, FirstName); 
    }
}
