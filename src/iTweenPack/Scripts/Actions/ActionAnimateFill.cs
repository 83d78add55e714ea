/*
 * Animates a UISprite's fill from 0 to 1 over TimeToFill seconds. DoActionImpl resets the fill and
 * sets started, and Update adds deltaTime divided by TimeToFill each frame until the fill is
 * clamped at 1.
 */
using UnityEngine;

namespace InteractionSystem.Actions
{
    [System.Serializable]
	public class ActionAnimateFill : Action
    {
        public GameObject Target;
        
        public float TimeToFill = .5f;

        #region Helpers
        UISprite sprite
        {
            get { return Target.GetComponent<UISprite>(); }
        }
        #endregion

        bool started = false;
        protected override void DoActionImpl( InteractionContext context )
        {
			if(!sprite)
				return;

			sprite.fillAmount = 0;
			started = true;
        }


		void OnEnable(){
			
			if(!sprite)
				return;
			
			sprite.fillAmount = 0;
        }

		void OnDisable(){
			started = false;
		}
        void Update()
        {
            if (!started)
                return;

            // E.g. TimeToFill 0.5 at 60 frames per second adds about 0.033 per frame, reaching
            // full in about 30 frames.
            sprite.fillAmount += (Time.deltaTime / TimeToFill);

            if (sprite.fillAmount >= 1)
			{
                sprite.fillAmount = 1;
				started =false;
			}
        }

		protected override float TimeToComplete
		{
			get{return TimeToFill; }
		}
    }
}
