/*
 * Ends the tutorial from the level-up popup: it shows loading, opens the socket, then fetches
 * event data. On success it records any running event's open period, starts its finish-time
 * countdown if the event is open, and loads LoginBonus; a failed fetch shows the network error
 * dialog.
 */
using UnityEngine;

public class FirstLevelUpPopupController : MonoBehaviour {

	public void OnClickTutorialAllFinish () {
		LoadingManager.Instance.ViewLoadingProcess ();

		SocketIOManager.instance.initSocket ();

		// ※チュートリアル終了画面
		Api.EventAPI tEvent = gameObject.AddComponent<Api.EventAPI> ();
		tEvent.GetEvent ((isSuccess, isEvent) => {
			LoadingManager.Instance.HiddenLoadingProcess ();
			if (isSuccess) {
				if (isEvent) {
					EventManager.Instance.isSetData = true;
					// イベント開始時、終了時間をセットする
					EventManager.Instance.SetOpenEventData ();

					if (EventManager.Instance.IsOpen ()) {
						StartCoroutine (EventManager.Instance.EventFinishTimeCulcurate ());
					}
				} else {
					DebugUtil.Log ("イベントやってないよ");
				}

				AppUtil.LoadLevel("LoginBonus");
			} else {
				PopupManager.instance.ShowNetWorkErrDialog ();
			}
		});
	}
}
