/*
 * An in-game developer console that draws immediate-mode lists of rooms, items, recipe items, side
 * quests and map regions. Clicking an entry builds a command string such as `GiveItem("Foo",1)`
 * and passes it to Execute, which runs it through CommandManager inside a user transaction. The
 * transaction is force-ended when the command finishes. The commands on offer are CommandManager's
 * public static methods, selected by attribute according to a filter that is restored from
 * PlayerPrefs. Room and item lists arrive from outside through SetRoomDictionary and
 * SetItemDictionary, and ToggleConsole locks the local player while the console is open. The Show
 * methods make GUI calls, so they only work during a GUI pass.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using QuestSystem;
using Item;

using Quest = QuestSystem.Quest;
using Requests;

public class DevelopersConsole : Singleton<DevelopersConsole> {
	/// <summary>
	/// Sets up styles, then restores the saved command filter. Enum.Parse throws if the stored
	/// string is no longer a commandFilter name.
	/// </summary>
	private void Awake()
	{
		SetupStyle ();
		if (PlayerPrefs.HasKey ("consoleFilter")) 
		{
			var s = PlayerPrefs.GetString ("consoleFilter");
			filter = (commandFilter)Enum.Parse (typeof(commandFilter), s);
		} 
	}
	public Vector2 itemScrollbar=Vector2.zero;
	public Vector2 levelScrollbar = Vector2.zero;
	public List<GUIContent> availableSideQuestDefinitions = new List<GUIContent>();
	public List<GUIContent> activeSideQuestDefinitions = new List<GUIContent>();

	public Dictionary<string, string> levelDefinitions;
	public Dictionary<string, ItemDefn> itemDefinitions;
	public bool CommandExecuted;
	public string parameter1="";
	public string parameter2 = "";
	public string consoleWriteLine="";
	public string itemWriteLine="";
	/// <summary>
	/// Screen anchor that every panel's area is offset from.
	/// </summary>
	public float xPos = 705;
	public float yPos = 50;
	/// <summary>
	/// Vertical offset that puts lists below the search box and descriptor button.
	/// </summary>
	private const float ScrollViewOffsetY = 100.0f;
	public GUIStyle arcDau = new GUIStyle();
	private bool mapBoolState = true;
	private float distanceBetweenElements = 30f;
	/// <summary>
	/// Evaluates to 4 × 5 + 2 × 10 = 40.
	/// </summary>
	private const float CommandButtonHeight = 4 * CommandButtonPadding + 2 * 10;
	private const float CommandButtonPadding = 5.0f;
	private const int NATIVE_WIDTH = 1024;
	private const int NATIVE_HEIGHT = 768;
	public bool showLevels = false;
	public bool showMapSelector = false;
	public bool showLevelSelector = false;
	public bool showDevelopersConsole = false;
	private bool showItemSelector = false;
	private bool showSideQuestSelector = false;
	private bool loadedRoomList = false;
	private bool mapInit = false;
	private bool SearchItemsOnlyRecipe = false;
	private string descriptor = "";
	private string developerCommand = "";
	/// <summary>
	/// Filtered item matches. When this is empty, the Show methods list every item instead.
	/// </summary>
	private GUIContent[] QuickSearchItems = new GUIContent[0];
	/// <summary>
	/// Keys have the form "MethodName.parameterName" and map to the text entered for that argument.
	/// </summary>
	private Dictionary<string, string> CommandParams = new Dictionary<string, string>();
	int width;
	int height;
	Vector2 methodsScrollbar = Vector2.zero;
	private OnGUIPopup comboBoxRoom;
	private OnGUIPopup comboBoxItem;
	private GUIStyle secondaryStyle = new GUIStyle();
	private GameObject PlayerLink;
	private LocalPlayer localPlayer;
	private GUIContent[] comboBoxLevelDefinitions;
	private GUIContent[] comboBoxItemDefinition;

	private Color backgroundColorGreen=new Color(.2f,.3f,.2f,.8f);
	private Color backgroundColorGrey=new Color(.3f,.3f,.3f,.8f);
	private Color backgroundColor;
	private Dictionary <string, string> Regions = new Dictionary<string, string>();
	private List<string> levels = new List<string>();
	private enum PageState 
	{
		Item,
		Level,
		Map,
		Sidequests,
		ItemIngredents,
	}
	private PageState pageState = PageState.Item;


	/// <summary>
	/// Each name is sent verbatim as the command name in ShowMap, and the declared order sets the
	/// cycling order there.
	/// </summary>
	private enum MapSetState 
	{
		Map_SetExplorableState = 0,
		Map_SetAetherSwirlingState,
		Map_SetEngineState,
		Map_SetKnownState,
	}
	private MapSetState mapSetState=MapSetState.Map_SetExplorableState;
	private int numberOfItemElements = 0;
	/// <summary>
	/// Names are stored as strings in PlayerPrefs, so renaming a member breaks restoring a saved
	/// filter in Awake.
	/// </summary>
	private enum commandFilter
	{
	        standard,
		all,
		artOnly,
		crafting,
		qa,
		record,
	}
	private commandFilter filter;
	/// <summary>
	/// Asks the server for rooms, then adds an empty CommandParams entry for each parameter of each
	/// listed command. Existing keys are skipped, so repeated calls do not throw on duplicates.
	/// </summary>
	public void Init()
	{
		RequestRoomList ();
		var methods = ReturnAllCommands (filter);
		foreach (var m in methods) {
			if (m.GetParameters().Length != 0)
			{
				foreach (var param in m.GetParameters())
				{
					if (!CommandParams.ContainsKey (m.Name + "." + param.Name)) {
						CommandParams.Add (m.Name + "." + param.Name,"");
					}
				}
			}
		}
	}

	public void RequestRoomList()
	{
		GameCore.Instance.DebugGetRoomList();
	}

	/// <summary>
	/// GetMethod by name alone throws when the name is overloaded; for a missing name it returns
	/// null, which makes the following call throw.
	/// </summary>
	static System.Reflection.ParameterInfo[] GetMethodParams(string name)
	{
		return typeof(CommandManager).GetMethod(name).GetParameters();
	}

	/// <summary>
	/// Commands are sorted by name. "all" drops only ignored methods, while "standard" also drops
	/// art and non-essential ones. The remaining filters keep only methods that carry their
	/// attribute, even ones marked ignore. Attributes are read without inheritance.
	/// </summary>
	private static List<MethodInfo> ReturnAllCommands(commandFilter f)
	{
		var methods = typeof(CommandManager).GetMethods(BindingFlags.Public | BindingFlags.Static );
		Array.Sort (methods, delegate(MethodInfo methodInfo1,MethodInfo methodInfo2) {
			return methodInfo1.Name.CompareTo(methodInfo2.Name);
		});
		List<MethodInfo>  results= new List<MethodInfo>();
		if (f == commandFilter.all)
		{
			foreach (var m in methods) 
			{
				var attributes = m.GetCustomAttributes (typeof(DevConsoleIgnoreAttribute), false);
				if (attributes == null || attributes.Length == 0)
				{
					results.Add (m);
				}
			}
		}
		else if (f == commandFilter.artOnly)
		{
			foreach (var m in methods) 
			{
				var attributes = m.GetCustomAttributes (typeof(DevConsoleArtAttribute), false);
				if (attributes != null && attributes.Length != 0) 
				{
					results.Add (m);
				}
			}
		}
		else if (f == commandFilter.standard)
		{
					foreach (var m in methods) 
			{
				var attributes = m.GetCustomAttributes (typeof(DevConsoleArtAttribute), false);
				if (attributes == null || attributes.Length == 0) 
				{

					var attributes2 = m.GetCustomAttributes (typeof(DevConsoleIgnoreAttribute), false);
					if (attributes2 == null || attributes2.Length == 0) {
						var attributes3 = m.GetCustomAttributes (typeof(DevConsoleNonEssential), false);
						if (attributes3 == null || attributes3.Length == 0) {
							results.Add (m);
						}
					}
				}
			}
		}
		else if (f == commandFilter.crafting)
		{
			foreach (var m in methods) 
			{
				var attributes = m.GetCustomAttributes (typeof(DevConsoleCraftingRelated), false);
				if (attributes != null && attributes.Length != 0) 
				{
					results.Add (m);
				}
			}
		}
		else if (f == commandFilter.qa)
		{
			foreach (var m in methods) 
			{
				var attributes = m.GetCustomAttributes (typeof(DevConsoleQA), false);
				if (attributes != null && attributes.Length != 0) 
				{
					results.Add (m);
				}
			}
		}
		else if (f == commandFilter.record)
		{
			foreach (var m in methods) 
			{
				var attributes = m.GetCustomAttributes (typeof(DevConsoleRecordingAttribute), false);
				if (attributes != null && attributes.Length != 0) 
				{
					results.Add (m);
				}
			}
		}
		return results;
	}

	/// <summary>
	/// The player object is searched for only while no LocalPlayer has been cached. Opening the
	/// console locks the player; closing it unlocks the player and force-ends any pending
	/// transaction.
	/// </summary>
	public void ToggleConsole()
	{
		showDevelopersConsole = !showDevelopersConsole;
		if (localPlayer == null) 
		{
			PlayerLink = GameObject.Find ("LocalPlayer");
		}
		if (PlayerLink != null)
		{
			localPlayer = PlayerLink.GetComponent<LocalPlayer> ();
		}
		if (localPlayer != null)
		{
			if (showDevelopersConsole) 
			{				
				localPlayer.Lock ();
			} 
			else
			{
				localPlayer.ForceUnlock ();
                RequestManager.Instance.UserTransactionStack.Debug_ForceEnd();
            }
		}
	}

	// populate the Room list from server contents
	public void SetRoomDictionary(Dictionary<string, string> d) {
		// Keys go into the GUIContent array in dictionary order and into levels sorted, and
		// ShowLevels draws the sorted list.
		loadedRoomList = true;
		levelDefinitions = d;
		comboBoxLevelDefinitions = new GUIContent[levelDefinitions.Count];
		int i = 0;
		foreach (KeyValuePair<string,string> pair in levelDefinitions)
		{
			comboBoxLevelDefinitions[i] = new GUIContent(pair.Key);
			i++;
		}
		levels.Clear ();
		for (int j = 0; j<comboBoxLevelDefinitions.Length; j++)
		{
			levels.Add (comboBoxLevelDefinitions [j].text);
		}
		levels.Sort ();
	}

	/// <summary>
	/// Item keys are kept in dictionary order without sorting.
	/// </summary>
	public void SetItemDictionary(Dictionary<string,ItemDefn> d) {
		itemDefinitions = d;
		comboBoxItemDefinition = new GUIContent[itemDefinitions.Count];
		int i = 0;
		foreach (KeyValuePair<string,ItemDefn> pair in itemDefinitions)
		{
			comboBoxItemDefinition[i] = new GUIContent(pair.Key.ToString());
			i++;
		}
	}
	// populate the sidequests and completed sidequests from server contents 
	
	private void SetAvailableSideQuestList()
	{
		// Lists every quest of type SIDE from allQuests, not just those not yet started.
		availableSideQuestDefinitions.Clear ();
		foreach (var q in QuestManager.Instance.allQuests)
		{
			
			if (q.QuestType == QuestSystem.QuestType.SIDE)
			{
				string s = q.key;
				GUIContent c = new GUIContent(s);
				availableSideQuestDefinitions.Add(c);
				Debug.Log("adding as sidequest" + s);
			}
		}
	}
	
	private void SetActiveSideQuestList()
	{

		// A side quest counts as active until it is handed in.
		activeSideQuestDefinitions.Clear ();
		foreach (var q in QuestManager.Instance.activeQuests) {
			if (q.QuestType == QuestSystem.QuestType.SIDE && !q.IsHandedIn)
			{
				string s = q.key;
				GUIContent c = new GUIContent(s);
				activeSideQuestDefinitions.Add(c);
				Debug.Log("showing Active sidequest" + s);
			}
		}
	}

	private void SetupStyle()
	{
		// The "as" casts leave the texture or font null if the resource is missing.
		secondaryStyle.normal.background = Resources.Load("GUI/BlankTex") as Texture2D;
		secondaryStyle.normal.textColor = Color.white;
		secondaryStyle.fontSize = 30;
		arcDau.fontSize = 10;
		arcDau.font = Resources.Load("GUI/ArchitectsDaughter") as Font;
		arcDau.fontSize = 10;
		arcDau.normal.textColor = Color.white;
		arcDau.alignment = TextAnchor.UpperCenter;
		arcDau.wordWrap = true;
	}
	private void ShowLevels()
	{
		// Stays blank until a room dictionary has been supplied.
		if ( comboBoxLevelDefinitions != null)
		{
			GUILayout.BeginArea(new Rect(xPos, yPos+25, 500, 1000));
			levelScrollbar = GUI.BeginScrollView(new Rect(0, 70, 220, 550), levelScrollbar, new Rect(0, 0, 200, comboBoxLevelDefinitions.Length * distanceBetweenElements));
			for (int i = 0; i < levels.Count; i++)
			{
				if (GUI.Button(new Rect(0, i * distanceBetweenElements,200, distanceBetweenElements), levels[i],"Box"))
				{
					descriptor = levels[i];
					parameter1 = "\"" + descriptor + "\"";
					// Produces a quoted string argument, for example `ChangeRoom("Foo")`, which
					// the expression parser reads as a string.
					consoleWriteLine = "ChangeRoom(" + parameter1 + ")";
					Execute(consoleWriteLine);
					
				}
			}
			GUI.EndScrollView();
			GUILayout.EndArea();
		}
	}
	private void ShowItems()
	{
		if(comboBoxItemDefinition != null)
		{
			numberOfItemElements = comboBoxItemDefinition.Length;
			GUILayout.BeginArea(new Rect(xPos, yPos + ScrollViewOffsetY, 700, 1000));
			itemWriteLine = GUILayout.TextArea(itemWriteLine, GUILayout.MaxWidth(200), GUILayout.Height(30));
			// Used as a label that shows the last chosen entry; its click result is ignored.
			GUI.Button(new Rect(0, 60, 200, 20), descriptor);
			// With matches present, only those are listed; otherwise the full item list is shown.
			if (QuickSearchItems.Length != 0)
			{
				itemScrollbar = GUI.BeginScrollView(new Rect(0, 95, 220, 450), itemScrollbar, new Rect(0, 0, 200, QuickSearchItems.Length * distanceBetweenElements));
				for (int i = 0; i < QuickSearchItems.Length; i++)
				{
					if (GUI.Button(new Rect(0, i * distanceBetweenElements,200, distanceBetweenElements), QuickSearchItems[i].text, "Box"))
					{
						descriptor = QuickSearchItems[i].text;
						parameter1 = "\"" + descriptor + "\",";
						parameter2 = "1";
						// Produces, for example, `GiveItem("Foo",1)`, an amount of one.
						consoleWriteLine = "GiveItem(" + parameter1 + parameter2 + ")";
						Execute (consoleWriteLine);
					}
				}
				GUI.EndScrollView();
	
			}
			else
			{
				itemScrollbar = GUI.BeginScrollView(new Rect(0, 95, 220, 500), itemScrollbar, new Rect(0, 0, 200, numberOfItemElements * distanceBetweenElements));
				for (int i = 0; i < comboBoxItemDefinition.Length ; i++)
				{
					
					if (GUI.Button(new Rect(0, i * distanceBetweenElements,200, distanceBetweenElements), comboBoxItemDefinition[i].text, "Box"))
					{
						descriptor = comboBoxItemDefinition[i].text;
						parameter1 = "\"" + descriptor + "\",";
						parameter2 = "1";
						consoleWriteLine = "GiveItem(" + parameter1 + parameter2 + ")";
						Execute (consoleWriteLine);
					}
				}
				GUI.EndScrollView();
			}

			GUILayout.EndArea();
		}
	}
	/// <summary>
	/// Clicking a matched entry grants each non-item-type ingredient of its recipe, then the entry
	/// itself, then the entry with its recipe suffix removed.
	/// </summary>
	private void ShowRecipeItems()
	{
		if(comboBoxItemDefinition != null)
		{
			numberOfItemElements = comboBoxItemDefinition.Length;
			GUILayout.BeginArea(new Rect(xPos, yPos + ScrollViewOffsetY, 500, 1000));
			itemWriteLine = GUILayout.TextArea(itemWriteLine, GUILayout.MaxWidth(200), GUILayout.Height(50));
			GUI.Button(new Rect(0, 60, 200, 20), descriptor);
			if (QuickSearchItems.Length != 0)
			{
				itemScrollbar = GUI.BeginScrollView(new Rect(0, 95, 220, 500), itemScrollbar, new Rect(0, 0, 200, QuickSearchItems.Length * distanceBetweenElements));
				for (int i = 0; i < QuickSearchItems.Length; i++)
				{
					if (GUI.Button(new Rect(0, i * distanceBetweenElements,200, distanceBetweenElements), QuickSearchItems[i].text, "Box"))
					{
						var ingredients = new List<Ingredient>();
						descriptor = QuickSearchItems[i].text;
						var item = new UserItem(descriptor, 1);

						if (item != null && item.defn != null) {
							var category = item.defn.category;
						} 
						else 
						{
							Debug.Log ("Item is null. ");
							return;	
						}

						var recipe = item.defn.details.GetFirstNodeOfType("recipe");
						// Ingredient nodes are the "ing" children of a "recipe" node if there is
						// one, else the "recipe" nodes themselves.
						var nodes = recipe != null ? recipe.GetNodesOfType("ing") : item.defn.details.GetNodesOfType("recipe");
					
						foreach (var node in nodes)
						{
							var ingType = Ingredient.CreateFromXML(node);
							
							if (ingType is IngredientItemType)
							{
								Debug.Log ("Weapon");
							}
							else
							{
								ingredients.Add(ingType);
							}

						}
						for (int j = 0; j < ingredients.Count;j++)
						{
							var ingredient = ingredients[j] as IngredientItem;
							// Each ingredient runs as its own command using its key and count.
							consoleWriteLine = "GiveItem(" + ingredient.item.ItemKey + ", " + ingredient.item.Count + ")";
							Execute(consoleWriteLine);
						}
						parameter1 = "\"" + descriptor + "\",";
						parameter2 = "1";
						consoleWriteLine = "GiveItem(" + parameter1 + parameter2 + ")";
						Execute (consoleWriteLine);

						// The suffix removal is applied to the quoted argument with its trailing
						// comma, not to the bare name.
						consoleWriteLine = "GiveItem(" + ItemDefn.RemoveRecipeSuffix(parameter1) + parameter2 + ")";
						Execute (consoleWriteLine);
					}
				}
				GUI.EndScrollView();
				
			}
			else
			{
				itemScrollbar = GUI.BeginScrollView(new Rect(0, 95, 550, 500), itemScrollbar, new Rect(0, 0, 500, numberOfItemElements * distanceBetweenElements));
				for (int i = 0; i < comboBoxItemDefinition.Length ; i++)
				{					
					if (GUI.Button(new Rect(0, i * distanceBetweenElements,200, distanceBetweenElements), comboBoxItemDefinition[i].text, "Box"))
					{
						descriptor = comboBoxItemDefinition[i].text;
						parameter1 = "\"" + descriptor + "\",";
						parameter2 = "1";
						consoleWriteLine = "GiveItem(" + parameter1 + parameter2 + ")";
						Execute (consoleWriteLine);
					}
				}
				GUI.EndScrollView();
			}
			
			GUILayout.EndArea();
		}
	}
	
	private void ShowSidequests()
	{
		// show available sidequests

		GUILayout.BeginArea(new Rect(xPos, yPos + ScrollViewOffsetY, 500, 1000));
		GUILayout.Label (" Available Sidequests: ");
		for (int i = 0; i < availableSideQuestDefinitions.Count; i++)
		{		
			// Button positions are relative to the area, so rows start ScrollViewOffsetY below its
			// top.
			if (GUI.Button(new Rect(0, ScrollViewOffsetY + i * distanceBetweenElements,200, distanceBetweenElements), availableSideQuestDefinitions[i].text,"Box"))
			{
				descriptor = availableSideQuestDefinitions[i].text;
				parameter1 = "\"" + descriptor + "\"";
				consoleWriteLine = "StartQuest(" + parameter1 +")";	
				Execute(consoleWriteLine);
				// Both lists are rebuilt so a started quest moves into the active list.
				SetAvailableSideQuestList();
				SetActiveSideQuestList();
			}
		}
		GUILayout.EndArea();
		
		// show active sidequests
		
		GUILayout.BeginArea(new Rect(xPos, yPos + 200 , 500, 1000));
		GUILayout.Label (" Active Sidequests: ");
		for (int i = 0; i < activeSideQuestDefinitions.Count; i++)
		{		
			if (GUI.Button(new Rect(0, ScrollViewOffsetY + i * distanceBetweenElements,200, distanceBetweenElements), activeSideQuestDefinitions[i].text,"Box"))
			{
				descriptor = activeSideQuestDefinitions[i].text;
				parameter1 = "\"" + descriptor + "\"";
				// Sends the quest's index in the active list, not its key, so the command depends
				// on the list order at click time.
				consoleWriteLine = "CompleteCertainSideQuest(" + i +")";	
				Execute(consoleWriteLine);
				SetAvailableSideQuestList();
				SetActiveSideQuestList();
			}
		}
		
		GUILayout.EndArea();
	}
	private void ShowMap()
	{
		// Regions are fetched, and ITM_Map is granted, only on the first call.
		if(!mapInit)
		{
				Regions = GameCore.Instance.MapController.ReturnRegions();
			    mapInit = true;
		    Item.ItemManager.Instance.UpdateItem("ITM_Map", 1);
		}
		if (Regions.Count > 0)
		{
			
			GUILayout.BeginArea(new Rect(xPos, yPos + ScrollViewOffsetY, 450, 1000));
			if (GUI.Button(new Rect(0, 0, 170, distanceBetweenElements),mapSetState.ToString() , "Box"))
			{
				// Steps through the four states and wraps from Map_SetKnownState back to
				// Map_SetExplorableState.
				mapSetState = mapSetState + 1;
				if (mapSetState > MapSetState.Map_SetKnownState)
				{
					mapSetState = MapSetState.Map_SetExplorableState;
				}
			}
			
			if (GUI.Button(new Rect(172, 0, 70, distanceBetweenElements),mapBoolState.ToString(), "Box"))
			{
				mapBoolState = !mapBoolState;
			}
			itemScrollbar = GUI.BeginScrollView(new Rect(0, ScrollViewOffsetY, 220, 500), itemScrollbar, new Rect(0, 0, 200, Regions.Count * distanceBetweenElements));
			int j = 0;
			foreach (var kvp in Regions)
			{
				
				if (GUI.Button(new Rect(0, j * distanceBetweenElements,200, distanceBetweenElements), kvp.Value, "Box"))
				{
					parameter1 = "\"" + kvp.Key + "\",";
					parameter2 = mapBoolState.ToString(); 
					// Produces, for example, `Map_SetKnownState("key",True)`, and the parser reads
					// "True" as a bool.
					consoleWriteLine = mapSetState.ToString() + "(" + parameter1 + parameter2 + ")";
					Execute(consoleWriteLine);
				}
				j++;
			}
			GUI.EndScrollView();
			GUILayout.EndArea();
		}
	}

		private void checkForItemMatches(string itemWriteLine)
		{
			List<GUIContent> contents = new List<GUIContent>();
			for (int i = 0; i<comboBoxItemDefinition.Length;i++)
			{
				// Match is a case-insensitive substring test. In recipe-only mode an entry also
				// has to contain "recipe".
				bool added =  Utils.Contains(comboBoxItemDefinition[i].text, itemWriteLine, StringComparison.OrdinalIgnoreCase);
				if (SearchItemsOnlyRecipe){
					if (Utils.Contains(comboBoxItemDefinition[i].text, "recipe", StringComparison.OrdinalIgnoreCase)){
					if (added)
					{
						contents.Add(comboBoxItemDefinition[i]);
					}
				}
				}
				else if (added)
				{
					contents.Add(comboBoxItemDefinition[i]);
				}
			}
			QuickSearchItems = contents.ToArray();
		}

		private void Execute(string commands)
		{
            // Each command gets its own "DeveloperConsole" transaction on the SmartFox connection,
            // and the completion callback force-ends it.
            RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "DeveloperConsole", null);

            CommandManager.Instance.ExecuteCommands(commands, () =>
            {
                RequestManager.Instance.UserTransactionStack.Debug_ForceEnd();
            });
		}

    }
