/*
 * Switches the journal between its Pages, Sections and Episodes views. FocusScrollView fires the
 * matching trigger on both animators, shows the scroll arrows only for Pages, informs the viewer
 * and clears the other menu triggers. A repeated request for the current view does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollviewControl : MonoBehaviour
{
    public UIJournalViewer JournalViewer;
    public Animator ScrollviewPositioner;
    public Animator MenuAnimator;
    public GameObject ArrowScrollLeft;
    public GameObject ArrowScrollRight;
    public string currentFocus = "";

    /// <summary>
    /// The trigger names that ResetAllTriggers clears; a focus string not in this list causes all
    /// three to be reset.
    /// </summary>
    private List<string> Triggers = new List<string>()
    {
        {
            "Pages"
        },
        {
            "Sections"
        },
        {
            "Episodes"
        }
    };

    public void FocusScrollView(string s)
    {
        if (currentFocus == s) {
            return;
        }
        
        ScrollviewPositioner.SetTrigger(s);

        ShowMenuElements(s);
        currentFocus = s;
        JournalViewer.UpdateFocus(s);
        ResetAllTriggers(s);
    }
    
    void ShowMenuElements(string s)
    {
        Debug.Log("setting menu -> " + s);
        MenuAnimator.SetTrigger(s);
        if (s == "Pages")
        {
            if (ArrowScrollLeft)
            {
                ArrowScrollLeft.SetActive(true);
            }
            if (ArrowScrollRight)
            {
                ArrowScrollRight.SetActive(true);
            }
        }
        else
        {
            if(ArrowScrollLeft)
            {
                ArrowScrollLeft.SetActive(false);
            }
            if (ArrowScrollRight)
            {
                ArrowScrollRight.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only the menu animator's triggers are reset. Focusing "Sections" resets "Pages" and
    /// "Episodes", so a stale trigger does not fire later.
    /// </summary>
    void ResetAllTriggers(string s)
    {
        foreach (string T in Triggers)
        {
            if(s != T)
            {
                MenuAnimator.ResetTrigger(T);
            }
            
        }
    }
}
