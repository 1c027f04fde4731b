/*
 * Drives the story select screen. Start wires the left and right character buttons and the header
 * sprite to the current character id and adds the request components. SetScrollView builds one row
 * per episode from the episodes array, and Reload clears the rows and rewires the buttons. Shared
 * sprites in AppUtil.ImageDataPool are cleared when this object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Api;

public class StorySelectScene : MonoBehaviour {
    private const int CODE_NO_READ = 0;
    private const string PROPATY_SPECIAL = "1";
    
    private const string KAMINO_ID    = "1";
    private const string MATSUMOTO_ID = "2";
    private const string TENNO_ID     = "3";
    
    public AlertPanel alertPanel;
	public GameObject ScrollContents;
	public GameObject StoryList;
	public GameObject StoryListSpecial;
	public GameObject StoryDetailPopup;
	public GameObject MiniLoading;
	private Me me;
	private TEpisodeAPI tEpisodeAPI;
	private TEpisode[] episodes; 
	private ResRequest resR;

	public Image TopImg;
	public GameObject LCharaChangeBtn;
	public GameObject RCharaChangeBtn;
	public Sprite[] TopSprites;
	public Sprite[] LCharaChangeSprite;
	public Sprite[] RCharaChangeSprite;

	bool isChangeChara = false;
	private TUserAPI tUser;

	void OnDestroy()
	{
		if(AppUtil.ImageDataPool == null)
			AppUtil.ImageDataPool = new Dictionary<string, Sprite> ();
		
		AppUtil.ImageDataPool.Clear();
	}


	private static UnityAction aws;
	private static UnityAction awt;

	/// <summary>
	/// me must be created before the two setup calls, since both read its character id.
	/// </summary>
	void Start()
	{
		me = new Me();
		
		SetCharaBtnEvent();
		
		SetCharaBtnSprite();
		
		resR = gameObject.AddComponent<ResRequest>();
		tUser = gameObject.AddComponent<TUserAPI>();
		tEpisodeAPI = gameObject.AddComponent<TEpisodeAPI>();  
	}
	
	/// <summary>
	/// episodes must already be set; afterwards both loading indicators are hidden.
	/// </summary>
	private void SetScrollView()
	{
		
		for(int i = 0; i < episodes.Length; i++)
		{
			GameObject row;
			
			if(episodes[i].is_special.Equals("1") )
			{
				row = Instantiate(StoryListSpecial) as GameObject;
			} 
			else
			{
				row = Instantiate(StoryList) as GameObject;
			}
			
			
			// SetParent keeps world scale by default, so the local scale is reset to 1 after
			// reparenting.
			row.transform.SetParent(ScrollContents.transform);
			
			row.GetComponent<RectTransform>().localScale = new Vector3(1f,1f,1f);
			
			// Episode "1" is titled as the prologue; the others get their chapter number, so
			// chapter_list "3" gives 第3話 plus the title.
			if(episodes[i].episode_id.CompareTo("1") == 0)
			{
				row.transform.FindChild("StoryTitle").GetComponent<Text>().text = "プロローグ " + episodes[i].episode_title;
			}
			else
			{
				row.transform.FindChild("StoryTitle").GetComponent<Text>().text = "第" + episodes[i].chapter_list + "話 " + episodes[i].episode_title;
			}
			row.transform.FindChild("StoryIntro").GetComponent<Text>().text = episodes[i].outline;
			if(episodes[i].is_read.CompareTo("1") == 0)
			{

				row.transform.FindChild("StoryImg/ReadStatusBg/MidokuImg").gameObject.SetActive(false);
				row.transform.FindChild("StoryImg/ReadStatusBg/KidokuImg").gameObject.SetActive(true);
			}
			else
			{
				row.transform.FindChild("StoryImg/ReadStatusBg/MidokuImg").gameObject.SetActive(true);
				row.transform.FindChild("StoryImg/ReadStatusBg/KidokuImg").gameObject.SetActive(false);
			}
			
			// A C# for loop shares one i across iterations, so without this copy every click would
			// see i equal to episodes.Length.
			int index = i;
			row.transform.FindChild("DetailBtn").GetComponent<Button>().onClick.AddListener(
				()=>	
			{
				ShowStoryDetailPopup(episodes[index], index);
			}
			
			);
			
			row.transform.FindChild("StoryStartTitle").GetComponent<Button>().onClick.AddListener(
				()=>	
			{
			}
			
			);
			
			row.GetComponent<Button>().onClick.AddListener(
				()=>
				{
			}
			);
		}
		
		MiniLoading.SetActive(false);
		LoadingManager.Instance.HiddenLoadingProcess();
	}

	/// <summary>
	/// Listeners are removed first so repeated calls do not stack them. The ids cycle 1, 2, 3: the
	/// right button goes to the next id and the left to the previous one, so from 1 right gives 2
	/// and left gives 3. Other ids get no listeners.
	/// </summary>
	private void SetCharaBtnEvent()
	{
		UnityEngine.UI.Button btnL = LCharaChangeBtn.GetComponent<UnityEngine.UI.Button>();
		UnityEngine.UI.Button btnR = RCharaChangeBtn.GetComponent<UnityEngine.UI.Button>();

		btnL.onClick.RemoveAllListeners();
		btnR.onClick.RemoveAllListeners();

		if(me.getCharaId().CompareTo("1") == 0)
		{
			btnL.onClick.AddListener(()=>{ ChangeCharacter("3");});
			btnR.onClick.AddListener(()=>{ ChangeCharacter("2");});
		}
		else if(me.getCharaId().CompareTo("2") == 0)
		{
			btnL.onClick.AddListener(()=>{ ChangeCharacter("1");});
			btnR.onClick.AddListener(()=>{ ChangeCharacter("3");});
		}
		else if(me.getCharaId().CompareTo("3") == 0)
		{
			btnL.onClick.AddListener(()=>{ ChangeCharacter("2");});
			btnR.onClick.AddListener(()=>{ ChangeCharacter("1");});
		}
	}

	/// <summary>
	/// Button sprites are indexed by the target id minus one and TopSprites by the current id minus
	/// one, so each array needs three entries.
	/// </summary>
	private void SetCharaBtnSprite()
	{
		UnityEngine.UI.Image img1 = LCharaChangeBtn.GetComponent<UnityEngine.UI.Image>();
		UnityEngine.UI.Image img2 = RCharaChangeBtn.GetComponent<UnityEngine.UI.Image>();

		if(me.getCharaId().CompareTo("1") == 0)
		{
			img1.sprite = LCharaChangeSprite[2];
			img2.sprite = RCharaChangeSprite[1];
			TopImg.sprite = TopSprites[0];
		}
		else if(me.getCharaId().CompareTo("2") == 0)
		{
			img1.sprite = LCharaChangeSprite[0];
			img2.sprite = RCharaChangeSprite[2];
			TopImg.sprite = TopSprites[1];
		}
		else if(me.getCharaId().CompareTo("3") == 0)
		{
			img1.sprite = LCharaChangeSprite[1];
			img2.sprite = RCharaChangeSprite[0];
			TopImg.sprite = TopSprites[2];
		}
	}

	/// <summary>
	/// Only the first call while isChangeChara is false shows the loading overlay; the flag is not
	/// cleared in this class.
	/// </summary>
	private void ChangeCharacter(string _characterId)
	{
		if( !isChangeChara )
		{
			isChangeChara = true;
			LoadingManager.Instance.ViewLoadingProcess();
		}
	}

	/// <summary>
	/// Destroys every active GameObject whose name contains StoryList, then rebinds the buttons and
	/// sprites to the current id.
	/// </summary>
	private void Reload()
	{
		foreach(GameObject target in FindObjectsOfType(typeof(GameObject)))
		{
			if(target.activeInHierarchy && target.name.IndexOf("StoryList") > -1)
			{
				Destroy(target);
			}
		}

		SetCharaBtnEvent();

		SetCharaBtnSprite();
	}
	public void ShowStoryDetailPopup(TEpisode episode, int index)
	{
		StoryDetailPopup.SetActive(true);
	}

	public void tappedMyPage()
	{
		AppUtil.LoadLevel("Mypage");
	}
	void Update()
	{

	}
}
