/*
 * Base component that is given an episode to show; Populate does nothing here and subclasses
 * override it.
 */
using UnityEngine;

public class EpisodeObject : MonoBehaviour
{
	public virtual void Populate(Episode episode) {}
}
