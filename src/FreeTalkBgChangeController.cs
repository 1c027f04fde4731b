/*
 * Builds a scrollable picker of free-talk backgrounds from the character's items of kind "10",
 * previews the chosen one on Bg, recolours the Name and Time labels under FreeTalkScrollContents
 * to match it, and saves it through Chara.instance.ChangeFreetalkBg. Init runs on every enable: it
 * rebuilds the cells, puts the default cell first, and then adds one cell per shown item.
 * SelectedId is the shared state across all of this. It holds DEFAULT_SELECTED_ID for the default
 * background, an item id for an owned item, or null when an unowned item is picked. A null or
 * empty SelectedId makes saving and closing show a popup instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FreeTalkBgChangeController : MonoBehaviour {

    /// <summary>
    /// Kept non-empty on purpose, so choosing the default cell passes the empty-check in
    /// OnClickChange and is sent to ChangeFreetalkBg like any item id.
    /// </summary>
    private const string DEFAULT_SELECTED_ID = "none";

    /// <summary>
    /// Only the first controller to wake claims Instance; later ones leave it unchanged.
    /// </summary>
    public static FreeTalkBgChangeController Instance;

    public Image Bg;
    public GameObject ScrollContents;
    public GameObject Thumbnail;
    public Sprite DefaultBgThumb;
    public Sprite DefaultBg;

    public GameObject FreeTalkScrollContents;

    string SelectedId;

    /// <summary>
    /// ListItems holds every kind "10" item, hidden ones included. ListObjs holds only the cells
    /// actually created, with the default cell at index 0. Because the two indices do not line up,
    /// click handlers index ListItems by the captured loop index, never through ListObjs.
    /// </summary>
    private List<CharaItem> ListItems;
    private List<GameObject> ListObjs;

    Api.ResRequest                  resRequest;
    private CachingLoadAssetBundle  cachingLoadAssetBundle;
    private static PopupManager.PopupCallBack bek;
    
    void Awake()
    {
        if (Instance == null) {
            Instance = this;
        }
        resRequest = gameObject.AddComponent<Api.ResRequest>();
        cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
    }

    void OnEnable()
    {
        Init();
    }

    public void Init()
    {
        // Clearing old cells first keeps repeated enables from stacking duplicate thumbnails.
        foreach (Transform n in ScrollContents.transform)
        {
            Destroy(n.gameObject);
        }

        CharaItem[] items = Chara.instance.getCharaStatus().t_item;
        CharaItem item;
        ListItems = new List<CharaItem>();
        ListObjs = new List<GameObject>();

        for (int i = 0; i < items.Length; i++)
        {
            item = items[i];
            
            if (item.item_kind.Equals("10"))
            {
                ListItems.Add(item);
                // Only the first item flagged as set is taken. SelectedId survives between
                // enables, so a later Init keeps the earlier choice and skips this SetBg.
                if (item.is_set.Equals("1") && SelectedId == null)
                {
                    SelectedId = item.item_id;
                    SetBg(item.file_name);
                } 
            }
        }

        // The default cell must come first because its null check on SelectedId depends on the
        // loop above having run. SetScrollView then appends the item cells after it.
        SetDefaultThumb();
        SetScrollView();
    }

    private void SetDefaultThumb()
    {
        GameObject Cell = GameObject.Instantiate(Thumbnail) as GameObject;
        ListObjs.Add(Cell);
        Cell.transform.SetParent(ScrollContents.transform);
        Cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

        //defaultThumb
        if (EventManager.Instance.IsOpen())
        {
            SetThumbnail(Cell.GetComponent<Image>(), EventManager.Instance.OpenEventData.event_master_id);
        }
        else
        {
            Cell.GetComponent<Image>().sprite = DefaultBgThumb;
        }

        Cell.GetComponent<Button>().onClick.AddListener(() => {
            SoundEffectPlayer.Instance.PlayOk();
            SelectDefault(Cell);
        });

        // If no item was flagged as set, the default cell becomes the selection, so SelectedId
        // ends as "none" instead of null.
        if (SelectedId == null)
        {
            SelectDefault(Cell);
        }
    }

    private void SetScrollView()
    {
        for (int i = 0; i < ListItems.Count; i++)
        {
            CharaItem item = ListItems [i];
            // Items with is_show other than "1" get no cell but stay in ListItems, which is why
            // ListItems and ListObjs counts differ.
            if (item.is_show.Equals("1"))
            {
                GameObject Cell = GameObject.Instantiate(Thumbnail) as GameObject;
                ListObjs.Add(Cell);
                Cell.transform.SetParent(ScrollContents.transform);
                Cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

                SetThumbnail(Cell.GetComponent<Image>(), item.file_name);

                if (item.is_set.Equals("1")) {
                    Cell.transform.Find("Set").gameObject.SetActive(true);
                }

                //未所持は、半透明表示
                if (item.has_get.Equals("0")) {
                    Cell.GetComponent<Image>().color = new Color(1, 1, 1, 0.3f);
                }

                // A fresh copy is needed because the for-loop variable is shared across
                // iterations. Without it, every handler would read i after the loop ends, which
                // equals ListItems.Count.
                int index = i;
                Cell.GetComponent<Button>().onClick.AddListener(() => {
                    SoundEffectPlayer.Instance.PlayOk();
                    SelectItem(ListItems[index], Cell);
                 });
            }
        }
    }

    private void SelectDefault(GameObject cell)
    {
        for (int i = 0; i < ListObjs.Count; i++)
        {
            ListObjs[i].transform.Find("Set").gameObject.SetActive(false);
        }
        cell.transform.Find("Set").gameObject.SetActive(true);
        SelectedId = DEFAULT_SELECTED_ID;
        
        //defaultBG背景
        if (EventManager.Instance.IsOpen())
        {
            SetBg(EventManager.Instance.OpenEventData.event_master_id);
        }
        else
        {
            Bg.sprite = DefaultBg;
        }

        //文字色切り替え
        CharColorSettingDefault();
    }

    private void SelectItem(CharaItem itemData, GameObject cell)
    {
        for (int i = 0; i < ListObjs.Count; i++)
        {
            ListObjs[i].transform.Find("Set").gameObject.SetActive(false);
        }
        cell.transform.Find("Set").gameObject.SetActive(true);
        // Unowned items still preview their background and text colour, but SelectedId becomes
        // null, so saving or closing shows the popup.
        if (itemData.has_get.Equals("1")) {
            SelectedId = itemData.item_id;
        } else {
            SelectedId = null;
        }

        SetBg(itemData.file_name);

        CharColorSetting(itemData.effect_kind);
    }

    private void SetBg(string fileName)
    {
        // The load is skipped for an empty name or when the current sprite already carries that
        // name. This avoids refetching the image already on screen.
        if (StringUtil.isNotNullOrNotEmpty(fileName) && !Bg.sprite.name.Equals(fileName))
        {
            cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/item/background/freetalk/assetbundle/" + fileName, fileName ,4, (isSuccess, bundle) =>
            {
                // The load completes later through this callback. On failure Bg keeps its previous
                // sprite.
                if (isSuccess) {
                    Bg.sprite = bundle.LoadAsset<Sprite>(fileName);
                }
                bundle = null;
            });
        }
    }

    private void SetThumbnail(Image img, string fileName) {
        // The name gets ".png" appended. On failure the cell keeps the sprite it was instantiated
        // with.
        resRequest.GetFreetalkBgThumbImage(fileName + ".png", (isResRSuccess, sp) => {
            if (isResRSuccess)
            {
                img.sprite = sp;
            }
            sp = null;
        });
    }
    
    public void OnClickChange()
    {
        if(StringUtil.isNotNullOrNotEmpty(SelectedId) == false)
        {
            NoWallPaperPopup();
            return;
        }
        Chara.instance.ChangeFreetalkBg(SelectedId);
    }

    public void ShowAndHide() {

        // Tutorial progress is parsed as an integer and must be at least 4; below that the call
        // does nothing at all.
        if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
        {
            this.gameObject.SetActive(true);
            SoundEffectPlayer.Instance.PlayOk();

            Animator anime = GetComponent<Animator>();
            // When the panel is showing, closing it requires a selection. Otherwise the popup
            // appears and the panel stays open.
            if (anime.GetBool("isShow"))
            {
                //表示して壁紙を設定していない場合
                if (StringUtil.isNotNullOrNotEmpty(SelectedId) == false)
                {
                    NoWallPaperPopup();
                    return;
                }
                SoundEffectPlayer.Instance.PlaySlide();
                anime.SetBool("isShow", false);
            }
            else
            {
                SoundEffectPlayer.Instance.PlaySlide();
                anime.SetBool("isShow", true);
            }
        }
    }

    /// <summary>
    /// An effectKind of "0" gives grey labels, and any other value gives white. Every descendant of
    /// FreeTalkScrollContents named Name or Time is checked.
    /// </summary>
    private void CharColorSetting(string effectKind)
    {
        Color grey = new Color(0.4f, 0.4f, 0.4f, 1);
        Color white = new Color(1, 1, 1, 1);

        List<GameObject> a = GetAllChildObjects.GetAll(FreeTalkScrollContents);

        for (int i = 0; i < a.Count; i++)
        {
            if (a[i].name == "Name" || a[i].name == "Time")
            {
                if (effectKind == "0")
                {
                    if (a[i].GetComponent<Text>() != null)
                    {
                        a[i].GetComponent<Text>().color = grey;
                    }
                }
                else
                {
                    if (a[i].GetComponent<Text>() != null)
                    {
                        a[i].GetComponent<Text>().color = white;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Event open gives white and no event gives grey, matching the event or plain default
    /// background set in SelectDefault.
    /// </summary>
    private void CharColorSettingDefault()
    {
        Color grey = new Color(0.4f, 0.4f, 0.4f, 1);
        Color white = new Color(1, 1, 1, 1);

        List<GameObject> a = GetAllChildObjects.GetAll(FreeTalkScrollContents);

        for (int i = 0; i < a.Count; i++)
        {
            if (a[i].name == "Name" || a[i].name == "Time")
            {
                if (EventManager.Instance.IsOpen())
                {
                    if (a[i].GetComponent<Text>() != null)
                    {
                        a[i].GetComponent<Text>().color = white;
                    }
                }
                else
                {
                    if (a[i].GetComponent<Text>() != null)
                    {
                        a[i].GetComponent<Text>().color = grey;
                    }
                }
            }
        }
    }

    private void NoWallPaperPopup()
    {
        // Confirming sets the gacha flag before loading the Mypage scene; cancelling does nothing.
        PopupManager.instance.ShowSelect("壁紙の設定", "期間限定ガチャで配信中！今すぐGETしよう！", (isSuccess) =>
        {
            if(isSuccess)
            {
                MypageActiveController.toShowGacha = true;
                AppUtil.LoadLevel("Mypage");
            }
        });
    }
}
