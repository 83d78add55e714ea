/*
 * Drives a combatant's charging indicator: SetCharges receives the current and total charge, and
 * when the current value changes UpdateCharge updates the pips, their carriers, the charging icon
 * and a popup from chargingResult. Pips are lit from the end of the list backwards, and reaching
 * the final step plays the icon's scale tween and particles. A charge of zero or less hides
 * everything and resets the icon tweens.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleUICharging : MonoBehaviour
{
    public List<GameObject> charges = new List<GameObject>();
    public List<GameObject> chargeCarriers = new List<GameObject>();
    public GameObject flashPrefab;
    public GameObject chargingIcon;
    public ParticleSystem chargeIconParticle;
    public BattleUIResultantController chargingResult;
    private TweenScale chargeIconScale;
    
    private int currentCharge = -1;
    private int totalCharge = -1;
    private void Start()
    {
        // Looked up in Start; the null checks further down cover calls that arrive before Start
        // and icons that have no TweenScale.
        chargeIconScale = chargingIcon.GetComponent<TweenScale>();
    }
    
    public void SetCharges(int charge, int total)
    {
        // Stores total minus one as the number of charge steps, e.g. total 3 gives 2, so carriers
        // 0 and 1 are shown and pips light for charge 1 and 2.
        totalCharge = total - 1;
        // Repeated calls with the same charge do nothing, so no pip is relit and no second flash
        // is spawned.
        if (currentCharge != charge)
        {
            UpdateCharge(charge);
        }
    }
    
    private void UpdateCharge(int charge)
    {
        currentCharge = charge;
        
        if (currentCharge > 0)
        {
            // Carriers are enabled only on the change from hidden to shown.
            if (!chargingIcon.gameObject.activeSelf)
            {
                for (int i = 0; i < totalCharge && i < chargeCarriers.Count; i++)
                {
                    chargeCarriers[i].SetActive(true);
                }
                chargingIcon.gameObject.SetActive(true);
                ResetChargeIconTweens();
            }
            
            if (currentCharge <= charges.Count)
            {
                // The index counts down from the end: with totalCharge 2, charge 1 lights
                // charges[1] and charge 2 lights charges[0].
                charges[totalCharge - currentCharge].SetActive(true);
                if (flashPrefab != null)
                {
                    var flash = Instantiate(flashPrefab);
                    flash.transform.SetParent(charges[totalCharge - currentCharge].transform);
                }
            }

            // Plays the popup without changing its text or colours, so it repeats whatever it last
            // displayed.
            chargingResult.ShowWithoutSettingType(BattleUIResultantController.TweenDirection.Right);

            // With total 3, charge 2 meets this, so the icon's completion effects play.
            if (currentCharge >= totalCharge)
            {
                if (chargeIconScale != null)
                {
                    chargeIconScale.PlayForward();
                }

                if (chargeIconParticle != null)
                {
                    chargeIconParticle.Play();
                }
            }
        }
        else
        {
            chargingIcon.gameObject.SetActive(false);
            for (int i = 0; i < charges.Count; i++)
            {
                charges[i].SetActive(false);
            }
            for (int i = 0; i < chargeCarriers.Count; i++)
            {
                chargeCarriers[i].SetActive(false);
            }
            ResetChargeIconTweens();
        }
    }

    private void ResetChargeIconTweens()
    {
        // Stop and reset tweens to pre-activated state.
        if (chargeIconScale != null)
        {
            chargeIconScale.enabled = false;
            chargeIconScale.ResetToBeginning();
            chargingIcon.transform.localScale = Vector3.one;
        }

        if (chargeIconParticle != null)
        {
            chargeIconParticle.Stop();
        }
    }
}
