/*
 * Drives the level-up popup. Each time it is enabled, it shows or hides the item-get panel
 * according to the static isGetLevelUpTalk flag, shows the new affection level next to the level
 * saved in PlayerPrefs, saves the new level and plays the level-up sound. The close and gift
 * handlers hide the popup and clear EventHeaderController's isLevelUp flag when that controller
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class LevelUpController : MonoBehaviour {

    /// <summary>
    /// A "1" makes the next OnEnable show the item-get panel and refresh badges. OnEnable resets it
    /// to "0" in both cases.
    /// </summary>
    public static string isGetLevelUpTalk = "0";

	public Text LvLargeText;
	public Text LvSmallText;
	
	public Button CloseBtn;

	public GameObject FirstLevelUpPopup;

	private Api.TUserAPI tUser;
	private Api.UserStatusAPI UserStatusAPI;
	
	void OnEnable()
	{
        if (!Me.instance.isFinishTutorial())
        {
            LoadingManager.Instance.HiddenLoadingProcess();
        }

	    if (isGetLevelUpTalk.Equals("1"))
	    {
            isGetLevelUpTalk = "0";
            this.transform.FindChild("Bg/ItemGet").gameObject.SetActive(true);
	        UserStatusManager.instance.setBadges();
	    }
	    else
	    {
	        isGetLevelUpTalk = "0";
            this.transform.FindChild("Bg/ItemGet").gameObject.SetActive(false);
	    }



		LvLargeText.text = Chara.instance.getLoversLevel ();
        // The stored key holds the level shown last time, so the text reads previous → current. On
        // first use the left side is PlayerPrefs' empty default.
        LvSmallText.text = PlayerPrefs.GetString("before_levelup_lovers_point") + " → " + Chara.instance.getLoversLevel();
	    PlayerPrefs.SetString("before_levelup_lovers_point", Chara.instance.getLoversLevel());
	    SoundEffectPlayer.Instance.PlayLevelUp();
	}

	public void OnClickClose(){

        CommonMenuPopupAdapter.instance.HideLevelUpPopup();

        if (EventHeaderController.Instance != null)
        {
            EventHeaderController.Instance.isLevelUp = false;
        }

	}

	public void AddClickEvent(){
		
		// Adds to the button's existing listeners rather than replacing them, so each call adds
		// another handler.
		CloseBtn.onClick.AddListener (() => { 
            CommonMenuPopupAdapter.instance.ShowFirstLevelUpPopup();
            SoundEffectPlayer.Instance.PlayPopupOpen();
		});
		
	}

    public void OnClickTutorialAllFinish()
    {
        // チュートリアルが完了状態のステータスにしたら、メニューを表示
        SocketIOManager.instance.initSocket();
        EventManager.Instance.Init();
        AppUtil.LoadLevel("Mypage");
    }

    public void OnClickShowGiftPopup()
    {
        CommonMenuPopupAdapter.instance.HideLevelUpPopup();

        if (CommonPopupManager.instance != null)
        {
            CommonPopupManager.instance.viewGiftPopup();
        }

        if (EventHeaderController.Instance != null)
        {
            EventHeaderController.Instance.isLevelUp = false;
        }
    }
}
