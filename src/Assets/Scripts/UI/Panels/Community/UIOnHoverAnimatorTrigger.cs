/*
 * Mirrors hover state into a named Animator bool; on hover end, after 0.5 s, it sets Idle only if
 * none of the Head, Eyes, Clothes or Skin bools is still set. With no Animator assigned, Start
 * finds one by GameObject name.
 */
using UnityEngine;

public class UIOnHoverAnimatorTrigger : MonoBehaviour
{
    public Animator anim;
    public string GameObjectName;
    public string triggerName;

    private float delayLength = 0.5f;

    void Start()
    {
        if (anim == null)
        {
            anim = GameObject.Find(GameObjectName).GetComponent<Animator>();
        }
    }

    public void OnHover(bool isOver)
    {
        anim.SetBool(triggerName, isOver);

        if (!isOver)
        {
            Invoke("Delay", delayLength);
        }
        else
        {
            anim.SetBool("Idle", false);
        }
    }

    private void Delay()
    {
        if (!anim.GetBool("Head") && !anim.GetBool("Eyes") && !anim.GetBool("Clothes") && !anim.GetBool("Skin"))
        {
            anim.SetBool("Idle", true);
        }
    }
}
