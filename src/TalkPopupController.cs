/*
 * Owns the talk screen's popups and opens or closes each one with the shared DoLerpAlphaScale
 * coroutine. Each Show method activates its popup and fades it from transparent to opaque. Each
 * Hide method fades it back and deactivates it in the completion callback. Stamp, finish,
 * first-talk, level-up and call popups grow in from 1.4 scale to 1 over 0.2 seconds and shrink
 * back over 0.15 seconds. The others fade at constant scale. Other classes reach this controller
 * through the static Instance. The two richer ShowCallPopup overloads fill in the icon and name,
 * then hand off to the single-argument overload.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TalkPopupController : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to run Awake. Later instances leave it pointing at the first one,
    /// and nothing here clears it.
    /// </summary>
    public static TalkPopupController Instance;

    /// <summary>
    /// Every popup object needs a CanvasGroup and a RectTransform for DoLerpAlphaScale. CallPopup
    /// also needs Icon, CharactorName, PlayButton, CallButton and CloseButton children.
    /// </summary>
    public GameObject HintPopup;
    public GameObject AdvicePopup;
    public GameObject FirstStampPopup;
    public GameObject FinishPopup;
    public GameObject EventFinishPopup;
    public GameObject FirstFreeTalkPopup;
    public GameObject FirstLvUpPopup;
    public GameObject CallPopup;
    public GameObject ReplyImagePopup;
    public GameObject SharePopup;

    /// <summary>
    /// Placeholder shown in the call popup's Icon until the asynchronous icon load finishes.
    /// </summary>
    public Sprite EmptySprite;

    /// <summary>
    /// Parameterless completion callback taken by DoLerpAlphaScale.
    /// </summary>
    public delegate void Action();

    // 選択したイベントMasterId
    public static string SelectedEventMasterId;

    void Awake() {
        if (Instance == null) {
            Instance = this;
        }   
    }

    /// <summary>
    /// 初回スタンプ表示
    /// </summary>
    public void ShowFirstStampPopup() {
        // The coroutine's first step runs inside StartCoroutine and sets alpha 0 and scale 1.4
        // before any frame is drawn, so the popup appears already transparent.
        FirstStampPopup.SetActive(true);

        //表示アニメーション
        StartCoroutine(DoLerpAlphaScale(FirstStampPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => {
        }));
    }

    /// <summary>
    /// 初回スタンプ非表示
    /// </summary>
    public void HideFirstStampPopup() {
        StartCoroutine(DoLerpAlphaScale(FirstStampPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () => {
            FirstStampPopup.SetActive(false);
            // The flag is written only after the fade-out completes, not when the hide starts.
            PlayerPrefs.SetInt("is_first_view_stamp_list", 1);
        }));
    }

    /// <summary>
    /// ヒント表示
    /// </summary>
    public void ShowHintPopup() {
        // The popup is shown only while HintPopupController.inShow is set; otherwise the call does
        // nothing.
        if (HintPopupController.inShow) {
            HintPopup.SetActive(true);

            // 表示アニメーション
            StartCoroutine(DoLerpAlphaScale(HintPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.5f, () => {
            }));
        }
    }

    /// <summary>
    /// ヒント非表示
    /// </summary>
    public void HideHintPopup() {
        // This guard matters because DoLerpAlphaScale calls SetActive(true) first. Hiding an
        // inactive popup without it would briefly show it again.
        if (HintPopup.activeSelf) {
            StartCoroutine(DoLerpAlphaScale(HintPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.5f, () => {
                HintPopup.SetActive(false);
            }));
        }
    }

    /// <summary>
    /// シェア表示
    /// </summary>
    public void ShowSharePopup() {
        // Requires share_item.can_add to equal "1" and SharePopupController.WasShow to be false;
        // otherwise nothing happens.
        if (UserStatusManager.instance.UserStatus.share_item.can_add.Equals("1") && !SharePopupController.WasShow) {
            SharePopup.SetActive(true);

            // 表示アニメーション
			StartCoroutine(DoLerpAlphaScale(SharePopup.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.5f, () => {
            }));
        }
    }

    /// <summary>
    /// シェア非表示
    /// </summary>
    public void HideSharePopup() {
        if (SharePopup.activeSelf) {
            StartCoroutine(DoLerpAlphaScale(SharePopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.5f, () => {
                SharePopup.SetActive(false);
            }));
        }
    }

    /// <summary>
    /// オススメポップアップ表示
    /// </summary>
    public void ShowAdvicePopup() {
        // Skipped when the popup is already visible, so a second call does not restart the fade
        // from transparent.
        if (!AdvicePopup.activeSelf) {
            AdvicePopup.SetActive(true);

			// 表示アニメーション
			StartCoroutine(DoLerpAlphaScale(AdvicePopup.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.5f, () => {
			}));
        }
    }

    /// <summary>
    /// オススメポップアップ非表示
    /// </summary>
    public void HideAdvicePopup() {
        if (AdvicePopup.activeSelf) {
            StartCoroutine(DoLerpAlphaScale(AdvicePopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.5f, () => {
                AdvicePopup.SetActive(false);
            }));
        }
    }

    /// <summary>
    /// 完了ポップアップ表示
    /// </summary>
    public void ShowFinishPopup() {
        // The open sound plays before activation, at the start of the grow-in.
        SoundEffectPlayer.Instance.PlayPopupOpen();

        FinishPopup.SetActive(true);

        //表示アニメーション
        StartCoroutine(DoLerpAlphaScale(FinishPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => {
        }));
    }

    /// <summary>
    /// 完了ポップアップ非表示
    /// </summary>
    public void HideFinishPopup() {
        StartCoroutine(DoLerpAlphaScale(FinishPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () => {
            FinishPopup.SetActive(false);
        }));
    }

    /// <summary>
    /// NEWイベント完了ポップアップ表示
    /// </summary>
    public void ShowEventFinishPopup() {
        SoundEffectPlayer.Instance.PlayPopupOpen();

        EventFinishPopup.SetActive(true);

        //表示アニメーション
        StartCoroutine(DoLerpAlphaScale(EventFinishPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => {
        }));
    }

    /// <summary>
    /// NEWイベント完了ポップアップ非表示
    /// </summary>
    public void HideEventFinishPopup() {
        //マップ通過イベント
        if (EventManager.Instance.IsOpen() && EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id)) {
            // If an event is open and it is a map event, the EventMap scene loads at once. The
            // fade-out and progress handling below are skipped.
            AppUtil.LoadLevel("EventMap");
            return;
        }

        // The fade-out runs over later frames. The branch below runs immediately, without waiting
        // for the fade to finish.
        StartCoroutine(DoLerpAlphaScale(EventFinishPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () => {
            EventFinishPopup.SetActive(false);
        }));

        //進行度が2未満の時はトーク一覧画面に戻る
        if (int.Parse(EventManager.Instance.OpenEventData.progress) < 2) {
            // progress is parsed with int.Parse, so a non-numeric value throws. With "1", the talk
            // list is shown again. With "2", the finish popup appears only if the open event's id
            // equals SelectedEventMasterId; with any other id, nothing more happens.
            TalkController.Instance.HideEventStoryTalk();
            TalkController.Instance.ShowEventStoryTalkList();

        //選択中イベントの進行度が2以上の時はイベント終了ポップアップ表示
        } else if (EventManager.Instance.IsOpen() &&
            StringUtil.isNotNullOrNotEmpty(TalkPopupController.SelectedEventMasterId) &&
            EventManager.Instance.OpenEventData.event_master_id.Equals(TalkPopupController.SelectedEventMasterId) &&
            int.Parse(EventManager.Instance.OpenEventData.progress) >= 2) {
            EventPopupController.Instance.ShowEventTalkFinishPopup();
        }
    }

    /// <summary>
    /// 最初の自由会話開始ポップアップ表示
    /// </summary>
    public void ShowFirstFreeTalkPopup() {
        FirstFreeTalkPopup.SetActive(true);

        //表示アニメーション
        StartCoroutine(DoLerpAlphaScale(FirstFreeTalkPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => {
        }));
    }

    /// <summary>
    /// 最初の自由会話開始ポップアップ非表示
    /// </summary>
    public void HideFirstFreeTalkPopup() {
        StartCoroutine(DoLerpAlphaScale(FirstFreeTalkPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () => {
            FirstFreeTalkPopup.SetActive(false);
        }));
    }

    /// <summary>
    /// 最初のレベルアップポップアップ表示
    /// </summary>
    public void ShowFirstLvUpPopup() {
        FirstLvUpPopup.SetActive(true);

        //表示アニメーション
        StartCoroutine(DoLerpAlphaScale(FirstLvUpPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => {
        }));
    }

    /// <summary>
    /// 最初のレベルアップポップアップ非表示
    /// </summary>
    public void HideFirstLvUpPopup() {
        StartCoroutine(DoLerpAlphaScale(FirstLvUpPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () => {
            FirstLvUpPopup.SetActive(false);
        }));
    }

    /// <summary>
    /// 電話ポップアップ表示
    /// </summary>
    public void ShowCallPopup(string voiceFileName) {
        // The voice file is set before activation. Both other overloads end here, after filling
        // the icon and name.
        CallPopup.GetComponent<CallPopupController>().SetVoiceFile(voiceFileName);

        //音楽を消す
        BgmPlayer.instance.stopBgm();
        // BGM is stopped before the popup becomes visible.
        CallPopup.SetActive(true);

        //表示アニメーション
        StartCoroutine(DoLerpAlphaScale(CallPopup.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, () => {
        }));
    }

    /// <summary>
    /// トークからの電話ポップアップ表示
    /// </summary>
    public void ShowCallPopup(TUserEpisodeTalk tEpisodeTalk, Api.ResRequest resRequest, string charaId, string voiceFileName) {
        //自由会話による電話ではない
        CallPopup.GetComponent<CallPopupController>().FromFreeTalk(false);

        //まずダミー入れる
        CallPopup.transform.FindChild("Icon").GetComponent<Image>().sprite = EmptySprite;

        // An event_master_id of "0" or empty marks a non-event talk, which uses the character's
        // group icon. Any other id uses the event icon key for that character. The icon is filled
        // in later by the callback, which assigns the sprite without checking isSuccess.
        if (!tEpisodeTalk.event_master_id.Equals("0") &&
            !tEpisodeTalk.event_master_id.Equals(string.Empty)) {
            resRequest.GetGroupIcon(TalkUtil.GetEventIconKey(tEpisodeTalk.event_master_id, charaId) + ".png", (isSuccess, sp) => {
                CallPopup.transform.FindChild("Icon").GetComponent<Image>().sprite = sp;
            });
        } else {
            resRequest.GetGroupIcon(TalkUtil.FindGroupIconIdByCharaId(charaId, GroupListController.tEpisodeTalkGroup) + ".png", (isSuccess, sp) => {
                CallPopup.transform.FindChild("Icon").GetComponent<Image>().sprite = sp;
            });
        }

        // The name is set synchronously, so it is visible at once while the icon is still the
        // placeholder.
        CallPopup.transform.FindChild("CharactorName").GetComponent<Text>().text = Chara.instance.getCharaName(charaId);

        //電話開く
        ShowCallPopup(voiceFileName);
    }

    /// <summary>
    /// 自由会話の電話ポップアップ表示
    /// </summary>
    public void ShowCallPopup(Api.ResRequest resRequest, string voiceFileName) {
        //自由会話による電話
        CallPopup.GetComponent<CallPopupController>().FromFreeTalk(true);

        // Computed before the branch, but used only when no event is open.
        string groupIconId = TalkUtil.FindGroupIconIdByCharaId(Me.instance.getCharaId(), GroupListController.tEpisodeTalkGroup);

        //まずダミー入れる
        CallPopup.transform.FindChild("Icon").GetComponent<Image>().sprite = EmptySprite;

        // For free talk, an open event replaces the normal group icon with the event's icon for
        // the user's own character.
        if (EventManager.Instance.IsOpen()) {
            string groupIconKey = TalkUtil.GetEventIconKey(EventManager.Instance.OpenEventData.event_master_id, Me.instance.getCharaId());
            resRequest.GetGroupIcon(groupIconKey + ".png", (isSuccess, sp) => {
                CallPopup.transform.FindChild("Icon").GetComponent<Image>().sprite = sp;
            });
        } else {
            resRequest.GetGroupIcon(groupIconId + ".png", (isSuccess, sp) => {
                CallPopup.transform.FindChild("Icon").GetComponent<Image>().sprite = sp;
            });
        }

        CallPopup.transform.FindChild("CharactorName").GetComponent<Text>().text = Chara.instance.getCharaName(Me.instance.getCharaId());

        //電話開く
        ShowCallPopup(voiceFileName);
    }

    /// <summary>
    /// 電話ポップアップ非表示
    /// </summary>
    public void HideCallPopup() {
        // The button reset below happens immediately, during the fade-out. The next open therefore
        // starts with CallButton shown and PlayButton and CloseButton hidden.
        StartCoroutine(DoLerpAlphaScale(CallPopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1.4f, 0.15f, () => {
            CallPopup.SetActive(false);
        }));

        CallPopup.transform.FindChild("PlayButton").gameObject.SetActive(false);
        Instance.CallPopup.transform.FindChild("CallButton").gameObject.SetActive(true);
        Instance.CallPopup.transform.FindChild("CloseButton").gameObject.SetActive(false);
    }

    /// <summary>
    /// リプライ画像ポップアップ表示
    /// </summary>
    public void ShowReplyImagePopup(string replyImageName, Api.ResRequest resR, string eventMasterId) {
        // The tap sound and the open sound are played together.
        SoundEffectPlayer.Instance.PlayOk();
        SoundEffectPlayer.Instance.PlayPopupOpen();

        ReplyImagePopup.SetActive(true);
        // eventMasterId is null when this is called from a non-event reply thumbnail in
        // ThumbNailList.
        ReplyImagePopup.GetComponent<ReplyImagePopupController>().SetReplyImage(replyImageName, resR, eventMasterId);

        //表示アニメーション
        StartCoroutine(DoLerpAlphaScale(ReplyImagePopup.GetComponent<CanvasGroup>(), 0f, 1f, 1f, 1f, 0.2f, () => {
        }));
    }

    /// <summary>
    /// リプライ画像ポップアップ非表示
    /// </summary>
    public void HideReplyImagePopup() {
        StartCoroutine(DoLerpAlphaScale(ReplyImagePopup.GetComponent<CanvasGroup>(), 1f, 0f, 1f, 1f, 0.2f, () => {
            ReplyImagePopup.SetActive(false);
        }));
    }

    /// <summary>
    /// 共通トランジション
    /// </summary>
    public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, Action callback) {
        // Progress is timer / time. For example, a time of 0.2 at 60 fps takes about 12 frames,
        // with alpha rising about 0.083 per frame. Mathf.Lerp clamps its factor to 0..1, so the
        // frame that overshoots lands exactly on the target.
        float timer = 0f;

        // The object is activated and given its starting values before the first yield, so the
        // first rendered frame already shows fromAlpha and fromScale.
        c.gameObject.SetActive(true);
        c.alpha = fromAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);

        // With time 0, timer / time is infinity and Lerp clamps it, so the animation finishes
        // after one frame.
        while (timer <= time) {
            timer += Time.deltaTime;
            c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
            c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
            yield return null;
        }
        // Sets the exact end values. This also covers a negative time, where the loop never runs.
        c.alpha = toAlpha;
        c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);  

        // The callback may be null. The Show methods pass empty lambdas.
        if (callback != null) {
            callback();
        }
    }
}
