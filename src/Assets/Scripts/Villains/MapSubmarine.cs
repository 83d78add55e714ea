/*
 * Makes a map submarine surface when clicked: every click fires the surface animator trigger, and
 * the first also plays the submarine sound, splashes 20 particles and sets up, after which Update
 * emits froth, foam and bubble particles every frame.
 */
using UnityEngine;

namespace Map
{
    public class MapSubmarine : MonoBehaviour
    {
        public Animator anim;
        private bool up;
        public ParticleSystem splash;
        public ParticleSystem subFroth;
        public ParticleSystem subFoam;
        public ParticleSystem subBubbles;

        void Start()
        {
            anim = GetComponent<Animator>();
        }

        void OnClick()
        {
            anim.SetTrigger("surface");
            if (!up)
            {
                MapAudioTrigger.PlaySound(MapAudioTrigger.landType.submarine);
                splash.Emit(20);
                up = !up;
            }
        }

        void Update()
        {
            if(up)
            {
                subFroth.Emit(1);
                subFoam.Emit(1);
                subBubbles.Emit(1);
            }
        }
    }//class
}//namespace
