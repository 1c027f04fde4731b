/*
 * Tracks the selected color and shows it in a swatch list by checking the matching ColorButton and
 * unchecking the rest; Start seeds it from getColor, and the edit tap forwards the held color to
 * ProfileSettingPopup.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System;
public class FavColorPopup : MonoBehaviour {

	public GameObject[] Colors;

	public string color = string.Empty;
	
	public FavColorPopup() {}

	public void tappedColorEdit()
	{
		Debug.Log( "tappedColorEdit" );
		FindObjectOfType<ProfileSettingPopup>().tappedColorEdit( color );
	}

	public void SetColor( string color_ )
	{
		this.color = color_;
		// The match is exact and case-sensitive; if no button's color equals it, every check is
		// cleared.
		for( int i = 0; i < this.Colors.Length; i++ )
		{
			// Each Colors entry needs a ColorButton component; otherwise GetComponent returns null
			// and this line throws.
			if( this.Colors[i].GetComponent<ColorButton>().color.Equals( this.color ) )
			{
				this.Colors[i].GetComponent<ColorButton>().SetCheck( true );
			}
			else
			{
				this.Colors[i].GetComponent<ColorButton>().SetCheck( false );
			}

		}
	}


	
	// Use this for initialization
	void Start () {
		SetColor( Me.instance.getColor() );
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
