/*
 * Shows a reply image in a popup. Each enable resets the image to the Transparent sprite.
 * SetReplyImage then shows the loading indicator and requests the sprite through the caller's
 * ResRequest, choosing the event or normal source. Success hides the loader and assigns the
 * sprite. A null name or a failed request goes to Error, which shows the error message and hides
 * the loader.
 */
using UnityEngine;
using Api;
using UnityEngine.UI;

public class ReplyImagePopupController : MonoBehaviour {

    public Image ReplyImage;

    public GameObject ErrorMessage;

    public GameObject MiniLoading;

    public Sprite Transparent;

    /// <summary>
    /// Resetting here keeps the previous reply's image from showing while the next one loads.
    /// </summary>
    void OnEnable()
    {

        //表示の前に透過画像に変更
        ReplyImage.sprite = Transparent;

    }

    public void SetReplyImage(string replyImageName, ResRequest resR, string eventMasterId)
    {
        //画像表示処理
        if (replyImageName != null)
        {
            ErrorMessage.SetActive(false);
            MiniLoading.SetActive(true);
            GetReplyImage(ReplyImage, replyImageName, resR, eventMasterId);

        }
        else
        {
            //パスが破損しているので何もしない
            Error();
        }

    }

    /// <summary>
    /// A null eventMasterId selects the normal reply image request; any other value uses the event
    /// request with that id. Both callbacks handle success and failure the same way.
    /// </summary>
    private void GetReplyImage(Image replyImage, string replyImageName, ResRequest resR, string eventMasterId)
    {

        //イベントIDの有無で取得先を切り替える
        if (eventMasterId == null)
        {
            //normal
            resR.GetReplyImage(
                replyImageName,
                delegate (bool isSuccess, Sprite sp)
                {
                    if (isSuccess)
                    {
                        //画像取得成功
                        MiniLoading.SetActive(false);
                        replyImage.sprite = sp;
                        sp = null;
                    }
                    else
                    {
                        //画像取得失敗
                        Error();
                    }
                }
            );
        }
        else
        {
            //event
            resR.GetEventReplyImage(
                replyImageName,
                eventMasterId,
                delegate (bool isSuccess, Sprite sp)
                {
                    if (isSuccess)
                    {
                        //画像取得成功
                        MiniLoading.SetActive(false);
                        replyImage.sprite = sp;
                        sp = null;
                    }
                    else
                    {
                        //画像取得失敗
                        Error();
                    }
                }
            );
        }
    }

    /// <summary>
    /// Also reached for a null image name, where no request is made at all.
    /// </summary>
    private void Error()
    {
        ErrorMessage.SetActive(true);
        MiniLoading.SetActive(false);
    }

}
