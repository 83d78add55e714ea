/*
 * Spawns particle effects on key presses. E, Q and W create the effect at index 0, 1 and 2 at its
 * matching locator. R stops the effect coroutines and destroys every spawned effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Alchemy : MonoBehaviour {

	public GameObject[] _particleLocators;
	public GameObject[] _particlePrefabs;
	
	public List<GameObject> _instantiatedParticles;
	
	// Use this for initialization
	void Start () {
		
	}
	
	void OnMouseDown()
    {
       
    }

	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.E))
		{
			StartCoroutine("Explode");
		}
		else if (Input.GetKeyDown(KeyCode.Q))
		{
			StartCoroutine("Fizz");
		}
		else if (Input.GetKeyDown(KeyCode.W))
		{
			StartCoroutine("Smoke");
		}
		else if (Input.GetKeyDown(KeyCode.R))
		{
			Reset();
		}
	}
	
	private IEnumerator Explode()
	{
		createParticle(0); 
		yield return new WaitForSeconds(0.5f);	
	}
	
	private IEnumerator Fizz()
	{
		createParticle(1); 
		yield return new WaitForSeconds(0.5f);	
	}
	
	private IEnumerator Smoke()
	{
		createParticle(2); 
		yield return new WaitForSeconds(0.5f);	
	}
	
	private void Reset()
	{
		StopAllCoroutines();
		
		// The increment clause leaves i at 0, so each pass removes and destroys the first entry
		// until the list is empty.
		for (int i = 0; i < _instantiatedParticles.Count; i--, i++)
		{
			GameObject x = _instantiatedParticles[i];
			
			_instantiatedParticles.Remove(x);
			
			Destroy(x);
		}
	}
	
	/// <summary>
	/// Places the prefab at the locator's position and rotation and parents it there; the two
	/// arrays share indices and the result is recorded for Reset.
	/// </summary>
	private void createParticle(int index)
	{
		GameObject particle = Instantiate(_particlePrefabs[index], _particleLocators[index].transform.position, _particleLocators[index].transform.rotation);
		_instantiatedParticles.Add(particle);	
		
		particle.transform.parent = _particleLocators[index].transform;
	}

}
