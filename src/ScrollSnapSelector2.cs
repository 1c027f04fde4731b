/*
 * Turns a ScrollRect into a paged view that snaps to evenly spaced pages on each enabled axis and
 * can move to the next page on a timer. Page counts give each axis an index range and a per-page
 * step in normalized space. Every paging method changes hIndex or vIndex and then recomputes
 * targetPosition through GetSnapPosition, and Update eases normalizedPosition toward that target.
 * Dragging pauses both the easing and the timer, and on release the nearest page is worked out
 * from where the drag stopped. Vertical index 0 is the bottom page and counts up toward the top,
 * while horizontal index 0 is the left page.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollSnapSelector2 : ScrollRect
{
	/// <summary>
	/// Seconds since the last automatic or manual page change; Update compares it against
	/// changeBannerTime.
	/// </summary>
	private float nowChangeBannerTime;
	private int hIndex = 0;
	private int vIndex = 0;
	private int hIndexMax = 0;
	private int vIndexMax = 0;
	/// <summary>
	/// Last page counts seen by Update; a difference from horizontalPages or verticalPages triggers
	/// Reload.
	/// </summary>
	private int horizontalPagesSave = 1;
	private int verticalPagesSave = 1;
	public int horizontalPages = 1;
	public int verticalPages = 2;
	/// <summary>
	/// Normalized distance between neighbouring pages, 1/(pages-1); e.g. 3 pages gives 0.5, so the
	/// pages sit at 0, 0.5 and 1. It is zero for a single page.
	/// </summary>
	private float hPerPage;
	private float vPerPage;

	private bool dragging;
    private bool hiddening;
    private bool activing;
	/// <summary>
	/// Normalized position the view eases toward while it is not being dragged.
	/// </summary>
	private Vector2 targetPosition;
    
    /// <summary>
    /// These two fields only drive button visibility in Update; paging and snapping test the
    /// inherited lowercase vertical and horizontal flags of ScrollRect instead.
    /// </summary>
    public bool Vertical;
    public bool Horizontal;
    public float smooth = 20f;
	public float changeBannerTime = 5f;
	public bool AutoScroll = true;

    /// <summary>
    /// Must be assigned whenever Vertical or Horizontal is set, because Update calls SetActive on
    /// both every frame.
    /// </summary>
    public GameObject NextBtn;
    public GameObject PrevBtn;


	public int GetVerticalIndex(){
		return vIndex;
	}
	public int GetVerticalIndexMax(){
		return vIndexMax;
	}
	public void SetVerticalPages(int pageNum){
		verticalPages = pageNum;
	}
	public int GetHorizontalIndex(){
		return hIndex;
	}
	public int GetHorizontalIndexMax(){
		return hIndexMax;
	}
	
    public void SetHorizontalPages(int pageNum){
        horizontalPages = pageNum;
    }

	/// <summary>
	/// Clears the horizontal and vertical flags of the ScrollRect on this GameObject, which stops
	/// user dragging on both axes.
	/// </summary>
	public void NoScroll()
	{
		gameObject.GetComponent<ScrollRect>().horizontal = false;
		gameObject.GetComponent<ScrollRect>().vertical = false;
	}


	/// <summary>
	/// Records the page counts for change detection. It starts at the left-most horizontal page
	/// (index 0) and the top vertical page (index pages-1, normalized y of 1).
	/// </summary>
	private void Awake()
	{

		// horizontal
		horizontalPagesSave = horizontalPages;
		hPerPage = horizontalPages > 1 ? 1f / (horizontalPages - 1) : 0f;
		hIndex=horizontalPages - horizontalPages;
		hIndexMax = horizontalPages;

		// vertical
		verticalPagesSave = verticalPages;
		vPerPage = verticalPages > 1 ? 1f / (verticalPages - 1) : 0f;
		vIndex=verticalPages - 1;
		vIndexMax = verticalPages;


	}
    /// <summary>
    /// Runs after Awake has set the indices and step sizes, so the first target reflects them; the
    /// view then eases there in Update.
    /// </summary>
    private void Start(){
		targetPosition = GetSnapPosition();

		Debug.Log(targetPosition);
    }

	/// <summary>
	/// Recomputes the steps, resets to the left and top pages and retargets. It leaves the saved
	/// counts alone, so Update stores them before calling this.
	/// </summary>
	public void Reload()
	{
		hPerPage = horizontalPages > 1 ? 1f / (horizontalPages - 1) : 0f;
		hIndex=horizontalPages - horizontalPages;
		hIndexMax = horizontalPages;
		
		vPerPage = verticalPages > 1 ? 1f / (verticalPages - 1) : 0f;
		vIndex=verticalPages - 1;
		vIndexMax = verticalPages;
		
		targetPosition = GetSnapPosition();
        
    }

	private void Update()
	{
		if (verticalPagesSave != verticalPages)
		{
			verticalPagesSave = verticalPages;
			Reload();
		}
		

		// If both counts change in the same frame, Reload runs twice with the same result.
		if (horizontalPagesSave != horizontalPages)
		{
			horizontalPagesSave = horizontalPages;
			Reload();
		}
		

		// Each frame covers the fraction smooth*deltaTime of the remaining gap; at 20 and 60 fps
		// that is about a third. Vector2.Lerp clamps that fraction to 1, so a long frame lands
		// exactly on the target.
		if (!dragging && normalizedPosition != targetPosition)
		{
			normalizedPosition = Vector2.Lerp(normalizedPosition, targetPosition, smooth * Time.deltaTime);
			// Ends the ease once the view is within 0.001 of the target, so the exact-equality
			// test above stops further Lerp calls.
			if (Vector2.Distance(normalizedPosition, targetPosition) < 0.001f)
			{
				normalizedPosition = targetPosition;
			}
		}	
		
		// The timer only counts while the user is not dragging. With the default of 5 seconds, the
		// page moves after 5 idle seconds and the count restarts from zero.
		if (!dragging && AutoScroll)
		{
			nowChangeBannerTime += Time.deltaTime;
			if (nowChangeBannerTime > changeBannerTime){
				nowChangeBannerTime = 0f;
				autoScroll();
			}
		}	
        
        // When both Vertical and Horizontal are set, the horizontal block below runs last, and its
        // SetActive calls decide the final state.
        if(Vertical){
            
            if(verticalPages == 1){
                // show nothing
                PrevBtn.SetActive(false);
                NextBtn.SetActive(false);

            }else if(verticalPages == 2){
                // 2
                
                if(vIndex == 0){
                    PrevBtn.SetActive(true);
                    NextBtn.SetActive(false);
                }else{
                    PrevBtn.SetActive(false);
                    NextBtn.SetActive(true);
                }


            }else {
                // 3 or more
                if(vIndex == 0){
                    PrevBtn.SetActive(true);
                    NextBtn.SetActive(false);
                }else if(vIndex != 0 && vIndex != (verticalPages-1)){
                    PrevBtn.SetActive(true);
                    NextBtn.SetActive(true);
                }else{
                    PrevBtn.SetActive(false);
                    NextBtn.SetActive(true);
                }

            }
        
        }




        
        if(Horizontal){
            if(horizontalPages == 1){
                // show nothing
                PrevBtn.SetActive(false);
                NextBtn.SetActive(false);

            }else if(horizontalPages == 2){
                // 2
                
                if(hIndex == 0){
                    PrevBtn.SetActive(false);
                    NextBtn.SetActive(true);
                }else{
                    PrevBtn.SetActive(true);
                    NextBtn.SetActive(false);
                }


            }else {
                // 3 or more
                if(hIndex == 0){
                    PrevBtn.SetActive(false);
                    NextBtn.SetActive(true);
                }else if(hIndex != 0 && hIndex != (horizontalPages-1)){
                    PrevBtn.SetActive(true);
                    NextBtn.SetActive(true);
                }else{
                    PrevBtn.SetActive(true);
                    NextBtn.SetActive(false);
                }

            }
        
        }

	}

	/// <summary>
	/// Sets the same starting indices as Awake and Reload, without recomputing the step sizes.
	/// </summary>
	public void InitScrollPosition()
	{
		hIndex=horizontalPages - horizontalPages;
        vIndex=verticalPages - 1;
		targetPosition = GetSnapPosition();
        
	}
	
    
    /// <summary>
    /// Moves one page toward the bottom. At the bottom (vIndex 0), it steps back up verticalPages-1
    /// times so the banner wraps to the top. With vertical off, it moves right the same way and
    /// wraps to the left.
    /// </summary>
    private void autoScroll()
    {
		// Any vertical index above 0 can still move down, so this takes one step toward the
		// bottom; e.g. with 3 pages, vIndex goes 2, 1, 0 over three ticks.
		if (vertical && vIndex < verticalPages && vIndex > 0){
			NextPage();
		}else if (vertical && vIndex < (verticalPages-1) && vIndex >= 0){
			for (int i=0; i < verticalPages-1; ++i){
				PrevPage();	
			}
		}else if (horizontal && hIndex < (horizontalPages-1)){
			NextPage();
		}else if (horizontal){
			for (int i=0; i < horizontalPages-1; ++i){
				PrevPage();
			}
		}
		dragging = false;
    }


    /// <summary>
    /// Freezes the easing and the timer for the whole drag, and restarts the timer count.
    /// </summary>
    public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
		dragging = true;
		nowChangeBannerTime = 0f;
	}
	
    /// <summary>
    /// Order matters here. The index is read from where the drag left normalizedPosition before the
    /// new target is built from it. Clearing dragging afterwards lets Update start easing toward
    /// that page.
    /// </summary>
    public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);
		UpdateIndex();
		targetPosition = GetSnapPosition();
		dragging = false;
		nowChangeBannerTime = 0f;
	}
	
    /// <summary>
    /// Writes the same page number into the index of each enabled axis without retargeting, so the
    /// view only moves after GetSnapPosition is called.
    /// </summary>
    private void UpdateAutoIndex(int Page)
	{
		if (horizontal && horizontalPages > 0){
			hIndex = Page;
			Debug.Log("xPage :: " + Page);
		}
			
		if (vertical && verticalPages > 0){
			vIndex = Page;
			Debug.Log("yPage :: " + Page);
		}
			
    }

    /// <summary>
    /// Picks the nearest page by dividing the normalized coordinate by the page step and rounding;
    /// e.g. with 3 pages (step 0.5), x = 0.7 gives 1.4, which rounds to page 1. Clamping keeps
    /// overscroll results inside 0..pages-1.
    /// </summary>
    private void UpdateIndex()
	{
		int xPage = -1;
		int yPage = -1;
		if (horizontal && horizontalPages > 0){
			xPage = Mathf.RoundToInt(normalizedPosition.x / hPerPage);
			xPage = Mathf.Clamp(xPage, 0, horizontalPages - 1);
			hIndex = xPage;
		}
			
		if (vertical && verticalPages > 0){
			yPage = Mathf.RoundToInt(normalizedPosition.y / vPerPage);
			yPage = Mathf.Clamp(yPage, 0, verticalPages - 1);
			vIndex = yPage;
		}
			
    }
    
    /// <summary>
    /// Maps each index to index times step; e.g. vIndex 1 of 3 gives y = 0.5. A disabled axis keeps
    /// its current coordinate, so snapping never moves it.
    /// </summary>
    private Vector2 GetSnapPosition()
	{
		return new Vector2(horizontal && horizontalPages > 0 ? hIndex * hPerPage : normalizedPosition.x,vertical && verticalPages > 0 ? vIndex * vPerPage : normalizedPosition.y);
	}

	/// <summary>
	/// Moves the vertical index toward 0 (the bottom) and the horizontal index toward the last
	/// page. Each step also restarts the timer count, so the new page stays for a full interval.
	/// </summary>
	public void NextPage()
	{
		if (vertical && vIndex < verticalPages && vIndex > 0){
			vIndex --;
			targetPosition = GetSnapPosition();
			nowChangeBannerTime = 0f;
        }
		if (horizontal && hIndex < (horizontalPages-1) && hIndex >= 0){
			hIndex ++;
			targetPosition = GetSnapPosition();
			nowChangeBannerTime = 0f;
            Debug.Log("hIndex : " + hIndex);
		}			
    }
    
    /// <summary>
    /// Does the reverse of NextPage: vIndex rises toward the top page and hIndex falls toward 0.
    /// Each axis is bounded, so a call made at the end of an axis leaves that axis unchanged.
    /// </summary>
    public void PrevPage()
	{
		if (vertical && vIndex < (verticalPages-1) && vIndex >= 0){
			vIndex ++;
			targetPosition = GetSnapPosition();
			nowChangeBannerTime = 0f;
        }
		if (horizontal && hIndex < (horizontalPages) && hIndex > 0){
			hIndex --;
			targetPosition = GetSnapPosition();
			nowChangeBannerTime = 0f;
            Debug.Log(targetPosition);
            Debug.Log("hIndex : " + hIndex);
		}			
    }

}
