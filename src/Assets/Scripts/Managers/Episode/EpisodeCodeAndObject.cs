/*
 * Inspector-serialized pairing of an episode code with a scene object, exposed read-only.
 */
using System;
using UnityEngine;

[Serializable]
public class EpisodeCodeAndObject
{
	[SerializeField]
	private EpisodeCode code;
	[SerializeField]
	private GameObject obj;
	
	public EpisodeCode Code
	{
		get
		{
			return this.code;
		}
	}
	
	public GameObject Obj
	{
		get
		{
			return this.obj;
		}
	}
}
