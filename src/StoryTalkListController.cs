using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The GAO talks of the group tapped on the talk top (GroupListController.tEpisodeTalkGroup at
/// selectedGroupIndex), one row per talk with a NEW mark while unread. Tapping a row opens that
/// talk in the StoryTalk panel. The event counterpart is EventStoryTalkListController.
/// </summary>
public class StoryTalkListController : MonoBehaviour
{
	public static int selectedGroupIndex;

	public Text GroupName;
	public GameObject ScrollContents;
	public GameObject StoryTalkRow;
	public GameObject StoryTalk;

	/// <summary>
	/// Rebuilt on every enable, so read marks are fresh after coming back from a talk.
	/// </summary>
	void OnEnable()
	{
		RemoveScroll();
		TEpisodeTalkGroup group = GroupListController.tEpisodeTalkGroup[selectedGroupIndex];
		GroupName.text = group.group_name;

		for (int i = 0; i < group.t_user_episode_talk.Length; i++)
		{
			TUserEpisodeTalk talk = group.t_user_episode_talk[i];
			// Copied so each row's listener keeps its own index, not the final loop value.
			int index = i;
			GameObject cell = Instantiate(StoryTalkRow);
			cell.transform.SetParent(ScrollContents.transform);
			cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

			cell.transform.FindChild("Title").GetComponent<Text>().text = talk.title;
			cell.transform.FindChild("New").gameObject.SetActive(talk.is_read != null && talk.is_read.Equals("0"));

			cell.GetComponent<Button>().onClick.AddListener(() => {
				tappedEpisodeTalk(index);
			});
		}
	}

	public void tappedEpisodeTalk(int index)
	{
		SoundEffectPlayer.Instance.PlayOk();
		StoryTalkController.tEpisodeTalk = GroupListController.tEpisodeTalkGroup[selectedGroupIndex].t_user_episode_talk[index];
		StoryTalk.SetActive(true);
		gameObject.SetActive(false);
	}

	private void RemoveScroll()
	{
		foreach (Transform child in ScrollContents.transform)
		{
			Destroy(child.gameObject);
		}
	}
}
