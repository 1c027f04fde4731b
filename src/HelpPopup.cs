/*
 * Lists help topics fetched from the server as buttons, and fills a detail popup when one of them
 * is tapped.
 */
using UnityEngine.UI;
using Api;
using UnityEngine;

public class HelpPopup : MonoBehaviour {

    public GameObject ScrollContents, HelpList, HelpDetailPopup;
    public Text HelpTitle, HelpContent;

    THelpContentAPI tHelpContentAPI;
    THelpContent[] tHelpContents;
    void Awake()
    {
        tHelpContentAPI = gameObject.AddComponent<THelpContentAPI>();
    }

    /// <summary>
    /// The list is cleared and downloaded again on every enable; on failure the old rows are
    /// already gone, and a network error dialog is shown.
    /// </summary>
    void OnEnable()
    {
        //毎回データ落とす
        RemoveScroll();
        tHelpContentAPI.RequestAll(Me.instance, delegate (bool isSuccess, THelpContent[] tHelpContents_) {

            if (isSuccess)
            {
                tHelpContents = tHelpContents_;
                Debug.Log("OKK");
                SetScrollView();
            }
            else
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
    }

    void RemoveScroll()
    {
        foreach (Transform item in ScrollContents.transform)
        {
            Destroy(item.gameObject);
        }
    }

    void SetScrollView()
    {
        for (int i = 0; i < tHelpContents.Length; i++)
        {
            GameObject HelpListClone = Instantiate(HelpList) as GameObject;
            HelpListClone.transform.SetParent(ScrollContents.transform);
            HelpListClone.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

            HelpListClone.transform.FindChild("Title").GetComponent<Text>().text = tHelpContents[i].content_title;

            // Copying i into a local for each iteration lets each click handler keep its own row;
            // capturing i directly would give every button the final loop value.
            var index = i;
            HelpListClone.transform.GetComponent<Button>().onClick.AddListener(() =>
            {
                ShowDetail(index);
            });
        }
    }

    /// <summary>
    /// Relies on tHelpContents still holding the array the rows were built from.
    /// </summary>
    void ShowDetail(int index)
    {
        CommonPopupManager.instance.viewHelpDetailPopup();
        HelpTitle.text = tHelpContents[index].content_title;
        HelpContent.text = tHelpContents[index].content_body;
    }
}
