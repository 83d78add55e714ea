using UnityEngine;

public class MenuSelector : MonoBehaviour {

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    /// <summary>
    /// Relies on MenuSelectorController.instance already being set by its Start.
    /// </summary>
    void OnHover()
    {
        MenuSelectorController.instance.showOptions();
    }
}
