/*　エピソード開始時にネームセッティングを挟む   */
using UnityEngine;
using UnityEngine.UI;
using Api;

public class StoryStartController : MonoBehaviour {

	public Image CharaObj;
	public Sprite[] CharaSprites;
	/// <summary>
	/// Set this before the scene loads, since Start dereferences it.
	/// </summary>
	public static TEpisode episode = null;
	public static TSave save;
	public Text storyTitleText;

	public static int from_namesetting = 0;
	
	// Use this for initialization
	void Start () {
		// Rich text puts the title on a second line at size 70, inside corner brackets.
		storyTitleText.text = episode.episode_name + "\n<size=70>「" + episode.episode_title+ "」</size>";
	}
}
