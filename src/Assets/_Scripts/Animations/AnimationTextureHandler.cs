/*
 * Sets the main texture of mesh's renderer material to the Textures entry at an index, which
 * animation events pass through intParameter.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationTextureHandler : MonoBehaviour
{
    public List<Texture2D> Textures;
    public GameObject mesh;

    private void Start()
    {
    }

    public void ChangeTexture(int id)
    {
        this.mesh.GetComponent<Renderer>().material.mainTexture = this.Textures[id];
    }

    public void ChangeTexture(AnimationEvent evt)
    {
        this.ChangeTexture(evt.intParameter);
    }
}
