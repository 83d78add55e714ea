using System.Linq;
using ResistanceAcademy;
using UnityEngine;
using Xunit;

public class J44_FictionEngineTests : EngineTest
{
    [Fact]
    public void J44_Pickets_linked_to_their_rotors_and_the_lever_complete_the_engine()
    {
        var machine = Academy.OpenChapter();
        Academy.Open(machine, ActivityType.FictionEngine);
        var engine = UIGamePanelManager.Instance.GetPanel<FictionEnginePanel>();
        GameBoot.RunUntil(() => engine.GetComponentsInChildren<FictionEnginePiece>().Length == 4);

        var segments = engine.GetComponentsInChildren<FictionEngineMachineSegment>();
        // Released over a free segment of a rotor, a picket links to it, as FictionEngineMouseActions does.
        foreach (var piece in engine.GetComponentsInChildren<FictionEnginePiece>())
        {
            var rotor = engine.transform.Find(piece.name.StartsWith("Piece; T") ? "Constructor/FactRotor" : "Constructor/FictionRotor");
            var segment = rotor.GetComponentsInChildren<FictionEngineMachineSegment>().First(s => !s.IsMachineIsAlreadyLinkedToObject());
            segment.LinkObject(piece);
            piece.SetSpringJoint(segment.GetComponent<Rigidbody2D>());
        }
        UICamera.Notify(engine.transform.Find("Constructor/Lever").gameObject, "OnClick", null);
        GameBoot.RunUntil(() => Academy.Saved() != null);

        Assert.Equal("RA_NML_CH01_FF", Academy.Saved().GetUtfString("key"));
        Assert.True(Academy.Saved().GetBool("isComplete"));
        Assert.All(segments, s => Assert.True(s.PicketIsCorrectlyAssigned()));
    }
}
