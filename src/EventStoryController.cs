/*
 * Runs an event story scene: it fetches the script for eventEpisodeId, downloads every sprite,
 * voice and BGM asset bundle it names one at a time, and then steps through the script lines on
 * screen taps. Update waits for two flags, script received and bundles finished, showing download
 * progress until both hold, then starts the story once. Each tap either finishes the typewriter
 * text of the current line or moves lineNumber along next_event_story_id and applies that line's
 * background, characters, shake, vibration, BGM, voice, log text or two-option choice. Lines
 * marked with a fade go through InactiveTouchScreen, which advances behind a fade and then replays
 * the tap. A choice is written to PlayerPrefs and may add event points through EventManager before
 * the story jumps to the chosen branch.
 */
using Api;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventStoryController : MonoBehaviour
{
	/// <summary>
	/// Must be set before the scene starts, because GetStoryData passes it to the story request.
	/// </summary>
	public static string eventEpisodeId;

	/// <summary>
	/// Replaced by the downloaded episode; its ids are passed to the finish popup when the story
	/// ends.
	/// </summary>
	public static TEventEpisode eventEpisode;

	public Animator ShakeAnim;
	public GameObject TouchScreen;
	public Image Background;
	public GameObject CharaCenter;
	public Image CharaCenterImg;
	public Image CharaCenterPrevImg;
	public GameObject CharaLeft;
	public Image CharaLeftImg;
	public Image CharaLeftPrevImg;
	public GameObject CharaRight;
	public Image CharaRightImg;
	public Image CharaRightPrevImg;
	/// <summary>
	/// Taken in Awake from the three character objects; the fade coroutines fire their triggers.
	/// </summary>
	private Animator CharaFadeController;
	private Animator CharaLeftFadeController;
	private Animator CharaRightFadeController;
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
	public GameObject FadeIn;
	public GameObject FadeOut;

	public Text LogText;

	/// <summary>
	/// Stays true until Update first sees both download flags, so StartStory is started only once.
	/// </summary>
	private bool isLoading = true;

	/// <summary>
	/// Set by SetBackGround to the background name without .jpg/.png whenever the name contains one
	/// of the prefixes 01_ to 05_.
	/// </summary>
	private string still_file = string.Empty;
	private Text progress;
	/// <summary>
	/// Set by InactiveTouchScreen so that its replayed tap skips the fade check instead of starting
	/// another fade.
	/// </summary>
	private bool Faded = false;
	private bool isFisrtTap = false;	//続けるボタンを押していなければ、読み込み中と同じ動作をする。
	/// <summary>
	/// True while MessageReading is typing; a tap then shows the full text at once instead of
	/// advancing.
	/// </summary>
	private bool isReading = false;
	/// <summary>
	/// Set by GoToReading when the new line's next id matches no line, so the following tap ends
	/// the story.
	/// </summary>
	private bool isFinish = false;

	/// <summary>
	/// Index into storys.event_story, not a story id; ids are looked up by scanning the array.
	/// </summary>
	private int lineNumber = 0;
	/// <summary>
	/// Full text of the current line after name substitution and hyphenation, which MessageReading
	/// reveals.
	/// </summary>
	private string storyText = "";

	public Dictionary<string, Sprite> SpriteDict;
	public Dictionary<string, AudioClip> AudioClipDict;
	private bool isDownLoading = false;
	/// <summary>
	/// While true, the character fade coroutines leave TouchScreen disabled, because
	/// InactiveTouchScreen turns it back on itself.
	/// </summary>
	private bool isFade = false;

	private CachingLoadAssetBundle cachingLoadAssetBundle;
	private TEventStoryAPI tEventStoryAPI;
	private EventStorys storys;
	private bool isStoryDownLoad = false;
	private bool isAssetBundleDownloadFinish = false;
	/// <summary>
	/// Blank placeholder sprites, downloaded first; SetSprites uses them to clear a slot and the
	/// fade coroutines compare sprite names against them.
	/// </summary>
	private string[] EMPTY_IMGS = {"empty", "empty_left", "empty_right"};
	/// <summary>
	/// Counts down as each bundle finishes or fails, while the total stays fixed; for example 5
	/// chara, 2 backgrounds and 1 BGM plus 3 placeholders gives 11, and after 4 loads Update shows
	/// 4/11.
	/// </summary>
	private int needAssetBundleCount = 0;
	private int totalAssetBundleCount = 0;

	private bool isSelect = false;
	/// <summary>
	/// Holds the event_story_id of the chosen branch, not an array index.
	/// </summary>
	private int selectNextlineNumber = 0;
	private bool is01Select = false;
	private bool is02Select = false;
	public GameObject Select;
	public Text	SelectLabel01;
	public Text SelectLabel02;
	public Image Select01BgImg;
	public Image Select02BgImg;
	public Sprite SelectOffBg;
	public Sprite SelectOnBg;
	/// <summary>
	/// Applies the highlighted choice. When EventManager exists and the episode is unread, it
	/// parses that option's reward and adds points asynchronously, storing event_selected only if
	/// the add succeeds. Otherwise it stores the choice directly. It then restores the message UI
	/// and jumps to the branch line.
	/// </summary>
	public void tappedComfirmYes()
	{
		if (EventManager.Instance != null)
		{ 
			if (!EventManager.Instance.IsRead())
			{
				//選択肢ポイントのアップ
				if (is01Select)
				{
					// The reward arrives as a string and must be a valid integer, or int.Parse
					// throws before any points are added.
					int addPoint = int.Parse(EventManager.Instance.GetCurrentEventEpisode().select1_reward);
					EventManager.Instance.AddEventLoversPoint(addPoint, isSuccess =>
					{
						if (isSuccess)
						{
							Debug.Log("選択肢1");
							PlayerPrefs.SetInt("event_selected", 1);
						}
						else
						{
							Debug.Log("Fail:EventStoryController100");
						}
					});
				}
				else if (is02Select)
				{
					int addPoint = int.Parse(EventManager.Instance.GetCurrentEventEpisode().select2_reward);
					EventManager.Instance.AddEventLoversPoint(addPoint, isSuccess =>
					{
						if (isSuccess)
						{
							Debug.Log("選択肢2");
							PlayerPrefs.SetInt("event_selected", 2);
						}
						else
						{
							Debug.Log("Fail:EventStoryController110");
						}
					});
				}
			}
			else
			{
				if (is01Select)
				{
					PlayerPrefs.SetInt("event_selected", 1);
				}
				else if (is02Select)
				{
					PlayerPrefs.SetInt("event_selected", 2);
				}
			}
		}
		else
		{
			if (is01Select)
			{
				PlayerPrefs.SetInt("event_selected", 1);
			}
			else if (is02Select)
			{
				PlayerPrefs.SetInt("event_selected", 2);
			}	
		}
		// Clearing both flags re-arms the option buttons for the next choice line.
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

		// Finds the index whose id equals the chosen id; a later match overwrites an earlier one,
		// and with no match the story falls back to index 0.
		int nextLineNumber = 0;
		for (int i = 0; i < storys.event_story.Length; i++)
		{
			// The comparison is on strings, so an id stored as "012" does not match a target of
			// 12.
			if (storys.event_story[i].event_story_id.CompareTo("" + selectNextlineNumber) == 0)
			{
				nextLineNumber = i;
				// lineNumber still points at the choice line here, so this logs that line's next
				// id.
				Debug.Log("next_story_id : " + storys.event_story[lineNumber].next_event_story_id);
			}
		}

		isSelect = false;
		isReading = false;
		lineNumber = nextLineNumber;
		storyText = storys.event_story[lineNumber].message.Replace("【やよい】", Me.instance.getFirstName()).Replace("【緒方】", Me.instance.getLastName());
		// CompareTo with the empty string is greater than zero for any non-empty text, so the body
		// panel is shown whenever the line has text.
		if (storyText.CompareTo(string.Empty) > 0)
		{
			Body.SetActive(true);
		}

		// event_story_cnt keeps the highest story id reached and is only ever raised.
		if (int.Parse(storys.event_story[lineNumber].event_story_id) > PlayerPrefs.GetInt("event_story_cnt"))
		{
			PlayerPrefs.SetInt("event_story_cnt", int.Parse(storys.event_story[lineNumber].event_story_id));
			Debug.Log("STORY_ID : " + PlayerPrefs.GetInt("event_story_cnt"));
		}

		setNameLable(storys.event_story[lineNumber].name);
		SetSprites();
		// Started by name so that tappedScreen can cancel it with StopCoroutine("MessageReading").
		StartCoroutine("MessageReading", 1f);
	}

	/// <summary>
	/// A click on an option that is already chosen does nothing; otherwise the click takes this
	/// option's target from select_1_next and swaps the highlights.
	/// </summary>
	public void OnClickSelect01()
	{
		if (is02Select || (!is01Select && !is02Select))
		{
			selectNextlineNumber = int.Parse(storys.event_story[lineNumber].select_1_next);
			is01Select = true;
			is02Select = false;
			Select01BgImg.sprite = SelectOnBg;
			Select02BgImg.sprite = SelectOffBg;
		}
	}

	public void OnClickSelect02()
	{
		if (is01Select || (!is01Select && !is02Select))
		{
			selectNextlineNumber = int.Parse(storys.event_story[lineNumber].select_2_next);
			is01Select = false;
			is02Select = true;
			Select01BgImg.sprite = SelectOffBg;
			Select02BgImg.sprite = SelectOnBg;
		}
	}

	/// <summary>
	/// Confirmation goes ahead only once an option is highlighted.
	/// </summary>
	public void OnClickSelectDecision()
	{
		if (is01Select || is02Select)
		{
			tappedComfirmYes();
		}
	}

	/// <summary>
	/// Swaps the message UI for the choice panel. lineNumber stays on the choice line so that
	/// OnClickSelect01/02 read its select_*_next fields.
	/// </summary>
	private void StartSelect()
	{
		Debug.Log("storys.story [lineNumber].story_id: " + storys.event_story[lineNumber].event_story_id);
		Debug.Log("PlayerPrefs.GetInt (Prefix.STORY_CNT): " + PlayerPrefs.GetInt("event_story_cnt"));
		Debug.Log("SELECTED: " + PlayerPrefs.GetInt("event_selected"));

		isSelect = true;
		Select.SetActive(true);
		Body.SetActive(false);
		Name.SetActive(false);
		VoiceBtn.gameObject.SetActive(false);
		LogBtn.gameObject.SetActive(false);
		HiddenBtn.gameObject.SetActive(false);
		SettingBtn.gameObject.SetActive(false);
		Setting.SetActive(false);
		SelectLabel01.text = storys.event_story[lineNumber].select_1;
		SelectLabel02.text = storys.event_story[lineNumber].select_2;
	}

	/// <summary>
	/// Adds the loader and API components to this object before Start needs them. Each character
	/// object must carry an Animator for the fade triggers.
	/// </summary>
	void Awake()
	{
		SpriteDict = new Dictionary<string, Sprite>();
		AudioClipDict = new Dictionary<string, AudioClip>();
		cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
		tEventStoryAPI = gameObject.AddComponent<TEventStoryAPI>();

		CharaFadeController = CharaCenter.GetComponent<Animator>();
		CharaLeftFadeController = CharaLeft.GetComponent<Animator>();
		CharaRightFadeController = CharaRight.GetComponent<Animator>();
	}

	/// <summary>
	/// Seeds the default typing delay of 0.05 s per character and vibration on, only when the keys
	/// are missing, so saved settings are kept.
	/// </summary>
	void Start()
	{
		if (!PlayerPrefs.HasKey("speed"))
			PlayerPrefs.SetFloat("speed", 0.05f);
		if (!PlayerPrefs.HasKey("vibration"))
			PlayerPrefs.SetInt("vibration", 1);

		FabricUtil.OnContentView("Event Story");
		FabricUtil.OnOpenEventStory();

		GetStoryData();
	}

	/// <summary>
	/// On success it stores the script, sets isStoryDownLoad, hides the message panel and starts
	/// the downloads. On failure it shows the network error dialog, and because the flag stays
	/// false the story never starts.
	/// </summary>
	private void GetStoryData()
	{
		LoadingManager.Instance.ViewLoadingAssets();
		tEventStoryAPI.RequestAll(eventEpisodeId, (isSuccess, _storys) =>
		{
			if (isSuccess)
			{
				Debug.Log("STORY DATA COMPLATED!");
				storys = _storys;
				eventEpisode = storys.event_episode;

				isStoryDownLoad = true;

				var hiddenMessageBtnScript = GameObject.FindObjectOfType<EventStoryUIController>();
				hiddenMessageBtnScript.OnClickHiddenBtn();
				//ダウンロードを開始する
				StartCoroutine("DownloadAssets");
			}
			else
			{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
		});
	}

	/// <summary>
	/// First counts every bundle to load, then loads them one at a time. After each request it
	/// spins until a callback clears isDownLoading. Sprites and clips are stored under their asset
	/// names; BGM bundles are loaded but not added to either dictionary.
	/// </summary>
	IEnumerator DownloadAssets()
	{
		for (int i = 0; i < storys.chara.Length; i++)
		{
			if (StringUtil.isNotNullOrNotEmpty(storys.chara[i].chara))
			{
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}

		for (int i = 0; i < storys.background.Length; i++)
		{
			if (StringUtil.isNotNullOrNotEmpty(storys.background[i].background))
			{
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}

		for (int i = 0; i < storys.voice.Length; i++)
		{
			if (StringUtil.isNotNullOrNotEmpty(storys.voice[i].voice))
			{
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}

		for (int i = 0; i < storys.bgm.Length; i++)
		{
			if (StringUtil.isNotNullOrNotEmpty(storys.bgm[i].bgm))
			{
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}

		// The three placeholders are always counted, so the total is at least 3.
		for (int i = 0; i < EMPTY_IMGS.Length; i++)
		{
			needAssetBundleCount++;
			totalAssetBundleCount++;
		}

		for (int i = 0; i < EMPTY_IMGS.Length; i++)
		{
			isDownLoading = true;

			cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/story/" + EMPTY_IMGS[i], EMPTY_IMGS[i], 4, (isSuccess, bundle) =>
			{
				if (isSuccess)
				{
					// Dictionary.Add throws on a duplicate key, so each asset name may appear only
					// once across all the sprite lists.
					SpriteDict.Add(EMPTY_IMGS[i], bundle.LoadAsset<Sprite>(EMPTY_IMGS[i]));
					isDownLoading = false;

					needAssetBundleCount--;

					if (needAssetBundleCount <= 0 && !isAssetBundleDownloadFinish)
					{
						isAssetBundleDownloadFinish = true;
					}

					bundle = null;
				}
				else
				{
					// A failed placeholder goes through DownloadFinished, which still counts it
					// down, so loading completes without that sprite.
					DownloadFinished();
				}
			});

			while (isDownLoading)
			{
				yield return null;
			}
		}

		for (int i = 0; i < storys.chara.Length; i++)
		{
			isDownLoading = true;
			if (StringUtil.isNotNullOrNotEmpty(storys.chara[i].chara))
			{
				cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/story/" + storys.chara[i].chara, storys.chara[i].chara, 4, (isSuccess, bundle) =>
				{
					if (isSuccess)
					{
						SpriteDict.Add(storys.chara[i].chara, bundle.LoadAsset<Sprite>(storys.chara[i].chara));
						DownloadFinished();
						bundle = null;
					}
					else
					{
						DownloadFinished();
					}
				});

				while (isDownLoading)
				{
					yield return null;
				}
			}
		}

		for (int i = 0; i < storys.background.Length; i++)
		{
			isDownLoading = true;
			if (StringUtil.isNotNullOrNotEmpty(storys.background[i].background))
			{
				cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/story/" + storys.background[i].background, storys.background[i].background, 4, (isSuccess, bundle) =>
				{
					if (isSuccess)
					{
						SpriteDict.Add(storys.background[i].background, bundle.LoadAsset<Sprite>(storys.background[i].background));
						DownloadFinished();
						bundle = null;
					}
					else
					{
						DownloadFinished();
					}
				});

				while (isDownLoading)
				{
					yield return null;
				}
			}
		}

		for (int i = 0; i < storys.voice.Length; i++)
		{
			isDownLoading = true;
			if (StringUtil.isNotNullOrNotEmpty(storys.voice[i].voice))
			{
				cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/voice/" + storys.voice[i].voice, storys.voice[i].voice, 1, (isSuccess, bundle) =>
				{
					if (isSuccess)
					{
						AudioClipDict.Add(storys.voice[i].voice, bundle.LoadAsset<AudioClip>(storys.voice[i].voice));
						DownloadFinished();
						bundle = null;
					}
					else
					{
						DownloadFinished();
					}
				});

				while (isDownLoading)
				{
					yield return null;
				}
			}
		}

		for (int i = 0; i < storys.bgm.Length; i++)
		{
			isDownLoading = true;
			if (StringUtil.isNotNullOrNotEmpty(storys.bgm[i].bgm))
			{
				DebugUtil.Log(storys.bgm[i].bgm);
				cachingLoadAssetBundle.LoadAssetBundle("http://game.example/assets/bgm/" + storys.bgm[i].bgm, storys.bgm[i].bgm, 1, (isSuccess, bundle) =>
				{
					if (isSuccess)
					{
						DownloadFinished();
						bundle = null;
					}
					else
					{
						DownloadFinished();
					}
				});

				while (isDownLoading)
				{
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Shared completion step for success and failure: it releases the wait loop in DownloadAssets
	/// and decrements the remaining count, raising the finish flag once the count reaches zero or
	/// below.
	/// </summary>
	private void DownloadFinished()
	{
		isDownLoading = false;

		needAssetBundleCount--;
		if (needAssetBundleCount <= 0 && !isAssetBundleDownloadFinish)
		{
			isAssetBundleDownloadFinish = true;
		}
	}

	/// <summary>
	/// Before both flags hold, it reports progress each frame. Afterwards it starts the story once
	/// and keeps the tap indicator on whenever no line is typing.
	/// </summary>
	void Update()
	{
		if (isStoryDownLoad && isAssetBundleDownloadFinish)
		{
			if (isLoading)
			{
				isLoading = false;
				StartCoroutine("StartStory");
			}

			if (!isReading)
			{
				BodyIcon.SetActive(true);
			}
		}
		else
		{
			int downLoadedCnt = totalAssetBundleCount - needAssetBundleCount;
			float progress = ((float)downLoadedCnt) / ((float)totalAssetBundleCount);
			LoadingManager.Instance.SetProgress(progress,
				downLoadedCnt + "/" + totalAssetBundleCount);
		}
	}

	IEnumerator StartStory()
	{
		SetSprites();

		BgmPlayer.instance.StopBgm();

		LoadingManager.Instance.HiddenLoadingAssets();
		FadeIn.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		tappedScreen();
	}

	/// <summary>
	/// A tap has three outcomes. While text is typing, it shows the rest and records progress. At
	/// the end of the story, it closes the UI and shows the finish popup. Otherwise it advances and
	/// presents the next line.
	/// </summary>
	public void tappedScreen()
	{
		if (isStoryDownLoad && isAssetBundleDownloadFinish)
		{
			if (!isReading)
			{
				if (isFinish)
				{
					//終了
					BodyIcon.SetActive(false);
					Body.SetActive(false);
					Name.SetActive(false);
					VoiceBtn.gameObject.SetActive(false);
					LogBtn.gameObject.SetActive(false);
					HiddenBtn.gameObject.SetActive(false);
					SettingBtn.gameObject.SetActive(false);
					Setting.SetActive(false);

					// Clearing this flag makes later taps and Update's start branch do nothing.
					isStoryDownLoad = false;
					EventStoryPopupController.Instance.ShowStoryFinish(eventEpisode.event_episode_id, eventEpisode.still_id);
				}
				else
				{
					DebugUtil.Log("lineNumber: " + lineNumber);

					// Faded means this call is the replay from InactiveTouchScreen; the flag is
					// consumed and the line is shown without fading again.
					if (Faded)
					{
						Faded = false;
					}
					else if (storys.event_story[lineNumber].fade.Equals("1") && isFisrtTap)
					{
						StartCoroutine("InactiveTouchScreen");
						return;
					}

					// This moves lineNumber; every step below applies to the new line.
					GoToReading();

					//画面を揺らす
					if (storys.event_story[lineNumber].shake.Equals("1"))
					{
						Shake();
					}

					//バイブレーション
					if (storys.event_story[lineNumber].vibration.Equals("1"))
					{
						Vibration();
					}

					//BGM
					if (StringUtil.isNotNullOrNotEmpty(storys.event_story[lineNumber].bgm))
					{
						BgmPlayer.instance.SetBGMStory(storys.event_story[lineNumber].bgm.Trim());
					}
					else
					{
						DebugUtil.Log("BGM Stop");
						BgmPlayer.instance.StopBgm();
					}

					//Voice
					if (StringUtil.isNotNullOrNotEmpty(storys.event_story[lineNumber].voice))
					{
						// The voice plays only if its clip was downloaded; with no clip, the voice
						// button and player are left as they were.
						if (AudioClipDict.ContainsKey(storys.event_story[lineNumber].voice))
						{
							VoiceBtn.gameObject.SetActive(true);
							VoicePlayer.instance.PlayVoice(AudioClipDict[storys.event_story[lineNumber].voice]);
						}
					}
					else
					{
						VoicePlayer.instance.StopVoice();
						VoiceBtn.gameObject.SetActive(false);
					}

					var fullSizeMessageBtnScript = GameObject.FindObjectOfType<EventStoryUIController>();
					fullSizeMessageBtnScript.OnClickFullScreen();

					BodyIcon.SetActive(false);
					storyText = storys.event_story[lineNumber].message.Replace("【やよい】", Me.instance.getFirstName()).Replace("【緒方】", Me.instance.getLastName());
					// Hyphenation is applied only to the displayed text; the log below uses the
					// raw message.
					storyText = BodyLabel.GetComponent<HyphenationJpn>().doHyphenationJpn(storyText);

					if (StringUtil.isNotNullOrNotEmpty(storyText))
					{
						Body.SetActive(true);
					}
					else
					{
						Body.SetActive(false);
					}

					// The log grows with every shown line, separated by a blank line and preceded
					// by the speaker's name when there is one.
					LogText.text = LogText.text + "\n\n";
					if (StringUtil.isNotNullOrNotEmpty(storys.event_story[lineNumber].name))
					{
						LogText.text = LogText.text + storys.event_story[lineNumber].name.Replace("私", Me.instance.getFirstName()) + "\n";
					}
					LogText.text = LogText.text + storys.event_story[lineNumber].message.Replace("【やよい】", Me.instance.getFirstName()).Replace("【緒方】", Me.instance.getLastName());

					// SELECT lines open the choice panel instead of typing, and their name and
					// sprites are not applied.
					if (storys.event_story[lineNumber].method.Equals("SELECT"))
					{
						StartSelect();
					}
					else
					{
						setNameLable(storys.event_story[lineNumber].name);
						SetSprites();
						StartCoroutine("MessageReading", 1f);
					}
				}
			}
			else
			{
				// A tap while typing lands here: it stops the reveal and shows the full text.
				BodyIcon.SetActive(true);
				StopCoroutine("MessageReading");

				if (int.Parse(storys.event_story[lineNumber].event_story_id) > PlayerPrefs.GetInt("event_story_cnt"))
				{
					PlayerPrefs.SetInt("event_story_cnt", int.Parse(storys.event_story[lineNumber].event_story_id));
					Debug.Log("STORY_ID : " + PlayerPrefs.GetInt("event_story_cnt"));
				}

				BodyLabel.text = storyText;
				isReading = false;
			}
		}
	}

	/// <summary>
	/// The first call only sets isFisrtTap. Later calls move to the index whose id equals the
	/// current next_event_story_id, then set isFinish if the new line's next id matches nothing.
	/// For example, with ids "1","2","3" and line "3" having next "", moving to index 2 sets
	/// isFinish.
	/// </summary>
	private void GoToReading()
	{
		if (isFisrtTap)
		{

			int nextLineNumber = 0;
			for (int i = 0; i < storys.event_story.Length; i++)
			{
				if (storys.event_story[lineNumber].next_event_story_id.Equals(storys.event_story[i].event_story_id))
				{
					nextLineNumber = i;
				}
			}

			lineNumber = nextLineNumber;

			isFinish = true;
			for (int i = 0; i < storys.event_story.Length; i++)
			{
				if (storys.event_story[lineNumber].next_event_story_id.Equals(storys.event_story[i].event_story_id))
				{
					isFinish = false;
				}
			}
			// During InactiveTouchScreen's own advance, Faded keeps the story from being marked
			// finished; the replayed tap recomputes the flag.
			if (Faded)
			{
				isFinish = false;
			}
		}
		else
		{
			isFisrtTap = true;
		}
	}

	/// <summary>
	/// Reveals the text one character per step, from empty to full, waiting the saved speed between
	/// steps. A 20-character line at 0.05 s takes 21 steps, about 1.05 s. The local copy keeps the
	/// loop on the text it started with.
	/// </summary>
	public IEnumerator MessageReading()
	{
		isReading = true;
		String viewStoryText = storyText;
		for (int i = 0; i <= viewStoryText.Length; i++)
		{
			BodyLabel.text = viewStoryText.Substring(0, i);
			yield return new WaitForSeconds(PlayerPrefs.GetFloat("speed"));
		}
		isReading = false;
	}

	/// <summary>
	/// The W- methods are two-character layouts: the centre slot is cleared, chara goes left and
	/// chara2 goes right, with blanks when missing. Other methods put chara in the centre and clear
	/// both sides. A zoom value other than "1" or "0" keeps the current centre scale.
	/// </summary>
	void SetSprites()
	{
		SetBackGround(storys.event_story[lineNumber].background);

		if (storys.event_story[lineNumber].method.Equals("W-LEFT") || storys.event_story[lineNumber].method.Equals("W-RIGHT") || storys.event_story[lineNumber].method.Equals("W-NORMAL"))
		{
			SetChara("empty");
			
			if (!StringUtil.isNotNullOrNotEmpty(storys.event_story[lineNumber].chara))
			{
				SetCharaLeft("empty_left");
			}
			else
			{
				SetCharaLeft(storys.event_story[lineNumber].chara);
			}

			if (!StringUtil.isNotNullOrNotEmpty(storys.event_story[lineNumber].chara2))
			{
				SetCharaRight("empty_right");
			}
			else
			{
				SetCharaRight(storys.event_story[lineNumber].chara2);
			}
		}
		else
		{
			if (!StringUtil.isNotNullOrNotEmpty(storys.event_story[lineNumber].chara))
			{
				SetChara("empty");
			}
			else
			{
				SetChara(storys.event_story[lineNumber].chara);
			}

			SetCharaLeft("empty_left");
			SetCharaRight("empty_right");
		}

		if (storys.event_story[lineNumber].method.Equals("W-LEFT"))
		{
			// A higher sibling index draws later in UI layout, so the speaking side is drawn on
			// top at 105% scale.
			CharaLeft.transform.SetSiblingIndex(3);
			CharaRight.transform.SetSiblingIndex(2);
			Vector3 v = CharaLeft.transform.localScale;
			v.x = 1.05f;
			v.y = 1.05f;
			CharaLeft.transform.localScale = v;
			Vector3 v1 = CharaRight.transform.localScale;
			v1.x = 1.00f;
			v1.y = 1.00f;
			CharaRight.transform.localScale = v1;
		}

		if (storys.event_story[lineNumber].method.Equals("W-RIGHT"))
		{
			CharaLeft.transform.SetSiblingIndex(2);
			CharaRight.transform.SetSiblingIndex(3);
			Vector3 v1 = CharaLeft.transform.localScale;
			v1.x = 1.00f;
			v1.y = 1.00f;
			CharaLeft.transform.localScale = v1;
			Vector3 v = CharaRight.transform.localScale;
			v.x = 1.05f;
			v.y = 1.05f;
			CharaRight.transform.localScale = v;
		}

		if (storys.event_story[lineNumber].method.Equals("W-NORMAL"))
		{
			CharaLeft.transform.SetSiblingIndex(2);
			CharaRight.transform.SetSiblingIndex(3);
			Vector3 v = CharaLeft.transform.localScale;
			v.x = 1.00f;
			v.y = 1.00f;
			CharaLeft.transform.localScale = v;
			Vector3 v1 = CharaRight.transform.localScale;
			v1.x = 1.00f;
			v1.y = 1.00f;
			CharaRight.transform.localScale = v1;
		}

		if (storys.event_story[lineNumber].zoom.Equals("1"))
		{
			StartCoroutine("CharaZoomIn");
		}
		else if (storys.event_story[lineNumber].zoom.Equals("0"))
		{
			StartCoroutine("CharaZoomOut");
		}
	}

	private void SetBackGround(string fileName)
	{
		// IndexOf matches the prefix anywhere in the name, not only at the start.
		if (fileName.IndexOf("01_") >= 0 || fileName.IndexOf("02_") >= 0 ||
			fileName.IndexOf("03_") >= 0 || fileName.IndexOf("04_") >= 0 ||
			fileName.IndexOf("05_") >= 0)
		{
			still_file = fileName.Replace(".jpg", string.Empty).Replace(".png", string.Empty);
		}

		// Names that were never downloaded are ignored, and the previous background stays.
		if (SpriteDict.ContainsKey(fileName))
		{
			Background.name = fileName;
			Background.GetComponent<Image>().sprite = SpriteDict[fileName];
		}
	}

	/// <summary>
	/// The three SetChara methods skip names missing from SpriteDict, so an undownloaded character
	/// leaves its slot unchanged.
	/// </summary>
	private void SetChara(string fileName)
	{
		if (SpriteDict.ContainsKey(fileName))
		{
			StartCoroutine(CharaFade(fileName, SpriteDict[fileName]));
		}
	}

	private void SetCharaLeft(string fileName)
	{
		if (SpriteDict.ContainsKey(fileName))
		{
			StartCoroutine(CharaFadeLeft(fileName, SpriteDict[fileName]));
		}
	}

	private void SetCharaRight(string fileName)
	{
		if (SpriteDict.ContainsKey(fileName))
		{
			StartCoroutine(CharaFadeRight(fileName, SpriteDict[fileName]));
		}
	}


	/// <summary>
	/// Picks a transition from the current sprite's name: a fade-in from blank, a crossfade to a
	/// different sprite using the previous-image layer, or a fade-out to blank. The same sprite
	/// gets no animation. The name checks assume each sprite's name equals its dictionary key.
	/// </summary>
	private IEnumerator CharaFade(string assetName, Sprite spriteAsset)
	{
		string imageName1 = CharaCenterImg.sprite.name;
		string imageName2 = CharaCenterPrevImg.sprite.name;

		TouchScreen.SetActive(false);

		if (imageName1 == "empty" && assetName != "empty")
		{
			CharaCenterImg.sprite = spriteAsset;

			CharaFadeController.SetTrigger("Chara1FadeIn");
			yield return new WaitForSeconds(0.25f);
			CharaCenterPrevImg.sprite = spriteAsset;
		}
		else if (imageName1 != assetName && assetName != "empty")
		{
			CharaCenterImg.sprite = spriteAsset;
			CharaCenterPrevImg.gameObject.SetActive(true);

			CharaFadeController.SetTrigger("Chara12FadeInOut");
			yield return new WaitForSeconds(0.25f);

			CharaCenterPrevImg.sprite = spriteAsset;
			CharaCenterPrevImg.gameObject.SetActive(false);
		}
		else if (assetName == "empty")
		{
			CharaFadeController.SetTrigger("Chara12FadeOut");
			yield return new WaitForSeconds(0.25f);
			CharaCenterImg.sprite = spriteAsset;
			CharaCenterPrevImg.sprite = spriteAsset;
		}

		spriteAsset = null;
		if (!isFade)
		{
			TouchScreen.SetActive(true);
		}
	}

	/// <summary>
	/// Same transitions as the centre slot, but the crossfade layer is shown and hidden through its
	/// alpha instead of being activated.
	/// </summary>
	private IEnumerator CharaFadeLeft(string assetName, Sprite spriteAsset)
	{
		string imageName1 = CharaLeftImg.sprite.name;
		string imageName2 = CharaLeftPrevImg.sprite.name;

		Color visible = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);

		TouchScreen.SetActive(false);

		if (imageName1 == "empty_left" && assetName != "empty_left")
		{
			CharaLeftImg.sprite = spriteAsset;

			CharaLeftFadeController.SetTrigger("Chara1FadeIn");
			yield return new WaitForSeconds(0.25f);
			CharaLeftPrevImg.sprite = spriteAsset;
		}
		else if (imageName1 != assetName && assetName != "empty_left")
		{
			CharaLeftImg.sprite = spriteAsset;
			CharaLeftPrevImg.color = visible;

			CharaLeftFadeController.SetTrigger("Chara12FadeInOut");
			yield return new WaitForSeconds(0.25f);

			CharaLeftPrevImg.sprite = spriteAsset;
			CharaLeftPrevImg.color = invisible;
		}
		else if (assetName == "empty_left")
		{
			CharaLeftFadeController.SetTrigger("Chara12FadeOut");
			yield return new WaitForSeconds(0.25f);
			CharaLeftImg.sprite = spriteAsset;
			CharaLeftPrevImg.sprite = spriteAsset;
		}

		spriteAsset = null;
		if (!isFade)
		{
			TouchScreen.SetActive(true);
		}

	}

	/// <summary>
	/// Mirror of CharaFadeLeft for the right slot and its empty_right placeholder.
	/// </summary>
	private IEnumerator CharaFadeRight(string assetName, Sprite spriteAsset)
	{
		string imageName1 = CharaRightImg.sprite.name;
		string imageName2 = CharaRightPrevImg.sprite.name;

		Color visible = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);

		TouchScreen.SetActive(false);

		if (imageName1 == "empty_right" && assetName != "empty_right")
		{
			CharaRightImg.sprite = spriteAsset;

			CharaRightFadeController.SetTrigger("Chara1FadeIn");
			yield return new WaitForSeconds(0.25f);
			CharaRightPrevImg.sprite = spriteAsset;
		}
		else if (imageName1 != assetName && assetName != "empty_right")
		{
			CharaRightImg.sprite = spriteAsset;
			CharaRightPrevImg.color = visible;

			CharaRightFadeController.SetTrigger("Chara12FadeInOut");
			yield return new WaitForSeconds(0.25f);

			CharaRightPrevImg.sprite = spriteAsset;
			CharaRightPrevImg.color = invisible;
		}
		else if (assetName == "empty_right")
		{
			CharaRightFadeController.SetTrigger("Chara12FadeOut");
			yield return new WaitForSeconds(0.25f);
			CharaRightImg.sprite = spriteAsset;
			CharaRightPrevImg.sprite = spriteAsset;
		}

		spriteAsset = null;
		if (!isFade)
		{
			TouchScreen.SetActive(true);
		}
	}


	/// <summary>
	/// Loads every sprite at the Resources path and returns the first one with the given name, or
	/// null if none matches.
	/// </summary>
	public Sprite GetSprite(string fileName, string spriteName)
	{
		Sprite[] sprites = Resources.LoadAll<Sprite>(fileName);
		return Array.Find(sprites, (sprite) => { return sprite.name.Equals(spriteName); });
	}

	/// <summary>
	/// Jumps at once to 1.65x scale with the centre character raised to y 340; CharaZoomOut uses
	/// 1.15x and y 130.
	/// </summary>
	private IEnumerator CharaZoomIn()
	{
		TouchScreen.SetActive(false);
		CharaCenter.GetComponent<RectTransform>().localScale = new Vector2(1.65f, 1.65f);
		CharaCenter.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 340f);
		TouchScreen.SetActive(true);
		yield return null;
	}

	private IEnumerator CharaZoomOut()
	{
		TouchScreen.SetActive(false);
		CharaCenter.GetComponent<RectTransform>().localScale = new Vector2(1.15f, 1.15f);
		CharaCenter.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 130f);
		TouchScreen.SetActive(true);
		yield return null;
	}

	/// <summary>
	/// Blocks touch and fades out, then advances the line while it is hidden. After 0.75 s it draws
	/// the new sprites and fades in. After another 0.75 s it replays the tap, and after a further
	/// 0.25 s it restores touch.
	/// </summary>
	private IEnumerator InactiveTouchScreen()
	{
		isFade = true;
		TouchScreen.SetActive(false);
		FadeOut.SetActive(true);
		Faded = true;
		var hiddenMessageBtnScript = GameObject.FindObjectOfType<EventStoryUIController>();
		hiddenMessageBtnScript.OnClickHiddenBtn();
		GoToReading();
		yield return new WaitForSeconds(0.75f);
		SetSprites();
		FadeOut.SetActive(false);
		FadeIn.SetActive(true);
		yield return new WaitForSeconds(0.25f);
		yield return new WaitForSeconds(0.5f);
		// The replay's GoToReading advances again from this index, so it lands on the same line
		// only when the entry before it names that line as its next id.
		lineNumber--;
		tappedScreen();
		yield return new WaitForSeconds(0.25f);
		// Clearing isFade afterwards lets later character fades re-enable touch themselves.
		TouchScreen.SetActive(true);
		isFade = false;
	}

	/// <summary>
	/// An empty name hides the name plate; otherwise the token 私 is replaced with the player's
	/// first name. A null name would throw on CompareTo.
	/// </summary>
	public void setNameLable(string cName)
	{
		if (cName.CompareTo(string.Empty) == 0)
		{
			Name.SetActive(false);
			NameLabel.text = string.Empty;
		}
		else
		{
			Name.SetActive(true);
			NameLabel.text = cName.Replace("私", Me.instance.getFirstName());
		}
	}

	private void Shake()
	{
		ShakeAnim.SetTrigger("Shake");
	}

	private void Vibration()
	{
		// Vibrates only when the setting is 1, which is also the default when the key is missing.
		if (PlayerPrefs.GetInt("vibration", 1) == 1)
		{
			DebugUtil.Log("VIBRATION!!!");
			Handheld.Vibrate();
		}
	}

	private void StopBgm()
	{
		BgmPlayer.instance.SetBGMNUll();
	}
}
