/*
 * Pulses the "_Bright" float on each assigned renderer's shared material between 0.3 and 0.5 about
 * once per second, skipping null entries.
 */
using UnityEngine;

public class Elsavex_GlowFlicker : MonoBehaviour
{
	public Renderer[] flickerRenderer;
	void Update()
	{
		float value1 = 0.4f + (Mathf.Sin(Time.time * 6.28f) * 0.1f);

		for (int i = 0; i < flickerRenderer.Length; ++i)
		{
			if (flickerRenderer[i] == null || flickerRenderer[i].sharedMaterial == null)
				continue;

			flickerRenderer[i].sharedMaterial.SetFloat("_Bright", value1);
		}
	}
}
