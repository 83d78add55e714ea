using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Positions the tutorial tap or drag pointer every LateUpdate. It works from a single static state
/// that is shared by all instances.
/// </summary>
public class TapHelper : MonoBehaviour
{
	public TutorialManager tutorialManager;
	public GameObject tapSymbol;
	public GameObject target;
	public TutorialTapIconController tutorialTapIconController;
	public GameObject itemDragParticleSystem;
	private bool wasShowingTapHelper;
	public TweenPosition tweenPosition;
	public GameObject firstTranslation;
	public GameObject translation;
	public Vector3 VectorPosition;
	public Vector3 nguiOffset = Vector3.zero;
	public Vector3 inWorldOffset = Vector3.zero;
	public int Depth
	{
		// Depth requires a UIPanel on the same GameObject.
		set { GetComponent<UIPanel>().depth = value; }
		get {  return GetComponent<UIPanel>().depth; }
	}

	//drag variables
	float repeatDragTime = 1;

	private List<Material> propMaterials = new List<Material>();

	//static so     can be set from any context
	private static HelperStates _state = HelperStates.Off;

	public enum HelperStates
	{
		Off,
		TapWorldObject,
		TapNguiObject,
		TapVector3,
		Drag,
		TapInventoryTarget
	}

	public static string inventoryItemKey = "ITM_Cog";

	public static HelperStates state
	{
		get 
		{ 
			return _state; 
		}
		// Any state other than Drag clears inventoryItemKey and hides the drag particles on the
		// HUD's tap helper. Because of this, callers must set the key after the state, as
		// SetTapHelpersInventoryTarget does.
		set
		{
			if(value == HelperStates.TapNguiObject)
            {
				TutorialLog.UpdateLog("Pending   cancekked");
            }
			_state = value;
			TutorialLog.UpdateLog("State : " + value);
			
			// turn off the item particle system
			if(value != HelperStates.Drag)
			{
				inventoryItemKey = "";
				UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.itemDragParticleSystem.SetActive(false);
				
			}
		}
	}

	/// <summary>
	/// Is the tap helper visible?
	/// </summary>
	public bool showingTapHelper
	{
		get
		{
			return tapSymbol.activeSelf;
		}
	}

	// Use this for initialization
	void Start ()
	{
		SetHelperStateOff();
		// Seeding this means the first LateUpdate does not see a false change in visibility.
		wasShowingTapHelper = showingTapHelper; // draggable and world obj will need to know what to init with
	}

	/// <summary>
	/// This overload leaves the state unchanged.
	/// </summary>
	public void SetTapHelpers2dTarget(GameObject g)
	{
		EnableLoop();
		this.target = g;
		tapSymbol.SetActive(true);
	}

	public void SetTapHelpers2dTarget(Vector3 position)
    {
		EnableLoop();
		tapSymbol.SetActive(true);
		tweenPosition.gameObject.transform.localPosition = position;
		VectorPosition = position;
		state = HelperStates.TapVector3;
	}
	
	/// <summary>
	/// Point the helper toward a world object
	/// </summary>
	/// <param name="g"></param>
	public void SetTapHelpersTarget(GameObject g, Vector3 inworldOffset = new Vector3())
	{
		EnableLoop();
		this.target = g;

		inWorldOffset = inworldOffset;

		GlowProp(g);
		state = HelperStates.TapWorldObject;
	}

	/// <summary>
	/// Point the helper toward an ngui target
	/// </summary>
	/// <param name="g"></param>
	public void SetTapHelpersNguiTarget(GameObject g, float delay, Vector3 offset = new Vector3())
	{
		EnableLoop();
		this.target = g;
		
		GlowProp(g);
		nguiOffset = offset;
		state = HelperStates.TapNguiObject;
		// The pointer stays hidden until the delay elapses. A delay of zero or less shows it at
		// once.
		tapSymbol.SetActive(false);
		TutorialLog.UpdateLog("Set NGUI Target. Delay " + delay);
		if (delay <= 0)
		{
			ShowPointer(true);
		}
		else
        {
			Invoke("ShowPointer", delay);
        }
		
	}

	/// <summary>
	/// Setting the state first matters here. Setting it afterwards would wipe the key just
	/// assigned.
	/// </summary>
	public void SetTapHelpersInventoryTarget(string target, float delay, Vector3 offset = new Vector3())
    {
		tutorialTapIconController.loop = true;
		state = HelperStates.TapInventoryTarget;
		TapHelper.inventoryItemKey = target;
		TutorialLog.UpdateLog("Players target has been set as " + target);
		nguiOffset = offset;
	}

	private void EnableLoop()
	{
		tutorialTapIconController.loop = true;
		tweenPosition.enabled = false;
	}
	
	/// <summary>
	/// Apply glow to array of renderer's materials
	/// </summary>
	/// <param name="g"></param>
	private void GlowProp(GameObject g)
	{
		// Resets the pulse on the previously glowing materials before the list is replaced.
		PulseProp(false);
		propMaterials.Clear(); // reset mat array
		Renderer[] renderers = g.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers)
		{
			// Renderer.materials returns per-renderer instances, so pulsing does not change the
			// shared materials.
			foreach (Material mat in r.materials)
			{
				propMaterials.Add(mat);
			}
		}
	}

	/// <summary>
	/// Pulse the glow on the prop
	/// </summary>
	/// <param name="pulse"></param>
	private void PulseProp(bool pulse)
	{
		if (propMaterials == null || propMaterials.Count <= 0) { return; }
		float v = 0;
		if (pulse)
		{
			v = 1;
		}
		foreach (Material mat in propMaterials)
		{
			mat.SetFloat("pulse", v);
		}
	}

	/// <summary>
	/// Called after a drag is finished - does the player want to drag again?
	/// </summary>
	public void SetDragHelper(string dragKey, GameObject target, float delay = 0)
    {
		// The key is set before the state. Drag is the one state whose setter keeps the key.
		inventoryItemKey = dragKey;
		this.target = target;
		state = HelperStates.Drag;
		tapSymbol.SetActive(false);
		if (delay <= 0)
		{
			ShowPointer();
		}
		else
		{
			Invoke("ShowPointer", delay);
		}
	}
	

	/// <summary>
	/// This is called by the Intermediary Drag when the player releases the dragged item
	/// </summary>
	public void OnDragFinished()
    {
		tutorialTapIconController.Release();
		itemDragParticleSystem.SetActive(false);
		// A repeat is scheduled only while still dragging. ResetAndBeginDrag then checks the range
		// again.
		if (state == HelperStates.Drag)
        {
			TutorialLog.UpdateLog("On drag finished. Calling repeat drag. " + repeatDragTime);

			Invoke("RepeatDrag", repeatDragTime);
        }

    }

	/// <summary>
	/// Wait a second or two. If the player is still hovering over the correct object, repeat the drag.
	/// </summary>
	private void RepeatDrag()
    {
		CancelInvoke("RepeatDrag");

		TutorialLog.UpdateLog("Repeating drag.");

		ResetAndBeginDrag();
    }

	private void ResetAndBeginDrag()
	{
		// The drag animation restarts only while the player is close to the target.
		if (!tutorialManager.arrowHelper.TargetClose) { return; }
		TutorialLog.UpdateLog("Resetting tween to play from beginning and playing.");
		state = HelperStates.Drag;
		tapSymbol.SetActive(false);
		tutorialTapIconController.Press();
		tweenPosition.ResetToBeginning();
		tweenPosition.PlayForward();
		tapSymbol.SetActive(true);
		UpdateDragPositionTween();
		// Snaps to the tween's start at once instead of waiting for the tween to update.
		tweenPosition.gameObject.transform.localPosition = tweenPosition.from; // incase event fires don't wait for late update
		// Toggling off, rewinding and re-enabling restarts the particles from the beginning.
		itemDragParticleSystem.SetActive(false);
		itemDragParticleSystem.GetComponent<ParticleSystem>().time = 0;
		itemDragParticleSystem.SetActive(true);
	}
	
	/// <summary>
	/// Used by the ShowTapHelper delay, switch depending on the state
	/// </summary>
	void ShowPointer()
	{
		TutorialLog.UpdateLog("delay finished  " + state);
		// The state may have changed during the delay. Off means the pointer was abandoned.
		if (state == HelperStates.Off)
        {
			TutorialLog.UpdateLog("Helper state off, returning.");
			return;
		}
		if (state == HelperStates.Drag)
		{
			TutorialLog.UpdateLog("of type drag, showing, reseting, playing");
			ResetAndBeginDrag();
		}
		if (state == HelperStates.TapVector3)
		{
			tapSymbol.SetActive(true);
		}
		if (state == HelperStates.TapNguiObject)
		{
			tapSymbol.SetActive(true);
		}
	}

	public void ShowPointer(bool show)
    {
		TutorialLog.UpdateLog("Show pointer " + show + " showing tap helper " + showingTapHelper + "   target close " + tutorialManager.arrowHelper.TargetClose + "   state " + state);
		
		// In Drag state, show=true does nothing here. Drag visuals are started by
		// ResetAndBeginDrag.
		if (state == HelperStates.Drag)
		{
			if (!show)
			{
				tapSymbol.SetActive(false);
				return;
			}
		} else
        {
			if (state == HelperStates.Off)
            {
				tapSymbol.SetActive(false);
                CancelInvoke("ShowPointer");
				TutorialLog.UpdateLog("Cancelling show pointer");
			}
			else if(state == HelperStates.TapVector3)
            {
				// A Vector3 target never keeps an inventory key.
				inventoryItemKey = "";
				if (!show)
				{
					TutorialLog.UpdateLog("Cancelling view of vector 3 target");
					CancelInvoke("ShowPointer");
					tapSymbol.SetActive(false);
				}
            } else
            {
				// The tween and press animation reset only when the pointer goes from hidden to
				// shown.
				if (show != showingTapHelper && show == true)            //if we aren't showing it, reset the positioning.
				{
					tweenPosition.ResetToBeginning();
					TutorialLog.UpdateLog("Reset tween.");
					tutorialTapIconController.Press();
					tutorialTapIconController.loop = true;
				}

				if (state == HelperStates.TapWorldObject)
				{
					PointAtCurrentWorldObjectTarget();
				}
				else if (state == HelperStates.TapNguiObject)
				{
					//time to position us above the item
					PointAtCurrentNguiTarget();
				}
				tapSymbol.SetActive(show);
			}
			
		}
    }

	public void SetHelperStateOff()
	{
		state = HelperStates.Off;
		// The symbol is parked far off screen as well as deactivated.
		tapSymbol.transform.position = new Vector3(-4000, 0);
		TutorialLog.UpdateLog("Calling cancel invoke");
		CancelInvoke("ShowPointer");
		tapSymbol.SetActive(false);
	}

	public void LateUpdate()
	{

		//if we are within the bounds of the target
		bool inRange = tutorialManager.arrowHelper.TargetClose; // use this if arrow is accurately calculated


		// During the arrow delay nothing is positioned, but wasShowingTapHelper is still updated
		// below.
		if (tutorialManager.arrowHelper.arrowHelperDelay) {
			TutorialLog.UpdateLog("Arrow delay, returning out");
		}
		//if were dragging
		else if (state == HelperStates.Drag)
		{
			//if we went into range or are out of range, send off the right info
			
			if (wasShowingTapHelper != inRange)                           //if the tap helper used to be off but is now showing, and the helper was in drag state
			{
				if (inRange)
				{
					ResetAndBeginDrag();
				}
				

			}

			//check the player still has the item - may have dropped it
			Item.UserItem item = Item.ItemManager.Instance.GetUserItem(inventoryItemKey);
			// The key is null or empty whenever the state setter has cleared it, so the lookup is
			// expected to fail then.
			if (item == null || item.Count <= 0 || inventoryItemKey == null)
			{
                TutorialLog.UpdateLog("Requested item doesn't exist " + inventoryItemKey);
				tapSymbol.SetActive(false);
				ShowPointer(false);
			}
			//if we move out of range - there's a chance we won't drag the item unless it is the exact right point.
			else if(UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Explorable && !tutorialManager.arrowHelper.TargetClose){
				TutorialLog.UpdateLog("Target out of range - switching off tap helper.");
				tapSymbol.SetActive(false);
				ShowPointer(false);
			}
			//find the location of the item in the inventory
			else if(!UpdateDragPositionTween())
            {
				TutorialLog.UpdateLog("User does not have item " + inventoryItemKey);
				SetHelperStateOff();
			}

		}
		//if we are tapiing a world object
		else if (state == HelperStates.TapWorldObject)
		{
			PointAtCurrentWorldObjectTarget();
		} else if (state == HelperStates.TapNguiObject)
        {
			PointAtCurrentNguiTarget();
		} else if(state == HelperStates.TapVector3)
        {
			tweenPosition.gameObject.transform.localPosition = VectorPosition;
        } else if(state == HelperStates.TapInventoryTarget)
        {
			PointAtInventoryItem(TapHelper.inventoryItemKey);
        }
		// Last frame's visibility drives the range-transition check in Drag state.
		wasShowingTapHelper = showingTapHelper; //get the showing status
	}

	private Vector3 velocity = Vector3.zero;
	public float smoothTime = 1f;

	/// <summary>
	/// Update the position of the tween so is points to the item in the inventory.
	/// </summary>
	private bool UpdateDragPositionTween()
    {

		//trusted cogs to find the cog tray
		
		GameObject g = InventoryPanelTouchManager.Instance.controller.CheckTrustedCogsForItem(TapHelper.inventoryItemKey);
		if(g != null)
        {
			firstTranslation.transform.position = g.transform.position;
			// The drag starts 10 units below the inventory slot.
			tweenPosition.from = new Vector3(firstTranslation.transform.localPosition.x, firstTranslation.transform.localPosition.y - 10, firstTranslation.transform.localPosition.z);

			GameObjectUtil.SetNGUITransfromFromWorldPoint(translation.transform, target.transform.position);
			tweenPosition.to = GameObjectUtil.NGUIVector3FromWorldPoint(translation.transform, target.transform.position, Vector3.zero, true);
			tapSymbol.SetActive(true);
			return true;
		}

		return false;
    }

	private void PointAtCurrentNguiTarget()
    {
		// No target means nothing is moved; the state is left as it is.
		if (target == null)
		{
            return;
		}
		tweenPosition.gameObject.transform.position = target.transform.position + nguiOffset;
	}

	private void PointAtCurrentWorldObjectTarget()
	{
		// A destroyed Unity object compares equal to null, so a picked-up prop turns the helper
		// off here.
		if (target == null)
		{
			TutorialLog.UpdateLog("Null object - object possible picked up, resetting  " + inventoryItemKey);
			state = HelperStates.Off;
			return;
		}

		GameObjectUtil.SetNGUITransfromFromWorldPoint(translation.transform, target.transform.position);
		tweenPosition.transform.localPosition = GameObjectUtil.NGUIVector3FromWorldPoint(translation.transform, target.transform.position, Vector3.zero, true);
		tweenPosition.transform.localPosition += inWorldOffset;
	}

	private void PointAtInventoryItem(string itemKey)
	{
		// If the item is not in the inventory tray, the pointer stays where it was.
		GameObject g = InventoryPanelTouchManager.Instance.controller.CheckTrustedCogsForItem(itemKey);

		if (g != null)
		{
			TutorialLog.UpdateLog("Calling affix for" + itemKey);
			firstTranslation.transform.position = g.transform.position;
			tweenPosition.transform.localPosition = firstTranslation.transform.localPosition;
		}
	}

}
