using InteractionSystem.Actions;
using BeldaRel;
using UnityEngine;
using CinemaDirector;


/// <summary>
/// Displays some simple text onto the view.
/// </summary>
[CutsceneItem("GameObject", "RandomObjectBanter", CutsceneItemGenre.GlobalItem)]
public class ActionObjectRandomBanter : InteractionSystem.Actions.Action
{
	/// <summary>
	/// The text to display.
	/// </summary>
	[TextArea]
	public string[] Text;
	public string Emotion = "";
	public string DialogKey;
	public UIDialog.DialogType dialogType;
	public Transform transformPoint;
	public DialogOptions options;

	private UIBanterPanel panel;		// Reference to the created panel to wait for.

	public override bool IsReady
	{
		get { return base.IsReady; }
	}

	public override bool ReadyToEnqueue
	{
		get {
			// Don't allow the actions to continue being added in a sequence while we show the panel for this one.
			return panel == null;
		}
	}

	protected override void DoActionImpl(InteractionContext context)
	{
		// Picked before knowing whether Text is used. With an empty array Range(0,0) returns 0,
		// but the text branch is then skipped.
		int randomChoice = Random.Range(0,Text.Length);
		ExecutionGraph exg = null;

		// DialogKey takes precedence. Text and Emotion are ignored whenever a key is set.
		if(!string.IsNullOrEmpty(DialogKey)){
			//Load from Quest
			exg = QuestSystem.QuestManager.Instance.GetDialogueByKey(DialogKey);
		}else if(!checkTextStrings()){
			//Text and possibly Emotion variables are set.
			string strXMLInput = string.Format(@"<exg name='example1' >
                    <node id='0' type='Dialogue'>
                    <text> {0} </text>
                    </node> 
                </exg>", Text[randomChoice]);
			// Emotion becomes an attribute on the single Dialogue node. The chosen line goes into
			// the XML as is.
			if(!string.IsNullOrEmpty(Emotion)){
				strXMLInput = string.Format(@"<exg name='example1' >
					<node id='0' type='Dialogue' emotion='{1}'>
					<text> {0} </text>
					</node> 
				</exg>", Text[randomChoice], Emotion);
			}
            XMLNode myXML = Xml.XMLNodeHandler.convert(strXMLInput);
			exg = new ExecutionGraph();
			exg.FromXML(myXML);
		}
		if(exg != null){
            string strGraph = exg.ToXML().ToString();
			// Keeping the panel makes ReadyToEnqueue and IsFinished wait until it is gone.
			panel = UIGamePanelManager.Instance.BeginBanter(exg, transformPoint, dialogType, options);
		}else{
			if(!string.IsNullOrEmpty(DialogKey)){
				Debug.LogError("Dialog [" + DialogKey + "] not found");
			}else{
				Debug.LogError("You need to specify either a DialogKey or Text");
			}
		}
	}

	/// <summary>
	/// Gets a value indicating whether this instance is finished.
	/// </summary>
	public override bool IsFinished
	{
		get { 
			if(panel == null)
				return true;
			else
				return false;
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

			if(transformPoint == null)
				strErr += "[Transform Point] is null.\n";

			// Uses the same rule as the text branch, so one blank entry is reported as missing
			// text.
			if(string.IsNullOrEmpty(DialogKey) && checkTextStrings())
				strErr += "[Dialog Key] is null and [Text] is null.";
				
			return strErr;
		}
	}

	/// <summary>
	/// Returns true when Text is empty or any entry is null or empty. A single blank entry
	/// therefore disables every text line, not just that one.
	/// </summary>
	private bool checkTextStrings(){
		if(Text.Length == 0){
			return true;
		}
		foreach(string t in Text){
			if(string.IsNullOrEmpty(t)){
				return true;
			}
		}
		return false;
	}
}
