/*
 * Shows the open event's gem count in a header, left-padded with grey zeros to five characters,
 * and redraws it whenever Update sees the stored string differ from the event data.
 */
using System;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class EventMapHeaderController : MonoBehaviour
{
  [SerializeField] Text Gems;

  string GemCount;
  bool isInit = false;

  void Awake()
  {
    Init();
  }

  public void Init()
  {
    GemCount = EventManager.Instance.OpenEventData.event_gem;
    SetGemCount();

    isInit = true;
  }

  void Update()
  {
    if (isInit)
    {
      if (!GemCount.Equals(EventManager.Instance.OpenEventData.event_gem))
      {
        SetGemCount();
      }
    }
  }

  private void SetGemCount()
  {
    GemCount = EventManager.Instance.OpenEventData.event_gem;
    // For "37", zeroCnt is 3 and the text becomes grey "000" then "37"; a count of five or more
    // characters gives zero or a negative value, so no zeros are added.
    int zeroCnt = 5 - GemCount.Length;
    string zeroStr = ZeroCountUpReturn(zeroCnt);

    Gems.text = "<color=#666666>" + zeroStr + "</color>" + GemCount;
  }

  public void OnClickAddGems()
  {
    CommonPopupManager.instance.viewShopCandyPopup();
  }

  public void OnClickShowEventInfo()
  {
    EventMapPopupController.Instance.ShowEventWebInfoPopup();
  }

  private string ZeroCountUpReturn(int cnt)
  {
    string zeroStr = string.Empty;

    if (cnt > 0)
    {
      for (int i = 0; i < cnt; i++)
      {
        zeroStr += "0";
      }
    }

    return zeroStr;
  }
}
