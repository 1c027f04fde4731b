/*
 * Runs the asset-bundle download step of loading: it asks the server for the download list, counts
 * each bundle that has a file name, downloads them one at a time in a coroutine, and picks the
 * next scene once all have finished. The coroutine, the per-item callbacks and Update share the
 * counters and flags. DownloadFinished lowers needAssetBundleCount, and Update turns the counters
 * into a progress bar. Once hasFinishedDownload is set, Update loads a scene just once. The static
 * isFinishDL outlives this object, so a later instance skips the download entirely.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Api;

public class DataDownloader : MonoBehaviour {
	/// <summary>
	/// Items still waiting for a callback; totalAssetBundleCount stays fixed after the counting
	/// pass and is the progress denominator.
	/// </summary>
	int needAssetBundleCount;
	int totalAssetBundleCount;
	/// <summary>
	/// True while the current item's callback has not yet run; the coroutine polls it every frame
	/// before moving on.
	/// </summary>
	bool isDownloading;
	bool canLoad;
	/// <summary>
	/// Update keeps running after the scene load is requested, so this flag stops a second load.
	/// </summary>
	bool hasLoadScene;
	bool hasFinishedDownload;

	CachingLoadAssetBundle cachingLoadAssetBundle;
	DownloadAPI downloadAPI;
	UserStatusAPI UserStatusAPI;
	Downloads downloads;

	/// <summary>
	/// アセットバンドルのダウンロード成功してたらtrue
	/// </summary>
	public static bool isFinishDL = false;


	void Awake ()
	{
		// Added in Awake so the helpers exist before Start and GetData use them.
		UserStatusAPI = gameObject.AddComponent <UserStatusAPI>();
		downloadAPI = gameObject.AddComponent <Api.DownloadAPI>();
		cachingLoadAssetBundle = gameObject.AddComponent<CachingLoadAssetBundle>();
	}

	// Use this for initialization
	void Start ()
	{
		// When the static flag is already set, no request is made and Update chooses a scene on
		// the next frame.
		if (isFinishDL) {
			// もうダウンロードしてたらスキップ
			hasFinishedDownload = true;
		} else {
			GetData ();
		}


	}

	void GetData ()
	{
		LoadingManager.Instance.ViewLoadingAssets ();
		// On failure no coroutine starts and canLoad stays false, so neither progress nor scene
		// loading happens after the error dialog.
		downloadAPI.RequestAll (delegate (bool isSuccess, Downloads _downloads) {
			if (isSuccess) {
				downloads = _downloads;
				canLoad = true;
				// Unity runs the coroutine up to its first yield inside this call, so the counting
				// pass is done before the next Update reads the counters.
				StartCoroutine ("DownloadAssets");
			} else {
                PopupManager.instance.ShowNetWorkErrDialog();
			}

		});
	}

	// Update is called once per frame
	void Update ()
	{
		if (hasFinishedDownload && !hasLoadScene) {
            hasLoadScene = true;
            isFinishDL = true;

            // The tutorial value is parsed as an integer. At 4 or more, the player goes to
            // LoginBonus or Mypage. Lower values go through LoadNextScene.
            if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
            {
                 if (UserStatusManager.instance.CheckCanGetLoginBonus())
                {
                    AppUtil.LoadLevel("LoginBonus");
                }
                else
                {                  
                    AppUtil.LoadLevel("Mypage");
                }
            }
            else
            {
                LoadNextScene();
			}
		} else if (canLoad) {
			// Example: with total 10 and need 7, diffNumber is 3 and the bar shows 0.3 with
			// "3/10".
			int diffNumber = totalAssetBundleCount - needAssetBundleCount;
			float per = (float)diffNumber / (float)totalAssetBundleCount;

			LoadingManager.Instance.SetProgress (per, diffNumber + "/" + totalAssetBundleCount);
		}
	}
	/// <summary>
	/// Sends a login-bonus update. On success it clears beginner mission "1" when any bonus entry
	/// has need_days of at least 1 and has_get "1", then loads the next scene. The loading
	/// indicator is hidden on both success and failure.
	/// </summary>
	void UpdateUserStatus()
	{
		
		// ユーザーステータス アップデート
		LoadingManager.Instance.ViewLoadingProcess ();
		UserStatusAPI.UpdateLoginBonus(delegate (bool isSuccess, UserStatus us) {
			if (isSuccess) {
                for (int i = 0; i < us.t_login_bonus.Length; i++)
                {
                    if (int.Parse(us.t_login_bonus[i].need_days) >= 1 && 
                        us.t_login_bonus[i].has_get.Equals("1"))
                    {                        
                        UserStatusManager.instance.ClearBeginnerMisson("1");
                        // Stops after the first matching entry, so the mission is cleared at most
                        // once per call.
                        break;
                    } 
                }
                LoadNextScene();
            } else {
                PopupManager.instance.ShowNetWorkErrDialog();
			}
			LoadingManager.Instance.HiddenLoadingProcess ();
		});
	}

	void LoadNextScene ()
	{
        // Values "1" and "3" both lead to Talk; any other value, such as "0" or "2" passed from
        // Update, goes to Mypage.
        if (Me.instance.getIsTutoFinish().Equals("1"))
        {
            AppUtil.LoadLevel("Talk");  
        }else if (Me.instance.getIsTutoFinish().Equals("3"))
        {
            AppUtil.LoadLevel("Talk");
        }
        else
            { 
			AppUtil.LoadLevel("Mypage");
		}
	}

	/// <summary>
	/// A counting pass and a download pass use the same per-item conditions. If they ever differ,
	/// needAssetBundleCount either never reaches zero or reaches it early.
	/// </summary>
	IEnumerator DownloadAssets ()
	{

		// This first pass only counts the items that have a file name; downloads follow in a
		// different order (avatars, parts, stories, music, event data).
		for (int i = 0; i < downloads.bgms.Length; ++i) {
			Debug.Log (downloads.bgms [i].file_name);
			if (StringUtil.isNotNullOrNotEmpty (downloads.bgms [i].file_name)) {
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}

		for (int i = 0; i < downloads.avatars.Length; ++i) {
			Debug.Log (downloads.avatars [i].file_name);
			if (StringUtil.isNotNullOrNotEmpty (downloads.avatars [i].file_name)) {
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}

		// Avatars are counted twice, once for file_name and once for parts_file. Two avatars with
		// both files plus three bgms give a total of 7.
		for (int i = 0; i < downloads.avatars.Length; ++i) {
			if (StringUtil.isNotNullOrNotEmpty (downloads.avatars [i].parts_file)) {
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}

		for (int i = 0; i < downloads.profiles.Length; ++i) {
			if (StringUtil.isNotNullOrNotEmpty (downloads.profiles [i].file_name)) {
				needAssetBundleCount++;
				totalAssetBundleCount++;
			}
		}

		if (downloads.event_master_ids != null) {
			for (int i = 0; i < downloads.event_master_ids.Length; ++i) {
				// イベントの背景
				if (StringUtil.isNotNullOrNotEmpty (downloads.event_master_ids [i].event_master_id)) {
					needAssetBundleCount++;
					totalAssetBundleCount++;
				}
			}
		}

		if (EventManager.Instance.IsOpen () && downloads.open_event_datas != null) {
			for (int i = 0; i < downloads.open_event_datas.Length; ++i) {

				// イベントデータ
				if (StringUtil.isNotNullOrNotEmpty (downloads.open_event_datas [i].file_name)) {
					needAssetBundleCount++;
					totalAssetBundleCount++;
				}
			}
		}


		// With nothing to download, the finish flag is set here, because DownloadFinished would
		// never run.
		if (needAssetBundleCount <= 0) {
			hasFinishedDownload = true;
		}

		// DownloadFinished runs once per counted item whether it loaded or failed; a skipped item
		// only clears isDownloading, so the loop always moves on.
		for (int i = 0; i < downloads.avatars.Length; ++i) {
			// Set before LoadAssetBundle is called. If the callback runs before the call returns,
			// its reset to false is not overwritten, and the wait loop ends at once.
			isDownloading = true;
			if (StringUtil.isNotNullOrNotEmpty (downloads.avatars [i].file_name)) {
				cachingLoadAssetBundle.LoadAssetBundle ("https://game.example/assets/item/avatar/assetbundle/" + downloads.avatars [i].file_name, downloads.avatars [i].file_name, int.Parse (downloads.avatars [i].version), delegate(bool isSuccess, AssetBundle bundle) {
					if (isSuccess) {
						DownloadFinished ();
						bundle = null;
					} else {
						DownloadFinished ();
					}
				});
			} else {
				isDownloading = false;
			}

			while (isDownloading) {
				yield return null;
			}
		}

		for (int i = 0; i < downloads.avatars.Length; ++i) {
			isDownloading = true;
			if (StringUtil.isNotNullOrNotEmpty (downloads.avatars [i].parts_file)) {
				cachingLoadAssetBundle.LoadAssetBundle ("https://game.example/assets/item/parts/" + downloads.avatars [i].type_name + "/" + downloads.avatars [i].parts_file, downloads.avatars [i].parts_file, int.Parse (downloads.avatars [i].version), delegate(bool isSuccess, AssetBundle bundle) {
					if (isSuccess) {
						DownloadFinished ();
						bundle = null;
					} else {
						DownloadFinished ();
					}
				});
			} else {
				isDownloading = false;
			}
			while (isDownloading) {
				yield return null;
			}
		}

		for (int i = 0; i < downloads.profiles.Length; ++i) {
			isDownloading = true;
			if (StringUtil.isNotNullOrNotEmpty (downloads.profiles [i].file_name)) {
				// Profiles and event backgrounds pass a fixed version of 4 and bgms a fixed 1,
				// while avatars, parts and event data parse theirs from the list. A non-numeric
				// version string makes int.Parse throw.
				cachingLoadAssetBundle.LoadAssetBundle ("https://game.example/assets/story/" + downloads.profiles [i].file_name, downloads.profiles [i].file_name, 4, delegate(bool isSuccess, AssetBundle bundle) {
					if (isSuccess) {
						DownloadFinished ();
						bundle = null;
					} else {
						DownloadFinished ();
					}
				});
			} else {
				isDownloading = false;
			}
			while (isDownloading) {
				yield return null;
			}
		}

		for (int i = 0; i < downloads.bgms.Length; ++i) {
			isDownloading = true;
			if (StringUtil.isNotNullOrNotEmpty (downloads.bgms [i].file_name)) {
				cachingLoadAssetBundle.LoadAssetBundle ("https://game.example/assets/bgm/" + downloads.bgms [i].file_name, downloads.bgms [i].file_name, 1, delegate(bool isSuccess, AssetBundle bundle) {
					if (isSuccess) {
						DownloadFinished ();
						bundle = null;
					} else {
						DownloadFinished ();
					}
				});
			} else {
				isDownloading = false;
			}
			while (isDownloading) {
				yield return null;
			}
		}

		if (downloads.event_master_ids != null) {
			for (int i = 0; i < downloads.event_master_ids.Length; ++i) {
				isDownloading = true;
				// イベントの背景
				if (StringUtil.isNotNullOrNotEmpty (downloads.event_master_ids [i].event_master_id)) {
					string fileName = downloads.event_master_ids [i].event_master_id;
					// The event_master_id serves as both the file name and the key for the
					// background URL helper.
					string url = cachingLoadAssetBundle.GetEventTalkBgUrl (fileName, downloads.event_master_ids [i].event_master_id) + fileName;
					cachingLoadAssetBundle.LoadAssetBundle (url, fileName, 4, delegate(bool isSuccess, AssetBundle bundle) {
						if (isSuccess) {
							DownloadFinished ();
							bundle = null;
						} else {
							DownloadFinished ();
						}
					});
				} else {
					isDownloading = false;
				}
				while (isDownloading) {
					yield return null;
				}
			}
		}

		// Repeats the counting-pass condition so event data is fetched only when it was counted.
		if (EventManager.Instance.IsOpen () && downloads.open_event_datas != null) {
			for (int i = 0; i < downloads.open_event_datas.Length; ++i) {
				isDownloading = true;


				// イベントデータ
				if (StringUtil.isNotNullOrNotEmpty (downloads.open_event_datas [i].file_name)) {
					string fileName = downloads.open_event_datas [i].file_name;
					int version = int.Parse (downloads.open_event_datas [i].version);

					string url = cachingLoadAssetBundle.GetOpenEventDataUrl (EventManager.Instance.OpenEventData.event_master_id) + fileName;
					cachingLoadAssetBundle.LoadAssetBundle (url, fileName, version, delegate(bool isSuccess, AssetBundle bundle) {
						if (isSuccess) {
							DownloadFinished ();
							bundle = null;
							// The bundle version is recorded only after a successful load, so a
							// failed item leaves the stored version unchanged.
							AssetBundleManager.SetCurrentVersion (fileName, version);
						} else {
							DownloadFinished ();
						}
					});
				} else {
					isDownloading = false;
				}
				while (isDownloading) {
					yield return null;
				}
			}
		}


	}

	/// <summary>
	/// Called once per counted item, whether it loaded or failed. It releases the coroutine's wait
	/// and flags completion when the pending count reaches zero.
	/// </summary>
	void DownloadFinished ()
	{
		isDownloading = false;
		needAssetBundleCount--;
		if (needAssetBundleCount <= 0) {
			hasFinishedDownload = true;
		}
	}

}
