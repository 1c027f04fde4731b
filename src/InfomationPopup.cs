/*
 * Each time it is enabled, this shows a loading layer, clears old rows and requests all news for
 * Me.instance. On success it stores the array and builds one InfoList row per item, then hides the
 * loading layer and calls the manager's popup callback. On failure it shows a network error
 * dialog. ShowDetail indexes the stored array, so it needs a successful request first.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using Api;

public class InfomationPopup : MonoBehaviour {
    public GameObject ScrollContents;
    public GameObject InfoList;
    public GameObject InfomationDetailPopup;
    public Text InfomationDetailPopupTitle;
    public Text InfomationDetailPopupBody;
    public Text InfomationDetailPopupEntryDate;

    TNewsAPI tNewsAPI;
    TNews[] news;

    void Awake() {
        // Added once here, so every later OnEnable reuses the same API component.
        tNewsAPI = gameObject.AddComponent<TNewsAPI>();
    }

    void OnEnable() {
        FindObjectOfType<MainController>().viewLoadingLayer03();

        RemoveScroll();
        tNewsAPI.RequestAll(Me.instance, (isSuccess, news_) => {
            if(isSuccess) {
                news = news_;

                SetScrollView();
                SetLastNewsId();
                    
            } else {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    void RemoveScroll() {
        foreach (Transform n in ScrollContents.transform) {
            Destroy(n.gameObject);
        }
    }

    void SetLastNewsId() {
    }

    void SetScrollView() {
        for(int i = 0; i < news.Length; i++) {
            GameObject obj = Instantiate(InfoList) as GameObject;
            obj.transform.SetParent(ScrollContents.transform);
            // Resets scale after SetParent, which keeps world scale by default and so can change
            // the row's local scale.
            obj.GetComponent<RectTransform>().localScale = new Vector3(1.0f,1.0f,1.0f);
            obj.transform.FindChild("Title").GetComponent<Text>().text = news[i].title;
            obj.transform.FindChild("Date").GetComponent<Text>().text = news[i].entry_date;

            int count = i;

            obj.GetComponent<InfoList>().setIndex(count);
        }
        FindObjectOfType<MainController>().hiddenLoadingLayer03();
        CommonPopupManager.instance.viewInfomationPopupCallBack();
    }

    public void ShowDetail(int index) {
        CommonPopupManager.instance.viewInfomationDetailPopup();
        InfomationDetailPopupTitle.text = news[index].title;
        InfomationDetailPopupBody.text = news[index].body;
        InfomationDetailPopupEntryDate.text = news[index].entry_date; 

        // Reports this news id as read with a null callback, so no code here handles the reply.
        tNewsAPI.RequestReaded(Me.instance, news[index].news_id, null);
    }

}
