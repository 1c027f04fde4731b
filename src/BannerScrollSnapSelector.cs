/*
 * Turns a ScrollRect into a paged carousel that eases toward a snap target and advances one
 * horizontal page every few seconds. SetHorizontalPages sets the page count and the normalized
 * step between pages, so it needs to run before snapping. While nothing is being dragged, Update
 * lerps normalizedPosition toward targetPosition, and a timer calls autoScroll to move to the next
 * page, wrapping back to the first. A drag pauses both, and on release the nearest page becomes
 * the new target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BannerScrollSnapSelector : ScrollRect
{
    public int horizontalPages = 4;
    public int verticalPages = 1;
    public int hIndex;
    public int vIndex;

    private float changeBannerTime = 3;
    public float smooth = 10f;

    public GameObject[] positionButtons;
    public void SetHorizontalPages(int horizontalPages_)
    {
      horizontalPages = horizontalPages_;
      // Normalized distance between adjacent pages: with 4 pages it is 1/3, so page 2 sits at
      // 0.667. A single page gives 0 because there is nothing to scroll.
      hPerPage = horizontalPages > 1 ? 1f / (horizontalPages - 1) : 0f;
      vPerPage =  1f / ( verticalPages - 1 );
      targetPosition= GetSnapPosition();
    }
    float nowChangeBannerTime;

    private Vector2 targetPosition;
    private float hPerPage, vPerPage;
    private bool dragging;

    public bool forcePositionUpdate;
    private void Awake()
    {
    }
    void Start()
    {

    }

    void Update()
    {
        if(!dragging &&  normalizedPosition != targetPosition)
        {
            normalizedPosition = Vector2.Lerp(normalizedPosition, targetPosition, smooth * Time.deltaTime);

            // The lerp only approaches the target, so once it is within 0.009 it snaps exactly,
            // and the inequality check then stops further lerping.
            if(Vector2.Distance(normalizedPosition, targetPosition) < 0.009f) 
            {
                normalizedPosition = targetPosition;
            }
        }

        if(forcePositionUpdate)
        {
            forcePositionUpdate = false;
            targetPosition = GetSnapPosition();
        }

        if (!dragging)
        {
            // The timer is not reset when a drag starts, so time built up before the drag carries
            // over after release.
            nowChangeBannerTime += Time.deltaTime;
            if (nowChangeBannerTime > changeBannerTime)
            {
                nowChangeBannerTime = 0;
                 autoScroll();
            }
        }
    }

    private void autoScroll()
    {
      Debug.Log("hIndex :: "+hIndex+"");
        if (hIndex < horizontalPages - 1)
        {
            hIndex += 1;
        }
        else
        {
            hIndex = 0;
        }
        UpdateAutoIndex(hIndex);
        targetPosition =  GetSnapPosition();
        dragging = false;
    }
    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        dragging = true;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        UpdateIndex();
        targetPosition = GetSnapPosition();
        dragging = false;
    }

    private void UpdateAutoIndex(int xPage)
    {
      if(horizontal && horizontalPages > 0)
      {
        hIndex =xPage;
        Debug.Log("xPage :: "+xPage+"");
      }
    }

    private void UpdateIndex()
    {
        int xPage = -1, yPage = -1;

        if(horizontal && horizontalPages > 0)
        {
            // Rounds to the nearest page: at x 0.6 with a step of 1/3, the value 1.8 rounds to
            // page 2, which is then clamped into the valid range.
            xPage = Mathf.RoundToInt(normalizedPosition.x / hPerPage);
            xPage = Mathf.Clamp(xPage, 0, horizontalPages - 1);
            hIndex = xPage;
            Debug.Log("xPage :: "+xPage+"");
        }

        if(vertical && verticalPages > 0)
        {
            yPage = Mathf.RoundToInt(normalizedPosition.y / vPerPage);
            yPage = Mathf.Clamp(yPage, 0, verticalPages);
            vIndex = yPage;
        }
    }

    private Vector2 GetSnapPosition()
    {       
        return new Vector2(
            horizontal && horizontalPages > 0 ? hIndex * hPerPage : normalizedPosition.x,
            vertical && verticalPages > 0 ? vIndex * vPerPage : normalizedPosition.y
            );
    }
}
