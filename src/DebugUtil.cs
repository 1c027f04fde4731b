/*
 * Debug buttons that wipe local data (the asset bundle cache, PlayerPrefs and the chat log table)
 * and confirm it through PopupManager alerts, plus a colored log helper.
 */
using UnityEngine;

public class DebugUtil : MonoBehaviour {

	/// <summary>
	/// Once OK is pressed on the alert, the singletons are destroyed before the Splash scene loads,
	/// so the app starts again from scratch.
	/// </summary>
	public void OnClickAllClear(){
		Caching.CleanCache();
		PlayerPrefs.DeleteAll();//一応
		bool b = SocketIOManager.instance.DatabaseHelper.DeleteDB ();
		
		PopupManager.instance.ShowAlert("キャッシュクリア完了", "ユーザーを消しちゃったよ〜\nスプラッシュに戻るよ", "OK", delegate(bool isSuccess) {
			PopupManager.instance.DestroySingletonObjects();
			AppUtil.LoadLevel("Splash");
		});
	}

	public void OnClickBandleCacheClear(){
		bool b = SocketIOManager.instance.DatabaseHelper.DeleteDB ();
		Caching.CleanCache();
		
		PopupManager.instance.ShowAlert("キャッシュクリア完了", "アセットバンドルキャッシュを\n消しちゃったよ〜", "OK", delegate(bool isSuccess) {
		});
	}

	/// <summary>
	/// Title and body are joined without a separator and wrapped in a yellow rich-text tag.
	/// </summary>
	public static void Log(string title, string body){
		Debug.Log ("<color=yellow>" + title + body  + "</color>");
	}

	public static void Log(string body){
	}
}
