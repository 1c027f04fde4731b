/*
 * Plays one story episode as a tap-driven visual novel: it fetches the episode's story lines,
 * downloads their sprites and audio, then steps through the lines one tap at a time, drawing the
 * background and up to three character slots, playing voice and BGM, and offering two-option
 * choices. GetStoryData starts the flow, and its success callback starts DownloadAssets. Update
 * polls isStoryDownLoad and isAssetBundleDownloadFinish, shows download progress until both are
 * set, then starts StartStory once. From then on, tappedScreen handles every tap: it finishes text
 * that is still typing, advances through GoToReading, or ends the episode. lineNumber is the
 * shared array index that every render method reads.
 */
using Api;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class StoryController : MonoBehaviour {

	/// <summary>
	/// Must be assigned before this component's Start runs, because GetStoryData reads episode_id
	/// at once. tappedComfirmYes later reads is_read and the two select rewards.
	/// </summary>
	public static TEpisode episode = null;

	/// <summary>
	/// Read only by BranchSpStory, and only when the first story line's method is "SP". A value
	/// above zero takes select_1_next, and any other value takes select_2_next.
	/// </summary>
	public static int isSpecial;
	private const string SP_METHOD = "SP";

	//画像のセット
	public Animator ShakeAnim;
	/// <summary>
	/// Turned off while character fades and the skip transition run, so taps are blocked. The fade
	/// coroutines turn it back on only when isFade is false.
	/// </summary>
	public GameObject TouchScreen;
	public Image Background;
	public GameObject CharaCenter;
	public Image CharaCenterImg;
	/// <summary>
	/// Second image layer for each slot, used so the old sprite can fade out while the new one
	/// fades in.
	/// </summary>
	public Image CharaCenterPrevImg;
	public GameObject CharaLeft;
	public Image CharaLeftImg;
	public Image CharaLeftPrevImg;
	public GameObject CharaRight;
	public Image CharaRightImg;
	public Image CharaRightPrevImg;
	public GameObject Body;
	public Text BodyLabel;
	public GameObject BodyIcon;
	public GameObject Name;
	public Text NameLabel;
	public Button VoiceBtn;
	public Button LogBtn;
	public Button HiddenBtn;
	public Button SettingBtn;
	public GameObject Setting;
	public GameObject Select;
	public Text SelectLabel01;
	public Text SelectLabel02;
	public Image Select01BgImg;
	public Image Select02BgImg;
	public Sprite SelectOffBg;
	public Sprite SelectOnBg;
	public GameObject FadeIn;
	public GameObject FadeOut;
	public Text LogText;
	/// <summary>
	/// Keyed by the asset name exactly as it appears in the story data. Lookups that miss are
	/// skipped, so an asset that failed to download just leaves the previous image in place.
	/// </summary>
	public Dictionary<string, Sprite> SpriteDict;
	public Dictionary<string, AudioClip> AudioClipDict;

	Animator CharaFadeController;
	Animator CharaLeftFadeController;
	Animator CharaRightFadeController;
	Text progress;

	/// <summary>
	/// Stays true until Update starts StartStory, so StartStory is only started once.
	/// </summary>
	bool isLoading = true;

	/// <summary>
	/// Set by InactiveTouchScreen. The next tappedScreen consumes it to skip the fade check, and
	/// while it is set GoToReading forces isFinish back to false.
	/// </summary>
	bool Faded = false;

	/// <summary>
	/// False until the first GoToReading call. That first call does not advance the line, so the
	/// line chosen by BranchSpStory is the first one shown.
	/// </summary>
	bool isFisrtTap = false;

	bool isReading = false;

	bool isFinish = false;

	bool isDownLoading = false;

	/// <summary>
	/// True for the whole skip transition, so a character fade ending inside it does not re-enable
	/// TouchScreen early.
	/// </summary>
	bool isFade = false;

	bool isStoryDownLoad = false;

	/// <summary>
	/// While true, tappedScreen ignores taps until a choice is confirmed.
	/// </summary>
	bool isSelect = false;

	bool is01Select = false;

	bool is02Select = false;

	bool isAssetBundleDownloadFinish = false;

	/// <summary>
	/// Index into storys.story, not a story_id. Story ids are mapped to indexes by scanning for a
	/// matching story_id string.
	/// </summary>
	int lineNumber = 0;
	/// <summary>
	/// needAssetBundleCount counts down as each download ends, while totalAssetBundleCount stays
	/// fixed for the progress display. For example, 5 characters, 3 backgrounds, 0 voices, 1 BGM
	/// and the 3 placeholders give 12 for both counters at the start.
	/// </summary>
	int needAssetBundleCount = 0;
	int totalAssetBundleCount = 0;
	/// <summary>
	/// Holds the chosen branch's target story_id as an integer, not an index.
	/// </summary>
	int selectNextlineNumber = 0;
	string still_file = string.Empty;
	string storyText;
	/// <summary>
	/// Placeholder sprites used to clear the center, left and right slots. The CharaFade coroutines
	/// compare sprite names against these names to detect an empty slot.
	/// </summary>
	string[] EMPTY_IMGS = new string[]{
		"empty", "empty_left", "empty_right"
	};

	TStoryAPI tStoryAPI;
	Storys storys;
	CachingLoadAssetBundle cachingLoadAssetBundle;

	/// <summary>
	/// Creates the dictionaries and helper components before Start uses them. It also caches the
	/// Animator on each character slot object.
	/// </summary>
	void Awake() {
		DebugUtil.Log("SPフラグ: ", isSpecial + "");
		SpriteDict = new Dictionary<string, Sprite>();
		AudioClipDict = new Dictionary<string, AudioClip>();
		cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
		tStoryAPI = gameObject.AddComponent<TStoryAPI>();
		CharaFadeController = CharaCenter.GetComponent<Animator>();
		CharaLeftFadeController = CharaLeft.GetComponent<Animator>();
		CharaRightFadeController = CharaRight.GetComponent<Animator>();
	}

	// Use this for initialization
	void Start() {
		// Writes defaults only on first run. "speed" is the delay in seconds between typed
		// characters in MessageReading, and "vibration" set to 1 enables Handheld.Vibrate.
		if(!PlayerPrefs.HasKey("speed")) {
			PlayerPrefs.SetFloat("speed", 0.05f);
		}
		if(!PlayerPrefs.HasKey("vibration")) {
			PlayerPrefs.SetInt("vibration", 1);
		}

		FabricUtil.OnContentView("Story");
		FabricUtil.OnOpenStory();

		GetStoryData();
	}

	/// <summary>
	/// On success, stores the story data, hides the UI through StoryUIController and starts
	/// DownloadAssets. On failure, it shows the network error dialog only, so Update keeps showing
	/// progress and the story never starts.
	/// </summary>
	void GetStoryData() {
		LoadingManager.Instance.ViewLoadingAssets();

		tStoryAPI.RequestAll(episode.episode_id, (isSuccess, _storys) => {
			if(isSuccess) {
				Debug.Log("STORY DATA COMPLATED!");
				storys = _storys;
				isStoryDownLoad = true;
				FindObjectOfType<StoryUIController>().OnClickHiddenBtn();
				StartCoroutine("DownloadAssets");

			} else {
				PopupManager.instance.ShowNetWorkErrDialog();
			}
		});
	}

	/// <summary>
	/// First counts every asset it will request, then downloads them strictly one at a time in this
	/// order: placeholders, characters, backgrounds, voices, BGM. Each request sets isDownLoading
	/// and then yields frames until the callback clears it.
	/// </summary>
	IEnumerator DownloadAssets() {

		// Only non-empty names are counted, matching the skip in the download loops below. That
		// way the countdown reaches exactly zero when every requested bundle has answered.
		for(int i = 0; i < storys.chara.Length; i++){
			if(StringUtil.isNotNullOrNotEmpty(storys.chara[i].chara)){
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}
		for(int i = 0; i < storys.background.Length; i++){
			if (StringUtil.isNotNullOrNotEmpty(storys.background[i].background)) {
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}
		for(int i = 0; i < storys.voice.Length; i++){
			if (StringUtil.isNotNullOrNotEmpty(storys.voice[i].voice)) {
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}
		for(int i = 0; i < storys.bgm.Length; i++){
			if (StringUtil.isNotNullOrNotEmpty(storys.bgm[i].bgm)) {
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}
		for(int i = 0; i < EMPTY_IMGS.Length; i++){
			needAssetBundleCount++;
			totalAssetBundleCount++;
		}

		for(int i = 0; i < EMPTY_IMGS.Length; i++){

			isDownLoading = true;

			// The callback captures i. Because the loop below waits for isDownLoading to clear
			// before i changes, the callback reads the same entry it was started for.
			cachingLoadAssetBundle.LoadAssetBundle("http://cdn.storyapp.example/assets/story/" + EMPTY_IMGS[i], EMPTY_IMGS[i], 4, (isSuccess, bundle) => {
				if(isSuccess) {
					// Same bookkeeping as DownloadFinished, written inline. A failed download also
					// goes through DownloadFinished, so it counts as done, and progress still
					// completes without that asset. Dictionary.Add throws if the same name is
					// added twice.
					SpriteDict.Add(EMPTY_IMGS[i], bundle.LoadAsset<Sprite>(EMPTY_IMGS[i]));

					isDownLoading = false;
					needAssetBundleCount--;
					if(needAssetBundleCount <= 0 && !isAssetBundleDownloadFinish) {
						isAssetBundleDownloadFinish = true;
					}
					bundle = null;
				} else {
					DownloadFinished();
				}
			});

			while(isDownLoading) {
				yield return null;
			}

		}

		for(int i = 0; i < storys.chara.Length; i++) {

			// The flag is set even for empty names, but the wait loop sits inside the if, so empty
			// entries pass through without waiting.
			isDownLoading = true;

			if(StringUtil.isNotNullOrNotEmpty(storys.chara[i].chara)) {
				cachingLoadAssetBundle.LoadAssetBundle("http://cdn.storyapp.example/assets/story/" + storys.chara[i].chara, storys.chara[i].chara, 4, (isSuccess, bundle) => {
					if(isSuccess) {
						SpriteDict.Add(storys.chara[i].chara, bundle.LoadAsset<Sprite>(storys.chara[i].chara));

						DownloadFinished();
						bundle = null;
					} else {
						DownloadFinished();
					}
				});

				while(isDownLoading) {
					yield return null;
				}
			}
		}

		for(int i = 0; i < storys.background.Length; i++) {

			isDownLoading = true;

			if(StringUtil.isNotNullOrNotEmpty(storys.background[i].background)) {
				cachingLoadAssetBundle.LoadAssetBundle("http://cdn.storyapp.example/assets/story/" + storys.background[i].background, storys.background[i].background, 4, (isSuccess, bundle) => {
					if(isSuccess) {
						SpriteDict.Add(storys.background[i].background, bundle.LoadAsset<Sprite>(storys.background[i].background));

						DownloadFinished();
						bundle = null;
					} else {
						DownloadFinished();
					}
				});

				while(isDownLoading) {
					yield return null;
				}
			}

		}

		for(int i = 0; i < storys.voice.Length; i++) {

			isDownLoading = true;

			if(StringUtil.isNotNullOrNotEmpty(storys.voice[i].voice)) {
				// Voice clips go into AudioClipDict, which tappedScreen checks before playing a
				// line's voice.
				cachingLoadAssetBundle.LoadAssetBundle("http://cdn.storyapp.example/assets/voice/" + storys.voice[i].voice, storys.voice[i].voice, 1, (isSuccess, bundle) => {
					if(isSuccess) {
						AudioClipDict.Add(storys.voice[i].voice, bundle.LoadAsset<AudioClip>(storys.voice[i].voice));

						DownloadFinished();
						bundle = null;
					} else {
						DownloadFinished();
					}
				});

				while(isDownLoading) {
					yield return null;
				}
			}

		}

		for(int i = 0; i < storys.bgm.Length; i++) {

			isDownLoading = true;

			if(StringUtil.isNotNullOrNotEmpty(storys.bgm[i].bgm)) {
				DebugUtil.Log(storys.bgm[i].bgm);
				// The callback only counts the BGM bundle toward progress and stores nothing.
				// Playback later asks BgmPlayer for the track by name.
				cachingLoadAssetBundle.LoadAssetBundle("http://cdn.storyapp.example/assets/bgm/" + storys.bgm[i].bgm, storys.bgm[i].bgm, 1, (isSuccess, bundle) => {
					if(isSuccess) {

						DownloadFinished();
						bundle = null;

					} else {
						DownloadFinished();

					}
				});

				while(isDownLoading) {
					yield return null;
				}
			}

		}


	}

	/// <summary>
	/// Completion handler shared by the download callbacks. Clearing isDownLoading releases the
	/// wait loop in DownloadAssets, and when the countdown reaches zero it sets the flag that
	/// Update polls.
	/// </summary>
	void DownloadFinished() {
		isDownLoading = false;
		needAssetBundleCount--;
		if(needAssetBundleCount <= 0 && !isAssetBundleDownloadFinish) {
			isAssetBundleDownloadFinish = true;
		}
	}

	// Update is called once per frame
	void Update () {

		if(isStoryDownLoad && isAssetBundleDownloadFinish) {
			if(isLoading) {
				isLoading = false;
				StartCoroutine("StartStory");
			}
			// Shows the continue icon whenever text is not being typed.
			if(!isReading) {
				BodyIcon.SetActive(true);
			}
		} else {
			// Progress is finished bundles over total. For example, with a total of 12 and 4 still
			// needed, this shows 8/12, about 0.67.
			int i1 = totalAssetBundleCount - needAssetBundleCount;
			float progress = (float)i1 / (float)totalAssetBundleCount;
			LoadingManager.Instance.SetProgress(progress, i1 + "/" + totalAssetBundleCount);
		}
		
	}

	/// <summary>
	/// Picks the start line, draws it, stops any playing BGM, hides the loading screen and fades
	/// in. It then calls tappedScreen to show the first line. Since isFisrtTap is still false
	/// there, GoToReading leaves lineNumber on the chosen start line.
	/// </summary>
	IEnumerator StartStory() {
		// SP分岐
		yield return BranchSpStory();

		SetSprites();

		BgmPlayer.instance.StopBgm();

		LoadingManager.Instance.HiddenLoadingAssets();

		FadeIn.SetActive(true);
		yield return new WaitForSeconds(0.5f);

		tappedScreen();


    }


	/// <summary>
	/// SP分岐を行う
	/// </summary>
	/// <returns>処理結果</returns>
	private int BranchSpStory()
	{
		var resultStoryNumber = 0;

		if (storys.story[0].method.Equals(SP_METHOD))
		{
			string nextStoryId = string.Empty;

			if (isSpecial > 0)
			{
				// SP
				nextStoryId = storys.story[0].select_1_next;
				Debug.Log("SPストーリーへ" + nextStoryId);
			}
			else
			{
				// 通常
				nextStoryId = storys.story[0].select_2_next;
				Debug.Log("通常ストーリーへ" + nextStoryId);
			}

			for (int i = 0; i < storys.story.Length; i++)
			{
				if (nextStoryId.Equals(storys.story[i].story_id))
				{
					resultStoryNumber = i;
				}
			}
		}

		lineNumber = resultStoryNumber;
		
		return lineNumber;
	}


	/// <summary>
	/// Main tap handler. Taps are ignored until the story data and all downloads are done, and
	/// while a choice is open. If text is typing, the tap completes it. If the episode is finished,
	/// the tap ends it. Otherwise the tap advances a line and renders it.
	/// </summary>
	public void tappedScreen() {

		if(isStoryDownLoad && isAssetBundleDownloadFinish && !isSelect) {
			if(!isReading) {

				if(isFinish) {

					BodyIcon.SetActive(false);
					Body.SetActive(false);
					Name.SetActive(false);
					VoiceBtn.gameObject.SetActive(false);
					LogBtn.gameObject.SetActive(false);
					HiddenBtn.gameObject.SetActive(false);
					SettingBtn.gameObject.SetActive(false);
					Setting.SetActive(false);

					// Clearing this flag makes every later tap fall through the outer check, so
					// the finish popup is shown only once.
					isStoryDownLoad = false;
					Debug.Log("episode.episode_id: " + episode.episode_id);
					Debug.Log("still_file: " + still_file);

					StoryPopupController.Instance.ShowStoryFinish(episode.episode_id, still_file);

				} else {

					DebugUtil.Log("lineNumber: " + lineNumber);
					// A tap that follows the skip transition consumes Faded here, so the fade
					// check cannot start a second transition.
					if(Faded) {
						// スキップ中は、１行ずつ進めるので、ここで止める
						Faded = false;
					} else {
						// The fade flag is read on the line being left, before advancing.
						// InactiveTouchScreen then advances by itself and calls tappedScreen again
						// afterwards.
						if(storys.story[lineNumber].fade.Equals("1") && isFisrtTap) {
							StartCoroutine("InactiveTouchScreen");
							return;
						}
					}
		
					// Everything below reads the line that GoToReading just moved to.
					GoToReading();

					if(storys.story[lineNumber].shake.Equals("1")) {
						Shake();
					}
					if(storys.story[lineNumber].vibration.Equals("1")) {
						Vibration();
					}

					if(StringUtil.isNotNullOrNotEmpty(storys.story[lineNumber].bgm)) {
						BgmPlayer.instance.SetBGMStory(storys.story[lineNumber].bgm.Trim());
					} else {
						DebugUtil.Log("BGM Stop");
						BgmPlayer.instance.StopBgm();
					}

					int tmpLineNumber = lineNumber;

					if(StringUtil.isNotNullOrNotEmpty(storys.story[lineNumber].voice)) {

						// A voice that failed to download is not in the dictionary, so nothing is
						// played or stopped and the button keeps its last state.
						if(AudioClipDict.ContainsKey(storys.story[lineNumber].voice)) {
							VoiceBtn.gameObject.SetActive(true);
							VoicePlayer.instance.PlayVoice(AudioClipDict[storys.story[lineNumber].voice]);
						}

					} else {
						VoicePlayer.instance.StopVoice();
						VoiceBtn.gameObject.SetActive(false);
					}

					FindObjectOfType<StoryUIController>().OnClickFullScreen();

					BodyIcon.SetActive(false);
					// The two bracketed tokens are replaced with the player's first and last
					// names. Only the displayed text is hyphenated, and the log below keeps the
					// plain message.
					storyText = storys.story[lineNumber].message.Replace("【やよい】", Me.instance.getFirstName()).Replace("【緒方】", Me.instance.getLastName());
					storyText = BodyLabel.GetComponent<HyphenationJpn>().doHyphenationJpn(storyText);
					if(StringUtil.isNotNullOrNotEmpty(storyText)) {
						Body.SetActive(true);
					} else {
						Body.SetActive(false);
					}

					LogText.text = LogText.text + "\n\n";
					if (StringUtil.isNotNullOrNotEmpty(storys.story[lineNumber].name)) {
						LogText.text = LogText.text + storys.story[lineNumber].name.Replace("私", Me.instance.getFirstName()) + "\n";
					}
					LogText.text = LogText.text + storys.story[lineNumber].message.Replace("【やよい】", Me.instance.getFirstName()).Replace("【緒方】", Me.instance.getLastName());
                  
					// A SELECT line opens the choice flow instead of typing its text, and the name
					// label and sprites are not refreshed on this path.
					if(storys.story[lineNumber].method.Equals("SELECT")) {
						StartSelect();
					} else {
						setNameLable(storys.story[lineNumber].name);
						SetSprites();
						// Started by name so that StopCoroutine("MessageReading") in the typing
						// branch can stop it.
						StartCoroutine("MessageReading", 1.0f);
					}

				}
			} else {
				BodyIcon.SetActive(true);
				
				StopCoroutine("MessageReading");

				//アップデータ
				if(int.Parse(storys.story[lineNumber].story_id) > PlayerPrefs.GetInt("story_cnt")){
					PlayerPrefs.SetInt("story_cnt", int.Parse(storys.story[lineNumber].story_id));
					Debug.Log("STORY_ID : " + PlayerPrefs.GetInt("story_cnt"));
				}

				BodyLabel.text = storyText;
				isReading = false;

			}
		}
	}

	/// <summary>
	/// The first call only sets isFisrtTap. Later calls move to the last line whose story_id equals
	/// the current next_story_id, or to index 0 if none matches. isFinish is then set when the new
	/// line's own next_story_id matches no line. Example: ids 1, 2, 3 with next ids 2, 3 and empty;
	/// from index 1 the call moves to index 2, and isFinish becomes true.
	/// </summary>
	void GoToReading() {
		if(isFisrtTap) {
			int next = 0;
			for(int i = 0; i < storys.story.Length; i++) {
				if(storys.story[lineNumber].next_story_id.Equals(storys.story[i].story_id)) {
					next = i;
				}
			}
			lineNumber = next;

			isFinish = true;
			for(int i = 0; i < storys.story.Length; i++) {
				if(storys.story[lineNumber].next_story_id.Equals(storys.story[i].story_id)) {
					isFinish = false;
				}
			}

			Debug.Log("GoToReading: isFinish" + isFinish);
			Debug.Log("GoToReading: lineNumber" + lineNumber);
			Debug.Log("GoToReading: storys.story [lineNumber].next_story_id" + storys.story[lineNumber].next_story_id);


			// スキップ中は続きを読まない
			if(Faded) {
				isFinish = false;
			}


		} else {
			isFisrtTap = true;
		}
	}

	/// <summary>
	/// Reveals one more character on each step. i runs up to the full length, so the last step
	/// shows the whole text. With 20 characters at 0.05 s there are 21 waits, about 1.05 s.
	/// </summary>
	public IEnumerator MessageReading() {

		// Copies storyText so that a change to it during typing does not disturb the text being
		// typed.
		string viewStoryText = storyText;

		isReading = true;

		for(int i = 0; i <= viewStoryText.Length; i++) {
			BodyLabel.text = viewStoryText.Substring(0, i);
			yield return new WaitForSeconds(PlayerPrefs.GetFloat("speed"));
		}
		isReading = false;
	}


	/// <summary>
	/// If this choice line's story_id is above story_cnt, the choice is new: the panel opens and
	/// taps are blocked. Otherwise the stored "selected" value replays a choice without showing the
	/// panel. That value is one shared pref, not one per choice. If it is neither 1 nor 2, the
	/// previous selectNextlineNumber is used.
	/// </summary>
	void StartSelect() {

		Debug.Log("storys.story [lineNumber].story_id: " + storys.story[lineNumber].story_id);
		Debug.Log("PlayerPrefs.GetInt (Prefix.STORY_CNT): " + PlayerPrefs.GetInt ("story_cnt"));
		Debug.Log("SELECTED: " + PlayerPrefs.GetInt ("selected"));

		if(int.Parse(storys.story[lineNumber].story_id) > PlayerPrefs.GetInt("story_cnt")){

			isSelect = true;
			Select.SetActive(true);
			Body.SetActive(false);
			Name.SetActive(false);
			VoiceBtn.gameObject.SetActive(false);
			LogBtn.gameObject.SetActive(false);
			HiddenBtn.gameObject.SetActive(false);
			SettingBtn.gameObject.SetActive(false);
			Setting.SetActive(false);

			SelectLabel01.text = storys.story [lineNumber].select_1;
			SelectLabel02.text = storys.story [lineNumber].select_2;

		}else{
			
			if(PlayerPrefs.GetInt ("selected") == 1) {
				selectNextlineNumber = int.Parse (storys.story [lineNumber].select_1_next);
			}else  if(PlayerPrefs.GetInt ("selected") == 2) {
				selectNextlineNumber = int.Parse (storys.story [lineNumber].select_2_next);
			}

			// Matching compares the story_id string with the integer's decimal text. So
			// select_1_next "007" parses to 7 and matches only story_id "7". The last match wins,
			// and no match falls back to index 0.
			int switCh = 0;
			Debug.Log ("selectNextlineNumber: "+selectNextlineNumber);
			for (int i = 0; i < storys.story.Length; i++) {
				if (storys.story [i].story_id.CompareTo ("" + selectNextlineNumber) == 0) {
					switCh = i;
					Debug.Log ("next_story_id : " + storys.story [lineNumber].next_story_id);
				}
			}
			isSelect = false;
			isReading = false;
			lineNumber = switCh;

			Debug.Log("lineNumber: " + lineNumber);

			setNameLable(storys.story[lineNumber].name);
			SetSprites();
			StartCoroutine("MessageReading", 1.0f);
		}

	}

	/// <summary>
	/// W-LEFT, W-RIGHT and W-NORMAL use the two-character layout: the center slot is cleared, chara
	/// goes to the left slot and chara2 to the right. Any other method uses the center slot only
	/// and clears both sides. A zoom value other than "1" or "0" leaves the center scale as it is.
	/// </summary>
	void SetSprites(){
		SetBackGround(storys.story[lineNumber].background);
		if(storys.story[lineNumber].method.Equals("W-LEFT") || storys.story[lineNumber].method.Equals("W-RIGHT") || storys.story[lineNumber].method.Equals("W-NORMAL")) {
			
			SetChara("empty");
			if(StringUtil.isNotNullOrNotEmpty(storys.story[lineNumber].chara)) {
				SetCharaLeft(storys.story[lineNumber].chara);
			} else {
				SetCharaLeft("empty_left");
			}
			if(StringUtil.isNotNullOrNotEmpty(storys.story[lineNumber].chara2)) {
				SetCharaRight(storys.story[lineNumber].chara2);
			} else {
				SetCharaRight("empty_right");
			}

		} else {
			
			if(StringUtil.isNotNullOrNotEmpty(storys.story[lineNumber].chara)) {
				SetChara(storys.story[lineNumber].chara);
			} else {
				SetChara("empty");
			}
			SetCharaLeft("empty_left");
			SetCharaRight("empty_right");
		}

		if(storys.story[lineNumber].method.Equals("W-LEFT")) {
			
			// Among UI siblings, the higher index draws on top. Raising the left slot and scaling
			// it to 1.05 brings the speaker forward.
			CharaLeft.transform.SetSiblingIndex(3);
			CharaRight.transform.SetSiblingIndex(2);
			Vector3 vector3Left = CharaLeft.transform.localScale;
			vector3Left.x = 1.05f;
			vector3Left.y = 1.05f;
			CharaLeft.transform.localScale = vector3Left;
			Vector3 vector3Right = CharaRight.transform.localScale;
			vector3Right.x = 1f;
			vector3Right.y = 1f;
			CharaRight.transform.localScale = vector3Right;
		}
		

		if(storys.story[lineNumber].method.Equals("W-RIGHT")) {
			
			CharaLeft.transform.SetSiblingIndex(2);
			CharaRight.transform.SetSiblingIndex(3);
			Vector3 vector3Left = CharaLeft.transform.localScale;
			vector3Left.x = 1.0f;
			vector3Left.y = 1.0f;
			CharaLeft.transform.localScale = vector3Left;
			Vector3 vector3Right = CharaRight.transform.localScale;
			vector3Right.x = 1.05f;
			vector3Right.y = 1.05f;
			CharaRight.transform.localScale = vector3Right;
		}
		

		if(storys.story[lineNumber].method.Equals("W-NORMAL")) {
			
			CharaLeft.transform.SetSiblingIndex(2);
			CharaRight.transform.SetSiblingIndex(3);
			Vector3 vector3Left = CharaLeft.transform.localScale;
			vector3Left.x = 1.0f;
			vector3Left.y = 1.0f;
			CharaLeft.transform.localScale = vector3Left;
			Vector3 vector3Right = CharaRight.transform.localScale;
			vector3Right.x = 1.0f;
			vector3Right.y = 1.0f;
			CharaRight.transform.localScale = vector3Right;
		}
		

		if(storys.story[lineNumber].zoom.Equals("1")) {
			StartCoroutine("CharaZoomIn");
		}else if(storys.story[lineNumber].zoom.Equals("0")) {
			StartCoroutine("CharaZoomOut");
		}
		
	}

	/// <summary>
	/// Backgrounds whose names contain 01_ to 05_ are recorded, without their extension, as the
	/// still passed to the finish popup, and the last one shown wins. For example, "bg_03_room.png"
	/// becomes "bg_03_room".
	/// </summary>
	void SetBackGround(string fileName) {
		if(fileName.IndexOf("01_") >= 0 || fileName.IndexOf("02_") >= 0 || fileName.IndexOf("03_") >= 0 || fileName.IndexOf("04_") >= 0 || fileName.IndexOf("05_") >= 0) {
			still_file = fileName.Replace(".jpg", string.Empty).Replace(".png", string.Empty);
		}

		if (SpriteDict.ContainsKey(fileName)) {

			Background.name = fileName;
			Background.GetComponent<Image>().sprite = SpriteDict[fileName];
		}

	}

	void SetChara(string fileName) {

		if(SpriteDict.ContainsKey(fileName)) {
			StartCoroutine(CharaFade(fileName, SpriteDict[fileName]));
		}

	}

	void SetCharaLeft(string fileName) {

		if (SpriteDict.ContainsKey(fileName)) {
			StartCoroutine(CharaFadeLeft(fileName, SpriteDict[fileName]));
		}
	}

	void SetCharaRight(string fileName) {

		if (SpriteDict.ContainsKey(fileName)) {
			StartCoroutine(CharaFadeRight(fileName, SpriteDict[fileName]));

		}
	}

	/// <summary>
	/// Compares the slot's current sprite name with the incoming one. If the slot was empty, the
	/// new sprite fades in. If the name differs, the old and new sprites crossfade through the Prev
	/// layer. If the incoming sprite is empty, the current one fades out and the slot is cleared.
	/// The same sprite does nothing. Taps stay blocked for the 0.25 s wait.
	/// </summary>
	IEnumerator CharaFade(string assetName, Sprite spriteAsset) {

		string imageName1 = CharaCenterImg.sprite.name;
		string imageName2 = CharaCenterPrevImg.sprite.name;

		Color visible = new Color(1,1,1,1);
		Color invisible = new Color(1,1,1,0);

		TouchScreen.SetActive(false);

		if (imageName1 == "empty" && assetName != "empty") {
			CharaCenterImg.sprite = spriteAsset;
			CharaFadeController.SetTrigger("Chara1FadeIn");
			yield return new WaitForSeconds(0.25f);
			CharaCenterPrevImg.sprite = spriteAsset;

		} else if (imageName1 != assetName && assetName != "empty") {
			CharaCenterImg.sprite = spriteAsset;
			CharaCenterPrevImg.gameObject.SetActive(true);
			CharaFadeController.SetTrigger("Chara12FadeInOut");
			yield return new WaitForSeconds(0.25f);
			CharaCenterPrevImg.sprite = spriteAsset;
			CharaCenterPrevImg.gameObject.SetActive(false);

		} else if (assetName == "empty") {
			CharaFadeController.SetTrigger("Chara12FadeOut");
			yield return new WaitForSeconds(0.25f);
			CharaCenterImg.sprite = spriteAsset;
			CharaCenterPrevImg.sprite = spriteAsset;
			
		}else{
			Debug.Log("EMPTY CENTER :: 06");
		}
		spriteAsset = null;

		if(!isFade) {
			TouchScreen.SetActive(true);
		}

	}

	IEnumerator CharaFadeLeft(string assetName, Sprite spriteAsset) {

		string imageName1 = CharaLeftImg.sprite.name;
		string imageName2 = CharaLeftPrevImg.sprite.name;

		Color visible = new Color(1,1,1,1);
		Color invisible = new Color(1,1,1,0);

		TouchScreen.SetActive(false);

		if (imageName1 == "empty_left" && assetName != "empty_left") {

			CharaLeftImg.sprite = spriteAsset;
			CharaLeftFadeController.SetTrigger("Chara1FadeIn");
			yield return new WaitForSeconds(0.25f);
			CharaLeftPrevImg.sprite = spriteAsset;

		} else if (imageName1 != assetName && assetName != "empty_left") {
			CharaLeftImg.sprite = spriteAsset;
			// Unlike the center slot, the side slots show and hide their Prev layer through its
			// alpha, not through SetActive.
			CharaLeftPrevImg.color = visible;
			CharaLeftFadeController.SetTrigger("Chara12FadeInOut");
			yield return new WaitForSeconds(0.25f);
			CharaLeftPrevImg.sprite = spriteAsset;
			CharaLeftPrevImg.color = invisible;

		} else if (assetName == "empty_left") {
			
			CharaLeftFadeController.SetTrigger("Chara12FadeOut");
			yield return new WaitForSeconds(0.25f);
			CharaLeftImg.sprite = spriteAsset;
			CharaLeftPrevImg.sprite = spriteAsset;

		}
		spriteAsset = null;

		if(!isFade) {
			TouchScreen.SetActive(true);
		}

	}

	IEnumerator CharaFadeRight(string assetName, Sprite spriteAsset) {

		string imageName1 = CharaRightImg.sprite.name;
		string imageName2 = CharaRightPrevImg.sprite.name;

		Color visible = new Color(1,1,1,1);
		Color invisible = new Color(1,1,1,0);

		TouchScreen.SetActive(false);

		if (imageName1 == "empty_right" && assetName != "empty_right") {

			CharaRightImg.sprite = spriteAsset;
			CharaRightFadeController.SetTrigger("Chara1FadeIn");
			yield return new WaitForSeconds(0.25f);
			CharaRightPrevImg.sprite = spriteAsset;

		} else if (imageName1 != assetName && assetName != "empty_right") {
			CharaRightImg.sprite = spriteAsset;
			CharaRightPrevImg.color = visible;
			CharaRightFadeController.SetTrigger("Chara12FadeInOut");
			yield return new WaitForSeconds(0.25f);
			CharaRightPrevImg.sprite = spriteAsset;
			CharaRightPrevImg.color = invisible;
		} else if (assetName == "empty_right") {
			CharaRightFadeController.SetTrigger("Chara12FadeOut");
			yield return new WaitForSeconds(0.25f);
			CharaRightImg.sprite = spriteAsset;
			CharaRightPrevImg.sprite = spriteAsset;

		}
		spriteAsset = null;

		if(!isFade) {
			TouchScreen.SetActive(true);
		}
	}

	/// <summary>
	/// Loads every sprite at the Resources path and returns the first one with that name.
	/// Array.Find returns null when none matches.
	/// </summary>
	public Sprite GetSprite(string fileName, string spriteName) {
		Sprite[] images = Resources.LoadAll <Sprite> (fileName);
		return Array.Find (images, sprite => sprite.name.Equals(spriteName));
	}

	/// <summary>
	/// Jumps straight to a fixed scale and position with no animation, then finishes after one
	/// frame.
	/// </summary>
	IEnumerator CharaZoomIn() {
		TouchScreen.SetActive(false);
		CharaCenter.GetComponent<RectTransform>().localScale = new Vector2 (1.65f, 1.65f);
		CharaCenter.GetComponent<RectTransform>().anchoredPosition = new Vector2 (0, 340);
		TouchScreen.SetActive(true);
		yield return null;
	}

	IEnumerator CharaZoomOut() {
		TouchScreen.SetActive(false);
		CharaCenter.GetComponent<RectTransform>().localScale = new Vector2 (1.15f, 1.15f);
		CharaCenter.GetComponent<RectTransform>().anchoredPosition = new Vector2 (0, 130);
		TouchScreen.SetActive(true);
		yield return null;
	}

	/// <summary>
	/// Skip transition: blocks taps, shows the fade-out, sets Faded, closes settings and advances
	/// with GoToReading. Sprites swap while the screen is covered. It then steps lineNumber back
	/// one index and calls tappedScreen, whose GoToReading advances again from that earlier index.
	/// So the story lands on the intended line only when the earlier index's next_story_id points
	/// to it, which holds when lines are stored in sequence.
	/// </summary>
	IEnumerator InactiveTouchScreen() {
		isFade = true;
		TouchScreen.SetActive(false);
		FadeOut.SetActive(true);
		Faded = true;

		// SETTINGを閉じる
		FindObjectOfType<StoryUIController>().OnClickHiddenBtn();
		GoToReading();
		yield return new WaitForSeconds(0.75f);
		SetSprites();
		FadeOut.SetActive(false);
		FadeIn.SetActive(true);
		yield return new WaitForSeconds(0.25f);
		yield return new WaitForSeconds(0.5f);

		lineNumber = lineNumber - 1;
		tappedScreen();

		yield return new WaitForSeconds(0.25f);
		TouchScreen.SetActive(true);
		isFade = false;
	}

	/// <summary>
	/// If the episode is unread (is_read "0"), adds the chosen option's reward points. In every
	/// case the choice is saved to "selected". It then closes the panel, restores the UI, jumps to
	/// the branch target by story_id, updates story_cnt and starts typing. If neither flag is set,
	/// no reward is added and "selected" is not written.
	/// </summary>
	public void tappedComfirmYes() {

		//Select01
		if(episode.is_read.Equals("0")) {
			if(is01Select) {
				Chara.instance.AddLoversPoint(int.Parse(episode.select1_reward));
				PlayerPrefs.SetInt("selected", 1);
			} else if(is02Select) {
				Chara.instance.AddLoversPoint(int.Parse(episode.select2_reward));
				PlayerPrefs.SetInt("selected", 2);
			}
		} else {
			if(is01Select) {
				PlayerPrefs.SetInt("selected", 1);
			} else if(is02Select) {
				PlayerPrefs.SetInt("selected", 2);
			}
		}

		is01Select = false;
		is02Select = false;
		Select.SetActive(false);
		Body.SetActive(true);
		Name.SetActive(true);
		VoiceBtn.gameObject.SetActive(false);
		LogBtn.gameObject.SetActive(true);
		HiddenBtn.gameObject.SetActive(true);
		SettingBtn.gameObject.SetActive(true);

		Setting.SetActive(false);

		BodyLabel.text = string.Empty;

		int switCh = 0;

		for(int i = 0; i < storys.story.Length; i++) {
			if(storys.story[i].story_id.CompareTo("" + selectNextlineNumber) == 0) {
				switCh = i;
				Debug.Log("next_story_id : " + storys.story[lineNumber].next_story_id);
			}
		}
		isSelect = false;
		isReading = false;
		lineNumber = switCh;
		storyText = storys.story[lineNumber].message.Replace("【やよい】", Me.instance.getFirstName()).Replace("【緒方】", Me.instance.getLastName());
		// CompareTo returns a value above zero for any non-empty string.
		if(storyText.CompareTo(string.Empty) > 0) {
			Body.SetActive(true);
		}

		//アップデータ
		if(int.Parse(storys.story[lineNumber].story_id) > PlayerPrefs.GetInt("story_cnt")){
			PlayerPrefs.SetInt("story_cnt", int.Parse(storys.story[lineNumber].story_id));
			Debug.Log("STORY_ID : " + PlayerPrefs.GetInt("story_cnt"));
		}

		setNameLable(storys.story[lineNumber].name);
		SetSprites();
		StartCoroutine("MessageReading", 1.0f);
	}

	/// <summary>
	/// Tapping option 1 again while it is already selected does nothing. OnClickSelectDecision
	/// confirms only once one option is highlighted.
	/// </summary>
	public void OnClickSelect01() {
		if(is02Select || (!is01Select && !is02Select)) {
			selectNextlineNumber = int.Parse(storys.story[lineNumber].select_1_next);
			is01Select = true;
			is02Select = false;
			Select01BgImg.sprite = SelectOnBg;
			Select02BgImg.sprite = SelectOffBg;
		}
	}

	public void OnClickSelect02() {
		if(is01Select || (!is01Select && !is02Select)) {
			selectNextlineNumber = int.Parse(storys.story[lineNumber].select_2_next);
			is01Select = false;
			is02Select = true;
			Select01BgImg.sprite = SelectOffBg;
			Select02BgImg.sprite = SelectOnBg;
		}
	}

	public void OnClickSelectDecision() {
		if(is01Select || is02Select) {
			tappedComfirmYes();
		}
	}


	/// <summary>
	/// Sets the target directly, but the reward and the saved "selected" value still depend on
	/// whichever highlight flag was set before.
	/// </summary>
	public void tappedSelect01() {
		selectNextlineNumber = int.Parse(storys.story [lineNumber].select_1_next);
		tappedComfirmYes();
	}

	public void tappedSelect02() {
		selectNextlineNumber = int.Parse(storys.story [lineNumber].select_2_next);
		tappedComfirmYes();
	}

	/// <summary>
	/// An empty name hides the name plate. Otherwise "私" is replaced with the player's first name.
	/// </summary>
	public void setNameLable(string cName) {
		if(cName.CompareTo(string.Empty) == 0) {
			Name.SetActive(false);
			NameLabel.text = string.Empty;
		} else {
			Name.SetActive(true);
			NameLabel.text = cName.Replace("私", Me.instance.getFirstName());
		}
	}

	void Shake() {
		ShakeAnim.SetTrigger("Shake");
	}

	void Vibration() {
		// A missing pref reads as 1, so vibration is on by default.
		if(PlayerPrefs.GetInt("vibration", 1) == 1) {
			DebugUtil.Log("VIBRATION!!!");
			Handheld.Vibrate();
		}
	}

	void StopBgm() {
		BgmPlayer.instance.SetBGMNUll();
	}
}
