using UnityEngine;

public class ResistanceDialogManager : MonoBehaviour
{
	public UIDialog uiDialog;
	public TextAsset ResistanceText;
	// Use this for initialization
	void Start ()
	{

		// Parses the dialogue XML asset into an execution graph when the object starts.
		XMLNode structure = Xml.XMLNodeHandler.convert(ResistanceText.text);
		BeldaRel.ExecutionGraph graph = new BeldaRel.ExecutionGraph();
		graph.FromXML(structure);
	}
	
	// Update is called once per frame
	void Update ()
	{
		Input.GetKeyDown("space");
	}

}
