/*
 * Builds the closet screen for the current character. ChangeSetting splits the character's item
 * list into voice and outfit arrays, rebuilds both scroll lists from prefabs and starts a
 * coroutine that downloads bundles one after another. Tapping a cell toggles that item's is_set
 * flag and keeps SelectVoiceItemData/SelectVoiceObjs and SelectAvatarItemData/SelectAvatarObj in
 * step with it, so at most three voices and one outfit stay selected. The flags live on the same
 * CharaItem objects held in Chara.instance.Status. OnClickDecideBtn joins the selected ids into
 * one comma-separated string and passes it to Chara.ChangeCharaItem.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChangeController : MonoBehaviour
{
    private const int MAX_SELECT_VOICE_CNT = 3;

    public Button VoiceBtn;
    public Button ClosetBtn;
    public GameObject VoiceScroll;
    public GameObject ClosetScroll;
    public GameObject VoiceScrollContents;
    public GameObject ClosetScrollContents;
    public GameObject VoiceList;
    public GameObject ClosetList;
    public Text VoiceText;
    public Sprite VoiceBtnOnSp, VoiceBtnOffSp;
    public Sprite ClosetBtnOnSp, ClosetBtnOffSp;
    public Sprite VoiceOnSp, VoiceOffSp, VoiceLockSp;
    public Sprite VoiceOnIconSp, VoiceOffIconSp, VoiceLockIconSp;
    /// <summary>
    /// Set voices, oldest first; entry i here always belongs with the cell at entry i of
    /// SelectVoiceObjs, because both lists are added to and removed from together.
    /// </summary>
    private List<CharaItem> SelectVoiceItemData;
    private List<GameObject> SelectVoiceObjs;
    /// <summary>
    /// The single set outfit, or null; OnClickDecideBtn refuses to send anything while this is
    /// null.
    /// </summary>
    private CharaItem SelectAvatarItemData;
    private GameObject SelectAvatarObj;
    /// <summary>
    /// Same array as the character's status entry, so items reached through it share their objects
    /// with Chara.instance.
    /// </summary>
    private CharaItem[] items;
    private CharaItem[] voiceItems;
    private CharaItem[] closetItems;
    /// <summary>
    /// Bundle names for DownloadUsersAvatarImgs: AddListEyes adds the naked file, then the
    /// coroutine appends the owned outfits.
    /// </summary>
    private List<string> DLFileList;
    private Api.ResRequest resRequest;
    private CachingLoadAssetBundle cachingLoadAssetBundle;

    void Awake()
    {
        // Added in Awake, which runs before OnEnable, so ChangeSetting can use both components on
        // the first enable.
        resRequest = gameObject.AddComponent<Api.ResRequest>();
        cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
        DLFileList = new List<string>();
    }
    void OnEnable()
    {
        FabricUtil.OnContentView("Closet");
        ChangeSetting();
    }

    void OnDisable()
    {
        // On leaving the closet, the my-page voice list is refreshed if that screen exists, and
        // any preview voice from PlayVoice is stopped.
        if (FindObjectOfType<MypageVoiceController>() != null)
        {
            FindObjectOfType<MypageVoiceController>().UpdateVoiceList();
        }

        VoicePlayer.instance.StopVoice();
    }

    public void ChangeSetting()
    {
        // The chara id is a numeric string used 1-based, so id "1" reads Status[0]; int.Parse
        // throws if the id is not an integer.
        items = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].t_item;
        // Selection state starts empty and is refilled by SetVoiceScrollView and
        // SetClosetScrollView from items whose is_set is "1".
        SelectVoiceItemData = new List<CharaItem>();
        SelectVoiceObjs = new List<GameObject>();
        SelectAvatarItemData = null;
        SelectAvatarObj = null;

        //クローゼット初回のポップアップ
        if (Me.instance.isFinishTutorial() && !PlayerPrefs.HasKey("is_first_view_kisekae"))
        {
            PopupManager.instance.ShowAlert("クローゼットについて", "【クローゼット】ではゲットしたアバターを着せ替えたり、好きなボイスを３つ選んで設定できるよ！\n自分の好きな組み合わせで楽しんでね！", "OK", (isSuccess) =>
            {
                // The key is written only from the alert's callback, so the popup appears again on
                // each entry until it has been closed once.
                PlayerPrefs.SetInt("is_first_view_kisekae", 1);
            });
        }

        // Two passes: counting first sizes the arrays exactly, copying comes after. Only items
        // with is_show "1" are kept; kind "3" goes to voiceItems, kind "2" to closetItems, other
        // kinds are dropped. Example: shown kinds 3, 2, 3 give two voice items and one outfit
        // item, in their original order.
        int voiceCount = 0;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].item_kind.Equals("3") && items[i].is_show.Equals("1"))
            {
                voiceCount++;
            }
        }

        int closetCount = 0;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].item_kind.Equals("2") && items[i].is_show.Equals("1"))
            {
                closetCount++;
            }
        }

        voiceItems = new CharaItem[voiceCount];
        closetItems = new CharaItem[closetCount];

        int cnt = 0;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].item_kind.Equals("3") && items[i].is_show.Equals("1"))
            {
                voiceItems[cnt] = items[i];
                cnt++;
            }
        }

        cnt = 0;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].item_kind.Equals("2") && items[i].is_show.Equals("1"))
            {
                closetItems[cnt] = items[i];
                cnt++;
            }
        }
        // Runs alongside the list building below and clears the outfit badge after its delay.
        StartCoroutine(WaitForAvatarHideBadge());

        // Destroy takes effect at the end of the frame, so the old cells are still children while
        // the new ones are being added.
        foreach (Transform child in VoiceScrollContents.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in ClosetScrollContents.transform)
        {
            Destroy(child.gameObject);
        }

        // The naked file is queued before the coroutine starts, so it is downloaded ahead of the
        // outfits.
        AddListEyes();
        StartCoroutine(DownloadUsersAvatarImgs());

        // Building the lists also fills the selection state; OnClickClosetBtn then shows the
        // outfit tab, and does nothing if it is already showing.
        SetVoiceScrollView();
        SetClosetScrollView();
        OnClickClosetBtn();
    }

    void AddListEyes()
    {
        DLFileList.Add(Chara.instance.getNakedFile(Me.instance.getCharaId()));
    }

    /// <summary>
    /// Downloads bundles one at a time: each load must end before the next begins. Only
    /// owned outfits (has_get "1") are queued, and nothing downloads when there are no outfit
    /// items, not even the naked file.
    /// </summary>
    IEnumerator DownloadUsersAvatarImgs()
    {
        int index = 0;

        if (closetItems.Length > 0)
        {
            for (int i = 0; i < closetItems.Length; i++)
            {
                index = i;
                // Unowned outfits get a locked cell and are not queued.
                if (closetItems[index].has_get.Equals("1"))
                {
                    DLFileList.Add(closetItems[index].file_name);
                }
            }

            bool IsDownloading = false;

            for (int i = 0; i < DLFileList.Count; i++)
            {
                index = i;

                // A null or empty name leaves IsDownloading false, so the wait below ends at once
                // and the loop moves on.
                if (StringUtil.isNotNullOrNotEmpty(DLFileList[index]))
                {
                    // A failed load ends the wait too, so the next file still downloads.
                    IsDownloading = true;
                    cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/item/avatar/assetbundle/" + DLFileList[index], DLFileList[index], 4, delegate (bool isSuccess, AssetBundle bundle)
                    {
                        IsDownloading = false;
                        if (isSuccess)
                        {
                            // Assigning null only clears the callback's parameter; the bundle
                            // itself is not unloaded here.
                            bundle = null;
                        }
                    });
                }

                // Polling once per frame serialises the downloads; the loop moves on only after
                // the load callback has run.
                while (IsDownloading)
                {
                    yield return null;
                }
            }
        }

        yield return null;
    }

    public void OnClickVoiceBtn()
    {
        // Acts only when switching over from the outfit tab, so repeated taps do not rewrite the
        // badge key.
        if (!VoiceScroll.activeInHierarchy)
        {
            VoiceBtn.GetComponent<Image>().sprite = VoiceBtnOnSp;
            ClosetBtn.GetComponent<Image>().sprite = ClosetBtnOffSp;
            VoiceScroll.SetActive(true);
            ClosetScroll.SetActive(false);

            // The voice badge is stored per chara id; clearing it and calling KisekaeBadgeSetting
            // updates the my-page badge if that screen exists.
            PlayerPrefs.SetInt("kisekae_voice_badge" + Me.instance.getCharaId(), 0);

            if (FindObjectOfType<MypageController>() != null)
            {
                FindObjectOfType<MypageController>().KisekaeBadgeSetting();
            }
        }
    }

    public void OnClickClosetBtn()
    {
        // Mirrors OnClickVoiceBtn but leaves the badges alone; the outfit badge is cleared by
        // WaitForAvatarHideBadge instead.
        if (!ClosetScroll.activeInHierarchy)
        {
            VoiceBtn.GetComponent<Image>().sprite = VoiceBtnOffSp;
            ClosetBtn.GetComponent<Image>().sprite = ClosetBtnOnSp;
            VoiceScroll.SetActive(false);
            ClosetScroll.SetActive(true);
        }
    }

    IEnumerator WaitForAvatarHideBadge()
    {
        // Waits 1.5 seconds of scaled time; if the GameObject is deactivated first, Unity stops
        // the coroutine and the badge is left as it was.
        yield return new WaitForSeconds(1.5f);
        PlayerPrefs.SetInt("kisekae_avatar_badge" + Me.instance.getCharaId(), 0);

        if (FindObjectOfType<MypageController>() != null)
        {
            FindObjectOfType<MypageController>().KisekaeBadgeSetting();
        }
    }

    public void OnClickDecideBtn()
    {
        // ItemIds starts null, and C# string concatenation treats null as empty. Voices come
        // first, then the outfit. Example: voices 11 and 12 with outfit 30 give "11,12,30"; outfit
        // 30 alone gives "30".
        string ItemIds = null;
        bool IsError = false;

        if (SelectVoiceItemData.Count > 0)
        {
            for (int i = 0; i < SelectVoiceItemData.Count; i++)
            {
                if (i > 0)
                {
                    ItemIds += ",";
                }

                ItemIds += SelectVoiceItemData[i].item_id;
            }
        }

        if (SelectAvatarItemData != null)
        {
            if (ItemIds != null)
            {
                ItemIds += "," + SelectAvatarItemData.item_id;
            }
            else
            {
                ItemIds = SelectAvatarItemData.item_id;
            }
        }
        else
        {
            // Without an outfit nothing is sent, even when voices are selected.
            IsError = true;
        }

        if (IsError)
        {
            PopupManager.instance.ShowAlert("アバター未着", "アバターを着せてから\nもう一度決定してください。", "OK", (isSuccess) =>
            {
            });
        }
        else
        {
            DebugUtil.Log("itemIds : " + ItemIds);
            Chara.instance.ChangeCharaItem(ItemIds);
        }
    }

    /// <summary>
    /// Each shown voice gets one cell in one of three states: set (on sprites, added to the
    /// selection lists), owned but not set (off sprites, grey text), or not owned (lock sprites, a
    /// tap offers the gacha). The is_show test repeats the filter already applied in ChangeSetting.
    /// </summary>
    void SetVoiceScrollView()
    {
        if (voiceItems.Length > 0)
        {
            for (int i = 0; i < voiceItems.Length; i++)
            {
                if (voiceItems[i].is_show.Equals("1"))
                {
                    if (voiceItems[i].has_get.Equals("1"))
                    {
                        if (voiceItems[i].is_set.Equals("1"))
                        {
                            GameObject cell = Instantiate(VoiceList);
                            cell.transform.SetParent(VoiceScrollContents.transform);
                            // SetParent keeps the world transform by default, so the scale is
                            // reset to 1 after parenting under the scroll content.
                            cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                            SelectVoiceItemData.Add(voiceItems[i]);
                            SelectVoiceObjs.Add(cell);
                            cell.GetComponent<Image>().sprite = VoiceOnSp;
                            cell.transform.FindChild("IconImg").GetComponent<Image>().sprite = VoiceOnIconSp;
                            cell.transform.FindChild("ItemText").GetComponent<Text>().text = voiceItems[i].title;

                            // A for loop shares one i across iterations, so copying it gives each
                            // listener its own index; the cell is captured so the tap restyles
                            // that cell.
                            var index = i;
                            cell.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                SelectVoiceList(index, cell);
                            });
                        }
                        else
                        {
                            GameObject cell = Instantiate(VoiceList);
                            cell.transform.SetParent(VoiceScrollContents.transform);
                            cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                            cell.GetComponent<Image>().sprite = VoiceOffSp;
                            cell.transform.FindChild("IconImg").GetComponent<Image>().sprite = VoiceOffIconSp;
                            cell.transform.FindChild("ItemText").GetComponent<Text>().text = voiceItems[i].title;
                            // Same grey that ChangeAppearSwitchVoice uses for its off state.
                            cell.transform.FindChild("ItemText").GetComponent<Text>().color = new Color(0.4f, 0.4f, 0.4f, 1f);

                            var index = i;
                            cell.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                SelectVoiceList(index, cell);
                            });
                        }
                    }
                    else
                    {
                        GameObject cell = Instantiate(VoiceList);
                        cell.transform.SetParent(VoiceScrollContents.transform);
                        cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                        cell.GetComponent<Image>().sprite = VoiceLockSp;
                        cell.transform.FindChild("IconImg").GetComponent<Image>().sprite = VoiceLockIconSp;
                        cell.transform.FindChild("ItemText").GetComponent<Text>().text = voiceItems[i].title;

                        cell.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            PopupManager.instance.ShowSelect(string.Empty, "ボイスをGETして好きなセリフを設定しよう！\nGETしたボイスは３つまで選択できるよ♪", "キャンセル", "ガチャへ", (isSuccess) =>
                            {
                                if (isSuccess)
                                {
                                    // On a positive answer, the footer switches to the gacha
                                    // screen.
                                    FooterController.instance.activeGacha();
                                }
                            });
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the outfit cells in the same three states as the voice list, shown through CheckImg
    /// and NotGetImg, with AvatarListLoader given the shared resRequest. If several outfits have
    /// is_set "1", the last one becomes SelectAvatarItemData.
    /// </summary>
    void SetClosetScrollView()
    {
        if (closetItems.Length > 0)
        {
            for (int i = 0; i < closetItems.Length; i++)
            {
                if (closetItems[i].is_show.Equals("1"))
                {
                    if (closetItems[i].has_get.Equals("1"))
                    {
                        if (closetItems[i].is_set.Equals("1"))
                        {
                            GameObject cell = Instantiate(ClosetList);
                            cell.transform.SetParent(ClosetScrollContents.transform);
                            cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                            SelectAvatarItemData = closetItems[i];
                            SelectAvatarObj = cell;
                            cell.GetComponent<AvatarListLoader>().SetData(closetItems[i], resRequest);
                            cell.transform.FindChild("CheckImg").gameObject.SetActive(true);
                            cell.transform.FindChild("NotGetImg").gameObject.SetActive(false);

                            var index = i;
                            cell.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                SelectClosetList(index, cell);
                            });
                        }
                        else
                        {
                            GameObject cell = Instantiate(ClosetList);
                            cell.transform.SetParent(ClosetScrollContents.transform);
                            cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                            cell.GetComponent<AvatarListLoader>().SetData(closetItems[i], resRequest);
                            cell.transform.FindChild("CheckImg").gameObject.SetActive(false);
                            cell.transform.FindChild("NotGetImg").gameObject.SetActive(false);

                            var index = i;
                            cell.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                SelectClosetList(index, cell);
                            });
                        }

                    }
                    else
                    {
                        GameObject cell = Instantiate(ClosetList);
                        cell.transform.SetParent(ClosetScrollContents.transform);
                        cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                        cell.GetComponent<AvatarListLoader>().SetData(closetItems[i], resRequest);
                        cell.transform.FindChild("CheckImg").gameObject.SetActive(false);
                        cell.transform.FindChild("NotGetImg").gameObject.SetActive(true);

                        cell.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            PopupManager.instance.ShowSelect(string.Empty, "アバターをGETして着せ替えを楽しもう！\nアバターを持っていると、トークで親密度があがりやすくなるよ♪", "キャンセル", "ガチャへ", (isSuccess) =>
                            {
                                if (isSuccess)
                                {
                                    FooterController.instance.activeGacha();
                                }
                            });
                        });

                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles a voice by its is_set flag. Setting appends it; if that makes four, the oldest at
    /// index 0 is turned off and dropped. Example: with A, B, C set, tapping D leaves B, C, D and
    /// greys A's cell. Unsetting removes the entry with the same item_id from both lists.
    /// </summary>
    void SelectVoiceList(int index, GameObject cell)
    {
        if (voiceItems[index].is_set.Equals("0"))
        {
            SelectVoiceItemData.Add(voiceItems[index]);
            SelectVoiceObjs.Add(cell);

            // Both lists grow together, so the two counts are always equal here.
            if (SelectVoiceItemData.Count > 3 && SelectVoiceObjs.Count > 3)
            {
                ChangeAppearSwitchVoice(SelectVoiceObjs[0], false);
                SelectVoiceItemData[0].is_set = "0";
                SelectVoiceItemData.RemoveAt(0);
                SelectVoiceObjs.RemoveAt(0);
            }

            voiceItems[index].is_set = "1";
            ChangeAppearSwitchVoice(cell, true);
            // Setting shows the voice text and starts playback; unsetting only stops playback.
            SetVoiceText(voiceItems[index]);
            PlayVoice(voiceItems[index]);
        }
        else
        {
            for (int i = 0; i < SelectVoiceItemData.Count; i++)
            {
                if (SelectVoiceItemData[i].item_id == voiceItems[index].item_id)
                {
                    SelectVoiceItemData.RemoveAt(i);
                    SelectVoiceObjs.RemoveAt(i);
                }
            }

            voiceItems[index].is_set = "0";
            ChangeAppearSwitchVoice(cell, false);
            StopVoice();
        }
    }

    /// <summary>
    /// Keeps one outfit set. Tapping an unset outfit first clears the previous outfit's flag and
    /// check mark, then records the new one and shows it through AvatarLoader if one exists.
    /// </summary>
    void SelectClosetList(int index, GameObject cell)
    {
        if (closetItems[index].is_set.Equals("0"))
        {
            if (SelectAvatarItemData != null && SelectAvatarObj != null)
            {
                ChangeAppearSwitchAvater(SelectAvatarObj, false);
                SelectAvatarItemData.is_set = "0";
                SelectAvatarItemData = null;
                SelectAvatarObj = null;
            }
            SelectAvatarItemData = closetItems[index];
            SelectAvatarObj = cell;
            closetItems[index].is_set = "1";
            ChangeAppearSwitchAvater(cell, true);

            if (AvatarLoader.Instance != null)
            {
                AvatarLoader.Instance.SetAvatarImg(closetItems[index]);
            }
        }
        else
        {
            // The recorded selection is cleared only when it is the tapped outfit; the flag, check
            // mark and naked image are applied either way.
            if (SelectAvatarItemData.item_id == closetItems[index].item_id)
            {
                SelectAvatarItemData = null;
                SelectAvatarObj = null;
            }
            closetItems[index].is_set = "0";
            ChangeAppearSwitchAvater(cell, false);
            if (AvatarLoader.Instance != null)
            {
                AvatarLoader.Instance.SetNakedImg();
            }
        }
    }

    /// <summary>
    /// Changes only the visuals (white text when on, grey when off); the caller updates the flags
    /// and lists.
    /// </summary>
    void ChangeAppearSwitchVoice(GameObject cell, bool onoff)
    {
        if (onoff)
        {
            cell.GetComponent<Image>().sprite = VoiceOnSp;
            cell.transform.FindChild("IconImg").GetComponent<Image>().sprite = VoiceOnIconSp;
            cell.transform.FindChild("ItemText").GetComponent<Text>().color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            cell.GetComponent<Image>().sprite = VoiceOffSp;
            cell.transform.FindChild("IconImg").GetComponent<Image>().sprite = VoiceOffIconSp;
            cell.transform.FindChild("ItemText").GetComponent<Text>().color = new Color(0.4f, 0.4f, 0.4f, 1f);
        }
    }

    /// <summary>
    /// Only the CheckImg child changes; NotGetImg is left as the list built it.
    /// </summary>
    void ChangeAppearSwitchAvater(GameObject cell, bool onoff)
    {
        if (onoff)
        {
            cell.transform.FindChild("CheckImg").gameObject.SetActive(true);
        }
        else
        {
            cell.transform.FindChild("CheckImg").gameObject.SetActive(false);
        }
    }

    void SetVoiceText(CharaItem item)
    {

        // From API version 4 on, voice_text is shown, below that description; a null field leaves
        // the previous text in place.
        if (IsAPIVersionOver4())
        {
            if (item.voice_text != null)
            {
                VoiceText.text = item.voice_text;
                // The typing effect is started with the text that was just assigned.
                StartCoroutine(VoiceText.GetComponent<TypingText>().TextTypingStartNonDelay(VoiceText.text));
            }
        }
        else
        {
            if (item.description != null)
            {
                VoiceText.text = item.description;
                StartCoroutine(VoiceText.GetComponent<TypingText>().TextTypingStartNonDelay(VoiceText.text));
            }
        }
    }

    void PlayVoice(CharaItem item)
    {
        if (item.file_name != null)
        {
            // The clip is looked up under the same name as the bundle file; on a failed load
            // nothing plays and no message is shown.
            cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/voice/" + item.file_name, item.file_name, 1, delegate (bool isSuccess, AssetBundle bundle)
            {
                if (isSuccess)
                {
                    VoicePlayer.instance.PlayVoice(bundle.LoadAsset<AudioClip>(item.file_name));
                    bundle = null;
                }
            });
        }
    }

    void StopVoice()
    {
        VoicePlayer.instance.StopVoice();
    }

    private bool IsAPIVersionOver4()
    {
        // "4" or any higher version returns true; int.Parse throws if the configured version is
        // not a plain integer.
        if (int.Parse(AppConfig.GetApiVersion()) >= 4)
        {
            return true;
        }
        return false;
    }


}
