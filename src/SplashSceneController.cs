/*
 * Runs app startup: it checks network reachability, then fetches the user record by uuid through
 * the TUserAPI added in Awake. On success it waits, plays a voice and loads the next scene; a
 * failed check or fetch shows the network error dialog instead.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using Api;

public class SplashSceneController : MonoBehaviour {

	// ユーザー情報
	private TUserAPI tUser;
	
	/// <summary>
	/// スレッド開始前
	/// </summary>
    void Awake()
	{
		this.tUser = gameObject.AddComponent<TUserAPI>();
	}

	// Use this for initialization
	void Start ()
	{
		// ネットワーク処理
		if (!AppUtil.InternetReachability())
		{
			PopupManager.instance.ShowNetWorkErrDialog();
			return;
		}
		
		// 登録処理ユーザー登録・設定
		this.tUser.UserGet(Me.instance.getUuId(), (isSuccess) => {
			if(isSuccess)
			{
				CompAppStartUp();
			}
			else
			{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
		});
	}

	/// <summary>
	/// アプリ起動完了時中処理を開始
	/// </summary>
	public void CompAppStartUp()
	{
		StartCoroutine( LoadAsyncScene() );
	}

    IEnumerator LoadAsyncScene()
    {
        yield return new WaitForSeconds(0.1f);

        VoicePool.Instance.PlayCompanyVoice();

		yield return new WaitForSeconds(2f);
		
		// Only the presence of this PlayerPrefs key is checked, not its value: with the key Top
		// loads, and without it the Movie scene loads.
		if (PlayerPrefs.HasKey("has_not_first_access"))
		{
			AppUtil.LoadLevel("Top");
		}
        else
        {
			//初回はムービー
			AppUtil.LoadLevel("Movie");
        }
    }
}
