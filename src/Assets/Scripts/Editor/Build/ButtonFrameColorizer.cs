/*
 * Restyles a UI button frame whenever the component is enabled, in the editor as well as in play.
 * The frame widget gets a fixed colour. If hasInner is set, the button's hover, pressed and
 * disabled colours and its tween target's widget take the inner palette, and hasDarkerInner
 * selects the darker variant.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIButton))]
[RequireComponent(typeof(UIWidget))]
public class ButtonFrameColorizer : MonoBehaviour
{
	private static readonly Color DefaultColor = new Color32(157, 139, 122, 255);
	
	private static readonly Color DefaultInnerColor = new Color32(255, 201, 125, 255);
	
	private static readonly Color DefaultInnerDisabledColor = new Color32(139, 102, 48, 255);
	
	private static readonly Color DarkerInnerColor = new Color32(189, 143, 76, 255);
	
	private static readonly Color DarkerInnerDisabledColor = new Color32(139, 102, 48, 255);
	
	[SerializeField]
	private bool hasInner = true;
	
	[SerializeField]
	private bool hasDarkerInner = false;
	
	private void OnEnable()
	{
		GetComponent<UIWidget>().color = DefaultColor;

		if (hasInner)
		{
			Color innerColor = hasDarkerInner ? DarkerInnerColor : DefaultInnerColor;
			// Both disabled colours hold the same value, so hasDarkerInner only changes the
			// enabled inner colour.
			Color innerDisabledColor = hasDarkerInner ? DarkerInnerDisabledColor : DefaultInnerDisabledColor;

			UIButton button = GetComponent<UIButton>();
			button.pressed = innerColor;
			button.hover = innerColor;
			button.disabledColor = innerDisabledColor;

			UIWidget innerWidget = button.tweenTarget.GetComponent<UIWidget>();

			if (innerWidget != null)
			{
				innerWidget.color = innerColor;
			}
		}
	}
}
