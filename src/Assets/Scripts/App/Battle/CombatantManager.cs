/*
 * Keeps the client's roster for a battle: server state for NPCs, keyed by combatant id, and for
 * players, keyed by user id. It also holds the view controllers built for those combatants and the
 * scene slots they stand in. Update and PlayOut methods first merge the incoming state, then find
 * or create the matching controller, and creation borrows a slot and adds a health bar. Remove
 * methods drop the state and controller and return the slot. PlayOut methods start a coroutine
 * that plays the round's move and then end-of-turn status-effect moves, while
 * NumCombatantsTakingTurn counts turns still running. SetUiPanel and InitialiseSlots should run
 * before any controller is created, since creation reads both.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace Battle
{
	public class CombatantManager
	{
		public CombatantManager()
		{
			npcState = new Dictionary<int, NonPlayableCombatantState>();
			
			pcState = new Dictionary<int, PlayableCombatantState>();
			
			controllers = new List<CombatantViewController>();
			
			myController = null;
			
			playerSlots = new List<Transform>();
			allyNpcSlots = new List<Transform>();
			enemyNpcSlots = new List<Transform>();
		}
		
		public CombatantViewController Me
		{
			get
			{
				return myController;
			}
		}

		public PlayableCombatantState MyState
		{
			get
			{
				return myState;
			}
		}

		public int NumCombatantsTakingTurn { get; private set; }

		public bool IsEveryoneInitialised
		{
			get
			{
				// Any is false on an empty list, so this reads true before any controller exists.
				return !controllers.Any(c => !c.IsInitialised);
			}
		}

		public float ControllerInitialisationPercentage
		{
			get
			{
				// A float counter keeps the division fractional, e.g. 3 of 4 initialised gives
				// 0.75; with no controllers this is 0f/0, which yields NaN.
				var numInitialised = 0f;
				foreach (var controller in controllers)
				{
					if (controller.IsInitialised)
						++numInitialised;
				}
				return numInitialised / controllers.Count;
			}
		}
		
		public int NumPlayers
		{
			get
			{
				return pcState.Count;
			}
		}

		public int NumAllyNpcs
		{
			get
			{
				// Counts only NPC states flagged as allies, whereas NumPlayers counts every player
				// state.
				return npcState.Count(kv => kv.Value.IsAlly);
			}
		}

		public int NumberOfPlayersWithProfession(StatsManager.Profession profession)
		{
			return pcState.Count(p => p.Value.CurrentProfession == profession);
		}

		public void SetUiPanel(UIBattlePanel uiPanel)
		{
			this.uiPanel = uiPanel;
		}
		
		public bool TryFindController(User u, out CombatantViewController c)
		{
			c = null;
			if (u == null)
			{
				return false;
			}

			// A player is resolved in two steps: user id to player state, then the state's
			// CombatantId to a controller.
			PlayableCombatantState _;
			if (!TryFindPcState(u, out _))
			{
				return false;
			}
			return TryFindController(_.CombatantId, out c);
		}

		public bool TryFindController(int combatantId, out CombatantViewController c)
		{
			c = controllers.Find(cc => cc.Id == combatantId);
			return c != null;
		}
		
		public bool TryFindController(BaseCombatantState state, out CombatantViewController c)
		{
			c = null;
			if (state == null)
			{
				return false;
			}
			return TryFindController(state.CombatantId, out c);
		}
		
		/// <summary>
		/// Returns false both when the state merge reports false and when no controller could be
		/// found or created.
		/// </summary>
		public bool UpdateNpc(ISFSObject stateObj, BaseCombatantState.UpdateType updateType, SFSRoom battleRoom, out CombatantViewController c)
		{
			c = null;
			NonPlayableCombatantState state;
			if (!TryUpdateNpcState(stateObj, updateType, out state))
			{
				return false;
			}
			
			c = UpdateNpcController(state, battleRoom);
			return c != null;
		}
		
		public bool UpdatePc(User u, ISFSObject stateObj, BaseCombatantState.UpdateType updateType, SFSRoom battleRoom, out CombatantViewController c)
		{
			c = null;
			PlayableCombatantState state;
			if (!TryUpdatePcState(u, stateObj, updateType, out state))
			{
				return false;
			}

			c = UpdatePcController(state, u, battleRoom);
			return c != null;
		}

		public void PlayOutNpcTurn(MonoBehaviour mb, int roundId, ISFSObject stateObj, float maxTimeToWaitForDownload, SFSRoom battleRoom)
		{
			NonPlayableCombatantState state;
			if (!TryUpdateNpcState(stateObj, BaseCombatantState.UpdateType.All, out state))
			{
				return;
			}
			
			CombatantViewController c;
			// Reuses an existing controller or creates one; HasPlayedOutMove stops the same round
			// from playing twice for a combatant.
			if (!(TryFindController(state.CombatantId, out c) || TryCreateNpcController(state.CombatantId, battleRoom, out c)))
			{
				return;
			}

			if (c.HasPlayedOutMove(roundId))
			{
				return;
			}
			
			// Incremented before the coroutine starts. The coroutine decrements it when it
			// finishes, and RemoveController decrements it if the combatant leaves mid-move.
			++NumCombatantsTakingTurn;
			mb.StartCoroutine(PlayOutTurnCoroutine(c, roundId, state, maxTimeToWaitForDownload));
		}

		public void PlayOutPcTurn(MonoBehaviour mb, User u, int roundId, ISFSObject stateObj, float maxTimeToWaitForDownload, SFSRoom battleRoom)
		{
			PlayableCombatantState state;
			if (!TryUpdatePcState(u, stateObj, BaseCombatantState.UpdateType.All, out state))
			{
				return;
			}
			
			CombatantViewController c;
			if (!(TryFindController(state.CombatantId, out c) || TryCreatePcController(u, battleRoom, out c)))
			{
				return;
			}

			if (c.HasPlayedOutMove(roundId))
			{
				return;
			}

			// For the local player, holding a Useable item with nonzero maxUses this turn removes
			// one of it from the inventory by adding -1.
			c.UpdatePcHeldWeaponByKey(state.CurrentWeaponKey);
			if ((c == Me) && (!string.IsNullOrEmpty(state.CurrentWeaponKey)))
			{
				var itemDefn = Item.ItemManager.Instance.GetItemDefinition(state.CurrentWeaponKey);
				if (itemDefn.category == Item.ItemCategory.Useable && itemDefn.maxUses != 0)
				{
					Item.ItemManager.Instance.AddItem(state.CurrentWeaponKey, -1);
				}
			}
			
			++NumCombatantsTakingTurn;
			mb.StartCoroutine(PlayOutTurnCoroutine(c, roundId, state, maxTimeToWaitForDownload)); 
		}
		
		public void ForEachNpcState(System.Action<NonPlayableCombatantState> a)
		{
			if (a == null)
			{
				return;
			}
			ExecuteOnAllFoundNpcStates(a);
		}

		public void ForEachController(System.Action<CombatantViewController> a, bool players, bool allies)
		{
			if (a == null)
			{
				return;
			}
			
			foreach (var controller in controllers)
			{
				// Visits only controllers matching both flags exactly, e.g. players=true,
				// allies=false visits player controllers not flagged as allies.
				if (controller == null || controller.IsPlayer != players || controller.IsAlly != allies)
				{
					continue;
				}
				a(controller);
			}
		}

		public void RemoveAllNotFoundNpcs(ISFSArray npcs)
		{
			// A null or empty list returns early instead of removing every NPC.
			if (npcs == null || npcs.Count <= 0)
			{
				return;
			}
			
			var ids = new List<int>();
			for (var i = 0; i < npcs.Count; ++i)
			{
				int id;
				// Entries without a readable combatant id are skipped, and ids keeps each id once.
				if (!NonPlayableCombatantState.TryGetCombatantId(npcs.GetSFSObject(i), out id))
				{
					continue;
				}
				if (!ids.Contains(id))
				{
					ids.Add(id);
				}
			}

			// ToList iterates a copy, so removing from npcState inside the loop does not change
			// the collection being enumerated.
			foreach (var s in npcState.ToList())
			{
				var combatantId = s.Key;
				if (!ids.Exists(id => id == combatantId))
				{
					RemoveNpcState(combatantId);
					RemoveController(combatantId);
				}
			}
		}

		public void RemovePc(User user)
		{
			if (user == null)
			{
				return;
			}
			
			int cId;
			if (!PlayableCombatantState.TryGetCombatantId(user, out cId))
			{
				return;
			}

			// State is removed by user id and the controller by combatant id, because pcState is
			// keyed by user id.
			RemovePcState(user.Id);
			RemoveController(cId);
		}

		public void RemoveAllNotFoundPcs(List<User> users)
		{
			if (users == null || users.Count <= 0)
			{
				return;
			}

			// Stale entries are collected first and removed afterwards, since removing from a
			// Dictionary while enumerating it throws.
			var notFound = new List<KeyValuePair<int, PlayableCombatantState>>();
			foreach (var s in pcState)
			{
				if (users.Find(u => u.Id == s.Key) != null)
				{
					continue;
				}
				notFound.Add(s);
			}

			foreach (var s in notFound)
			{
				RemovePcState(s.Key);
				RemoveController(s.Value.CombatantId);
			}
		}
		
		public bool TryFindNpcKey(int combatantId, out string key)
		{
			key = null;
			NonPlayableCombatantState state;
			if (!TryFindNpcState(combatantId, out state))
			{
				return false;
			}
			
			key = state.NpcKey;
			return true;
		}

		public bool TryFindNpcTags(int combatantId, out string tags)
		{
			tags = string.Empty;
			NonPlayableCombatantState state;
			if (!TryFindNpcState(combatantId, out state))
			{
				return false;
			}
			tags = state.Tags;
			return true;
		}

		private bool TryFindNpcState(int combatantId, out NonPlayableCombatantState s)
		{
			npcState.TryGetValue(combatantId, out s);
			return s != null;
		}
		
		private bool TryUpdateNpcState(ISFSObject stateObj, BaseCombatantState.UpdateType updateType, out NonPlayableCombatantState s)
		{
			s = null;
			int combatantId;
			if (stateObj == null || !NonPlayableCombatantState.TryGetCombatantId(stateObj, out combatantId))
			{
				return false;
			}

			// An existing state reports the result of its own Update; a new state is built from
			// the object and counts as success.
			var result = false;
			if (npcState.ContainsKey(combatantId))
			{
				s = npcState[combatantId];
				result = s.Update(stateObj, updateType);
			}
			else
			{
				s = new NonPlayableCombatantState(stateObj);
				result = true;
				npcState[combatantId] = s;
			}
			
			return result;
		}
		
		private NonPlayableCombatantState RemoveNpcState(int combatantId)
		{
			NonPlayableCombatantState s;
			if (npcState.TryGetValue(combatantId, out s))
			{
				npcState.Remove(combatantId);
			}
			return s;
		}

		private void ExecuteOnAllFoundNpcStates(System.Action<NonPlayableCombatantState> onFoundState)
		{
			if (onFoundState == null)
			{
				return;
			}
			
			foreach (var s in npcState.Values)
			{
				if(s != null)
					onFoundState(s);
			}
		}
		
		private bool TryFindPcState(User u, out PlayableCombatantState s)
		{
			s = null;
			if (u == null)
			{
				return false;
			}
			pcState.TryGetValue(u.Id, out s);
			return s != null;
		}
		
		private bool TryUpdatePcState(User u, ISFSObject stateObj, BaseCombatantState.UpdateType updateType, out PlayableCombatantState s)
		{
			s = null;
			if (stateObj == null || u == null)
			{
				return false;
			}

			var userId = u.Id;
			var result = false;
			if (pcState.ContainsKey(userId))
			{
				s = pcState[userId];
				result = s.Update(stateObj, updateType);
			}
			else 
			{
				s = new PlayableCombatantState(u, stateObj);
				result = true;
				pcState[userId] = s;
				// The local user's state is also kept as myState, for the MyState property.
				if (u.IsItMe)
				{
					myState = s;
				}
			}
			return result;
		}
		
		private PlayableCombatantState RemovePcState(int userId)
		{
			PlayableCombatantState s;
			// Removing the local user's state also clears myState.
			if (pcState.TryGetValue(userId, out s) && s != null)
			{
				pcState.Remove(userId);
				if (myState == s)
				{
					myState = null;
				}
			}
			return s;
		}

		private void RemoveController(int combatantId)
		{
			CombatantViewController c;
			if (!TryFindController(combatantId, out c))
			{
				return;
			}

			// The slot goes back to its pool before LeaveBattle runs.
			ReturnSlot(c);
			
			// Keeps the turn count balanced when a combatant leaves while its turn coroutine is
			// still running.
			if (c.IsPlayingOutMove)
			{
				--NumCombatantsTakingTurn;
			}
			
			c.LeaveBattle();
			controllers.Remove(c);
			if (myController == c)
			{
				myController = null;
			}
		}
		
		private CombatantViewController UpdateNpcController(NonPlayableCombatantState state, SFSRoom battleRoom)
		{
			if (state == null)
			{
				return null;
			}
			
			var combatantId = state.CombatantId;
			CombatantViewController c;
			if (!(TryFindController(combatantId, out c) || TryCreateNpcController(combatantId, battleRoom, out c)))
			{
				return null;
			}

			c.UpdateNpc(state);
			return c;
		}
		
		private bool TryCreateNpcController(int combatantId, SFSRoom battleRoom, out CombatantViewController c)
		{
			c = null;
			NonPlayableCombatantState state;
			if (!TryFindNpcState(combatantId, out state))
			{
				return false;
			}

			// The slot may be null when the matching pool is empty; ally NPCs take ally slots
			// first, then fall through to enemy slots.
			var slot = BorrowSlot(false, state.IsAlly);
			c = CombatantViewController.CreateNonPlayableCombatant(state, slot);
			if (c == null)
			{
				Debug.LogError("[BATTLE.COMBATANTS] Failed to create NPC controller with combatant id " + state.CombatantId + "... curious");
				return false;
			}
			if (uiPanel != null)
			{
				c.HealthBar = uiPanel.CreateHealthBar(c);
				c.HealthBar.Initialise(c, c.IsAlly, c.CombatantName);
			}
			c.room = battleRoom;
			controllers.Add(c);
			Debug.Log("[BATTLE.COMBATANTS] Created NPC controller with combatant id " + c.Id + " (isAlly=" + c.IsAlly + ")");
			return true;
		}
		
		private CombatantViewController UpdatePcController(PlayableCombatantState state, User user, SFSRoom battleRoom)
		{
			if (state == null)
			{
				return null;
			}

			CombatantViewController c;
			if (!(TryFindController(state.CombatantId, out c) || TryCreatePcController(user, battleRoom, out c)))
			{
				return null;
			}

			c.UpdatePc(state);
			return c;
		}
		
		private bool TryCreatePcController(User user, SFSRoom battleRoom, out CombatantViewController c)
		{
			c = null;
			PlayableCombatantState state;
			if (!TryFindPcState(user, out state))
			{
				return false;
			}
			
			// Passing true for both flags lets players fall back to ally NPC slots and then enemy
			// slots when player slots run out.
			var slot = BorrowSlot(true, true);
			c = CombatantViewController.CreatePlayableCombatant(state, slot);
			if (c == null)
			{
				Debug.LogError("[BATTLE.COMBATANTS] Failed to create PC controller with combatant id " + state.CombatantId + "... curious");
				return false;
			}
			if (uiPanel != null)
			{
				c.HealthBar = uiPanel.CreateHealthBar(c);
			}
			c.room = battleRoom;
			controllers.Add(c);
			if (user.IsItMe)
			{
				myController = c;
			}

			// Player health bars are initialised as allies with an empty name, unlike NPC bars,
			// which get the combatant's name.
			if (uiPanel != null)
			{
				Debug.Log("[BATTLE.COMBATANTS] Created Health Bar with combtant id " + c.Id);
				c.HealthBar.Initialise(c, true, "");
			}
			Debug.Log("[BATTLE.COMBATANTS] Created PC controller with combtant id " + c.Id);
			return true;
		}

		private IEnumerator PlayOutTurnCoroutine(CombatantViewController c, int roundId, BaseCombatantState state, float maxTimeToWaitForDownload)
		{
			// The counter rises only when PlayOutMove accepts a move, and each onComplete lowers
			// it, so each wait loop holds until every started move has completed.
			var numMovesWaitingFor = 0;
			if (PlayOutMove(state.GetMove(roundId), c, () =>
				{
					--numMovesWaitingFor;
				}, maxTimeToWaitForDownload))
			{
				++numMovesWaitingFor;
			}

			while (numMovesWaitingFor > 0)
			{
				yield return null;
			}
			
			// Expired effects are removed from the view first, but the trailing true still
			// includes expired effects so their end-of-turn moves play.
			c.RemoveExpiredStatusEffects(state);
			ExecuteForEachStatusEffect(state, se =>
			{
				var move = se.GetMove(BaseStatusEffect.MoveType.EndOfTurn, roundId);
				if(move ==null)
					Debug.Log("No move for status affect is found");
				if (PlayOutMove(move, c, () =>
				{
					--numMovesWaitingFor;
				}, maxTimeToWaitForDownload))
				{
					++numMovesWaitingFor;
				}
			}, true);

			while (numMovesWaitingFor > 0)
			{
				yield return null;
			}
			// Ends this combatant's turn in the running count.
			--NumCombatantsTakingTurn;
		}

		private bool PlayOutMove(MoveRecord move, CombatantViewController self, System.Action onComplete, float maxTimeToWaitForDownload)
		{
			if (move == null || self == null)
			{
				Debug.Log("PlayOutMove has null parameter. Move null status;" + (move == null) + "Self null status;" + (self == null));
				return false;
			}

			CombatantViewController other;
			if (!TryFindController(move.Id.TargetCombatantId, out other))
			{
				return false;
			}

			// Each side's list is chosen by that combatant's own ally flag; both lists hold every
			// non-null controller, self and target included.
			var combatants = CreateMoveCombatants(self, other, self.IsAlly, other.IsAlly);
			// NPC moves start after a random 0 to 0.4 second delay, staggering them within a
			// round; players start immediately.
			var delay = self.IsPlayer ? 0.0f : Random.Range(0f, 0.4f);
			return self.PlayOutMove(move, combatants, delay, onComplete, maxTimeToWaitForDownload);
		}

		private void OnCompletePlayingOutTurn(CombatantViewController c)
		{
			--NumCombatantsTakingTurn;
			Debug.Log("[BATTLE] Combatant with ID " + (c ? c.Id.ToString() : "NULL") + " just finished playing out their move");
		}

		private MoveCombatants CreateMoveCombatants(CombatantViewController self, CombatantViewController other, bool isSelfAlly, bool isOtherAlly)
		{
			var allies = new List<CombatantViewController>();
			var enemies = new List<CombatantViewController>();
			foreach (var c in controllers)
			{
				if (c == null)
				{
					continue;
				}
				
				if (c.IsAlly)
				{
					allies.Add(c);
				}
				else
				{
					enemies.Add(c);
				}
			}
			return new MoveCombatants(self, isSelfAlly ? allies : enemies, other, isOtherAlly ? allies : enemies);
		}
		
		private static void ExecuteForEachStatusEffect(BaseCombatantState state, System.Action<BaseStatusEffect> sef, bool includeExpired)
		{
			if (state == null)
			{
				return;
			}
			
			foreach (var e in state.ActiveStatusEffects)
			{
				Debug.Log("Executing status effects..........");
				if (e == null)
				{
					continue;
				}
				sef(e);
			}

			if (includeExpired)
			{
				foreach (var e in state.ExpiredStatusEffects)
				{
					Debug.Log("Executing expired status effects..........");
					if (e == null)
					{
						continue;
					}
					sef(e);
				}
			}
		}

		public void InitialiseSlots(IEnumerable<Transform> playerSlots, IEnumerable<Transform> allyNpcSlots, IEnumerable<Transform> enemyNpcSlots)
		{
			if (playerSlots != null)
			{
				foreach (var slot in playerSlots)
				{
					if (slot)
						this.playerSlots.Add(slot);
				}
			}
			if (allyNpcSlots != null)
			{
				foreach (var slot in allyNpcSlots)
				{
					if (slot)
						this.allyNpcSlots.Add(slot);
				}
			}
			if (enemyNpcSlots != null)
			{
				foreach (var slot in enemyNpcSlots)
				{
					if (slot)
						this.enemyNpcSlots.Add(slot);
				}
			}
		}

		private Transform BorrowSlot(bool forPlayer, bool forAlly)
		{
			Transform slot = null;
			// Slots are taken from the front of each list and returned to the back, so freed slots
			// are reused last.
			if (forPlayer && playerSlots.Count > 0)
			{
				slot = playerSlots[0];
				playerSlots.Remove(slot);
			}
			else if (forAlly && allyNpcSlots.Count > 0)
			{
				slot = allyNpcSlots[0];
				allyNpcSlots.Remove(slot);
			}
			else if (enemyNpcSlots.Count > 0)
			{
				slot = enemyNpcSlots[0];
				enemyNpcSlots.Remove(slot);
			}
			return slot;
		}

		private void ReturnSlot(CombatantViewController controller)
		{
			// The controller's Parent is treated as its slot; a controller without a parent
			// returns nothing to any pool.
			if (!controller || !controller.Parent)
			{
				return;
			}

			var slot = controller.Parent;
			if (controller.IsPlayer)
			{
				playerSlots.Add(slot);
			}
			else if (controller.IsAlly)
			{
				allyNpcSlots.Add(slot);
			}
			else
			{
				enemyNpcSlots.Add(slot);
			}
		}

		/// <summary>
		/// npcState is keyed by combatant id, while pcState below is keyed by user id.
		/// </summary>
		private Dictionary<int, NonPlayableCombatantState> npcState;
		private Dictionary<int, PlayableCombatantState> pcState;
		private PlayableCombatantState myState;
		private List<CombatantViewController> controllers;
		private CombatantViewController myController;
		private List<Transform> playerSlots;
		private List<Transform> allyNpcSlots;
		private List<Transform> enemyNpcSlots;
		private UIBattlePanel uiPanel;
	}
}
