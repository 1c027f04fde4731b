/*
 * Turns a ScrollRect into a paged scroller whose content snaps to whole pages, and shows or hides
 * Up and Down buttons under Story/ScrollArea by the current vertical page. The vertical page count
 * and the indexes are static, so other code can change verticalPages or call NextPage and
 * PrevPage, and Update picks up a changed count through Reload. A drag pauses snapping; when it
 * ends, UpdateIndex rounds the position to the nearest page and GetSnapPosition turns the index
 * back into a normalized target that Update eases toward each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollEpisodeSnapSelector : ScrollRect
{
    /// <summary>
    /// Amount of pages in horizontal direction.
    /// </summary>
    public int horizontalPages = 1;
		/// <summary>
		/// Static, so every instance shares these indexes. Vertical index 0 is the bottom
		/// (normalized y 0) and verticalPages - 1 is the top.
		/// </summary>
		public static int hIndex;
		public static int vIndex;
		public static int vIndexMax;
	
    /// <summary>
    /// Amount of pages in vertical direction.
    /// </summary>
		public static int verticalPages = 1;

		/// <summary>
		/// Last seen value of the static verticalPages; Update compares against it to notice a
		/// change made elsewhere.
		/// </summary>
		private int verticalPagesSave = 1;
    Vector2 targetPosition;
		
		//画面に１episodeしか存在しない場合Hideする
		bool hiddening = false;
	
	
    /// <summary>
    /// Normalized distance between neighbouring pages, 1 / (pages - 1). For example, 5 pages give
    /// 0.25, so index 2 maps to 0.5; with one page it is 0 and every index maps to 0.
    /// </summary>
    float hPerPage;
    float vPerPage;

    /// <summary>
    /// How fast scroll should snap to target position.
    /// </summary>
    public float smooth = 5;
		
		
		bool activing = false;
		
		
	
    /// <summary>
    /// Makes automaticaly animaion go smoothly.
    /// </summary>
    public bool forcePositionUpdate = true;

    bool dragging;

		// GameObject.Find finds only active objects, so each button is kept once found; a hidden
		// button can then be shown again.
		GameObject upButton, downButton;
		GameObject UpButton{
			get{
				if(upButton == null){
					upButton = GameObject.Find("Story/ScrollArea/Up");
				}
				return upButton;
			}
		}
		GameObject DownButton{
			get{
				if(downButton == null){
					downButton = GameObject.Find("Story/ScrollArea/Down");
				}
				return downButton;
			}
		}


		void Awake(){
				//static で管理
				verticalPagesSave = verticalPages;
        hPerPage = horizontalPages > 1 ? 1f / (horizontalPages - 1) : 0f;
        vPerPage = verticalPages > 1 ? 1f / (verticalPages - 1) : 0f;
        // Starting on the last index opens vertical content at the top page (normalized y 1).
        hIndex = horizontalPages - 1;
        vIndex = verticalPages - 1;
				vIndexMax = verticalPages;
			Debug.Log("vIndex : "+vIndex);
			
			
    }
		

    void Start()
    {
        targetPosition = GetSnapPosition();
        Debug.Log(targetPosition);
    }

    public void Reload()
    {
        hPerPage = horizontalPages > 1 ? 1f / (horizontalPages - 1) : 0f;
        vPerPage = verticalPages > 1 ? 1f / (verticalPages - 1) : 0f;
        hIndex = horizontalPages - 1;
        vIndex = verticalPages - 1;
			vIndexMax = verticalPages;

        targetPosition = GetSnapPosition();
    }

    // Update is called once per frame
    void Update()
    {
			
			// Reload recomputes the spacing and sends the indexes back to the top page.
			if(verticalPagesSave != verticalPages){
				verticalPagesSave = verticalPages;
				Reload();
			}
			
        // Smooth snapping
        if (!dragging && normalizedPosition != targetPosition)
        {
            // Each frame covers a fixed fraction of the remaining gap (smooth 5 at 60 fps is about
            // 8%), so motion slows near the target; the 0.001 cutoff lands it exactly so the
            // inequality check stops the easing.
            normalizedPosition = Vector2.Lerp(normalizedPosition, targetPosition, smooth * Time.deltaTime);

            if (Vector2.Distance(normalizedPosition, targetPosition) < 0.001f)
                normalizedPosition = targetPosition;
        }

        // Force to go to target position
        if (forcePositionUpdate)
        {
            // Cleared first, so the target is recomputed only on the first frame after the flag is
            // set.
            forcePositionUpdate = false;
            targetPosition = GetSnapPosition();
        }
			
			
			//ボタン制御
			if(vIndex == (verticalPages - 1) && verticalPages <= 2  && verticalPages != 0 && verticalPages != 1){
				//up hide
				if(UpButton != null){
					// This branch and the next apply only with exactly two pages and run every
					// frame: the top page hides Up and shows Down, and the bottom page does the
					// reverse.
					UpButton.SetActive(false);
				}
				//setActive
				if(DownButton != null){
					DownButton.SetActive(true);
				}
			}
			//１番下
			if(vIndex == 0 && hiddening == false && verticalPages <= 2  && verticalPages != 1){
				//up show
				if(UpButton != null){
					UpButton.SetActive(true);
				}
				//down hide
				if(DownButton != null){
					DownButton.SetActive(false);
				}
			}
			
			
			// With more than two pages, hiddening marks that an edge layout was applied, so each
			// edge branch runs once. The middle branch clears it again: with 4 pages, moving from
			// index 3 to 2 shows both buttons.
			if(vIndex == verticalPages - 1 && hiddening == false && verticalPages > 2 && verticalPages != 1){
				hiddening = true;
				if(UpButton != null){
					UpButton.SetActive(false);
				}
				if(DownButton != null){
					DownButton.SetActive(true);
				}
			}
			
			if(vIndex == 0 && hiddening == false && verticalPages > 2){
				//up show
				hiddening = true;
				if(UpButton != null){
					UpButton.SetActive(true);
				}
				if(DownButton != null){
					DownButton.SetActive(false);
				}
			}
			
			if(vIndex < verticalPages - 1 && vIndex > 0 && hiddening == true && verticalPages > 2){
				//up/down show
				hiddening = false;
				if(UpButton != null){
					UpButton.SetActive(true);
				}
				if(DownButton != null){
					DownButton.SetActive(true);
				}
			}
			
			// A single page hides both buttons each frame while hiddening is false.
			if(verticalPages == 1 && hiddening == false ){
				hiddening = false;
				if(UpButton != null){
					UpButton.SetActive(false);
				}
				if(DownButton != null){
					DownButton.SetActive(false);
				}
			}	
			
			
			
    }
		
		/// <summary>
		/// Returns to the top page with the current spacing, without recomputing it or vIndexMax.
		/// </summary>
		public void InitScrollPosition(){
			hIndex = horizontalPages - 1;
      vIndex = verticalPages - 1;
			targetPosition = GetSnapPosition();
			
		}

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);

        // Stops the easing in Update while the drag moves the content.
        dragging = true;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);

        // The page is taken from where the drag was released, before snapping resumes.
        UpdateIndex();
        targetPosition = GetSnapPosition();
        dragging = false;
    }


    void UpdateIndex()
    {
        int newHIndex = -1;
        int newVIndex = -1;
        if (horizontal && horizontalPages > 0)
        {
            // Rounds to the nearest page and then clamps, e.g. x 0.6 with spacing 0.25 gives 2.4,
            // which rounds to 2.
            newHIndex = Mathf.RoundToInt(normalizedPosition.x / hPerPage);
            newHIndex = Mathf.Clamp(newHIndex, 0, horizontalPages-1);
            hIndex = newHIndex;
        }

        if (vertical && verticalPages > 0)
        {
            newVIndex = Mathf.RoundToInt(normalizedPosition.y / vPerPage);
            newVIndex = Mathf.Clamp(newVIndex, 0, verticalPages-1);
            // A drag that lands on the other edge lets that edge's buttons be set again.
            if (newVIndex != vIndex && (newVIndex == 0 || newVIndex == verticalPages - 1))
            {
                hiddening = false;
            }
            vIndex = newVIndex;

            Debug.Log("vIndex : " + vIndex);
        }
    }

    Vector2 GetSnapPosition()
    {
        // An axis that isn't scrollable keeps its current position, so snapping moves only the
        // paged axes.
        return new Vector2(
            horizontal && horizontalPages > 0 ? hIndex * hPerPage : normalizedPosition.x,
            vertical && verticalPages > 0 ? vIndex * vPerPage : normalizedPosition.y);
    }
		
		//消えているので、ボタンでスクロールする
		//そのほかのClassからも参照
		public void NextPage(){
			//scroll位置調整 
			if(vIndex < verticalPages && vIndex > 0){
				// Steps one page toward the bottom (lower index); nothing happens at index 0.
				vIndex = vIndex - 1;
			targetPosition = GetSnapPosition();
				
			Debug.Log("vIndex : " + vIndex);
			}
		}
		
		public void PrevPage(){
			//scroll位置調整 
			if(vIndex < verticalPages - 1 && vIndex >= 0){
				// Steps one page toward the top; nothing happens once vIndex is the last index.
				vIndex = vIndex + 1;
				targetPosition = GetSnapPosition();
			
        Debug.Log(targetPosition);
				
				Debug.Log("vIndex : " + vIndex);
			}
			
			
			
			
		}
}
