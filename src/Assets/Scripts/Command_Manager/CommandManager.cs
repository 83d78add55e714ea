/*
 * Exposes a set of public methods that run developer, QA, art and scripted game actions, and runs
 * them by name from newline-separated command text. ExecuteCommands starts a coroutine that opens
 * a named user transaction, parses each line into a method call on this component, runs the lines
 * in order and then waits on any banter panels they return. It closes the transaction and finally
 * invokes the caller's callback. The other methods are mostly thin wrappers that forward to the
 * game's managers (items, quests, props, map, UI, network) or flip scene objects, renderers,
 * lights and time scale directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Variables;
using InteractionSystem.Manager;
using Battle;
using ResistanceAcademy;
using Dialogue;
using Bundles;
using QuestSystem;
using Map;
using Sfs2X.Requests;
using System.Text;
using Item;
using UnityEngine;
using Sfs2X.Entities.Data;
using Requests;
using Transition;
using InteractionSystem.Triggers;
using InteractionSystem.Manager.Rules;
using BeldaRel;

/// <summary>
/// A single scene-level component; the parser resolves command names against the methods of this
/// class, so each public method here is reachable from command text.
/// </summary>
public class CommandManager : MonoBehaviour
{
	/// <summary>
	/// Cached instance, filled either by the lazy getter below or by Awake.
	/// </summary>
	private static CommandManager _instance;
    public  static CommandManager Instance
	{
		get 
		{
			// Instance required for Framework
			if( _instance == null )
			{
				// Reuses a component already in the scene before creating one, so a scene-placed
				// instance takes priority over a generated one.
				_instance = (CommandManager)FindObjectOfType(typeof(CommandManager));
	
				if( _instance == null )
				{
					// Only reached when no instance exists anywhere; the created object survives
					// scene loads, so later lookups keep finding it.
					GameObject go = new GameObject("CommandManager");
					_instance = go.AddComponent<CommandManager>();
					DontDestroyOnLoad(go);
				}
			}
	
			return _instance;
		}
	}

	void Awake()
	{
		// Overwrites whatever the getter cached, so the most recently awakened instance becomes
		// the one returned.
		_instance = this;
	}

	#region ExecuteCommnands

	[DevConsoleIgnore]
	public void ExecuteCommands(string commands, Action onComplete = null)
    {
        // Returns at once; the commands and onComplete run later inside the coroutine on this
        // component.
        StartCoroutine(ExecuteCommandsCoroutine(commands, onComplete));
    }

    private IEnumerator ExecuteCommandsCoroutine(string commands, Action onComplete)
    {
        Debug.Log("ExecuteCommandsCoroutine: " + commands);

        // Start and End are called with the same "CommandManagerActions" name, so every command in
        // the batch runs between them.
        Singleton<RequestManager>.Instance.UserTransactionStack.Start(
            Singleton<GameCore>.Instance.SmartFox, "CommandManagerActions");

        // Waits for the whole batch, including any banter waits, before the transaction is ended.
        SafeCoroutine coroutine = this.StartSafeCoroutine(ExecuteCommandsSubCoroutine(commands));
        yield return coroutine.coroutine;

        // Ended before onComplete runs, so the callback executes outside the transaction even if
        // it throws.
        Singleton<RequestManager>.Instance.UserTransactionStack.End("CommandManagerActions");

        if (onComplete != null)
        {
            // A throwing callback is only logged; the coroutine still finishes normally.
            try
            {
                onComplete();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    private IEnumerator ExecuteCommandsSubCoroutine(string commands)
    {
        // Each line becomes one command; every line is logged first, then all are executed in
        // order.
        string[] commandsList = StringUtil.SplitStringByNewlines(commands);

        foreach (string c in commandsList)
        {
            Debug.Log("Commands recieved: " + c);
        }

        List<object> results = new List<object>();

        // Commands run synchronously one after another within a single frame; only non-null return
        // values are kept.
        foreach (string commandOne in commandsList)
        {
            object result = ExecuteCommand(commandOne);
            if (result != null)
                results.Add(result);
        }

        // Only results that are UIBanterPanel instances get special handling here; other returned
        // values are ignored.
        for (int i = 0; i < results.Count; i++)
        {
            if (results[i] is UIBanterPanel)
            {
                UIBanterPanel banter = results[i] as UIBanterPanel;
                while (banter != null) //Wait for closure
                    yield return null;
            }
        }
    }

    private object ExecuteCommand(string commandStr)
    {
		object result = null;
        // Trim removes '#' from both ends only, so "##Foo#" becomes "Foo" while a '#' in the
        // middle is kept, and the parser resolves the result against this class's methods.
        MethodDataObject data = Utils.ConvertStringToMethod<CommandManager>(commandStr.Trim(new char[] { '#' }));
		if(data.IsValid)
        {
            Log.TrackInfo("Command", "Executing \"" + data.Method.Name + "\" (str=" + commandStr + ")");
            // The invoked method's return value becomes the result; void methods yield null and
            // are dropped by the caller.
            result = data.Execute(this);            
        }
        else
        {
            // Invalid lines are skipped after logging every parser error on its own line; the
            // remaining lines still run.
            string dataErrors = "\"" + commandStr + "\" Is invalid.";
            foreach (string error in data.Errors)
            {
                dataErrors += System.Environment.NewLine + error;
            }
            Debug.LogError("Command: " + dataErrors);
        }

		return result;
    }
    #endregion //ExecuteCommnands

    #region LocalPlayer

    [DevConsoleIgnore]
	public UIBanterPanel BeginDialog(string npcPropKey, string dialogKey)
	{
		// Same as BeginDialogType with the background dialog type.
		return BeginDialogType(npcPropKey, dialogKey, false);
	} // BeginDialog

	[DevConsoleIgnore]
	public UIBanterPanel BeginDialogType(string npcPropKey, string dialogKey, bool foreground)
	{
		Debug.Log ("[BeginDialogType] " + npcPropKey + "  " + dialogKey + "  " + foreground);

		// Dialog needs an explorable room because props are looked up through
		// ExplorableRoomLogic.instance.
		if (!(Singleton<GameCore>.Instance.CurrentRoomObject is ExplorableRoomLogic))
		{
			Debug.LogError("Cannot begin dialog when not in an Explorable room");
			return null;
		}

		Prop prop = ExplorableRoomLogic.instance.FindProp(npcPropKey);
		if (prop == null)
		{
			Debug.LogError("Cannot find prop [" + npcPropKey + "]");
			return null;
		}

		AIPlayer npc = prop.gameObject.GetComponent<AIPlayer>();
		ExecutionGraph graph = null;

		// Banter keys are optional
		if (!string.IsNullOrEmpty(dialogKey))
		{
			graph = QuestManager.Instance.GetDialogueByKey(dialogKey);
		}

		if (graph != null)
		{
			// Anchors the banter at the NPC's speech point, falling back to its transform, and
			// returns the panel so ExecuteCommands can wait on it.
			return UIGamePanelManager.Instance.BeginBanter(graph,
				npc.SpeechPoint ?? npc.transform,
				npc.avatar, foreground ? UIDialog.DialogType.Foreground : UIDialog.DialogType.Background, 
                npcPropKey);	
		}
		else
		{
			Debug.LogError("Dialog [" + dialogKey + "] not found");
			return null;
		}
	} // BeginDialogType

    [DevConsoleIgnore]
	public void PlayerSetProf(int level)
	{
        Debug.Log("player set level called!!!");

        // The level argument is passed straight to AssignClass.
        StatsManager.Instance.AssignClass(level);
	}
	

	[DevConsoleIgnore]
	public void GiveItem(string itemKey, int value)
	{
        ItemManager.Instance.AddItem(itemKey, value);
	}

	[DevConsoleIgnore]
	public void GiveAether(string propKey, int amount)
	{
        // A missing prop only drops the particle effect; the currency and sound are still given.
        Prop prop = ExplorableRoomLogic.instance.FindProp(propKey);
        Transform loc = prop != null ? prop.transform : null;
        // The currency is added before any visual feedback, so it is granted even when no particle
        // can be placed.
        ItemManager.Instance.AddItem("CUR_Aether", amount);

        // The particle can be skipped without causing a crash (audio plays regardless)
        if (loc != null)
        {
            ParticleController.Fire(ParticleController.ParticleType.Aether, amount, loc);
        }

        AudioService.Instance.UI.PlayUIAudio("ReceiveAether", 0f);
	}

	#endregion LocalPlayer

	#region Room

	[DevConsoleNonEssential]
	public void ChangeRegionGlobalFog(string regionKey, bool value)
	{
		// Rather than do any familiarity unlocking here, we're going to force the whole thing to global
		Debug.LogWarning("[FOG] Set Region [" + regionKey + "] to Global [" + value + "] started");
		// Creates the item with quantity 1 when the player lacks it, then looks it up again so
		// userItem refers to the stored entry.
		UserItem userItem = ItemManager.Instance.GetUserItem("ITM_FogUnlocker");
			
		if(userItem == null){
			ItemManager.Instance.AddItem("ITM_FogUnlocker", 1);
			userItem = ItemManager.Instance.GetUserItem("ITM_FogUnlocker");
		}
		// Edits are made on a new UserItem built from the fetched one, and the result is sent back
		// through UpdateItem at the end.
		userItem = new UserItem(userItem);

		bool foundregion = false;

		// Every Region node with a matching key is updated, so duplicates all get the same value.
		foreach(XMLNode regionNode in userItem.Details.GetNodesOfType("Region"))
		{
			if(regionNode.GetAttribute("key").Equals(regionKey)){
				// bool.ToString gives "True" or "False", so ChangeRegionGlobalFog("R1", true)
				// writes global="True".
				regionNode.SetAttribute("global", value.ToString());
				foundregion = true;
			}
		}

		// With no matching node, a new Region node carrying both attributes is appended, so a
		// region key is never left unset.
		if(!foundregion){

			XMLNode newRegionNode = new XMLNode("Region");
			newRegionNode.SetAttribute("key", regionKey);
			newRegionNode.SetAttribute("global", value.ToString());
			userItem.Details.AddNode(newRegionNode);

		}

		Debug.LogWarning("[FOG] Set Region [" + regionKey + "] to Global [" + value + "] complete:");
		Debug.LogWarning(userItem.Details.ToString()); 

		// Saved with quantity 1 along with the edited details.
		ItemManager.Instance.UpdateItem(userItem.ItemKey, 1, userItem.Details);
	}

	#endregion Room

	#region CraftingTool

	[DevConsoleCraftingRelated]
	public void SetCraftingLevel(string itemKey, int value)
	{
        // The item must already exist; only its details are changed.
        UserItem item = ItemManager.Instance.GetUserItem(itemKey);

        XMLNode details = item.Details;

		// Stores the level as text, e.g. 5 becomes actualLevel="5", then resends the details with
		// quantity 1.
		details.SetAttribute("actualLevel", value.ToString());

        ItemManager.Instance.UpdateItem(itemKey, 1, details);
    }

	[DevConsoleCraftingRelated]
	[DevConsoleQA]
	public void RemoveItem(string itemKey, int value)
	{
        // Removal is a negative add: RemoveItem("X", 3) calls AddItem("X", -3).
        ItemManager.Instance.AddItem(itemKey, -value);
    }

	#endregion CraftingTool

	#region Map

	[DevConsoleNonEssential]
	public void ChangePropState(string propPath, string state)
	{
		// The two ChangePropState and ChangePropActive overloads differ only in whether a state
		// string or an active flag is sent for the prop path.
		PropManager.Instance.UpdateProp(propPath, state);
	}

	[DevConsoleNonEssential]
	public void ChangePropActive(string propPath, bool isActive)
	{
		PropManager.Instance.UpdateProp(propPath, isActive);
	}

	[DevConsoleIgnore]
	public void ChangeRoom(string Location)
	{
        // Always arrives at the "defaultSpawn" spawn point of the given location.
        TransitionManager.GoToExplorableRoom(
            Singleton<GameCore>.Instance.GetExplorableRoomTransitionData(Location, "defaultSpawn")
            );
	}

	#endregion Map

	#region QuestManager

	public void UpdateQuestVar(string questKey, string varKey, string value)
	{
		// The quest must be known to QuestManager; the variable value is passed as a string.
		QuestSystem.QuestManager.Instance.GetQuest(questKey).UpdateVariable(varKey, value);
	}

	public void AddToQuestVar(string questKey, string varKey, string value)
	{
		QuestSystem.QuestManager.Instance.GetQuest(questKey).AddToVariable(varKey, value);
	}

	public void AddToConditionVar(string VarName, int Amount)
	{
		// Sends a quest event named "AddToConditionVar" for the variable, with the amount in its
		// "amount" parameter, for QuestManager to process.
		QuestSystem.QuestEvent checkEvent = new QuestSystem.QuestEvent("AddToConditionVar", VarName);
		checkEvent.parameters["amount"] = Amount;
		QuestSystem.QuestManager.Instance.ProcessEvent(checkEvent);
	}

	#endregion QuestManager

	#region Users

	public void UpdateUserVar(string key, string value)
	{
		// Every value is sent as a string user variable.
		Singleton<GameCore>.Instance.SendUserVariableUpdate(key, value, VariableType.STRING);
	}

	#endregion Users

	#region RegionController
	// The following are just kept here so you can use the drop-down menu
	[DevConsoleIgnore]
	public void Map_SetEngineState(string regionKey, bool state)
	{
		// The Map_ methods each forward a region key and flag to the matching MapController
		// setter.
		Singleton<GameCore>.Instance.MapController.SetGreatEngineState(regionKey, state);
	} // CommandManager.Map_SetEngineState

	[DevConsoleIgnore]
	public void Map_SetExplorableState(string regionKey, bool state)
	{
		Singleton<GameCore>.Instance.MapController.SetExplorableState(regionKey, state);
	} // CommandManager.Map_SetExplorableState

	[DevConsoleIgnore]
	public void Map_SetAetherSwirlingState(string regionKey, bool state)
	{
		Singleton<GameCore>.Instance.MapController.SetAetherSwirl(regionKey, state);
	} // CommandManager.Map_SetAetherSwirlingState

	[DevConsoleIgnore]
	public void Map_KnownState(string regionKey, bool state)
	{
		Singleton<GameCore>.Instance.MapController.SetKnownState(regionKey, state);
	} // CommandManager.Map_KnownState

	[DevConsoleIgnore]
	public void ChangeDefaultRoom(string roomKey)
	{
		// The player's room is updated first so the default transition data read next is fetched
		// after the change.
		RegionController.UpdatePlayersRoom(roomKey);

		// Replaces the stored return data with the default explorable room's data.
		TransitionManager.OverrideReturnData(Singleton<GameCore>.Instance.GetDefaultExplorableRoomTransitionData());
	}

	#endregion RegionController

	#region Art

	[DevConsoleArt]
	public void DumpTextures()
	{
		// Resources.FindObjectsOfTypeAll also returns loaded textures that are not in the scene,
		// such as assets and hidden objects.
		Texture2D[] textures = Resources.FindObjectsOfTypeAll<Texture2D>();

		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("Texture dump count = {0}\n", textures.Length);
		foreach (Texture2D texture in textures)
		{
			// The format puts the size on a following line, e.g. "   Foo\n (256x128)".
			sb.AppendFormat("   {0}\n ({1}x{2})", texture.name, texture.width, texture.height);
		}
		Debug.Log(sb.ToString());
	}

	#endregion Art

	#region Debug

	[DevConsoleNonEssential]
	public void DumpAllPropData()
	{
		PropManager.Instance.DumpAllPropData();
	} // CommandManager.DumpAllPropData

	[DevConsoleQA]
	public void ResetAllManagedAndTimedProps()
	{
		// Every Rule in the scene refreshes all of its props; ruleCount counts the rules, not the
		// props.
		Rule[] rules = FindObjectsOfType<Rule>();

		int ruleCount = 0;
		foreach (Rule r in rules)
		{
			r.Debug_UpdateAllProps();
			ruleCount++;
		}

		int propCount = 0;
		// Only the first TriggerRealtime under each prop is flagged, so propCount counts props
		// with an active trigger.
		Prop[] props = FindObjectsOfType<Prop>();
		foreach (Prop p in props)
		{
			// find all realtime triggers nested beneath this prop
			TriggerRealtime t = p.GetComponentInChildren<TriggerRealtime>();

			// if there is one and it's active, force a trigger
			if (t && t.gameObject.activeInHierarchy)
			{
				// The trigger is only flagged here; the trigger itself acts on the flag.
				t.debugActivateTrigger = true;
				propCount++;
			}
		}

		Debug.Log("[DevConsole] Reset " + ruleCount + " prop manager rule(s) and " + propCount + " realtime prop trigger(s)");
	} // ResetAllManagedAndTimedProps

	[DevConsoleQA]
	public void ForceDisconnect()
	{
		Singleton<GameCore>.Instance.SmartFox.Disconnect();
	}

	[DevConsoleRecording]
	[DevConsoleQA]
	public void AdvanceToNextQuest()
	{
		// With a main quest, it is forced complete and handed in; with none, the next main quest
		// is requested instead.
		QuestSystem.Quest quest = QuestManager.Instance.MainQuest;
		if (quest != null)
		{
			quest.Debug_SetCompleted(true);
			quest.HandIn();

			Debug.Log("Current quest tagged as completed");
		}
		else
		{
            QuestManager.Instance.GoToNextMainQuest((success) =>
			{
				// The callback only logs the reported success value.
				Debug.LogError("Requested next main quest, success=" + success);
			});
		}
	} // AdvanceToNextQuest

	[DevConsoleRecording]
	[DevConsoleQA]
	public void AdvanceToNextTask()
	{
		QuestSystem.Quest quest = QuestManager.Instance.MainQuest;
		// Marks the current task done, moves to the next task, then pushes the quest state to
		// QuestManager, in that order.
		quest.CurrentTask.SetCompleted(true);
		quest.MoveToNextTaskAsync(null);
		QuestManager.Instance.UpdateQuest(quest);
        Debug.Log("Console: Move to next task.");
	} // AdvanceToNextTask
	#endregion Debug

	#region TestingThings

	/*
	 * Copies the player's quest state, etc. to some special user that can be reset quickly via the LOAD command.
	 */
	[DevConsoleQA]
	public void QuickCloneA()
	{
		// The copy name is built from the logged-in user's name, e.g. player "p1" gives
		// "USERCOPY_A_p1", so each user has a separate A slot.
		QuestSystem.QuestManager.Instance.DEBUG_CloneUser("USERCOPY_A_" + Singleton<GameCore>.Instance.SmartFox.MySelf.Name);
	}

	[DevConsoleQA]
	public void QuickLoadA()
	{
		// Loads the same name that QuickCloneA writes; on success the cached avatar config is
		// cleared before reconnecting to the start room.
		QuestSystem.QuestManager.Instance.DEBUG_LoadUser("USERCOPY_A_" + Singleton<GameCore>.Instance.SmartFox.MySelf.Name, (success) =>
		{
			if (success)
			{
				Singleton<GameCore>.Instance.PlayerAvatarConfig = null;
				Singleton<GameCore>.Instance.Reconnect(TransitionRoomMode.GoToStartRoom);
			}
		});
	}

	[DevConsoleQA]
	public void QuickCloneB()
	{
		// Same as QuickCloneA but with the B prefix, so two snapshots per user can coexist.
		QuestSystem.QuestManager.Instance.DEBUG_CloneUser("USERCOPY_B_" + Singleton<GameCore>.Instance.SmartFox.MySelf.Name);
	}

	[DevConsoleQA]
	public void QuickLoadB()
	{
		// Same as QuickLoadA for the B snapshot.
		QuestSystem.QuestManager.Instance.DEBUG_LoadUser("USERCOPY_B_" + Singleton<GameCore>.Instance.SmartFox.MySelf.Name, (success) =>
		{
			if (success)
			{
				Singleton<GameCore>.Instance.PlayerAvatarConfig = null;
				Singleton<GameCore>.Instance.Reconnect(TransitionRoomMode.GoToStartRoom);
			}
		});
	}
	#endregion TestingThings

	#region Quest
	[DevConsoleQA]
	public void QuickCloneUser(string username)
	{
		// The caller picks the copy name directly instead of the per-user A/B names.
		QuestSystem.QuestManager.Instance.DEBUG_CloneUser(username);
	}

	[DevConsoleQA]
	public void QuickLoadUser(string username)
	{
		// On success the avatar config is cleared and the game reconnects to the start room;
		// failure does nothing.
		QuestSystem.QuestManager.Instance.DEBUG_LoadUser(username, (success) =>
		{
			if (success)
			{
				Singleton<GameCore>.Instance.PlayerAvatarConfig = null;
				Singleton<GameCore>.Instance.Reconnect(TransitionRoomMode.GoToStartRoom);
			}
		});
	}


	///SIDE QUEST THINGS

	public void StartQuest(string QuestKey) {
		// The telegraph item is given before the quest starts.
		GiveItem("ITM_Telegraph",1);
		QuestSystem.QuestManager.Instance.StartQuest(QuestKey, true);	
	}
	[DevConsoleNonEssential]
	public void GetCharacterSideQuest() {
		// Also gives the telegraph item first, then asks QuestManager for a character side quest.
		GiveItem("ITM_Telegraph",1);
		QuestSystem.QuestManager.Instance.DEBUG_GetCharacterSideQuest();
	}
	[DevConsoleNonEssential]
	public void CompleteCertainSideQuest(string QuestKey) {
		// Only active side quests are searched; if two share the key, the last one found is used.
		IEnumerable<Quest> activeQuestList = QuestSystem.QuestManager.Instance.FindActiveSidequests();
		Quest target = null;
		foreach(var quest in activeQuestList) {
			if(quest.QuestKey == QuestKey) {
				target = quest;
			}
		}

		if(target != null) {
			// Every condition is forced met before hand-in and the completion check.
			foreach(QuestSystem.QuestCondition condition in target.conditions) {
				condition.IsMet = true;
			}
			target.HandIn(false);
			target.CheckQuestCompletion();
		} else {
			Debug.LogError("Given quest is not active.");
		}

		// Runs whether or not the quest was found, so quest state is rechecked either way.
		QuestSystem.QuestManager.Instance.CheckQuestsAsync(null);
	}
	public void CompleteAllSideQuests() {
		//Go through all active quests, and mark all of their conditions as complete.
		IEnumerable<Quest> activeQuestList = QuestSystem.QuestManager.Instance.FindActiveSidequests();
		// Same forcing as CompleteCertainSideQuest, applied to every active side quest, followed
		// by a single recheck.
		foreach(var quest in activeQuestList)
		{
			Debug.Log(quest.name + " Being tagged as complete");
			foreach(QuestSystem.QuestCondition condition in quest.conditions) {
				condition.IsMet = true;
			}
			quest.HandIn(false);
			quest.CheckQuestCompletion();
		}

		QuestSystem.QuestManager.Instance.CheckQuestsAsync(null);
	}

	#region Mobs

	[DevConsoleIgnore]
	public void ApplyRepel()
	{
		// A static flag, so it affects every mob at once; the three repel commands only set or
		// flip it.
		Mob.IsGlobalRepelApplied = true;
	}

	[DevConsoleIgnore]
	public void RemoveRepel()
	{
		Mob.IsGlobalRepelApplied = false;
	}

	[DevConsoleIgnore]
	public void ToggleRepel()
	{
		Mob.IsGlobalRepelApplied = !Mob.IsGlobalRepelApplied;
	}

	#endregion Mobs
	#endregion Quest

	#region Testing
	[DevConsoleCraftingRelated]
	public void GiveMeOneHundredOfEverything()
	{
		// Adds 100 of every item definition, whatever its category.
		foreach (ItemDefn item in ItemManager.Instance.ItemDefinitionsToList())
		{
            ItemManager.Instance.AddItem(item.key, 100);
        }
	}

	[DevConsoleNonEssential]
	[DevConsoleQA]
	public void GiveMeDyes()
	{
		foreach (ItemDefn item in ItemManager.Instance.ItemDefinitionsToList())
		{
			// Only DyePack items, 200 each.
			if (item.category == ItemCategory.DyePack)
			{
                ItemManager.Instance.AddItem(item.key, 200);
            }
		}
	}

	[DevConsoleNonEssential]
	[DevConsoleQA]
	public void GiveMeAllRecipes()
	{
        foreach (ItemDefn item in ItemManager.Instance.ItemDefinitionsToList())
        {
            // Only Recipe items, one of each.
            if (item.category == ItemCategory.Recipe)
            {
                ItemManager.Instance.AddItem(item.key, 1);
            }
        }
    }

	[DevConsoleCraftingRelated]
	[DevConsoleQA]
	public void GiveMeOneHundredBasicItems()
	{
        // A fixed list of 18 item keys, 100 each.
        ItemManager.Instance.AddItem("ITM_Cog", 100);
		ItemManager.Instance.AddItem("ITM_Spring", 100);
		ItemManager.Instance.AddItem("ITM_Pipe", 100);
		ItemManager.Instance.AddItem("ITM_SteamCan", 100);
		ItemManager.Instance.AddItem("ITM_Oil", 100);
		ItemManager.Instance.AddItem("ITM_WaterCan", 100);
		ItemManager.Instance.AddItem("ITM_Coral", 100);
		ItemManager.Instance.AddItem("ITM_TinCan", 100);
		ItemManager.Instance.AddItem("ITM_Solvent", 100);
		ItemManager.Instance.AddItem("ITM_Lens", 100);
		ItemManager.Instance.AddItem("ITM_Screw", 100);
		ItemManager.Instance.AddItem("ITM_Indigo", 100);
		ItemManager.Instance.AddItem("ITM_GoldenPetal", 100);
		ItemManager.Instance.AddItem("ITM_Horn", 100);
		ItemManager.Instance.AddItem("ITM_FoglessCoal", 100);
		ItemManager.Instance.AddItem("ITM_PlasmaGlobe", 100);
		ItemManager.Instance.AddItem("ITM_Magnet", 100);
		ItemManager.Instance.AddItem("ITM_FlowerPot", 100);
    }
    #endregion Testing

    #region Date and Time

    [DevConsoleIgnore]
	public void TimeQuadSpeed()
	{
		// Scales all scaled-time updates by 4.
		Time.timeScale = 4.0f;
	} // CommandManager.TimeQuadSpeed

	[DevConsoleRecording]
	[DevConsoleIgnore]
	public void TimeHalfSpeed()
	{
		// Sets the scale to 0.4, i.e. 40% of normal speed.
		Time.timeScale = 0.4f;
	} // CommandManager.TimeHalfSpeed

	[DevConsoleRecording]
	[DevConsoleIgnore]
	public void TimeNormalize()
	{
		Time.timeScale = 1f;
	} // CommandManager.TimeNormalize

	#endregion Date and Time	

	#region AI Player Commands
	[DevConsoleNonEssential]
	public void AnimateNpc(string propKey, string trigger)
	{
		// Does nothing outside explorable rooms, for an unknown prop, or for a prop without a
		// player avatar.
		if (Singleton<GameCore>.Instance.CurrentRoomObject is ExplorableRoomLogic)
		{
			Prop prop = ExplorableRoomLogic.instance.FindProp(propKey);
			if (prop != null)
			{
				BasePlayer base_player = prop.GetComponent<BasePlayer>();
				if (base_player != null && base_player.avatar != null)
				{
					// The trigger name is passed to the avatar's animation unchanged.
					base_player.avatar.PlayAnimation(trigger, false);
				}
			}
		}
	}
	#endregion AI Player Commands

	#region LevelTransition
	[DevConsoleNonEssential]
	public void LevelTransitionEnable()
	{
		// FindObjectsOfType returns only active objects, so portals on inactive objects are not
		// touched.
		GameObject[] allObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));

		foreach (GameObject gameObject in allObjects)
		{
			RoomPortalTrigger portal = gameObject.GetComponent<RoomPortalTrigger>();
			// Only the component's enabled flag changes; the GameObjects stay active.
			if (portal != null)
				portal.enabled = true;
		}
	} // LevelTransitionEnable

	[DevConsoleNonEssential]
	public void LevelTransitionDisable()
	{
		GameObject[] allObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
		foreach (GameObject gameObject in allObjects)
		{
			RoomPortalTrigger portal = gameObject.GetComponent<RoomPortalTrigger>();
			if (portal != null)
				portal.enabled = false;
		}
	} // LevelTransitionDisable
	#endregion LevelTransition

	#region BattleController
	[DevConsoleNonEssential]
	[DevConsoleQA]
	public void WinBattle()
	{
		// Has no effect unless the current room is a battle room.
		if (Singleton<GameCore>.Instance.CurrentRoomObject is BattleRoomLogic)
		{
			(Singleton<GameCore>.Instance.CurrentRoomObject as BattleRoomLogic).AutoWin();
		}
	} // CommandManager.WinBattle()
	#endregion BattleController

	#region Prefs
	[DevConsoleQA]
	public void ResetPrefs()
	{
		// Clears all keys and writes the empty store to disk immediately.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	[DevConsoleNonEssential]
	public void StoreLoginInPlayerPrefs()
	{
		// Copies the current session's username and password into the static saved fields.
		GameCore.SavedUsername = Singleton<GameCore>.Instance.Username;
		GameCore.SavedPassword = Singleton<GameCore>.Instance.Password;
	}
	#endregion Prefs


	[DevConsoleCraftingRelated]
	[DevConsoleQA]
	public void SupplyAllClothes()
	{
		foreach (ItemDefn item in ItemManager.Instance.ItemDefinitionsToList())
		{
			// One of each item in the Clothes category.
			if (item.category == ItemCategory.Clothes)
			{
				ItemManager.Instance.AddItem(item.key, 1);
			}
		}
	}

	[DevConsoleCraftingRelated]
	[DevConsoleQA]
	public void SupplyAllWeapons()
	{
		foreach (ItemDefn item in ItemManager.Instance.ItemDefinitionsToList())
		{
			// One of each item in the Weapon category.
			if (item.category == ItemCategory.Weapon)
			{
                ItemManager.Instance.AddItem(item.key, 1);
            }
		}
	}

	#region Cameras
	[DevConsoleRecording]
	[DevConsoleArt]
	public void SwitchToFreeCam()
	{
		ExplorableRoomCamera exCam = FindObjectOfType<ExplorableRoomCamera>();
		FlyThroughCamera flyCam = FindObjectOfType<FlyThroughCamera>();

		// Each camera is handled only if found, so a room with just one of them still switches
		// that one.
		if (exCam != null)
		{
			exCam.cam.enabled = false;
		}
		if (flyCam != null)
		{
			flyCam.TurnOn();
		}
	} // CommandManager.SwitchToFreeCam()


	[DevConsoleRecording]
	[DevConsoleArt]
	public void SwitchToPlayerCam()
	{
		ExplorableRoomCamera exCam = FindObjectOfType<ExplorableRoomCamera>();
		FlyThroughCamera flyCam = FindObjectOfType<FlyThroughCamera>();

		if (exCam != null)
		{
			// Reverse of SwitchToFreeCam: the room camera is re-enabled and the fly camera turned
			// off.
			exCam.cam.enabled = true;
		}
		if (flyCam != null)
		{
			flyCam.TurnOff();
		}
	} // CommandManager.SwitchToPlayerCam()


	#endregion Cameras

	#region UI
	[DevConsoleRecording]
	[DevConsoleArt]
	public void ToggleUI()
	{
		bool wasUIOn = false;
		UICamera ui = FindObjectOfType<UICamera>();
		if (ui != null)
		{
			// wasUIOn holds the inverted camera state, i.e. the new state: an enabled camera gives
			// false and is turned off; with no UI camera it stays false.
			wasUIOn = !ui.GetComponent<Camera>().enabled;
			ui.GetComponent<Camera>().enabled = wasUIOn;
		}

		NameTag[] tags = FindObjectsOfType<NameTag>();
		foreach (NameTag tag in tags)
		{
			// Name tags follow the same new state as the UI camera.
			tag.gameObject.SetActive(wasUIOn);
		}
	} // CommandManager.ToggleUI

	[DevConsoleRecording]
	public void ToggleDistanceFog()
	{
		// Flips Unity's global scene fog.
		RenderSettings.fog = !RenderSettings.fog;
	}

	[DevConsoleRecording]
	[DevConsoleNonEssential]
	public void ToggleAvatar()
	{
		LocalPlayer local = FindObjectOfType<LocalPlayer>();
		if (!local)
			return;
		// Each renderer under the local player is flipped on its own, so any already hidden ones
		// become visible.
		MeshRenderer[] meshRenderers = local.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer in meshRenderers)
		{
			meshRenderer.enabled = !meshRenderer.enabled;
		}
		SkinnedMeshRenderer[] skinRenderers = local.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer skinRenderer in skinRenderers)
		{
			skinRenderer.enabled = !skinRenderer.enabled;
		}
	}

	[DevConsoleArt]
	public void TurnUIOn()
	{
		UICamera ui = FindObjectOfType<UICamera>();
		if (ui != null)
		{
			// Unlike ToggleUI, the UI On and Off commands leave name tags alone.
			ui.GetComponent<Camera>().enabled = true;
		}
	}

	[DevConsoleArt]
	public void TurnUIOff()
	{
		UICamera ui = FindObjectOfType<UICamera>();
		if (ui != null)
		{
			ui.GetComponent<Camera>().enabled = false;
		}
	}

	[DevConsoleRecording]
	[DevConsoleNonEssential]
	public void ToggleCursor()
	{
		// Flips the OS cursor visibility.
		Cursor.visible = !Cursor.visible;
	}

	#endregion UI
	#region MapData

	public void ResetQuest()
	{
		// Resets only the current main quest.
		QuestManager.Instance.MainQuest.Debug_Reset();
		Debug.Log("Current quest reset");
	}

	[DevConsoleNonEssential]
	[DevConsoleQA]
	public void ResetRoom()
	{
		if (Singleton<GameCore>.Instance.CurrentRoomObject is ExplorableRoomLogic)
		{
			ExplorableRoomLogic room = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;
			// Clears the room's prop data by its config key, then reloads the same room at its
			// default spawn.
			PropManager.Instance.DebugResetRoom(room.RoomConfigKey);
			ChangeRoom(room.RoomConfigKey);
		}

	}

	#endregion MapData

	#region User DropDown Commands

	[DevConsoleQA]
	public void ResetPlayerToPrologue()
	{
		// The named reset commands each pass a fixed episode code to the shared reset.
		ResetPlayerToAnEpisodeUsingCode(EpisodeCode.EP00);
	}

	[DevConsoleRecording]
	[DevConsoleQA]
	public void ResetPlayerToEpisode2()
	{
		ResetPlayerToAnEpisodeUsingCode(EpisodeCode.EP02_A);
	}

	[DevConsoleQA]
	public void ResetPlayerToEpisode3()
	{
		ResetPlayerToAnEpisodeUsingCode(EpisodeCode.EP03);
	}

    // The command manager can't pass the enum, so the episode is taken as an int
    [DevConsoleQA]
    public void ResetPlayerToAnEpisodeUsingCode(int ep)
    {
		// Any int is cast without a range check.
		EpisodeCode episode = (EpisodeCode)ep;
		ResetPlayerToAnEpisodeUsingCode(episode);
	}

	public void ResetPlayerToAnEpisodeUsingCode(EpisodeCode ep)
	{
		// The reset is asynchronous; on success pending transactions are discarded before
		// reconnecting to the start room.
		Singleton<GameCore>.Instance.DEBUG_ResetUser(ep, (bool r) =>
		{
			if (r)
			{
				Singleton<RequestManager>.Instance.UserTransactionStack.Discard();
				Singleton<GameCore>.Instance.Reconnect(TransitionRoomMode.GoToStartRoom);
			}
			else
			{
				Debug.LogError("Player reset to " + ep + " failed");
			}
		});
	} // CommandManager.ResetPlayerToAnEpisodeUsingCode()

    #endregion User DropDown Commands

    #region Developer Commands

    [DevConsoleQA]
	public void ToggleUnityCache()
	{
		// Flips the bundle cache flag and logs the new value.
		BundleManager.Instance.UseUnityCache = !BundleManager.Instance.UseUnityCache;
		Debug.Log("[BUNDLE.CACHE] Using unity cache = " + BundleManager.Instance.UseUnityCache);
	} // CommandManager.ToggleUnityCache

    #endregion Developer Commands

    #region LearningMachine

    [DevConsoleNonEssential]
	public void UnlockNextRAActivity()
	{
		// Skipped when no learning machine controller exists; otherwise passes an empty string and
		// null.
		if (LearningMachineController.Instance != null)
		{
			LearningMachineController.Instance.UnlockNextActivity("", null);
		}
	} // CommandManager.UnlockNextRAActivity
    #endregion LearningMachine

	#region Miscellaneous

	[DevConsoleRecording]
	[DevConsoleQA]
	public void UnlockAllEpisodes()
	{
		// Grants the "SUB" permission through UnlockEpisode.
		UnlockEpisode("SUB");
	}
    #region Permissions

    [DevConsoleQA]
	public void UnlockEpisode(string permissionCode)
	{
		// The permission request is sent asynchronously; the main quest check below does not wait
		// for its result.
		GivePermission(permissionCode);

		if (QuestManager.Instance.MainQuest == null)
		{
			QuestManager.Instance.GoToNextMainQuest();
		}
	}
    #endregion Permissions

    #region Paywall

    #region Main menu UI

	[DevConsoleNonEssential]
	public void ShowPanel(string panelTypeName, bool modal = false)
	{
		// Type.GetType needs an assembly-qualified name unless the type lives in the calling
		// assembly or the core library, otherwise it returns null.
		Type panelType = Type.GetType(panelTypeName);
		UIGamePanelManager.Instance.Show(panelType, modal);
	}

	[DevConsoleNonEssential]
	public void ShowPaywallPanel()
	{
		// Shows the paywall panel by its type.
		UIGamePanelManager.Instance.Show<UIEpisodePaywallPanel>();
	}
    #endregion Main menu UI

	public void Quickstarter_UnlockEpisode(string permissionCode)
	{
		// Grants the permission only, without the main quest step done by UnlockEpisode.
		GivePermission(permissionCode);
	}
	
	#endregion Paywall

	[DevConsoleNonEssential]
	public void DownloadContent_LoginScene()
	{
		// Assumes a MainMenu exists in the current scene.
		GameObject.FindObjectOfType<MainMenu>().Debug_DownloadContent();
	}

	[DevConsoleNonEssential]
	public void GivePermission(string permissionCode)
	{
		// Null or empty codes stop here, before any request is built.
		if (string.IsNullOrEmpty(permissionCode))
		{
			Debug.LogError("Failed to add permission: none specified");
			return;
		}

		// The callback only logs whether the server granted the code.
		TAGiveUserPermissionER giveCmd = new TAGiveUserPermissionER(Singleton<GameCore>.Instance.SmartFox, (success) =>
		{
			if (success)
			{
				Debug.Log("Successfully added permission: " + permissionCode);
			}
			else
			{
				Debug.LogError("Failed to add permission: " + permissionCode);
			}
		});
		// The request carries exactly one code.
		giveCmd.Initialize(new string[] { permissionCode });
		giveCmd.Send();
	} // GivePermission

	[DevConsoleQA]
	public void EnableChat()
	{
		// Same request as GivePermission with the fixed code "CANCHT".
		TAGiveUserPermissionER giveCmd = new TAGiveUserPermissionER(Singleton<GameCore>.Instance.SmartFox, (success) =>
		{
			if (success)
			{
				Debug.Log("Successfully added permission: CANCHT");
			}
			else
			{
				Debug.LogError("Failed to add permission: CANCHT");
			}
		});
		giveCmd.Initialize(new string[] { "CANCHT" });
		giveCmd.Send();
	} // EnableChat

	#endregion Miscellaneous
	#region Art Tools

	[DevConsoleArt]
	public void TurnOffSkinnedMeshRenderers()
	{
		// Only the renderer components are disabled; their GameObjects stay active.
		object[] skinnedMeshRenderers = FindObjectsOfType(typeof(SkinnedMeshRenderer));
		foreach (object o in skinnedMeshRenderers)
		{
			((SkinnedMeshRenderer)o).enabled = false;
		}
		Debug.Log(string.Format("{0} skinnedMeshRenderers turned off", skinnedMeshRenderers.Length));
	}

	[DevConsoleArt]
	public void TurnOnSkinnedMeshRenderers()
	{
		object[] skinnedMeshRenderers = FindObjectsOfType(typeof(SkinnedMeshRenderer));
		foreach (object o in skinnedMeshRenderers)
		{
			((SkinnedMeshRenderer)o).enabled = true;
		}
		Debug.Log(string.Format("{0} skinnedMeshRenderers turned on", skinnedMeshRenderers.Length));
	}

	[DevConsoleArt]
	public void TunrOffAllLights()
	{
		// Deactivates each light's whole GameObject, not just the Light component, so other
		// components on it stop too.
		object[] lights = FindObjectsOfType(typeof(Light));
		foreach (object o in lights)
		{
			((Light)o).gameObject.SetActive(false);
		}
		Debug.Log(string.Format("{0} lights turned off", lights.Length));
	}

	[DevConsoleArt]
	public void TunrOnAllLights()
	{
		object[] lights = FindObjectsOfType(typeof(Light));
		// Reactivates the GameObject of each light that was found.
		foreach (object o in lights)
		{
			((Light)o).gameObject.SetActive(true);
		}
		Debug.Log(string.Format("{0} lights turned on", lights.Length));
	}

	[DevConsoleArt]
	public void TurnGroupAOff()
	{
		// Each group command forwards a fixed group letter and on/off flag to the first
		// ToggleGroups in the scene.
		ToggleGroups toggleGroups = FindObjectOfType<ToggleGroups>();
		toggleGroups.ToggleGroupA(false);
	}

	[DevConsoleArt]
	public void TurnGroupAOn()
	{
		ToggleGroups toggleGroups = FindObjectOfType<ToggleGroups>();
		toggleGroups.ToggleGroupA(true);
	}

	[DevConsoleArt]
	public void TurnGroupBOff()
	{
		ToggleGroups toggleGroups = FindObjectOfType<ToggleGroups>();
		toggleGroups.ToggleGroupB(false);
	}

	[DevConsoleArt]
	public void TurnGroupBOn()
	{
		ToggleGroups toggleGroups = FindObjectOfType<ToggleGroups>();
		toggleGroups.ToggleGroupB(true);
	}

	[DevConsoleArt]
	public void TurnGroupCOff()
	{
		ToggleGroups toggleGroups = FindObjectOfType<ToggleGroups>();
		toggleGroups.ToggleGroupC(false);
	}

	[DevConsoleArt]
	public void TurnGroupCOn()
	{
		ToggleGroups toggleGroups = FindObjectOfType<ToggleGroups>();
		toggleGroups.ToggleGroupC(true);
	}

	[DevConsoleArt]
	public void TurnGroupDOff()
	{
		ToggleGroups toggleGroups = FindObjectOfType<ToggleGroups>();
		toggleGroups.ToggleGroupD(false);
	}

	[DevConsoleArt]
	public void TurnGroupDOn()
	{
		ToggleGroups toggleGroups = FindObjectOfType<ToggleGroups>();
		toggleGroups.ToggleGroupD(true);
	}

	[DevConsoleNonEssential]
	public void TurnOffAllProps()
	{
		// Deactivates each prop's GameObject with everything under it.
		Prop[] props = FindObjectsOfType<Prop>();
		foreach (Prop p in props)
		{
			p.gameObject.SetActive(false);
		}
	}

	[DevConsoleNonEssential]
	public void TurnOnAllProps()
	{
		Prop[] props = FindObjectsOfType<Prop>();
		foreach (Prop p in props)
		{
			p.gameObject.SetActive(true);
		}
	}

	[DevConsoleArt]
	public void TurnOffAllParticles()
	{
		// Deactivates whole GameObjects that carry a particle system.
		ParticleSystem[] partSystems = FindObjectsOfType<ParticleSystem>();
		foreach (ParticleSystem ps in partSystems)
		{
			ps.gameObject.SetActive(false);
		}
	}

	[DevConsoleArt]
	public void TurnOnAllParticles()
	{
		ParticleSystem[] partSystems = FindObjectsOfType<ParticleSystem>();
		foreach (ParticleSystem ps in partSystems)
		{
			ps.gameObject.SetActive(true);
		}
	}

	public void ToggleChildrenOfGameObjectWithName(string name)
	{
		bool enabled;
		int count;

		// GameObject.Find returns only active objects; a missing one reports Disabled with a count
		// of 0.
		ToggleChildrenOfGameObject(GameObject.Find(name), out enabled, out count);

		Debug.Log(string.Format("[Command] {0} {1} children of GameObject with name={2}", (enabled ? "Enabled" : "Disabled"), count, name));
	} // ToggleChildrenOfGameObjectWithName

	static void ToggleChildrenOfGameObject(GameObject go, out bool enable, out int count)
	{
		// Defaults reported when the object is null or has no children.
		enable = false;
		count = 0;

		if (!go)
			return;

		// Counts direct children only; grandchildren follow their parent.
		count = go.transform.childCount;
		if (count <= 0)
			return;
		// The first child decides: with children [inactive, active], enable becomes true and both
		// are activated.
		enable = !go.transform.GetChild(0).gameObject.activeInHierarchy;
		foreach (Transform child in go.transform)
		{
			child.gameObject.SetActive(enable);
		}
	}

	[DevConsoleRecording]
	public void ToggleMobs()
	{
		// Toggles the direct children of the object named "Mobs".
		ToggleChildrenOfGameObjectWithName("Mobs");
	}

	[DevConsoleArt]
	public void ChangeAllToDiffuseMood()
	{
		Renderer[] renderers = FindObjectsOfType<Renderer>();
		foreach (Renderer r in renderers)
		{
			// sharedMaterials are the shared material assets, so the change reaches every renderer
			// using them.
			foreach (Material m in r.sharedMaterials)
			{
				m.shader = Shader.Find("AetherLight/Generic/Diffuse_Mood");
			}
		}
	}

	[DevConsoleArt]
	public void ChangeAllToDiffuseMobile()
	{
		Renderer[] renderers = FindObjectsOfType<Renderer>();
		foreach (Renderer r in renderers)
		{
			foreach (Material m in r.sharedMaterials)
			{
				m.shader = Shader.Find("Mobile/Diffuse");
			}
		}
	}

	[DevConsoleArt]
	public void ChangeAllCutoutToDiffuse()
	{
		Renderer[] renderers = FindObjectsOfType<Renderer>();
		foreach (Renderer r in renderers)
		{
			foreach (Material m in r.sharedMaterials)
			{
				// Only materials on these two shaders are switched; all others keep their shader.
				if (m.shader.name == "AetherLight/Unique/Tree_Remap_Mood" ||
					m.shader.name == "AetherLight/Generic/Diffuse_Mood_Transparent")
				{
					m.shader = Shader.Find("AetherLight/Generic/Diffuse_Mood");
				}
			}
		}
	}

	[DevConsoleQA]
	public void VerifyMyself()
	{
        // Chat is enabled locally, then a debug request with an empty payload is sent to the
        // server extension.
        Singleton<GameCore>.Instance.ChatEnabled = true;
        Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("DEBUG_VERIFY_MYSELF", new SFSObject()));
	}

	#region Tutorials

	[DevConsoleNonEssential]
	[DevConsoleQA]
	public void TutorialReset()
	{
		// teachingBattle 0 with every other flag true restarts all tutorials.
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle = 0;
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting = true;
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingHUDInteraction = true;
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingQuestInteraction = true;
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBanterInteraction = true;
	}

	[DevConsoleNonEssential]
	[DevConsoleQA]
	public void TutorialOff()
	{
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle = 2; // Complete
		// Every other tutorial flag is cleared as well.
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting = false;
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingHUDInteraction = false;
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingQuestInteraction = false;
		UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBanterInteraction = false;
	}

	#endregion Tutorials

	[DevConsoleNonEssential]
	public void ToggleAudioDebug()
	{
		// Forwards to the audio service's debug toggle.
		AudioService.Instance.ToggleDebugAudio();
	}

	#endregion Art Tools
} // CommandManager
