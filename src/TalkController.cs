using UnityEngine;

/// <summary>
/// The Talk scene's panel switcher. Each panel is a GameObject holding its own controller, which
/// loads its contents in OnEnable, so showing a panel is activating it and hiding it is
/// deactivating it. Callers pair a Show with a Hide, e.g. ShowStoryTalkList then HideGroupList.
///
/// The panel first shown comes from the static flags the previous scene set before loading Talk:
///  fromPush / FromEventMapToSituationTalk  the GAO talk in StoryTalkController.tEpisodeTalk;
///  fromEventPush                           the event talk in EventStoryTalkController.tEventEpisodeTalk;
///  fromEventBanner                         the open event's talk list;
///  FromEventMapToFreeTalk                  free talk (FreeTalkController reads and clears this flag
///                                          itself, to show its way back to the event map);
///  none                                    the talk top (group list).
/// </summary>
public class TalkController : MonoBehaviour
{
	public static TalkController Instance;

	public static bool fromPush;
	public static bool fromEventPush;
	public static bool fromEventBanner;
	public static bool FromEventMapToFreeTalk;
	public static bool FromEventMapToSituationTalk;

	public GameObject GroupList;
	public GameObject FreeTalk;
	public GameObject StoryTalkList;
	public GameObject StoryTalk;
	public GameObject EventList;
	public GameObject EventStoryTalkList;
	public GameObject EventStoryTalk;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Start()
	{
		GameObject first = GroupList;
		if (fromPush || FromEventMapToSituationTalk)
		{
			first = StoryTalk;
		}
		else if (fromEventPush)
		{
			first = EventStoryTalk;
		}
		else if (fromEventBanner)
		{
			// A banner only says "the event"; its talk list is the open one's.
			EventStoryTalkListController.selectedEventMasterId = EventManager.Instance.OpenEventData.event_master_id;
			first = EventStoryTalkList;
		}
		else if (FromEventMapToFreeTalk)
		{
			first = FreeTalk;
		}
		// The flags are used once: a later load of Talk without them opens the talk top.
		fromPush = false;
		fromEventPush = false;
		fromEventBanner = false;
		FromEventMapToSituationTalk = false;

		// Panels other than the first are closed before it opens; one already open stays as it is,
		// so its OnEnable does not run a second time.
		foreach (GameObject panel in Panels())
		{
			if (panel != first)
			{
				panel.SetActive(false);
			}
		}
		first.SetActive(true);
	}

	public void ShowFreeTalk()
	{
		FreeTalk.SetActive(true);
	}

	public void ShowStoryTalkList()
	{
		StoryTalkList.SetActive(true);
	}

	public void ShowEventList()
	{
		EventList.SetActive(true);
	}

	public void ShowEventStoryTalkList()
	{
		EventStoryTalkList.SetActive(true);
	}

	public void ShowEventStoryTalk()
	{
		EventStoryTalk.SetActive(true);
	}

	public void HideGroupList()
	{
		GroupList.SetActive(false);
	}

	public void HideEventList()
	{
		EventList.SetActive(false);
	}

	public void HideEventStoryTalkList()
	{
		EventStoryTalkList.SetActive(false);
	}

	public void HideEventStoryTalk()
	{
		EventStoryTalk.SetActive(false);
	}

	/// <summary>
	/// Closes every panel, before one is opened on its own.
	/// </summary>
	public void HideAll()
	{
		foreach (GameObject panel in Panels())
		{
			panel.SetActive(false);
		}
	}

	private GameObject[] Panels()
	{
		return new GameObject[] { GroupList, FreeTalk, StoryTalkList, StoryTalk, EventList, EventStoryTalkList, EventStoryTalk };
	}
}
