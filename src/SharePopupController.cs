/*
 * Fills a share reward popup's text each time it is enabled and raises the static WasShow flag.
 * The label is built from the current share item's kind and amount.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SharePopupController : MonoBehaviour
{

    public Text TextObj;

    //共有ポップのバックグラウンド・シェアへの移行時のフラグ
    public static bool WasShow = false;


    void OnEnable()
    {
        // Set on every enable; no code in this class sets it back to false.
        WasShow = true;

        TextObj.text = SetShareItemName();
    }

    private string SetShareItemName()
    {
        SharaItem share = UserStatusManager.instance.getShareItem();

        // Kinds other than 1, 5 and 6 produce no label. For example, kind 5 with amount 3 gives a
        // smaller-sized ticket label followed by 3.
        string text = string.Empty;
        //報酬に対する処理
        switch (share.item_kind)
        {
            //金
            case "1":
                text = share.amount + "<size=40>コイン</size>";
                break;
            //ガチャチケ
            case "5":
                text = "<size=40>チケット×</size>" + share.amount;
                break;
            //GEM
            case "6":
                text = "<size=40>キャンディ×</size>" + share.amount;
                break;
            default:
                break;
        }

        return text;

    }

    /// <summary>
    /// Waits five seconds, then asks TalkPopupController to hide the share popup; it runs only when
    /// started as a coroutine.
    /// </summary>
    private IEnumerator WaitAndClose()
    {
        var waitTime = 5f;
        yield return new WaitForSeconds(waitTime);
        TalkPopupController.Instance.HideSharePopup();
    }

}
