/*
 * Item behaviour definition that reads the item key from the behaviour XML node and takes the
 * first move node as the default move. The normal and special action infos are copied only when
 * that move parses as a spinner move; otherwise they stay unset. Further move nodes are ignored.
 */
using System.Collections.Generic;

namespace Battle
{

#region Effects
public class ItemBehaviourDefn : BaseBehaviourDefn
{
    public string ItemKey { get; private set; }
    
    public BaseMoveDefn DefaultMove { get; private set; }

    public ActionInfo NormalAction { get; private set; }
    public ActionInfo SpecialAction { get; private set; }

    protected override void BehaviourFromXml(XMLNode behaviourNode)
    {
        base.BehaviourFromXml(behaviourNode);

        if (behaviourNode == null)
        {
            return;
        }

        ItemKey = behaviourNode.GetString("key");
    }

    protected override void MovesFromXml(List<XMLNode> moveNodes)
    {
        if (moveNodes == null || moveNodes.Count < 1)
        {
            return;
        }

        DefaultMove = BaseMoveDefn.FromXml(moveNodes[0]);

        if (DefaultMove == null)
            return;

        var spinnerMove = DefaultMove as SpinnerMoveDefn;
        if (spinnerMove == null)
            return;

        NormalAction = spinnerMove.NormalAction.Info;
        SpecialAction = spinnerMove.SpecialAction.Info;
    }

}
#endregion

}
