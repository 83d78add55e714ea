using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Sets a material float property to a new value.
/// </summary>
[CutsceneItem("GameObject", "SetMaterialFloat", CutsceneItemGenre.GlobalItem)]
public class ActionSetMaterialFloat : InteractionSystem.Actions.Action
{
	/// <summary>
	/// The target object to modify.
	/// </summary>
	public GameObject Target;		
	
	/// <summary>
	/// The reference to the material property in the shader. 
	/// Ex. _TintColor
	/// </summary>
	public string shaderVar;	

	/// <summary>
	/// The new value to set the shader property to.
	/// </summary>
	public float float_value;		


	protected override void DoActionImpl(InteractionContext context)
	{
		if (Target == null)
		{
			Trace();
			return;
		}

		// Both missing fields call Trace and return before any material is touched.
		if (string.IsNullOrEmpty(shaderVar))
		{
			Trace();
			return;
		}

		//Modify the float on the object with shader variable
		Material[] matArray = Target.GetComponent<Renderer> ().sharedMaterials;

		// sharedMaterials are the material assets themselves, so every renderer sharing them sees
		// the new value.
		foreach (Material modMat in matArray)
		{
			modMat.SetFloat (shaderVar, float_value);
		}
	}
	
	/// <summary>
	/// Returns an error message if the action has not been set up correctly.
	/// </summary>
	public override string ValidityErrors
	{
		get {
			string strErr = "";
			strErr += base.ValidityErrors;
			if (Target == null)
				strErr += "\n[Target] is null.";

			if (string.IsNullOrEmpty(shaderVar))
				strErr += "\n[Shader Var] is not assigned a string value.";

			return strErr;
		}
	}
}
