using System;
using System.Collections.Generic;
using System.Linq;
using LuaInterface;
using QuestSystem;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Transition;
using UnityEngine;
using Random = UnityEngine.Random;
using RequestManager = Requests.RequestManager;

namespace Item
{
	public class Package
	{
		public const string NodeName = "package";

		private readonly PackageItem rpItem;

		private readonly PackageItem aetherItem;

		private readonly List<PackageItem> items;

		public int RP {
			get {
				if (rpItem != null)
					return rpItem.Amount;

				return 0;
			}
		}

		public int Aether
		{
			get
			{
				if (aetherItem != null)
					return aetherItem.Amount;

				return 0;
			}
		}

		public IEnumerable<PackageItem> Items => items;


		public Package(IEnumerable<PackageItem> items)
		{
			// With null input the item list stays null, so Items yields null.
			if (items == null)
				return;

			this.items = new List<PackageItem>();
			foreach (var item in items) {
				// RP and Aether are kept apart from other items. A repeated key keeps only the
				// last entry.
				if (item.ItemKey == ItemManager.RP_KEY)
					this.rpItem = item;
				else if (item.ItemKey == ItemManager.AETHER_KEY)
					this.aetherItem = item;
				else
					this.items.Add(item);
			}
		}

		public XMLNode ToXml()
		{
			var node = new XMLNode(NodeName);

			// Zero RP or Aether amounts are left out of the XML.
			if (rpItem != null && RP != 0)
				node.AddNode(rpItem.ToXml());

			if (aetherItem != null && Aether != 0)
				node.AddNode(aetherItem.ToXml());

			if (this.items != null && this.items.Count != 0) {
				foreach (var item in this.items) {
					XMLNode itemNode = item.ToXml();
					if (itemNode != null)
						node.AddNode(itemNode);
				}
			}

			return node;
		}

		public static Package FromXml(XMLNode node)
		{
			// Returns null for any element not named "package". Only "item" children are read, and
			// unparseable ones are skipped.
			if (node == null || node.ElementName != NodeName)
				return null;

			List<PackageItem> items = new List<PackageItem>();
			foreach (var itemNode in node.GetNodesOfType("item")) {
				PackageItem item = PackageItem.FromXml(itemNode);
				if (item != null)
					items.Add(item);
			}

			return new Package(items);
		}

		public List<UserItem> CopyToUserItemList()
		{
			List<UserItem> result = new List<UserItem>();
			foreach (PackageItem item in this.items) {
				result.Add(item.ToUserItem());
			}
			return result;
		}

		public bool IsEmpty()
		{
			return RP == 0 && Aether == 0 && (this.items == null || this.items.Count <= 0);
		}

		public override string ToString()
		{
			string str = string.Format("\n[{0}]\n[{1}]", (rpItem != null) ? rpItem.ToString() : "RP=0", (aetherItem != null) ? aetherItem.ToString() : "Aether=0");
			foreach (PackageItem item in this.items) {
				str = str + string.Format("\n[{0}]", item);
			}
			return str;
		}
	}

	public class ItemManager : MonoBehaviour
	{
		public const string AETHER_KEY = "CUR_Aether";
		public const string RP_KEY = "CUR_RP";
		public const string FUNC_GLOBALFOG_KEY = "ITM_FogUnlocker";
		public const string MAP_KEY = "ITM_Map";
		public const string DREAMWEAVER_KEY = "ITM_DreamWeaver";
		public const string RagsItemKey = "BODY_StarterRags";

		protected static ItemManager instance;

		private bool isInitialised;

		private UserItem aetherUserItem;
		private UserItem rpUserItem;
		private Dictionary<string, ItemDefn> itemDefinitions = new Dictionary<string, ItemDefn>();

		public string middleInventoryItemKey;

		private readonly Dictionary<string, UserItem> userItems = new Dictionary<string, UserItem>();
		private readonly GameEvent<UserItem> itemChangedEvent = new GameEvent<UserItem>();
		private readonly GameEvent<int> aetherChangedEvent = new GameEvent<int>();
		private readonly GameEvent<int> rpChangedEvent = new GameEvent<int>();
		private bool itemDefsLoaded;
		private bool userItemsLoaded;

		public static ItemManager Instance
		{
			get
			{
				// Unity's overloaded bool test also treats a destroyed instance as missing, so a
				// new one is created and kept across scene loads.
				if (!instance)
				{
					var go = new GameObject("_ItemManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<ItemManager>();
				}
				return instance;
			}
		}

		public bool IsReady
		{
			get { return isInitialised; }
		}

		public bool IsUserItemsReady
		{
			get { return IsReady && userItemsLoaded; }
		}

		public static bool Exists
		{
			// Reports whether an instance exists without creating one, unlike Instance.
			get { return instance; }
		}

		public ISubscribableGameEvent<UserItem> ItemChangedEvent
		{
			get { return itemChangedEvent; }
		}

		public ISubscribableGameEvent<int> AetherChangedEvent
		{
			get { return aetherChangedEvent; }
		}

		public ISubscribableGameEvent<int> RPChangedEvent
		{
			get { return rpChangedEvent; }
		}

		public UserItem Aether
		{
			get
			{
				if (aetherUserItem == null)
					aetherUserItem = GetUserItemOrNew(AETHER_KEY, true);
				return aetherUserItem;
			}
		}

		public UserItem RP
		{
			get
			{
				if (rpUserItem == null)
					rpUserItem = GetUserItemOrNew(RP_KEY, true);
				return rpUserItem;
			}
		}

		private Sfs2X.SmartFox SmartFox
		{
			get { return GameCore.Instance.SmartFox; }
		}

		public void InitializeItemDefinitions()
		{
			if (itemDefsLoaded)
				return;
		
			SendGetItemDefinitionsRequest();
		}

		public void InitializeUserItems()
		{
			// Marks items as not loaded until the next GET_USER_ITEMS response, so
			// IsUserItemsReady turns false at once.
			this.userItemsLoaded = false;
			StartCoroutine(LoadUserItemsCoroutine());
		}
		
		public bool PlayerHas(AethermeterSocket.SocketType type)
		{
			if (type == AethermeterSocket.SocketType.Dreamweaver)
				return PlayerHas(DREAMWEAVER_KEY);

			if (type == AethermeterSocket.SocketType.Map)
				return PlayerHas(MAP_KEY);

			return false;
		}

		public bool PlayerHas(string key)
		{
			if (userItems.ContainsKey(key) && userItems[key].Count > 0)
				return true;

			return false;
		}

		public ItemDefn GetItemDefinition(string key)
		{
			itemDefinitions.TryGetValue(key, out var itemDef);
			return itemDef;
		}

		public UserItem GetUserItem(string key)
		{
			return GetUserItemOrNew(key);
		}

		public List<UserItem> UserItemsToList()
		{
			return userItems.Values.ToList();
		}

		public List<ItemDefn> ItemDefinitionsToList()
		{
			return itemDefinitions.Values.ToList();
		}

		public static List<ItemDefn> FilterItemDefinitionsByCategory(List<ItemDefn> itemDefinitions, ItemCategory category) {
			return itemDefinitions.Where(i => {
				if (i == null) {
					Debug.LogError("Null item found while filtering");
					return false;
				}
				return i.category == category;
			}).ToList();
		}
		
		public static List<UserItem> FilterUserItemsByCategory(List<UserItem> items, ItemCategory category) {
			return items.Where(i => {
				if (i == null) {
					Debug.LogError("Null item found while filtering");
					return false;
				}

				if (i.defn == null) {
					Debug.LogError(string.Format("Item " + i.ItemKey + " has no definition", i.ItemKey));
					return false;
				}
				
				return i.defn.category == category;
			}).ToList();
		}

		public static List<UserItem> FilterUserItemsBySubcategory(List<UserItem> items, string subcat)
		{
			return items.Where(i => {
				if (i == null) {
					Debug.LogError("Null item found while filtering");
					return false;
				}

				if (i.defn == null) {
					Debug.LogError(string.Format("Item " + i.ItemKey + " has no definition", i.ItemKey));
					return false;
				}
				
				return i.defn.subCategory == subcat;
			}).ToList();
		}

		public static List<UserItem> FilterUserItemsBySubcategory(List<UserItem> items, List<string> subcat) {
			List<UserItem> foundItems = new List<UserItem>();

			// Results are grouped in subcat order. A repeated subcategory adds its items again.
			for (int i = 0; i < subcat.Count; i++) {
				foundItems.AddRange(items.Where(itm => {
					return itm.defn.subCategory == subcat[i];
				}).ToList());
			}

			return foundItems;
		}

		public static List<UserItem> FilterRecipesByCatergory(List<UserItem> items, PageTypeUtil.MajorTypes type)
		{
			List<UserItem> foundItems = new List<UserItem>();

			var minorTypes = PageTypeUtil.MinorTypesWithinMajorType(type);

			foreach(var minorType in minorTypes) {
				List<UserItem> _itms = FilterUserItemsBySubcategory(items, minorType);

				if(_itms.Count > 0) {
					foundItems.AddRange(_itms);
				}
			}

			return foundItems;
		}

		/// <summary>
		/// Adds the item.
		/// Returns how many of this item we now have.
		/// </summary>
		public int AddItem(string itemKey, int amount)
		{
			// A zero amount returns 0, not the current count. A negative amount removes items.
			if (amount == 0)
				return 0;
			
			UserItem ui = GetUserItemOrNew(itemKey, true);
			ui.Count += amount;
			UpdateUserItemLocallyThenRemotely(ui);
			return ui.Count;
		}
		
		/// <summary>
		/// Finds an item by its key and updates its information. If the item is not found then create
		/// a record for it and then set the supplied information.
		/// </summary>
		/// <param name="itemKey">
		///  The <see cref="System.String"/> being the key of the item we want to update.
		/// </param>
		/// <param name="count">
		///  The <see cref="System.Int32"/> being the new quantity of this item you want to set.
		/// </param>
		public void UpdateItem(string itemKey, int count)
		{
			UserItem ui = GetUserItemOrNew(itemKey, true);
			// Does nothing when the count is unchanged. ui is never null here because orNew is
			// true.
			if (ui == null || ui.Count == count)
				return;
			
			ui.Count = count;
			Debug.Log("Calling to update locally->remotely");
			UpdateUserItemLocallyThenRemotely(ui);
		}

		/// <summary>
		/// Finds an item by its key and updates its information. If the item is not found then create
		/// a record for it and then set the supplied information.
		/// </summary>
		/// <param name="itemKey">
		///  The <see cref="System.String"/> being the key of the item we want to update.
		/// </param>
		/// <param name="amount">
		///  The <see cref="System.Int32"/> being the new quantity of this item you want to set.
		/// </param>
		public void UpdateItem(string itemKey, int count, bool isSeen)
		{
			UserItem ui = GetUserItemOrNew(itemKey, true);
			// Does nothing only when both count and seen state are unchanged.
			if (ui == null || (ui.Count == count && ui.IsSeen == isSeen))
				return;

			ui.Count = count;
			ui.IsSeen = isSeen;
			UpdateUserItemLocallyThenRemotely(ui);
		}

		/// <summary>
		/// Finds an item by its key and updates its information. If the item is not found then create
		/// a record for it and then set the supplied information.
		/// </summary>
		/// <param name="itemKey">
		///  The <see cref="System.String"/> being the key of the item we want to update.
		/// </param>
		/// <param name="amount">
		///  The <see cref="System.Int32"/> being the new quantity of this item you want to set.
		/// </param>
		public void UpdateItem(string itemKey, int count, XMLNode detailsNode)
		{
			UserItem ui = GetUserItemOrNew(itemKey, true);
			if (ui == null)
				return;
			ui.Count = count;
			ui.SetDetails(detailsNode);
			UpdateUserItemLocallyThenRemotely(ui);
		}

		public void AddPackage(Package package)
		{
			AddPackageLocallyThenRemotely(package);
		}

		/// Similar to the updateItem function, but does not do any of the backend sending. Just updates the data in teh player's inventory.
		/// Called from the ServerUpdateTransaction, only can occur from cutscenes/quests
		public List<string> AddItemsLocallyFromServerUpdate(string[] itemKeys, int[] quantities)
		{
			List<string> newItems = new List<string>();

			for(int u = 0; u < itemKeys.Length; u++) {
				// Looked up without creating, so a null result means the player did not hold this
				// key yet.
				UserItem ui = GetUserItemOrNew(itemKeys[u]);

				//if it is a new item, add a record for it
				if(ui == null) {
					newItems.Add(itemKeys[u]);
					ui = GetUserItemOrNew(itemKeys[u], true);
				}

				// Increase the item count by the quantity given from the server
				ui.Count += (quantities != null ? quantities[u] : 1);

				// Update item locally, this function calls the itemChangeEvent
				UpdateUserItemLocally(ui, true, true);
			}

			// New keys are listed even if CanReceiveItem then rejects them.
			return newItems;
		}

		/// Creates a new <see cref="UpdateUserItemElement" /> with appropriate logic required for it.
		/// Used when we are adding an item to our inventory (usually as a reward from a battle)
		public UpdateUserItemElement CreateUpdateItemTransactionElement()
		{
			return new UpdateUserItemElement(ui => UpdateUserItemLocally(ui, true, true));
		}

		/// Creates a new <see cref="AddUserItemPackageElement" /> with appropriate logic required for it.
		/// Used when we are adding a number of items to our inventory (usually as a reward from a batttle}
		public AddUserItemPackageElement CreateAddPackageTransactionElement()
		{
			return new AddUserItemPackageElement(package => AddPackageLocally(package), package => {
				// Builds a package of only the non-zero amounts the player can receive now.
				List<PackageItem> itemsToAdd = new List<PackageItem>();

				// skip items the player can't have yet
				if(package.RP != 0 && CanReceiveItem(RP_KEY))
					itemsToAdd.Add(new PackageItem(RP_KEY, package.RP));

				if(package.Aether != 0 && CanReceiveItem(AETHER_KEY))
					itemsToAdd.Add(new PackageItem(AETHER_KEY, package.Aether));

				foreach(var item in package.Items) {
					// skip items the player can't have yet
					if(item.Amount == 0 || !CanReceiveItem(item.ItemKey))
						continue;

					itemsToAdd.Add(item);
				}

				return new Package(itemsToAdd);
			});
		}

		private GameMechanic ItemKeyToMechanic(string itemKey)
		{
			// A definition that is usable outside battle takes precedence over the key mapping
			// below.
			var defn = GetItemDefinition(itemKey);

			if (defn != null && defn.IsUsableOutsideBattle) {
				return GameMechanic.OutOfCombatItem;
			}

			GameMechanic mechanic;
			switch (itemKey) {
				case "ITM_AetherMeter": {
					mechanic = GameMechanic.Aether;
					break;
				}

				case "ITM_Telegraph": {
					mechanic = GameMechanic.Telegraph;
					break;
				}

				case "ITM_CraftingTable": {
					mechanic = GameMechanic.Crafting;
					break;
				}

				case "ITM_CraftingBook": {
					mechanic = GameMechanic.CraftingRecipes;
					break;
				}

				case "ITM_ZepplinRadio": {
					mechanic = GameMechanic.Academy;
					break;
				}

				case "ITM_Wardrobe": {
					mechanic = GameMechanic.Wardrobe;
					break;
				}

				case "ITM_RPContainer": {
					mechanic = GameMechanic.RP;
					break;
				}

				case FUNC_GLOBALFOG_KEY: {
					mechanic = GameMechanic.GlobalFog;
					break;
				}

				case "ITM_PostmansJournal": {
					mechanic = GameMechanic.PostmansJournal;
					break;
				}

				case "ITM_CodeRedeemer": {
					mechanic = GameMechanic.CodeRedemption;
					break;
				}

				case MAP_KEY: {
					mechanic = GameMechanic.Map;
					break;
				}
				default: {
					mechanic = GameMechanic.None;
					break;
				}
			}

			return mechanic;
		}

		/// <summary>
		/// Returns true if this item has a function use case.
		/// Used to determine if we should show a red "use" button in inventory when 'used' outside of battle.
		/// </summary>
		public bool HasFunctionalUse(string itemKey)
		{
			var mechanic = ItemKeyToMechanic(itemKey);
			if (mechanic == GameMechanic.Crafting
				|| mechanic == GameMechanic.Academy			// less important hub's visiting station
				|| mechanic == GameMechanic.Wardrobe
				|| mechanic == GameMechanic.CraftingRecipes
				|| mechanic == GameMechanic.Map
				|| mechanic == GameMechanic.OutOfCombatItem
				|| mechanic == GameMechanic.PostmansJournal  // Allows player to use the postman's Journal.
				) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tries to use an item with function use outside of battle.
		/// Returns true if this item was consumed.
		/// </summary>
		public bool TryUseFunctionalItem(string itemKey)
		{
			var mechanic = ItemKeyToMechanic(itemKey);
			switch (mechanic)
			{
				case GameMechanic.Crafting: {
					if (!UIGamePanelManager.Instance.IsModalShowing())
						UIGamePanelManager.Instance.Show<UICraftingPanel>(false).CurrentMode = UICraftingPanel.CraftingMode.Full;
					// Returns true even when a modal blocks the panel from opening.
					return true;
				}

				case GameMechanic.CraftingRecipes: {
					if (!UIGamePanelManager.Instance.IsModalShowing())
						UIGamePanelManager.Instance.Show<UICraftingPanel>(false).CurrentMode = UICraftingPanel.CraftingMode.RecipesOnly;
					return true;
				}

				case GameMechanic.Wardrobe: {
					if (!UIGamePanelManager.Instance.IsModalShowing())
						UIGamePanelManager.Instance.Show<WardrobeManagerPanel>(false);
					return true;
				}

				case GameMechanic.Academy: {
					// Jumps to RA_Bridge unless a transition is running or the player is already
					// there. It counts as used either way.
					if (!TransitionManager.IsTransitioning) {
						if (ExplorableRoomLogic.instance != null && ExplorableRoomLogic.instance.RoomKey != "RA_Bridge") {
							TransitionManager.GoToExplorableRoom(GameCore.Instance.GetExplorableRoomTransitionData("RA_Bridge", "defaultSpawn"));
						}
					}
					return true;
				}

				case GameMechanic.Map: {
					if (!UIGamePanelManager.Instance.IsModalShowing())
						UIGamePanelManager.Instance.Show<UIMapPanel>(false);
					return true;
				}
				case GameMechanic.PostmansJournal: {
					if(!UIGamePanelManager.Instance.IsModalShowing())
						UIGamePanelManager.Instance.Show<UIJournalViewer>(false);
					return true;
				}
				case GameMechanic.OutOfCombatItem: {
					var defn = GetItemDefinition(itemKey);
					if (defn != null) {
						var reason = String.Empty;
						// With no definition, the requirement check is skipped and the request is
						// still sent.
						if (!defn.checkRequirements(out reason)) {
							// Show generic notification panel saying requirements have not been met
							UIGamePanelManager.Instance.Show<GenericNotificationPanel>(true).Populate("Cannot Use Item", reason, null, null, true);
							return false;
						}
					}

					// Send the ITEM info to the backend
					var arguments = new SFSObject();
					arguments.PutUtfString("ITEM", itemKey);
					
					GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnItemSendResponse);
					GameCore.Instance.SmartFox.Send(new Sfs2X.Requests.ExtensionRequest("USE_ITEM", arguments));
					
					// Returns once the request is sent. The quantity changes only when the server
					// replies "consumed".
					return true;
				}
					
				default:
					return false;
			}
		}

		private void OnItemSendResponse(BaseEvent evt)
		{
			var cmd = (string) evt.Params["cmd"];
			if (cmd != "USE_ITEM")
			{
				return;
			}

			var obj = (SFSObject) evt.Params["params"];
			var result = obj.GetUtfString("resp");
			var ikey = obj.GetUtfString("ikey");
			var iamount = int.Parse(obj.GetUtfString("iamount"));
			
			if (result == "consumed")
			{
				// update item inventory quantity
				Instance.UpdateItem(ikey, iamount);
			}
			
			// Reached only after a USE_ITEM response is parsed. The listener stays registered
			// until then.
			GameCore.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnItemSendResponse);
		}

		private void SendGetUserItemsRequest()
		{
			var smartFox = SmartFox;
			
			var arguments = new SFSObject();
			arguments.PutUtfString("USER_NAME", smartFox.MySelf.Name);

			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserItemsExtensionResponse);
			smartFox.Send(new Sfs2X.Requests.ExtensionRequest("GET_USER_ITEMS", arguments));
			Debug.Log("Sent GET_USER_ITEMS request");
		}

		private void OnGetUserItemsExtensionResponse(BaseEvent evt)
		{
			var cmd = (string) evt.Params["cmd"];
			// All extension responses come to this one listener, so other commands are ignored.
			// The listener is removed only when its own command arrives.
			if (cmd != "GET_USER_ITEMS")
			{
				return;
			}

			SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserItemsExtensionResponse);
			var obj = (SFSObject) evt.Params["params"];
			if (obj.GetUtfString("RESULT_CODE") == "OK")
			{
				Debug.Log("Received GET_USER_ITEMS response");
			
				var items = obj.GetSFSArray("INV") as SFSArray;
				
				// Cleared so that items missing from the server list do not survive.
				if (userItems.Count > 0)
					userItems.Clear();
				
				foreach (SFSObject item in items)
				{
					var userItem = new UserItem();
					userItem.FromSFSObject(item);
					UpdateUserItemLocally(userItem, false, false, true);
				}

				LoadInitialUserItems();
				// The ready flags are set only on an OK result. Otherwise IsUserItemsReady stays
				// false.
				isInitialised = true;
				userItemsLoaded = true;
			}
		}

		private void OnGetUserItemsUpdate(BaseEvent evt)
		{
			var cmd = (string) evt.Params["cmd"];
			if (cmd != "UPDATE_USER_ITEMS")
			{
				return;
			}

			Debug.Log("Refreshing user items");

			var obj = (SFSObject)evt.Params["params"];
			var items = obj.GetSFSArray("INV") as SFSArray;

			if (userItems.Count > 0)
				userItems.Clear();

			foreach (SFSObject item in items)
			{
				var userItem = new UserItem();
				userItem.FromSFSObject(item);

				// First pass rebuilds the inventory with no events, no receive check and no RP
				// boost, so server values are taken as they are.
				UpdateUserItemLocally(userItem, false, false, true);
			}

			LoadInitialUserItems();

			// Second pass with events. Each stored instance is compared with itself, so the gain
			// is 0: no quest event, acquisition tracking or RP boost, only change events. Items
			// that CanReceiveItem rejects stay stored but fire no event.
			foreach (var userItem in UserItemsToList())
			{
				UpdateUserItemLocally(userItem, true, true);
			}
		}

		private IEnumerator<WaitForSeconds> LoadUserItemsCoroutine()
		{
			if (!itemDefsLoaded)
			{
				SendGetItemDefinitionsRequest();
				// Polls once per frame until the definitions response arrives.
				// UpdateUserItemLocally drops any item whose defn is null.
				while (!itemDefsLoaded)
				{
					yield return null;
				}
			}

			// Wait a couple of seconds, because surprisingly we can query user items
			// before the login has completed.
			yield return new WaitForSeconds(1.5f);

			SendGetUserItemsRequest();

			// Registered after the first request and never removed, so every UPDATE_USER_ITEMS
			// push rebuilds the inventory.
			SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserItemsUpdate);
		}

		private void LoadInitialUserItems()
		{
			//If we don't have a basic clothing item from the inventory, we shall add an initial record one
			var ui = GetUserItem(RagsItemKey);
			// A missing or empty starter outfit is re-created with preset colours and sent to the
			// server through UpdateItem.
			if (ui == null || ui.Count <= 0)
			{
				Log.TrackInfo("Item", "Adding initial user item \"BODY_StarterRags\" to inventory");

				var newItem = new UserItem(RagsItemKey, 1);
				var details = newItem.Details;
				details.SetAttribute("clr1", AvatarConfig.presetClothes1.ToString());
				details.SetAttribute("clr2", AvatarConfig.presetClothes2.ToString());
				newItem.SetDetails(details);
				UpdateItem(newItem.defn.key, 1, details);
			}
		}

		private void SendGetItemDefinitionsRequest()
		{
			var obj = new SFSObject();

			var smartFox = SmartFox;
			
			smartFox.AddEventListener (SFSEvent.EXTENSION_RESPONSE, OnGetItemDefinitionsExtensionResponse);
			smartFox.Send (new Sfs2X.Requests.ExtensionRequest("GET_ITEM_DEFINITIONS", obj));
			Debug.Log("Sent GET_ITEM_DEFINITIONS request");
		}
		
		private void OnGetItemDefinitionsExtensionResponse(BaseEvent evt)
		{
			var cmd = (string) evt.Params["cmd"];
			var obj = (SFSObject) evt.Params["params"];
			if (cmd != "GET_ITEM_DEFINITIONS")
			{
				return;
			}

			SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetItemDefinitionsExtensionResponse);
			if (obj.GetUtfString("RESULT_CODE") == "OK")
			{
				this.itemDefinitions = ParseItemDefinitions(obj);
				DevelopersConsole.Instance.SetItemDictionary(this.itemDefinitions);
				isInitialised = true;
				itemDefsLoaded = true;
			}
			else
			{
				Debug.LogError("Items failed to load");
			}
		}

		public static Dictionary<string, ItemDefn> ParseItemDefinitions(ISFSObject obj)
		{
			var definitions = new Dictionary<string, ItemDefn>();
			var itemStr = obj.GetUtfStringArray("ITEMS");
			foreach (var s in itemStr) {
				var node = Xml.XMLNodeHandler.convert (s);
				var defn = new ItemDefn();
				defn.FromXML(node);
				// A repeated key keeps the last definition.
				definitions[defn.key] = defn;
			}
			return definitions;
		}
		
		/// <summary>
		/// Returns a copy of the stored item, never the stored instance. UpdateUserItemLocally
		/// works out the gain as the incoming count minus the stored count, so a caller that
		/// changed the stored object directly would always show a gain of 0. With orNew the item is
		/// created with count 0 and is stored only once it is passed to an update.
		/// </summary>
		private UserItem GetUserItemOrNew(string key, bool orNew = false)
		{
			UserItem ui;
			if (userItems.TryGetValue(key, out ui))
				return new UserItem(ui); // explicit copy (to aid in change management)
			if (orNew)
				return new UserItem(key, 0);
			return null;
		}

		private void UpdateUserItemLocallyThenRemotely(UserItem ui)
		{
			// Inventory changes are dropped entirely while on the character select screen.
			if (MainMenu.inCharacterSelectScreen)
				return;
			
			UpdateUserItemElement ele = CreateUpdateItemTransactionElement();
			// Applied locally first. The transaction is queued for the server only when the local
			// update succeeds, for example when CanReceiveItem accepts it.
			if (!ele.Apply(ui))
				return;
	
			RequestManager.Instance.UserTransactionStack.Add(SmartFox, ele);
		}

		private bool UpdateUserItemLocally(UserItem ui, bool shouldSendEvent, bool checkIfCanReceive, bool fromInitialisation = false)
		{
			if (ui == null)
				return false;
			if(ui.defn == null) {
				Debug.LogError("Trying to update a non-existant item ["+ui.ItemKey+"]");
				return false;
			}

			if (checkIfCanReceive && !CanReceiveItem(ui.ItemKey))
				return false;

			UserItem orig;
			int newlyAddedAmount = ui.Count;

			// The gain is the incoming count minus the stored count. For a key not held yet, the
			// whole incoming count counts as the gain.
			if (this.userItems.TryGetValue(ui.ItemKey, out orig)) {
				// TryGetValue updates orig, get the difference
				newlyAddedAmount -= orig.Count;
			}

			// If we're gaining RP and it's not just the login value, check for the RP multiplier modifier
			if (!fromInitialisation && ui.ItemKey == RP_KEY && newlyAddedAmount > 0) {
				// Only a real gain is scaled, and never on load. Example: with a modifier of 1.5
				// and a gain of 7, Ceil(10.5) = 11, so the count goes up by 4 more and 11 is
				// reported to quests and tracking.
				var rpBoost = (int) Mathf.Ceil(StatsManager.Instance.GetStatModifier(StatsManager.Stat.XPRate) * newlyAddedAmount);
				ui.Count += rpBoost - newlyAddedAmount;
				newlyAddedAmount = rpBoost;
			}

			// Stored before the Aether/RP caches, mechanics and events are updated, so listeners
			// read the new state.
			userItems[ui.ItemKey] = ui;
			
			// Runs on every update of a functional item, even when its count falls to 0.
			if (ui.defn != null && ui.defn.category == ItemCategory.Functional) {
				GameCore.Instance.AddMechanic(ItemKeyToMechanic(ui.ItemKey));
			}
			
			switch (ui.ItemKey) {
				case AETHER_KEY: {
					aetherUserItem = ui;
					break;
				}
					
				case RP_KEY: {
					rpUserItem = ui;
					break;
				}
			}

			if (shouldSendEvent)
				SendItemAddedQuestEvent(ui.ItemKey, newlyAddedAmount);

			var itemKey = ui.ItemKey;
			var category = ui.defn != null ? ui.defn.category.ToString() : "";
			
			// Tracking and chat happen only for real gains after load. RP gains are not announced
			// in chat.
			if (newlyAddedAmount > 0 && !fromInitialisation) {
				Log.TrackEvent("ItemAcquire", new Plist {{"category", category}, {"key", itemKey}, {"amount", newlyAddedAmount}});
				
				Log.TrackGA("Item:Acquire:" + category + ":" + itemKey, newlyAddedAmount);

				UIChatBox.ChatMessageType type = UIChatBox.ChatMessageType.use_item;
				if (UIChatBox.instance != null && ui.ItemKey != RP_KEY) {
					UIChatBox.ProcessStaticChatSpeech("You got " + newlyAddedAmount + "x" + ui.defn.name + ".", type);
				}

				//TRACK ACTIVITIES
				Tracking.TrackingManager.Instance.OnActivity (Tracking.ActivityType.ItemAcquire);
			}

			//Dispatch Item Change Event
			SendItemChangeEvent(ui);
			
			return true;
		}

		private static bool CanReceiveItem(string itemKey)
		{
			var canReceive = true;

			// if we're trying to obtain rp but we cant gain anymore, reject giving the item
			if (itemKey == RP_KEY) {
				// check if they're still able to receive RP
				var rpEnabled = GameCore.Instance.IsMechanicEnabled(GameMechanic.RP);
				var levelData = StatsManager.Instance.GetCachedLevelData(StatsManager.Instance.CurrentLevel);
				// RP is refused when level data is missing, when the level needs no RP, or at the
				// level cap.
				var isLevelCap = levelData == null || levelData.RequiredRP <= 0 || levelData.Id == StatsManager.Instance.GetLevelCap();

				if (rpEnabled == false || isLevelCap) {
					Debug.Log("Cant receive");
					canReceive = false;
				}
			}

			if (itemKey == AETHER_KEY && !GameCore.Instance.IsMechanicEnabled(GameMechanic.Aether)) {
				canReceive = false;
			}

			if (!canReceive)
			{
				Debug.LogWarning(string.Format ("[ITEM.MANAGER] Received {0} but can't receive it yet, ignoring it", itemKey));
			}

			return canReceive;
		}

		private void SendItemChangeEvent(UserItem ui)
		{
			if (ui == null)
				return;

			// Reference comparison. It matches only because UpdateUserItemLocally has just cached
			// this same instance in aetherUserItem or rpUserItem.
			if (ui == Aether)
				aetherChangedEvent.Fire(ui.Count);

			if (ui == RP)
			{
				StatsManager.Instance.ProcessRpChange();
				rpChangedEvent.Fire(ui.Count);
			}

			itemChangedEvent.Fire(ui);
		}

		private void SendItemAddedQuestEvent(string itemKey, int amountAdded)
		{
			if (string.IsNullOrEmpty(itemKey))
				return;

			// Removals and zero changes raise no quest event.
			if (amountAdded <= 0)
				return;

			var e = new QuestEvent("ItemAdded", itemKey);
			e.parameters["amount"] = amountAdded;

			QuestManager.Instance.ProcessEvent(e);
		}

		private void AddPackageLocallyThenRemotely(Package package)
		{
			AddUserItemPackageElement ele = CreateAddPackageTransactionElement();
			if (!ele.Apply(package))
				return;
			
			RequestManager.Instance.UserTransactionStack.Add(SmartFox, ele);
		}

		private bool AddPackageLocally(Package package) {
			if (package == null || package.IsEmpty())
				return false;

			bool wasSuccessful = false;

			if(package.RP != 0) {
				// add rp to the current total
				UserItem rpUserItem = new UserItem(RP_KEY, RP.Count);
				rpUserItem.Count += package.RP;

				// update the values locally
				if(UpdateUserItemLocally(rpUserItem, true, true))
					wasSuccessful = true;
			}

			if(package.Aether != 0) {
				// add aether to the current total
				UserItem aetherUserItem = new UserItem(AETHER_KEY, Aether.Count);
				aetherUserItem.Count += package.Aether;

				// update the values locally
				if(UpdateUserItemLocally(aetherUserItem, true, true))
					wasSuccessful = true;
			}

			// update all other items
			foreach(PackageItem packageItem in package.Items) {
				if(packageItem == null || packageItem.Amount == 0)
					continue;

				UserItem userItem = GetUserItemOrNew(packageItem.ItemKey, true);
				userItem.Count += packageItem.Amount;

				// update the values locally
				if(UpdateUserItemLocally(userItem, true, true))
					wasSuccessful = true;
			}

			// True when at least one part of the package was applied.
			return wasSuccessful;
		}

		private bool TryLoadUserItemFromXml(XMLNode node, bool shouldSendEvent, out UserItem ui)
		{
			ui = null;
			if (node == null)
				return false;
			ui = new UserItem();
			ui.FromXML(node);

			return UpdateUserItemLocally(ui, shouldSendEvent, false, true);
		}
	}
}
