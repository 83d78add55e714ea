/*
 * Gives touch feedback on the map background: on press it moves the particle emitter to the touch
 * point, emits a burst from each child particle system and reports its land type to
 * MapAudioTrigger.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Xml;

namespace Map
{
    public class MapBGCollider : MonoBehaviour
    {
        public List<ParticleSystem> particleSystems;
        public Transform particleSystemParent;

        public int emitAmount = 3;

        private Camera cam;
        public MapAudioTrigger.landType landtype;
		
        void Awake()
        {
            cam = NGUITools.FindCameraForLayer(gameObject.layer);
            particleSystems = GetComponentsInChildren<ParticleSystem>().ToList();
            // Only the first child system's transform is moved on press; the others follow it only
            // if they sit beneath it.
            particleSystemParent = GetComponentInChildren<ParticleSystem>().transform;
        }

        void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                var pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                var worldPos = cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y));
                particleSystemParent.transform.position = worldPos;
                foreach (var particleSystem in particleSystems)
                {
                    particleSystem.Emit(emitAmount);
                }

                MapAudioTrigger.PlaySound(landtype);
            }
        }

    }//class
}//namespace
