/*
 * Zooms a journal in and out through an Animator: a zoom trigger is sent only from the resting
 * state, and a left click while zoomed sends Return.
 */
using UnityEngine;

public class JournalZoomController : MonoBehaviour
{
	private Animator _anim;

	private Animator anim
	{
		get
		{
			if (this._anim == null)
			{
				this._anim = base.GetComponent<Animator>();
			}
			return this._anim;
		}
	}

	/// <summary>
	/// Any base-layer state other than TemplateRestingPosition counts as zoomed in.
	/// </summary>
	public bool zoomedInState
	{
		get
		{
			return !this.anim.GetCurrentAnimatorStateInfo(0).IsName("TemplateRestingPosition");
		}
	}

	public void SendModuleAnimationID(string moduleAnimationID)
	{
		Debug.Log(this.anim.GetCurrentAnimatorStateInfo(0).nameHash);
		Debug.Log(this.zoomedInState);
		if (!this.zoomedInState)
		{
			this.anim.SetTrigger(moduleAnimationID);
		}
	}

	private void Update()
	{
		// A click while zoomed returns the journal to rest; clicks at rest do nothing here.
		if (Input.GetMouseButtonDown(0) && this.zoomedInState)
		{
			this.anim.SetTrigger("Return");
		}
	}
}
