/*
 * Drives the character screen's Story, Album and Profile tabs and the left/right arrows that step
 * through the previewed character, whose id is kept in Me.instance's pre-chara id rather than in
 * this class. Start picks one of three layouts: tutorial with first-character selection, tutorial
 * without it (preview forced to "6"), or the normal layout. Update polls the previewed id every
 * frame and, when it changes, rewires the arrows and tab availability. The arrows only write the
 * new id and play a change animation, so the next Update does the rewiring.
 * OnClickFirstCharaSelectBtn chains three server calls to finish the tutorial and then loads
 * Mypage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CharaCommonController : MonoBehaviour
{
		/// <summary>
		/// After buttonPattern exactly one of these three is true; SetPreCharaIdToMe uses them to
		/// pick which animator and delay to run.
		/// </summary>
		public bool OnStory;
		public bool OnAlbum;
		public bool OnProfile;

		/// <summary>
		/// Last previewed id seen by Update; when it differs from Me.instance.getPreCharaId(), the
		/// next frame rewires the buttons.
		/// </summary>
		public string PreCharaId;

		public GameObject FirstCharaSelectBtn;
		public GameObject ButtonMenu;
		public GameObject StoryButton;
		public GameObject AlbumButton;
		public GameObject ProfileButton;

		public Sprite StoryOn;
		public Sprite StoryOff;
		public Sprite AlbumOn;
		public Sprite AlbumOff;
		public Sprite ProfileOn;
		public Sprite ProfileOff;

		public ScrollSnapSelector2 ScrollSnap;

		public Animator CharaStoryAnimator;
		public Animator CharaAlbumAnimator;
		public Animator CharaProfileAnimator;
		public GameObject CharaButtons;
		public GameObject CharaButtonsTuto;
		public UnityEngine.UI.Button LeftButton;
		public UnityEngine.UI.Button RightButton;
		public UnityEngine.UI.Button LeftButtonTuto;
		public UnityEngine.UI.Button RightButtonTuto;

		/// <summary>
		/// Chooses between the tutorial arrow set, which covers "1" to "5", and the normal set,
		/// which covers "1" to "6", in charaChangeBtnSetting.
		/// </summary>
		private bool isTuto;

		/// <summary>
		/// Tab indices accepted by buttonPattern; any other value changes nothing.
		/// </summary>
		private const int StoryControll = 0;
		private const int AlbumControll = 1;
		private const int ProfileControll = 2;

		private Api.TUserAPI tUser;
		private Api.CharaAPI CharaAPI;
		private Api.UserStatusAPI UserStatusAPI;

		/// <summary>
		/// The API components are added in Awake so they exist before any button handler can fire.
		/// </summary>
		void Awake()
		{
				tUser = gameObject.AddComponent<Api.TUserAPI> ();
				CharaAPI = gameObject.AddComponent<Api.CharaAPI> ();
		}

		void Start()
		{
				// A tutorial-finished flag of "0" means the tutorial is still running; any other
				// value shows the normal layout.
				if (Me.instance.getIsTutoFinish().Equals("0")) {
						isTuto = true;
						// After the prologue the player picks a first character, so the confirm
						// button and the tutorial arrows replace the tab menu and the normal
						// arrows.
						if (MypageController.FinishPrologue) {
								MypagePopupController.instance.ShowFirstCharaSelect ();
								FirstCharaSelectBtn.SetActive (true);
								ButtonMenu.SetActive (false);
								CharaButtons.SetActive (false);
								CharaButtonsTuto.SetActive (true);

						} else {
								// Before the prologue the preview is forced to "6", which Update
								// turns into the extra-character setup while both arrow sets stay
								// hidden.
								Me.instance.setPreCharaId ("6");

								isTuto = true;
								FirstCharaSelectBtn.SetActive (false);
								ButtonMenu.SetActive (true);
								CharaButtons.SetActive (false);
								CharaButtonsTuto.SetActive (false);
						}
				} else {
						FirstCharaSelectBtn.SetActive (false);
						ButtonMenu.SetActive (true);
						CharaButtons.SetActive (true);
						CharaButtonsTuto.SetActive (false);
				}
		}

		void OnEnable()
		{
				// Every enable returns to the Story tab.
				buttonPattern (StoryControll);
		}

		/// <summary>
		/// The selected tab shows its On sprite and has its Button component disabled so it cannot
		/// be clicked again, while the other two show Off sprites and stay clickable.
		/// </summary>
		public void buttonPattern(int pattern)
		{
				UnityEngine.UI.Image storyImage = StoryButton.GetComponent<UnityEngine.UI.Image> ();
				UnityEngine.UI.Image albumImage = AlbumButton.GetComponent<UnityEngine.UI.Image> ();
				UnityEngine.UI.Image profileImage = ProfileButton.GetComponent<UnityEngine.UI.Image> ();

				UnityEngine.UI.Button storyButton = StoryButton.GetComponent<UnityEngine.UI.Button> ();
				UnityEngine.UI.Button albumButton = AlbumButton.GetComponent<UnityEngine.UI.Button> ();
				UnityEngine.UI.Button profileButton = ProfileButton.GetComponent<UnityEngine.UI.Button> ();

				switch (pattern) {
				case StoryControll:
						OnStory = true;
						OnAlbum = false;
						OnProfile = false;

						storyImage.sprite = StoryOn;
						albumImage.sprite = AlbumOff;
						profileImage.sprite = ProfileOff;

						storyButton.enabled = false;
						albumButton.enabled = true;
						profileButton.enabled = true;

						break;
				case AlbumControll:
						OnStory = false;
						OnAlbum = true;
						OnProfile = false;

						storyImage.sprite = StoryOff;
						albumImage.sprite = AlbumOn;
						profileImage.sprite = ProfileOff;

						storyButton.enabled = true;
						albumButton.enabled = false;
						profileButton.enabled = true;

						break;
				case ProfileControll:
						OnStory = false;
						OnAlbum = false;
						OnProfile = true;

						storyImage.sprite = StoryOff;
						albumImage.sprite = AlbumOff;
						profileImage.sprite = ProfileOn;

						storyButton.enabled = true;
						albumButton.enabled = true;
						profileButton.enabled = false;

						break;
				}
		}

		void Update()
		{
				// Polled each frame, so changes that other code makes through Me.instance are
				// picked up too; the first frame runs this whenever the serialized PreCharaId
				// differs from the stored id.
				if (PreCharaId != Me.instance.getPreCharaId ()) {
						PreCharaId = Me.instance.getPreCharaId ();

						if (PreCharaId.Equals ("1")) {
								extraBtnSetting (false);
								charaChangeBtnSetting ("1");
						} else if (PreCharaId.Equals ("2")) {
								extraBtnSetting (false);
								charaChangeBtnSetting ("2");
						} else if (PreCharaId.Equals ("3")) {
								extraBtnSetting (false);
								charaChangeBtnSetting ("3");
						} else if (PreCharaId.Equals ("4")) {
								extraBtnSetting (false);
								charaChangeBtnSetting ("4");
						} else if (PreCharaId.Equals ("5")) {
								extraBtnSetting (false);
								charaChangeBtnSetting ("5");
						} else if (PreCharaId.Equals ("6")) {
								if (OnProfile) {
										FooterController.instance.activeCharaStory ();
										buttonPattern (StoryControll);
								}
								extraBtnSetting (true);
								charaChangeBtnSetting ("6");
						} else {
						}
				}
		}

		/// <summary>
		/// For character "6", Album is usable only after the tutorial and Profile never is; for any
		/// other character both tabs are usable.
		/// </summary>
		void extraBtnSetting (bool isExtra)
		{
				if (isExtra) {
						if (Me.instance.isFinishTutorial ()) {
								AlbumButton.GetComponent<UnityEngine.UI.Button> ().interactable = true;
								ProfileButton.GetComponent<UnityEngine.UI.Button> ().interactable = false;
						} else {
								AlbumButton.GetComponent<UnityEngine.UI.Button> ().interactable = false;
								ProfileButton.GetComponent<UnityEngine.UI.Button> ().interactable = false;
						}
				} else {
						AlbumButton.GetComponent<UnityEngine.UI.Button> ().interactable = true;
						ProfileButton.GetComponent<UnityEngine.UI.Button> ().interactable = true;
				}
		}

		void charaChangeBtnSetting (string charaId)
		{
				// Old listeners are removed first so each arrow runs exactly one handler; without
				// this every id change would add another listener.
				LeftButton.onClick.RemoveAllListeners ();
				RightButton.onClick.RemoveAllListeners ();

				// In tutorial mode the normal arrows are left without listeners and the tutorial
				// arrows are wired instead.
				if (isTuto) {
						charaChangeBtnSettingTuto (charaId);
				} else {
						// The normal arrows cycle through "1" to "6" and wrap: left of "1" is "6",
						// and right of "6" is "1".
						if (charaId.Equals ("1")) {
								LeftButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("6");
								});
								RightButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("2");
								});
						} else if (charaId.Equals ("2")) {
								LeftButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("1");
								});
								RightButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("3");
								});
						} else if (charaId.Equals ("3")) {
								LeftButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("2");
								});
								RightButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("4");
								});
						} else if (charaId.Equals ("4")) {
								LeftButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("3");
								});
								RightButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("5");
								});
						} else if (charaId.Equals ("5")) {
								LeftButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("4");
								});
								RightButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("6");
								});
						} else if (charaId.Equals ("6")) {
								LeftButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("5");
								});
								RightButton.onClick.AddListener (() => {
										SetPreCharaIdToMe ("1");
								});
						}
				}
		}

		/// <summary>
		/// The tutorial arrows cycle through "1" to "5" only, wrapping between "5" and "1"; for any
		/// other id, "6" included, they are left without listeners.
		/// </summary>
		void charaChangeBtnSettingTuto (string charaId)
		{
				LeftButtonTuto.onClick.RemoveAllListeners ();
				RightButtonTuto.onClick.RemoveAllListeners ();
				if (charaId.Equals ("1")) {
						LeftButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("5");
						});
						RightButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("2");
						});
				} else if (charaId.Equals ("2")) {
						LeftButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("1");
						});
						RightButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("3");
						});
				} else if (charaId.Equals ("3")) {
						LeftButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("2");
						});
						RightButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("4");
						});
				} else if (charaId.Equals ("4")) {
						LeftButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("3");
						});
						RightButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("5");
						});
				} else if (charaId.Equals ("5")) {
						LeftButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("4");
						});
						RightButtonTuto.onClick.AddListener (() => {
								SetPreCharaIdToMe ("1");
						});
				}
		}


		/// <summary>
		/// Only writes the new id and plays the open tab's change animation; the arrows and tabs
		/// are rewired on the next Update, when it sees the new id.
		/// </summary>
		private void SetPreCharaIdToMe (string preCharaId)
		{
				Debug.Log ("SetPreCharaIdToMe");

				Me.instance.setPreCharaId (preCharaId);

				if (OnStory) {
						// The overlay stays up for half a second on Story and Profile and a
						// quarter second on Album while the animation plays.
						StartCoroutine (WaitCharaChangeLoad (0.5f));
						ScrollSnap.InitScrollPosition ();
						CharaStoryAnimator.SetTrigger ("CharaChange");
				}

				if (OnAlbum) {
						StartCoroutine (WaitCharaChangeLoad (0.25f));
						ScrollSnap.InitScrollPosition ();
						CharaAlbumAnimator.SetTrigger ("CharaChange");
				}

				if (OnProfile) {
						StartCoroutine (WaitCharaChangeLoad (0.5f));
						CharaProfileAnimator.SetTrigger ("CharaChange");
				}

				AppUtil.ReleaseMemory ();
		}

		/// <summary>
		/// Shows the loading overlay for time seconds, then hides it.
		/// </summary>
		private IEnumerator WaitCharaChangeLoad (float time)
		{
				LoadingManager.Instance.ViewLoadingProcess ();
				yield return new WaitForSeconds (time);
				LoadingManager.Instance.HiddenLoadingProcess ();
		}

		/// <summary>
		/// Sends the previewed id with the tutorial-finish request, then refreshes character data,
		/// then records the first episode talk. Each step runs only if the previous one succeeded,
		/// and any failure shows the network error dialog. The overlay is hidden only on the final
		/// success, just before Mypage is loaded.
		/// </summary>
		public void OnClickFirstCharaSelectBtn ()
		{
				LoadingManager.Instance.ViewLoadingProcess ();
				Debug.Log ("Me.instance.getPreCharaId (): " + Me.instance.getPreCharaId ());
				tUser.TutoFinish (Me.instance.getPreCharaId (), "1", new Api.TUserAPI.CallBackUserUpdate (isUserUpdateSuccess => {
						if (isUserUpdateSuccess) {
								Debug.Log ("Me.instance.getCharaId (): " + Me.instance.getCharaId ());
								CharaAPI.CharaUpdate (new Api.CharaAPI.CallBack (isSuccess => {
										if (isSuccess) {
												CharaStoryController.EpisodeIdFromStory = null;
												addEpisodeTalkForId(1);
										} else {
												PopupManager.instance.ShowNetWorkErrDialog();
										}
								}));

						} else {
								PopupManager.instance.ShowNetWorkErrDialog();
						}
				}));
		}

		private void addEpisodeTalkForId (int episodeTalkId)
		{
				UserStatusAPI = gameObject.AddComponent<Api.UserStatusAPI> ();
				UserStatusAPI.addEpisodeTalkForIdToTutorial (1,
						new Api.UserStatusAPI.CallBack (isSuccess => {
								if (isSuccess) {
										Debug.Log ("UserStatus Update Success!");
										LoadingManager.Instance.HiddenLoadingProcess ();
										UserStatusManager.instance.ClearBeginnerMisson("5");
										AppUtil.LoadLevel("Mypage");
								} else {
										PopupManager.instance.ShowNetWorkErrDialog (); 
								}
						}
				)
				);
		}

		/// <summary>
		/// The tab handlers work through FooterController and do nothing when no footer instance
		/// exists.
		/// </summary>
		public void OnClickCharaAlbumBtn ()
		{
				if (FooterController.instance != null) {
						FooterController.instance.activeCharaAlbum ();
				}
		}

		public void OnClickCharaStoryBtn ()
		{
				if (FooterController.instance != null) {
						FooterController.instance.activeCharaStory ();
				}
		}

		public void OnClickCharaProfileBtn ()
		{
				if (FooterController.instance != null) {
						FooterController.instance.activeCharaProfile ();
				}
		}
}
