/*
 * Moves the room fog toward a target level each frame and raises onFoglevelChange only when the
 * level actually changes. Start takes the last joined room's server value as the default when
 * there is one and applies it at once. The local override and the zero dip just set new targets
 * and speeds, which Update then follows.
 */
using System.Collections;
using Sfs2X.Entities.Variables;
using UnityEngine;

// The room's fog level (0..1): the server's global level (room variable "fogLevel") unless a local override is set;
// changes move at the given speed per second and are reported through onFoglevelChange.
public class RoomFogController : MonoBehaviour
{
	public delegate void FogLevelChange(float fogLevel);
	public event FogLevelChange onFoglevelChange;

	public float fogLevel;
	public float defaultFogLevel;

	/// <summary>
	/// Where Update moves fogLevel; tweenSpeed is the rate in level per second.
	/// </summary>
	float targetFogLevel;
	float tweenSpeed;
	bool globalFog;

	public bool IsReady { get; private set; }
	public bool UsingLocalOverride { get; private set; }

	void Start()
	{
		// Without a core, a connection or a joined room, the inspector's defaultFogLevel is kept.
		var room = GameCore.IsCreated && GameCore.Instance.SmartFox != null ? GameCore.Instance.SmartFox.LastJoinedRoom : null;
		RoomVariable serverFog = room != null ? room.GetVariable("fogLevel") : null;
		globalFog = serverFog != null;
		if (globalFog)
			defaultFogLevel = (float)serverFog.GetDoubleValue();
		SetFogLevel(defaultFogLevel, 0);
		IsReady = true;
	}

	public bool IsGlobalFog(bool ignoreLocalOverride)
	{
		return globalFog && (ignoreLocalOverride || !UsingLocalOverride);
	}

	public void SetLocalFogOverride(float level, float speed)
	{
		UsingLocalOverride = true;
		SetFogLevel(level, speed);
	}

	public void ResetLocalOverride()
	{
		UsingLocalOverride = false;
		SetFogLevel(defaultFogLevel, 0);
	}

	public void SetFogToZeroThenReturnToNormal()
	{
		StopAllCoroutines();
		StartCoroutine(FogToZeroThenReturnCoroutine());
	}

	IEnumerator FogToZeroThenReturnCoroutine()
	{
		// The return level is taken before the dip: the override target while one is set, else the
		// default.
		float returnLevel = UsingLocalOverride ? targetFogLevel : defaultFogLevel;
		SetFogLevel(0, 1f);
		// Waits frame by frame while the fade runs at 1 per second; from 0.6 that takes about 0.6
		// s, then the fog comes back at 0.25 per second.
		while (fogLevel > 0)
			yield return null;
		SetFogLevel(returnLevel, 0.25f);
	}

	void SetFogLevel(float level, float speed)
	{
		targetFogLevel = Mathf.Clamp01(level);
		tweenSpeed = speed;
		// A speed of zero or less jumps to the level at once; otherwise Update moves toward it.
		if (speed <= 0)
			ApplyFogLevel(targetFogLevel);
	}

	void Update()
	{
		if (!Mathf.Approximately(fogLevel, targetFogLevel))
			ApplyFogLevel(Mathf.MoveTowards(fogLevel, targetFogLevel, tweenSpeed * Time.deltaTime));
	}

	void ApplyFogLevel(float level)
	{
		bool changed = !Mathf.Approximately(fogLevel, level);
		fogLevel = level;
		if (changed && onFoglevelChange != null)
			onFoglevelChange(fogLevel);
	}
}
