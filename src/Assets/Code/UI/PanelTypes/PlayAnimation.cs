/*
 * Plays the referenced Animation's default clip once on Awake, if one is assigned.
 */
using UnityEngine;

public class PlayAnimation : MonoBehaviour
{

    [SerializeField]
    Animation anim;

    void Awake()
    {
        if (anim)
        {
            anim.Play();
        }
    }
}
