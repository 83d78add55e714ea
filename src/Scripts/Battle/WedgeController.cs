/*
 * Draws one wedge of the spinner and reports whether the spinner hand's angle lies inside it.
 * UpdateWedge rotates the wedge to its start angle, sets the background fill to its angular width
 * and applies the wedge mode. Hidden mode blacks out the wedge and hides its edge and label until
 * OnFinishedSpinning restores Normal. Initialise stores the colour that Normal mode restores.
 */
using UnityEngine;

namespace Battle
{
    public class WedgeController : MonoBehaviour
    {
        public string ActionType { get; private set; }

        [SerializeField]
        private UISprite background;

        [SerializeField]
        private UILabel label;

        public GameObject WedgeEdge;

        /// <summary>
        /// The colour given to Initialise, reapplied whenever the wedge returns to Normal mode.
        /// </summary>
        private Color32 color;

        private float startAngle;
        private float endAngle;

        public TweenAlpha fadeOutTween;

        public void Initialise(string actionType, string name, Color32 color)
        {
            this.color = color;

            if (background)
            {
                background.color = this.color;
            }

            if (label)
            {
                label.text = name;
            }

            ActionType = actionType;
        }

        /// <summary>
        /// The hand angle is shifted by -90 degrees and wrapped into the range 0 to 360, then
        /// tested against the half-open range from startAngle up to endAngle. Example: an angle of
        /// 45 becomes -45, then 315.
        /// </summary>
        public bool IsInWedge(float angle)
        {
            angle = (angle - 90.0f) % 360.0f;

            if (angle < 0)
            {
                angle += 360.0f;
            }

            return angle >= startAngle && angle < endAngle;
        }

        public void UpdateWedge(float startAngle, float endAngle, SpinnerData.WedgeModeType mode)
        {
            UpdateWedgePosition(startAngle, endAngle);

            UpdateBackgroundAndLabel(mode);
        }

        public void OnFinishedSpinning()
        {
            // Reveals wedges that were hidden while the spinner turned.
            UpdateBackgroundAndLabel(SpinnerData.WedgeModeType.Normal);
        }

        public void FadeOutWedge(bool fade)
        {
            // Playing the tween fades the wedge out. Resetting it returns the tween to its
            // starting point.
            if (fade)
            {
                fadeOutTween.Play();
            }
            else
            {
                fadeOutTween.ResetToBeginning();
            }
        }

        private void UpdateWedgePosition(float sAngle, float eAngle)
        {
            // Both angles are wrapped below 360.
            startAngle = sAngle % 360.0f;
            endAngle = eAngle % 360.0f;

            // A wedge that ends at 360 wraps to 0, so it is set back to 360. Example: start 270
            // and end 360 give a fill of 90/360 = 0.25.
            if (Mathf.Abs(endAngle) < 0.1f)
                endAngle = 360.0f;

            // The wedge is rotated clockwise about the z axis by its start angle, so its fill
            // begins there.
            transform.rotation = Quaternion.AngleAxis(-startAngle, Vector3.forward);
            if (background)
            {
                background.fillAmount = Mathf.Abs(startAngle - endAngle) / 360.0f;
            }
        }

        private void UpdateWedgeEdge(float eAngle, SpinnerData.WedgeModeType mode)
        {
            // The edge is rotated clockwise to the given end angle, relative to the wedge.
            WedgeEdge.transform.localRotation = Quaternion.AngleAxis(-eAngle, Vector3.forward);
            Debug.Log("Setting as - ///: - " + eAngle);
        }

        private void UpdateBackgroundAndLabel(SpinnerData.WedgeModeType mode)
        {
            switch (mode)
            {
                case SpinnerData.WedgeModeType.Normal:
                    if (background)
                    {
                        background.color = color;
                    }
                    if (WedgeEdge)
                    {
                        WedgeEdge.SetActive(true);
                    }
                    if (label)
                    {
                        label.gameObject.SetActive(true);
                    }

                    break;
                case SpinnerData.WedgeModeType.Hidden:
                    if (background)
                    {
                        // A hidden wedge is drawn black, so its action cannot be read while the
                        // spinner turns.
                        background.color = Color.black;
                    }
                    if (WedgeEdge)
                    {
                        WedgeEdge.SetActive(false);
                    }
                    if (label)
                    {
                        label.gameObject.SetActive(false);
                    }

                    break;
            }
        }
    }
}
