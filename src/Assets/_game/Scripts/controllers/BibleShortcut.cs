/*
 * On click, opens the Bible reader tool's window at chapter number, showing verses verseStart to
 * verseEnd, through GotoChapter.
 */
using UnityEngine;
using ResistanceAcademy;

public class BibleShortcut : MonoBehaviour {

    public LearningMachineToolController bibleController;
	public int number;
	public int verseStart=3;
	public int verseEnd=4;

	void Update () 
	{
		
	}
	void OnClick()
	{
        LearningMachineController.Instance.LearningMachineTools[ToolType.BibleReader].ReturnTool().GetComponent<BibleWindowController>().GotoChapter(number, verseStart, verseEnd);
	}
}
