/*
 * Wraps a character's Animator. It gives the Animator its own copy of the controller at Start,
 * records root-motion deltas, applies queued clip overrides one per frame, and runs a blink loop
 * when the controller has more than two layers. Callers register named actions with AddListener
 * and trigger them through SpecialEvent. The sound and particle methods load assets from Resources
 * by name, or take them directly, and spawn them near the character. PlayAnimationClip only
 * enqueues an override, and GetLastAnimData returns the override most recently applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterAnimator : MonoBehaviour
{
    public Animator animator;
   
    protected Vector3 deltaPos;
    protected Quaternion deltaRot;
    protected Dictionary<string, Action> eventListeners;

    private Queue<AnimatorExtensions.AnimOverrideData> animOverrideQueue = new Queue<AnimatorExtensions.AnimOverrideData>();

    public Vector3 animationDeltaPosition { get { return deltaPos; } }
    public Quaternion animationDeltaRotation { get { return deltaRot; } }

    public Transform particleSpawnPoint;

    private AnimatorExtensions.AnimOverrideData lastProcessedAnim;

    private float eyeHorizontal = 0;
    #region Unity_Methods
    void Awake()
    {
        animator = GetComponent<Animator>();
        // Without an Animator, neither helper component is added.
        if (animator == null)
        {
            Debug.LogError("No animator attached to this costume");
            return;
        }
        else
            gameObject.AddComponent<NpcSplashScreen>();
        gameObject.AddComponent<AnimationSoundHandler>();
    }

    // Use this for initialization
    void Start()
    {
        // Playing from a copy keeps runtime changes off the shared controller asset.
        RuntimeAnimatorController newController = Instantiate<RuntimeAnimatorController>(animator.runtimeAnimatorController);
        animator.runtimeAnimatorController = newController;

        // Blinking plays on layer 2, so the controller needs at least three layers.
        if (animator.layerCount > 2)
        {
            StartCoroutine(RandomBlinkCoroutine());
        }
    }
    
    void Update()
    {
        ManageOverrideQueue();
    }

    /// <summary>
    /// Only one override is taken per frame. For example, three PlayAnimationClip calls in one
    /// frame are applied over the next three Updates.
    /// </summary>
    void ManageOverrideQueue()
    {
        if (animOverrideQueue.Count < 1)
            return;

        lastProcessedAnim = animOverrideQueue.Dequeue();
        animator.SwitchAndPlayOverrideAnimation(lastProcessedAnim);
    }

    public void AddListener(string key, Action action)
    {
        if (eventListeners == null)
        {
            eventListeners = new Dictionary<string, Action>();
        }

        // The indexer replaces any action already stored under the key, so each key holds only one
        // action.
        eventListeners[key] = action;
    }

    public void ClearListeners()
    {
        eventListeners = null;
    }

    /// <summary>
    /// Defining OnAnimatorMove means Unity no longer applies root motion itself. The deltas are
    /// only stored here for other code to read.
    /// </summary>
    void OnAnimatorMove()
    {
        deltaPos = animator.deltaPosition;
        deltaRot = animator.deltaRotation;
    }
    #endregion

    public void SpecialEvent(string eventName)
    {
        if (eventListeners == null)
            return;

        Action action;
        if (eventListeners.TryGetValue(eventName, out action))
        {
            if(action != null)
                action();
        }
    }
    public void SoundEvent(string soundName)
    {
        AudioClip obj = Resources.Load("Sounds/" + soundName) as AudioClip;

        if (obj == null)
            return;

        // The sound plays three quarters of the way from the character to the main camera. For
        // example, with the character at x=0 and the camera at x=8, it plays at x=6.
        AudioSource.PlayClipAtPoint(obj, (transform.position + (Camera.main.transform.position*3))/4);
    }
    public void SoundEvent(UnityEngine.Object audioClip )
    {
        AudioClip clip = audioClip as AudioClip;

        if (clip == null)
            return;

        AudioSource.PlayClipAtPoint(clip, transform.position + Vector3.up);
    }

    public void ParticleEvent(string particleName)
    {
        GameObject obj = Resources.Load("Prefabs/Particles/" + particleName) as GameObject;

        if (obj == null)
            return;

        // The layer is set on the loaded prefab before instantiating, so the spawned copy takes
        // the character's layer.
        obj.layer = this.gameObject.layer;
        
        if(particleSpawnPoint != null)
        {
            // The spawn point is preferred; otherwise the particle appears one unit above the
            // character, always with the prefab's own rotation.
            Instantiate(obj, particleSpawnPoint.position, obj.transform.rotation);
            return;
        }

        Instantiate(obj, transform.position + Vector3.up, obj.transform.rotation);
    }
    public void ParticleObjectEvent(UnityEngine.Object particle)
    {
        if (particle == null)
            return;
        
        // Unlike ParticleEvent, this uses the character's rotation. The cast throws if the object
        // is not a GameObject.
        var psObj = (GameObject)Instantiate(particle, transform.position + Vector3.up, transform.rotation);
        psObj.layer = this.gameObject.layer;
    }

    public void PlayAnimationClip(AnimationClip newClip, string originalClipName, string stateName, float blendTime, int layer = 0)
    {
        animOverrideQueue.Enqueue(new AnimatorExtensions.AnimOverrideData(newClip, originalClipName, stateName, blendTime, layer));
    }

    #region BLINK_COROUTINE
    /// <summary>
    /// Restarts the Blink state on layer 2 after a random pause of 0.2 to 3 seconds, for as long as
    /// the coroutine runs.
    /// </summary>
    IEnumerator RandomBlinkCoroutine()
    {
        if (!animator || animator == null)
        {
            yield return null;
        }

        while (true) {
            animator.Play("Blink", 2);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 3f));
        }
    }

    public void SetBlinkWeight(bool isBlinking)
    {
        if (isBlinking)
            animator.SetLayerWeight(2, 1f);
        else
            animator.SetLayerWeight(2, 0f);
    }
    #endregion
    #region EYE_TWITCH_COROUTINE

    /// <summary>
    /// Moves _Eye_Side on the first two materials to a new offset between -0.1 and 0.1, then pauses
    /// 1 to 3 seconds. Since i grows by ten times deltaTime, the glide takes about 0.1 seconds,
    /// roughly 6 to 7 frames at 60 fps.
    /// </summary>
    IEnumerator RandomEyeSideCoroutine()
    {
        float prevLoc = 0f;
        float i = 0;

        prevLoc = eyeHorizontal;
        eyeHorizontal = UnityEngine.Random.Range(-0.1f, 0.1f);

        while (i <= 1)
        {
            for (int j = 0; j <= 1; j++)
            {
                GetComponent<Renderer>().materials[j].SetFloat("_Eye_Side", Mathf.Lerp(prevLoc, eyeHorizontal, i));
            }
            i += Time.deltaTime * 10;
            yield return null;
        }
        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
    }
    #endregion

    public AnimatorExtensions.AnimOverrideData GetLastAnimData()
    {
        return lastProcessedAnim;
    }
}
