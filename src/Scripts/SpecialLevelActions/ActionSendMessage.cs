using InteractionSystem.Actions;
using UnityEngine;
using CinemaDirector;

/// <summary>
/// Transmits a message to a specific game object.
/// </summary>
[CutsceneItem("GameObject", "SendMessage", CutsceneItemGenre.GlobalItem)]
public class ActionSendMessage : InteractionSystem.Actions.Action
{
	/// <summary>
	/// The game object to recieve the message.
	/// </summary>
	public GameObject Target;		
	
	/// <summary>
	/// The method name to invoke.
	/// </summary>
	public string MethodName;			
	
	/// <summary>
	/// The value to pass into the method.
	/// </summary>
	public object Value;  				
	
	/// <summary>
	/// Options for when to send the message.
	/// </summary>
	public SendMessageOptions Options;	


	
	protected override void DoActionImpl(InteractionContext context)
	{
		// Unity calls MethodName on every MonoBehaviour of Target. Options decides whether a
		// missing receiver logs an error.
		Target.SendMessage (MethodName, Value, Options);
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
				strErr += "\n[Target] is not assigned.";
			
			if (string.IsNullOrEmpty(MethodName))
				strErr += "\n[Method Name] is not assigned to a string value.";
			
			return strErr;
		}
	}
}
