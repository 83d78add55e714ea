/*
 * On a drag, passes the sibling answer node's details to the selected-object handler and then
 * immediately destroys this GameObject.
 */
namespace ResistanceAcademy
{
	using UnityEngine;

	public class ItemDragHandler : MonoBehaviour
	{
		void OnDrag()
		{
			AnswerNodeController spawner = GetComponent<AnswerNodeController>();

			if (!spawner)
			{
				return;
			}

			SelectedObjectInstanceHandler.instance.PassDataAndBegin(spawner.ReturnDetails());
			NGUITools.DestroyImmediate(this.gameObject);
		}
	}
}
