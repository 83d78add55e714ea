/*
 * Drives one clickable area on the map. It shows or hides the travel icon, engine and aether swirl
 * from RegionData, glows and spins the travel icon on hover, and passes itself to the WarpPanel
 * when the press is released. The Spin components are looked up in children on first use and
 * cached. When the pointer leaves while the panel is closed, a coroutine eases the icon back to a
 * fixed rotation. SetToStandingPosition restarts that coroutine by name, so only one runs at a
 * time.
 */
using UnityEngine;
using InteractionSystem;
using System.Collections;

namespace Map
{
    public class Region : MonoBehaviour
    {
        public GameObject TravelIconObject;
        private Spin _travelIconSpin;
        public GameObject GlowObject;
        public GameObject EngineObject;
        private Spin _EngineIconSpin;
        public GameObject AetherSwirlObject;

        private bool _istravelable = false;
        private bool _engineVisible = false;
        private bool _aetherSwirling = false;
        private BoxCollider collider;

        public string title;
        public string description;
        public string imageKey;
        public string warpLocationKey;
        public string spawnPoint;
        public GameObject WarpPanel;

        /// <summary>
        /// Cached on first use; if no Spin is found, the lookup repeats on every access.
        /// </summary>
        public Spin travelIconSpin { get { if (_travelIconSpin == null) { _travelIconSpin = TravelIconObject.GetComponentInChildren<Spin>(); } return _travelIconSpin; } }
        public Spin EngineIconSpin { get { if (_EngineIconSpin == null) { _EngineIconSpin = EngineObject.GetComponentInChildren<Spin>(); } return _EngineIconSpin; } }
        public bool _isKnown = true;


        /// <summary>
        /// Setting false hides the sprite and disables the BoxCollider, so the region can no longer
        /// be hovered or pressed; setting true does not turn them back on.
        /// </summary>
        public bool isKnown
        {
            get { return _isKnown;  }
            set {
                _isKnown = value;
                if (!_isKnown)
                {
                    Debug.LogError("DIsabling the region" + GetComponent<UISprite>().spriteName);
                    GetComponent<UISprite>().enabled = false;
                    GetComponent<BoxCollider>().enabled = false;
                    
                }
            }
            
        }

        public bool istravelable
        {
            get { return _istravelable; }
            // The travel icon is active exactly when the region is travelable.
            set { TravelIconObject.SetActive(_istravelable = value); _istravelable = value; }
        }
        public bool engineVisible
        {
            get { return _engineVisible; }
            set { _engineVisible = value; EngineObject.SetActive(_engineVisible = value); }
        }
        public bool aetherSwirling
        {
            get { return _aetherSwirling; }
            set
            {
                _aetherSwirling = value;
                AetherSwirlObject.SetActive(value);
                // The particles are played only if the swirl object is active in itself after the
                // change.
                if (AetherSwirlObject.activeSelf) AetherSwirlObject.GetComponentInChildren<ParticleSystem>().Play();
            }
        }

        void Awake()
        {
            collider = GetComponent<BoxCollider>();
        }

        void Start()
        {
            GlowObject.SetActive(false);
            // Both icons start still; hover and the WarpPanel set their speed later.
            if (travelIconSpin)
                travelIconSpin.SetRotationsPerSecond(Vector3.zero);
            if (EngineIconSpin)
                EngineIconSpin.SetRotationsPerSecond(Vector3.zero);
        }

        void OnPress(bool isPressed)
        {
            // Acts on release, not on press.
            if (!isPressed)
            {
                WarpPanel.GetComponent<WarpPanel>().SendRegionDetails(this, TravelIconObject.transform.position);
                AudioService.Instance.UI.PlayUIAudio("QuestPanelClick");
                AudioService.Instance.UI.PlayUIAudio("MapLocationOpen");
            }
        }

        public void SetGlow(bool isOver)
        {
            GlowObject.SetActive(isOver);
            GlowObject.GetComponent<TweenColor>().enabled = isOver;
        }

        void OnHover(bool isOver)
        {
            SetGlow(isOver);
            AudioService.Instance.UI.PlayUIAudio("ButtonHover");
            // The slow hover spin applies only while the panel is closed; while it is open,
            // WarpPanel controls the spin speed.
            if (isOver && !WarpPanel.gameObject.activeSelf && travelIconSpin)
            {
                travelIconSpin.SetRotationsPerSecond(new Vector3(0, 0, 0.3f));
                // Stopping by name works because SetToStandingPosition starts the coroutine by
                // name.
                StopCoroutine("StandingPosition");
            }
            if (!isOver && !WarpPanel.gameObject.activeSelf)
            {
                SetToStandingPosition();
            }

        }

        public void SetToStandingPosition()
        {
            StopCoroutine("StandingPosition");
            StartCoroutine("StandingPosition");
        }

        IEnumerator StandingPosition()
        {
            if (travelIconSpin == null)
            {
                yield break;
            }

            Quaternion rotationDesired = new Quaternion(0, 0, 180, 0);
            travelIconSpin.SetRotationsPerSecond(new Vector3(0, 0, 0.0f));
            float t = 0;
            while (t < 1)
            {
                // The step is deltaTime × 0.01, so t reaches 1 after about 100 seconds whatever
                // the frame rate. Because each Slerp starts from the current rotation, the icon
                // still approaches the target well before that.
                t += Time.deltaTime * 0.01f;
                if (t > 1)
                {
                    t = 1;
                }
                travelIconSpin.transform.rotation = Quaternion.Slerp(travelIconSpin.transform.rotation, rotationDesired, t);
                yield return new WaitForEndOfFrame();
            }
            // Snaps to the exact target once t hits 1.
            travelIconSpin.transform.rotation = rotationDesired;
        }

        public void Populate(RegionData regionData)
        {
            // Set first, because isKnown depends on it.
            istravelable = regionData.isExplorable;
            // Explorable regions are always known. For example, isExplorable true and isKnown
            // false gives isKnown true; otherwise the data's own isKnown is used.
            isKnown = istravelable ? istravelable : regionData.isKnown;
            engineVisible = regionData.engineVisible;
            aetherSwirling = regionData.hasAetherSwirling;
        }

        public void SetTravelableSpeed(float speed = 0.0f) { }

    }
}
