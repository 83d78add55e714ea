/*
 * NPC behaviour definition that parses every move node and keeps each one that parses in Moves, in
 * node order. Nodes 0 and 1 also fill the normal and special slots, but only when they parse as
 * random moves with at least one action; the first of those actions supplies the action info.
 */
using System;
using System.Collections.Generic;

namespace Battle
{

public class NpcBehaviourDefn : BaseBehaviourDefn
{
    #region Properties
    public IEnumerable<BaseMoveDefn> Moves { get; private set; }

    public IEnumerable<StatusEffectType> InitialStatusEffects { get; private set; }

    public RandomMoveDefn NormalMove { get; private set; }

    public RandomMoveDefn SpecialMove { get; private set; }

    public ActionInfo NormalAction { get; private set; }
    public ActionInfo SpecialAction { get; private set; }
    #endregion

    #region Parsing Methods

    protected override void MovesFromXml(List<XMLNode> moveNodes)
    {
        // Empty input leaves Moves unset rather than an empty list.
        if (moveNodes == null || moveNodes.Count <= 0)
        {
            return;
        }

        var moves = new List<BaseMoveDefn>();
        for (int i = 0; i < moveNodes.Count; i++)
        {
            var moveNode = moveNodes[i];
            var move = BaseMoveDefn.FromXml(moveNode);

            if (move == null)
            {
                continue;
            }

            moves.Add(move);

            var randomMove = move as RandomMoveDefn;
            if (randomMove == null || randomMove.Actions.Count <= 0)
                continue;

            var randomAction = randomMove.Actions[0];
            // The switch uses the node index, so a node that fails to parse leaves its slot empty
            // rather than shifting the next move into it.
            switch (i)
            {
                case 0:
                        this.NormalMove = randomMove;
                        this.NormalAction = randomAction.Info;
                    break;

                case 1:
                        this.SpecialMove = randomMove;
                        this.SpecialAction = randomAction.Info;
                    break;
                default:
                    break;
            }
        }

        Moves = moves;
    }

    #endregion
}

}
