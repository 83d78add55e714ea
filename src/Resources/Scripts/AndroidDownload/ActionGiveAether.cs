/*
 * Cutscene action that adds Amount (0 to 100) of the CUR_Aether item. When a context is given, it
 * then fires aether particles from emitterOverride, or else from the context prop's transform, and
 * plays the ReceiveAether UI sound.
 */
using CinemaDirector;
using InteractionSystem.Actions;
using UnityEngine;

[CutsceneItem("Aether", "Aether", new[]
     {
         CutsceneItemGenre.ActionItem
     })]
public class ActionGiveAether : Action
{
    
	[Range(0, 100)]
	public int Amount = 0;
	[SerializeField]
	private Transform emitterOverride;

	protected override void DoActionImpl(InteractionContext context)
	{
		Debug.Log("[AETHER] Adding Aether: " + Amount);
		Item.ItemManager.Instance.AddItem("CUR_Aether", Amount);

		if (context != null)
		{
			ParticleController.Fire(ParticleController.ParticleType.Aether, Amount, emitterOverride ? emitterOverride : context.prop.gameObject.transform);
			AudioService.Instance.UI.PlayUIAudio("ReceiveAether", 0.0f);
		}
	}
}
