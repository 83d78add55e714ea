/*
 * Plays back the visual side of one combat move for a set of combatants. The constructor gathers
 * every timed visual event from the move into a table that records whether each has fired.
 * GetReadyCoroutine fetches the asset bundles those events and the avatar animation refer to, in
 * batches, and installs the attack clip. Play then runs a per-frame loop: it turns the acting
 * combatant toward its target, applies curve-driven movement, jumping and shadow changes, and
 * fires every event whose time has come, until the playback clock passes the resolution's end
 * time. Events start sounds, particle effects, equipment toggles, camera shakes, footsteps or hit
 * notifications at bind points, taken from the combatants that were alive when playback began.
 * Effect coroutines poll the shared ended flag to know when to clean up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bundles;
using Requests;
using Sfs2X.Core;

namespace Battle
{
    /// <summary>
    /// Holds the state of one playback; its waiting and per-frame work are iterator methods that
    /// run as coroutines on the acting combatant, which provides StartCoroutine.
    /// </summary>
    public class VisualResolutionPlayer
    {
        /// <summary>
        /// When set, impact events call the target's debug damage method instead of raising the
        /// move's hit and status effect events.
        /// </summary>
        public bool testMode;

        private MoveCombatants combatants;
        /// <summary>
        /// Snapshot of each combatant's alive flag, taken when Play starts; GetPoints only yields
        /// bind points for combatants recorded here as alive, so deaths during the move do not
        /// remove their points.
        /// </summary>
        private Dictionary<CombatantViewController, bool> combatantAliveStates = new Dictionary<CombatantViewController, bool>();
        private MoveRecord move;
        private int currentHitNum;
        /// <summary>
        /// Maps every visual event to whether it has already fired, so each fires at most once per
        /// playback.
        /// </summary>
        private Dictionary<IVisualEvent, bool> eventsDictionary = new Dictionary<IVisualEvent, bool>();
        /// <summary>
        /// Holds the same events as the dictionary keys; loops enumerate this list so that the
        /// dictionary can be written during iteration.
        /// </summary>
        private List<IVisualEvent> eventsBuffer = new List<IVisualEvent>();
        /// <summary>
        /// Set by OnAbortLoading; it only cuts short the download wait loops, and readiness and
        /// playback still follow.
        /// </summary>
        private bool aborted;
        private bool ready;
        private bool ended;
        /// <summary>
        /// Playback clock in seconds since the loop began, advanced by Time.deltaTime after each
        /// frame's work.
        /// </summary>
        private float currentTime;
        private float endTime;
        private VisualResolution visuals; 
        /// <summary>
        /// Origin for the Move step and the base height for the shadow; set when Play starts and
        /// again at the end of MoveToPositionOnBattleField.
        /// </summary>
        private Vector3 moveStartPosition;

        /// <summary>
        /// Vector3.zero marks these as not yet captured; UpdateShadows fills them on first use and
        /// ResetShadows clears them again.
        /// </summary>
        private Vector3 centreStartPosition = Vector3.zero;
        private Vector3 shadowStartSize = Vector3.zero;
        private Vector3 shadowStartRotation = Vector3.zero;
        /// <summary>
        /// Taken from Renderer.material, which in Unity gives this renderer its own material
        /// instance, so intensity changes do not touch other objects sharing the asset.
        /// </summary>
        private Material shadowMaterial;

        public bool Ready
        {
            // True once GetReadyCoroutine has finished, including when it gave up waiting or was
            // aborted.
            get { return this.ready; }
        }

        public bool Ended
        {
            // True once the playback clock has passed the end time; long-running effect coroutines
            // poll this to clean up.
            get { return this.ended; }
        }

        /// <summary>
        /// Creates a battle playback that plays a visual resolution
        /// </summary>
        /// <param name="move">The move whose visuals are played</param>
        public VisualResolutionPlayer(MoveCombatants combatants, MoveRecord move, bool testMode = false)
        {
            this.testMode = testMode;
            this.combatants = combatants;
            this.move = move;

            // Defaults
            this.currentHitNum = 0;
            this.aborted = false;

            // Assign visuals
            if (move != null)
            {
                // Only reached with a non-null move; otherwise the visuals stay unset, endTime
                // stays zero and the event tables stay empty.
                this.visuals = move.Visuals;
                this.endTime = move.Visuals.endTime;

                // Populate our state dictionaries
                foreach (IVisualEvent impactEvent in this.visuals.impactPoints) this.eventsDictionary.Add(impactEvent, false);
                // Events from all six lists share one table; Dictionary.Add throws
                // ArgumentException if the same event object appears more than once across them.
                foreach (IVisualEvent effectEvent in this.visuals.effectEvents) this.eventsDictionary.Add(effectEvent, false);
                foreach (IVisualEvent soundEvent in this.visuals.soundEvents) this.eventsDictionary.Add(soundEvent, false);
                foreach (IVisualEvent objectEvent in this.visuals.objectEvents) this.eventsDictionary.Add(objectEvent, false);
                foreach (IVisualEvent cameraShakeEvent in this.visuals.cameraShakeEvents) this.eventsDictionary.Add(cameraShakeEvent, false);
                foreach (IVisualEvent footstepEvent in this.visuals.footStepEvents) this.eventsDictionary.Add(footstepEvent, false);
            }
            // Replaces the empty list from the field initializer with the collected keys; the
            // order of this list is the firing order for events due in the same frame.
            this.eventsBuffer = new List<IVisualEvent>(this.eventsDictionary.Keys);
        }

        /// <summary>
        /// Collects every bundle the playback needs, requests them in groups of 25 and waits for
        /// each group in turn, then installs the attack clip and sets ready. A single startTime
        /// bounds the whole wait, so once maxTimeToWaitForDownload is exceeded each remaining group
        /// is waited on for only one frame. An abort skips the waiting but still leads to ready
        /// being set.
        /// </summary>
        public IEnumerator GetReadyCoroutine(float maxTimeToWaitForDownload = 30f)
        {
            float startTime = Time.time;

            // Build list of all bundles we need to download
            List<BundleKey> bundlesToDownload = new List<BundleKey>();

            // Avatar animation
            if (this.visuals.resolutionType == VisualResolution.ResolutionType.Avatar)
            {
                // Avatar resolutions need their animation clip bundle; NPC resolutions take their
                // clips from the model's clip mapper in AssignAnimationClip.
                bundlesToDownload.Add(this.visuals.avatarAnimationKey);
            }

            // GameObjects for particle events
            foreach (IVisualEvent visualEvent in this.eventsBuffer)
            {
                // Events with a null or empty reference list add nothing; the same key referenced
                // by several events is not merged and is requested once per occurrence.
                if (visualEvent.ReferencedBundles != null && visualEvent.ReferencedBundles.Count > 0)
                {
                    foreach (BundleKey eventBundleKey in visualEvent.ReferencedBundles)
                    {
                        bundlesToDownload.Add(eventBundleKey);
                    }
                }
            }

            // Split them up in groups of 25 entries
            List<List<BundleKey>> splitBundles = new List<List<BundleKey>>();
            // Example: 60 keys give ranges starting at 0, 25 and 50, with counts 25, 25 and 10.
            for (int i = 0; i < bundlesToDownload.Count; i += 25)
            {
                // GetRange returns a new list, so removing keys from a group later leaves
                // bundlesToDownload unchanged.
                splitBundles.Add(bundlesToDownload.GetRange(i, Mathf.Min(25, bundlesToDownload.Count - i)));
            }

            // Resolve them in the parts to which they were divided
            foreach (List<BundleKey> partToDownload in splitBundles)
            {
                // Avoid any that are currently downloaded or downloading, or nonexistant
                List<BundleKey> dontNeedToDownload = new List<BundleKey>();
                foreach (BundleKey bundleKey in partToDownload)
                {
                    // Null keys, and keys whose string form equals the literal compared here, are
                    // dropped without any request.
                    if (bundleKey != null && bundleKey.ToString() != "???-")
                    {
                        if (bundleKey.Type == BundleType.AudioGroup)
                        {
                            // Audio groups go through the sound effects pool rather than the
                            // bundle manager.
                            AudioService.Instance.SFX.AddToSoundEffectsPool(bundleKey.InnerKey, RequestType.BattleEffectBundle);

                            // We need to wait a frame for the audio to be added to the pool. Since we know after the a frame of being added, 
                            // either the clip exists in the pool or is in the process of being loaded
                            yield return null;

                            // After the one-frame wait, a pooled key counts as handled. A key that
                            // is neither pooled nor loading is dropped with an error, and a key
                            // still loading stays in the group to be waited for. Each audio key
                            // costs one frame here, one after another.
                            if (AudioService.Instance.SFX.ExistsInSoundEffectsPool(bundleKey.InnerKey)) // success !
                            {
                                dontNeedToDownload.Add(bundleKey);
                            }
                            else if (!AudioService.Instance.SFX.IsInProcessOfBeingLoaded(bundleKey.InnerKey))
                            {
                                Debug.LogError("[BATTLE.VISUALS] Can't download audio bundle \"" + bundleKey + "\", skipping");
                                dontNeedToDownload.Add(bundleKey); // don't need to wait for it
                            }
                        }
                        else
                        {
                            // Other bundle types are requested and kept only if the manager then
                            // reports them downloaded or downloading.
                            BundleManager.Instance.StartDownload(bundleKey, RequestType.BattleEffectBundle);
                            if (!BundleManager.Instance.IsAssetDownloadedOrDownloading(bundleKey))
                            {
                                Debug.LogError("[BATTLE.VISUALS] Can't download bundle \"" + bundleKey + "\", skipping");
                                dontNeedToDownload.Add(bundleKey); // don't need to wait for it
                            }
                        }
                    }
                    else
                    {
                        // Null and excluded keys are listed too, so they are removed before the
                        // wait loop reads their Type.
                        dontNeedToDownload.Add(bundleKey);
                    }
                }

                // Remove the ones that we don't need to download from our iteration
                foreach (BundleKey dontDownload in dontNeedToDownload)
                {
                    partToDownload.Remove(dontDownload);
                }

                // Wait for all of this part of our downloads to finish
                bool allDownloaded = false;
                // After each frame, checks whether every remaining key is available; the first
                // missing key ends that frame's check.
                while (!allDownloaded && !this.aborted)
                {
                    yield return null;
                    allDownloaded = true;
                    foreach (BundleKey bundleKey in partToDownload)
                    {
                        // Audio keys count as done only once they are in the pool.
                        if (bundleKey.Type == BundleType.AudioGroup)
                        {
                            if (AudioService.Instance.SFX.ExistsInSoundEffectsPool(bundleKey.InnerKey))
                            {
                                continue;
                            }
                            allDownloaded = false;
                            break;
                        }
                        else
                        {
                            // Particle effect bundles are not waited for; any other non-audio key
                            // must be fully downloaded, not merely downloading.
                            if (bundleKey.Type != BundleType.ParticleEffect && !BundleManager.Instance.IsAssetDownloaded(bundleKey))
                            {
                                allDownloaded = false;
                                break;
                            }
                        }
                    }
                    // Leaves only this group's loop; the following groups still run, each for a
                    // single frame, because the elapsed time stays over the limit.
                    if (Time.time - startTime > maxTimeToWaitForDownload)
                    {
                        Debug.LogWarning("[BATTLE.VISUALS] Giving up on downloading effects, reached max time to wait of " + maxTimeToWaitForDownload + "s!");
                        break;
                    }
                }
            }

            // Get animation clips ready
            AssignAnimationClip();

            yield return new WaitForEndOfFrame();

            // We're ready!
            this.ready = true;

            // The elapsed time covers the whole preparation, including any time-out.
            Debug.Log("[BATTLE.VISUALS] Took " + (Time.time - startTime) + "s to get ready");
        }

        /// <summary>
        /// Installs the clip that the animator's Attack state plays. Avatar resolutions use the
        /// downloaded clip asset and return without change if the animator, key, download, asset or
        /// override controller is missing. NPC resolutions pick from the model's clip mapper.
        /// </summary>
        private void AssignAnimationClip()
        {
            if (this.combatants.Self.Avatar == null || this.combatants.Self.Avatar.characterAnim == null)
            {
                return;
            }

            if (this.visuals.resolutionType == VisualResolution.ResolutionType.Avatar)
            {
                if (this.combatants.Self.Avatar.characterAnim.animator == null)
                {
                    return;
                }

                if (this.visuals.avatarAnimationKey == null)
                {
                    return;
                }

                if (!BundleManager.Instance.IsAssetDownloaded(this.visuals.avatarAnimationKey))
                {
                    return;
                }

                AnimationClip animClip = null;
                // Reached only after IsAssetDownloaded has confirmed the key, so the asset is read
                // from an already loaded bundle.
                AnimationClipAsset animClipAsset = BundleManager.Instance.GetSingleAsset<AnimationClipAsset>(this.visuals.avatarAnimationKey);
                if (animClipAsset == null || animClipAsset.animationClip == null)
                {
                    return;
                }
                animClip = animClipAsset.animationClip;

                // In Unity a state's clip can only be replaced through an
                // AnimatorOverrideController, so any other controller type leaves the animation
                // unchanged.
                if (this.combatants.Self.Avatar.characterAnim.animator.runtimeAnimatorController as AnimatorOverrideController == null)
                {
                    return;
                }
                this.combatants.Self.Avatar.characterAnim.animator.SwitchOverrideAnimation(animClip, "Attack");
            }
            else if (this.visuals.resolutionType == VisualResolution.ResolutionType.NPC)
            {
                // Get the avatar's clip mapper
                NPCBattleClipMapper clipMapper = this.combatants.Self.Avatar.GetComponentInChildren<NPCBattleClipMapper>();
                // Nothing is installed when the model has no clip mapper or the mapper lists no
                // attack clips.
                if (clipMapper != null && clipMapper.attackAnimationClips.Count > 0)
                {
                    AnimationClip animClip;
                    // An out-of-range index falls back to the first clip; for example, index 3
                    // with two mapped clips plays clip 0.
                    if (this.visuals.npcAnimationIndex < clipMapper.attackAnimationClips.Count)
                    {
                        animClip = clipMapper.attackAnimationClips[this.visuals.npcAnimationIndex];
                    }
                    else
                    {
                        animClip = clipMapper.attackAnimationClips[0];
                    }
                    this.combatants.Self.Avatar.characterAnim.animator.SwitchOverrideAnimation(animClip, "Attack");
                }
            }
        }

        /// <summary>
        /// Returns a coroutine for playing the resolution
        /// </summary>
        /// <param name="maxTimeToWaitForDownload">Maximum time to wait for assets if not ready yet</param>
        public IEnumerator Play(float maxTimeToWaitForDownload = 30.0f)
        {
            // If preparation has not completed, it is run here to completion on the acting
            // combatant before anything plays.
            if (!this.ready)
            {
                Debug.Log("Resolution was not ready to play. Will play when it is ready.");
                yield return this.combatants.Self.StartCoroutine(this.GetReadyCoroutine(maxTimeToWaitForDownload));
            }

            // The alive snapshot must exist before the first event fires, because GetPoints
            // filters bind points by it.
            CreateCombatantsAliveStatesDic();
            FaceTarget();
            // Captured after turning to face the target, as the origin for Move and the height
            // reference for the shadow.
            moveStartPosition = combatants.Self.Avatar.transform.position;

            if (combatants.Self.Avatar != null && combatants.Self.Avatar.characterAnim != null)
            {
                // default to attack anim, the visual resolutions can change this if required
                if (visuals.resolutionType == VisualResolution.ResolutionType.Avatar)
                {
                    // A zero-length crossfade switches to the Attack state at once; resolutions of
                    // any other type leave the animator unchanged here.
                    combatants.Self.Avatar.characterAnim.animator.CrossFade("Attack", 0.0f);
                }
                else if (visuals.resolutionType == VisualResolution.ResolutionType.NPC)
                {
                    combatants.Self.Avatar.characterAnim.animator.CrossFade("Attack", 0.0f);
                }
            }

            // Orientation and position are updated before events fire, so effects spawned this
            // frame start at the updated bind points.
            while (!this.Ended)
            {
                FaceTarget();
                Move();
                Jump();
                UpdateShadows();

                // Events are compared against currentTime before it advances, so an event with
                // Time 0 fires on the first frame.
                IterateThroughEvents();

                // Done with anims
                if (currentTime > endTime)
                {
                    // We have finished playing, we return
                    ResetShadows();
                    // With endTime 1.0 and 0.5 s frames, the checks at 0, 0.5 and 1.0 do not end
                    // playback and the check at 1.5 does; that frame still advances the clock and
                    // yields once more before the loop exits.
                    ended = true;
                }

                // Iterate time forward
                currentTime += Time.deltaTime;

                yield return null;
            }
        }

        /// <summary>
        /// Combatants not in All never get an entry, so GetPoints gives them no bind points.
        /// </summary>
        private void CreateCombatantsAliveStatesDic()
        {
            foreach (CombatantViewController combatant in combatants.All)
            {
                combatantAliveStates[combatant] = combatant.IsAlive;
            }
        }

        /// <summary>
        /// Moves the avatar to a point 5 units from the target, on the line toward Self, with the
        /// Speed parameter at 1. Example: Self at (10,0,0) and Other at the origin give direction
        /// (1,0,0) and destination (5,0,0).
        /// </summary>
        private IEnumerator MoveCloseEnoughToHit()
        {
            combatants.Self.Avatar.characterAnim.animator.SetFloat("Speed", 1);
            float hitRange = 5.0f;
            Vector3 distanceVector = combatants.Self.transform.position - combatants.Other.transform.position;
            distanceVector.Normalize();

            Vector3 otherAttackPosition = combatants.Other.transform.position + (hitRange * distanceVector);
            yield return combatants.Self.StartCoroutine(MoveToPositionOnBattleField(otherAttackPosition, 5.0f));
        }

        /// <summary>
        /// Sends the avatar toward the controller transform's position with Speed set to -1;
        /// MoveToPositionOnBattleField resets Speed to 0 on arrival.
        /// </summary>
        private IEnumerator MoveBackToStart()
        {
            combatants.Self.Avatar.characterAnim.animator.SetFloat("Speed", -1);
            Vector3 startingPosition = combatants.Self.transform.position;
            yield return combatants.Self.StartCoroutine(MoveToPositionOnBattleField(startingPosition, 5.0f));
        }

        /// <summary>
        /// Moves the avatar in a straight line at the given speed, taking distance / speed seconds;
        /// for example, 10 units at speed 5 take 2 seconds. It then snaps exactly onto the end
        /// point, sets Speed to 0 and makes the end point the new moveStartPosition for Move and
        /// the shadow. A zero distance skips the loop.
        /// </summary>
        private IEnumerator MoveToPositionOnBattleField(Vector3 endPosition, float speed)
        {
            Vector3 startPosition = combatants.Self.Avatar.transform.position;
            float time = Vector3.Distance(startPosition, endPosition) / speed;

            float t = 0.0f;
            while (t < time)
            {
                float val = t / time;
                combatants.Self.Avatar.transform.position = Vector3.Lerp(startPosition, endPosition, val);
                t += Time.deltaTime;
                yield return null;
            }

            combatants.Self.Avatar.transform.position = endPosition;
            combatants.Self.Avatar.characterAnim.animator.SetFloat("Speed", 0);
            moveStartPosition = combatants.Self.Avatar.transform.position;
        }

        /// <summary>
        /// Skipped when there is no target; otherwise the avatar's forward axis is pointed at the
        /// target avatar.
        /// </summary>
        private void FaceTarget()
        {
            if (combatants.Other == null)
            {
                return;
            }
            combatants.Self.Avatar.transform.LookAt(combatants.Other.Avatar.transform);
        }

        /// <summary>
        /// Scales and places the acting avatar's shadow by how far its Centre bind point has risen
        /// above its captured height. The rise is clamped to 0..0.8. A rise of 0.3 scales the
        /// shadow by 1.3 and sets intensity to max(0.5, 1.5 - 0.9) = 0.6, and any rise of about
        /// 0.33 or more reaches the 0.5 floor.
        /// </summary>
        private void UpdateShadows()
        {
            if (combatants.Self != null && combatants.Self.Avatar.bindPoints.Shadow != null && combatants.Self.Avatar.bindPoints.Centre != null)
            {
                if (shadowStartSize == Vector3.zero)
                {
                    shadowStartSize = combatants.Self.Avatar.bindPoints.Shadow.localScale;
                }
                if (centreStartPosition == Vector3.zero)
                {
                    centreStartPosition = combatants.Self.Avatar.bindPoints.Centre.position;
                }
                if (shadowMaterial == null)
                {
                    shadowMaterial = combatants.Self.Avatar.bindPoints.Shadow.GetComponent<Renderer>().material;
                }
                Vector3 centrePos = combatants.Self.Avatar.bindPoints.Centre.position;
                float ratio = 1.0f;

                // Here we set the scale and position of the shadow, at a rate of 1:1 Units to Percentage
                ratio = Mathf.Clamp(((centrePos.y - centreStartPosition.y) * 1), 0, 0.8f);
                combatants.Self.Avatar.bindPoints.Shadow.localScale = shadowStartSize * (1 + ratio);
                // The shadow follows the centre horizontally but stays 0.01 above the move's start
                // height, so jumps do not lift it.
                combatants.Self.Avatar.bindPoints.Shadow.position = new Vector3(centrePos.x, moveStartPosition.y + 0.01f, centrePos.z);
                // Looking at a point directly below turns the shadow to face straight down, with
                // world forward as the up hint.
                combatants.Self.Avatar.bindPoints.Shadow.LookAt(combatants.Self.Avatar.bindPoints.Shadow.position - Vector3.up, Vector3.forward);

                // Make our shadow fade away, a shader property (so we need to have the "Battle" one) so we can edit it on shadows 
                // to be faded using other materials
                if (shadowMaterial)
                {
                    shadowMaterial.SetFloat("_Intensity", Mathf.Max(0.5f, 1.5f - (ratio * 3)));
                }
            }
        }

        /// <summary>
        /// Restores the captured scale and clears the captured values, so the next playback
        /// captures them fresh; shadow position and material intensity are left as they are.
        /// </summary>
        private void ResetShadows()
        {
            if (combatants.Self != null && combatants.Self.Avatar.bindPoints.Shadow != null && combatants.Self.Avatar.bindPoints.Centre != null)
            {
                combatants.Self.Avatar.bindPoints.Shadow.localScale = shadowStartSize;
                centreStartPosition = Vector3.zero;
                shadowStartSize = Vector3.zero;
                shadowMaterial = null;
            }
        }

        /// <summary>
        /// Fires each unfired event whose Time has been reached and marks it fired; after a long
        /// frame, several due events all fire in that same frame.
        /// </summary>
        private void IterateThroughEvents()
        {
            // Trigger events
            foreach (IVisualEvent visualEvent in eventsBuffer)
            {
                if (eventsDictionary[visualEvent] == false && currentTime >= visualEvent.Time)
                {
                    eventsDictionary[visualEvent] = true;
                    DoEvent(visualEvent);
                }
            }
        }

        /// <summary>
        /// Moves the avatar horizontally from moveStartPosition toward the target's position by
        /// movementCurve at the normalized playback time, leaving height to Jump. Mathf.Lerp clamps
        /// the curve value to 0..1, and a value of 0.5 places the avatar halfway in x and z.
        /// </summary>
        private void Move()
        {
            if (visuals.move)
            {
                if (combatants.Self != null && combatants.Other != null)
                {
                    float t = visuals.movementCurve.Evaluate(currentTime / endTime);
                    combatants.Self.Avatar.transform.SetXPos(Mathf.Lerp(moveStartPosition.x, combatants.Other.transform.position.x, t));
                    combatants.Self.Avatar.transform.SetZPos(Mathf.Lerp(moveStartPosition.z, combatants.Other.transform.position.z, t));
                }
            }
        }

        /// <summary>
        /// Sets the avatar's height to the controller transform's height plus jumpHeight scaled by
        /// jumpingCurve; with a curve value of 0.5 and jumpHeight 2 it rises by 1, and Mathf.Lerp
        /// clamps the curve value to 0..1.
        /// </summary>
        private void Jump()
        {
            if (visuals.jump)
            {
                if (combatants.Self != null)
                {
                    float t = visuals.jumpingCurve.Evaluate(currentTime / endTime);
                    combatants.Self.Avatar.transform.SetYPos(Mathf.Lerp(combatants.Self.transform.position.y, visuals.jumpHeight + combatants.Self.transform.position.y, t));
                }
            }
        }

        /// <summary>
        /// Aborts our loading process so the IENumerator stops waiting
        /// </summary>
        public void OnAbortLoading(BaseEvent evt)
        {
            // Only the download waits react to this; a running Play loop carries on.
            this.aborted = true;
        }

        /// <summary>
        /// Dispatches by runtime type. Sound and effect handlers run as coroutines on the acting
        /// combatant so they can span frames; the other handlers complete immediately.
        /// </summary>
        private void DoEvent(IVisualEvent vEvent)
        {
            if (vEvent is ImpactEvent)
            {
                if (testMode)
                {
                    combatants.Other.DEBUG_ApplyDamage();
                }
                else
                {
                    // Post-increment: the first impact passes 0, the second 1, and so on; test
                    // mode does not advance the counter.
                    DoImpactEvent(this.currentHitNum++);
                }
            }
            else if (vEvent is SoundEvent)
            {
                combatants.Self.StartCoroutine(DoSoundEvent(vEvent as SoundEvent));
            }
            else if (vEvent is EffectEvent)
            {
                combatants.Self.StartCoroutine(DoSingleEffectEvent(vEvent as EffectEvent));
            }
            else if (vEvent is ObjectEvent)
            {
                DoObjectEvent(vEvent as ObjectEvent);
            }
            else if (vEvent is CameraShakeEvent)
            {
                DoCameraShakeEvent(vEvent as CameraShakeEvent);
            }
            else if (vEvent is FootstepEvent)
            {
                DoFootStepEvent(vEvent as FootstepEvent);
            }
        }

        /// <summary>
        /// Raises the move's hit event for this hit index on every combatant; status effects are
        /// applied only with the first impact, hit 0.
        /// </summary>
        private void DoImpactEvent(int hitNum)
        {
            // Trigger damage number text and healthbar UI updates
            foreach (CombatantViewController combatantVC in combatants.All)
            {
                move.TriggerHitEvent(combatantVC.Id, hitNum);

                // only one status effect add happens per move
                if (hitNum == 0)
                {
                    move.TriggerAllApplyStatusEffectEvents(combatantVC.Id);
                }
            }
        }

        /// <summary>
        /// Plays the sound at every resolved point; there can be none when all chosen combatants
        /// were dead at the start.
        /// </summary>
        private IEnumerator DoSoundEvent(SoundEvent soundEvent)
        {
            List<Transform> spawnPoints = GetPoints(soundEvent.spawnSoundPoint);

            foreach (Transform spawnPoint in spawnPoints)
            {
                AudioService.Instance.SFX.PlaySound(soundEvent.soundBundleKey.InnerKey, spawnPoint);
            }
            yield return 0;
        }

        /// <summary>
        /// Spawns the effect prefab from its bundle in one of three modes and keeps it alive for as
        /// long as that mode requires.
        /// </summary>
        private IEnumerator DoSingleEffectEvent(EffectEvent particleEvent)
        {
            MoveType moveType = particleEvent.moveType;

            switch (moveType)
            {
                case MoveType.MoveToEndPoint:
                    float timer = 0;
                    // One instance is created per spawn and end pair, so two spawn points and
                    // three end points give six moving instances. A null point or a missing asset
                    // ends the whole coroutine at that moment.
                    List<Transform> spawnPoints = GetPoints(particleEvent.spawnEffectPoint);
                    List<Transform> endPoints = GetPoints(particleEvent.endEffectPoint);
                    List<TransformLerper> particleLerpers = new List<TransformLerper>();

                    foreach (Transform spawn in spawnPoints)
                    {
                        if (spawn == null)
                        {
                            yield break;
                        }
                        foreach (Transform end in endPoints)
                        {
                            if (end == null)
                            {
                                yield break;
                            }
                            GameObject movingTransform = BundleManager.Instance.GetSingleAsset<GameObject>(particleEvent.particleBundleKey);
                            if (movingTransform == null)
                            {
                                yield break;
                            }
                            // The instance stays inactive while it is positioned and is activated
                            // only after its lerper exists.
                            movingTransform.SetActive(false);
                            movingTransform.transform.position = spawn.position;
                            movingTransform.transform.rotation = spawn.rotation;
                            particleLerpers.Add(new TransformLerper(movingTransform.transform, spawn, end));
                            movingTransform.SetActive(true);
                        }
                    }

                    // Here we lerp each particle
                    while (timer < particleEvent.moveTime)
                    {
                        // The timer advances before lerping, so the first fraction is already
                        // above zero; with moveTime 1 and 0.25 s frames the fractions are 0.25,
                        // 0.5, 0.75 and 1.0.
                        timer += Time.deltaTime;
                        foreach (TransformLerper lerper in particleLerpers)
                        {
                            lerper.Lerp(timer / particleEvent.moveTime, particleEvent, particleEvent.spawnEffectPoint.offset, particleEvent.endEffectPoint.offset);
                        }

                        yield return 0;
                    }

                    // Destroy movingTransforms
                    foreach (TransformLerper lerper in particleLerpers)
                    {
                        // Instances are destroyed as soon as the travel time is over, whether or
                        // not playback has ended; a moveTime of zero or less skips the loop and
                        // destroys them in the same frame.
                        lerper.DestroyMovingTransform();
                    }

                    break;
                // Each instance is placed at its point plus the spawn offset in the point's local
                // space, then detached so it stays where it was placed.
                case MoveType.StayInWorldSpace:
                    List<Transform> worldEffectPoints = this.GetPoints(particleEvent.spawnEffectPoint);
                    List<GameObject> worldParticles = new List<GameObject>();
                    foreach (Transform effectPoint in worldEffectPoints)
                    {
                        if (effectPoint == null)
                        {
                            continue;
                        }

                        GameObject worldParticle = BundleManager.Instance.GetSingleAsset<GameObject>(particleEvent.particleBundleKey);
                        if (worldParticle == null)
                        {
                            yield break;
                        }
                        worldParticles.Add(worldParticle);
                        worldParticle.SetActive(false);
                        worldParticle.transform.parent = effectPoint.transform;

                        // Reset local position and add offset
                        worldParticle.transform.localPosition = Vector3.zero;
                        worldParticle.transform.localRotation = Quaternion.identity;
                        worldParticle.transform.localPosition += particleEvent.spawnEffectPoint.offset;

                        // Set to no parent so it stays in World Space!
                        worldParticle.transform.parent = null;
                        worldParticle.SetActive(true);
                    }

                    // Waits for playback to end. With durationOverride the instances are destroyed
                    // earlier, once the clock passes the event time plus the duration; for
                    // example, Time 0.4 and duration 0.5 destroy them after 0.9 s. Destroyed
                    // objects test false, so the calls on later frames do nothing.
                    while (!this.ended)
                    {
                        if (particleEvent.durationOverride && this.currentTime > particleEvent.duration + particleEvent.Time)
                        {
                            foreach (GameObject worldParticle in worldParticles)
                            {
                                this.FindAndFinishParticles(worldParticle);
                            }
                        }
                        yield return 0;
                    }
                    foreach (GameObject worldParticle in worldParticles)
                    {
                        this.FindAndFinishParticles(worldParticle);
                    }

                    break;
                // Works like the world space case, but the instances stay parented to their point
                // and so move with it.
                case MoveType.FollowSpawnPoint:
                    List<Transform> followEffectPoints = this.GetPoints(particleEvent.spawnEffectPoint);
                    List<GameObject> followParticles = new List<GameObject>();
                    foreach (Transform effectPoint in followEffectPoints)
                    {
                        if (effectPoint == null)
                        {
                            continue;
                        }

                        GameObject worldParticle = BundleManager.Instance.GetSingleAsset<GameObject>(particleEvent.particleBundleKey);
                        if (worldParticle == null)
                        {
                            yield break;
                        }
                        followParticles.Add(worldParticle);
                        worldParticle.SetActive(false);
                        worldParticle.transform.parent = effectPoint.transform;

                        // Reset local position and add offset
                        worldParticle.transform.localPosition = Vector3.zero;
                        worldParticle.transform.localRotation = Quaternion.identity;
                        worldParticle.transform.localPosition += particleEvent.spawnEffectPoint.offset;

                        worldParticle.SetActive(true);
                    }

                    while (!this.ended)
                    {
                        if (particleEvent.durationOverride && this.currentTime > particleEvent.duration + particleEvent.Time)
                        {
                            foreach (GameObject worldParticle in followParticles)
                            {
                                this.FindAndFinishParticles(worldParticle);
                            }
                        }
                        yield return 0;
                    }
                    foreach (GameObject worldParticle in followParticles)
                    {
                        this.FindAndFinishParticles(worldParticle);
                    }

                    break;
            }
        }

        /// <summary>
        /// Applies the event's equipment values to an NPCEquipmentHolder on the animation object,
        /// and does nothing when there is none.
        /// </summary>
        private void DoObjectEvent(ObjectEvent objectEvent)
        {
            // For now we just have one type of this
            NPCEquipmentHolder equipmentHolder = this.combatants.Self.Avatar.characterAnim.GetComponent<NPCEquipmentHolder>();
            if (equipmentHolder != null)
            {
                equipmentHolder.SetActiveFromValues(objectEvent.equipmentValues);
            }
        }

        private void DoCameraShakeEvent(CameraShakeEvent cameraShakeEvent)
        {
            // A missing battle camera is logged and the shake is skipped.
            if (Singleton<BattleRoomLogic>.Instance.battleRoomCamera == null)
            {
                Debug.LogError("No Battle Room Camera found. Not shaking.");
                return;
            }
            Singleton<BattleRoomLogic>.Instance.battleRoomCamera.AddShake(
                new CameraShakeDetails(
                    cameraShakeEvent.shake,
                    cameraShakeEvent.shakeAmount,
                    cameraShakeEvent.decreaseFactor));
        }

        /// <summary>
        /// Plays one fixed footstep sound type and foot at each resolved point.
        /// </summary>
        private void DoFootStepEvent(FootstepEvent footstepEvent)
        {
            List<Transform> spawnPoints = this.GetPoints(footstepEvent.spawnSoundPoint);

            foreach (Transform transform in spawnPoints)
            {
                AudioService.Instance.SFX.PlayFootStepSound(transform, SoundEffectsManager.FootStepSoundType.blank, SoundEffectsManager.FootStepFoot.Left);
            }
        }

        /// <summary>
        /// Resolves an effect point to transforms: first the combatants named by its parent, then,
        /// for each of them marked alive in the snapshot, the bind point it names. World and
        /// unhandled parents yield an empty list. Entries can be null when a combatant lacks that
        /// bind point, and the effect handlers test for that.
        /// </summary>
        private List<Transform> GetPoints(EffectPoint effectPoint)
        {
            List<Transform> points = new List<Transform>();

            List<CombatantViewController> combatantsCopy = new List<CombatantViewController>();

            switch (effectPoint.parent)
            {
                case PointParent.Self: combatantsCopy = CopySelf(); break;
                case PointParent.SelfParty: combatantsCopy = CopySelfParty(); break;
                case PointParent.AllSelfPartyExceptSelf: combatantsCopy = CopyAllSelfPartyExceptSelf(); break;
                case PointParent.Other: combatantsCopy = CopyOther(); break;
                case PointParent.OtherParty: combatantsCopy = CopyOtherParty(); break;
                case PointParent.AllOtherPartyExceptOther: combatantsCopy = CopyAllOtherPartyExceptOther(); break;
                case PointParent.AllCombatants: combatantsCopy = CopyAllCombatants(); break;
                case PointParent.AllCombatantsExceptSelf: combatantsCopy = CopyAllCombatantsExceptSelf(); break;
                case PointParent.World: break;
            }

            if (effectPoint.parent != PointParent.World)
            {
                foreach (CombatantViewController combatant in combatantsCopy)
                {
                    if (combatantAliveStates.ContainsKey(combatant) && combatantAliveStates[combatant])
                    {
                        switch (effectPoint.avatarBindPoint)
                        {
                            case AvatarBindPoint.Head: points.Add(combatant.Avatar.bindPoints.Head); break;
                            case AvatarBindPoint.Centre: points.Add(combatant.Avatar.bindPoints.Centre); break;
                            case AvatarBindPoint.Weapon:
                                // Weapon and Offhand use weaponBindPoint to pick one of five slots
                                // on that hand; any other value adds nothing.
                                switch (effectPoint.weaponBindPoint)
                                {
                                    case WeaponBindPoint.W_BP_01: points.Add(combatant.Avatar.bindPoints.Weapon.W_BP_01); break;
                                    case WeaponBindPoint.W_BP_02: points.Add(combatant.Avatar.bindPoints.Weapon.W_BP_02); break;
                                    case WeaponBindPoint.W_BP_03: points.Add(combatant.Avatar.bindPoints.Weapon.W_BP_03); break;
                                    case WeaponBindPoint.W_BP_04: points.Add(combatant.Avatar.bindPoints.Weapon.W_BP_04); break;
                                    case WeaponBindPoint.W_BP_05: points.Add(combatant.Avatar.bindPoints.Weapon.W_BP_05); break;
                                }
                                break;
                            case AvatarBindPoint.Offhand:
                                switch (effectPoint.weaponBindPoint)
                                {
                                    case WeaponBindPoint.W_BP_01: points.Add(combatant.Avatar.bindPoints.Offhand.W_BP_01); break;
                                    case WeaponBindPoint.W_BP_02: points.Add(combatant.Avatar.bindPoints.Offhand.W_BP_02); break;
                                    case WeaponBindPoint.W_BP_03: points.Add(combatant.Avatar.bindPoints.Offhand.W_BP_03); break;
                                    case WeaponBindPoint.W_BP_04: points.Add(combatant.Avatar.bindPoints.Offhand.W_BP_04); break;
                                    case WeaponBindPoint.W_BP_05: points.Add(combatant.Avatar.bindPoints.Offhand.W_BP_05); break;
                                }
                                break;
                            case AvatarBindPoint.Alt_BP_A: points.Add(combatant.Avatar.bindPoints.Alt_BP_A); break;
                            case AvatarBindPoint.Alt_BP_B: points.Add(combatant.Avatar.bindPoints.Alt_BP_B); break;
                            case AvatarBindPoint.Alt_BP_C: points.Add(combatant.Avatar.bindPoints.Alt_BP_C); break;
                            case AvatarBindPoint.BeneathSlot: points.Add(combatant.Avatar.bindPoints.BeneathSlot); break;
                            case AvatarBindPoint.Shadow: points.Add(combatant.Avatar.bindPoints.Shadow); break;
                        }
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Unity's null check makes this a no-op for objects that are already destroyed or missing.
        /// </summary>
        private void FindAndFinishParticles(GameObject particleObject)
        {
            if (!particleObject)
            {
                return;
            }
            MonoBehaviour.Destroy(particleObject);
        }

        /// <summary>
        /// Each helper returns a fresh list, so the Remove calls below never alter the combatants'
        /// own collections.
        /// </summary>
        private List<CombatantViewController> CopySelf()
        {
            return new List<CombatantViewController> { combatants.Self };
        }

        private List<CombatantViewController> CopySelfParty()
        {
            return new List<CombatantViewController>(combatants.SelfParty);
        }

        private List<CombatantViewController> CopyAllSelfPartyExceptSelf()
        {
            List<CombatantViewController> copy = CopySelfParty();
            // Remove drops only the first match, and nothing if Self is not in the party.
            copy.Remove(combatants.Self);
            return copy;
        }

        private List<CombatantViewController> CopyOther()
        {
            return new List<CombatantViewController> { combatants.Other };
        }

        private List<CombatantViewController> CopyOtherParty()
        {
            return new List<CombatantViewController>(combatants.OtherParty);
        }

        private List<CombatantViewController> CopyAllOtherPartyExceptOther()
        {
            List<CombatantViewController> copy = CopyOtherParty();
            copy.Remove(combatants.Other);
            return copy;
        }

        private List<CombatantViewController> CopyAllCombatants()
        {
            // Built from the two parties rather than from combatants.All, with no removal of
            // duplicates.
            List<CombatantViewController> copy = CopySelfParty();
            copy.AddRange(combatants.OtherParty);
            return copy;
        }

        private List<CombatantViewController> CopyAllCombatantsExceptSelf()
        {
            List<CombatantViewController> copy = CopyAllCombatants();
            copy.Remove(combatants.Self);
            return copy;
        }
    }
}
