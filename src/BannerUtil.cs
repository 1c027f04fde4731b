/*
 * Fills a banner scroll view with one cloned item per banner. The banner list is cached in a
 * static field shared by every instance. Start requests the list only while that cache is null,
 * and later instances build from the cache straight away.
 */
using UnityEngine;
using Api;

public class BannerUtil : MonoBehaviour {
  public static TBanner[] banners;
  private ResRequest resRequest;
  private TBannerAPI bannerAPI;

  public GameObject ScrollContents;
  public GameObject BannerList;
  void Start () {
    resRequest = gameObject.AddComponent<ResRequest>();
    if(banners == null){
      bannerAPI = gameObject.AddComponent<TBannerAPI>();
      bannerAPI.RequestAll(Me.instance,new TBannerAPI.CallBackObjects((isSuccess,banners_)=>{
        // If the request fails, nothing is built and the cache stays null, so the next Start
        // requests the list again.
        if(isSuccess){
          banners = banners_;
          setBanner();
        }
        return;
      }));
    }else{
      setBanner();
    }
  }
  void setBanner(){

    gameObject.GetComponent<BannerScrollSnapSelector>().SetHorizontalPages(banners.Length);
    float contentsWidth = ScrollContents.GetComponent<RectTransform>().sizeDelta.x;

    // The content is widened to its current width times the banner count: content 300 wide with 3
    // banners becomes 900.
    float setContWidth = contentsWidth * banners.Length;
    ScrollContents.GetComponent<RectTransform>().sizeDelta = new Vector2(
      setContWidth,ScrollContents.GetComponent<RectTransform>().sizeDelta.y);

    for(int i = 0; i < banners.Length; i++){
      GameObject banner = Object.Instantiate(BannerList) as GameObject;
      banner.transform.SetParent(ScrollContents.transform);
      banner.GetComponent<RectTransform>().localScale = new Vector3(1f,1f,1f);
      int BannerIndex = i;
      banner.GetComponent<BannerNode>().SetData(BannerIndex,banners[i],resRequest);
    }
  }



}
