/*
 * Recolors the profile background images to match the previously selected character. Start applies
 * the colors once, and Update polls the character id each frame, reapplying them only when the id
 * string changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProfileBgColorChanger : MonoBehaviour
{
    public string PreCharaId;

    public Image[] SimpleBg;
    public Image[] DiamondBg;

    public Color[] SimpleColorPaterns;
    public Color[] DiamondColorPaterns;

	// Use this for initialization
	void Start ()
	{
        PreCharaId = Me.instance.getPreCharaId();
        BranchByCharaId(PreCharaId);
    }
	
	// Update is called once per frame
	void Update ()
	{
		// String inequality compares values in C#, so recoloring happens only on a real id change,
		// not every frame.
		if(PreCharaId != Me.instance.getPreCharaId())
        {
            PreCharaId = Me.instance.getPreCharaId();
            BranchByCharaId(PreCharaId);
        }
	}

    private void BranchByCharaId(string charaId)
    {
        // Ids "1" to "5" select pattern index 0 to 4, so both color arrays need at least five
        // entries; any other id leaves the current colors.
        if (charaId.Equals("1"))
        {
            SetColor(SimpleColorPaterns[0], DiamondColorPaterns[0]);
        }
        else if (charaId.Equals("2"))
        {
            SetColor(SimpleColorPaterns[1], DiamondColorPaterns[1]);
        }
        else if (charaId.Equals("3"))
        {
            SetColor(SimpleColorPaterns[2], DiamondColorPaterns[2]);
        }
        else if (charaId.Equals("4"))
        {
            SetColor(SimpleColorPaterns[3], DiamondColorPaterns[3]);
        }
        else if (charaId.Equals("5"))
        {
            SetColor(SimpleColorPaterns[4], DiamondColorPaterns[4]);
        }
    }

    private void SetColor(Color Simple, Color Diamond)
    {
        for(int i = 0; i < SimpleBg.Length; i++)
        {
            SimpleBg[i].color = Simple;
        }
        for (int i = 0; i < DiamondBg.Length; i++)
        {
            DiamondBg[i].color = Diamond;
        }
    }
}
