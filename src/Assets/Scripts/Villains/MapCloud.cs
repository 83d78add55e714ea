/*
 * Controls one drifting map cloud spawned by MapCloudController. Hovering speeds up its position
 * tween and trails particles each frame; pressing it plays the cloud sound, bursts dismiss
 * particles, hides the sprite and destroys the object one second later.
 */
using Xml;
using UnityEngine;

namespace Map
{
    public class MapCloud : MonoBehaviour
    {
        public ParticleSystem cloudParticleSystem;
        public ParticleSystem dismissCloudParticleSystem;

        private bool durationEstablished;
        private float duration = 1;
        private bool hovered;
        private MapCloudController cloudController;

        private TweenPosition _tweenPosition;
        public TweenPosition tweenPosition { get {
                if(_tweenPosition == null) {
                    _tweenPosition = GetComponent<TweenPosition>();
                }
                return _tweenPosition;
            } }

        void Awake()
        {
            if(cloudController == null) {
                cloudController = GetComponentInParent<MapCloudController>();
            }
            if( cloudParticleSystem == null ) {
                cloudParticleSystem = GetComponentInChildren<ParticleSystem>();
            }
        }

        public void CloudHasReachedDestination()
        {
            Destroy(gameObject);
        }

        void OnHover(bool isOver)
        {
            hovered = isOver;
            Debug.LogError("HoverEvent" + isOver);
            // The tween's own duration is captured on first hover so it can be restored; a
            // duration of 200 becomes 30 while hovered.
            if (!durationEstablished)
            {
                duration = tweenPosition.duration;
                durationEstablished = true;
            }
            if (isOver)
            {
                tweenPosition.duration = duration * 0.15f;
            }
            else
            {
                tweenPosition.duration = duration;
            }
        }

        void Update()
        {
            // Emits one particle per frame, so the trail density depends on frame rate.
            if(hovered)
            {
                cloudParticleSystem.Emit(1);
            }
        }

        void OnPress(bool isPressed)
        {
            if(isPressed)
            {
                MapAudioTrigger.PlaySound(MapAudioTrigger.landType.cloud);
                // Clearing hovered stops the Update trail before the object is destroyed.
                hovered = false;
                dismissCloudParticleSystem.Emit(5);
                GetComponent<UISprite>().color = Color.clear;
                // Invoke looks the method up by name, so renaming CloudHasReachedDestination
                // breaks the delayed destroy.
                Invoke("CloudHasReachedDestination", 1f);
            }
        }
    }//class
}//namespace
