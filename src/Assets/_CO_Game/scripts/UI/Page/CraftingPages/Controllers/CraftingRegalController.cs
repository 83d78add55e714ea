/*
 * Shows a recipe's level as a row of shards, switching to a master emblem past a threshold, and
 * animates level-ups. SetPreviousExperienceLevel draws the starting state and records the level.
 * LevelUp then steps from that level up to the target, calling SetExperienceLevel once per step
 * with a 0.3 second pause.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Logger;

public class CraftingRegalController : MonoBehaviour {

	public UISprite ApprenticeRegal;
	public UISprite MasterRegal;

	public int recipeLevel;

	public GameObject craftUpgradeBall;
	public GameObject craftUpgradeCompleteBall;
	public GameObject craftUpgradeCompleteMaxBall;


	[SerializeField] 
	private List<UISprite> Shards = new List<UISprite>();

	public void SetPreviousExperienceLevel(int previousLevel)
	{
		recipeLevel = previousLevel;
		int i = previousLevel;

		// At 11 or below, the apprentice emblem shows with the first previousLevel shards lit; for
		// example, 4 lights shards 0 to 3.
		if(previousLevel > 11)
		{
			MasterRegal.enabled = true;
			ApprenticeRegal.enabled = false;
			for(int j=0; j<Shards.Count; j++) {
				Shards[j].enabled = false;
			}
		}else{
			MasterRegal.enabled = false;
			ApprenticeRegal.enabled = true;
			for(int j=0; j<Shards.Count; j++) {
				if(j<i){
					Shards[j].enabled = true;		
				}else{
					Shards[j].enabled = false;
				}
			}
		}

	}

	public void SetExperienceLevel(int level) 
	{
		int i = level;

		if(level<11){
			MasterRegal.enabled = false;
			ApprenticeRegal.enabled = true;
			//shard section
			for(int j=0; j<Shards.Count; j++) {
				// Lights shards 0 through level and animates only the shard at index level,
				// spawning the upgrade effect on it.
				if(j<=i){
					Shards[j].enabled = true;
					Debug.Log(j+" "+level);
					if(j==level)
					{
						TweenScale ts = Shards[j].GetComponent<TweenScale>();
						ts.PlayForward();

						GameObject g = Instantiate(craftUpgradeBall);
						g.transform.parent = Shards[j].transform;
						g.transform.position = Shards[j].GetComponent<Transform>().position;
						g.transform.localScale = Vector3.one;
						Debug.Log("Creating");
					}
				}else{
					Shards[j].enabled = false;	
				}
			}
		}else if(level == 11){//Complete upgrade upto 11
			MasterRegal.enabled = true;
			TweenScale ts = MasterRegal.GetComponent<TweenScale>();
			ts.PlayForward();
			//Shard Section
			for(int j=0; j<Shards.Count; j++) {
				Shards[j].enabled = false;
			}
			ApprenticeRegal.enabled = false;

			GameObject g = Instantiate(craftUpgradeCompleteBall);
			g.transform.parent = MasterRegal.transform;
			g.transform.position = MasterRegal.GetComponent<Transform>().position;

		}else if(level>11){
			ApprenticeRegal.enabled = false;
			GameObject g = Instantiate(craftUpgradeCompleteMaxBall);
			g.transform.parent = MasterRegal.transform;
			g.transform.position = MasterRegal.GetComponent<Transform>().position;
		}
	}

	public void LevelUp(int LevelUpTo)
	{
		StartCoroutine(ShowShards(LevelUpTo));
	}

	bool shardsProcessLock = false;
	/// <summary>
	/// The lock makes a second LevelUp during a run exit at once. recipeLevel++ passes the old
	/// value, so going from 3 to 5 calls SetExperienceLevel(3) then SetExperienceLevel(4) and ends
	/// with recipeLevel at 5.
	/// </summary>
	private IEnumerator ShowShards(int shards)
	{
		if(!shardsProcessLock){
		shardsProcessLock = true;
		yield return new WaitForSeconds(0.3f);

			while(recipeLevel < shards) {
				yield return new WaitForSeconds(0.3f);
				SetExperienceLevel(recipeLevel++);
			}
			shardsProcessLock = false;
		}
	}

	public void ShowFullRegal()
	{
		MasterRegal.enabled = true;
		ApprenticeRegal.enabled = false;
		for(int j=0; j<Shards.Count; j++) {
			Shards[j].enabled = false;
		}
	}

}
