using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of the news list; only stores its index.
/// </summary>
public class InfoList : MonoBehaviour
{
    private int index;
    public void setIndex(int index_)
    {
        this.index = index_;
    }

    public void tapped()
    {
    }

    public void setKidoku(bool isRead)
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
