/*
 * Builds a vertical, page-snapping list of a character's story episodes, where each page is a grid
 * of cells, and opens the matching popup when a cell is tapped. Start and Update watch the
 * selected character and the page in view. A character change runs SetStoryData, which either lays
 * out the plain episode list by chapter or, for character "6" after the tutorial, first fetches
 * event episodes and merges them with CouplingEpisodeData into ExtraEpisodes, each row tagged with
 * a page column. SetScrollView builds the pages and records their columns in pageColumns, which
 * SetEpisodeInfo then reads to label the page in view, so SetScrollView must run first.
 * ConsumeTicket and ChangeCharaId make the server calls: the first loads the story scene and the
 * second rebuilds the list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Api;
using LitJson;

public class CharaStoryController : MonoBehaviour {
	/// <summary>
	/// Cells per page. Every event page is padded up to this many cells, the event column grouping
	/// in CouplingEpisodeData tests its stage counts against multiples of it, and SetEpisodeInfo
	/// collects at most this many rows per page.
	/// </summary>
	private const int SCROLL_INSTATIATE_COUNT = 10;
    /// <summary>
    /// When non-empty at the next SetScrollPosition run, it selects the page of that main-story
    /// episode and is then cleared. For the last episodes of chapters 14 to 16 it is cleared
    /// without scrolling to that episode.
    /// </summary>
    public static string EpisodeIdFromStory;
    /// <summary>
    /// Read in OnEnable, which plays the header level-up coroutine and resets the flag to false so
    /// the display runs once.
    /// </summary>
    public static bool LevelUpInStory;

    /// <summary>
    /// The character whose stories are shown. Update compares it every frame with
    /// Me.instance.getPreCharaId() and rebuilds on a difference, and tap handlers compare it with
    /// getCharaId() to ask for a character change first.
    /// </summary>
    public string PreCharaId;

    public ScrollSnapSelector2 ScrollSnap;
    public GameObject ScrollContents;
    public GameObject Grid;
    public Image Bg, Splash;
    public Text EpisodeName, EpisodeCount;
    public Button Up, Down;
    public GameObject EpisodeList;
    public GameObject EpisodeListLocked;
    public GameObject MypageObj;
    public Button CharaChangeBtn;
    public GameObject EpisodeListEvent;
	/// <summary>
	/// Last vertical page index seen; Update refreshes the labels only when ScrollSnap reports a
	/// different one.
	/// </summary>
	private int Index;
	/// <summary>
	/// Lovers level needed for chapter 15. SetScrollView takes it from the first chapter 15 episode
	/// while handling an unread chapter 15 episode, so if every chapter 15 episode is read it keeps
	/// its earlier value, which is 0 at first. SetScrollPosition reads it too.
	/// </summary>
	private int NeedLv;

    /// <summary>
    /// Main-story episodes of the shown character, taken from Chara.instance.Status on each
    /// SetStoryData call; SetScrollView sets the ticket of read rows to "0".
    /// </summary>
    private TEpisode[] episodes;
	private Api.TUserAPI tUser;
    private Api.TEpisodeAPI tEpisode;
	private Api.CharaAPI Charas;
    /// <summary>
    /// Merged main and event rows, built by CouplingEpisodeData only in the character "6" path.
    /// </summary>
    private ExtraEpisode[] ExtraEpisodes;
    // The grid_column that each page of the merged list shows, from the top. A column whose rows
    // are all hidden gets no page, so a page's number can be lower than its column.
    private System.Collections.Generic.List<string> pageColumns = new System.Collections.Generic.List<string>();
    /// <summary>
    /// Cached result of the first successful event request; GetEventEpisodeData asks the server
    /// only while this is null.
    /// </summary>
    private TEventEpisode[] EventEpisodes;
    private Api.TEventEpisodeAPI tEventEpisodeAPI;
    private Api.ResRequest resRequest;
    /// <summary>
    /// Event counterpart of EpisodeIdFromStory: SetScrollView scrolls once to the page of that
    /// event episode and then sets it back to null.
    /// </summary>
    public static string EventEpisodeIdFromStory = null;

    /// <summary>
    /// These three fields carry the event id, the stage id and the read-stage count of the
    /// previously merged event row from one SetExtraEpisode call to the next. Because they are
    /// fields, a later CouplingEpisodeData pass begins with the values the last pass left, although
    /// tempStageCount is set to 1 for some rows.
    /// </summary>
    private string tempEventMasterId = string.Empty;
    private string tempStageId = string.Empty;
    private int tempStageCount = 1;

	/// <summary>
	/// Adds the API components used by ChangeCharaId, ConsumeTicket and the event icon loading in
	/// SetScrollView. Awake runs before Start, so they exist before the first SetStoryData.
	/// </summary>
	void Awake(){
		tUser = gameObject.AddComponent<Api.TUserAPI> ();
        tEpisode = gameObject.AddComponent<Api.TEpisodeAPI>();
        resRequest = gameObject.AddComponent<Api.ResRequest>();
	}

    // Use this for initialization
    void Start () {
        PreCharaId = Me.instance.getPreCharaId();
        // Index is taken before the build. SetStoryData labels the current page itself, so Update
        // reacts only when the view later moves.
        Index = ScrollSnap.GetVerticalIndex();
        SetStoryData();
        CharaChangeBtnControl();
    }

    void OnEnable()
    {
        // The explanation alert appears once the tutorial is done, and keeps appearing on each
        // enable until its OK callback stores the flag key.
        if (Me.instance.isFinishTutorial() && !PlayerPrefs.HasKey("is_first_view_chara_story"))
        {
            
            PopupManager.instance.ShowAlert("ストーリーについて", "【ストーリー】は、チケットを使って読むことができるよ！チケットは毎日AM5:00に３枚回復するよ。", "OK", (x) => {
                PlayerPrefs.SetInt("is_first_view_chara_story", 1);
            });
        }
        //レベルアップであれば
        if (LevelUpInStory) {
            //レベルアップの表示
            StartCoroutine (HeaderController.instance.StartLevelUp ());
			//フラグの初期化
            LevelUpInStory = false;
            
		}

    }

    // Update is called once per frame
    void Update () {
        //キャラを変更したら再取得、再表示
        if (PreCharaId != Me.instance.getPreCharaId())
        {
            // PreCharaId is updated before the rebuild so the change is handled once.
            PreCharaId = Me.instance.getPreCharaId();
            SetStoryData();
            CharaChangeBtnControl();
        }
        if(Index != ScrollSnap.GetVerticalIndex())
        {
            // Only a page change refreshes the title labels; the cells stay as built.
            Index = ScrollSnap.GetVerticalIndex();
            SetEpisodeInfo(Index);
        }
    }
    public void SetStoryData()
    {
        // Character ids start at 1, so id "6" reads Status[5]; int.Parse throws on a non-numeric
        // id.
        episodes = Chara.instance.Status[int.Parse(Me.instance.getPreCharaId()) - 1].t_episode;
        // Character "6" after the tutorial shows main and event episodes together, and the layout
        // then waits for GetEventEpisodeData.
        if(Me.instance.getPreCharaId().Equals("6") && Me.instance.isFinishTutorial())//shiroノマの場合
        {
            Debug.Log("SetStoryData");
            GetEventEpisodeData();
        }
        else
        {
            SetScrollView();
            SetEpisodeInfo(ScrollSnap.GetVerticalIndex());
        }
    }
    /// <summary>
    /// Builds the merged list from cached event episodes or, on the first call, from a server
    /// request. On failure only the network error dialog appears and the scroll view keeps its old
    /// pages.
    /// </summary>
    private void GetEventEpisodeData()
    {
        if(EventEpisodes == null)
        {
            LoadingManager.Instance.ViewLoadingProcess();
            tEventEpisodeAPI = gameObject.AddComponent<Api.TEventEpisodeAPI>();
            tEventEpisodeAPI.RequestAll(delegate(bool isSuccess, TEventEpisode[] eventEpisodes)
            {
                if (isSuccess)
                {
                    LoadingManager.Instance.HiddenLoadingProcess();
                    EventEpisodes = eventEpisodes;
                    // Order matters here: SetScrollView reads ExtraEpisodes and fills pageColumns,
                    // and SetEpisodeInfo then uses pageColumns to map the page index to a column.
                    ExtraEpisodes = CouplingEpisodeData();
                    SetScrollView();
                    SetEpisodeInfo(ScrollSnap.GetVerticalIndex());
                }
                else
                {
                    LoadingManager.Instance.HiddenLoadingProcess();
                    PopupManager.instance.ShowNetWorkErrDialog();
                }
            }
            );
        }
        else
        {
            // The merge is redone even when events are cached, because SetStoryData has just
            // reloaded episodes.
            ExtraEpisodes = CouplingEpisodeData();
            SetScrollView();
            SetEpisodeInfo(ScrollSnap.GetVerticalIndex());
        }
    }
    /// <summary>
    /// Copies one event episode into an ExtraEpisode and leaves the main-story fields null. The row
    /// gets a grid_column only when some row of its event and stage is read; otherwise grid_column
    /// stays null and the row appears on no page. For a read stage, the running count rises when
    /// the event stays the same and the stage changes, and resets to 1 when both change. For
    /// example, event "5" stage "2" after stage "1" takes the count from 1 to 2. A repeated stage
    /// leaves the count as it is.
    /// </summary>
    private ExtraEpisode SetExtraEpisode(TEventEpisode EventEpisode, int grid_column)
    {
        ExtraEpisode extraEpisode = new ExtraEpisode();
        extraEpisode.episode_id = null;
        extraEpisode.next_episode_id = null;
        extraEpisode.event_episode_id  = EventEpisode.event_episode_id;
        extraEpisode.episode_name = EventEpisode.episode_name;
        extraEpisode.episode_title = EventEpisode.episode_title;
        extraEpisode.chara_id = EventEpisode.chara_id;
        extraEpisode.chapter = EventEpisode.chapter;
        extraEpisode.chapter_list = EventEpisode.chapter_list;
        extraEpisode.outline = EventEpisode.outline;
        extraEpisode.still_id = EventEpisode.still_id;
        extraEpisode.is_read = EventEpisode.is_read;
        extraEpisode.event_master_id = EventEpisode.event_master_id;
        extraEpisode.select1_reward = null;
        extraEpisode.select2_reward = null;
        extraEpisode.ticket = null;
        extraEpisode.lovers_level = null;
        extraEpisode.is_special = null;
        extraEpisode.sample_voice = null;
        extraEpisode.sample_voice_text = null;

        extraEpisode.is_play = EventEpisode.is_play;
        extraEpisode.stage_id = EventEpisode.stage_id;
        extraEpisode.gem = EventEpisode.gem;
        extraEpisode.kind = EventEpisode.kind;
        extraEpisode.event_episode_talk_id = EventEpisode.event_episode_talk_id;
        extraEpisode.item_id = EventEpisode.item_id;
        extraEpisode.gem_talk = EventEpisode.gem_talk;
        extraEpisode.thumb_file_name = EventEpisode.thumb_file_name;
        if (isReadByStageId(EventEpisode.event_master_id, EventEpisode.stage_id))
        {
            extraEpisode.grid_column = grid_column.ToString();
            if (tempEventMasterId.Equals(EventEpisode.event_master_id) && !tempStageId.Equals(EventEpisode.stage_id))
            {
                tempStageCount++;
            }
            else if (!tempEventMasterId.Equals(EventEpisode.event_master_id) && !tempStageId.Equals(EventEpisode.stage_id))
            {
                tempStageCount = 1;
            }
        }
        // The previous ids are updated for every row, read or not, so an unread row still sets the
        // stage that the next row is compared with.
        tempEventMasterId = EventEpisode.event_master_id;
        tempStageId = EventEpisode.stage_id;
        return extraEpisode;
    }
    /// <summary>
    /// True when any event episode whose id is other than "0" and whose number is below 4 has
    /// is_read "1". It calls int.Parse on each id, so a non-numeric id throws.
    /// </summary>
    private bool isEventOneThreeRead()
    {
        bool b = false;
        for (int i = 0; i < EventEpisodes.Length; i++)
        {
            if(!EventEpisodes[i].event_master_id.Equals("0") && int.Parse(EventEpisodes[i].event_master_id) < 4)
            {
                if (EventEpisodes[i].is_read.Equals("1"))
                {
                    b = true;
                    break;
                }
            }
        }
        return b;
    }


    /// <summary>
    /// A stage counts as read when at least one event episode with the same event id and stage id
    /// has is_read "1"; the scan stops at the first match.
    /// </summary>
    private bool isReadByStageId(string eventMasterId, string stageId)
    {
        bool b = false;
        for (int i = 0; i < EventEpisodes.Length; i++)
        {
            if (EventEpisodes[i].event_master_id.Equals(eventMasterId))
            {
                if(EventEpisodes[i].stage_id.Equals(stageId))
                {
                    if (EventEpisodes[i].is_read.Equals("1"))
                    {
                        b = true;
                        break;
                    }
                }
            }
        }
        return b;
    }
    /// <summary>
    /// Merges main and event episodes into one array, main rows first, and gives each row a
    /// grid_column naming its page. All main rows share column 1. Event rows with ids below 4 take
    /// the current column, raised from 1 to 2 when any of them is read. Other events move to a new
    /// column at their first row when that stage is read, and within an event the column moves
    /// after each run of read stages that brings the count to a multiple of ten. Rows left with a
    /// null column belong to unread stages.
    /// </summary>
    private ExtraEpisode[] CouplingEpisodeData()
    {
        // When EventEpisodes is null, only the main rows are merged.
        int totalEpisodes = 0;
        if (EventEpisodes != null)
        {
            totalEpisodes = episodes.Length + EventEpisodes.Length;
        }
        else
        {
            totalEpisodes = episodes.Length;
        }
        // Every slot starts as an empty object, and the event loop then replaces its slots with
        // new rows from SetExtraEpisode.
        ExtraEpisode[] extraEpisodes = new ExtraEpisode[totalEpisodes];
        for(int i = 0;i<totalEpisodes; i++)
        {
            extraEpisodes[i] = new ExtraEpisode();
        }
        int extraEpisodesIndex = 0;
        // The column starts at 1 and the main loop never changes it, so every main row gets column
        // 1.
        int gridColumn = 1;
        for (int i = 0; i < episodes.Length; i++)
        {
            extraEpisodes[extraEpisodesIndex].episode_id = episodes[i].episode_id;
            extraEpisodes[extraEpisodesIndex].next_episode_id = episodes[i].next_episode_id;
            extraEpisodes[extraEpisodesIndex].event_episode_id = null;
            extraEpisodes[extraEpisodesIndex].episode_name = episodes[i].episode_name;
            extraEpisodes[extraEpisodesIndex].episode_title = episodes[i].episode_title;
            extraEpisodes[extraEpisodesIndex].chara_id = episodes[i].chara_id;
            extraEpisodes[extraEpisodesIndex].chapter = episodes[i].chapter;
            extraEpisodes[extraEpisodesIndex].chapter_list = episodes[i].chapter_list;
            extraEpisodes[extraEpisodesIndex].outline = episodes[i].outline;
            extraEpisodes[extraEpisodesIndex].still_id = episodes[i].still_id;
            extraEpisodes[extraEpisodesIndex].is_read = episodes[i].is_read;
            // The value "0" is how the rest of the class tells main rows from event rows.
            extraEpisodes[extraEpisodesIndex].event_master_id = "0";
            extraEpisodes[extraEpisodesIndex].select1_reward = episodes[i].select1_reward;
            extraEpisodes[extraEpisodesIndex].select2_reward = episodes[i].select2_reward;
            extraEpisodes[extraEpisodesIndex].ticket = episodes[i].ticket;
            extraEpisodes[extraEpisodesIndex].lovers_level = episodes[i].lovers_level;
            extraEpisodes[extraEpisodesIndex].is_special = episodes[i].is_special;
            extraEpisodes[extraEpisodesIndex].sample_voice = episodes[i].sample_voice;
            extraEpisodes[extraEpisodesIndex].sample_voice_text = episodes[i].sample_voice_text;

            extraEpisodes[extraEpisodesIndex].is_play = null;
            extraEpisodes[extraEpisodesIndex].stage_id = null;
            extraEpisodes[extraEpisodesIndex].gem = null;
            extraEpisodes[extraEpisodesIndex].kind = null;
            extraEpisodes[extraEpisodesIndex].event_episode_talk_id = null;
            extraEpisodes[extraEpisodesIndex].item_id = null;
            extraEpisodes[extraEpisodesIndex].gem_talk = null;
            extraEpisodes[extraEpisodesIndex].thumb_file_name = null;

            extraEpisodes[extraEpisodesIndex].grid_column = gridColumn.ToString();
            extraEpisodesIndex++;
            
        }
        if(EventEpisodes != null)
        {
            // This local shadows the field of the same name. It tracks the previous event id here,
            // while SetExtraEpisode keeps using the field.
            string tempEventMasterId = string.Empty;
            bool b_next = false;
            for (int i = 0; i < EventEpisodes.Length; i++)
            {
                // isEventOneThreeRead looks at all event episodes, so it gives the same answer for
                // each of these rows, and the column rises at most once, from 1 to 2.
                if (!EventEpisodes[i].event_master_id.Equals("0") && int.Parse(EventEpisodes[i].event_master_id) < 4)
                {
                    if (isEventOneThreeRead())
                    {
                        if (gridColumn < 2)
                        {
                            gridColumn++;
                        }
                    }
                    // The count is reset before the copy, so SetExtraEpisode starts these rows
                    // from 1, or from 2 when the stage changes within the same event.
                    tempStageCount = 1;
                    extraEpisodes[extraEpisodesIndex] = SetExtraEpisode(EventEpisodes[i], gridColumn);
                    tempEventMasterId = EventEpisodes[i].event_master_id;
                }
                else if (!tempEventMasterId.Equals(EventEpisodes[i].event_master_id))
                {
                    //前のエピソードのカウント
                    if (isReadByStageId(EventEpisodes[i].event_master_id, EventEpisodes[i].stage_id))
                    {
                        Debug.Log("tempStageCount 01 :: " + tempStageCount + " : " + EventEpisodes[i].event_episode_id);
                        if (tempStageCount != SCROLL_INSTATIATE_COUNT)
                        {
                            gridColumn++;
                        }
                    }
                    extraEpisodes[extraEpisodesIndex] = SetExtraEpisode(EventEpisodes[i], gridColumn);
                    DebugUtil.Log("tempStageCount :: " + EventEpisodes[i].event_episode_id + " :: " + EventEpisodes[i].stage_id + " ::  " + tempStageCount);
                    tempEventMasterId = EventEpisodes[i].event_master_id;
                }
                else
                {
                    // Later rows of the same event. Example with one row per stage, all read:
                    // stages 2 to 10 raise the count to 10, and at stage 10 the next row has a new
                    // stage, so the column advances and stage 11 starts the next page.
                    extraEpisodes[extraEpisodesIndex] = SetExtraEpisode(EventEpisodes[i], gridColumn);
                    // This is checked after the copy, so the current row stays in the old column
                    // and only the rows after it move.
                    if (EventEpisodes[i].is_read.Equals("1") && (tempStageCount % SCROLL_INSTATIATE_COUNT == 0))
                    {
                        if (i + 1 < EventEpisodes.Length)
                        {
                            if (EventEpisodes[i + 1] != null)
                            {
                                // 次のエピソードのカウント
                                //次の話がまだ読んでいない場合
                                if (EventEpisodes[i + 1].stage_id.Equals(EventEpisodes[i].stage_id))
                                {
                                    tempStageCount--;
                                    if (!b_next)
                                    {
                                        gridColumn++;
                                    }
                                    b_next = true;
                                }
                                //今の話が１０話区切りの場合
                                else
                                {
                                    DebugUtil.Log("00000 tempStageCount :: " + EventEpisodes[i].event_episode_id + " :: " + EventEpisodes[i].stage_id + " ::  " + tempStageCount);
                                    DebugUtil.Log("11111 tempStageCount :: " + EventEpisodes[i + 1].event_episode_id + " :: " + EventEpisodes[i + 1].stage_id + " ::  " + tempStageCount);
                                    if (!b_next)
                                    {
                                        gridColumn++;
                                    }
                                    else
                                    {
                                        b_next = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if ((tempStageCount % SCROLL_INSTATIATE_COUNT == 0))
                            {
                                if (b_next)
                                {
                                    b_next = false;
                                }
                                else
                                {
                                    b_next = true;
                                    Debug.Log("#### tempStageCount :: " + EventEpisodes[i].event_episode_id + " :: " + EventEpisodes[i].stage_id + " ::  " + tempStageCount);
                                    gridColumn++;
                                }
                            }
                        }
                    }
                }
                extraEpisodesIndex++;
            }
        }
        for(int i = 0;i<extraEpisodes.Length;i++)
        {
            if (extraEpisodes[i].stage_id != null)
            {
                DebugUtil.Log(IsStageRead(extraEpisodes, int.Parse(extraEpisodes[i].stage_id) + 1, extraEpisodes[i].event_master_id, extraEpisodes[i].chapter, extraEpisodes[i].chapter_list) + "i: " + i + " ; " + extraEpisodes[i].event_master_id + " : " + extraEpisodes[i].event_episode_id + " : " + extraEpisodes[i].grid_column + " : " + extraEpisodes[i].stage_id + " : " + extraEpisodes[i].is_read);
            }
        }
        return extraEpisodes;
    }
    /// <summary>
    /// True when a read row of the given event has a stage_id equal to chapter or chapter_list;
    /// rows of other events are ignored.
    /// </summary>
    private bool IsStageRead(ExtraEpisode[] extraEpisodes ,int stageId, string eventMasterId, string chapter, string chapter_list)
    {
        bool b = false;
        for(int i = 0; i < extraEpisodes.Length; i++)
        {
            //エピソードが対象であるか？
            if(eventMasterId.Equals(extraEpisodes[i].event_master_id))
            {
                if(extraEpisodes[i].is_read.Equals("1"))
                {
                    //最終章が開放されているか？
                    if(chapter.Equals(extraEpisodes[i].stage_id))
                    {
                        if(extraEpisodes[i].is_read.Equals("1"))
                        {
                            b = true;
                            break;
                        }
                    }
                    else if(chapter_list.Equals(extraEpisodes[i].stage_id))
                    {
                        if(extraEpisodes[i].is_read.Equals("1"))
                        {
                            b = true;
                            break;
                        }
                    }
                }
            }
        }
        return b;
    }
	//上下スクロールした時にエピソード情報をセット
	public void SetEpisodeInfo(int vIndex){
        // Fills the name and progress labels for the page at vIndex. The page number is
        // GetVerticalIndexMax() minus vIndex; for example, a maximum of 5 and vIndex 3 give 2. The
        // merged path maps that number through pageColumns, and the plain path compares it with
        // each episode's chapter.
        if (Me.instance.getPreCharaId().Equals("6") && Me.instance.isFinishTutorial())
        {
            // Unfilled slots stay empty objects with a null event_master_id, which the label loop
            // below treats as an event page.
            ExtraEpisode[] tmpEpisode = new ExtraEpisode[SCROLL_INSTATIATE_COUNT];
            for (int i = 0; i < SCROLL_INSTATIATE_COUNT; i++)
            {
                tmpEpisode[i] = new ExtraEpisode();
            }
            int chapter = ScrollSnap.GetVerticalIndexMax() - vIndex;
            int tmpEpisodeIndex = 0;
            if (ExtraEpisodes != null)
            {
                for (int i = 0; i < ExtraEpisodes.Length; i++)
                {
                    if(ExtraEpisodes[i].grid_column != null)
                    {
                        // Page numbers start at 1, so page k collects the rows whose column equals
                        // pageColumns[k - 1]. A page number of 0 or above the page count matches
                        // no row, and collection stops after ten rows.
                        if (chapter > 0 && chapter <= pageColumns.Count && ExtraEpisodes[i].grid_column.Equals(pageColumns[chapter - 1]))
                        {
                            tmpEpisode[tmpEpisodeIndex] = ExtraEpisodes[i];
                            tmpEpisodeIndex++;
                            if (tmpEpisodeIndex == SCROLL_INSTATIATE_COUNT)
                            {
                                break;
                            }
                        }
                    }
                }
                // tmpEpisode always has ten slots, so only an empty ExtraEpisodes clears the
                // labels.
                if (ExtraEpisodes.Length > 0 && tmpEpisode.Length > 0)
                {
                    for (int i = 0; i < tmpEpisode.Length; i++)
                    {
                        if (tmpEpisode[i].event_master_id != null)
                        {
                            // For main rows, the first unread row after slot 0 shows its
                            // chapter_list over the slot count 10, an unread row in slot 0 shows 0
                            // over 10, and a read last slot shows "CLEAR!". Example: slots 0 to 3
                            // read and slot 4 unread with chapter_list "5" gives "episode 5/10".
                            if (tmpEpisode[i].event_master_id.Equals("0"))
                            {
                                if (tmpEpisode[(i)].is_read.Equals("0") && (i > 0))
                                {
                                    EpisodeName.text = tmpEpisode[i].episode_name;
                                    EpisodeCount.text = "episode " + tmpEpisode[i].chapter_list + "/" + tmpEpisode.Length;
                                    break;
                                }
                                else if (tmpEpisode[(i)].is_read.Equals("0"))
                                {
                                    EpisodeName.text = tmpEpisode[i].episode_name;
                                    EpisodeCount.text = "episode 0" + "/" + tmpEpisode.Length;
                                    break;
                                }
                                else if (i == tmpEpisode.Length - 1 && tmpEpisode[(i)].is_read.Equals("1"))
                                {
                                    EpisodeName.text = tmpEpisode[i].episode_name;
                                    EpisodeCount.text = "CLEAR!";
                                    break;
                                }
                            }
                            else
                            {
                                // The first event row ends the loop. Events with id 4 or above
                                // show that row's name, lower ids show a fixed event label, and
                                // neither shows a count; int.Parse throws on a non-numeric id.
                                if (int.Parse(tmpEpisode[i].event_master_id) >= 4)
                                {
                                    //cloud
                                    EpisodeCount.text = string.Empty;
                                    EpisodeName.text = tmpEpisode[i].episode_name;
                                }
                                else
                                {
                                    //バレンタイン
                                    EpisodeCount.text = string.Empty;
                                    EpisodeName.text = "イベントストーリー";
                                }
                                break;
                            }
                        }
                        else
                        {
                            // An empty slot reached before any label was set also shows the fixed
                            // event label, for example on a page whose number matched no row.
                            EpisodeCount.text = string.Empty;
                            EpisodeName.text = "イベントストーリー";
                            break;
                        }
                    }
                }
                else
                {
                    EpisodeCount.text = string.Empty;
                    EpisodeName.text = string.Empty;
                }
            }
        }
        else
        {
            // Plain path: the rows whose chapter string equals the page number, in list order; for
            // example, page 2 collects the chapter "2" rows.
            TEpisode[] tmpEpisode = new TEpisode[SCROLL_INSTATIATE_COUNT];
            int chapter = ScrollSnap.GetVerticalIndexMax() - vIndex;
            int tmpEpisodeIndex = 0;
            for (int i = 0; i < episodes.Length; i++)
            {
                if (episodes[i].chapter.Equals(chapter.ToString()))
                {
                    tmpEpisode[tmpEpisodeIndex] = episodes[i];
                    tmpEpisodeIndex++;
                }
            }
            // tmpEpisode.Length is always 10, so this branch runs whenever the character has any
            // episode. When no row matched, the loop does nothing and the labels keep their old
            // text.
            if (episodes.Length > 0 && tmpEpisode.Length > 0)
            {
                // Same labelling as for the main rows above, but bounded by the filled count, so
                // "CLEAR!" appears when the last collected row of the chapter is read; the
                // denominator is still the array length 10.
                for (int i = 0; i < tmpEpisodeIndex; i++)
                {
                    if (tmpEpisode[(i)].is_read.Equals("0") && (i > 0))
                    {
                        EpisodeName.text = tmpEpisode[i].episode_name;
                        EpisodeCount.text = "episode " + tmpEpisode[i].chapter_list + "/" + tmpEpisode.Length;
                        break;
                    }
                    else if (tmpEpisode[(i)].is_read.Equals("0"))
                    {
                        EpisodeName.text = tmpEpisode[i].episode_name;
                        EpisodeCount.text = "episode 0" + "/" + tmpEpisode.Length;
                        break;
                    }
                    else if (i == tmpEpisodeIndex - 1 && tmpEpisode[(i)].is_read.Equals("1"))
                    {
                        EpisodeName.text = tmpEpisode[i].episode_name;
                        EpisodeCount.text = "CLEAR!";
                        break;
                    }
                }
            }
            else
            {
                EpisodeCount.text = string.Empty;
                EpisodeName.text = string.Empty;
            }
        }
	}
    
	//スクロールビューにストーリーをセットする
    private void SetScrollView(){
		// Rebuilds every page from scratch. Destroy removes the old grids only at the end of the
		// frame, so they are still children while the new ones are added.
		foreach (Transform child in ScrollContents.transform) {
			GameObject.Destroy (child.gameObject);
		}

        // The four is_read_0 flags record that the first unread episode of a kind has been given
        // the current-episode cell: ordinary chapters, chapter 15, chapter 17 and merged main
        // rows. Later unread episodes of that kind get locked cells. The two flags named with 10
        // record that the last episode of chapter 14 or 15 is read, which opens chapter 15 or
        // chapter 17.
        bool b_is_read_0_basic = false;
        bool b_is_read_0_sp = false;
        bool b_is_read_0_lock = false;
        bool b_is_read_0_extra = false;
        bool is_read_14_10 = false;
        bool is_read_15_10 = false;
        bool b_is_grid = false;
        int gridIndex = 0;
        int cellIndex = 0;
        int nextGridIndex = 0;
        // "-" matches no real stage or event id, so the first map-event row is never treated as a
        // repeat.
        string stageId = "-";
        string eventMasterId = "-";
		GameObject grid = null;
        if (Me.instance.getPreCharaId().Equals("6") && Me.instance.isFinishTutorial())//shiroノマの場合
        {
            cellIndex = 0;
            // pageColumns is rebuilt in step with the pages created below.
            pageColumns.Clear();
            for (int i = 0; i < ExtraEpisodes.Length; i++)
            {
                // Rows without a column belong to unread stages and get no cell.
                if (ExtraEpisodes[i].grid_column == null)
                    {
                        continue;
                    }
                // A row whose column differs from that of the current page starts a new page, but
                // only if it passes the filters below. A filtered row adds no page, so the next
                // row of the same column is tested again. Rows that continue the current page skip
                // these filters.
                if (pageColumns.Count == 0 || !ExtraEpisodes[i].grid_column.Equals(pageColumns[pageColumns.Count - 1]))
                {
                    // Rows with is_play "0" never start a page, and while a map event is open its
                    // own rows do not either.
                    if (EventManager.Instance.IsOpen())
                    {
                        if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
                        {
                            //水着イベント中
                            if (ExtraEpisodes[i].event_master_id.Equals(EventManager.Instance.OpenEventData.event_master_id))
                            {
                                continue;
                            }
                            if (ExtraEpisodes[i].is_play != null && ExtraEpisodes[i].is_play.Equals("0"))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            //水着以外のイベント中
                            if (ExtraEpisodes[i].is_play != null && ExtraEpisodes[i].is_play.Equals("0"))
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        //イベント未開催中
                        if (ExtraEpisodes[i].is_play != null && ExtraEpisodes[i].is_play.Equals("0"))
                        {
                            continue;
                        }
                    }
                    // The page being closed is padded with disabled event cells up to ten cells.
                    if (b_is_grid)
                    {
                        int tmpCount = SCROLL_INSTATIATE_COUNT - grid.transform.childCount;
                        if (tmpCount > 0)
                        {
                            for (int j = 0; j < tmpCount; j++)
                            {
                                GameObject _cell = Instantiate(EpisodeListEvent) as GameObject;
                                InstaciateCellEvent(_cell, grid);
                                _cell.GetComponent<Button>().enabled = false;
                            }
                        }
                    }
                    grid = Instantiate(Grid) as GameObject;
                    grid.transform.SetParent(ScrollContents.transform);
                    grid.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                    // gridIndex counts pages and becomes the page count given to ScrollSnap;
                    // pageColumns gets one entry per page, in the same order.
                    gridIndex++;
                    pageColumns.Add(ExtraEpisodes[i].grid_column);
                    cellIndex = 0;
                    b_is_grid = true;
                }
                if (ExtraEpisodes[i].event_master_id.Equals("0"))
                {
                    if (ExtraEpisodes[i].is_read.Equals("1"))
                    {
                        // Read main rows are marked as costing no ticket before the popup copies
                        // them.
                        ExtraEpisodes[i].ticket = "0";
                        // A C# for-loop shares one loop variable across iterations, so each
                        // handler captures its own copy _i; capturing i would give the final value
                        // at tap time.
                        int _i = i;
                        GameObject _cell = Instantiate(EpisodeList) as GameObject;
                        InstaciateCellExtra(_cell, grid, _i);
                        _cell.transform.FindChild("NowIcon").gameObject.SetActive(false);
                        _cell.GetComponent<Button>().onClick.AddListener(() => {
                            Debug.Log("000001");
                            PopupManager.instance.ShowSelectPrologue(ConvertToTEpisode(ExtraEpisodes[_i]));
                        });
                    }
                    else if (ExtraEpisodes[i].is_read.Equals("0") && !b_is_read_0_extra)
                    {
                        int _i = i;
                        GameObject _cell = Instantiate(EpisodeList) as GameObject;
                        InstaciateCellExtra(_cell, grid, _i);
                        _cell.transform.FindChild("NowIcon").gameObject.SetActive(true);
                        b_is_read_0_extra = true;
                        _cell.GetComponent<Button>().onClick.AddListener(() => {
                            Debug.Log("000002");
                            PopupManager.instance.ShowSelectPrologue(ConvertToTEpisode(ExtraEpisodes[_i]));
                        });
                    }
                    else if (ExtraEpisodes[i].is_read.Equals("0") && b_is_read_0_extra)
                    {
                        int _i = i;
                        GameObject _cell = Instantiate(EpisodeListLocked) as GameObject;
                        InstaciateCellExtra(_cell, grid, _i);
                        _cell.GetComponent<Button>().onClick.AddListener(() => {
                            Debug.Log("000003");
                            PopupManager.instance.ShowAlertUnRelase(ConvertToTEpisode(ExtraEpisodes[_i]));
                        });
                    }
                }
                else
                {
                    // Event rows with is_play other than "1" get no cell.
                    if (ExtraEpisodes[i].is_play.Equals("1"))
                    {
                        if (EventManager.Instance.IsMap(ExtraEpisodes[i].event_master_id))
                        {
                            // For map events, only the first row of each stage in a run gets a
                            // cell; later rows with the same event and stage are skipped.
                            if (ExtraEpisodes[i].stage_id.Equals(stageId) && eventMasterId.Equals(ExtraEpisodes[i].event_master_id))
                            {
                                DebugUtil.Log("0001 : " + ExtraEpisodes[i].event_episode_id);
                                continue;
                            }
                            else
                            {
                                stageId = ExtraEpisodes[i].stage_id;
                                eventMasterId = ExtraEpisodes[i].event_master_id;
                            }
                        }
                        else if (EventManager.Instance.IsTalk(ExtraEpisodes[i].event_master_id))
                        {
                            // Unread talk-event rows are shown only while their own event is open.
                            if (EventManager.Instance.IsOpen())
                            {
                                //開催中
                                if (!ExtraEpisodes[i].event_master_id.Equals(EventManager.Instance.OpenEventData.event_master_id))
                                {
                                    if (ExtraEpisodes[i].is_read.Equals("0"))
                                    {
                                        DebugUtil.Log("0002 : " + ExtraEpisodes[i].event_episode_id);
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                //未開催
                                if (ExtraEpisodes[i].is_read.Equals("0"))
                                {
                                    DebugUtil.Log("0003 : " + ExtraEpisodes[i].event_episode_id);
                                    continue;
                                }
                            }
                        }
                        DebugUtil.Log("ExtraEpisodes [i].grid_column :: " + ExtraEpisodes[i].is_play + " :: " + ExtraEpisodes[i].event_master_id + " :: " + ExtraEpisodes[i].event_episode_id);
                        // A cell is made only for events that EventManager knows. The icon sprite
                        // is set whenever the download callback runs, whatever its success flag.
                        if (EventManager.Instance.GetEventDataById(ExtraEpisodes[i].event_master_id) != null)
                        {
                            int _i = i;
                            GameObject cell = Instantiate(EpisodeListEvent) as GameObject;
                            InstaciateCellEvent(cell, grid);
                            resRequest.GetEventGroupIcon("icon_s.png", ExtraEpisodes[i].event_master_id, (success, sp) => 
                            {
                                cell.gameObject.GetComponent<Image>().sprite = sp;
                                sp = null;
				            });
                            // Map-event cells open the past-story popup with the whole merged list
                            // converted, plus this row's stage number. Other event cells open the
                            // read or unread popup for that row alone.
                            if(EventManager.Instance.IsMap(ExtraEpisodes[i].event_master_id))
                            {
                                cell.GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    Debug.Log("000004 :: " + i);
                                    Debug.Log("000004 :: " + _i);
                                    DebugUtil.Log("index: " + _i);
                                    DebugUtil.Log("index event_episode_id: " + ExtraEpisodes[_i].event_episode_id);
                                    DebugUtil.Log("index grid_column: " + ExtraEpisodes[_i].grid_column);
                                    DebugUtil.Log("index stage_id: " + ExtraEpisodes[_i].stage_id);
                                    DebugUtil.Log("index event_master_id: " + ExtraEpisodes[_i].event_master_id);
                                    DebugUtil.Log("index is_read: " + ExtraEpisodes[_i].is_read);
                                    DebugUtil.Log("index is_play: " + ExtraEpisodes[_i].is_play);
                                    MypagePopupController.instance.ShowEventPastStoryPopup(ConvertToTEventEpisode(ExtraEpisodes), int.Parse(ExtraEpisodes[_i].stage_id), ExtraEpisodes[_i].event_master_id);
                                    

                                });
                            }
                            else if (ExtraEpisodes[i].is_read.Equals("1"))
                            {
                                cell.GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    Debug.Log("000005");
                                    PopupManager.instance.ShowSelectEventEpisodeReaded(ConvertToTEventEpisode(ExtraEpisodes[_i]));
                                });
                            }
                            else
                            {
                                cell.GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    Debug.Log("000006");
                                    PopupManager.instance.ShowSelectEventEpisodeNotReaded(ConvertToTEventEpisode(ExtraEpisodes[_i]));
                                });
                            }
                            cellIndex++;
                        }
                    }
                }
            }
            // The last page is padded the same way, since no later page closes it.
            if (b_is_grid)
            {
                int tmpCount = SCROLL_INSTATIATE_COUNT - grid.transform.childCount;
                if (tmpCount > 0)
                {
                    for (int j = 0; j < tmpCount; j++)
                    {
                        GameObject _cell = Instantiate(EpisodeListEvent) as GameObject;
                        InstaciateCellEvent(_cell, grid);
                        _cell.GetComponent<Button>().enabled = false;
                    }
                }
            }
            ScrollSnap.SetVerticalPages(gridIndex);


            // When returning from an event story, the view scrolls to the page of that episode's
            // column, or stays at the top when the column has no page. The id is cleared so this
            // happens only once.
            for (int i = 0; i < ExtraEpisodes.Length; i++)
            {
                // Main rows are ruled out by the "0" test before Equals is called on
                // event_episode_id, which is null for them.
                if (EventEpisodeIdFromStory != null && !ExtraEpisodes[i].event_master_id.Equals("0") && ExtraEpisodes[i].event_episode_id.Equals(EventEpisodeIdFromStory))
                {
                    int _x = pageColumns.IndexOf(ExtraEpisodes[i].grid_column);
                    if(_x < 0)
                    {
                        _x = 0;
                    }
                    StartCoroutine(SetEventScrollPosition(_x));
                    EventEpisodeIdFromStory = null;
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < episodes.Length; i++)
            {
                // A new page starts whenever a row's chapter differs from the page count so far.
                // This gives one page per chapter while rows come sorted by chapter with chapters
                // 1, 2, 3… and no gaps; for example, chapters 1, 1, 2 give pages 1 and 2.
                if (!episodes[i].chapter.Equals(gridIndex.ToString()))
                {
                    grid = Instantiate(Grid) as GameObject;
                    grid.transform.SetParent(ScrollContents.transform);
                    grid.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                    gridIndex++;
                }
                // Every read episode, including those of chapters 15 and 17, takes this branch, so
                // the chapter branches below see only unread episodes.
                if (episodes[i].is_read.Equals("1"))
                {
                    // A read episode costs no ticket; ConsumeTicket then sends "0" and skips
                    // saving the episode id.
                    episodes[i].ticket = "0";
                    int _i = i;
                    GameObject _cell = Instantiate(EpisodeList) as GameObject;
                    InstaciateCell(_cell, grid, _i);
                    _cell.transform.FindChild("NowIcon").gameObject.SetActive(false);
                    CheckIsStillOrVoice(_cell, _i);

                    
                    _cell.GetComponent<Button>().onClick.AddListener(() => {
                        // When the shown character is not the current one and is not "6", a tap
                        // asks for a character change instead of opening the story.
                        if (!PreCharaId.Equals(Me.instance.getCharaId()) && !PreCharaId.Equals("6"))
                        {
                            PopupManager.instance.ShowSelectCharaChange(PreCharaId);
                            return;
                        }
                        //shiroの場合
                        if (PreCharaId.Equals("6") && episodes[_i].chara_id.Equals("99"))
                        {
                            PopupManager.instance.ShowSelectPrologue(episodes[_i]);
                        }
                        else
                        {
                            CheckSpStory(episodes[_i]);
                        }
                    });

					// 好感度レベル15-ノービートーク 
					if (episodes [i].chapter.Equals ("14") && episodes [i].chapter_list.Equals ("10") && (episodes [i].is_read.Equals ("1"))) {
						// These flags are set while rows are processed in order, so the last
						// episodes of chapters 14 and 15 must come before chapters 15 and 17 in
						// the list.
						is_read_14_10 = true;
					}
					
					// 好感度レベル16-ノービートーク 
					if (episodes [i].chapter.Equals ("15") && episodes [i].chapter_list.Equals ("10") && (episodes [i].is_read.Equals ("1"))) {
						is_read_15_10 = true;
					}
				} 
				else if (episodes [i].chapter.Equals ("15"))
				{
					//特別トークストーリーの章前のレベルを開放するために取得
					for (int j = 0; j < episodes.Length; j++) {
						// NeedLv comes from the first chapter 15 row in the list and is recomputed
						// for each unread chapter 15 row.
						if (episodes [j].chapter.Equals ("15")) {
							NeedLv = int.Parse (episodes [j].lovers_level);
							break;
						}
					}

					//特別トークストーリー以外の条件
					if (int.Parse (Chara.instance.getLoversLevel ()) >= NeedLv && is_read_14_10) {
						// Chapter 15 opens when the lovers level reaches NeedLv and the last
						// episode of chapter 14 is read. Its first unread row is then current and
						// later rows are locked, using a separate flag so an unread ordinary
						// chapter does not lock it.
						if (episodes [i].is_read.Equals ("1")) {
							int _i = i;
							GameObject _cell = Instantiate (EpisodeList) as GameObject;
							InstaciateCell (_cell, grid, _i);
							_cell.transform.FindChild ("NowIcon").gameObject.SetActive (false);

							CheckIsStillOrVoice (_cell, _i);
							CheckIsGaoTalkIcon (_cell, _i);

							_cell.GetComponent<Button> ().onClick.AddListener (() => {
								if (!PreCharaId.Equals (Me.instance.getCharaId ()) && !PreCharaId.Equals ("6")) {
									PopupManager.instance.ShowSelectCharaChange (PreCharaId);
									return;
								} else if (PreCharaId.Equals ("6") && episodes [_i].chara_id.Equals ("99")) {
									PopupManager.instance.ShowSelectPrologue (episodes [_i]);
								} else {
									CheckSpStory (episodes [_i]);
								}
							});
						} else if (episodes [i].is_read.Equals ("0") && !b_is_read_0_sp) {
							int _i = i;
							GameObject _cell = Instantiate (EpisodeList) as GameObject;
							InstaciateCell (_cell, grid, _i);
							_cell.transform.FindChild ("NowIcon").gameObject.SetActive (true);

							CheckIsStillOrVoice (_cell, _i);
							CheckIsGaoTalkIcon (_cell, _i);

							b_is_read_0_sp = true;
							_cell.GetComponent<Button> ().onClick.AddListener (() => {
								if (!PreCharaId.Equals (Me.instance.getCharaId ()) && !PreCharaId.Equals ("6")) {
									PopupManager.instance.ShowSelectCharaChange (PreCharaId);
									return;
								} else if (PreCharaId.Equals ("6")) {
									PopupManager.instance.ShowSelectPrologue (episodes [_i]);
								} else {
									CheckSpStory (episodes [_i]);
								}
							});
						} else if (episodes [i].is_read.Equals ("0") && b_is_read_0_sp) {
							int _i = i;
							GameObject _cell = Instantiate (EpisodeListLocked) as GameObject;
							InstaciateCell (_cell, grid, _i);
							CheckIsStillOrVoice (_cell, _i);
							CheckIsGaoTalkIcon (_cell, _i);
							_cell.GetComponent<Button> ().onClick.AddListener (() => {
								if (!PreCharaId.Equals (Me.instance.getCharaId ()) && !PreCharaId.Equals ("6")) {
									PopupManager.instance.ShowSelectCharaChange (PreCharaId);
									return;
								} else {
									PopupManager.instance.ShowAlertUnRelase (episodes [_i]);
								}
							}); 
						}
					} else {
						// Closed chapter 15: every row is locked. A tap shows the unreleased alert
						// when the level is already high enough, and otherwise shows the
						// special-story description.
						int _i = i;
						GameObject _cell = Instantiate (EpisodeListLocked) as GameObject;
						InstaciateCell (_cell, grid, _i);
						CheckIsStillOrVoice (_cell, _i);
						CheckIsGaoTalkIcon (_cell, _i);
						_cell.GetComponent<Button> ().onClick.AddListener (() => {
							if (!PreCharaId.Equals (Me.instance.getCharaId ()) && !PreCharaId.Equals ("6")) {
								PopupManager.instance.ShowSelectCharaChange (PreCharaId);
								return;
							} else if (int.Parse (Chara.instance.getLoversLevel ()) >= NeedLv) {
								PopupManager.instance.ShowAlertUnRelase (episodes [_i]);
							} else {
								MypagePopupController.instance.ShowSimpleSpDescription ();
							}
						});
					}

					
				}
				//好感度レベルノービートーク章の処理
                else if (episodes[i].chapter.Equals("17"))
				{
                    // Chapter 17 follows the same first-unread rule, but opens only after the last
                    // episode of chapter 15 is read, with no level check.
                    if (is_read_15_10)
                    {
                        if (episodes[i].is_read.Equals("1"))
                        {
                            int _i = i;
                            GameObject _cell = Instantiate(EpisodeList) as GameObject;
                            InstaciateCell(_cell, grid, _i);
                            _cell.transform.FindChild("NowIcon").gameObject.SetActive(false);

                            CheckIsStillOrVoice(_cell, _i);
                            CheckIsGaoTalkIcon(_cell, _i);

                            Debug.Log(episodes[_i].episode_id + ":" + episodes[_i].is_special);
                            
                            _cell.GetComponent<Button>().onClick.AddListener(() => {
                                if (!PreCharaId.Equals(Me.instance.getCharaId()) && !PreCharaId.Equals("6"))
                                {
                                    PopupManager.instance.ShowSelectCharaChange(PreCharaId);
                                    return;
                                }
                                else if (PreCharaId.Equals("6") && episodes[_i].chara_id.Equals("99"))
                                {
                                    PopupManager.instance.ShowSelectPrologue(episodes[_i]);
                                }
                                else
                                {
                                    CheckSpStory(episodes[_i]);
                                }
                            });
                        }
                        else if (episodes[i].is_read.Equals("0") && !b_is_read_0_lock)
                        {
                            int _i = i;
                            GameObject _cell = Instantiate(EpisodeList) as GameObject;
                            InstaciateCell(_cell, grid, _i);
                            _cell.transform.FindChild("NowIcon").gameObject.SetActive(true);
                            CheckIsStillOrVoice(_cell, _i);
                            CheckIsGaoTalkIcon(_cell, _i);
                            b_is_read_0_lock = true;
                            _cell.GetComponent<Button>().onClick.AddListener(() => {
                                if (!PreCharaId.Equals(Me.instance.getCharaId()) && !PreCharaId.Equals("6"))
                                {
                                    PopupManager.instance.ShowSelectCharaChange(PreCharaId);
                                    return;
                                }
                                else if (PreCharaId.Equals("6"))
                                {
                                    PopupManager.instance.ShowSelectPrologue(episodes[_i]);
                                }
                                else
                                {
                                    CheckSpStory(episodes[_i]);
                                }
                            });
                        }
                        else if (episodes[i].is_read.Equals("0") && b_is_read_0_lock)
                        {
                            int _i = i;
                            GameObject _cell = Instantiate(EpisodeListLocked) as GameObject;
                            InstaciateCell(_cell, grid, _i);
                            CheckIsStillOrVoice(_cell, _i);
                            CheckIsGaoTalkIcon(_cell, _i);
                            _cell.GetComponent<Button>().onClick.AddListener(() => {
                                if (!PreCharaId.Equals(Me.instance.getCharaId()) && !PreCharaId.Equals("6"))
                                {
                                    PopupManager.instance.ShowSelectCharaChange(PreCharaId);
                                    return;
                                }
                                else
                                {
                                    PopupManager.instance.ShowAlertUnRelase(episodes[_i]);
                                }
                            });
                        }
                    }
                    else
                    {
                        int _i = i;
                        GameObject _cell = Instantiate(EpisodeListLocked) as GameObject;
                        InstaciateCell(_cell, grid, _i);
                        CheckIsStillOrVoice(_cell, _i);
                        CheckIsGaoTalkIcon(_cell, _i);
                        _cell.GetComponent<Button>().onClick.AddListener(() => {
                            if (!PreCharaId.Equals(Me.instance.getCharaId()) && !PreCharaId.Equals("6"))
                            {
                                PopupManager.instance.ShowSelectCharaChange(PreCharaId);
                                return;
                            }
                            else
                            {
                                PopupManager.instance.ShowAlertUnRelase(episodes[_i]);
                            }
                        });
                    }
				}
				// 通常ストーリー
                else if (episodes[i].is_read.Equals("0") && !b_is_read_0_basic) {
					// Other chapters: the first unread row in list order is current and every
					// later unread row is locked, so the list must run in reading order.
					int _i = i;
					GameObject _cell = Instantiate (EpisodeList) as GameObject;

					InstaciateCell (_cell, grid, _i);
					_cell.transform.FindChild ("NowIcon").gameObject.SetActive (true);
					CheckIsStillOrVoice (_cell, _i);
					CheckIsGaoTalkIcon (_cell, _i);
					b_is_read_0_basic = true;
					_cell.GetComponent<Button> ().onClick.AddListener (() => {
						if (!PreCharaId.Equals (Me.instance.getCharaId ()) && !PreCharaId.Equals ("6")) {
							PopupManager.instance.ShowSelectCharaChange (PreCharaId);
							return;
						} else if (PreCharaId.Equals ("6")) {
							PopupManager.instance.ShowSelectPrologue (episodes [_i]);
						} else {
							CheckSpStory (episodes [_i]);
						}
					});
				} else if (episodes [i].is_read.Equals ("0") && b_is_read_0_basic) {
					int _i = i;
					GameObject _cell = Instantiate (EpisodeListLocked) as GameObject;
					InstaciateCell (_cell, grid, _i);
					CheckIsStillOrVoice (_cell, _i);
					CheckIsGaoTalkIcon (_cell, _i);
					_cell.GetComponent<Button> ().onClick.AddListener (() => {
						if (!PreCharaId.Equals (Me.instance.getCharaId ()) && !PreCharaId.Equals ("6")) {
							PopupManager.instance.ShowSelectCharaChange (PreCharaId);
							return;
						} else {
							PopupManager.instance.ShowAlertUnRelase (episodes [_i]);
						}
					}); 
				}
				
				
			}
		
        // The page count is set before SetScrollPosition pages forward.
        ScrollSnap.SetVerticalPages (gridIndex);

        StartCoroutine(SetScrollPosition(episodes));
    }
    }
    /// <summary>
    /// Copies the main-story fields of a merged row into a TEpisode for the popups; chapter,
    /// grid_column and the event fields are not copied.
    /// </summary>
    private TEpisode ConvertToTEpisode(ExtraEpisode extraEpisodes)
    {
        TEpisode episode = new TEpisode();
        episode.episode_id = extraEpisodes.episode_id;
        episode.next_episode_id = extraEpisodes.next_episode_id;
        episode.episode_name = extraEpisodes.episode_name;
        episode.episode_title = extraEpisodes.episode_title;
        episode.chara_id = extraEpisodes.chara_id;
        episode.chapter_list = extraEpisodes.chapter_list;
        episode.outline = extraEpisodes.outline;
        episode.still_id = extraEpisodes.still_id;
        episode.is_read = extraEpisodes.is_read;
        episode.select1_reward = extraEpisodes.select1_reward;
        episode.select2_reward = extraEpisodes.select2_reward;
        episode.ticket = extraEpisodes.ticket;
        episode.lovers_level = extraEpisodes.lovers_level;
        episode.is_special = extraEpisodes.is_special;
        episode.sample_voice = extraEpisodes.sample_voice;
        episode.sample_voice_text = extraEpisodes.sample_voice_text;
        return episode;
    }
    /// <summary>
    /// Copies the event fields of one merged row; a main row gives a TEventEpisode whose event
    /// fields are null.
    /// </summary>
    private TEventEpisode ConvertToTEventEpisode(ExtraEpisode extraEpisodes)
    {
        TEventEpisode episode = new TEventEpisode();
        episode.event_episode_id = extraEpisodes.event_episode_id;
        episode.episode_name = extraEpisodes.episode_name;
        episode.episode_title = extraEpisodes.episode_title;
        episode.chara_id = extraEpisodes.chara_id;
        episode.chapter_list = extraEpisodes.chapter_list;
        episode.outline = extraEpisodes.outline;
        episode.still_id = extraEpisodes.still_id;
        episode.is_read = extraEpisodes.is_read;
        episode.event_master_id = extraEpisodes.event_master_id;
        episode.is_play = extraEpisodes.is_play;
        episode.stage_id = extraEpisodes.stage_id;
        episode.gem = extraEpisodes.gem;
        episode.kind = extraEpisodes.kind;
        episode.event_episode_talk_id = extraEpisodes.event_episode_talk_id;
        episode.item_id = extraEpisodes.item_id;
        episode.gem_talk = extraEpisodes.gem_talk;
        episode.thumb_file_name = extraEpisodes.thumb_file_name;
        
        return episode;
    }
    /// <summary>
    /// Converts every merged row, main rows included, in the same order, so indices match
    /// ExtraEpisodes.
    /// </summary>
    private TEventEpisode[] ConvertToTEventEpisode(ExtraEpisode[] extraEpisodes)
    {
        TEventEpisode[] episodes = new TEventEpisode[extraEpisodes.Length];
        for(int i = 0; i< extraEpisodes.Length; i++)
        {
            episodes[i] = new TEventEpisode();
            episodes[i].event_episode_id = extraEpisodes[i].event_episode_id;
            episodes[i].episode_name = extraEpisodes[i].episode_name;
            episodes[i].episode_title = extraEpisodes[i].episode_title;
            episodes[i].chara_id = extraEpisodes[i].chara_id;
            episodes[i].chapter_list = extraEpisodes[i].chapter_list;
            episodes[i].outline = extraEpisodes[i].outline;
            episodes[i].still_id = extraEpisodes[i].still_id;
            episodes[i].is_read = extraEpisodes[i].is_read;
            episodes[i].event_master_id = extraEpisodes[i].event_master_id;
            episodes[i].is_play = extraEpisodes[i].is_play;
            episodes[i].stage_id = extraEpisodes[i].stage_id;
            episodes[i].gem = extraEpisodes[i].gem;
            episodes[i].kind = extraEpisodes[i].kind;
            episodes[i].event_episode_talk_id = extraEpisodes[i].event_episode_talk_id;
            episodes[i].item_id = extraEpisodes[i].item_id;
            episodes[i].gem_talk = extraEpisodes[i].gem_talk;
            episodes[i].thumb_file_name = extraEpisodes[i].thumb_file_name;
        }
        return episodes;
    }

    /// <summary>
    /// Waits 0.1 seconds, then pages forward with NextPage. The first block handles a return from
    /// the last episode of chapter 14, 15 or 16: it clears the id so no jump to that episode
    /// happens and, when the lovers level is below NeedLv, shows the special-story description. The
    /// code then falls through to the unread scroll below.
    /// </summary>
    private IEnumerator SetScrollPosition(TEpisode[] episodes){
        yield return new WaitForSeconds(0.1f);
        //セットすべきページ数を判定(リザルトからの遷移)
        if (StringUtil.isNotNullOrNotEmpty(EpisodeIdFromStory)) {
			for (int i = 0; i < episodes.Length; i++) {
				if (episodes[i].episode_id.Equals(EpisodeIdFromStory)) {
					//ノービートーク行く前のスクロール座標
					if (episodes [i].chapter.Equals ("14") && episodes [i].chapter_list.Equals ("10") ||
					   episodes [i].chapter.Equals ("15") && episodes [i].chapter_list.Equals ("10") ||
					    episodes [i].chapter.Equals ("16") && episodes [i].chapter_list.Equals ("10")) {

						EpisodeIdFromStory = null;

						if (int.Parse (Chara.instance.getLoversLevel ()) < NeedLv) {
							MypagePopupController.instance.ShowSimpleSpDescription ();
						}
						break;
					}
				}
			}
		}

		if (StringUtil.isNotNullOrNotEmpty(EpisodeIdFromStory)) {
			for (int i = 0; i < episodes.Length; i++) {
				if (episodes [i].episode_id.Equals (EpisodeIdFromStory)) {
					// A return from a chapter's last episode (chapter_list "10") makes chapter
					// NextPage calls, except for episode ids "1" and "17"; any other return makes
					// chapter minus 1 calls. Example: chapter "3" episode 4 makes two calls, and
					// chapter "3" episode 10 makes three.
					if (episodes [i].chapter_list.Equals ("10") && !episodes [i].episode_id.Equals ("1") && !episodes [i].episode_id.Equals ("17")) {
						for (int j = 0; j < int.Parse (episodes [i].chapter); j++) {
							ScrollSnap.NextPage ();
						}
					} else {
						for (int j = 0; j < int.Parse (episodes [i].chapter) - 1; j++) {
							ScrollSnap.NextPage ();
						}
					}
					EpisodeIdFromStory = null;
					break;
				}
			}
		} else {
			//未読となっている最もゲーム内シナリオとしては最先端の章へスクロールさせる
            bool isPushNext = false;
			// Without an id, the view pages to the chapter of the first unread episode in list
			// order: chapter minus 1 calls, plus one more for chapter 16, or for chapter 15 when
			// the level is below NeedLv.
			for (int i = 0; i < episodes.Length; i++) {
				if (episodes [i].is_read.Equals ("0")) {
					for (int j = 0; j < int.Parse (episodes [i].chapter) - 1; j++) {
						ScrollSnap.NextPage ();
                    }
                    isPushNext = true;
					if (episodes[i].chapter.Equals("15") && int.Parse (Chara.instance.getLoversLevel ()) < NeedLv) {
						ScrollSnap.NextPage ();
						break;
					} else if (episodes [i].chapter.Equals ("16")) {
						ScrollSnap.NextPage ();
						break;
					}
					break;
				}
			}
            //全章 既読の場合の処理
            if(!isPushNext){
				// When every episode is read, the view makes 16 NextPage calls.
				for (int j = 0; j < 16; j++) {
					ScrollSnap.NextPage ();
				}
				
            }
        }
    }    
    
    /// <summary>
    /// Moves maxIndex pages forward after the same 0.1-second wait; maxIndex is the page's position
    /// in pageColumns, so 0 leaves the view where it is.
    /// </summary>
    private IEnumerator SetEventScrollPosition(int maxIndex)
    {
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < maxIndex; i++)
        {
            ScrollSnap.NextPage();
        }
    }

	//スペシャルストーリの判定を実施する
	private void CheckSpStory(TEpisode _episodes){
		// is_special "1" opens the voice story popup, "2" opens the special story popup, and any
		// other value opens the ticket popup with false.
		if (_episodes.is_special.Equals ("1")) {
			MypagePopupController.instance.ShowSpVoiceStory (_episodes);
		} else if (_episodes.is_special.Equals ("2")) {
			MypagePopupController.instance.ShowSpStory (_episodes);
		} else {
			MypagePopupController.instance.ShowTicketConsume(_episodes, false);
		}
	}

	//スクロールビューのセルを表示
	private void InstaciateCell(GameObject _cell, GameObject _grid, int index){
		// Labels a cell "chapter-chapter_list". Rows with chara_id "99" show chapter 0, and
		// chapters above 15 show one lower; for example, chapter 17 episode 3 shows "16-3".
		_cell.transform.SetParent (_grid.transform);
		_cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
		string chapterText = episodes [index].chapter + "-" + episodes [index].chapter_list;
		if (episodes [index].chara_id.Equals ("99")) {
			chapterText = "0-" + episodes [index].chapter_list;
		}
        else if(int.Parse(episodes[index].chapter) > 15)
        {
            chapterText = (int.Parse(episodes[index].chapter)-1) + "-" + episodes[index].chapter_list;
        }

		_cell.transform.FindChild ("Text").GetComponent<Text> ().text = chapterText;
    }
    private void InstaciateCellExtra(GameObject _cell, GameObject _grid, int index)
    {
        _cell.transform.SetParent(_grid.transform);
        _cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        string chapterText = "0-" + ExtraEpisodes[index].chapter_list;

        _cell.transform.FindChild("Text").GetComponent<Text>().text = chapterText;
    }
    private void InstaciateCellEvent(GameObject _cell, GameObject _grid)
    {
        _cell.transform.SetParent(_grid.transform);
        _cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
    }
    private void CheckIsStillOrVoice(GameObject _cell, int index)
    {
        if (episodes[index].is_special.Equals("0"))
        {
            _cell.transform.FindChild("Still").gameObject.SetActive(false);
            _cell.transform.FindChild("Voice").gameObject.SetActive(false);
        }
        else if (episodes[index].is_special.Equals("1"))
        {
            _cell.transform.FindChild("Still").gameObject.SetActive(false);
            _cell.transform.FindChild("Voice").gameObject.SetActive(true);
        }
        else if (episodes[index].is_special.Equals("2"))
        {
            _cell.transform.FindChild("Still").gameObject.SetActive(true);
            _cell.transform.FindChild("Voice").gameObject.SetActive(false);
        }
    }

    //ロマンスアイコン設定
    private void CheckIsGaoTalkIcon(GameObject cell, int index){
		// The last episode of chapters 2, 6, 11, 15 and 17 turns the icon on. The icon is never
		// turned off here, so other cells keep the prefab's state.
		if ((episodes[index].chapter.Equals("2") && episodes[index].chapter_list.Equals("10")) ||
			(episodes[index].chapter.Equals("6") && episodes[index].chapter_list.Equals("10")) ||
            (episodes[index].chapter.Equals("11") && episodes[index].chapter_list.Equals("10")) || 
			(episodes[index].chapter.Equals("15") && episodes[index].chapter_list.Equals("10") ||
            episodes[index].chapter.Equals("17") && episodes[index].chapter_list.Equals("10"))) {
			cell.transform.FindChild("GaoIcon").gameObject.SetActive(true);
        }
	}

	//ストーリーのチャージチケット消費をサーバー通信
	public void ConsumeTicket(TEpisode _episode){
		// Asks the server to spend the episode's ticket. On success it updates local progress and
		// mission state, refreshes the character data, and loads the Story scene with
		// StoryController.episode set.
		LoadingManager.Instance.ViewLoadingProcess();
        tEpisode.ConsumeTicket(_episode.episode_id, _episode.ticket, delegate (bool isUpdateSuccess) {
            if (isUpdateSuccess)
            {
                // Clears the saved progress keys before new ones may be written.
                PlayerPrefs.DeleteKey("story_cnt");
                PlayerPrefs.DeleteKey("selected");
                PlayerPrefs.DeleteKey("save_episode_id");
                PlayerPrefs.DeleteKey("save_is_special");

                // A ticket of "0", as set for read episodes, skips saving the episode id and
                // special flag.
                if (!_episode.ticket.Equals("0"))
                {
                    PlayerPrefs.SetInt("save_episode_id", int.Parse(_episode.episode_id));
                    PlayerPrefs.SetInt("save_is_special", StoryController.isSpecial);
                }
                Debug.Log("StoryController.isSpecial: " + StoryController.isSpecial);
                // A positive StoryController.isSpecial clears beginner mission "9"; any other
                // value is stored back as 0.
                if (StoryController.isSpecial > 0)
                {
                    UserStatusManager.instance.ClearBeginnerMisson("9");
                }
                else
                {
                    StoryController.isSpecial = 0;
                }
                // Keeps a running total of tickets spent; for example, 3 already spent plus a
                // ticket of "2" reaches 5 and clears mission "3". int.Parse throws on a
                // non-numeric ticket.
                PlayerPrefs.SetInt("consume_ticket_count", PlayerPrefs.GetInt("consume_ticket_count") + int.Parse(_episode.ticket));
                if (PlayerPrefs.GetInt("consume_ticket_count") >= 5)
                {
                    UserStatusManager.instance.ClearBeginnerMisson("3");
                }
                // With no free tickets left, the local notification with id 1 is cancelled.
                if (int.Parse(Me.instance.getFreeTicket()) <= 0)
                {
                    NativeReciver.Instance.CancelLocalNotificationById(1);
                }
                Charas = gameObject.AddComponent<Api.CharaAPI>();
                // The scene changes only after the character data update succeeds.
                Charas.CharaUpdate(delegate (bool isSuccess) {
                    if (isSuccess) {
                        LoadingManager.Instance.HiddenLoadingProcess();
                        StoryController.episode = _episode;
                        AppUtil.LoadLevel("Story");
                    }
                    else
                    {
                        FindObjectOfType<PopupManager>().ShowNetWorkErrDialog();
                    }
                });

            }
            else
            {
                PopupManager.instance.ShowNetWorkErrDialog();
            }
        });
	}

    public void ChangeCharaId(string newCharaId)
    {
        LoadingManager.Instance.ViewLoadingProcess();
        // Switches the user's current character on the server. On success it refreshes the header
        // flag, the voice list when one exists, the socket connection, the change button and the
        // story list.
        tUser.ChangeCharaId(newCharaId, delegate (bool isUserUpdateSuccess)
        {
            if (isUserUpdateSuccess)
            {
                LoadingManager.Instance.HiddenLoadingProcess();
                HeaderController.instance.SettedLv = false;
                //変更完了のダイアログ表示、他更新処理を通す
                PlayerPrefs.SetString("before_levelup_lovers_point", Chara.instance.getLoversLevel());
                if (MypageVoiceController.Instance != null)
                {
                    MypageVoiceController.Instance.UpdateVoiceListForCharaChange();
                }
                PopupManager.instance.ShowAlertChangeCharaComplete(newCharaId);
                SocketIOManager.instance.ConnectAndSetting();
                CharaChangeBtnControl();
                SetStoryData();
            }
        }
        );
    }
    //キャラを変更してスクロールを止める
    public void InitScrollPosition()
    {
        ScrollSnap.InitScrollPosition();
    }

    /// <summary>
    /// One merged row that holds either a main episode or an event episode. event_master_id "0"
    /// marks main rows, whose event fields and stage_id are null, while event rows have null
    /// main-only fields. grid_column names the page, and null means the row appears on no page.
    /// </summary>
    public class ExtraEpisode
    {
        public string episode_id;
        public string next_episode_id;
        public string event_episode_id;
        public string episode_name;
        public string episode_title;
        public string chara_id;
        public string chapter;
        public string chapter_list;
        public string outline;
        public string still_id;
        public string is_read;
        public string event_master_id;
        public string select1_reward;
        public string select2_reward;
        public string ticket;
        public string lovers_level;
        public string is_special;
        public string sample_voice;
        public string sample_voice_text;
        public string grid_column;

        public string is_play;
        public string stage_id;
        public string gem;
        public string kind;
        public string event_episode_talk_id;
        public string item_id;
        public string gem_talk;
        public string thumb_file_name;
    }


    public void CharaChangeBtnControl(){
        // The change button shows only after the tutorial, and only when the shown character is
        // neither the current one nor "6".
        if(Me.instance.isFinishTutorial())
        {
            if (PreCharaId.Equals(Me.instance.getCharaId()) || PreCharaId.Equals("6"))
            {
                CharaChangeBtn.gameObject.SetActive(false);

            }
            else
            {
                CharaChangeBtn.gameObject.SetActive(true);
            }
        }
        else
        {
            CharaChangeBtn.gameObject.SetActive(false);
        }
    }
    public void OnClickCharaChangeBtn(){
        PopupManager.instance.ShowSelectCharaChange(PreCharaId);
    }
}
