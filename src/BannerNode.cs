/*
 * Shows one banner image and acts on taps. SetData stores the banner record and requests its image
 * through the given ResRequest, hiding MiniLoading once the sprite arrives. tapped branches on
 * link_kind the same way as BannerController's click handler. For link_kind "3" it also plays two
 * sounds and, except for Event, calls hiddenInformationPopup or hiddenInformationPopupExpectBg
 * before opening the target.
 */
using Api;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class BannerNode : MonoBehaviour {
    public GameObject BannerImage;
    public GameObject MiniLoading;

    TBanner banner;
    TBanner[] banners;

    /// <summary>
    /// Must run before tapped, because tapped reads the banner stored here and would throw on a
    /// null banner.
    /// </summary>
    public void SetData(int index,TBanner banner_,ResRequest resR){
        banner = banner_;
        var file_name = banner.file_name + ".png";
        if (file_name != null)
        {
            // The image is requested as file_name plus ".png". A failed load only logs, leaving
            // MiniLoading visible and no sprite set.
            resR.GetBannerImage(file_name, (isSuccess, sp) =>
            {
                if (isSuccess)
                {
                    MiniLoading.SetActive(false);
                    BannerImage.GetComponent<Image>().sprite = sp;
                    StartCoroutine(ShowNode());
                    sp = null;
                }
                else
                {
                    Debug.Log("読み込み失敗");
                    ErrProgress();
                }
            });
        }
        else
        {
            ErrProgress();
        }
    }

    IEnumerator ShowNode()
    {
        yield return new WaitForSeconds(0.01f);
    }

    /// <summary>
    /// Matches the string link_kind exactly. Any value other than "1", "2" or "3" makes the tap do
    /// nothing, and an unknown method under "3" still plays both sounds.
    /// </summary>
    public void tapped()
    {
        if (banner.link_kind.Equals("1"))
        {

            string url = banner.url_android;
            // IndexOf > 0 means a "?" past the first character. "page?a=1" becomes
            // "page?a=1&uuid=<id>", while "page", or a URL starting with "?", gets "?uuid=<id>".
            if (url.IndexOf("?") > 0)
            {
                url = url + "&uuid=" + Me.instance.getUuId();
            }
            else
            {
                url = url + "?uuid=" + Me.instance.getUuId();
            }
            Debug.Log(url);
            Application.OpenURL(url);
        }
        else if (banner.link_kind.Equals("2"))
        {
            // Link kind "2" passes method straight to AppUtil.LoadLevel as the target name.
            AppUtil.LoadLevel(banner.method);
        }
        else if (banner.link_kind.Equals("3"))
        {
            SoundEffectPlayer.Instance.PlayOk();
            SoundEffectPlayer.Instance.PlayPopupClose();
            if (banner.method.Equals("Gacha"))
            {
                // Gacha, Story, Profile, Album, Change and ShopSpecial call
                // hiddenInformationPopup. ShopCoin, ShopCandy, ShopTicket and BeginnerMission call
                // hiddenInformationPopupExpectBg, and Event calls neither.
                CommonPopupManager.instance.hiddenInformationPopup();
                FooterController.instance.activeGacha();
            }
            else if (banner.method.Equals("Story"))
            {
                CommonPopupManager.instance.hiddenInformationPopup();
                FooterController.instance.activeCharaStory();

            }
            else if (banner.method.Equals("Profile"))
            {
                CommonPopupManager.instance.hiddenInformationPopup();
                FooterController.instance.activeCharaProfile();

            }
            else if (banner.method.Equals("Album"))
            {
                CommonPopupManager.instance.hiddenInformationPopup();
                FooterController.instance.activeCharaAlbum();

            }
            else if (banner.method.Equals("Change"))
            {
                CommonPopupManager.instance.hiddenInformationPopup();
                FooterController.instance.activeMypageChange();

            }
            else if (banner.method.Equals("ShopCoin"))
            {
                CommonPopupManager.instance.hiddenInformationPopupExpectBg();
                CommonPopupManager.instance.viewShopCoinPopup();
            }
            else if (banner.method.Equals("ShopCandy"))
            {
                CommonPopupManager.instance.hiddenInformationPopupExpectBg();
                CommonPopupManager.instance.viewShopCandyPopup();
            }
            else if (banner.method.Equals("ShopTicket"))
            {
                CommonPopupManager.instance.hiddenInformationPopupExpectBg();
                CommonPopupManager.instance.viewShopTicketPopup();
            }
            else if (banner.method.Equals("BeginnerMission"))
            {
                CommonPopupManager.instance.hiddenInformationPopupExpectBg();
                MypagePopupController.instance.ShowBeginnerMission();
            }
            else if (banner.method.Equals("ShopSpecial"))
            {
                CommonPopupManager.instance.hiddenInformationPopup();
                CommonMenuPopupAdapter.instance.ShowSpecialSalePopup();
            }
            else if (banner.method.Equals("Event"))
            {
                // Only an open event acts. Map events load EventMap, talk events set
                // TalkController.fromEventBanner and then load Talk, and any other type does
                // nothing. A closed event raises an alert.
                if (EventManager.Instance.IsOpen())
                {
                    if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
                    {
                        AppUtil.LoadLevel("EventMap");
                    }
                    else if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
                    {
                        TalkController.fromEventBanner = true;
                        AppUtil.LoadLevel("Talk");
                    }
                }
                else
                {
                    PopupManager.instance.ShowAlert(string.Empty, "イベントは終了しました。", "閉じる", (isSuccess) =>
                      {

                      });
                }
            }
        }
    }

    static PopupManager.PopupCallBack closeCallback;
    void ErrProgress(){

    }
}
