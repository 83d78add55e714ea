/*
 * Shows one of several NGUI panels at a time and slides between them. Awake checks the page array
 * and hides every page, and the first GoToPage then shows its page without animation. Later calls
 * clamp the index and may fire the wood panel trigger and wait 0.2 s. They then tween the new page
 * in and the old one out, blocking further changes until the old page's fade finishes.
 */
using UnityEngine;

public class PageHandler : MonoBehaviour
{
    [SerializeField] private UIPanel[] pages;
    [SerializeField] private AnimationCurve alphaTweenCurve;
    [SerializeField] private AnimationCurve positionTweenCurve;
    [SerializeField] private float tweenDuration = 0.1f;
    [SerializeField] private Vector3 tweenPositionOffset = new Vector3(360, 0, 0);
    public Animator woodPanelAnimator;

    private const int NoPage = -1;
    private int currentPage = NoPage;
    public int CurrentPage { get { return currentPage; } }
    private int lastTargetPage;
    private int LastPage { get { return pages.Length - 1; } }
    private bool isChangingPage = false;

    void Awake()
    {
        ValidatePages();
        foreach (var page in pages)
        {
            page.gameObject.SetActive(false);
        }
    }

    private void ValidatePages()
    {
        // Only the first problem found is logged; Awake carries on afterwards.
        if (pages.Length == 0)
        {
            Debug.LogError("[" + GetType().Name + "] Must have at least one page in page handler on " + name);
            return;
        }
        for (int i = 0; i < pages.Length; i++)
        {
            if (pages[i] == null) 
            {
                Debug.LogError("[" + GetType().Name + "] Page index " + i + " missing, cannot have page gaps in page handler on " + name);
                return;
            }
        }
    }

    public bool GoToPage(int page)
    {
        // Out-of-range requests clamp to the nearest page, so 7 with three pages becomes 2; a
        // request for the shown page, or one made during a change, returns false.
        if (isChangingPage || currentPage == Clamp(page)) { return false; }
        isChangingPage = true;
        lastTargetPage = Clamp(page);
        if (woodPanelAnimator.gameObject.activeSelf)
        {
            woodPanelAnimator.SetTrigger("Trigger");
            // Invoke finds the method by name, so the string must match ShowTargetPage.
            Invoke("ShowTargetPage", 0.2f);
        }
        else
        {
            ShowTargetPage();
        }
        return true;
    }

    private int Clamp(int num)
    {
        return Mathf.Clamp(num, 0, LastPage);
    }

    private void ShowTargetPage()
    {
        var target = pages[lastTargetPage];
        if (currentPage == NoPage)
        {
            target.gameObject.SetActive(true);
            isChangingPage = false;
        }
        else
        {
            // Moving from page 0 to page 2 gives +1: the new page starts at -360 on x and slides
            // to zero, while the old page slides to +360.
            float directionToOldPage = Mathf.Sign(lastTargetPage - currentPage);
            
            target.transform.localPosition = tweenPositionOffset * -directionToOldPage;
            target.alpha = 0;
            target.gameObject.SetActive(true);

            TweenPosition.Begin(target.gameObject, tweenDuration, Vector3.zero, positionTweenCurve);
            TweenAlpha.Begin(target.gameObject, tweenDuration, 1f, alphaTweenCurve);

            var oldPage = pages[currentPage];            

            TweenPosition.Begin(oldPage.gameObject, tweenDuration, tweenPositionOffset * directionToOldPage, positionTweenCurve);
            // The change lock clears, and the old page is deactivated, only when its fade-out
            // finishes.
            TweenAlpha.Begin(oldPage.gameObject, tweenDuration, 0f, alphaTweenCurve).onFinished.Add(new EventDelegate(()=> 
            {
                isChangingPage = false;
                oldPage.gameObject.SetActive(false);
            }));
        }
        // Set at once, so CurrentPage reports the target while the tweens are still running.
        currentPage = lastTargetPage;
    }
}
