/*
 * Runs a screen where the player spends coins on single or five-item draws, previews sample voices
 * and browses the item list. OnEnable calls GachaSetting, which fetches settings through GachaAPI,
 * then sets button states, prices and badges from gacha[0], builds the banner images once and may
 * start the sample voice loop. A draw goes from tappedStartGacha (confirm) to drawGacha (coin
 * check and request) to DownloadDrawImage (thumbnails) to an Animator sequence stepped by
 * tappedAnimation, and ends in a result popup. Closing that popup resets state and calls
 * GachaSetting again. Fields such as drewItems, DrewSprites, flagGachaType and itemIndex carry
 * state from each step to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Api;
using UnityEngine;
using UnityEngine.UI;

public class GachaController : MonoBehaviour
{
	private const float FADE_TIME = 5f;

	private const int IS_ONE = 1;

	private const int IS_FIVE = 5;

	private const string PROPATY_CAN_DRAW = "1";

	public GameObject GachaObj;

	public Button fiveGachaBtn;

	public Button SingleGachaButton;

	public Text FiveGachaPrice;

	public Text SingleGachaPrice;

	public GameObject GachaMain;

	public GameObject GachaMainImg;

	/// <summary>
	/// Set once the banner images are built, so the GachaSetting call after each draw does not
	/// instantiate a second set.
	/// </summary>
	private bool isShowMain;

	public GameObject SingleResultPopup;

	public Text SingleItemKindText;

	public Text SingleItemGetText;

	public Image SingleItemImg;

	public GameObject SingleCandyText;

	public GameObject FiveResultPopup;

	public Text FiveItemKindText;

	public Text FiveItemGetText;

	public GameObject FiveCandyText;

	public GameObject FiveItemList;

	public GameObject AvatarTab;

	public GameObject VoiceTab;

	public GameObject StampTab;

	public Image ItemDetailImg;

	public Text ItemDetailName;

	public Text ItemDetailDescription;

	public GameObject GachaItemList;

	public GameObject GachaAnime;

	/// <summary>
	/// 1 or 5, set in tappedStartGacha; it is sent to the server as the draw type and later picks
	/// which result popup is filled and cleared.
	/// </summary>
	private int flagGachaType;

	public Image itemImage;

	/// <summary>
	/// Index into drewItems of the next thumbnail that tappedAnimation reveals; startAnimation
	/// resets it to 0.
	/// </summary>
	private int itemIndex;

	private TItem[] drewItems;

	public GameObject GachaAvatorGrid;

	public GameObject GachaAvatorList;

	public GameObject GachaVoiceGrid;

	public GameObject GachaVoiceList;

	public GameObject GachaStampGrid;

	public GameObject GachaStampList;

	public Sprite Transparent;

	public Image ChibiCharaIcon;

	public Sprite ChibiCharaIconShishio;

	public Sprite ChibiCharaIconChitose;

	public Sprite ChibiCharaIconKyosuke;

	public Sprite ChibiCharaIconShiro;

	public Sprite ChibiCharaIconYuto;

	public GameObject SingleGachaBadge;

	public GameObject FiveGachaBadge;

	public ScrollSnapSelector2 ScrollSnap;

	/// <summary>
	/// Filled slot for slot from drewItems by DownloadDrawImage and set to null when the result
	/// popup closes.
	/// </summary>
	public Sprite[] DrewSprites;

	public GachaBgColorChanger BgChanger;

	private TGacha[] gacha;

	private TItem[] allGachaItems;

	private ResRequest resRequest;

	private GachaAPI gachaAPI;

	public bool canPlay;

	public GameObject SampleVoiceBg;

	public Image SampleVoiceImg;

	public GameObject MiniLoading;

	public GameObject GaoTalkIcon;

	/// <summary>
	/// True from startAnimation until the result popup is closed; while it is set, a sample bundle
	/// that finishes loading is neither shown nor played.
	/// </summary>
	public bool IsPlayingGachaAnimation;

	/// <summary>
	/// Index into GachaSamples of the current sample; CountUpSample wraps it back to 0.
	/// </summary>
	private int cnt;

	private TGachaSample[] GachaSamples;

	/// <summary>
	/// Handle of the running sample loop, kept so OnClickSample, StopSamplePlaying and
	/// InitSampleVoiceSetting can stop it.
	/// </summary>
	private Coroutine SampleVoiceCoroutine;

	private CachingLoadAssetBundle cachingLoadAssetBundle;

	/// <summary>
	/// Parameterless callback type taken by DoLerpAlphaScale; inside this class the name refers to
	/// this delegate, not System.Action.
	/// </summary>
	public delegate void Action();

	/// <summary>
	/// Adds the request helpers as components, so they exist before OnEnable sends the first
	/// settings request.
	/// </summary>
	private void Awake()
	{
		resRequest = base.gameObject.AddComponent<ResRequest>();
		gachaAPI = base.gameObject.AddComponent<GachaAPI>();
		cachingLoadAssetBundle = base.gameObject.AddComponent<CachingLoadAssetBundle>();
	}

	/// <summary>
	/// Runs each time the screen is shown. The first-visit alert needs tutorial progress of at
	/// least 4 and the PlayerPrefs key still unset; the key is written only in the OK callback.
	/// </summary>
	private void OnEnable()
	{
		FabricUtil.OnContentView("Gacha");
		if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4") && !PlayerPrefs.HasKey("is_first_view_gacha"))
		{
			PopupManager.instance.ShowAlert("ガチャについて", "【ガチャ】では、アバター、ボイス、GAOトーク用スタンプなどがGETできるよ！\nアイテムによっては彼からのGAOトークが届くかも…？さっそくチャレンジしてみよう！", "OK", delegate
			{
				PlayerPrefs.SetInt("is_first_view_gacha", 1);
			});
		}
		GachaSetting();
	}

	/// <summary>
	/// Stops the sample loop when the screen is hidden; unlike StopSamplePlaying, this does not
	/// stop the voice.
	/// </summary>
	private void OnDisable()
	{
		InitSampleVoiceSetting();
	}

	/// <summary>
	/// Disables both draw buttons and the icon button first, and only the server reply enables them
	/// again, so nothing can be tapped before settings arrive or after a failed request. Only
	/// gacha[0] is read. The icon sprite is set at once, before the reply arrives.
	/// </summary>
	public void GachaSetting()
	{
		fiveGachaBtn.interactable = false;
		SingleGachaButton.interactable = false;
		ChibiCharaIcon.GetComponent<Button>().interactable = false;
		SingleCandyText.SetActive(false);
		FiveCandyText.SetActive(false);
		gachaAPI.RequestSetting(delegate(bool isSuccess, TGacha[] gacha_, TItem[] items_, TGachaSample[] gachaSamples_)
		{
			if (isSuccess)
			{
				allGachaItems = items_;
				gacha = gacha_;
				GachaSamples = gachaSamples_;
				// Banner images are built only on the first successful reply.
				if (!isShowMain)
				{
					StartCoroutine(SetGachaMainImg(gacha[0]));
				}
				// When is_draw is "1", single draws are enabled and is_view_gacha_finished is
				// deleted. Otherwise the completion alert shows only while that key is unset, so
				// it appears once per period of unavailability.
				if (gacha[0].is_draw.Equals("1"))
				{
					SingleGachaPrice.text = gacha[0].one_coin;
					SingleGachaButton.interactable = true;
					SingleCandyText.SetActive(true);
					PlayerPrefs.DeleteKey("is_view_gacha_finished");
					// Badges are refreshed only in this branch, so they keep their old state when
					// single draws are unavailable.
					SetGachaBadge(int.Parse(gacha[0].one_coin), int.Parse(gacha[0].five_coin));
				}
				else if (!PlayerPrefs.HasKey("is_view_gacha_finished"))
				{
					PlayerPrefs.SetInt("is_view_gacha_finished", 1);
					PopupManager.instance.ShowAlert("コンプリート！", "全てのアイテムをゲットしたため、\n通常ガチャは引けません。", "OK", delegate
					{
					});
				}
				// The five-item draw has its own flag and can stay enabled when single draws are
				// not; the icon button follows this flag.
				if (gacha[0].is_draw_five.Equals("1"))
				{
					FiveGachaPrice.text = gacha[0].five_coin;
					fiveGachaBtn.interactable = true;
					ChibiCharaIcon.GetComponent<Button>().interactable = true;
					FiveCandyText.SetActive(true);
				}
				// The sample loop starts only on scroll page 1, or when there is just one page.
				if (ScrollSnap.GetHorizontalIndex().Equals(1) || ScrollSnap.GetHorizontalIndexMax() == 1)
				{
					SampleVoiceCoroutine = StartCoroutine(SetSample());
				}
			}
		});
		// Character ids "1" to "5" each pick one icon sprite; any other id leaves the sprite as it
		// is.
		if (Me.instance.getCharaId().Equals("1"))
		{
			ChibiCharaIcon.sprite = ChibiCharaIconShishio;
		}
		else if (Me.instance.getCharaId().Equals("2"))
		{
			ChibiCharaIcon.sprite = ChibiCharaIconChitose;
		}
		else if (Me.instance.getCharaId().Equals("3"))
		{
			ChibiCharaIcon.sprite = ChibiCharaIconKyosuke;
		}
		else if (Me.instance.getCharaId().Equals("4"))
		{
			ChibiCharaIcon.sprite = ChibiCharaIconShiro;
		}
		else if (Me.instance.getCharaId().Equals("5"))
		{
			ChibiCharaIcon.sprite = ChibiCharaIconYuto;
		}
	}

	/// <summary>
	/// Plays one sample and then starts itself again for the next, so it loops until stopped. The
	/// clip length is known only after both the image and the asset bundle load; until then wait
	/// stays 0 and the loop below waits frame by frame. If a load fails or the draw animation is
	/// playing, wait stays 0 and this run waits until it is stopped.
	/// </summary>
	private IEnumerator SetSample()
	{
		if (GachaSamples != null)
		{
			// The asset inside the bundle has the same name as the bundle: the file name plus
			// "_sample".
			string sampleFileName = GachaSamples[cnt].file_name + "_sample";
			int version = int.Parse(GachaSamples[cnt].version);
			float wait = 0f;
			MiniLoading.SetActive(true);
			SampleVoiceImg.gameObject.SetActive(false);
			resRequest.GetGachaSampleImage(GachaSamples[cnt].gacha_sample_id + ".png", delegate(bool isSuccess, Sprite sp)
			{
				if (isSuccess)
				{
					cachingLoadAssetBundle.LoadAssetBundle("http://content-server.example/assets/voice/" + sampleFileName, sampleFileName, version, delegate(bool isABSuccess, AssetBundle bundle)
					{
						if (isABSuccess && !IsPlayingGachaAnimation)
						{
							SampleVoiceBg.SetActive(true);
							MiniLoading.SetActive(false);
							SampleVoiceImg.gameObject.SetActive(true);
							SampleVoiceImg.sprite = sp;
							AudioClip audioClip = bundle.LoadAsset<AudioClip>(sampleFileName);
							VoicePlayer.instance.PlayVoice(audioClip);
							// Setting wait releases the frame-wait loop below.
							wait = audioClip.length;
							SampleVoiceImg.GetComponent<Animator>().SetTrigger("Play");
							sp = null;
							bundle = null;
						}
					});
				}
			});
			// The talk icon is set at once from episode_talk_id, before the downloads finish.
			if (!GachaSamples[cnt].episode_talk_id.Equals("0"))
			{
				GaoTalkIcon.SetActive(true);
			}
			else
			{
				GaoTalkIcon.SetActive(false);
			}
			while (wait <= 0f)
			{
				yield return null;
			}
			// For example, a 3.2 s clip waits 4.2 s before cnt advances.
			yield return new WaitForSeconds(wait + 1f);
			CountUpSample();
			// Starting a new coroutine keeps SampleVoiceCoroutine pointing at the run that is now
			// active, so the stop methods can reach it.
			SampleVoiceCoroutine = StartCoroutine(SetSample());
		}
		else
		{
			// Without sample data, the background is hidden and no loop starts.
			SampleVoiceBg.SetActive(false);
		}
	}

	/// <summary>
	/// While a loop exists, a tap skips to the next sample; otherwise it restarts at the current
	/// cnt. VoicePlayer is not told to stop here.
	/// </summary>
	public void OnClickSample()
	{
		if (SampleVoiceCoroutine != null)
		{
			CountUpSample();
			StopCoroutine(SampleVoiceCoroutine);
		}
		SampleVoiceCoroutine = StartCoroutine(SetSample());
	}

	/// <summary>
	/// Expects GachaSamples to be non-null. With 3 samples, cnt goes 0, 1, 2, 0.
	/// </summary>
	private void CountUpSample()
	{
		if (cnt >= GachaSamples.Length - 1)
		{
			cnt = 0;
		}
		else
		{
			cnt++;
		}
	}

	/// <summary>
	/// Stops the loop and also silences the voice that is playing.
	/// </summary>
	public void StopSamplePlaying()
	{
		if (SampleVoiceCoroutine != null)
		{
			StopCoroutine(SampleVoiceCoroutine);
		}
		SampleVoiceCoroutine = null;
		VoicePlayer.instance.StopVoice();
	}

	/// <summary>
	/// Stops the loop only; any voice that is playing keeps going.
	/// </summary>
	public void InitSampleVoiceSetting()
	{
		if (SampleVoiceCoroutine != null)
		{
			StopCoroutine(SampleVoiceCoroutine);
		}
		SampleVoiceCoroutine = null;
	}

	/// <summary>
	/// Downloads each comma-separated banner file in turn. It waits on isDownloading before
	/// incrementing i, so the callback's captured i still points at the current slot. Each image is
	/// cloned from the GachaMainImg template under GachaMain, hidden and moved to first sibling.
	/// Two or more images start the fade cycle; a single one is simply shown.
	/// </summary>
	private IEnumerator SetGachaMainImg(TGacha gachaInfo)
	{
		if (gachaInfo.file_name != null)
		{
			string[] fileList = gachaInfo.file_name.Split(',');
			bool isDownloading = false;
			GameObject[] gachaMainImgList = new GameObject[fileList.Length];
			if (fileList.Length > 0)
			{
				int i = 0;
				while (i < fileList.Length)
				{
					// Only a successful callback clears this flag, so a failed download keeps the
					// loop waiting on that file.
					isDownloading = true;
					resRequest.GetGachaMainImage(fileList[i] + ".png", delegate(bool isSuccess, Sprite sp)
					{
						if (isSuccess)
						{
							gachaMainImgList[i] = UnityEngine.Object.Instantiate(GachaMainImg);
							gachaMainImgList[i].transform.parent = GachaMain.transform;
							gachaMainImgList[i].transform.GetComponent<RectTransform>().localPosition = new Vector2(0f, 0f);
							gachaMainImgList[i].transform.GetComponent<RectTransform>().localScale = new Vector2(1f, 1f);
							gachaMainImgList[i].GetComponent<Image>().sprite = sp;
							gachaMainImgList[i].SetActive(false);
							gachaMainImgList[i].transform.SetAsFirstSibling();
							isDownloading = false;
							sp = null;
						}
					});
					while (isDownloading)
					{
						yield return null;
					}
					int num = i + 1;
					i = num;
				}
			}
			if (gachaMainImgList.Length > 1)
			{
				Debug.Log(gachaMainImgList.Length);
				StartCoroutine(GachaMainFadeSwitch(gachaMainImgList));
				isShowMain = true;
			}
			else
			{
				gachaMainImgList[0].SetActive(true);
				isShowMain = true;
			}
		}
		else
		{
			// A missing file_name shows the network error dialog, and no banner is built.
			PopupManager.instance.ShowNetWorkErrDialog();
		}
		yield return null;
	}

	/// <summary>
	/// Every 5 seconds the current banner fades out over 1 s while the next one is activated at
	/// once. When the fade ends, the old banner is hidden, its alpha is reset to 1 and it is moved
	/// to first sibling. With 3 images, index goes 0, 1, 2, 0. The loop ends once GachaObj is
	/// inactive.
	/// </summary>
	private IEnumerator GachaMainFadeSwitch(GameObject[] gachaMainImgList)
	{
		int index = 0;
		float timer = 0f;
		GameObject ex = null;
		gachaMainImgList[index].SetActive(true);
		while (GachaObj.activeSelf)
		{
			timer += Time.deltaTime;
			if (timer > 5f)
			{
				timer = 0f;
				ex = gachaMainImgList[index];
				StartCoroutine(DoLerpAlphaScale(ex.GetComponent<CanvasGroup>(), 1f, 0f, 1f, delegate
				{
					ex.SetActive(false);
					ex.GetComponent<CanvasGroup>().alpha = 1f;
					ex.transform.SetAsFirstSibling();
				}));
				index++;
				if (index > gachaMainImgList.Length - 1)
				{
					index = 0;
				}
				gachaMainImgList[index].SetActive(true);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Moves alpha linearly from fromAlpha to toAlpha over time seconds. Mathf.Lerp clamps
	/// timer/time at 1, so overshooting on the last frame is harmless. The value is then set
	/// exactly to toAlpha and callback runs.
	/// </summary>
	private IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float time, Action callback)
	{
		float timer = 0f;
		c.gameObject.SetActive(true);
		c.alpha = fromAlpha;
		while (timer <= time)
		{
			timer += Time.deltaTime;
			c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
			yield return null;
		}
		c.alpha = toAlpha;
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Shows how many draws the coin balance covers. For example, 250 coins with prices 30 and 150
	/// gives 8 and 1. Counts above 99 show "99+". The five-draw badge is only checked when the
	/// single badge is shown.
	/// </summary>
	private void SetGachaBadge(int oneCoin, int fiveCoin)
	{
		if (int.Parse(Me.instance.getCoin()) >= oneCoin)
		{
			SingleGachaBadge.SetActive(true);
			int num = int.Parse(Me.instance.getCoin()) / oneCoin;
			if (num > 99)
			{
				SingleGachaBadge.transform.FindChild("NumText").GetComponent<Text>().text = "<size=40>99+</size>";
			}
			else
			{
				SingleGachaBadge.transform.FindChild("NumText").GetComponent<Text>().text = string.Empty + num;
			}
			if (int.Parse(Me.instance.getCoin()) >= fiveCoin)
			{
				FiveGachaBadge.SetActive(true);
				int num2 = int.Parse(Me.instance.getCoin()) / fiveCoin;
				if (num2 > 99)
				{
					FiveGachaBadge.transform.FindChild("NumText").GetComponent<Text>().text = "<size=40>99+</size>";
				}
				else
				{
					FiveGachaBadge.transform.FindChild("NumText").GetComponent<Text>().text = string.Empty + num2;
				}
			}
			else
			{
				FiveGachaBadge.SetActive(false);
			}
		}
		else
		{
			SingleGachaBadge.SetActive(false);
			FiveGachaBadge.SetActive(false);
		}
	}

	/// <summary>
	/// gachaType comes from the button. Values other than 1 or 5 only clear the image. For the five
	/// draw, is_draw_my_chara picks the confirm text, and either confirm charges five_coin.
	/// </summary>
	public void tappedStartGacha(int gachaType)
	{
		itemImage.sprite = Transparent;
		flagGachaType = gachaType;
		if (flagGachaType == 1)
		{
			PopupManager.instance.ShowSelect("ガチャ", gacha[0].one_coin + "コイン消費してガチャを引きます。\nよろしいですか？", "閉じる", "ガチャを引く", delegate(bool isSuccess)
			{
				if (isSuccess)
				{
					drawGacha(int.Parse(gacha[0].one_coin));
				}
			});
		}
		else if (flagGachaType == 5)
		{
			if (gacha[0].is_draw_my_chara == "1")
			{
				PopupManager.instance.ShowSelect("５連ガチャ", gacha[0].five_coin + "コイン消費して5連ガチャを引きます。\nよろしいですか？", "閉じる", "ガチャを引く", delegate(bool isSuccess)
				{
					if (isSuccess)
					{
						drawGacha(int.Parse(gacha[0].five_coin));
					}
				});
			}
			else
			{
				PopupManager.instance.ShowSelect("５連ガチャ", "選択中のキャラクターのアイテムは全て入手していますがよろしいですか？", "閉じる", "ガチャを引く", delegate(bool isSuccess)
				{
					if (isSuccess)
					{
						drawGacha(int.Parse(gacha[0].five_coin));
					}
				});
			}
		}
	}

	/// <summary>
	/// Checks the local coin balance before asking the server; a short balance opens the buy-coin
	/// prompt instead. The loading overlay stays up through DownloadDrawImage and is hidden in
	/// startAnimation, or right away here if the request fails.
	/// </summary>
	private void drawGacha(int neededCoin)
	{
		if (int.Parse(Me.instance.getCoin()) >= neededCoin)
		{
			LoadingManager.Instance.ViewLoadingProcess();
			gachaAPI.RequestDraw(flagGachaType.ToString(), delegate(bool isSuccess, TItem[] items)
			{
				if (!isSuccess)
				{
					LoadingManager.Instance.HiddenLoadingProcess();
					return;
				}
				drewItems = items;
				UserStatusManager.instance.ClearBeginnerMisson("6");
				if (MypageController.Instance != null)
				{
					MypageController.Instance.SetGachaBadge();
				}
				StartCoroutine(DownloadDrawImage());
			});
		}
		else
		{
			PopupManager.instance.ShowSelectBuyCoin();
		}
	}

	/// <summary>
	/// Downloads thumbnails one at a time, waiting for each callback so DrewSprites[i] matches
	/// drewItems[i]. A failed download leaves that slot null and moves on. The sample voice is then
	/// stopped and the reveal starts.
	/// </summary>
	private IEnumerator DownloadDrawImage()
	{
		DrewSprites = new Sprite[drewItems.Length];
		for (int i = 0; i < drewItems.Length; i++)
		{
			bool isDownloading = true;
			resRequest.GetItemThumbnailImage(drewItems[i].file_name + ".png", delegate(bool isResRSuccess, Sprite sp)
			{
				if (isResRSuccess)
				{
					DrewSprites[i] = sp;
					sp = null;
				}
				isDownloading = false;
			});
			while (isDownloading)
			{
				yield return null;
			}
		}
		StopSamplePlaying();
		startAnimation();
	}

	private void startAnimation()
	{
		IsPlayingGachaAnimation = true;
		itemIndex = 0;
		LoadingManager.Instance.HiddenLoadingProcess();
		GachaAnime.SetActive(true);
		GachaAnime.GetComponent<Animator>().SetTrigger("startGachaAnime");
	}

	/// <summary>
	/// Each tap while items remain reveals one thumbnail; getThumbNail reads itemIndex before it is
	/// incremented. For a five draw, taps 1 to 5 reveal items 0 to 4 and tap 6 opens the result.
	/// </summary>
	public void tappedAnimation()
	{
		if (itemIndex < drewItems.Length)
		{
			StartCoroutine(WaitForAnimationFinish());
			GachaAnime.GetComponent<Animator>().SetTrigger("startGachaItemGet");
			getThumbNail();
			itemIndex++;
		}
		else
		{
			GachaAnime.GetComponent<Animator>().SetTrigger("finish");
			StartCoroutine(HideGachaAnimeDelay());
			showResultPopup();
		}
	}

	/// <summary>
	/// Blocks taps on the animation button for 1 second after each reveal.
	/// </summary>
	private IEnumerator WaitForAnimationFinish()
	{
		GachaAnime.GetComponent<Button>().interactable = false;
		yield return new WaitForSeconds(1f);
		GachaAnime.GetComponent<Button>().interactable = true;
	}

	/// <summary>
	/// Waits 0.2 s after the finish trigger before clearing the image and hiding the animation.
	/// </summary>
	private IEnumerator HideGachaAnimeDelay()
	{
		yield return new WaitForSeconds(0.2f);
		itemImage.sprite = null;
		GachaAnime.SetActive(false);
	}

	public void getThumbNail()
	{
		itemImage.sprite = DrewSprites[itemIndex];
	}

	/// <summary>
	/// A single draw fills the popup from item 0. A five draw pairs child i of FiveItemList with
	/// drewItems[i] and DrewSprites[i], so there must be no more children than drawn items. Titles
	/// are appended to FiveItemGetText, which tappedCloseResultPopup empties, and the kinds are
	/// joined with commas for ResultItemKind.
	/// </summary>
	private void showResultPopup()
	{
		LoadingManager.Instance.ViewLoadingProcess();
		if (flagGachaType == 1)
		{
			SingleItemGetText.text = drewItems[0].title + "\nをゲットしたよ！";
			SingleItemKindText.text = ResultItemKind(drewItems[0].item_kind);
			SingleItemImg.sprite = DrewSprites[0];
			UnityEngine.Object.FindObjectOfType<GachaPopupController>().ShowItemGetSinglePopup();
			LoadingManager.Instance.HiddenLoadingProcess();
			FabricUtil.OnDrawGachaOne();
		}
		else if (flagGachaType == 5)
		{
			string text = string.Empty;
			List<GameObject> all = GetAllChildObjects.GetAll(FiveItemList);
			for (int i = 0; i < all.Count; i++)
			{
				switch (i)
				{
				case 0:
				{
					Text fiveItemGetText2 = FiveItemGetText;
					fiveItemGetText2.text = fiveItemGetText2.text + "・" + drewItems[i].title;
					break;
				}
				default:
				{
					Text fiveItemGetText = FiveItemGetText;
					fiveItemGetText.text = fiveItemGetText.text + "\n・" + drewItems[i].title;
					break;
				}
				}
				if (i > 0)
				{
					text = text + "," + drewItems[i].item_kind;
				}
				else
				{
					text += drewItems[i].item_kind;
				}
				all[i].gameObject.transform.GetComponent<Image>().sprite = DrewSprites[i];
				UnityEngine.Object.FindObjectOfType<GachaPopupController>().ShowItemGetFivePopup();
				LoadingManager.Instance.HiddenLoadingProcess();
			}
			FiveItemKindText.text = ResultItemKind(text);
			FabricUtil.OnDrawGachaFive();
		}
	}

	/// <summary>
	/// Builds one label line from comma-separated kind codes, listing each known kind once in order
	/// of first appearance, with "・" between labels and a fixed suffix. For example, "3,2,3" gives
	/// the voice label, then the avatar label. Unknown codes add no label.
	/// </summary>
	private string ResultItemKind(string kind)
	{
		string[] array = kind.Split(',');
		string text = string.Empty;
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		bool flag4 = false;
		bool flag5 = false;
		Debug.Log(array.Length);
		for (int i = 0; i < array.Length; i++)
		{
			switch (array[i])
			{
			case "2":
				if (!flag)
				{
					if (i > 0)
					{
						text += "・";
					}
					text += "アバター";
					flag = true;
				}
				break;
			case "3":
				if (!flag2)
				{
					if (i > 0)
					{
						text += "・";
					}
					text += "ボイス";
					flag2 = true;
				}
				break;
			case "4":
				if (!flag3)
				{
					if (i > 0)
					{
						text += "・";
					}
					text += "スタンプ";
					flag3 = true;
				}
				break;
			case "11":
				if (!flag4)
				{
					if (i > 0)
					{
						text += "・";
					}
					text += "会話スタンプ";
					flag4 = true;
				}
				break;
			case "10":
				if (!flag5)
				{
					if (i > 0)
					{
						text += "・";
					}
					text += "壁紙";
					flag5 = true;
				}
				break;
			}
		}
		return text + "ゲット！";
	}

	/// <summary>
	/// Resets the popup for the current draw type, releases DrewSprites and refreshes badges. It
	/// then reruns GachaSetting so prices, buttons and the sample loop reflect the new balance.
	/// IsPlayingGachaAnimation is cleared last.
	/// </summary>
	public void tappedCloseResultPopup()
	{
		if (flagGachaType == 1)
		{
			SingleItemImg.sprite = Transparent;
			UnityEngine.Object.FindObjectOfType<GachaPopupController>().HideItemGetSinglePopup();
		}
		else if (flagGachaType == 5)
		{
			FiveResultPopup.SetActive(true);
			FiveItemGetText.text = string.Empty;
			List<GameObject> all = GetAllChildObjects.GetAll(FiveItemList);
			for (int i = 0; i < all.Count; i++)
			{
				all[i].gameObject.transform.GetComponent<Image>().sprite = Transparent;
			}
			UnityEngine.Object.FindObjectOfType<GachaPopupController>().HideItemGetFivePopup();
		}
		DrewSprites = null;
		UserStatusManager.instance.setBadges();
		GachaSetting();
		AppUtil.ReleaseMemory();
		IsPlayingGachaAnimation = false;
	}

	/// <summary>
	/// Switches between two talk children found by path under GachaAnime.
	/// </summary>
	public void changeDefaultText()
	{
		GachaAnime.transform.FindChild("Item/Talk").gameObject.SetActive(false);
		GachaAnime.transform.FindChild("Item/Talk (1)").gameObject.SetActive(true);
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the grids still hold their old children for
	/// the rest of this frame.
	/// </summary>
	public void destroyPopupChild()
	{
		foreach (Transform item in GachaAvatorGrid.transform)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		foreach (Transform item2 in GachaVoiceGrid.transform)
		{
			UnityEngine.Object.Destroy(item2.gameObject);
		}
		foreach (Transform item3 in GachaStampGrid.transform)
		{
			UnityEngine.Object.Destroy(item3.gameObject);
		}
		AvatarTab.SetActive(false);
		VoiceTab.SetActive(false);
		StampTab.SetActive(false);
	}

	/// <summary>
	/// Rebuilds the list for one kind. Kinds other than "2", "3" and "4" use the avatar tab and
	/// grid but still filter by the given kind. The loading overlay and popup opening run only when
	/// the list is closed, so switching tabs inside it only rebuilds.
	/// </summary>
	public void tappedShowGachaItemList(string itemKind)
	{
		if (!GachaItemList.activeSelf)
		{
			LoadingManager.Instance.ViewLoadingProcess();
		}
		destroyPopupChild();
		GameObject gameObject;
		GameObject original;
		if (itemKind.Equals("2"))
		{
			AvatarTab.SetActive(true);
			gameObject = GachaAvatorGrid;
			original = GachaAvatorList;
		}
		else if (itemKind.Equals("3"))
		{
			VoiceTab.SetActive(true);
			gameObject = GachaVoiceGrid;
			original = GachaVoiceList;
		}
		else if (itemKind.Equals("4"))
		{
			StampTab.SetActive(true);
			gameObject = GachaStampGrid;
			original = GachaStampList;
		}
		else
		{
			AvatarTab.SetActive(true);
			gameObject = GachaAvatorGrid;
			original = GachaAvatorList;
		}
		for (int i = 0; i < allGachaItems.Length; i++)
		{
			if (!allGachaItems[i].item_kind.Equals(itemKind))
			{
				continue;
			}
			GameObject gameObject2 = UnityEngine.Object.Instantiate(original);
			gameObject2.transform.FindChild("Text").GetComponent<Text>().text = allGachaItems[i].title;
			if (!allGachaItems[i].episode_talk_id.Equals("0"))
			{
				gameObject2.transform.FindChild("MSG").gameObject.SetActive(true);
			}
			else
			{
				gameObject2.transform.FindChild("MSG").gameObject.SetActive(false);
			}
			gameObject2.transform.parent = gameObject.transform;
			gameObject2.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
			// Copied per iteration because all the closures share the single loop variable i.
			int index = i;
			gameObject2.GetComponent<Button>().onClick.AddListener(delegate
			{
				LoadingManager.Instance.ViewLoadingProcess();
				resRequest.GetItemThumbnailImage(allGachaItems[index].file_name + ".png", delegate(bool isSuccess, Sprite sp)
				{
					ItemDetailImg.sprite = sp;
					ItemDetailName.text = allGachaItems[index].title;
					string text = string.Empty;
					// Voice items (kind "3") show voice_text; other kinds show description.
					text = ((!allGachaItems[index].item_kind.Equals("3")) ? allGachaItems[index].description : allGachaItems[index].voice_text);
					ItemDetailDescription.text = ItemDetailDescription.GetComponent<HyphenationJpn>().doHyphenationJpn(text);
					UnityEngine.Object.FindObjectOfType<GachaPopupController>().ShowItemDetailPopup();
					sp = null;
					LoadingManager.Instance.HiddenLoadingProcess();
				});
			});
			// Only owned items (has_get "1") get the Get overlay, and its button opens the same
			// detail popup.
			if (!allGachaItems[i].has_get.Equals("1"))
			{
				continue;
			}
			gameObject2.transform.FindChild("Get").gameObject.SetActive(true);
			gameObject2.transform.FindChild("Get").GetComponent<Button>().onClick.AddListener(delegate
			{
				LoadingManager.Instance.ViewLoadingProcess();
				resRequest.GetItemThumbnailImage(allGachaItems[index].file_name + ".png", delegate(bool isSuccess, Sprite sp)
				{
					ItemDetailImg.sprite = sp;
					ItemDetailName.text = allGachaItems[index].title;
					string text2 = string.Empty;
					text2 = ((!allGachaItems[index].item_kind.Equals("3")) ? allGachaItems[index].description : allGachaItems[index].voice_text);
					ItemDetailDescription.text = ItemDetailDescription.GetComponent<HyphenationJpn>().doHyphenationJpn(text2);
					UnityEngine.Object.FindObjectOfType<GachaPopupController>().ShowItemDetailPopup();
					sp = null;
					LoadingManager.Instance.HiddenLoadingProcess();
				});
			});
		}
		if (!GachaItemList.activeSelf)
		{
			LoadingManager.Instance.HiddenLoadingProcess();
			UnityEngine.Object.FindObjectOfType<GachaPopupController>().ShowGachaItemListPopup();
			SoundEffectPlayer.Instance.PlayPopupOpen();
		}
	}

	/// <summary>
	/// Swaps in the transparent sprite so the old detail image is dropped.
	/// </summary>
	public void closeItemDetailPopup()
	{
		ItemDetailImg.sprite = Transparent;
	}

	public void tappedCloseGachaItemList()
	{
		UnityEngine.Object.FindObjectOfType<GachaPopupController>().HideGachaItemListPopup();
	}

	/// <summary>
	/// Stops the sample voice before opening the web info page with the user's uuid.
	/// </summary>
	public void OnClickShowWebGachaInfo()
	{
		StopSamplePlaying();
		CommonPopupManager.instance.viewWebInformationPopup("http://content-server.example/gacha_info?uuid=" + Me.instance.getUuId());
	}
}
