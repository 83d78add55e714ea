/*
 * Keeps a fixed ring of ten footstep particle players under this object and can make the object
 * follow the local player. Init must run first to fill the ring. GetNextPlayer hands players out
 * in rotation and reuses the oldest. StartFollowing runs a per-frame coroutine that tracks the
 * player fully or only on X and Z. Dispose destroys the pooled objects.
 */
using System.Collections;
using UnityEngine;

public class FootstepParticlesPool : MonoBehaviour
{
    private const int maxFootParticles = 10;
    private FootstepParticlesPlayer[] pool;
    private int currentFootParticle;

    public void Init(FootstepParticlesPlayer particles)
    {
        pool = new FootstepParticlesPlayer[maxFootParticles];
        for (int i = 0; i < maxFootParticles; ++i)
        {
            FootstepParticlesPlayer player = Instantiate(particles);
            player.transform.SetParent(transform);
            player.transform.localPosition = Vector3.zero;
            player.transform.rotation = Quaternion.identity;
            pool[i] = player;
        }
    }

    public FootstepParticlesPlayer GetNextPlayer()
    {
        FootstepParticlesPlayer player = pool[currentFootParticle];
        ++currentFootParticle;
        // Wraps the index, so after pool[9] the next call returns pool[0].
        currentFootParticle %= maxFootParticles;
        return player;
    }

    private FootStepEnterTrigger.UpdateMode followMode;
    private Coroutine followPlayer;
    private Vector3 tempPos = Vector3.zero;

    public void StartFollowing(FootStepEnterTrigger.UpdateMode updateMode)
    {
        if (followPlayer != null)
        {
            StopCoroutine(followPlayer);
        }

        followMode = updateMode;
        // In XZ mode the height is copied from the player once here and then kept fixed. This
        // reads ExplorableRoomLogic.instance.localPlayer directly, so both must be set when XZ is
        // chosen.
        if (followMode == FootStepEnterTrigger.UpdateMode.XZ)
        {
            transform.position = new Vector3(transform.position.x, 
                                             ExplorableRoomLogic.instance.localPlayer.transform.position.y, 
                                             transform.position.z);
        }
        followPlayer = StartCoroutine(FollowPlayer());
    }

    private IEnumerator FollowPlayer()
    {
        // Waits for a local player to appear, then follows it every frame until it is gone, when
        // the coroutine ends by itself.
        while (ExplorableRoomLogic.instance.localPlayer == null)
        {
            yield return null;
        }

        while (ExplorableRoomLogic.instance.localPlayer != null)
        {
            switch (followMode)
            {
                case FootStepEnterTrigger.UpdateMode.XYZ:
                    transform.position = ExplorableRoomLogic.instance.localPlayer.transform.position;
                    break;
                case FootStepEnterTrigger.UpdateMode.XZ:
                    tempPos.x = ExplorableRoomLogic.instance.localPlayer.transform.position.x;
                    tempPos.y = transform.position.y;
                    tempPos.z = ExplorableRoomLogic.instance.localPlayer.transform.position.z;
                    transform.position = tempPos;
                    break;
            }
            yield return null;
        }
    }

    public void StopFollowing()
    {
        if (followPlayer != null)
        {
            StopCoroutine(followPlayer);
        }
    }

    public void Dispose()
    {
        for (int i = 0; i < pool.Length; ++i)
        {
            Destroy(pool[i].gameObject);
        }
    }
}
