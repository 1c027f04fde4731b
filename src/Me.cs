/*
 * Keeps one persistent copy of the player's profile and currency values, mirrored field by field
 * into PlayerPrefs so they outlive restarts. Awake makes the first instance the scene-surviving
 * singleton, and init fills the fields from PlayerPrefs. setByJson and TakeOverByJson copy a
 * server TUser through the setters, and each setter writes and saves its own key immediately. The
 * getters read only the in-memory fields. The register calls ask the server via TUserAPI and
 * re-run init on success.
 */
using UnityEngine;
using Api;

/// <summary>
/// Access goes through the static instance, which stays null until the first Awake runs.
/// </summary>
public class Me : MonoBehaviour
{
		public static Me instance;
		private TUserAPI tUser;
		public string userId;
		public string uuid;
		public string deviceToken;
		public string appVersion;
		public string lastName;
		public string firstName;
		public string charaId;
		public string isTutoFinish;
		public string freeTicket;
		public string buyTicket;
		public string candy;
		public string coin;
		public string color;
		public string food;
		public string birth_m;
		public string birth_d;
		public string passwd;
		/// <summary>
		/// Becomes true only at the end of init, so callers can tell whether the fields have been
		/// loaded yet.
		/// </summary>
		public bool isSetData = false;
		/// <summary>
		/// Set to charaId by init and otherwise changed only through setPreCharaId; it is never
		/// written to PlayerPrefs.
		/// </summary>
		public string preCharaId;
		public string preLastName;

		/// <summary>
		/// The first Me to wake becomes the singleton and survives scene loads; any later copy,
		/// such as one in a reloaded scene, destroys its whole GameObject, so nothing else should
		/// be placed on that object.
		/// </summary>
		void Awake ()
		{
				if (instance == null) {
						instance = this;

						DontDestroyOnLoad (gameObject);

						init ();
				} else {
						Destroy (gameObject);
				}
		}

	/// <summary>
	/// Safe to call again after a server sync: the API component is added only once, and each field
	/// is reloaded from PlayerPrefs, where a missing key yields an empty string.
	/// </summary>
	public void init ()
	{
				if (tUser == null) {
						tUser = gameObject.AddComponent<TUserAPI>();
				}

				//UUIDを作成
				if (!PlayerPrefs.HasKey ("uuid")) {
						System.Guid guid = System.Guid.NewGuid ();
						uuid = guid.ToString ();
						PlayerPrefs.SetString ("uuid", uuid);
						PlayerPrefs.Save ();
				} else {
						uuid = PlayerPrefs.GetString ("uuid");
				}
				deviceToken = PlayerPrefs.GetString ("deviceToken");
				userId = PlayerPrefs.GetString ("userId");
				appVersion = PlayerPrefs.GetString ("appVersion");
				lastName = PlayerPrefs.GetString ("lastName");
				firstName = PlayerPrefs.GetString ("firstName");
				// Defaults to "0" rather than empty so that isFinishTutorial can parse it on a
				// fresh install.
				isTutoFinish = PlayerPrefs.GetString ("isTutoFinish", "0");
				charaId = PlayerPrefs.GetString ("charaId");
				preCharaId = charaId;
				freeTicket = PlayerPrefs.GetString ("freeTicket");
				buyTicket = PlayerPrefs.GetString ("buyTicket");
				candy = PlayerPrefs.GetString ("candy");
				coin = PlayerPrefs.GetString ("coin");
				color = PlayerPrefs.GetString ("color");
				food = PlayerPrefs.GetString ("food");
				birth_d = PlayerPrefs.GetString ("birth_d");
				birth_m = PlayerPrefs.GetString ("birth_m");
				passwd = PlayerPrefs.GetString ("passwd");

				isSetData = true;
	}

		/// <summary>
		/// Copies every server field except uuid, and each setter saves on its own, so this one
		/// call performs sixteen separate PlayerPrefs saves.
		/// </summary>
		public Me setByJson (TUser tUser)
		{

				setUserId (tUser.user_id);
				setDeviceToken (tUser.device_token);
				setAppVersion (tUser.app_version);
				setLastName (tUser.last_name);
				setFirstName (tUser.first_name);
				setIsTutoFinish (tUser.is_tutofinish);
				setCharaId (tUser.chara_id);
				setFreeTicket (tUser.free_ticket);
				setBuyTicket (tUser.buy_ticket);
				setCandy (tUser.candy);
				setCoin (tUser.coin);
				setColor (tUser.color);
				setBirthM (tUser.birth_m);
				setBirthD (tUser.birth_d);
				setFood (tUser.food);
				setPasswd (tUser.passwd);

				return this;
		}

		/// <summary>
		/// Used when an existing account is taken over. Unlike setByJson it also replaces the local
		/// uuid and leaves appVersion untouched. It then marks all first-view intros as already
		/// seen and clears the five pairs of dress-up badges.
		/// </summary>
		public Me TakeOverByJson (TUser tUser)
		{
				setUuId (tUser.uuid);
				setUserId (tUser.user_id);
				setDeviceToken (tUser.device_token);
				setLastName (tUser.last_name);
				setFirstName (tUser.first_name);
				setIsTutoFinish (tUser.is_tutofinish);
				setCharaId (tUser.chara_id);
				setFreeTicket (tUser.free_ticket);
				setBuyTicket (tUser.buy_ticket);
				setCandy (tUser.candy);
				setCoin (tUser.coin);
				setColor (tUser.color);
				setBirthM (tUser.birth_m);
				setBirthD (tUser.birth_d);
				setFood (tUser.food);
				setPasswd (tUser.passwd);
				// リセット後ユーザーにダイアログ表示アニメーションしないように
				PlayerPrefs.SetInt("is_first_view_chara_album", 1);
				PlayerPrefs.SetInt("is_first_view_chara_profile", 1);
				PlayerPrefs.SetInt("is_first_view_chara_story", 1);
				PlayerPrefs.SetInt("is_first_view_gacha", 1);
				PlayerPrefs.SetInt("is_first_view_kisekae", 1);
				PlayerPrefs.SetInt("is_first_view_setting_profile", 1);
				PlayerPrefs.SetInt("is_first_view_stamp_list", 1);
				PlayerPrefs.SetInt("is_first_view_story", 1);
				PlayerPrefs.SetInt("is_first_view_talk_count_10", 1);
				PlayerPrefs.SetInt("is_first_view_talk_freetalk", 1);
				PlayerPrefs.SetInt("is_first_view_talk_group", 1);
				PlayerPrefs.SetInt("is_first_view_talk_storytalk", 1);

				// きせかえのバッジリセット
				PlayerPrefs.SetInt ("kisekae_voice_badge1", 0);
				PlayerPrefs.SetInt ("kisekae_avatar_badge1", 0);
				PlayerPrefs.SetInt ("kisekae_voice_badge2", 0);
				PlayerPrefs.SetInt ("kisekae_avatar_badge2", 0);
				PlayerPrefs.SetInt ("kisekae_voice_badge3", 0);
				PlayerPrefs.SetInt ("kisekae_avatar_badge3", 0);
				PlayerPrefs.SetInt ("kisekae_voice_badge4", 0);
				PlayerPrefs.SetInt ("kisekae_avatar_badge4", 0);
				PlayerPrefs.SetInt ("kisekae_voice_badge5", 0);
				PlayerPrefs.SetInt ("kisekae_avatar_badge5", 0);


				return this;
		}

		/// <summary>
		/// Each setter below follows the same pattern: it updates the field, writes the value under
		/// the key named after the field, and saves immediately.
		/// </summary>
		public void setPasswd (string _passwd)
		{
				passwd = _passwd;
				PlayerPrefs.SetString ("passwd", passwd);
				PlayerPrefs.Save ();
		}

		/// <summary>
		/// Each getter below returns its field through StringUtil.checkNullToEmpty and never
		/// touches PlayerPrefs.
		/// </summary>
		public string getPasswd ()
		{
				return StringUtil.checkNullToEmpty (passwd);
		}

		public void setBirthD (string _birth_d)
		{
				birth_d = _birth_d;
				PlayerPrefs.SetString ("birth_d", birth_d);
				PlayerPrefs.Save ();
		}

		public string getBirthD ()
		{
				return StringUtil.checkNullToEmpty (birth_d);
		}

		public void setBirthM (string _birth_m)
		{
				birth_m = _birth_m;
				PlayerPrefs.SetString ("birth_m", birth_m);
				PlayerPrefs.Save ();
		}

		public string getBirthM ()
		{
				return StringUtil.checkNullToEmpty (birth_m);
		}

		public void setColor (string _color)
		{
				color = _color;
				PlayerPrefs.SetString ("color", color);
				PlayerPrefs.Save ();
		}

		public string getColor ()
		{
				return StringUtil.checkNullToEmpty (color);
		}

		public void setFood (string _food)
		{
				food = _food;
				PlayerPrefs.SetString ("food", food);
				PlayerPrefs.Save ();
		}

		public string getFood ()
		{
				return StringUtil.checkNullToEmpty (food);
		}

		public void setUuId (string _uuid)
		{
				uuid = _uuid;
				PlayerPrefs.SetString ("uuid", uuid);
				PlayerPrefs.Save ();
		}

		public string getUuId ()
		{
				return StringUtil.checkNullToEmpty (uuid);
		}

		public void setUserId (string _userId)
		{
				userId = _userId;
				PlayerPrefs.SetString ("userId", userId);
				PlayerPrefs.Save ();

		}

		public string getUserId ()
		{
				return StringUtil.checkNullToEmpty (userId);
		}

		public void setDeviceToken (string _deviceToken)
		{
				deviceToken = _deviceToken;
				PlayerPrefs.SetString ("deviceToken", deviceToken);
				PlayerPrefs.Save ();
		}

		public string getDeviceToken ()
		{
				return StringUtil.checkNullToEmpty (deviceToken);
		}

		public void setAppVersion (string _appVersion)
		{
				appVersion = _appVersion;
				PlayerPrefs.SetString ("appVersion", appVersion);
				PlayerPrefs.Save ();
		}

		public string getAppVersion ()
		{
				return StringUtil.checkNullToEmpty (appVersion);
		}

		public void setLastName (string _lastName)
		{
				lastName = _lastName;
				PlayerPrefs.SetString ("lastName", lastName);
				PlayerPrefs.Save ();
		}

		public string getLastName ()
		{
				return StringUtil.checkNullToEmpty (lastName);
		}

		public void setFirstName (string _firstName)
		{
				firstName = _firstName;
				PlayerPrefs.SetString ("firstName", firstName);
				PlayerPrefs.Save ();
		}

		public string getFirstName ()
		{
				return StringUtil.checkNullToEmpty (firstName);
		}

		public void setIsTutoFinish (string _isTutoFinish)
		{
				isTutoFinish = _isTutoFinish;
				PlayerPrefs.SetString ("isTutoFinish", isTutoFinish);
				PlayerPrefs.Save ();
		}

		/// <summary>
		/// Returns the raw field without the wrapper the other getters use, so a null value here
		/// reaches int.Parse in isFinishTutorial unchanged.
		/// </summary>
		public string getIsTutoFinish ()
		{
				return isTutoFinish;
		}

		public void setCharaId (string _charaId)
		{
				charaId = _charaId;
				PlayerPrefs.SetString ("charaId", charaId);
				PlayerPrefs.Save ();
		}

		public string getCharaId ()
		{
				return StringUtil.checkNullToEmpty (convertCharaId (charaId));
		}

		public void setFreeTicket (string _freeTicket)
		{
				freeTicket = _freeTicket;
				PlayerPrefs.SetString ("freeTicket", freeTicket);
				PlayerPrefs.Save ();
		}

		public string getFreeTicket ()
		{
				return StringUtil.checkNullToEmpty (freeTicket);
		}

		public void setBuyTicket (string _buyTicket)
		{
				buyTicket = _buyTicket;
				PlayerPrefs.SetString ("buyTicket", buyTicket);
				PlayerPrefs.Save ();
		}

		public string getBuyTicket ()
		{
				return StringUtil.checkNullToEmpty (buyTicket);
		}

		public void setCandy (string _candy)
		{
				candy = _candy;
				PlayerPrefs.SetString ("candy", candy);
				PlayerPrefs.Save ();
		}

		public string getCandy ()
		{
				return StringUtil.checkNullToEmpty (candy);
		}

		/// <summary>
		/// Besides saving, it refreshes the gacha badge, because the badge depends on the coin
		/// count.
		/// </summary>
		public void setCoin (string _coin)
		{
				coin = _coin;
				PlayerPrefs.SetString ("coin", coin);
				PlayerPrefs.Save ();
				
				//ガチャのバッジを設定する
				AdaptSetGachaBadge ();
		}

		public string getCoin ()
		{
				return StringUtil.checkNullToEmpty (coin);
		}

		/// <summary>
		/// Updates preLastName in memory only, with no PlayerPrefs write.
		/// </summary>
		public void setRequestLastName(string _preLastName)
		{
			preLastName = _preLastName;
		}

		/// <summary>
		/// Memory only, so after a restart init resets this to the saved charaId.
		/// </summary>
		public void setPreCharaId (string _preCharaId)
		{
				preCharaId = _preCharaId;
		}

		/// <summary>
		/// Goes through convertCharaId just as getCharaId does, so a null preCharaId throws there
		/// before the null check is reached.
		/// </summary>
		public string getPreCharaId ()
		{
				return StringUtil.checkNullToEmpty (convertCharaId (preCharaId));
		}

		private string convertCharaId (string _preCharaId)
		{
				if (_preCharaId.Equals ("6")) {
						_preCharaId = "6";
				}
				
				return _preCharaId;
		}

		/// <summary>
		/// Same flow as getUserDataActiveLoad but without the loading indicator.
		/// </summary>
		private void getUserData ()
		{

				tUser.UserRegist (instance.getUuId (), delegate(bool isSuccess) {
						if (isSuccess) {
								init ();
						} else {
								PopupManager.instance.ShowNetWorkErrDialog();
						}
				});
		}
		
		/// <summary>
		/// Shows the loading overlay, registers by uuid, and hides the overlay in the callback
		/// before anything else. That order means the overlay is removed even when the error dialog
		/// follows. On success, init reloads every field from PlayerPrefs.
		/// </summary>
		public void getUserDataActiveLoad ()
		{
				LoadingManager.Instance.ViewLoadingProcess ();
				tUser.UserRegist (instance.getUuId (), delegate(bool isSuccess) {
						LoadingManager.Instance.HiddenLoadingProcess ();
						if (isSuccess) {
								init ();
						} else {
								PopupManager.instance.ShowNetWorkErrDialog();
						}
				});
		}
		
		/// <summary>
		/// Tutorial progress counts as finished at stage 4 or higher; for example "3" gives false
		/// and "4" gives true. A non-numeric value makes int.Parse throw.
		/// </summary>
		public bool isFinishTutorial ()
		{
				bool isFinish = false;
				//チュートリアル完了の場合
				if (int.Parse (Me.instance.getIsTutoFinish ()) >= int.Parse ("4")) {
						isFinish = true;
				}
				
				return isFinish;
		}
		
		// Adapt for set gacha badge
		private void AdaptSetGachaBadge ()
		{
			if (MypageController.Instance != null) {
				MypageController.Instance.SetGachaBadge ();
			}
		}
}
