/*
 * Runs the free-talk chat screen. Each enable clears and rebuilds the message list from the local
 * chat database, loads the character icon if it is not cached, connects SocketIOManager, and shows
 * event keywords, share and hint popups. Typed text and stamps go out through SocketIOManager, and
 * every message cell is built by SetScrollContents, which picks a prefab from tags such as
 * "[stamp:" in the text. While the tutorial value is below 4, the progress field runs a scripted
 * first exchange. The stamp drawer marks which stamps can still earn normal or event points, and
 * PlayerPrefs keys "stamp_badge" plus an item id drive the new-stamp badges.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Api;

public class FreeTalkController : MonoBehaviour {
	/// <summary>
	/// Number of stamp tabs; openStampList walks indices 0 to 4 of Lines, TabThumb, TabImgMono and
	/// TabImgColor, so each of those arrays needs at least five entries.
	/// </summary>
	private const int TAB_COUNT = 5;

	/// <summary>
	/// Set by the first Awake only; a later instance leaves it alone, but OnDestroy nulls it
	/// whichever instance is destroyed.
	/// </summary>
	public static FreeTalkController Instance = null;

	/// <summary>
	/// Helper components are added here so they exist before OnEnable calls init. While the
	/// tutorial value is below 4 the close and back buttons are made non-interactable; int.Parse
	/// throws if the stored value is not numeric.
	/// </summary>
	void Awake(){
		if (Instance == null) {
			Instance = this;
		}

        resRequest = gameObject.AddComponent<ResRequest>();
        cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
        EventAPI = gameObject.AddComponent<EventAPI>();

		if (int.Parse(Me.instance.getIsTutoFinish()) < int.Parse("4")) {
			transform.FindChild("Close").GetComponent<Button>().interactable = false;
			transform.FindChild("Close/Back").GetComponent<Button>().interactable = false;
		}
	}

    private void OnDestroy()
    {
        Instance = null;
    }

	/// <summary>
	/// init runs first so the list, icon and socket are ready before popups appear; ChangeBackBtn
	/// consumes the static event-map flag on every enable.
	/// </summary>
	void OnEnable() {
		init();
        ShowShareAndHintPopup();
        ChangeBackBtn();
		FabricUtil.OnContentView ("Free Talk");
	}

	/// <summary>
	/// Hides popups opened by this screen so they are not left showing after it is disabled.
	/// </summary>
	void OnDisable(){
		TalkPopupController.Instance.HideHintPopup ();
        TalkPopupController.Instance.HideSharePopup();
        if (AdvicePopup.activeSelf) {
            AdvicePopup.SetActive(false);
        }
	}

	/// <summary>
	/// Rebuilds the whole screen: badges, keywords and title come first, then an early exit with
	/// the network error dialog if there is no SocketIOManager, so the list is not cleared and the
	/// socket is not connected on that path.
	/// </summary>
	public void init() {
        LoadingManager.Instance.ViewLoadingProcess();

        SetStampBtnBadge();

        SetEventKeyword();
        SetTitleText();
        if (SocketIOManager.instance == null)
        {
            PopupManager.instance.ShowNetWorkErrDialog();
            return;
        }

        // Old cells are removed before logs are re-added, otherwise each enable would append a
        // second copy of the history; Unity's Destroy takes effect at the end of the frame.
        RemoveScroll();

        // Tutorial path: progress 1 makes doTutorial prefill the input text; otherwise the
        // remaining point-add count is shown.
        if (int.Parse(Me.instance.getIsTutoFinish()) < 4)
        {
            progress = 1;
            doTutorial();
        }
        else
        {
            SetRemaingAddCount(UserStatusManager.instance.CountAddPointRemaining());
        }
       

        // reply_file is only used when no event is open.
        string reply_file = TalkUtil.FindGroupIconIdByCharaId(Me.instance.getCharaId(), GroupListController.tEpisodeTalkGroup);
        
        // charaIcon persists across enables, so the icon is fetched only when it is null
        // (initially, or after InitCharaIcon). With an event open the event icon key is tried as a
        // local sprite first and downloaded as key + "_s.png" if missing. The callbacks assign sp
        // whether or not isSuccess is true, and they build the list when they run, which can be
        // after the loading indicator is hidden below.
        if (charaIcon == null)
        {
            if (EventManager.Instance.IsOpen())
            {
                string file_name = TalkUtil.GetEventIconKey(EventManager.Instance.OpenEventData.event_master_id, Me.instance.getCharaId());
                charaIcon = TalkUtil.GetIconSprite(file_name);
                if (charaIcon == null)
                {
                    resRequest.GetGroupIcon(file_name + "_s.png", (isSuccess, sp) =>
                    {
                        charaIcon = sp;
                        sp = null;
                        initScrollContents();                       
                    });
                }
                else
                {
                    initScrollContents();
                }
            }
            else
            {    
                resRequest.GetGroupIcon(reply_file + "_s.png", (isSuccess, sp) =>
                {
                    charaIcon = sp;
                    sp = null;
                    initScrollContents();                   
                });
            }
        }
        else
        {
            initScrollContents();
        }

        // Called after the list has been built or queued behind the icon download.
        SocketIOManager.instance.ConnectAndSetting();

        SubmitInteractableChange(true);

        LoadingManager.Instance.HiddenLoadingProcess();

        // Event info runs last and may show its own loading indicator and popup after the main one
        // is hidden.
        ShowEventInfo();
	}

    /// <summary>
    /// FromEventMapToFreeTalk is one-shot: when set it shows the EventMap button instead of Back
    /// and is reset, so the next enable shows Back again.
    /// </summary>
    private void ChangeBackBtn()
    {
        if (TalkController.FromEventMapToFreeTalk)
        {
            TalkController.FromEventMapToFreeTalk = false;
            EventMap.SetActive(true);
            Back.SetActive(false);
        }
        else
        {
            EventMap.SetActive(false);
            Back.SetActive(true);
        }
    }

    /// <summary>
    /// Only once the tutorial value reaches 4. The hint popup follows
    /// HintPopupController.getHasShowed, and the share popup opens when can_add is "1" and
    /// SharePopupController.WasShow is false.
    /// </summary>
    private void ShowShareAndHintPopup()
    {
        if (int.Parse(Me.instance.getIsTutoFinish()) >= 4)
        {
            // ヒントPopupを表示
            if (HintPopupController.getHasShowed())
            {
                TalkPopupController.Instance.ShowHintPopup();
            }
            else
            {
                TalkPopupController.Instance.HideHintPopup();
            }
            
            // 誘導Popupを表示
            SharaItem share = UserStatusManager.instance.getShareItem();
            if (share.can_add.Equals("1") && !SharePopupController.WasShow)
            {
                TalkPopupController.Instance.ShowSharePopup();
            }        
        }
    }

    /// <summary>
    /// Only with an open event and a finished tutorial. It returns early when the Bg object's name
    /// equals the event master id; otherwise it loads the asset bundle at the event background URL
    /// plus the id and takes the sprite of the same name. On failure Bg is left unchanged.
    /// </summary>
    private void setBackground()
    {

		if (EventManager.Instance.IsOpen () && Me.instance.isFinishTutorial ()) {
			string fileName = EventManager.Instance.OpenEventData.event_master_id;
			if (fileName.Equals (Bg.name)) {
				return;
			}
			string Url = cachingLoadAssetBundle.GetEventTalkBgUrl (fileName, EventManager.Instance.OpenEventData.event_master_id) + fileName;
			cachingLoadAssetBundle.LoadAssetBundle (Url, fileName, CachingLoadAssetBundle.ASSETBUNDLE_KIND.OTHER, (isSuccess,bundle)=> {
				if (isSuccess) {
                    Bg.sprite = bundle.LoadAsset<Sprite>(fileName);
					bundle = null;
				}
			});
		} 
	}

	/// <summary>
	/// Title is a fixed prefix followed by the current character's name.
	/// </summary>
	void SetTitleText(){
		TitleText.text = "フリートーク " + Chara.instance.getCharaName(Me.instance.getCharaId());
	}

	/// <summary>
	/// Replays stored chat for the current character. Every row is passed as a log (isLog true), so
	/// sent cells get the read label at once and logged "[calling:" messages do not open the call
	/// popup. Rows are iterated after Rows.Reverse is called.
	/// </summary>
	void initScrollContents(){
		DataTable dataTable = SocketIOManager.instance.DatabaseHelper.findByCharaId (int.Parse (Me.instance.getCharaId ()));
		int charaId = 0;
		string reply_time = string.Empty;
		string message = string.Empty;
		int isMe = 0;
		dataTable.Rows.Reverse ();
		foreach (DataRow dataRow in dataTable.Rows)
		{	
			charaId = (int)dataRow["chara_id"];
			message = (string)dataRow["chat_log"];
			reply_time = (string)dataRow["reply_time"];
			isMe = (int)dataRow ["is_me"];
			bool isLog = true;
			if(isMe > 0){
				SetScrollContents(true, message, reply_time,isLog);
			} else {
				SetScrollContents(false, message, reply_time,isLog);
			}			
		}
	}

	/// <summary>
	/// Overload that builds the drawer for the player's current character.
	/// </summary>
	void initStampList(){
		initStampList (Me.instance.getCharaId());
	}

	/// <summary>
	/// Clears the drawer content, then adds one cell per stamp owned for charaId and one cart cell
	/// at the end. The content width is 260 per cell, so 3 stamps give 4 × 260 = 1040 wide by 200
	/// high.
	/// </summary>
	void initStampList(string charaId){
		foreach (Transform child in StampWrap.transform.FindChild("Scroll/ScrollView/Viewport/Content").transform) {
			Destroy (child.gameObject);
		}

		haveStamps = Chara.instance.getHaveCharaStamp (charaId);
		GameObject[] cells = new GameObject[haveStamps.Length];
		float width = 0.0f;
		string[] used_item_id_list = UserStatusManager.instance.getUsedItemIdsByCharaId (charaId);
		string[] used_item_id_list_in_event = null;
		if (EventManager.Instance.IsOpen()) {
            used_item_id_list_in_event = EventManager.Instance.OpenEventData.t_event_user_reply [0].itemIds;
		}
		for (int i = 0; i < haveStamps.Length; i++) {

			cells [i] = Instantiate (StampList)as GameObject;
			cells [i].transform.SetParent (StampWrap.transform.FindChild("Scroll/ScrollView/Viewport/Content").transform);
			cells [i].GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);

			width += 260.0f;

            // The closures below need a per-iteration copy; capturing the for-loop variable i
            // would make every callback see its final value, haveStamps.Length.
            int index = i;
            // A null or "0" event master id means a normal stamp image; any other id loads the
            // image from that event.
            if (haveStamps[i].event_master_id == null || haveStamps[i].event_master_id.Equals("0"))
            {
                resRequest.GetStampImage(haveStamps[i].file_name + ".png", (isSuccess, sp) =>
                {
                    if (isSuccess)
                    {
                        cells[index].GetComponent<Image>().sprite = sp;
                        sp = null;
                    }
                });
            }
            else
            {
                resRequest.GetEventStampImage(haveStamps[i].file_name + ".png", haveStamps[i].event_master_id, (isSuccess, sp) =>
                {
                    if (isSuccess)
                    {
                        cells[index].GetComponent<Image>().sprite = sp;
                        sp = null;
                    }
                });
            }

            // Point flags are the strings "0" and "1" and are declared inside the loop, so each
            // cell's click listener captures its own pair.
            string isAddPoint = "0";

            string isEventAddPoint = "0";

            //// ボイスはポイント対象外
            if (haveStamps [i].item_kind.Equals ("11")) {
				cells [i].transform.FindChild ("UpImg").gameObject.SetActive (false);

                //// 11ボイスだけ自分のトークにはボイスマーク表示
                if (haveStamps[i].chara_id.Equals(Me.instance.getCharaId())){
                    cells[i].transform.FindChild("VoiceImg").gameObject.SetActive(true);
                }
                else
                {
                    cells[i].transform.FindChild("VoiceImg").gameObject.SetActive(false);
                }

            }
            else
            {
                // ボイス以外のスタンプはポイント対象
                isAddPoint = "1";
                // 使用済みアイテム
                for (int j = 0; j < used_item_id_list.Length; j++)
                {
                    if (haveStamps[i].item_id.Equals(used_item_id_list[j]))
                    {
                        // 使用済みアイテムはポイント配布対象外
                        isAddPoint = "0";
                        break;
                    }
                }

                //// イベントスタンプ判定
                // 通常Fトークでは原則ポイント配布しない（デフォルトスタンプ "0" は通常のポイント制御処理のまま）
                if (haveStamps[i].event_master_id != null && !haveStamps[i].event_master_id.Equals("0"))
                {
                    isAddPoint = "0";
                }

                //// このスタンプが自分のキャラIDでなければ対象外
                if (!haveStamps[i].chara_id.Equals(Me.instance.getCharaId()))
                {
                    isAddPoint = "0";
                }


                if (isAddPoint.Equals("1"))
                {
                    cells[i].transform.FindChild("UpImg").gameObject.SetActive(true);
                }
                else
                {
                    cells[i].transform.FindChild("UpImg").gameObject.SetActive(false);
                }

                // イベント有効か
                if (EventManager.Instance.IsOpen() && used_item_id_list_in_event != null) {
                    // リストのスタンプが開催中イベントのスタンプか
                    if (haveStamps[i].event_master_id != null && !haveStamps[i].event_master_id.Equals("0")
                        && (haveStamps[i].event_master_id.Equals(EventManager.Instance.OpenEventData.event_master_id)))
                    {
                        isEventAddPoint = "1";
                        GameObject setObj = null;
                        if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
                        {
                            setObj = cells[i].transform.FindChild("EventUpGemImg").gameObject;
                        }
                        else
                        {
                            setObj = cells[i].transform.FindChild("EventUpImg").gameObject;
                        }
                        setObj.gameObject.SetActive(true);

                        for (int k = 0; k < used_item_id_list_in_event.Length; k++)
                        {
                            if (haveStamps[i].item_id.Equals(used_item_id_list_in_event[k]))
                            {
                                // 使用済みアイテムはポイント配布対象外
                                isEventAddPoint = "0";
                                setObj.gameObject.SetActive(false);
                                break;
                            }
                        }

                    }
                }
			}

            // A PlayerPrefs key per item id marks a stamp as new; the key's presence, not its
            // value, is checked.
            if (PlayerPrefs.HasKey("stamp_badge" + haveStamps[i].item_id))
			{
				cells [i].transform.FindChild ("Badge").gameObject.SetActive (true);
			}
			else
			{
				cells [i].transform.FindChild ("Badge").gameObject.SetActive (false);
			}
            
            // Tapping sends the stamp with this cell's flags, then clears the new-stamp key once
            // and refreshes the tab and button badges. haveStamps is read at tap time, not copied.
            cells [index].GetComponent<Button> ().onClick.AddListener(() => {
				tappedStamp (haveStamps [index].item_id, isAddPoint, isEventAddPoint);

                if(PlayerPrefs.HasKey("stamp_badge" + haveStamps[index].item_id))
                {
                    PlayerPrefs.DeleteKey("stamp_badge" + haveStamps[index].item_id);
                    cells[index].transform.FindChild("Badge").gameObject.SetActive(false);
                    SetStampBtnBadge();
                }
			});
		}

		// The cart cell opens the gacha prompt and is scaled to 0.8; its width is still counted as
		// 260.
		GameObject cart = Instantiate (StampList) as GameObject;
		cart.transform.SetParent (StampWrap.transform.FindChild("Scroll/ScrollView/Viewport/Content").transform);
		cart.GetComponent<RectTransform> ().localScale = new Vector3 (0.8f, 0.8f, 1.0f);
		width = width + 260.0f;
		cart.GetComponent<Image> ().sprite = cartImage;
		cart.GetComponent<Button> ().onClick.AddListener(() => {
			OnClickLoadGacha ();
		});

		StampWrap.transform.FindChild ("Scroll/ScrollView/Viewport/Content").GetComponent<RectTransform> ().sizeDelta = new Vector2 (width, 200);
	}

	/// <summary>
	/// Deletes every message cell under Content.
	/// </summary>
	void RemoveScroll(){
		foreach (Transform child in Content.transform) {
			Destroy (child.gameObject);
		}
	}

	/// <summary>
	/// Focusing the text field closes the stamp drawer and the hint popup.
	/// </summary>
	public void tappedInputField(){
		if (StampWrap.activeSelf) {
			StampWrap.SetActive (false);
		}
		TalkPopupController.Instance.HideHintPopup ();
	}

	/// <summary>
	/// If the normal point flag is anything but "0", the event flag is forced to "0", so one send
	/// never claims both; ("1","1") is sent as ("1","0"). SubmitSleep disables sending for 2
	/// seconds.
	/// </summary>
	public void tappedStamp(string itemId, string isAddPoint, string isEventAddPoint){
		FabricUtil.OnSendFreeTalk ();
        // タップ時の音
        SoundEffectPlayer.Instance.PlayOk();
        if(!isAddPoint.Equals("0"))
        {
            isEventAddPoint = "0";
        }
		StartCoroutine (SubmitSleep ());
        SocketIOManager.instance.SendStamp(itemId, isAddPoint, isEventAddPoint);
        StampWrap.SetActive (false);
	}

	public void tappedCloseStampList(){
		if (StampWrap.activeSelf) {
			StampWrap.SetActive (false);
		} else {
			return;
		}
	}

	/// <summary>
	/// Blocked during the tutorial. Otherwise it toggles the drawer, and opening it rebuilds the
	/// stamp list for the current character first.
	/// </summary>
	public void tappedStampList(){

        // チュートリアル中はスタンプを開閉できない
        if (int.Parse(Me.instance.getIsTutoFinish()) < 4)
        {
            return;
        }

		TalkPopupController.Instance.HideHintPopup ();
		if (StampWrap.activeSelf) {
			StampWrap.SetActive (false);
		} else {
			openStampList (int.Parse(Me.instance.getCharaId()));
			StampWrap.SetActive (true);
		}

	}

	/// <summary>
	/// Unlike tappedStampList, this never closes the drawer; it makes sure the drawer is shown and
	/// always rebuilds the list.
	/// </summary>
	public void tappedOpenStampList(){
        // チュートリアル中はスタンプを開けない
        if (int.Parse(Me.instance.getIsTutoFinish()) < 4)
        {
            return;
        }

		TalkPopupController.Instance.HideHintPopup ();
		if (StampWrap.activeSelf) {
			
		} else {
			StampWrap.SetActive (true);	
		}

		openStampList (int.Parse(Me.instance.getCharaId()));

	}

	public void tappedOpenStampList(int charaId){
		openStampList (charaId);
	}

	/// <summary>
	/// The first-view stamp popup shows whenever the "is_first_view_stamp_list" key is absent; this
	/// method does not set that key. All tabs are reset to the mono sprite, then the tab for
	/// charaId is highlighted: ids 1 to 5 map to tabs 0 to 4, and any other id (e.g. 7) builds the
	/// list for "7" but highlights tab 0.
	/// </summary>
	public void openStampList(int charaId){

        if (int.Parse(Me.instance.getIsTutoFinish()) >= 4 && !PlayerPrefs.HasKey("is_first_view_stamp_list"))
        {
            UnityEngine.Object.FindObjectOfType<TalkPopupController>().ShowFirstStampPopup();
        }

		for (int i = 0; i < TAB_COUNT; i++){
			Lines [i].SetActive (false);
			TabThumb [i].sprite = TabImgMono [i];
		}

		initStampList (charaId.ToString());

		switch (charaId) {
		case 1 :
			Lines [0].SetActive (true);
			TabThumb [0].sprite = TabImgColor [0];
			break;
		case 2 :
			Lines [1].SetActive (true);
			TabThumb [1].sprite = TabImgColor [1];
			break;
		case 3 :
			Lines [2].SetActive (true);
			TabThumb [2].sprite = TabImgColor [2];
			break;
		case 4 :
			Lines [3].SetActive (true);
			TabThumb [3].sprite = TabImgColor [3];
			break;
        case 5:
            Lines[4].SetActive(true);
            TabThumb[4].sprite = TabImgColor[4];
            break;
        default:
			Lines [0].SetActive (true);
			TabThumb [0].sprite = TabImgColor [0];
			break;
		}
	}

	/// <summary>
	/// Sends only non-empty text, but the field is cleared either way. During the tutorial nothing
	/// goes to the socket. Instead progress is set to 2, the message is echoed locally at "10:01"
	/// and stored with "10:00", and beginner mission "2" is cleared. The SetScrollContents call
	/// then triggers doTutorial, which moves progress to 3 and starts the scripted reply.
	/// </summary>
	public void tappedSend(){
		FabricUtil.OnSendFreeTalk ();
		if (StringUtil.isNotNullOrNotEmpty (InputText.text)) {
			StartCoroutine (SubmitSleep ());
			string message = StringUtil.replacedByTalkingText (InputText.text);
			if (int.Parse(Me.instance.getIsTutoFinish()) < 4) {
				progress = 2;
				SetScrollContents (true, message, "10:01", false);
				SocketIOManager.instance.DatabaseHelper.InsertDB (int.Parse(Me.instance.getCharaId()), message, "10:00", true);
                UserStatusManager.instance.ClearBeginnerMisson("2");

            } else {
				SocketIOManager.instance.Send (message);
			}
		}
		InputText.text = string.Empty;
	}

	/// <summary>
	/// Builds one message cell and makes it the first child of Content. Own messages use the image
	/// prefab when the text contains "[stamp:". Their time gets the read label at once for logs, or
	/// after 1.5 seconds for live sends.
	/// </summary>
	public void SetScrollContents(bool isMe, string str, string replyTime, bool isLog){
        
		str = StringUtil.unescape (str);
		GameObject gameObject;
		if (isMe) {
			if (0 <= str.IndexOf ("[stamp:")) {
				gameObject = Instantiate (ListMeImg) as GameObject;
			} else {
				gameObject = Instantiate (ListMe) as GameObject;				
			}
            gameObject.transform.FindChild ("Time").GetComponent<Text> ().text = replyTime;
            ChangeTextColor(gameObject.transform.FindChild("Time").GetComponent<Text>());
            if (isLog)
            {
				string oldtime = gameObject.transform.FindChild ("Time").GetComponent<Text> ().text;
				gameObject.transform.FindChild ("Time").GetComponent<Text> ().text = "既読\n" + oldtime;
			} else {
				StartCoroutine (ActiveReadedBatch (gameObject));
			}
		} else {
			// Other-side messages choose the image, voice or text prefab from their tags. Each one
			// rendered also marks the character's stored rows as read through
			// updateReadedByCharaId.
			if (0 <= str.IndexOf ("[image:") || 0 <= str.IndexOf ("[eve:") || 0 <= str.IndexOf ("[stamp:")) {
				gameObject = Instantiate (ListImg) as GameObject;
			} else if (0 <= str.IndexOf("[calling:")){
				gameObject = Instantiate (ListVoice) as GameObject;
			} else {
				gameObject = Instantiate (List) as GameObject;
			}
            gameObject.transform.FindChild ("Icon").GetComponent<Image> ().sprite = charaIcon;
            gameObject.transform.FindChild ("MessageBox/Name").GetComponent<Text> ().text = Chara.instance.getCharaName ();
            ChangeTextColor(gameObject.transform.FindChild("MessageBox/Name").GetComponent<Text>());
            DataTable dataTable = SocketIOManager.instance.DatabaseHelper.updateReadedByCharaId (int.Parse (Me.instance.getCharaId ()));
			Debug.Log ("update dataTable.Rows.Count:" + dataTable.Rows.Count);
		}
		gameObject.transform.SetParent (Content.transform);
		gameObject.transform.SetAsFirstSibling ();
		gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// The cell body follows the tag. A stamp whose event id is "0" loads a normal image,
		// otherwise an event image. "[image:" loads the reply image. "[calling:" opens the call
		// popup only for live messages. Plain text is run through replacedByTalkingText.
		if(0 <= str.IndexOf ("[stamp:")){
			TItem item = TalkUtil.GetStampData (str);
            if (item.event_master_id.Equals("0"))
            {
                gameObject.transform.FindChild("MessageBox/MessageBg/ThumbNailList").GetComponent<ThumbNailList>().SetStampData(item.file_name + ".png", resRequest);
            }
            else
            {
                gameObject.transform.FindChild("MessageBox/MessageBg/ThumbNailList").GetComponent<ThumbNailList>().SetEventStampData(item.file_name + ".png", item.event_master_id, resRequest);
            }
		} else if(0 <= str.IndexOf ("[image:")){
			string item = TalkUtil.GetImageData (str);
			gameObject.transform.FindChild ("MessageBox/MessageBg/ThumbNailList").GetComponent<ThumbNailList> ().SetReplyImageData (item, resRequest);
		} else if(0 <= str.IndexOf ("[calling:")){
			if (!isLog) {
				string fileName = TalkUtil.ReplaceVoiceFileName (str);
				TalkPopupController.Instance.ShowCallPopup (resRequest, fileName);
			}
		} else {
			string replacestValue = StringUtil.replacedByTalkingText (str);
            // Keyword highlighting applies only to live, non-own messages while an event is open
            // and the text contains a keyword. The bubble is tinted one colour for map events,
            // another for talk events, and stays white otherwise.
            if (!isLog && EventManager.Instance.IsOpen() && EventManager.Instance.isKeywordByText(replacestValue) && !isMe)
            {
                Color imgColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id))
                {
                    imgColor = new Color(0.62f, 0.922f, 0.953f, 1f);
                }
                else if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id))
                {
                    imgColor = new Color(1f, 1f, 0.459f, 1f);
                }
                gameObject.transform.FindChild("MessageBox/MessageBg").GetComponent<Image>().color = imgColor;
                replacestValue = EventManager.Instance.ChangeColorKeywordByText(replacestValue);
            }
			gameObject.transform.FindChild ("MessageBox/MessageBg/Message").GetComponent<Text> ().text = replacestValue;
		}
		// Every rendered cell advances the tutorial state while the tutorial value is below 4,
		// which is how the send and reply steps chain.
		if (int.Parse(Me.instance.getIsTutoFinish()) < 4) {
			doTutorial ();
		}
	}

    /// <summary>
    /// Talk events below progress 3 are moved to progress 3 and then show the info popup on
    /// success. For map events below 4, progress 3 is moved to 4 with the popup. Lower progress
    /// shows the popup without a server call, once per process because IsShowToday is static.
    /// </summary>
    private void ShowEventInfo()
    {
        if (EventManager.Instance.IsOpen())
        {
            if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id) && int.Parse(EventManager.Instance.OpenEventData.progress) < 3)
            {
                LoadingManager.Instance.ViewLoadingProcess();
                EventAPI.UpdateProgress(3, (isSuccess, isEvent) =>
                {
                    LoadingManager.Instance.HiddenLoadingProcess();
                    if (isSuccess)
                    {
                        EventPopupController.Instance.ShowEventWebInfoPopup("http://game.example/event/info?free_talk=1");
                    }
                });
            }

            if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id) && int.Parse(EventManager.Instance.OpenEventData.progress) < 4)
            {
                if (int.Parse(EventManager.Instance.OpenEventData.progress) == 3)
                {
                    LoadingManager.Instance.ViewLoadingProcess();
                    EventAPI.UpdateProgress(4, (isSuccess, isEvent) =>
                    {
                        LoadingManager.Instance.HiddenLoadingProcess();
                        if (isSuccess)
                        {
                            EventPopupController.Instance.ShowEventWebInfoPopup("http://game.example/event/info?free_talk=1");
                        }
                    });
                }
                else if (int.Parse(EventManager.Instance.OpenEventData.progress) < 3 && !IsShowToday)
                {
                    IsShowToday = true;
                    EventPopupController.Instance.ShowEventWebInfoPopup("http://game.example/event/info?free_talk=1");
                }
            }
        }
    }
	
	/// <summary>
	/// Waits 1.5 seconds, then prefixes the read label and a newline to the cell's time and
	/// reapplies the event-dependent colour.
	/// </summary>
	IEnumerator ActiveReadedBatch(GameObject cell){
		yield return new WaitForSeconds (1.5f);
		string time = cell.transform.FindChild ("Time").GetComponent<Text> ().text;
		cell.transform.FindChild ("Time").GetComponent<Text> ().text = "既読\n" + time;
        ChangeTextColor(cell.transform.FindChild("Time").GetComponent<Text>());
	}

	/// <summary>
	/// Tutorial steps keyed by progress. Case 1 prefills the input and shows the intro popup once,
	/// guarded by isShowFirstFreeTalkPopup because every replayed log cell calls this method again.
	/// Case 2 (set by tappedSend) moves to 3 and starts the scripted reply. Case 3 (reached when
	/// that reply renders) moves to 4, shows loading and adds the level-up point amount. Case 4 and
	/// above do nothing.
	/// </summary>
	void doTutorial(){
		switch (progress) {
		case 1:
            InputText.text = "よろしくお願いします";
            if (!isShowFirstFreeTalkPopup)
            {
                isShowFirstFreeTalkPopup = true;
                UnityEngine.Object.FindObjectOfType<TalkPopupController>().ShowFirstFreeTalkPopup();
                // ポップアップの音
                SoundEffectPlayer.Instance.PlayPopupOpen();
            }

            break;
		case 2:
			progress = 3;
			StartCoroutine (sleep ());
			break;
		case 3:
			progress = 4;
			LoadingManager.Instance.ViewLoadingProcess ();
			Chara.instance.AddLoversPoint (int.Parse (Chara.instance.getLevelUpNecessaryPoint ()));
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// After 2 seconds, stores the character's first reply as a non-own row and renders it, which
	/// runs doTutorial case 3.
	/// </summary>
	IEnumerator sleep(){
		yield return new WaitForSeconds (2.0f);
		SocketIOManager.instance.DatabaseHelper.InsertDB (int.Parse(Me.instance.getCharaId()), Chara.instance.getfirstReply(), "10:01", false);
		SetScrollContents (false, Chara.instance.getfirstReply(), "10:01", false);
	}

	/// <summary>
	/// Negative or zero counts are shown as 0 and open the advice popup; a positive count hides it.
	/// For example, -2 shows "0" wrapped in a rich-text size tag.
	/// </summary>
	public void SetRemaingAddCount(int remain){
        if (remain <= 0) {
			remain = 0;
            UnityEngine.Object.FindObjectOfType<TalkPopupController>().ShowAdvicePopup();
		} else {
            UnityEngine.Object.FindObjectOfType<TalkPopupController>().HideAdvicePopup();
        }
		RemainingAddCount.text = "あと" + "<size=45>" + remain + "</size>" + "回";
	}

	/// <summary>
	/// Keeps the send and stamp buttons disabled for 2 seconds after each send.
	/// </summary>
	IEnumerator SubmitSleep(){
		SubmitInteractableChange (false);
		yield return new WaitForSeconds (2.0f);
		SubmitInteractableChange (true);
	}

	/// <summary>
	/// Each button's interactable is written only when it differs from the requested state.
	/// </summary>
	public void SubmitInteractableChange(bool isInteractable){
		if (SubmitButton.interactable != isInteractable) {
			SubmitButton.interactable = isInteractable;
		}
		if (StampButton.interactable != isInteractable) {
			StampButton.interactable = isInteractable;
		}
	}

	/// <summary>
	/// After the tutorial, asks for confirmation. On yes it sets MypageActiveController.toShowGacha
	/// before loading the Mypage scene.
	/// </summary>
	public void OnClickLoadGacha(){

        if (int.Parse(Me.instance.getIsTutoFinish()) >= 4)
        {
            PopupManager.instance.ShowSelect(string.Empty, "ガチャを引いてスタンプをGETしよう！\nガチャへ移動しますか？", (isSuccess) => {
                if (isSuccess)
                {
                    MypageActiveController.toShowGacha = true;
                    AppUtil.LoadLevel("Mypage");
                }
                else
                {
                }
            });   
        }
	}

    /// <summary>
    /// Flips the Animator's "isShow" bool that drives the keyword panel.
    /// </summary>
    public void tappedEventKeywords()
    {
        Animator anim = Keyword.GetComponent<Animator>();
        if (anim.GetBool("isShow"))
        {
            anim.SetBool("isShow", false);
        }
        else
        {
            anim.SetBool("isShow", true);
        }
    }

    /// <summary>
    /// With an event open, this rebuilds the keyword panel; without one the panel is hidden.
    /// </summary>
    public void SetEventKeyword()
    {
        if (EventManager.Instance.IsOpen())
        {
            Keyword.SetActive(true);
            foreach (Transform child in KeywordScrollContents.transform)
            {
                Destroy(child.gameObject);
            }

            EventReplyKeywordData eventReplyKeywordData = EventManager.Instance.OpenEventData.event_reply_keyword_data;
            TEvent eventData = EventManager.Instance.OpenEventData;

            // Daily entries fill two fixed slots: the first daily goes into slot 1 and every later
            // daily goes into slot 2, so a third daily overwrites the second.
            bool isFirstDaily = true;
            for(int i=0; i<eventReplyKeywordData.t_event_reply_wrap.Length; i++)
            {
                int n = i;
                bool isLimit = false;
                if (eventReplyKeywordData.t_event_reply_wrap[i].is_daily.Equals("1"))
                {
                    GameObject todayBg = null;
                    Text todayKeyword = null, todayUpPoint = null;
                    if (isFirstDaily)
                    {
                        todayBg = Today1KeywordBg;
                        todayKeyword = Today1Keyword;
                        todayUpPoint = Today1UpPoint;
                        isFirstDaily = false;
                    }
                    else
                    {
                        todayBg = Today2KeywordBg;
                        todayKeyword = Today2Keyword;
                        todayUpPoint = Today2UpPoint;
                    }
                    todayKeyword.text = eventReplyKeywordData.t_event_reply_wrap[i].keyword;
                    todayUpPoint.text = "+" + eventReplyKeywordData.t_event_reply_wrap[i].add_event_special_value + "UP!";

                    // A daily keyword already replied to is greyed, loses its point label and is
                    // marked isLimit so its hint is not bound.
                    if (EventManager.Instance.HasEventWrapReply(eventReplyKeywordData.t_event_reply_wrap[i].event_reply_wrap_id))
                    {
                        todayKeyword.color = Color.gray;
                        todayBg.GetComponent<Image>().color = new Color(0.784f, 0.784f, 0.784f, 1.0f);
                        todayUpPoint.gameObject.SetActive(false);
                        isLimit = true;
                    }

                    // n equals i. keyword and hint are per-iteration locals, so each listener
                    // shows its own entry.
                    string keyword = eventReplyKeywordData.t_event_reply_wrap[n].keyword;
                    string hint = eventReplyKeywordData.t_event_reply_wrap[n].hint;
                    if (StringUtil.isNotNullOrNotEmpty(hint) && !isLimit)
                    {
                        // The Today slots persist between calls, so old listeners are removed
                        // before the new hint listener is added.
                        todayBg.GetComponent<Button>().onClick.RemoveAllListeners();
                        todayBg.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            ShowHintPopup(keyword, hint);
                        });
                    }
                    else
                    {
                        todayBg.GetComponent<Button>().transition = Selectable.Transition.None;
                        todayBg.GetComponent<Button>().onClick.RemoveAllListeners();
                    }
                }
                else
                {
                    // Non-daily keywords each get a new cell. KeywordUpPoint is one shared label,
                    // so it ends up showing the last non-daily entry's value.
                    GameObject keywordList = Instantiate(KeywordList) as GameObject;
                    keywordList.transform.SetParent(KeywordScrollContents.transform);
                    keywordList.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    keywordList.transform.FindChild("Keyword").GetComponent<Text>().text = eventReplyKeywordData.t_event_reply_wrap[i].keyword;
                    KeywordUpPoint.text = "+" + eventReplyKeywordData.t_event_reply_wrap[i].add_event_special_value + "UP!";

                    // The keyword is greyed and its hint is not bound when its wrap id is in the
                    // first user-reply record's list.
                    for (int l = 0; l < eventData.t_event_user_reply[0].eventReplyWrapIds.Length; l++)
                    {
                        if(eventData.t_event_user_reply[0].eventReplyWrapIds[l].Equals(eventReplyKeywordData.t_event_reply_wrap[i].event_reply_wrap_id)){
                            keywordList.transform.FindChild("Keyword").GetComponent<Text>().color = Color.gray;
                            keywordList.GetComponent<Image>().color = new Color(0.784f, 0.784f, 0.784f, 1.0f);
                            isLimit = true;
                            break;
                        }
                    }

                    string keyword = eventReplyKeywordData.t_event_reply_wrap[n].keyword;
                    string hint = eventReplyKeywordData.t_event_reply_wrap[n].hint;
                    if (StringUtil.isNotNullOrNotEmpty(hint) && !isLimit)
                    {
                        keywordList.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            ShowHintPopup(keyword, hint);
                        });
                    }
                    else
                    {
                        keywordList.GetComponent<Button>().transition = Selectable.Transition.None;
                        keywordList.GetComponent<Button>().onClick.RemoveAllListeners();
                    }
                }
            }
        }
        else
        {
            Keyword.SetActive(false);
        }
    }

    /**
     * ヒントを表示するPopUp
     */
    private void ShowHintPopup(string keyword, string hint)
    {
        // OKボタンの音
        SoundEffectPlayer.Instance.PlayOk();
        // ポップアップの音
        SoundEffectPlayer.Instance.PlayPopupOpen();
        PopupManager.instance.ShowAlert(keyword + "のヒント！", hint, "閉じる", (isSuccess) =>
        {
        });
    }

    /// <summary>
    /// White text while an event is open, otherwise grey at 0.4.
    /// </summary>
    private void ChangeTextColor(Text t)
    {
        if (EventManager.Instance.IsOpen())
        {
            t.color = UnityEngine.Color.white;
        }
        else
        {
            t.color = new UnityEngine.Color(0.4f, 0.4f, 0.4f);
        }
    }

    /// <summary>
    /// After the tutorial, closes the stamp drawer before opening the character change popup.
    /// </summary>
    public void OnClickCharaChange()
    {
        if (int.Parse(Me.instance.getIsTutoFinish()) >= 4)
        {
            if (StampWrap.activeSelf)
            {
                StampWrap.SetActive(false);
            }
            CommonMenuPopupAdapter.instance.ShowCharaChangePopup();
        }
    }

    /// <summary>
    /// Clearing the cache makes the next init download or look up the icon again.
    /// </summary>
    public void InitCharaIcon()
    {
        this.charaIcon = null;
    }

	/// <summary>
	/// Clears the flag and loads the EventMap scene.
	/// </summary>
	public void OnClickEventMapBtn(){			
		TalkController.FromEventMapToFreeTalk = false;
		AppUtil.LoadLevel ("EventMap");
	}

    /// <summary>
    /// Background change is only available once the tutorial value reaches 4.
    /// </summary>
    public void OnClickBgChangeBtn()
    {
        if (int.Parse(Me.instance.getIsTutoFinish()) >= 4)
        {
            FreeTalkBgChangeController.Instance.ShowAndHide();
        }
    }

    /// <summary>
    /// Looks at every character stamp of kind "4" or "11" that has a new-stamp key. Any match
    /// lights the main stamp badge, and chara_id "1" to "5" lights TabBadges[0] to [4]. The loop
    /// stops early once all five tabs are found. A match for chara "2" alone lights StampBadge and
    /// TabBadges[1] only; other ids light only the main badge.
    /// </summary>
    public void SetStampBtnBadge()
    {
        TItem[] tItem = Chara.instance.getAllCharaStamp();
        bool bHasKeyStampBadge = false;     // ボイス含むスタンプバッチ存在チェック
        bool bHasKeyTab1StampBadge = false; // スタンプバッチ存在チェック
        bool bHasKeyTab2StampBadge = false; // スタンプバッチ存在チェック
        bool bHasKeyTab3StampBadge = false; // スタンプバッチ存在チェック
        bool bHasKeyTab4StampBadge = false; // スタンプバッチ存在チェック
        bool bHasKeyTab5StampBadge = false; // スタンプバッチ存在チェック

        for (int i = 0; i < tItem.Length; i++)
        {
            if (tItem[i].item_kind.Equals("4") || tItem[i].item_kind.Equals("11"))
            {
                if (PlayerPrefs.HasKey("stamp_badge" + tItem[i].item_id))
                {
                    bHasKeyStampBadge = true;
                    if (tItem[i].chara_id.Equals("1")) bHasKeyTab1StampBadge = true;
                    if (tItem[i].chara_id.Equals("2")) bHasKeyTab2StampBadge = true;
                    if (tItem[i].chara_id.Equals("3")) bHasKeyTab3StampBadge = true;
                    if (tItem[i].chara_id.Equals("4")) bHasKeyTab4StampBadge = true;
                    if (tItem[i].chara_id.Equals("5")) bHasKeyTab5StampBadge = true;
                    if (bHasKeyTab1StampBadge && bHasKeyTab2StampBadge
                     && bHasKeyTab3StampBadge && bHasKeyTab4StampBadge
                     && bHasKeyTab5StampBadge) break;
                }
            }
        }
        if (bHasKeyStampBadge) StampBadge.SetActive(true);
        else                   StampBadge.SetActive(false);

        if (bHasKeyTab1StampBadge) TabBadges[0].SetActive(true);
        else                        TabBadges[0].SetActive(false);

        if (bHasKeyTab2StampBadge) TabBadges[1].SetActive(true);
        else                       TabBadges[1].SetActive(false);

        if (bHasKeyTab3StampBadge) TabBadges[2].SetActive(true);
        else                       TabBadges[2].SetActive(false);

        if (bHasKeyTab4StampBadge) TabBadges[3].SetActive(true);
        else                       TabBadges[3].SetActive(false);

        if (bHasKeyTab5StampBadge) TabBadges[4].SetActive(true);
        else                       TabBadges[4].SetActive(false);
    }

    /// <summary>
    /// Icon shared by init's callbacks and every other-side cell; null means fetch it on the next
    /// init.
    /// </summary>
    private Sprite charaIcon;
    /// <summary>
    /// Parent of all message cells; RemoveScroll empties it.
    /// </summary>
    public GameObject Content;
	/// <summary>
	/// Prefabs for other-side text, image-type and voice messages, then own text and own stamp
	/// messages.
	/// </summary>
	public GameObject List;
	public GameObject ListImg;
	public GameObject ListVoice;
	public GameObject ListMe;
	public GameObject ListMeImg;
	public Text TitleText;
	public Image Bg;
    public Sprite[] BgSprites;

	public InputField InputText;
    public Text RemainingAddCount;
	public GameObject StampWrap;
    public GameObject StampList;
	public Button SubmitButton;
    public Button StampButton;

    /// <summary>
    /// Tab arrays indexed 0 to 4 by character tab, matching TAB_COUNT.
    /// </summary>
    public Image[] TabThumb;
    public GameObject[] Lines;
    public GameObject[] TabBadges;
    public Sprite[] TabImgColor;
    public Sprite[] TabImgMono;

    Api.ResRequest resRequest;
	/// <summary>
	/// Stamps shown in the drawer, replaced on each initStampList and read by the cell listeners
	/// when tapped.
	/// </summary>
	TItem[] haveStamps;

	public GameObject Popup;

	/// <summary>
	/// Tutorial step, 1 to 4, advanced by init, tappedSend and doTutorial.
	/// </summary>
	int progress;

    public GameObject AdvicePopup;

    public Sprite cartImage;

    /// <summary>
    /// Keeps the intro popup to one showing per controller instance.
    /// </summary>
    private bool isShowFirstFreeTalkPopup;

    private CachingLoadAssetBundle cachingLoadAssetBundle;
    private EventAPI EventAPI;

    // イベントキーワードコンテナ
    public GameObject Keyword;          //　イベントキーワード
    public GameObject KeywordScrollContents;        // イベントキーワードリストがある場所
    public GameObject Today1KeywordBg;
    public Text Today1Keyword;
    public Text Today1UpPoint;
    public GameObject Today2KeywordBg;
    public Text Today2Keyword;
    public Text Today2UpPoint;
    public GameObject KeywordList;        // イベントキーワード
    public Text KeywordUpPoint;

    // 戻る
    public GameObject Back;
    public GameObject EventMap;

    public Animator BgChange;
    public GameObject StampBadge;
    /// <summary>
    /// Static, so it lasts across scene loads; nothing in this class resets it.
    /// </summary>
    static bool IsShowToday = false;
}
