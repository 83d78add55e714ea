using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    /// <summary>
    /// This action activate (and attaches to the prop) an existing mob on the scene.
    /// It is NOT INSTANTIATING A NEW MOB!!!
    /// </summary>
    [CutsceneItem("Mobs", "MobActivateThis", CutsceneItemGenre.GlobalItem)]
    public class ActionMobActivate : Action
    {
    	public Mob Mob;
        public string StateOnWin;
        public string StateOnLose;
    	
    	public Prop prop { get {
    			return NGUITools.FindInParents<Prop>(transform);
    		} 
    	}
    	
        /// <summary>
        /// Activates the mob before attaching it to this prop. Spawning happens only if it is not
        /// already loaded.
        /// </summary>
        protected override void DoActionImpl(InteractionContext context)
        {
            Mob.gameObject.SetActive(true);
            Mob.AttachToProp(prop.Path, StateOnWin, StateOnLose);

            if (Mob.IsLoaded) return;

            Mob.SpawnLocal();
        }
    }
}
