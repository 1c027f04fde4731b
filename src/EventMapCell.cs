/*
 * Draws one cell of an event map grid and opens the matching popup when the cell is tapped.
 * SetData must run first. It hides every child object, stores the map record, and derives read and
 * play flags from the episode list through IsReadEventEpisode. It then picks sprites, badges and
 * counter text, and finally calls LineEditer to draw lines to neighbouring cells, which it finds
 * by the object name "Map" plus place. Neighbour lookups reach only lower places and read their
 * public is_read, so a neighbour whose SetData has not run yet counts as unread. Tapped reuses the
 * map record, episode list and first matched episode stored by SetData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class EventMapCell : MonoBehaviour {
    /// <summary>
    /// BgValid is the stage sprite in the played, cleared and highlighted branches of SetData;
    /// BgInvalid is used in the unplayed branch.
    /// </summary>
    public Sprite BgValid;
    public Sprite BgInvalid;

    /// <summary>
    /// Connector dots, switched on from map flags; each Set* line method shows its line only when
    /// the dot on the same side is active.
    /// </summary>
    public GameObject DotTop;
    public GameObject DotBottom;
    public GameObject DotLeft;
    public GameObject DotRight;
    public GameObject DotCenter;
    
    public GameObject LineTop;
    public GameObject LineBottom;
    public GameObject LineLeft;
    public GameObject LineRight;

    /// <summary>
    /// Stage holds the Image that receives sprites and the Button whose colours are dimmed for
    /// gacha items the player does not own.
    /// </summary>
    public GameObject Stage;
    public GameObject StageCategoryTalk;
    public GameObject StageCategoryVoice;
    public GameObject StageCategoryNormal;
    public GameObject StageStatusGem;
    public GameObject StageStatusClear;
    public GameObject StageStatusAvatar;
    public GameObject StageStatusCount;
    public GameObject Shine;
    public GameObject King;
    public Animator StageAnime;
    public GameObject Push;

    [SerializeField]
    private Sprite[] BgValidGachaList;
    [SerializeField]
    private Sprite[] BgInvalidGachaList;


    /// <summary>
    /// Copied from the map record; LineEditer in a neighbouring cell compares it with "0" to decide
    /// whether to link straight or detour around this cell.
    /// </summary>
    public string stage_id;
    public string kind;
    /// <summary>
    /// Filled by IsReadEventEpisode and SetData and only ever set to true there. is_read is public
    /// because neighbouring cells test it in LineEditer.
    /// </summary>
    public bool is_read = false;
    /// <summary>
    /// Set when a read episode has kind 1 or 2, or kind 0 with a single map episode; chooses the
    /// counter text for kind 1 and 2 stages.
    /// </summary>
    public bool is_voive_read = false;
    /// <summary>
    /// Passed inverted to every popup in Tapped.
    /// </summary>
    public bool is_play = false;
    /// <summary>
    /// Set from the gacha talk record; while true, owned gacha items skip the shine and animation.
    /// </summary>
    public bool is_item_read = false;

    /// <summary>
    /// Integer copy of EventMap.place, compared with EventMapSetting's highest episode place to
    /// place the King marker.
    /// </summary>
    public int place;

    private TEventMap EventMap;
    /// <summary>
    /// First entry of EventEpisodes whose id matches a map episode. Only IsReadEventEpisode sets
    /// it, so it stays null when SetData does not reach the stage branch.
    /// </summary>
    private TEventEpisode EventEpisode;
    private TEventEpisode[] EventEpisodes;

    /// <summary>
    /// Created in Awake; both image requests complete through callbacks, so the sprite can change
    /// after SetData returns.
    /// </summary>
    private Api.ResRequest resRequest;

    /// <summary>
    /// Links this cell to already drawn neighbours by switching on lines in both cells. Places run
    /// three per row: place minus 3 is the cell above and place % 3 is the column. Every
    /// GameObject.Find here must locate an active object named Map plus the number, or GetComponent
    /// is called on null.
    /// </summary>
    private void LineEditer () {
        // Upward links start only from a read cell that has a top dot.
        if (DotTop.activeInHierarchy && is_read) {
            int top_place = int.Parse(EventMap.place) - 3;
        
            // The first row (places 0 to 2) has no cell above.
            if(top_place >= 0){
                string TopCompName = "Map" + top_place;
                EventMapCell component = GameObject.Find(TopCompName).GetComponent<EventMapCell>();

                // The cell above holds a stage, so it is linked straight up once it is read.
                if(!component.stage_id.Equals("0")){
                    if(component.is_read){
                        LineTop.SetActive(true);
                        component.SetLineBottom(true);
                    }
                
                }else{
                    // The cell above has no stage, so the line bends around it through a side
                    // cell. Example: place 7 gives top 4, and 4 % 3 == 1, so places 5 and 3 on
                    // either side of 4 are checked for a read cell with the facing side dot.
                    if(top_place % 3 == 1){ // TOPが◆
                        int left_place = top_place + 1;
                        string LeftCompName = "Map" + left_place;
                        EventMapCell cellL = GameObject.Find(LeftCompName).GetComponent<EventMapCell>();
                        if(cellL.DotLeft.activeInHierarchy && cellL.is_read){
                            LineTop.SetActive(true);
                            cellL.SetLineLeft(true);
                            cellL.SetLineTop(true);

                            // The empty cell above gets the right and bottom segments that
                            // complete the bend.
                            EventMapCell cellT = GameObject.Find(TopCompName).GetComponent<EventMapCell>();
                            cellT.SetLineRight(true);
                            cellT.SetLineBottom(true);
                        }

                        // top_place - 1 is the cell on the other side of top; it links through its
                        // right dot, and top gets left and bottom segments.
                        int right_place = top_place - 1;
                        string RightCompName = "Map" + right_place;
                        EventMapCell cellR = GameObject.Find(RightCompName).GetComponent<EventMapCell>();
                        if(cellR.DotRight.activeInHierarchy && cellR.is_read){
                            LineTop.SetActive(true);
                            cellR.SetLineRight(true);
                            cellR.SetLineTop(true);

                            EventMapCell cellT = GameObject.Find(TopCompName).GetComponent<EventMapCell>();
                            cellT.SetLineLeft(true);
                            cellT.SetLineBottom(true);
                        }
                    }

                    // Column 0 below the first row. Example: place 6 gives top 3, cell_place 4 and
                    // check_place 1. If place 1 is read and has a bottom dot, the line runs from 1
                    // down into 4, across to 3 and down into this cell.
                    if(top_place % 3 == 0 && top_place >= 3){
                        int cell_place = top_place + 1;
                        string CellCompName = "Map" + cell_place;

                        int check_place = cell_place - 3;
                        string CheckCompName = "Map" + check_place;
                        EventMapCell cellCl = GameObject.Find(CheckCompName).GetComponent<EventMapCell>();
                        if(cellCl.DotBottom.activeInHierarchy && cellCl.is_read){
                            LineTop.SetActive(true);

                            EventMapCell cell = GameObject.Find(CellCompName).GetComponent<EventMapCell>();
                            cell.SetLineLeft(true);
                            cell.SetLineTop(true);

                            EventMapCell cellT = GameObject.Find(TopCompName).GetComponent<EventMapCell>();
                            cellT.SetLineRight(true);
                            cellT.SetLineBottom(true);

                            EventMapCell cellC = GameObject.Find(CheckCompName).GetComponent<EventMapCell>();
                            cellC.SetLineBottom(true);
                        }
                    }

                    // Mirror of the column 0 case. Example: place 8 gives top 5, left_place 4 and
                    // check_place 1, and the line runs from 1 down into 4, across to 5 and down
                    // into this cell.
                    if(top_place % 3 == 2){ // TOPが◆
                        int left_place = top_place - 1;
                        string LeftCompName = "Map" + left_place;

                        int check_place = left_place - 3;
                        string CheckCompName = "Map" + check_place;

                        // In the second row the check cell would lie above the first row; for
                        // example top 2 gives check -2, and the detour is skipped.
                        if(check_place >= 0){
                            EventMapCell cellL = GameObject.Find(CheckCompName).GetComponent<EventMapCell>();

                            if(cellL.DotBottom.activeInHierarchy && cellL.is_read){
                                LineTop.SetActive(true);

                                EventMapCell cell = GameObject.Find(LeftCompName).GetComponent<EventMapCell>();
                                cell.SetLineRight(true);
                                cell.SetLineTop(true);

                                EventMapCell cellT = GameObject.Find(TopCompName).GetComponent<EventMapCell>();
                                cellT.SetLineLeft(true);
                                cellT.SetLineBottom(true);

                                EventMapCell cellC = GameObject.Find(CheckCompName).GetComponent<EventMapCell>();
                                cellC.SetLineBottom(true);
                            }
                        }
                    }
                }
            }
        }

        // Left links. An unread cell with is_talk 2 stops here with no left line; any other cell
        // with a left dot links to place - 1 when that cell is read.
        if (EventMap.is_talk.Equals("2") && !is_read){
            return;
        } else if (DotLeft.activeInHierarchy) {
            int left_place = int.Parse(EventMap.place) - 1;
            // Place 0 has no left neighbour, since place - 1 would be -1.
            if(left_place >= 0){
                string LeftCompName = "Map" + left_place;

                EventMapCell cellT = GameObject.Find(LeftCompName).GetComponent<EventMapCell>();
                if(cellT.is_read){
                    LineLeft.SetActive(true);
                    cellT.SetLineRight(true);
                }
            }
        }
    }

    /// <summary>
    /// Called by a neighbour's LineEditer. A request toward a side without a dot is ignored, so a
    /// line never ends at a side without a dot.
    /// </summary>
    public void SetLineLeft (bool value) {
        if(DotLeft.activeInHierarchy){
            LineLeft.SetActive(value);
        }
        
    }

    public void SetLineRight (bool value) {
        if(DotRight.activeInHierarchy){
            LineRight.SetActive(value);
        }
        
            
    }

    public void SetLineTop (bool value) {
        if(DotTop.activeInHierarchy){
            LineTop.SetActive(value);
        }
        
            
    }

    public void SetLineBottom (bool value) {
        if(DotBottom.activeInHierarchy){
            LineBottom.SetActive(value);
        }
            
    }

    /// <summary>
    /// Fills the cell from one map record and the event's episode list. EventEpisodes needs at
    /// least one element because index 0 supplies event_master_id on every path, and EventMap.place
    /// and stage_id must parse as integers.
    /// </summary>
    public void SetData (TEventMap EventMap_, TEventEpisode[] EventEpisodes_) {
        EventEpisodes = EventEpisodes_;

        EventMap = EventMap_;
        stage_id = EventMap.stage_id;
        place = int.Parse(EventMap.place);

        // Only active states are reset; is_read, is_play and the other flags keep any values set
        // before.
        SetClear();
        // The King marker goes only on the cell whose place equals max_map_event_episode_place of
        // the first EventMapSetting found in the scene.
        if(FindObjectOfType<EventMapSetting>().max_map_event_episode_place == place) {
            King.SetActive(true);
        }

        // An is_talk 3 cell only shows an image named place + ".png". Stage becomes active only if
        // the download succeeds, and the early return leaves dots, lines and flags unset.
        if(EventMap.is_talk.Equals("3")){
            resRequest.GetEventMapDecoPartsImage(EventMap.place + ".png", EventEpisodes[0].event_master_id, (bool isSuccess, Sprite sp) => {
                if(isSuccess){
                    Stage.GetComponent<Image>().sprite = sp;
                    Stage.SetActive(true);
                }
            });
            return;
        }

        // is_talk 99 counts as played whatever the episode data says, and it also forces the stage
        // to show further down.
        if(EventMap.is_talk.Equals("99")) is_play = true;

        // PUSH_ plus event_master_id holds the place string saved by EventMapController before it
        // leaves the map; only the cell with that place shows Push.
        if(PlayerPrefs.HasKey("PUSH_" + EventEpisodes[0].event_master_id)){
            if(PlayerPrefs.GetString("PUSH_" + EventEpisodes[0].event_master_id).Equals(EventMap.place)){
                Push.SetActive(true);
            }else{
                Push.SetActive(false);
            }
        }
        
        // Map flags equal to "1" turn parts on; LineEditer may add more lines later.
        if(EventMap.dot_top.Equals("1")) DotTop.SetActive(true);
        if(EventMap.dot_bottom.Equals("1")) DotBottom.SetActive(true);
        if(EventMap.dot_left.Equals("1")) DotLeft.SetActive(true);
        if(EventMap.dot_right.Equals("1")) DotRight.SetActive(true);
        if(EventMap.dot_center.Equals("1")) DotCenter.SetActive(true);
        if(EventMap.line_top.Equals("1")) LineTop.SetActive(true);
        if(EventMap.line_bottom.Equals("1")) LineBottom.SetActive(true);
        if(EventMap.line_left.Equals("1")) LineLeft.SetActive(true);
        if(EventMap.line_right.Equals("1")) LineRight.SetActive(true);

        //2of3
        if( EventMap.dot_top.Equals("1") && 
            EventMap.dot_left.Equals("1") && 
            EventMap.dot_center.Equals("1") && 
            EventMap.dot_bottom.Equals("0")){

            // With top, center and left dots but no bottom dot, the stage moves up by a quarter of
            // its height; for example, a height of 120 raises it by 30.
            Stage.GetComponent<RectTransform>().position = new Vector3(
                                                                            Stage.GetComponent<RectTransform>().position.x,
                                                                            Stage.GetComponent<RectTransform>().position.y + (Stage.GetComponent<RectTransform>().sizeDelta.y / 4), 
                                                                            0f);
        }

        // Right-side variant of the same shift; when both side dots are set, both blocks run and
        // the stage rises twice.
        if( EventMap.dot_top.Equals("1") && 
            EventMap.dot_right.Equals("1") && 
            EventMap.dot_center.Equals("1") && 
            EventMap.dot_bottom.Equals("0")){
            Stage.GetComponent<RectTransform>().position = new Vector3(
                                                                            Stage.GetComponent<RectTransform>().position.x,
                                                                            Stage.GetComponent<RectTransform>().position.y + (Stage.GetComponent<RectTransform>().sizeDelta.y / 4), 
                                                                            0f);

        }

        // A stage is shown for a positive stage_id or for is_talk 99; otherwise the cell keeps
        // only its dots and lines and LineEditer is not run.
        if(int.Parse(EventMap.stage_id) > 0 || EventMap.is_talk.Equals("99")) {
            Stage.SetActive(true);
            StageStatusCount.SetActive(true);
            
            // Must come before the branches below, which test the EventEpisode, is_read, is_play,
            // is_item_read and is_voive_read values it sets.
            IsReadEventEpisode(EventEpisodes);

            if(EventMap.is_talk.Equals("1")) {
                // The counter shows gem_talk for talk stages, "secret" for gacha stages and gem
                // for the rest.
                StageStatusCount.GetComponent<Text>().text = EventMap.event_episodes[0].gem_talk;
            } else if (EventMap.is_talk.Equals("2")){
                StageStatusCount.GetComponent<Text>().text = "secret";

                // The gacha item is looked up through the first map episode's item_id; its
                // chara_id names the image, which replaces the stage sprite when it arrives.
                TItem gachaItem = Chara.instance.GetItemDataById(EventMap.event_episodes[0].item_id);
                resRequest.GetEventMapGachaCharaImage(gachaItem.chara_id + ".png", EventEpisodes[0].event_master_id , (bool isSuccess, Sprite sp) => {
                    if(isSuccess){
                        Stage.GetComponent<Image>().sprite = sp;
                    }
                });

                // Owning the item overrides the flags from the episodes and marks the cell read
                // and played.
                if(gachaItem.has_get.Equals("1")){
                    is_read = true;
                    is_play = true;
                    Debug.Log("EventMap.place :: " + EventMap.place);
                    Debug.Log("EventEpisodes[0].event_episode_id :: " + EventEpisodes[0].event_episode_id);

                    if(!is_item_read){
                        StartCoroutine(DelayStageAnimation(StageAnime));
                        Shine.gameObject.SetActive(true);    
                    }
                    
                    
                } else {
                    // is_readをfalseにすると、以前開放したストーリートークも表示されない。
                    ColorBlock colorBlock = Stage.GetComponent<Button>().colors;
                    // Copying disabledColor into the normal, highlighted and pressed states makes
                    // the button look disabled; interactable is unchanged, so taps still reach it.
                    colorBlock.normalColor = colorBlock.disabledColor;
                    colorBlock.highlightedColor = colorBlock.disabledColor;
                    colorBlock.pressedColor = colorBlock.disabledColor;
            
                    Stage.GetComponent<Button>().colors = colorBlock;

                    is_read = false;
                }

            } else {
                StageStatusCount.GetComponent<Text>().text = EventMap.event_episodes[0].gem;
            }


            
            StageStatusClear.SetActive(false);

            // Kind comes from the first map episode and matches what the category icons below use.
            kind = EventMap.event_episodes[0].kind;

            if(EventMap.is_talk.Equals("2")){
                StageStatusAvatar.SetActive(true);
            }

            // For an unread stage, is_play picks between a highlighted, animated look and the
            // plain BgInvalid look with a gem badge.
            if(!is_read){
                if (is_play) {
                    if(EventMap.is_talk.Equals("1")){
                        // BgInvalid is replaced by BgValid three lines later, so a played but
                        // unread talk stage ends with BgValid.
                        Stage.GetComponent<Image>().sprite = BgInvalid;
                        StageStatusGem.SetActive(true);

                        Stage.GetComponent<Image>().sprite = BgValid;
                        Shine.SetActive(true);

                        StartCoroutine(DelayStageAnimation(StageAnime));
                    
                    } else if (EventMap.is_talk.Equals("2")){

                        StageStatusAvatar.SetActive(true);
                    } else {
                        Stage.GetComponent<Image>().sprite = BgValid;
                        StageStatusClear.SetActive(false);

                        // 0705 アニメーション入れたお
                        Shine.SetActive(true);
                        StageStatusGem.SetActive(true);

                        StartCoroutine(DelayStageAnimation(StageAnime));
                    }                    
                } else {
                    if(EventMap.is_talk.Equals("2")){

                        StageStatusAvatar.SetActive(true);
                    } else {
                        Stage.GetComponent<Image>().sprite = BgInvalid;
                        StageStatusGem.SetActive(true);
                    }
                }
            } else {
                if(EventMap.is_talk.Equals("1")){
                    Debug.Log("EventMap.place :: " + EventMap.place);
                    Debug.Log("EventEpisode.t_event_episode_talk.is_read :: " + EventEpisode.t_event_episode_talk.is_read);
                    // A read talk stage counts as cleared only when its talk record is also read;
                    // it is then marked played and its counter is dimmed to 40% opacity.
                    if(EventEpisode.t_event_episode_talk.is_read.Equals("1")){
                        Stage.GetComponent<Image>().sprite = BgValid;
                        StageStatusClear.SetActive(true);
                        is_play = true;

                        StageStatusCount.GetComponent<Text>().color = new Color(1f, 1f, 1f, 0.4f);

                    }else if(EventMap.is_talk.Equals("2")){
                        StageStatusAvatar.SetActive(true);
                        StageStatusGem.SetActive(false);
                    }else{
                        // Talk episode read but talk record not read: the stage is treated as
                        // played and is highlighted and animated.
                        is_play = true;
                        StageStatusGem.SetActive(true);
                        Stage.GetComponent<Image>().sprite = BgValid;
                        Shine.SetActive(true);

                        StartCoroutine(DelayStageAnimation(StageAnime));
                    }
                } else {
                    // Read stages other than gacha get BgValid and the clear mark.
                    if(!EventMap.is_talk.Equals("2")){
                        Stage.GetComponent<Image>().sprite = BgValid;
                        StageStatusClear.SetActive(true);
                    }
                    
                    if(!EventMap.is_talk.Equals("1")){
                        if(EventMap.is_talk.Equals("2")){
                        
                        } else {
                            // For kind 0, the read stage keeps its first gem value, dimmed.
                            if(EventMap.event_episodes[0].kind.Equals("0")){
                                if(is_read){
                                    StageStatusCount.GetComponent<Text>().text = EventMap.event_episodes[0].gem;
                                    StageStatusCount.GetComponent<Text>().color = new Color(1f, 1f, 1f, 0.4f);
                                }
                            }
                            
                            // For kind 1 or 2 with two or more map episodes, the counter shows the
                            // first gem dimmed once is_voive_read is set, otherwise the first gem
                            // minus the second. For example, "50" and "20" show 30. Both values
                            // must parse as integers.
                            if(EventMap.event_episodes[0].kind.Equals("1") || EventMap.event_episodes[0].kind.Equals("2")){
                                if(EventMap.event_episodes.Length > 1){
                                    if(is_voive_read){
                                        StageStatusCount.GetComponent<Text>().text = EventMap.event_episodes[0].gem;
                                        StageStatusCount.GetComponent<Text>().color = new Color(1f, 1f, 1f, 0.4f);
                                    }else{
                                        StageStatusCount.GetComponent<Text>().text = (int.Parse(EventMap.event_episodes[0].gem) - int.Parse(EventMap.event_episodes[1].gem)).ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs after is_read is final because LineEditer tests it in this cell and in its
            // neighbours.
            LineEditer();
            // Category icon: talk for is_talk 1; for other stages kinds 1 and 2 show voice, and
            // kind 0 or any other value shows normal; gacha cells get none.
            if(!EventMap.is_talk.Equals("2")){
                if(EventMap.is_talk.Equals("1")){
                    StageCategoryTalk.SetActive(true);
                    StageCategoryVoice.SetActive(false);
                    StageCategoryNormal.SetActive(false);
                } else {
                    if(EventMap.event_episodes[0].kind.Equals("0")){
                        StageCategoryTalk.SetActive(false);
                        StageCategoryVoice.SetActive(false);
                        StageCategoryNormal.SetActive(true);
                    } else if(EventMap.event_episodes[0].kind.Equals("1")){
                        StageCategoryTalk.SetActive(false);
                        StageCategoryVoice.SetActive(true);
                        StageCategoryNormal.SetActive(false);
                    } else if(EventMap.event_episodes[0].kind.Equals("2")){
                        StageCategoryTalk.SetActive(false);
                        StageCategoryVoice.SetActive(true);
                        StageCategoryNormal.SetActive(false);
                    } else {
                        StageCategoryTalk.SetActive(false);
                        StageCategoryVoice.SetActive(false);
                        StageCategoryNormal.SetActive(true);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Waits 0, 0.3 or 0.6 seconds, picked at random, then enables the animator, so cells animated
    /// in the same frame start out of step.
    /// </summary>
    IEnumerator DelayStageAnimation(Animator anim){
        System.Random r = new System.Random();
        int randNum = r.Next(0, 3);

        float wait = 0f;
        if(randNum == 0){
            wait = 0f;
        } else if (randNum == 1){
            wait = 0.3f;
        } else if(randNum == 2){
            wait = 0.6f;
        } else {
            wait = 0f;
        }

        yield return new WaitForSeconds(wait);
        anim.enabled = true;

    }

    /// <summary>
    /// Opens the popup for this cell. It ignores is_talk 3, records the place so EventMapController
    /// can save it under the PUSH_ key, and gives the map and episodes to EventManager before
    /// choosing a popup.
    /// </summary>
    public void Tapped()
    {
        Debug.Log("Tapped");
        if(EventMap.is_talk.Equals("3")) return;

        EventMapController.Instance.SetCurrentPlaceId(EventMap.place);

        EventManager.Instance.SetCurrentEventMap(EventMap);
        EventManager.Instance.SetCurrentEventEpisodes(EventEpisodes);

        SoundEffectPlayer.Instance.PlayOk();
        SoundEffectPlayer.Instance.PlayPopupOpen();

        if(EventMap.is_talk.Equals("1")){
            Debug.Log(EventMap.place);
            // Talk stages use the reward variant when the talk reward array is non-empty;
            // EventEpisode must already be set by IsReadEventEpisode.
            if(EventEpisode.t_event_episode_talk_reward.Length > 0){
                EventMapPopupController.Instance.ShowTalkAppealAndRewardPopup(EventEpisode, int.Parse(EventMap.stage_id), !is_play);
            }else{
                EventMapPopupController.Instance.ShowTalkPopup(EventEpisode, !is_play);
            }

            
            return;
        }

        if(EventMap.is_talk.Equals("2")){
            EventMapPopupController.Instance.ShowGachaPopup(EventEpisode);
        } else {
            // For other stages, a non-empty thumb_file_name always selects the appeal popup;
            // without it, a reward record picks the normal reward popup and its absence picks the
            // plain popup.
            if(EventEpisode.t_event_episode_reward != null){
                if(StringUtil.isNotNullOrNotEmpty(EventEpisode.thumb_file_name)){
                    EventMapPopupController.Instance.ShowAppealRewardPopup(EventEpisodes, int.Parse(EventMap.stage_id), !is_play);
                }else{
                    EventMapPopupController.Instance.ShowNormalRewardPopup(EventEpisodes, int.Parse(EventMap.stage_id), !is_play);
                }
            }else{
                if(StringUtil.isNotNullOrNotEmpty(EventEpisode.thumb_file_name)){
                    EventMapPopupController.Instance.ShowAppealRewardPopup(EventEpisodes, int.Parse(EventMap.stage_id), !is_play);
                }else{
                    EventMapPopupController.Instance.ShowNormalPopup(EventEpisodes, int.Parse(EventMap.stage_id), !is_play);
                }
            }            
        }
        

    }

    /// <summary>
    /// Matches each map episode id against the supplied episodes and derives flags from every
    /// match, never clearing one. For example, a map with two episodes that both match runs the
    /// body twice, and EventEpisode keeps the first match.
    /// </summary>
    private bool IsReadEventEpisode (TEventEpisode[] EventEpisodes) {

        for (int i = 0; i < EventMap.event_episodes.Length; i++) {
            for (int j = 0; j < EventEpisodes.Length; j++) {
                if (EventMap.event_episodes[i].event_episode_id.Equals(EventEpisodes[j].event_episode_id))
                {
                    if(EventEpisode == null){
                        EventEpisode = EventEpisodes[j];
                    }

                    // Played counts from is_play only for is_talk 0. Read talk stages (is_talk 1)
                    // become played, and they become read only when their talk record is read too.
                    if(EventEpisodes[j].is_play.Equals("1") && EventMap.is_talk.Equals("0")){
                        is_play = true;
                    }

                    if(EventEpisodes[j].is_read.Equals("1") && EventMap.is_talk.Equals("1")){
                        is_play = true;
                        // 初めての読了前
                        if(EventEpisodes[j].t_event_episode_talk.is_read.Equals("1")){
                            is_read = true;

                            
                        }
                    }

                    if(EventMap.is_talk.Equals("1")){
                        Debug.Log("IS_TALK :: " + EventMap.stage_id +  " :: " + EventMap.event_episodes[i].event_episode_id + " :: " + EventEpisodes[j].is_play);    
                    }


                    // ガチャ呼び出し
                    if(EventMap.is_talk.Equals("2") && 
                        EventEpisodes[j].t_episode_talk != null &&
                        EventEpisodes[j].t_episode_talk.is_read.Equals("1")){
                        // For gacha cells, a read t_episode_talk marks the item as read; its null
                        // check lets episodes without that record pass.
                        is_item_read = true;
                    }



                    // Stages with is_talk other than 1 or 2 are read as soon as any matching
                    // episode is read.
                    if(EventEpisodes[j].is_read.Equals("1") && !EventMap.is_talk.Equals("1") && !EventMap.is_talk.Equals("2")){
                        is_read = true;
                    }

                    if(EventEpisodes[j].is_read.Equals("1") && EventEpisodes[j].kind.Equals("1")) is_voive_read = true;
                    if(EventEpisodes[j].is_read.Equals("1") && EventEpisodes[j].kind.Equals("2")) is_voive_read = true;
                    // Kind 0 sets is_voive_read only when the map lists exactly one episode.
                    if(EventEpisodes[j].is_read.Equals("1") && EventEpisodes[j].kind.Equals("0") && EventMap.event_episodes.Length == 1){
                        is_voive_read = true;
                    } 
                
                }
            }
        }
        return is_read;
    }

    /// <summary>
    /// Hides every child object SetData may switch on, so reapplying data starts from a blank cell.
    /// </summary>
    private void SetClear () {
        DotTop.SetActive(false);
        DotBottom.SetActive(false);
        DotLeft.SetActive(false);
        DotRight.SetActive(false);
        DotCenter.SetActive(false);

        LineTop.SetActive(false);
        LineBottom.SetActive(false);
        LineLeft.SetActive(false);
        LineRight.SetActive(false);

        Stage.SetActive(false);
        StageCategoryTalk.SetActive(false);
        StageCategoryVoice.SetActive(false);
        StageCategoryNormal.SetActive(false);
        StageStatusGem.SetActive(false);
        StageStatusClear.SetActive(false);
        StageStatusAvatar.SetActive(false);
        StageStatusCount.SetActive(false);
        Push.SetActive(false);

        King.SetActive(false);
    }

	// Use this for initialization
	void Awake () {
        // Added in Awake so the request component exists before SetData sends image requests.
        resRequest = gameObject.AddComponent<Api.ResRequest>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
