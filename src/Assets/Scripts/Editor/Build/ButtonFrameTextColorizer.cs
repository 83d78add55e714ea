/*
 * Sets the attached widget's colour to a fixed value on every enable, in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class ButtonFrameTextColorizer : MonoBehaviour
{
	private static readonly Color DefaultColor = new Color32(255, 201, 125, 255);
	
	private void OnEnable()
	{
		GetComponent<UIWidget>().color = DefaultColor;
	}
}
