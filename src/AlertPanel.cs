/*
 * Shows modal alert popups over a shared mask and routes button presses back to the caller. Each
 * Show method picks one child popup as the current one, stores the caller's callback, fills its
 * text labels and then activates the mask, this panel and the popup. OnPressAcceptBtn invokes the
 * stored callback with true, then hides the popup and the mask. OnPressCancelBtn hides them
 * without invoking the callback. Only one popup and one callback are held at a time, so a second
 * Show call replaces both.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AlertPanel : MonoBehaviour
{
	public delegate void AlertCallBack(bool isSuccess);

	public GameObject AlertMask;

	public GameObject PopupLarge;

	public GameObject PopupMiddle;

	public GameObject PopupShort;

	public GameObject PopupShortCacelButton;

	public GameObject PopupSigle;

	public GameObject NoCrystalPopup;

	private GameObject SelectedPopup;

	/// <summary>
	/// Set by each Show method and read only by OnPressAcceptBtn; cancelling never invokes it, so
	/// callers never receive false.
	/// </summary>
	private AlertPanel.AlertCallBack btnCallback;

	private static AlertPanel.AlertCallBack bhp;

	private void Start()
	{
		// Keeps the panel alive across scene loads, so the network error dialog can still run its
		// callback when that callback loads the Splash scene.
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	public void ShowNetWorkErrDialog()
	{
		this.ShowSingleAlert("電波の良い所でアプリを起動してください", "再起動", delegate(bool isSuccess)
		{
			AppUtil.LoadLevel("Splash");
		});
	}

	public void ShowNoCrystalPopup(string title, string message, AlertPanel.AlertCallBack callback)
	{
		this.SelectedPopup = this.NoCrystalPopup;
		this.btnCallback = callback;
		this.ViewAlert(title, message);
	}

	public void ShowPopupLarge(string message, AlertPanel.AlertCallBack callback)
	{
		this.SelectedPopup = this.PopupLarge;
		this.btnCallback = callback;
		this.ViewAlert(message);
	}

	public void ShowPopupMiddle(string message, AlertPanel.AlertCallBack callback)
	{
		this.SelectedPopup = this.PopupMiddle;
		this.btnCallback = callback;
		this.ViewAlert(message);
	}

	public void ShowPopupShort(string message, AlertPanel.AlertCallBack callback)
	{
		this.btnCallback = null;
		this.SelectedPopup = this.PopupShort;
		this.btnCallback = callback;
		this.ViewAlert(message);
	}

	private void ViewAlert(string message)
	{
		this.AlertMask.SetActive(true);
		// Each popup must contain a child named Popup holding a MessageLabel with a Text
		// component, or this lookup fails.
		this.SelectedPopup.transform.FindChild("Popup").FindChild("MessageLabel").GetComponent<Text>().text = message;
		base.gameObject.SetActive(true);
		this.SelectedPopup.SetActive(true);
	}

	private void ViewAlert(string title, string message)
	{
		this.AlertMask.SetActive(true);
		// Only ShowNoCrystalPopup uses this overload, so only NoCrystalPopup needs a
		// MessageLabelTitle label.
		this.SelectedPopup.transform.FindChild("Popup").FindChild("MessageLabelTitle").GetComponent<Text>().text = title;
		this.SelectedPopup.transform.FindChild("Popup").FindChild("MessageLabel").GetComponent<Text>().text = message;
		base.gameObject.SetActive(true);
		this.SelectedPopup.SetActive(true);
	}

	public void ShowSingleAlert(string message, string BtnLabel, AlertPanel.AlertCallBack callback)
	{
		this.AlertMask.SetActive(true);
		this.SelectedPopup = this.PopupSigle;
		this.btnCallback = callback;
		this.PopupSigle.transform.FindChild("Popup").FindChild("MessageLabel").GetComponent<Text>().text = message;
		// The caption goes into the Text child of NoBtn, the only button this popup's text is set
		// on.
		this.PopupSigle.transform.FindChild("Popup").FindChild("NoBtn").FindChild("Text").GetComponent<Text>().text = BtnLabel;
		base.gameObject.SetActive(true);
		this.PopupSigle.SetActive(true);
	}

	public void OnPressAcceptBtn()
	{
		if (this.btnCallback != null)
		{
			// The callback runs before the popup is hidden. A callback that opens another alert
			// sets a new SelectedPopup, which the lines below then hide straight away.
			this.btnCallback(true);
		}
		if (this.SelectedPopup != null)
		{
			this.SelectedPopup.SetActive(false);
			this.SelectedPopup = null;
		}
		this.AlertMask.SetActive(false);
	}

	public void OnPressCancelBtn()
	{
		if (this.SelectedPopup != null)
		{
			this.SelectedPopup.SetActive(false);
			this.SelectedPopup = null;
		}
		// The mask is hidden even when no popup is current, while this panel's own GameObject
		// stays active.
		this.AlertMask.SetActive(false);
	}
}
