/*
 * Shows the account-transfer password popup: Start fetches the current transfer data and fills the
 * fields, and the set button stays disabled until that request succeeds. OnTappedSetting validates
 * the user's password, PasswdSetting sends it, and SettingComplete confirms; network failures open
 * the shared error dialog.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Api;

public class RestorePopup : MonoBehaviour
{
    public Text Passwd;
    public InputField UserPasswd;
    public Button SetButton;

    private TUserPasswordAPI tUserPasswordAPI;
    private TUserPassword[] tUserPassword;

    void Awake()
    {
        SetButton.interactable = false;
        this.tUserPasswordAPI = base.gameObject.AddComponent<TUserPasswordAPI>();
    }

    void Start()
    {
        tUserPasswordAPI.Request(delegate(bool isSuccess, Restore restore_)
        {
            if (isSuccess)
            {
                tUserPassword = restore_.t_user_password;

                // Only the first record returned is shown.
                Passwd.text = tUserPassword[0].passwd;

                // A stored user password is prefilled only when present, so an empty one keeps
                // whatever the field already holds.
                if (StringUtil.isNotNullOrNotEmpty(tUserPassword[0].user_passwd))
                {
                    UserPasswd.text = tUserPassword[0].user_passwd;
                }
                SetButton.interactable = true;
            }
            else
            {
                // error.
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }


    public void OnTappedSetting()
    {
        bool isOk = true;

        if (UserPasswd.text.CompareTo(string.Empty) == 0)
        {
            PopupManager.instance.ShowAlert("入力確認。", "未入力の項目があります。", "閉じる", delegate (bool isSuccess) {

            });
            return;
        }

        if (! Validate.IsAlphabetNumeric(UserPasswd.text))
        {
            PopupManager.instance.ShowAlert("引き継ぎ失敗", "引き継ぎコードは\n半角英数字で入力してください。", "閉じる", delegate (bool isSuccess) {

            });
            return;
        }

        // Length must be 8 to 32: 7 characters is rejected, 8 and 32 pass, 33 is rejected. Empty
        // and non-alphanumeric inputs were already stopped above.
        if (UserPasswd.text.Length > 32 || UserPasswd.text.Length < 8)
        {
            PopupManager.instance.ShowAlert("入力確認。", "パズワードは半角英数字、8文字以上32文字以内でお願いします。", "閉じる", delegate (bool isSuccess) {

            });
            return;
        }

        if (isOk)
        {
            PasswdSetting(UserPasswd.text);
        }
    }

    public void PasswdSetting(string userPasswd)
    {
        tUserPasswordAPI.Setting(userPasswd, delegate(bool isSuccess, Restore restore_)
        {
            if (isSuccess)
            {
                // The records returned by the setting call replace the ones loaded in Start.
                tUserPassword = restore_.t_user_password;
                SettingComplete();
            }
            else
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    public void SettingComplete()
    {
        PopupManager.instance.ShowAlert ("引き継ぎ設定", "パスワードの設定が完了しました。", "閉じる", delegate(bool isSuccess) {
            
        });
    }

    public void ShowInfo()
    {
        CommonPopupManager.instance.hiddenRestorePopupToInfo();

        if (CommonPopupManager.instance != null)
        {
            // The information page is opened with the user's UUID appended as a query value.
            CommonPopupManager.instance.viewWebInformationPopup("http://game.example/takeover_info/?uuid=" + Me.instance.getUuId());
        }
        // Sets the CommonPopupManager flag fromRestore after the information popup is requested.
        CommonPopupManager.instance.fromRestore = true;
    }
}
