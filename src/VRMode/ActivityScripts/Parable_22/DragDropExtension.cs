/*
 * An NGUI drag-drop item that pins the dragged widget to the mouse pointer through uiCamera
 * instead of applying drag deltas. On release it reparents onto the container under the drop
 * surface and switches its movement rules by the container's name. If there is no container, it
 * returns to the parent it had when the drag began. Public accessors let other code drive the move
 * and release steps, and the move accessor also records a PicketHandler.
 */
using System;
using UnityEngine;
public class DragDropExtension:DragDropItem
{

	public Camera uiCamera;
	public UICamera actualUICamera;
    public GameObject touchingSurface;

    private PicketHandler currentPicketHandler;

	public override bool Equals (object obj)
	{
		return base.Equals (obj);
	}
	
	public override int GetHashCode ()
	{
		return base.GetHashCode ();
	}
	
	public override string ToString ()
	{
		return string.Format ("[DragDropExtension]", new object[] { });
	}


/// <summary>
/// When no camera is assigned, one is found from the object's layer before the base start runs.
/// </summary>
protected override void Start()
{
	if (uiCamera == null)
	{
		uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
	}
    base.Start();
}
protected override void OnDragDropStart()
{
    if(ResistanceAcademy.Overwatch.instance.activeNode == null)
    {
        Debug.Log("Drag drop start occurs, overwatch state is null");
    }
    else
    {
        Debug.Log("Drag drop start occurs, overwatch state is not equal to null");
    }
    
    if (mDragScrollView != null) mDragScrollView.enabled = false;
    
    if (mCollider != null) mCollider.enabled = false;

    mTouchID = UICamera.currentTouchID;

    mParent = mTrans.parent;
    mRoot = NGUITools.FindInParents<UIRoot>(mParent);
    mGrid = NGUITools.FindInParents<UIGrid>(mParent);
    mTable = NGUITools.FindInParents<UITable>(mParent);

    if (DragDropRoot.root != null)
        mTrans.parent = DragDropRoot.root;

    // Don't allow the Z value to be touched
    var pos = Input.mousePosition;
    // Mouse pixels become viewport coordinates clamped to 0..1, so an off-screen pointer keeps the
    // item at the edge. For example, 960,540 on a 1920x1080 screen gives 0.5,0.5.
    pos.x = Mathf.Clamp01(pos.x / Screen.width);
    pos.y = Mathf.Clamp01(pos.y / Screen.height);
    mTrans.position = uiCamera.ViewportToWorldPoint(pos);
    pos = mTrans.localPosition;
    pos.z = 0f;
    mTrans.localPosition = pos;

    NGUITools.MarkParentAsChanged(gameObject);

    if (mTable != null) mTable.repositionNow = true;
    if (mGrid != null) mGrid.repositionNow = true;
}

public void OnDragDropMoveAccessor(Vector3 d, PicketHandler p)
{
    OnDragDropMove(d);
    currentPicketHandler = p;
}

/// <summary>
/// The delta is ignored and the item follows the pointer. The collider stays disabled for the whole
/// drag.
/// </summary>
protected override void OnDragDropMove(Vector3 delta)
{
    //if is there collider, disable it.
    if (mCollider != null) mCollider.enabled = false;
    
    //Get the current position of the actual dragging item.
    var pos = Input.mousePosition;
    pos.x = Mathf.Clamp01(pos.x / Screen.width);
    pos.y = Mathf.Clamp01(pos.y / Screen.height);
    
    mTrans.position = uiCamera.ViewportToWorldPoint(pos);
    
}

public void OnDragDropRelaseAccessor()
{
    OnDragDropRelease(touchingSurface);
}
protected override void OnDragDropRelease(GameObject surface)
{
    Debug.Log("Drag drop release occuring");
    // touchingSurface is updated only after the move accessor has recorded a PicketHandler.
    // Otherwise it keeps its previous value.
    if(currentPicketHandler != null)
    {
        touchingSurface = surface;
    }
    
    mTouchID = int.MinValue;

    // Re-enable the collider
    if (mCollider != null) mCollider.enabled = true;
    DragDropContainer container = surface ? NGUITools.FindInParents<DragDropContainer>(surface) : null;
    if(container != null)
    {
        // A Picket container frees movement and turns drag scrolling off. A WindowPanel container
        // limits dragging to horizontal and turns drag scrolling back on. Any other container
        // keeps the current settings but still takes the item.
        if(container.name == "Picket")
        {
            restriction = Restriction.None;
            GetComponent<UIDragScrollView>().enabled = false;
        }
        if(container.name == "WindowPanel")
        {
            restriction = Restriction.Horizontal;
            GetComponent<UIDragScrollView>().enabled = true;
        }
            mTrans.parent = (container.reparentTarget != null) ? container.reparentTarget : container.transform;
            Vector3 pos = mTrans.localPosition;
            pos.z = 0f;
            mTrans.localPosition = pos;
      
    }
    else
    {
		Debug.Log("Dropped on invalid container - returning to original parent");
		mTrans.parent = mParent;
    }

    // The new parent becomes the return point for the next drag, and its grid or table is asked to
    // lay out again.
    mParent = mTrans.parent;
    mGrid = NGUITools.FindInParents<UIGrid>(mParent);
    mTable = NGUITools.FindInParents<UITable>(mParent);

    // Re-enable the drag scroll view
    if (mDragScrollView != null)
        mDragScrollView.enabled = true;
    
    NGUITools.MarkParentAsChanged(gameObject);
    
    if (mTable != null) mTable.repositionNow = true;
    if (mGrid != null) mGrid.repositionNow = true;
}

/// <summary>
/// Recaches parent, grid and table from the item's present transform parent, so that a later drop
/// or layout uses that parent.
/// </summary>
public void UpdateGrid()
{
    mParent = mTrans.parent;
    mGrid = NGUITools.FindInParents<UIGrid>(mParent);
    mTable = NGUITools.FindInParents<UITable>(mParent);
}

}
