/*
 * Chooses which of three headers is visible, once at Start and then once per second. Only the Talk
 * scene, after the tutorial, shows an event header; before the tutorial is finished, the plain
 * header is forced on in every scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventMenuSwitcher : MonoBehaviour
{
    public GameObject Header;
    public GameObject EventHeader;
    public GameObject EventGemHeader;

    /// <summary>
    /// Seconds left until the next header check.
    /// </summary>
    private float TimeLeft = 1; 

	void Start () {
        SwitchMenu();
	}

    void Update() {
        TimeLeft -= Time.deltaTime;

        // Resetting to 1 instead of adding drops any overshoot, so checks happen at least one
        // second apart.
        if (TimeLeft <= 0)
        {
            TimeLeft = 1;
            SwitchMenu();
        }
    }

    // Header, EventHeader 전환
    private void SwitchMenu()
    {
        // EventMap 에서는 튜토리얼 중에 isOpenEvent: false 가 된다면
        // Header, EventGemHeader, EventHeader 전부 active false 가 되므로
        // Switcher 는 EventMap 이 아닌 Talk에서만 사용한다.

        if (Me.instance.isFinishTutorial()) {
            // Outside the Talk scene, once the tutorial is finished, the headers are left exactly
            // as they were.
            if (LoadingManager.Instance.IsMatchSceneName("Talk")) {
                if (EventManager.Instance.IsOpen())
                {
                    if (EventManager.Instance.IsMap(EventManager.Instance.OpenEventData.event_master_id)) {  // EventMap
                        Header.SetActive(false);
                        EventHeader.SetActive(false);
                        EventGemHeader.SetActive(true);
                    } 
                    else if (EventManager.Instance.IsTalk(EventManager.Instance.OpenEventData.event_master_id)) {    // EventTalk
                        Header.SetActive(false);
                        EventHeader.SetActive(true);
                        EventGemHeader.SetActive(false);
                    }
                }else{
                    Header.SetActive(true);
                    EventHeader.SetActive(false);
                    EventGemHeader.SetActive(false);
                }
            }
        }else{
            Header.SetActive(true);
            EventHeader.SetActive(false);
            EventGemHeader.SetActive(false);
        }
    }
}
