/*
 * Listens for presses on one combatant's view and turns them into either an info panel or the use
 * of a selected inventory item on that combatant. Initialise must run first to supply the
 * combatant and the two callbacks. OnDrop checks the selected item against this target and hands
 * the item's default move to the move callback. TryConsumeAether passes positive aether amounts
 * for allies to the heal callback. Update and OnPress share isDown and infoPanel, so a secondary
 * action during a press opens at most one panel until that panel hides.
 */
using UnityEngine;

namespace Battle
{
	public class CombatantInteractionListener : MonoBehaviour, Item.IAetherConsumerMB
	{
		public delegate void OnMoveSelected(BaseMoveDefn move, Item.ItemDefn item, CombatantViewController target);
		public delegate float OnAetherHeal(float aetherAmount);

		public void Initialise(CombatantViewController combatant, OnMoveSelected onMoveSelected, OnAetherHeal onAetherHeal)
		{
			this.combatant = combatant;
			this.onMoveSelected = onMoveSelected;
			this.onAetherHeal = onAetherHeal;
		}
		
		private void Update()
		{
			// Polls every frame so a secondary action that arrives after the press began still
			// opens the panel; the infoPanel null check blocks a second panel while one is shown.
			if (infoPanel == null && isDown && InputManager.Instance.HasSecondaryActionOccurred())
			{
				ShowInfoPanel();
			}
		}

		private void OnPress(bool isDown)
		{
			var inventoryPanel = InventoryPanelTouchManager.Instance;
			// When an item was picked by click, a press on this combatant acts as dropping that
			// item here, and the press state is left unrecorded.
			if (inventoryPanel.SelectedItem && inventoryPanel.SelectedByClick)
			{
				OnDrop(this.gameObject);
				return;
			}

			this.isDown = isDown;
			var inputManager = InputManager.Instance;
			if (inputManager.HasSecondaryActionOccurred() && isDown)
			{
				ShowInfoPanel();
			}
		}

		private void ShowInfoPanel()
		{
			if (combatant.IsAlly)
			{
				var infoPanel = UIGamePanelManager.Instance.Show<BattleUIPlayerInfo>(false);
				// OnInfoPanelHide clears infoPanel, which lets Update open a fresh panel after
				// this one hides.
				infoPanel.OnHide += OnInfoPanelHide;
				infoPanel.Create(combatant);
				this.infoPanel = infoPanel.gameObject;
			}
			else
			{
				var infoPanel = UIGamePanelManager.Instance.Show<BattleUIEnemyInfo>(false);
				infoPanel.OnHide += OnInfoPanelHide;
				infoPanel.Create(combatant);
				this.infoPanel = infoPanel.gameObject;
			}
		}

		private void OnInfoPanelHide()
		{
			infoPanel = null;
		}

		/// <summary>
		/// Each check returns silently on failure, so onMoveSelected runs only for a selected item
		/// that is allowed on this combatant and has a default battle move.
		/// </summary>
		private void OnDrop(GameObject go)
		{
			Item.ItemDefn item;
			if (!TryGetSelectedItem(out item))
			{
				return;
			}

			if (!CanItemBeUsedOn(item, this.combatant))
			{
				return;
			}
			
			BaseMoveDefn move;
			if (!TryGetMoveFromItem(item, out move))
			{
				return;
			}
			
			onMoveSelected(move, item, combatant);
		}
		
		private static bool TryGetSelectedItem(out Item.ItemDefn item)
		{
			item = null;
			var inventoryPanel = InventoryPanelTouchManager.Instance;
			if (!inventoryPanel.IsItemSelected)
			{
				return false;
			}
			item = inventoryPanel.SelectedItem.UIUserItem.UserItem.defn;
			return item != null;
		}
		
		private static bool CanItemBeUsedOn(Item.ItemDefn item, CombatantViewController target)
		{
			if (item == null)
			{
				return false;
			}
			
			if (!target)
			{
				return false;
			}

			// Weapons never target allies; items usable in battle also need the "tfriend" flag to
			// target an ally and the "tenemy" flag to target an enemy.
			if (item.category == Item.ItemCategory.Weapon && target.IsAlly)
			{
				return false;
			}
			
			if (item.IsUsableInBattle && !item.details.GetBoolean("tfriend") && target.IsAlly)
			{
				return false;
			}
			
			if (item.IsUsableInBattle && !item.details.GetBoolean("tenemy") && !target.IsAlly)
			{
				return false;
			}

			var failMsg = "";
			// Only a requirement failure shows a notification, and only when the panel manager
			// exists; the earlier rejections give no feedback.
			if (!item.checkRequirements(out failMsg))
			{ 
				if (UIGamePanelManager.Instance != null)
				{
					UIGamePanelManager.Instance.Show<GenericNotificationPanel>(true).Populate("Cannot Use Item", failMsg);
				}

				return false;
			}
			return true;
		}
		
		private static bool TryGetMoveFromItem(Item.ItemDefn item, out BaseMoveDefn move)
		{
			move = null;
			if (item == null || item.BattleBehaviour == null)
			{
				return false;
			}
			
			move = item.BattleBehaviour.DefaultMove;
			return move != null;
		}
		
		public bool TryConsumeAether(float aetherAmount, out float amountLeftover, out bool needToUpdateAether)
		{
			// On refusal the whole amount is reported as leftover. needToUpdateAether is true on
			// both paths, and on success the heal callback's return value becomes the leftover.
			amountLeftover = aetherAmount;
			needToUpdateAether = true;
			if (!combatant.IsAlly || aetherAmount <= 0f)
			{
				return false;
			}

			amountLeftover = onAetherHeal(aetherAmount);
			return true;
		}

		private CombatantViewController combatant;
		private OnMoveSelected onMoveSelected;
		private OnAetherHeal onAetherHeal;
		private bool isDown = false;
		private GameObject infoPanel;
	}
}
