/*
 * Footer buttons that leave the event map: Home loads Mypage, and FreeTalk sets a flag and loads
 * Talk.
 */
using UnityEngine;

public class EventMapFooterController : MonoBehaviour {
    [SerializeField]
    private GameObject HomeBtn;
    [SerializeField]
    private GameObject FreeTalkBtn;

    public void OnClickHomeBtn() {
        AppUtil.LoadLevel ("Mypage");
    }

    public void OnClickFreeTalkBtn() {
        TalkController.FromEventMapToFreeTalk = true;
        AppUtil.LoadLevel ("Talk");
    }
}
