/*
 * Collects a transfer code and password, checks them locally, and then asks the server whether
 * they match an account. CheckCode rejects input that is not alphanumeric and rejects the user's
 * own code. It then calls RestoreConfirm, which calls the API. When an account comes back,
 * RestoreConfirm stores it on the confirm popup's controller, hides Bg and activates the confirm
 * popup. The confirm popup's OnEnable therefore finds the data already in place.
 */
using UnityEngine;
using UnityEngine.UI;

public class RestorePopupController : MonoBehaviour {
    public InputField RestoreCode;
    public InputField RestoreUserPasswd;
    private Api.TUserPasswordAPI tUserPasswordAPI;
    public GameObject RestoreConfirmPopup;

    void Awake () {
        tUserPasswordAPI = gameObject.AddComponent<Api.TUserPasswordAPI>();
    }

    void OnEnable() {
        // Every reopen starts on the input view. It reverses the state RestoreConfirm leaves
        // behind: the confirm child is hidden and Bg is shown.
        gameObject.transform.FindChild("RestoreConfirm").gameObject.SetActive(false);
        gameObject.transform.FindChild("Bg").gameObject.SetActive(true);
    }

    /// <summary>
    /// 閉じる.
    /// </summary>
    public void Close() {
        gameObject.transform.FindChild("RestoreConfirm").gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
    /// <summary>
    /// 引き継ぎコード確認
    /// </summary>
    public void CheckCode() {

        // Both fields must pass the alphanumeric check; if either one fails, the alert is shown
        // and no request is sent.
        if (!Validate.IsAlphabetNumeric(RestoreCode.text) || !Validate.IsAlphabetNumeric(RestoreUserPasswd.text)) {
            PopupManager.instance.ShowAlert("引き継ぎ失敗", "引き継ぎコードは\n半角英数字で入力してください。", "OK", (isSuccess) => {
            });
            return;
        }

        //自分の引継きコードじゃないかチェック
        if (RestoreCode.text.Equals(Me.instance.getPasswd())) {
            PopupManager.instance.ShowAlert("引き継ぎ失敗", "この引き継ぎコードは使用できません。\n引き継ぎコードをご確認ください。", "OK", (isSuccess) => {
            });
            return;
        }

        RestoreConfirm();
    }

    /// <summary>
    /// 引き継ぎコード確認
    /// </summary>
    private void RestoreConfirm() {
        tUserPasswordAPI.Confirm(RestoreCode.text, RestoreUserPasswd.text,
        (isSuccess, restore_) => {
            if (isSuccess) {
                // A successful call with a null result means no matching user was found. A failed
                // call is reported below as a network error instead.
                if (restore_ == null) {
                    PopupManager.instance.ShowAlert("引き継ぎ失敗", "ユーザーが存在しません\n引き継ぎコード、パスワードをもう１度ご確認ください。", "OK", (isSuccessAlert) => {
                    });
                } else {
                    // RestoreData must be assigned before SetActive(true), because the confirm
                    // popup's OnEnable reads it at activation.
                    RestoreConfirmPopup.GetComponent<RestoreConfirmPopupController>().RestoreData = restore_;
                    gameObject.transform.FindChild("Bg").gameObject.SetActive(false);
                    RestoreConfirmPopup.SetActive(true);
                }
            } else {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }
}
