/*
 * Shows exactly one of seven colour objects, chosen by a string code; Start applies the code from
 * Me.instance.getColor(), and SetColor can be called again later to switch it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FavColorArea : MonoBehaviour
{
    public GameObject Red;
    public GameObject Yellow;
    public GameObject Green;
    public GameObject Blue;
    public GameObject Pink;
    public GameObject White;
    public GameObject Black;

    // Use this for initialization
    void Start()
    {
        SetColor(Me.instance.getColor());
    }

    /// <summary>
    /// Hides all seven objects first so a previous choice never stays visible; a code outside "1"
    /// to "7", including null, leaves every object hidden.
    /// </summary>
    public void SetColor(string color)
    {
        Debug.Log("FavColorArea SetColor");
        //全部消す
        Red.SetActive(false);
        Yellow.SetActive(false);
        Green.SetActive(false);
        Blue.SetActive(false);
        Pink.SetActive(false);
        White.SetActive(false);
        Black.SetActive(false);

        //一つだけ表示
        switch (color)
        {
            case "1" :
                Red.SetActive(true);
                break;
            case "2":
                Yellow.SetActive(true);
                break;
            case "3":
                Green.SetActive(true);
                break;
            case "4":
                Blue.SetActive(true);
                break;
            case "5":
                Pink.SetActive(true);
                break;
            // Codes "6" and "7" map to Black and then White, which differs from the order the
            // fields are declared in.
            case "6":
                Black.SetActive(true);
                break;
            case "7":
                White.SetActive(true);
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
