// Stand-in for Cartoon FX's CFX_AutoDestructShuriken: destroys (or deactivates) its object once its particle
// system has finished (a stand-in particle system has no particles: it is alive while it plays).
using System.Collections;
using UnityEngine;

public class CFX_AutoDestructShuriken : MonoBehaviour
{
    public bool OnlyDeactivate;

    private void OnEnable() => StartCoroutine(CheckIfAlive());

    private IEnumerator CheckIfAlive()
    {
        var ps = GetComponent<ParticleSystem>();
        while (ps && ps.isPlaying) yield return new WaitForSeconds(0.5f);
        if (OnlyDeactivate) gameObject.SetActive(false); else Destroy(gameObject);
    }
}
