/*
 * Builds the scrolling map screen for the currently open event. Init fetches the event's episodes.
 * When the event's progress is below 2, it marks the first episode as the prologue and opens its
 * story. Otherwise it fetches map rows, and MapCellSetting turns them into cells, loads the footer
 * and gacha banners and scrolls to a stored place. A separate path, MapSetting, walks the episodes
 * over fixed stage objects and sets sprites, icons, connecting lines and click popups, with side
 * branches for gacha and talk stages. Those steps share StageId, StagePos and isStop across
 * iterations, so they depend on episode order.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using Api;
using System;

/// <summary>
/// Awake adds the API components, and Start then runs Init once; the map and stage views are built
/// from the API callbacks rather than in Update.
/// </summary>
public class EventMapSetting : MonoBehaviour
{
  

    [SerializeField]
    private GameObject[] Cells;        //ステージ配置場所

    /// <summary>
    /// Indexed by each episode's stage_id parsed as an int, so every stage_id used must be a valid
    /// index; WriteClearLine also reads the next index.
    /// </summary>
    [SerializeField]
    private GameObject[] Stages;       //ステージ

    /// <summary>
    /// Indexed by the same stage_id as Stages; entries may be left null in the inspector, and the
    /// gacha branch checks for that before use.
    /// </summary>
    [SerializeField]
    private GameObject[] StagesGacha;  //ガシャステージ

    /// <summary>
    /// Indexed by stage_id like Stages; a null entry skips the talk-stage drawing in
    /// BranchTalkStage.
    /// </summary>
    [SerializeField]
    private GameObject[] StagesTalk;   //トークステージ

    [SerializeField]
    private Sprite BgValid;            //エピソードステージ有効時の背景

    [SerializeField]
    private Sprite BgInvalid;          //エピソードステージ無効時の背景

    [SerializeField]
    private Image FooterBanner;        //フッター画像

    [SerializeField]
    private Image GachaBanner;        //ガシャバナー画像

    /// <summary>
    /// Picked by the gacha item's chara_id, where "1" to "5" map to indices 0 to 4, so it needs at
    /// least five sprites when those ids occur.
    /// </summary>
    [SerializeField]
    private Sprite[] BgValidGachaList;     //ガシャステージ有効時の背景

    [SerializeField]
    private Sprite[] BgInvalidGachaList;   //ガシャステージ無効時の背景

    public ScrollRect ScrollR;

    /// <summary>
    /// Set from each new episode's stage_id as MapSetting walks the list; SettingByIsRead and parts
    /// of BranchGachaItemStage read this field instead of taking the id as a parameter.
    /// </summary>
    private int StageId;               //確認するステージのID
    /// <summary>
    /// Set to the current stage when an unread episode is shown, and to the last index when the
    /// final stage is read; MapSetting divides it by Stages.Length - 1 to get the scroll position.
    /// </summary>
    private int StagePos;              //タップ出来るステージのIDかつ画面内のステージのIDを比較した時に小さい方
    /// <summary>
    /// Turns true when an unread episode is shown and false when a read one is. Each later stage
    /// copies it before drawing, so every stage after the first unread one gets BgInvalid until a
    /// read episode resets it.
    /// </summary>
    private bool isStop;               //タップ出来るステージか否か
    /// <summary>
    /// Set before the first request so repeat calls to Init send nothing.
    /// </summary>
    private bool isInit;               //初期化終わったよんー

    //クロス要素
    private Api.TEventEpisodeAPI tEventEpisodeAPI;
    /// <summary>
    /// Loads the footer and gacha banner sprites for both map paths.
    /// </summary>
    private Api.ResRequest resRequest;
    private Api.TEventMapAPI TEventMapAPI;
    /// <summary>
    /// Map rows from the first element of the RequestAll result; each row becomes one instantiated
    /// cell.
    /// </summary>
    private TEventMap[] eventMap;

    /// <summary>
    /// Holds the delayed-animation coroutine most recently started by SettingByIsRead, so a read
    /// episode can stop it.
    /// </summary>
    Coroutine StageAnimCoroutine;

    /// <summary>
    /// Assigned only on the map path; MapCellSetting reads EventEpisodes[0] for its PlayerPrefs
    /// key, so it must hold at least one episode by then.
    /// </summary>
    private TEventEpisode[] EventEpisodes;

    public GameObject Maps;
    public GameObject MapCell;

    /// <summary>
    /// Only the first entry is handed to the scene's EventLimitStory component.
    /// </summary>
    public TEventLimitStory[] EventLimitStory;

    /// <summary>
    /// Raised to the largest numeric id found among the rows' first episodes. It starts from
    /// whatever value it already holds, since public fields are serialized by Unity.
    /// </summary>
    public int max_map_event_episode_id;
    /// <summary>
    /// Updated only when the row that raises the maximum id has is_talk "0"; otherwise it keeps its
    /// earlier value.
    /// </summary>
    public int max_map_event_episode_place;
      

    /// <summary>
    /// Awake runs before Start, so the three API components exist by the time Init sends its first
    /// request.
    /// </summary>
    private void Awake()
    {
        tEventEpisodeAPI = this.gameObject.AddComponent<TEventEpisodeAPI>();
        resRequest = this.gameObject.AddComponent<ResRequest>();
        TEventMapAPI = this.gameObject.AddComponent<TEventMapAPI>();
    }

    // Use this for initialization
    void Start()
    {
        Init();
    }

    /// <summary>
    /// Public so it can be called again, but the isInit flag makes only the first call do anything.
    /// Control continues only inside the request callbacks, so map fields stay empty until the
    /// server answers.
    /// </summary>
    public void Init()
    {
        if (!isInit)
        {
            isInit = true;

            // The loading overlay stays up until the episode request returns, and it is hidden
            // before either branch runs.
            LoadingManager.Instance.ViewLoadingProcess();

            tEventEpisodeAPI.RequestById(
                EventManager.Instance.OpenEventData.event_master_id,
                (_isSuccess, _eventEpisodes) =>
                {
                    LoadingManager.Instance.HiddenLoadingProcess();

                    if (_isSuccess)
                    {
                        // progress is a string; int.Parse throws if it is not numeric. Below 2,
                        // the first episode is treated as the prologue and no map is built.
                        if(int.Parse(EventManager.Instance.OpenEventData.progress) < 2)
                        {
                            TEventEpisode prologueEpisode = _eventEpisodes[0];

                            // Stays empty when the prologue has no still_id, and ReadPrologue
                            // receives that empty string.
                            string stillId = string.Empty;     

                            if (StringUtil.isNotNullOrNotEmpty(prologueEpisode.still_id))
                            {
                                stillId = prologueEpisode.still_id;
                            }            

                            LoadingManager.Instance.ViewLoadingProcess();

                            // Marks the prologue as read on the server; only after that succeeds
                            // does the story open, and a failure shows the network error dialog.
                            tEventEpisodeAPI.ReadPrologue(
                                prologueEpisode.event_episode_id,
                                stillId,
                                (isUpdateSuccess) =>
                                {
                                    LoadingManager.Instance.HiddenLoadingProcess();

                                    if (isUpdateSuccess)
                                    {
                                        EventMapController.Instance.ReadEventStory(prologueEpisode);
                                    }
                                    else
                                    {
                                        PopupManager.instance.ShowNetWorkErrDialog();
                                    }
                                }
                            );
                        }
                        else
                        {
                            // Stored before the map request so MapCellSetting and the limit story
                            // can read the episodes when the map callback runs.
                            EventEpisodes = _eventEpisodes;

                            TEventMapAPI.RequestAll(
                            (_isMapSuccess, _eventMapLimitStory) =>
                            {

                                // A failed map request leaves the screen unbuilt, and this branch
                                // shows no dialog.
                                if (_isMapSuccess)
                                {
                                    eventMap = _eventMapLimitStory[0].t_event_map;
                                    EventLimitStory = _eventMapLimitStory[0].t_event_limit_story;

                                    MapCellSetting();
                                }
                            });
                        }
               
                    }
                    else
                    {
                        PopupManager.instance.ShowNetWorkErrDialog();
                    }
                });
        }

    }

    /// <summary>
    /// Mapセル設置
    /// </summary>
    private void MapCellSetting()
    {
        // Old cells are removed so that rebuilding does not stack duplicates; Unity's Destroy
        // takes effect at the end of the frame.
        foreach (Transform child in Maps.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        if (this.eventMap != null)
        {
            // 初回アクセス時によみこんだDATAのplaceを通知座標に設定する.
            if(!PlayerPrefs.HasKey("PUSH_" + EventEpisodes[0].event_master_id)) {
                for (int i = 0 ; i < this.eventMap.Length; i ++) {
                    if(this.eventMap[i].is_talk.Equals("99")) {
                        PlayerPrefs.SetString("PUSH_" + EventEpisodes[0].event_master_id, this.eventMap[i].place);
                    }
                }
            }

            Debug.Log("EventEpisodes :: " + PlayerPrefs.GetString("PUSH_" + EventEpisodes[0].event_master_id));

            // Only the first episode of each row counts, and rows with null episodes or an empty
            // id are skipped. With first ids "3", "7" and "5", the maximum ends at 7.
            for(int i = 0; i < eventMap.Length; i ++) {
                if (this.eventMap[i].event_episodes != null) {
                    if (!this.eventMap[i].event_episodes[0].event_episode_id.Equals(string.Empty)) {

                        if(int.Parse(this.eventMap[i].event_episodes[0].event_episode_id) > this.max_map_event_episode_id) {
                            this.max_map_event_episode_id     = int.Parse(this.eventMap[i].event_episodes[0].event_episode_id);
                            if(this.eventMap[i].is_talk.Equals("0")) {
                                this.max_map_event_episode_place  = int.Parse(this.eventMap[i].place);
                            }
                        }
                    }
                }
            }


            // セルを挿入
            for (int i = 0; i < this.eventMap.Length; i ++) {
                // One cell per map row, named Map0, Map1 and so on in row order. The scale is
                // reset after SetParent because reparenting keeps the world transform and can
                // change the local scale.
                GameObject cell = GameObject.Instantiate(this.MapCell);
                cell.transform.SetParent(Maps.transform);
                cell.name = "Map" + i;
                cell.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                // Each cell gets its own row plus the full episode list.
                cell.GetComponent<EventMapCell>().SetData(this.eventMap[i], EventEpisodes);
            }
        }

        //スクリーンがInvalidになるタイミングで変更
        StartCoroutine(
            PopupAnimation.DoLerpAlphaScale(
                this.gameObject.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.25f,
                () =>
                {

                }
            )
            );

        
        // The banner file name is the event id plus ".png". On success the footer keeps its width
        // and takes the sprite's height; on failure the footer is hidden.
        resRequest.GetEventMapBottomBanner(
            EventManager.Instance.OpenEventData.event_master_id + ".png",
            EventManager.Instance.OpenEventData.event_master_id,
            (isSuccess, sp) =>
            {
                if (isSuccess) {
                    FooterBanner.sprite = sp;
                    var rec = FooterBanner.GetComponent<RectTransform>();
                    rec.sizeDelta = new Vector2(rec.sizeDelta.x, sp.rect.height);
                    sp = null;
                } else {
                    FooterBanner.gameObject.SetActive( false );
                }
        });

        // Same request pattern as the footer banner, but the gacha banner is not resized.
        resRequest.GetEventMapGachaBanner(
            EventManager.Instance.OpenEventData.event_master_id + ".png",
            EventManager.Instance.OpenEventData.event_master_id,
            (isSuccess, sp) =>
            {
                if (isSuccess) {
                    GachaBanner.sprite = sp;
                    sp = null;
                } else {
                    GachaBanner.gameObject.SetActive( false );
                }
            }
        );

        // Passes the first limit-story entry to the first EventLimitStory component found in the
        // scene.
        if (EventLimitStory != null)
        {
            GameObject.FindObjectOfType<EventLimitStory>().SetData(EventLimitStory[0], this.EventEpisodes);
        }

        // This first parse reads the saved place with a default of "1", but the branch below
        // replaces the value: a saved key gives the stored place, and a missing key gives 37.
        int current_mapplace = int.Parse(PlayerPrefs.GetString("PUSH_" + EventEpisodes[0].event_master_id, "1"));

        if(PlayerPrefs.HasKey("PUSH_" + EventEpisodes[0].event_master_id)) {
             current_mapplace = int.Parse(PlayerPrefs.GetString("PUSH_" + EventEpisodes[0].event_master_id, "1"));
        } else {
            current_mapplace = 37;
        }

        Debug.Log("Maps.GetComponent<RectTransform>().sizeDelta.y :: " + Maps.GetComponent<RectTransform>().sizeDelta.y);
        Debug.Log("Maps.GetComponent<GridLayoutGroup>().cellSize.y :: " + Maps.GetComponent<GridLayoutGroup>().cellSize.y);

        // Counts the rows after the saved place, divided by 3 and truncated, because the grid lays
        // cells three to a row. For example, 60 rows with place 37 gives 23 / 3 = 7.
        int current_position = (int)(((float)this.eventMap.Length - (float)current_mapplace) / 3f);

        Debug.Log("current_place :: " + current_mapplace);
        Debug.Log("current_position :: " + current_position);
        Debug.Log("current_position :: " + current_position);
        // The row step is 1.5 times the grid cell height, and it is truncated to an int before
        // multiplying; with a cell height of 200, row 7 gives 7 * 300 = 2100.
        float cell_height = Maps.GetComponent<GridLayoutGroup>().cellSize.y * 1.5f;

        current_position = current_position * (int)cell_height;
        Debug.Log("current_position :: " + current_position);

        // Converts the pixel offset into a fraction of the Maps height; 2100 over a height of 7000
        // gives 0.3.
        float current_v_position = current_position / Maps.GetComponent<RectTransform>().sizeDelta.y;
        Debug.Log("current_v_position :: " + current_v_position);

        Debug.Log("MAP HIGHT " + current_position);        
        // A saved place of 0 forces position 0, which is the bottom of a ScrollRect's vertical
        // range.
        if (current_mapplace == 0) {
            current_v_position = 0;            
        }

        this.ScrollR.verticalNormalizedPosition = current_v_position;
    }

    /// <summary>
    /// Logs the current vertical scroll fraction, between 0 at the bottom and 1 at the top.
    /// </summary>
    public void DebugScroll()
    {
        Debug.Log(ScrollR.verticalNormalizedPosition);
    }


    /// <summary>
    /// Stage＆背景の画像を変更させるメソッド
    /// </summary>
    private void MapSetting()
    {
        // Needs EventEpisodes to be set, and the episodes must be grouped by stage, because only a
        // change in stage_id triggers building a stage.
        if (EventEpisodes != null)
        {
            bool isNext = false;

            // Consecutive episodes with the same stage_id share one stage: the first one builds
            // it, and later ones only apply a read state. For stage ids "1", "1", "2", stage 1 is
            // built once and the second episode just marks it read if it is. Because isNext starts
            // false, the first episode always builds its stage.
            for (var i = 0; i < EventEpisodes.Length; i++)
            {
                if (StageId.ToString().Equals(EventEpisodes[i].stage_id) && isNext)
                {
                    if (EventEpisodes[i].is_read.Equals("1"))
                    {
                        //読了済
                        SettingByIsRead(EventEpisodes[i]);
                    }
                }
                else
                {
                    isNext = true;

                    StageId = int.Parse(EventEpisodes[i].stage_id);
                    // These child paths must exist under each Stages entry, since Find returns
                    // null for a missing path.
                    Image stage = Stages[StageId].transform.Find("Stage").GetComponent<Image>();

                    GameObject gemIcon = Stages[StageId].transform.Find("Stage/Status/Gem").gameObject;
                    GameObject clearIcon = Stages[StageId].transform.Find("Stage/Status/Clear").gameObject;
                    Text count = Stages[StageId].transform.Find("Stage/Status/Count").GetComponent<Text>();

                    GameObject episodeTalk = Stages[StageId].transform.Find("Stage/Category/Talk").gameObject;
                    GameObject episodeVoice = Stages[StageId].transform.Find("Stage/Category/Voice").gameObject;
                    GameObject episodeNormal = Stages[StageId].transform.Find("Stage/Category/Normal").gameObject;

                    count.text = EventEpisodes[i].gem;

                    // Kind "0" shows the normal icon, "1" and "2" show the voice icon, and any
                    // other value falls back to normal; the talk icon is never shown on main
                    // stages.
                    if (EventEpisodes[i].kind.Equals("0"))
                    {
                        episodeTalk.SetActive(false);
                        episodeVoice.SetActive(false);
                        episodeNormal.SetActive(true);
                    }
                    else if (EventEpisodes[i].kind.Equals("1"))
                    {
                        episodeTalk.SetActive(false);
                        episodeVoice.SetActive(true);
                        episodeNormal.SetActive(false);
                    }
                    else if (EventEpisodes[i].kind.Equals("2"))
                    {
                        episodeTalk.SetActive(false);
                        episodeVoice.SetActive(true);
                        episodeNormal.SetActive(false);
                    }
                    else
                    {
                        episodeTalk.SetActive(false);
                        episodeVoice.SetActive(false);
                        episodeNormal.SetActive(true);
                    }

                    // These side branches run before isStop is copied below, and BranchTalkStage
                    // reads the same isStop value that the main stage is about to use.
                    if(!EventEpisodes[i].item_id.Equals("0")) {
                        BranchGachaItemStage(EventEpisodes[i]);
                    }

                    if(!EventEpisodes[i].event_episode_talk_id.Equals("0")) {
                        BranchTalkStage(EventEpisodes[i]);
                    }

                    // Copies the loop index and state so the click handler uses this iteration's
                    // values and not fields that later iterations change.
                    int index = i;
                    int _stageId = StageId;
                    bool _isStop = isStop;

                    // A stage reached after an unread one is drawn locked with its gem shown.
                    // SettingByIsRead is skipped here, so isStop stays true for the stages that
                    // follow.
                    if (_isStop)
                    {
                        //未読済レイヤー
                        stage.sprite = BgInvalid;
                        clearIcon.SetActive(false);
                        gemIcon.SetActive(true);

                    }
                    else
                    {
                        //未読済レイヤー
                        stage.sprite = BgValid;

                        //読了済の処理
                        SettingByIsRead(EventEpisodes[i]);

                    }

                    // The popup depends on two checks: a thumbnail means the appeal popup;
                    // otherwise a reward means the normal reward popup, and no reward means the
                    // plain popup. Each popup gets the full list, the stage and the captured stop
                    // flag.
                    Stages[_stageId].transform.Find("Stage").GetComponent<Button>().onClick.AddListener(() =>
                    {
                        SoundEffectPlayer.Instance.PlayOk();
                        SoundEffectPlayer.Instance.PlayPopupOpen();
                        if (EventEpisodes[index].t_event_episode_reward != null)
                        {
                            if (StringUtil.isNotNullOrNotEmpty(EventEpisodes[index].thumb_file_name))
                            {
                                EventMapPopupController.Instance.ShowAppealRewardPopup(
                                    EventEpisodes,
                                    _stageId,
                                    _isStop
                                );
                            }
                            else
                            {
                                EventMapPopupController.Instance.ShowNormalRewardPopup(
                                    EventEpisodes,
                                    _stageId,
                                    _isStop
                                );
                            }
                        }
                        else
                        {
                            if (StringUtil.isNotNullOrNotEmpty(EventEpisodes[index].thumb_file_name))
                            {
                                EventMapPopupController.Instance.ShowAppealRewardPopup(
                                    EventEpisodes,     
                                    _stageId,
                                    _isStop
                                );
                            }
                            else
                            {
                                EventMapPopupController.Instance.ShowNormalPopup(
                                    EventEpisodes,
                                    _stageId,
                                    _isStop
                                );
                            }
                        }                        
                    });
                }
            }   


            // Maps StagePos onto the scroll range; with 11 stages and StagePos 4, the result is 4
            // / 10 = 0.4.
            float v_pos = (float)StagePos / (float)(Stages.Length - 1);
            ScrollR.verticalNormalizedPosition = v_pos;

            //スクリーンがInvalidになるタイミングで変更
            StartCoroutine(
                PopupAnimation.DoLerpAlphaScale(
                    this.gameObject.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.25f,
                    () =>
                    {

                    }
                )
            );

            // LOAD -> API
            resRequest.GetEventMapBottomBanner(
                EventManager.Instance.OpenEventData.event_master_id + ".png",
                EventManager.Instance.OpenEventData.event_master_id,
                (isSuccess, sp) =>
                {
                    if (isSuccess) {
                        FooterBanner.sprite = sp;
                        var rec = FooterBanner.GetComponent<RectTransform>();
                        rec.sizeDelta = new Vector2(rec.sizeDelta.x, sp.rect.height);
                        sp = null;
                    } else {
                        FooterBanner.gameObject.SetActive( false );
                    }
                });

            // LOAD
            resRequest.GetEventMapGachaBanner(
                EventManager.Instance.OpenEventData.event_master_id + ".png",
                EventManager.Instance.OpenEventData.event_master_id,
                (isSuccess, sp) =>
                {
                    if (isSuccess) {
                        GachaBanner.sprite = sp;
                        sp = null;
                    } else {
                        GachaBanner.gameObject.SetActive( false );
                    }
                });
        }
    }

    /// <summary>
    /// 未読 or 読了で処理を分ける
    /// </summary>
    private void SettingByIsRead(TEventEpisode eventEpisode)
    {
        // Works on Stages[StageId], not on the episode's own stage_id, so the caller must set
        // StageId first.
        Image stage = Stages[StageId].transform.Find("Stage").GetComponent<Image>();

        GameObject gemIcon = Stages[StageId].transform.Find("Stage/Status/Gem").gameObject;
        GameObject clearIcon = Stages[StageId].transform.Find("Stage/Status/Clear").gameObject;
        Text count = Stages[StageId].transform.Find("Stage/Status/Count").GetComponent<Text>();

        // A read episode shows the clear icon, dims the gem count to 40% alpha, stops the stored
        // animation, hides the shine and draws the path line. It also clears isStop so the next
        // stage is drawn unlocked.
        if (eventEpisode.is_read.Equals("1"))
        {
            //読了済
            clearIcon.SetActive(true);
            gemIcon.SetActive(false);

            count.color = new Color(1f, 1f, 1f, 0.4f);

            if (StageAnimCoroutine != null)
            {
                StopCoroutine(StageAnimCoroutine);
            }

            stage.GetComponent<Animator>().enabled = false;
            stage.transform.Find("Shine").gameObject.SetActive(false);

            WriteClearLine(eventEpisode);

            isStop = false;

            // Once the final stage is read, the scroll target becomes the last index, which maps
            // to a normalized position of 1.
            if (StageId == (Stages.Length - 1))
            {
                StagePos = Stages.Length - 1;
            }
        }
        else
        {
            //未読だよ
            clearIcon.SetActive(false);
            gemIcon.SetActive(true);

            StageAnimCoroutine = StartCoroutine(DelayStageAnimation(stage.GetComponent<Animator>()));
            stage.transform.Find("Shine").gameObject.SetActive(true);

            StagePos = StageId;

            isStop = true;
        }
    }

    /// <summary>
    /// ETAPパス設置
    /// </summary>
    private void WriteClearLine(TEventEpisode eventEpisode)
    {
        // For any stage id other than "15", lights this stage's top line and the next stage's
        // bottom line, joining the two. Stage "15" skips both lookups, including the index + 1
        // one.
        if (!eventEpisode.stage_id.Equals("15"))
        {
            if (Stages[int.Parse(eventEpisode.stage_id)] != null)
            {
                Stages[int.Parse(eventEpisode.stage_id)].transform.Find("Line/Top").gameObject.SetActive(true);
            }

            if (Stages[int.Parse(eventEpisode.stage_id) + 1] != null)
            {
                Stages[int.Parse(eventEpisode.stage_id) + 1].transform.Find("Line/Bottom").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 未読ステージのアニメーションメソッド
    /// </summary>
    IEnumerator DelayStageAnimation(Animator anim)
    {
        // System.Random.Next(0, 3) returns 0, 1 or 2, which maps to delays of 0, 0.3 or 0.6
        // seconds, so neighbouring stages do not start animating in step.
        System.Random r = new System.Random();
        int randNum = r.Next(0, 3);
        float wait = 0f;

        if (randNum == 0)
        {
            wait = 0f;
        }
        else if (randNum == 1)
        {
            wait = 0.3f;
        }
        else if (randNum == 2)
        {
            wait = 0.6f;
        }
        else
        {
            wait = 0f;
        }

        // The animator is expected to be disabled beforehand, and enabling it after the wait
        // starts the animation.
        yield return new WaitForSeconds(wait);
        anim.enabled = true;

    }

    /// <summary>
    /// ガシャ分岐メソッド
    /// </summary>
    private void BranchGachaItemStage(TEventEpisode eventEpisode)
    {
        // The item data comes from Chara by the episode's item_id. Its has_get value decides
        // whether the connecting lines are drawn, and its chara_id picks the background.
        TItem GachaItem = Chara.instance.GetItemDataById(eventEpisode.item_id);
        int stageId = int.Parse(eventEpisode.stage_id);

        //左エピソード出現
        if(Stages[stageId] != null) {
            Stages[stageId].transform.Find("Dot").gameObject.SetActive(true);
            Stages[stageId].transform.Find("Dot/Right").gameObject.SetActive(true);
            if (GachaItem.has_get.Equals("1"))
            {
                Stages[stageId].transform.Find("Line").gameObject.SetActive(true);
                Stages[stageId].transform.Find("Line/Right").gameObject.SetActive(true);
            }
        }

        //中央ガチャ出現
        if(StagesGacha[stageId] != null) {
            StagesGacha[stageId].transform.Find("Dot").gameObject.SetActive(true);
            StagesGacha[stageId].transform.Find("Line").gameObject.SetActive(true);
            StagesGacha[stageId].transform.Find("Dot/Left").gameObject.SetActive(true);
            StagesGacha[stageId].transform.Find("Stage").gameObject.SetActive(true);

            Image stage = StagesGacha[stageId].transform.Find("Stage").GetComponent<Image>();

            GameObject avatarHidden = StagesGacha[stageId].transform.Find("Stage/Status/Avatar").gameObject;
            // Some of these lookups use the StageId field; when called from MapSetting it was just
            // set from this episode, so it equals stageId.
            GameObject clearIcon = StagesGacha[StageId].transform.Find("Stage/Status/Clear").gameObject;
            Text count = StagesGacha[stageId].transform.Find("Stage/Status/Count").GetComponent<Text>();

            GameObject episodeTalk = StagesGacha[StageId].transform.Find("Stage/Category/Talk").gameObject;
            GameObject episodeVoice = StagesGacha[StageId].transform.Find("Stage/Category/Voice").gameObject;
            GameObject episodeNormal = StagesGacha[StageId].transform.Find("Stage/Category/Normal").gameObject;

            // Starts hidden: the avatar cover is on, all category icons are off, and the count
            // reads "secret".
            avatarHidden.SetActive(true);
            clearIcon.SetActive(false);
            episodeTalk.SetActive(false);
            episodeVoice.SetActive(false);
            episodeNormal.SetActive(false);
            count.text = "secret";

            // Once the item is owned, the lines show and the count is dimmed. If the episode's
            // talk is already read, the avatar is revealed with the clear icon; otherwise the
            // stage animates and shines.
            if (GachaItem.has_get.Equals("1"))
            {
                StagesGacha[stageId].transform.Find("Line").gameObject.SetActive(true);
                StagesGacha[stageId].transform.Find("Line/Left").gameObject.SetActive(true);                
                count.color = new Color(1f, 1f, 1f, 0.4f);
                if (eventEpisode.t_episode_talk.is_read.Equals("1"))
                {
                    avatarHidden.SetActive(false);
                    clearIcon.SetActive(true);
                }
                else
                {
                    StartCoroutine(DelayStageAnimation(stage.GetComponent<Animator>()));
                    stage.transform.Find("Shine").gameObject.SetActive(true);
                }
            }

            // chara_id "1" to "5" choose sprites 0 to 4; any other value keeps the prefab's
            // sprite.
            if (GachaItem.chara_id.Equals("1"))
            {
                stage.sprite = BgValidGachaList[0];
            }
            else if (GachaItem.chara_id.Equals("2"))
            {
                stage.sprite = BgValidGachaList[1];
            }
            else if (GachaItem.chara_id.Equals("3"))
            {
                stage.sprite = BgValidGachaList[2];
            }
            else if (GachaItem.chara_id.Equals("4"))
            {
                stage.sprite = BgValidGachaList[3];
            }
            else if (GachaItem.chara_id.Equals("5"))
            {
                stage.sprite = BgValidGachaList[4];
            }

            int index = stageId;
            // Clicking opens the gacha popup for this episode.
            StagesGacha[index].transform.Find("Stage").GetComponent<Button>().onClick.AddListener(() =>
            {
                SoundEffectPlayer.Instance.PlayOk();
                SoundEffectPlayer.Instance.PlayPopupOpen();
                EventMapPopupController.Instance.ShowGachaPopup(eventEpisode);
            });
        }
    }

    /// <summary>
    /// トーク分岐メソッド
    /// </summary>
    private void BranchTalkStage(TEventEpisode eventEpisode)
    {
        // Draws the optional talk stage beside a main stage. It is unlocked only when some episode
        // on the same stage has is_read "1", and this scans the whole list, not just this episode.
        int stageId = int.Parse(eventEpisode.stage_id);
        bool isEpisodeRead = false;

        for (int i = 0; i < EventEpisodes.Length; i++)
        {
            if (EventEpisodes[i].stage_id.Equals(stageId.ToString()) && EventEpisodes[i].is_read.Equals("1"))
            {
                isEpisodeRead = true;
                break;
            }
        }

        // The main stage shows its left dot, and it shows its left line only once that stage has a
        // read episode.
        if(Stages[stageId] != null) {
            Stages[stageId].transform.Find("Dot").gameObject.SetActive(true);
            Stages[stageId].transform.Find("Dot/Left").gameObject.SetActive(true);
            if (isEpisodeRead)
            {
                Stages[stageId].transform.Find("Line").gameObject.SetActive(true);
                Stages[stageId].transform.Find("Line/Left").gameObject.SetActive(true);
            }
        }

        if(StagesTalk[stageId] != null) {
            StagesTalk[stageId].transform.Find("Dot").gameObject.SetActive(true);
            StagesTalk[stageId].transform.Find("Line").gameObject.SetActive(true);
            StagesTalk[stageId].transform.Find("Dot/Right").gameObject.SetActive(true);
            StagesTalk[stageId].transform.Find("Stage").gameObject.SetActive(true);

            Image stage = StagesTalk[stageId].transform.Find("Stage").GetComponent<Image>();

            GameObject gemIcon = StagesTalk[stageId].transform.Find("Stage/Status/Gem").gameObject;
            GameObject clearIcon = StagesTalk[stageId].transform.Find("Stage/Status/Clear").gameObject;
            Text count = StagesTalk[stageId].transform.Find("Stage/Status/Count").GetComponent<Text>();

            GameObject episodeTalk = StagesTalk[stageId].transform.Find("Stage/Category/Talk").gameObject;
            GameObject episodeVoice = StagesTalk[stageId].transform.Find("Stage/Category/Voice").gameObject;
            GameObject episodeNormal = StagesTalk[stageId].transform.Find("Stage/Category/Normal").gameObject;

            // The talk stage shows gem_talk as its count and always uses the talk category icon.
            count.text = eventEpisode.gem_talk;
            episodeTalk.SetActive(true);
            episodeVoice.SetActive(false);
            episodeNormal.SetActive(false);

            if (isEpisodeRead)
            {
                StagesTalk[stageId].transform.Find("Line").gameObject.SetActive(true);
                StagesTalk[stageId].transform.Find("Line/Right").gameObject.SetActive(true);
            }

            int index = stageId;
            // Copies the current isStop, which was set by stages drawn before this one, so a talk
            // stage past an unread main stage is drawn locked.
            bool _isStop = isStop;

            if (_isStop)
            {
                //未読になることはないよ
                stage.sprite = BgInvalid;
                clearIcon.SetActive(false);
                gemIcon.SetActive(true);

            }
            else
            {
                stage.sprite = BgValid;

                // With the main stage read, has_get "1" means clear and dimmed; otherwise the gem
                // shows and the stage animates.
                if (isEpisodeRead)
                {
                    StagesTalk[stageId].transform.Find("Line").gameObject.SetActive(true);
                    StagesTalk[stageId].transform.Find("Line/Right").gameObject.SetActive(true);
                    if (eventEpisode.t_event_episode_talk.has_get.Equals("1"))
                    {
                        clearIcon.SetActive(true);
                        gemIcon.SetActive(false);
                        count.color = new Color(1f, 1f, 1f, 0.4f);
                    }
                    else
                    {
                        clearIcon.SetActive(false);
                        gemIcon.SetActive(true);
                        StartCoroutine(DelayStageAnimation(stage.GetComponent<Animator>()));
                        stage.transform.Find("Shine").gameObject.SetActive(true);
                    }
                }
                else
                {
                    // An unread main stage leaves its talk stage locked, and the copied flag is
                    // set so the popup opens in its stopped state.
                    stage.sprite = BgInvalid;
                    clearIcon.SetActive(false);
                    gemIcon.SetActive(true);
                    _isStop = true;
                }
            }

            // The click handler passes the episode and the final stop flag to the talk popup.
            StagesTalk[index].transform.Find("Stage").GetComponent<Button>().onClick.AddListener(() =>
            {
                SoundEffectPlayer.Instance.PlayOk();
                SoundEffectPlayer.Instance.PlayPopupOpen();
                EventMapPopupController.Instance.ShowTalkPopup(
                    eventEpisode,
                    _isStop
                );
            });
        }
    }
}
