/*
 * Builds chapter one's fiction engine through mouse input. For each rotor segment, a picket is
 * pressed out of the spawn pile, carried over a free segment of the rotor its name calls for, and
 * released. The lever is then clicked and the completion save is awaited. Segments are gathered
 * once, so the loop runs once per segment. Reopening the completed engine checks that each piece
 * is hinged to the right rotor.
 */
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
        // Four pieces means the pile is full and the rotors can be filled.
        GameBoot.RunUntil(() => engine.GetComponentsInChildren<FictionEnginePiece>().Length == 4);

        var segments = engine.GetComponentsInChildren<FictionEngineMachineSegment>();
        // The mouse presses on the pile of pickets where they were fired in, drags the picket it holds over a free
        // segment of its rotor (facts left, fictions right) and lets go there.
        var camera = engine.GetComponentInParent<Camera>();
        foreach (var _ in segments)
        {
            // Positions are converted to screen space through the engine's camera, because the
            // pile and the segments are world objects.
            Input.mousePosition = camera.WorldToScreenPoint(engine.transform.Find("Constructor/SpawnPoint").position);
            Input.SetMouseButton(0, true);
            EngineStandIn.Tick(GameBoot.Frame);
            // Pressing on the pile should leave exactly one piece following the mouse; Single
            // fails if none or several are held.
            var held = engine.GetComponentsInChildren<FictionEnginePiece>().Single(p => p.GetComponent<LockToMousePosition>().enabled);
            // Pieces whose names begin with "Piece; T" go to the fact rotor, and all others go to
            // the fiction rotor.
            var rotor = engine.transform.Find(held.name.StartsWith("Piece; T") ? "Constructor/FactRotor" : "Constructor/FictionRotor");
            // First throws if the rotor has no free segment left, so too many pieces of one kind
            // fails the test.
            var segment = rotor.GetComponentsInChildren<FictionEngineMachineSegment>().First(s => !s.IsMachineIsAlreadyLinkedToObject());
            Input.mousePosition = camera.WorldToScreenPoint(segment.transform.position);
            // Holding the button for 0.3 seconds lets the piece follow the mouse to the segment
            // before it is released.
            EngineStandIn.Run(0.3f);
            Input.SetMouseButton(0, false);
            EngineStandIn.Tick(GameBoot.Frame);
            Assert.True(segment.IsMachineIsAlreadyLinkedToObject());
        }
        UICamera.Notify(engine.transform.Find("Constructor/Lever").gameObject, "OnClick", null);
        // Waits for the lever's save to reach the server.
        GameBoot.RunUntil(() => Academy.Saved() != null);

        Assert.Equal("RA_NML_CH01_FF", Academy.Saved().GetUtfString("key"));
        Assert.True(Academy.Saved().GetBool("isComplete"));
        Assert.All(segments, s => Assert.True(s.PicketIsCorrectlyAssigned()));

        // Reopened once complete, the engine shows each picket tied to its own rotor.
        EngineStandIn.Tick(GameBoot.Frame);
        Academy.Open(machine, ActivityType.FictionEngine);
        var reopened = UIGamePanelManager.Instance.GetPanel<FictionEnginePanel>();
        GameBoot.RunUntil(() => reopened.GetComponentsInChildren<FictionEnginePiece>().Length == 4);
        // The hinge's connected body sits under a segment whose parent is the rotor, so the
        // parent's name tells which rotor the piece hangs on.
        Assert.All(reopened.GetComponentsInChildren<FictionEnginePiece>(), p => Assert.Equal(p.name.StartsWith("Piece; T") ? "FactRotor" : "FictionRotor",
            p.GetComponent<HingeJoint2D>().connectedBody.transform.parent.name));
    }
}
