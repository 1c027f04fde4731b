using UnityEngine;
using UnityEngine.UI;
using Api;

/// <summary>
/// Chat helpers shared by the talk screens: reading the tokens a chat message carries, and finding
/// the icons of the characters that speak.
///
/// Message tokens, each written "[kind:value]" inside the message:
///  "[stamp:12]"      a stamp, by the item_id of one of Chara's items (kind 4 or 11);
///  "[image:3]"       a reply picture, by the reply_image_id of UserTalkStatus.t_reply_image;
///  "[eve:a.png]"     an event reply picture, by the file_name of UserTalkStatus.t_event_reply_image;
///  "[calling:v01]"   a voice call, by the voice file (asset bundle) name.
///
/// Icons come from the group icon folder (ResRequest.GetGroupIcon): "&lt;key&gt;.png" large and
/// "&lt;key&gt;_s.png" small, where the key is a group's group_icon, or for an event character
/// GetEventIconKey's "event_&lt;event_master_id&gt;_&lt;chara_id&gt;".
/// </summary>
public static class TalkUtil
{
	private const string SMALL_ICON = "_s.png";

	/// <summary>
	/// Icon key of a character as drawn for an event, e.g. "event_3_1" for character 1 in event 3.
	/// </summary>
	public static string GetEventIconKey(string eventMasterId, string charaId)
	{
		return "event_" + eventMasterId + "_" + charaId;
	}

	/// <summary>
	/// The group_icon of the character's own talk group (the group whose only member it is). When
	/// there is no such group, or no groups have been fetched yet, the id itself is the key, so a
	/// group's own group_icon passed in comes back unchanged.
	/// </summary>
	public static string FindGroupIconIdByCharaId(string charaId, TEpisodeTalkGroup[] groups)
	{
		if (groups != null)
		{
			for (int i = 0; i < groups.Length; i++)
			{
				TEpisodeTalkGroupMember[] members = groups[i].t_episode_talk_group_member;
				if (members != null && members.Length == 1 && members[0].chara_id == charaId)
				{
					return groups[i].group_icon;
				}
			}
		}
		return charaId;
	}

	/// <summary>
	/// Puts the character's small group icon on image once it has loaded; a failed load leaves the
	/// image as it was.
	/// </summary>
	public static void FindGroupIconSpriteByCharaId(string charaId, TEpisodeTalkGroup[] groups, Image image, ResRequest resRequest)
	{
		SetIcon(FindGroupIconIdByCharaId(charaId, groups), image, resRequest);
	}

	/// <summary>
	/// Puts the character's small icon for the event on image once it has loaded.
	/// </summary>
	public static void FindEventGroupMemberIconSpriteByCharaId(string charaId, string eventMasterId, Image image, ResRequest resRequest)
	{
		SetIcon(GetEventIconKey(eventMasterId, charaId), image, resRequest);
	}

	/// <summary>
	/// The small icon named fileName (an icon key) if it has already been downloaded in this run,
	/// else null.
	/// </summary>
	public static Sprite GetIconSprite(string fileName)
	{
		Sprite sprite = null;
		if (AppUtil.ImageDataPool != null)
		{
			AppUtil.ImageDataPool.TryGetValue(HttpHost.IMAGE_GROUP_ICON + fileName + SMALL_ICON, out sprite);
		}
		return sprite;
	}

	/// <summary>
	/// The stamp item of a "[stamp:…]" message, or null when no character owns such an item.
	/// </summary>
	public static TItem GetStampData(string str)
	{
		return Chara.instance.GetItemDataById(GetTokenValue(str, "stamp"));
	}

	/// <summary>
	/// The picture file of an "[image:…]" message, or null when the user's talk status has no
	/// such picture.
	/// </summary>
	public static string GetImageData(string str)
	{
		string replyImageId = GetTokenValue(str, "image");
		UserTalkStatus talkStatus = UserStatusManager.instance.userTalkStatus;
		if (talkStatus != null && talkStatus.t_reply_image != null)
		{
			foreach (TReplyImage replyImage in talkStatus.t_reply_image)
			{
				if (replyImage.reply_image_id == replyImageId)
				{
					return replyImage.file_name;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The event picture of an "[eve:…]" message, with the event it belongs to, or null when the
	/// user's talk status has no such picture.
	/// </summary>
	public static TEventReplyImage GetEventImageData(string str)
	{
		string fileName = GetTokenValue(str, "eve");
		UserTalkStatus talkStatus = UserStatusManager.instance.userTalkStatus;
		if (talkStatus != null && talkStatus.t_event_reply_image != null)
		{
			foreach (TEventReplyImage replyImage in talkStatus.t_event_reply_image)
			{
				if (replyImage.file_name == fileName)
				{
					return replyImage;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The voice file of a "[calling:…]" message, e.g. "v01" for "[calling:v01]".
	/// </summary>
	public static string ReplaceVoiceFileName(string str)
	{
		return GetTokenValue(str, "calling");
	}

	private static void SetIcon(string iconKey, Image image, ResRequest resRequest)
	{
		resRequest.GetGroupIcon(iconKey + SMALL_ICON, delegate(bool isSuccess, Sprite sp) {
			if (isSuccess)
			{
				image.sprite = sp;
			}
		});
	}

	/// <summary>
	/// The value of the first "[kind:value]" token in str, up to its closing bracket (or the end
	/// of the message when it has none); an empty string when str has no such token.
	/// </summary>
	private static string GetTokenValue(string str, string kind)
	{
		string head = "[" + kind + ":";
		int start = str.IndexOf(head);
		if (start < 0)
		{
			return string.Empty;
		}
		start += head.Length;
		int end = str.IndexOf(']', start);
		return end < 0 ? str.Substring(start) : str.Substring(start, end - start);
	}
}
