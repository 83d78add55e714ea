/*
 * Status effect behaviour definition: the node's "key" attribute names the effect, "exe" gives its
 * execution order, and the first move node becomes the move run at end of round.
 */
using System;
using System.Collections.Generic;

namespace Battle
{

public class StatusEffectBehaviourDefn : BaseBehaviourDefn
{
    #region Properties

    public StatusEffectType StatusEffect { get; private set; }
    public BaseMoveDefn EndOfRoundMove { get; private set; }
    public int ExecutionOrder { get; private set; }

    #endregion

    #region Parsing Methods
    protected override void BehaviourFromXml(XMLNode behaviourNode)
    {
        base.BehaviourFromXml(behaviourNode);

        if (behaviourNode == null)
        {
            return;
        }

        // The parse result is ignored, so a missing or unknown key leaves the effect as Burning.
        StatusEffectType statusEffect;
        TryGetStatusEffectType(behaviourNode, out statusEffect);
        StatusEffect = statusEffect;

        // If no execution order is defined, default to 0 (first executed)
        ExecutionOrder = behaviourNode.GetInteger("exe", 0);
    }

    protected override void MovesFromXml(List<XMLNode> moveNodes)
    {
        if (moveNodes == null || moveNodes.Count < 1)
        {
            return;
        }

        // Only one end of round move supported
        EndOfRoundMove = BaseMoveDefn.FromXml(moveNodes[0]);
    }
    #endregion

    #region Helper Methods

    /// <summary>
    /// Matches the key against enum member names, case-sensitively, as Enum.IsDefined does for
    /// strings. On any failure the out value is Burning and the result is false, so callers always
    /// get a defined value.
    /// </summary>
    public static bool TryGetStatusEffectType(XMLNode sefNode, out StatusEffectType sefType)
    {
        sefType = StatusEffectType.Burning;

        if (sefNode == null)
        {
            return false;
        }

        var sefTypeKey = sefNode.GetString("key");
        if (string.IsNullOrEmpty(sefTypeKey))
        {
            return false;
        }

        if (!Enum.IsDefined(typeof(StatusEffectType), sefTypeKey))
        {
            return false;
        }

        sefType = (StatusEffectType)Enum.Parse(typeof(StatusEffectType), sefTypeKey);
        return true;
    }
    #endregion
}

}
