/*
 * Gives scene objects plain instance methods that each forward to the same-named method on the
 * persistent SoundEffectPlayer.Instance, so the caller needs no reference to the player object
 * itself. Any call throws NullReferenceException if no SoundEffectPlayer has woken yet.
 */
using UnityEngine;

public class SoundEffectAdapter : MonoBehaviour
{

    public void PlayOk()
    {
        SoundEffectPlayer.Instance.PlayOk();
    }
    public void PlayCancel()
    {
        SoundEffectPlayer.Instance.PlayCancel();
    }
    public void PlayDecision()
    {
        SoundEffectPlayer.Instance.PlayDecision();
    }
    public void PlayPopupOpen()
    {
        SoundEffectPlayer.Instance.PlayPopupOpen();
    }
    public void PlayPopupClose()
    {
        SoundEffectPlayer.Instance.PlayPopupClose();
    }
    public void PlayItemGet()
    {
        SoundEffectPlayer.Instance.PlayItemGet();
    }
    public void PlayGachaGet()
    {
        SoundEffectPlayer.Instance.PlayGachaGet();
    }
    public void PlayCongratulation()
    {
        SoundEffectPlayer.Instance.PlayCongratulation();
    }
    public void PlayLevelUp()
    {
        SoundEffectPlayer.Instance.PlayLevelUp();
    }
    public void PlayPowerUp()
    {
        SoundEffectPlayer.Instance.PlayPowerUp();
    }
    public void PlayTouch()
    {
        SoundEffectPlayer.Instance.PlayTouch();
    }
    /// <summary>
    /// Starts a looping sound; nothing here stops it, so it runs until SoundEffectPlayer.StopEffect
    /// is called.
    /// </summary>
    public void PlayIncomingCall()
    {
        SoundEffectPlayer.Instance.PlayIncomingCall();
    }
    public void PlayIncomingMsg()
    {
        SoundEffectPlayer.Instance.PlayIncomingMsg();
    }
    public void PlayStamp()
    {
        SoundEffectPlayer.Instance.PlayStamp();
    }
    public void PlayStampOnChat()
    {
        SoundEffectPlayer.Instance.PlayStampOnChat();
    }
    public void PlayPaint()
    {
        SoundEffectPlayer.Instance.PlayPaint();
    }
    public void PlaySlide()
    {
        SoundEffectPlayer.Instance.PlaySlide();
    }
}
