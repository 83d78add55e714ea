/*
 * Inspector-serialized, read-only record that pairs an episode code with a scene object and a
 * quest key string; nothing here checks any of these values.
 */
using System;
using UnityEngine;

[Serializable]
public class EpisodeTransitionData
{
	[SerializeField]
	private EpisodeCode code;
	
	[SerializeField]
	private string questKeyToAdvance;
	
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
	
	public string QuestKeyToAdvance
	{
		get
		{
			return this.questKeyToAdvance;
		}
	}
}
