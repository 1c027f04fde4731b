/*
 * Each time the object is enabled, sets its RectTransform anchored y to 0 while keeping x.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollPosInitializer : MonoBehaviour {

    void OnEnable()
    {
        
        Vector2 pos = this.gameObject.GetComponent<RectTransform>().anchoredPosition;
        
        
        this.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x, 0);
    }
}
