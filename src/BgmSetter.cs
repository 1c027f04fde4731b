/*
 * Picks a background track when its object is enabled, from Inspector flags checked in a fixed
 * order: main, main_arrange, gacha, gacha_anime, msg, and main again when none is set, so only the
 * first true flag counts. For each choice it asks BgmPlayer to switch when the source is empty or
 * holds another clip. It resumes the clip with a plain Play when it is the right one but stopped,
 * and does nothing when it is already playing. BgmPlayer.instance must exist with an AudioSource
 * before this object is enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// シーンのBGMを再生するスクリプト
/// </summary>
public class BgmSetter : MonoBehaviour
{
    public bool main;
    public bool main_arrange;

    public bool gacha;
    public bool gacha_anime;

    public bool msg;

    /// <summary>
    /// Runs on every enable, not only at scene start, so reactivating an object re-checks the
    /// music.
    /// </summary>
    void OnEnable()
    {
        AudioSource audio = BgmPlayer.instance.GetComponent<AudioSource>();

        if (main)
        {
            if (audio.clip == null)
            {
                BgmPlayer.instance.SetBGMOnSameScene("main");
            }
            else if (!audio.clip.name.Equals("main"))
            {
                BgmPlayer.instance.SetBGMOnSameScene("main");
            }
            else if (!audio.isPlaying)
            {
                // A direct Play skips the fade and uses whatever volume the source already holds.
                audio.Play();
            }
        }
        else if (main_arrange)
        {
            if (audio.clip == null)
            {
                BgmPlayer.instance.SetBGMOnSameScene("main_arrange");
            }
            else if (!audio.clip.name.Equals("main_arrange"))
            {
                BgmPlayer.instance.SetBGMOnSameScene("main_arrange");
            }
            else if (!audio.isPlaying)
            {
                audio.Play();
            }
        }
        else if (gacha)
        {
            // While an event is open the event variant is requested; its name carries the "event"
            // text that SetBGMClipPlay checks before using the event's master id.
            if (EventManager.Instance.IsOpen())
            {
                string eventAudio = "event_gacha";
                if (audio.clip == null)
                {
                    BgmPlayer.instance.SetBGMOnSameScene(eventAudio);
                }
                else if (!audio.clip.name.Equals(eventAudio))
                {
                    BgmPlayer.instance.SetBGMOnSameScene(eventAudio);
                }
                else if (!audio.isPlaying)
                {
                    audio.Play();
                }
            }
            else
            {
                if (audio.clip == null)
                {
                    BgmPlayer.instance.SetBGMOnSameScene("gacha");
                }
                else if (!audio.clip.name.Equals("gacha"))
                {
                    BgmPlayer.instance.SetBGMOnSameScene("gacha");
                }
                else if (!audio.isPlaying)
                {
                    audio.Play();
                }
            }
        }
        else if (gacha_anime)
        {
            if (audio.clip == null)
            {
                BgmPlayer.instance.SetBGMOnSameScene("gacha_anime");
            }
            else if (!audio.clip.name.Equals("gacha_anime"))
            {
                BgmPlayer.instance.SetBGMOnSameScene("gacha_anime");
            }
            else if (!audio.isPlaying)
            {
                audio.Play();
            }
        }
        else if (msg)
        {
            // Same event switch as for gacha, with the talk track.
            if (EventManager.Instance.IsOpen())
            {
                string eventAudio = "event_talk";

                if (audio.clip == null)
                {
                    BgmPlayer.instance.SetBGMOnSameScene(eventAudio);
                }
                else if (!audio.clip.name.Equals(eventAudio))
                {
                    BgmPlayer.instance.SetBGMOnSameScene(eventAudio);
                }
                else if (!audio.isPlaying)
                {
                    audio.Play();
                }
            }
            else
            {
                if (audio.clip == null)
                {
                    BgmPlayer.instance.SetBGMOnSameScene("msg");
                }
                else if (!audio.clip.name.Equals("msg"))
                {
                    BgmPlayer.instance.SetBGMOnSameScene("msg");
                }
                else if (!audio.isPlaying)
                {
                    audio.Play();
                }
            }
        }
        else
        {
            // No flag set falls back to the main track, exactly as main does.
            if (audio.clip == null)
            {
                BgmPlayer.instance.SetBGMOnSameScene("main");
            }
            else if (!audio.clip.name.Equals("main"))
            {
                BgmPlayer.instance.SetBGMOnSameScene("main");
            }
            else if (!audio.isPlaying)
            {
                audio.Play();
            }
        }

    }
}
