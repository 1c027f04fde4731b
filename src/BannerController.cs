/*
 * Requests the banner list through TMypageBannerAPI and builds one clickable image per banner
 * under ScrollContents. OnEnable fetches once, and Reload clears old children before fetching
 * again. Both end in SetBanner, which clones the BannerList prefab, has SetData load each image
 * and wires a click handler. SetBanners records that a build ran, so later re-enables skip the
 * request.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Api;

public class BannerController : MonoBehaviour
{
    public GameObject ScrollContents;
    public GameObject BannerList;

    ResRequest resRequest;
    TMypageBannerAPI MBannerAPI;
    TMypageBanner[] banners;
    bool SetBanners;

    void Awake()
    {
        // Awake runs before OnEnable, so MBannerAPI already exists when the first request is made.
        resRequest = gameObject.AddComponent<ResRequest>();
        MBannerAPI = gameObject.AddComponent<TMypageBannerAPI>();
    }

    void OnEnable()
    {
        //バナー他起動したとき
        if (!SetBanners)
        {
            // On failure SetBanners stays false, so the next enable retries after the error
            // dialog.
            MBannerAPI.RequestAll((isSuccess, banners_) => {
                if (isSuccess)
                {
                    banners = banners_;
                    Debug.Log("banners:" + banners.Length);
                    SetBanner();
                }
                else
                {
                    PopupManager.instance.ShowNetWorkErrDialog();
                }
            });
        }
    }

    void RemoveScrollContents(){
        // Destroy takes effect at the end of the frame, so the old children still exist for the
        // rest of this frame.
        foreach (Transform child in ScrollContents.transform) {
            Destroy(child.gameObject);
        }
    }

    public void Reload()
    {
        RemoveScrollContents();


        // Unlike OnEnable, this ignores SetBanners and shows no dialog on failure, which leaves
        // the scroll area empty.
        MBannerAPI.RequestAll((isSuccess, banners_) => {
            if (isSuccess)
            {
                banners = banners_;
                Debug.Log("banners:" + banners.Length);
                SetBanner();
            }
        });
    }



    /// <summary>
    /// With an empty array no buttons are made and the page count keeps its old value, yet
    /// SetBanners is still set.
    /// </summary>
    void SetBanner()
    {

        if (banners.Length > 0)
        {
            // One snap page per banner, set on the first ScrollSnapSelector2 found in the scene.
            FindObjectOfType<ScrollSnapSelector2>().verticalPages = banners.Length;
            for (int i = 0; i < banners.Length; i++)
            {
                var _banner = Instantiate(BannerList);
                _banner.transform.SetParent(ScrollContents.transform);
                // SetParent keeps world scale by default, which changes local scale under a scaled
                // parent, so local scale is reset to one.
                _banner.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                // A C# for loop shares one i across iterations, so listeners that captured i would
                // all read banners[3] after a three-banner loop. This copy is made fresh for each
                // iteration.
                int index = i;
                SetData(_banner.GetComponent<Image>(), banners[i]);
                _banner.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // link_kind "1" opens a URL, "2" loads the scene named by method, and "3"
                    // opens a screen chosen by method. Any other value does nothing.
                    if (banners[index].link_kind.Equals("1"))
                    {

                        string url = banners[index].url_android;
                        // A "?" after the first character means a query already exists. "page?a=1"
                        // gets "&uuid=" appended, while "page" gets "?uuid=".
                        if(url.IndexOf("?") > 0){
                            url = url + "&uuid=" + Me.instance.getUuId();
                        }else{
                            url = url + "?uuid=" + Me.instance.getUuId();
                        }
                        Debug.Log(url);
                        Application.OpenURL(url);
                    }
                    else if (banners[index].link_kind.Equals("2"))
                    {
                        AppUtil.LoadLevel(banners[index].method);
                    }
                    else if (banners[index].link_kind.Equals("3"))
                    {
                        if (banners[index].method.Equals("Gacha"))
                        {
                            FooterController.instance.activeGacha();

                        }
                        else if (banners[index].method.Equals("Story"))
                        {
                            FooterController.instance.activeCharaStory();

                        }
                        else if (banners[index].method.Equals("Profile"))
                        {
                            FooterController.instance.activeCharaProfile();

                        }
                        else if (banners[index].method.Equals("Album"))
                        {
                            FooterController.instance.activeCharaAlbum();

                        }
                        else if (banners[index].method.Equals("Change"))
                        {
                            FooterController.instance.activeMypageChange();

                        }
                        else if (banners[index].method.Equals("ShopCoin"))
                        {
                            CommonPopupManager.instance.viewShopCoinPopup();
                        }
                        else if (banners[index].method.Equals("ShopCandy"))
                        {
                            CommonPopupManager.instance.viewShopCandyPopup();
                        }
                        else if (banners[index].method.Equals("ShopTicket"))
                        {
                            CommonPopupManager.instance.viewShopTicketPopup();
                        }
                        else if (banners[index].method.Equals("BeginnerMission"))
                        {
                            MypagePopupController.instance.ShowBeginnerMission();
                        }
                        else if(banners[index].method.Equals("ShopSpecial")){
                            CommonMenuPopupAdapter.instance.ShowSpecialSalePopup();
                        }
                        else if (banners[index].method.Equals("Event"))
                        {
                            // An open event loads EventMap or Talk depending on its type, and sets
                            // TalkController.fromEventBanner before Talk. A closed event shows an
                            // alert with an empty callback.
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
                });
            }
        }
        SetBanners = true;
    }


    /// <summary>
    /// Requests file_name plus ".png". On success it hides the MiniLoading child and sets the
    /// sprite; on failure the loading child stays shown.
    /// </summary>
    public void SetData(Image bannerImg, TMypageBanner banner)
    {
        
        var file_name = banner.file_name + ".png";
        if (file_name != null)
        {
			resRequest.GetMypageBannerImage(file_name, (isSuccess, sp) =>
			{
                if (isSuccess)
                {
                    bannerImg.transform.FindChild("MiniLoading").gameObject.SetActive(false);
                    bannerImg.sprite = sp;
                    sp = null;                
				}

            });
        }

    }
}
