using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ColorButton : MonoBehaviour {
    public GameObject Check;
    public string color;

    public ColorButton() { }

    /// <summary>
    /// Shows or hides the check mark; Check must be assigned before this is called.
    /// </summary>
    public void SetCheck( bool IsSelect )
    {
        if( IsSelect )
        {
            Check.SetActive( true );
        }
        else
        {
            Check.SetActive( false );
        }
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
