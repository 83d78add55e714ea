/*
 * Plays a sound on the target transform, or on this object if no target is set, whenever a
 * collider whose GameObject name equals a configured key enters the trigger. All sounds are queued
 * for loading in Start.
 */
using UnityEngine;

public class CollisionTriggeredAudioController : MonoBehaviour
{
    [System.Serializable]
    public class ColliderSoundKey
    {
        public string colliderKey;
        public string soundKey;
        [Range(0,1)]
        public float volume = 1;
    }

    [SerializeField]
    private ColliderSoundKey[] colliderSounds;

    [SerializeField]
    private Transform targetTransform;


    void Start()
    {
        // Preload the sounds
        for (int i = 0; i < colliderSounds.Length; i++)
        {
            AudioService.Instance.SFX.AddToSoundEffectsPool(colliderSounds[i].soundKey, Requests.RequestType.SoundEffectBundleDefault);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        string otherGameObjectName = other.gameObject.name;
        if (otherGameObjectName == null)
            return;

        if (colliderSounds == null || colliderSounds.Length == 0)
            return;

        // Find a matching key for the entering collider
        for (int i = 0; i < colliderSounds.Length; i++)
        {
            // Matching is exact and case-sensitive, and each matching entry plays, so duplicate
            // keys play several sounds at once.
            if (colliderSounds[i].colliderKey == otherGameObjectName)
            {
                AudioService.Instance.SFX.PlaySound(colliderSounds[i].soundKey,targetTransform == null ? this.transform : targetTransform, colliderSounds[i].volume);
            }
        }
    }
}
