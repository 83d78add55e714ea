using UnityEngine;

public class ItemController : DragDropItem
{
	// Update is called once per frame
	void Update () {
	
	}
    
    /// <summary>
    /// Replaces the base release without calling it, so dropping only logs.
    /// </summary>
    protected override void OnDragDropRelease(GameObject surface)
    {
        Debug.Log("H=Button rel");
    }



}
