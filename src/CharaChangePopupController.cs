/*
 * Lets the player pick one of five characters in a popup and, after they confirm, switch the
 * account's character through Api.TUserAPI. PreCharaId holds the pending choice: OnEnable seeds it
 * from Me.instance.getCharaId(), OnClickCharaBtn overwrites it, and SelectedChara redraws the
 * highlight frames and the change button from it. OnClickChangeBtn asks for confirmation, and
 * ChangeCharaId then sends the request and, on success, refreshes whichever controllers of the
 * current scene are present.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CharaChangePopupController : MonoBehaviour {

	public GameObject CharaBtnList;
	public GameObject Frame1;
	public GameObject Frame2;
	public GameObject Frame3;
	public GameObject Frame4;
	public GameObject Frame5;
	public UnityEngine.UI.Button ChangeBtn;

	/// <summary>
	/// Pending character id as a string; only "1" to "5" get a highlight frame, and it is compared
	/// with Me.instance.getCharaId() to decide whether a change is possible.
	/// </summary>
	public string PreCharaId;

	private Api.TUserAPI tUser;

	void OnEnable () {
		// The API component is added only once, so later re-enables reuse it instead of stacking
		// more components on the GameObject.
		if (tUser == null) {
			tUser = gameObject.AddComponent<Api.TUserAPI> ();
		}

		PreCharaId = Me.instance.getCharaId ();
		SelectedChara ();
	}

	/// <summary>
	/// Hides all five frames first so at most one stays visible; an id outside "1" to "5" leaves
	/// none highlighted. Must run before ChangeBtnActiveBranch, which reads the same PreCharaId.
	/// </summary>
	private void SelectedChara () {
		Frame1.SetActive (false);
		Frame2.SetActive (false);
		Frame3.SetActive (false);
		Frame4.SetActive (false);
		Frame5.SetActive (false);

		if (PreCharaId.Equals ("1")) {
			Frame1.SetActive (true);
		} else if (PreCharaId.Equals ("2")) {
			Frame2.SetActive (true);
		} else if (PreCharaId.Equals ("3")) {
			Frame3.SetActive (true);
		} else if (PreCharaId.Equals ("4")) {
			Frame4.SetActive (true);
		} else if (PreCharaId.Equals ("5")) {
			Frame5.SetActive (true);
		}

		ChangeBtnActiveBranch ();
	}

	public void OnClickCharaBtn (int preCharaId) {
		// Converted to a string so it matches the ids used by SelectedChara and Me.instance, e.g.
		// 3 becomes "3".
		PreCharaId = preCharaId.ToString();
		SelectedChara ();
	}

	public void OnClickChangeBtn () {
		PopupManager.instance.ShowSelect ("キャラクター変更", 
			"<size=43>キャラクターを【" + Chara.instance.getCharaName (PreCharaId) + "】に変更します。\n" +
			"よろしいですか？\n" + "\n" +
			"※現在選択しているキャラクターの親密度、ストーリー、GAOトーク、スチル、アイテム等は失われません。</size>", 
			new PopupManager.PopupCallBack(isSuccess => {
				
			// If the user declines, nothing is sent and PreCharaId keeps the choice.
			if(isSuccess){
				ChangeCharaId(PreCharaId);
			}
		}));
	}

	/// <summary>
	/// Only a choice that differs from the current character enables the button: with current "2",
	/// pending "2" disables it and pending "4" enables it.
	/// </summary>
	private void ChangeBtnActiveBranch () {
		if (PreCharaId.Equals (Me.instance.getCharaId ())) {
			ChangeBtn.interactable = false;

		} else {
			ChangeBtn.interactable = true;
		}
	}

	private void ChangeCharaId (string newCharaId) {
		// The loading overlay covers the request and is hidden in the callback on both success and
		// failure.
		LoadingManager.Instance.ViewLoadingProcess ();
		tUser.ChangeCharaId (newCharaId, new Api.TUserAPI.CallBackUserUpdate(isUserUpdateSuccess => {
			if (isUserUpdateSuccess) {
				HeaderController.instance.SettedLv = false;
				// Stores whatever getLoversLevel returns right after the update, under this
				// PlayerPrefs key.
				PlayerPrefs.SetString ("before_levelup_lovers_point", Chara.instance.getLoversLevel ());
				SocketIOManager.instance.ConnectAndSetting ();

				// Header level flags are cleared only for the kind of event that is open, and only
				// if that header exists in the scene.
				if (EventManager.Instance.IsOpen ()) {
					if (EventManager.Instance.IsTalk (EventManager.Instance.OpenEventData.event_master_id)) {
						if (EventHeaderController.Instance != null) {
							EventHeaderController.Instance.SettedLv = false;
							EventHeaderController.Instance.SettedEventLv = false;
						}
					}

					if (EventManager.Instance.IsMap (EventManager.Instance.OpenEventData.event_master_id)) {
						if (EventGemHeaderController.Instance != null) {
							EventGemHeaderController.Instance.SettedLv = false;
						}
					}
				}

				// Only controllers present in the current scene are refreshed; scenes other than
				// Mypage and Talk get no refresh beyond the header flags and the socket.
				if (LoadingManager.Instance.IsMatchSceneName ("Mypage")) {
					if (FindObjectOfType<MypageVoiceController> () != null) {
						MypageVoiceController.Instance.MakeVoiceList ();
					} else {
						MypageVoiceController.Instance.UpdateVoiceListForCharaChange ();
					}

					if(FindObjectOfType<AvatarLoader>() != null){
						AvatarLoader.Instance.SetDefaultAvatar();
					}

					if(FindObjectOfType<ChangeController>() != null){
						FindObjectOfType<ChangeController>().ChangeSetting ();
					}

					if(FindObjectOfType<GachaController>() != null){
						FindObjectOfType<GachaController>().GachaSetting ();
					}

					if(FindObjectOfType<EventGachaController>() != null){
						FindObjectOfType<EventGachaController>().GachaSetting ();
					}

					if (FindObjectOfType<CharaStoryController>() != null) {
						FindObjectOfType<CharaStoryController>().CharaChangeBtnControl ();
					}

					if (FindObjectOfType<MypageController>() != null) {
						MypageController.Instance.KisekaeBadgeSetting ();
					}

				} else if (LoadingManager.Instance.IsMatchSceneName ("Talk")) {
					if (FindObjectOfType<FreeTalkController> () != null) {
						FreeTalkController.Instance.InitCharaIcon ();
						FreeTalkController.Instance.init ();
					}
				}

				PopupManager.instance.ShowAlertChangeCharaComplete (newCharaId);
				// Re-checks the button against Me.instance.getCharaId(); if that now returns
				// newCharaId, the button becomes non-interactable.
				ChangeBtnActiveBranch ();
			}
			LoadingManager.Instance.HiddenLoadingProcess ();
		}));
	}
}
