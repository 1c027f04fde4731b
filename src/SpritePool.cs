/*
 * Holds sprites for a chat UI as a scene singleton. Profile images are appended at runtime and
 * looked up by name, and a single sprite can be shown by cloning the ImageObj template under this
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;


public class SpritePool : MonoBehaviour {
    

    public static SpritePool Instance;

    // 文字画像を使う順番に設定する
    public List<Sprite> PreLoadSprites;

    // プロフィール画像
    public List<Sprite> ProfileSp;


    public Sprite[]        Sp1,Sp2,Sp3,Sp4,Sp5,Sp6,Sp7,Sp8,Sp9,Sp10;
    public Sprite[]        Sp11,Sp12,Sp13,Sp14,Sp15,Sp16,Sp17,Sp18,Sp19,Sp20;
    // guiDisplayの時に最初にInstantiateされるgameobject。spを直接入れるのはだめ。
    public GameObject       ImageObj;


    // Use this for initialization
    void Awake () {
        if (Instance == null)
        {
            Instance = this;
            // Replaces any list set in the inspector with an empty one, so profile images only
            // come from AddProfileSp.
            ProfileSp = new List<Sprite>();
            
        }
    }

    void Start () {
        PreloadGUI();
	}

    public void AddProfileSp(Sprite sp)
    {
        ProfileSp.Add(sp);
    }

    /// <summary>
    /// Returns null for an empty list. When no name matches, number stays 0 and the first sprite is
    /// returned.
    /// </summary>
    public Sprite GetProfileSp(string fileName)
    {
        int number = 0;
        if (ProfileSp.Count > 0)
        {
            for (int i = 0; i < ProfileSp.Count; ++i)
            {
                if (ProfileSp[i].name.Equals(fileName))
                {
                    number = i;
                    break;
                }
            }
        }
        else
        {
            return null;
        }
        return ProfileSp[number];
    }

    private void PreloadGUI()
    {
    }
    
    public void AddSprite(Sprite sp) {

    }

    /// <summary>
    /// ImageObj needs an Image component.
    /// </summary>
    public void InstantiateSp(Sprite sp)
    {
        // guiDisplayで使うオブジェクトを設定する
        GameObject samFrame = Instantiate(ImageObj);
        samFrame.GetComponent<Image>().sprite = sp;
        samFrame.transform.SetParent(gameObject.transform);
    }
}
