/*
 * Forwards an animation-complete event to the assigned area's ShowIcon.
 */
using UnityEngine;
using Logger;
using Item;
using Requests;

public class CraftingShowIconCallback : MonoBehaviour {

	public CraftingArea area; 
	
	public void AnimationComplete(){
		area.ShowIcon();
	}
}
