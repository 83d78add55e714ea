/*
 * Switches between meshes: ChangeMesh deactivates every entry in Meshes, then activates the one at
 * the given index, leaving only it visible. Animation events supply the index through
 * intParameter.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationMeshHandler : MonoBehaviour
{
    public List<GameObject> Meshes;

    private void Start()
    {
    }

    public void ChangeMesh(int id)
    {
        using (List<GameObject>.Enumerator enumerator = this.Meshes.GetEnumerator())
        {
            while (enumerator.MoveNext())
                enumerator.Current.SetActive(false);
        }
        this.Meshes[id].SetActive(true);
    }

    public void ChangeMesh(AnimationEvent evt)
    {
        this.ChangeMesh(evt.intParameter);
    }
}
