/*
 * Shows the still album for the character in Me.instance's pre-chara id. A story tab uses the
 * stills already held in Chara.instance.Status, and an event tab fetches event stills through
 * TEventStillAPI. SetAlbumData picks the source; SetScrollView rebuilds the grid with four cells
 * to a Grid row, giving opened stills a tappable AlbumOnList cell that opens the detail popup and
 * unopened ones an AlbumOffList cell. Update polls the id every frame and reloads when it changes,
 * and the counter and ScrollSnap page count come from the filtered totals.
 */
using UnityEngine;
using UnityEngine.UI;
using Api;

public class CharaAlbumController : MonoBehaviour
{

    /// <summary>
    /// Id the album was last built for; Update compares it with Me.instance every frame.
    /// </summary>
    public string PreCharaId;
    /// <summary>
    /// True selects event stills; SetAlbumData forces it on for id "6".
    /// </summary>
    public bool EventMode;
    public GameObject ScrollContents;
    public GameObject Grid;
    public GameObject AlbumOnList;
    public GameObject AlbumOffList;
    public Text PageCount;
    public Button StoryTabBtn, EventTabBtn;
    public Sprite StoryTabOn, StoryTabOff, EventTabOn, EventTabOff;
    public ScrollSnapSelector2 ScrollSnap;
    private int TotalStillCount;
    private int GetStillCount;
    private Api.ResRequest resRequest;
    private Api.TEventStillAPI tEventStillAPI;

    private TStill[] Stills;
    private TEventStill[] EventStills;


    void Awake()
    {
        resRequest = gameObject.AddComponent<Api.ResRequest>();
        tEventStillAPI = gameObject.AddComponent<Api.TEventStillAPI>();
    }

    void OnEnable()
    {
        // Captured before SetAlbumData, which reads it.
        PreCharaId = Me.instance.getPreCharaId();
        SetAlbumData();

        // The tutorial stage is compared as an integer, so stage 4 and beyond qualify; the key is
        // written only from the alert callback.
        if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4") && !PlayerPrefs.HasKey("is_first_view_chara_album"))
        {
            PopupManager.instance.ShowAlert("アルバムについて", "【アルバム】では、ストーリーで登場したスチルのシーンを振り返ることができるよ！", "OK", (isSuccess) =>
            {
                PlayerPrefs.SetInt("is_first_view_chara_album", 1);
            });
        }
    }

    void Update()
    {
        if (PreCharaId != Me.instance.getPreCharaId())
        {
            // Leaving id "6", which forced event mode, returns to the story tab; other id changes
            // keep the current tab.
            if (PreCharaId.Equals("6"))
            {
                EventMode = false;
            }
            PreCharaId = Me.instance.getPreCharaId();
            SetAlbumData();
        }
    }
    public void OnClickTab(bool _EventMode)
    {
        EventMode = _EventMode;
        if (EventMode)
        {
            EventTabBtn.GetComponent<Image>().sprite = EventTabOn;
            StoryTabBtn.GetComponent<Image>().sprite = StoryTabOff;
        }
        else
        {
            EventTabBtn.GetComponent<Image>().sprite = EventTabOff;
            StoryTabBtn.GetComponent<Image>().sprite = StoryTabOn;
        }
        SetAlbumData();
    }
    void SetAlbumData()
    {
        // For id "6" both tab buttons are hidden and event mode is forced.
        if (PreCharaId.Equals("6"))
        {
            EventMode = true;
            StoryTabBtn.gameObject.SetActive(false);
            EventTabBtn.gameObject.SetActive(false);
        }
        else
        {
            StoryTabBtn.gameObject.SetActive(true);
            EventTabBtn.gameObject.SetActive(true);
        }

        if (EventMode)
        {
            // The overlay is hidden in the callback after both success and failure; on failure
            // EventStills keeps its previous value and the list is not rebuilt.
            LoadingManager.Instance.ViewLoadingProcess();
            tEventStillAPI.RequestByCharaId(Me.instance.getPreCharaId(), (isSuccess, eventStills) =>
            {
                if (isSuccess)
                {
                    EventStills = eventStills;
                    SetScrollView();
                }
                else
                {
                    PopupManager.instance.ShowNetWorkErrDialog();
                }
                LoadingManager.Instance.HiddenLoadingProcess();
            });
        }
        else
        {
            // Story stills come from the cached status, with the id used 1-based, so "1" reads
            // Status[0].
            Stills = Chara.instance.Status[int.Parse(Me.instance.getPreCharaId()) - 1].t_still;
            SetScrollView();
        }
    }

    void SetScrollView()
    {
        // Destroy is deferred to the end of the frame, so old rows linger while new ones are
        // added.
        foreach (Transform child in ScrollContents.transform)
        {
            Destroy(child.gameObject);
        }

        int cnt = 0;

        GameObject cell = null;
        TotalStillCount = 0;
        GetStillCount = 0;

        //イベント用
        if (EventMode)
        {
            if (EventStills.Length > 0)
            {
                for (int i = 0; i < EventStills.Length; i++)
                {
                    string charaId = Me.instance.getPreCharaId();
                    if (charaId.Equals("6"))
                    {
                        // For id "6", event stills are matched against chara_id "99"; any other id
                        // is matched as it is.
                        charaId = "99";
                    }

                    if (EventStills[i].chara_id.Equals(charaId))
                    {
                        TotalStillCount++;
                        // A new Grid row starts at every fourth matching still: cnt 0, 4 and 8
                        // create rows, so 10 stills fill rows of 4, 4 and 2. cnt counts only
                        // stills that pass the chara filter.
                        if (cnt % 4 == 0 || cnt == 0)
                        {
                            cell = Instantiate(Grid);
                            cell.transform.SetParent(ScrollContents.transform);
                            cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                        }

                        // A still whose is_open is neither "1" nor "0" still counts in
                        // TotalStillCount and takes a slot, but gets no cell.
                        if (EventStills[i].is_open.Equals("1"))
                        {

                            GetStillCount++;

                            // Copying i gives each listener its own index, since a for loop shares
                            // one variable.
                            var index = i;
                            GameObject Prefab = Instantiate(AlbumOnList);
                            instaciateCell(Prefab, cell, index);
                            Prefab.GetComponent<AlbumOnList>().SetEventData(index, EventStills[i], resRequest);
                            Prefab.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                MypagePopupController.instance.ShowEventAlbumDetail(EventStills[index]);
                            });
                        }
                        else if (EventStills[i].is_open.Equals("0"))
                        {
                            var index = i;
                            GameObject Prefab = Instantiate(AlbumOffList);
                            instaciateCell(Prefab, cell, index);
                            Prefab.GetComponent<Button>().onClick.AddListener(() =>
                            {
                            });
                        }
                        cnt++;
                    }

                }
            }
        }
        //ストーリー用
        else
        {
            if (Stills.Length > 0)
            {
                for (int i = 0; i < Stills.Length; i++)
                {
                    // Only stills with event_id "0" appear on the story tab.
                    if (Stills[i].event_id.Equals("0"))
                    {

                        TotalStillCount++;
                        if (cnt % 4 == 0 || cnt == 0)
                        {
                            cell = Instantiate(Grid);
                            cell.transform.SetParent(ScrollContents.transform);
                            cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

                        }

                        if (Stills[i].is_open.Equals("1"))
                        {

                            GetStillCount++;

                            var index = i;
                            GameObject Prefab = Instantiate(AlbumOnList);
                            instaciateCell(Prefab, cell, index);
                            Prefab.GetComponent<AlbumOnList>().SetData(index, Stills[i], resRequest);
                            Prefab.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                MypagePopupController.instance.ShowAlbumDetail(Stills[index]);
                            });
                        }
                        else if (Stills[i].is_open.Equals("0"))
                        {
                            var index = i;
                            GameObject Prefab = Instantiate(AlbumOffList);
                            instaciateCell(Prefab, cell, index);
                            Prefab.GetComponent<Button>().onClick.AddListener(() =>
                            {
                            });
                        }
                        cnt++;
                    }

                }
            }

        }

        // Example: 3 opened out of 10 shows "3/10", and 10 / 4 = 2.5 rounds up to 3 pages; with no
        // stills the count is raised to one page.
        PageCount.text = string.Concat(GetStillCount, "/", TotalStillCount);
        float PageCnt = (float)TotalStillCount / 4;

        if (PageCnt == 0)
        {
            PageCnt = 1;
        }
        ScrollSnap.SetVerticalPages((int)System.Math.Ceiling(PageCnt));
    }

    void instaciateCell(GameObject _cell, GameObject _grid, int index)
    {
        // Parents the cell under its row and resets the scale, since SetParent keeps the world
        // transform by default.
        _cell.transform.SetParent(_grid.transform);
        _cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
    }

}
