using UnityEngine;

public class MenuSelectorController : MonoBehaviour {
    public static MenuSelectorController instance;

    public GameObject Selector;
    public GameObject Options;
    // Use this for initialization
    void Start () {
        // Assigned in Start, so instance stays null until this object starts; the last one started
        // wins.
        instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void showOptions()
    {
        Selector.SetActive(false);
        Options.SetActive(true);
    }
}
