/*
 * Runs a countdown widget for level transitions. A caller first stores the countdown, the
 * destination text and a portal trigger. ShowTimer then slides the widget in with a position tween
 * and starts a coroutine that fills a sprite and spins an indicator over the stored time. Hiding
 * stops that coroutine and empties the fill, and a click forwards to the stored trigger's
 * transition. The static instance points at whichever controller woke last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelTransitionController : MonoBehaviour
{
    public static LevelTransitionController instance;
    public RoomPortalTrigger roomPortalTrigger;
    public UILabel countdownTimerLabel;
    public UILabel jumpDestinationLabel;
    public TweenPosition tweenPosition;
    public bool showing;
    public Spin spin;
    public UISprite blueFill;

    private void Awake()
    {
        LevelTransitionController.instance = this;
    }

    public void ClickEvent()
    {
        if (this.roomPortalTrigger)
        {
            this.roomPortalTrigger.MakeTransition();
        }
    }

    /// <summary>
    /// The showing flag guards each branch, so repeated calls with the same argument leave the
    /// tween where it is; each Toggle reverses its direction.
    /// </summary>
    public void ShowTimer(bool show)
    {
        if (show)
        {
            if (this.showing)
            {
                return;
            }
            base.StartCoroutine("FillBlue");
            this.tweenPosition.Toggle();
            this.showing = !this.showing;
        }
        else if (this.showing)
        {
            this.tweenPosition.Toggle();
            this.showing = !this.showing;
            base.StopCoroutine("FillBlue");
            this.ResetBlue();
        }
    }

    /// <summary>
    /// Runs 100 steps, each adding 0.01 fill and turning the spinner by minus 360 degrees times the
    /// fill, so a full sprite matches one full turn. With totalTime 2, each step waits 0.02 s.
    /// </summary>
    private IEnumerator FillBlue()
    {
        float fillIncrements = totalTime / 100f;
        this.spin.ZeroRotation();
        for (int i = 0; i < 100; i++)
        {
            this.blueFill.fillAmount += 1f / 100f;
            this.spin.transform.rotation = Quaternion.Euler(0f, 0f, this.blueFill.fillAmount * 360f * -1f);
            yield return new WaitForSeconds(fillIncrements);
        }
    }

    private void ResetBlue()
    {
        this.blueFill.fillAmount = 0f;
    }

    /// <summary>
    /// Only this overload stores the trigger and the fill duration, so call it before
    /// ShowTimer(true) for the new time to take effect.
    /// </summary>
    public void setCountdownTimer(int c, string j, RoomPortalTrigger r)
    {
        this.roomPortalTrigger = r;
        if (this.countdownTimerLabel)
        {
            this.countdownTimerLabel.text = c.ToString();
        }
        this.jumpDestinationLabel.text = j;
        totalTime = c;
    }

    public void setCountdownTimer(int c, string j)
    {
        if (this.countdownTimerLabel)
        {
            this.countdownTimerLabel.text = c.ToString();
        }
        this.jumpDestinationLabel.text = j;
    }

    public void setCountdownTimer(int c)
    {
        if (this.countdownTimerLabel)
        {
            this.countdownTimerLabel.text = c.ToString();
        }
    }

    private float totalTime = 2f;
}
