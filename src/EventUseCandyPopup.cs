/*
 * Shows a Unity popup where the player picks how many event candies to spend and previews the
 * points they would add before confirming. Each time the object is enabled, Init clears the
 * pending gain, rewires the five buttons, and fades and scales the panel in before filling the
 * heart that shows current progress. The plus, minus, all and reset handlers share one running
 * preview total, PreAddLoversPoint, and animate the add heart and the "now / necessary" text from
 * the old preview to the new one. The confirm handler hands the chosen count to another popup, and
 * every handler closes this popup when the candy stock is zero or less.
 */
using Api;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EventUseCandyPopup : MonoBehaviour
{
	/// <summary>
	/// Runs Init on every enable, so state left from an earlier opening does not carry over.
	/// </summary>
	private void OnEnable()
	{
		this.Init();
	}

	private void Init()
	{
		// The preview starts at zero so the add heart and the counter begin from the stored point
		// total.
		this.PreAddLoversPoint = 0;
		this.UseCandyLoversCount.text = EventManager.Instance.GetNowPoint() + " / " + EventManager.Instance.GetNecessaryPoint();
		this.UseCandyCandyCount.text = "所持数 : " + EventManager.Instance.OpenEventData.event_candy;
		this.UseCandyAddCount.text = "0";
		this.UseCandyHeartNow.fillAmount = 0f;
		this.UseCandyHeartAdd.fillAmount = 0f;
		// Listeners are cleared before they are added, because Init runs on every enable and would
		// otherwise stack handlers so that one click fires several times.
		this.UseCandyAddBtn.onClick.RemoveAllListeners();
		this.UseCandyRemoveBtn.onClick.RemoveAllListeners();
		this.UseCandyAllBtn.onClick.RemoveAllListeners();
		this.UseCandyResetBtn.onClick.RemoveAllListeners();
		this.UseCandyOkBtn.onClick.RemoveAllListeners();
		this.UseCandyAddBtn.onClick.AddListener(delegate()
		{
			this.PlusAmount(this.UseCandyAddCount);
		});
		this.UseCandyRemoveBtn.onClick.AddListener(delegate()
		{
			this.MinusAmount(this.UseCandyAddCount);
		});
		this.UseCandyAllBtn.onClick.AddListener(delegate()
		{
			this.UseAllCandy(this.UseCandyAddCount);
		});
		this.UseCandyResetBtn.onClick.AddListener(delegate()
		{
			this.UseResetCandy(this.UseCandyAddCount);
		});
		this.UseCandyOkBtn.onClick.AddListener(delegate()
		{
			this.UseSelectedCandy(this.UseCandyAddCount, base.gameObject);
		});
		// The panel fades from alpha 0 to 1 and shrinks from scale 1.4 to 1 over 0.2 seconds, and
		// the now heart starts filling only after that animation ends.
		base.StartCoroutine(this.DoLerpAlphaScale(base.gameObject.GetComponent<CanvasGroup>(), 0f, 1f, 1.4f, 1f, 0.2f, delegate
		{
			float @float = (float)int.Parse(EventManager.Instance.GetNowPoint());
			float float2 = (float)int.Parse(EventManager.Instance.GetNecessaryPoint());
			// For example, 30 points now out of 120 necessary fills the now heart to 0.25.
			float percent = @float / float2;
			base.StartCoroutine(this.DoLerpFillAmount(this.UseCandyHeartNow, 0f, percent, 0.5f, delegate
			{
			}));
		}));
	}

	/// <summary>
	/// Raises the selected count by one, but only while it is below the owned candy count.
	/// </summary>
	public void PlusAmount(Text amount)
	{
		if (int.Parse(EventManager.Instance.OpenEventData.event_candy) <= 0)
		{
			CommonMenuPopupAdapter.instance.HideEventUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveEventCandy();
		}
		else if (int.Parse(amount.text) < int.Parse(EventManager.Instance.OpenEventData.event_candy))
		{
			UnityEngine.Debug.Log(amount.text);
			amount.text = (int.Parse(amount.text) + 1).ToString();
			// The "from" values are taken before the preview grows, so the animation runs from the
			// old total to the new one. For example, with 30 now and a preview of 20, the counter
			// runs from 50 to 60, and with 120 necessary the add heart moves from about 0.417 to
			// 0.5.
			float @float = (float)int.Parse(EventManager.Instance.GetNowPoint()) + (float)this.PreAddLoversPoint;
			int num = int.Parse(EventManager.Instance.GetNowPoint()) + this.PreAddLoversPoint;
			this.PreAddLoversPoint += this.CandyLoversPointUpCount;
			float float2 = (float)int.Parse(EventManager.Instance.GetNowPoint()) + (float)this.PreAddLoversPoint;
			int num2 = int.Parse(EventManager.Instance.GetNowPoint()) + this.PreAddLoversPoint;
			float float3 = (float)int.Parse(EventManager.Instance.GetNecessaryPoint());
			float percent = @float / float3;
			float percent2 = float2 / float3;
			base.StartCoroutine(this.DoLerpFillAmount(this.UseCandyHeartAdd, percent, percent2, 0.2f, delegate
			{
			}));
			base.StartCoroutine(this.DoLerpNumber(this.UseCandyLoversCount, num, num2, 0.2f, delegate
			{
			}));
		}
	}

	/// <summary>
	/// Mirrors PlusAmount: the count never drops below zero, and each step takes one candy's worth
	/// of points off the preview.
	/// </summary>
	public void MinusAmount(Text amount)
	{
		if (int.Parse(EventManager.Instance.OpenEventData.event_candy) <= 0)
		{
			CommonMenuPopupAdapter.instance.HideEventUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveEventCandy();
		}
		else if (int.Parse(amount.text) > 0)
		{
			UnityEngine.Debug.Log(amount.text);
			amount.text = (int.Parse(amount.text) - 1).ToString();
			float @float = (float)int.Parse(EventManager.Instance.GetNowPoint()) + (float)this.PreAddLoversPoint;
			int num = int.Parse(EventManager.Instance.GetNowPoint()) + this.PreAddLoversPoint;
			this.PreAddLoversPoint -= this.CandyLoversPointUpCount;
			float float2 = (float)int.Parse(EventManager.Instance.GetNowPoint()) + (float)this.PreAddLoversPoint;
			int num2 = int.Parse(EventManager.Instance.GetNowPoint()) + this.PreAddLoversPoint;
			float float3 = (float)int.Parse(EventManager.Instance.GetNecessaryPoint());
			float percent = @float / float3;
			float percent2 = float2 / float3;
			base.StartCoroutine(this.DoLerpFillAmount(this.UseCandyHeartAdd, percent, percent2, 0.2f, delegate
			{
			}));
			base.StartCoroutine(this.DoLerpNumber(this.UseCandyLoversCount, num, num2, 0.2f, delegate
			{
			}));
		}
	}

	public void UseAllCandy(Text amount)
	{
		if (int.Parse(EventManager.Instance.OpenEventData.event_candy) <= 0)
		{
			CommonMenuPopupAdapter.instance.HideEventUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveEventCandy();
		}
		else
		{
			float @float = (float)int.Parse(EventManager.Instance.GetNowPoint()) + (float)this.PreAddLoversPoint;
			int num = int.Parse(EventManager.Instance.GetNowPoint()) + this.PreAddLoversPoint;
			// Adds one candy's worth for each owned candy that is not yet selected. For example,
			// owning 7 with 3 selected adds 4 × 10 = 40, so the preview then covers all 7 candies.
			this.PreAddLoversPoint += this.CandyLoversPointUpCount * (int.Parse(EventManager.Instance.OpenEventData.event_candy) - int.Parse(amount.text));
			amount.text = EventManager.Instance.OpenEventData.event_candy;
			float float2 = (float)int.Parse(EventManager.Instance.GetNowPoint()) + (float)this.PreAddLoversPoint;
			int num2 = int.Parse(EventManager.Instance.GetNowPoint()) + this.PreAddLoversPoint;
			float float3 = (float)int.Parse(EventManager.Instance.GetNecessaryPoint());
			float percent = @float / float3;
			float percent2 = float2 / float3;
			base.StartCoroutine(this.DoLerpFillAmount(this.UseCandyHeartAdd, percent, percent2, 0.3f, delegate
			{
			}));
			base.StartCoroutine(this.DoLerpNumber(this.UseCandyLoversCount, num, num2, 0.3f, delegate
			{
			}));
		}
	}

	public void UseResetCandy(Text amount)
	{
		if (int.Parse(EventManager.Instance.OpenEventData.event_candy) <= 0)
		{
			CommonMenuPopupAdapter.instance.HideEventUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveEventCandy();
		}
		else
		{
			float @float = (float)int.Parse(EventManager.Instance.GetNowPoint()) + (float)this.PreAddLoversPoint;
			int num = int.Parse(EventManager.Instance.GetNowPoint()) + this.PreAddLoversPoint;
			// Removes one candy's worth per selected candy, which brings the preview back to zero
			// while it has kept pace with the count.
			this.PreAddLoversPoint -= this.CandyLoversPointUpCount * int.Parse(amount.text);
			amount.text = "0";
			float float2 = (float)int.Parse(EventManager.Instance.GetNowPoint()) + (float)this.PreAddLoversPoint;
			int num2 = int.Parse(EventManager.Instance.GetNowPoint()) + this.PreAddLoversPoint;
			float float3 = (float)int.Parse(EventManager.Instance.GetNecessaryPoint());
			float percent = @float / float3;
			float percent2 = float2 / float3;
			base.StartCoroutine(this.DoLerpFillAmount(this.UseCandyHeartAdd, percent, percent2, 0.3f, delegate
			{
			}));
			base.StartCoroutine(this.DoLerpNumber(this.UseCandyLoversCount, num, num2, 0.3f, delegate
			{
			}));
		}
	}

	/// <summary>
	/// Does nothing when no candy is selected. Otherwise it closes this popup and passes the count
	/// and the per-candy points on.
	/// </summary>
	public void UseSelectedCandy(Text amount, GameObject go)
	{
		if (int.Parse(EventManager.Instance.OpenEventData.event_candy) <= 0)
		{
			CommonMenuPopupAdapter.instance.HideEventUseCandyPopup();
			PopupManager.instance.ShowSelectDontHaveEventCandy();
		}
		else if (int.Parse(amount.text) > 0)
		{
			CommonMenuPopupAdapter.instance.HideEventUseCandyPopup();
			// The preview is cleared here because the next opening starts over from Init in any
			// case.
			this.PreAddLoversPoint = 0;
			PopupManager.instance.ShowSelectUseEventCandy(amount.text, this.CandyLoversPointUpCount);
		}
	}

	/// <summary>
	/// Activates the object, then each frame sets alpha and a uniform scale from the elapsed time.
	/// Mathf.Lerp clamps its fraction, so a last frame that runs past the time does not overshoot.
	/// The values are then set exactly to their targets before the optional callback runs.
	/// </summary>
	public IEnumerator DoLerpAlphaScale(CanvasGroup c, float fromAlpha, float toAlpha, float fromScale, float toScale, float time, EventUseCandyPopup.Action callback)
	{
		float timer = 0f;
		c.gameObject.SetActive(true);
		c.alpha = fromAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(fromScale, fromScale);
		while (timer <= time)
		{
			timer += Time.deltaTime;
			c.alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
			c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(fromScale, toScale, timer / time), Mathf.Lerp(fromScale, toScale, timer / time));
			yield return null;
		}
		c.alpha = toAlpha;
		c.gameObject.GetComponent<RectTransform>().localScale = new Vector2(toScale, toScale);
		if (callback != null)
		{
			callback();
		}
		yield break;
	}

	/// <summary>
	/// Animates an image fill with the same per-frame, clamped timing and then invokes the optional
	/// callback.
	/// </summary>
	public IEnumerator DoLerpFillAmount(Image i, float now, float to, float time, EventUseCandyPopup.HeartAction callback)
	{
		float timer = 0f;
		i.fillAmount = now;
		while (timer <= time)
		{
			timer += Time.deltaTime;
			i.fillAmount = Mathf.Lerp(now, to, timer / time);
			yield return null;
		}
		i.fillAmount = to;
		if (callback != null)
		{
			callback();
		}
		yield break;
	}

	/// <summary>
	/// The necessary point text is read once at the start. Each frame writes the interpolated
	/// value, cast to int, which truncates, followed by " / " and that total.
	/// </summary>
	public IEnumerator DoLerpNumber(Text t, int now, int to, float time, EventUseCandyPopup.NumberAction callback)
	{
		float timer = 0f;
		string next = EventManager.Instance.GetNecessaryPoint();
		t.text = string.Empty + now;
		while (timer <= time)
		{
			timer += Time.deltaTime;
			t.text = (int)Mathf.Lerp((float)now, (float)to, timer / time) + " / " + next;
			yield return null;
		}
		t.text = to + " / " + next;
		if (callback != null)
		{
			callback();
		}
		yield break;
	}

	public Text UseCandyCandyCount;

	public Text UseCandyLoversCount;

	public Text UseCandyAddCount;

	public Button UseCandyRemoveBtn;

	public Button UseCandyAddBtn;

	public Button UseCandyResetBtn;

	public Button UseCandyAllBtn;

	public Button UseCandyOkBtn;

	public Image UseCandyHeartNow;

	public Image UseCandyHeartAdd;

	/// <summary>
	/// The points the current selection would add, kept at ten per selected candy by the button
	/// handlers.
	/// </summary>
	private int PreAddLoversPoint;

	private TItemAPI tItem;

	/// <summary>
	/// The points one candy is worth. It drives every preview step and is passed to the
	/// confirmation popup.
	/// </summary>
	private int CandyLoversPointUpCount = 10;

	/// <summary>
	/// Callback types for the three coroutines. Every call in this class passes an empty body.
	/// </summary>
	public delegate void Action();

	public delegate void HeartAction();

	public delegate void NumberAction();
}
