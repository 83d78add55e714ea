/*
 * Writes one float shader property on every material of a named prop's renderers, including those
 * on child objects. PreAction collects the materials into a list, and DoActionImpl sets newValue
 * on each one.
 */
using UnityEngine;
using System.Collections.Generic;
using InteractionSystem.Actions;
using CinemaDirector;

[CutsceneItemAttribute("Props", "SetMaterialFloat", CutsceneItemGenre.AnimationItem)]
public class ActionSetPropMaterialFloat : Action
{
	public string propKey;
	public string shaderVar;
	public float newValue;

	private List<Material> materials = new List<Material>();


	protected override void PreAction ()
	{
		Prop prop = ExplorableRoomLogic.instance.FindProp (propKey);

		// With no prop or no property name, the list stays empty and DoActionImpl changes nothing.
		if (prop == null || string.IsNullOrEmpty (shaderVar)) {
			return;
		}

		foreach (Renderer thisRenderer in prop.GetComponentsInChildren<Renderer> ()) {
			// Renderer.materials returns per-renderer instances, so the change affects this prop
			// and not other objects that share the material asset.
			foreach (Material thisMaterial in thisRenderer.materials) {
				materials.Add (thisMaterial);
			}
		}
	}

	override protected void DoActionImpl (InteractionContext context)
	{
		foreach (Material thisMaterial in materials) {
			// A material destroyed after it was collected compares equal to null here and is
			// skipped.
			if (thisMaterial == null) {
				continue;
            }
			thisMaterial.SetFloat(shaderVar, newValue);
		}
	}

	public override string ValidityErrors {
		get {
			string errors = "";
			errors += base.ValidityErrors;
			if (string.IsNullOrEmpty (propKey)) {
				errors += "\n[Prop Key] is NULL or Empty.";
			}
			if (string.IsNullOrEmpty (shaderVar)) {
				errors += "\n[Shader Var] is NULL or Empty.";
			}
			return errors;
		}
	}
}
