/*
 * Animates a gauge with three positions: empty, mid and full. Each position has a hover tween, and
 * each step between neighbouring positions has a transition tween. SetGauge chooses a transition
 * by comparing the new level with the previous one. The finish callback of each transition then
 * starts the hover tween of the position where it ends.
 */
using UnityEngine;

public class GaugeAnimationController : MonoBehaviour
{
    public TweenRotation gaugeNil;
    public TweenRotation gaugeMid;
    public TweenRotation gaugeFull;

    public TweenRotation gaugeNilToMid;
    public TweenRotation gaugeMidToFull;
    public TweenRotation gaugeFullToMid;
    public TweenRotation gaugeMidToNil;
    private float currentLevel;
    public TweenRotation currentState;

    public bool test; 
    
    void Start()
    { 
        currentLevel = 0;
        currentState = gaugeNil;
        gaugeNil.PlayForward();
        gaugeNilToMid.onFinished.Add(new EventDelegate(gaugeMidHover));
        gaugeMidToNil.onFinished.Add(new EventDelegate(gaugeNilHover));
        gaugeMidToFull.onFinished.Add(new EventDelegate(gaugeFullHover));
        gaugeFullToMid.onFinished.Add(new EventDelegate(gaugeMidHover));
    }


    /// <summary>
    /// Rising into [0.5, 1) plays empty to mid, and rising to 1 or more plays mid to full. Falling
    /// into [0.5, 1) plays full to mid, and falling below 0.5 plays mid to empty. For example,
    /// going from 0.25 to 0.75 plays empty to mid with a hiss. An equal level plays nothing, and
    /// only rising steps make sounds.
    /// </summary>
    public void SetGauge(float level, bool playsounds = true)
    {
        if (level > this.currentLevel)
        {
            if(level >= .5 && level < 1)
            {
                gaugeNil.enabled = false;
                gaugeNilToMid.ResetToBeginning();
                gaugeNilToMid.PlayForward();
                if (playsounds)
                {
                    AudioService.Instance.UI.PlayUIAudio("GaugeHiss", 0);
                }

            }
            if(level >= 1)
            {
                gaugeMid.enabled = false;

                gaugeMidToFull.ResetToBeginning();
                gaugeMidToFull.PlayForward();
                if (playsounds)
                {
                    AudioService.Instance.UI.PlayUIAudio("GaugeHiss", 0);
                    AudioService.Instance.UI.PlayUIAudio("AetherBubbles", 0);
                }
            }
        }
        else if (level < this.currentLevel)
        {
            if( level < 1 && level >= .5)
            {
                gaugeFull.enabled = false;
                gaugeFullToMid.ResetToBeginning();
                gaugeFullToMid.PlayForward();
                
            }
            if(level < .5)
            {
	            gaugeMid.enabled = false;
                gaugeMidToNil.ResetToBeginning();
                gaugeMidToNil.PlayForward();
            }
        }
        // The level is stored even when no tween played, so the next call compares against it.
        currentLevel = level;
    }

    void gaugeNilHover()
    {
        gaugeNil.PlayForward();
    }
    void gaugeMidHover()
    {
        gaugeMid.PlayForward();
    }
    void gaugeFullHover()
    {
        gaugeFull.PlayForward();
    }
}
