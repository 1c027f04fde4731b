/*
 * Shows the selected character's lovers level, a progress gauge and the remaining event gem count
 * in a header while an event is open, and lets its buttons respond only once the tutorial progress
 * value is at least 4. Awake registers the first instance and, if the event is open, caches the
 * character id, lovers point and gem string, draws every part and sets isInit. From then on Update
 * compares the cached values with the live ones each frame and redraws only what differs. A level
 * change after the first draw starts StartLevelUp, which may refresh character data through the
 * attached CharaAPI before showing the level-up popup.
 */
using UnityEngine;
using System.Collections;
using Api;


public class EventGemHeaderController : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to run Awake; any later instance leaves it alone and skips
    /// Init, so it never draws or updates.
    /// </summary>
    public static EventGemHeaderController Instance;
    public GameObject LevelUpPopup;
    public UnityEngine.UI.Button LoversLvBtn;
    public UnityEngine.UI.Button EventGemBtn;
    public UnityEngine.UI.Button EventInfoBtn;
    public UnityEngine.UI.Image LvBg;
    public UnityEngine.UI.Text Lv;
    public UnityEngine.UI.Text Gem;
    public UnityEngine.UI.Image Gauge;
    public Sprite[] LvBgImage;
    /// <summary>
    /// False until the first SetLv draw, so that draw only records the level and opens no popup;
    /// Update clears it on a character switch for the same reason.
    /// </summary>
    public bool SettedLv;
    bool isInit;
    /// <summary>
    /// Snapshots taken by InitValue (and SetEventGem for the gem) that Update checks against live
    /// data to decide what to redraw.
    /// </summary>
    string _CharaId, _LoversPoint, _EventGem;

    public bool isLevelUp;

    CharaAPI CharaData;

    #region initialize
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
    }

    // Use this for initialization
    void Start()
    {
        EnabledBtnByIsTutorial();
    }

    void Init()
    {
        // Init runs only from Awake, so if the event is closed at that moment isInit stays false
        // and Update never redraws this header.
        if (EventManager.Instance.IsOpen())
        {
            if (CharaData == null)
            {
                CharaData = this.gameObject.AddComponent<CharaAPI>();
            }
            InitValue();
            SetLvBgImage();
            SetLv();
            SetGauge();
            SetEventGem();

            isInit = true;
        }
    }

    void InitValue()
    {
        _CharaId = Me.instance.getCharaId();
        _LoversPoint = Chara.instance.getLoversPoint();
        _EventGem = EventManager.Instance.OpenEventData.event_gem;//残り石Update用
    }
    #endregion

    void Update()
    {
        if (isInit && EventManager.Instance.IsOpen())
        {
            // On a character switch the background and gauge are redrawn, the snapshots retaken,
            // and the level redrawn with SettedLv cleared so no level-up popup follows.
            if (!_CharaId.Equals(Me.instance.getCharaId()))
            {
                SetLvBgImage();
                SetGauge();
                InitValue();
                SettedLv = false;
                SetLv();
            }
            if (!Lv.text.Equals(Chara.instance.getLoversLevel()))
            {
                SetLv();
            }
            if (!_LoversPoint.Equals(Chara.instance.getLoversPoint()))
            {
                SetGauge();
            }
            if (!_EventGem.Equals(EventManager.Instance.OpenEventData.event_gem))
            {
                SetEventGem();
            }
        }
    }

    #region Event触り方
    void EnabledBtnByIsTutorial()
    {
        // Both sides are compared as integers; this runs once from Start, so later tutorial
        // progress does not re-enable the buttons here.
        if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
        {
            LoversLvBtn.enabled = true;
            EventGemBtn.enabled = true;
            EventInfoBtn.enabled = true;
        }
        else
        {
            LoversLvBtn.enabled = false;
            EventGemBtn.enabled = false;
            EventInfoBtn.enabled = false;
        }
    }
    #endregion

    #region Event見た目
    void SetLvBgImage()
    {
        // A tutorial value of "0" and any unknown id both use index 5, while ids 1 to 5 use
        // indices 0 to 4, so LvBgImage needs at least six sprites.
        if (Me.instance.getIsTutoFinish().Equals("0"))
        {
            LvBg.sprite = LvBgImage[5];//None
        }
        else
        {
            switch (int.Parse(Me.instance.getCharaId()))
            {
                case 1:
                    LvBg.sprite = LvBgImage[0];//テト
                    break;
                case 2:
                    LvBg.sprite = LvBgImage[1];//エスカ
                    break;
                case 3:
                    LvBg.sprite = LvBgImage[2];//ラピス
                    break;
                case 4:
                    LvBg.sprite = LvBgImage[3];//アリス
                    break;
                case 5:
                    LvBg.sprite = LvBgImage[4];//エンブレム
                    break;
                default:
                    LvBg.sprite = LvBgImage[5];//None
                    break;
            }
        }
    }

    void SetLv()
    {
        if (Me.instance.getIsTutoFinish().Equals("0"))
        {
            Lv.text = string.Empty;
            return;
        }
        else
        {
            // Character ids start at 1, so id 3 reads Status[2].
            Lv.text = Chara.instance.Status[int.Parse(Me.instance.getCharaId()) - 1].lovers_level;
        }
        if (SettedLv)
        {
            StartCoroutine(StartLevelUp());
        }
        SettedLv = true;
    }

    /// <summary>
    /// おはなしレベルアップを開始
    /// </summary>
    public IEnumerator StartLevelUp()
    {
        isLevelUp = true;
        if(int.Parse(Chara.instance.getLoversLevel()) >= 3 )
        {
            UserStatusManager.instance.ClearBeginnerMisson("7");
        }
        // The callback below clears this local through its closure and the loop further down polls
        // it every frame, so each callback branch must clear it or the loading view stays up.
        bool isDownloading = true;
        LoadingManager.Instance.ViewLoadingProcess();
        if (Chara.instance.IsClearLoveEndCondition())
        {
            CharaData.CharaUpdate(delegate(bool isSuccess)
            {
                if (isSuccess)
                {
                    if (FindObjectOfType<CharaStoryController>() != null)
                    {
                        FindObjectOfType<CharaStoryController>().InitScrollPosition();
                        FindObjectOfType<CharaStoryController>().SetStoryData();
                    }
                    isDownloading = false;
                    UnityEngine.Debug.Log("Chara Update Success!");
                }
                else
                {
                    // On failure the error dialog is shown and the wait below ends.
                    PopupManager.instance.ShowNetWorkErrDialog();
                    isDownloading = false;
                }
            });
        }
        else
        {
            isDownloading = false;
            // With no server update needed, the flag is already clear and the half-second wait is
            // the only delay before the popup.
            yield return new WaitForSeconds(0.5f);
        }
        while (isDownloading)
        {
            yield return null;
        }
        LoadingManager.Instance.HiddenLoadingProcess();
        CommonMenuPopupAdapter.instance.ShowLevelUpPopup();
    }

    void SetGauge()
    {
        if (Me.instance.getIsTutoFinish().Equals("0"))
        {
            Gauge.fillAmount = 0.0f;
        }
        else
        {
            Gauge.fillAmount = CalGaugeAmount();
        }
    }


    float CalGaugeAmount()
    {
        // Fraction of the way from the previous threshold to the next: next 100, past 50 and now
        // 70 give before 50, after 30 and a rate of 1 - 30/50 = 0.4.
        float next = int.Parse(Chara.instance.getNextNecessaryPoint());
        float past = int.Parse(Chara.instance.getPastNecessaryPoint());
        float now = int.Parse(Chara.instance.getLoversPoint());
        float before = next - past;
        float after = next - now;
        float rate = 1.0f - (after / before);
        return rate;
    }

    /// <summary>
    /// イベント石が更新された時に見た目を変更
    /// </summary>
    void SetEventGem()
    {
        // Re-snapshotting here makes Update's gem check settle after one redraw. The count is
        // left-padded to five characters with zeros in a grey rich-text tag, so "42" gets three
        // zeros and five or more characters get none.
        _EventGem = EventManager.Instance.OpenEventData.event_gem;
        int countZero = 5 - _EventGem.Length;
        string _zero = ZeroCountUpReturn(countZero);
        Gem.text = "<color=#666666>" + _zero + "</color>" + _EventGem;
    }
    #endregion

    public void OnClickEventInfoBtn()
    {
        if (FindObjectOfType<EventPopupController>() != null)
        {
            FindObjectOfType<EventPopupController>().ShowEventWebInfoPopup();
        }
    }

    /// <summary>
    /// ゲーム内石販売画面を表示
    /// </summary>
    public void OnClickAddGemBtn()
    {
        CommonPopupManager.instance.viewShopCandyPopup();
    }

    #region Private

    string ZeroCountUpReturn(int cnt)
    {
        string _str = string.Empty;
        // A zero or negative count adds no padding.
        if (cnt <= 0) { return _str; }
        for (int i = 0; i < cnt; i++)
        {
            _str += "0";
        }
        return _str;
    }
    #endregion

}
