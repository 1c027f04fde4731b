/*
 * Keeps one Socket.IO connection for the chat screen across scene loads and links chat messages to
 * the game state. Outgoing text or stamps are wrapped in a TalkingData with user and character
 * ids, point flags and the last question-wait state, then sent on the event or normal channel; the
 * last request is kept so it can be replayed. Incoming replies for the current character are
 * checked against level, episode and food prerequisites. Replies that pass award lovers and event
 * points, are stored through DatabaseHelper and are shown line by line. Socket setup and
 * connection only happen once the tutorial flag reaches 4, and pausing closes the link while
 * resuming reopens it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;



public class SocketIOManager : MonoBehaviour {

	public static SocketIOManager instance;
	public SocketIO.SocketIOComponent socket;
	public DatabaseHelper DatabaseHelper;
	/// <summary>
	/// Counts "open" announcements: the first Open sends "open", and later reconnects do not.
	/// </summary>
	int openCount=0;
	
	/// <summary>
	/// Question-wait state copied from the latest reply and sent back with each outgoing request.
	/// </summary>
	TalkingData.QuestionWait myQuestionWait;
	TalkingData.EventQuestionWait myEventQuestionWait;

	/// <summary>
	/// Last request sent, kept for ReSend; it is cleared once a reply passes all prerequisite
	/// checks.
	/// </summary>
	TalkingData pastMyTalkingData;

    public bool isWaitingForPurchase;

    // キャラクターの好感度の更新が発生したか
    public bool isAddLoversPoint;

    // イベントの好感度の更新が発生したか
    public bool isEventAddLoversPoint;

	/// <summary>
	/// Set by Error, Close and resume, so that the next Open announces the user again through
	/// ConnectAndSetting.
	/// </summary>
	bool canConnect;

	/// <summary>
	/// Keeps the first instance across scene loads and destroys any later copy.
	/// </summary>
	void Awake () {
        
        // singletone class
        if (instance == null)
        {
            instance = this;
            GameObject.DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
        
        init();
  	}
  	
  	private void Start(){	
		this.ConnectAndSetting();
	}
	
	void OnApplicationPause(bool status){
		// Skipped before the tutorial flag reaches 4 and while isWaitingForPurchase is set.
		// Otherwise pausing closes the socket and resuming reconnects it if needed.
		if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4") && isWaitingForPurchase == false)
		{
			if (status == true)
			{
				this.socket.OnApplicationQuit();
			}
			else
			{
				// Marks that Open should send the connected request again once the socket is back.
				this.canConnect = true;
				if (this.socket.IsConnected == false)
				{
					this.socket.Connect();
				}
			}
		}
	}

  	void init(){
  		pastMyTalkingData = null;
  		myQuestionWait = new TalkingData.QuestionWait();
		myEventQuestionWait = new TalkingData.EventQuestionWait();
		// Handlers are only registered after the tutorial; socket itself is fetched inside
		// initSocket, so initSocket must run before any socket use.
		if(int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4")){
			initSocket();
		}
		
		initDatabaseHelper();
  	}
  	
  	/// <summary>
  	/// Routes the lifecycle events and two message kinds: "publishme" echoes the user's own message
  	/// and "publish" carries the character's reply.
  	/// </summary>
  	public void initSocket(){
        socket = GetComponent<SocketIO.SocketIOComponent>();
		
  		socket.On("open",this.Open);
        socket.On("error",this.Error);
        socket.On("close",this.Close);
		
		socket.On("publishme",this.PublishMe);
		socket.On("publish",this.Publish);

  	}
	
	void initDatabaseHelper(){
		this.DatabaseHelper = this.GetComponent<DatabaseHelper>();
	}
    
    public void Open(SocketIO.SocketIOEvent e)
    {
		if(openCount == 0){
	        socket.Emit("open");
			openCount++;
		}
        
		if(this.canConnect){
			this.ConnectAndSetting();
		}
        Debug.Log("[SocketIO] Open received: " + e.name + " " + e.data);
    }
	
	public void Publish(SocketIO.SocketIOEvent e)
    {
        Debug.Log("[SocketIO] Publish received: " + e.name + " " + e.data);
		// A message without a payload is dropped before any parsing.
		if(e.data == null){ 
			return; 
		}
		
		this.receivedPublish(e);
        
    }	
	
	public void PublishMe(SocketIO.SocketIOEvent e)
    {
        Debug.Log("[SocketIO] PublishMe received: " + e.name + " " + e.data);
		if(e.data == null){ 
			return; 
		}
		
		this.receivedPublishMe(e);
        
    }

	public void Error(SocketIO.SocketIOEvent e)
    {
		this.canConnect = true;
		Debug.Log("[SocketIO] Error received: " + e.name + " " + e.data);
    }
    
    public void Close(SocketIO.SocketIOEvent e)
    {
		this.canConnect = true;
        Debug.Log("[SocketIO] Close received: " + e.name + " " + e.data);
    }
    
  	/// <summary>
  	/// Replays the last saved request on the "refind" channel.
  	/// </summary>
  	public void ReSend(){
		string resendJson = UnityEngine.JsonUtility.ToJson(pastMyTalkingData);
				
		JSONObject resendData = new JSONObject(resendJson);
  		socket.Emit("refind",resendData);
  	}
  	
    /// <summary>
    /// add_count and max_add_count_text arrive as strings. While the limit is still above the count
    /// the point flag is "1"; e.g. max 3 with 2 used gives "1", and 3 used gives "0".
    /// </summary>
    public void Send(string str){
		
		string isAddPoint = "0";
		if(int.Parse(UserStatusManager.instance.userTalkStatus.max_add_count_text)
			 > int.Parse(UserStatusManager.instance.userTalkStatus.t_reply_user_history[0].add_count)){
				 isAddPoint = "1";
		 }

		string isEventAddPoint = "0";
		// The event flag is only computed while an event is open, reading the first entry of
		// t_event_user_reply.
		if(EventManager.Instance.IsOpen() == true
			&& int.Parse(EventManager.Instance.OpenEventData.t_event_user_reply[0].max_add_count_text) > int.Parse(EventManager.Instance.OpenEventData.t_event_user_reply [0].add_count))
		{
			isEventAddPoint = "1";
		}

        TalkingData talkingData = new TalkingData();
		talkingData.user_id = Me.instance.getUserId();
		talkingData.chara_id = Me.instance.getCharaId();
        talkingData.value = StringUtil.escape(str);
        talkingData.is_add_point = isAddPoint;
		// Sends back the question-wait state from the last reply.
		talkingData.questionWait = myQuestionWait;
        
		if(EventManager.Instance.IsOpen() == true){
			talkingData.is_event_add_point = isEventAddPoint;
			talkingData.event_master_id = EventManager.Instance.OpenEventData.event_master_id;
        	talkingData.eventQuestionWait = myEventQuestionWait;
		}
		
		string playerJsonString = UnityEngine.JsonUtility.ToJson(talkingData);
		JSONObject talkingObj = new JSONObject(playerJsonString);
        
		// While an event is open everything goes on "event", otherwise on "publish".
		if(EventManager.Instance.IsOpen() == true){
			socket.Emit("event",talkingObj);
		}else{
        	socket.Emit("publish",talkingObj);
		}
        
		pastMyTalkingData = talkingData;
    }

	/// <summary>
	/// Builds the same payload as Send, but with an item id instead of text and with both point
	/// flags supplied by the caller.
	/// </summary>
	public void SendStamp(string itemId, string isAddPoint, string isEventAddPoint)
	{
		TalkingData talkingData = new TalkingData();
		talkingData.user_id = Me.instance.getUserId();
		talkingData.chara_id = Me.instance.getCharaId();
		talkingData.item_id = itemId;
		talkingData.is_add_point = isAddPoint;
        talkingData.is_event_add_point = isEventAddPoint;
		talkingData.questionWait = myQuestionWait;
		
		if(EventManager.Instance.IsOpen() == true){
			talkingData.event_master_id = EventManager.Instance.OpenEventData.event_master_id;
			talkingData.eventQuestionWait = myEventQuestionWait;
		}
		
		string playerJsonString = UnityEngine.JsonUtility.ToJson(talkingData);
		JSONObject talkingObj = new JSONObject(playerJsonString);
        
		if(EventManager.Instance.IsOpen() == true){
			socket.Emit("event",talkingObj);
		}else{
        	socket.Emit("publish",talkingObj);
		}
        
		pastMyTalkingData = talkingData;
	}
    
	
	/// <summary>
	/// Announces the user and character on "connected" with both point flags off.
	/// </summary>
	private void RequestInitUser(){
        TalkingData talkingData = new TalkingData();
        talkingData.user_id = Me.instance.getUserId();
		talkingData.chara_id = Me.instance.getCharaId();
        talkingData.is_add_point = "0";
        talkingData.is_event_add_point = "0";
		
		string playerJsonString = UnityEngine.JsonUtility.ToJson(talkingData);
		JSONObject talkingObj = new JSONObject(playerJsonString);
		
		socket.Emit("connected",talkingObj);
	}

	public void ConnectAndSetting()
	{
		this.canConnect = false;					// 一度でも通信に成功したら復帰は不可とする
		if(int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))	// イベント遷移後にSocket通信を行うので、IsTutoFinishのFlgを見てから初期化する
		{
			this.RequestInitUser();
		}
	}

	/// <summary>
	/// Handles the server's echo of the user's own message. It is skipped when chara_id is missing
	/// or the user id differs; otherwise it is stored as the user's line and shown at once.
	/// </summary>
	public void receivedPublishMe(SocketIO.SocketIOEvent e){
		
		TalkingData talkingData = UnityEngine.JsonUtility.FromJson<TalkingData>(e.data.ToString());
		
		bool isMe = true;
		
		if(talkingData.chara_id == null){
			Debug.Log("receivedPublishMe Error: chara_id is NULL");
			return;
		}
		
		if(!Me.instance.getUserId().Equals(talkingData.user_id) ){
			return;
		}
				
		// save db.
		bool result = this.DatabaseHelper.InsertDB(Int32.Parse(talkingData.chara_id),talkingData.value,talkingData.reply_time,isMe);
				
		if (FreeTalkController.Instance != null)
        {
            bool isLog = false;
            FreeTalkController.Instance.SetScrollContents(isMe, talkingData.value, talkingData.reply_time, isLog);
        }
	}
	
	/// <summary>
	/// Handles a character reply. Prerequisite checks run first, and any failure replays the last
	/// request. Then lovers points, event points and the question-wait state are applied, and
	/// finally each comma-separated line is stored and displayed.
	/// </summary>
	public void receivedPublish(SocketIO.SocketIOEvent e){
		TalkingData talkingData = UnityEngine.JsonUtility.FromJson<TalkingData>(e.data.ToString());
		
		bool isMe = false;
		
		if(talkingData.chara_id == null){
			// under solve talkdata sometime chara_id is null.
			return;
		}
		
		if(!talkingData.chara_id.Equals(Me.instance.getCharaId()) ){
			// don't chara. return
			return;
		}
		
		// A lovers_level or episode_id of "0" means the reply has no such prerequisite.
		if(!talkingData.lovers_level.Equals("0") ){
			if(!isEnoughMyLoversLevel(talkingData)){
                // 処理を中断し、リクエストをやり直します。
                ReSend();
				return;
			}
		}
		
		if(!talkingData.episode_id.Equals("0") ){
			if(!isEnoughMyEpisode(talkingData)){
                // 処理を中断し、リクエストをやり直します。
                ReSend();
                return;
			}
		}
        
        // A reply that mentions the favourite-food keyword needs Me.instance.food to be set.
        if( 0 <= talkingData.value.IndexOf("【好きな食べ物】") && string.IsNullOrEmpty(Me.instance.food))
        {
			// 処理を中断し、リクエストをやり直します。
            ReSend();
            return;
        }
		
		// 進行度req存在してからLoverPointの追加演出を混ぜる。(Soketioからの処理)
		pastMyTalkingData = null;
		// Both the server flag and a positive base point are required. The base goes to
		// LoversPointStandard and the extra from effects goes to LoversPointAvatarBonus; e.g. base
		// 10 with +25 effect gives 13 in total and a bonus of 3.
		if(!talkingData.is_add_point.Equals("0") && int.Parse(talkingData.add_lovers_point)> 0){
            
			this.isAddLoversPoint = true;
			int resultAddLoversPoint = this.CalculateAddLoversPoint(talkingData);
            Chara.instance.LoversPointStandard = int.Parse(talkingData.add_lovers_point);
            Chara.instance.LoversPointAvatarBonus = resultAddLoversPoint - int.Parse(talkingData.add_lovers_point);
            Chara.instance.AddLoversPoint(resultAddLoversPoint);

		    UserStatusManager.instance.UpdateAddCount(talkingData.chara_id,talkingData.item_id);
		}
		
		/************************ Eventの処理START *****************/
		if(EventManager.Instance.IsOpen() == true)
		{
			myEventQuestionWait = talkingData.eventQuestionWait;
			string eventWrapId = "0";

			//Event Keywordに設定されている場合は加算値を取得し、daily_keywordかを確認する。
			eventWrapId = EventManager.Instance.findKeyword(talkingData.event_reply_id);
			int keywordPoint = 0;
			if (!eventWrapId.Equals("0")) {
				keywordPoint = EventManager.Instance.getAddEventSpecialValue (eventWrapId);
			}

			// A first-time keyword bonus is only looked up when the keyword itself scores.
			int firstKeywordPoint = 0;
			if (keywordPoint > 0) {	
				//new_keywordの値の取得
				firstKeywordPoint = EventManager.Instance.getAddFirstSpecialValue (eventWrapId);
			}

			bool isDailyKeyword = false;
			// The daily check only runs for a keyword that scores and has no first-time bonus.
			if (keywordPoint > 0 && firstKeywordPoint == 0) {
				//daily_keyword確認時のみ呼び出し（何度でも対象）
				isDailyKeyword = EventManager.Instance.isDailyKeyword (eventWrapId);
			}

			//event_lovers_pointが設定されている場合は加算値を取得する。
			int standardPoint = 0;
			if (!talkingData.is_event_add_point.Equals ("0") && int.Parse (talkingData.add_event_lovers_point) > 0) {
				standardPoint = int.Parse (talkingData.add_event_lovers_point);
			}
				
			if (FreeTalkGainListController.Instance != null) {
				FreeTalkGainListController.Instance.HideAll ();
			}

			if (standardPoint > 0) {
				EventManager.Instance.LoversPointEvent = standardPoint;
			}
				
			if (keywordPoint > 0) {
				if (isDailyKeyword) {
					EventManager.Instance.LoversPointDailyKeyword = keywordPoint;
				} else {
					EventManager.Instance.LoversPointKeyword = keywordPoint;
				}
			}

			if (firstKeywordPoint > 0) {
				EventManager.Instance.LoversPointNewKeyword = firstKeywordPoint;
			}

			// e.g. standard 5, keyword 3 and first-time 2 give 10; with +50 event effect,
			// CalculateAddEventLoversPoint returns 15 and the avatar bonus is 5.
			int totalPoint = standardPoint + keywordPoint + firstKeywordPoint;

			if (totalPoint > 0) {
				EventManager.Instance.LoversPointEventAvatarBonus = CalculateAddEventLoversPoint (totalPoint) - totalPoint;
			}

			// Eventのリクエストが有効でも、
			// eventlovers_pointとkeywordとnewkeywordが設定されていない場合は
			// 以降のイベント処理を呼び出さない
			// totalPoint: リクエストが有効なイベント加算値合計
			if (firstKeywordPoint > 0 || keywordPoint > 0 || standardPoint > 0)
			{
				this.isEventAddLoversPoint = true;

				// Add counts are only updated once the server accepts the addition; the lambda
				// keeps this reply's point values for that later call.
				EventManager.Instance.AddEventLoversPoint (CalculateAddEventLoversPoint(totalPoint), (bool isSuccess) =>
                {
					if (isSuccess)
					{
						// 加算のAPI成功したら、add_countをUpdateする。
						EventManager.Instance.UpdateAddCount(standardPoint, eventWrapId, talkingData.item_id, firstKeywordPoint, isDailyKeyword);
					}
				});
			}
		}
		/************************ /Eventの処理END *****************/

		//UIに使用する状態を保存する。
		myQuestionWait = talkingData.questionWait;

		bool result = false;
		// Every line is stored right away, but display is staggered: "a,b,c" shows a after 1 s, b
		// after 2 s and c after 3 s, each delay counted from now.
		string[] talkValueList = talkingData.value.Split(',');
		float sleepTime = 0;
		for(int i=0; i < talkValueList.Length; ++i){
            result = this.DatabaseHelper.InsertDB(Int32.Parse(talkingData.chara_id),talkValueList[i],talkingData.reply_time,isMe);

			sleepTime = sleepTime + 1;
		    StartCoroutine(sleepAndSetScrollContents(isMe,talkValueList[i],talkingData.reply_time,sleepTime));
		}
	}

	// 好感度の加算値を調整
	int CalculateAddLoversPoint(TalkingData talkingData){
		int returnValue = 0;
		
		returnValue = int.Parse(talkingData.add_lovers_point);
		float result = 0;
		// Scales by (100 + effect) / 100 and rounds up, so a fractional point is granted in full;
		// e.g. 7 at +10 is 7.7, giving 8.
		result = (returnValue) * ((100f + Chara.instance.getSumEffectAmount()) / 100f);
		returnValue = (int)Math.Ceiling(result);
		return returnValue;
	}

	// イベントの好感度の加算値を調整
	int CalculateAddEventLoversPoint(int addEventLoversPointValue){
		float result = 0;
		// Uses the same round-up rule as the character points, with the event effect sum.
		result = (addEventLoversPointValue) * ((100f + EventManager.Instance.GetSumEventEffectAmount()) / 100f);
		addEventLoversPointValue = (int)Math.Ceiling(result);
		return addEventLoversPointValue;
	}

	/// <summary>
	/// Waits the given seconds, then appends the line if the chat view exists; the line is already
	/// in the database either way.
	/// </summary>
	IEnumerator sleepAndSetScrollContents(bool isMe, string value,string replyTime,float sleepTime){
		yield return new WaitForSeconds(sleepTime);
        bool isLog = false;
        if (FreeTalkController.Instance != null)
        {
            FreeTalkController.Instance.SetScrollContents(isMe, value, replyTime, isLog);
        }
	}

    /// <summary>
    /// True when the character's current level, parsed from its status, is at least the level the
    /// reply requires.
    /// </summary>
    public bool isEnoughMyLoversLevel(TalkingData talkingData){
		int replyItemLoverLevel = int.Parse(talkingData.lovers_level);
        int lovers_level = int.Parse(Chara.instance.getCharaStatus( talkingData.chara_id ).lovers_level);
		if(lovers_level < replyItemLoverLevel){
			return false;
		}
		return true;
	}

	/// <summary>
	/// Looks for any read episode whose id is at least the required one; e.g. a requirement of 5 is
	/// met by read episode 7 but not by unread episode 9. An empty list gives false.
	/// </summary>
	public bool isEnoughMyEpisode(TalkingData talkingData){
		bool isEnough = false;
		
		int replyItemEpisodeId = int.Parse(talkingData.episode_id);
		TEpisode[] t_episode = Chara.instance.getCharaStatus(talkingData.chara_id).t_episode;
		if(t_episode.Length > 0 ){
			for(int i=0; i < t_episode.Length; ++i){
				if(t_episode[i].is_read.Equals("1") && int.Parse(t_episode[i].episode_id) >= replyItemEpisodeId){
					isEnough = true;
					break;
				}
			}
		}
		return isEnough;
	}
    /// <summary>
    /// Signature for callbacks that report success as a bool.
    /// </summary>
    public delegate void CallBack(bool isSuccess);
}
