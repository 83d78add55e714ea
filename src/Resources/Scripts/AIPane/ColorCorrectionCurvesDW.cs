using UnityEngine;

// The Dreamweaver's colour-correction image effect: keeps its intensity (0..1); the engine draws no image effects.
public class ColorCorrectionCurvesDW : MonoBehaviour
{
	public float intensity = 1f;
}
