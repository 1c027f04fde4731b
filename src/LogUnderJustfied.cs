/*
 * Once enabled, waits briefly, then compares this object's RectTransform height with ScrollView's
 * and, when taller, moves it up by the difference.
 */
using UnityEngine;

public class LogUnderJustfied : MonoBehaviour
{
    public RectTransform ScrollView;

    void OnEnable()
    {
        StartCoroutine(UnderJustfied());
    }

    private System.Collections.IEnumerator UnderJustfied()
    {
        //ログ出力を待つ
        yield return new WaitForSeconds(0.01f);

        var t_height = GetComponent<RectTransform>().sizeDelta.y;
        var s_height = ScrollView.GetComponent<RectTransform>().sizeDelta.y;

        Debug.Log("スクロールエリアの高さ：" + s_height);
        Debug.Log("テキストエリアの高さ：" + t_height);
        
        //テキストエリアの方が大きかったら
        if (t_height > s_height)
        {
            Debug.Log("ログの位置を調整");
            Debug.Log(t_height-s_height);

            // E.g. heights 500 and 300 give anchoredPosition (0, 200); x is always reset to 0.
            GetComponent<RectTransform>().anchoredPosition = new Vector2(0,t_height - s_height);

        }

    }
}
