/*
 * Holds a public flag that OnAnime sets and OffAnime clears, for other code to read.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaFadeFlag : MonoBehaviour
{   
    public bool isAnimation;

    //フェードインアニメーション中
    public void OnAnime()
    {
        isAnimation = true;
    }

    //フェードイン終了
    public void OffAnime()
    {
        isAnimation = false;
    }
}
