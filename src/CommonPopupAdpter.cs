/*
 * Exposes public methods that forward to the CommonPopupManager singleton to show or hide the
 * information popup.
 */
using UnityEngine;

public class CommonPopupAdpter : MonoBehaviour {

    public void viewInfomationPopup() {
        CommonPopupManager.instance.viewInformationPopup();
    }

    public void hiddenInfomationPopup() {
        CommonPopupManager.instance.hiddenInformationPopup();
    }

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
