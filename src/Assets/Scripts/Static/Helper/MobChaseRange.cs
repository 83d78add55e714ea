using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handling of telling a Mob that a local player is nearby so it can chase
/// </summary>
public class MobChaseRange : MonoBehaviour {

    private Mob mob; // owning mob

    private List<BasePlayer> playersInRange = new List<BasePlayer>(); // players whom have entered the chase range but are too far away to chase

    private float lastTargetCheck; // throttling variable

    /// <summary>
    /// Initialise and create sphere collider to determine the nearby radius
    /// </summary>
    public void Initialise(Mob mob) {
        this.mob = mob;

        // add on the sphere
        SphereCollider collider = gameObject.AddComponent<SphereCollider>();
        collider.radius = mob.chaseRadius;
        collider.isTrigger = true;
        transform.parent = mob.transform;
        transform.localPosition = Vector3.zero;
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
    }

    // Update is called once per frame
    void Update() {
        // Does nothing until Initialise has run.
        if (mob == null) {
            return;
        }
        // if the mob has a target
        if (mob.FollowTarget != null) {
            // check if the target has moved out of the giveup range
            if (Vector3.Distance(mob.FollowTarget.position, transform.position) > Mathf.Max(mob.chaseRadius, mob.giveUpRadius) || !mob.CanChase()) {
                // if so, lose target
                mob.SetChaseTarget(null);
            }
        }
        else {
            // throttling for checking new targets
            if (Time.time - lastTargetCheck > 2.0f) {
                // Players entering the range are handled at once in OnTriggerEnter. This sweep
                // only covers players already inside.
                lastTargetCheck = Time.time;

                SetNewFollowFromPlayersInRange();
            }
        }
    }

    /// <summary>
    /// Find the closest player and target them (needs some optimising)
    /// </summary>
    private void SetNewFollowFromPlayersInRange() {
        // if there is a player nearby, target them
        if (playersInRange.Count > 0 && Vector3.Distance(mob.position, transform.position) < mob.chaseRadius && mob.CanChase()) {
            BasePlayer closestPlayer = playersInRange[0];
            for (int i = 1; i < playersInRange.Count; i++) {
                // Picks the nearest player by squared distance. Ties keep the earlier entry.
                if ((mob.position - closestPlayer.position).sqrMagnitude > (mob.position - playersInRange[i].position).sqrMagnitude) {
                    closestPlayer = playersInRange[i];
                }
            }

            mob.SetChaseTarget(closestPlayer);
        }
        else {
            // With no candidate, the target is cleared, which also resets the mob to Normal.
            mob.SetChaseTarget(null);
        }
    }

    /// <summary>
    /// Detect whether players enter the nearby radius of the mob
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if (mob == null || !mob.gameObject.activeSelf) {
            return;
        }
        BasePlayer otherPlayer = other.GetComponent<BasePlayer>();
        if (otherPlayer) {
            // Only local and remote players are tracked, each once.
            if (otherPlayer is LocalPlayer || otherPlayer is RemotePlayer) {
                if (!playersInRange.Contains(otherPlayer)) {
                    playersInRange.Add(otherPlayer);

                    if (mob.FollowTarget == null && mob.CanChase() && Vector3.Distance(mob.position, transform.position) < mob.chaseRadius) {
                        mob.SetChaseTarget(otherPlayer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Detect whether players exit the nearby radius of the mob
    /// </summary>
    void OnTriggerExit(Collider other) {
        BasePlayer otherPlayer = other.GetComponent<BasePlayer>();
        if (otherPlayer) {
            // Removal ignores players that are not in the list.
            playersInRange.Remove(otherPlayer);
        }

    }
}
