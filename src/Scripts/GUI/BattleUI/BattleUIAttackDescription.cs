/*
 * Builds the rich-text description of one combat action: the title label gets the given name, and
 * the description label gets a verb, an optional hit count, a damage or heal range, a damage type,
 * a target phrase, one line per defined status effect and an optional charge line. Bracketed hex
 * codes and [-] are NGUI colour tags, so each fragment opens a colour and then closes it. A
 * negative Max means healing, and that sign picks the wording and colour before it is dropped.
 * When actionInfo is null only the title changes, and the description keeps its previous text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battle;
using UnityEngine;

public class BattleUIAttackDescription : MonoBehaviour
{
    /// <summary>
    /// Hits use HitCol, enemy heals use FogHealCol and other heals use AetherHealCol, while NoCol
    /// wraps the plain wording; EndCol pops back to the previous colour.
    /// </summary>
    private const string HitCol = "[B82603]";
    private const string FogHealCol = "[1F6528]";
    private const string AetherHealCol = "[D36BFF]";
    private const string EndCol = "[-]";
    private const string NoCol = "[000000]";
    public UILabel Title;
    public UILabel Description;
    /// <summary>
    /// isEnemy only changes the heal colour; chargeAmount is the move's total charge turns, and one
    /// of them is subtracted before the extra-turns line is written.
    /// </summary>
    public void Create(ActionInfo actionInfo, string title, bool isEnemy = false, int chargeAmount = 0)
    {
        Title.text = title;
        if (actionInfo == null)
        {
            return;
        }
        int min = actionInfo.Hits.DefaultHit.Damage.Min;
        int max = actionInfo.Hits.DefaultHit.Damage.Max;
        int hits = actionInfo.Hits.HitCount;


        // Healing is decided from Max alone: Min -8, Max -3 is a heal, while Min -2, Max 5 counts
        // as damage.
        bool isHeal = max < 0;
        string hitCol = (isHeal) ? (isEnemy) ? FogHealCol : AetherHealCol : HitCol;

        // Both bounds are made positive and then ordered, so a heal of Min -3, Max -8 becomes min
        // 3, max 8 and prints as 3 - 8 rather than 8 - 3.
        min = Mathf.Abs(min);
        max = Mathf.Abs(max);
        int lowest = Mathf.Min(min, max);
        max = Mathf.Max(min, max);
        min = lowest;

        string actionString = NoCol + ((isHeal) ? "Heals" : "Deals") + EndCol;
        string hitTypeString = NoCol + ((isHeal) ? "points" : "damage") + EndCol;
        string minColourString = hitCol + min + EndCol;
        string maxColourString = hitCol + max + EndCol;

        // The type is shown only when the raw, signed Max is positive, so heals never show one;
        // types listed in DamageTypeToColor get their upper-cased colour tag, and other types use
        // the label's current colour.
        string damageTypeString = "";
        if (actionInfo.Hits.DefaultHit.Damage.Max > 0)
        {
            DamageType hitDamageType = actionInfo.Hits.DefaultHit.Damage.Type;
            if (DamageDefn.DamageTypeToColor.ContainsKey(hitDamageType))
            {
                damageTypeString = $"[{DamageDefn.DamageTypeToColor[hitDamageType].ToUpper()}] {hitDamageType.ToString()} [-]";
            }
            else
            {
                damageTypeString = $" {hitDamageType.ToString()} ";
            }
        }

        // Only the listed party and member pairings produce a phrase; any other pairing, such as
        // PartyType.All with a Primary member, leaves it empty and the sentence ends at damage or
        // points.
        string targetString = "";
        switch (actionInfo.Hits.DefaultHit.Target.Party)
        {
            case Target.PartyType.Self:
                {
                    switch (actionInfo.Hits.DefaultHit.Target.PartyMember)
                    {
                        case Target.PartyMemberType.Primary:
                            targetString = NoCol + " to self" + EndCol;
                            break;
                        case Target.PartyMemberType.Secondary:
                            targetString = NoCol + " to allies" + EndCol;
                            break;
                        case Target.PartyMemberType.All:
                            targetString = NoCol + " to all allies" + EndCol;
                            break;
                    }
                }
                break;
            case Target.PartyType.Other:
                {
                    switch (actionInfo.Hits.DefaultHit.Target.PartyMember)
                    {
                        case Target.PartyMemberType.Primary:
                            targetString = NoCol + " to target" + EndCol;
                            break;
                        case Target.PartyMemberType.Secondary:
                            targetString = NoCol + " splash damage" + EndCol;
                            break;
                        case Target.PartyMemberType.All:
                            targetString = NoCol + " to all enemies" + EndCol;
                            break;
                    }
                }
                break;
            case Target.PartyType.All:
                {
                    switch (actionInfo.Hits.DefaultHit.Target.PartyMember)
                    {
                        case Target.PartyMemberType.All:
                            targetString = NoCol + " to everyone" + EndCol;
                            break;
                    }
                }
                break;
        }

        // Equal bounds collapse to one number, e.g. three hits of 4 to 4 give Deals, 3x, 4, the
        // type, damage and the target phrase; for a single hit hitTimesString is one space, so the
        // number stays apart from the verb.
        if (min != max)
        {
            string hitTimesString = (hits > 1) ? $"{hitCol} {hits}x[-]" : " ";
            Description.text = actionString +
                               hitTimesString +
                               minColourString +
                               " [000000]-[-] " +
                               maxColourString + $" {damageTypeString}" +
                               hitTypeString + targetString;
        }
        else
        {
            string hitTimesString = (hits > 1) ? $"{hitCol} {hits}x[-]" : " ";
            Description.text = actionString +
                               hitTimesString +
                               maxColourString + $" {damageTypeString}" +
                               hitTypeString + targetString;
        }


        // Entries whose type is not a declared StatusEffectType member are skipped; each accepted
        // effect adds its own line, and because PartyType.All has no case here such effects print
        // with no target phrase.
        List<StatusEffectType> validStatusEffectTypes = new List<StatusEffectType>();
        foreach (var targetedEffectDefinition in actionInfo.StatusEffects)
        {
            // verify that effect type is valid - This will avoid 'None' effects
            if (Enum.IsDefined(typeof(StatusEffectType), targetedEffectDefinition.Defn.Type))
            {
                StatusEffectType targetedEffectType = targetedEffectDefinition.Defn.Type;
                validStatusEffectTypes.Add(targetedEffectType);
                string effectTargetString = "";
                switch (targetedEffectDefinition.Target.Party)
                {
                    case Target.PartyType.Self:
                        {
                            switch (targetedEffectDefinition.Target.PartyMember)
                            {
                                case Target.PartyMemberType.Primary:
                                    effectTargetString = " to self";
                                    break;
                                case Target.PartyMemberType.Secondary:
                                    effectTargetString = " to allies";
                                    break;
                                case Target.PartyMemberType.All:
                                    effectTargetString = " to self and allies";
                                    break;
                            }
                        }
                        break;
                    case Target.PartyType.Other:
                        {
                            switch (targetedEffectDefinition.Target.PartyMember)
                            {
                                case Target.PartyMemberType.Primary:
                                    effectTargetString = " to target";
                                    break;
                                case Target.PartyMemberType.Secondary:
                                    effectTargetString = " to other enemies";
                                    break;
                                case Target.PartyMemberType.All:
                                    effectTargetString = " to enemies";
                                    break;
                            }
                        }
                        break;
                }

                Description.text += $"\n{NoCol}Applies {targetedEffectDefinition.Defn.Name}{effectTargetString}{EndCol}";
            }
        }

        // The first charge turn is not counted as extra: Charge 3 gives 2 extra turns to charge,
        // Charge 2 gives 1 extra turn, and Charge 0 or 1 adds nothing.
        chargeAmount--;
        if (chargeAmount > 0)
        {
            string pluralChargeString = $"turn{((chargeAmount != 1) ? "s" : "")}";
            Description.text += $"\n{NoCol}{chargeAmount} extra {pluralChargeString} to charge{EndCol}";
        }

        // Resets the label tint once the text is built; the fragment colours come from the inline
        // tags.
        Description.color = Color.white;
    }
}
