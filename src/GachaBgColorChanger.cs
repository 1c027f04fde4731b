/*
 * Recolors the gacha background and switches sample playback as the horizontal snap scroll changes
 * page. SwitchOn applies the current page once with isSwitchOn false, so only the colors change,
 * then turns on polling in Update, which calls BranchGacha whenever the index changes. Only pages
 * 0 and 1 are handled, and only when MaxScrollPosition is above 1: page 1 uses the normal colors
 * and sample, and page 0 uses event or limited colors and samples. The three controllers are
 * looked up once in Awake, and any that are missing or inactive are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaBgColorChanger : MonoBehaviour {

    public ScrollSnapSelector2 ScrollSnap;
    public int MaxScrollPosition;
    public int ScrollPosition;

    public Image[] Bases;
    public Image[] Diamonds;

    public Color EventColorPatern;
    public Color EventColorPatern2;
    public Color NormalColorPatern;
    public Color NormalColorPatern2;
    public Color LimitedColorPatern;
    public Color LimitedColorPatern2;

    private bool isSwitchOn = false;

    private EventGachaController EventGachaCtl;
    private GachaController GachaCtl;
    private LimitedGachaController LimitedGachaCtl;

    void Awake()
    {
        // FindObjectOfType returns only active objects, so a controller inactive at Awake stays
        // null for this component's lifetime.
        if (FindObjectOfType<EventGachaController>() != null)
            EventGachaCtl = FindObjectOfType<EventGachaController>();
        if (FindObjectOfType<GachaController>() != null)
            GachaCtl = FindObjectOfType<GachaController>();
        if (FindObjectOfType<LimitedGachaController>() != null)
            LimitedGachaCtl = FindObjectOfType<LimitedGachaController>();
    }

    public void SwitchOn()
    {
        // Cleared so the BranchGacha call below only sets colors and starts or stops no sample.
        isSwitchOn = false;

        MaxScrollPosition = ScrollSnap.GetHorizontalIndexMax();
        ScrollPosition = ScrollSnap.GetHorizontalIndex();
        BranchGacha(ScrollPosition);

        isSwitchOn = true;
    }

    void Update()
    {
        if (isSwitchOn)
        {
            // Polls the snap index every frame; nothing happens until SwitchOn has run.
            if (ScrollPosition != ScrollSnap.GetHorizontalIndex())
            {
                ScrollPosition = ScrollSnap.GetHorizontalIndex();
                BranchGacha(ScrollPosition);
            }
        }
    }

    private void BranchGacha(int scrollPosition)
    {
        // With a maximum of 1 or less, no page changes colors or samples.
        if (MaxScrollPosition > 1)
        {
            if (scrollPosition.Equals(1))
            {
                SetColor(NormalColorPatern, NormalColorPatern2);

                if (isSwitchOn)
                {
                    if (EventGachaCtl != null && EventGachaCtl.gameObject.activeSelf)
                        EventGachaCtl.StopSamplePlaying();
                    if (LimitedGachaCtl != null && LimitedGachaCtl.gameObject.activeSelf)
                        LimitedGachaCtl.StopSamplePlaying();
                    if (GachaCtl != null && GachaCtl.gameObject.activeSelf)
                        GachaCtl.OnClickSample();
                }
            }
            else if (scrollPosition.Equals(0))
            {
                // Page 0 takes the event colors while an event is open and the limited colors
                // otherwise.
                if (EventManager.Instance.IsOpen())
                {
                    SetColor(EventColorPatern, EventColorPatern2);
                }
                else
                {
                    SetColor(LimitedColorPatern, LimitedColorPatern2);
                }

                if (isSwitchOn)
                {
                    if (EventGachaCtl != null && EventGachaCtl.gameObject.activeSelf)
                        EventGachaCtl.OnClickSample();
                    if (LimitedGachaCtl != null && LimitedGachaCtl.gameObject.activeSelf)
                        LimitedGachaCtl.OnClickSample();
                    if (GachaCtl != null && GachaCtl.gameObject.activeSelf)
                        GachaCtl.StopSamplePlaying();
                }
            }
        }
    }

    private void SetColor(Color baseColor, Color diamondColor)
    {
        // Every base image gets the first color and every diamond image the second.
        for (int i = 0; i < Bases.Length; i++)
        {
            Bases[i].color = baseColor;
        }

        for (int i = 0; i < Diamonds.Length; i++)
        {
            Diamonds[i].color = diamondColor;
        }
    }
}
