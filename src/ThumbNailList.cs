/*
 * Loads a stamp or reply thumbnail into this object's Image and sizes the parent's LayoutElement
 * to fit it. Each Set method requests the sprite asynchronously from Api.ResRequest and multiplies
 * the sprite's world-unit bounds by 100. If the result is wider than the parent's minWidth, it
 * scales down to that width and keeps the aspect ratio. The reply variants also add a click that
 * opens the full image through TalkPopupController.Instance, unless the name contains "error". A
 * null name shows the network error dialog without sending a request.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ThumbNailList : MonoBehaviour {
    /// <summary>
    /// スタンプデータを取得する
    /// </summary>
    public void SetStampData(string thumImageName, Api.ResRequest resR) {
        // A null name skips the request entirely and goes straight to the error dialog below.
        if (thumImageName != null) {
            resR.GetStampImage(thumImageName, (isSuccess, sp) => {
                if (isSuccess) {
                    this.gameObject.GetComponent<Image>().sprite = sp;

                    var parent = this.gameObject.transform.parent.gameObject;

                    // The parent must have a LayoutElement, and its minWidth acts as the width cap
                    // for the thumbnail.
                    var parentMinWidth = parent.GetComponent<LayoutElement>().minWidth;

                    //XやYレベルだった---
                    var sizeX = sp.bounds.size.x * 100;
                    var sizeY = sp.bounds.size.y * 100;

                    //サイズを基準値にしたとき
                    if (sizeX > parentMinWidth) {
                        // For example, a sprite 3.2 by 2 units gives 320 by 200. With minWidth
                        // 240, resizeTimes is 0.75, so the preferred size becomes 240 by 150.
                        var resizeTimes = parentMinWidth / sizeX;
                        parent.GetComponent<LayoutElement>().preferredWidth = parentMinWidth;
                        parent.GetComponent<LayoutElement>().preferredHeight = sizeY * resizeTimes;
                    } else {
                        // Sprites no wider than minWidth keep their own size and are never scaled
                        // up.
                        parent.GetComponent<LayoutElement>().preferredWidth = sizeX;
                        parent.GetComponent<LayoutElement>().preferredHeight = sizeY;
                    }

                    sp = null;
                } else {
                    Debug.Log("読み込み失敗");
                    // The stamp variants report a failed load as a network error. The reply
                    // variants do nothing when a load fails.
                    PopupManager.instance.ShowNetWorkErrDialog();
                }
            });
        } else {
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    /// <summary>
    /// リプライ画像取得
    /// </summary>
    public void SetReplyImageData(string thumImageName, Api.ResRequest resR) {
        if (thumImageName != null) {
            Debug.Log("resR:" + resR);
            resR.GetReplyThumbImage(thumImageName, (isSuccess, sp) => {
                if (isSuccess) {
                    this.gameObject.GetComponent<Image>().sprite = sp;

                    var parent = this.gameObject.transform.parent.gameObject;

                    var parentMinWidth = parent.GetComponent<LayoutElement>().minWidth;

                    //XやYレベルだった---
                    var sizeX = sp.bounds.size.x * 100;
                    var sizeY = sp.bounds.size.y * 100;

                    //サイズを基準値にしたとき
                    if (sizeX > parentMinWidth) {
                        var resizeTimes = parentMinWidth / sizeX;
                        parent.GetComponent<LayoutElement>().preferredWidth = parentMinWidth;
                        parent.GetComponent<LayoutElement>().preferredHeight = sizeY * resizeTimes;
                    } else {
                        parent.GetComponent<LayoutElement>().preferredWidth = sizeX;
                        parent.GetComponent<LayoutElement>().preferredHeight = sizeY;
                    }

                    // The click handler is added only after a successful load, and never for names
                    // containing "error".
                    if (thumImageName.IndexOf("error") < 0) { 
                        this.gameObject.GetComponent<Button>().onClick.AddListener(() => {
                            // A null eventMasterId tells the image popup that this reply image is
                            // not from an event.
                            TalkPopupController.Instance.ShowReplyImagePopup(thumImageName, resR, null);
                        });
                    }
                }
            });
        } else {
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    /// <summary>
    /// イベントスタンプデータを取得する
    /// </summary>
    public void SetEventStampData(string thumImageName, string eventMasterId, Api.ResRequest resR) {
        if (thumImageName != null) {
            Debug.Log("resR:" + resR);
            // Same sizing flow as SetStampData, with eventMasterId also passed to the request.
            resR.GetEventStampImage(thumImageName, eventMasterId, (isSuccess, sp) => {
                if (isSuccess) {
                    this.gameObject.GetComponent<Image>().sprite = sp;

                    var parent = this.gameObject.transform.parent.gameObject;

                    var parentMinWidth = parent.GetComponent<LayoutElement>().minWidth;

                    //XやYレベルだった---
                    var sizeX = sp.bounds.size.x * 100;
                    var sizeY = sp.bounds.size.y * 100;

                    //サイズを基準値にしたとき
                    if (sizeX > parentMinWidth) {
                        var resizeTimes = parentMinWidth / sizeX;
                        parent.GetComponent<LayoutElement>().preferredWidth = parentMinWidth;
                        parent.GetComponent<LayoutElement>().preferredHeight = sizeY * resizeTimes;
                    } else {
                        parent.GetComponent<LayoutElement>().preferredWidth = sizeX;
                        parent.GetComponent<LayoutElement>().preferredHeight = sizeY;
                    }

                    sp = null;
                } else {
                    Debug.Log("読み込み失敗");
                    PopupManager.instance.ShowNetWorkErrDialog();
                }
            });
        } else {
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    /// <summary>
    /// イベントリプライ画像取得
    /// </summary>
    public void SetEventReplyImageData(string thumImageName, string eventMasterId, Api.ResRequest resR) {
        if (thumImageName != null) {
            Debug.Log("resR:" + resR);
            // Same flow as SetReplyImageData, with eventMasterId passed to the thumbnail request.
            resR.GetEventReplyThumbImage(thumImageName, eventMasterId, (isSuccess, sp) => {
                if (isSuccess) {
                    this.gameObject.GetComponent<Image>().sprite = sp;

                    var parent = this.gameObject.transform.parent.gameObject;

                    var parentMinWidth = parent.GetComponent<LayoutElement>().minWidth;

                    //XやYレベルだった---
                    var sizeX = sp.bounds.size.x * 100;
                    var sizeY = sp.bounds.size.y * 100;

                    //サイズを基準値にしたとき
                    if (sizeX > parentMinWidth) {
                        var resizeTimes = parentMinWidth / sizeX;
                        parent.GetComponent<LayoutElement>().preferredWidth = parentMinWidth;
                        parent.GetComponent<LayoutElement>().preferredHeight = sizeY * resizeTimes;
                    } else {
                        parent.GetComponent<LayoutElement>().preferredWidth = sizeX;
                        parent.GetComponent<LayoutElement>().preferredHeight = sizeY;
                    }

                    if (thumImageName.IndexOf("error") < 0) { 
                        this.gameObject.GetComponent<Button>().onClick.AddListener(() => {
                            // The event id is forwarded so the full-size popup receives the same
                            // eventMasterId as the thumbnail.
                            TalkPopupController.Instance.ShowReplyImagePopup(thumImageName, resR, eventMasterId);
                        });
                    }
                }
            });
        } else {
            PopupManager.instance.ShowNetWorkErrDialog();
        }
    }

    /// <summary>
    /// ノード作成終了を待つ
    /// </summary>
    IEnumerator ShowNode() {
        // Waits 0.01 seconds once and does nothing else.
        yield return new WaitForSeconds(0.01f);
    }
}
