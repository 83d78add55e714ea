/*
 * Component whose only hook, Awake, has an empty body.
 */
using UnityEngine;

public class StaticBatcher : MonoBehaviour
{
   void Awake()
   {
       
   }
	
}
