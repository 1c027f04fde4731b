/*
 * Shows a list of news items, downloaded again on each enable, and a detail view that also reports
 * the item as read. FromWebView switches off the loading view and the completion callback for a
 * single load, and it is reset to false after each request, whether it succeeds or fails.
 */
using UnityEngine.UI;
using Api;
using UnityEngine;

public class InformationPopup : MonoBehaviour {

    public GameObject ScrollContents, InfoList, InfomationDetailPopup;
    public Text InfomationDetailPopupTitle, InfomationDetailPopupBody, InfomationDetailPopupEntryDate;
    public bool FromWebView = false;
    TNewsAPI tNewsAPI;
    TNews[] news;

    void Awake()
    {
        tNewsAPI = gameObject.AddComponent<TNewsAPI>();
    }

    /// <summary>
    /// On a failed request the loading view shown here is hidden as well.
    /// </summary>
    void OnEnable()
    {
        if (!FromWebView)
        {
            LoadingManager.Instance.ViewLoadingProcess();
        }
        //毎回データ落とす
        RemoveScroll();

        tNewsAPI.RequestAll(Me.instance, delegate (bool isSuccess, TNews[] news_) {

            if (isSuccess)
            {
                news = news_;

                SetScrollView();
            }
            else
            {
                if (!FromWebView) LoadingManager.Instance.HiddenLoadingProcess();
                FromWebView = false;
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    void RemoveScroll()
    {
        // Destroy takes effect at the end of the frame, so the old rows still exist briefly while
        // the new ones are being added.
        foreach (Transform item in ScrollContents.transform)
        {
            Destroy(item.gameObject);
        }
    }

    void SetScrollView()
    {
        for (int i = 0; i < news.Length; i++)
        {
            GameObject InfoListClone = Instantiate(InfoList) as GameObject;
            InfoListClone.transform.SetParent(ScrollContents.transform);
            InfoListClone.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

            InfoListClone.transform.FindChild("Title").GetComponent<Text>().text = news[i].title;
            InfoListClone.transform.FindChild("Date").GetComponent<Text>().text = news[i].entry_date;

            var index = i;
            // The row also receives its index through InfoList.setIndex, alongside the copy
            // captured by the click listener.
            InfoListClone.GetComponent<InfoList>().setIndex(index);

            InfoListClone.transform.GetComponent<Button>().onClick.AddListener(() =>
            {
                ShowDetail(index);
            });
        }
        // Only a load not started from the web view hides the loading view it showed and tells
        // CommonPopupManager that the list is ready.
        if (!FromWebView)
        {
            LoadingManager.Instance.HiddenLoadingProcess();
            CommonPopupManager.instance.viewInformationPopupCallBack();
        }
        else
        {
            FromWebView = false;
        }
    }

    public void ShowDetail(int index)
    {
        CommonPopupManager.instance.viewInformationDetailPopup();
        InfomationDetailPopupTitle.text = news[index].title;
        InfomationDetailPopupBody.text = news[index].body;
        InfomationDetailPopupEntryDate.text = news[index].entry_date;

        // The read report is sent with a null callback, so the detail view is shown without
        // waiting for its result.
        tNewsAPI.RequestReaded(Me.instance, news[index].news_id, null);
    }
}
