/*
 * Builds and drives the on-screen view of one battle combatant, player or NPC, from a prefab and
 * keeps it in step with the combatant state objects it is given. The static factories spawn the
 * prefab, call Initialise, set the player and ally flags, then copy the state and pick an avatar.
 * After that, the Update methods copy health, name, status effects and the held weapon.
 * PlayOutMove replays a recorded move: it routes hit and status-effect records to the combatants
 * involved and reports client loading, resolving and idle states to the server. Health changes go
 * through UpdateHealth, which triggers Die at zero and keeps a dead combatant dead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Item;
using QuestSystem;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

namespace Battle
{
	public class CombatantViewController : MonoBehaviour
	{
		public int Id
		{
			get;
			private set;
		}

		public string CombatantName
		{
			get;
			private set;
		}

		public Transform Parent
		{
			get;
			private set;
		}

		public bool IsInitialised
		{
			get;
			private set;
		}

		#region NPC Data
		public NpcBehaviourDefn NpcBehaviour
		{
			get;
			private set;
		}

		public int NpcDodgeValue
		{
			get;
			private set;
		}

		public int NpcArmorValue
		{
			get;
			private set;
		}

		public bool NpcHasRage
		{
			get;
			private set;
		}

		public int NpcCurrentChargeValue
		{
			get;
			private set;
		}

		public int NpcTotalChargeValue
		{
			get;
			private set;
		}
		#endregion

		public bool IsPlayer
		{
			get;
			private set;
		}

		public bool IsAlly
		{
			get;
			private set;
		}

		public BattleAvatar Avatar
		{
			get { return avatar; }
		}

		public UIHealthBar HealthBar 
		{
			get;
			set;
		}

		public float HealthPercentage
		{
			get { return ((float)currentHealth) / ((float)maxHealth); }
		}

		public float TweenedHealthPercent
		{
			// The dividend is a float, so this uses float division even though maxHealth is an
			// int.
			get { return tweenedHealth / maxHealth; }
		}

		public bool IsAlive
		{
			// Before any state is loaded maxHealth is 0, so a fresh combatant counts as alive;
			// once UpdateHealth has run, maxHealth is at least LowestMaxHealth and only
			// currentHealth decides.
			get { return currentHealth > 0 || maxHealth <= 0; }
		}

		#region Character Sheet Data
		public int CurrentLevel
		{
			get;
			private set;
		}

		public StatsManager.Profession CurrentProfession
		{
			get;
			private set;
		}
		#endregion

		public IEnumerable<BaseStatusEffect> StatusEffects
		{
			get { return activeStatusEffects; }
		}

		public bool HasAnyStatusEffects
		{
			get { return activeStatusEffects.Count > 0; }
		}

		public bool IsPlayingOutMove
		{
			get;
			private set;
		}

		private const int LowestMaxHealth = 1;

		/// <summary>
		/// One aether heals 1.25 health before the FirstAid modifier; the inverse, 0.8, converts
		/// unused health back to aether.
		/// </summary>
		private const float AetherToHealthRatio = 1.25f;

		private const float HealthToAetherRatio =  1.0f / AetherToHealthRatio;

		[SerializeField]
		private BattleAvatar avatar;

		[SerializeField]
		private Transform rootTransform;

		[SerializeField]
		private CombatantInteractionListener interactionListener;

		/// <summary>
		/// Room that the client-state extension requests in PlayOutMoveCoroutine are sent to.
		/// </summary>
		public SFSRoom room;

		public int maxHealth;

		public int currentHealth;
		/// <summary>
		/// Copied from currentHealth every frame in Update, so TweenedHealthPercent follows
		/// HealthPercentage one frame late.
		/// </summary>
		private float tweenedHealth;

		private string loadedPcWeaponKey;

		/// <summary>
		/// Ids of moves already played; a HashSet lets PlayOutMove reject a repeated id in one Add
		/// call.
		/// </summary>
		private HashSet<MoveRecordId> moveHistory;

		/// <summary>
		/// Round id of the latest move started, or -1 before any; HasPlayedOutMove compares against
		/// it.
		/// </summary>
		public int lastRoundPlayedOutAMove;

		private List<BaseStatusEffect> activeStatusEffects;

		/// <summary>
		/// Set from the active status effects on each state update and read by CanMove.
		/// </summary>
		private bool cantMoveBecauseOfStatusEffects;

		public string Tags;

		private UIBanterPanel speechBubble;

		private static CombatantViewController CreateCombatant(BaseCombatantState state, Transform parent)
		{
			// The prefab must carry a CombatantViewController component, because the code uses
			// GetComponent's result without a check.
			var viewGameObject = (Instantiate(Resources.Load("Prefabs/Combatant")) as GameObject);
			if (parent)
			{
				viewGameObject.transform.parent = parent;
				viewGameObject.transform.localPosition = Vector3.zero;
				viewGameObject.transform.localRotation = Quaternion.identity;
			}

			var viewController = viewGameObject.GetComponent<CombatantViewController>();
			// A null state gives the combatant id -1.
			var combatantId = state == null ? -1 : state.CombatantId;
			viewController.Initialise(combatantId, parent);

			return viewController;
		}

		public static CombatantViewController CreateNonPlayableCombatant(NonPlayableCombatantState state, Transform parent)
		{
			var viewController = CreateCombatant(state, parent);
			viewController.IsPlayer = false;
			// IsPlayer is set before UpdateNpc, which returns early for players, so the NPC state
			// is actually applied.
			viewController.IsAlly = state.IsAlly;
			viewController.Tags = state.Tags;

			viewController.UpdateNpc(state);
			// The avatar is chosen only after the state has been copied, using the NPC key from
			// that state.
			viewController.ChangeNpcAvatar(state.NpcKey);

			return viewController;
		}

		public static CombatantViewController CreatePlayableCombatant(PlayableCombatantState state, Transform parent)
		{
			var viewController = CreateCombatant(state, parent);
			viewController.IsPlayer = true;
			viewController.IsAlly = true;

			viewController.CurrentLevel = state.CurrentLevel;
			viewController.CurrentProfession = state.CurrentProfession;

			viewController.UpdatePc(state);
			viewController.ChangePcAvatar(state.AvatarXml);

			return viewController;
		}

		private void Initialise(int combatantId, Transform parent)
		{
			Parent = parent;
			StartCoroutine(InitialiseAvatarCoroutine());

			Id = combatantId;
			moveHistory = new HashSet<MoveRecordId>();
			lastRoundPlayedOutAMove = -1;
			activeStatusEffects = new List<BaseStatusEffect>();

			if (interactionListener)
			{
				// Connects player input on this combatant to OnMoveSelected and OnAetherHeal.
				interactionListener.Initialise(this, OnMoveSelected, OnAetherHeal);
			}
		}

		private IEnumerator InitialiseAvatarCoroutine()
		{
			// Waits one frame at a time until the avatar reports ready, then builds its animator.
			while(!Avatar.Ready)
			{
				yield return null;
			}

			// NPC allies have their child TextMesh hidden.
			if(!IsPlayer && IsAlly)
			{
				var mesh = this.gameObject.GetComponentInChildren<TextMesh>();
				if(mesh)
				{
					mesh.gameObject.SetActive(false);
				}
			}
			Avatar.CreateAnimatorController();
			// Only living NPCs go into the battle pose here; the player avatar is left as it is.
			if (!IsPlayer && IsAlive)
			{
				Avatar.EnterBattleState();
			}

			IsInitialised = true;
			Debug.Log("[BATTLE.COMBATANTS] Initialised avatar of new combatant with combatant id " + Id);
		}

		public void LeaveBattle()
		{
			// The speech bubble and the health bar are each handled here as well as this object,
			// so none of them stays on screen after the combatant leaves.
			if (speechBubble != null)
			{
				speechBubble.Hide();
			}
			if (HealthBar)
			{
				Destroy(HealthBar.gameObject);
			}
			Destroy(gameObject);
		}

		private void Awake()
		{
			IsInitialised = false;
		}

		private void Update()
		{
			tweenedHealth = currentHealth;
		}

		private void ChangeNpcAvatar(string mediaBundleInnerKey)
		{
			avatar.ChangeNpc("Bundle:" + mediaBundleInnerKey);
		}

		/// <summary>
		/// An empty avatar XML falls back to the default avatar config before ChangePc is called.
		/// </summary>
		private void ChangePcAvatar(string avatarXml)
		{
			if (string.IsNullOrEmpty(avatarXml))
			{
				avatarXml = AvatarConfig.CreateDefault(true).ToString();
			}

			avatar.ChangePc(avatarXml);
		}

		#region User Input
		private void OnMoveSelected(BaseMoveDefn move, ItemDefn item, CombatantViewController target)
		{
			// The selection goes to the battle room logic, then the inventory selection is
			// cleared.
			Singleton<BattleRoomLogic>.Instance.OnMoveSelectedHandler(move, item, target);
			InventoryPanelTouchManager.Instance.Deselect();
		}

		private float OnAetherHeal(float aetherAmount)
		{
			float healthAmount = aetherAmount * AetherToHealthRatio * StatsManager.Instance.GetStatModifier(StatsManager.Stat.FirstAid);

			// Health that would overshoot maxHealth; zero when the heal fits.
			var remainder = Mathf.Max(0, healthAmount - (maxHealth - currentHealth));

			// The heal is shown as a negative hit on the damage numbers.
			HealthBar.DamageNumbersController.GenerateHit((int)-healthAmount, IsAlly, null);
			// newHealth is sent to the server only; currentHealth is not changed here.
			var newHealth = currentHealth + Mathf.RoundToInt(healthAmount - remainder);

			// The overshoot is turned back into aether by dividing out the same FirstAid modifier
			// used above, so the aether that was not used is returned.
			var remainingAether = remainder * HealthToAetherRatio / StatsManager.Instance.GetStatModifier(StatsManager.Stat.FirstAid);
			var aetherCost = Mathf.RoundToInt(aetherAmount - remainingAether);

			// send aether heal to server
			BattleHealRequestData data = new BattleHealRequestData(Id, aetherCost, newHealth);
			Singleton<BattleRoomLogic>.Instance.OnAetherHeal(data);

			var e = new QuestEvent("AetherUsed");
			// Quest progress counts only the aether actually spent, not the amount offered.
			e.parameters["amount"] = aetherCost;
			QuestManager.Instance.ProcessEvent(e);

			return remainingAether;
		}
		#endregion

		#region State Loading / Updating
		public void UpdateNpc(NonPlayableCombatantState npc)
		{
			// Each update method ignores state of the other kind, so an NPC state never touches a
			// player view and the reverse.
			if(IsPlayer)
			{
				return;
			}

			UpdateCombatantFromState(npc);

			if(npc == null)
			{
				return;
			}

			NpcBehaviour = npc.Behaviour;
		}

		public void UpdatePc(PlayableCombatantState pc)
		{
			if(!IsPlayer)
			{
				return;
			}

			UpdateCombatantFromState(pc);

			if(pc == null)
			{
				return;
			}

			// Only players have their held weapon updated from state.
			UpdatePcHeldWeaponByKey(pc.CurrentWeaponKey);
		}

		private void UpdateCombatantFromState(BaseCombatantState state)
		{
			if(state == null)
			{
				return;
			}

			// Health goes first, so a combatant killed by this state has its status effects
			// cleared by Die before UpdateStatusEffects runs, and TryAddStatusEffect then adds
			// nothing.
			UpdateHealth(state.CurrentHealth, state.MaxHealth);
			CombatantName = state.Name;

			UpdateStatusEffects(state);

			// Charge values exist only on NPC states, so player views keep their defaults.
			var npcState = state as NonPlayableCombatantState;
			if(npcState != null)
			{
				NpcCurrentChargeValue = npcState.CurrentCharge;
				NpcTotalChargeValue = npcState.TotalCharge;
			}

			// Update UI elements to match our values
			if (HealthBar && HealthBar.Name)
			{
				HealthBar.Name.text = CombatantName;
			}
		}
		#endregion

		#region Move Playback
		/// <summary>
		/// Applies a hit record.
		/// </summary>
		private void ApplyHitRecord(HitRecord record)
		{
			// A hit number appears for every record passed in; health and effects change only when
			// the record's CombatantId matches this Id.
			int damage = record.Damage.Amount;
			HealthBar.DamageNumbersController.GenerateHit(damage, IsAlly, record.DamageType);
			
			if (record == null || record.CombatantId != Id)
			{
				return;
			}

			// Apply health change 
			var newHealth = currentHealth - damage;
			// UpdateHealth clamps the result, so an overkill, for example 30 damage at 10 health,
			// ends at 0 and calls Die.
			UpdateHealth(newHealth, maxHealth);
			if (record.Damage.Amount > 0 && IsAlive) 
			{
				// Play a damage animation when being hit, the attack animation is already played/playing so avoid override of it.
				AnimatorStateInfo currentState = (avatar.characterAnim.animator.GetCurrentAnimatorStateInfo(0));
				// The hurt animation is skipped while layer 0 is in the Attack state, so a hit
				// does not cut that attack short.
				if(!currentState.IsName("Attack")) 
				{
					avatar.PlayAnimation("Damage");
				}
			}
			foreach(var type in record.ActivatedStatusEffectsOnHitCombatant)
			{
				if(HealthBar && HealthBar.ResultantController)
				{
					HealthBar.ResultantController.ShowResult(type);
				}
			}

			// Remove status effects and update UI to match
			foreach(var statusEffect in record.RemovedStatusEffects)
			{
				RemoveStatusEffect(statusEffect);
			}

			foreach(var sef in record.AddedStatusEffects)
			{
				AddOrUpdateStatusEffect(sef);
			}
		}

		/// <summary>
		/// Shows only the effects that were triggered on the attacker; health is not changed.
		/// </summary>
		private void ApplyHitterRecord(HitRecord record)
		{
			foreach (var type in record.ActivatedStatusEffectsOnHitterCombatant)
			{
				if (HealthBar && HealthBar.ResultantController)
				{
					HealthBar.ResultantController.ShowResult(type);
				}
			}
		}

		private void ApplyStatusEffectRecord(StatusEffectRecord record)
		{
			if (record == null || record.CombatantId != Id)
			{
				return;
			}

			// The record's effect replaces any matching one before the effects it triggered are
			// shown.
			AddOrUpdateStatusEffect(record.StatusEffect);
			foreach (var type in record.ActivatedStatusEffects)
			{
				if (HealthBar && HealthBar.ResultantController)
				{
					HealthBar.ResultantController.ShowResult(type);
				}
			}

			// Remove status effects and update UI to match
			foreach (var statusEffect in record.RemovedStatusEffects)
			{
				RemoveStatusEffect(statusEffect);
			}
		}
		#endregion

		#region Visual Updates
		public void UpdateForVictory()
		{
			if(IsPlayer)
			{
				// Weapons are dropped before the victory animation plays.
				avatar.DropAllWeapons();
			}

			Avatar.PlayAnimation("Victory");
			ClearAllStatusEffects();
		}

		private void UpdateHealth(int current, int max)
		{
			// A dead combatant keeps its health, so a late state update cannot bring it back.
			if (!IsAlive)
			{
				return;
			}
			maxHealth = max;
			// The maximum is raised to at least 1, so HealthPercentage never divides by zero after
			// an update. Example: current 120 with max 100 gives 100; current -5 gives 0 and calls
			// Die.
			if(maxHealth < LowestMaxHealth)
			{
				maxHealth = LowestMaxHealth;
			}
			currentHealth = Mathf.Clamp(current, 0, maxHealth);

			if (!IsAlive)
			{
				Die();
			}
		}

		private void Die()
		{
			if (IsPlayer)
			{
				avatar.DropAllWeapons();
			}

			if (interactionListener)
			{
				// Removing the listener stops any further move or heal input on this combatant.
				Destroy(interactionListener);
			}
			avatar.PlayAnimation("Die", true);
			ClearAllStatusEffects();
		}

		public void UpdatePcHeldWeaponByKey(string weaponKey)
		{
			ItemDefn item = null;
			// A null or empty key skips the item lookup and drops all weapons.
			if(!string.IsNullOrEmpty(weaponKey))
			{
				item = ItemManager.Instance.GetItemDefinition(weaponKey);
			}

			UpdatePcHeldWeaponByItem(item);
		}

		public void UpdatePcHeldWeaponByItem(ItemDefn item)
		{
			// If we sent back no weapon, drop all the weapons we have
			if(item == null || item.category == ItemCategory.Useable)
			{
				avatar.DropAllWeapons();
				loadedPcWeaponKey = null;
				return;
			}

			// We only support weapon changes in battle for now
			if(item.category != ItemCategory.Weapon)
			{
				return;
			}

			// The same key as the loaded weapon does nothing, which avoids dropping and re-holding
			// it.
			if(item.key == loadedPcWeaponKey)
			{
				return;
			}

			avatar.DropAllWeapons();
			Avatar.HoldItem(item);
			loadedPcWeaponKey = item.key;
		}
		#endregion

		#region Move Interaction
		public bool CanMove()
		{
			if (!IsAlive)
			{
				return false;
			}

			if(cantMoveBecauseOfStatusEffects)
			{
				return false;
			}
			
			return true;
		}

		public bool HasPlayedOutMove(int roundId)
		{
			// Any round up to and including the latest one started counts as played.
			return roundId <= lastRoundPlayedOutAMove;
		}

		public bool PlayOutMove(MoveRecord move, MoveCombatants combatants, float delay, Action onComplete, float maxTimeToWaitForDownload)
		{
			// HashSet.Add returns false for an id already seen, so each move is played at most
			// once.
			if (move == null || !moveHistory.Add(move.Id))
			{
				return false;
			}

			// set animating
			IsPlayingOutMove = true;

			// play out the animation
			StartCoroutine(PlayOutMoveCoroutine(move, combatants, delay, onComplete, maxTimeToWaitForDownload));
			// The round is recorded right after the coroutine starts, so HasPlayedOutMove already
			// sees it while the move is still animating.
			lastRoundPlayedOutAMove = move.Id.RoundId;
			return true;
		}

		private IEnumerator PlayOutMoveCoroutine(MoveRecord move, MoveCombatants combatants, float delay, Action onComplete, float maxTimeToWaitForDownload)
		{
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			
			// Set event handlers
			move.SetEventHandlers(
				record =>
				{
					CombatantViewController hittee;
					if (combatants.TryFind(record.CombatantId, out hittee))
					{
						hittee.ApplyHitRecord(record);
					}
					combatants.Self.ApplyHitterRecord(record);
				},
				record =>
				{
					CombatantViewController effectedCombatant;
					if (combatants.TryFind(record.CombatantId, out effectedCombatant))
					{
						effectedCombatant.ApplyStatusEffectRecord(record);
					}
				});

				// Play visuals if the move has any
				if(move.Visuals != null)
				{
					// Load the move visuals
					var playingOutMove = new VisualResolutionPlayer(combatants, move);
					// The abort listener is registered only while the move's assets load and is
					// removed once GetReadyCoroutine finishes.
					Singleton<GameCore>.Instance.SmartFox.AddEventListener("BATTLE_ABORT_LOADING", playingOutMove.OnAbortLoading);
					Debug.Log("[COMBATANT] Started loading move for " + CombatantName);
					var obj = new SFSObject();
					// The server is told this client is loading, then resolving, then idle,
					// reusing one SFSObject for all three messages.
					obj.PutUtfString("clientState", "loading");
					Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("BATTLE_SET_CLIENTSTATE", obj, room));
					yield return StartCoroutine(playingOutMove.GetReadyCoroutine(maxTimeToWaitForDownload));
					Singleton<GameCore>.Instance.SmartFox.RemoveEventListener("BATTLE_ABORT_LOADING", playingOutMove.OnAbortLoading);
					Debug.Log("[COMBATANT] Finished loading move for " + CombatantName + ", now visualising");

					// Play the move visuals
					obj.PutUtfString("clientState", "resolving");
					Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("BATTLE_SET_CLIENTSTATE", obj, room));
					yield return StartCoroutine(playingOutMove.Play(maxTimeToWaitForDownload));
					Debug.Log("[COMBATANT] Finished visualising move for " + CombatantName + ", now idling");
					obj.PutUtfString("clientState", "idle");
					Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("BATTLE_SET_CLIENTSTATE", obj, room));
				}
		
				// Skip the move visuals if this move doesn't have any
				else
				{
					// Moves without visuals still wait half a second before their events fire.
					yield return new WaitForSeconds(.5f); // wait a bit for the animation to start
					Debug.LogWarning("[BATTLE] Resolution has no visuals, skipping all the niceness");
				}

				// Force all remaining events to trigger, in the event any move visual didn't trigger all events.
				move.TriggerRemainingEvents();

				// Remove event handlers again
				move.SetEventHandlers(null, null);

				// Clean up
				FinishPlayingOutMove(onComplete);
				IsPlayingOutMove = false;
		}

		private void FinishPlayingOutMove(Action onComplete)
		{
			if (onComplete != null)
			{
				onComplete();
			}
		}
		#endregion

		#region Status Effects
		public void RemoveExpiredStatusEffects(BaseCombatantState state)
		{
			// Expired effects are removed by type and title; a null state does nothing.
			if(state == null)
			{
				return;
			}

			foreach(var sef in state.ExpiredStatusEffects)
			{
				RemoveStatusEffect(sef.Type, sef.CustomTitle);
			}
		}

		private void UpdateStatusEffects(BaseCombatantState state)
		{
			if(state == null)
			{
				return;
			}

			// True when any active effect's CanCombatantMove returns false; stored in
			// cantMoveBecauseOfStatusEffects, which makes CanMove return false.
			bool canCombatantMove = false;

			var sefs = state.ActiveStatusEffects;
			foreach(var sef in sefs)
			{
				if(!sef.CanCombatantMove())
				{
					canCombatantMove = true;
				}

				AddOrUpdateStatusEffect(sef);
			}

			if (!IsPlayer)
			{
				// NPC armour, dodge and rage are worked out again from the same list of effects.
				UpdateNpcStats(sefs);
			}

			cantMoveBecauseOfStatusEffects = canCombatantMove;
		}

		private void UpdateNpcStats(IEnumerable<BaseStatusEffect> sefs)
		{
			// The values are reset first, so an effect missing from the list clears its value; if
			// several effects share a type, the last one wins.
			NpcArmorValue = 0;
			NpcDodgeValue = 0;
			NpcHasRage = false;

			foreach(var sef in sefs)
			{
				switch(sef.Type)
				{
					case StatusEffectType.Armour:
						var armourSef = sef as ArmourStatusEffect;
						if(armourSef != null)
						{
							NpcArmorValue = armourSef.ArmourValue;
						}
						break;
					case StatusEffectType.Dodge:
						var dodgeSef = sef as DodgeStatusEffect;
						if(dodgeSef != null)
						{
							NpcDodgeValue = dodgeSef.DodgeValue;
						}
						break;
					case StatusEffectType.HasRage:
						var hasRageSef = sef as HasRageStatusEffect;
						if(hasRageSef != null)
						{
							NpcHasRage = hasRageSef.HasRage;
						}
						break;
				}
			}
		}

		private void AddOrUpdateStatusEffect(BaseStatusEffect sef)
		{
			if(sef == null)
			{
				return;
			}

			// An effect that is already present is replaced: the old entry is removed, then the
			// new one is added, which refreshes details such as RoundsLeft.
			if(HasStatusEffect(sef.Type, sef.CustomTitle))
			{
				if(!string.IsNullOrEmpty(sef.CustomTitle))
				{
					// A titled effect removes only entries with the same type and title, and its
					// avatar visual is not removed before it is added again.
					activeStatusEffects.RemoveAll(s => s.Type == sef.Type && sef.CustomTitle == s.CustomTitle);

				}
				else
				{
					activeStatusEffects.RemoveAll(s => s.Type == sef.Type);
					Avatar.RemovePassiveStatusEffect(sef.Type);
				}
			}

			TryAddStatusEffect(sef);
		}

		/// <summary>
		/// Adds the corresponding status effect visuals if the status effect has not already been added and if the combatant is still active
		/// </summary>
		private bool TryAddStatusEffect(BaseStatusEffect sef)
		{
			// A duplicate type or title, or a dead combatant, adds nothing and returns false.
			if(sef == null || HasStatusEffect(sef.Type, sef.CustomTitle) || !IsAlive)
			{
				return false;
			}

			// Show the status effect
			Debug.Log("[Combatant] Adding status effect " + sef.Type + " on combatant " + Id + " with " + sef.RoundsLeft + " round(s) left");
			Avatar.AddPassiveStatusEffect(sef.Type, IsPlayer, sef.RoundsLeft);

			// Show the custom text flash
			if (sef != null && HealthBar != null && HealthBar.DamageNumbersController != null && !string.IsNullOrEmpty(sef.CustomTextFlash))
			{
				HealthBar.DamageNumbersController.GenerateStatusEffectHit(sef.CustomTextFlash);
			}

			// Keep track of the status effect
			activeStatusEffects.Add(sef);
			return true;
		}

		/// <summary>
		/// Removes the status effect if it is active on this combatant
		/// </summary>
		private void RemoveStatusEffect(StatusEffectType type, string customTitle="")
		{
			// With the default empty title, any effect of this type passes the check.
			if (!HasStatusEffect(type, customTitle))
			{
				return;
			}

			Debug.Log("[Combatant] Removing status effect " + type + " on combatant " + Id);
			Avatar.RemovePassiveStatusEffect(type);
			// Every entry of this type is removed, whatever its custom title.
			activeStatusEffects.RemoveAll(sef => sef.Type == type);
		}

		private bool HasStatusEffect(StatusEffectType type, string customTitle="")
		{
			// Only Custom effects with a title are told apart by title; every other case matches
			// on type alone.
			if (type == StatusEffectType.Custom && !string.IsNullOrEmpty(customTitle))
			{
				return activeStatusEffects.Find(sef => sef.Type == StatusEffectType.Custom && sef.CustomTitle == customTitle) != null;
			}

			return activeStatusEffects.Find(sef => sef.Type == type) != null;
		}

		private void ClearAllStatusEffects()
		{
			// We need to track which ones to remove before actually removing since we would change the collection while iterating over it
			List<StatusEffectType> sefsToRemove = new List<StatusEffectType>();
			// The types are copied first because RemoveStatusEffect removes entries from
			// activeStatusEffects while the loop runs; a type listed twice is already gone on its
			// second pass and is skipped.
			foreach(var sef in activeStatusEffects)
			{
				sefsToRemove.Add(sef.Type);
			}

			foreach(var sefType in sefsToRemove)
			{
				RemoveStatusEffect(sefType);
			}
		}
		#endregion

		#region Speech
		/// <summary>
		/// Makes the combatant speak something. Notice, no phrase type means any phrase type
		/// </summary>
		/// <param name="speech"> What is the combatant supposed to say.</param>
		/// <param name="isNpc"> should they sound like a npc or an ally?.</param>
		/// <param name="originator">If the line is given from a predefined engine trigger thing (i.e. dying at 1 HP).</param>
		/// <param name="phraseType">If we are looking for a specific type of phrase, i.g. hurt.</param>
		public void Speak(string speech, bool isNpc, DialogOptions.Originator originator, string phraseType = "")
		{
			// Empty speech does nothing, and any bubble already shown stays up.
			if (String.IsNullOrEmpty(speech))
			{
				return;
			}

			if (speechBubble != null)
			{
				// Only one bubble is kept per combatant; the earlier one is hidden first.
				speechBubble.Hide();
			}

			DialogOptions options = new DialogOptions();
			// The bubble is placed 1.5 units above the avatar and drawn at panel depth 500.
			options.extraWorldOffset = new Vector3(0, 1.5f, 0);
			options.isPlayerChat = !isNpc;
			options.originator = originator;
			speechBubble = UIGamePanelManager.Instance.SpawnChatBubble(speech, avatar, options, phraseType);
			speechBubble.panel.depth = 500;
		}
		#endregion

		public void DEBUG_ApplyDamage()
		{
			avatar.PlayAnimation("Damage");
		}
	}
}
