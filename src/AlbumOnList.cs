using System.Collections;
using Api;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// アルバムのサムネイル設定用スクリプト.
/// </summary>
public class AlbumOnList : MonoBehaviour
{
    /// <summary>
    /// The still.
    /// </summary>
    TStill still;
    /// <summary>
    /// The event still.
    /// </summary>
    TEventStill eventStill;

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name='index'>
    /// Index.
    /// </param>
    /// <param name='still_'>
    /// Still.
    /// </param>
    /// <param name='resR'>
    /// Res.
    /// </param>
    public void SetData(int index, TStill still_, ResRequest resR)
    {
        still = still_;
        var fileName = still.file_name + ".png";

        //文字列を表示したい場合はボタンを生成してそちらに付与する
        Debug.Log(still.file_name);
        // The name always ends in ".png", so it is never null here. A missing file_name becomes
        // ".png" rather than taking the error branch.
        if (fileName != null)
        {
            resR.GetAlbumThumbnailImage(fileName, (isSuccess, sp) =>
            {
                if (isSuccess)
                {
                    // The thumbnail is shown only on success. On failure the loading ring stays
                    // visible.
                    gameObject.GetComponent<Image>().sprite = sp;
                    StartCoroutine(ShowNode());
                    sp = null;
                }
            });
        }
        else
        {
            //ネットワークエラー
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    /// <summary>
    /// Sets the event data.
    /// </summary>
    /// <param name='index'>
    /// Index.
    /// </param>
    /// <param name='eventStill_'>
    /// Event still_.
    /// </param>
    /// <param name='resR'>
    /// Res.
    /// </param>
    public void SetEventData(int index, TEventStill eventStill_, ResRequest resR)
    {
        eventStill = eventStill_;
        var fileName = eventStill.file_name + ".png";

        //文字列を表示したい場合はボタンを生成してそちらに付与する
        Debug.Log(eventStill.file_name);
        if (fileName != null)
        {
            resR.GetEventAlbumThumbnailImage(fileName, eventStill.event_master_id, (isSuccess, sp) =>
            {
                if (isSuccess)
                {
                    gameObject.GetComponent<Image>().sprite = sp;
                    StartCoroutine(ShowNode());
                    sp = null;
                }
            });
        }
        else
        {
            //ネットワークエラー
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    /// <summary>
    /// Shows the node.
    /// </summary>
    /// <returns>
    /// The node.
    /// </returns>
    private IEnumerator ShowNode()
    {
        // The loading ring is hidden first, then after a short wait the Animator speed is set to 1
        // to start the thumbnail's reveal animation.
        gameObject.transform.FindChild("MiniLoading").gameObject.SetActive(false);
        yield return new WaitForSeconds(0.01f);
        //ローディングリングを無効化してサムネイル表示開始
        gameObject.GetComponent<Animator>().speed = 1;
    }
}
