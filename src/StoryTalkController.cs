using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Api;

/// <summary>
/// Plays one GAO talk (tEpisodeTalk, set by whoever opens the panel): its prepared lines appear as
/// chat cells, other characters' lines after a reading pause and the player's own lines when the
/// player taps send. A line saying "called" rings the talk's voice (file_name) through the call
/// popup. Tapping after the last line shows the finish popup. Opening the talk marks it read on the
/// server. The event counterpart is EventStoryTalkController.
/// </summary>
public class StoryTalkController : MonoBehaviour
{
	public static TUserEpisodeTalk tEpisodeTalk;

	public GameObject Content;
	public GameObject List;
	public GameObject ListImg;
	public GameObject ListVoice;
	public GameObject ListMe;
	public GameObject ListMeImg;
	public Text TitleText;
	public InputField InputField;
	public Button SubmitButton;

	private const string PROPATY_CALLING = "called";

	private TStoryTalk[] storyTalks;
	private int storyTalkIndex;
	// True while a player line waits for the send tap.
	private bool isActive;

	private ResRequest resRequest;
	private StoryTalkAPI storyTalkAPI;

	void Awake()
	{
		resRequest = gameObject.AddComponent<ResRequest>();
		storyTalkAPI = gameObject.AddComponent<StoryTalkAPI>();

		// Before tutorial step 4 the talk cannot be left, as on the other talk panels.
		if (int.Parse(Me.instance.getIsTutoFinish()) < 4)
		{
			gameObject.transform.FindChild("Close").GetComponent<Button>().interactable = false;
			gameObject.transform.FindChild("Close/Back").GetComponent<Button>().interactable = false;
		}
	}

	void OnEnable()
	{
		storyTalks = null;
		storyTalkIndex = 0;
		isActive = false;
		SubmitButton.interactable = false;
		InputField.text = string.Empty;
		foreach (Transform child in Content.transform)
		{
			Destroy(child.gameObject);
		}

		TitleText.text = tEpisodeTalk.title;
		FabricUtil.OnContentView("Story Talk");

		// The lines start once the talk is marked read. The reply is the fresh group list, kept for
		// the talk top and for the icons, which a talk opened from a push has not loaded yet.
		storyTalkAPI.RequestRead(tEpisodeTalk.episode_talk_id, delegate(bool isSuccess, TEpisodeTalkGroup[] groups) {
			if (isSuccess)
			{
				GroupListController.tEpisodeTalkGroup = groups;
				storyTalks = tEpisodeTalk.t_story_talk;
				UpdateNext();
			}
		});
	}

	public void tappedNext()
	{
		if (storyTalks == null)
		{
			return;
		}
		if (storyTalkIndex >= storyTalks.Length)
		{
			TalkPopupController.Instance.ShowFinishPopup();
			return;
		}
		// Taps while another character's line is on its way are ignored.
		if (isActive)
		{
			NextTalk();
		}
	}

	/// <summary>
	/// Prepares the next line: a player line ("0") waits for the send tap with a preview in the
	/// input field; any other line follows by itself, the first at once and later ones after a
	/// pause.
	/// </summary>
	private void UpdateNext()
	{
		if (storyTalkIndex >= storyTalks.Length)
		{
			return;
		}
		string message = storyTalks[storyTalkIndex].message;
		if (storyTalks[storyTalkIndex].chara_id.Equals("0"))
		{
			if (0 <= message.IndexOf("[stamp:"))
			{
				InputField.text = "スタンプを送信";
			}
			else if (0 <= message.IndexOf("[image:") || 0 <= message.IndexOf("[eve:"))
			{
				InputField.text = "画像を送信";
			}
			else
			{
				InputField.text = StringUtil.changeForMyName(message);
			}
			SubmitButton.interactable = true;
			isActive = true;
		}
		else
		{
			SubmitButton.interactable = false;
			isActive = false;
			if (storyTalkIndex == 0)
			{
				NextTalk();
			}
			else
			{
				StartCoroutine(WaitAndNext());
			}
		}
	}

	private void NextTalk()
	{
		InputField.text = string.Empty;
		if (storyTalks == null || storyTalkIndex >= storyTalks.Length)
		{
			return;
		}
		TStoryTalk line = storyTalks[storyTalkIndex];
		string charaId = line.chara_id;
		// "99" is the player's own partner.
		if (charaId.Equals("99"))
		{
			charaId = Me.instance.getCharaId();
		}
		if (0 <= line.message.IndexOf(PROPATY_CALLING) && !string.IsNullOrEmpty(tEpisodeTalk.file_name))
		{
			TalkPopupController.Instance.ShowCallPopup(tEpisodeTalk, resRequest, charaId, tEpisodeTalk.file_name);
		}
		SetScrollContents(charaId, line.time, line.message);
		storyTalkIndex++;
		UpdateNext();
	}

	/// <summary>
	/// Waits 0.1 s per character of the coming line, counting at least 10 and at most 17.
	/// </summary>
	IEnumerator WaitAndNext()
	{
		int messageLength = Mathf.Clamp(storyTalks[storyTalkIndex].message.Length, 10, 17);
		yield return new WaitForSeconds(0.1f * messageLength);
		NextTalk();
	}

	private void SetScrollContents(string charaId, string replyTime, string str)
	{
		str = StringUtil.changeForMyName(str);
		bool isPicture = 0 <= str.IndexOf("[image:") || 0 <= str.IndexOf("[eve:") || 0 <= str.IndexOf("[stamp:");
		GameObject cell;
		if (charaId.Equals("0"))
		{
			cell = Instantiate(isPicture ? ListMeImg : ListMe);
			StartCoroutine(ActiveReadedBatch(cell));
		}
		else
		{
			if (isPicture)
			{
				cell = Instantiate(ListImg);
			}
			else if (0 <= str.IndexOf(PROPATY_CALLING))
			{
				cell = Instantiate(ListVoice);
			}
			else
			{
				cell = Instantiate(List);
			}
			Image icon = cell.transform.FindChild("Icon").GetComponent<Image>();
			// A talk handed out by an event shows the characters as drawn for that event.
			if (StringUtil.isNotNullOrNotEmpty(tEpisodeTalk.event_master_id) && !tEpisodeTalk.event_master_id.Equals("0"))
			{
				TalkUtil.FindEventGroupMemberIconSpriteByCharaId(charaId, tEpisodeTalk.event_master_id, icon, resRequest);
			}
			else
			{
				TalkUtil.FindGroupIconSpriteByCharaId(charaId, GroupListController.tEpisodeTalkGroup, icon, resRequest);
			}
			cell.transform.FindChild("MessageBox/Name").GetComponent<Text>().text = Chara.instance.getCharaName(charaId);
		}
		cell.transform.FindChild("Time").GetComponent<Text>().text = replyTime;
		cell.transform.SetParent(Content.transform);
		// The newest cell comes first among Content's children, as in the other talks.
		cell.transform.SetAsFirstSibling();
		cell.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

		if (0 <= str.IndexOf("[stamp:"))
		{
			TItem stamp = TalkUtil.GetStampData(str);
			if (stamp.event_master_id.Equals("0"))
			{
				ThumbNail(cell).SetStampData(stamp.file_name + ".png", resRequest);
			}
			else
			{
				ThumbNail(cell).SetEventStampData(stamp.file_name + ".png", stamp.event_master_id, resRequest);
			}
		}
		else if (0 <= str.IndexOf("[image:"))
		{
			ThumbNail(cell).SetReplyImageData(TalkUtil.GetImageData(str), resRequest);
		}
		else if (0 <= str.IndexOf("[eve:"))
		{
			TEventReplyImage image = TalkUtil.GetEventImageData(str);
			ThumbNail(cell).SetEventReplyImageData(image.file_name, image.event_master_id, resRequest);
		}
		else if (str.IndexOf(PROPATY_CALLING) < 0)
		{
			cell.transform.FindChild("MessageBox/MessageBg/Message").GetComponent<Text>().text = str;
		}
	}

	// Only the picture cells (ListImg, ListMeImg) hold a thumbnail.
	private ThumbNailList ThumbNail(GameObject cell)
	{
		return cell.transform.FindChild("MessageBox/MessageBg/ThumbNailList").GetComponent<ThumbNailList>();
	}

	/// <summary>
	/// The player's own cells get the read mark shortly after they appear.
	/// </summary>
	IEnumerator ActiveReadedBatch(GameObject cell)
	{
		yield return new WaitForSeconds(0.1f);
		Text time = cell.transform.FindChild("Time").GetComponent<Text>();
		time.text = "既読" + "\n" + time.text;
	}
}
