/*
 * Manages the story scene's log modal, episode-finish window and reward window. ShowStoryFinish
 * stores the episode id and still file name that RequestReaded later sends. That call marks the
 * episode read, refreshes character data and clears saved story progress, then goes to Download,
 * fills the reward popup, or goes to Mypage. DoLerpAlphaScale fades and scales the log modal in
 * and out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Api;

public class StoryPopupController : MonoBehaviour {

	/// <summary>
	/// Set only by the first instance to wake; later instances leave it pointing at the first.
	/// </summary>
	public static StoryPopupController Instance;

	public GameObject Log; // ログ
	public GameObject StoryFinish; // エピソード完全終了ウィンドウ
	public GameObject RewardPopup; // プロローグ完全終了ウィンドウ

	public Sprite CoinGetSp;
	public Sprite TicketGetSp;
	public Sprite CandyGetSp;

	public GameObject ItemImg; // かけらセルプレハブ
	public GameObject ItemGrid; // かけらセル格納先

	private string ThisEpisodeId;
	private string ThisStillFileName;

	private TEpisodeAPI tEpisodeAPI;
	private CharaAPI Charas;


	void Awake () {
		if (Instance == null)
		{
			Instance = this;
		}

		tEpisodeAPI = gameObject.AddComponent<TEpisodeAPI> ();
		Charas = gameObject.AddComponent<CharaAPI> ();
	}



	//【モーダル表示】
	public void ShowLog () {
		Log.SetActive (true);

		StartCoroutine (DoLerpAlphaScale(
			Log.GetComponent<CanvasGroup> (),
			0, 1, 1.4f, 1.0f, 0.2f,
			() => {
			})
		);
	}

	//【モーダル非表示】
	public void HideLog () {
		StartCoroutine (DoLerpAlphaScale(
			Log.GetComponent<CanvasGroup> (),
			1, 0, 1.0f, 1.4f, 0.15f,
			() => {
				Log.SetActive (false);
			})
		);	
	}

	//【プロローグ終了ウィンドウ表示】
	public void ShowRewardPopup () {
		RewardPopup.SetActive (true);
	}

	//【プロローグ終了ウィンドウ非表示】
	public void HideRewardPopup () {
		RewardPopup.SetActive (false);
	}

	//【エピソード完全終了表示】
	public void ShowStoryFinish (string episode_id, string still_file) {
		ThisEpisodeId = episode_id;
		ThisStillFileName = still_file;
		StoryFinish.SetActive (true);
	}


	//【次のエピソードを読む】
	public void RequestReaded() {
		// APi通信を始める旨のローディング表示
		LoadingManager.Instance.ViewLoadingProcess ();
		// Rewards are read from the locally held episode data before the read request; when there
		// are none, the flow skips the reward popup.
		TEpisode.TEpisodeReward[] episodeRewards = null;
		if (Chara.instance.GetEpisodeDataById (ThisEpisodeId).t_episode_reward != null) {
			episodeRewards = Chara.instance.GetEpisodeDataById (ThisEpisodeId).t_episode_reward;

		}

		//【エピソード既読記録】【ラブポイント加算】
		tEpisodeAPI.Readed (ThisEpisodeId, ThisStillFileName, (isUpdateSuccess) => { 

			if (isUpdateSuccess) {
				// t_user_chara更新
				Charas.CharaUpdate ((isSuccess) => {
					if (isSuccess) {
						// Clearing these keys drops the saved progress and chosen option, so the
						// next story and StoryFinish start without them.
						PlayerPrefs.DeleteKey ("story_cnt");
						PlayerPrefs.DeleteKey ("selected");
						PlayerPrefs.DeleteKey ("save_episode_id");

						//【ゲーム本編開始チュートリアル】
						MypageController.FinishPrologue = true;
						// While the tutorial flag is "0", the prologue counts as finished only if
						// every episode in the sixth Status entry is read; a single unread one
						// clears FinishPrologue.
						if (Me.instance.getIsTutoFinish ().Equals ("0")) {
							TEpisode[] Epilode = Chara.instance.Status [int.Parse ("6") - 1].t_episode;
							for (int i = 0; i < Epilode.Length; i++) {
								if (Epilode [i].is_read.Equals ("0")) {
									MypageController.FinishPrologue = false;
								}
							}
						}

						CharaStoryController.EpisodeIdFromStory = ThisEpisodeId;
						StoryController.episode = null;

						// A finished prologue during the tutorial takes precedence over rewards,
						// and rewards take precedence over the plain return to Mypage.
						if (MypageController.FinishPrologue && Me.instance.getIsTutoFinish().Equals("0")) {
							// チュートリアル最後のエピソードが既読の場合はゲーム本編へ
							AppUtil.LoadLevel ("Download");
						} else if (episodeRewards != null) {
							UserStatusManager.instance.setBadges ();
							SetRewardDataIntoPopup (episodeRewards);
						} else {
							// それ以外の場合はマイページへ
							AppUtil.LoadLevel ("Mypage");
						}
					} else {
						PopupManager.instance.ShowNetWorkErrDialog ();
					}
					// ローディング終了
					LoadingManager.Instance.HiddenLoadingProcess ();
				});
			} else {
				// On this path the loading display is hidden here as well.
				PopupManager.instance.ShowNetWorkErrDialog ();
				LoadingManager.Instance.HiddenLoadingProcess ();
			}
		});

	}



	private void SetRewardDataIntoPopup(TEpisode.TEpisodeReward[] episodeRewards) {
		// キャラ名
		Text charaNameText = RewardPopup.transform.FindChild ("Bg/CharaName").GetComponent<Text> ();
		charaNameText.text = "−" + Chara.instance.getCharaName (Me.instance.getCharaId ()) + "−";

		// GetBg 文言
		Text getBgText = RewardPopup.transform.FindChild ("Bg/GetBg/GetText").GetComponent<Text> ();
		getBgText.text = Chara.instance.getCharaName (Me.instance.getCharaId ()) + " 全ストーリークリア！";

		// Fewer rewards get larger cells: one is drawn at 1.5, two at 1.2, and any other count at
		// 1.0.
		float scale = 1.0f;
		if (episodeRewards.Length == 1) {
			scale = 1.5f;
		} else if (episodeRewards.Length == 2) {
			scale = 1.2f;
		} else {
			scale = 1.0f;
		}

		for (int i = 0; i < episodeRewards.Length; i++) {
			// Each reward instantiates its own cell under ItemGrid before its sprite and text line
			// are set.
			GameObject itemCell = Instantiate (ItemImg);
			itemCell.transform.SetParent (ItemGrid.transform);
			itemCell.GetComponent<RectTransform> ().localScale = new Vector3 (scale, scale, 1.0f);
			SetPopupItemImg (episodeRewards [i], itemCell);
		}

		ShowRewardPopup ();
	}

	private void SetPopupItemImg(TEpisode.TEpisodeReward lbb, GameObject cell) {
		Image imgCell = cell.GetComponent<Image> ();

		// Each recognized reward appends one line to the text set in SetRewardDataIntoPopup, so
		// two coin rewards add two coin lines; an unknown kind leaves both the cell image and the
		// text unchanged.
		Text getBgText = RewardPopup.transform.FindChild ("Bg/GetBg/GetText").GetComponent<Text> ();

		switch(lbb.item_kind) {
		case "1": // コイン
			imgCell.sprite = CoinGetSp;
			getBgText.text = getBgText.text + "\n" + lbb.amount + "コインをゲットしました！";
			break;
		case "5": // チケット
			imgCell.sprite = TicketGetSp;
			getBgText.text = getBgText.text + "\nチケット" + lbb.amount + "枚をゲットしました！";
			break;
		case "6": // キャンディ
			imgCell.sprite = CandyGetSp;
			getBgText.text = getBgText.text + "\nキャンディ" + lbb.amount + "個をゲットしました！";
			break;
		default :
			break;
		}
	}



	//【マイページ】
	public void OnClickLoadMypage() {
		AppUtil.LoadLevel("Mypage");
	}


	//【モーダルアニメーション】
	public delegate void Action ();
	/// <summary>
	/// Applies the start values at once, then each frame lerps alpha and scale by timer/time. The
	/// final assignment snaps to the targets even when the last frame overshoots time.
	/// </summary>
	public IEnumerator DoLerpAlphaScale (
		CanvasGroup c, float fromAlpha, float toAlpha, float fromScale,
		float toScale, float time, Action callback) {

		float timer = 0;
		c.gameObject.SetActive (true);
		c.alpha = fromAlpha;
		c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (fromScale, fromScale);

		// With time 0.2 at 60 fps, the loop runs about 13 frames before exiting.
		while (timer <= time) {
			timer += Time.deltaTime;
			c.alpha = Mathf.Lerp (fromAlpha, toAlpha, timer / time);
			c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (Mathf.Lerp (fromScale, toScale, timer / time), Mathf.Lerp (fromScale, toScale, timer / time));
			yield return null;
		}

		c.alpha = toAlpha;
		c.gameObject.GetComponent<RectTransform> ().localScale = new Vector2 (toScale, toScale);

		// The callback runs after the final values are set; this is where HideLog deactivates the
		// log.
		if (callback != null) {
			callback ();
		}
	}
}
