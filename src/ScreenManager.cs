/*
 * Holds a static Instance, set in Start, and toggles popups. Showing one hides every other entry
 * in Popups, and calling it on an already active popup hides that popup.
 */
using UnityEngine;
public class ScreenManager : MonoBehaviour
{
    public static ScreenManager Instance;

    public GameObject[] Popups;
    void Start()
    {
        Instance = this;
    }


    public void ShowPopup(GameObject popup)
    {
        if (popup.activeSelf)
        {
            NGUITools.SetActive(popup, false);
        }
        else
        {
            foreach (GameObject go in Popups)
            {
                if (go != popup)
                    NGUITools.SetActive(go, false);
            }
            NGUITools.SetActive(popup, true);
        }

    }

}
