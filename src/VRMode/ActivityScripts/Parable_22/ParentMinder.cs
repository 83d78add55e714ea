/*
 * Returns draggable items to a grid window, with a static instance set in Start. SendChildrenHome
 * uses NGUITools.AddChild to add a copy of each active DragDropExtension child under UIGridWindow,
 * then destroys the original.
 */
using UnityEngine;

public class ParentMinder : MonoBehaviour 
{
    public static ParentMinder instance;
    public GameObject UIGridWindow;
	// Use this for initialization
	void Start () 
    {
        instance = this;
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    public void SendChildrenHome()
    {
        DragDropExtension[] dragDropItems = GetComponentsInChildren<DragDropExtension>();

        foreach(DragDropExtension d in dragDropItems)
        {
            if(d.gameObject.activeSelf)
            {
                NGUITools.AddChild(UIGridWindow, d.gameObject);
                NGUITools.Destroy(d.gameObject); 
            }
        }
    }
}
