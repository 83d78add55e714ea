/*
 * Plays footstep particles for the local player's avatar. Start waits for the player and its
 * footstep handler, and subscribes to avatar download progress and to footstep events. Init takes
 * the particle type to use and prepares it a frame later. Each type gets a lazily built set of
 * pools that are used in rotation. OnDestroy disposes the pools and unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FootstepEffectsController : MonoBehaviour
{
	public FootstepParticlesPlayer FootParticle;
	private int maxPoolsPerType = 4;
	private Dictionary<string, int> currentPool = new Dictionary<string, int>();
	private Dictionary<string, FootstepParticlesPool[]> typeToPool = new Dictionary<string, FootstepParticlesPool[]>();
	private bool initialised;

	private IEnumerator Start()
    {
		while (ExplorableRoomLogic.instance.localPlayer == null)
        {
			yield return null;
        }
		ExplorableRoomLogic.instance.localPlayer.avatar.OnPcDownloadProgressChange.Subscribe(OnAvatarInitialised);
		while (ExplorableRoomLogic.instance.localPlayer.avatar.footStepHandler == null)
        {
			yield return null;
        }
		ExplorableRoomLogic.instance.localPlayer.avatar.footStepHandler.FootStep += new FootStepHandler.FootStepHandle(SpawnFootParticles);
	}

	/// <summary>
	/// Passing null stops and clears the current type. Passing a type with the same name as the
	/// current one changes nothing. Any other type stops the current pool and switches after the
	/// end of the frame, and footsteps are ignored until then.
	/// </summary>
	public void Init(FootstepParticlesPlayer newParticles, FootStepEnterTrigger.UpdateMode updateMode = FootStepEnterTrigger.UpdateMode.XYZ)
    {
		if (newParticles == null)
        {
			if (initialised)
			{
				StopCurrentParticles();
				initialised = false;
				FootParticle = null;
			}
			return;
		}
		if (FootParticle != null && newParticles.name == FootParticle.name)
		{
			return;
		}
		StopCurrentParticles();
		FootParticle = newParticles;
		initialised = false;
		StartCoroutine(DelayedInit(updateMode));
	}

	private IEnumerator DelayedInit(FootStepEnterTrigger.UpdateMode updateMode)
	{
		yield return new WaitForEndOfFrame();
		GetNextPoolFor(FootParticle.name).StartFollowing(updateMode);
		initialised = true;
	}

	/// <summary>
	/// Builds four pools the first time a name is seen, with the index starting at -1 so that the
	/// first call returns pool 0. Later calls cycle 1, 2, 3, 0.
	/// </summary>
	private FootstepParticlesPool GetNextPoolFor(string particleName)
	{
		if (!typeToPool.ContainsKey(particleName))
		{
			FootstepParticlesPool[] pools = new FootstepParticlesPool[maxPoolsPerType];
			for (int i = 0; i < pools.Length; i++)
			{
				GameObject poolObject = new GameObject($"ParticlesPool_{FootParticle.name}_{i}");
				FootstepParticlesPool pool = poolObject.AddComponent<FootstepParticlesPool>();
				pool.Init(FootParticle);
				pools[i] = pool;
			}
			typeToPool.Add(particleName, pools);
			currentPool.Add(particleName, -1);
		}
		int nextIndex = (currentPool[particleName] + 1) % maxPoolsPerType;
		currentPool[particleName] = nextIndex;
		return typeToPool[particleName][nextIndex];
	}

	public void SpawnFootParticles()
	{
		if (!initialised)
		{
			return;
		}
		// Plays the next player from the pool chosen at the last Init.
		typeToPool[FootParticle.name][currentPool[FootParticle.name]].GetNextPlayer().Play();
	}

	public void StopCurrentParticles()
	{
		if (!initialised)
		{
			return;
		}
		typeToPool[FootParticle.name][currentPool[FootParticle.name]].StopFollowing();
	}

	private void OnAvatarInitialised(float progress)
    {
		// Only full download progress (1) applies the default particles.
		if (progress == 1)
        {
			Init(FootstepInitialiser.Instance.defaultFootParticles);
		}
    }

	private void OnDestroy()
	{
		foreach (FootstepParticlesPool[] pools in typeToPool.Values)
        {
			foreach (FootstepParticlesPool pool in pools)
            {
				pool.Dispose();
            }
        }
		typeToPool.Clear();
		if (ExplorableRoomLogic.instance != null && ExplorableRoomLogic.instance.localPlayer != null)
        {
			ExplorableRoomLogic.instance.localPlayer.avatar.OnPcDownloadProgressChange.Unsubscribe(OnAvatarInitialised);
			ExplorableRoomLogic.instance.localPlayer.avatar.footStepHandler.FootStep -= new FootStepHandler.FootStepHandle(SpawnFootParticles);
		}
	}
}
