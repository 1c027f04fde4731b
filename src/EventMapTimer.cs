/*
 * Counts down to the end of the event frame by frame and shows only the largest whole unit (days,
 * hours, minutes or seconds) as coloured rich text. Once the time is used up, it hides the timer's
 * parent object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EventMapTimer : MonoBehaviour
{
	public Text Timer;
	public float RemainTime;
	private Boolean isFinishSetting = false;

	void Start () {
        // The remaining time is read from EventManager only once; after that it drifts by frame
        // time alone.
        RemainTime = EventManager.Instance.TimeToEventEnd - EventManager.Instance.SpentTime;
		isFinishSetting = true;
	}

	void Update () {
        if (isFinishSetting) {
            RemainTime -= Time.deltaTime;
            RemainTime = Mathf.Max(RemainTime, 0.0f);

            // Checks run from the largest unit down, using floored values. For example, 90000 s
            // shows 1日 and 5000 s shows 1時間. A value of 0.5 s truncates to 0 and takes the hide
            // branch.
            if ((int)RemainTime >= 86400) {
                Timer.text = String.Format("あと<color=#FFFF25>{0:0}日</color>", (int)System.Math.Floor(RemainTime / 86400f)).ToString();
            } else if ((int)RemainTime >= 3600) {
                Timer.text = String.Format("あと<color=#FFFF25>{0:0}時間</color>", (int)System.Math.Floor(RemainTime / 3600f)).ToString();
            }
            else if ((int)RemainTime >= 60) {
                Timer.text = String.Format("あと<color=#FFFF25>{0:0}分</color>", (int)System.Math.Floor(RemainTime / 60f)).ToString();
            } else if ((int)RemainTime > 0) {
                Timer.text = String.Format("あと<color=#FFFF25>{0:0}秒</color>", (int)RemainTime).ToString();
            }
            else {
                GameObject hideTarget = Timer.transform.parent.gameObject;
				hideTarget.SetActive(false);
            }
        }
	}
}
