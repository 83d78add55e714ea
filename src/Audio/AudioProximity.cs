/*
 * Queues one sound group for loading at start, then plays it once on this object's transform each
 * time a collider tagged Player enters the trigger. The name of every entering collider is written
 * to the log.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class AudioProximity : InSceneAudio
{
    public float gizmosInnerRadius = 1;
    public float gizmosOuterRadius = 10;

    [SerializeField]
    private string audioName;

    private void Start()
    {
        AudioService.Instance.SFX.AddListToSoundEffectsPool(GetSoundGroupNames(), Requests.RequestType.SoundEffectBundleDefault);
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log(other.name);
        // Only the entering collider's own tag is checked, not the tag of its root.
        if (other.tag == "Player")
        {
            PlayClip();
        }
    }

    public override List<string> GetSoundGroupNames()
    {
        return new List<string> { audioName };
    }

    public void PlayClip()
    {
        AudioService.Instance.SFX.PlaySound(audioName,this.transform);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Vector3 p = this.transform.position;
        Gizmos.DrawWireSphere(p, gizmosInnerRadius);
        Gizmos.DrawWireSphere(p, gizmosOuterRadius);
    }
}
