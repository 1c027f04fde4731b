// Stand-in for the HyphenationJpn component (Japanese line breaking for uGUI Text): nothing is drawn, so it only puts
// the text into the Text on its GameObject and gives it back.
using UnityEngine;
using UnityEngine.UI;

public class HyphenationJpn : MonoBehaviour
{
    public string doHyphenationJpn(string text)
    {
        Text label = GetComponent<Text>();
        if (label != null) label.text = text;
        return text;
    }
}
