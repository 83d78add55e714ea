/*
 * Shows chapters of Genesis in an NGUI label and scroll view, and builds a per-chapter text table
 * from an XML asset at start-up. Each button handler sets currentChapter, either by stepping it or
 * by jumping to a fixed chapter, and then calls updateView. updateView opens the Bible panel
 * through PersistentMenuController, rewrites the title and body labels, and returns the scroll
 * view to the top. Parsing runs once in Start, before the static instance is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using Xml;

public class BibleController : MonoBehaviour {


	public static BibleController instance;
	public UILabel BibleChapter;
	public UILabel BibleTextContent;
	private string bibleTextContent;

	private string bookName;
	/// <summary>
	/// Starts at 12, the same chapter that Genesis12 selects.
	/// </summary>
	private int currentChapter = 12; 

	private string chapterContent = "";
	/// <summary>
	/// "0" means no chapter has been read yet. Unless the first item's chapter is "0", that first
	/// item differs from it, so an entry keyed 0 with empty content is added before the first real
	/// chapter.
	/// </summary>
	private string chapterNumber = "0";
	private BibleBookInfo bbi;

	public UIScrollView bibleSmallScrollView;
	public GameObject scrollBarCreationSpot;
	public UIWidget scrollbarForeground;
	public UIWidget scrollbarBackground;
	public UIScrollBar scrollbar;

	[SerializeField] private TextAsset xmlGenesis;

	public  void showNextChapter(){
		currentChapter++;
		updateView ();
	}
	public  void showPreviousChapter(){
		currentChapter--;
		updateView ();
	}
	public void Genesis12()
	{
		currentChapter = 12;
		updateView ();
	}
	public void Genesis13()
	{
		currentChapter = 13;
		updateView ();
	}
	public void Genesis14()
	{
		currentChapter = 14;
		updateView ();
	}
	public void Genesis15()
	{
		currentChapter = 15;
		updateView ();
	}
	public void Genesis16()
	{
		currentChapter = 16;
		updateView ();
	}
	public void Genesis19()
	{
		currentChapter = 19;
		updateView ();
	}
	public void Genesis22()
	{
		currentChapter = 22;
		updateView ();
	}
	public void updateView(){
		PersistentMenuController.instance.ShowBible ();
		 BibleChapter.text = "Genesis " + currentChapter;

		string chapterText = "";



		BibleTextContent.text = chapterText;
		bibleSmallScrollView.UpdateScrollbars(true);
		
		// Value 0 puts the vertical bar at the top, so a newly shown chapter opens at its start.
		bibleSmallScrollView.verticalScrollBar.value = 0f;
		NGUITools.MarkParentAsChanged( scrollBarCreationSpot );
		bibleSmallScrollView.currentMomentum = new Vector3(0, -0.01f, 0);
	}
	
	/// <summary>
	/// Consecutive items with the same chapter string are joined with no separator. A change of
	/// chapter flushes the collected text into bbi under the previous number. Example: items (1,a),
	/// (1,b), (2,c) give 0→"" and 1→"ab" inside the loop, and the flush after the loop adds 2→"c".
	/// A chapter that reappears later in the file is added a second time, and Dictionary.Add throws
	/// on the duplicate key.
	/// </summary>
	void ParseXMLAndBuildChapter( TextAsset link) {

		foreach(XMLNode node in Xml.XMLNodeHandler.convert( link.text ).GetNodesOfType ("item")){
			string gotBookName = node.GetTextNode("bookname");
			if(bookName!=gotBookName)
			{
				bookName = gotBookName;
				bbi = new BibleBookInfo( bookName );
			}

			if(chapterNumber!=node.GetTextNode("chapter"))
			{
				bbi.AddDictionaryEntry(chapterNumber,chapterContent);
				chapterContent="";
				chapterNumber=node.GetTextNode("chapter");
				chapterContent+=node.GetTextNode("text");
			}
			else
			{
				chapterContent+=node.GetTextNode("text");
			}
		}
		bbi.AddDictionaryEntry(chapterNumber,chapterContent);
	}


	

	void Start () {


		this.ParseXMLAndBuildChapter(xmlGenesis);
		

		instance = this;


	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
public class BibleBookInfo{

	public string bookName;
	public Dictionary<int,string> chapters;

	public BibleBookInfo(string BookName){
		this.bookName=BookName;
		chapters = new Dictionary<int, string>();
	}
	public void AddDictionaryEntry(string chapter, string content){
		int chapterNumber;
		if (int.TryParse(chapter, out chapterNumber))
		{
			chapters.Add(chapterNumber,content);
		}
		else
		{
			Debug.LogError("Chapter parameter \""+chapter+"\" is not a number - check XML");
		}
	}
}
