/*
 * Plays a smash sequence from the keyboard. S starts the Smash coroutine, which triggers the
 * smasher's animation. After 0.9 seconds it triggers the smashee's break and spawns the first
 * particle prefab, then 0.5 seconds later spawns six more at their locators. R stops any running
 * sequence, destroys every particle recorded in _instantiatedParticles and triggers the smashee's
 * restore.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SmashController : MonoBehaviour {
	
	public GameObject Smasher;
	public GameObject Smashee;
	
	private Animator _smasherAnimator;
	private Animator _smasheeAnimator;
	
	public GameObject SmasheeMesh;
	
	public Texture2D RegularTexture;
	public Texture2D BrokenTexture;
	
	public GameObject[] _particleLocators;
	public GameObject[] _particlePrefabs;
	
	public List<GameObject> _instantiatedParticles;
	
	// Use this for initialization
	void Start () {
		_smasherAnimator = Smasher.GetComponent<Animator>();
		
		if (Smashee != null)
		{
			_smasheeAnimator = Smashee.GetComponent<Animator>();
		}
	}
	
	void OnMouseDown()
    {
       
    }

	// Update is called once per frame
	void Update () 
	{
		ResetValues();
		
		if (Input.GetKeyDown(KeyCode.S))
		{
			StartCoroutine("Smash");
		}
		else if (Input.GetKeyDown(KeyCode.R))
		{
			Reset();
		}
	}
	
	//Sets the necessary animator values to false. This is done to create multiple animation states within the animator
	void ResetValues()
	{
		_smasherAnimator.SetBool("Smash", false);
	}

	IEnumerator Smash()
	{
		//Play Animations
		_smasherAnimator.SetTrigger("Smash");
		
		yield return new WaitForSeconds(0.9f);
		_smasheeAnimator.SetTrigger("Break");
		
		createParticle(0);
		yield return new WaitForSeconds(0.5f);
		createParticle(1);
		createParticle(2);
		createParticle(3);
		createParticle(4);
		createParticle(5);
		createParticle(6);
	}
	
	void Reset()
	{
		StopAllCoroutines();
		
		// The i-- and i++ cancel out, so each pass takes element 0 after the previous one was
		// removed. With three particles the loop runs three times and ends with the list empty.
		for (int i = 0; i < _instantiatedParticles.Count; i--, i++)
		{
			GameObject x = _instantiatedParticles[i];
			
			_instantiatedParticles.Remove(x);
			
			Destroy(x);
		}
		_smasheeAnimator.SetTrigger("Restore"); //restores the controlled object to default state
	}
	
	void createParticle(int index)
	{
		// The index pairs a prefab with the locator at the same position. Smash uses indices 0 to
		// 6, so both arrays need at least seven entries.
		GameObject particle = Instantiate(_particlePrefabs[index], _particleLocators[index].transform.position, _particleLocators[index].transform.rotation);
		_instantiatedParticles.Add(particle);	
		
		particle.transform.parent = _particleLocators[index].transform;
	}

}
