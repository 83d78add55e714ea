/*
 * Empty component whose Start and Update do nothing.
 */
using Articy.Eltalin_Heist;
using UnityEngine;

public class BattleUIClickEvent : MonoBehaviour
{

    

    private void Start()
    {
    }

    private void Update()
    {
    }
    
    
}
