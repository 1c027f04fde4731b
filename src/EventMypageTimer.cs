/*
 * Counts down to the end of the event and writes the largest whole unit as plain text, then hides
 * the timer's parent when the time reaches zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EventMypageTimer : MonoBehaviour
{
    public Text Timer;
    public float RemainTime;
    private Boolean isFinishSetting = false;

    void OnEnable()
    {
        // The remaining time is recalculated every time the object is enabled, so reopening the
        // page resyncs it with EventManager.
        RemainTime = EventManager.Instance.TimeToEventEnd - EventManager.Instance.SpentTime;
        isFinishSetting = true;
    }

    void Update()
    {
        if (isFinishSetting)
        {
            RemainTime -= Time.deltaTime;
            RemainTime = Mathf.Max(RemainTime, 0.0f);

            // Values are truncated, then floored per unit. For example, 3700 s shows 1時間 and 59.9
            // s shows 59秒, while anything under 1 s takes the hide branch.
            if ((int)RemainTime >= 86400)
            {
                Timer.text = String.Format("{0:0}日", (int)System.Math.Floor(RemainTime / 86400f)).ToString();
            }
            else if ((int)RemainTime >= 3600)
            {
                Timer.text = String.Format("{0:0}時間", (int)System.Math.Floor(RemainTime / 3600f)).ToString();
            }
            else if ((int)RemainTime >= 60)
            {
                Timer.text = String.Format("{0:0}分", (int)System.Math.Floor(RemainTime / 60f)).ToString();
            }
            else if ((int)RemainTime > 0)
            {
                Timer.text = String.Format("{0:0}秒", (int)RemainTime).ToString();
            }
            else
            {
                GameObject hideTarget = Timer.transform.parent.gameObject;
                hideTarget.SetActive(false);
            }
        }
    }
}
