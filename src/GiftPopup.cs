/*
 * Shows the player's gift box as a scrolling list and claims gifts either one at a time or all
 * together. Each time the object is enabled, ReLoad clears the rows and fetches the gift array
 * into prezents, and SetScrollView then builds one row per gift from the GiftList template,
 * choosing an icon and a title by item kind. A row's button, or ReceiveAll, sends the claim and
 * then chains user status, character and, while an event is open, event refreshes. The success
 * alert appears only when each of these steps succeeds, and its OK sets per-item badge flags and
 * reloads the list. A failed step shows the network error dialog instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GiftPopup : MonoBehaviour
{
	/// <summary>
	/// Parent under which SetScrollView places each gift row; RemoveScroll destroys all of its
	/// children.
	/// </summary>
	public GameObject ScrollContents;

	/// <summary>
	/// Row template cloned once per gift; it must have children named Icon, Title, Description,
	/// Date and ReceiveButton, because SetScrollView looks them up by name.
	/// </summary>
	public GameObject GiftList;

	/// <summary>
	/// NoItemImg and GrtBtn are toggled opposite to each other: the image shows when the list is
	/// empty, and the button shows when there is at least one gift.
	/// </summary>
	public GameObject NoItemImg;

	public GameObject GrtBtn;

	public Sprite iconCoin;

	public Sprite iconAvator;

	public Sprite iconVoice;

	public Sprite iconStamp;

	public Sprite iconTicket;

	public Sprite iconCandy;

	public Sprite iconLevelUpTalk;

	public Sprite iconAvatorWithTalk;

	public Sprite iconVoiceWithTalk;

	public Sprite iconStampWithTalk;

	public Sprite iconTicketMultiple;

	public Sprite iconCandyMultiple;

	public Sprite iconEventCandy;

	public Sprite iconEventGem;

	public Sprite iconFreetalkBg;

	public Sprite iconVoiceStamp;

	private Api.ResRequest resRequest;

	private Api.TPrezentAPI tPrezentAPI;

	private Api.UserStatusAPI UserStatusAPI;

	private Api.EventAPI EventAPI;

	private Api.CharaAPI CharaAPI;

	/// <summary>
	/// Last fetched gift list; row buttons and ReceiveAll read from it, and each successful ReLoad
	/// replaces it.
	/// </summary>
	private TPrezent[] prezents;

	private void Awake()
	{
		// The API helpers are added as components in Awake, which runs before the first OnEnable,
		// so ReLoad can use tPrezentAPI immediately.
		this.tPrezentAPI = base.gameObject.AddComponent<Api.TPrezentAPI>();
		this.resRequest = base.gameObject.AddComponent<Api.ResRequest>();
		this.UserStatusAPI = base.gameObject.AddComponent<Api.UserStatusAPI>();
		this.EventAPI = base.gameObject.AddComponent<Api.EventAPI>();
		this.CharaAPI = base.gameObject.AddComponent<Api.CharaAPI>();
	}

	private void OnEnable()
	{
		// Refetches on every enable, so reopening the popup shows the list as the server returns
		// it at that moment.
		this.ReLoad();
	}

	private void RemoveScroll()
	{
		Transform transform = this.ScrollContents.transform;
		IEnumerator enumerator = transform.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Transform transform2 = (Transform)enumerator.Current;
				// Destroy is deferred to the end of the frame, so destroying children while
				// enumerating the transform does not disturb the loop.
				UnityEngine.Object.Destroy(transform2.gameObject);
			}
		}
		finally
		{
			// Disposes the enumerator when it supports it, which is the same cleanup a foreach
			// would do.
			IDisposable disposable;
			if ((disposable = (enumerator as IDisposable)) != null)
			{
				disposable.Dispose();
			}
		}
	}

	private void ReLoad()
	{
		LoadingManager.Instance.ViewLoadingProcess();
		// Old rows are cleared before the request, so buttons whose indices refer to the previous
		// array are gone before prezents is replaced.
		this.RemoveScroll();
		this.tPrezentAPI.RequestAll(delegate(bool isSuccess, TPrezents tPresents_)
		{
			if (isSuccess)
			{
				this.prezents = tPresents_.prezents;
				Debug.Log("OKK");
				this.SetScrollView();
			}
			else
			{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
		});
	}

	private void SetScrollView()
	{
		if (this.prezents.Length > 0)
		{
			this.GrtBtn.SetActive(true);
			this.NoItemImg.SetActive(false);
		}
		else
		{
			this.GrtBtn.SetActive(false);
			this.NoItemImg.SetActive(true);
		}
		Sprite sprite = null;
		for (int i = 0; i < this.prezents.Length; i++)
		{
			if (this.prezents[i].item_kind.Equals("1"))
			{
				sprite = this.iconCoin;
			}
			else if (this.prezents[i].item_kind.Equals("2"))
			{
				// For kinds 2, 3 and 4, a talk id that is null, empty or "0" gives the plain icon,
				// and any other value gives the WithTalk variant; for example, "12" on kind 3
				// picks iconVoiceWithTalk.
				if (StringUtil.isNotNullOrNotEmpty(this.prezents[i].episode_talk_id))
				{
					if (this.prezents[i].episode_talk_id.Equals("0"))
					{
						sprite = this.iconAvator;
					}
					else
					{
						sprite = this.iconAvatorWithTalk;
					}
				}
				else
				{
					sprite = this.iconAvator;
				}
			}
			else if (this.prezents[i].item_kind.Equals("3"))
			{
				if (StringUtil.isNotNullOrNotEmpty(this.prezents[i].episode_talk_id))
				{
					if (this.prezents[i].episode_talk_id.Equals("0"))
					{
						sprite = this.iconVoice;
					}
					else
					{
						sprite = this.iconVoiceWithTalk;
					}
				}
				else
				{
					sprite = this.iconVoice;
				}
			}
			else if (this.prezents[i].item_kind.Equals("4"))
			{
				if (StringUtil.isNotNullOrNotEmpty(this.prezents[i].episode_talk_id))
				{
					if (this.prezents[i].episode_talk_id.Equals("0"))
					{
						sprite = this.iconStamp;
					}
					else
					{
						sprite = this.iconStampWithTalk;
					}
				}
				else
				{
					sprite = this.iconStamp;
				}
			}
			else if (this.prezents[i].item_kind.Equals("5"))
			{
				sprite = this.iconTicket;
			}
			else if (this.prezents[i].item_kind.Equals("6"))
			{
				sprite = this.iconCandy;
			}
			else if (this.prezents[i].item_kind.Equals("7"))
			{
				sprite = this.iconLevelUpTalk;
			}
			else if (this.prezents[i].item_kind.Equals("8"))
			{
				sprite = this.iconEventCandy;
			}
			else if (this.prezents[i].item_kind.Equals("9"))
			{
				sprite = this.iconEventGem;
			}
			else if (this.prezents[i].item_kind.Equals("10"))
			{
				sprite = this.iconFreetalkBg;
			}
			else if (this.prezents[i].item_kind.Equals("11"))
			{
				sprite = this.iconVoiceStamp;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.GiftList);
			gameObject.transform.SetParent(this.ScrollContents.transform);
			// Resets the scale after reparenting, since SetParent keeps world scale by default and
			// the canvas scale would otherwise shrink or grow the row.
			gameObject.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
			gameObject.transform.FindChild("Icon").GetComponent<Image>().sprite = sprite;
			string empty = string.Empty;
			// Coins put the amount first (amount 100, title X gives "100X"); tickets and kinds 6,
			// 8 and 9 append the amount and a Japanese counter suffix (title X, amount 3 gives
			// "X3枚" or "X3個"); other kinds show the title alone.
			if (this.prezents[i].item_kind.Equals("1"))
			{
				empty = this.prezents[i].amount + this.prezents[i].title;
			}
			else if (this.prezents[i].item_kind.Equals("5"))
			{
				empty = this.prezents[i].title + this.prezents[i].amount + "枚";
			}
			else if (this.prezents[i].item_kind.Equals("6") || this.prezents[i].item_kind.Equals("8") || this.prezents[i].item_kind.Equals("9"))
			{
				empty = this.prezents[i].title + this.prezents[i].amount + "個";
			}
			else
			{
				empty = this.prezents[i].title;
			}
			gameObject.transform.FindChild("Title").GetComponent<Text>().text = empty;
			Debug.Log("prezents [i].description: " + this.prezents[i].description);
			gameObject.transform.FindChild("Description").GetComponent<Text>().text = this.prezents[i].description;
			gameObject.transform.FindChild("Date").GetComponent<Text>().text = this.prezents[i].prz_date;
			// Copies i into a per-iteration local; capturing i itself would make every button call
			// Receive with the final loop value, prezents.Length.
			int index = i;
			gameObject.transform.FindChild("ReceiveButton").transform.GetComponent<Button>().onClick.AddListener(delegate()
			{
				this.Receive(index);
			});
		}
		// While the popup's CanvasGroup is still fully transparent, the manager is told the list
		// is ready; a CanvasGroup must be on this same object.
		if (base.gameObject.GetComponent<CanvasGroup>().alpha == 0f)
		{
			CommonPopupManager.instance.viewGiftPopupCallBack();
		}
		LoadingManager.Instance.HiddenLoadingProcess();
	}

	private void Receive(int index)
	{
		LoadingManager.Instance.ViewLoadingProcess();
		// Stays empty when no event is open, and an empty id later skips the event refresh.
		string eventMasterId = string.Empty;
		if (EventManager.Instance.IsOpen())
		{
			eventMasterId = EventManager.Instance.OpenEventData.event_master_id;
		}
		// Each step runs only after the previous callback reports success: claim, user status,
		// character data, then event data if an event id was sent. The loading overlay is hidden
		// in the event callback, or otherwise by SetScrollView after ReceiveSuccess reloads.
		this.tPrezentAPI.receive(this.prezents[index].present_id, eventMasterId, delegate(bool isPresentSuccess, TPrezents presents_)
		{
			if (isPresentSuccess)
			{
				this.UserStatusAPI.UserStatusUpdate(delegate(bool isStatusSuccess)
				{
					if (isStatusSuccess)
					{
						if (FooterController.instance != null)
						{
							FooterController.instance.InitGiftBoxBadge();
						}
						UserStatusManager.instance.getMypageMsgBadge();
						UserStatusManager.instance.isSetData = true;
						this.CharaAPI.CharaUpdate(delegate(bool isCharaSuccess)
						{
							if (isCharaSuccess)
							{
								if (eventMasterId != string.Empty)
								{
									this.EventAPI.GetEvent(delegate(bool isEventSuccess, bool isEvent)
									{
										LoadingManager.Instance.HiddenLoadingProcess();
										if (isEventSuccess)
										{
											// A successful reply with no event clears the open
											// event and resets its timer; otherwise the event data
											// is set again and, if the event is still open, its
											// end-time coroutine starts on this component.
											if (isEvent)
											{
												EventManager.Instance.isSetData = true;
												EventManager.Instance.SetOpenEventData();
												if (EventManager.Instance.IsOpen())
												{
													StartCoroutine(EventManager.Instance.EventFinishTimeCulcurate());
												}
											}
											else
											{
												EventManager.Instance.OpenEventData = null;
												EventManager.Instance.ResetTimer();
											}
											this.ReceiveSuccess(index);
										}
										else
										{
											PopupManager.instance.ShowNetWorkErrDialog();
										}
									});
								}
								else
								{
									this.ReceiveSuccess(index);
								}
							}
							else
							{
								PopupManager.instance.ShowNetWorkErrDialog();
							}
						});
					}
					else
					{
						PopupManager.instance.ShowNetWorkErrDialog();
					}
				});
			}
			else
			{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
		});
	}

	public void ReceiveAll()
	{
		LoadingManager.Instance.ViewLoadingProcess();
		// Ids are collected from the currently shown list before the claim, so ReceiveAllSuccess
		// can flag badges for every gift that was claimed.
		List<string> itemIds = new List<string>();
		for (int i = 0; i < this.prezents.Length; i++)
		{
			itemIds.Add(this.prezents[i].item_id);
		}
		string eventMasterId = string.Empty;
		if (EventManager.Instance.IsOpen())
		{
			eventMasterId = EventManager.Instance.OpenEventData.event_master_id;
		}
		// Same refresh chain as Receive, but one request claims every gift, and the success step
		// receives the saved ids instead of an index.
		this.tPrezentAPI.receiveAll(eventMasterId, delegate(bool isPresentSuccess, TPrezents presents_)
		{
			if (isPresentSuccess)
			{
				this.UserStatusAPI.UserStatusUpdate(delegate(bool isStatusSuccess)
				{
					if (isStatusSuccess)
					{
						if (FooterController.instance != null)
						{
							FooterController.instance.InitGiftBoxBadge();
						}
						UserStatusManager.instance.getMypageMsgBadge();
						UserStatusManager.instance.isSetData = true;
						this.CharaAPI.CharaUpdate(delegate(bool isCharaSuccess)
						{
							if (isCharaSuccess)
							{
								if (eventMasterId != string.Empty)
								{
									this.EventAPI.GetEvent(delegate(bool isEventSuccess, bool isEvent)
									{
										LoadingManager.Instance.HiddenLoadingProcess();
										if (isEventSuccess)
										{
											if (isEvent)
											{
												EventManager.Instance.isSetData = true;
												EventManager.Instance.SetOpenEventData();
												if (EventManager.Instance.IsOpen())
												{
													StartCoroutine(EventManager.Instance.EventFinishTimeCulcurate());
												}
											}
											else
											{
												EventManager.Instance.OpenEventData = null;
												EventManager.Instance.ResetTimer();
											}
											this.ReceiveAllSuccess(eventMasterId, itemIds);
										}
										else
										{
											PopupManager.instance.ShowNetWorkErrDialog();
										}
									});
								}
								else
								{
									this.ReceiveAllSuccess(eventMasterId, itemIds);
								}
							}
							else
							{
								PopupManager.instance.ShowNetWorkErrDialog();
							}
						});
					}
					else
					{
						PopupManager.instance.ShowNetWorkErrDialog();
					}
				});
			}
			else
			{
				PopupManager.instance.ShowNetWorkErrDialog();
			}
		});
	}

	/// <summary>
	/// Hides the shared menu background only when that adapter exists, then asks the popup manager
	/// to hide this popup.
	/// </summary>
	public void tappedClosePopup()
	{
		if (CommonMenuPopupAdapter.instance != null)
		{
			CommonMenuPopupAdapter.instance.HideBg();
		}
		CommonPopupManager.instance.hiddenGiftPopup();
	}

	private void ReceiveSuccess(int index)
	{
		// The alert names the claimed gift's title; badge flags and the reload wait for the OK
		// callback, while both sound effects play as soon as the alert opens.
		PopupManager.instance.ShowAlert("アイテム受け取り完了", this.prezents[index].title + "を受け取りました。", "OK", delegate(bool isSuccessAlet)
		{
			if (isSuccessAlet)
			{
				if (!GaoTalkPushWrap.isEmpty)
				{
					GaoTalkPushWrap.isShowing = true;
				}
				// Avatar (2) and voice (3) badges are keyed by the owning character's id from
				// Chara's item data, after which the Mypage badges are refreshed if a
				// MypageController exists.
				if (this.prezents[index].item_kind.Equals("3") || this.prezents[index].item_kind.Equals("2"))
				{
					TItem dataById = Chara.instance.GetItemDataById(this.prezents[index].item_id);
					if (this.prezents[index].item_kind.Equals("3"))
					{
						PlayerPrefs.SetInt("kisekae_voice_badge" + dataById.chara_id, 1);
					}
					else if (this.prezents[index].item_kind.Equals("2"))
					{
						PlayerPrefs.SetInt("kisekae_avatar_badge" + dataById.chara_id, 1);
					}
					if (UnityEngine.Object.FindObjectOfType<MypageController>() != null)
					{
						UnityEngine.Object.FindObjectOfType<MypageController>().KisekaeBadgeSetting();
					}
				}
				if (this.prezents[index].item_kind.Equals("4") || this.prezents[index].item_kind.Equals("11"))
				{
					// Stamp kinds 4 and 11 are keyed by the item id itself rather than by a
					// character id.
					PlayerPrefs.SetInt("stamp_badge" + this.prezents[index].item_id, 1);
				}
				// Refetches and rebuilds the list, which also hides the loading overlay left
				// showing when no event refresh ran.
				this.ReLoad();
			}
		});
		SoundEffectPlayer.Instance.PlayPopupOpen();
		SoundEffectPlayer.Instance.PlayItemGet();
	}

	private void ReceiveAllSuccess(string eventMasterId, List<string> itemIds)
	{
		// Uses a generic message because several gifts may have been claimed at once.
		PopupManager.instance.ShowAlert("アイテム受け取り完了", "アイテムを受け取りました。", "OK", delegate(bool isSuccessAlet)
		{
			if (isSuccessAlet)
			{
				if (!GaoTalkPushWrap.isEmpty)
				{
					GaoTalkPushWrap.isShowing = true;
				}
				if (itemIds.Count > 0)
				{
					for (int i = 0; i < itemIds.Count; i++)
					{
						TItem dataById = Chara.instance.GetItemDataById(itemIds[i]);
						// Uses the item kind from the character data, not from the gift, because
						// only item ids were kept; coins, tickets and candy are no character's item.
						if (dataById == null)
						{
							continue;
						}
						if (dataById.item_kind.Equals("3"))
						{
							PlayerPrefs.SetInt("kisekae_voice_badge" + dataById.chara_id, 1);
						}
						else if (dataById.item_kind.Equals("2"))
						{
							PlayerPrefs.SetInt("kisekae_avatar_badge" + dataById.chara_id, 1);
						}
						else if (dataById.item_kind.Equals("4") || dataById.item_kind.Equals("11"))
						{
							PlayerPrefs.SetInt("stamp_badge" + dataById.item_id, 1);
						}
					}
					// The Mypage badge refresh runs once, after every flag in the loop has been
					// set.
					if (UnityEngine.Object.FindObjectOfType<MypageController>() != null)
					{
						UnityEngine.Object.FindObjectOfType<MypageController>().KisekaeBadgeSetting();
					}
				}
				this.ReLoad();
			}
		});
		SoundEffectPlayer.Instance.PlayPopupOpen();
		SoundEffectPlayer.Instance.PlayItemGet();
	}
}
