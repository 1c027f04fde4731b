/*
 * Shows the account that a transfer lookup found and, once the user confirms, performs the
 * takeover through the user-password API. RestorePopupController assigns RestoreData before
 * activating this popup, and OnEnable reads the first t_user entry from it. Restore then sends the
 * first t_user_password entry. On success, an alert leads to destroying the singleton objects and
 * loading the Splash scene. On failure, the loading overlay is hidden and an alert is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class RestoreConfirmPopupController : MonoBehaviour {

    public Restore RestoreData;
    public Text RestoreUserID;
    public Text RestoreName;
    private Api.TUserPasswordAPI tUserPasswordAPI;
    public GameObject RestorePopup;

    void Awake() {
        // The API component is added at Awake, so it is on this GameObject before any button can
        // call Restore.
        tUserPasswordAPI = gameObject.AddComponent<Api.TUserPasswordAPI>();
    }

    void OnEnable() {
        // Reads index 0 only. RestoreData must be set before the popup is enabled, and an empty
        // t_user list throws here.
        RestoreUserID.text = RestoreData.t_user[0].user_id;
        RestoreName.text = RestoreData.t_user[0].last_name + " " + RestoreData.t_user[0].first_name;
    }

    /// <summary>
    /// 戻る
    /// </summary>
    public void Close() {
        // Delegates to the restore popup, which deactivates its RestoreConfirm child and then
        // itself.
        this.RestorePopup.GetComponent<RestorePopupController>().Close();
    }

    /// <summary>
    /// 引き継ぎ
    /// </summary>
    public void Restore() {

        LoadingManager.Instance.ViewLoadingProcess();
        tUserPasswordAPI.Takeover(RestoreData.t_user_password[0].passwd, RestoreData.t_user_password[0].user_passwd,
            (isSuccess, restore_) => {
                if (isSuccess) {
                    //アラートOKタップ後
                    PopupManager.instance.ShowAlert("データ引き継ぎ成功", "引き継ぎを完了しました。\nアプリを再起動します。", "OK", (isAlertSuccess) => {
                        //シングルトンのゲームオブジェクトすべて破棄
                        PopupManager.instance.DestroySingletonObjects();
                        //Splashに移動
                        AppUtil.LoadLevel("Splash");
                    });
                } else {
                    // Only the failure path hides the overlay here. The success path leaves it up
                    // while the alert leads into the scene change.
                    LoadingManager.Instance.HiddenLoadingProcess();
                    PopupManager.instance.ShowAlert("データ引き継ぎ失敗", "引き継ぎコードが間違っています。\n引き継ぎコードを確認してください。", "OK", (isAlertSuccess) => {
                        
                    });
                }
            }
        );
    }
}
