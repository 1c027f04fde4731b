/*
 * Fills one thumbnail in the dress-up list. Items with an event master id use the event thumbnail
 * request, and all other items use the regular one. On success the sprite is set and the
 * MiniLoading child is hidden; on failure the loading child stays visible.
 */
using Api;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 着せ替え一覧のサムネイル設定用スクリプト.
/// </summary>
public class AvatarListLoader : MonoBehaviour
{
    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name='item'>
    /// Item.
    /// </param>
    /// <param name='resR'>
    /// Res.
    /// </param>
    public void SetData(TItem item, ResRequest resR)
    {
        var fileName = item.file_name + ".png";
        if (fileName != null)
        {
            // A non-null event_master_id selects the event path, which passes that id along with
            // the file name to locate the image.
            if (item.event_master_id != null)
            {
                resR.GetEventChangeThumbnailImage(fileName, item.event_master_id, (isSuccess, sp) =>
                {
                    if (isSuccess)
                    {
                        gameObject.GetComponent<Image>().sprite = sp;
                        gameObject.transform.FindChild("MiniLoading").gameObject.SetActive(false);
                        sp = null;
                    }
                });
            }
            else
            {
                resR.GetChangeThumbnailImage(fileName, (isSuccess, sp) =>
                {
                    if (isSuccess)
                    {
                        gameObject.GetComponent<Image>().sprite = sp;
                        gameObject.transform.FindChild("MiniLoading").gameObject.SetActive(false);
                        sp = null;
                    }
                });
            }
        }
        else
        {
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }
}
