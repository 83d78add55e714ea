/*
 * Cutscene action that plays a sound when the interaction carries an item. A matching itemSounds
 * entry supplies the sound key; otherwise the item definition's own soundKey is used. Both paths
 * also play the GiveItem UI audio.
 */
using System;
using CinemaDirector;
using InteractionSystem.Actions;

[CutsceneItem ("Audio", "PlayTriggerItemSound", new[] {CutsceneItemGenre.ActionItem})]
public class ActionPlayTriggerItemSound : InteractionSystem.Actions.Action {

	public ItemSoundKey[] itemSounds;
	[Serializable]
	public struct ItemSoundKey
	{
		public string itemKey;
		public string soundKey;
	}
    
	protected override void DoActionImpl(InteractionContext context) {
		// No item in the context means no sound at all; the fallback runs only when no entry
		// matched.
		if(context.item != null && !TryPlayItemSoundFromSpecifiedKey(context)) 
		{
			AudioService.Instance.UI.PlayUIAudio("GiveItem");
			AudioService.Instance.SFX.RequestAndPlaySound(context.item.defn.soundKey, transform);
		}
	}

	private bool TryPlayItemSoundFromSpecifiedKey(InteractionContext context)
	{
		if (itemSounds != null && itemSounds.Length > 0) 
		{
			// Linear scan: the first entry whose itemKey equals the item's key wins, and any
			// duplicates after it are ignored.
			for (var i = 0; i < itemSounds.Length; i++)
			{
				if (itemSounds [i].itemKey == context.item.ItemKey) 
				{
					AudioService.Instance.UI.PlayUIAudio("GiveItem");
					AudioService.Instance.SFX.RequestAndPlaySound(itemSounds [i].soundKey, transform);
					return true;
				}
			}
		}
		return false;
	}
	
	public override string ValidityErrors
	{
		get
		{
			var errors = "";
			errors += base.ValidityErrors;

			if(itemSounds != null)
			{
				for(var i = 0; i < itemSounds.Length; i++)
				{
					if(string.IsNullOrEmpty(itemSounds [i].itemKey))
					{
						errors += "\n[itemKey] is not set to a string value at itemSounds[" + i + "]";
					}
				}
			}
			
			return errors;   
		}
	}
}
