// Stand-in for Xft's XWeaponTrail (a weapon trail renderer): draws nothing; StopSmoothly fades it out over the
// given time and then disables it.
using UnityEngine;

namespace Xft
{
    public class XWeaponTrail : MonoBehaviour
    {
        private float stopAt = -1f;

        public bool IsStopping => stopAt >= 0f;

        public void StopSmoothly(float fadeTime)
        {
            if (!IsStopping) stopAt = Time.time + Mathf.Max(0f, fadeTime);
        }

        private void Update()
        {
            if (IsStopping && Time.time >= stopAt) { stopAt = -1f; enabled = false; }
        }
    }
}
