/*
 * Inspector-set list of status effect descriptions, with no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassiveStatusEffectMapper : MonoBehaviour
{
    public List<PassiveStatusEffect> passiveStatusEffects;
}
