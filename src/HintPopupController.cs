using UnityEngine;
using UnityEngine.UI;

public class HintPopupController : MonoBehaviour
{

    public Text TextObj;

    public static bool inShow = true;

    void OnEnable()
    {
        inShow = false;

        System.Random random = new System.Random();
        int n = UserStatusManager.instance.userTalkStatus.t_freetalk_hint.Length;
        while (n > 1)
        {
            n--;
            int k = random.Next(n + 1);
            TFreeTalkHint ss = UserStatusManager.instance.userTalkStatus.t_freetalk_hint[k];
            UserStatusManager.instance.userTalkStatus.t_freetalk_hint[k] = UserStatusManager.instance.userTalkStatus.t_freetalk_hint[n];
            UserStatusManager.instance.userTalkStatus.t_freetalk_hint[n] = ss;
        }
        int hintIndex = 0;
        for (int i = 0; i < UserStatusManager.instance.userTalkStatus.t_freetalk_hint.Length; i++)
        {
            if (UserStatusManager.instance.userTalkStatus.t_freetalk_hint[i].time_status.Equals("1"))
            {
                if (System.DateTime.Now.Hour >= 5 && System.DateTime.Now.Hour <= 10)
                {
                    hintIndex = i;
                }
            }
            else if (UserStatusManager.instance.userTalkStatus.t_freetalk_hint[i].time_status.Equals("2"))
            {
                if (System.DateTime.Now.Hour >= 11 && System.DateTime.Now.Hour <= 16)
                {
                    hintIndex = i;
                }
            }
            else if (UserStatusManager.instance.userTalkStatus.t_freetalk_hint[i].time_status.Equals("3"))
            {
                if (System.DateTime.Now.Hour >= 17 && System.DateTime.Now.Hour <= 22)
                {
                    hintIndex = i;
                }
            }
            else if (UserStatusManager.instance.userTalkStatus.t_freetalk_hint[i].time_status.Equals("4"))
            {
                if (System.DateTime.Now.Hour >= 21 || System.DateTime.Now.Hour <= 3)
                {
                    hintIndex = i;
                }
            }
            else
            {
                hintIndex = i;
            }

            if (hintIndex > 0)
            {
                break;
            }
        }

        TextObj.text = UserStatusManager.instance.userTalkStatus.t_freetalk_hint[hintIndex].hint_text;
    }

    void OnDisable()
    {
        inShow = true;
    }

    public static bool getHasShowed()
    {
        if (PlayerPrefs.GetInt("isShowHint", 1) == 0)
        {
            return false;
        }
        return inShow;
    }

    public void closeHintPopup()
    {
        FindObjectOfType<TalkPopupController>().HideHintPopup();
    }

    public void changeHintShowState()
    {
        if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("4"))
        {
            return;
        }
        PopupManager.instance.ShowSelect("ヒント設定", "ヒントの表示 ON OFFを設定します。", "OFF", "ON", (isSuccess) => {
            if (isSuccess)
            {
                PlayerPrefs.SetInt("isShowHint", 1);
            }
            else
            {
                PlayerPrefs.SetInt("isShowHint", 0);
            }
            PlayerPrefs.Save();

            PopupManager.instance.ShowAlert("ヒント設定", "ヒントの設定が完了しました。", "閉じる", (isSuccessInner) => {

            });
        });
    }
}
