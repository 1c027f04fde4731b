/*
 * Declares the scene references and private state of the story detail popup: image and loading
 * objects, title and outline texts, read buttons, an alert panel, badges and the episode shown.
 */
using UnityEngine;
using UnityEngine.UI;
using Api;

public class StoryDetailPopup : MonoBehaviour{

	/////////////////////////////
	//オフラインページバージョン
	/////////////////////////////
	const int BundleVersion = 1;


	public GameObject StoryImg;
	public GameObject MiniLoading;
	public Text StoryTitle;
	public Text OutLine;
		
	public Text ReadBtnText;
	public Button ReadBtn;
	public GameObject SampleReadBtn;

	public AlertPanel alertPanel;

	public GameObject StillOn;

	public GameObject SapmleVoiceButton;

	public GameObject FreePriceBadge;

	private bool isImageLoaded;

	private TEpisode episode;
	private TEpisodeAPI tEpisodeAPI;
	private Me me;
	private CachingLoadAssetBundle abd;
}
