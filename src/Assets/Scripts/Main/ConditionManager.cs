using System;
using UnityEngine;

using QuestSystem;
using Item;

/// <summary>
/// Condition strings are resolved against this class's methods and run on this instance, so
/// renaming a public method breaks any condition string that names it.
/// </summary>
public class ConditionManager : MonoBehaviour {

	/// <summary>
	/// Every line must pass. The loop stops at the first false, so later lines are never executed
	/// or reported as invalid.
	/// </summary>
	public bool CheckConditions(string conditions)
	{
		string[] conditionsParts = StringUtil.SplitStringByNewlines(conditions);
		bool returnVal = true;

		foreach (var condition in conditionsParts)
		{
			if (!CheckCondition(condition))
			{
				returnVal = false;
				break;
			}
		}

		Debug.Log("[ConditionManager] Returned [" + returnVal + "] when checking: " + conditions);

		return returnVal;
	}

	public bool CheckCondition(string conditionStr)
	{
		// Any '#' characters at either end are stripped before parsing, so a wrapped condition
		// resolves the same as a bare one.
		MethodDataObject info = Utils.ConvertStringToMethod<ConditionManager>(conditionStr.Trim('#'));

		if (info.IsValid)
		{
			object returnVal = info.Execute(this);

			// A result that is null or not a bool counts as false.
			if (returnVal is bool)
			{
				return (bool)returnVal;
			}
		}
		else
		{
			string errorMessage = "[ConditionManager] Invalid condition: " + conditionStr;

			// Each parser error goes on its own line so a single log entry holds them all.
			foreach (var err in info.Errors)
			{
				errorMessage += Environment.NewLine + err;
			}

			Debug.LogError(errorMessage);
		}

		return false;
	}

	// Singleton Addition

	private static ConditionManager _instance;

	public static ConditionManager Instance
	{
		get
		{
			// An instance already in the scene is reused. Only an instance created here is marked
			// DontDestroyOnLoad.
			if ( _instance == null )
			{
				_instance = (ConditionManager)FindObjectOfType( typeof(ConditionManager) );

				if ( _instance == null )
				{
					GameObject go = new GameObject( "ConditionManager" );
					_instance = go.AddComponent< ConditionManager >();

					DontDestroyOnLoad( go );
				}
			}

			return _instance;
		}
	}


	/// <summary>
	/// Is this dialogue flag as 'completed by player'
	/// </summary>
	/// <returns><c>true</c>, if dialogue finished was ised, <c>false</c> otherwise.</returns>
	public bool IsDialogueFinished(string dialogueKey)
	{
		if (QuestManager.Instance.GetDialogueByKey(dialogueKey).CompletedByPlayer) return true;

		return false;	
	}

	
	/// <summary>
	/// Is this dialogue flag as 'seen by player'
	/// </summary>
	/// <returns><c>true</c>, if dialogue finished was ised, <c>false</c> otherwise.</returns>
	public bool IsDialogueSeen(string dialogueKey)
	{
		if (QuestManager.Instance.GetDialogueByKey(dialogueKey).HasSeenPlayer) return true;
		
		return false;	
	}


	/// <summary>
	/// Is the prop in this state? Default is 'default'.
	/// </summary>
	/// <returns><c>true</c>, if in state was ised, <c>false</c> otherwise.</returns>
	/// <param name="propPath">Prop path.</param>
	/// <param name="state">State.</param>
	public bool IsPropInState(string propPath, string state)
	{
		XMLNode propNode = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(propPath);
		
		if (propNode != null)
		{
			string currState = propNode.GetString("state");
			// A prop with no "state" value counts as being in "default".
			if (currState == null) currState = "default";
			
			// Case is ignored, so "Open" matches "open".
			if (currState.ToLower().Equals(state.ToLower()))
			{
				return true;
			}
		}
		else
		{
			Log.TrackInfo("[ConditionManager] Can't find prop [" + propPath + "] while checking it is in state [" + state + "], probably not in correct room");
		}
		
		return false;
	}


	/// <summary>
	/// Are ALL prop in all states sent in array? Order matters, so prop path should be in same position in array as state.
	/// </summary>
	/// <returns><c>true</c>, if prop in state array was ised, <c>false</c> otherwise.</returns>
	/// <param name="propPaths">Prop paths.</param>
	/// <param name="states">States.</param>
	public bool IsPropInStateArray(string propPaths, string states)
	{
		// Both lists are split on single spaces and paired by position. A missing state means
		// "default" and extra states are ignored. For example, "door lamp" with "open" needs the
		// door open and the lamp in default.
		string[] props = propPaths.Split(' ');
		string[] realStates = states.Split(' ');
			
		for (int i = 0; i < props.Length; i++)
		{
			string state = "default";
			
			//State isn't required in array to pass, if state isn't there, defaults to 'default'
			if (realStates.Length > i)
			{
				state = realStates[i];
			}
			
			if (!IsPropInState(props[i], state))
			{
				return false;
			}
		}
		
		return true;	//Passed all tests
	}


	/// <summary>
	/// Is this prop active?
	/// </summary>
	/// <returns><c>true</c>, if prop active was ised, <c>false</c> otherwise.</returns>
	/// <param name="propPath">Prop path.</param>
	/// <param name="isActive">If set to <c>true</c> is active.</param>
	public bool IsPropActive(string propPath, bool isActive)
	{
		XMLNode propNode = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(propPath);

		if (propNode != null)
		{
			// A prop without "isActive" counts as active, so asking for false fails on it.
			return (propNode.GetBoolean("isActive", true) == isActive);
		}

		// An uncached prop gives false for either requested value of isActive.
		Debug.Log("[ConditionManager] Can't find prop [" + propPath + "] while checking is active is [" + isActive + "], probably not in correct room");

		return false;
	}

	/// <summary>
	/// Compare the value of a quest variable with a string or integer
	/// </summary>
	/// <param name="questKey">Quest key.</param>
	/// <param name="varKey">Variable key.</param>
	/// <param name="value">Value.</param>
	public bool IsQuestVarEqualTo(string questKey, string varKey, string value)
	{
		bool isEqual = false;
		
		Quest q = QuestManager.Instance.GetQuest(questKey);
		
		// A missing variable gives false. The value comparison ignores case.
		if (q.Variables.ContainsKey(varKey) && q.Variables[varKey].ToLower().Equals(value.ToLower()))
		{
			isEqual = true;
		}
		
		return isEqual;
	}

	/// <summary>
	/// Determines whether this instance is profession the specified name.
	/// </summary>
	/// <param name="name">Is a profession the player </param>
	public bool IsProfession(string name)
	{
		// Enum.Parse here is case-sensitive and throws on a name that is not in Profession.
		return (StatsManager.Instance.CurrentProfression == (StatsManager.Profession)System.Enum.Parse(typeof(StatsManager.Profession), name));
	}
	
	/// <summary>
	/// Compare the value of a ARCADIA global variable with a string or integer
	/// </summary>
	/// <param name="varKey">Variable key.</param>
	/// <param name="value">Value.</param>
	public bool IsGlobalVarEqualTo(string varKey, string value)
	{
		bool isEqual = false;
		
		string val = QuestManager.Instance.GetGlobal(varKey);
		
		// An unset global gives false rather than matching anything.
		if (val != null && val.ToLower().Equals(value.ToLower()))
		{
			isEqual = true;
		}
		
		return isEqual;
	}

	/// <summary>
	/// Does the player currently have a side quest running?
	/// </summary>
	public bool HasSideQuest()
	{
		return QuestManager.Instance.HasSideQuest;
	}

	/// <summary>
	/// Does the player currently have a side quest running and is on a mission other than collection?
	/// </summary>
	public bool HasSideQuestMission()
	{
		return QuestManager.Instance.HasSideQuestMission;
	}

	/// <summary>
	/// Checks if the player has a free side quest slot
	/// </summary>
	public bool SideQuestSlotOpen()
	{
		return QuestManager.Instance.IsSideQuestSlotAvailable;
	}

	/// <summary>
	/// Is the value of a quest variable greater than or equal to a certain number 
	/// </summary>
	/// <param name="questKey">Quest key.</param>
	/// <param name="varKey">Variable key.</param>
	/// <param name="value">integer to compare to.</param>
	public bool IsQuestVarGreaterThanOrEqual(string questKey, string varKey, int value)
	{
		bool isEqual = false;
		
		Quest q = QuestManager.Instance.GetQuest(questKey);
		
		if (q.Variables.ContainsKey(varKey))
		{
			string test = q.Variables[varKey];

			// int.Parse throws if the stored value is not an integer, so variables checked here
			// must hold numbers.
			int val = int.Parse(q.Variables[varKey]);
			if (int.Parse(test.ToLower()) >= value)
			{
				isEqual = true;
			}
			else if(val >= value)
			{
				isEqual = true;
			}
		}
		
		return isEqual;
	}
	
	/// <summary>
	/// Determines whether the player has the item
	/// </summary>
	/// <returns><c>true</c> if has item the specified itemKey; otherwise, <c>false</c>.</returns>
	/// <param name="itemKey">Item key.</param>
	/// <param name="amount">Amount.</param>
	public bool HasItem(string itemKey, int amount = 1)
	{
		UserItem item = ItemManager.Instance.GetUserItem(itemKey);
		
		// A missing item fails even when amount is zero or negative.
		return (item != null && item.Count >= amount);
	}

	/// <summary>
	/// Determines whether the player has all items in an array, and possibly all in an amount array.
	/// Amount is optional. If no amount is given for an item, only having the item is required.
	/// </summary>
	/// <returns><c>true</c> if has item array the specified itemKeys amounts; otherwise, <c>false</c>.</returns>
	/// <param name="itemKeys">Item keys.</param>
	/// <param name="amounts">Amounts.</param>
	public bool HasItemArray(string itemKeys, string amounts)
	{
		string[] items = itemKeys.Split(' ');
		string[] myAmounts = amounts.Split(' ');

		for (int i = 0; i < items.Length; i++)
		{
			// -1 means only presence is required. A failed TryParse leaves 0, which also needs
			// only presence. For example, "gem key" with "3" needs three gems and at least one
			// key.
			int amount = -1;

			if (myAmounts.Length > i)
			{
				System.Int32.TryParse(myAmounts[i], out amount);
			}

			if (!HasItem(items[i], amount))
			{
				return false;
			}
		}

		return true;	//Passed all tests
	}

	/// <summary>
	/// Determines whether the player has this weave
	/// </summary>
	/// <returns><c>true</c> if has weave the specified weaveKey; otherwise, <c>false</c>.</returns>
	/// <param name="weaveKey">Weave key.</param>
	public bool HasWeave(string weaveKey)
	{
		return true;
	}
	
	/// <summary>
	/// Is the player in this room?
	/// </summary>
	/// <returns><c>true</c>, if in room was ised, <c>false</c> otherwise.</returns>
	/// <param name="roomKey">Room key.</param>
	public bool IsInRoom(string roomKey)
	{
		if (GameCore.Instance.CurrentRoomObject != null && GameCore.Instance.CurrentRoomObject.RoomKey == roomKey)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Is the player in this room and does it hold exactly this many enemies?
	/// </summary>
	/// <returns><c>true</c>, if in room with that enemy count, <c>false</c> otherwise.</returns>
	/// <param name="roomKey">Room key.</param>
	/// <param name="value">Enemy count.</param>
	public bool IsRoomEnemyCount(string roomKey, int value)
	{
		// Only an ExplorableRoomLogic room can match, and its mob count must equal value exactly.
		if (GameCore.Instance.CurrentRoomObject != null && GameCore.Instance.CurrentRoomObject.RoomKey == roomKey && GameCore.Instance.CurrentRoomObject is ExplorableRoomLogic && (GameCore.Instance.CurrentRoomObject as ExplorableRoomLogic).Mobs.Count == value)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Is this quest started yet?
	/// </summary>
	/// <returns><c>true</c>, if quest started was ised, <c>false</c> otherwise.</returns>
	/// <param name="questKey">Quest key.</param>
	public bool IsQuestStarted(string questKey)
	{
		Quest q = QuestManager.Instance.GetQuest(questKey);

		//Non-existent qk (likely debug)
		if (q == null)
		{
			return false;
		}
		
		return q.IsAccepted;
	}

	/// <summary>
	/// Is this quest complete yet?
	/// </summary>
	/// <returns><c>true</c>, if quest complete was ised, <c>false</c> otherwise.</returns>
	/// <param name="questKey">Quest key.</param>
	public bool IsQuestComplete(string questKey)
	{
		Quest q = QuestManager.Instance.GetQuest(questKey);

		//Non-existent qk (likely debug)
		if (q == null)
		{
			return false;
		}
		
		return q.IsCompleted;
	}


	public bool MeetsOrExceedsLevel(int level)
	{
		// The check is inclusive, so a player at level 5 passes MeetsOrExceedsLevel(5).
		if (StatsManager.Instance.CurrentLevel >= level)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Determines whether this condition is complete based off a number count.
	/// For example in Focus Fire, if you do the action of 'spray and pray' 3 times and that action is
	/// condition 1, then return true
	/// </summary>
	/// <returns><c>true</c> if is condition complete the specified questKey conditionNum; otherwise, <c>false</c>.</returns>
	/// <param name="questKey">Quest key.</param>
	/// <param name="conditionNum">Condition number.</param>
	public bool IsConditionComplete(string questKey, int conditionNum)
	{
		Quest q = QuestManager.Instance.GetQuest(questKey);

		return false;
	}

	/// <summary>
	/// Is the fog level player is currently at within these 2 ints, needs to be percents. 
	/// </summary>
	/// <param name="minFogLevel">will convert from 0-100% to 0-1 </param>
    /// <param name="maxFogLevel">will convert from 0-100% to 0-1 </param>
	public bool IsInFogRange(int minFogLevel, int maxFogLevel)
	{
		// Percentages become fractions and both bounds are inclusive. For example, (25, 75)
		// accepts fog levels from 0.25 through 0.75.
		float newMinLevel = minFogLevel / 100f;
		float curMaxLevel = maxFogLevel / 100f;

		float curPlayerLevel = ExplorableRoomLogic.instance.fogController.fogLevel;

		if (curPlayerLevel >= newMinLevel && curPlayerLevel <= curMaxLevel)
		{
			return true;
		}

		return false;
	}

}
