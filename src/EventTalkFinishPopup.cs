/*
 * Event-talk finish popup: when enabled it fetches the open event's banner, and its buttons close
 * it, restart free talk, or go to the gacha.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventTalkFinishPopup : MonoBehaviour
{
	public Image Banner;

	Api.ResRequest resRequest;

	void OnEnable()
	{
		if (EventManager.Instance.IsOpen ()) {
			// The request component is added once and reused on later enables.
			if (resRequest == null)
				resRequest = gameObject.AddComponent<Api.ResRequest> ();
			resRequest.GetEventTalkPopupBanner (EventManager.Instance.OpenEventData.event_master_id, (bool isSuccess, Sprite sp) => {
				Banner.sprite = sp;
			});
		}
	}

	public void OnClickShowFreeTalk()
	{
		EventPopupController.Instance.HideEventTalkFinishPopup ();

		//他の会話を非表示にしてからトークを再開
		TalkController.Instance.HideAll ();
		TalkController.Instance.ShowFreeTalk ();
	}


	public void OnClickClose()
	{
		EventPopupController.Instance.HideEventTalkFinishPopup ();
	}

	public void OnClickLoadGacha()
	{
		// Offered only when the tutorial progress value parses to 4 or more.
		if(int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
		{
			PopupManager.instance.ShowSelect(string.Empty, "イベント限定のアイテムをGETしよう！\nガチャへ移動しますか？", (isSuccess) =>  
				{
					if(isSuccess)
					{
						// This flag is set before the Mypage scene load begins.
						MypageActiveController.toShowGacha = true;
						AppUtil.LoadLevel("Mypage");
					}
					else
					{
					}
				});
		}
	}
}
