/*
 * Keeps one persistent copy of every character's status in the Status array and answers questions
 * about it: lover points and level, owned items and stamps, episodes and unlock conditions. Most
 * getters look up the character whose id Me.instance.getCharaId returns, through getCharaStatus,
 * and parse string fields with int.Parse. Requests that change data go through the CharaAPI
 * component added in Init. Their callbacks drive loading overlays, lover point effects, level-up
 * flags and network error dialogs.
 */
using UnityEngine;
using System.Collections.Generic;
using Api;

public class Chara : MonoBehaviour
{
	/// <summary>
	/// Singleton set in Awake; it stays null until the first Chara has woken.
	/// </summary>
	public static  Chara instance;

	public Status[] Status;

	/// <summary>
	/// Becomes true only after a CharaUpdate started by getStatusData succeeds; UpdateCharaData
	/// does not touch it.
	/// </summary>
	public bool isSetData = false;

	Api.CharaAPI Charas;

	/// <summary>
	/// Lover point parts that AddLoversPoint passes to FreeTalkGainListController when above 0.
	/// They are reset to 0 only when that controller exists; otherwise they carry over to the next
	/// call.
	/// </summary>
	public int LoversPointStandard = 0; 
	public int LoversPointAvatarBonus = 0; 

	
	/// <summary>
	/// The first instance survives scene loads and runs Init, and any later copy is destroyed, so
	/// Init runs once for the kept object.
	/// </summary>
	void Awake()
	{
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);
			Init ();
		} else {
			Destroy(gameObject);
		}
	}

	//データインスタンス生成とキャラデータ取得
	public void Init()
	{
		// Reuses the existing CharaAPI component when Init is called again, so repeated calls only
		// refetch data.
		if (Charas == null) {
			Charas = gameObject.AddComponent<Api.CharaAPI> ();
		}
		getStatusData ();
	}

	//親密度取得
	public string getLoversPoint()
	{
		return getCharaStatus(Me.instance.getCharaId()).lovers_point;
	}

	//親密度レベル取得
	public string getLoversLevel()
	{
		return getCharaStatus(Me.instance.getCharaId()).lovers_level;
	}

	public string getPastNecessaryPoint()
	{
		return getCharaStatus(Me.instance.getCharaId()).past_necessary_point;
	}

	//to次(親密度)
	public string getNextNecessaryPoint()
	{
		return getCharaStatus(Me.instance.getCharaId()).next_necessary_point;
	}

	/// <summary>
	/// Points spanned by the current level, next threshold minus past threshold: past 100 and next
	/// 250 give 150.
	/// </summary>
	public string getNecessaryPoint()
	{
		return (int.Parse(getNextNecessaryPoint()) - int.Parse(getPastNecessaryPoint())).ToString ();
	}

	/// <summary>
	/// Points gained inside the current level: 180 lover points with a past threshold of 100 give
	/// 80.
	/// </summary>
	public string getNowPoint()
	{
		return (int.Parse(getLoversPoint()) - int.Parse(getPastNecessaryPoint())).ToString();
	}

	//to次(親密度)
	public string getLevelUpNecessaryPoint()
	{
		// Points still missing for the next level: next 250 minus 180 gives 70. These three throw
		// FormatException if a field is not a whole number.
		return (int.Parse(getNextNecessaryPoint()) - int.Parse(getLoversPoint())).ToString();
	}
	
	//表示キャラ名取得
	public string getCharaName()
	{
		return getCharaStatus(Me.instance.getCharaId()).chara_name;
	}

	//表示キャラ名取得
	public string getCharaName(string charId)
	{
		return getCharaStatus(charId).chara_name;
	}

	//ヌード画像のファイル名を取得
	public string getNakedFile(string charId)
	{
		return getCharaStatus(charId).naked_file;
	}

	//エフェクト評価値のトータルを取得
	public int getSumEffectAmount()
	{
		int effectAmount = 0;
		// Indexes Status by character id minus one instead of searching, so it relies on Status
		// being ordered by id from 1; id 3 reads Status[2].
		TItem[] items = Status [int.Parse (Me.instance.getCharaId()) - 1].t_item;
		for (int i = 0;i < items.Length; i++) {
			// Counts only owned items (has_get "1") of kind "2" with no event_master_id, so event
			// items never add to the total.
			if (items [i].has_get.Equals ("1") && items [i].event_master_id == null && items [i].item_kind.Equals ("2")) {
				effectAmount += int.Parse(items [i].effect_amount);
			} 
		}
		return effectAmount;
	}

	//全キャラの所持スタンプ配列を取得
	public TItem[] getAllCharaStamp()
	{
		TItem[] t_item = new TItem[0];

		List<TItem> list_t_item = new List<TItem>(t_item);

		// Collects kinds "4" and "11" from every character, owned or not, in Status order.
		foreach (Status status in Status) {
			for (int i = 0;i < status.t_item.Length;i ++) {
				if (status.t_item [i].item_kind.Equals ("4") || status.t_item [i].item_kind.Equals ("11")) {
					list_t_item.Add (status.t_item [i]);
				}
			}
		}

		return list_t_item.ToArray ();
	}

	//現在選択中のキャラの所持スタンプ配列を取得
	public TItem[] getSelectedCharaStamp()
	{

		// Two passes: the first counts kind "4" items so the array gets the exact size, and the
		// second fills it in the same order. Ownership is not checked.
		int cnt = 0;
		for (int i = 0; i < getCharaStatus(Me.instance.getCharaId()).t_item.Length; i ++) {
			if (getCharaStatus(Me.instance.getCharaId()).t_item[i].item_kind.Equals ("4")) {
				cnt += 1;
			}
		}
		TItem[] items = new TItem[cnt];
		
		int ns = 0;
		for (int k = 0; k < getCharaStatus(Me.instance.getCharaId()).t_item.Length; k ++) {
			if (getCharaStatus(Me.instance.getCharaId()).t_item[k].item_kind.Equals ("4")) {
				items [ns] = getCharaStatus(Me.instance.getCharaId()).t_item[k];
				ns ++;
			}
		}

		return items;
	}

	//任意のキャラの有効な所持スタンプ配列を取得
	public TItem[] getHaveCharaStamp(string charaId)
	{ 
		TItem[] t_item = new TItem[0];
		
		List<TItem> list_t_item = new List<TItem>(t_item);
		
		// Owned kind "4" stamps come first, then owned kind "11" stamps, so the two kinds never
		// interleave.
		for (int i = 0;i < getCharaStatus (charaId).t_item.Length;i ++) {
			if (getCharaStatus (charaId).t_item [i].item_kind.Equals ("4") && getCharaStatus(charaId).t_item[i].has_get.Equals("1")) {
				list_t_item.Add (getCharaStatus (charaId).t_item [i]);
			}
		}

		for (int i = 0;i < getCharaStatus (charaId).t_item.Length;i ++) {
			if (getCharaStatus (charaId).t_item [i].item_kind.Equals ("11") && getCharaStatus(charaId).t_item[i].has_get.Equals("1")) {
				list_t_item.Add (getCharaStatus (charaId).t_item [i]);
			}
		}
		
		return list_t_item.ToArray ();
	}
	
	//全キャラの有効な所持スタンプ配列を取得
	public TItem[] getHaveStamp()
	{
		// Same count-then-fill as getSelectedCharaStamp, but over every character and only for
		// owned kind "4" stamps.
		int cnt = 0;
		foreach (Status status in Status) {
			for (int i = 0;i < status.t_item.Length; i ++) {
				if (status.t_item [i].item_kind.Equals ("4") && status.t_item[i].has_get.Equals("1")) {
					cnt += 1;
				}
			}
		}

		TItem[] items = new TItem[cnt];

		int ns = 0;
		foreach (Status status in Status) {
			for (int i = 0;i < status.t_item.Length; i ++) {
				if (status.t_item [i].item_kind.Equals ("4") && status.t_item[i].has_get.Equals("1")) {
					items[ns] = status.t_item [i];
					ns ++;
				}
			}
		}
		return items;
	}

	public bool hasClearPrologue(){
		// Reads the sixth Status entry directly. The prologue counts as cleared when no episode
		// there has is_read "0", which includes an entry with no episodes.
		TEpisode[] episodes = instance.Status[int.Parse("6") - 1].t_episode;
		foreach (TEpisode episode in episodes) {
			if(episode.is_read.Equals("0")){
				return false;
			}
		}
		return true;
	}

	//バックオリジナル用：引数指定してキャラデータ取得
	public Status getCharaStatus(string charaId)
	{
		Status status = null;
		int n = 0;
		// Scans the whole array without stopping, so with duplicate ids the last match wins.
		// Returns null when no id matches, and the getters above would then throw
		// NullReferenceException.
		for (int i = 0;i < Status.Length; i ++) {
			n = i;
			if (Status [n].chara_id.Equals (charaId)) {
				status = Status [n];
			}
		}
		return status;
	}

	public Status getCharaStatus()
	{
		Status status = null;
		int n = 0;
		for (int i = 0;i < Status.Length; i ++) {
			n = i;
			if (Status [n].chara_id.Equals (Me.instance.getCharaId())) {
				status = Status [n];
			}
		}
		return status;
	}

	void getStatusData()
	{
		// isSetData is set only on success; a failure shows the network error dialog and does not
		// retry.
		Charas.CharaUpdate (isSuccess => {
			if(isSuccess){
				Debug.Log ("Chara Update Success!");
				isSetData = true;
			}else{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
		});
	}

	public void UpdateCharaData() 
	{
		// Refetches like getStatusData but leaves isSetData unchanged.
		Charas.CharaUpdate (isSuccess => {
			if(isSuccess){
				Debug.Log ("Chara Update Success!");
			}else{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
		});
	}

	//i 親密度を追加
	public void AddLoversPoint(int addLoversPoint)
	{
		// The level is read before the request so the callback can tell whether the added points
		// raised it; that pre-call level is also stored in PlayerPrefs.
		int preLv = int.Parse (Chara.instance.getLoversLevel ());
		PlayerPrefs.SetString("before_levelup_lovers_point", Chara.instance.getLoversLevel());
		Charas.AddLoversPoint (addLoversPoint ,isSuccess => {
			if(isSuccess){
				DebugUtil.Log("親密度を " + addLoversPoint + " 追加");
				// The socket flag selects the shorter effect. It is cleared after each successful
				// add, so it applies to one call only.
				if(SocketIOManager.instance.isEventAddLoversPoint){
					StartLoversAnimationHalf(addLoversPoint);
				}else{
					StartLoversAnimationL (addLoversPoint);
				}
				SocketIOManager.instance.isEventAddLoversPoint = false;
				// A level-up is flagged only when the level read now exceeds preLv and the loaded
				// scene is Story.
				if(preLv < int.Parse (Chara.instance.getLoversLevel ()) && Application.loadedLevelName == "Story"){
					CharaStoryController.LevelUpInStory = true;
				}

				// Finishes the tutorial while its progress value is below 4.
				if(int.Parse(Me.instance.getIsTutoFinish()) < int.Parse ("4")){
					StartCoroutine(HeaderController.instance.FinishTutorial());
				}
				
				if(FreeTalkGainListController.Instance != null){
					if(LoversPointStandard > 0){
						FreeTalkGainListController.Instance.ShowLoversPointStandard(LoversPointStandard);
					}
					if(LoversPointAvatarBonus > 0){
						FreeTalkGainListController.Instance.ShowLoversPointAvatarBonus(LoversPointAvatarBonus);
					}
					LoversPointStandard = 0;
					LoversPointAvatarBonus = 0;
				}

			}else{
				PopupManager.instance.ShowNetWorkErrDialog();
			}

        }); 
	}

	//11 親密度を追加
	public void AddLoversPointLoad(int addLoversPoint)
	{
		// This variant shows a loading overlay and always plays the full effect. It leaves the
		// socket flag, tutorial and gain list alone, and hides the overlay after either outcome.
		LoadingManager.Instance.ViewLoadingProcess();

		int preLv = int.Parse (Chara.instance.getLoversLevel ());
		PlayerPrefs.SetString("before_levelup_lovers_point", Chara.instance.getLoversLevel());
		Charas.AddLoversPoint (addLoversPoint ,isSuccess => {
			if(isSuccess){		
				Debug.Log ("Chara Update Success!");
				StartLoversAnimationL (addLoversPoint);
				if(preLv < int.Parse (Chara.instance.getLoversLevel ()) && Application.loadedLevelName == "Story"){
					CharaStoryController.LevelUpInStory = true;
				}
				
			}else{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
			LoadingManager.Instance.HiddenLoadingProcess();
		}); 
	}
	//i コーデを設定（着こなす）
	public void ChangeCharaItem(string itemIds)
	{
		// The overlay is hidden on both branches; success also clears beginner mission "4" and
		// refreshes the my-page standard view.
		LoadingManager.Instance.ViewLoadingProcess();
		Charas.ChangeCharaItem (itemIds,isSuccess => {
			if(isSuccess){
				LoadingManager.Instance.HiddenLoadingProcess();
				UserStatusManager.instance.ClearBeginnerMisson("4");
				FooterController.instance.activeMypageStandardOnTop();
				Debug.Log ("Chara Update Success!");
			}else{
				PopupManager.instance.ShowNetWorkErrDialog();
				LoadingManager.Instance.HiddenLoadingProcess();
			}		
		}); 
	}
	//i コーデを設定（自由に掛け合う）
	public void ChangeFreetalkBg(string itemIds)
	{
		LoadingManager.Instance.ViewLoadingProcess();
		// Same overlay handling; success calls ShowAndHide on the free talk background change
		// controller.
		Charas.ChangeFreetalkBg (itemIds,isSuccess => {
			if(isSuccess){
				LoadingManager.Instance.HiddenLoadingProcess();
				FreeTalkBgChangeController.Instance.ShowAndHide();
				Debug.Log ("Chara Update Success!");
			}else{
				PopupManager.instance.ShowNetWorkErrDialog();
				LoadingManager.Instance.HiddenLoadingProcess();
			}		
		});
	}
	
	//i 親密度エフェクトを再生
	public void StartLoversAnimationL(int addLoversPoint)
	{
		PopupManager.instance.ShowLoversEffect(addLoversPoint);
	}

	//i 親密度エフェクトを（過去データ参照のため）全く同じものは作れないので、少し短く再生
	public void StartLoversAnimationHalf(int addLoversPoint)
	{
		PopupManager.instance.ShowLoversEffectHalf(addLoversPoint);
	}
	//chara
	public string getfirstTalkSend()
	{
		Debug.Log (Me.instance.getCharaId ());
		string text = string.Empty;
		// Fixed opening lines for character ids 1 to 5; any other id gets an empty string.
		if(Me.instance.getCharaId().Equals("1")){
			text = "つーわけで、よろしくな！";
		}else if(Me.instance.getCharaId().Equals("2")){
			text = "寮生さんが増えて、嬉しいです♪";
		}else if(Me.instance.getCharaId().Equals("3")){
			text = "困ったことがあったらなんでも聞いてね、子ねずみちゃん";
		}else if(Me.instance.getCharaId().Equals("4")){
			text = "まったく…面倒なことになった";
		}else if(Me.instance.getCharaId().Equals("5")){
			text = "は〜…アンタ本気でこの寮に入るの？";
		}
		return text;
	}
	//user
	public string getfirstReply()
	{
		string text = string.Empty;
		// Reply lines keyed the same way; other ids get an empty string.
		if(Me.instance.getCharaId().Equals("1")){
			text = "オレ様の言うことよーく聞けよ！";
		}else if(Me.instance.getCharaId().Equals("2")){
			text = "これからよろしくお願いしますね〜(｡･(ｴ)･｡)ﾉ ";
		}else if(Me.instance.getCharaId().Equals("3")){
			text = "俺が優しく教えてあげる♪";
		}else if(Me.instance.getCharaId().Equals("4")){
			text = "俺に必要以上にかまうな……いいな";
		}else if(Me.instance.getCharaId().Equals("5")){
			text = "めんどくさ…";
		}
		return text;
	}

    public bool IsClearLoveEndCondition(){
        TEpisode[] episodes = getCharaStatus(Me.instance.getCharaId()).t_episode;
        bool isGetChapter = false;
        // Uses only the first episode in chapter "15": true when the current level is at least its
        // lovers_level, and false when no such episode exists.
        for (int i = 0; i < episodes.Length; i++) {
            if (episodes[i].chapter.Equals("15")) {
                if(int.Parse(getLoversLevel()) >= int.Parse(episodes[i].lovers_level)){
                    isGetChapter = true;
                }
                break;
            }
        }

        return isGetChapter;
    }

    public int GetLoveEndConditionLv(){
        TEpisode[] episodes = getCharaStatus(Me.instance.getCharaId()).t_episode;
        int lv = 0;
        for (int i = 0; i < episodes.Length; i++) {
            // Unlike IsClearLoveEndCondition, this skips chapter "15" episodes whose lovers_level
            // is 0, and returns 0 when none has a positive level.
            if (episodes[i].chapter.Equals("15") && int.Parse(episodes[i].lovers_level) > 0) {
                lv = int.Parse(episodes[i].lovers_level);
                break;
            }
        }

        return lv;
    }

	public TItem GetItemDataById(string itemId){

		List<TItem[]> allItems = new List<TItem[]> ();
		for(int i=0; i < Status.Length;i++){
			allItems.Add(Status[i].t_item);
		}

		TItem tItem = null;
		// break leaves only the inner loop, so the first match within one character is kept, but a
		// match in a later character replaces it. Null means no character has that id.
		for(int i=0; i < allItems.Count;i++){
			for(int j=0; j < allItems[i].Length;j++){
				if(allItems[i][j].item_id.Equals(itemId)){
					tItem = allItems[i][j];
					break;
				}
			}
		}
		return tItem;
	}

	public TEpisode GetEpisodeDataById(string episodeId){
		
		List<TEpisode[]> allEpisodes = new List<TEpisode[]> ();
		for(int i=0; i < Status.Length;i++){
			allEpisodes.Add(Status[i].t_episode);
		}
		
		TEpisode tEpisode = null;
		// Same search over episodes, with the same rule that a later character's match wins.
		for(int i=0; i < allEpisodes.Count;i++){
			for(int j=0; j < allEpisodes[i].Length;j++){
				if(allEpisodes[i][j].episode_id.Equals(episodeId)){
					tEpisode = allEpisodes[i][j];
					break;
				}
			}
		}
		return tEpisode;
	}
}
