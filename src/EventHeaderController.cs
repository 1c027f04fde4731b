/*
 * Header variant that shows both the character's lovers level and gauge and the open event's own
 * lovers level and gauge. Awake and Update work as in the gem header: values are cached once,
 * compared every frame, and only the changed parts are redrawn. A change in either level after its
 * first draw starts a coroutine. The two coroutines share the isLevelUp and isEventLevelUp flags
 * so that their popups appear one at a time: an event level-up waits while a character level-up is
 * running, and a character level-up waits after loading while an event level-up popup is open.
 * EventLevelUpController clears isEventLevelUp when that popup closes.
 */
using UnityEngine;
using System.Collections;
using Api;


public class EventHeaderController : MonoBehaviour
{
    /// <summary>
    /// Only the first instance to run Awake sets this and runs Init; the event level-up popup
    /// reaches the header through it to clear isEventLevelUp.
    /// </summary>
    public static EventHeaderController Instance;
    public GameObject LevelUpPopup;
    public GameObject EventLevelUpPopup;
    public UnityEngine.UI.Button LoversLvBtn;
    public UnityEngine.UI.Button EventLoversLvBtn;
    public UnityEngine.UI.Button EventInfoBtn;
    public UnityEngine.UI.Image LvBg;
    public UnityEngine.UI.Text Lv;
    public UnityEngine.UI.Text EventLv;
    public UnityEngine.UI.Image Gauge;
    public UnityEngine.UI.Image EventGauge;
    public Sprite[] LvBgImage;
    public bool SettedLv;
    /// <summary>
    /// Like SettedLv but for the event level: the first SetEventLv draw records the level without
    /// starting StartEventLevelUp.
    /// </summary>
    public bool SettedEventLv;
    bool isInit;
    /// <summary>
    /// _EventLoversPoint is the snapshot the event gauge check in Update compares against.
    /// </summary>
    string _CharaId, _LoversPoint, _EventLoversPoint;

    public bool isEventLevelUp;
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
        // Init is called only from Awake, so a header created while the event is closed never
        // initialises or updates.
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
            SetEventLv();
            SetEventGauge();

            isInit = true;
        }
    }

    void InitValue()
    {
        _CharaId = Me.instance.getCharaId();
        _LoversPoint = Chara.instance.getLoversPoint();
        _EventLoversPoint = EventManager.Instance.OpenEventData.event_lovers_point;//イベントおはなしレベルUpdate用
    }
    #endregion

    void Update()
    {
        if (isInit && EventManager.Instance.IsOpen())
        {
            if (!_CharaId.Equals(Me.instance.getCharaId()))
            {
                SetLvBgImage();
                SetGauge();
                InitValue();
                // Clearing SettedLv keeps the new character's level from being shown as a
                // level-up.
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
            // The event level text is compared directly with the server's level string, so any
            // difference, including the first change after a redraw, calls SetEventLv.
            if (!EventLv.text.Equals(EventManager.Instance.OpenEventData.event_lovers_level))
            {
                SetEventLv();
            }
            if (!_EventLoversPoint.Equals(EventManager.Instance.OpenEventData.event_lovers_point))
            {
                SetEventGauge();
            }
        }
    }

    #region Event触り方
    void EnabledBtnByIsTutorial()
    {
        // Integer comparison; it runs once from Start, so buttons disabled here stay disabled for
        // this header's lifetime.
        if (int.Parse(Me.instance.getIsTutoFinish()) >= int.Parse("4"))
        {
            LoversLvBtn.enabled = true;
            EventLoversLvBtn.enabled = true;
            EventInfoBtn.enabled = true;
        }
        else
        {
            LoversLvBtn.enabled = false;
            EventLoversLvBtn.enabled = false;
            EventInfoBtn.enabled = false;
        }
    }
    #endregion

    #region Event見た目
    void SetLvBgImage()
    {
        // Tutorial value "0" or an id outside 1 to 5 selects index 5, so six sprites are required.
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
            // Ids are 1-based: id 2 reads Status[1].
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
        // Cleared by the CharaUpdate callback on success and failure alike, or at once when no
        // update is needed, which ends the polling loop below.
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
                    // If the update fails, the error dialog is shown and the sequence continues.
                    PopupManager.instance.ShowNetWorkErrDialog();
                    isDownloading = false;
                }
            });
        }
        else
        {
            isDownloading = false;
            yield return new WaitForSeconds(0.5f);
        }
        while (isDownloading)
        {
            yield return null;
        }
        LoadingManager.Instance.HiddenLoadingProcess();
        // Waits for any open event level-up popup to be closed before showing the character popup,
        // so the two never appear together.
        while (isEventLevelUp)
        {
            yield return null;
        }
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
        // With next 200, past 100 and now 150, before is 100, after is 50 and the gauge fills to
        // 0.5.
        float next = int.Parse(Chara.instance.getNextNecessaryPoint());
        float past = int.Parse(Chara.instance.getPastNecessaryPoint());
        float now = int.Parse(Chara.instance.getLoversPoint());
        float before = next - past;
        float after = next - now;
        float rate = 1.0f - (after / before);
        return rate;
    }

    void SetEventLv()
    {
        if (Me.instance.getIsTutoFinish().Equals("0"))
        {
            EventLv.text = string.Empty;
            return;
        }
        else
        {
            EventLv.text = EventManager.Instance.OpenEventData.event_lovers_level;
        }
        // Only a redraw after the first starts the event level-up sequence.
        if (SettedEventLv)
        {
            StartCoroutine(StartEventLevelUp());
        }
        SettedEventLv = true;
    }

    /// <summary>
    /// イベントおはなしレベルアップを開始
    /// </summary>
    public IEnumerator StartEventLevelUp()
    {
        // Holds the event popup back until a running character level-up has set isLevelUp false.
        while (isLevelUp)
        {
            yield return null;
        }
        // Set before the popup opens so that StartLevelUp waits until the popup clears it.
        isEventLevelUp = true;
        CommonMenuPopupAdapter.instance.ShowEventLevelUpPopup();
    }

    void SetEventGauge()
    {
        if (Me.instance.getIsTutoFinish().Equals("0"))
        {
            EventGauge.fillAmount = 0.0f;
        }
        else
        {
            EventGauge.fillAmount = CalEventGaugeAmount();
        }
    }

    float CalEventGaugeAmount()
    {
        // Same interpolation as CalGaugeAmount, using the open event's thresholds and event lovers
        // point.
        float next = int.Parse(EventManager.Instance.OpenEventData.next_necessary_point);
        float past = int.Parse(EventManager.Instance.OpenEventData.past_necessary_point);
        float now = int.Parse(EventManager.Instance.OpenEventData.event_lovers_point);
        float before = next - past;
        float after = next - now;
        float rate = 1.0f - (after / before);
        return rate;
    }

    #endregion

    public void OnClickEventInfoBtn()
    {
        if (FindObjectOfType<EventPopupController>() != null)
        {
            FindObjectOfType<EventPopupController>().ShowEventWebInfoPopup();
        }
    }

}
