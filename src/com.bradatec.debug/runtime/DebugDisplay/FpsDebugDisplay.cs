/*
 * Shows a frame rate averaged over half-second windows on the attached label, coloured by how low
 * the rate is.
 */
using UnityEngine;

namespace com.bradatec.debug
{
    [RequireComponent( typeof(UILabel) )]
    public class FpsDebugDisplay : MonoBehaviour
    {
        //--------------------------------------------------------------------------------------------------------------
        #region Private

        private UILabel label;

        const float UpdateInterval = 0.5f;

        float accum = 0f;
        int frames = 0;
        float timeleft;

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region MonoBehaviourMessages

        void Awake()
        {
            label = GetComponent<UILabel>();

            timeleft = UpdateInterval;
        }

        void Update()
        {
            timeleft -= Time.deltaTime;
            // Adds this frame's instantaneous rate scaled by timeScale. At 60 fps with timeScale
            // 1, 30 frames add 1800 in half a second, so the average is 60.
            accum += Time.timeScale / Time.deltaTime;
            ++frames;

            if(timeleft <= 0f)
            {
                float fps = accum / frames;


                label.text = string.Format( "{0:F2} FPS", fps );

                // Below 10 the text is red, from 10 up to 30 it is yellow, and at 30 or above it
                // is white.
                if(fps < 30)
                {
                    label.color = fps < 10 ? Color.red : Color.yellow;
                }
                else
                {
                    label.color = Color.white;
                }

                timeleft = UpdateInterval;
                accum = 0f;
                frames = 0;
            }
        }

        #endregion
    }
}
