using UnityEngine;

public class ScrollSoftener : MonoBehaviour {
    public UICenterOnChild centerOnChild;
    UIScrollView scrollview; 
    float softeningAmount;

    // Use this for initialization
    void Start () {
        scrollview = GetComponent<UIScrollView>();
	}
	
	// Update is called once per frame
	void LateUpdate () {

       // softeningAmount is not set here, so it stays 0 and any horizontal momentum switches
       // centering off until the scroll stops.
       centerOnChild.enabled = Mathf.Abs( scrollview.currentMomentum.x) > softeningAmount ? false : true;
    }
}
