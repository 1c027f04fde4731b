/*
 * Keeps the header's affection level, level gauge, free and purchased tickets and coin count in
 * step with the data read from Me.instance and Chara.instance. Awake makes the first instance the
 * shared singleton and runs init, which attaches the API components, caches the current values as
 * strings and draws each element. Update then compares those cached strings with the live values
 * on each frame and calls the matching setter when one differs. After the level has been shown
 * once, each later setLv call starts StartLevelUp, which may refetch character data and then opens
 * the level-up popup. Start asks for products so that a countdown balloon can show for a
 * time-limited one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Api;

public class HeaderController : MonoBehaviour {

	/// <summary>
	/// Set by the first HeaderController to wake. Later instances skip init, so isInit stays false
	/// and their Update does nothing.
	/// </summary>
	public static HeaderController instance;

	public delegate void Action();

	public GameObject LevelUpPopup;

	/// <summary>
	/// Snapshots that Update compares against live values. They are written only by initValue,
	/// which runs in init and when the character switches.
	/// </summary>
	private string _CharaId;
	private string _LoversPoint;
	private string _FreeTicket;
	private string _BuyTicket;
	private string _Coin;

	//愛情度レベル
	public Button LoversLvBtn;
	public Button TicketBtn;
	public Button CoinBtn;
	public Image LvBg;
	public Text Lv;
	public Image Gauge;
	public Button LvPlus;

	//チケット
	public GameObject[] FreeTicket;
	public Text BuyTicket;
	public Button TicketPlus;
	public GameObject NoTicket;

	//コイン
	public Text Coin;
	public Button CoinPlus;


	//キャラごとの背景画像
	public Sprite[] LvBgImage;

	//残り時間
	public GameObject RemainTimeBalloon;
	public Text RemainTime;
	
	/// <summary>
	/// Filled by the GetProducts callback and read by ShowRemainTimeLimitedProduct.
	/// </summary>
	private TProduct[] products;
    private CharaAPI CharaData;
    private TUserAPI tUser;
    private TProductAPI tProductAPI;

    private bool isInit;
    /// <summary>
    /// False until setLv has shown a level once. After that, every setLv call counts as a level-up
    /// and starts StartLevelUp.
    /// </summary>
    public bool SettedLv = false;

	void Awake(){


		if( instance == null ){

			instance = this;
			init();

		}

	}
	
	void Start(){
		GetProducts ();
	    // Runs after Awake has cached the values, so the button states and product request see the
	    // header already drawn.
	    EnabledBtnByIsTutorial();
	}
	
    void init()
    {

        if (CharaData == null)
        {
            this.CharaData = this.gameObject.AddComponent<CharaAPI>();
        }
        if (tUser == null) {
            tUser = gameObject.AddComponent<TUserAPI>();
        }

        if (this.tProductAPI == null)
        {
            this.tProductAPI = this.gameObject.AddComponent<TProductAPI>();
        }

		initValue ();

		setLvBgImage();
		setLv();
		setGauge();
		setFreeTicket();
		setBuyTicket();
		setCoin();

        // Set last, so Update never compares against caches that are still null.
        this.isInit = true;

	}

    public void initValue()
    {
        this._CharaId = Me.instance.getCharaId();
        this._LoversPoint = Chara.instance.getLoversPoint();
        this._FreeTicket = Me.instance.getFreeTicket();
        this._BuyTicket = Me.instance.getBuyTicket();
        this._Coin = Me.instance.getCoin();

    }

	void Update(){

		if (this.isInit) {

			// キャラが切り替わったとき、キャラクター情報を再表示する
			if (!_CharaId.Equals(Me.instance.getCharaId())) {
				setLvBgImage ();
                setGauge ();
                initValue();
                // Cleared before setLv so that the new character's level is only displayed and
                // does not start the level-up sequence.
                this.SettedLv = false;
                setLv ();
			}

			//愛情度レベルの変化をチェック
			if (!Lv.text.Equals(Chara.instance.getLoversLevel())) {
                setLv();
			}
		
			//愛情度（ゲージ）の変化をチェック
			if (!_LoversPoint.Equals(Chara.instance.getLoversPoint())) {
				setGauge ();
			}

			//フリーチケットの変化をチェック
			if (!_FreeTicket.Equals (Me.instance.getFreeTicket())) {
				setFreeTicket ();
			}

			//購入チケットの変化をチェック
			if (!_BuyTicket.Equals (Me.instance.getBuyTicket())) {
				setBuyTicket ();
			}

			//コインの変化をチェック
			if (!_Coin.Equals (Me.instance.getCoin())) {
				setCoin ();
			}

		}

	}
	
	void EnabledBtnByIsTutorial()
	{
	    // The three header buttons are usable only once the tutorial is finished.
	    if (Me.instance.isFinishTutorial())
	    {
	        LoversLvBtn.enabled = true;
	        TicketBtn.enabled = true;
	        CoinBtn.enabled = true;
	    }
	    else
	    {
            LoversLvBtn.enabled = false;
            TicketBtn.enabled = false;
            CoinBtn.enabled = false;
	    }
	}

	void setLvBgImage(){

	    // While getIsTutoFinish returns "0", the sixth sprite is used whatever the character is.
	    if (Me.instance.getIsTutoFinish().Equals("0"))
	    {
	        LvBg.sprite = LvBgImage[5];
            return;
	    }

		// Character ids 1 to 5 pick sprites 0 to 4, and any other number picks index 5; for
		// example, id "3" shows LvBgImage[2]. int.Parse throws if the id is not numeric.
		switch (int.Parse (Me.instance.getCharaId ())) {
		case 1:
			LvBg.sprite = LvBgImage [0];
			break;
		case 2:
			LvBg.sprite = LvBgImage [1];
			break;
		case 3:
			LvBg.sprite = LvBgImage [2];
			break;
		case 4:
			LvBg.sprite = LvBgImage [3];
			break;
		case 5:
			LvBg.sprite = LvBgImage [4];
			break;
		default:
			LvBg.sprite = LvBgImage [5];
			break;
		}

	}

	void setLv(){

	    if (Me.instance.getIsTutoFinish().Equals("0"))
	    {
            Lv.text = String.Empty;
            return;
	    }

		// Status is indexed by character id minus one, so id "2" reads Status[1].
		Lv.text = Chara.instance.Status [int.Parse (Me.instance.getCharaId ()) - 1].lovers_level;
        
        // The first call only displays the level; every later call is treated as a level-up.
        if (this.SettedLv) {
	        this.StartCoroutine(this.StartLevelUp());
	    }

	    this.SettedLv = true;

	}
	
	public IEnumerator StartLevelUp()
	{
	    // Reaching level 3 or higher clears beginner mission "7" before the popup appears.
	    if (int.Parse (Chara.instance.getLoversLevel ()) >= 3)
	    {
	        UserStatusManager.instance.ClearBeginnerMisson ("7");
	    }

		// Stays true until the refetch callback ends. The wait loop below keeps the loading
		// overlay up until then.
		bool isDownloading = true;
        LoadingManager.Instance.ViewLoadingProcess();
        // Chara data is refetched only when the love-end condition holds. If the update fails, the
        // error dialog is shown and the sequence continues.
        if (Chara.instance.IsClearLoveEndCondition())
        {
            this.CharaData.CharaUpdate((bool isSuccess) => {

                if (isSuccess)
                {
                    // If a story screen is present, it is reset and reloaded with the refreshed
                    // character data.
                    if (FindObjectOfType<CharaStoryController>() != null)
                    {
                        FindObjectOfType<CharaStoryController>().InitScrollPosition();
                        FindObjectOfType<CharaStoryController>().SetStoryData();
                    }

                    isDownloading = false;
                    Debug.Log("Chara Update Success!");
                }
                else
                {
                    PopupManager.instance.ShowNetWorkErrDialog();
                    isDownloading = false;
                }
            });
        }
        else
        {
            isDownloading = false;
            // When no refetch is needed, a half-second pause keeps the loading overlay visible
            // briefly before the popup opens.
            yield return new WaitForSeconds(0.5f);
        }

        while (isDownloading)
        {
            yield return null;
        }

        LoadingManager.Instance.HiddenLoadingProcess();

        // レベルアッププレファブを表示
        CommonMenuPopupAdapter.instance.ShowLevelUpPopup();

	}
	
	/// <summary>
	/// Waits until LevelUpPopup is active, then reports tutorial completion with the previous
	/// character id and "4". On success, the popup's close button gets the extra listener that
	/// opens the first-level-up popup. On failure, the popup goes straight to
	/// OnClickTutorialAllFinish.
	/// </summary>
	public IEnumerator FinishTutorial()
	{
	    LoadingManager.Instance.ViewLoadingProcess();

        while (!this.LevelUpPopup.activeSelf)
        {
            yield return null;
        }

	    this.tUser = gameObject.AddComponent<TUserAPI>();
	    this.tUser.TutoFinish(Me.instance.getPreCharaId(), "4", (bool isUserUpdateSuccess) =>
	    {
	        LoadingManager.Instance.HiddenLoadingProcess();
	        
	        if (isUserUpdateSuccess)
	        {
                this.LevelUpPopup.GetComponent<LevelUpController>().AddClickEvent();
	        }
	        else
	        {
	            this.LevelUpPopup.GetComponent<LevelUpController>().OnClickTutorialAllFinish();
	        }

	    });
	}

	
	void setGauge(){

	    if (Me.instance.getIsTutoFinish().Equals("0"))
	    {
            Gauge.fillAmount = 0;
            return;
	    }

		// The fill is set at once; gaugeAnimation is the stepped alternative.
		Gauge.fillAmount = calGaugeAmount ();
	}
	
	/// <summary>
	/// Raises the fill by 0.02 every 0.01 seconds and tints it red until it reaches calGaugeAmount,
	/// then restores the original color. The last step can overshoot the target by up to 0.02.
	/// </summary>
	IEnumerator gaugeAnimation(){
		Color gaugeColor = Gauge.color;
		while (Gauge.fillAmount < calGaugeAmount ()) {
			Gauge.fillAmount = Gauge.fillAmount + 0.02f;
			Gauge.color = new Color(1f, 0f, 0f, 1f);
			yield return new WaitForSeconds (0.01f);
		}
		Gauge.color = gaugeColor;
	}

	void setFreeTicket(){
		// Slots are lit from the end of the array: 1 ticket lights only FreeTicket[2], and 2
		// tickets light [1] and [2]. A count of 0 shows NoTicket. Counts above 3 leave the icons
		// unchanged.
		switch (int.Parse (Me.instance.getFreeTicket ())) {
		case 0:
			FreeTicket [0].SetActive (false);
			FreeTicket [1].SetActive (false);
			FreeTicket [2].SetActive (false);
			NoTicket.SetActive(true);
			break;
		case 1:
			FreeTicket [0].SetActive (false);
			FreeTicket [1].SetActive (false);
			FreeTicket [2].SetActive (true);
			NoTicket.SetActive(false);
			break;
		case 2:
			FreeTicket [0].SetActive (false);
			FreeTicket [1].SetActive (true);
			FreeTicket [2].SetActive (true);
			NoTicket.SetActive(false);
			break;
		case 3:
			FreeTicket [0].SetActive (true);
			FreeTicket [1].SetActive (true);
			FreeTicket [2].SetActive (true);
			NoTicket.SetActive(false);
			break;
		default:
			break;
		}
	}

	void setBuyTicket(){

		// Pads the count to four digits with grey zeros. For example, "12" gives startCount 2 and
		// the text "+" followed by a grey "00" and then "12".
		int startCount = 4 - Me.instance.getBuyTicket ().Length;
		string zeroCount = ZeroCountUpReturn (startCount);
		BuyTicket.text = "+" + "<color=#666666>" + zeroCount + "</color>" + Me.instance.getBuyTicket ();
	}

	void setCoin(){
		
		// Pads the count to six digits in the same way. For example, "350" shows a grey "000"
		// before "350".
		int startCount = 6 - Me.instance.getCoin ().Length;
		string zeroCount = ZeroCountUpReturn (startCount);
		Coin.text = "<color=#666666>" + zeroCount + "</color>" + Me.instance.getCoin ();
	}

	/// <summary>
	/// Returns cnt zeros. For zero or a negative cnt (values already at or over the width) it
	/// returns an empty string, so no padding is shown.
	/// </summary>
	private string ZeroCountUpReturn(int cnt){
		string zero = string.Empty;
		if (cnt <= 0) {
			return zero;
		}

		for (var i = 0; i < cnt; i++) {
			zero = zero + "0";
		}
		return zero;
	}

	/// <summary>
	/// Gives the fraction of the current level already earned. For example, past 100, next 200 and
	/// now 150 give max 100 and more 50, so the result is 1 - 0.5 = 0.5.
	/// </summary>
	float calGaugeAmount(){
		float ans;
		float next = int.Parse (Chara.instance.getNextNecessaryPoint ());
		float past = int.Parse (Chara.instance.getPastNecessaryPoint ());
		float now = int.Parse (Chara.instance.getLoversPoint ());
		float max = next - past;
		float more = next - now;
		float percent = 1 - (more / max);
		ans = percent;
		return ans;
	}

	public void tappedShowShopCoinPopup(){
		CommonPopupManager.instance.viewShopCoinPopup ();
	}

	public void tappedShowShopTicketPopup(){
		CommonPopupManager.instance.viewShopTicketPopup ();
	}

	public void tappedShowShopCandyPopup(){
		CommonPopupManager.instance.viewShopCandyPopup ();

	}

	public void tappedCloseShopPopup(){
		CommonPopupManager.instance.hiddenShopPopup ();

	}


	public void OnClickLoversPlusBtn(){
		if(CommonMenuPopupAdapter.instance != null){
            CommonMenuPopupAdapter.instance.ShowUseCandyPopup();
		}

	}

	public void ToUseCandyFromHeader(){
		if(int.Parse( Me.instance.getCandy()) > 0 ){
		}else{
			//ショップポップアップ
			CommonPopupManager.instance.viewShopCandyPopup ();
		}
	}

	private void GetProducts(){
	    // Products are requested only after the tutorial and only in the "Mypage" scene. A failed
	    // request leaves the balloon as it was.
	    if (Me.instance.isFinishTutorial()) {
		    if (LoadingManager.Instance.IsMatchSceneName("Mypage")){
                this.tProductAPI.RequestAll((bool isSuccess, TProduct[] products_) =>
            {
                if (isSuccess)
                {   
                    this.products = products_;
                    ShowRemainTimeLimitedProduct();
                }
            });
		    }
	    } else {
            RemainTimeBalloon.SetActive(false);
	    }
	}

	private void ShowRemainTimeLimitedProduct ()
	{
		// The first product with a non-empty second_span shows the balloon and starts the timer
		// with that many seconds. Products checked before it hide the balloon, so it ends up
		// hidden only if no product has a span. An empty array leaves it untouched.
		for (int i = 0; i < this.products.Length; i++){
			if(StringUtil.isNotNullOrNotEmpty(this.products[i].second_span)){
				this.RemainTimeBalloon.SetActive(true);
				this.RemainTime.GetComponent<TimerText>().StartTimer(int.Parse(this.products[i].second_span));
				break;
			}else{
				this.RemainTimeBalloon.SetActive(false);
			}
		}
	}
}
