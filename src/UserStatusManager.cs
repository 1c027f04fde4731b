using UnityEngine;
using System.Collections.Generic;
using Api;

/// <summary>
/// Holds the player's user status (beginner missions, login bonuses, badges, share item,
/// maintenance flags) and free-talk status for the session, and sends the status updates that go
/// with them. Lives in the Splash scene; the first instance is kept across scene loads and is
/// destroyed only by PopupManager.DestroySingletonObjects, so a restart fetches everything again.
/// </summary>
public class UserStatusManager : MonoBehaviour
{
	public static UserStatusManager instance;

	/// <summary>
	/// Replaced by UserStatusAPI (and UserShareAPI) each time user_status.php answers. Null until
	/// the first answer.
	/// </summary>
	public UserStatus UserStatus;

	/// <summary>
	/// Free-talk reply history, hints and banner. Null until the first answer.
	/// </summary>
	public UserTalkStatus userTalkStatus;

	/// <summary>
	/// Set once the user status and the talk status have both arrived at start. The title screen
	/// waits on it before it reads the maintenance flags.
	/// </summary>
	public bool isSetData = false;

	/// <summary>
	/// Unread GAO-talk count for the My Page talk button; "0" hides the badge.
	/// </summary>
	public string msgBadgeCount = "0";

	/// <summary>
	/// t_beginner_mission holds the nine missions first; the entry after them (index 9) is the
	/// all-clear bonus.
	/// </summary>
	private const int BEGINNER_MISSION_COUNT = 9;

	private UserStatusAPI userStatusAPI;
	private UserTalkStatusAPI userTalkStatusAPI;

	void Awake ()
	{
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);
			userStatusAPI = gameObject.AddComponent<UserStatusAPI> ();
			userTalkStatusAPI = gameObject.AddComponent<UserTalkStatusAPI> ();
		} else {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// The requests start here rather than in Awake so that Me, which supplies the uuid, has set
	/// itself up whatever order the scene builds its objects in.
	/// </summary>
	void Start ()
	{
		if (instance != this) {
			return;
		}
		LoadStatus ();
	}

	void OnDestroy ()
	{
		if (instance == this) {
			instance = null;
		}
	}

	/// <summary>
	/// user_status.php first, then user_talk_status.php; isSetData is set after both. Either failure
	/// shows the restart dialog, as the other start-up loads do.
	/// </summary>
	private void LoadStatus ()
	{
		userStatusAPI.UserStatusUpdate (isSuccess => {
			if (isSuccess) {
				userTalkStatusAPI.requestAll ((isTalkSuccess, result) => {
					if (isTalkSuccess) {
						userTalkStatus = result;
						isSetData = true;
					} else {
						PopupManager.instance.ShowNetWorkErrDialog ();
					}
				});
			} else {
				PopupManager.instance.ShowNetWorkErrDialog ();
			}
		});
	}

	#region Badges

	/// <summary>
	/// Fetches the user status again and redraws the footer badges and the My Page talk badge. Called
	/// after anything that may have sent a present, a talk or a mission clear.
	/// </summary>
	public void setBadges ()
	{
		userStatusAPI.UserStatusUpdate (isSuccess => {
			if (isSuccess) {
				RefreshFooterBadges ();
				getMypageMsgBadge ();
			} else {
				PopupManager.instance.ShowNetWorkErrDialog ();
			}
		});
	}

	/// <summary>
	/// Number of presents waiting in the gift box, as the server sends it; "0" when unknown.
	/// </summary>
	public string getFooterGiftBadge ()
	{
		if (UserStatus == null || UserStatus.badges == null || !StringUtil.isNotNullOrNotEmpty (UserStatus.badges.count_present)) {
			return "0";
		}
		return UserStatus.badges.count_present;
	}

	/// <summary>
	/// Copies the unread talk count into msgBadgeCount and redraws the talk badge when My Page is
	/// open.
	/// </summary>
	public void getMypageMsgBadge ()
	{
		if (UserStatus == null || UserStatus.badges == null || !StringUtil.isNotNullOrNotEmpty (UserStatus.badges.count_talk)) {
			msgBadgeCount = "0";
		} else {
			msgBadgeCount = UserStatus.badges.count_talk;
		}

		if (MypageController.Instance != null) {
			MypageController.Instance.SetTalkBadge ();
		}
	}

	/// <summary>
	/// The footer reads the status when it starts; this redraws it after a later answer.
	/// </summary>
	private void RefreshFooterBadges ()
	{
		if (FooterController.instance != null) {
			FooterController.instance.InitBeginnerMissionBadge ();
			FooterController.instance.InitGiftBoxBadge ();
		}
	}

	#endregion

	#region Beginner missions

	public TBeginnerMission[] getBeginnerMission ()
	{
		if (UserStatus == null || UserStatus.t_beginner_mission == null) {
			return new TBeginnerMission[0];
		}
		return UserStatus.t_beginner_mission;
	}

	/// <summary>
	/// Marks a mission cleared on the server. Callers repeat this whenever the condition holds (every
	/// level change at level 3 or more, every spend once five tickets are used), so a mission that is
	/// already cleared is not sent again.
	/// </summary>
	public void ClearBeginnerMisson (string beginnerMissionId)
	{
		TBeginnerMission[] missions = getBeginnerMission ();
		for (int i = 0; i < missions.Length; i++) {
			if (missions [i].beginner_mission_id == beginnerMissionId && missions [i].is_clear == "1") {
				return;
			}
		}

		userStatusAPI.ClearBeginnerMission (beginnerMissionId, isSuccess => {
			if (isSuccess) {
				RefreshFooterBadges ();
			} else {
				PopupManager.instance.ShowNetWorkErrDialog ();
			}
		});
	}

	/// <summary>
	/// Claims the reward of a cleared mission (or of the all-clear bonus).
	/// </summary>
	public void GetBeginnerMissonReward (string beginnerMissionId)
	{
		userStatusAPI.GetBeginnerMissionReward (beginnerMissionId, isSuccess => {
			if (isSuccess) {
				RefreshFooterBadges ();
			} else {
				PopupManager.instance.ShowNetWorkErrDialog ();
			}
		});
	}

	/// <summary>
	/// True once the reward of every one of the nine missions has been taken. The footer hides the
	/// mission button then, so a cleared mission whose reward is still waiting keeps the button; the
	/// mission screen gives the all-clear bonus when this turns true after its rewards.
	/// </summary>
	public bool AllClearBeginnerMission ()
	{
		TBeginnerMission[] missions = getBeginnerMission ();
		int count = System.Math.Min (missions.Length, BEGINNER_MISSION_COUNT);
		for (int i = 0; i < count; i++) {
			if (missions [i].has_get_reward != "1") {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Number of cleared missions whose reward the mission screen would hand out now: every one once
	/// the tutorial is over (stage 4), only mission "5" before that.
	/// </summary>
	public int CheckMissionClearCount ()
	{
		TBeginnerMission[] missions = getBeginnerMission ();
		int count = System.Math.Min (missions.Length, BEGINNER_MISSION_COUNT);
		int tutorialStage;
		bool finishTutorial = int.TryParse (Me.instance.getIsTutoFinish (), out tutorialStage) && tutorialStage >= 4;
		int clearCount = 0;
		for (int i = 0; i < count; i++) {
			if (missions [i].is_clear == "1" && missions [i].has_get_reward != "1") {
				if (finishTutorial || missions [i].beginner_mission_id == "5") {
					clearCount++;
				}
			}
		}
		return clearCount;
	}

	#endregion

	#region Login bonus

	public TLoginBonus[] getLoginBonus ()
	{
		if (UserStatus == null || UserStatus.t_login_bonus == null) {
			return new TLoginBonus[0];
		}
		return UserStatus.t_login_bonus;
	}

	/// <summary>
	/// True when a day of the login bonus can be claimed and has not been: the day the bonus screen
	/// animates and claims.
	/// </summary>
	public bool CheckCanGetLoginBonus ()
	{
		TLoginBonus[] loginBonuses = getLoginBonus ();
		for (int i = 0; i < loginBonuses.Length; i++) {
			if (loginBonuses [i].can_get == "1" && loginBonuses [i].has_get != "1") {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Null when there is no beginner bonus: the bonus screen opens the beginner box only for a
	/// non-null answer.
	/// </summary>
	public TLoginBonusBeginner[] getLoginBonusBeginner ()
	{
		if (UserStatus == null || UserStatus.t_login_bonus_beginner == null || UserStatus.t_login_bonus_beginner.Length == 0) {
			return null;
		}
		return UserStatus.t_login_bonus_beginner;
	}

	/// <summary>
	/// Null when there is no comeback bonus.
	/// </summary>
	public ComebackData[] getLoginBonusComeback ()
	{
		if (UserStatus == null || UserStatus.comeback_data == null || UserStatus.comeback_data.Length == 0) {
			return null;
		}
		return UserStatus.comeback_data;
	}

	/// <summary>
	/// Null when there is no anniversary bonus.
	/// </summary>
	public AnniversaryData[] getLoginBonusAnniversary ()
	{
		if (UserStatus == null || UserStatus.anniversary_data == null || UserStatus.anniversary_data.Length == 0) {
			return null;
		}
		return UserStatus.anniversary_data;
	}

	#endregion

	#region Share

	public SharaItem getShareItem ()
	{
		if (UserStatus == null) {
			return null;
		}
		return UserStatus.share_item;
	}

	/// <summary>
	/// Registers the share of a screenshot message, which earns the once-a-day present while
	/// share_item.can_add is "1". The screenshot itself stays in the gallery (imagePath on Android,
	/// image from the iOS picker).
	/// </summary>
	public void addShareItem (string message, string imagePath, Texture2D image)
	{
		if (UserStatus == null || UserStatus.share_item == null) {
			return;
		}
		userStatusAPI.AddShereItem (isSuccess => {
			if (isSuccess) {
				RefreshFooterBadges ();
			} else {
				PopupManager.instance.ShowNetWorkErrDialog ();
			}
		});
	}

	#endregion

	#region Free talk

	/// <summary>
	/// Replies that still add lovers points today: the daily maximum minus the count used so far.
	/// </summary>
	public int CountAddPointRemaining ()
	{
		if (userTalkStatus == null || userTalkStatus.t_reply_user_history == null || userTalkStatus.t_reply_user_history.Length == 0) {
			return 0;
		}
		return int.Parse (userTalkStatus.max_add_count_text) - int.Parse (userTalkStatus.t_reply_user_history [0].add_count);
	}

	/// <summary>
	/// Tells the server a reply (or stamp itemId, "0" for none) added points, keeps its new talk
	/// status and redraws the remaining count in the free talk.
	/// </summary>
	public void UpdateAddCount (string charaId, string itemId)
	{
		userTalkStatusAPI.UpdateAddCount (charaId, itemId, (isSuccess, result) => {
			if (isSuccess) {
				userTalkStatus = result;
				if (FreeTalkController.Instance != null) {
					FreeTalkController.Instance.SetRemaingAddCount (CountAddPointRemaining ());
				}
			} else {
				PopupManager.instance.ShowNetWorkErrDialog ();
			}
		});
	}

	/// <summary>
	/// Stamp item ids already used with this character, which no longer add points. Empty when none.
	/// </summary>
	public string[] getUsedItemIdsByCharaId (string charaId)
	{
		List<string> itemIds = new List<string> ();
		if (userTalkStatus == null || userTalkStatus.t_reply_user_history == null) {
			return itemIds.ToArray ();
		}

		for (int i = 0; i < userTalkStatus.t_reply_user_history.Length; i++) {
			UserTalkStatus.ReplyUserStampHistory[] stampHistories = userTalkStatus.t_reply_user_history [i].t_reply_user_stamp_history;
			if (stampHistories == null) {
				continue;
			}
			for (int j = 0; j < stampHistories.Length; j++) {
				if (stampHistories [j].chara_id == charaId && stampHistories [j].item_ids != null) {
					itemIds.AddRange (stampHistories [j].itemIds);
				}
			}
		}
		return itemIds.ToArray ();
	}

	#endregion
}
